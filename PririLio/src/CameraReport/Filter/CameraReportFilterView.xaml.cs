/*
 * Code-behind for the filter view: it binds to the shared view model, chooses the speed unit label
 * from the Windows region setting, forwards the speed combo box selection to the view model, and
 * limits typed speed text to digits.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Genetec.Sdk;
using Genetec.Sdk.Diagnostics.Logging.Core;
using System.Globalization;

namespace PririLio.CameraReport.Filter
{
    public partial class CameraReportFilterView
    {
        private CameraReportFilterViewModel m_cameraReportFilterViewModel;
        private Logger m_logger = Logger.CreateClassLogger(typeof(IxdalinObjectSearchClient));

        public CameraReportFilterView(CameraReportFilterViewModel cameraReportFilterViewModel)
        {
            InitializeComponent();
            DataContext = cameraReportFilterViewModel;
            m_cameraReportFilterViewModel = cameraReportFilterViewModel;
            this.Loaded += CameraReportFilterView_Loaded;

            //Get the selected country from Control Panel
            var key = Registry.CurrentUser.OpenSubKey("Control Panel\\International\\Geo");
            // Reads the user's region as a geo ID string; a missing key or value matches no
            // region.
            string geoID = (string)key?.GetValue("Nation");
            key?.Dispose();

            //Select the country according to registry value
            var region = CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(x => new RegionInfo(x.ToString())).FirstOrDefault(r => geoID != null && r.GeoId == int.Parse(geoID));

            //If the country is the USA or the UK, display the miles per hour 
            if (region?.TwoLetterISORegionName == "GB" || region?.TwoLetterISORegionName == "US")
            {
                lblSpeedMetric.Content = "mph";
                m_logger.TraceInformation("Selected mph based on system profile");
            }
            else
            {
                lblSpeedMetric.Content = "km/hr";
                m_logger.TraceInformation("Selected km/hr based on system profile");
            }
        }

        private void CameraReportFilterView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            // Ignores selection changes that leave nothing selected.
            if (comboBox != null && comboBox.SelectedValue != null)
            {
                // Stores the position in the list, not the item, so the view model depends on the
                // combo box's item order.
                m_cameraReportFilterViewModel.SelectedSpeedValue = comboBox.SelectedIndex;
            }
        }

        private void LowerSpeedValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Any non-digit in the typed text marks the input handled, which stops it from
            // reaching the text box: "7" is accepted while "-" or "." is rejected, so only
            // non-negative whole numbers can be typed.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void UpperSpeedValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Same digit-only rule as the lower bound field.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
