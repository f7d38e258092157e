using System;
using Extensibility;

using Microsoft.Office.Core;

using Word = Microsoft.Office.Interop.Word;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Excel = Microsoft.Office.Interop.Excel;

namespace FMOfficeAddIn
{
    public partial class Connect
    {
        // The button is kept in a field: its Click is raised only while the add-in holds it.
        CommandBarButton m_Button;

        #region Load
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            this.addInInstance = addInInst;
            // The host is told by the type of its application object; the other two stay null.
            m_Word = application as Word.Application;
            m_Excel = application as Excel.Application;
            m_PowerPoint = application as PowerPoint.Application;

            // Office calls OnStartupComplete only for an add-in loaded at start-up, so one loaded
            // later makes its button here.
            if (connectMode != ext_ConnectMode.ext_cm_Startup)
            {
                this.OnStartupComplete(ref custom);
            }
        }

        public void OnStartupComplete(ref Array custom)
        {
            if (!IsInstall)
            {
                return;
            }

            CommandBars _CmdBars = this.CommandBars;
            CommandBar cmdBar = null;
            if (Version == "11.0")
            {
                // Office 2003 gets the button on its built-in bar, and OnBeginShutdown takes it off.
                cmdBar = _CmdBars["Standard"];
            }
            else
            {
                try
                {
                    // A bar kept from an earlier session is used again.
                    cmdBar = _CmdBars[this.CmdBarName];
                }
                catch
                {
                    cmdBar = _CmdBars.Add(this.CmdBarName, MsoBarPosition.msoBarTop, false, false);
                }
                cmdBar.Visible = true;
            }

            try
            {
                m_Button = (CommandBarButton)cmdBar.Controls[this.ButtonName];
            }
            catch
            {
                m_Button = (CommandBarButton)cmdBar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, false);
            }
            m_Button.Caption = this.ButtonName;
            m_Button.TooltipText = this.ButtonDescription;
            m_Button.Picture = this.ButtonIcon("ButtonIcon.bmp");
            m_Button.Click += new _CommandBarButtonEvents_ClickEventHandler(this.ButtonOnClick);

            if (m_Word != null)
            {
                m_Word.WindowActivate += new Word.ApplicationEvents4_WindowActivateEventHandler(this.Word_OnActivate);
                m_Word.WindowDeactivate += new Word.ApplicationEvents4_WindowDeactivateEventHandler(this.Word_OnDeactivate);
            }
            else if (m_Excel != null)
            {
                m_Excel.WorkbookActivate += new Excel.AppEvents_WorkbookActivateEventHandler(this.Excel_OnActivate);
                m_Excel.WorkbookDeactivate += new Excel.AppEvents_WorkbookDeactivateEventHandler(this.Excel_OnDeactivate);
            }
            else if (m_PowerPoint != null)
            {
                m_PowerPoint.WindowActivate += new PowerPoint.EApplication_WindowActivateEventHandler(this.PPT_OnActivate);
                m_PowerPoint.WindowDeactivate += new PowerPoint.EApplication_WindowDeactivateEventHandler(this.PPT_OnDeactivate);
                m_PowerPoint.WindowSelectionChange += new PowerPoint.EApplication_WindowSelectionChangeEventHandler(this.PPT_OnChange);
            }
        }
        #endregion
    }
}
