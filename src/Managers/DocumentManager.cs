/*
 * Captures the external command data and, when Revit has an active UI document, caches the
 * application, that UI document and its model document for read-only access through properties.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PrineZa.RevitUtilities.Managers
{
    public class DocumentManager
    {
        public ExternalCommandData CommandData
        {
            get { return m_commandData; }
        }

        public UIDocument UIDocument
        {
            get { return m_uiDocument; }
        }

        public Document Document
        {
            get { return m_document; }
        }

        public UIApplication Application
        {
            get { return m_application; }
        }

        public DocumentManager(ExternalCommandData commandData)
        {
            // Without an active UI document nothing is stored, so all four properties return null
            // and callers must check before use.
            if (commandData.Application.ActiveUIDocument != null)
            {
                m_commandData = commandData;
                m_application = m_commandData.Application;
                m_uiDocument = m_commandData.Application.ActiveUIDocument;
                m_document = m_uiDocument.Document;
            }
        }

        private ExternalCommandData m_commandData;
        private UIDocument m_uiDocument;
        private Document m_document;
        private UIApplication m_application;

    }
}
