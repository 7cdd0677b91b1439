/*
 * A borderless, topmost wait form loads translation data on a thread-pool thread while a
 * one-second UI timer moves a progress bar. The constructor starts the timer and queues
 * LoadTranslations. The worker sets _offset, _abort and then _loadCompleted, which TimerCallback
 * reads on the UI thread. Once TimerCallback sees completion, it fills the bar, stops the timer,
 * sets DialogResult to OK or Abort, shows the mouse again and closes the form.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace galneTra
{
    public class FormLoadTranslations : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar progressWait;
        private System.Windows.Forms.Label lblWait;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.Timer _timer;

        /// <summary>
        /// Set by the worker when loading ends, whether it succeeded or failed, and polled on each
        /// timer tick.
        /// </summary>
        bool _loadCompleted;
        /// <summary>
        /// True if Init returned false or any exception was thrown, which makes the form close with
        /// DialogResult.Abort.
        /// </summary>
        bool _abort;
        int _counter;
        /// <summary>
        /// Progress added per tick, multiplied by _counter; the worker replaces it with 8 or 50
        /// depending on which Init path runs.
        /// </summary>
        int _offset = 1;
        int _interval = 1000;

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        private void InitializeComponent()
        {
            this.progressWait = new System.Windows.Forms.ProgressBar();
            this.lblWait = new System.Windows.Forms.Label();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.pnlTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressWait
            // 
            this.progressWait.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressWait.Location = new System.Drawing.Point(0, 262);
            this.progressWait.Name = "progressWait";
            this.progressWait.Size = new System.Drawing.Size(238, 33);
            // 
            // lblWait
            // 
            this.lblWait.BackColor = System.Drawing.Color.Cornsilk;
            this.lblWait.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblWait.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.lblWait.Location = new System.Drawing.Point(0, 0);
            this.lblWait.Name = "lblWait";
            this.lblWait.Size = new System.Drawing.Size(238, 30);
            this.lblWait.Text = "   PLEASE WAIT...";
            this.lblWait.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.progressWait);
            this.pnlTop.Controls.Add(this.lblWait);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(238, 295);
            // 
            // FormLoadTranslations
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.LightGray;
            this.ClientSize = new System.Drawing.Size(238, 295);
            this.ControlBox = false;
            this.Controls.Add(this.pnlTop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLoadTranslations";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            this.pnlTop.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        public FormLoadTranslations()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();

            // Replaces the designer size with the screen dimensions that VMCConfig reports.
            ClientSize = new Size(VMCConfig.getScreenW(), VMCConfig.getScreenH());
            Utils.showMouse(false);

            progressWait.Minimum = 0;
            progressWait.Maximum = 100;
            progressWait.Value = 0;

            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = _interval;
            _timer.Tick += new EventHandler(TimerCallback);
            _timer.Enabled = true;


            // Loading runs off the UI thread so Tick events keep updating the bar; the lambda
            // ignores its argument.
            ThreadPool.QueueUserWorkItem(b => LoadTranslations(null));
            
        }

        private void LoadTranslations(object state)
        {
            bool result = false;
            try
            {

                // An empty string means no translations file was found; the main translations file
                // is preferred over the reset file.
                string messagesFilePath = string.Empty;
                if (File.Exists(Utils.TranslationsFileName))
                    messagesFilePath = Utils.TranslationsFileName;
                else if (File.Exists(Utils.ResetTranslationsFileName))
                    messagesFilePath = Utils.ResetTranslationsFileName;

                // This branch is also taken when only the currencies file exists, so Init can
                // receive an empty messages path.
                if (messagesFilePath != string.Empty || File.Exists(Utils.CurrenciesFileName))
                {
                    _offset = 8;

                    result = Translator.Instance.Init(messagesFilePath, Utils.CurrenciesFileName, Utils.LocalMsgFilePath, true);
                 }
                else
                {
                    _offset = 50;
                     // else, load messages from original file
                    result = Translator.Instance.Init(Utils.LocalMsgFilePath);
                }

                //load local xml
                if (System.IO.Directory.Exists(Utils.LocalMsgFilePath))
                {
                    // Only the first XML file returned is loaded as custom messages.
                    string[] files = Directory.GetFiles(Utils.LocalMsgFilePath, "*.xml");
                    if (files.Length > 0)
                    {
                        Utils.LocalXmlFileName = files[0];

                        var customMsgDictionary = Utils.LoadCalvivelMessagesXML(Utils.LocalXmlFileName);
                        if (customMsgDictionary != null && customMsgDictionary.Count > 0)
                        {
                            Translator.Instance.InitCustomMessages(customMsgDictionary);
                        }
                    }

                }
            }
            catch
            {
                // This also catches failures in the local XML step after Init has already
                // succeeded.
                _abort = true;
            }

            if (!result)
            {
                _abort = true;
            }

            // Set last, so the timer never sees completion before _abort has its final value.
            _loadCompleted = true;

        }
        private void TimerCallback(Object sender, EventArgs e)
        {
            if (_loadCompleted)
            {
                // The bar is filled on completion whether or not loading succeeded.
                progressWait.Value = progressWait.Maximum;
                _timer.Enabled = false;

                if (_abort)
                {
                    DialogResult = DialogResult.Abort;
                }
                else
                {
                    DialogResult = DialogResult.OK;
                }

                Utils.showMouse(true);
                Close();
            }
            else
            {
                _counter++;
                // After 100 ticks the bar stops moving, but the form keeps waiting for completion.
                if (_counter > progressWait.Maximum)
                {
                    return;
                }

                // With _offset 8, tick 12 shows 96 and tick 13 would give 104, so _offset becomes
                // 4 and that tick is skipped; tick 14 then shows 56.
                if (_counter * _offset > progressWait.Maximum)
                {
                    _offset = _offset / 2;
                    return;
                }

                progressWait.Value = _counter * _offset;
            }

        }
    }
}
