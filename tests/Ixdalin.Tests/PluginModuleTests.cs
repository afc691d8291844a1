/*
 * Starts PluginModule on a TestHost engine with a role configuration naming its cameras, then
 * drives it through custom report queries. Report sends a query and polls m_sent, which the
 * ReportManager's QueryResultSent handler fills, until a completion arrives for that message id.
 * The tests cover stored analytics and notification rows with snapshots, narrowing to the role's
 * cameras, starting without a region value, a query cancelled before it is sent, and a removed
 * camera leaving the configuration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using AutoMapper;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Queries.EventArgs;
using Genetec.Sdk.Workflows;
using Microsoft.Win32;
using MiviVel;
using PluginCommon;
using PluginCommon.Filters;
using PluginPersistence.Contracts;
using Xunit;

namespace Ixdalin.Tests
{
    /// <summary>
    /// PluginModule as the host drives it: its role, its database, its threads and its queries.
    /// </summary>
    public class PluginModuleTests
    {
        /// <summary>
        /// Ticks every class box; the stored-events test expects this filter to return all 13 rows.
        /// </summary>
        private static readonly IxdalinCameraReportFilter AllClasses = new IxdalinCameraReportFilter
        {
            IsCheckedHuman = true, IsCheckedVehicle = true, IsCheckedBus = true,
            IsCheckedCar = true, IsCheckedBike = true, IsCheckedBicycle = true
        };

        private readonly TestHost m_host = new TestHost();
        /// <summary>
        /// The event handler and Sent both lock this list, since Report polls it while results are
        /// being added.
        /// </summary>
        private readonly List<QueryResultSentEventArgs> m_sent = new List<QueryResultSentEventArgs>();
        private Role m_role;
        /// <summary>
        /// Pre-incremented for each query, so each report's messages can be picked out by
        /// MessageId.
        /// </summary>
        private int m_messageId;

        /// <summary>
        /// Starts the plug-in for a role whose configuration already lists the cameras, in the
        /// United States (GeoId 244).
        /// </summary>
        private PluginModule Start(params Camera[] configured)
        {
            // Set before the plug-in starts; the stored-events test then expects speeds in mph.
            Registry.CurrentUser.CreateSubKey(@"Control Panel\International\Geo").SetValue("Nation", "244");
            Mapper.Reset();
            m_role = PluginLoader.CreateRole(m_host.Engine, typeof(PluginModule));
            m_role.SpecificConfiguration = SerializationHelper.SerializeToString(new PluginConfig { CameraList = configured.Select(c => c.Guid).ToList() });
            var plugin = PluginLoader.Start<PluginModule>(m_host.Engine, m_role);
            // Subscribed after Start; queries are sent only later, so no result is missed.
            m_host.Engine.ReportManager.QueryResultSent += (sender, e) =>
            {
                lock (m_sent)
                {
                    m_sent.Add(e);
                }
            };
            return plugin;
        }

        /// <summary>
        /// What the plug-in sent back for the query, up to its completion.
        /// </summary>
        private List<QueryResultSentEventArgs> Report(IxdalinCameraReportFilter filter, bool cancelFirst = false)
        {
            var messageId = ++m_messageId;
            var query = new CustomQuery
            {
                CustomReportId = Globals.IxdalinMetadataSearchReportGuid,
                FilterData = SerializationHelper.SerializeToString(filter),
                TimeRange = new TimeRange(DateTime.MinValue, TimeSpan.MaxValue),
                QueryEntities = m_host.Cameras.Select(c => c.Guid).ToList()
            };
            if (cancelFirst)
            {
                // Cancelled before sending: the cancellation test expects this id to get only its
                // completion.
                m_host.Engine.ReportManager.CancelQuery(messageId, query);
            }
            m_host.Engine.ReportManager.SendQuery(messageId, Guid.NewGuid(), query);
            // Polls at most 100 times at 50 ms, about five seconds, and returns whatever arrived
            // even without a completion.
            for (int i = 0; i < 100 && !Sent(messageId).Any(e => e.IsCompletion); i++)
            {
                Thread.Sleep(50);
            }
            return Sent(messageId);
        }

        private List<QueryResultSentEventArgs> Sent(int messageId)
        {
            lock (m_sent)
            {
                return m_sent.Where(e => e.MessageId == messageId).ToList();
            }
        }

        [Fact]
        public void ConfiguredCamerasMetadataIsStoredWithThumbnailsAndAnswersTheReport()
        {
            // Ten analytics frames plus three notifications make the 13 rows expected below.
            var frames = Enumerable.Range(0, 10).Select(i => Frames.Street(Frames.Start.AddMinutes(5 * i))).Concat(new[]
            {
                Frames.Notification(Frames.Start.AddMinutes(1), "tns1:VideoSource/MotionAlarm"),
                Frames.Notification(Frames.Start.AddMinutes(2), "tns1:RuleEngine/CrossingLine/Entry"),
                Frames.Notification(Frames.Start.AddMinutes(3), "tns1:RuleEngine/ObjectInField")
            }).ToArray();
            var street = m_host.AddCamera("Street", frames);
            // Same frames, but this camera is left out of the role configuration.
            var unconfigured = m_host.AddCamera("Unconfigured", frames);

            using (var plugin = Start(street))
            {
                Assert.Equal("Ixdalin Metadata Search Plugin is up and running", plugin.State.Description);

                // The first fetch comes 30 s after the start.
                List<QueryResultSentEventArgs> sent = null;
                // The first wait covers the 30 s delay; later rounds retry every 500 ms, up to 59
                // more times, until all 13 rows are stored.
                for (int i = 0; i < 60 && (sent == null || sent[0].Results.Results.Tables[0].Rows.Count < 13); i++)
                {
                    Thread.Sleep(i == 0 ? 30000 : 500);
                    sent = Report(AllClasses);
                }

                // One result message and one completion.
                Assert.Equal(2, sent.Count);
                var rows = sent[0].Results.Results.Tables[0].Rows.Cast<DataRow>().ToList();
                Assert.Equal(13, rows.Count);
                Assert.All(rows, r => Assert.Equal(street.Guid, (Guid)r["CameraName"]));
                Assert.All(rows, r => Assert.NotEmpty((byte[])r["Snapshot"]));
                // mph follows from the region set in Start and matches the mph case of the parser
                // test.
                Assert.Contains(rows.Select(r => (string)r["CustomTag"]), t => t.Contains("Detected speeds :  22mph 27mph 18mph"));
                Assert.True(sent[1].IsCompletion && sent[1].Succeeded);

                var tags = Report(new IxdalinCameraReportFilter { IsMotionAlarm = true, IsCrossingLine = true, IsCheckedObject = true })[0]
                    .Results.Results.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["CustomTag"]).OrderBy(t => t);
                // The crossing-line topic becomes "CrossingLine: Entry"; the other topics keep
                // only their last segment.
                Assert.Equal(new[] { "CrossingLine: Entry", "MotionAlarm", "ObjectInField" }, tags);

                // The unconfigured camera recorded the same frames, yet nothing of it was stored.
                Assert.Empty(((IDbManager)plugin.DatabaseManager).GetAllEventsWithFilters(new[] { unconfigured.Guid }, DateTime.MinValue, DateTime.UtcNow, AllClasses));

                // Only the role's cameras are searched, whatever the query names.
                m_role.SpecificConfiguration = SerializationHelper.SerializeToString(PluginConfig.GetDefaultConfig());
                // Invalidating the role makes the plug-in reload the default configuration, after
                // which the report finds no rows.
                m_host.Engine.RaiseEntityInvalidated(m_role.Guid, false);
                Assert.Empty(Report(AllClasses)[0].Results.Results.Tables[0].Rows);
            }
        }

        [Fact]
        public void StartsWhenTheRegionIsMissing()
        {
            // Passing false stops DeleteValue from throwing when the value is already absent.
            Registry.CurrentUser.CreateSubKey(@"Control Panel\International\Geo").DeleteValue("Nation", false);
            Mapper.Reset();
            using (var plugin = PluginLoader.Start<PluginModule>(m_host.Engine, PluginLoader.CreateRole(m_host.Engine, typeof(PluginModule))))
            {
                Assert.Equal("Ixdalin Metadata Search Plugin is up and running", plugin.State.Description);
            }
        }

        [Fact]
        public void CancelledQuerySendsOnlyItsCompletion()
        {
            using (Start(m_host.AddCamera("Street")))
            {
                var cancelled = Report(AllClasses, cancelFirst: true);
                Assert.True(cancelled.Single().IsCompletion && cancelled.Single().Succeeded);
                // A later query with a fresh id still gets both its result and its completion.
                Assert.Equal(2, Report(AllClasses).Count);
            }
        }

        [Fact]
        public void RemovedCameraLeavesTheRoleConfiguration()
        {
            var gate = m_host.AddCamera("Gate");
            var street = m_host.AddCamera("Street");
            using (Start(gate, street))
            {
                // Only the engine entity is removed; the assertion shows the plug-in rewrites the
                // role configuration itself.
                m_host.Engine.RemoveEntity(gate.Guid);

                Assert.Equal(new[] { street.Guid }, SerializationHelper.DeserializeFromString<PluginConfig>(m_role.SpecificConfiguration).CameraList);
            }
        }
    }
}
