// Stand-in for Revit's API (RevitAPIUI): external commands and applications, the ribbon
// that an add-in builds, and the task dialog, which writes to standard output.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; }
        public ApplicationServices.Application Application { get; }

        // The first document opened is the active one.
        public UIDocument ActiveUIDocument =>
            Application.Documents.First == null ? null : new UIDocument(Application.Documents.First);
    }

    public class UIDocument
    {
        internal UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();

        /// <summary>
        /// Only the document's first view is reported as open, where Revit lists the view of every
        /// open window.
        /// </summary>
        public IList<UIView> GetOpenUIViews()
        {
            List<UIView> views = new List<UIView>();
            if (Document.ActiveView != null)
                views.Add(new UIView(Document.ActiveView.Id));
            return views;
        }
    }

    public class UIView
    {
        internal UIView(ElementId viewId) { ViewId = viewId; }
        public ElementId ViewId { get; }
    }

    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> _tabs = new Dictionary<string, List<RibbonPanel>>();

        /// <summary>The tabs that add-ins created, in order: the stand-in's own, for the host.</summary>
        public IEnumerable<string> RibbonTabNames => _tabs.Keys;

        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.ContainsKey(tabName))
                throw new ArgumentException($"A tab named \"{tabName}\" already exists.");
            _tabs.Add(tabName, new List<RibbonPanel>());
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            RibbonPanel panel = new RibbonPanel(panelName);
            GetRibbonPanels(tabName).Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) =>
            _tabs.TryGetValue(tabName, out List<RibbonPanel> panels) ? panels : throw new ArgumentException($"No tab named \"{tabName}\".");
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }

        public RibbonItem AddItem(PushButtonData itemData)
        {
            PushButton button = new PushButton(itemData);
            _items.Add(button);
            return button;
        }

        public IList<RibbonItem> GetItems() => _items;
    }

    public class PushButtonData
    {
        /// <summary>
        /// The name argument is ignored, unlike Revit, which uses it as the button's internal name
        /// and requires it to be unique within the panel.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class RibbonItem
    {
        internal RibbonItem(string itemText) { ItemText = itemText; }
        public string ItemText { get; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data.Text)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public object LargeImage { get; set; }
    }

    public static class TaskDialog
    {
        /// <summary>
        /// This returns nothing, where Revit's TaskDialog.Show returns a TaskDialogResult.
        /// </summary>
        public static void Show(string title, string mainInstruction) => Console.WriteLine($"{title}: {mainInstruction}");
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        internal Selection() { }
    }
}
