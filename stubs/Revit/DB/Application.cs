// Stand-in for the Revit host (not Revit itself): the application, its events and the new-project template.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType
    {
        Unknown = -1,
        English_USA = 0,
        German = 1,
        Spanish = 2,
        French = 3,
        Italian = 4,
        Dutch = 5,
        Chinese_Simplified = 6,
        Chinese_Traditional = 7,
        Japanese = 8,
        Korean = 9,
        Russian = 10,
        Czech = 11,
        Polish = 12,
        Hungarian = 13,
        Brazilian_Portuguese = 14,
        English_GB = 15
    }

    public class Application
    {
        public LanguageType Language { get; set; } = LanguageType.English_USA;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        internal void RaiseDocumentChanged(Document document, DocumentChangedEventArgs args)
        {
            FailuresProcessing?.Invoke(this, new FailuresProcessingEventArgs(document));
            DocumentChanged?.Invoke(this, args);
        }

        // The stand-in's way to open a project: a new document as from Revit's default template.
        public Document NewProjectDocument(UnitSystem unitSystem)
        {
            // The unitSystem argument is ignored here, while Revit picks the imperial or metric
            // default template by it.
            var doc = new Document(this, "Project1");
            doc.Unrecorded(() =>
            {
                doc.ProjectInformation = doc.AddElement(new ProjectInfo(doc));
                doc.ProjectInformation.InitName("Project Information");
                var level = doc.AddElement(new Level(doc, 0));
                level.InitName("Level 1");
                var plan = doc.AddElement(new ViewPlan(doc, ViewType.FloorPlan, level));
                plan.InitName("Level 1");
                doc.ActiveView = plan;
                var trayType = doc.AddElement(new CableTrayType(doc, true));
                trayType.InitName("Default");
                doc.AddElement(new GraphicsStyle(doc)).InitName("Braroren_Clearance Area");
            });
            // This stub raises DocumentOpened for a new project, unlike Revit, which raises
            // DocumentCreated for it.
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(doc));
            return doc;
        }

        // Opens a family file (.rfa) as a family document; the stand-in opens no project files.
        public Document OpenDocumentFile(ModelPath modelPath, OpenOptions openOptions)
        {
            if (!modelPath.Path.EndsWith(".rfa", StringComparison.OrdinalIgnoreCase) || !File.Exists(modelPath.Path))
                throw new Exceptions.InvalidOperationException("The stand-in opens only family files.");
            var doc = new Document(this, Path.GetFileNameWithoutExtension(modelPath.Path)) { IsFamilyDocument = true };
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(doc));
            return doc;
        }
    }

    public class ControlledApplication
    {
        private readonly Application _application;

        public ControlledApplication(Application application)
        {
            _application = application;
        }

        public LanguageType Language => _application.Language;

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened
        {
            add => _application.DocumentOpened += value;
            remove => _application.DocumentOpened -= value;
        }

        public event EventHandler<DocumentClosedEventArgs> DocumentClosed
        {
            add => _application.DocumentClosed += value;
            remove => _application.DocumentClosed -= value;
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class RevitAPIEventArgs : EventArgs
    {
    }

    public class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document _document;
        private readonly ICollection<ElementId> _added;
        private readonly ICollection<ElementId> _modified;
        private readonly ICollection<ElementId> _deleted;

        internal DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
        {
            _document = document;
            _added = added;
            _modified = modified;
            _deleted = deleted;
        }

        public Document GetDocument() => _document;
        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();
    }

    public class DocumentOpenedEventArgs : RevitAPIEventArgs
    {
        internal DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentClosedEventArgs : RevitAPIEventArgs
    {
        internal DocumentClosedEventArgs(Document document) { DocumentId = document.GetHashCode(); }
        public int DocumentId { get; }
    }

    public class FailuresProcessingEventArgs : RevitAPIEventArgs
    {
        private readonly FailuresAccessor _accessor;
        internal FailuresProcessingEventArgs(Document document) { _accessor = new FailuresAccessor(document); }
        public FailuresAccessor GetFailuresAccessor() => _accessor;
    }
}

namespace Autodesk.Revit.DB
{
    public class FailuresAccessor
    {
        internal FailuresAccessor(Document document) { Document = document; }
        internal Document Document { get; }
        /// <summary>
        /// Deletes nothing in this stub, unlike Revit, where it removes every warning among the
        /// failures being processed.
        /// </summary>
        public void DeleteAllWarnings() { }
    }

    public enum UnitSystem
    {
        Imperial = 0,
        Metric = 1
    }

    public class ModelPath
    {
        internal ModelPath(string path) { Path = path; }
        internal string Path { get; }
        /// <summary>
        /// Always true in this stub, unlike Revit, where it turns false once the object is
        /// disposed.
        /// </summary>
        public bool IsValidObject => true;
    }

    public static class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string path) => new ModelPath(path);
    }

    public class OpenOptions
    {
    }
}
