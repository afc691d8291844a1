/*
 * Builds the result table for a metadata search report query. ProcessCameraReportCustomQuery reads
 * the filter from the query and fetches the matching stored events for the given cameras and time
 * window. It turns each event into a row, with its snapshot decoded into image bytes, and hands
 * the whole table to the caller's callback as one batch. The caller's cancellation check is
 * consulted before the work starts and before each row. EndDate turns the query's time range into
 * an end time, falling back to the current UTC time.
 */
using PluginCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PluginCommon.Models;
using Genetec.Sdk;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Queries;
using PluginPersistence.Contracts;
using MiviVel.Modules;

namespace MiviVel.Reports
{
    public class IxdalinCameraReportProcessor
    {
        /// <summary>
        /// Queried once per report, through GetAllEventsWithFilters.
        /// </summary>
        private readonly IDbManager m_dbManager;
        private readonly IEngine m_engine;

        public IxdalinCameraReportProcessor(IDbManager dbManager, IEngine engine)
        {
            m_dbManager = dbManager;
            m_engine = engine;
        }
        
         /// <summary>
         /// Sends a single batch holding every matching row of the given cameras. Nothing is sent if
         /// the query is cancelled before or during the row loop, or if the store returns null.
         /// </summary>
         public void ProcessCameraReportCustomQuery(CustomQuery query, IList<Guid> cameras, Func<bool> isQueryCancelled,
                    QueryManager.SendQueryResultBatch sendQueryResultBatch)
                {
                    if (isQueryCancelled())
                    {
                        return;
                    }
        
                    // Get cameras filter from query
                    PluginCommon.Filters.IxdalinCameraReportFilter cameraReportFilter = null;
        
                    // Without filter data, an empty filter object is used, and its defaults decide
                    // what matches.
                    if (query.FilterData != null)
                    {
                        cameraReportFilter = SerializationHelper.DeserializeFromString<PluginCommon.Filters.IxdalinCameraReportFilter>(query.FilterData); //deserialize report filter
                    }
                    else
                    {
                        cameraReportFilter = new PluginCommon.Filters.IxdalinCameraReportFilter();
                    }

                    // The window runs from the range's start to the result of EndDate.
                    var startDate = query.TimeRange.DateTime;
                    var endDate = EndDate(query.TimeRange);
        
                    var resultDataSet = new DataSet();
                    var resultDataTable = new DataTable();
        
                    resultDataSet.Tables.Add(resultDataTable);
                    // The receiver reads these column names and types. CameraName is typed Guid,
                    // not string.
                    resultDataTable.Columns.Add("Snapshot", typeof(byte[]));
                    resultDataTable.Columns.Add("CameraName", typeof(Guid));
                    // Values in this column are stored and serialized as UTC.
                    resultDataTable.Columns.Add("EventTime", typeof(DateTime)).DateTimeMode = DataSetDateTime.Utc;
                    resultDataTable.Columns.Add("CustomTag", typeof(String));
                    resultDataTable.Columns.Add("CarCount", typeof(int));
                    resultDataTable.Columns.Add("TruckCount", typeof(int));
                    resultDataTable.Columns.Add("BusCount", typeof(int));
                    resultDataTable.Columns.Add("BikeCount", typeof(int));
                    resultDataTable.Columns.Add("HumanCount", typeof(int));

                    // A null list sends nothing, while an empty list still sends a table with no
                    // rows.
                    var eventsList = m_dbManager.GetAllEventsWithFilters(cameras, startDate, endDate, cameraReportFilter); 
                    if (eventsList == null)
                        return;

                    //create output data set
                    foreach (var cameraEvent in eventsList)
                    {
                        // A cancel during the loop discards the rows built so far; nothing partial
                        // is sent.
                        if (isQueryCancelled())
                        {
                            return;
                        }

                        var row = resultDataTable.NewRow();

                        // A null or empty snapshot becomes DBNull in the Snapshot column.
                        if(string.IsNullOrEmpty(cameraEvent.Snapshot))
                        {
                            row["Snapshot"] = DBNull.Value;
                        }
                        else
                        {
                            // Text that is not valid base64, or bytes that are not a readable
                            // image, throw here. The exception reaches QueryManager, which reports
                            // the query as failed.
                            byte[] bytes = Convert.FromBase64String(cameraEvent.Snapshot);

                            Image image;
                            byte[] snapshotBytes;
                            using (MemoryStream ms = new MemoryStream(bytes))
                            {
                                // The image must be read while the stream is still open, so it is
                                // converted to bytes and disposed inside the using block.
                                image = Image.FromStream(ms);
                                snapshotBytes = image.ToByteArray();
                                image.Dispose();
                            }

                            row["Snapshot"] = snapshotBytes;
                        }
                        row["CameraName"] = cameraEvent.CameraName;
                        row["EventTime"] = cameraEvent.EventTime;
                        row["CustomTag"] = cameraEvent.CustomTag;
                        row["CarCount"] = cameraEvent.CarCount;
                        row["TruckCount"] = cameraEvent.TruckCount;
                        row["BusCount"] = cameraEvent.BusCount;
                        row["BikeCount"] = cameraEvent.BikeCount;
                        row["HumanCount"] = cameraEvent.HumanCount;
                        resultDataTable.Rows.Add(row);
                    }

                    //set data set to send back
                    sendQueryResultBatch(resultDataSet, true, new QueryResultError(), ReportQueryType.Custom);
                }
                
                /// <summary>
                /// Returns the end of the range, or the current UTC time when the range is missing,
                /// open, or starts now or later. For example, a start two hours ago with a one-hour
                /// span gives one hour ago.
                /// </summary>
                public DateTime EndDate(TimeRange range)
                {
                    var utcNow = DateTime.UtcNow;

                    DateTime end_date = utcNow;

                    // If time range is empty UI sets it to MinValue or MaxValue

                    if (range == null
                        || range.DateTime <= DateTime.MinValue
                        || range.DateTime >= utcNow
                        || range.TimeSpan >= TimeSpan.MaxValue)
                    {
                        return end_date;
                    }

                    try
                    {
                        // A sum beyond DateTime.MaxValue throws, and the catch below replaces it
                        // with the current UTC time.
                        end_date = range.DateTime + range.TimeSpan;
                    }
                    catch (Exception)
                    {
                        end_date = utcNow;
                    }

                    return end_date;
                }}

    public static class ImageExtensions
    {
        /// <summary>
        /// ImageConverter produces the encoded bytes of the image; the result is cast to byte[].
        /// </summary>
        public static byte[] ToByteArray(this Image image)
        {
            ImageConverter converter = new ImageConverter();
            return (byte[])converter.ConvertTo(image, typeof(Byte[]));
        }
    }
}
