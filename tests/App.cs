using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// The tests share one display, its keyboard and the app folder of the tests' own build.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OpenInDB.Tests
{
    /// <summary>
    /// The built program in a folder of its own, started with mono as a user starts it, with a home
    /// folder of its own for its settings and Desktop. xdotool finds its windows and answers them.
    /// </summary>
    public class App
    {
        public const string Prompt = "Librarian$", OptionsWindow = "Options$";
        public readonly string Dir = NewFolder(), Home = NewFolder();

        public App()
        {
            string built = Path.GetDirectoryName(new Uri(typeof(Options).Assembly.CodeBase).LocalPath);
            foreach (string file in Directory.GetFiles(built, "*.dll").Append(Path.Combine(built, "OpenInDB.exe")))
                File.Copy(file, In(Path.GetFileName(file)));
            Directory.CreateDirectory(Path.Combine(Home, "Desktop"));
            // In MT32.EXE's place, a DOS program of 14 bytes that creates the file RAN in the current folder.
            File.WriteAllBytes(In("MT32.EXE"), new byte[] { 0xB4, 0x3C, 0x31, 0xC9, 0xBA, 0x0A, 0x01, 0xCD, 0x21, 0xC3, 0x52, 0x41, 0x4E, 0 });
        }

        public static string NewFolder()
        {
            // A name with a letter that a URI escapes.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"Tü {Guid.NewGuid()}")).FullName;
        }

        public string In(string name)
        {
            return Path.Combine(Dir, name);
        }

        public string Shortcut => In("mono-sgen Options.lnk");

        public void LinkDosBox()
        {
            Exec("ln", $"-s /usr/bin/dosbox \"{In("DB.EXE")}\"").WaitForExit();
        }

        public Process Start(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", $"\"{In("OpenInDB.exe")}\" {string.Join(" ", args)}") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["HOME"] = Home;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables.Remove("XDG_DATA_HOME");
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            Process program = Process.Start(start);
            program.BeginOutputReadLine();
            program.BeginErrorReadLine();
            return program;
        }

        /// <summary>Waits for the program to end by itself: a window left open fails the test.</summary>
        public static void Ends(Process program)
        {
            bool ended = program.WaitForExit(30000);
            if (!ended) program.Kill();
            Assert.True(ended, "the program did not end by itself");
        }

        public void Run(params string[] args)
        {
            Ends(Start(args));
        }

        /// <summary>Waits for a visible window whose title matches, then sends it the keys.</summary>
        public static void Answer(string title, string keys)
        {
            string window = Xdo($"search --sync --onlyvisible --name \"{title}\"");
            Assert.True(window != "", $"no window {title}");
            System.Threading.Thread.Sleep(500);
            Xdo($"key --window {window} {keys}");
        }

        public static Process Exec(string file, string args)
        {
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        public static string Xdo(string args)
        {
            Process xdotool = Exec("timeout", "30 xdotool " + args);
            string output = xdotool.StandardOutput.ReadToEnd().Trim();
            xdotool.WaitForExit();
            return output.Split('\n')[0];
        }
    }
}
