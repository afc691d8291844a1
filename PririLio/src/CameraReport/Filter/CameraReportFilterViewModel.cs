/*
 * Wraps a camera report filter as a bindable view model: every filter-backed property reads from
 * and writes to the held filter, and each setter then raises PropertyChanged under its own name.
 * Replacing the whole filter through the IxdalinCameraReportFilter property raises one notice per
 * filter-backed property, so bound controls re-read all of them at once. SpeedValue is the only
 * list here and is fixed text that does not depend on the filter. Initialize stores the SDK engine
 * passed to it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using PluginCommon.Filters;
using PririLio.Properties;

namespace PririLio.CameraReport.Filter
{
    /// <summary>
    /// Exposes the fields of a IxdalinCameraReportFilter as bindable properties; all values live
    /// in that filter, not here, so swapping the filter changes what every property returns.
    /// </summary>
    public class CameraReportFilterViewModel : FrameworkElement, INotifyPropertyChanged
    {
        private List<string> m_speed;

        /// <summary>
        /// Starts as a fresh default filter, so before any filter is assigned the bindings show
        /// that instance's defaults instead of failing on null; assigning null later would make
        /// every forwarded getter and setter throw NullReferenceException.
        /// </summary>
        private IxdalinCameraReportFilter m_cameraReportFilter = new IxdalinCameraReportFilter();
        /// <summary>
        /// A private auto-property rather than a plain field; only Initialize assigns it.
        /// </summary>
        private IEngine m_sdkEngine { get; set; }

       

        public List<string> SpeedValue
        {
            get
            {
                // A new list on every read; a blank first entry precedes four speed bands in
                // ascending order.
                return new List<string>()
                {
                    "", "Speed less than 10km/hr",
                    "Speed between 10Km/hr and 40km/hr", "Speed between 40Km/hr and 60km/hr",
                    "Speed greater than 60km/hr"
                };
            }
            set
            {
                m_speed = value;
            }
        }

       
        /// <summary>
        /// An int held by the filter; nothing in this class maps it to a position in SpeedValue or
        /// to the speed bounds.
        /// </summary>
        public int SelectedSpeedValue
        {
            get
            {
                // Passes through to the current filter, so it follows whichever instance was last
                // assigned.
                return m_cameraReportFilter.SelectedSpeedValue;
            }
            set
            {
                // The value is written before the notice, so a handler that reads the property
                // gets the new value; no equality check is made, so assigning an unchanged value
                // still raises the event.
                m_cameraReportFilter.SelectedSpeedValue = value;
                OnPropertyChanged("SelectedSpeedValue");
            }
        }

        public string LowerSpeedValue
        {
            // Speed bounds stay strings as the filter holds them; nothing is parsed or checked
            // here.
            get => m_cameraReportFilter.LowerSpeedValue;
            set
            {
                m_cameraReportFilter.LowerSpeedValue = value;
                OnPropertyChanged("LowerSpeedValue");
            }
        }

        public string UpperSpeedValue
        {
            get => m_cameraReportFilter.UpperSpeedValue;
            set
            {
                m_cameraReportFilter.UpperSpeedValue = value;
                OnPropertyChanged("UpperSpeedValue");
            }
        }
        /// <summary>
        /// Each checkbox flag forwards to the bool of the same name on the filter and follows the
        /// same write-then-notify order; a new flag also needs its name added to
        /// CallAllPropertyChanged, or swapping filters leaves its control stale.
        /// </summary>
        public bool IsCheckedObject {
            get => m_cameraReportFilter.IsCheckedObject;
            set {
                m_cameraReportFilter.IsCheckedObject = value;
                OnPropertyChanged("IsCheckedObject");
            }
        }
        public bool IsMotionAlarm {
            get => m_cameraReportFilter.IsMotionAlarm;
            set {
                m_cameraReportFilter.IsMotionAlarm = value;
                OnPropertyChanged("IsMotionAlarm");
            }
        }
        
        public bool IsCrossingLine {
            get => m_cameraReportFilter.IsCrossingLine;
            set {
                m_cameraReportFilter.IsCrossingLine = value;
                OnPropertyChanged("IsCrossingLine");
            }
        }
        public bool IsCheckedFace {
            get => m_cameraReportFilter.IsCheckedFace;
            set {
                m_cameraReportFilter.IsCheckedFace = value;
                OnPropertyChanged("IsCheckedFace");
            }
        }
        public bool IsCheckedHuman {
            get => m_cameraReportFilter.IsCheckedHuman;
            set {
                m_cameraReportFilter.IsCheckedHuman = value;
                OnPropertyChanged("IsCheckedHuman");
            }
        }
        public bool IsCheckedVehicle {
            get => m_cameraReportFilter.IsCheckedVehicle;
            set {
                m_cameraReportFilter.IsCheckedVehicle = value;
                OnPropertyChanged("IsCheckedVehicle");
            }
        }
        public bool IsCheckedBus {
            get => m_cameraReportFilter.IsCheckedBus;
            set {
                m_cameraReportFilter.IsCheckedBus = value;
                OnPropertyChanged("IsCheckedBus");
            }
        }
        public bool IsCheckedCar {
            get => m_cameraReportFilter.IsCheckedCar;
            set {
                m_cameraReportFilter.IsCheckedCar = value;
                OnPropertyChanged("IsCheckedCar");
            }
        }
        public bool IsCheckedBike {
            get => m_cameraReportFilter.IsCheckedBike;
            set {
                m_cameraReportFilter.IsCheckedBike = value;
                OnPropertyChanged("IsCheckedBike");
            }
        }
        public bool IsCheckedBicycle {
            get => m_cameraReportFilter.IsCheckedBicycle;
            set {
                m_cameraReportFilter.IsCheckedBicycle = value;
                OnPropertyChanged("IsCheckedBicycle");
            }
        }

        /// <summary>
        /// Only stores the engine; no filter state is touched, so the call order relative to
        /// assigning a filter does not matter here.
        /// </summary>
        public void Initialize(IEngine sdkEngine)
        {
            m_sdkEngine = sdkEngine;
        }
        
        public IxdalinCameraReportFilter IxdalinCameraReportFilter
        {
            set
            {
                // Assigning the same instance raises no events; a different one makes bindings
                // re-read the properties named in CallAllPropertyChanged.
                if (ReferenceEquals(value, m_cameraReportFilter))
                {
                    return;
                }

                // Store before notifying so handlers read the new filter's values.
                m_cameraReportFilter = value;
                // Raises thirteen notices in turn, one for each filter-backed property.
                CallAllPropertyChanged();
            }

            // Returns the live instance, not a copy, so edits made directly on it raise no
            // notices; since handing the same object back is ignored by the setter, bindings stay
            // stale until a different instance is assigned.
            get => m_cameraReportFilter;
        }

        /// <summary>
        /// SpeedValue is not listed because its items never come from the filter.
        /// </summary>
        private void CallAllPropertyChanged()
        {
            // Each name must match its property exactly, or the bound control will not refresh.
            OnPropertyChanged("IsCheckedObject");
            OnPropertyChanged("IsMotionAlarm");
            OnPropertyChanged("IsCrossingLine");
            OnPropertyChanged("LowerSpeedValue");
            OnPropertyChanged("UpperSpeedValue");
            OnPropertyChanged("IsCheckedFace");
            OnPropertyChanged("IsCheckedHuman");
            OnPropertyChanged("IsCheckedVehicle");
            OnPropertyChanged("IsCheckedBus");
            OnPropertyChanged("IsCheckedCar");
            OnPropertyChanged("IsCheckedBike");
            OnPropertyChanged("IsCheckedBicycle");
            OnPropertyChanged("SelectedSpeedValue");
        }
        
        /// <summary>
        /// Stays null until a listener subscribes, which is why OnPropertyChanged uses the
        /// null-conditional call.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The attribute lets code analysis check that string arguments passed here name real
        /// properties of the class.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no argument, CallerMemberName supplies the calling member's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
