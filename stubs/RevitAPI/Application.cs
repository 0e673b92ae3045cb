// Stand-in for the Revit API (Revit is a CAD host program and is not rebuilt here): the
// application objects of the 2008/2010 API and of the newer one, with only what the add-in
// calls and what the host stand-in (stubs/RevitHost) needs to show and press the UI it builds.
using System.Collections.Generic;

namespace Autodesk.Revit
{
    /// <summary>The 2008/2010 add-in entry point.</summary>
    public interface IExternalApplication
    {
        Result OnStartup(ControlledApplication application);
        Result OnShutdown(ControlledApplication application);

        public enum Result { Succeeded, Failed, Cancelled }
    }

    public class ControlledApplication
    {
        public string VersionName { get; set; }
        public List<MenuItem> TopMenus { get; } = new List<MenuItem>();
        public List<Toolbar> Toolbars { get; } = new List<Toolbar>();
        public List<RibbonPanel> RibbonPanels { get; } = new List<RibbonPanel>();

        public Toolbar CreateToolbar()
        {
            Toolbar toolbar = new Toolbar();
            Toolbars.Add(toolbar);
            return toolbar;
        }

        public MenuItem CreateTopMenu(string name)
        {
            MenuItem menu = new MenuItem(MenuItem.MenuType.BasicMenu, name, null, null);
            TopMenus.Add(menu);
            return menu;
        }

        public RibbonPanel CreateRibbonPanel(string name)
        {
            RibbonPanel panel = new RibbonPanel(name);
            RibbonPanels.Add(panel);
            return panel;
        }
    }

    public class MenuItem
    {
        public enum MenuType { BasicMenu, SeparatorMenu }

        public MenuType Type { get; }
        public string Name { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public List<MenuItem> Items { get; } = new List<MenuItem>();

        internal MenuItem(MenuType type, string name, string assemblyName, string className)
        {
            Type = type;
            Name = name;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public MenuItem Append(MenuType type, string name, string assemblyName, string className)
        {
            MenuItem item = new MenuItem(type, name, assemblyName, className);
            Items.Add(item);
            return item;
        }

        public MenuItem Append(MenuType type)
        {
            return Append(type, "", null, null);
        }
    }

    public class Toolbar
    {
        public string Name { get; set; }
        public string Image { get; set; }
        public List<ToolbarItem> Items { get; } = new List<ToolbarItem>();

        public ToolbarItem AddItem(MenuItem menuItem)
        {
            ToolbarItem item = new ToolbarItem(menuItem);
            Items.Add(item);
            return item;
        }
    }

    public class ToolbarItem
    {
        public enum ToolbarItemType { BtnRText }

        public MenuItem MenuItem { get; }
        public ToolbarItemType ItemType { get; set; }
        public string ItemText { get; set; }
        public string StatusbarTip { get; set; }
        public string ToolTip { get; set; }

        internal ToolbarItem(MenuItem menuItem)
        {
            MenuItem = menuItem;
        }
    }

    public class RibbonPanel
    {
        public string Name { get; }
        public List<PushButton> Items { get; } = new List<PushButton>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public PushButton AddPushButton(string name, string text, string assemblyName, string className)
        {
            PushButton button = new PushButton(name, text, assemblyName, className);
            Items.Add(button);
            return button;
        }
    }

    public class PushButton : UI.RibbonItem
    {
        internal PushButton(string name, string text, string assemblyName, string className)
            : base(name, text, assemblyName, className)
        {
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public string VersionName { get; set; }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }

    /// <summary>The newer add-in entry point.</summary>
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, DB.ElementSet elements);
    }

    public class UIControlledApplication
    {
        public List<RibbonPanel> RibbonPanels { get; } = new List<RibbonPanel>();

        /// <summary>
        /// Revit throws an ArgumentException when a panel of that name already exists, but this
        /// stub adds a second panel with the same name.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string name)
        {
            RibbonPanel panel = new RibbonPanel(name);
            RibbonPanels.Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        public string Name { get; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Revit throws an ArgumentException when the panel already holds an item of the same name,
        /// but this stub adds it again.
        /// </summary>
        public RibbonItem AddItem(PushButtonData data)
        {
            PushButton button = new PushButton(data.Name, data.Text, data.AssemblyName, data.ClassName);
            Items.Add(button);
            return button;
        }
    }

    public class PushButtonData
    {
        public string Name { get; }
        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }

        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }
    }

    /// <summary>
    /// A button of either API: its name, text and the command it runs. The image is kept as an
    /// object so that the class loads where WPF is absent.
    /// </summary>
    public class RibbonItem
    {
        private object m_largeImage;

        public string Name { get; }
        public string ItemText { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public string ToolTip { get; set; }

        public System.Windows.Media.ImageSource LargeImage
        {
            get { return (System.Windows.Media.ImageSource)m_largeImage; }
            set { m_largeImage = value; }
        }

        internal RibbonItem(string name, string text, string assemblyName, string className)
        {
            Name = name;
            ItemText = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(string name, string text, string assemblyName, string className)
            : base(name, text, assemblyName, className)
        {
        }
    }

    public class UIApplication
    {
        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; }

        /// <summary>
        /// Unlike Revit, where ActiveUIDocument is null when no document is open, here it is never
        /// null: it wraps the given document even when that document is null.
        /// </summary>
        public UIApplication(ApplicationServices.Application application, DB.Document document)
        {
            Application = application;
            ActiveUIDocument = new UIDocument(document);
        }
    }

    public class UIDocument
    {
        public DB.Document Document { get; }

        public UIDocument(DB.Document document)
        {
            Document = document;
        }
    }

    /// <summary>
    /// What a command is given: the application, and its journal data under the newer API's name
    /// (JournalData) and the older one's (Data), one map for both.
    /// </summary>
    public class ExternalCommandData
    {
        public UIApplication Application { get; }
        public Collections.StringStringMap Data { get; } = new Collections.StringStringMap();
        public IDictionary<string, string> JournalData { get { return Data; } }

        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }
    }
}

namespace Autodesk.Revit.Collections
{
    public class StringStringMap : Dictionary<string, string>
    {
        public void Insert(string key, string value)
        {
            this[key] = value;
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    /// <summary>
    /// Only the values the commands name are kept: Revit's TransactionMode also has Manual and
    /// ReadOnly, and its RegenerationOption also has Automatic.
    /// </summary>
    public enum TransactionMode { Automatic }
    public enum RegenerationOption { Manual }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TransactionAttribute : System.Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class RegenerationAttribute : System.Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message) { }
    }
}
