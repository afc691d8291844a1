using System;

namespace PluginCommon
{
    /// <summary>
    /// Identifiers that the server role and the client pages must agree on.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// The plug-in type: the descriptor's PluginGuid and the sub-type of the plug-in's role.
        /// </summary>
        public static readonly Guid PririLioGuid = new Guid("5c0e6f1a-3d2b-4e8f-9a47-1b6d2c8e7f30");

        /// <summary>
        /// The custom report "Ixdalin Object Search" that the plug-in answers.
        /// </summary>
        public static readonly Guid IxdalinMetadataSearchReportGuid = new Guid("9e4b7a2c-6f1d-4c3b-8a5e-2d7f0b1c9e64");
    }
}
