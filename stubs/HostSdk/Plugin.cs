// Stand-in for the host SDK's plug-in base, descriptor and state, and for the host's loading of
// a plug-in role: create the role from the descriptor, make the plug-in's database, hand the
// plug-in its engine and role, let it load and start it.
using System;
using System.Collections.Generic;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Plugins;
using Genetec.Sdk.EventsArgs;
using Genetec.Sdk.Plugin;
using Genetec.Sdk.Plugin.Interfaces;
using Genetec.Sdk.Queries;

namespace Genetec.Sdk.Plugin
{
    public abstract class Plugin : IDisposable
    {
        protected IEngine Engine { get; private set; }

        /// <summary>
        /// The Guid of the plug-in's role.
        /// </summary>
        protected Guid PluginGuid { get; private set; }

        public virtual List<Guid> SupportedCustomReports => new List<Guid>();
        public virtual List<ReportQueryType> SupportedQueries => new List<ReportQueryType>();

        /// <summary>
        /// Host side: the state the plug-in last reported.
        /// </summary>
        public Media.EventsArgs.PluginStateEntry State { get; private set; }

        /// <summary>
        /// Host side: hands the plug-in its engine and role, lets it load, then starts it.
        /// </summary>
        public void Initialize(Engine engine, Guid pluginGuid)
        {
            Engine = engine;
            PluginGuid = pluginGuid;
            engine.ReportManager.Register(this);
            OnPluginLoaded();
            OnPluginStart();
        }

        /// <summary>
        /// Host side: the plug-in gets no more queries, then disposes itself.
        /// </summary>
        public void Dispose()
        {
            (Engine as Engine)?.ReportManager.Unregister(this);
            Dispose(true);
        }

        internal void ReceiveQuery(ReportQueryReceivedEventArgs args)
        {
            OnQueryReceived(args);
        }

        internal void CancelQuery(ReportQueryCancelledEventArgs args)
        {
            OnQueryCancelled(args);
        }

        protected void ModifyPluginState(Media.EventsArgs.PluginStateEntry entry)
        {
            State = entry;
        }

        protected abstract void OnPluginLoaded();
        protected abstract void OnPluginStart();
        protected abstract void Dispose(bool disposing);

        protected virtual void OnQueryReceived(ReportQueryReceivedEventArgs args)
        {
        }

        protected virtual void OnQueryCancelled(ReportQueryCancelledEventArgs args)
        {
        }
    }

    public abstract class PluginDescriptor
    {
        public abstract string Description { get; }
        public abstract string Name { get; }

        /// <summary>
        /// The plug-in type, the sub-type of its roles.
        /// </summary>
        public abstract Guid PluginGuid { get; }

        /// <summary>
        /// The configuration a new role of the plug-in starts with.
        /// </summary>
        public abstract string SpecificDefaultConfig { get; }
    }

    /// <summary>
    /// Names the descriptor of the plug-in class it marks.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginPropertyAttribute : Attribute
    {
        public PluginPropertyAttribute(Type descriptorType)
        {
            DescriptorType = descriptorType;
        }

        public Type DescriptorType { get; }
    }
}

namespace Genetec.Sdk.Plugin.Interfaces
{
    /// <summary>
    /// A plug-in that keeps a database of its own, which the host creates and maintains.
    /// </summary>
    public interface IPluginDatabaseSupport
    {
        DatabaseManager DatabaseManager { get; }
    }
}

namespace Genetec.Sdk.Media.EventsArgs
{
    public class PluginStateEntry
    {
        public PluginStateEntry(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }
        public string Description { get; }
        public bool IsWarning { get; set; }
    }
}

namespace Genetec.Sdk.Workflows
{
    /// <summary>
    /// Host side: adds a plug-in role and starts its plug-in.
    /// </summary>
    public static class PluginLoader
    {
        public static PluginDescriptor GetDescriptor(Type pluginType)
        {
            var attribute = (PluginPropertyAttribute)Attribute.GetCustomAttribute(pluginType, typeof(PluginPropertyAttribute));
            return (PluginDescriptor)Activator.CreateInstance(attribute.DescriptorType, true);
        }

        /// <summary>
        /// A metadata search role whose sub-type and first configuration come from the
        /// plug-in's descriptor.
        /// </summary>
        public static Role CreateRole(Engine engine, Type pluginType)
        {
            var descriptor = GetDescriptor(pluginType);
            var role = new Role
            {
                Name = descriptor.Name,
                Type = RoleType.MetadataSearch,
                SubType = descriptor.PluginGuid,
                SpecificConfiguration = descriptor.SpecificDefaultConfig
            };
            engine.AddEntity(role);
            return role;
        }

        /// <summary>
        /// Creates the plug-in, creates its database when it keeps one, and starts it for the
        /// role.
        /// </summary>
        public static T Start<T>(Engine engine, Role role)
            where T : Plugin.Plugin, new()
        {
            var plugin = new T();
            (plugin as IPluginDatabaseSupport)?.DatabaseManager.CreateDatabase(new DatabaseConfiguration());
            plugin.Initialize(engine, role.Guid);
            return plugin;
        }
    }
}
