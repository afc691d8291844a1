/*
 * Defines the search report page and the descriptor that registers it. The page turns on the
 * built-in camera entity filter and time range filter, adds CameraReportFilterRedirect as its
 * custom filter, and declares the result columns. Saving and loading a report pass through the
 * custom filter's FilterDataProxy string, converted to and from bytes. The descriptor keeps the
 * engine from Initialize and uses it to decide whether the current user may open the page.
 */
using PririLio.CameraReport.Filter;
using PririLio.Converters;
using Genetec.Sdk;
using Genetec.Sdk.Diagnostics.Logging.Core;
using Genetec.Sdk.Workspace.Pages;
using PluginCommon;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;

namespace PririLio.CameraReport
{
    /// <summary>
    /// Ties this page to SearchReportPageDescriptor, which supplies its name, identifier and access
    /// check.
    /// </summary>
    [Page(typeof(SearchReportPageDescriptor))]
    public class SearchReportPage : ReportPage
    {
        #region Filter

        /// <summary>
        /// Created lazily by CustomFilter; Serialize and Deserialize dereference it, so
        /// CustomFilter must have been read before either runs.
        /// </summary>
        private CameraReportFilterRedirect m_filter;

        #endregion

        #region Overrides of ReportPage
        private const int ImageMaxWidth = 400;
        private const int ImageMaxHeight = 300;
        private const int ColumnInitWidth = 200;

        protected override bool DisplayEntityFilter
        {
            get { return true; }
        }

        protected override bool DisplayTimeRangeFilter
        {
            get { return true; }
        }

        protected override List<EntityType> EntityTypes
        {
            // The entity filter picks the cameras whose events are searched.
            get { return new List<EntityType> { EntityType.Camera }; }
        }


        public override List<ReportField> Fields
        {
            get
            {
                var reportFields = new List<ReportField>();
                
                // Snapshot images are capped at 400 by 300 in a column that starts 200 wide.
                reportFields.Add(new ReportField
                {
                    Name = "Snapshot",
                    DisplayName = "Snapshot",
                    Type = ReportFieldType.Image,
                    ImageMaxWidth = ImageMaxWidth,
                    ImageMaxHeight = ImageMaxHeight,
                    InitialWidth = ColumnInitWidth,
                });

                // CameraName and EventTime are flagged IsSource, unlike the other columns.
                reportFields.Add(new ReportField
                {
                    Name = "CameraName",
                    DisplayName = "Camera Name",
                    Type = ReportFieldType.String,
                    IsSource = true,
                    InitialWidth = ColumnInitWidth,
                });

                reportFields.Add(new ReportField
                {
                    Name = "EventTime",
                    DisplayName = "Event Time",
                    Type = ReportFieldType.DateTime,
                    IsSource = true,
                    InitialWidth = ColumnInitWidth,
                });

                // The scene description column starts at ImageMaxWidth, 400, rather than
                // ColumnInitWidth.
                reportFields.Add(new ReportField
                {
                    Name = "CustomTag",
                    DisplayName = "Scene description",
                    Type = ReportFieldType.Hyperlink,
                    InitialWidth = ImageMaxWidth,
                });

                // The five count columns start hidden and only 70 wide.
                reportFields.Add(new ReportField
                {
                    IsVisible = false,
                    Name = "CarCount",
                    DisplayName = "Car count",
                    Type = ReportFieldType.Int,
                    InitialWidth = 70,
                });

                reportFields.Add(new ReportField
                {
                    IsVisible = false,
                    Name = "BusCount",
                    DisplayName = "Bus count",
                    Type = ReportFieldType.Int,
                    InitialWidth = 70,
                });

                reportFields.Add(new ReportField
                {
                    IsVisible = false,
                    Name = "TruckCount",
                    DisplayName = "Truck count",
                    Type = ReportFieldType.Int,
                    InitialWidth = 70,
                });

                reportFields.Add(new ReportField
                {
                    IsVisible = false,
                    Name = "BikeCount",
                    DisplayName = "Bike count",
                    Type = ReportFieldType.Int,
                    InitialWidth = 70,
                });

                reportFields.Add(new ReportField
                {
                    IsVisible = false,
                    Name = "HumanCount",
                    DisplayName = "Person count",
                    Type = ReportFieldType.Int,
                    InitialWidth = 70,
                });

                return reportFields;
            }
        }

        protected override ReportFilter CustomFilter
        {
            get
            {
                // Builds the filter on first access with the workspace engine and returns the same
                // instance afterwards.
                return m_filter ?? (m_filter = new CameraReportFilterRedirect(Workspace.Sdk));
            }
        }

        protected override void Deserialize(byte[] data)
        {
            // Decodes with Encoding.Default, the same encoding Serialize uses, so a report saved
            // and loaded on the same machine round-trips; an empty array gives an empty string,
            // which the filter setter ignores.
            m_filter.FilterDataProxy = Encoding.Default.GetString(data);
        }

        protected override byte[] Serialize()
        {
            return Encoding.Default.GetBytes(m_filter.FilterDataProxy);
        }

        private Logger m_logger = Logger.CreateClassLogger(typeof(IxdalinObjectSearchClient));
        #endregion
    }

    public class SearchReportPageDescriptor : PageDescriptor
    {
        /// <summary>
        /// Engine set by Initialize; HasPrivilege and CheckPrivilege dereference it, so Initialize
        /// must run first.
        /// </summary>
        private IEngine m_sdk;

        public override void Initialize(IEngine sdk)
        {
            m_sdk = sdk;
        }

        public override ImageSource Thumbnail
        {
            get { return HelperFunc.GetIconImageSource(); }
        }

        public override string Name
        {
            get { return "Ixdalin Object Search Plugin"; }
        }

        public override Guid Type
        {
            get
            {
                return Globals.IxdalinMetadataSearchReportGuid;
            }
        }

        public override string Description
        {
            get { return "Ixdalin Object Search plugin"; }
        }

        public override Guid CategoryId
        {
            get { return new Guid("{789E8929-5211-47bc-B834-2F27513D332C}"); }
        }

        /// <summary>
        /// Connected users with no logged user record or with administrator rights pass outright.
        /// Otherwise the only privilege checked is AllowPlaybackVideo: if the user's list contains
        /// it with any state other than Allow the result is false, and if the list lacks it
        /// entirely the user passes. For example, a connected user whose playback privilege is
        /// denied gets false, while one with no entry for it gets true.
        /// </summary>
        public static bool CheckPrivilege(IEngine sdk)
        {
            if (sdk.LoggedUser == null)
                return sdk.IsConnected;

            if(sdk.LoggedUser.IsAdministrator)
                return sdk.IsConnected;

            foreach (var privilege in sdk.LoggedUser.Privileges)
            {
                if (privilege.PrivilegeGuid == Genetec.Sdk.SdkPrivilege.AllowPlaybackVideo.Id)
                    if (privilege.State != Genetec.Sdk.PrivilegeAccess.Allow)
                        return false;
            }

            return sdk.IsConnected;
        }

        private Logger m_logger = Logger.CreateClassLogger(typeof(IxdalinObjectSearchClient));
        public override bool HasPrivilege()
        {
            var hasPrivilege = CheckPrivilege(m_sdk);
            if (hasPrivilege) {
                m_logger.TraceInformation("User has privileges to run the Ixdalin Object Search Plugin");
            }
            else
            {
                m_logger.TraceError("User don't have the privileges to run the Ixdalin Object Search Plugin");
            }
            // Connection state is checked again here on top of CheckPrivilege, which already
            // includes it.
            return (m_sdk.IsConnected && hasPrivilege);
        }
               
    }
}
