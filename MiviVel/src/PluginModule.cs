/*
 * Hosts the metadata search role. It loads the role's configuration, keeps one metadata parser per
 * configured camera, and answers report queries through QueryManager. Five background threads
 * share the parser list and a stop flag. One rebuilds the list whenever the configuration-changed
 * flag is raised; three repeatedly call each parser to fetch metadata, parse it for events and
 * create thumbnails; and one drains each parser's thumbnail event queue into the database manager.
 * Engine events keep the configuration current: an invalidation of the role reloads it and raises
 * the flag, and a camera removal drops that camera from the stored configuration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Diagnostics.Logging.Core;
using Genetec.Sdk.Entities.CustomEvents;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.EventsArgs;
using Genetec.Sdk.Media;
using Genetec.Sdk.Media.EventsArgs;
using Genetec.Sdk.Plugin;
using Genetec.Sdk.Plugin.Interfaces;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Workflows;
using System.Xml;
using System.IO;
using System.ComponentModel;
using MiviVel.Modules;
using PluginPersistence.Modules;
using MiviVel.Reports;
using Genetec.Sdk.Queries.EventArgs;
using PluginCommon;
using PluginCommon.Models;
using Image = System.Drawing.Image;
using MiviVel.Properties;
using System.Net.Sockets;
using Microsoft.Win32;

namespace MiviVel
{
    /// <summary>
    /// The descriptor attribute links this class to ServerPluginDescriptor, which supplies its
    /// name, description, role guid and default configuration.
    /// </summary>
    [PluginProperty(typeof(ServerPluginDescriptor))]
    public class PluginModule : Plugin, IPluginDatabaseSupport
    {
        /// <summary>
        /// Replaced as a whole by LoadPluginConfiguration. Its camera list is replaced on each
        /// camera removal. The camera-list thread reads it, and it is passed to every incoming
        /// query.
        /// </summary>
        private PluginCommon.PluginConfig m_pluginConfig;
        /// <summary>
        /// Raised at the start and by the invalidation handler, and cleared by the camera-list
        /// thread. While it is true, the next pass of that thread rebuilds the parser list.
        /// </summary>
        public bool m_pluginConfigChanged = true;

        /// <summary>
        /// This is static, so InitSpeedMetric changes it for every instance. A parser keeps the unit
        /// that was current when it was created.
        /// </summary>
        private static string m_speedMetric = "km/hr";

        private Genetec.Sdk.Diagnostics.Logging.Core.Logger m_logger =
            Genetec.Sdk.Diagnostics.Logging.Core.Logger.CreateClassLogger(typeof(IxdalinMetadata));

        /// <summary>
        /// This one instance is exposed as DatabaseManager, given to the query manager as its event
        /// store, and written to by the event thread.
        /// </summary>
        private readonly DbManager m_pluginDbManager = new DbManager();

        /// <summary>
        /// Holds one parser per camera configured for metadata search. Four worker loops iterate
        /// it, and only UpdateCameraList changes it, by putting a new list in its place, so no
        /// loop's foreach sees the list it walks change.
        /// </summary>
        private List<ONVIFMetadataParser> m_listONVIFMetadataParser =
            new List<ONVIFMetadataParser>();

        /// <summary>
        /// Checked at the top of every thread loop pass. StopPluginThreads only sets it, so each
        /// thread ends after finishing its current pass and sleep.
        /// </summary>
        private bool m_stopThreads;
        private Thread m_threadCameraListUpdate;
        private Thread m_threadXmlProducer;
        private Thread m_threadXmlParser;
        private Thread m_threadThumbnailProducer;
        private Thread m_threadEventSend;

        /// <summary>
        /// The single custom report this role answers. QueryManager checks the same id again before
        /// processing a query.
        /// </summary>
        public override List<Guid> SupportedCustomReports =>
            new List<Guid> { Globals.IxdalinMetadataSearchReportGuid };

        public override List<ReportQueryType> SupportedQueries => new List<ReportQueryType>
        {
            ReportQueryType.Custom
        };
        public DatabaseManager DatabaseManager => m_pluginDbManager;

        private QueryManager m_queryManager;

        public PluginModule()
        {
            // Registered in the constructor so that dependent assemblies can be found in the
            // plugin's folder. Dispose removes the handler.
            AppDomain.CurrentDomain.AssemblyResolve += OnCurrentDomainAssemblyResolve;
        }

        protected override void OnPluginStart()
        {
            ModifyPluginState(new PluginStateEntry(
                "RoleLoaded",
                "Ixdalin Metadata Search Plugin is up and running"));

            // Runs before the threads start, so the first parsers built by UpdateCameraList get
            // the selected unit.
            InitSpeedMetric();
            
            StartPluginThreads();
        }

        protected override void OnPluginLoaded()
        {
            ModifyPluginState(new PluginStateEntry(
                "RoleLoaded",
                "Ixdalin Metadata Search Plugin is starting"){IsWarning = true});

            // The query manager receives the same database manager the event thread writes to.
            // Each query reads m_pluginConfig as it is when the query arrives.
            m_queryManager = new QueryManager(Engine, PluginGuid, m_pluginDbManager);
            
            LoadPluginConfiguration();

            Engine.EntitiesInvalidated += EngineOnEntitiesInvalidated;
            Engine.EntitiesRemoved += OnEntitiesRemoved;
        }

        private void
            OnEntitiesRemoved(object sender, EntitiesRemovedEventArgs e) //called when cameras are removed
        {
            // Any exception ends the loop silently, and removed cameras not yet handled stay in
            // the stored configuration.
            try
            {
                var cameras = e.Entities.Where(i => i.EntityType == EntityType.Camera);
                foreach (var camera in cameras)
                {
                    m_logger.TraceError($"Ixdalin Object Search plugin camera# {camera.EntityGuid} deleted " +
                                        "stop search");
                    // Without the role entity nothing can be stored, so the remaining cameras are
                    // skipped as well.
                    if (!(Engine.GetEntity(PluginGuid) is Role myRole))
                    {
                        break;
                    }

                    // Builds a new list without the removed camera and writes the whole
                    // configuration back to the role on every pass, so removing n cameras causes n
                    // writes.
                    m_pluginConfig.CameraList = m_pluginConfig.CameraList.Where(g => g != camera.EntityGuid).ToList();
                    myRole.SpecificConfiguration =
                        SerializationHelper.SerializeToString(m_pluginConfig);
                }
            }
            catch (Exception ex)
            {
                // ignored
            }
        }

        private void LoadPluginConfiguration()
        {
            var role = Engine.GetEntity(PluginGuid) as Role;
            // When the role is missing or its setting is null, the default configuration is used,
            // which is the same one the descriptor offers.
            if (role?.SpecificConfiguration != null)
            {
                m_pluginConfig =
                    SerializationHelper.DeserializeFromString<PluginCommon.PluginConfig>(
                        role.SpecificConfiguration);
            }
            else
            {
                m_pluginConfig = PluginConfig.GetDefaultConfig();
            }
        }
        /// <summary>
        /// Picks the speed unit from the current user's Windows region.
        /// </summary>
        private void InitSpeedMetric()
        {
            // Reads the current user's registry hive, so the result depends on the account the
            // role runs under.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Control Panel\International\Geo");

            // Nation holds the Windows GeoId as a decimal string. It is matched against the region
            // of each specific culture. A missing key or value matches no region.
            string geoID = (string)key?.GetValue("Nation");
            key?.Dispose();

            // int.Parse runs once per region, and only when geoID is set. A value that is not a
            // whole number throws out of this method, and so out of OnPluginStart before the
            // threads start.
            RegionInfo region = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(x => new RegionInfo(x.ToString()))
                .FirstOrDefault(r => geoID != null && r.GeoId == int.Parse(geoID));

            // Only the United Kingdom and the United States select mph. Any other region, or none,
            // selects km/hr.
            if (region?.TwoLetterISORegionName == "GB" || region?.TwoLetterISORegionName == "US")
            {
                m_speedMetric = "mph";
                m_logger.TraceInformation($"MiviVel selected mph based on system profile");
            }
            else
            {
                m_speedMetric = "km/hr";
                m_logger.TraceInformation($"MiviVel selected km/hr based on system profile");
            }
        }
        public void StartPluginThreads()
        {
            // Cleared first so the threads can be started again after StopPluginThreads has set
            // it.
            m_stopThreads = false;
            
            m_threadCameraListUpdate = new Thread(ThreadUpdateCameraList);
            m_threadCameraListUpdate.Name = "Ixdalin Metadata Search plugin Thread Update camera list";
            m_threadCameraListUpdate.Start();

            m_threadXmlProducer = new Thread(ThreadXmlPush);
            m_threadXmlProducer.Name = "Ixdalin Metadata Search plugin Thread Xml push";
            m_threadXmlProducer.Start();

            m_threadXmlParser = new Thread(ThreadXmlParser);
            m_threadXmlParser.Name = "Ixdalin Metadata Search plugin Thread Xml Parser";
            m_threadXmlParser.Start();

            m_threadThumbnailProducer = new Thread(ThreadThumbnailPush);
            m_threadThumbnailProducer.Name = "Ixdalin Metadata Search plugin Thread Thumbnail push";
            m_threadThumbnailProducer.Start();

            m_threadEventSend = new Thread(ThreadEventUpdate);
            m_threadEventSend.Name = "Ixdalin Metadata Search plugin Thread Event Send";
            m_threadEventSend.Start();
        }

        public void StopPluginThreads()
        {
            m_stopThreads = true;
        }

        private void ThreadUpdateCameraList()
        {
            try
            {
                // Polls every half second. UpdateCameraList returns at once unless the flag is
                // raised, so only a change triggers the entity query.
                while (m_stopThreads == false) // thread loop
                {
                    UpdateCameraList();
                    Thread.Sleep(500);
                }
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        private void ThreadXmlPush()
        {
            // Each FetchMetadata call receives a step of this many minutes, starting at now.
            int interval = 1; //interval in minutes
            // now marks the start of the next window to fetch, and it advances by one interval
            // after each fetch.
            var now = DateTime.UtcNow;
            while (m_stopThreads == false) // thread loop
            {
                // Waits until the window start is 30 s in the past. For example, if the thread
                // starts at 10:00:00, the first fetch runs near 10:00:30 for 10:00 and the next
                // near 10:01:30 for 10:01. After a late pass, the following one-second passes
                // fetch one window each until now plus 30 s is ahead of the clock again.
                if (DateTime.UtcNow >= now.AddSeconds(30))
                {
                    // The list reference is read once per pass, so a list swapped in by
                    // UpdateCameraList is used from the next pass on.
                    foreach (var onvifParser in m_listONVIFMetadataParser)
                    {
                        m_logger.TraceWarning("Ixdalin Metadata Search Plugin FetchMetadata for " +
                                              onvifParser.m_camera.Name);
                        onvifParser.FetchMetadata(now, interval);
                    }

                    now += new TimeSpan(0, 0, interval, 0);
                }
                Thread.Sleep(1000);
            }
            // Each worker clears its own thread field when its loop ends.
            m_threadXmlProducer = null;
        }
        
        private void ThreadXmlParser()
        {
            while (m_stopThreads == false) // thread loop
            {
                // Every parser is called in turn about every 5 ms, plus the time the calls
                // themselves take.
                foreach (var onvifParser in m_listONVIFMetadataParser)
                {
                    onvifParser.ParseMetadataForEvents();
                }
                Thread.Sleep(5);
            }
            m_threadXmlParser = null;
        }

        private void ThreadThumbnailPush()
        {
            while (m_stopThreads == false) // thread loop
            {
                foreach (var onvifParser in m_listONVIFMetadataParser)
                {
                    onvifParser.CreateThumbnail();
                }

                Thread.Sleep(5);
            }
            m_threadThumbnailProducer = null;
        }

        private void ThreadEventUpdate()
        {
            while (m_stopThreads == false) // thread loop
            {
                foreach (var onvifParser in m_listONVIFMetadataParser)
                {
                    IxdalinMetadata cameraEvent = null;
                    // Takes at most one event per parser per pass, so a camera with many queued
                    // events yields to the others on each round.
                    if (onvifParser.m_cameraThumbnailEventsQueue.TryDequeue(out cameraEvent))
                    {
                        var ixdalinCameraEvents = new IxdalinCameraEvents();
                        ixdalinCameraEvents.CameraName = cameraEvent.CameraName;
                        ixdalinCameraEvents.EventTime = cameraEvent.EventTime;
                        ixdalinCameraEvents.CustomTag = cameraEvent.CustomTag;
                        ixdalinCameraEvents.HumanSpeed = cameraEvent.HumanSpeed;
                        ixdalinCameraEvents.VehicleSpeed1 = cameraEvent.VehicleSpeed1;
                        ixdalinCameraEvents.VehicleSpeed2 = cameraEvent.VehicleSpeed2;
                        ixdalinCameraEvents.VehicleSpeed3 = cameraEvent.VehicleSpeed3;
                        ixdalinCameraEvents.Snapshot = cameraEvent.Snapshot;

                        // Counts below zero, such as -1, are stored as 0, while positive counts
                        // pass through unchanged. The same rule applies to the four counts below.
                        if (cameraEvent.CarCount > 0)
                        {
                            ixdalinCameraEvents.CarCount = cameraEvent.CarCount;
                        }
                        else
                        {
                            ixdalinCameraEvents.CarCount = 0;
                        }

                        if (cameraEvent.BusCount > 0)
                        {
                            ixdalinCameraEvents.BusCount = cameraEvent.BusCount;
                        }
                        else
                        {
                            ixdalinCameraEvents.BusCount = 0;
                        }

                        if (cameraEvent.BikeCount > 0)
                        {
                            ixdalinCameraEvents.BikeCount = cameraEvent.BikeCount;
                        }
                        else
                        {
                            ixdalinCameraEvents.BikeCount = 0;
                        }

                        if (cameraEvent.TruckCount > 0)
                        {
                            ixdalinCameraEvents.TruckCount = cameraEvent.TruckCount;
                        }
                        else
                        {
                            ixdalinCameraEvents.TruckCount = 0;
                        }

                        if (cameraEvent.HumanCount > 0)
                        {
                            ixdalinCameraEvents.HumanCount = cameraEvent.HumanCount;
                        }
                        else
                        {
                            ixdalinCameraEvents.HumanCount = 0;
                        }
                        
                        // The stored copy is what report queries later read through
                        // GetAllEventsWithFilters.
                        m_pluginDbManager.AddCameraObject(ixdalinCameraEvents);
                    }
                }
                Thread.Sleep(5);
            }
            m_threadEventSend = null;
        }

        /// <summary>
        /// The flag is cleared before the rebuild, so a change that arrives during the rebuild
        /// triggers another pass. A rebuild that fails raises it again, so the next pass retries.
        /// </summary>
        private void UpdateCameraList()
        {
            if (!m_pluginConfigChanged)
            {
                return;
            }

            m_pluginConfigChanged = false;

            try
            {
                m_logger.TraceInformation("Ixdalin Metadata Search Plugin plugin configuration changed");

                // Lists every camera entity, not only the configured ones. Column 0 of each row
                // holds the entity guid.
                var query = Engine.ReportManager.CreateReportQuery(ReportType.EntityConfiguration)
                        as EntityConfigurationQuery;

                // Returns with the flag already cleared, so no retry happens until the next change
                // raises it.
                if (query == null)
                {
                    return;
                }

                query.EntityTypeFilter.Add(EntityType.Camera);

                foreach (DataRow row in query.Query().Data.Rows)
                {
                    // If a guid resolves to an entity that is not a Camera, this cast throws. The
                    // catch then raises the flag, so the whole pass repeats on the next poll.
                    var camera = (Camera)Engine.GetEntity((Guid)row[0]);

                    // Cameras without a metadata stream, or that cannot be fetched, are neither
                    // added nor removed here.
                    if ((camera?.MetadataStreams.Count) > 0) //camera is valid for metadata search
                    {
                        var gid = Guid.Empty;
                        // Comparing the guids' string forms gives the same result as comparing
                        // their values.
                        foreach (var cameraGid in m_pluginConfig.CameraList)
                        {
                            if (cameraGid.ToString() == camera.Guid.ToString())
                            {
                                gid = cameraGid;
                                break;
                            }
                        }

                        // Guid.Empty means no match. A camera that still has a parser but has left
                        // the configuration loses its parser here.
                        if (gid.Equals(Guid.Empty)) //if camera is not configured for metadata search
                        {
                            foreach (var onvifMetadataParser in m_listONVIFMetadataParser)
                            {
                                if (onvifMetadataParser.m_camera.Guid == camera.Guid)
                                {
                                    // Removes at most one parser.
                                    m_listONVIFMetadataParser = m_listONVIFMetadataParser
                                        .Where(p => p != onvifMetadataParser).ToList();
                                    break;
                                }
                            }

                            continue;
                        }

                        //camera has valid cfg for metadata search - create object to handle the metadata stream

                        var foundCamera = false;
                        // Scans the whole list; the flag only records whether any parser already
                        // serves this camera.
                        foreach (var onvifMetadataParser in m_listONVIFMetadataParser)
                        {
                            if (onvifMetadataParser.m_camera.Guid == camera.Guid)
                            {
                                foundCamera = true; //camera already added
                            }
                        }

                        if (!foundCamera) //camera is not already in the list
                        {
                            m_logger.TraceInformation(
                                "Ixdalin Metadata Search Plugin adding camera " + camera.Name);

                            // The parser keeps the unit that is current at this moment. A new list
                            // holding the old parsers plus this one then replaces the field, so
                            // loops still iterating the old list are not disturbed.
                            ONVIFMetadataParser onvifMetadataParser =
                                new ONVIFMetadataParser(Engine, camera, m_speedMetric);
                            //add camera to the list of cameras supporting the metadata search            
                            m_listONVIFMetadataParser = new List<ONVIFMetadataParser>(
                                m_listONVIFMetadataParser) { onvifMetadataParser };
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_pluginConfigChanged = true;
            }
        }
        
        private void EngineOnEntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs e)
        {
            // Only invalidations that are not marked as local updates, and that include this role,
            // reload the configuration.
            if (e.IsLocalUpdate)
            {
                return;
            }

            if (e.Entities.FirstOrDefault(x => x.EntityGuid == PluginGuid) ==
                null) //If current plugin is not in the entity list, no need to continue
            {
                return;
            }

            // Reloads before raising the flag, so the next camera-list pass compares cameras
            // against the new camera list.
            LoadPluginConfiguration();
            m_pluginConfigChanged = true;
        }

        protected override void Dispose(bool disposing)
        {
            // Only signals the threads and does not wait for them, so a pass already under way may
            // finish after the handlers below are removed.
            StopPluginThreads();
            Engine.EntitiesInvalidated -= EngineOnEntitiesInvalidated;
            Engine.EntitiesRemoved -= OnEntitiesRemoved;
            AppDomain.CurrentDomain.AssemblyResolve -= OnCurrentDomainAssemblyResolve;
        }

        private Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Keeps the part of the full name before the first comma. For example, 'Foo.Bar,
                // Culture=neutral' gives 'Foo.Bar', which is looked up as Foo.Bar.dll in this
                // assembly's folder.
                var index = args.Name.Contains(",")
                    ? args.Name.IndexOf(",", StringComparison.Ordinal)
                    : args.Name.Length;
                if (dir != null)
                {
                    var file = Path.Combine(dir, args.Name.Substring(0, index) + ".dll");
                    if (File.Exists(file))
                    {
                        return Assembly.LoadFrom(file);
                    }
                }
            }
            catch
            {
                // Any failure, like a missing file, returns null, which reports the assembly as
                // not found by this handler.
                return null;
            }

            return null;
        }

        /// <summary>
        /// Because this is async void, an exception escaping it could not be observed by the
        /// caller, so everything is caught here. QueryManager already reports its own failures to
        /// the engine as a failed completion.
        /// </summary>
        protected override async void OnQueryReceived(ReportQueryReceivedEventArgs args)
        {
            try
            {
                await m_queryManager.OnQueryReceived(args, m_pluginConfig);
            }
            catch (Exception engineException)
            {
                // ignored
            }
        }

        protected override void OnQueryCancelled(ReportQueryCancelledEventArgs args)
        {
            // Only records the cancellation. A running query notices it at its next check, before
            // starting or before its next row.
            m_queryManager.OnQueryCancelled(args);
        }
    }

    internal class ServerPluginDescriptor : PluginDescriptor
    {
        public override string Description => "Ixdalin Object Search plugin";

        public override string Name => "Ixdalin Object Search";

        public override Guid PluginGuid => Globals.PririLioGuid;

        /// <summary>
        /// The default configuration text is the serialized default PluginConfig, which matches the
        /// fallback in LoadPluginConfiguration.
        /// </summary>
        public override string SpecificDefaultConfig =>
            SerializationHelper.SerializeToString(PluginCommon.PluginConfig.GetDefaultConfig());
    }
}
