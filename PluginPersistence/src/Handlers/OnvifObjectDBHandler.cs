/*
 * Binds the generic handler to OnvifObjectDBModel rows, passing the connection factory through
 * unchanged.
 */
using PluginPersistence.Contracts;
using PluginPersistence.Models;

namespace PluginPersistence.Handlers
{
    public class OnvifObjectDBHandler : DbHandler<OnvifObjectDBModel>
    {
        public OnvifObjectDBHandler(IConnectionFactory factory)
            : base(factory) { }
    }
}
