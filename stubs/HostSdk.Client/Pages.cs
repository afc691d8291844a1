// Stand-in for the host SDK's client workspace: the pages a client module registers (report
// pages with their filter and fields, configuration pages), their descriptors and the workspace
// that hands them the engine. Only what the client pages call, and the host-side calls that
// join them: register, initialise, build a report's query from its filter.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Queries;

namespace Genetec.Sdk.Workspace.Pages
{
    public enum ClientType
    {
        /// <summary>
        /// The operator client, which runs reports.
        /// </summary>
        OperatorClient,

        /// <summary>
        /// The configuration client, which edits entities and roles.
        /// </summary>
        ConfigurationClient
    }

    /// <summary>
    /// What a client gives its modules: the engine it is logged on with and the pages it shows.
    /// </summary>
    public class Workspace
    {
        public Workspace(IEngine sdk, ClientType clientType)
        {
            Sdk = sdk;
            ClientType = clientType;
        }

        public IEngine Sdk { get; }
        public ClientType ClientType { get; }
        public List<Page> Pages { get; } = new List<Page>();

        /// <summary>
        /// Hands the page's descriptor the engine and shows the page, initialised with this
        /// workspace, when the descriptor grants the logged user the page.
        /// </summary>
        public void Register(Page page)
        {
            var attribute = (PageAttribute)Attribute.GetCustomAttribute(page.GetType(), typeof(PageAttribute));
            if (attribute != null)
            {
                page.Descriptor = (PageDescriptor)Activator.CreateInstance(attribute.DescriptorType);
                page.Descriptor.Initialize(Sdk);
                if (!page.Descriptor.HasPrivilege())
                {
                    return;
                }
            }
            page.Initialize(this);
            Pages.Add(page);
        }

        public void Unregister(Page page)
        {
            Pages.Remove(page);
        }
    }

    /// <summary>
    /// A plug-in's part of a client: the client loads it with its workspace and unloads it.
    /// </summary>
    public abstract class Module
    {
        public Workspace Workspace { get; private set; }

        /// <summary>
        /// Host side: the client loads the module.
        /// </summary>
        public void Initialize(Workspace workspace)
        {
            Workspace = workspace;
            Load();
        }

        public abstract void Load();
        public abstract void Unload();
    }

    public abstract class Page : INotifyPropertyChanged
    {
        public Workspace Workspace { get; private set; }

        /// <summary>
        /// The descriptor that the page's Page attribute names, if any.
        /// </summary>
        public PageDescriptor Descriptor { get; internal set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Host side: the page gets its workspace before it is shown.
        /// </summary>
        public virtual void Initialize(Workspace workspace)
        {
            Workspace = workspace;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Names the descriptor of the page class it marks.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PageAttribute : Attribute
    {
        public PageAttribute(Type descriptorType)
        {
            DescriptorType = descriptorType;
        }

        public Type DescriptorType { get; }
    }

    public abstract class PageDescriptor
    {
        public abstract ImageSource Thumbnail { get; }
        public abstract string Name { get; }

        /// <summary>
        /// The page type; for a custom report page, the custom report it runs.
        /// </summary>
        public abstract Guid Type { get; }
        public abstract string Description { get; }
        public abstract Guid CategoryId { get; }

        /// <summary>
        /// Host side: the client hands the descriptor its engine before asking anything else.
        /// </summary>
        public virtual void Initialize(IEngine sdk)
        {
        }

        public virtual bool HasPrivilege()
        {
            return true;
        }
    }

    public enum ReportFieldType
    {
        String,
        Int,
        DateTime,
        Image,
        Hyperlink
    }

    /// <summary>
    /// A column of the report's result, named after a column of the result table.
    /// </summary>
    public class ReportField
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public ReportFieldType Type { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsSource { get; set; }
        public int InitialWidth { get; set; }
        public int ImageMaxWidth { get; set; }
        public int ImageMaxHeight { get; set; }
    }

    /// <summary>
    /// A report's own filter: its content is shown beside the standard filters, and its data
    /// goes with the report's query.
    /// </summary>
    public abstract class ReportFilter
    {
        public object Content { get; set; }

        /// <summary>
        /// Raised when the filter changed, so the report can be run again.
        /// </summary>
        public event EventHandler Modified;

        protected abstract string FilterName { get; }

        protected virtual bool IsMandatory => false;

        protected abstract string FilterData { get; set; }

        internal string Data => FilterData;

        protected void OnModified()
        {
            Modified?.Invoke(this, EventArgs.Empty);
        }

        protected internal virtual void Initialize()
        {
        }
    }

    public abstract class ReportPage : Page
    {
        protected virtual bool DisplayEntityFilter => false;
        protected virtual bool DisplayTimeRangeFilter => false;

        /// <summary>
        /// The entity types the standard entity filter offers; the chosen ones are the query's
        /// entities.
        /// </summary>
        protected virtual List<EntityType> EntityTypes => new List<EntityType>();

        public virtual List<ReportField> Fields => new List<ReportField>();

        protected virtual ReportFilter CustomFilter => null;

        /// <summary>
        /// Host side: the page's filter gets the engine once the page has its workspace.
        /// </summary>
        public override void Initialize(Workspace workspace)
        {
            base.Initialize(workspace);
            CustomFilter?.Initialize();
        }

        /// <summary>
        /// Host side: the query the page runs, for the chosen entities and time range, with its
        /// filter's data.
        /// </summary>
        public CustomQuery CreateQuery(IList<Guid> entities, TimeRange timeRange)
        {
            return new CustomQuery
            {
                CustomReportId = Descriptor.Type,
                QueryEntities = entities,
                TimeRange = timeRange,
                FilterData = CustomFilter?.Data
            };
        }

        /// <summary>
        /// Restores the page's saved state, as Serialize gave it.
        /// </summary>
        protected abstract void Deserialize(byte[] data);

        protected abstract byte[] Serialize();
    }

    /// <summary>
    /// A page of the configuration client for the entities of one type.
    /// </summary>
    public abstract class ConfigPage : Page
    {
        public FrameworkElement View { get; protected set; }
        public bool IsVisible { get; protected set; } = true;

        /// <summary>
        /// True when the page holds changes that Save has not written.
        /// </summary>
        public bool IsDirty { get; protected set; }

        protected abstract EntityType EntityType { get; }
        protected abstract string Name { get; }

        /// <summary>
        /// The entity the page edits; the client sets it when the user selects one.
        /// </summary>
        protected abstract Guid Entity { set; }

        protected abstract void Refresh();
        protected abstract void Save();

        protected virtual void Activate()
        {
        }

        protected virtual void Deactivate()
        {
        }
    }
}

namespace Genetec.Sdk.Entities
{
    public static class EntityIcons
    {
        /// <summary>
        /// A square coloured after the entity's type.
        /// </summary>
        public static ImageSource GetIcon(this Entity entity, bool small)
        {
            var size = small ? 16 : 32;
            var brush = new SolidColorBrush(Color.FromRgb((byte)(40 * (int)entity.EntityType), 120, 200));
            return new DrawingImage(new GeometryDrawing(brush, null, new RectangleGeometry(new Rect(0, 0, size, size))));
        }
    }
}
