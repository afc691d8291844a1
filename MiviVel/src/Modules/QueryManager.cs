/*
 * Answers report queries sent to the plugin role and records when they are cancelled. A query for
 * the metadata search report is narrowed to the cameras in the plugin configuration and passed to
 * the camera report processor. With it go two lambdas: one checks the shared cancellation cache,
 * and one forwards each result batch to the engine's report manager. Completion is sent
 * afterwards, either as success or as failure carrying the exception message.
 */
using System;
using System.Threading.Tasks;
using Genetec.Sdk;
using Genetec.Sdk.EventsArgs;
using Genetec.Sdk.Queries;
using System.Runtime.Caching;
using System.Data;
using System.Collections.Generic;
using MiviVel.Reports;
using Genetec.Sdk.Entities;
using PluginPersistence.Contracts;

namespace MiviVel.Modules
{
    public class QueryManager
    {
        /// <summary>
        /// The report processor calls back with this signature. The lambda in OnQueryReceived wraps
        /// its four arguments into one ReportQueryResults addressed to the originating message.
        /// </summary>
        public delegate void SendQueryResultBatch(DataSet resultDataSet, bool succeeded,
            QueryResultError queryResultError, ReportQueryType queryType);

        private readonly IEngine m_engine;
        private readonly Guid m_pluginGuid;
        /// <summary>
        /// Holds one key per cancelled request. OnQueryReceived reads it through the cancellation
        /// lambda, and OnQueryCancelled writes it.
        /// </summary>
        private readonly MemoryCache m_canceledQueryCache;
        private readonly IxdalinCameraReportProcessor m_cameraReportProcessor;

        public QueryManager(IEngine engine, Guid pluginGuid, IDbManager dbManager)
        {
            m_engine = engine;
            m_pluginGuid = pluginGuid;
            m_canceledQueryCache = new MemoryCache(name: "CanceledQueryCache");
            m_cameraReportProcessor = new IxdalinCameraReportProcessor(dbManager, m_engine);
        }

        public async Task OnQueryReceived(ReportQueryReceivedEventArgs args, PluginCommon.PluginConfig pluginConfig)
        {
            try
            {
                var query = args.Query as CustomQuery;
                // The 'as' cast yields null for queries that are not custom queries. Those
                // queries, and custom queries for any other report id, skip processing and only
                // receive a successful completion.
                if (query?.CustomReportId != null &&
                    query.CustomReportId == PluginCommon.Globals.IxdalinMetadataSearchReportGuid)
                {
                    // Keeps only the requested cameras that are configured for search. For
                    // example, QueryEntities {A, B} with CameraList {B, C} leaves {B}.
                    var filteredCameras = new List<Guid>();
                    foreach (var gid in query.QueryEntities)
                    {
                        if (pluginConfig.CameraList.Contains(gid))
                        {
                            filteredCameras.Add(gid);
                        }
                    }

                    // This call runs synchronously, so every result batch it sends goes out before
                    // the completion below.
                    m_cameraReportProcessor.ProcessCameraReportCustomQuery(query, filteredCameras,
                        () => m_canceledQueryCache.Contains(GetMemoryCacheKeyFor(args.MessageId, args.Query.QueryId)),
                        (resultDataSet, succeeded, queryResultError, queryType) =>
                        {
                            m_engine.ReportManager.SendQueryResult(args.MessageId, new ReportQueryResults
                            {
                                QuerySource = args.QuerySource,
                                Results = resultDataSet,
                                ReportQueryType = queryType,
                                Succeeded = succeeded,
                                ResultSource = m_pluginGuid,
                                Error = queryResultError,
                            });
                        });
                }

                await Task.Delay(1);

                // Sent as success even when the processor returned early because the query was
                // cancelled or the store returned null.
                m_engine.ReportManager.SendQueryCompleted(args.MessageId, args.QuerySource, m_pluginGuid,
                    true);
            }
            catch (Exception engineException)
            {
                m_engine.ReportManager.SendQueryCompleted(args.MessageId, args.QuerySource, m_pluginGuid,
                    false,
                    ReportError.Unknown,
                    engineException.Message);
            }
        }

        public void OnQueryCancelled(ReportQueryCancelledEventArgs args)
        {
            // The entry expires two minutes after the cancel, so a query still running after that
            // no longer sees itself as cancelled.
            var policy = new CacheItemPolicy
            {
                AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(2)
            };

            // The stored value is never read; only the presence of the key matters. Add does not
            // overwrite a key that is already present.
            m_canceledQueryCache.Add(GetMemoryCacheKeyFor(args.MessageId, args.QueryId), string.Empty, policy);
        }

        private string GetMemoryCacheKeyFor(int messageId, Guid queryId)
        {
            // Must match the key built in the cancellation lambda in OnQueryReceived, where the
            // message id and query id together identify one request.
            return $"{queryId} {messageId}";
        }
    }
}
