/*
 * Runs the Options dialog inside the test process and checks what it shows and writes. The static
 * constructor points XDG_DATA_HOME, XDG_CONFIG_HOME and LocalAppData at folders from App.NewFolder
 * before it fetches the settings object, so the paths Options derives stay in test folders. Values
 * written to the shared settings object stay for later tests, so each test first sets the values
 * it depends on. It then opens a shown Options, reads or drives its private fields through
 * Control, and disposes it.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace OpenInDB.Tests
{
    /// <summary>
    /// Options in the tests' own process, its controls reached by reflection, its settings kept in
    /// a folder of the tests' own.
    /// </summary>
    public class OptionsTests : IDisposable
    {
        private static readonly string localAppData = App.NewFolder();
        /// <summary>
        /// CodeBase is a file URI; LocalPath turns it into a path, and its folder is the app folder
        /// that the tests expect to hold Captures and db.ini.
        /// </summary>
        private static readonly string appPath = Path.GetDirectoryName(new Uri(typeof(Options).Assembly.CodeBase).LocalPath);
        private static readonly ApplicationSettingsBase settings;

        static OptionsTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", App.NewFolder());
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", App.NewFolder());
            Environment.SetEnvironmentVariable("LocalAppData", localAppData);
            // Properties.Settings is reached by name, and its static Default property is read with
            // a null target. The Load test expects Options to read its values from this object.
            settings = (ApplicationSettingsBase)typeof(Options).Assembly.GetType("OpenInDB.Properties.Settings").GetProperty("Default").GetValue(null);
        }

        /// <summary>Lets the closed windows go from the display, where other tests look for windows.</summary>
        public void Dispose()
        {
            Application.DoEvents();
        }

        private static T Control<T>(Options options, string name)
        {
            // A field name that does not exist makes GetField return null, so the call fails with
            // a NullReferenceException rather than returning a default.
            return (T)typeof(Options).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(options);
        }

        private static Options Open()
        {
            // Show returns at once, unlike ShowDialog, so the test can drive the form while it is
            // open.
            Options options = new Options();
            options.Show();
            return options;
        }

        /// <summary>Clicks the named button of the dialog that opens next, once it is up.</summary>
        private static void Press(string button)
        {
            // A tick can only fire while messages are pumped, and the modal loop of the dialog
            // opened by the next click does that. The timer is disposed first so it acts once.
            // Single throws unless exactly one button carries that text.
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (sender, e) =>
            {
                timer.Dispose();
                Form dialog = Application.OpenForms.Cast<Form>().Last();
                dialog.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            };
            timer.Start();
        }

        [Fact]
        public void Load_ShowsTheSavedFolderWhereItExistsElseTheAppsCaptures_AndTheSavedCheckBoxes()
        {
            string dosboxCaptures = $@"{localAppData}\DOSBox\capture";
            // The folder must exist. The second half shows that a saved path which does not exist
            // gives way to the app's Captures folder.
            Directory.CreateDirectory(Path.Combine(localAppData, "DOSBox", "capture"));
            settings["capturesPath"] = dosboxCaptures;
            settings["addToDesktop"] = true;
            settings["doNotShow"] = true;
            using (Options options = Open())
            {
                Assert.Equal(dosboxCaptures, Control<TextBox>(options, "capturesPathTxtBox").Text);
                // Checked because the saved path equals the DOSBox capture folder under
                // LocalAppData.
                Assert.True(Control<CheckBox>(options, "defaultCapturesChkBox").Checked);
                Assert.True(Control<CheckBox>(options, "addToDesktopChkBox").Checked);
                Assert.True(Control<CheckBox>(options, "doNotAskChkBox").Checked);
            }
            settings["capturesPath"] = Path.Combine(localAppData, "gone");
            using (Options options = Open())
            {
                Assert.Equal($@"{appPath}\Captures", Control<TextBox>(options, "capturesPathTxtBox").Text);
                Assert.False(Control<CheckBox>(options, "defaultCapturesChkBox").Checked);
            }
        }

        [Fact]
        public void DefaultCapturesCheckBox_SwitchesBetweenDosBoxsAndTheAppsCaptures()
        {
            // A folder that is neither default, so only the check box changes below decide the
            // text.
            settings["capturesPath"] = App.NewFolder();
            using (Options options = Open())
            {
                CheckBox defaultCaptures = Control<CheckBox>(options, "defaultCapturesChkBox");
                defaultCaptures.Checked = true;
                Assert.Equal($@"{localAppData}\DOSBox\capture", Control<TextBox>(options, "capturesPathTxtBox").Text);
                defaultCaptures.Checked = false;
                Assert.Equal($@"{appPath}\Captures", Control<TextBox>(options, "capturesPathTxtBox").Text);
            }
        }

        [Fact]
        public void Browse_SetsThePathFromTheDialog_CancelThereLeavesIt()
        {
            string saved = App.NewFolder(), chosen = App.NewFolder();
            settings["capturesPath"] = saved;
            settings["lastBrowsePath"] = chosen;
            using (Options options = Open())
            {
                // Press is armed before each click because PerformClick returns only after the
                // dialog closes. Cancel leaves the saved path; OK takes the folder the dialog
                // opened on, which is lastBrowsePath.
                Press("Cancel");
                Control<Button>(options, "folderBrowseBtn").PerformClick();
                Assert.Equal(saved, Control<TextBox>(options, "capturesPathTxtBox").Text);
                Press("OK");
                Control<Button>(options, "folderBrowseBtn").PerformClick();
                Assert.Equal(chosen, Control<TextBox>(options, "capturesPathTxtBox").Text);
            }
        }

        [Fact]
        public void WriteIni_OverwritesDbIniWithTheChosenCapturesFolder()
        {
            string ini = Path.Combine(appPath, "db.ini"), chosen = App.NewFolder();
            // Program.WriteDBini is invoked first, as private static with no arguments, to get the
            // launcher's own db.ini as the baseline.
            typeof(Options).Assembly.GetType("OpenInDB.Program").GetMethod("WriteDBini", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            string launcherIni = File.ReadAllText(ini);
            using (Options options = Open())
            {
                Control<TextBox>(options, "capturesPathTxtBox").Text = chosen;
                Control<Button>(options, "writeINIBtn").PerformClick();
            }
            Assert.Contains("captures= Captures\r\n", launcherIni);
            // The baseline must differ only in the captures line; for example, "captures=
            // Captures" must become "captures= " followed by the chosen folder.
            Assert.Equal(launcherIni.Replace("captures= Captures\r\n", $"captures= {chosen}\r\n"), File.ReadAllText(ini));
        }

        [Fact]
        public void OpenConfig_IgnoresAFailureToOpenUserConfig()
        {
            using (Options options = Open())
            {
                Control<Button>(options, "openConfBtn").PerformClick();
                // Still visible means the click neither threw out of the handler nor closed the
                // form.
                Assert.True(options.Visible);
            }
        }
    }
}
