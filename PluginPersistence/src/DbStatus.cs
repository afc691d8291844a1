/*
 * Two-state health flag for the database: ready for use, or in error.
 */
namespace PluginPersistence
{
    public enum DbStatus
    {
        Ready,
        Error
    }
}
