// The host's part: plays Office loading the add-in, clicking its button, closing the documents and
// shutting down, with the stand-in applications of stubs/Office. Each message box of the add-in is
// answered with OK as it appears, so that the example runs unattended.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Extensibility;
using FMOfficeAddIn;
using Microsoft.Office.Core;

namespace HostExample
{
    public static class Host
    {
        static int Main(string[] args)
        {
            string version = "16.0";
            int languageID = 1033;
            bool readOnly = false;
            List<string> files = new List<string>();
            // Options start after args[0], which names the host; -v and -l take the following
            // argument by advancing i, and anything else is a file. For "excel -v 11.0 -r a.xlsx",
            // version is 11.0, readOnly is true and files holds a.xlsx.
            for (int i = 1; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-v": version = args[++i]; break;
                    case "-l": languageID = int.Parse(args[++i]); break;
                    case "-r": readOnly = true; break;
                    default: files.Add(args[i]); break;
                }
            }

            // A missing or unknown host name prints the usage and gives exit code 2; a completed
            // run gives 0.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "word": Run(new Microsoft.Office.Interop.Word.Application(version, languageID), files, readOnly); return 0;
                case "excel": Run(new Microsoft.Office.Interop.Excel.Application(version, languageID), files, readOnly); return 0;
                case "powerpoint": Run(new Microsoft.Office.Interop.PowerPoint.Application(version, languageID), files, readOnly); return 0;
                default:
                    Console.Error.WriteLine("usage: HostExample word|excel|powerpoint [-v VERSION] [-l LCID] [-r] [FILE...]");
                    return 2;
            }
        }

        /// <summary>
        /// The three steps must run in this order: addIn is set in the first and used by the third,
        /// and the click acts on the last file opened.
        /// </summary>
        static void Run<TDocument>(OfficeApplication<TDocument> app, List<string> files, bool readOnly) where TDocument : OfficeDocument
        {
            Connect addIn = null;
            // The same empty array is passed by ref to each of the add-in's callbacks.
            Array custom = new object[0];
            Step("Office " + app.Version + " loads the add-in", app, () =>
            {
                addIn = new Connect();
                addIn.OnConnection(app, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
                addIn.OnStartupComplete(ref custom);
                // The files are opened after OnStartupComplete, where the add-in hooks the
                // activate events, so it sees each one; each Open deactivates the file before it.
                files.ForEach(file => app.Open(file, readOnly));
            });
            Step("The user clicks the add-in's button", app, () =>
            {
                // Custom buttons have Id 1; the built-in ones have their own.
                CommandBarControl button = app.CommandBars.FindControl(MsoControlType.msoControlButton, 1);
                // There is no button when the add-in made none, as when OnStartupComplete returned
                // early.
                if (button == null)
                {
                    Console.WriteLine("(there is no button to click)");
                }
                else
                {
                    button.Execute();
                }
                // Close shuts the active document, the last one opened, so one Close per file
                // closes them all, newest first; with no files nothing is closed.
                files.ForEach(file => app.Close());
            });
            Step("Office shuts down", app, () =>
            {
                addIn.OnBeginShutdown(ref custom);
                addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            });
        }

        /// <summary>
        /// After the step, every bar and its controls are printed, showing what the step left
        /// behind.
        /// </summary>
        static void Step<TDocument>(string title, OfficeApplication<TDocument> app, Action step) where TDocument : OfficeDocument
        {
            Console.WriteLine("== " + title);
            AnswerMessageBoxes(step, text => Console.WriteLine("Message box: " + text));
            foreach (CommandBar bar in app.CommandBars)
            {
                Console.WriteLine("Bar \"{0}\"{1}", bar.Name, bar.Visible ? "" : " (hidden)");
                foreach (CommandBarButton button in bar.Controls)
                {
                    // The built-in Save button has no tooltip, so it prints as "  [enabled] Save".
                    Console.WriteLine("  [{0}] {1}{2}", button.Enabled ? "enabled" : "disabled", button.Caption,
                        button.TooltipText == null ? "" : " (tooltip: " + button.TooltipText + ")");
                }
            }
        }

        /// <summary>Runs the step, answering each message box that it shows with OK.</summary>
        public static void AnswerMessageBoxes(Action step, Action<string> answered)
        {
            // A message box runs its own message loop on this thread, and this timer ticks in it.
            using (Timer timer = new Timer())
            {
                // A box is answered within about 50 ms of appearing.
                timer.Interval = 50;
                // This is a Windows Forms timer, so Tick runs on this thread and only while a
                // message loop runs, that is, while a box is shown.
                timer.Tick += delegate
                {
                    // The open forms are copied to a list first, so closing one during the loop
                    // does not change the collection being walked.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // Mono's message box keeps its text in this private field.
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        // A form without that field is left open; where no shown box has it, the
                        // box waits for a user and step does not return.
                        if (text != null)
                        {
                            answered((string)text.GetValue(form));
                            // Setting DialogResult on a modal form closes it, so the box's call
                            // returns OK and the step's code goes on.
                            form.DialogResult = DialogResult.OK;
                        }
                    }
                };
                // The timer is started before the step and disposed when the step returns, so it
                // answers only this step's boxes.
                timer.Start();
                step();
            }
        }
    }
}
