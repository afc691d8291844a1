// Stand-in for the host SDK's engine: it holds the entities the host knows, hands them out and
// raises their change and removal events. The host side (the example, the tests) fills it.
using System;
using System.Collections.Generic;
using System.Linq;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.CustomEvents;
using Genetec.Sdk.EntityWrappers;
using Genetec.Sdk.Media;
using Genetec.Sdk.Queries;
using Genetec.Sdk.WeakEventManagers;

namespace Genetec.Sdk
{
    public enum EntityType
    {
        Camera,
        Role,
        Unit,
        Server,
        Area,
        MetadataSearchListener,
        SystemConfiguration
    }

    public interface IEngine
    {
        ReportManager ReportManager { get; }
        LoginManager LoginManager { get; }
        LoggedUser LoggedUser { get; }
        bool IsConnected { get; }
        Entity GetEntity(Guid entityGuid);
        event EventHandler<EntitiesInvalidatedEventArgs> EntitiesInvalidated;
        event EventHandler<EntitiesRemovedEventArgs> EntitiesRemoved;
    }

    public class Engine : IEngine
    {
        private readonly Dictionary<Guid, Entity> m_entities = new Dictionary<Guid, Entity>();

        public Engine()
        {
            ReportManager = new ReportManager(this);
            AddEntity(new Entity(EntityType.SystemConfiguration) { Guid = SdkGuids.SystemConfiguration, Name = "System" });
        }

        public ReportManager ReportManager { get; }
        public LoginManager LoginManager { get; } = new LoginManager();

        /// <summary>
        /// Null: the server side logs on as no user.
        /// </summary>
        public LoggedUser LoggedUser { get; set; }
        public bool IsConnected { get; set; } = true;

        /// <summary>
        /// Host side: the recorded metadata frames and pictures of the cameras.
        /// </summary>
        public MetadataArchive Archive { get; } = new MetadataArchive();

        public event EventHandler<EntitiesInvalidatedEventArgs> EntitiesInvalidated;
        public event EventHandler<EntitiesRemovedEventArgs> EntitiesRemoved;

        public Entity GetEntity(Guid entityGuid)
        {
            lock (m_entities)
            {
                Entity entity;
                return m_entities.TryGetValue(entityGuid, out entity) ? entity : null;
            }
        }

        /// <summary>
        /// Host side: every entity but the system configuration is listed under it.
        /// </summary>
        public void AddEntity(Entity entity)
        {
            lock (m_entities)
            {
                m_entities[entity.Guid] = entity;
            }
            if (entity.EntityType != EntityType.SystemConfiguration)
            {
                GetEntity(SdkGuids.SystemConfiguration).HierarchicalChildren.Add(entity.Guid);
            }
        }

        /// <summary>
        /// Host side: removes the entity and tells every subscriber.
        /// </summary>
        public void RemoveEntity(Guid entityGuid)
        {
            Entity entity;
            lock (m_entities)
            {
                if (!m_entities.TryGetValue(entityGuid, out entity))
                {
                    return;
                }
                m_entities.Remove(entityGuid);
            }
            GetEntity(SdkGuids.SystemConfiguration).HierarchicalChildren.Remove(entityGuid);
            EntitiesRemoved?.Invoke(this, new EntitiesRemovedEventArgs(new[] { new EntityUpdateInfo(entity) }));
        }

        /// <summary>
        /// Host side: tells every subscriber that the entity changed, from this client or from
        /// another one.
        /// </summary>
        public void RaiseEntityInvalidated(Guid entityGuid, bool isLocalUpdate)
        {
            var entity = GetEntity(entityGuid);
            EntitiesInvalidated?.Invoke(this, new EntitiesInvalidatedEventArgs(new[] { new EntityUpdateInfo(entity) }, isLocalUpdate));
        }

        internal IList<Entity> GetEntities(ICollection<EntityType> entityTypes)
        {
            lock (m_entities)
            {
                return m_entities.Values.Where(e => entityTypes.Contains(e.EntityType)).ToList();
            }
        }
    }

    public class EntityUpdateInfo
    {
        public EntityUpdateInfo(Entity entity)
        {
            EntityGuid = entity.Guid;
            EntityType = entity.EntityType;
        }

        public Guid EntityGuid { get; }
        public EntityType EntityType { get; }
    }

    public class EntitiesInvalidatedEventArgs : EventArgs
    {
        public EntitiesInvalidatedEventArgs(IList<EntityUpdateInfo> entities, bool isLocalUpdate)
        {
            Entities = entities;
            IsLocalUpdate = isLocalUpdate;
        }

        public IList<EntityUpdateInfo> Entities { get; }

        /// <summary>
        /// True when the change was made through this engine.
        /// </summary>
        public bool IsLocalUpdate { get; }
    }
}

namespace Genetec.Sdk.Entities.CustomEvents
{
    public class EntitiesRemovedEventArgs : EventArgs
    {
        public EntitiesRemovedEventArgs(IList<EntityUpdateInfo> entities)
        {
            Entities = entities;
        }

        public IList<EntityUpdateInfo> Entities { get; }
    }
}

namespace Genetec.Sdk.WeakEventManagers
{
    public static class SdkGuids
    {
        /// <summary>
        /// The root entity under which the host lists the others.
        /// </summary>
        public static readonly Guid SystemConfiguration = new Guid("00000000-0000-0000-0000-000000000007");
    }
}
