// Stand-in for Office's object model (Excel): Office can't run here. Only what the add-in calls.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);

    public class Application : OfficeApplication<Workbook>
    {
        public Application(string Version, int LanguageID) : base(Version, LanguageID, "Book")
        {
        }

        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;

        /// <summary>
        /// CheckOpen throws a COMException in this stub when no workbook is open, unlike Excel,
        /// whose ActiveWindow gives null when no window is open.
        /// </summary>
        public Window ActiveWindow
        {
            get
            {
                CheckOpen();
                return new Window(this);
            }
        }

        // Unlike Word and PowerPoint, Excel gives null where no workbook is open.
        public Workbook ActiveWorkbook => Active;

        internal override Workbook Create(string path, bool readOnly, string newName)
        {
            return new Workbook(path, readOnly, newName);
        }

        internal override void Raise(Workbook doc, bool activate)
        {
            if (activate)
            {
                WorkbookActivate?.Invoke(doc);
            }
            else
            {
                WorkbookDeactivate?.Invoke(doc);
            }
        }
    }

    public class Workbook : OfficeDocument
    {
        internal Workbook(string file, bool readOnly, string newName) : base(file, readOnly, newName)
        {
        }

        public bool ReadOnly => m_ReadOnly;
        public bool Saved => m_Saved;
    }

    public class Window
    {
        internal Window(Application application)
        {
            Application = application;
        }

        public Application Application { get; private set; }
    }
}
