// Stand-in for Office's object model (Microsoft.Office.Core): command bars, language settings, and
// the documents and applications that the Word, Excel and PowerPoint stand-ins share. Office can't
// run here; this holds only what the add-in and its host example call, under the real API's names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID { msoLanguageIDUI = 2 }
    public enum MsoControlType { msoControlButton = 1 }
    public enum MsoBarPosition { msoBarTop = 1 }
    public enum MsoTriState { msoTrue = -1, msoFalse = 0, msoCTrue = 1 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class LanguageSettings
    {
        private readonly int m_LanguageID;

        internal LanguageSettings(int languageID)
        {
            m_LanguageID = languageID;
        }

        public int get_LanguageID(MsoAppLanguageID Id)
        {
            return m_LanguageID;
        }
    }

    #region Command bars
    public class CommandBars : IEnumerable
    {
        private readonly List<CommandBar> m_Bars = new List<CommandBar>();

        // Office throws for a name it does not hold, and its callers rely on that.
        public CommandBar this[object Index]
        {
            get
            {
                CommandBar bar = m_Bars.Find(b => b.Name == (string)Index);
                if (bar == null)
                {
                    throw new ArgumentException("No command bar named " + Index);
                }
                return bar;
            }
        }

        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar((string)Name);
            m_Bars.Add(bar);
            return bar;
        }

        public CommandBarControl FindControl(object Type, object Id)
        {
            foreach (CommandBar bar in m_Bars)
            {
                foreach (CommandBarControl control in bar.Controls)
                {
                    if (control.Id == (int)Id)
                    {
                        return control;
                    }
                }
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return m_Bars.GetEnumerator();
        }
    }

    public class CommandBar
    {
        internal CommandBar(string name)
        {
            Name = name;
            Controls = new CommandBarControls();
        }

        public string Name { get; private set; }
        public bool Visible { get; set; }
        public CommandBarControls Controls { get; private set; }
    }

    public class CommandBarControls : IEnumerable
    {
        internal readonly List<CommandBarControl> m_Controls = new List<CommandBarControl>();

        public CommandBarControl this[object Index]
        {
            get
            {
                CommandBarControl control = m_Controls.Find(c => c.Caption == (string)Index);
                if (control == null)
                {
                    throw new ArgumentException("No control captioned " + Index);
                }
                return control;
            }
        }

        // Only buttons are asked for. A custom one, added with no Id, has Id 1, as in Office.
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarButton button = new CommandBarButton();
            button.Id = Id is int ? (int)Id : 1;
            button.m_Owner = this;
            m_Controls.Add(button);
            return button;
        }

        public IEnumerator GetEnumerator()
        {
            return m_Controls.GetEnumerator();
        }
    }

    public abstract class CommandBarControl
    {
        internal CommandBarControls m_Owner;

        public string Caption { get; set; }
        public int Id { get; internal set; }
        public bool Enabled { get; set; } = true;

        public abstract void Execute();

        public void Delete(object Temporary)
        {
            m_Owner.m_Controls.Remove(this);
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        public string TooltipText { get; set; }
        public stdole.IPictureDisp Picture { get; set; }
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public override void Execute()
        {
            bool cancelDefault = false;
            Click?.Invoke(this, ref cancelDefault);
        }
    }
    #endregion

    #region What the three hosts share
    /// <summary>A document, workbook or presentation, opened from a path.</summary>
    public abstract class OfficeDocument
    {
        internal readonly string m_File;
        internal readonly bool m_ReadOnly;
        // Nothing edits a document here, so it is saved exactly while it has its file.
        internal bool m_Saved;
        private readonly string m_NewName;

        internal OfficeDocument(string file, bool readOnly, string newName)
        {
            m_File = System.IO.Path.GetFullPath(file);
            m_ReadOnly = readOnly;
            m_Saved = File.Exists(m_File);
            m_NewName = newName;
        }

        public string Path => m_Saved ? System.IO.Path.GetDirectoryName(m_File) : "";
        public string Name => m_Saved ? System.IO.Path.GetFileName(m_File) : m_NewName;
        public string FullName => m_Saved ? m_File : m_NewName;

        // A new document is saved to the path it was opened with, as if that was typed into the
        // Save As dialog. Where that fails, it throws and the document stays unsaved.
        internal void Write()
        {
            if (!m_Saved)
            {
                WriteTo(m_File);
                m_Saved = true;
            }
        }

        internal void WriteTo(string target)
        {
            if (m_Saved)
            {
                File.Copy(m_File, target, true);
            }
            else
            {
                File.WriteAllBytes(target, new byte[0]);
            }
        }
    }

    public abstract class OfficeApplication<TDocument> where TDocument : OfficeDocument
    {
        private readonly List<TDocument> m_Documents = new List<TDocument>();
        private readonly string m_NewName;
        private int m_NewCount;

        internal OfficeApplication(string version, int languageID, string newName)
        {
            Version = version;
            LanguageSettings = new LanguageSettings(languageID);
            CommandBars = new CommandBars();
            m_NewName = newName;
            CommandBar standard = CommandBars.Add("Standard", MsoBarPosition.msoBarTop, false, false);
            standard.Visible = true;
            CommandBarButton save = (CommandBarButton)standard.Controls.Add(MsoControlType.msoControlButton, 3, null, null, false);
            save.Caption = "Save";
            // The built-in Save button never throws: a failed save just leaves the document unsaved.
            save.Click += (CommandBarButton Ctrl, ref bool CancelDefault) =>
            {
                try
                {
                    Active.Write();
                }
                catch { }
            };
        }

        public string Version { get; private set; }
        public LanguageSettings LanguageSettings { get; private set; }
        public CommandBars CommandBars { get; private set; }

        internal TDocument Active => m_Documents.Count > 0 ? m_Documents[m_Documents.Count - 1] : null;

        internal void CheckOpen()
        {
            if (Active == null)
            {
                throw new COMException("This command is not available because no document is open.");
            }
        }

        /// <summary>Stand-in for the user opening a file, or starting a new document where there is none.</summary>
        public TDocument Open(string path, bool readOnly)
        {
            if (Active != null)
            {
                Raise(Active, false);
            }
            TDocument doc = Create(path, readOnly, File.Exists(path) ? "" : m_NewName + (++m_NewCount));
            m_Documents.Add(doc);
            Raise(doc, true);
            return doc;
        }

        /// <summary>Stand-in for the user closing the active document's window.</summary>
        public void Close()
        {
            TDocument doc = Active;
            Raise(doc, false);
            m_Documents.Remove(doc);
            if (Active != null)
            {
                Raise(Active, true);
            }
        }

        internal abstract TDocument Create(string path, bool readOnly, string newName);

        internal abstract void Raise(TDocument doc, bool activate);
    }
    #endregion
}
