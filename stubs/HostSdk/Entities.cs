// Stand-in for the host SDK's entities: plain holders of what the plug-in and its pages read
// and write. The host side creates them and adds them to the engine.
using System;
using System.Collections.Generic;
using Genetec.Sdk.Entities.Plugins;
using Genetec.Sdk.Media.Video;

namespace Genetec.Sdk.Entities
{
    public class Entity
    {
        public Entity(EntityType entityType)
        {
            EntityType = entityType;
        }

        public Guid Guid { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public EntityType EntityType { get; }

        /// <summary>
        /// The entities listed under this one.
        /// </summary>
        public List<Guid> HierarchicalChildren { get; } = new List<Guid>();
    }

    public class Camera : Entity
    {
        public Camera()
            : base(EntityType.Camera)
        {
        }

        /// <summary>
        /// The video unit the camera belongs to.
        /// </summary>
        public Guid Unit { get; set; }
        public List<MetadataStreamInfo> MetadataStreams { get; } = new List<MetadataStreamInfo>();
    }

    public class VideoUnit : Entity
    {
        public VideoUnit()
            : base(EntityType.Unit)
        {
        }

        public string Manufacturer { get; set; }
    }

    public class Role : Entity
    {
        public Role()
            : base(EntityType.Role)
        {
        }

        public RoleType Type { get; set; }

        /// <summary>
        /// The plug-in type, for a plug-in role.
        /// </summary>
        public Guid SubType { get; set; }

        /// <summary>
        /// The plug-in's own configuration text.
        /// </summary>
        public string SpecificConfiguration { get; set; }
    }
}

namespace Genetec.Sdk.Entities.Plugins
{
    public enum RoleType
    {
        MetadataSearch
    }
}

namespace Genetec.Sdk.EntityWrappers
{
    /// <summary>
    /// The user the engine is logged on as, with the privileges granted or denied to it.
    /// </summary>
    public class LoggedUser
    {
        public bool IsAdministrator { get; set; }
        public List<PrivilegeInfo> Privileges { get; } = new List<PrivilegeInfo>();
    }
}

namespace Genetec.Sdk
{
    public enum PrivilegeAccess
    {
        Allow,
        Deny
    }

    public class PrivilegeInfo
    {
        public Guid PrivilegeGuid { get; set; }
        public PrivilegeAccess State { get; set; }
    }

    public class SdkPrivilege
    {
        private SdkPrivilege(Guid id)
        {
            Id = id;
        }

        public static SdkPrivilege AllowPlaybackVideo { get; } = new SdkPrivilege(new Guid("00000000-0000-0000-0000-0000000000a1"));

        public Guid Id { get; }
    }

    public class LoginManager
    {
        public event EventHandler<LoggedOnEventArgs> LoggedOn;
        public event EventHandler<LogonFailedEventArgs> LogonFailed;
    }

    public class LoggedOnEventArgs : EventArgs
    {
    }

    public class LogonFailedEventArgs : EventArgs
    {
    }
}
