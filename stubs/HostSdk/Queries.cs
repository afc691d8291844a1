// Stand-in for the host SDK's report manager and queries: the engine's configuration and video
// thumbnail queries run on what the engine holds, and custom report queries are delivered to the
// plug-ins that support them, whose results and completions the host side collects.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Genetec.Sdk.Events;
using Genetec.Sdk.EventsArgs;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Queries.EventArgs;

namespace Genetec.Sdk.Queries
{
    public enum ReportType
    {
        EntityConfiguration,
        VideoThumbnail
    }

    public enum ReportQueryType
    {
        Custom
    }

    public enum ReportError
    {
        Unknown
    }

    public class QueryResultError
    {
    }

    public class ReportQueryResults
    {
        public Guid QuerySource { get; set; }
        public DataSet Results { get; set; }
        public ReportQueryType ReportQueryType { get; set; }
        public bool Succeeded { get; set; }
        public Guid ResultSource { get; set; }
        public QueryResultError Error { get; set; }
    }

    public abstract class ReportQuery
    {
        public Guid QueryId { get; } = Guid.NewGuid();

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int QueryTimeout { get; set; }

        /// <summary>
        /// This stub never applies QueryTimeout: Query runs to the end however long it takes, where
        /// the SDK ends a query that passes its timeout.
        /// </summary>
        public QueryCompletedEventArgs Query()
        {
            return new QueryCompletedEventArgs(Run());
        }

        public IAsyncResult BeginQuery(AsyncCallback callback, object state)
        {
            var task = Task.Run(() => Query());
            if (callback != null)
            {
                task.ContinueWith(t => callback(t));
            }
            return task;
        }

        public QueryCompletedEventArgs EndQuery(IAsyncResult asyncResult)
        {
            return ((Task<QueryCompletedEventArgs>)asyncResult).Result;
        }

        protected abstract DataTable Run();
    }

    /// <summary>
    /// Lists the engine's entities of the filtered types, their Guid in the first column.
    /// </summary>
    public class EntityConfigurationQuery : ReportQuery
    {
        private readonly Engine m_engine;

        internal EntityConfigurationQuery(Engine engine)
        {
            m_engine = engine;
        }

        public List<EntityType> EntityTypeFilter { get; } = new List<EntityType>();

        protected override DataTable Run()
        {
            var table = new DataTable();
            table.Columns.Add("Guid", typeof(Guid));
            foreach (var entity in m_engine.GetEntities(EntityTypeFilter))
            {
                table.Rows.Add(entity.Guid);
            }
            return table;
        }
    }

    /// <summary>
    /// A query for a plug-in's custom report. The host delivers it with ReportManager.SendQuery.
    /// </summary>
    public class CustomQuery : ReportQuery
    {
        public Guid CustomReportId { get; set; }
        public IList<Guid> QueryEntities { get; set; } = new List<Guid>();
        public string FilterData { get; set; }
        public TimeRange TimeRange { get; set; }

        protected override DataTable Run()
        {
            // Query on a custom query throws in this stub; in the SDK it reaches the plug-in
            // serving the report and returns its results.
            throw new NotSupportedException("A custom query is answered by the plug-in that supports its report.");
        }
    }

    public class ReportManager
    {
        private readonly Engine m_engine;
        private readonly List<Plugin.Plugin> m_plugins = new List<Plugin.Plugin>();

        internal ReportManager(Engine engine)
        {
            m_engine = engine;
        }

        /// <summary>
        /// Host side: what the plug-ins send back, results and completions.
        /// </summary>
        public event EventHandler<QueryResultSentEventArgs> QueryResultSent;

        public ReportQuery CreateReportQuery(ReportType reportType)
        {
            switch (reportType)
            {
                case ReportType.EntityConfiguration:
                    return new EntityConfigurationQuery(m_engine);
                case ReportType.VideoThumbnail:
                    return new Video.VideoThumbnailQuery(m_engine);
                default:
                    return null;
            }
        }

        public void SendQueryResult(int messageId, ReportQueryResults results)
        {
            QueryResultSent?.Invoke(this, new QueryResultSentEventArgs(messageId, results));
        }

        public void SendQueryCompleted(int messageId, Guid querySource, Guid resultSource, bool success)
        {
            QueryResultSent?.Invoke(this, new QueryResultSentEventArgs(messageId, success, null));
        }

        public void SendQueryCompleted(int messageId, Guid querySource, Guid resultSource, bool success, ReportError error, string errorMessage)
        {
            QueryResultSent?.Invoke(this, new QueryResultSentEventArgs(messageId, success, errorMessage));
        }

        /// <summary>
        /// Host side: delivers the query to every running plug-in that supports its report.
        /// </summary>
        public void SendQuery(int messageId, Guid querySource, CustomQuery query)
        {
            foreach (var plugin in SupportingPlugins(query))
            {
                plugin.ReceiveQuery(new ReportQueryReceivedEventArgs(query, messageId, querySource));
            }
        }

