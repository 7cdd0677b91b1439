/*
 * Startup status screen that drives the VMC's initial-parameter handshake and the first-install
 * and uninstall flows, then closes itself. The constructor sizes the labels, shows model, firmware
 * and COM port, and asks the shared VMCcom object for either a CPU reset or the initial
 * parameters. A 250 ms timer then polls VMCcom, VMCstatus and the data file. On each tick it
 * rebuilds the status text, moves the install or uninstall state forward by writing request flags
 * and InstallationFlag, and decides whether to keep polling. The form ends with FORCE_RESTART when
 * Prog is pressed while the USB folder exists, or with NONE once initialisation completes.
 */
using System;
using System.Windows.Forms;

namespace galneTra
{
    public partial class Form01Start : FormWithReturnCode
    {
        private Timer myTimer = null;
        private System.EventHandler myTimerEventHandler = null;
        /// <summary>
        /// Counts ticks since the last reset. Multiplied by the 250 ms interval it gives elapsed
        /// milliseconds for the uninstall waits, e.g. 16 ticks = 4000 ms.
        /// </summary>
        private int myTimerCounter = 0;
        /// <summary>
        /// Step of the uninstall sequence: 0 waits for the tank to empty, 1 waits for the uninstall
        /// to complete, and 2 is done. Any other value is reset to 0 on the next uninstall tick.
        /// </summary>
        byte UninstallPhase = 0;
        /// <summary>
        /// A non-zero value adds "&lt;Critical" to the status and keeps the closing condition
        /// false, so the form does not close by itself.
        /// </summary>
        int initErrorCode = 0;
        /// <summary>
        /// When true, the status line shows 2 as the request value, whatever VMCcom currently
        /// holds.
        /// </summary>
        bool requestInitialParamHasReached2 = false;

        public Form01Start(int initErrorCodeIN)
        {
            InitializeComponent();
            initErrorCode = initErrorCodeIN;

            // On a 480x272 panel the designer's 240x320 layout is resized, and the form is
            // stretched to the full screen.
            if(VMCConfig.isScreen_LCD43i()) {                 
                // 43"i
                labelVersion.Size = new System.Drawing.Size(320, 25);
                labelModel.Size = new System.Drawing.Size(320, 25);
                labelInitStatus.Size = new System.Drawing.Size(360, 130);
                pictureBoxCalvivel.Location = new System.Drawing.Point(8, 5);
                pictureBoxCalvivel.SizeMode = PictureBoxSizeMode.StretchImage;
                pictureBoxCalvivel.Size = new System.Drawing.Size(32, 264);
                this.ClientSize = new System.Drawing.Size(VMCConfig.getScreenW(), VMCConfig.getScreenH());
            }
            // Example result: "Model: LuceX2 PCAP [480 x 272]" on the small panel.
            labelModel.Text = "Model: " + VMCConfig.getModelName() + " [" + VMCConfig.getScreenW().ToString() + " x " + VMCConfig.getScreenH().ToString() + "]";

            this.BackColor = System.Drawing.Color.White;
            UninstallPhase = 0;
            labelVersion.Text = VersionInfo.getGPU_FW_Ver_AsString(getVMCStatus());
            // The COM port is appended only when the data file stores a non-zero port number.
            if(getVMCDataFile().VMCxxx.ComPortNumber != 0) {
                labelVersion.Text = labelVersion.Text + " - COM:" + getVMCDataFile().VMCxxx.ComPortNumber;
            }
            getVMCStatus().InitDefaultSugar();
            labelInitStatus.Text = "";
            
            // Paints the labels at once, before the timer starts polling.
            this.Refresh();
            // When the VMC already reports ready, a CPU reset is requested; otherwise the initial
            // parameters are requested. Either way the tick handler then follows
            // RequestInitialParameter as it advances.
            if(getVMCStatus().isVMCReady() || (getVMCStatus().isVMCReady() && getVMCDataFile().VMCAdv.InstallationFlag != 1)) {
                getVMCCom().RequestCPUreset = 1;
            }
            else {
                getVMCCom().RequestInitialParameter = 1;
            }

            // The timer is created disabled and switched on only after its handler is stored and
            // attached. The stored handler lets the USB-restart path detach it later.
            myTimer = new Timer();
            myTimer.Enabled = false;
            myTimer.Interval = 250;
            myTimerEventHandler = new EventHandler(myTimerTick);
            myTimer.Tick += myTimerEventHandler;
            myTimer.Enabled = true;
        }

