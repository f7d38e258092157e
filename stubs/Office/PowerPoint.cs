// Stand-in for Office's object model (PowerPoint): Office can't run here. Only what the add-in calls.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSaveAsFileType { ppSaveAsDefault = 11 }

    public delegate void EApplication_WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);
    public delegate void EApplication_WindowDeactivateEventHandler(Presentation Pres, DocumentWindow Wn);
    public delegate void EApplication_WindowSelectionChangeEventHandler(Selection Sel);

    public class Application : OfficeApplication<Presentation>
    {
        public Application(string Version, int LanguageID) : base(Version, LanguageID, "Presentation")
        {
        }

        public event EApplication_WindowActivateEventHandler WindowActivate;
        public event EApplication_WindowDeactivateEventHandler WindowDeactivate;
        public event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;

        public DocumentWindow ActiveWindow
        {
            get
            {
                CheckOpen();
                return new DocumentWindow(this);
            }
        }

        public Presentation ActivePresentation
        {
            get
            {
                CheckOpen();
                return Active;
            }
        }

        /// <summary>Stand-in for the user selecting something in the active window.</summary>
        public void ChangeSelection()
        {
            WindowSelectionChange?.Invoke(new Selection());
        }

        internal override Presentation Create(string path, bool readOnly, string newName)
        {
            return new Presentation(path, readOnly, newName);
        }

        internal override void Raise(Presentation doc, bool activate)
        {
            if (activate)
            {
                WindowActivate?.Invoke(doc, new DocumentWindow(this));
            }
            else
            {
                WindowDeactivate?.Invoke(doc, new DocumentWindow(this));
            }
        }
    }

    public class Presentation : OfficeDocument
    {
        internal Presentation(string file, bool readOnly, string newName) : base(file, readOnly, newName)
        {
        }

        public MsoTriState ReadOnly => m_ReadOnly ? MsoTriState.msoTrue : MsoTriState.msoFalse;

        /// <summary>
        /// FileFormat and EmbedTrueTypeFonts are ignored here: the copy is the file's bytes, or an
        /// empty file for an unsaved presentation, whereas PowerPoint writes the presentation in
        /// the format asked for.
        /// </summary>
        public void SaveCopyAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts)
        {
            WriteTo(FileName);
        }
    }

    public class DocumentWindow
    {
        internal DocumentWindow(Application application)
        {
            Application = application;
        }

        public Application Application { get; private set; }
    }

    public class Selection
    {
        internal Selection()
        {
        }
    }
}
