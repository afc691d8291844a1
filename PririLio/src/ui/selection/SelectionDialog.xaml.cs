/*
 * User control that lets the user pick cameras from an entity tree, enabling OK only while
 * something is selected; both buttons just close the hosting window.
 */
using Genetec.Sdk;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PririLio.ui.selection
{
    public partial class SelectionDialog : UserControl
    {
        public SelectionDialog(Genetec.Sdk.Engine engine, List<CamData> alreadyAddedCameras)
        {
            InitializeComponent();
            // Areas and servers are included with cameras, and the filter is set before Initialize
            // is called with the engine and the cameras already added.
            CameraTree.EntityFilter = new List<EntityType> { EntityType.Camera, EntityType.Area, EntityType.Server };
            CameraTree.Initialize(engine, alreadyAddedCameras);
            CameraTree.SelectedItemChanged += SelectedItemChanged;
        }

        private void SelectedItemChanged(object sender, EventArgs e)
        {
            if (CameraTree.SelectedItemList.Count > 0)
            {
                OK_Button.IsEnabled = true;
            }
            else
            {
                OK_Button.IsEnabled = false;
            }
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            // Neither handler records which button was pressed, and both require the control to be
            // inside a Window, since GetWindow would otherwise return null.
            Window.GetWindow(this).Close();
        }
        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
