/*
 * Launches DB.EXE with db.ini from the app folder. Holding Ctrl at startup opens the Options
 * dialog and exits instead. Otherwise Main creates db.ini if missing, may show MsgBox when the
 * Options shortcut is absent, and returns early when any argument is given. With no arguments it
 * starts DOSBox, waits for it to exit, and deletes its stdout.txt.
 */
using OpenInDB.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;

namespace OpenInDB
{
    internal class Program
    {
        private static string assembPath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath;
        internal static string appPath = Path.GetDirectoryName(assembPath);
        private static string appFilePath = Process.GetCurrentProcess().MainModule.FileName;
        private static string appFileName = Path.GetFileName(appPath);
        /// <summary>
        /// The running executable's name without extension, e.g. Foo.exe gives Foo, so optionsLink
        /// becomes "&lt;app folder&gt;\Foo Options.lnk".
        /// </summary>
        internal static string appBaseName = Path.GetFileNameWithoutExtension(appFilePath);
        private static string dbPath = $@"{appPath}\DB.EXE";
        private static string confFilePath = $@"{appPath}\db.ini";
        internal static string optionsLink = $@"{appPath}\{appBaseName} Options.lnk";
        public static string appTitle = "BRIBERIX's MT32 Editor/Librarian";
        public static string fileLegalAppTitle = "PriveTo Mt-32 Editor-Librarian";
        private static string autoexec = "MT32.EXE";
        /// <summary>
        /// Read once when the class initializes, so a change made in a dialog during this run does
        /// not affect the check in Main.
        /// </summary>
        private static bool doNotShow = Settings.Default.doNotShow;

        [STAThread]
        static void Main(string[] args)
        {
            // open options if ctrl is pressed
            if ((Keyboard.Modifiers & ModifierKeys.Control) > 0)
            {
                // ShowDialog blocks until the dialog closes. Returning afterward means DOSBox is
                // not started in this mode.
                Options options = new Options();
                options.ShowDialog();
                options.Focus();
                return;
            }
            // write dosbox conf if does not exist
            if (!File.Exists(confFilePath)) WriteDBini();
            // show warning options shortcut is not there
            if (!File.Exists(optionsLink) && !doNotShow)
            {
                if (!File.Exists(optionsLink))
                {
                    MsgBox msgBox = new MsgBox();
                    msgBox.ShowDialog();
                    msgBox.Focus();
                }
            }
            // Any argument suppresses the DOSBox launch. Only an exact, case-sensitive "Options"
            // opens the dialog, once for each occurrence; other arguments are ignored.
            if (args.Count() > 0)
            {
                foreach (var arg in args)
                {
                    if (arg == "Options") Application.Run(new Options());
                }
                return;
            }
            // start dosbox and load editor
            if (File.Exists(dbPath))
            {
                // If DB.EXE is absent, Main ends without a message.
                Process p = new Process();
                try
                {
                    p.StartInfo.FileName = dbPath;
                    // The relative db.ini resolves against WorkingDirectory, which is set to the
                    // app folder on the next line.
                    p.StartInfo.Arguments = $"-conf db.ini -noconsole";
                    p.StartInfo.WorkingDirectory = appPath;
                    p.Start();
                    // Waiting keeps this process alive until DOSBox exits, so the stdout.txt it
                    // leaves behind can be removed afterward. File.Delete does not throw when that
                    // file is missing.
                    p.WaitForExit();
                    File.Delete($@"{appPath}//stdout.txt");
                }
                catch (Exception ex)
                {
                    string errorMsg = $@"Error: {ex.Message}";
                    MessageBox.Show(errorMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    try
                    {
                        // Errors from the launch go to error.log in the app folder, a different
                        // file from the one WriteDBini appends to.
                        using (StreamWriter sw = new StreamWriter($@"{appPath}\error.log", true))
                        {
                            sw.WriteLine($"Error: {DateTime.Now.ToString("MM / dd / yyyy, h: mm:ss tt")} {errorMsg}");
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Writes db.ini with the app's Captures folder, overwriting any file present, where
        /// Options.WriteDBini writes the chosen folder. Main calls it only when the file is missing.
        /// </summary>
        private static void WriteDBini()
        {
            string confData = $"[sdl]\r\n" +
             "output= overlay\r\n" +
             "fullresolution= 0x0\r\n" +
             "windowresolution= 800x600\r\n" +
             "fullscreen= false\r\n" +
             "autolock= false\r\n" +
             "\r\n" +
             "[dosbox]\r\n" +
             "machine= svga_s3\r\n" +
             "captures= Captures\r\n" +
             "\r\n" +
             "[render]\r\n" +
             "scaler= normal3x\r\n" +
             "\r\n" +
             "[cpu]\r\n" +
             "core= dynamic\r\n" +
             "cycles= max\r\n" +
             "\r\n" +
             "[autoexec]\r\n" +
             $"cls\r\n" +
             "@ECHO OFF\r\n" +
             "mount c .\r\n" +
             "c:\r\n" +
             "cd \\\r\n" +
             $"{autoexec}\r\n" +
             "exit\r\n";
            try
            {
                using (StreamWriter sw = new StreamWriter(confFilePath))
                {
                    sw.Write(confData);
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                string errorMsg = $@"Error: {ex.Message}";
                MessageBox.Show(errorMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                try
                {
                    using (StreamWriter sw = new StreamWriter($@"{appPath}\{fileLegalAppTitle}_error.log", true))
                    {
                        sw.WriteLine($"Error: {DateTime.Now.ToString("MM / dd / yyyy, h: mm:ss tt")} {errorMsg}");
                    }
                }
                catch
                {
                }
            }
        }
    }
}
