/*
 * Runs the built program as a separate process in a folder from App, answers its windows with
 * keystrokes through xdotool, and checks the files it leaves. db.ini shows a launch was prepared,
 * and the RAN file is taken as proof that DOSBox ran. The shortcut, the Desktop copy and the error
 * logs show what the prompt did.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace OpenInDB.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Launch_WritesDbIniRunsDosBoxInTheAppFolderAndRemovesStdoutTxt()
        {
            App app = new App();
            // An existing file at the shortcut path keeps the missing-shortcut prompt away; the
            // prompt tests leave it out.
            File.WriteAllText(app.Shortcut, "");
            app.Run();
            Assert.Contains("captures= Captures\r\n", File.ReadAllText(app.In("db.ini")));
            // db.ini is still written on this first run, when no DOSBox is linked.
            Assert.False(File.Exists(app.In("RAN")), "no DB.EXE, yet something ran");

            app.LinkDosBox();
            File.WriteAllText(app.In("stdout.txt"), "");
            app.Run();
            Assert.True(File.Exists(app.In("RAN")), "DOSBox did not run MT32.EXE from db.ini");
            Assert.False(File.Exists(app.In("stdout.txt")));
        }

        [Fact]
        public void Launch_DbExeThatCannotStart_IsShownAndLogged()
        {
            App app = new App();
            File.WriteAllText(app.Shortcut, "");
            // A text file named DB.EXE cannot start, so an exactly titled Error box must appear
            // and be answered with Return.
            File.WriteAllText(app.In("DB.EXE"), "not a program");
            var program = app.Start();
            App.Answer("^Error$", "Return");
            App.Ends(program);
            Assert.StartsWith("Error: ", File.ReadAllText(app.In("error.log")));
        }

        [Fact]
        public void Arguments_OptionsOpensTheDialogWhoseWriteIniWritesAndCancelSavesNothing_NoneStartsDosBox()
        {
            App app = new App();
            File.WriteAllText(app.Shortcut, "");
            app.LinkDosBox();
            // An unknown argument must not start DOSBox either; the RAN check below covers this
            // run too.
            app.Run("other");
            var program = app.Start("Options");
            // Check "Also Add Options Shortcut to Desktop" (last in tab order), Write INI, then Cancel.
            App.Answer(App.OptionsWindow, "shift+Tab space shift+Tab shift+Tab space shift+Tab shift+Tab space");
            App.Ends(program);
            // Write INI in Options stores the full path app.Dir\Captures, where a plain launch
            // writes the relative "Captures".
            Assert.Contains($"captures= {app.Dir}\\Captures\r\n", File.ReadAllText(app.In("db.ini")));
            Assert.False(File.Exists(app.In("RAN")));
            // Cancel saves nothing, so no user.config appears anywhere under Home even though a
            // box was checked.
            Assert.Empty(Directory.GetFiles(app.Home, "user.config", SearchOption.AllDirectories));
        }

        [Fact]
        public void CtrlHeldAtStart_OpensOptionsOnly()
        {
            App app = new App();
            app.LinkDosBox();
            // XTEST may let go of a key when the client that pressed it ends, so that client stays.
            var ctrl = App.Exec("xdotool", "keydown ctrl sleep 20");
            System.Diagnostics.Process program;
            try
            {
                // The pause lets xdotool press Ctrl before the program starts and reads the
                // modifiers.
                System.Threading.Thread.Sleep(500);
                program = app.Start();
                App.Xdo($"search --sync --onlyvisible --name \"{App.OptionsWindow}\"");
            }
            finally
            {
                ctrl.Kill();
                // Releasing in finally keeps a failed search from leaving Ctrl held for later
                // tests.
                App.Xdo("keyup ctrl");
            }
            // Neither opening Options at start nor cancelling it writes db.ini.
            Assert.False(File.Exists(app.In("db.ini")));
            App.Answer(App.OptionsWindow, "Tab Tab Tab Tab space");  // Cancel
            App.Ends(program);
            Assert.False(File.Exists(app.In("db.ini")));
            Assert.False(File.Exists(app.In("RAN")));
        }

        [Fact]
        public void Prompt_YesCreatesTheShortcutBesideAndOnTheDesktopSavedByOptionsOK_AndAsksNoMore()
        {
            App app = new App();
            var program = app.Start("Options");
            // Without a shortcut, even the Options start prompts first. The second start prompts
            // again because No with the box clear saved nothing that stops it.
            App.Answer(App.Prompt, "Escape");  // No
            // Check "Also Add Options Shortcut to Desktop", then OK.
            App.Answer(App.OptionsWindow, "shift+Tab space shift+Tab shift+Tab shift+Tab space");
            App.Ends(program);

            program = app.Start();
            App.Answer(App.Prompt, "Return");  // Yes
            App.Ends(program);
            // The shortcut must hold the target, argument and working folder that CreateShortcut
            // sets.
            Assert.Equal($"TargetPath={app.In("OpenInDB.exe")}\r\nArguments=Options\r\nWorkingDirectory={app.Dir}\r\n",
                File.ReadAllText(app.Shortcut));
            Assert.True(File.Exists(Path.Combine(app.Home, "Desktop", Path.GetFileName(app.Shortcut))));
            app.Run();
        }

        [Fact]
        public void Prompt_DoNotAskAgainWithNo_CreatesNothingAndAsksNoMore()
        {
            App app = new App();
            var program = app.Start();
            App.Answer(App.Prompt, "Tab Tab space Escape");
            App.Ends(program);
            Assert.False(File.Exists(app.Shortcut));
            // This run must finish without an answer, because the saved "Do not ask again" stops
            // the prompt.
            app.Run();
        }

        [Fact]
        public void Prompt_AShortcutThatCannotBeCreated_IsShownAndLogged()
        {
            App app = new App();
            Directory.CreateDirectory(app.Shortcut);  // a folder where the shortcut goes
            var program = app.Start();
            App.Answer(App.Prompt, "Return");  // Yes
            App.Answer("^Error$", "Return");
            App.Ends(program);
            // Exactly one log whose name ends in _error.log must exist beside the program.
            Assert.StartsWith("Error: ", File.ReadAllText(Directory.GetFiles(app.Dir, "*_error.log").Single()));
        }
    }
}