        /// <summary>
        /// Host side: tells the plug-ins that support the query's report that it is cancelled.
        /// </summary>
        public void CancelQuery(int messageId, CustomQuery query)
        {
            foreach (var plugin in SupportingPlugins(query))
            {
                plugin.CancelQuery(new ReportQueryCancelledEventArgs(messageId, query.QueryId));
            }
        }

        internal void Register(Plugin.Plugin plugin)
        {
            lock (m_plugins)
            {
                m_plugins.Add(plugin);
            }
        }

        internal void Unregister(Plugin.Plugin plugin)
        {
            lock (m_plugins)
            {
                m_plugins.Remove(plugin);
            }
        }

        private List<Plugin.Plugin> SupportingPlugins(CustomQuery query)
        {
            lock (m_plugins)
            {
                return m_plugins.Where(p => p.SupportedQueries.Contains(ReportQueryType.Custom) &&
                                            p.SupportedCustomReports.Contains(query.CustomReportId)).ToList();
            }
        }
    }
}

namespace Genetec.Sdk.Queries.Video
{
    /// <summary>
    /// Takes each camera's recorded picture, scaled to the asked width, as a JPEG thumbnail.
    /// </summary>
    public class VideoThumbnailQuery : ReportQuery
    {
        private readonly Engine m_engine;
        private readonly List<Tuple<Guid, int>> m_ranges = new List<Tuple<Guid, int>>();

        internal VideoThumbnailQuery(Engine engine)
        {
            m_engine = engine;
        }

        /// <summary>
        /// The archive holds one picture per camera, so a range gives at most one thumbnail.
        /// </summary>
        public void AddTimestampRange(Guid cameraGuid, DateTime start, DateTime end, int count, int width)
        {
            // Start, end and count are ignored in this stub; the SDK returns up to count
            // thumbnails spread between start and end.
            m_ranges.Add(Tuple.Create(cameraGuid, width));
        }

        protected override DataTable Run()
        {
            var table = new DataTable();
            table.Columns.Add("Thumbnail", typeof(byte[]));
            foreach (var range in m_ranges)
            {
                var picture = m_engine.Archive.GetPicture(range.Item1);
                if (picture == null)
                {
                    continue;
                }
                lock (picture)
                {
                    var height = Math.Max(1, picture.Height * range.Item2 / picture.Width);
                    using (var thumbnail = new Bitmap(picture, range.Item2, height))
                    using (var stream = new MemoryStream())
                    {
                        thumbnail.Save(stream, ImageFormat.Jpeg);
                        table.Rows.Add(stream.ToArray());
                    }
                }
            }
            return table;
        }
    }
}

namespace Genetec.Sdk.Queries.EventArgs
{
    /// <summary>
    /// Host side: a plug-in sent results for a query, or its completion.
    /// </summary>
    public class QueryResultSentEventArgs : System.EventArgs
    {
        public QueryResultSentEventArgs(int messageId, ReportQueryResults results)
        {
            MessageId = messageId;
            Results = results;
        }

        public QueryResultSentEventArgs(int messageId, bool succeeded, string errorMessage)
        {
            MessageId = messageId;
            IsCompletion = true;
            Succeeded = succeeded;
            ErrorMessage = errorMessage;
        }

        public int MessageId { get; }

        /// <summary>
        /// Null for a completion.
        /// </summary>
        public ReportQueryResults Results { get; }
        public bool IsCompletion { get; }
        public bool Succeeded { get; }
        public string ErrorMessage { get; }
    }
}

namespace Genetec.Sdk.Events
{
    public class QueryCompletedEventArgs : System.EventArgs
    {
        public QueryCompletedEventArgs(DataTable data)
        {
            Data = data;
        }

        public DataTable Data { get; }
    }
}

namespace Genetec.Sdk.EventsArgs
{
    public class ReportQueryReceivedEventArgs : EventArgs
    {
        public ReportQueryReceivedEventArgs(Queries.ReportQuery query, int messageId, Guid querySource)
        {
            Query = query;
            MessageId = messageId;
            QuerySource = querySource;
        }

        public Queries.ReportQuery Query { get; }
        public int MessageId { get; }

        /// <summary>
        /// The client that sent the query.
        /// </summary>
        public Guid QuerySource { get; }
    }

    public class ReportQueryCancelledEventArgs : EventArgs
    {
        public ReportQueryCancelledEventArgs(int messageId, Guid queryId)
        {
            MessageId = messageId;
            QueryId = queryId;
        }

        public int MessageId { get; }
        public Guid QueryId { get; }
    }
}

namespace Genetec.Sdk.Entities.Utilities
{
    public class TimeRange
    {
        public TimeRange(DateTime dateTime, TimeSpan timeSpan)
        {
            DateTime = dateTime;
            TimeSpan = timeSpan;
        }

        /// <summary>
        /// The start, UTC.
        /// </summary>
        public DateTime DateTime { get; }
        public TimeSpan TimeSpan { get; }
    }
}
