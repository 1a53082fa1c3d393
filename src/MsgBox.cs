/*
 * A dialog that offers to create the Options shortcut. Yes calls CreateShortcut for
 * Program.optionsLink and, when addToDesktop is set, for a path on the Desktop, then closes; No
 * only closes. Yes, No, Enter, Escape and the title-bar close all reach Form_Closing.
 * CreateShortcut catches every failure itself, so Yes always gets to Close.
 */
using IWshRuntimeLibrary;
using OpenInDB.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace OpenInDB
{
    /// <summary>
    /// Asks whether to create the missing Options shortcut beside the program, and on the Desktop
    /// too when addToDesktop is set. Every close stores "Do not ask again" in doNotShow and saves.
    /// </summary>
    public class MsgBox : Form
    {
        private static string optionsLinkName = $"{Program.appBaseName} Options.lnk";
        private static string desktopLink = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), optionsLinkName);

        public MsgBox()
        {
            InitializeComponent();
        }

        private void YesBtn_Click(object sender, EventArgs e)
        {
            // The shortcut beside the program is made first. A failure there is handled inside
            // CreateShortcut, so the Desktop one is still tried.
            CreateShortcut(Program.optionsLink);
            if (Settings.Default.addToDesktop) CreateShortcut(desktopLink);
            Close();
        }
        private void NoBtn_Click(object sender, EventArgs e)
        {
            Close();
        }
        private void Form_Closing(object sender, FormClosingEventArgs e)
        {
            Settings.Default.doNotShow = doNotAskChkBox.Checked;
            Settings.Default.Save();
        }
        /// <summary>
        /// The shortcut starts the launcher with the "Options" argument in the app folder. On
        /// failure the error is shown and appended to the same log as a failed db.ini write.
        /// </summary>
        private static void CreateShortcut(string linkPath)
        {
            try
            {
                IWshShortcut shortcut = (IWshShortcut)new WshShell().CreateShortcut(linkPath);
                shortcut.TargetPath = Application.ExecutablePath;
                shortcut.Arguments = "Options";
                shortcut.WorkingDirectory = Program.appPath;
                shortcut.Save();
            }
            catch (Exception ex)
            {
                // The log line repeats this prefix after the time stamp, so it reads "Error:
                // <time> Error: <message>".
                string errorMsg = $@"Error: {ex.Message}";
                MessageBox.Show(errorMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                try
                {
                    using (StreamWriter sw = new StreamWriter($@"{Program.appPath}\{Program.fileLegalAppTitle}_error.log", true))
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
        /// Tab order starts on Yes, then No, then the check box. Enter clicks Yes and Escape clicks
        /// No, so the keys Tab Tab space Escape tick "Do not ask again" and then close as No.
        /// </summary>
        private void InitializeComponent()
        {
            this.msgLbl = new Label();
            this.doNotAskChkBox = new CheckBox();
            this.yesBtn = new Button();
            this.noBtn = new Button();
            this.SuspendLayout();
            //
            // msgLbl
            //
            this.msgLbl.Location = new Point(12, 12);
            this.msgLbl.Name = "msgLbl";
            this.msgLbl.Size = new Size(360, 40);
            this.msgLbl.Text = $"The Options shortcut \"{optionsLinkName}\" is missing beside the program. Create it?";
            //
            // doNotAskChkBox
            //
            this.doNotAskChkBox.AutoSize = true;
            this.doNotAskChkBox.Location = new Point(15, 79);
            this.doNotAskChkBox.Name = "doNotAskChkBox";
            this.doNotAskChkBox.TabIndex = 2;
            this.doNotAskChkBox.Text = "Do not ask again";
            this.doNotAskChkBox.UseVisualStyleBackColor = true;
            //
            // yesBtn
            //
            this.yesBtn.Location = new Point(216, 75);
            this.yesBtn.Name = "yesBtn";
            this.yesBtn.Size = new Size(75, 23);
            this.yesBtn.TabIndex = 0;
            this.yesBtn.Text = "Yes";
            this.yesBtn.UseVisualStyleBackColor = true;
            this.yesBtn.Click += new EventHandler(this.YesBtn_Click);
            //
            // noBtn
            //
            this.noBtn.Location = new Point(297, 75);
            this.noBtn.Name = "noBtn";
            this.noBtn.Size = new Size(75, 23);
            this.noBtn.TabIndex = 1;
            this.noBtn.Text = "No";
            this.noBtn.UseVisualStyleBackColor = true;
            this.noBtn.Click += new EventHandler(this.NoBtn_Click);
            //
            // MsgBox
            //
            this.AcceptButton = this.yesBtn;
            this.CancelButton = this.noBtn;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(384, 110);
            this.Controls.Add(this.msgLbl);
            this.Controls.Add(this.doNotAskChkBox);
            this.Controls.Add(this.yesBtn);
            this.Controls.Add(this.noBtn);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MsgBox";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Program.appTitle;
            this.FormClosing += new FormClosingEventHandler(this.Form_Closing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private IContainer components = null;
        private Label msgLbl;
        private CheckBox doNotAskChkBox;
        private Button yesBtn;
        private Button noBtn;
    }
}
