/*
 * Holds the programming form's helpers for the vending machine page, where selections, prices and
 * machine tests are edited. Value-changed handlers write edits straight into the shared machine
 * data file, indexed by the selected selection's 1-based number. A please-wait panel disables the
 * form and enforces a minimum display time. TimerTask queues a pending job with a tick counter for
 * periodic processing. FullMachineTestStatus tracks one beverage test by polling the machine
 * state. Thin wrappers route data and string lookups to the global accessors.
 */
using System.Windows.Forms;

namespace galneTra.Prog
{
    public partial class FormProg01 : FormWithReturnCode
    {
        /// <summary>
        /// Holds one pending job and a counter of how many times it has been serviced; choosing a
        /// new job always restarts the counter at zero.
        /// </summary>
        private class TimerTask
        {

            public TimerTask()
            {
                setWhat(eTask.None);
            }
            /// <summary>
            /// Members after DateTime take consecutive values, so FreeVend is 2 and
            /// GrinderCalibrationIntegrated is 19. Inserting a member in the middle renumbers every
            /// later one; EndProg and debugMessage keep their fixed values.
            /// </summary>
            public enum eTask
            {
                None = 0,
                DateTime = 1,
                FreeVend,
                DeviceTest,
                Washing,
                VMCTouch_Calib,
                Printer_Test,
                Printer_DataAudit,
                Printer_ErrorLog,
                Printer_Barcode,
                FullMachineTest,
                LavaggioSanitario,
                XtraMenuProgramming,
                GrinderCalibration,
                Varigrind_SetRotation,
                ModemTest,
                fetchMDBTubeStatus,
                DescalingActivation,
                SelectioWarmupActivation,    // NEW 06.03.2016  
                GrinderCalibrationIntegrated,
                EndProg = 99,
                debugMessage = 100
            };
            private eTask whatToDo;
            public void setWhat(eTask what)
            {
                whatToDo = what;
                counter = 0;
            }
            private int counter;
            public void incCounter()
            {
                counter++;
            }
            public void zeroCounter()
            {
                counter = 0;
            }
            public eTask what()
            {
                return whatToDo;
            }
            public int getCounter()
            {
                return counter;
            }
        };
        /// <summary>
        /// For active and menu selections, values 1 to 64 are not allowed. Stepping up from 0 to 1
        /// jumps to 65, and any other value below 65 collapses to 0. Setting Value here raises this
        /// handler again, and that call stores the corrected value; the early return stops the
        /// stale 1 from being written. The decimal-to-byte cast throws if the control allows values
        /// above 255.
        /// </summary>
        private void numericSpare2_ValueChanged(object sender, System.EventArgs e)
        {
            eVMCSelectionType sType = (eVMCSelectionType)(int)myProgEl[GetIndexSelected()].ComboValues[paramCombo.SelectedIndex];
            if (sType == eVMCSelectionType.active || sType == eVMCSelectionType.menu)
            {
                if (numericSpare2.Value == 1)
                {
                    numericSpare2.Value = 65;
                    return;
                }
                if (numericSpare2.Value < 65)
                {
                    numericSpare2.Value = 0;
                }
            }
            int VMCselID = myProgEl[GetIndexSelected()].SelNum;
            // SelNum is 1-based, so selection 1 lives at index 0.
            getVMCDataFile().VMCSelections[VMCselID - 1].SelSpare2 = (byte)numericSpare2.Value;
        }
        private void numericPrezzoSpare2_ValueChanged(object sender, System.EventArgs e)
        {
            int VMCselID = myProgEl[GetIndexSelected()].SelNum;
            // The spare price is stored in slot 5 of the selection's price array.
            getVMCDataFile().VMCSelections[VMCselID - 1].Prices[5] = (ushort)numericPrezzoSpare2.Value;
        }

