/*
 * Supplies new database connections and accepts updated connection settings, reporting success as
 * a boolean.
 */
using Genetec.Sdk.Plugin;
using System.Data.Common;

namespace PluginPersistence.Contracts
{
    public interface IConnectionFactory
    {
        DbConnection GetNewConnection();

        bool UpdateInformation(DatabaseConfiguration information);
    }
}
