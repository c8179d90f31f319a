/*
 * Shows a borderless splash window whose labels and progress bar are driven by text messages
 * arriving on a named pipe. The constructor resolves logging, settings and service objects from
 * the Ninject kernel into static fields and builds the pipe name from the current user's identity.
 * It then picks a logo and colors from settings and starts the PipeServer listening. Each pipe
 * message is marshalled to the UI thread and split into a name, a step text and a progress value.
 * SplashManager runs the form on a message loop until it closes.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Splash.Interface;
using Ninject;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;

namespace BrisaTec.ProfileUnity.Client.Splash
{
    /// <summary>
    /// Class Splash
    /// </summary>
    /// <seealso cref="System.Windows.Forms.Form" />
    public class Splash : Form
    {
        /// <summary>
        /// The delegate display form
        /// </summary>
        /// <param name="NewMessage">The new message.</param>
        public delegate void NewMessageDelegate(string NewMessage);

        /// <summary>
        /// Separator between the fields of a pipe message, e.g. "name|||step|||42".
        /// </summary>
        private const string MessageDelimiter = "|||";

        /// <summary>
        /// The name pipe begin
        /// </summary>
        public const String PipeNameBegin = "Splash-";

        /// <summary>
        /// The name pipe
        /// </summary>
        public static String PipeName;

        /// <summary>
        /// These statics are set by every Splash constructor, so a later instance overwrites them
        /// for all code that reads them.
        /// </summary>
        internal static IKernel _Kernel;

        internal static ILogManager logManager;

        internal static IConfigurationManager settingsManger;

        internal static IServiceManager serviceManager;

        /// <summary>The program files</summary>
        internal static string programFiles;

        /// <summary>The user</summary>
        internal static string serviceUser;

        /// <summary>The user</summary>
        internal static string user;

        private PipeServer _pipeServer;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ProgressBar progressBar1;

        private System.Windows.Forms.PictureBox pictureBox1;

        private System.Windows.Forms.Label lblCopyright;

        private System.Windows.Forms.Label lblExecute;

        private System.Windows.Forms.Label lblVersion;

        private System.Windows.Forms.Label lblType;

        /// <summary>
        /// Initializes a new instance of the <see cref="Splash"/> class.
        /// </summary>
        /// <param name="Kernel">The kernel.</param>
        public Splash(IKernel Kernel)
        {
            // Must run first: the designer creates the controls that the rest of the constructor
            // configures.
            InitializeComponent();
            _Kernel = Kernel;
            logManager = _Kernel.Get<ILogManager>();
            settingsManger = _Kernel.Get<IConfigurationManager>();
            serviceManager = _Kernel.Get<IServiceManager>();

            serviceUser = serviceManager.RunningAs("ProuNetClientService");
            // Mono has no WindowsIdentity.User (it throws); there the user name stands in for the
            // SID, as in the client's SplashClient, so both build the same pipe name.
            user = Type.GetType("Mono.Runtime") == null ? WindowsIdentity.GetCurrent().User.ToString() : WindowsIdentity.GetCurrent().Name;

            // Expands to 64 bit program files on a 64 bit OS that has an env var defined
            programFiles = Environment.ExpandEnvironmentVariables("%programw6432%");
            if (string.IsNullOrEmpty(programFiles))
            {
                // Expands to 32 bit program files
                programFiles = Environment.ExpandEnvironmentVariables("%programfiles%");
            }

            // For example, a SID of S-1-5-21-... gives the pipe name "Splash-S-1-5-21-...".
            PipeName = $"{PipeNameBegin}{user}";

            logManager.WriteDebug("serviceUser  : " + serviceUser);
            logManager.WriteDebug("user         : " + user);
            logManager.WriteDebug("programFiles : " + programFiles);
            logManager.WriteDebug("Preparing Pipe name from process: " + PipeName);

            StartPosition = FormStartPosition.CenterScreen;

            _pipeServer = new PipeServer();
            // Subscribed before Listen is called further down, so the first message that arrives
            // already has a handler.
            _pipeServer.PipeMessage += new DelegateMessage(this.PipesMessageHandler);

            // Valid progress values are 0 to 101; any value outside that range makes the Value
            // setter throw, and the handler catches this and shows 100 instead.
            progressBar1.Maximum = 101;
            progressBar1.Minimum = 0;

            var programData = Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramW6432%"), @"ProfileUnity\Client.Net");

            // List order is precedence: the configured location first, then the 300x86, 400x95 and
            // unsized file names, each tried as bmp, jpg, gif, png and tif in turn.
            var logoCandidates = new List<string>()
            {
                settingsManger.LogoImageLocation,

                Path.Combine(programData, "client-custom-logo-300x86.bmp"),
                Path.Combine(programData, "client-custom-logo-300x86.jpg"),
                Path.Combine(programData, "client-custom-logo-300x86.gif"),
                Path.Combine(programData, "client-custom-logo-300x86.png"),
                Path.Combine(programData, "client-custom-logo-300x86.tif"),

                Path.Combine(programData, "client-custom-logo-400x95.bmp"),
                Path.Combine(programData, "client-custom-logo-400x95.jpg"),
                Path.Combine(programData, "client-custom-logo-400x95.gif"),
                Path.Combine(programData, "client-custom-logo-400x95.png"),
                Path.Combine(programData, "client-custom-logo-400x95.tif"),

                Path.Combine(programData, "client-custom-logo.bmp"),
                Path.Combine(programData, "client-custom-logo.jpg"),
                Path.Combine(programData, "client-custom-logo.gif"),
                Path.Combine(programData, "client-custom-logo.png"),
                Path.Combine(programData, "client-custom-logo.tif"),
            };

            // Null entries, such as an unset configured location, are skipped; the first path that
            // exists wins, and null means none was found.
            string logo = logoCandidates.FirstOrDefault(s => s != null && File.Exists(s));

            if (logo != null)
            {
                logManager.WriteDebug($"custom splash image '{logo}', exists, using it");
                // ImageLocation makes the PictureBox load the file from that path; otherwise the
                // embedded default bitmap is used.
                pictureBox1.ImageLocation = logo;
            }
            else
            {
                logManager.WriteDebug("custom splash image does not exist, using default");
                pictureBox1.Image = Client.Splash.Properties.Resources.profileunity_bmp;
            }

            // convert options to enum

            if (!Enum.TryParse(settingsManger.LogoSizeMode, true, out PictureBoxSizeMode logoSizeMode))
            {
                // Parsing ignores case, so "stretchimage" gives StretchImage; an empty or unknown
                // name falls back to Zoom.
                logoSizeMode = PictureBoxSizeMode.Zoom;
            }

            // The color settings are KnownColor names such as "DarkBlue"; values that cannot be
            // parsed fall back to black text on white.
            if (!Enum.TryParse(settingsManger.LogoForeColor, true, out KnownColor logoForeColor))
            {
                logoForeColor = KnownColor.Black;
            }

            if (!Enum.TryParse(settingsManger.LogoBackColor, true, out KnownColor logoBackColor))
            {
                logoBackColor = KnownColor.White;
            }

            if (!Enum.TryParse(settingsManger.SplashForeColor, true, out KnownColor splashForeColor))
            {
                splashForeColor = KnownColor.Black;
            }

            if (!Enum.TryParse(settingsManger.SplashBackColor, true, out KnownColor splashBackColor))
            {
                splashBackColor = KnownColor.White;
            }

            pictureBox1.SizeMode = logoSizeMode;
            pictureBox1.ForeColor = Color.FromKnownColor(logoForeColor);
            pictureBox1.BackColor = Color.FromKnownColor(logoBackColor);
            ForeColor = Color.FromKnownColor(splashForeColor);
            BackColor = Color.FromKnownColor(splashBackColor);

            // The informational version is cut at the first space or hyphen, so "6.8.5 1a2b3c" and
            // "6.8.5-beta" both display as "Version 6.8.5"; First throws if the assembly has no
            // such attribute.
            var version = System.Reflection.Assembly.GetExecutingAssembly()
                .GetCustomAttributes(true)
                .OfType<System.Reflection.AssemblyInformationalVersionAttribute>()
                .First()
                .InformationalVersion
                .Split(' ', '-');

            lblVersion.Text = $"Version {version[0]}";
            // The year comes from the clock at start-up and replaces the designer's fixed text.
            lblCopyright.Text = $"© {DateTime.Now.Year} Renvetor Labs, Inc.";
            // lblType stays empty and lblExecute shows a placeholder until the first pipe message
            // arrives.
            lblType.Text = "";
            lblExecute.Text = "Loading...";

            // A failed Listen is only logged as a warning; the form still opens but receives no
            // updates.
            try
            {
                logManager.WriteDebug("starting to listen");
                _pipeServer.Listen(PipeName);
            }
            catch (Exception ex)
            {
                logManager.WriteWarning("Splash.Splash error " + ex.GetType().Name + " " + ex.Message + " " + ex.Source + " " + ex.StackTrace);
            }
        }

        private void Splash_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A new delegate built from the same target and method compares equal, so this removes
            // the handler added in the constructor.
            _pipeServer.PipeMessage -= new DelegateMessage(this.PipesMessageHandler);
            _pipeServer = null;
        }

        private void PipesMessageHandler(String message)
        {
            // Empty or whitespace messages are ignored and leave the UI unchanged.
            if (!string.IsNullOrWhiteSpace(message))
            {
                try
                {
                    // When called off the UI thread, Invoke runs this same method again on the UI
                    // thread and blocks until it returns; only that second pass touches the
                    // controls.
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new NewMessageDelegate(this.PipesMessageHandler), new object[] { message });
                        logManager.WriteDebug("PipesMessageHandler InvokeRequired == true");
                    }
                    else
                    {
                        logManager.WriteDebug("PipesMessageHandler messageData : " + message);
                        // Empty fields are dropped, so "a||||||42" yields two fields, not three,
                        // and falls into the two-field case below.
                        var messageData = message.Split(new string[] { MessageDelimiter }, StringSplitOptions.RemoveEmptyEntries);

                        var name = messageData[0];
                        // Names longer than 75 characters are cut to 75 and suffixed with "...",
                        // so a 90-character name shows as 78 characters.
                        if (name.Length > 75)
                            name = name?.Substring(0, Math.Min(75, name?.Length ?? 0)) + "...";

                        lblType.Text = name;
                        lblExecute.Text = "Executing: ";
                        // Three or more fields are name, step text and progress; e.g.
                        // "Logon|||Drive mappings|||42" shows "Executing: Drive mappings" at 42,
                        // and any further fields are ignored.
                        if (messageData.Length > 2)
                        {
                            lblExecute.Text += messageData[1];
                            try
                            {
                                // Non-numeric text throws FormatException, and values outside 0 to
                                // 101 throw from the setter; both paths log the error and show
                                // 100.
                                progressBar1.Value = Convert.ToInt32(messageData[2]);
                            }
                            catch (FormatException ex)
                            {
                                logManager.WriteError($"Error casting string to int: messageData[2]{messageData[2]}: {ex}");
                                progressBar1.Value = Convert.ToInt32(100);
                            }
                            catch (Exception ex)
                            {
                                logManager.WriteError($"Error casting string to int: messageData[2]{messageData[2]}: {ex}");
                                progressBar1.Value = Convert.ToInt32(100);
                            }
                        }
                        else
                        {
                            // With fewer than three fields the name also serves as the step text,
                            // and a second field, if present, is the progress value.
                            lblExecute.Text += messageData[0];
                            if (messageData.Length > 1)
                            {
                                try
                                {
                                    progressBar1.Value = Convert.ToInt32(messageData[1]);
                                }
                                catch (FormatException ex)
                                {
                                    logManager.WriteError($"Error casting string to int: messageData[1]{messageData[1]}: {ex}");
                                    progressBar1.Value = Convert.ToInt32(100);
                                }
                                catch (Exception ex)
                                {
                                    logManager.WriteError($"Error casting string to int: messageData[1]{messageData[1]}: {ex}");
                                    progressBar1.Value = Convert.ToInt32(100);
                                }
                            }
                            else
                            {
                                // A single field carries no progress value, so it is logged as an
                                // error and the bar is set to 100.
                                logManager.WriteError($"Splash messageData count == {messageData.Length}");
                                if (messageData.Length == 1)
                                {
                                    logManager.WriteError("Error with Splash: messageData[0] " + messageData[0]);
                                }
                                progressBar1.Value = Convert.ToInt32(100);
                            }
                        }

                        // Processes pending window messages so the new label text and bar value
                        // are painted before control returns to the pipe.
                        Application.DoEvents();
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure lands here and is logged, then shown in a box that stays
                    // above other windows. One example is a message made only of delimiters, which
                    // leaves no field to index.
                    logManager.WriteDebug("Splash.PipesMessageHandler error " + ex.GetType().Name + " " + ex.Message + " " + ex.Source + " " + ex.StackTrace);
                    TopMostMessageBox.Show("Crashed Splash PipesHandler!: " + ex.Message, "Title");
                }
            }
        }

        private void Splash_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblCopyright = new System.Windows.Forms.Label();
            this.lblExecute = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblType = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.BackColor = System.Drawing.Color.LightGray;
            this.progressBar1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(22)))), ((int)(((byte)(115)))));
            this.progressBar1.Location = new System.Drawing.Point(13, 158);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(2);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(400, 14);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 2;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.pictureBox1.Image = global::BrisaTec.ProfileUnity.Client.Splash.Properties.Resources.profileunity_bmp;
            this.pictureBox1.Location = new System.Drawing.Point(16, 9);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(400, 95);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // lblCopyright
            // 
            this.lblCopyright.Font = new System.Drawing.Font("Tahoma", 7F);
            this.lblCopyright.Location = new System.Drawing.Point(13, 177);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new System.Drawing.Size(400, 12);
            this.lblCopyright.TabIndex = 7;
            this.lblCopyright.Text = "© Renvetor Labs, Inc, All rights reserved.";
            this.lblCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblExecute
            // 
            this.lblExecute.Font = new System.Drawing.Font("Tahoma", 7F);
            this.lblExecute.Location = new System.Drawing.Point(13, 140);
            this.lblExecute.Name = "lblExecute";
            this.lblExecute.Size = new System.Drawing.Size(400, 12);
            this.lblExecute.TabIndex = 8;
            this.lblExecute.Text = "Module";
            this.lblExecute.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblVersion
            // 
            this.lblVersion.Font = new System.Drawing.Font("Tahoma", 7F);
            this.lblVersion.Location = new System.Drawing.Point(13, 107);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(108, 12);
            this.lblVersion.TabIndex = 9;
            this.lblVersion.Text = "Version 1.1.1 12345678";
            this.lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblType
            // 
            this.lblType.Font = new System.Drawing.Font("Tahoma", 7F);
            this.lblType.Location = new System.Drawing.Point(13, 123);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(400, 12);
            this.lblType.TabIndex = 10;
            this.lblType.Text = "Ini Name";
            this.lblType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Splash
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(430, 197);
            this.ControlBox = false;
            this.Controls.Add(this.lblExecute);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblCopyright);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Splash";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PipeTestServer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Splash_FormClosing);
            this.Load += new System.EventHandler(this.Splash_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Class SplashManager.
    /// Implements the <see cref="BrisaTec.ProfileUnity.Client.Splash.ISplashManager" />
    /// </summary>
    /// <seealso cref="BrisaTec.ProfileUnity.Client.Splash.ISplashManager" />
    internal class SplashManager : ISplashManager
    {
        /// <summary>
        /// Runs this instance.
        /// </summary>
        public void Run()
        {
            // Visual style and text rendering settings have to be applied before the first window
            // is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks in the message loop until the splash form closes; the form is built with the
            // kernel held by SplashProgram.
            Application.Run(new Splash(SplashProgram.MyKernel));
        }
    }
}
