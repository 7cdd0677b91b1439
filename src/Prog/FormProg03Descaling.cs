/*
 * Shows a borderless, topmost progress dialog for a multi-step procedure: step number and count, a
 * translated progress message, the remaining time and up to two button prompts.
 * ReceiveBufferProcess reads each reply into fields and, when any of them changed, queues a redraw
 * in the nested TimerTask. The 250 ms timer started by Enable then carries out whichever request
 * is queued, whether redraw, debug text or close, on the UI thread. CloseDialog and DebugMessage
 * also only queue requests, so nothing on screen changes until Enable has created the timer.
 * KeyHandler watches key changes and sends the slot number of a matching button through getVMCCom.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace galneTra.Prog
{
    public class FormProg03Descaling : FormWithReturnCode
    {
        /// <summary>
        /// Holds the single pending screen request shared by the reply parser, the public calls and
        /// the timer tick.
        /// </summary>
        private TimerTask timerTask = new TimerTask();
        /// <summary>
        /// The value 255 (and 0xFFFF for the time) marks a field as not received or absent.
        /// DisplayPrepare hides or replaces the matching text when it sees it.
        /// </summary>
        private const byte stepInvalid = 255;
        private const byte messageIndexInvalid = 255;
        /// <summary>
        /// These are the key codes printed in the button bar and compared with the held key in
        /// KeyHandler.
        /// </summary>
        private const byte BUTTON_1 = 1;
        private const byte BUTTON_2 = 13;
        private const UInt16 timeInvalid = 0xFFFF;

        // componenti video
        private System.Windows.Forms.Timer myTimer;
        private byte stepCurrent = stepInvalid;      // 0..N, 0=nessuno step   
        private byte stepLimit = stepInvalid;        // 0..N, limite N fasi
        private byte messageIndex = messageIndexInvalid;    // massaggio per progress
        /// <summary>
        /// Parallel to buttonKey: slot i shows message buttonIndex[i] and is triggered by key
        /// buttonKey[i]. A slot holding 255 is off.
        /// </summary>
        private byte[] buttonIndex = { messageIndexInvalid, messageIndexInvalid };    // 2 bottoni, massaggio
        private byte[] buttonKey = { BUTTON_1, BUTTON_2 };        // 2 bottoni, tastiera associata, per interrupt
        /// <summary>
        /// Displayed as timeRemain / 60, a colon, then the remainder as two digits, so 125 becomes
        /// "2:05".
        /// </summary>
        private UInt16 timeRemain = timeInvalid;                // minuti rimimanenti

        /// <summary>
        /// Set by ReceiveBufferProcess only when the current reply changed a stored field.
        /// </summary>
        private bool refreshRequire = false;
        private string debugMessage = "";

        /// <summary>
        /// The last key code reported to KeyHandler (0 for none) and the moment it was first
        /// reported.
        /// </summary>
        byte keyActive = 0;
        DateTime DateTimeLastClick = DateTime.Now;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox TitleText;
        private System.Windows.Forms.TextBox TimeRemain;
        private System.Windows.Forms.TextBox ButtonBar;
        private System.Windows.Forms.Label Progress;

        public FormProg03Descaling()
        {
            InitializeComponent();

            // The designer sizes are replaced here so that each text row spans the screen width
            // less 60 pixels.
            int TextWidth = VMCConfig.getScreenW() - 60;
            ClientSize = new Size(VMCConfig.getScreenW(), VMCConfig.getScreenH());
            TitleText.Size = new Size(TextWidth, 29);
            Progress.Size = new Size(TextWidth, 90);
            TimeRemain.Size = new Size(TextWidth, 29);
            ButtonBar.Size = new Size(TextWidth, 29);

            TitleText.Text = "";
            Progress.Text = "";
            TimeRemain.Text = "";
            ButtonBar.Text = "";

            this.stepCurrent = this.stepLimit = stepInvalid;

            // A null timer means the dialog is disabled; Enable and Disable test this to decide
            // whether to act.
            myTimer = null;
        }

        /***********************************************************************************/
        /***********************************************************************************/
        public bool Enable()
        {
            // attiva/disattiva dialog
            bool retVal;

            // Creates the timer only once. A second call returns false and leaves the running
            // timer alone.
            if (myTimer == null)
            {
                myTimer = new System.Windows.Forms.Timer();
                myTimer.Interval = 250;
                myTimer.Tick += new System.EventHandler(myTimerTick);
                myTimer.Enabled = true;
                // Replaces any pending request with a redraw, so the first tick fills the screen
                // from the stored fields.
                timerTask.setWhat(TimerTask.eTask.updateForm);
                retVal = true;
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /***********************************************************************************/
        /***********************************************************************************/
        public bool Disable()
        {
            // attiva/disattiva dialog
            bool retVal;

            // Stops the timer and drops it. Queued requests stay unprocessed until a later Enable,
            // which replaces them with a redraw.
            if (myTimer != null)
            {
                myTimer.Enabled = false;
                myTimer = null;
                retVal = true;
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /***********************************************************************************/
        /***********************************************************************************/
        public bool CloseDialog()
        {
            bool retVal = true;

            // The form is not closed here. The next timer tick closes it, and the method always
            // returns true.
            timerTask.setWhat(TimerTask.eTask.EndProg);

            return retVal;
        }

        /***********************************************************************************/
        /***********************************************************************************/
        public void DebugMessage(string msg)
        {
            // setWhat replaces whatever request is pending, so this text wins over a close queued
            // before it.
            this.debugMessage = msg;
            timerTask.setWhat(TimerTask.eTask.debugMessage);
        }

        /***********************************************************************************/
        /***********************************************************************************/
        void DisplayPrepare()
        {
            string buttonBarStr = String.Empty;

            // A step of 0 means no step is running, so the title is blanked instead of showing "0
            // / N".
            if (stepCurrent == 0)
            {
                TitleText.Text = buttonBarStr;
            }
            else
            {
                TitleText.Text = $"{TRANSLATE(eMsgDescaling.DESCALING_TITLE)} {stepCurrent} / {stepLimit}";
            }

            // messaggio
            if (messageIndex == messageIndexInvalid)
            {
                Progress.Text = TRANSLATE(eMsgDescaling.DESCALING_PLEASEWAIT);
            }
            else
            {
                // The reply's message index is shifted by +2 into the enum; for example, index 1
                // selects the eMsgDescaling member whose value is 3.
                eMsgDescaling msgIdx = (eMsgDescaling)(messageIndex + 3 - 1);

                Progress.Text = TRANSLATE(msgIdx);
            }

            // tempo restante
            if (timeRemain == timeInvalid)
            {
                TimeRemain.Visible = false;
            }
            else
            {
                TimeRemain.Visible = true;
                TimeRemain.Text = $"{TRANSLATE(eMsgDescaling.DESCALING_TIME_REMAIN)} {timeRemain / 60}:{timeRemain % 60:00}";
            }

            // Each active slot appends "<press text> <key>: <label>". When a second entry follows,
            // the first is padded with spaces to 21 characters so the second starts at column 21.
            for (int i = 0; i < buttonIndex.Length; i++)
            {
                if (buttonIndex[i] != messageIndexInvalid)
                {
                    if (buttonBarStr.Length > 0) while (buttonBarStr.Length < 21) buttonBarStr += " ";

                    // Button message indices are shifted by +1; index 0 selects the
                    // eMsgDescalingBtn member whose value is 1.
                    eMsgDescalingBtn msgIdx = (eMsgDescalingBtn)(buttonIndex[i] + 1);

                    buttonBarStr += $"{TRANSLATE(eMsgDescalingBtn.DESCALING_BUTTON_PRESS)} {buttonKey[i]}: {TRANSLATE(msgIdx)}";
                }
            }

            // With both slots off, the bar shows the please-wait text rather than staying empty.
            if (buttonBarStr.Length == 0)
            {
                buttonBarStr = TRANSLATE(eMsgDescaling.DESCALING_PLEASEWAIT);
            }

            ButtonBar.Text = buttonBarStr;
        }

        /***********************************************************************************/
        /***********************************************************************************/
        public void ReceiveBufferProcess(byte[] buffer, int start)
        {
            // catturo solo le risposte
            int end = buffer.Length - 2;

            // Cleared first so that only differences found in this reply request a redraw.
            refreshRequire = false;

            // A reply is read only when its first five bytes lie before the last two bytes. Step,
            // step count and message index use one byte each, the time uses two, then come up to
            // two button bytes.
            if ((start + 4) < end)
            {
                // fase corrente
                if (stepCurrent != buffer[start])
                {
                    stepCurrent = buffer[start];
                    refreshRequire = true;
                }

                // numero fasi
                if (stepLimit != buffer[++start])
                {
                    stepLimit = buffer[start];
                    refreshRequire = true;
                }

                // indirizzo messaggio
                if (messageIndex != buffer[++start])
                {
                    messageIndex = buffer[start];
                    refreshRequire = true;
                }

                // timeRemain
                ++start;
                // The two time bytes are read high byte first; for example, 0x01 and 0x2C give
                // 300, which is shown as "5:00".
                UInt16 timeTmp = (UInt16)((buffer[start] << 8) + buffer[start + 1]);
                if (timeTmp != timeRemain)
                {
                    timeRemain = timeTmp;
                    refreshRequire = true;
                }
                start += 2;


                // indici messaggi bottoni
                if ((start + buttonIndex.Length) <= end)
                {
                    for (int i = 0; i < buttonIndex.Length; i++)
                    {
                        if (buffer[start] != buttonIndex[i])
                        {
                            refreshRequire = true;
                            buttonIndex[i] = buffer[start];
                        }

                        ++start;
                    }

                }
                else
                {
                    // nessun bottone, cancello
                    for (int i = 0; i < buttonIndex.Length; i++)
                    {
                        if (messageIndexInvalid != buttonIndex[i])
                        {
                            refreshRequire = true;
                            buttonIndex[i] = messageIndexInvalid;
                        }
                    }
                }
            }

            // A pending close or debug text is not overwritten; it is carried out first.
            if (refreshRequire == true && timerTask.what() != TimerTask.eTask.EndProg && timerTask.what() != TimerTask.eTask.debugMessage)
            {
                // A redraw is queued only here and in Enable, so replies that change nothing cost
                // no repaint.
                Globals.DEBUGMSG("UpdateForm");
                timerTask.setWhat(TimerTask.eTask.updateForm);
            }
        }

        /***********************************************************************************/
        /***********************************************************************************/
        void myTimerTick(object sender, EventArgs e)
        {
            // Every request for the screen goes through timerTask and runs here on the UI thread
            // every 250 ms. Only the last request set since the previous tick is carried out, but a
            // reply's redraw does not replace a pending close or debug text.
            switch (timerTask.what())
            {
                case TimerTask.eTask.EndProg:
                    {
                        // Clearing the held key keeps KeyHandler from acting on a key that was
                        // down as the dialog closes.
                        this.keyActive = 0;        // exit dialog
                        closeWithRetCode(eFormRetCode.NONE);

                        break;
                    }

                case TimerTask.eTask.updateForm:
                    {
                        DisplayPrepare();
                        this.Refresh();

                        // The request is cleared once it has been handled, so each redraw happens
                        // once per request and not on every tick.
                        timerTask.setWhat(TimerTask.eTask.None);
                        break;
                    }

                case TimerTask.eTask.debugMessage:
                    {
                        // The debug text overwrites the button bar with a "***" prefix and stays
                        // visible until the next redraw.
                        ButtonBar.Text = "***" + this.debugMessage;
                        this.Refresh();
                        debugMessage = "";

                        timerTask.setWhat(TimerTask.eTask.None);
                        break;
                    }

                case TimerTask.eTask.None:
                    break;

                // Any request value not listed above shows an error text and is then cleared.
                default:
                    // errore
                    ButtonBar.Text = "Errore";
                    this.Refresh();
                    timerTask.setWhat(TimerTask.eTask.None);
                    break;
            }
        }

        /***********************************************************************************/
        /***********************************************************************************/
        public void KeyHandler(byte Kpressed)
        {
            // gestisco tastiera
            if (keyActive != Kpressed)
            {
                // Se viene premuto per almeno 400 ms, fai l'azione.
                if (keyActive != 0)
                {
                    // An action fires only when the key changes away from one held for at least
                    // 400 ms, that is, on release or when switching keys. For example, key 13
                    // reported at t=0 and then 0 at t=500 ms checks slot 1.
                    if ((DateTime.Now - DateTimeLastClick).TotalMilliseconds >= 400)
                    {
                        // Try to find the corresponding action for the pressed key
                        // buttonKey sono i pulsanti associati, es 2 tasti 1 verde e 1 rosso.
                        byte buttonSlot = 0;
                        // Finds the first slot that is active and bound to the released key. Off
                        // slots are skipped even when the key matches.
                        while ((buttonSlot < buttonKey.Length) &&
                                (buttonIndex[buttonSlot] == messageIndexInvalid || buttonKey[buttonSlot] != keyActive))
                        {
                            ++buttonSlot;
                        }

                        if (buttonSlot < buttonKey.Length)
                        {
                            // Sends the slot number plus one, so 1 or 2, not the key code.
                            getVMCCom().DescalingCommandSet((byte)(buttonSlot + 1));
                        }
                    }
                }
                // Repeated reports of the same key never reach this point, so the hold time is
                // measured from the first report.
                keyActive = Kpressed;
                DateTimeLastClick = DateTime.Now;
            }
        }

        /***********************************************************************************/
        /***********************************************************************************/
        string TRANSLATE(eMsgDescaling i)
        {
            return Translator.Instance.Translate(i);
        }

        string TRANSLATE(eMsgDescalingBtn i)
        {
            return Translator.Instance.Translate(i);
        }

        /***********************************************************************************/
        /***********************************************************************************/
        VMCcom getVMCCom()
        {
            return Globals.getVMCCom();
        }

        private void FormProg03Descaling_Load(object sender, EventArgs e)
        {
            // Starts with no key held, so the first key reported after loading is timed from
            // scratch.
            this.keyActive = 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.TitleText = new System.Windows.Forms.TextBox();
            this.TimeRemain = new System.Windows.Forms.TextBox();
            this.ButtonBar = new System.Windows.Forms.TextBox();
            this.Progress = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // TitleText
            // 
            this.TitleText.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this.TitleText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TitleText.Enabled = false;
            this.TitleText.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.TitleText.ForeColor = System.Drawing.Color.Red;
            this.TitleText.Location = new System.Drawing.Point(33, 23);
            this.TitleText.Name = "TitleText";
            this.TitleText.ReadOnly = true;
            this.TitleText.Size = new System.Drawing.Size(300, 29);
            this.TitleText.TabIndex = 0;
            this.TitleText.TabStop = false;
            this.TitleText.Tag = "Descaling";
            this.TitleText.Text = "Descaling";
            // 
            // TimeRemain
            // 
            this.TimeRemain.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this.TimeRemain.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TimeRemain.Enabled = false;
            this.TimeRemain.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.TimeRemain.ForeColor = System.Drawing.SystemColors.GrayText;
            this.TimeRemain.Location = new System.Drawing.Point(33, 167);
            this.TimeRemain.Name = "TimeRemain";
            this.TimeRemain.Size = new System.Drawing.Size(300, 26);
            this.TimeRemain.TabIndex = 2;
            this.TimeRemain.TabStop = false;
            this.TimeRemain.Tag = "Descaling";
            this.TimeRemain.Text = "Descaling";
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this.ButtonBar.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ButtonBar.Enabled = false;
            this.ButtonBar.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.ButtonBar.ForeColor = System.Drawing.SystemColors.GrayText;
            this.ButtonBar.Location = new System.Drawing.Point(33, 216);
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.Size = new System.Drawing.Size(300, 29);
            this.ButtonBar.TabIndex = 3;
            this.ButtonBar.TabStop = false;
            this.ButtonBar.Tag = "Descaling";
            this.ButtonBar.Text = "Descaling";
            // 
            // Progress
            // 
            this.Progress.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.Progress.ForeColor = System.Drawing.SystemColors.GrayText;
            this.Progress.Location = new System.Drawing.Point(33, 71);
            this.Progress.Name = "Progress";
            this.Progress.Size = new System.Drawing.Size(243, 82);
            this.Progress.Text = "label1";
            // 
            // FormProg03Descaling
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(320, 240);
            this.ControlBox = false;
            this.Controls.Add(this.Progress);
            this.Controls.Add(this.ButtonBar);
            this.Controls.Add(this.TimeRemain);
            this.Controls.Add(this.TitleText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormProg03Descaling";
            this.Text = "FormProg03Descaling";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.FormProg03Descaling_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Variabili di stato per la gestione del temporizzatore.
        /// </summary>
        class TimerTask
        {
            private eTask whatToDo;
            private int counter;

            public TimerTask()
            {
                setWhat(eTask.None);
            }

            public void setWhat(eTask what)
            {
                this.whatToDo = what;
                // Each new request also resets the counter to 0.
                this.counter = 0;
            }

            public void incCounter()
            {
                ++this.counter;
            }

            public void zeroCounter()
            {
                this.counter = 0;
            }

            public eTask what()
            {
                return this.whatToDo;
            }

            public int getCounter()
            {
                return this.counter;
            }

            /// <summary>
            /// The tick dispatches on these values; a value outside them lands in the tick's
            /// default branch.
            /// </summary>
            public enum eTask
            {
                None = 0,
                updateForm = 1,

                debugMessage = 100,
                EndProg = 99,
            }
        }
    }
}
