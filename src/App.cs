/*
 * Runs at Revit startup to add a custom ribbon tab holding one panel with a single large push
 * button. Clicking the button makes Revit load this same assembly and run the command class named
 * in the button data. Shutdown does nothing.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;

namespace PrineZa.RevitUtilities
{
    class App : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication a)
        {
            CreatRibbon(a);

            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication a)
        {
            return Result.Succeeded;
        }

        private void CreatRibbon(UIControlledApplication application)
        {
            application.CreateRibbonTab("FENVIVIK");

            RibbonPanel m_Panel;
            // The first argument must equal the tab name created just above so the panel is placed
            // on that tab.
            m_Panel = application.CreateRibbonPanel("FENVIVIK", "FENVIVIK Tools");

            var dllpath = System.Reflection.Assembly.GetAssembly(this.GetType()).Location;
            // The command is resolved by its full class name inside the DLL at dllpath, so this
            // string must exactly match a command type in this assembly.
            PushButton assetbutton = m_Panel.AddItem(new PushButtonData("ExportToXls", "FENVIVIK Asset Explorer", dllpath, "PrineZa.RevitUtilities.Commands.EvaluateLinkedElements")) as PushButton;
            Uri importUriControl = new Uri("/PrineZa.RevitUtilities;component/Images/Export.png", UriKind.Relative);
            assetbutton.LargeImage = new System.Windows.Media.Imaging.BitmapImage(importUriControl);


        }



    }
}
