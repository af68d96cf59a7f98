/*
 * Stores the active document, UI document and application in fields, then resolves the settings
 * view from the container and opens it with ShowDialog, returning Succeeded after that call
 * returns.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Views.Views.Settings;
using Onbox.Abstractions.V9;
using Onbox.Core.V9.Services;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Help
{
    [Transaction(TransactionMode.Manual)]
    public class SettingsCommand : RevitAppCommand<App>
    {
        private Document _doc;
        private UIDocument _uiDoc;
        private UIApplication _app;

        public override Result Execute(IContainerResolver container,
             ExternalCommandData commandData,
             ref string message,
             ElementSet elements)
        {
            // The fields are filled from the active UI document before the settings view is
            // resolved and shown.
            _uiDoc = commandData.Application.ActiveUIDocument;
            _doc = _uiDoc.Document;
            _app = _uiDoc.Application;

            // Create a new instance of the SettingsView and show it to the user as a dialog
            var settingsView = container.Resolve<SettingsView>();
            settingsView.ShowDialog();

            return Result.Succeeded;
        }
    }
}
