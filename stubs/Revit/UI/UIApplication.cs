// Stand-in for the Revit host (not Revit itself): UIControlledApplication, UIApplication, UIDocument and posted commands.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Windows;

namespace Autodesk.Revit.UI
{
    public enum PostableCommand
    {
        CableTray = 33206,
        SplitElement = 33408
    }

    public class RevitCommandId
    {
        private RevitCommandId(PostableCommand command)
        {
            Id = (int)command;
            Name = command.ToString();
        }

        public int Id { get; }
        public string Name { get; }

        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand)
        {
            return new RevitCommandId(postableCommand);
        }
    }

    // A new UIControlledApplication starts a fresh session: it empties the AdWindows ribbon and
    // the raised external events.
    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> _panels = new Dictionary<string, List<RibbonPanel>>();

        public UIControlledApplication(ControlledApplication application)
        {
            ControlledApplication = application;
            ComponentManager.Ribbon.Tabs.Clear();
            UIApplication.ResetSession();
        }

        public ControlledApplication ControlledApplication { get; }
        /// <summary>
        /// Always IntPtr.Zero in this stub, unlike Revit, which returns the handle of its main
        /// window.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrWhiteSpace(tabName) || _panels.ContainsKey(tabName))
            {
                throw new Exceptions.ArgumentException("Invalid or duplicate tab name: " + tabName);
            }

            _panels[tabName] = new List<RibbonPanel>();
            ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName, Name = tabName, Title = tabName });
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!_panels.TryGetValue(tabName, out var panels))
            {
                throw new Exceptions.ArgumentException("No tab named " + tabName);
            }

            if (panels.Any(p => p.Name == panelName))
            {
                throw new Exceptions.ArgumentException("Duplicate panel name: " + panelName);
            }

            var source = new RibbonPanelSource { Id = "CustomCtrl_%" + tabName + "%" + panelName, Name = panelName, Title = panelName };
            var adPanel = new Autodesk.Windows.RibbonPanel { Source = source };
            ComponentManager.Ribbon.Tabs.First(t => t.Name == tabName).Panels.Add(adPanel);
            var panel = new RibbonPanel(tabName, panelName, adPanel);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            if (!_panels.TryGetValue(tabName, out var panels))
            {
                throw new Exceptions.ArgumentException("No tab named " + tabName);
            }

            return panels.ToList();
        }
    }

    public class UIApplication
    {
        private UIDocument _activeUIDocument;

        public UIApplication(Application application)
        {
            Application = application;
        }

        public Application Application { get; }
        /// <summary>
        /// Always IntPtr.Zero in this stub, unlike Revit, which returns the handle of its main
        /// window.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        // Settable by the host; the document's UIDocument.Application then returns this object.
        public UIDocument ActiveUIDocument
        {
            get => _activeUIDocument;
            set
            {
                _activeUIDocument = value;
                if (value != null)
                {
                    value.SetApplication(this);
                }
            }
        }

        // What PostCommand recorded, in order; the stand-in cannot run Revit's own commands.
        public List<RevitCommandId> PostedCommands { get; } = new List<RevitCommandId>();

        public bool CanPostCommand(RevitCommandId commandId)
        {
            // Any non-null id gives true in this stub. Revit's answer also depends on whether that
            // command can be posted in the current state.
            return commandId != null;
        }

        public void PostCommand(RevitCommandId commandId)
        {
            PostedCommands.Add(commandId ?? throw new Exceptions.ArgumentException("The command id is null."));
        }

        // Host side: Revit is idle; raised external events run.
        public void RaiseIdling()
        {
            ExternalEvent.RunPending(this);
        }

        internal static void ResetSession()
        {
            ExternalEvent.Clear();
        }
    }

    public class UIDocument
    {
        private readonly Queue<XYZ> _placements = new Queue<XYZ>();
        private UIApplication _application;

        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(this);
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; }

        /// <summary>
        /// Until some UIApplication's ActiveUIDocument is set to this document, each read builds a
        /// new UIApplication. Two reads then give different objects, and a command posted through
        /// one does not appear in the other's PostedCommands.
        /// </summary>
        public UIApplication Application => _application ?? new UIApplication(Document.Application) { ActiveUIDocument = this };

        internal void SetApplication(UIApplication application)
        {
            _application = application;
        }

        // Host side: points the user will click during the next PromptForFamilyInstancePlacement.
        public void AddPlacement(XYZ point)
        {
            _placements.Enqueue(point);
        }

        // Each queued point places one instance in its own transaction and snaps it onto free
        // coincident connector ends; when the points run out the user "presses Esc".
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            while (_placements.Count > 0)
            {
                var point = _placements.Dequeue();
                using (var transaction = new Transaction(Document, "Place " + familySymbol.Name))
                {
                    transaction.Start();
                    if (!familySymbol.IsActive)
                    {
                        familySymbol.Activate();
                    }

                    var instance = Document.Create.NewFamilyInstance(point, familySymbol, Document.ActiveView?.GenLevel, StructuralType.NonStructural);
                    Document.ConnectCoincident(instance);
                    transaction.Commit();
                }
            }

            throw new Exceptions.OperationCanceledException("The user cancelled the placement.");
        }
    }
}
