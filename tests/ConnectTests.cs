using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Extensibility;
using FMOfficeAddIn;
using HostExample;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Xunit;

using Word = Microsoft.Office.Interop.Word;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Excel = Microsoft.Office.Interop.Excel;

// The registry, the outbox and the message boxes are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ConnectTests
{
    /// <summary>
    /// The test binaries' folder, where Foxmail.exe sits and so where it writes outbox.log beside
    /// itself.
    /// </summary>
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    static readonly string Outbox = Path.Combine(Bin, "outbox.log");
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own empty folder.
    /// </summary>
    readonly string m_Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    readonly List<string> m_Boxes = new List<string>();

    static ConnectTests()
    {
        // The tests' own registry folder: the machine's registry is left alone.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Bin, "registry"));
    }

    public ConnectTests()
    {
        Directory.CreateDirectory(m_Dir);
        // File.Delete does not throw for a missing file; removing the old outbox makes Sent wait
        // for the line of this test's send.
        File.Delete(Outbox);
        Register("\"" + Path.Combine(Bin, "Foxmail.exe") + "\" %1");
    }

    #region Helpers
    /// <summary>
    /// DeleteSubKeyTree with false does not throw where there is no Foxmail key; null leaves the
    /// client unregistered.
    /// </summary>
    static void Register(string command)
    {
        Registry.ClassesRoot.DeleteSubKeyTree("Foxmail", false);
        if (command != null)
        {
            Registry.ClassesRoot.CreateSubKey("Foxmail\\shell\\open\\command").SetValue("", command);
        }
    }

    // Loads the add-in as Office does, answering its message boxes.
    Connect Load(object app, ext_ConnectMode connectMode = ext_ConnectMode.ext_cm_Startup)
    {
        Connect addIn = null;
        Array custom = new object[0];
        Host.AnswerMessageBoxes(() =>
        {
            addIn = new Connect();
            addIn.OnConnection(app, connectMode, addIn, ref custom);
            // With ext_cm_Startup the host calls OnStartupComplete itself; in any other mode
            // OnConnection calls it, so calling it here too would run it twice.
            if (connectMode == ext_ConnectMode.ext_cm_Startup)
            {
                addIn.OnStartupComplete(ref custom);
            }
        }, m_Boxes.Add);
        return addIn;
    }

    /// <summary>
    /// Only OnBeginShutdown is called, which is enough for what the tests check after shutdown: the
    /// 11.0 button's removal, the saved template and the deleted copy.
    /// </summary>
    static void Shutdown(Connect addIn)
    {
        Array custom = new object[0];
        addIn.OnBeginShutdown(ref custom);
    }

    /// <summary>
    /// The add-in's button is the only control with Id 1 (the built-in Save has Id 3); null when
    /// the add-in made none.
    /// </summary>
    static CommandBarControl Button<T>(OfficeApplication<T> app) where T : OfficeDocument
    {
        return app.CommandBars.FindControl(MsoControlType.msoControlButton, 1);
    }

    void Click<T>(OfficeApplication<T> app) where T : OfficeDocument
    {
        Host.AnswerMessageBoxes(Button(app).Execute, m_Boxes.Add);
    }

    // The mail client runs on its own, so its outbox is waited for.
    static string Sent()
    {
        // Waits at most 100 × 100 ms, about 10 s, for the outbox; the extra 100 ms lets the client
        // finish its line. If the file never appears, ReadAllText throws and the test fails.
        for (int i = 0; i < 100 && !File.Exists(Outbox); i++)
        {
            Thread.Sleep(100);
        }
        Thread.Sleep(100);
        return File.ReadAllText(Outbox);
    }

    string NewFile(string name, string text)
    {
        string path = Path.Combine(m_Dir, name);
        File.WriteAllText(path, text);
        return path;
    }
    #endregion

    #region Load and button status
    /// <summary>
    /// The 2052 row checks the localized names and, with ext_cm_AfterStartup, that OnConnection
    /// makes the button itself; the 11.0 row checks the built-in Standard bar.
    /// </summary>
    [Theory]
    [InlineData("16.0", 1033, ext_ConnectMode.ext_cm_Startup, "Foxmail Command Bar", "Send File As Attachment", "Send document as an attachment with foxmail")]
    [InlineData("16.0", 2052, ext_ConnectMode.ext_cm_AfterStartup, "Foxmail插件工具栏", "作为附件发送", "使用Foxmail将当前文档作为附件发送")]
    [InlineData("11.0", 1033, ext_ConnectMode.ext_cm_Startup, "Standard", "Send File As Attachment", "Send document as an attachment with foxmail")]
    public void LoadPutsTheButtonOnItsBar(string version, int languageID, ext_ConnectMode connectMode, string bar, string caption, string tooltip)
    {
        Word.Application word = new Word.Application(version, languageID);
        Connect addIn = Load(word, connectMode);
        CommandBar cmdBar = word.CommandBars[bar];
        Assert.True(cmdBar.Visible);
        Assert.Equal(tooltip, ((CommandBarButton)cmdBar.Controls[caption]).TooltipText);

        Shutdown(addIn);
        // After shutdown the button stays on the add-in's own bar, but for 11.0 it is taken off
        // Standard.
        Assert.Equal(version != "11.0", cmdBar.Controls.Cast<CommandBarControl>().Any(c => c.Caption == caption));
    }

    [Fact]
    public void ButtonFollowsTheWindows()
    {
        FollowsWindows(new Word.Application("16.0", 1033));
        FollowsWindows(new Excel.Application("16.0", 1033));
        PowerPoint.Application ppt = new PowerPoint.Application("16.0", 1033);
        FollowsWindows(ppt);
        ppt.Close();
        // With no presentation left open, a selection change still turns the button back on.
        ppt.ChangeSelection();
        Assert.True(Button(ppt).Enabled);
    }

    /// <summary>
    /// Closing the only document disables the button, and opening one enables it again; the second
    /// Open rewrites the same empty file.
    /// </summary>
    void FollowsWindows<T>(OfficeApplication<T> app) where T : OfficeDocument
    {
        Load(app);
        app.Open(NewFile("a", ""), false);
        app.Close();
        Assert.False(Button(app).Enabled);
        app.Open(NewFile("a", ""), false);
        Assert.True(Button(app).Enabled);
    }
    #endregion

    #region Sending
    [Fact]
    public void WordSavesANewDocumentAndSendsIt()
    {
        Word.Application word = new Word.Application("16.0", 1033);
        Connect addIn = Load(word);
        string path = Path.Combine(m_Dir, "new.docx");
        word.Open(path, false);
        Click(word);
        // new.docx did not exist when opened, so the click saves it as an empty file at that path
        // before sending it: 0 bytes.
        Assert.Contains(path + " (0 bytes)", Sent());

        Shutdown(addIn);
        // Shutting down the add-in also saves Word's normal template.
        Assert.True(word.NormalTemplate.Saved);
    }

    [Fact]
    public void WordSendsAReadOnlyDocumentAsItIs()
    {
        Word.Application word = new Word.Application("16.0", 1033);
        Load(word);
        string path = NewFile("read.docx", "hello");
        word.Open(path, true);
        Click(word);
        // A read-only document is sent from its own path, unsaved: "hello" is 5 bytes.
        Assert.Contains(path + " (5 bytes)", Sent());
    }

    [Fact]
    public void WordSendsNothingWhenSavingFails_AndReportsAClientThatCannotStart()
    {
        // The registered client is a path in the test folder where no file is put, so starting it
        // fails.
        Register("\"" + Path.Combine(m_Dir, "Foxmail.exe") + "\" %1");
        Word.Application word = new Word.Application("16.0", 1033);
        Load(word);
        // Saving into a folder that does not exist throws, so the first click sends nothing and no
        // client start is tried.
        word.Open(Path.Combine(m_Dir, "no such folder", "a.docx"), false);
        Click(word);
        Assert.DoesNotContain(m_Boxes, b => b.StartsWith("Open Foxmail Failed"));

        word.Open(NewFile("b.docx", ""), false);
        Click(word);
        // This document exists, so it counts as saved and the add-in tries to start the client,
        // which fails.
        Assert.StartsWith("Open Foxmail Failed", m_Boxes.Last());
    }

    [Fact]
    public void ExcelSavesThroughTheSaveControlAndSends()
    {
        Excel.Application excel = new Excel.Application("16.0", 1033);
        Load(excel);
        string path = Path.Combine(m_Dir, "new.xlsx");
        Excel.Workbook book = excel.Open(path, false);
        Click(excel);
        // The new workbook is saved by the click, through the built-in Save control.
        Assert.True(book.Saved);
        Assert.Contains(path + " (0 bytes)", Sent());
    }

    [Theory]
    [InlineData("16.0", "Presentation1.pptx")]
    [InlineData("11.0", "Presentation1.ppt")]
    public void PowerPointSendsACopyInTemp_DeletedAtShutdown(string version, string copyName)
    {
        PowerPoint.Application ppt = new PowerPoint.Application(version, 1033);
        Connect addIn = Load(ppt);
        ppt.Open(Path.Combine(m_Dir, "new.pptx"), false);
        Click(ppt);
        // The copy's name is the new presentation's name, Presentation1, with .pptx for 16.0 and
        // .ppt for 11.0.
        string copy = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", copyName);
        Assert.Contains(copy + " (0 bytes)", Sent());

        Shutdown(addIn);
        Assert.False(File.Exists(copy));
    }

    [Fact]
    public void PowerPointSendsAReadOnlyPresentationAsItIs()
    {
        PowerPoint.Application ppt = new PowerPoint.Application("16.0", 1033);
        Load(ppt);
        string path = NewFile("read.pptx", "hello");
        ppt.Open(path, true);
        Click(ppt);
        Assert.Contains(path + " (5 bytes)", Sent());
    }
    #endregion

    #region Errors
    /// <summary>
    /// Both rows, no Foxmail key at all and a command pointing elsewhere, must give the "Can't find
    /// Foxmail" box first and no button.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("\"/opt/mail/Foxmail.exe.bak\" %1")]
    public void MissingMailClientIsReportedAndMakesNoButton(string command)
    {
        Register(command);
        Word.Application word = new Word.Application("16.0", 1033);
        Load(word);
        Assert.Equal("Can't find Foxmail", m_Boxes[0]);
        Assert.Null(Button(word));
    }

    [Fact]
    public void ClickWithNoDocumentIsReported()
    {
        Word.Application word = new Word.Application("16.0", 1033);
        Load(word);
        // No document has been opened, so the click finds none.
        Click(word);
        Assert.Equal("Failed! Document does not exist.", m_Boxes.Last());
    }
    #endregion
}
