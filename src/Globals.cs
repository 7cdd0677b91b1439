/*
 * Process-wide static registry for the VMC data file, locale, status, communication, audit,
 * directories and GPU customization. It also has helpers that convert valve and mixer speeds to
 * byte codes and back. init must run first: it creates the shared objects in a fixed order and
 * returns an error code, and the getters then hand back the stored instances. A stack of open
 * forms, seeded with a sentinel entry, tells the debug window which form it currently sits over.
 * Debug text goes to that window only when the data file enables it, and reloadDataFile swaps in a
 * new data file only after a trial load succeeds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace galneTra
{
    public class Globals
    {

        /// <summary>
        /// Pairs a form with its screen ID on the form stack.
        /// </summary>
        struct sFormInStack{
            public Form form;
            public eFormID formID;
            public sFormInStack(Form theForm, eFormID aFormID){ form = theForm; formID = aFormID;}
        }

        public static Form40LuceX2 form40LuceX2 = null;
        public static galneTra.Prog.FormProg03Descaling formDescaling = null;
        public static StatoSelezioniSnack statoSelezioniSnack = new StatoSelezioniSnack();
        public static OSMemoryInformation osMemoryInformation = new OSMemoryInformation();
        /// <summary>
        /// Byte value of the character 'A' (65).
        /// </summary>
        public const byte PRIMA_SELEZIONE_SNACK = (byte)'A';
        /// <summary>
        /// Byte 3 of the board's X reply on success.
        /// </summary>
        public const byte SUCCESS = 1;
        /// <summary>
        /// Same value as ushort.MaxValue.
        /// </summary>
        public const int MAXUSHORTVALUE = 65535;
        /// <summary>
        /// Plain flag, set and cleared only by the TMON start and end methods.
        /// </summary>
        private static bool TMON_session_ongoing = false;
        /// <summary>
        /// Shared UTF-7 encoder instance.
        /// </summary>
        public static UTF7Encoding textEncoding = new UTF7Encoding();
        static Stopwatch timer = null;
        /// <summary>
        /// Created on first use with a sentinel entry (null form, eFormID.none) at the bottom.
        /// </summary>
        static Stack<sFormInStack> formStack = null;
        static Directories directories = null;
        static VMCdataFile vmcDataFile = null;
        static VMClocale vmcLocale = null;
        static VMCstatus vmcStatus = null;
        static VMCcom vmcCom = null;
        static VMCdataAudit vmcDataAudit = null;
        static GPUCustomization gpuCustomization = null;
        static FormDebugCOM formDebugCOM = null;
        /// <summary>
        /// Form that was on top of the stack when the debug window was last shown. A different top
        /// form causes the window to be cloned and shown again.
        /// </summary>
        static Form parentOfFormDebugCOM = null;

        /// <summary>
        /// Returns 0 on success. Each failing step overwrites the code, so only the last failure is
        /// reported: if the locale fails (3) and the audit fails (5), the result is 5. The
        /// communication step reports 6 and runs before the audit step, which reports 5.
        /// </summary>
        public static int init()
        {
            // The first call starts the stopwatch, so later times count from init.
            getTimeNowMSec();
            int retCode = 0;
            // Directories must exist first, since the customization load below uses its paths.
            getDirectories();   // Build a valid structure before anything else

            gpuCustomization = new GPUCustomization();
            gpuCustomization.load(Globals.getDirectories().parentRoot);

            try {
                vmcDataFile = new VMCdataFile();

                // A non-zero load result keeps the object but forces English and reports 1. An
                // exception thrown here reports 2.
                if(vmcDataFile.loadFirstDA2FromCalvivelDataFolder(VMCdataFile.eReadOption.full) != 0) {
                    vmcDataFile.VMCAdv.langCode = eLangCode.English;
                    retCode = 1;
                }
            }
            catch(Exception) {
                retCode = 2;
            }

            try {
                vmcLocale = new VMClocale();
            }
            catch(Exception) {
                retCode = 3;
            }

            try {
                vmcStatus = new VMCstatus();
            }
            catch(Exception) {
                retCode = 4;
            }

           
            try {
                vmcCom = new VMCcom();
            }
            catch(Exception) {
                retCode = 6;
            }

            try {
                vmcDataAudit = new VMCdataAudit();
            }
            catch(Exception) {
                retCode = 5;
            }

            // Exports selection and sales information from the loaded data as JS files.
            vmcDataFile.GenerateJsFileWithSelInfo();
            vmcDataFile.GenerateJsFileWithStatisticSales();

            // only from FW 3.10
            if(vmcDataFile.VMCGen.FileVersion < 2) {
                // Data files older than version 2, and CounterProgram machines, get flag 1. This
                // is the value Form01Start writes after a completed first install, so that flow is
                // not entered.
                vmcDataFile.VMCAdv.InstallationFlag = 1;
            }
            if(vmcDataFile.VMCGen.getVMCType() == eVMCType.CounterProgram) {
                vmcDataFile.VMCAdv.InstallationFlag = 1;
            }

            return retCode;
        }


        /// <summary>
        /// Milliseconds since the first call; the first call itself returns about 0.
        /// </summary>
        public static long getTimeNowMSec()
        {
            if(timer == null)
                timer = Stopwatch.StartNew();
            return timer.ElapsedMilliseconds;
        }

        /// <summary>
        /// Maps slow, normal and fast to 8, 11 and 15. Any other value falls back to 11.
        /// </summary>
        public static byte valveSpeedToInteger(eValveSpeed speed)
        {
            switch(speed) {

                case eValveSpeed.slow:
                    return VMCConfig.VALVE_SPEED_8;

                case eValveSpeed.normal:
                    return VMCConfig.VALVE_SPEED_11;

                case eValveSpeed.fast:
                    return VMCConfig.VALVE_SPEED_15;

            }

            return VMCConfig.VALVE_SPEED_11;
        }

        /// <summary>
        /// Inverse of valveSpeedToInteger. Bytes other than 8, 11 and 15 map to normal, so 10
        /// becomes normal, not slow.
        /// </summary>
        public static eValveSpeed valveIntegerSpeedToValveSpeed(byte speed)
        {
            switch(speed) {

                case VMCConfig.VALVE_SPEED_8:
                    return eValveSpeed.slow;

                case VMCConfig.VALVE_SPEED_11:
                    return eValveSpeed.normal;

                case VMCConfig.VALVE_SPEED_15:
                    return eValveSpeed.fast;

            }

            return eValveSpeed.normal;
        }

        /// <summary>
        /// Mixer codes are 6, 8 and 15. Any other speed gives 8.
        /// </summary>
        public static byte mixerSpeedToInteger(eMixerSpeed speed)
        {
            switch(speed) {

                case eMixerSpeed.slow:
                    return 6;

                case eMixerSpeed.normal:
                    return 8;

                case eMixerSpeed.fast:
                    return 15;

            }

            return 8;
        }

        /// <summary>
        /// Bytes other than 6, 8 and 15 map to normal, e.g. 7 becomes normal.
        /// </summary>
        public static eMixerSpeed mixerIntegerSpeedToMixerSpeed(byte speed)
        {
            switch(speed) {

                case 6:
                    return eMixerSpeed.slow;

                case 8:
                    return eMixerSpeed.normal;

                case 15:
                    return eMixerSpeed.fast;

            }

            return eMixerSpeed.normal;            
        }

        /// <summary>
        /// A TMON transaction may start in any VMC state except Programmazione.
        /// </summary>
        public static bool canStartTMONTransaction()
        {
            return (getVMCStatus().VMCstate != eVMCState.Programmazione) ? true : false;
        }

        public static void startTMONTransaction()
        {
            TMON_session_ongoing = true;
        }

        public static void endTMONTransaction()
        {
            TMON_session_ongoing = false;
        }

        public static bool isTMONTransactionStarted()
        {
            return TMON_session_ongoing;
        }

        /// <summary>
        /// Created on the first call and reused after that.
        /// </summary>
        public static Directories getDirectories(){
            if(directories == null){
                directories = new Directories();
            }
            return directories;
        }

        /// <summary>
        /// These getters return the instance stored by init, which is null before init or when that
        /// constructor threw.
        /// </summary>
        public static VMClocale getLocale()
        {
            return vmcLocale;
        }

        public static VMCdataFile getVMCDataFile()
        {
            return vmcDataFile;
        }

        public static VMCstatus getVMCStatus()
        {
            return vmcStatus;
        }

        public static VMCcom getVMCCom()
        {
            return vmcCom;
        }
        public static VMCdataAudit getVMCDataAudit()
        {
            return vmcDataAudit;
        }

        public static GPUCustomization getGPUCustomization()
        {
            return gpuCustomization;
        }

        /// <summary>
        /// The text is dropped unless debug output is enabled, and a call may create the debug
        /// window or move it.
        /// </summary>
        public static void DEBUGMSG(string text)
        {
            if(priv_spawn_DEBUGMSG_window()) {
                formDebugCOM.addText(text);
            }
        }

        public static void DEBUG_COMM_MSG(byte[] buffer, int offset, int nBytes)
        {
            if(priv_spawn_DEBUGMSG_window()) {
                formDebugCOM.add_COMM_Msg(buffer, offset, nBytes);
            }
        }

        public static void DEBUGMSG_UPDATE_LabelSnackSel()
        {
        }

        /// <summary>
        /// Deletes the whole audit folder recursively and then recreates the audit object. Returns
        /// true also when the folder did not exist, in which case nothing changes, and false when
        /// deleting or recreating throws.
        /// </summary>
        public static bool fullResetDataAuditFiles()
        {
            // Reset audit
            try
            {
                if (Directory.Exists(Globals.getDirectories().dataAuditDirectoryPath))
                {
                    Directory.Delete(Globals.getDirectories().dataAuditDirectoryPath, true);
                    vmcDataAudit = new VMCdataAudit();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the locale with a new instance. Unlike init, exceptions are not caught here.
        /// </summary>
        public static void reloadLocale()
        {
            vmcLocale = new galneTra.VMClocale();
        }

        /// <summary>
        /// Loads the current DA2 file into a scratch object first. Only when that returns 0 is a
        /// second object loaded from the same path and installed, so a file that fails to load
        /// never replaces the data in use.
        /// </summary>
        public static void reloadDataFile()
        {
            String daFile = getVMCDataFile().getCurrentDa2FilePathAndName();
            DEBUGMSG("Globals.reloadDataFile(full) => " + daFile);
            bool isOk = false;
            try
            {
                VMCdataFile localVMCDataFile = new VMCdataFile();
                if (localVMCDataFile.load(daFile, VMCdataFile.eReadOption.full) == 0)
                {
                    isOk = true;
                }
                else
                {
                    DEBUGMSG("Globals.reloadDataFile(full) => ERROR: " + localVMCDataFile.getLastLoadErrorCode());
                }
            }
            catch (Exception e)
            {
                DEBUGMSG("Globals.reloadDataFile(full) => ERROR: " + e.Message);
            }

            // If the trial load fails, the current in-memory data stays in place and is written
            // out with save().
            if (isOk)
            {
                vmcDataFile = new VMCdataFile();
                vmcDataFile.load(daFile, VMCdataFile.eReadOption.full);
                DEBUGMSG("Globals.reloadDataFile(full) => done");
            }else
            {
                // FALLBACK
                getVMCDataFile().save();
            }
        }

        /// <summary>
        /// Each stack method seeds the sentinel first, so a peek on a fresh stack never fails.
        /// </summary>
        public static void pushForm(Form form, eFormID screenID){ 
            priv_initCurrentFormID();
            formStack.Push(new sFormInStack(form, screenID)); 
        }

        /// <summary>
        /// Popping the sentinel empties the stack, after which Peek and Pop throw
        /// InvalidOperationException.
        /// </summary>
        public static eFormID popCurrentFormID() { 
            priv_initCurrentFormID();
            return formStack.Pop().formID; 
        }

        public static eFormID peekCurrentFormID(){
            priv_initCurrentFormID();
            return formStack.Peek().formID;
        }

        /// <summary>
        /// Returns null while only the sentinel is on the stack.
        /// </summary>
        public static Form peekCurrentForm()
        {
            priv_initCurrentFormID();
            return formStack.Peek().form;
        }

        /// <summary>
        /// Active only when DisplayDebug equals 0xC0. On first use it creates the window at screen
        /// width and screen height minus 20 and records the current top form. Later, if the top
        /// form has changed, it clones the window, hides the old one and shows the clone so that it
        /// appears above the new form.
        /// </summary>
        private static bool priv_spawn_DEBUGMSG_window()
        {
            if(getVMCDataFile() == null) {
                return false;
            }
            if(getVMCDataFile().VMCxxx.DisplayDebug != 0xC0) {
                return false;   // Nothing to do, no debug required
            }

            Form currForm = peekCurrentForm();

            if(formDebugCOM == null) {
                formDebugCOM = new FormDebugCOM();
                formDebugCOM.Width = VMCConfig.getScreenW();
                formDebugCOM.Height = VMCConfig.getScreenH() - 20;
                formDebugCOM.Show();
                formDebugCOM.BringToFront();
                parentOfFormDebugCOM = currForm;
                // Strange bahaviour: calling twice the above call fixes random behaviours on wheter or not the
                // form is displayed in foreground.
                // Maybe is needed to give the time to the services manager to finish initializing additional threads & component.
                // Do not use Form.Refresh() since directly repaint the current form, not overall all the screens managed by the servive manager.
                formDebugCOM.BringToFront();
                Utils.showMouse(true);
                return true;
            }

            if(parentOfFormDebugCOM == currForm) {
                return true;
            }

            // The previous instance is hidden, not disposed, and the clone takes its place.
            FormDebugCOM newFormDebugCOM = formDebugCOM.clone();
            formDebugCOM.Hide();
            formDebugCOM = newFormDebugCOM;

            parentOfFormDebugCOM = currForm;
            formDebugCOM.Show();
            formDebugCOM.BringToFront();
            Utils.showMouse(true);
            return true;
        }

        private static void priv_initCurrentFormID() { 
            if(formStack==null){
                formStack = new Stack<sFormInStack>();
                formStack.Push(new sFormInStack(null, eFormID.none));
            }
        }

        /// <summary>
        /// Result example ending: "Major: 5 Minor: 0" for OS version 5.0. The platform part is the
        /// PlatformID name given by the G format.
        /// </summary>
        public static string getRealOSVersionInfo()
        {
            OperatingSystem os = Environment.OSVersion;
            String s;
            s = string.Format("OS Info: ");
            s += string.Format("Platform: {0:G} - ", os.Platform);
            s += string.Format("Version: ");
            s += string.Format("Major: {0} ", os.Version.Major);
            s += string.Format("Minor: {0}", os.Version.Minor);
            return s;
        }

    }
}
