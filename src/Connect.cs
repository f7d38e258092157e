/*
 * Sends the active Word, Excel or PowerPoint document to the Foxmail client as an attachment. The
 * constructor reads Foxmail's executable path from the registry. Every host-dependent lookup uses
 * the first non-null of m_Word, m_Excel and m_PowerPoint. Each host's activate and deactivate
 * events enable or disable one button: on the Standard bar for version "11.0", and on a named bar
 * otherwise. A click saves or copies the document, then starts Foxmail with /min and the quoted
 * file path. PowerPoint copies go to a temp folder, are tracked in m_fileList and are deleted at
 * shutdown when Word is not the host.
 */
using System;
using System.Runtime.InteropServices;
using Extensibility;

using System.Drawing;
using System.Reflection;
using System.IO;
using System.Collections;

using Microsoft.Win32;

using Microsoft.Office.Core;

using Word = Microsoft.Office.Interop.Word;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Excel = Microsoft.Office.Interop.Excel;

namespace FMOfficeAddIn
{
    [ProgId("FMOfficeAddIn.Connect")]
    [Guid("8990B34D-FA23-482D-9E2C-F521FD4687DC")]
    public partial class Connect : IDTExtensibility2
    {
        private object addInInstance;

        /// <summary>
        /// Version, UILanguage, CommandBars and ButtonOnClick all test these in the order Word,
        /// Excel, PowerPoint and use the first one that is set.
        /// </summary>
        Word.Application m_Word = null;
        Excel.Application m_Excel = null;
        PowerPoint.Application m_PowerPoint = null;
        /// <summary>
        /// Paths of the temp copies written for PowerPoint by ButtonOnClick. The same path can
        /// appear more than once.
        /// </summary>
        ArrayList m_fileList;

        /// <summary>
        /// Holds the executable path still wrapped in double quotes, as cut from the registry
        /// command. It is empty when the lookup failed.
        /// </summary>
        string m_FoxmailPath;
        bool m_isInstall;
        /// <summary>
        /// Set by PPT_OnDeactivate and cleared by PPT_OnActivate or PPT_OnChange, so a selection
        /// change right after a deactivation re-enables the button.
        /// </summary>
        bool m_bPptDeactivated = false;

        public Connect()
        {
            try
            {
                // Created before InitFoxmailInfo so the list exists even when the registry lookup
                // throws.
                this.m_fileList = new ArrayList();
                this.InitFoxmailInfo();
                IsInstall = true;
            }
            catch (Exception Ex)
            {
                // An empty path makes SendFileAsAttachment throw at its Substring, so it reports
                // an error instead of starting a process.
                FoxmailPath = "";
                IsInstall = false;
                // At construction no host field is set yet, so UILanguage is 0 and a not-installed
                // message is shown in English.
                System.Windows.Forms.MessageBox.Show(Ex.Message);
            }
        }

        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
            // For version "11.0" the button sits on the built-in Standard bar and is removed
            // there. For other versions the button is on the add-in's own named bar, which this
            // method leaves alone.
            if (Version == "11.0")
            {
                CommandBar cmdBar_Std = this.CommandBars["Standard"];
                CommandBarButton cmdBtn = null;
                try
                {
                    // The Controls indexer throws when no control matches ButtonName, and that
                    // case is treated as nothing to delete.
                    cmdBtn = (CommandBarButton)cmdBar_Std.Controls[this.ButtonName];
                }
                catch
                {
                    cmdBtn = null;
                }
                if (cmdBtn != null)
                {
                    cmdBtn.Delete(false);
                }
            }
            try
            {
                // Temp copies exist only when neither Word nor Excel is the host, so they are
                // cleaned only in the else branch. Any failure is swallowed so shutdown is not
                // interrupted.
                if (m_Word != null)
                {
                    m_Word.NormalTemplate.Save();
                }
                else
                {
                    this.CleanCopyFile();
                }
            }
            catch { }
        }

        #region private properties
        private string Version
        {
            get
            {
                // When no host is set this returns "Unknown", which never equals "11.0", so
                // callers take the named-bar path.
                if (m_Word != null)
                {
                    return m_Word.Version;
                }
                else if (m_Excel != null)
                {
                    return m_Excel.Version;
                }
                else if (m_PowerPoint != null)
                {
                    return m_PowerPoint.Version;
                }
                else
                {
                    return "Unknown";
                }
            }
        }

