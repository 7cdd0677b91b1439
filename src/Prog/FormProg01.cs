/*
 * Declares the constants, controls and fields of a Windows Forms programming form and its Dispose
 * override. A native keyboard-event call, virtual-key codes and a separate set of numeric key
 * codes cover key handling. Tag-index constants and fields split tree-node tags into ranges.
 * Dispose frees the components container before the base form is disposed.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;


//--------------------------------------------------------------------
namespace galneTra.Prog
{
    //===========================================================
    public partial class FormProg01 : FormWithReturnCode
    {
        /// <summary>
        /// Imported from coredll.dll, the Windows CE core library; SetLastError = true lets
        /// Marshal.GetLastWin32Error read the native error code after a call.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        static extern void keybd_event(byte bVk, byte bScan, int dwFlags,int dwExtraInfo);

        // campione di normalizzazione durante la calibrazione di EVChot
        private const Byte TEMPERATURA_DA_USARE_DURANTE_CALIBRAZIONE_EVHot = 90;   // 90° celsius

        /// <summary>
        /// A fixed count of 50 that code can use as an upper bound.
        /// </summary>
        private const int NUM_EVENTS_TO_DISPLAY = 50;

        private const String INDENTAZIONE_2 = "  ";
        /// <summary>
        /// ProgElNum and TAGINDEX_NODE_SELNAME share the value 3000.
        /// </summary>
        private const Int32 ProgElNum = 3000;
        /// <summary>
        /// The selection range runs from 3000 to 3500 and the audit range from 4000 to 4500, so the
        /// two 500-wide bands never overlap and a tag falls in at most one of them.
        /// </summary>
        private const int TAGINDEX_NODE_SELNAME = 3000;
        private const int TAGINDEX_NODE_SELNAME_MAX = 3500;

        private const int TAGINDEX_NODE_AUDITFIELD = 4000;
        private const int TAGINDEX_NODE_AUDITFIELD_MAX = 4500;


        //................................................................
        public const Byte PROG_MENU_FULL = 0;
        /// <summary>
        /// Public, so code outside the class can pass either menu variant, 0 or 1.
        /// </summary>
        public const Byte PROG_MENU_SHORT = 1;

        //................................................................
        private const byte VK_PRIOR = 0x21;     // PAG SU
        /// <summary>
        /// These are the standard Windows virtual-key codes, and they fit the byte bVk argument of
        /// keybd_event.
        /// </summary>
        private const byte VK_NEXT = 0x22;      // PAG GIU'
        private const byte VK_LEFT = 0x25;      // freccia sinistra
        private const byte VK_UP = 0x26;        // freccia su
        private const byte VK_RIGHT = 0x27;     // freccia destra
        private const byte VK_DOWN = 0x28;      // freccia giu'

        //................................................................
        private const byte PCAP_KEY_DOWN = 1;
        /// <summary>
        /// This numbering does not follow the standard virtual-key codes, and the directions are
        /// not in order: down 1, right 2, left 3, up 6, with plus 4 and minus 5 between them.
        /// </summary>
        private const byte PCAP_KEY_UP = 6;
        private const byte PCAP_KEY_LEFT = 3;
        private const byte PCAP_KEY_RIGHT = 2;
        private const byte PCAP_KEY_PLUS = 4;
        private const byte PCAP_KEY_MINUS = 5;

        private const byte PCAP_KEY_7 = 7;
        private const byte PCAP_KEY_8 = 8;

        /// <summary>
        /// Codes 9 to 20 come in pairs: each PLUS name takes an odd value and its MINUS partner the
        /// next even value.
        /// </summary>
        private const byte PCAP_KEY_PLUS10 = 9;
        private const byte PCAP_KEY_MINUS10 = 10;
        private const byte PCAP_KEY_PLUS100 = 11;
        private const byte PCAP_KEY_MINUS100 = 12;
        private const byte PCAP_KEY_PLUS1000 = 13;
        private const byte PCAP_KEY_MINUS1000 = 14;

        private const byte PCAP_KEY_PLUS10000 = 15;
        private const byte PCAP_KEY_MINUS10000 = 16;
        private const byte PCAP_KEY_PLUS100000 = 17;
        private const byte PCAP_KEY_MINUS100000 = 18;

        private const byte PCAP_KEY_PLUS1000000 = 19;
        private const byte PCAP_KEY_MINUS1000000 = 20;

        //................................................................
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The form owns these controls, and the Windows Forms control tree disposes them with the
        /// form.
        /// </summary>
        private System.Windows.Forms.Label labelParamDesc;
        private System.Windows.Forms.ComboBox paramCombo;
        private System.Windows.Forms.Label labelProgTree;
        private System.Windows.Forms.TreeView treeViewProg;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button paramButton;
        /// <summary>
        /// Unlike the other controls this one is public, so code outside the form can read or set
        /// it directly.
        /// </summary>
        public System.Windows.Forms.NumericUpDown paramNumeric;
        private System.Windows.Forms.TextBox paramString;
        private System.Windows.Forms.Label labelUnitaMisura;
        private System.Windows.Forms.Label labelParamNumAsDecimal;
        private System.Windows.Forms.Panel panelSpareUnoEDue;
        private System.Windows.Forms.Label labelNumericSpare1;
        private System.Windows.Forms.NumericUpDown numericSpare1;
        private System.Windows.Forms.Label labelPrezzoSpare1;
        private System.Windows.Forms.NumericUpDown numericPrezzoSpare2;
        private System.Windows.Forms.NumericUpDown numericSpare2;
        private System.Windows.Forms.NumericUpDown numericPrezzoSpare1;
        private System.Windows.Forms.Label labelPrezzoSpare2;
        private System.Windows.Forms.Label labelNumericSpare2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panelPlsWait;
        private System.Windows.Forms.Label labelPlsWait;
        /// <summary>
        /// A System.Windows.Forms.Timer raises Tick on the UI thread, so its handler can touch the
        /// controls without Invoke.
        /// </summary>
        private System.Windows.Forms.Timer myTimer;

        //?????????????????????????????????????????????????????????????????????????
        private bool ProgButtonReleased = false;
        private int Margin_Left = 0;

        public Boolean OperationActive = false;	// identifica le operazioni di diagnostica su scheda di protocollo evoluto

        private bool bIAmInsideInitProgCtrl = false;

        /// <summary>
        /// It starts at -1, which is below any zero-based index.
        /// </summary>
        private int pIndex = -1;
        private int _IndexSelected;

        private eLangCode oldLangCode;
        private UInt16 oldCurrencySymbol;

        private bool VarigrindPresent;

        private int numTotNodes;

        private bool SaveEnabled;

        private byte myDeviceID;

        private byte L0;
        private byte L1;
        private byte L2;
        private byte L3;
        private byte L4;


        TreeNode nodeDataAudit;

        //?????????????????????????????????????????????????????????????????????????

        //------------------------------------------------
        //  NUOVE MODIFICHE X CALIBRAZIONE INTEGRATA MOTORI
        // TAGINDEX della sezione di programmazione calibrazione 
        // integrata motori
        private int TAGINDEX_CALIB_MOTORI = 28;
        /// <summary>
        /// Both calibration flags start false and are plain fields with no locking.
        /// </summary>
        bool integratedCalibrationInProgress = false;
        bool integratedCalibrationKO = false;
        //------------------------------------------------

        //-------------------------------------------
        //  TAGINDEX per i nodi 'sezione device test'
        // per evoluto
        private int TAGINDEX_DEVICE_TEST_PARAM1 = 36;
        //-------------------------------------------

        private byte NumDecounterItemTree;
        private byte ProgrammingType;

        //*****************************************************************
        private int TAGINDEX_DAYLIGHT_SAVING_ON = 0;
        private int TAGINDEX_PAYMENT_SYSTEM = 0;
        private int TAGINDEX_PAYMENT_CURRENCY = 0;
        private int TAGINDEX_FAST_DISPENSING = 0;
        private int TAGINDEX_OPZIONI_ADV = 0;
        private int TAGINDEX_DECOUNTER = 0;
        private int TAGINDEX_TIME_TABLES = 0;
        private int TAGINDEX_VARIE = 0;
        private int TAGINDEX_INIZIO_SELEZIONI = 0;
        private int TAGINDEX_FINE_SELEZIONI = 0;

        /// <summary>
        /// Each feature here is described by a START and an END pair of tag indexes.
        /// </summary>
        private int TAGINDEX_FCONVP_START = 0;
        private int TAGINDEX_FCONVP_END = 0;

        private int TAGINDEX_FCONVVH_START = 0;
        private int TAGINDEX_FCONVVH_END = 0;

        private int TAGINDEX_MACHINE_UID = 0;

        private int TAGINDEX_DATA_ORA = 0;

        /// <summary>
        /// These start at 0 because no initialiser is given.
        /// </summary>
        private int defaultParamComboTop;
        private int defaultParamComboLeft;

        private bool bParamNumericWithDecimal;

        /// <summary>
        /// Three fields hold saved copies of a cup-size flag, a flag and a bool under matching
        /// names.
        /// </summary>
        private byte FreeVend_AccLess_FlagCupSize_backup;
        private byte FreeVend_AccLess_FlagSpade_backup;
        private bool FreeVend_AccLess_isTherePreSel_NoCup_backup;

        /// <summary>
        /// A long starting at 0, wide enough for tick counts that would overflow an int.
        /// </summary>
        private long plswait_timeToHide;

        //=====================================================
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only when disposing is true. During finalization
            // that step is skipped, and the null check covers the case where components was never
            // created.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The base call runs on both paths, so the Form's own handle and resources are freed
            // whatever the value of disposing.
            base.Dispose(disposing);
        }

        //===========================================================
    }
}