        /// <summary>
        /// The spare panel is shown only for active and menu selections, with labels that match the
        /// selection type. All other types hide it.
        /// </summary>
        private void priv_onSelectionTypeChanged()
        {
            eVMCSelectionType sType = (eVMCSelectionType)(int)myProgEl[GetIndexSelected()].ComboValues[paramCombo.SelectedIndex];

            switch (sType)
            {
                // SPECIAL PARAMS BASED ON SELECTION TYPE 
                case eVMCSelectionType.active:
                    panelSpareUnoEDue.Visible = true;
                    labelNumericSpare1.Text = "Snack 1";
                    labelNumericSpare2.Text = "Snack 2";
                    break;

                case eVMCSelectionType.menu:
                    panelSpareUnoEDue.Visible = true;
                    labelNumericSpare1.Text = "Selezione num";
                    labelNumericSpare2.Text = "Snack";
                    break;

                default:
                    panelSpareUnoEDue.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// The form is disabled while the panel is shown. For example, a call with 3 at 10000 ms
        /// sets the earliest hide time to 13000 ms. DoEvents lets the panel paint before the caller
        /// starts blocking work.
        /// </summary>
        private void showPleaseWait(int min_time_sec_to_let_this_win_visible)
        {
            Enabled = false;
            plswait_timeToHide = Globals.getTimeNowMSec() + min_time_sec_to_let_this_win_visible * 1000;
            panelPlsWait.Show();
            panelPlsWait.BringToFront();
            Application.DoEvents();
        }
        /// <summary>
        /// Uses a minimum time of 0, so the panel can be hidden as soon as the work ends.
        /// </summary>
        private void showPleaseWait(eMsgProg msg)
        {
            labelPlsWait.Text = TRANSLATE(msg);
            showPleaseWait(0);
        }
        /// <summary>
        /// Keeps pumping messages every 80 ms until the minimum display time has passed, so the
        /// window stays responsive instead of freezing while it waits.
        /// </summary>
        private void hidePleaseWait()
        {
            while (Globals.getTimeNowMSec() < plswait_timeToHide)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(80);
            }
            hidePleaseWaitNow();
        }
        private void hidePleaseWaitNow()
        {
            panelPlsWait.Hide();
            this.Enabled = true;
            Focus();
            Application.DoEvents();
        }
        private void priv_numericUpDown_addValue(NumericUpDown obj, decimal d)
        {
            priv_numericUpDown_setValue(obj, obj.Value + d);
        }
        /// <summary>
        /// The NumericUpDown Value setter throws when the new value is outside Minimum..Maximum, so
        /// out-of-range values are clamped instead. For example, with a maximum of 10, adding 5 to
        /// 8 gives 13, which is stored as 10.
        /// </summary>
        private void priv_numericUpDown_setValue(NumericUpDown obj, decimal d)
        {
            try
            {
                obj.Value = d;
            }
            catch (System.Exception)
            {
                if (d > obj.Maximum)
                    obj.Value = obj.Maximum;
                else
                    obj.Value = obj.Minimum;
            }
        }

        /// <summary>
        /// Both branches put the panel 5 pixels above the form's bottom edge. Without a margin it
        /// lines up with the tree view's left edge; otherwise it sits 5 pixels past the margin.
        /// </summary>
        private void priv_movePanelToBottomPage(Panel panel)
        {
            if (Margin_Left == 0)
            {
                panel.Top = Height - 5 - panel.Height;
                panel.Left = treeViewProg.Left;
            }
            else
            {
                panel.Top = Height - 5 - panel.Height;
                panel.Left = Margin_Left + 5;
            }
        }
        private string TRANSLATE_SELECTION(int i)
        {
            return Globals.getLocale().GetMsgSel(i);
        }



        #region "SHORTCUTS FOR DATA"


        private VMCdataFile getVMCDataFile()
        {
            return Globals.getVMCDataFile();
        }

        private VMCdataAudit getVMCDataAudit()
        {
            return Globals.getVMCDataAudit();
        }

        private VMCstatus getVMCStatus()
        {
            return Globals.getVMCStatus();
        }
        private VMCcom getVMCCom()
        {
            return Globals.getVMCCom();
        }


        #endregion

        #region "SHORTCUTS FOR STRING TRANSLATIONS"



        private string TRANSLATE(eMsgProg i)
        {
            return Globals.getLocale().msg(i);
        }
        private string TRANSLATE(eMsgProg i, object p1)
        {
            return Globals.getLocale().msg(i, p1);
        }
        private string TRANSLATE(eMsgProg i, object p1, object p2)
        {
            return Globals.getLocale().msg(i, p1, p2);
        }
        private string TRANSLATE(eMsgProg i, object p1, object p2, object p3)
        {
            return Globals.getLocale().msg(i, p1, p2, p3);
        }
        private string TRANSLATE(eMsgProg i, object p1, object p2, object p3, object p4)
        {
            return Globals.getLocale().msg(i, p1, p2, p3, p4);
        }
        private string TRANSLATE(eMsgProg i, object p1, object p2, object p3, object p4, object p5)
        {
            return Globals.getLocale().msg(i, p1, p2, p3, p4, p5);
        }
        private string TRANSLATE(eMsgUsr i)
        {
            return Globals.getLocale().msg(i);
        }
        private string TRANSLATE(eMsgUsr i, object p1)
        {
            return Globals.getLocale().msg(i, p1);
        }
        private string TRANSLATE(eMsgAudit i)
        {
            return Globals.getLocale().msg(i);
        }

        #endregion

        #region "DESCALING"
        /// <summary>
        /// Only queues the descaling job and resets its counter; nothing is started in this method.
        /// </summary>
        public void DescalingStartDialog()
        {
            timerTask.setWhat(TimerTask.eTask.DescalingActivation);
        }

        #endregion

        #region "FULL MACHINE TEST STATUS"
        /// <summary>
        /// Drives one beverage test in two phases: waiting for the machine to enter beverage
        /// preparation, then waiting for it to leave. Call begin once, then test_start for each
        /// test, then test_update repeatedly until it returns a nonzero value.
        /// </summary>
        class FullMachineTestStatus
        {
            public int status;
            public byte sugarRelease_old;
            public byte curMixerInTest;

            public int retcode;
            public long user_spare1;

            private string msgInit, msgInProgress, msgFinished;
            private bool bCallEndSelectionAtEnd;
            private bool bBevandaInPreparazione;
            private System.DateTime timeStarted;
            private double timeoutInSec;

            /// <summary>
            /// Resets the step status and mixer data, and clears the messages before any test is
            /// started.
            /// </summary>
            public void begin(int startingStatus)
            {
                this.status = startingStatus;
                this.sugarRelease_old = 0;
                this.curMixerInTest = 0;
                this.msgInit = "";
                this.msgInProgress = "";
                this.msgFinished = "";
            }
            /// <summary>
            /// Records the start time and the timeout in seconds, and clears retcode so the test
            /// counts as running. If a selection name is given, it is appended in parentheses to
            /// all three messages.
            /// </summary>
            public void test_start(double timeoutInSecIN, bool bCallEndSelectionAtEndIN, System.Windows.Forms.Label labelMsg, string msgInitIN, string msgInProgressIN, string msgFinishedIN, string msgSelectionNameIN)
            {

                this.retcode = 0;
                this.timeStarted = System.DateTime.Now;
                this.bBevandaInPreparazione = false;
                this.bCallEndSelectionAtEnd = bCallEndSelectionAtEndIN;
                this.timeoutInSec = timeoutInSecIN;
                this.msgInit = msgInitIN;
                this.msgInProgress = msgInProgressIN;
                this.msgFinished = msgFinishedIN;
                if (msgSelectionNameIN != "")
                {
                    this.msgInit += " (" + msgSelectionNameIN + ")";
                    this.msgInProgress += " (" + msgSelectionNameIN + ")";
                    this.msgFinished += " (" + msgSelectionNameIN + ")";
                }

                labelMsg.Text = this.msgInit;
            }
            // retcode>0 = OK , 0 = il collaudo sta andando, retcode<0 = fallito
            public int test_update(System.Windows.Forms.Label labelMsg)
            {
                if (this.retcode != 0)   // 06.11.2015 (dopo una serie di -1 , rimanevano appesi per sempre sull'errore!).
                {
                    if (this.timeoutInSec == 0)
                        return this.retcode;    // il collaudo è concluso.
                    if (Globals.getTimeNowMSec() >= this.timeoutInSec)                    // aspetto poi restituisco il risultato finale
                    {
                        this.timeoutInSec = 0;  // sentinella: come prima ma serve ad eseguire questo codice per una sola volta.
                        if (this.retcode == 1) this.status++; // il test è andato bene.
                        return this.retcode;   // il collaudo is completed.
                    }
                    else return 0;
                }

                if (!this.bBevandaInPreparazione)
                {
                    if (Globals.getVMCStatus().VMCstate == eVMCState.PreparazioneBevanda)
                    {
                        labelMsg.Text = this.msgInProgress;
                        this.bBevandaInPreparazione = true;
                    }
                    else
                    {
                        // The timeout applies only before preparation begins; once the machine is
                        // preparing, there is no limit on how long it may take. A timeout of 0
                        // fails at once unless preparation has already started.
                        if (secondsFromStart() > this.timeoutInSec)
                        {
                            labelMsg.Text = "Timeout";
                            this.status = 99;
                            if (this.bCallEndSelectionAtEnd) Globals.getVMCStatus().EndSelection(false);
                            this.retcode = -1;
                            this.timeoutInSec = Globals.getTimeNowMSec() + 2000;
                            return 0;
                        }
                    }
                }
                else
                {
                    if (Globals.getVMCStatus().VMCstate != eVMCState.PreparazioneBevanda)
                    {
                        labelMsg.Text = this.msgFinished;
                        if (this.bCallEndSelectionAtEnd) Globals.getVMCStatus().EndSelection(false);
                        this.retcode = 1;
                        this.timeoutInSec = Globals.getTimeNowMSec() + 2000;
                        return 0;
                    }
                }
                return 0;
            }
            private double secondsFromStart()
            {
                return System.DateTime.Now.Subtract(this.timeStarted).TotalSeconds;
            }
        };
        #endregion


        private const decimal FATTORE_CONVP_TEMPO_CALIBRAZIONE_MACININO_SEC = 10.0m;        // 20.05.2014
        private const decimal FATTORE_CONV_TEMPO_CALIBRAZIONE_VALVE_HOT_SEC = 10.0m;        // 2014-12-12

    }
}
