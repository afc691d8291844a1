/*
 * Manages a plugin role's list of cameras on a configuration page. CfgPage owns an observable list
 * of CamData and sets itself as the DataContext of a configview control, whose buttons add entries
 * to that list and remove them. Refresh fills the list from the role's serialized
 * SpecificConfiguration, Save writes the list's GUIDs back, and any list change in between marks
 * the page dirty. Setting Entity, and remote updates to roles, metadata search listeners or units
 * reported through EntitiesInvalidated, call Invalidate, which reloads through DispatcherService
 * on the application's dispatcher thread.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Threading;
using PririLio.ui.selection;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Workspace.Pages;
using Genetec.Sdk.Diagnostics.Logging.Core;
using Genetec.Sdk.Entities.Plugins;
using PluginCommon;

namespace PririLio.ui
{
    /// <summary>
    /// Interaction logic for configview.xaml
    /// </summary>
    public partial class configview : UserControl
    {
        /// <summary>
        /// Set by Initialize, which CfgPage.InitTree calls with the workspace SDK.
        /// </summary>
        private IEngine m_sdkEngine;
        private PluginConfig m_pluginConfig = new PluginConfig();

        public configview()
        {
            InitializeComponent();
        }

        public void Initialize(IEngine sdkEngine)
        {
            m_sdkEngine = sdkEngine;
        }

        /// <summary>
        /// The button is enabled while any item is selected.
        /// </summary>
        private void CameraListBox_SelectionChanged(object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cameraListBoxView.SelectedItems.Count > 0)
            {
                RemoveCamera.IsEnabled = true;
            }
            else
            {
                RemoveCamera.IsEnabled = false;
            }
        }

        /// <summary>
        /// Each removal from the page's CameraListBox raises its CollectionChanged, which marks the
        /// page dirty once Refresh has attached the handler.
        /// </summary>
        private void RemoveCamera_Click(object sender, RoutedEventArgs e)
        {
            if (cameraListBoxView.SelectedItems == null)
                return;
            // Snapshots SelectedItems into an array first, so removals that change the selection
            // do not alter the collection being enumerated.
            var itemsToBeDeleted = cameraListBoxView.SelectedItems.Cast<object>().ToArray();
            foreach (var item in itemsToBeDeleted)
            {
                ((CfgPage)DataContext).CameraListBox.Remove((CamData)item);
            }
        }

        /// <summary>
        /// Opens a modal camera picker seeded with a copy of the cameras already on the page, then
        /// appends each checked camera to the page list after the window closes.
        /// </summary>
        private void Button_Click_AddCamera(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext == null)
                    return;
                // Stops before building any dialog unless the DataContext is a Page whose
                // Workspace and SDK are both present.
                if ((this.DataContext as Genetec.Sdk.Workspace.Pages.Page) == null ||
                    ((Genetec.Sdk.Workspace.Pages.Page)this.DataContext).Workspace == null ||
                    ((Genetec.Sdk.Workspace.Pages.Page)this.DataContext).Workspace.Sdk == null ||
                    ((Genetec.Sdk.Workspace.Pages.Page)this.DataContext).Workspace.Sdk == null)
                    return;
                // SelectionDialog takes the concrete Engine type, so the workspace SDK is cast to
                // it; ToList hands the dialog its own copy of the current rows.
                var selectionDialog = new PririLio.ui.selection.SelectionDialog(
                    (Genetec.Sdk.Engine)((Genetec.Sdk.Workspace.Pages.Page)this.DataContext).Workspace.Sdk,
                    ((CfgPage)DataContext).CameraListBox.ToList());
                var selectionModel = new SelectionModel();
                selectionDialog.DataContext = selectionModel;
                Window window = new Window()
                {
                    Title = "Select camera",
                    Content = selectionDialog,
                    BorderBrush = new SolidColorBrush(Color.FromArgb(158, 158, 158, 255)),
                    ResizeMode = ResizeMode.NoResize,
                    Width = 450,
                    Height = 650
                };
                // ShowDialog blocks until the window closes, so the checked items are read only
                // afterward.
                window.ShowDialog();
                foreach (var value in selectionDialog.CameraTree.SelectedItemList.ToList<Guid>())
                {
                    // The "as Camera" test drops any checked GUID that does not resolve to a
                    // camera, such as a non-camera tree node.
                    Camera entity = ((Genetec.Sdk.Workspace.Pages.Page)this.DataContext).Workspace.Sdk.GetEntity(value) as Camera;
                    if (entity != null)
                        ((CfgPage) DataContext).CameraListBox.Add(new CamData(entity.Guid, entity.Name, entity.GetIcon(true)));
                }

            }
            catch (Exception)
            {
                
            }
        }
    }

    /// <summary>
    /// Row shared by the page list and the selection tree: Id is what Save persists and what the
    /// tree compares to skip cameras already added, while the name and icon are copied from the
    /// camera when the row is built.
    /// </summary>
    public class CamData
    {

        public CamData(Guid guid, string displayData, ImageSource entityIcon)
        {
            this.Id = guid;
            this.DisplayData = displayData;
            this.EntityIcon = entityIcon;
        }

        public Guid Id { get; set; }
        public string DisplayData { get; set; }
        public ImageSource EntityIcon { get; set; }

    }

    /// <summary>
    /// The config page of the plugin role.
    /// </summary>
    public class CfgPage : ConfigPage, INotifyPropertyChanged
    {
        readonly Logger logger = Logger.CreateClassLogger(typeof(CfgPage));


        /// <summary>
        /// The GUID of the plugin role.
        /// </summary>
        private Guid pluginGuid;

        /// <summary>
        /// The plugin configuration.
        /// </summary>
        private PluginConfig pluginConfig = new PluginConfig();
        
        /// <summary>
        /// The list the view edits; CameraList_CollectionChanged is attached at the end of each
        /// Refresh and detached at its start, so loading rows never marks the page dirty.
        /// </summary>
        private  ObservableCollection<CamData> cameraList = new ObservableCollection<CamData>();

        /// <summary>
        /// Initialize plugin configuration page
        /// </summary>
        public CfgPage()
        {
            // The page itself becomes the view's DataContext, which is how configview's handlers
            // reach CameraListBox and Workspace.
            configview configUi = new configview();
            configUi.DataContext = this;
            View = configUi;
        }
        /// <summary>
        /// Passes the SDK to the view and tracks changes in the system configuration.
        /// </summary>
        public void InitTree()
        {
            // Nothing to do if there is no active SDK connection.
            if (Workspace.Sdk == null)
                return;

            // Prepare the main control.
            configview configUi = (configview)View;
            // View always holds the configview built in the constructor, so the cast holds.
            configUi.Initialize(Workspace.Sdk);

            // Track changes in the system configuration.
            Workspace.Sdk.EntitiesInvalidated += EngineOnEntitiesInvalidated;
        }

        /// <summary>
        /// Returns the same instance on every call, so the view and Save work on one list.
        /// </summary>
        public ObservableCollection<CamData> CameraListBox
        {
            get { return cameraList; }
        }

        /// <summary>
        /// Gets the entity type that this config page is associated with.
        /// </summary>
        protected override EntityType EntityType
        { get { return EntityType.Role; } }

        /// <summary>
        /// Gets the name that shows in the config page navigation tree.
        /// </summary>
        protected override string Name
        { get { return "Add camera"; } }

        /// <summary>
        /// A role of another type hides the page; a MetadataSearch role shows it only when its
        /// subtype is Globals.PririLioGuid. The role is stored and Invalidate runs only when the
        /// GUID differs from the one held; pluginGuid starts as Guid.Empty, so the first assignment
        /// of a role always reloads, and setting that same role again does nothing more.
        /// </summary>
        protected override Guid Entity
        {
            set
            {
                if (Workspace.Sdk == null)
                    return;

                Role pluginRole = Workspace.Sdk.GetEntity(value) as Role;
                if (pluginRole == null)
                    return;

                // Only enable this page for role of the metadata search type.
                if (pluginRole.Type != RoleType.MetadataSearch)
                {
                    IsVisible = false;
                    return;
                }
                IsVisible = pluginRole.SubType == Globals.PririLioGuid;

                // Nothing to do if the same entity is set again.
                if (this.pluginGuid != Guid.Empty && this.pluginGuid == value)
                    return;

                // Stored before Invalidate because Invalidate, Refresh and Save all look the role
                // up by pluginGuid.
                this.pluginGuid = value;
                Invalidate();

            }
        }

        public void RefreshCameraList()
        {
            Refresh();
        }

        /// <summary>
        /// With a blank SpecificConfiguration only the config becomes the default and the rows stay
        /// as they are; otherwise the rows are rebuilt from the stored GUIDs that still resolve to
        /// cameras. For example, stored GUIDs A and B where GetEntity(B) returns null give one row,
        /// for A.
        /// </summary>
        protected override void Refresh()
        {
            Role pluginRole = Workspace.Sdk.GetEntity(pluginGuid) as Role;
            if (pluginRole == null)
                return;

            // Unregister the event to prevent triggering the IsDirty.
            cameraList.CollectionChanged -= CameraList_CollectionChanged;
            // Load the fileds from the pluginRole.
            if (string.IsNullOrWhiteSpace(pluginRole.SpecificConfiguration))
            {
                pluginConfig = PluginConfig.GetDefaultConfig();
            }
            else
            {
                pluginConfig = SerializationHelper.DeserializeFromString<PluginConfig>(
                    pluginRole.SpecificConfiguration);
                // Add the cameras in the list.
                cameraList.Clear();

                foreach (Guid camId in pluginConfig.CameraList)
                {
                    Camera camera = Workspace.Sdk.GetEntity(camId) as Camera;
                    if (camera != null)
                        cameraList.Add(
                            new CamData(
                                camId,
                                camera.Name,
                                camera.GetIcon(true)));
                }
            }

            // Now, add a new handler again.
            cameraList.CollectionChanged += CameraList_CollectionChanged;
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Rebuilds the config's camera GUIDs from the rows in display order and serializes the
        /// whole config, so its other fields keep the values from the last Refresh or Invalidate.
        /// </summary>
        protected override void Save()
        {
            Role pluginRole = Workspace.Sdk.GetEntity(pluginGuid) as Role;
            if (pluginRole == null)
                return;
            // Cleared first so cameras removed from the rows are not kept.
            pluginConfig.CameraList.Clear();
            foreach (CamData camIt in CameraListBox)
            {
                pluginConfig.CameraList.Add(camIt.Id);
            }



            pluginRole.SpecificConfiguration = SerializationHelper.SerializeToString(
                pluginConfig);
        }

        /// <summary>
        /// Listens for remote entity changes while the page is active; an exception here, for
        /// example from a null Workspace.Sdk, is only logged at debug level.
        /// </summary>
        protected override void Activate()
        {
            try
            {
                base.Activate();
                Workspace.Sdk.EntitiesInvalidated += EngineOnEntitiesInvalidated;
            }
            catch (Exception e)
            {
                logger.TraceDebug("Ixdalin Object Search plugin Exception under Activate " + e.ToString());
                
            }
        }

        /// <summary>
        /// Undoes the subscription made in Activate.
        /// </summary>
        protected override void Deactivate()
        {
            base.Deactivate();
            Workspace.Sdk.EntitiesInvalidated -= EngineOnEntitiesInvalidated;
        }

        /// <summary>
        /// Any add, remove or clear on the rows sets IsDirty.
        /// </summary>
        private void CameraList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Reloads only for a MetadataSearch role with this plugin's subtype. The work goes through
        /// DispatcherService so the rows the view shows are changed on the dispatcher thread
        /// whenever an Application exists.
        /// </summary>
        private void Invalidate()
        {
            if (Workspace.Sdk == null)
                return;

            Role pluginRole = Workspace.Sdk.GetEntity(this.pluginGuid) as Role;
            if (pluginRole == null || pluginRole.Type != RoleType.MetadataSearch ||
                pluginRole.SubType != Globals.PririLioGuid)
                return;
            DispatcherService.Invoke(() =>
            {
                 // Load or create the configuration
                pluginConfig = !string.IsNullOrWhiteSpace(pluginRole.SpecificConfiguration) ?
                    SerializationHelper.DeserializeFromString<PluginConfig>(pluginRole.SpecificConfiguration) :
                    pluginConfig = PluginConfig.GetDefaultConfig();

                if (Workspace.Sdk == null)
                    return;
                Role localPluginRole = Workspace.Sdk.GetEntity(pluginGuid) as Role;
                if (localPluginRole == null)
                    return;

                // Write the configuration back to the role.
                localPluginRole.SpecificConfiguration = SerializationHelper.SerializeToString(
                    pluginConfig);

                // Reload the visible list, so a Save does not write a stale one back.
                Refresh();
                OnPropertyChanged(string.Empty);
            });
        }

        /// <summary>
        /// Skips updates made by this client, role updates for other roles, and entity types other
        /// than Role, MetadataSearchListener and Unit. Every remaining entry calls Invalidate
        /// separately, so a batch reporting three changed units reloads three times.
        /// </summary>
        private void EngineOnEntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs entitiesInvalidated)
        {
            foreach (EntityUpdateInfo entityUpdateInfo in entitiesInvalidated.Entities)
            {
                if (entitiesInvalidated.IsLocalUpdate)
                    continue;

                // Filter the events that we're interested in.
                if (entityUpdateInfo.EntityType != EntityType.Role &&
                    entityUpdateInfo.EntityType != EntityType.MetadataSearchListener &&
                    entityUpdateInfo.EntityType != EntityType.Unit)
                    continue;

                // Filter the updates that don't apply to this page.
                if (entityUpdateInfo.EntityType == EntityType.Role &&
                    entityUpdateInfo.EntityGuid != this.pluginGuid)
                    continue;
                switch (entityUpdateInfo.EntityType)
                {
                    case EntityType.Role:
                    case EntityType.MetadataSearchListener:
                    case EntityType.Unit:
                        Invalidate();
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Runs the action synchronously: directly when there is no current Application or the caller
    /// is already on its dispatcher thread, otherwise through Dispatcher.Invoke, which blocks until
    /// the action has run there.
    /// </summary>
    public static class DispatcherService
    {
        /// <summary>
        /// Dispatches an action on Dispatcher thread.
        /// </summary>
        public static void Invoke(System.Action action)
        {
            Dispatcher dispatchObject =
                (System.Windows.Application.Current != null) ? System.Windows.Application.Current.Dispatcher : null;
            if (dispatchObject == null || dispatchObject.CheckAccess())
            {
                action();
            }
            else
            {
                dispatchObject.Invoke(action);
            }
        }
    }
}
