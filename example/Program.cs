/*
 * Sets up a simulated host for the plug-in and drives it from standard input. Each sub-folder of
 * the data folder (the first argument, or "sample") becomes a unit and a camera with one metadata
 * stream, which gets the folder's XML files as frames and picture.png as its picture. It then
 * creates and starts the plug-in role, stores a configuration naming every camera, and raises the
 * role's invalidation. Commands come one per line. The report and cancel commands block on
 * s_completed until OnQueryResultSent sees the query's completion, so only one query is ever
 * outstanding. The program exits on quit or at end of input, disposing the plug-in either way.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Media.Video;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Queries.EventArgs;
using Genetec.Sdk.Workflows;
using Microsoft.Win32;
using MiviVel;
using PluginCommon;
using PluginPersistence.Contracts;

namespace IxdalinExample
{
    /// <summary>
    /// Plays the host's part: one camera per sub-folder of the data folder, its ONVIF metadata
    /// frames recorded in the archive with its picture, the plug-in role, and then the commands.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The metadata type that each camera's single stream is declared with.
        /// </summary>
        private static readonly Guid s_onvifMetadata = new Guid("b23f13aa-1f1d-4d87-865a-d1d706584504");
        /// <summary>
        /// The source Guid passed with every query this program sends.
        /// </summary>
        private static readonly Guid s_querySource = Guid.NewGuid();
        private static readonly Engine s_engine = new Engine();
        private static readonly List<Camera> s_cameras = new List<Camera>();
        /// <summary>
        /// Set by OnQueryResultSent only on a completion message. Because it auto-resets, each
        /// WaitOne in the command loop consumes exactly one completion.
        /// </summary>
        private static readonly AutoResetEvent s_completed = new AutoResetEvent(false);
        /// <summary>
        /// Incremented before each query, so the first query gets message id 1.
        /// </summary>
        private static int s_messageId;

        public static int Main(string[] args)
        {
            // Base time for the frames: frame i is stamped i*10 ms after it, so frame 3 sits 30 ms
            // after the base.
            var recorded = DateTime.UtcNow.AddSeconds(-30);
            // Ordinal ordering fixes the order of the cameras in s_cameras, whatever order the
            // file system lists the folders in.
            foreach (var folder in Directory.GetDirectories(args.Length > 0 ? args[0] : "sample").OrderBy(f => f, StringComparer.Ordinal))
            {
                var unit = new VideoUnit { Name = Path.GetFileName(folder) + " unit", Manufacturer = "Ixdalin" };
                var camera = new Camera { Name = Path.GetFileName(folder), Unit = unit.Guid };
                // Exactly one stream is added here, which is why the recording below indexes
                // MetadataStreams[0].
                camera.MetadataStreams.Add(new MetadataStreamInfo(s_onvifMetadata, Guid.NewGuid()));
                s_engine.AddEntity(unit);
                s_engine.AddEntity(camera);
                // Files are sorted ordinally, not numerically: "10.xml" is recorded before
                // "2.xml".
                var frames = Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal).ToList();
                for (int i = 0; i < frames.Count; i++)
                {
                    s_engine.Archive.RecordFrame(camera.MetadataStreams[0].StreamId, recorded.AddMilliseconds(10 * i), File.ReadAllBytes(frames[i]));
                }
                // Each folder must hold picture.png; Image.FromFile throws when the file is
                // missing.
                s_engine.Archive.RecordPicture(camera.Guid, Image.FromFile(Path.Combine(folder, "picture.png")));
                s_cameras.Add(camera);
                Console.WriteLine($"camera {camera.Name}: {frames.Count} metadata frames recorded");
            }

            var role = PluginLoader.CreateRole(s_engine, typeof(PluginModule));

            // Mono keeps no Windows region: write the one the plug-in reads.
            Registry.CurrentUser.CreateSubKey(@"Control Panel\International\Geo")
                .SetValue("Nation", ConfigurationManager.AppSettings["RegionGeoId"]);

            var plugin = PluginLoader.Start<PluginModule>(s_engine, role);
            Console.WriteLine($"{role.Name} started: {plugin.State.Description}");
            // Subscribed before any query is sent, so no result messages are missed.
            s_engine.ReportManager.QueryResultSent += OnQueryResultSent;

            // What the configuration page saves, from another client.
            role.SpecificConfiguration = SerializationHelper.SerializeToString(new PluginConfig { CameraList = s_cameras.Select(c => c.Guid).ToList() });
            // Raised only after SpecificConfiguration is replaced, so subscribers read the new
            // camera list.
            s_engine.RaiseEntityInvalidated(role.Guid, false);
            PrintConfiguration(role);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Runs of spaces collapse, so "report  f.xml" still gives two words; blank lines
                // are skipped below.
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                switch (words[0])
                {
                    case "report":
                    case "cancel":
                        // Any words after the filter file are camera names that restrict the
                        // query; with none, every camera is queried.
                        var query = CreateQuery(File.ReadAllText(words[1]), words.Skip(2).ToList());
                        var messageId = Interlocked.Increment(ref s_messageId);
                        if (words[0] == "cancel")
                        {
                            // The cancellation for this message id is issued before the query is
                            // sent. The loop then waits for its completion just as for a report.
                            s_engine.ReportManager.CancelQuery(messageId, query);
                        }
                        s_engine.ReportManager.SendQuery(messageId, s_querySource, query);
                        s_completed.WaitOne();
                        break;
                    case "remove":
                        // First throws when no camera has that name. The camera stays in
                        // s_cameras, so later queries still list its Guid.
                        s_engine.RemoveEntity(s_cameras.First(c => c.Name == words[1]).Guid);
                        PrintConfiguration(role);
                        break;
                    case "cleanup":
                        // Only the first cleanup threshold is used; First throws when the manager
                        // offers none.
                        var threshold = plugin.DatabaseManager.GetDatabaseCleanupThresholds().First();
                        plugin.DatabaseManager.DatabaseCleanup(threshold.Name, int.Parse(words[1]));
                        Console.WriteLine($"cleanup {threshold.Name}: events stored more than {words[1]} days ago removed");
                        break;
                    case "status":
                        // The database manager must implement IDbManager for this cast to succeed.
                        Console.WriteLine("database " + ((IDbManager)plugin.DatabaseManager).GetStatus());
                        break;
                    case "wait":
                        // Fractional seconds are accepted, e.g. "wait 0.5".
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1])));
                        break;
                    case "quit":
                        plugin.Dispose();
                        return 0;
                    default:
                        Console.WriteLine("commands: report FILTERFILE [CAMERA...], cancel FILTERFILE, remove CAMERA, cleanup DAYS, status, wait SECONDS, quit");
                        break;
                }
            }
            plugin.Dispose();
            return 0;
        }

        /// <summary>
        /// The report's query over all time, for the named cameras or all of them.
        /// </summary>
        private static CustomQuery CreateQuery(string filterData, IList<string> cameraNames)
        {
            // DateTime.MinValue plus TimeSpan.MaxValue spans all time. With cameras a and b, the
            // names ["a"] give only a's Guid, and an unknown name gives an empty list.
            return new CustomQuery
            {
                CustomReportId = Globals.IxdalinMetadataSearchReportGuid,
                FilterData = filterData,
                TimeRange = new TimeRange(DateTime.MinValue, TimeSpan.MaxValue),
                QueryEntities = s_cameras.Where(c => cameraNames.Count == 0 || cameraNames.Contains(c.Name)).Select(c => c.Guid).ToList()
            };
        }

        /// <summary>
        /// Completion messages carry no rows; every other message prints the rows of the first
        /// result table.
        /// </summary>
        private static void OnQueryResultSent(object sender, QueryResultSentEventArgs e)
        {
            if (e.IsCompletion)
            {
                Console.WriteLine(e.Succeeded ? "completed, succeeded" : "completed, failed: " + e.ErrorMessage);
                s_completed.Set();
                return;
            }
            var rows = e.Results.Results.Tables[0].Rows;
            Console.WriteLine($"{rows.Count} events");
            foreach (DataRow row in rows)
            {
                // Gives 0 bytes when the column's value is not a byte array, such as DBNull.
                var snapshot = row["Snapshot"] as byte[];
                // A camera the engine no longer holds prints as an empty name. Newlines in
                // CustomTag are shown as " | " so each event stays on one line.
                Console.WriteLine($"  {s_engine.GetEntity((Guid)row["CameraName"])?.Name} {(DateTime)row["EventTime"]:yyyy-MM-dd HH:mm:ss} " +
                                  $"\"{((string)row["CustomTag"]).Replace("\n", " | ")}\" cars {row["CarCount"]} trucks {row["TruckCount"]} " +
                                  $"buses {row["BusCount"]} bikes {row["BikeCount"]} people {row["HumanCount"]} snapshot {snapshot?.Length ?? 0} bytes");
            }
        }

        private static void PrintConfiguration(Role role)
        {
            var configuration = SerializationHelper.DeserializeFromString<PluginConfig>(role.SpecificConfiguration);
            // Each Guid is shown by name, or as the Guid itself once the engine has dropped that
            // entity, e.g. after a remove.
            Console.WriteLine("role cameras: " + string.Join(", ", configuration.CameraList.Select(g => s_engine.GetEntity(g)?.Name ?? g.ToString())));
        }
    }
}
