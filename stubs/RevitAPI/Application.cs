// Stand-in for Revit's API: the application that holds the open documents, the add-in
// attributes, and one type in each namespace that the add-in imports and uses no type of.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public DocumentSet Documents { get; } = new DocumentSet();

        /// <summary>Opens a stand-in model file; the first document opened is the active one.</summary>
        public Document OpenDocumentFile(string modelPathName)
        {
            Document document = ModelFile.Read(modelPathName);
            Documents.Insert(document);
            return document;
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    public enum JournalingMode { NoCommandData }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TransactionAttribute : System.Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class JournalingAttribute : System.Attribute
    {
        public JournalingAttribute(JournalingMode mode) { }
    }
}

namespace Autodesk.Revit.DB.Events { public class DocumentOpenedEventArgs { } }
namespace Autodesk.Revit.DB.ExternalService { public class ExternalServiceRegistry { } }
namespace Autodesk.Revit.DB.Analysis { public class SpatialFieldManager { } }
namespace Autodesk.Revit.DB.Electrical { public class Wire : MEPCurve { } }
namespace Autodesk.Revit.DB.Plumbing { public class Pipe : MEPCurve { } }
