// Host example: plays Revit's part over the stand-in for the Revit host (stubs/Revit). It reads the .addin
// manifest, starts the add-in, prints its ribbon, runs the named commands on one new document with the given
// picks and dialog answers, prints what each changed, and shuts the add-in down.
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        private const string Usage = "usage: RevitHost.exe [Command [pick=ID[@X,Y,Z]] [place=X,Y,Z] [esc] [yes|no] ...] ...";

        public static int Main(string[] args)
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            // Only the first AddIn element is used. A missing element or child throws
            // NullReferenceException here, before the try below.
            var addIn = XDocument.Load(Path.Combine(folder, "ValmeLia.addin")).Root.Element("AddIn");
            var assembly = Assembly.LoadFrom(Path.Combine(folder, addIn.Element("Assembly").Value));
            // CreateInstance returns null for an unknown class name. The call on the null
            // reference then throws inside the try and is reported as a failed start.
            var externalApplication = (IExternalApplication)assembly.CreateInstance(addIn.Element("FullClassName").Value);

            var application = new Application();
            var uiControlledApplication = new UIControlledApplication(new ControlledApplication(application));
            try
            {
                Console.WriteLine($"OnStartup: {externalApplication.OnStartup(uiControlledApplication)}");
            }
            catch (Exception exception)
            {
                Console.WriteLine($"The add-in {addIn.Element("Name").Value} failed to start: {exception.GetType().FullName}: {exception.Message}");
                for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
                    Console.WriteLine($"  caused by {inner.GetType().FullName}: {inner.Message}");
                // Exit codes are 1 when startup fails and 2 when a command is unknown. OnShutdown
                // is not called on either path.
                return 1;
            }
            PrintRibbon(uiControlledApplication);

            // All commands run against this one document, so each command sees the changes made by
            // the ones before it.
            var document = application.NewProjectDocument(UnitSystem.Metric);
            var uiApplication = new UIApplication(application) { ActiveUIDocument = new UIDocument(document) };
            for (var i = 0; i < args.Length; i++)
            {
                // The full type name is tried first. For a short name, the first type with that
                // name wins when several share it.
                var commandType = assembly.GetType(args[i]) ?? assembly.GetTypes().FirstOrDefault(t => t.Name == args[i]);
                if (commandType == null || !typeof(IExternalCommand).IsAssignableFrom(commandType))
                {
                    Console.WriteLine($"{args[i]} is not a command of the add-in. {Usage}");
                    return 2;
                }
                // Inputs that follow a command are queued before it runs, and i moves past them so
                // they are not read as commands.
                for (; i + 1 < args.Length && IsInput(args[i + 1]); i++)
                    QueueInput(uiApplication.ActiveUIDocument, args[i + 1]);

                var before = Snapshot(document);
                var message = string.Empty;
                var result = ((IExternalCommand)Activator.CreateInstance(commandType)).Execute(new ExternalCommandData { Application = uiApplication }, ref message, new ElementSet());
                // Idling is raised before the after-snapshot, so changes made by idling handlers
                // appear in this command's report.
                uiApplication.RaiseIdling();
                Console.WriteLine($"{commandType.Name}: {result}{(string.IsNullOrEmpty(message) ? "" : " - " + message)}");
                foreach (var dialog in TaskDialog.Shown)
                    Console.WriteLine($"  dialog \"{dialog.Title}\": {dialog.MainContent}");
                // Clearing the dialog and posted-command lists keeps each command's report limited
                // to its own output.
                TaskDialog.Shown.Clear();
                foreach (var posted in uiApplication.PostedCommands)
                    Console.WriteLine($"  posted Revit command {posted.Name}");
                uiApplication.PostedCommands.Clear();
                PrintChanges(before, Snapshot(document));
            }

            Console.WriteLine($"OnShutdown: {externalApplication.OnShutdown(uiControlledApplication)}");
            return 0;
        }

        private static bool IsInput(string arg) => arg.StartsWith("pick=") || arg.StartsWith("place=") || arg == "esc" || arg == "yes" || arg == "no";

        private static void QueueInput(UIDocument uiDocument, string arg)
        {
            if (arg == "yes" || arg == "no")
                TaskDialog.Answers.Enqueue(arg == "yes" ? TaskDialogResult.Yes : TaskDialogResult.No);
            else if (arg == "esc")
                uiDocument.Selection.AddEscape();
            else if (arg.StartsWith("place="))
                uiDocument.AddPlacement(ParsePoint(arg.Substring(6)));
            else
            {
                // Substring(5) drops "pick=". For example, "pick=42@1,2,3" picks element 42 at
                // point (1,2,3), and "pick=42" passes no point.
                var pick = arg.Substring(5).Split('@');
                uiDocument.Selection.AddPick(new ElementId(int.Parse(pick[0])), pick.Length > 1 ? ParsePoint(pick[1]) : null);
            }
        }

        private static XYZ ParsePoint(string text)
        {
            // Invariant culture makes '.' the decimal point, so ',' only separates values. Fewer
            // than three values throws IndexOutOfRangeException.
            var values = text.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new XYZ(values[0], values[1], values[2]);
        }

        private static void PrintRibbon(UIControlledApplication uiControlledApplication)
        {
            const string tab = "ValmeLia";
            Console.WriteLine($"Tab {tab}");
            foreach (var panel in uiControlledApplication.GetRibbonPanels(tab))
            {
                Console.WriteLine($"  Panel {panel.Name}");
                foreach (var item in panel.GetItems())
                {
                    switch (item)
                    {
                        case PulldownButton pulldown:
                            Console.WriteLine($"    Pulldown {pulldown.ItemText}: {string.Join(", ", pulldown.GetItems().Select(b => $"{b.ItemText} ({b.ClassName})"))}");
                            break;
                        case PushButton button:
                            Console.WriteLine($"    Button {button.ItemText} ({button.ClassName})");
                            break;
                        case Autodesk.Revit.UI.ComboBox combo:
                            Console.WriteLine($"    Combo {combo.Name}: {string.Join(", ", combo.GetItems().Select(m => m.ItemText))}");
                            break;
                        default:
                            Console.WriteLine($"    {item.GetType().Name} {item.Name}");
                            break;
                    }
                }
            }
        }

        private static Dictionary<int, (string Description, ElementId TypeId, Dictionary<string, string> Parameters)> Snapshot(Document document)
        {
            // Parameters are grouped by name and the first of each name is kept, because names can
            // repeat on one element.
            return new FilteredElementCollector(document).ToDictionary(
                e => e.Id.IntegerValue,
                e => ($"{e.GetType().Name} \"{e.Name}\"", e.GetTypeId(), e.GetOrderedParameters()
                    .GroupBy(p => p.Definition.Name).ToDictionary(g => g.Key, g => ValueOf(g.First()))));
        }

        private static string ValueOf(Parameter parameter)
        {
            switch (parameter.StorageType)
            {
                // Rounding to four decimals means that smaller changes do not show in the diff.
                case StorageType.Double: return parameter.AsDouble().ToString("0.####", CultureInfo.InvariantCulture);
                case StorageType.Integer: return parameter.AsInteger().ToString();
                case StorageType.ElementId: return parameter.AsElementId().IntegerValue.ToString();
                default: return parameter.AsString();
            }
        }

        private static void PrintChanges(
            Dictionary<int, (string Description, ElementId TypeId, Dictionary<string, string> Parameters)> before,
            Dictionary<int, (string Description, ElementId TypeId, Dictionary<string, string> Parameters)> after)
        {
            foreach (var id in after.Keys.Except(before.Keys))
                Console.WriteLine($"  added {id}: {after[id].Description}");
            foreach (var id in before.Keys.Except(after.Keys))
                Console.WriteLine($"  removed {id}: {before[id].Description}");
            foreach (var id in after.Keys.Intersect(before.Keys))
            {
                if (after[id].TypeId != before[id].TypeId)
                    Console.WriteLine($"  retyped {id}: {before[id].TypeId.IntegerValue} -> {after[id].TypeId.IntegerValue}");
                // Only parameters that are new or have a changed value are printed. Parameters
                // that disappeared are not reported.
                foreach (var parameter in after[id].Parameters.Where(p => !before[id].Parameters.TryGetValue(p.Key, out var old) || old != p.Value))
                    Console.WriteLine($"  set {id} {parameter.Key} = {parameter.Value}");
            }
        }
    }
}