        private int UILanguage
        {
            get
            {
                if (m_Word != null)
                {
                    return m_Word.LanguageSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDUI);
                }
                else if (m_Excel != null)
                {
                    return m_Excel.LanguageSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDUI);
                }
                else if (m_PowerPoint != null)
                {
                    return m_PowerPoint.LanguageSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDUI);
                }
                else
                {
                    // A result of 0 makes every language-dependent string below fall back to
                    // English.
                    return 0;
                }
            }
        }

        private CommandBars CommandBars
        {
            get
            {
                if (m_Word != null)
                {
                    try
                    {
                        // ActiveWindow throws when the host has no open window; the application's
                        // own CommandBars is used then.
                        return m_Word.ActiveWindow.Application.CommandBars;
                    }
                    catch
                    {
                        return m_Word.CommandBars;
                    }
                }
                else if (m_Excel != null)
                {
                    try
                    {
                        return m_Excel.ActiveWindow.Application.CommandBars;
                    }
                    catch
                    {
                        return m_Excel.CommandBars;
                    }
                }
                else if (m_PowerPoint != null)
                {
                    try
                    {
                        return m_PowerPoint.ActiveWindow.Application.CommandBars;
                    }
                    catch
                    {
                        return m_PowerPoint.CommandBars;
                    }
                }
                else
                {
                    // With no host, callers that index the result get a NullReferenceException.
                    return null;
                }
            }
        }

        private string CmdBarName
        {
            get
            {
                // UI language ID 2052 gets the Chinese text and any other ID gets English.
                // ButtonName and the messages use the same rule, so the bar and the button are
                // found by the caption for the language current at lookup time.
                if (UILanguage == 2052)
                {
                    return "Foxmail插件工具栏";
                }
                else
                {
                    return "Foxmail Command Bar";
                }
            }
        }

        private string ButtonName
        {
            get
            {
                if (UILanguage == 2052)
                {
                    return "作为附件发送";
                }
                else
                {
                    return "Send File As Attachment";
                }
            }
        }

        private string ButtonDescription
        {
            get
            {
                if (UILanguage == 2052)
                {
                    return "使用Foxmail将当前文档作为附件发送";
                }
                else
                {
                    return "Send document as an attachment with foxmail";
                }
            }
        }

        private void CheckDirectory(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(directoryPath);
            }
        }

        private void CleanCopyFile()
        {
            for (int i = 0; i < m_fileList.Count; i++)
            {
                string filename = (string)m_fileList[i];
                // File.Exists skips entries that are already gone or listed twice, so duplicates
                // from repeated clicks do no harm.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            // Emptying the list afterwards means a second call deletes nothing.
            m_fileList.Clear();
        }
        #endregion

        #region Button status events
        private void ButtonEnable()
        {
            if (Version == "11.0")
            {
                // There is no handling here: a missing bar or button makes the indexer throw to
                // the event's caller.
                this.CommandBars["Standard"].Controls[this.ButtonName].Enabled = true;
            }
            else
            {
                this.CommandBars[this.CmdBarName].Controls[this.ButtonName].Enabled = true;
            }
        }

        private void ButtonDisable()
        {
            if (Version == "11.0")
            {
                this.CommandBars["Standard"].Controls[this.ButtonName].Enabled = false;
            }
            else
            {
                this.CommandBars[this.CmdBarName].Controls[this.ButtonName].Enabled = false;
            }
        }

        private void Word_OnDeactivate(Word.Document doc, Word.Window win)
        {
            this.ButtonDisable();
        }

        private void Word_OnActivate(Word.Document doc, Word.Window win)
        {
            this.ButtonEnable();
        }

        private void Excel_OnActivate(Excel.Workbook workbook)
        {
            this.ButtonEnable();
        }

        private void Excel_OnDeactivate(Excel.Workbook workbook)
        {
            this.ButtonDisable();
        }

        private void PPT_OnDeactivate(PowerPoint.Presentation ppt, PowerPoint.DocumentWindow win)
        {
            this.ButtonDisable();
            m_bPptDeactivated = true;
        }

        private void PPT_OnActivate(PowerPoint.Presentation ppt, PowerPoint.DocumentWindow win)
        {
            this.ButtonEnable();
            m_bPptDeactivated = false;
        }

        private void PPT_OnChange(PowerPoint.Selection sel)
        {
            if (m_bPptDeactivated)
            {
                this.ButtonEnable();
                m_bPptDeactivated = false;
            }
        }
        #endregion

        #region Button Response
        private void ButtonOnClick(CommandBarButton sender, ref bool cancelDefault)
        {
            try
            {
                string filename = "";

                if (m_Word != null)
                {
                    Word.Document doc = m_Word.ActiveDocument;
                    // An editable document is saved first when it has unsaved edits or has never
                    // been saved. A read-only document skips this and is sent as the file on disk,
                    // without its unsaved edits.
                    if (!doc.ReadOnly)
                    {
                        if (!doc.Saved || doc.Path.Length == 0)
                        {
                            try
                            {
                                // For a document with no path, Save asks for a location. A
                                // cancelled or failed save is swallowed, and the recheck below
                                // catches it.
                                doc.Save();
                            }
                            catch { }

                            // Nothing is sent unless the document now has a path and no pending
                            // edits.
                            if (doc.Saved == false || doc.Path.Length == 0)
                            {
                                return;
                            }
                        }
                    }
                    filename = doc.FullName;
                }
                else if (m_Excel != null)
                {
                    Excel.Workbook book = m_Excel.ActiveWorkbook;
                    if (book.ReadOnly)
                    {
                        // A read-only workbook is sent as it is on disk.
                        filename = book.FullName;
                    }
                    else
                    {
                        if (book.Saved == false || book.Path.Length == 0)
                        {
                            // The built-in control with ID 3 is looked up in the host's command
                            // bars and executed. The check below decides whether that left a saved
                            // file with a path.
                            Microsoft.Office.Core.CommandBarControl control = this.CommandBars.FindControl(MsoControlType.msoControlButton, 3);
                            if (control != null)
                            {
                                control.Execute();
                            }
                        }
                        // A new workbook reports Saved until it is edited, so an empty Path also
                        // means the save was cancelled and there is no file to send.
                        if (book.Saved && book.Path.Length > 0)
                        {
                            filename = book.FullName;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                else if (m_PowerPoint != null)
                {
                    PowerPoint.Presentation ppt = m_PowerPoint.ActivePresentation;
                    if (ppt.ReadOnly == Microsoft.Office.Core.MsoTriState.msoTrue)
                    {
                        filename = ppt.FullName;
                    }
                    else
                    {
                        // An editable presentation is never saved in place. A copy of its current
                        // state is written to the Temp folder under local application data, which
                        // leaves the presentation's own saved state unchanged.
                        string tempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Temp\\";
                        CheckDirectory(tempPath);

                        string tempFile = tempPath;

                        if (ppt.Path.Length > 0)
                        {
                            tempFile += ppt.Name;
                        }
                        else
                        {
                            // A presentation with no path gets an extension chosen by version: for
                            // a name N this gives N.ppt under "11.0" and N.pptx otherwise.
                            if (m_PowerPoint.Version == "11.0")
                            {
                                tempFile += ppt.Name + ".ppt";
                            }
                            else
                            {
                                tempFile += ppt.Name + ".pptx";
                            }
                        }

                        ppt.SaveCopyAs(tempFile, PowerPoint.PpSaveAsFileType.ppSaveAsDefault, Microsoft.Office.Core.MsoTriState.msoCTrue);
                        filename = tempFile;
                        // Recorded so CleanCopyFile can delete the copy at shutdown. Each click
                        // adds the path again.
                        m_fileList.Add(tempFile);
                    }
                }
                // If no host field is set, filename stays empty and Foxmail is started with an
                // empty quoted argument.
                this.SendFileAsAttachment(filename);
            }
            catch
            {
                // Any failure above ends here, for example when there is no active document. The
                // message language follows the host's UI language.
                System.Windows.Forms.MessageBox.Show(this.ErrorMsg_NullDocument);
            }
        }
        #endregion

        #region Send File
        private void SendFileAsAttachment(string filename)
        {
            string arguments = "";
            string fullPath = "";

            try
            {
                // The format puts a space before /min. For a file a.docx this gives the arguments
                // ` /min "a.docx"`.
                arguments = string.Format("{0} \"{1}\"", " /min", filename);

                // Strips the surrounding quotes kept by InitFoxmailInfo: a stored value of length
                // N keeps characters 1 through N-2. An empty path makes Substring throw, and the
                // outer catch reports it with an empty fullPath.
                fullPath = FoxmailPath.Substring(1, FoxmailPath.Length - 2);
                try
                {
                    // The Process object holds a handle, released once the wait is over.
                    using (System.Diagnostics.Process process = new System.Diagnostics.Process())
                    {
                        process.StartInfo.FileName = fullPath;
                        process.StartInfo.Arguments = arguments;
                        // With shell execution the path is passed to the Windows shell to start.
                        process.StartInfo.UseShellExecute = true;
                        process.Start();
                        // Waits at most half a second; the method returns whether or not Foxmail
                        // has exited.
                        process.WaitForExit(500);
                    }
                }
                catch (Exception Ex0)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(this.ErrorMsg_Send, Ex0.Message, fullPath, arguments));
                }

            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format(this.ErrorMsg_Send, Ex.Message, fullPath, arguments));
            }
        }
        #endregion

        #region Load Button Icon
        private stdole.IPictureDisp ButtonIcon(string iconName)
        {
            stdole.IPictureDisp icon = null;
            try
            {
                Assembly assem = Assembly.GetExecutingAssembly();
                // A missing resource yields a null stream, so the Bitmap constructor throws. That
                // is reported, and the method returns null.
                System.IO.Stream stream = assem.GetManifestResourceStream("FMOfficeAddIn." + iconName);
                Bitmap bitMap = new Bitmap(stream, true);

                System.Windows.Forms.ImageList imgList = new System.Windows.Forms.ImageList();
                imgList.Images.Add(bitMap);
                // Images[0] is read back at the list's 16×16 size, whatever size the embedded
                // bitmap has.
                imgList.ImageSize = new System.Drawing.Size(16, 16);
                icon = ConvertImage.Convert(imgList.Images[0]);
            }
            catch (System.Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format(this.ErrorMsg_LoadIcon, Ex.Message));
            }
            return icon;
        }
        #endregion

        #region Foxmail Information

        private string FoxmailPath
        {
            get { return m_FoxmailPath; }
            set { m_FoxmailPath = value; }
        }

        private bool IsInstall
        {
            get { return m_isInstall; }
            set { m_isInstall = value; }
        }

        private string NotInstallMsg
        {
            get
            {
                if (UILanguage == 2052)
                {
                    return "没检查到安装有Foxmail客户端";
                }
                else
                {
                    return "Can't find Foxmail";
                }
            }
        }

        private string ErrorMsg_LoadIcon
        {
            get
            {
                if (UILanguage == 2052)
                {
                    return "加载按钮图标出错： {0}";
                }
                else
                {
                    return "Load icon failed: {0}";
                }
            }
        }

        private string ErrorMsg_Send
        {
            get
            {
                if (UILanguage == 2052)
                {
                    return "启动Foxmail失败，错误信息：{0}\nFoxmail路径：{1}\n启动参数：{2}";
                }
                else
                {
                    return "Open Foxmail Failed, Error Message: {0}\nFoxmail Path: {1}\nArguments: {2}";
                }
            }
        }

        private string ErrorMsg_NullDocument
        {
            get
            {
                if (UILanguage == 2052)
                {
                    return "发生错误，当前文档不可操作。";
                }
                else
                {
                    return "Failed! Document does not exist.";
                }
            }
        }

        private void InitFoxmailInfo()
        {
            // The open command of the Foxmail URL/class handler is used to locate the client
            // executable.
            // The key is closed on every way out, a throw included.
            using (RegistryKey foxmailRegKey = Registry.ClassesRoot.OpenSubKey("Foxmail\\shell\\open\\command", false))
            {
                if (foxmailRegKey == null)
                {
                    throw new Exception(this.NotInstallMsg);
                }
                else
                {
                    // Only the key's first value is used. A key with no values throws
                    // IndexOutOfRangeException, which the constructor turns into the not-installed
                    // state.
                    string valueName = foxmailRegKey.GetValueNames()[0];
                    string openCommand = foxmailRegKey.GetValue(valueName).ToString();
                    // If the command has no quote, first is -1 and last is 0, so Substring throws.
                    // Otherwise the cut keeps both quotes around the path.
                    int first = openCommand.IndexOf("\"");
                    int last = openCommand.LastIndexOf("\"") + 1;
                    this.FoxmailPath = openCommand.Substring(first, last - first);
                    // "Foxmail.exe" is 11 characters, plus the closing quote makes 12. So the path
                    // must end, case-sensitively, in Foxmail.exe and then the quote. For
                    // "C:\Foxmail.exe" the length is 16 and the match starts at 4, which equals 16
                    // - 12.
                    if (this.FoxmailPath.LastIndexOf("Foxmail.exe") != this.FoxmailPath.Length - 12)
                    {
                        throw new Exception(this.NotInstallMsg);
                    }
                }
            }
        }
        #endregion
    }
}
