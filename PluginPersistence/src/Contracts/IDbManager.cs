/*
 * Declares a database manager that reports its status, returns camera events filtered by selected
 * cameras, a time range and a report filter, and purges data older than a timestamp.
 */
using System;
using System.Collections.Generic;
using PluginCommon.Filters;
using PluginCommon.Models;

namespace PluginPersistence.Contracts
{
    public interface IDbManager
    {
        DbStatus GetStatus();
        IEnumerable<IxdalinCameraEvents> GetAllEventsWithFilters(IList<Guid> selectedCameras, DateTime startDateTime, DateTime endDateTime, IxdalinCameraReportFilter filter);
        void DeleteWithRetentionTimestamp(DateTime retentionTimeStamp);
    }
}
