/*
 * Provides the settings dialog for a DOSBox launcher. Form_Load copies the stored Settings into
 * the controls, and Form_Closing copies them back, saving to disk only after OK. The captures
 * field follows the path text box through TextChanged, so the Write INI button writes whatever
 * folder is shown at that moment. Cancel ends the application instead of closing the dialog.
 */
using OpenInDB.Properties;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace OpenInDB
{
    public class Options : Form
    {
        private static string assembPath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath;
        /// <summary>
        /// CodeBase is a URI: its LocalPath is the folder path unescaped, with a share's server name.
        /// </summary>
        private static string appPath = Path.GetDirectoryName(assembPath);
        /// <summary>
        /// DOSBox executable and its config file, both expected next to this assembly.
        /// </summary>
        private static string dbPath = $@"{appPath}\DB.EXE";
        private static string confFilePath = $@"{appPath}\db.ini";
        /// <summary>
        /// If LocalAppData is unset, interpolation treats null as empty and the capture path
        /// becomes "\DOSBox\capture".
        /// </summary>
        private static string localAppData = Environment.GetEnvironmentVariable("LocalAppData");
        private static string localAppDataCaptures = $@"{localAppData}\DOSBox\capture";
        private static string defaultCaptures = $@"{appPath}\Captures";
        /// <summary>
        /// Shared by every instance. It is empty until the text box changes, and WriteDBini reads
        /// it as the captures value.
        /// </summary>
        private static string captures = string.Empty;
        public static string appTitle = "BRIBERIX's MT32 Editor/Librarian";
        public static string fileLegalAppTitle = "PriveTo Mt-32 Editor-Librarian";
        private static string autoexec = "MT32.EXE";
        private static bool doNotShow = Settings.Default.doNotShow;
        private static bool addToDesktop = Settings.Default.addToDesktop;
        /// <summary>
        /// Set by this dialog's own OK, so a later Options in the same process saves only after
        /// its own OK too.
        /// </summary>
        private bool saveSettings = false;

        public Options()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A saved location of exactly (0,0) equals Point.Empty, so the dialog is centered instead.
        /// A stored captures path is used only if that directory still exists; otherwise the app's
        /// Captures folder is shown, whether or not it exists.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            // position form
            if (!Settings.Default.optionsFrmLocation.IsEmpty) Location = Settings.Default.optionsFrmLocation;
            else StartPosition = FormStartPosition.CenterScreen;
            // restore captures path
            if (Directory.Exists(Settings.Default.capturesPath)) capturesPathTxtBox.Text = Settings.Default.capturesPath;
            else capturesPathTxtBox.Text = defaultCaptures;
            // set focus to form
            Focus();
            // restore default dosbox captures
            if (capturesPathTxtBox.Text == localAppDataCaptures) defaultCapturesChkBox.Checked = true;
            else defaultCapturesChkBox.Checked = false;
            // Setting Checked raises CheckedChanged only when the value changes. Both handlers for
            // these boxes are empty, so restoring them has no side effects.
            addToDesktopChkBox.Checked = Settings.Default.addToDesktop;
            doNotAskChkBox.Checked = Settings.Default.doNotShow;
        }
        /// <summary>
        /// Runs on every close, including one started by Cancel's Application.Exit. The assignments
        /// change the in-memory Settings either way, but Save is called only when OK set
        /// saveSettings.
        /// </summary>
        private void Form_Closing(object sender, FormClosingEventArgs e)
        {
            // A minimized or maximized window's coordinates would not restore a usable position,
            // so only a Normal window's location is stored.
            if (WindowState == FormWindowState.Normal) Settings.Default.optionsFrmLocation = Location;
            Settings.Default.capturesPath = capturesPathTxtBox.Text;
            Settings.Default.addToDesktop = addToDesktopChkBox.Checked;
            Settings.Default.doNotShow = doNotAskChkBox.Checked;
            if (saveSettings) Settings.Default.Save();
        }
        /// <summary>
        /// Unchecking always resets the text to the app's Captures folder, replacing any path
        /// picked with the browse button.
        /// </summary>
        private void DefaultCapturesChkBox_CheckedChanged(object sender, EventArgs e)
        {
            if (defaultCapturesChkBox.Checked) capturesPathTxtBox.Text = localAppDataCaptures;
            else capturesPathTxtBox.Text = defaultCaptures;
        }
        /// <summary>
        /// This copy is what WriteDBini writes, so the INI follows the text box even if the dialog
        /// is later cancelled.
        /// </summary>
        private void CapturesPathTxtBox_TextChanged(object sender, EventArgs e)
        {
            captures = capturesPathTxtBox.Text;
        }
        private void FolderBrowseBtn_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folder = new FolderBrowserDialog();
            folder.RootFolder = Environment.SpecialFolder.Desktop;
            folder.Description = "Select Folder";
            folder.SelectedPath = Settings.Default.lastBrowsePath;
            // On Cancel the text box and the captures value are left unchanged.
            if (folder.ShowDialog() == DialogResult.Cancel) return;
            capturesPathTxtBox.Text = folder.SelectedPath;
        }
        private void AddToDesktopChkBox_CheckedChanged(object sender, EventArgs e)
        {
        }
        private void DoNotAskChkBox_CheckedChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// FilePath already names the per-user user.config. Its folder is taken and the name is
        /// appended again, and the file opens with its associated program. If the file does not
        /// exist yet because Settings were never saved, or if no program is associated, the
        /// exception is swallowed and nothing opens.
        /// </summary>
        private void OpenConfBtn_Click(object sender, EventArgs e)
        {
            string configPath = ConfigurationManager
              .OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            string configFile = Path.GetDirectoryName(configPath) + "\\user.config";
            try
            {
                Process.Start(configFile);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes immediately with the current path, independent of OK or Cancel, and overwrites
        /// any existing db.ini.
        /// </summary>
        private void WriteINIBtn_Click(object sender, EventArgs e)
        {
            WriteDBini();
        }
        private void OKBtn_Click(object sender, EventArgs e)
        {
            saveSettings = true;
            Close();
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
        /// <summary>
        /// Same content as Program.WriteDBini, but with the chosen captures folder. "mount c ."
        /// mounts DOSBox's working folder, and the trailing exit closes DOSBox once the editor
        /// quits. On failure the error is shown and, where it can be, appended to a log in the app
        /// folder.
        /// </summary>
        private static void WriteDBini()
        {
            // The captures value is inserted unquoted. If the text box never changed, the line
            // reads "captures= " with an empty value.
            string confData = $"[sdl]\r\n" +
             "output= overlay\r\n" +
             "fullresolution= 0x0\r\n" +
             "windowresolution= 800x600\r\n" +
             "fullscreen= false\r\n" +
             "autolock= false\r\n" +
             "\r\n" +
             "[dosbox]\r\n" +
             "machine= svga_s3\r\n" +
             $"captures= {captures}\r\n" +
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
                    // The log file is opened in append mode (true), so entries accumulate. The
                    // inner catch discards a logging failure so that it cannot raise a second
                    // error.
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

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Min and Max sizes are both 400x210, which fixes the dialog's size; the size grip is
        /// hidden to match.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Options));
            this.dosboxGrpBox = new GroupBox();
            this.folderBrowseBtn = new Button();
            this.defaultCapturesChkBox = new CheckBox();
            this.capturesPathTxtBox = new TextBox();
            this.openConfBtn = new Button();
            this.okBtn = new Button();
            this.cancelBtn = new Button();
            this.writeINIBtn = new Button();
            this.toolTip = new ToolTip(this.components);
            this.doNotAskChkBox = new CheckBox();
            this.addToDesktopChkBox = new CheckBox();
            this.dosboxGrpBox.SuspendLayout();
            this.SuspendLayout();
            //
            // dosboxGrpBox
            //
            this.dosboxGrpBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.dosboxGrpBox.Controls.Add(this.folderBrowseBtn);
            this.dosboxGrpBox.Controls.Add(this.defaultCapturesChkBox);
            this.dosboxGrpBox.Controls.Add(this.capturesPathTxtBox);
            this.dosboxGrpBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.dosboxGrpBox.Location = new Point(12, 12);
            this.dosboxGrpBox.Name = "dosboxGrpBox";
            this.dosboxGrpBox.Size = new Size(360, 70);
            this.dosboxGrpBox.TabIndex = 1136;
            this.dosboxGrpBox.TabStop = false;
            this.dosboxGrpBox.Text = "Captures Folder";
            //
            // folderBrowseBtn
            //
            this.folderBrowseBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.folderBrowseBtn.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.folderBrowseBtn.Location = new Point(321, 40);
            this.folderBrowseBtn.Name = "folderBrowseBtn";
            this.folderBrowseBtn.Size = new Size(30, 23);
            this.folderBrowseBtn.TabIndex = 9;
            this.folderBrowseBtn.Text = "...";
            this.toolTip.SetToolTip(this.folderBrowseBtn, "Browse to selected captures folder");
            this.folderBrowseBtn.UseVisualStyleBackColor = true;
            this.folderBrowseBtn.Click += new EventHandler(this.FolderBrowseBtn_Click);
            //
            // defaultCapturesChkBox
            //
            this.defaultCapturesChkBox.AutoSize = true;
            this.defaultCapturesChkBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.defaultCapturesChkBox.Location = new Point(17, 19);
            this.defaultCapturesChkBox.Name = "defaultCapturesChkBox";
            this.defaultCapturesChkBox.Size = new Size(161, 17);
            this.defaultCapturesChkBox.TabIndex = 21;
            this.defaultCapturesChkBox.Text = "Save Captures in App Folder";
            this.toolTip.SetToolTip(this.defaultCapturesChkBox, "Selects DOSBox's default %LocalAppData% captures folder");
            this.defaultCapturesChkBox.UseVisualStyleBackColor = true;
            this.defaultCapturesChkBox.CheckedChanged += new EventHandler(this.DefaultCapturesChkBox_CheckedChanged);
            //
            // capturesPathTxtBox
            //
            this.capturesPathTxtBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.capturesPathTxtBox.BorderStyle = BorderStyle.FixedSingle;
            this.capturesPathTxtBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.capturesPathTxtBox.Location = new Point(6, 42);
            this.capturesPathTxtBox.Name = "capturesPathTxtBox";
            this.capturesPathTxtBox.Size = new Size(309, 20);
            this.capturesPathTxtBox.TabIndex = 4;
            this.toolTip.SetToolTip(this.capturesPathTxtBox, "Set/display selected captures folder");
            this.capturesPathTxtBox.TextChanged += new EventHandler(this.CapturesPathTxtBox_TextChanged);
            //
            // openConfBtn
            //
            this.openConfBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.openConfBtn.Location = new Point(296, 107);
            this.openConfBtn.Name = "openConfBtn";
            this.openConfBtn.Size = new Size(76, 23);
            this.openConfBtn.TabIndex = 22;
            this.openConfBtn.Text = "Open Config";
            this.toolTip.SetToolTip(this.openConfBtn, "Troubleshoot settings");
            this.openConfBtn.UseVisualStyleBackColor = true;
            this.openConfBtn.Click += new EventHandler(this.OpenConfBtn_Click);
            //
            // okBtn
            //
            this.okBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okBtn.Location = new Point(216, 136);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new Size(75, 23);
            this.okBtn.TabIndex = 1138;
            this.okBtn.Text = "OK";
            this.toolTip.SetToolTip(this.okBtn, "Applies selections and closes options");
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new EventHandler(this.OKBtn_Click);
            //
            // cancelBtn
            //
            this.cancelBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelBtn.Location = new Point(297, 136);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new Size(75, 23);
            this.cancelBtn.TabIndex = 1137;
            this.cancelBtn.Text = "Cancel";
            this.toolTip.SetToolTip(this.cancelBtn, "Closes options without changes");
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new EventHandler(this.CancelBtn_Click);
            //
            // writeINIBtn
            //
            this.writeINIBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.writeINIBtn.Location = new Point(12, 136);
            this.writeINIBtn.Name = "writeINIBtn";
            this.writeINIBtn.Size = new Size(75, 23);
            this.writeINIBtn.TabIndex = 1139;
            this.writeINIBtn.Text = "Write INI";
            this.toolTip.SetToolTip(this.writeINIBtn, "Write new INI file");
            this.writeINIBtn.UseVisualStyleBackColor = true;
            this.writeINIBtn.Click += new EventHandler(this.WriteINIBtn_Click);
            //
            // doNotAskChkBox
            //
            this.doNotAskChkBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.doNotAskChkBox.AutoSize = true;
            this.doNotAskChkBox.Location = new Point(29, 103);
            this.doNotAskChkBox.Name = "doNotAskChkBox";
            this.doNotAskChkBox.Size = new Size(192, 17);
            this.doNotAskChkBox.TabIndex = 1140;
            this.doNotAskChkBox.Text = "Do Not Check for Missing Options Shortcut";
            this.doNotAskChkBox.UseVisualStyleBackColor = true;
            this.doNotAskChkBox.CheckedChanged += new EventHandler(this.DoNotAskChkBox_CheckedChanged);
            //
            // addToDesktopChkBox
            //
            this.addToDesktopChkBox.AutoSize = true;
            this.addToDesktopChkBox.Location = new Point(29, 80);
            this.addToDesktopChkBox.Name = "addToDesktopChkBox";
            this.addToDesktopChkBox.Size = new Size(205, 17);
            this.addToDesktopChkBox.TabIndex = 1142;
            this.addToDesktopChkBox.Text = "Also Add Options Shortcut to Desktop";
            this.addToDesktopChkBox.UseVisualStyleBackColor = true;
            this.addToDesktopChkBox.CheckedChanged += new EventHandler(this.AddToDesktopChkBox_CheckedChanged);
            //
            // Options
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(384, 171);
            this.Controls.Add(this.addToDesktopChkBox);
            this.Controls.Add(this.doNotAskChkBox);
            this.Controls.Add(this.writeINIBtn);
            this.Controls.Add(this.openConfBtn);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.dosboxGrpBox);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new Size(400, 210);
            this.MinimumSize = new Size(400, 210);
            this.Name = "Options";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Text = "BRIBERIX's MT32 Editor/Librarian Options";
            this.FormClosing += new FormClosingEventHandler(this.Form_Closing);
            this.Load += new EventHandler(this.Form_Load);
            this.dosboxGrpBox.ResumeLayout(false);
            this.dosboxGrpBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private IContainer components;
        private GroupBox dosboxGrpBox;
        internal Button folderBrowseBtn;
        private CheckBox defaultCapturesChkBox;
        private TextBox capturesPathTxtBox;
        private Button openConfBtn;
        internal Button okBtn;
        internal Button cancelBtn;
        private Button writeINIBtn;
        private ToolTip toolTip;
        private CheckBox doNotAskChkBox;
        private CheckBox addToDesktopChkBox;
    }
}
