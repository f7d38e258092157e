// Stand-in for the Foxmail mail client, which can't run here. With no arguments it registers itself
// where the add-in looks for it; started as the add-in starts it (/min "<file>") it makes a new
// message with the file attached, which it prints and appends to outbox.log beside itself.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Foxmail
{
    static class Program
    {
        static int Main(string[] args)
        {
            string self = Assembly.GetExecutingAssembly().Location;
            if (args.Length == 0)
            {
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey("Foxmail\\shell\\open\\command"))
                {
                    key.SetValue("", "\"" + self + "\" %1");
                }
                Console.WriteLine("Registered \"" + self + "\" %1");
                return 0;
            }

            // The attachment is the last argument; the switches before it (/min) only set the window.
            FileInfo file = new FileInfo(args[args.Length - 1]);
            if (!file.Exists)
            {
                Console.Error.WriteLine("Foxmail: no file to attach: " + file.FullName);
                return 1;
            }
            string line = string.Format("New message, attached: {0} ({1} bytes)", file.FullName, file.Length);
            Console.WriteLine(line);
            File.AppendAllText(Path.Combine(Path.GetDirectoryName(self), "outbox.log"), line + Environment.NewLine);
            return 0;
        }
    }
}
