/*
 * Custom filter for the search report, backed by a CameraReportFilterViewModel that holds the
 * actual criteria and a CameraReportFilterView that displays them. The constructor makes every
 * view model property change call OnModified, then builds the view on that same view model.
 * FilterData turns the view model's IxdalinCameraReportFilter into a string and back.
 * FilterDataProxy exposes that string publicly so the report page can save and restore it.
 * Initialize hands the engine to the view model when the host calls it.
 */
using PluginCommon;
using PluginCommon.Filters;
using Genetec.Sdk;
using Genetec.Sdk.Diagnostics.Logging.Core;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Workspace.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace PririLio.CameraReport.Filter
{
    internal class CameraReportFilterRedirect : ReportFilter
    {
        #region Fields

        /// <summary>
        /// Backing field for SelectedCamera; null until a camera is assigned.
        /// </summary>
        private CameraModel m_selectedCameraModel;

        #endregion

        #region Properties

        protected override string FilterName
        {
            get { return "Ixdalin Object Search"; }
        }

        protected override bool IsMandatory
        {
            get { return true; }
        }

        // Engine
        private IEngine m_sdkEngine { get; set; }

        // View and ViewModel
        public CameraReportFilterViewModel CameraReportFilterViewModel { get; set; }

        public string FilterDataProxy
        {
            get { return FilterData; }
            set { FilterData = value; }
        }

        // List of displayed cameras
        public ObservableCollection<CameraModel> Cameras { get; set; }

        public CameraModel SelectedCamera
        {
            get
            {
                return m_selectedCameraModel;
            }

            set
            {
                // Assigning a camera with the same Guid as the current one keeps the existing
                // instance, so a new object for an already selected camera is dropped.
                if (m_selectedCameraModel != null && m_selectedCameraModel.CameraGuid == value.CameraGuid)
                {
                    return;
                }
                m_selectedCameraModel = value;
            }
        }

        private Guid SelectedCameraGuid
        {
            // Falls back to Guid.Empty when no camera is selected.
            get { return SelectedCamera?.CameraGuid ?? Guid.Empty; }
        }

        protected override string FilterData
        {
            get
            {
                return SerializationHelper.SerializeToString(CameraReportFilterViewModel.IxdalinCameraReportFilter);
            }
            set
            {
                // Blank input, or a string that deserializes to null, leaves the view model's
                // current filter in place, so loading an empty saved report keeps whatever filter
                // is already there.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    IxdalinCameraReportFilter filter = SerializationHelper.DeserializeFromString<IxdalinCameraReportFilter>(value);
                    if (filter != null)
                    {
                        CameraReportFilterViewModel.IxdalinCameraReportFilter = filter;
                    }
                }
            }
        }

        private readonly MediaPlayer m_mediaPlayer = new MediaPlayer();

        #endregion

        #region CTors

        public CameraReportFilterRedirect(IEngine sdkEngine)
        {
            m_sdkEngine = sdkEngine;

            // subscribe to m_sdkEngine.LoginManager.LoggedOn and LogonFailed
            m_sdkEngine.LoginManager.LoggedOn += OnSdkengine_LoggedOn;
            m_sdkEngine.LoginManager.LogonFailed += OnSdkengine_LogonFailed;

            // Must exist before Content is built and before any FilterData access, since both
            // dereference it.
            CameraReportFilterViewModel = new CameraReportFilterViewModel();

            CameraReportFilterViewModel.PropertyChanged += (d, e) =>
            {
                base.OnModified();
            };

            Content = new CameraReportFilterView( // View
                CameraReportFilterViewModel);

            // Marks the filter modified once at construction, even before any property has
            // changed.
            base.OnModified();
        }

        private void OnSdkengine_LoggedOn(object sender, LoggedOnEventArgs e)
        {
        }

        private void OnSdkengine_LogonFailed(object sender, LogonFailedEventArgs e)
        {
        }

        #endregion

        protected override void Initialize()
        {
            CameraReportFilterViewModel.Initialize(m_sdkEngine);
        }
    }
}
