// Stand-in for Office's object model (Word): Office can't run here. Only what the add-in calls.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public delegate void ApplicationEvents4_WindowActivateEventHandler(Document Doc, Window Wn);
    public delegate void ApplicationEvents4_WindowDeactivateEventHandler(Document Doc, Window Wn);

    public class Application : OfficeApplication<Document>
    {
        public Application(string Version, int LanguageID) : base(Version, LanguageID, "Document")
        {
            NormalTemplate = new Template();
        }

        public event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
        public event ApplicationEvents4_WindowDeactivateEventHandler WindowDeactivate;

        public Template NormalTemplate { get; private set; }

        public Window ActiveWindow
        {
            get
            {
                CheckOpen();
                return new Window(this);
            }
        }

        public Document ActiveDocument
        {
            get
            {
                CheckOpen();
                return Active;
            }
        }

        internal override Document Create(string path, bool readOnly, string newName)
        {
            return new Document(path, readOnly, newName);
        }

        internal override void Raise(Document doc, bool activate)
        {
            if (activate)
            {
                WindowActivate?.Invoke(doc, new Window(this));
            }
            else
            {
                WindowDeactivate?.Invoke(doc, new Window(this));
            }
        }
    }

    public class Document : OfficeDocument
    {
        internal Document(string file, bool readOnly, string newName) : base(file, readOnly, newName)
        {
        }

        public bool ReadOnly => m_ReadOnly;
        public bool Saved => m_Saved;

        // Word throws where the user cancels the Save As dialog; here, where the path can't be written.
        public void Save()
        {
            Write();
        }
    }

    public class Window
    {
        internal Window(Application application)
        {
            Application = application;
        }

        public Application Application { get; private set; }
    }

    public class Template
    {
        public bool Saved { get; private set; }

        /// <summary>
        /// This stub writes nothing and only sets Saved, whereas Word writes the normal template to
        /// its file.
        /// </summary>
        public void Save()
        {
            Saved = true;
        }
    }
}
