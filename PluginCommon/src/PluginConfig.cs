using System;
using System.Collections.Generic;

namespace PluginCommon
{
    /// <summary>
    /// The role's configuration: the cameras whose metadata is searched.
    /// </summary>
    public class PluginConfig
    {
        public List<Guid> CameraList { get; set; } = new List<Guid>();

        public static PluginConfig GetDefaultConfig()
        {
            return new PluginConfig();
        }
    }
}