        /// <summary>
        /// Runs every 250 ms on the UI thread. Each call assigns the status label afresh before
        /// appending to it, so text from earlier ticks never piles up.
        /// </summary>
        private void myTimerTick(Object sender, EventArgs e)
        {
            myTimerCounter++;
            byte initStatusByte1 = getVMCCom().RequestInitialParameter;
            if(requestInitialParamHasReached2) {
                initStatusByte1 = (byte)2;
            }
            // The four fields are the request value, the VMC state, the installation flag and the
            // init error code, in that order.
            labelInitStatus.Text = string.Format("Init:{0},{1},{2},{3}", initStatusByte1, getVMCStatus().VMCstate, getVMCDataFile().VMCAdv.InstallationFlag, initErrorCode);
            if(getVMCStatus().VMCstate == eVMCState.Errore) {
                labelInitStatus.Text = labelInitStatus.Text + " -OFF=" + getVMCStatus().VMCerrorCodeString;
            }
            if(initErrorCode != 0) {
                labelInitStatus.Text = labelInitStatus.Text + "<Critical";
            }
            // Whenever the request value drops back to 0 outside an uninstall (flag 2), the
            // initial-parameter request is issued again. This turns the zero written after a first
            // install or a Prog press into a new request on the next tick.
            if((getVMCCom().RequestInitialParameter == 0) && getVMCDataFile().VMCAdv.InstallationFlag != 2) {
                getVMCCom().RequestInitialParameter = 1;
            }
            // From value 2 onward the date and the module versions are shown. The combined
            // CPUVersionModules string wins over the separate per-module fields, and empty module
            // fields are left out.
            if(getVMCCom().RequestInitialParameter >= 2) {
                labelInitStatus.Text = labelInitStatus.Text + string.Format("\nNow: {0:dd/MM/yyyy HH:mm}\n", DateTime.Now);
                if(getVMCStatus().CPUVersionModules != "") {
                    labelInitStatus.Text = labelInitStatus.Text + getVMCStatus().CPUVersionModules;
                }
                else {
                    if(getVMCStatus().VersionModuleCPU != "") {
                        labelInitStatus.Text = labelInitStatus.Text + "CPU:" + getVMCStatus().VersionModuleCPU + "  ";
                    }
                    if(getVMCStatus().VersionModulePow != "") {
                        labelInitStatus.Text = labelInitStatus.Text + "Pow:" + getVMCStatus().VersionModulePow + "  ";
                    }
                    if(getVMCStatus().VersionModuleEsp != "") {
                        labelInitStatus.Text = labelInitStatus.Text + "Esp:" + getVMCStatus().VersionModuleEsp + "  ";
                    }
                    if(getVMCStatus().VersionModuleIce != "") {
                        labelInitStatus.Text = labelInitStatus.Text + "Ice:" + getVMCStatus().VersionModuleIce + "  ";
                    }
                }

                labelInitStatus.Text = labelInitStatus.Text + " PCapVer:" + getVMCCom().PCAP_BoardMajorVersion + "." + getVMCCom().PCAP_BoardMinorVersion + " k=" + getVMCCom().PCAP_num_pads;
            }
            // Value 6 is shown as a wait step, together with the total selection display name.
            if(getVMCCom().RequestInitialParameter == 6) {
                labelInitStatus.Text = labelInitStatus.Text + "\nPlease wait... " + getVMCCom().GetTotSelDisplayName();
            }
            // The uninstall flow runs while the flag is 2 or the VMC reports UninstallOK.
            if(getVMCDataFile().VMCAdv.InstallationFlag == 2 || getVMCStatus().VMCstate == eVMCState.UninstallOK) {
                labelInitStatus.Text = labelInitStatus.Text + "\n*** Uninstall ***";

                switch(UninstallPhase) {
                    case 0:
                        labelInitStatus.Text = labelInitStatus.Text + "\nPlease open valve to empty the tank and wait...";
                        // Needs at least 4000 ms since the last counter reset (16 ticks) and the
                        // UninstallOK state. Then the CPU is reset if it is ready, the counter
                        // restarts and the parameters are requested again before phase 1.
                        if((myTimerCounter * myTimer.Interval) >= 4000 && getVMCStatus().VMCstate == eVMCState.UninstallOK) {
                            labelInitStatus.Text = labelInitStatus.Text + "OK";
                            if(getVMCStatus().isVMCReady()) {
                                getVMCCom().RequestCPUreset = 1;
                            }
                            myTimerCounter = 0;
                            getVMCCom().RequestInitialParameter = 1;
                            UninstallPhase++;
                        }
                        break;
                    case 1:
                        // The exact comparison fires only on the tick where the counter is 20
                        // (5000 ms). If the counter is already past 20, for example after a click,
                        // this re-request never happens.
                        if(((myTimerCounter * myTimer.Interval) == 5000) && getVMCCom().RequestInitialParameter < 2) {
                            getVMCCom().RequestInitialParameter = 1;
                        }
                        labelInitStatus.Text = labelInitStatus.Text + "\nWaiting for the uninstall to complete...";
                        if(getVMCStatus().VMCstate == eVMCState.UninstallOK) {
                            labelInitStatus.Text = labelInitStatus.Text + "OK.\nRestart VMC";
                            UninstallPhase++;
                            // Flag 0 is saved to the file, but 2 is put back in memory. This
                            // screen therefore keeps showing the uninstall, while the saved file
                            // holds 0, the value that shows the first-install prompt.
                            getVMCDataFile().VMCAdv.InstallationFlag = 0;
                            getVMCDataFile().save();
                            getVMCDataFile().VMCAdv.InstallationFlag = 2;
                        }
                        break;
                    case 2:
                        // Final phase: nothing changes any more and the timer keeps running, so
                        // the user must power off.
                        labelInitStatus.Text = labelInitStatus.Text + "\nUninstall OK. Please close the valve. At the next power-on the first installation will start. Please turn off both CPU and GPU";
                        break;
                    default:
                        labelInitStatus.Text = labelInitStatus.Text + "ZZZ";
                        UninstallPhase = 0;
                        break;
                }
            }
            // After a successful first install, flag 1 is saved and the request is zeroed. The
            // re-issue check near the top of the tick then requests the parameters again on the
            // next tick.
            if((getVMCDataFile().VMCAdv.InstallationFlag == 0) && getVMCStatus().VMCstate == eVMCState.FirstInstallOK) {
                getVMCDataFile().VMCAdv.InstallationFlag = 1;
                getVMCDataFile().save();
                myTimerCounter = 0;
                getVMCCom().RequestInitialParameter = 0;
            }
            if(getVMCDataFile().VMCAdv.InstallationFlag == 0) {
                labelInitStatus.Text = labelInitStatus.Text + "\n" + TRANSLATE(eMsgSta.FirstInstall);
                labelInitStatus.Text = labelInitStatus.Text + "\nPress Prog to quit";
                // Prog leaves the first install: flag 1 is set in memory only (it is not saved
                // here), the CPU is reset and the request is zeroed so that it is issued again.
                if(getVMCStatus().Kpressed == VMCstatus.KpressedValProg) {
                    getVMCDataFile().VMCAdv.InstallationFlag = 1;
                    myTimerCounter = 0;
                    getVMCCom().RequestCPUreset = 1;
                    getVMCCom().RequestInitialParameter = 0;
                }
            }
            if(getVMCStatus().VMCstate == eVMCState.FirstInstallOK) {
                labelInitStatus.Text = labelInitStatus.Text + "\nFirst install OK. Restart VMC";
            }

            // Allow to exit the InstallationFlag=1 (first step)

            if((getVMCDataFile().VMCAdv.InstallationFlag == 1) && System.IO.Directory.Exists(Form00Boot.FolderPenDrive)) {
                labelInitStatus.Text = labelInitStatus.Text + "\nPress Prog to check for USB updates";
                // The timer is stopped and its handler removed before closing, so no further tick
                // runs against the closing form.
                if(getVMCStatus().Kpressed == VMCstatus.KpressedValProg) {
                    labelInitStatus.Text = "Restarting...";
                    this.Refresh();
                    myTimer.Enabled = false;
                    myTimer.Tick -= myTimerEventHandler;
                    // Let the Form00Boot detects the USB disk and updates the fw
                    this.closeWithRetCode(eFormRetCode.FORCE_RESTART);
                    return;
                }
            }

            // The form stays open while the request is below 7, the flag is not 1, an init error
            // is set, or the first install has just completed. Only when none of these holds does
            // the timer stop and the form close with NONE.
            if((getVMCCom().RequestInitialParameter < 7) ||
                (getVMCDataFile().VMCAdv.InstallationFlag != 1) ||
                (initErrorCode != 0) ||
                (getVMCStatus().VMCstate == eVMCState.FirstInstallOK)) {
                myTimer.Enabled = true;
            }
            else {
                myTimer.Enabled = false;
                this.closeWithRetCode(eFormRetCode.NONE);
            }
        }

        private void Form01Start_Click(object sender, EventArgs e)
        {
            // Sets the counter to 24 ticks; the next tick raises it to 25 (6250 ms). This already
            // meets the 4000 ms wait of uninstall phase 0 and skips the 5000 ms re-request of
            // phase 1.
            myTimerCounter = 24;
        }

        /// <summary>
        /// Looks up the message in the locale currently held by Globals.
        /// </summary>
        private string TRANSLATE(eMsgSta i)
        {
            return Globals.getLocale().msg(i);
        }

        /// <summary>
        /// These accessors read Globals on every call, so a data file replaced by reloadDataFile is
        /// used from the next tick on.
        /// </summary>
        VMCdataFile getVMCDataFile()
        {
            return Globals.getVMCDataFile();
        }
        VMCstatus getVMCStatus()
        {
            return Globals.getVMCStatus();
        }
        VMCcom getVMCCom()
        {
            return Globals.getVMCCom();
        }
    }
}
