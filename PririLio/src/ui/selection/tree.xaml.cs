/*
 * Builds a checkable tree of SDK entities for picking cameras, rooted at the system configuration
 * entity. TreeSelector loads the accessible cameras, creates the root EntityIt, indexes every live
 * item by GUID, and reports the checked GUIDs through SelectedItemList. A non-camera item holds a
 * placeholder child until it is expanded; expanding creates its children from the entity's
 * hierarchical children in name order, and collapsing unchecks and discards them. Checking or
 * unchecking an item calls back into the tree, which keeps its own list of selected entities,
 * leaves out cameras already on the page, and raises SelectedItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using PririLio;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Queries;
using Genetec.Sdk.EntityWrappers;
using Genetec.Sdk.WeakEventManagers;
using Genetec.Sdk.Entities.Plugins;

namespace PririLio.ui.selection
{
    /// <summary>
    /// Interaction logic for tree.xaml
    /// </summary>
    public partial class TreeSelector
    {
        private static readonly DependencyPropertyKey SelectedItemPropertyKey = DependencyProperty.RegisterReadOnly("SelectedItem",
            typeof(Guid), typeof(TreeSelector), new PropertyMetadata(default(Guid)));

        private static readonly DependencyPropertyKey SelectedItemListPropertyKey =
            DependencyProperty.RegisterReadOnly("SelectedItemList", typeof(List<Guid>), typeof(TreeSelector), new PropertyMetadata(null));

        private PluginCommon.PluginConfig m_pluginConfig;

        /// <summary>
        /// Maps an entity GUID to the live items built for it; AddItem runs from each EntityIt
        /// constructor, RemoveItem on collapse and ClearItems on rebuild, and a list per key lets
        /// several items share one GUID.
        /// </summary>
        private readonly Dictionary<Guid, List<EntityIt>> treeItems = new Dictionary<Guid, List<EntityIt>>();
        /// <summary>
        /// Root items; Refresh keeps at most one here, the system configuration item.
        /// </summary>
        private readonly ObservableCollection<EntityIt> entityItems = new ObservableCollection<EntityIt>();
        /// <summary>
        /// Entities checked in the tree, unique by GUID, without those already in the page's list.
        /// </summary>
        private readonly List<Entity> selectedCameraList = new List<Entity>();
        /// <summary>
        /// Filled by Initialize with one row for each camera the configuration query returns and
        /// GetEntity resolves.
        /// </summary>
        private List<CamData> camerasFromFrontEnd = new List<CamData>();

        public TreeSelector()
        {
            // The read-only wrapper reflects later changes to entityItems, so Refresh's clear and
            // add show through CameraItems.
            CameraItems = new ReadOnlyObservableCollection<EntityIt>(entityItems);
            InitializeComponent();
        }

        public event EventHandler SelectedItemChanged;

        /// <summary>
        /// Gets the tree view items.
        /// </summary>
        public ReadOnlyObservableCollection<EntityIt> CameraItems { get; private set; }

        /// <summary>
        /// Gets or sets the entity type filter.
        /// </summary>
        public ICollection<EntityType> EntityFilter { get; set; }

        /// <summary>
        /// Gets the list of selected items.
        /// </summary>
        public ICollection<Guid> SelectedItemList
        {
            // Builds a new set on each read by walking every loaded item depth-first; the HashSet
            // counts a GUID checked in two places once, and children of unexpanded items are not
            // built yet, so they are never seen.
            get
            {
                HashSet<Guid> selectedItems = new HashSet<Guid>();
                foreach (EntityIt entityIt in entityItems)
                {
                    GetSelectedItems(entityIt, selectedItems);
                }
                return selectedItems;
            }
        }

        /// <summary>
        /// Ignores an entity whose GUID is already selected, so SelectedItemChanged fires only when
        /// the list grows.
        /// </summary>
        public void AddSelectedCamera(Entity entity)
        {
            if (selectedCameraList.Any(i => i.Guid == entity.Guid))
                return;
            selectedCameraList.Add(entity);
            OnSelectedItemChanged(selectedCameraList.Count);
        }

        /// <summary>
        /// Returns without raising the event when the GUID is not selected; for example, unchecking
        /// a camera that CamToList skipped because it was already on the page changes nothing.
        /// </summary>
        public void RemoveSelectedCamera(Entity entity)
        {
            if (!selectedCameraList.Any(i => i.Guid == entity.Guid))
                return;
            selectedCameraList.Remove(entity);
            OnSelectedItemChanged(selectedCameraList.Count);
        }

        /// <summary>
        /// Camera items never receive a Children collection, so the null test ends the recursion at
        /// them.
        /// </summary>
        private static void GetSelectedItems(EntityIt item, ICollection<Guid> selectedItems)
        {
            if (item.IsChecked)
            {
                selectedItems.Add(item.Guid);
            }
            if (item.Children == null) return;
            foreach (EntityIt itemChild in item.Children)
            {
                GetSelectedItems(itemChild, selectedItems);
            }
        }

        private IEngine SdkEngine { get; set; }

        /// <summary>
        /// Throws on a null sdk. If the report manager does not return an EntityConfigurationQuery,
        /// no root is built and the tree stays empty; otherwise each row's first column is read as
        /// a camera GUID before the tree is built.
        /// </summary>
        public void Initialize(Engine sdk, List<CamData> alreadyAddedCameras)
        {
            if (sdk == null)
                throw new ArgumentNullException("sdk");
            this.SdkEngine = sdk;
            
            EntityConfigurationQuery query = sdk.ReportManager.CreateReportQuery(ReportType.EntityConfiguration)
            as EntityConfigurationQuery;
            if (query == null)
                return;

            query.EntityTypeFilter.Add(EntityType.Camera);

            foreach (DataRow row in query.Query().Data.Rows)
            {
                Camera camera = (Camera)sdk.GetEntity((Guid)row[0]);
                // Null if the camera is not accessible by the current user or not licensed.
                if (camera == null)
                    continue;
                this.camerasFromFrontEnd.Add(new CamData(camera.Guid, camera.Name, camera.GetIcon(true)));
            }
            Refresh(alreadyAddedCameras);
        }

        /// <summary>
        /// Clears the GUID index before building the root, because the EntityIt constructor
        /// registers itself again. alreadyAddedCameras is passed down unchanged, so every item
        /// shares that one list; if the system configuration entity cannot be read, the tree stays
        /// empty.
        /// </summary>
        public void Refresh(List<CamData> alreadyAddedCameras)
        {
            ClearItems();
            this.entityItems.Clear();
            Entity systemConfig =
                SdkEngine.GetEntity(SdkGuids.SystemConfiguration);
            if (systemConfig == null)
                return;

            this.entityItems.Add(new EntityIt(SdkEngine, this,
                systemConfig, alreadyAddedCameras));

        }

        public void LoadTree(PluginCommon.PluginConfig pluginConfig)
        {
            if (SdkEngine == null)
                return;
            m_pluginConfig = pluginConfig;
            try
            {
                DispatcherService.Invoke(() =>
                {
                    // First, reinit the tree but without any selection.
                    ClearItems();
                    this.entityItems.Clear();
                    Entity systemConfig =
                        SdkEngine.GetEntity(SdkGuids.SystemConfiguration);
                    if (systemConfig == null)
                        return;

                    

                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// GetItemList creates an empty entry for an unseen GUID, so RemoveItem for an unknown item
        /// leaves an empty list behind instead of throwing.
        /// </summary>
        internal void AddItem(EntityIt item)
        {
            GetItemList(item.Guid).Add(item);
        }

        internal void ClearItems()
        {
            treeItems.Clear();
        }

        internal void RemoveItem(EntityIt item)
        {
            GetItemList(item.Guid).Remove(item);
        }

        protected virtual void OnSelectedItemChanged(int selectedCounter)
        {
            if (SelectedItemChanged == null)
                return;

            SelectedItemChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the list for a GUID, creating and storing an empty one on first use.
        /// </summary>
        private List<EntityIt> GetItemList(Guid id)
        {
            List<EntityIt> items;
            if (treeItems.ContainsKey(id))
            {
                items = treeItems[id];
            }
            else
            {
                items = new List<EntityIt>();
                treeItems.Add(id, items);
            }
            return items;
        }


    }
    /// <summary>
    /// Tree node for one entity, whose dependency properties carry expansion, check state, checkbox
    /// visibility, icon and name; the change callbacks on IsExpanded and IsChecked load or drop
    /// children and update the tree's selection.
    /// </summary>
    public sealed class EntityIt : DependencyObject
    {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(EntityIt), new PropertyMetadata(false, OnPropertyIsExpandedChanged));

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(EntityIt), new PropertyMetadata(false, OnPropertyIsCheckedChanged));

        public static readonly DependencyProperty IsCheckboxVisibleProperty =
            DependencyProperty.Register("IsCheckboxVisible", typeof(Visibility), typeof(EntityIt));
        private static readonly DependencyPropertyKey IconPropertyKey =
            DependencyProperty.RegisterReadOnly("Icon", typeof(ImageSource), typeof(EntityIt), new PropertyMetadata(null));

        private static readonly DependencyPropertyKey NamePropertyKey = DependencyProperty.RegisterReadOnly("Name",
            typeof(string), typeof(EntityIt), new PropertyMetadata());

        // A global empty entity object
        [ThreadStatic]
        private static readonly EntityIt Empty = new EntityIt();

        private readonly Entity entity;
        private readonly IEngine sdkEngine;

        private ObservableCollection<EntityIt>
            children = new ObservableCollection<EntityIt>();

        /// <summary>
        /// The page's already-added rows, one reference passed from the root to every descendant.
        /// </summary>
        private List<CamData> camList;

        private Guid onvifMetadataGuid = new Guid("b23f13aa-1f1d-4d87-865a-d1d706584504");
        private readonly Genetec.Sdk.Diagnostics.Logging.Core.Logger m_logger =
            Genetec.Sdk.Diagnostics.Logging.Core.Logger.CreateClassLogger(typeof(IxdalinObjectSearchClient));

        internal EntityIt(IEngine sdkEngine, TreeSelector tree, Entity entity, List<CamData> camerasAdded)
            : this(sdkEngine, tree, entity, null, camerasAdded)
        {
        }

        /// <summary>
        /// Non-camera items get the placeholder child and a hidden checkbox; camera items get a
        /// visible checkbox and no Children. camList, entity and Tree are assigned before IsChecked
        /// is copied from the parent, because a true value fires OnIsCheckedChanged at once and
        /// that handler hands entity to Tree. The item then registers itself in the tree's GUID
        /// index.
        /// </summary>
        internal EntityIt(IEngine sdkEngine, TreeSelector tree, Entity entity, EntityIt parent, List<CamData> alreadyAddedCameras)
        {
            if (sdkEngine == null)
                throw new ArgumentNullException("sdkEngine");

            if (entity == null)
                throw new ArgumentNullException("entity");

            camList = alreadyAddedCameras;

            #region Not camera
            if (entity.EntityType != EntityType.Camera)
            {

                children.Add(Empty);

                Children = new ReadOnlyObservableCollection<EntityIt>(children);

                ChildrenView = new ListCollectionView(children);
                IsCheckboxVisible = Visibility.Collapsed;
            }
            #endregion Not camera
            else
            {
                IsCheckboxVisible = Visibility.Visible;
            }

            this.sdkEngine = sdkEngine;
            this.entity = entity;
            Tree = tree;
            Parent = parent;
            Guid = this.entity.Guid;
            if (parent != null)
                IsChecked = parent.IsChecked;

            // Sets Name here so Expand can sort a parent's new children by it.
            Update();
            tree.AddItem(this);
        }

        /// <summary>
        /// Creates the placeholder item shown under collapsed items.
        /// </summary>
        private EntityIt()
        {

        }
        #region Properties

        public ReadOnlyObservableCollection<EntityIt> Children { get; private set; }

        public ICollectionView ChildrenView { get; private set; }

        /// <summary>
        /// Gets the entity GUID.
        /// </summary>
        public Guid Guid { get; private set; }

        /// <summary>
        /// Gets the icon corresponding to the entity type.
        /// </summary>
        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconPropertyKey.DependencyProperty); }
            private set { SetValue(IconPropertyKey, value); }
        }

        /// <summary>
        /// Expand or collapse item.
        /// </summary>
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Checked or Unchecked the item.
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public Visibility IsCheckboxVisible
        {
            get { return (Visibility)GetValue(IsCheckboxVisibleProperty); }
            set { SetValue(IsCheckboxVisibleProperty, value); }
        }
        
        /// <summary>
        /// Gets or sets the entity Name.
        /// </summary>
        public string Name
        {
            get { return (string)GetValue(NamePropertyKey.DependencyProperty); }
            private set { SetValue(NamePropertyKey, value); }
        }

        /// <summary>
        /// Gets the parent item.
        /// </summary>
        public EntityIt Parent { get; private set; }

        /// <summary>
        /// Gets a reference to the parent TreeSelector control.
        /// </summary>
        public TreeSelector Tree { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The static callbacks registered with IsExpandedProperty and IsCheckedProperty forward to
        /// the instance handlers; WPF calls them only when the value actually changes.
        /// </summary>
        private static void OnPropertyIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EntityIt entityIt = d as EntityIt;
            if (entityIt == null) return;
            entityIt.OnIsExpandedChanged();
        }

        private static void OnPropertyIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EntityIt entityIt = d as EntityIt;
            if (entityIt == null) return;
            entityIt.OnIsCheckedChanged();
        }


        /// <summary>
        /// Setting a child's IsExpanded to false collapses its own subtree the same way, so the
        /// whole loaded branch leaves the index and the selection. This only changes each child's
        /// own children, so the enumeration of this children list is not disturbed.
        /// </summary>
        private void Collapse()
        {
            // The children's cameras leave the selection with them, as their checks do.
            foreach (EntityIt child in children)
            {
                child.IsChecked = false;
                child.IsExpanded = false;
                Tree.RemoveItem(child);
            }
            children.Clear();
            children.Add(EntityIt.Empty);
        }

        /// <summary>
        /// Builds every child first and adds them sorted by Name, so children named C, A and B
        /// appear as A, B and C. Each child gets this item as parent and inherits its check state,
        /// and entities GetEntity cannot return are skipped.
        /// </summary>
        private void Expand()
        {
            children.Clear();
            List<EntityIt> unsortedItList = new List<EntityIt>();

            foreach (Guid guid in entity.HierarchicalChildren)
            {
                var child = sdkEngine.GetEntity(guid);

                // Checky for null. Can be null if entity is not accessible by current user or system is not licensed for the entity.
                if (child == null)
                    continue;

                EntityIt childItem = new EntityIt(
                    this.sdkEngine,
                    this.Tree,
                    child,
                    this,
                    this.camList);
                unsortedItList.Add(childItem);
            }
            foreach (EntityIt it in unsortedItList.OrderBy(x => x.Name).ToList())
            {
                children.Add(it);
            }


        }

        private void Update()
        {
            Name = entity.Name;

            Icon = entity.GetIcon(true);
        }

        /// <summary>
        /// Skips any entity already on the page; with camera A on the page, checking A in the tree
        /// adds nothing and raises no SelectedItemChanged.
        /// </summary>
        private void CamToList(Entity ent)
        {
            // before add, check if camera exists in the list
            if (
                this.camList.Where(i => i.Id == ent.Guid).Count() > 0 )
            {
                return;
            }
            Tree.AddSelectedCamera(ent);

        }
        private void DropCamFromList(Entity ent)
        {
            Tree.RemoveSelectedCamera(ent);

        }


        /// <summary>
        /// Acts for any item's entity, not only cameras; because the callback fires only on change,
        /// setting the same value twice does nothing.
        /// </summary>
        private void OnIsCheckedChanged()
        {
            // Add the entity to the selection or remove it
            if (IsChecked)
            {
                this.CamToList(entity);
            }
            else
            {
                this.DropCamFromList(entity);
            }
        }

        private void OnIsExpandedChanged()
        {
            if (IsExpanded)
                Expand();
            else
                Collapse();
        }

        /// <summary>
        /// Returns true only for a camera whose video unit has a manufacturer exactly equal, by
        /// case-sensitive comparison, to a fixed string and whose MetadataStreams is not null.
        /// Non-camera entities, a missing unit and a null manufacturer all give false.
        /// </summary>
        private bool CheckIxdalinCamera(IEngine sdkEngine, Entity cameraEnt)
        {
            if (cameraEnt == null)
                return false;

            if (cameraEnt.EntityType != EntityType.Camera)
                return false;

            Camera cam = cameraEnt as Camera;
            if (cam == null)
                return false;

            VideoUnit unit = (VideoUnit)sdkEngine.GetEntity(cam.Unit);
            if (unit == null)
            {
                return false;
            }
            if (unit.Manufacturer == null)
            {
                return false;
            }
            else
            {
                if (unit.Manufacturer == "Ixdalin")
                {
                    // Is it 4000 series, check stream info
                    if (cam.MetadataStreams == null)
                    {
                        return false;
                    }
                    else
                    {
                        // loop thru to see the metadata stream has correct guid
                        var streamIt = cam.MetadataStreams.FirstOrDefault(x => x.MediaType == onvifMetadataGuid);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }



        }
        #endregion Methods
    }
}
