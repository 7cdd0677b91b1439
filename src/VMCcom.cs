/*
 * Drives the two serial links of the vending machine's user interface: a framed request/answer
 * protocol to the machine CPU, and a key-and-LED link to a capacitive touch board. Both links are
 * polled from one 100 ms Windows Forms timer. On each tick GestioneCommCPU picks at most one
 * pending request in a fixed priority order, and a Prepare method builds its frame in TxBufCPU and
 * arms the link through PrepareCommandTx. GestioneTxRxCPU then sends the frame and collects the
 * answer over one or more ticks, and InterpretaRispostaCPU writes the result into the shared
 * VMCstatus and VMCdataFile, sometimes queueing the next step of a chain. Other code asks for
 * commands by setting the public Request fields, DescalingCommand or CommandCPUGettType, while
 * touch frames are turned into key numbers and passed to whichever form is current.
 */
using System;
using System.Text;
using System.Threading;

using System.IO.Ports;
using System.Windows.Forms;
using System.IO;
using galneTra.Prog;
using System.Drawing;

namespace galneTra
{
    /// <summary>
    /// Owns both serial ports, the polling timer and all protocol state. Constructing an instance
    /// opens both ports and starts the timer straight away. Machine data and status are not stored
    /// here: they are fetched from Globals on every access through the two private accessors at the
    /// end of the class.
    /// </summary>
    public class VMCcom
    {

        #region inner classes
        /// <summary>
        /// Pending descaling step. Its byte value is sent unchanged as the last payload byte of the
        /// 'X' frame, and None (255) means no step is queued; GestioneCommCPU tests for None before
        /// building that frame.
        /// </summary>
        public enum eDescalingState : byte
        {
            Start = 0,

            Button_1 = 1,

            Button_2 = 2,

            None = 255
        }
        #endregion

        #region outerClasses

        /// <summary>
        /// Holds one 'd' debug frame from the touch board: four 26-entry byte arrays filled pad by
        /// pad in the order blue, red, green, quarto, plus drawing resources for whatever renders
        /// them. The constructor creates the brushes and the font but leaves both bitmaps null.
        /// </summary>
        public class PCapDebugFromSerialV2
        {
            /// <summary>
            /// Pad count for each array. A 'd' frame carries N × 4 data bytes starting at offset 3,
            /// so the frame occupies offsets 3 to 106 of TouchBytes.
            /// </summary>
            public const int N = 26;
            
            public byte[] blue = new byte[N];
            public byte[] red = new byte[N];
            public byte[] green = new byte[N];
            public byte[] quarto = new byte[N];

            /// <summary>
            /// Neither bitmap is allocated in this class, so code that draws the debug view has to
            /// create them before use.
            /// </summary>
            public System.Drawing.Bitmap drawArea;
            public System.Drawing.Bitmap drawAreaBackbuffer;
            public System.Drawing.SolidBrush brush_Blu ;
            public System.Drawing.SolidBrush brush_Red ;
            public System.Drawing.SolidBrush brush_Green;
            public System.Drawing.SolidBrush brush_White;
            public System.Drawing.Font font;

            public PCapDebugFromSerialV2()
            {
                brush_Blu = new SolidBrush(System.Drawing.Color.Blue);
                brush_Red = new SolidBrush(System.Drawing.Color.Red);
                brush_Green = new SolidBrush(System.Drawing.Color.Green);
                brush_White = new SolidBrush(System.Drawing.Color.White);

                font= new Font("Tahoma", 7.0f);
            }
        }

        #endregion


        #region constants
        /// <summary>
        /// Wait limit for each price-list answer in priv_handleRecuperoPrezziDaCPU. It is measured
        /// with Globals.getTimeNowMSec inside a busy loop, not in timer ticks.
        /// </summary>
        private const Int64 TIMEOUT_RICEZIONE_CPU_MSec = 1000;
        #endregion


        #region Constant

        public const int NumCheckRequest_max = 450;

        /// <summary>
        /// Values of ComStatus, the selection-request state machine run by GestioneCommCPU. Init
        /// sends 'V', CheckWait repeats 'v', CheckOK leads to a warmup or to 'S', and Warmup waits
        /// for the warmup cycle. KO, Deny, Error and any other value fall through to plain 'R'
        /// polling.
        /// </summary>
        public const byte ComStatusInit = 0;
        public const byte ComStatusSelRequestWarmup = 4;
        public const byte ComStatusSelRequestCheckOK = 5;
        public const byte ComStatusSelRequestCheckKO = 6;
        public const byte ComStatusSelRequestCheckWait = 7;
        public const byte ComStatusSelRequestCheckDeny = 8;
        public const byte ComStatusError = 100;

        /// <summary>
        /// Capacity of one touch frame. TouchBytesCount stops growing at this value, so an
        /// over-long frame keeps overwriting slot 140, which exists because the arrays are sized
        /// one larger.
        /// </summary>
        public const byte TouchBytes_size = 140;

        private const byte PrinterMaxBufSize = 176;

        /// <summary>
        /// Size of the EvaDts download buffer allocated by Init_EvaDtsDaqFromCPU. Bytes that arrive
        /// after it is full are dropped by the copy loop in the 'G' answer handler.
        /// </summary>
        public const uint EvaDtsArray_Size = 100000;
        public const int RxTimeoutCPUTmDef = 5;
        public const int TimerTickVal = 100;
        public const int TimerFormTickVal = 100;
        /// <summary>
        /// When no TMON activity has been recorded for this many milliseconds, the timer tick ends
        /// the TMON transaction through Globals.endTMONTransaction.
        /// </summary>
        private const long TMON_ACTIVITY_TIMEOUT_MSec = 10000;
        #endregion


        #region TMON variables


        /// <summary>
        /// FREE means the next TMON request starts again at buffer index zero and sequence zero,
        /// and for reads it also rebuilds the answer. IN_PROGRESS keeps both values, so later
        /// chunks carry on where the previous one stopped.
        /// </summary>
        public byte TMON_status = TMON_status_FREE;
        /// <summary>
        /// Copy of the request code taken from VMCstatus when a TMON transaction starts. The status
        /// field is reset to TMON_request_NOT_USED right after the copy is taken.
        /// </summary>
        public byte TMON_CPU_request_type;

        /// <summary>
        /// Chunk counter sent low byte first in every TMON read or write 'G' frame. It is
        /// incremented once for each answer received.
        /// </summary>
        public int TMON_SequenceNumber = 0;

        /// <summary>
        /// Number of valid bytes in TMON_File_Buffer for a read; this class does not set it. The
        /// read chunker compares it with TMON_File_Buffer_index to decide which chunk is the last.
        /// </summary>
        public int TMON_File_Buffer_size = 0;
        public int TMON_File_Buffer_index = 0;
        /// <summary>
        /// True when the chunk just sent (read) or just received (write) is the final one. The
        /// answer handlers use it to set TMON_status back to FREE.
        /// </summary>
        public bool TMON_flag_last_packet = false;

        public const byte TMON_status_FREE = 0;
        public const byte TMON_status_IN_PROGRESS = 1;

        /// <summary>
        /// Size of TMON_File_Buffer. The write path stops copying one byte short of it, so the zero
        /// terminator written after the last chunk always fits.
        /// </summary>
        public const int TMON_File_Buffer_MAXSIZE = 40000;
        /// <summary>
        /// Largest XML slice per read chunk. With 8 header bytes and the checksum, a chunk frame is
        /// at most 229 bytes, which fits in the 256-byte TxBufCPU and in the one-byte length field.
        /// </summary>
        public const int TMON_MAX_TX_BUFFER_SIZE = 220;

        /// <summary>
        /// This class only resets this counter, each time a TMON transfer is started or restarted.
        /// </summary>
        public int TMON_timer_timeout = 0;
        public const int TMON_timeour_MSEC = 60000;

        #endregion


        #region Variabili
        /// <summary>
        /// Answer payload kept after RxBufCPU is reused. GetDataAuditSelecta copies everything from
        /// byte 4 onward, LavaggioSanitario copies two bytes, and the final EvaDts flag is stored
        /// at index 4.
        /// </summary>
        public byte[] RxBufCPUcopy = new byte[1024];

        /// <summary>
        /// Link states. Free means a new command may be prepared, Tx means TxBufCPU is ready to be
        /// sent, and Rx means the answer is being collected; EndCommandCPU returns the link to
        /// Free.
        /// </summary>
        private const byte Comm_CPU_Free = 0x00;
        private const byte Comm_CPU_Tx = 1;
        private const byte Comm_CPU_Rx = 2;

        /// <summary>
        /// Value loaded into CommCPUidleCounter whenever it is reset. With zero, an 'R' poll goes
        /// out on the fourth idle tick in a row.
        /// </summary>
        private const int IntervalCommandCPUCheckStatus = 0;

        private byte CommunicationCPUStatus = Comm_CPU_Free;

        /// <summary>
        /// Command letters placed at byte 1 of each frame sent to the CPU. The letter is also kept
        /// in CommandCPUType, which InterpretaRispostaCPU uses to decide how to read the answer.
        /// </summary>
        private const byte CommandCPUCheckForm_F = (byte)'F';
        private const byte CommandCPUCheckStatus_R = (byte)'R';
        private const byte CommandCPUWithSubcommand = (byte)'K';
        private const byte CommandCPUSellRequest = (byte)'V';
        private const byte CommandCPUSellRequestCheck = (byte)'v';
        private const byte CommandCPUStartSelection = (byte)'S';
        private const byte CommandCPUSellRequestCheckDeny = (byte)'J';
        private const byte CommandCPUReset = (byte)'U';
        private const byte CommandCPUSetDateTime = (byte)'C';
        private const byte CommandCPUInitialParameters_P = (byte)'P';
        private const byte CommandCPUInitialParameters_p = (byte)'p';
        private const byte CommandCPUInitialParameters_a = (byte)'a';
        private const byte CommandCPUPrinter = (byte)'T';
        private const byte CommandCPUGett = (byte)'G';
        private const byte CommandCPUVersion_B = (byte)'B';
        private const byte CommandSelDisplayName_N = (byte)'N';

        private const byte CommandZ = (byte)'Z';

        private const byte CommandExtended = (byte)'X';

        /// <summary>
        /// Sub-command byte at offset 3 of an 'X' frame; the value 0 selects descaling.
        /// </summary>
        private const byte ExtendedSubCmdDescaling = 0;


        //-------------
        private const byte CommandCPUSubCommandSellWarmup = (byte)0x30;

        //-------------
        public const byte CommandCPUGettType_EnableDisablePaymentSys = (byte)1;
        /// <summary>
        /// Values for CommandCPUGettType, sent at offset 3 of a 'G' frame. PrepareCommandGett
        /// appends parameters for some of these types, and the 'G' answer handler branches on the
        /// same value.
        /// </summary>
        public const byte CommandCPUGettType_ManualEjectCoin = (byte)2;
        public const byte CommandCPUGettType_CoinMechStatus = (byte)3;
        public const byte CommandCPUGettType_CoinMechTubes = (byte)4;
        public const byte CommandCPUGettType_PrintDataAudit = (byte)5;
        public const byte CommandCPUGettType_GetDataAudit = (byte)6;
        public const byte CommandCPUGettType_ResetCounterDA = (byte)8;
        public const byte CommandCPUGettType_GetDataAuditSelecta = (byte)9;
        public const byte CommandCPUGettType_LavaggioSanitario = (byte)10;
        public const byte CommandCPUGettType_XtraCommand = (byte)11;
        public const byte CommandCPUGettType_XtraGetNumConnected = (byte)12;
        public const byte CommandCPUGettType_EvaDtsGetRecord = (byte)13;
        public const byte CommandCPUGettType_TMON_WRITE_XML = (byte)16;
        public const byte CommandCPUGettType_TMON_SEND_RESULT_CPU = (byte)17;
        public const byte CommandCPUGettType_TMON_READ_XML = (byte)18;
        public const byte CommandCPUGettType_ModemTest = (byte)19;
        public const byte CommandCPUGettType_Varigrind_SetRotation = (byte)20;


        /// <summary>
        /// States for LavaggioSanitario_state, which is sent as the third parameter byte of a
        /// LavaggioSanitario 'G' frame.
        /// </summary>
        public const byte LavaggioSanitario_state_initial = 0;
        public const byte LavaggioSanitario_state_start = 1;
        public const byte LavaggioSanitario_state_groupPositioned = 2;
        public const byte LavaggioSanitario_state_pastillePositioned = 3;
        public const byte LavaggioSanitario_state_washing = 4;
        public const byte LavaggioSanitario_state_fineOK = 5;
        public const byte LavaggioSanitario_state_fineKO = 6;

        //------------
        public const byte SRQDenyDAOff = 0;
        /// <summary>
        /// Refusal reasons passed as restype to PrepareCommandSellRequestDeny and sent as the last
        /// byte before the checksum of the 'J' frame.
        /// </summary>
        public const byte SRQDenySelNotExist = 1;	// selezione non prevista dal flavour
        public const byte SRQDenySelEmpty = 2;		// selezione esaurita
        public const byte SRQDenySelDefective = 3;	// selezione inutilizzabile
        public const byte SRQDenySelIngrOver = 4;	// non è più possibile erogare il prodotto associato alla selezione (ingrediente mancante o quasi mancante)
        public const byte SRQDenySelBlocked = 5;	// selezione bloccata dall'operatore (via solo grafica)
        public const byte SRQDenySelInhibited = 6;	// selezione inibita (cashless)
        public const byte SRQDenySelProdExpired = 7;	// la data di scadenza del prodotto è passata e il flavour ha la SelEnableDateExpiredProd a false
        public const byte SRQDenyTOutOfRange = 8;	// la temperatura non è idonea
        public const byte SRQDenyWrongMode = 9;	// la modalità DA non è quella richiesta dalla selezione

        public const byte SRQDenyNoCredit = 10;
        /// <summary>
        /// Reason 1 with the high bit set, which gives 0x81.
        /// </summary>
        public const byte SRQDenyPreselBtn = 0x80 | (byte)1;
        public const byte SRQDenyDABusy = 255;
		// 255 booking temporaneo



        //------------


        #endregion

        #region external variables


        public byte GetTotSelDisplayName() { return currentSelNameId; }

        /// <summary>
        /// Single-slot queue for descaling. It is filled through DescalingCommandSet and sent by
        /// GestioneCommCPU whenever the link is free. The 'X' answer handler clears it only when
        /// the answer reports success, so any other answer leaves it pending and it is sent again.
        /// </summary>
        public VMCcom.eDescalingState DescalingCommand = VMCcom.eDescalingState.None;

        /// <summary>
        /// Text of the most recent link error, rebuilt on each timeout or exception together with
        /// the matching counter value.
        /// </summary>
        public string ComErrorString = "";

        #region Var Touch

        /// <summary>
        /// Assembly buffer for one touch frame: byte 0 is the start byte 35, byte 1 the frame type,
        /// and the data starts at byte 3.
        /// </summary>
        public byte[] TouchBytes = new byte[TouchBytes_size + 1];
        /// <summary>
        /// One-byte scratch buffer, because the touch port is read one byte at a time.
        /// </summary>
        public byte[] TouchBytesTemp = new byte[1];
        /// <summary>
        /// Fixed frame length expected from the touch board. A frame counts as complete when
        /// TouchBytesCount reaches this value; the board's length byte is never consulted.
        /// </summary>
        public byte TouchByteRxSize = 8;
        /// <summary>
        /// Bytes of the current touch frame received so far. The count survives between ticks, so a
        /// frame may be split across two reads.
        /// </summary>
        private int TouchBytesCount = 0;
        /// <summary>
        /// Key number decoded from the latest frame. It is reset to zero once it has been handed to
        /// the current form.
        /// </summary>
        public int TouchPosX = 0;

        public byte TouchResDivider;

        #endregion

        #region Var Printer

        /// <summary>
        /// Set by the 'T' answer: RequestPrinter_MoreToSend while PrintBufferIndex is still below
        /// the string length, otherwise RequestPrinter_SentAll.
        /// </summary>
        public byte RequestPrinter;
        public string PrinterString;

        private System.Text.Encoding myEncodingPrinter = System.Text.Encoding.GetEncoding(1252);

        public short PrintBufferIndex;

        #endregion

        #region Var TMON

        /// <summary>
        /// Staging area for TMON XML. Received write chunks are appended here and then parsed by
        /// the data file, and read answers are cut from here into chunks.
        /// </summary>
        public byte[] TMON_File_Buffer = new byte[TMON_File_Buffer_MAXSIZE];

        #endregion

        #endregion

        #region local variables

        /// <summary>
        /// Receive buffer for one CPU answer: byte 0 is the start byte 42, byte 1 the total length,
        /// then the payload, with the checksum as the last byte.
        /// </summary>
        private byte[] RxBufCPU = new byte[1024];
        /// <summary>
        /// Outgoing frame: byte 0 is 35, byte 1 the command letter, byte 2 the total length
        /// including the trailing checksum, then the payload and the checksum.
        /// </summary>
        private byte[] TxBufCPU = new byte[256];
        private byte[] CPUBytesTemp = new byte[1];

        public PCapDebugFromSerialV2 pcapDebugFromSerialV2;
        /// <summary>
        /// Last form ID reported to the CPU with 'F'. Whenever the current form differs from it, a
        /// new report is sent on the next free tick.
        /// </summary>
        private eFormID OldForm;

        /// <summary>
        /// Counts answers other than 'Y' during the startup chain. Every Prepare step resets it to
        /// zero, so a value above zero means the answer just received was not 'Y'; the 'a', 'B' and
        /// 'N' steps move on even in that case.
        /// </summary>
        public byte RequestInitialParameterCNT;
        /// <summary>
        /// Progress of the startup chain. 1 requests it and becomes 0 once 'P' is built; then 2
        /// after 'P', 3 after 'p', 4 after 'a', 5 after 'B', 6 while names are being sent, and 7
        /// when the chain is finished or abandoned.
        /// </summary>
        public byte RequestInitialParameter;
        /// <summary>
        /// Request flags: 1 asks for the command, 0 means it has been built, and 2 means the CPU
        /// answered. For RequestCPUGett, some answer branches set 1 again to fetch the next piece
        /// straight away.
        /// </summary>
        public byte RequestCPUreset;
        public byte RequestSetDateTime;
        public byte RequestCPUGett;

        public int DebugCounter_AAA;
        public int DebugCounter_BBB;
        public int DebugCounter_CCC;

        /// <summary>
        /// Error counters: answer timeouts, bad checksums on status answers, and exceptions during
        /// read or write.
        /// </summary>
        public int ComErrorCounterTimeout;
        public int ComErrorCounterCk;
        public int ComErrorCounterGen;
        /// <summary>
        /// Reset to zero whenever a sell, warmup or descaling frame is built.
        /// </summary>
        public int NumCheckRequest;
        public byte ComStatus;
        /// <summary>
        /// While 0 the touch port is not read, but keys queued in VMCstatus are still dispatched to
        /// the forms.
        /// </summary>
        public byte CommTouchEnableFlag;

        /// <summary>
        /// Letter of the command currently in flight. The answer is decoded according to this
        /// value, so it must be set before PrepareCommandTx and stay unchanged until the answer
        /// arrives or times out.
        /// </summary>
        public byte CommandCPUType;
        public byte CommandCPUSubCommand;
        /// <summary>
        /// Zero-based index of the next selection name to send with 'N'. After the terminator frame
        /// it equals NumSelections + 1.
        /// </summary>
        private byte currentSelNameId;
        /// <summary>
        /// Set when a TMON write asks for data and locale to be reloaded. This class only sets it;
        /// other code reads it.
        /// </summary>
        public bool bNeedReloadFromTMON;

        public byte CommandCPUGettType;
        /// <summary>
        /// 16-bit argument for the 'G' types that take one; most of them send it low byte first.
        /// </summary>
        public ushort CommandCPUGettParam;
        public byte LavaggioSanitario_state;

        /// <summary>
        /// Number of the EvaDts record requested next. It is sent low byte first and advanced after
        /// every answer that is not the last.
        /// </summary>
        public ushort EvaDtsSequenceNumber;
        /// <summary>
        /// Bytes stored so far in EvaDtsArray; Eva_WriteFileFromArray writes exactly this many.
        /// </summary>
        public uint EvaDtsArrayIndex;
        public byte[] EvaDtsArray;

        /// <summary>
        /// Starts as the expected answer length passed to PrepareCommandTx and is replaced by the
        /// length byte once the second byte arrives. Every caller passes 4 or more, so the first
        /// value never ends a frame on its own.
        /// </summary>
        private byte RxSizeCPU;
        private byte RxCurrentCPU;
        /// <summary>
        /// Remaining timer ticks with nothing to read before the answer is given up. A tick that
        /// delivers bytes does not use one up.
        /// </summary>
        private byte RxTimeoutCPU;
        private byte TxSizeCPU;
        private byte TxCurrentCPU;
        /// <summary>
        /// Free ticks since the last command ended. It is reset by EndCommandCPU and advanced only
        /// in the idle branch of GestioneCommCPU.
        /// </summary>
        private short CommCPUidleCounter;
        /// <summary>
        /// Length of the last 'G' answer, kept for code that reads RxBufCPUcopy.
        /// </summary>
        public byte RxSizeCPUcopy;
        /// <summary>
        /// While 0, GestioneCommCPU returns at once and does not even finish a frame that is
        /// already in flight.
        /// </summary>
        public byte CommCPUEnableFlag;

        /// <summary>
        /// Forms timer that runs the whole polling loop. It is disabled while a tick body runs and
        /// during each transmit, and enabled again afterwards.
        /// </summary>
        public System.Windows.Forms.Timer myInterruptTimer;
        public SerialPort serialTouch;
        public SerialPort serialCPU;

        /// <summary>
        /// Ticks with no touch data since the last key. After four such ticks the key counts as
        /// released.
        /// </summary>
        private byte touchEmptyCycle;
        private byte touchLastKey;
        /// <summary>
        /// Time of the last TMON activity in milliseconds; 0 means no transaction is being watched.
        /// </summary>
        private long lastTimeTMONWasActiveMSec;

        /// <summary>
        /// Flag byte sent with every 'R' poll. Its two low bits are cleared right after being
        /// copied into the frame, so a bit set there reaches the CPU in one poll only.
        /// </summary>
        public byte CPU_status_command_byte_A;
        /// <summary>
        /// True from Init_EvaDtsDaqFromCPU until the last EvaDts record has arrived.
        /// </summary>
        public bool Flag_isDataAuditFromCpuActive;

        /// <summary>
        /// Write index into TouchBytesTX while a touch-board frame is being built; it ends up as
        /// the number of bytes to send.
        /// </summary>
        private byte TouchBytes_tx_size;
        /// <summary>
        /// Board version reported by the touch board's 'P' reply at offsets 3 and 4.
        /// </summary>
        public byte PCAP_BoardMajorVersion;
        public byte PCAP_BoardMinorVersion;

        #region PCAP Led
        // variables 
        private byte PCAP_Led_status_A = 255;
        /// <summary>
        /// LED bitmaps for the touch board: A covers selections 1–8, B covers 9–16 and C covers
        /// 17–24, with selection n on bit (n − 1) mod 8. All LEDs start lit.
        /// </summary>
        private byte PCAP_Led_status_B = 255;
        private byte PCAP_Led_status_C = 255;

        /// <summary>
        /// Last LED bytes sent to the board. They start at values different from 255, so the first
        /// PCAP_Led_TX_output call always sends.
        /// </summary>
        private byte PCAP_Led_status_A_sent = 1;
        private byte PCAP_Led_status_B_sent = 2;
        private byte PCAP_Led_status_C_sent = 3;
 
        /// <summary>
        /// VMC state last sent with the LED frame; Programmazione is sent instead of the real state
        /// while the prog form is current.
        /// </summary>
        private eVMCState PCAP_vmc_status_sent = eVMCState.unknown;

        public byte[] TouchBytesTX = new byte[TouchBytes_size + 1];
        /// <summary>
        /// Mode sent in the 'P' setup frame: debug mode when DisplayDebug is 0x93, key-press mode
        /// otherwise.
        /// </summary>
        private byte PCAP_sw_mode = PCAP_SW_MODE_KEYPRESSED;
        public byte PCAP_beep_mode = 1;
        /// <summary>
        /// Pad count from the board's 'P' reply. 'D' frames decode the smaller of this value and
        /// 26.
        /// </summary>
        public byte PCAP_num_pads = NumMaxPCAP_pads;

        private const byte PCAP_SW_MODE_DEBUGPC = 1;
        private const byte PCAP_SW_MODE_KEYPRESSED = 2;

        public const byte NumMaxPCAP_pads = 26;

        /// <summary>
        /// Per-pad readings from 'D' frames: instant and average values as 16-bit little-endian
        /// numbers, followed by ten spare bytes.
        /// </summary>
        public uint[] PCAP_Debug_ArrayKey_ValueInstant = new uint[NumMaxPCAP_pads];
        public uint[] PCAP_Debug_ArrayKey_Average = new uint[NumMaxPCAP_pads];
        public byte[] PCAP_Debug_Array_spare = new byte[NumMaxPCAP_pads];

        #endregion

        #endregion

        /// <summary>
        /// Costruttore classe VMCcom
        /// </summary>
        public VMCcom()
        {
            // InitCom sets up the touch port, sends the touch board its setup frame and starts the
            // timer; the CPU port is opened only afterwards, by EnableCommCPU. InitCom reads the
            // data file, so Globals must already hold it when the object is constructed.
            InitCom();
            EnableCommCPU();
        }

        #region NewCheckSum




        /// <summary>
        /// 8-bit sum of the first dim bytes, wrapping modulo 256. For example 35, 82, 5 and 0 add
        /// up to 122, and 200 + 100 gives 44. Every frame on both links ends with this sum taken
        /// over all the bytes before it.
        /// </summary>
        public byte EvalChecksum(byte[] Buf, int dim)
        {
            int i;
            byte sum = (byte)0;
            for (i = 0; i < dim; i++)
            {
                sum = (byte)(sum + Buf[i]);
            }
            return sum;
        }



        /// <summary>
        /// Arms the link for the frame already built in TxBufCPU: t bytes to send, r bytes expected
        /// back, and rTm idle ticks allowed. Nothing is written to the port here; the frame goes
        /// out on the next GestioneTxRxCPU call, which is later in the same tick when
        /// GestioneCommCPU did the preparing.
        /// </summary>
        private void PrepareCommandTx(byte t, byte r, byte rTm)
        {
            TxCurrentCPU = 0;
            RxCurrentCPU = 0;
            TxSizeCPU = t;
            RxSizeCPU = r;
            RxTimeoutCPU = rTm;
            CommunicationCPUStatus = Comm_CPU_Tx;
        }



        /// <summary>
        /// Sub-commands of the 'Z' frame, sent at offset 3. The answer carries the same code at
        /// offset 2.
        /// </summary>
        public enum eZCommand
        {
            z0x01_snackGetSelAvailability = 1,
            z0x02_askPricesToCPU =2,
            z0x03_additionalInitParam =3

        }

        /// <summary>
        /// Builds 35, 'Z', length, cmd, payload bytes, checksum. Asking for price list 2, for
        /// instance, gives 35, 'Z', 6, 2, 2 and the checksum, six bytes in all. A null payload
        /// sends no payload bytes. The link expects 4 bytes back within 5 ticks.
        /// </summary>
        public void prepareCommandZ( eZCommand cmd, byte [] payload)
        {
            byte txIndex = 0;
            CommandCPUType = CommandZ;
            TxBufCPU[txIndex++] = 35;
            TxBufCPU[txIndex++] = CommandCPUType;
            TxBufCPU[txIndex++] = 0;
            TxBufCPU[txIndex++] = (byte)cmd;
            if (payload != null)
                for (int k = 0; k < payload.Length; k++)
                    TxBufCPU[txIndex++] = payload[k];


            // The length counts the checksum that is about to be appended, hence txIndex + 1.
            TxBufCPU[2] = (byte)(txIndex+1);
            TxBufCPU[txIndex++] = EvalChecksum(TxBufCPU, txIndex - 1);

            PrepareCommandTx(txIndex,4,5);
        }

        /// <summary>
        /// Sends the push notification mode from the data file as the single payload byte of 'Z'
        /// 0x03. It is called from the 'B' answer handler, which transmits it at once and waits for
        /// its reply synchronously.
        /// </summary>
        private void PrepareCommandInitialParameters_Z0x03()
        {
            RequestInitialParameterCNT = 0;
            byte[] payload = new byte[1];

            payload[0] = getVMCDataFile().VMCxxx.pushNotificationMode;
            prepareCommandZ(eZCommand.z0x03_additionalInitParam, payload);

        }




        /// <summary>
        /// Status poll: 35, 'R', 5, the flag byte and the checksum, allowing up to 34 bytes back
        /// within 5 ticks. It also sets the extra per-byte transmit delay back to 0.
        /// </summary>
        private void PrepareCommandCheckStatus_R()
        {
            byte dim = 0;
            CommandCPUType = CommandCPUCheckStatus_R;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            TxBufCPU[dim++] = 5;
            TxBufCPU[dim++] = CPU_status_command_byte_A;
            CPU_status_command_byte_A &= 0xFC;
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            Additional_microDelayTx = 0;
            PrepareCommandTx(dim, 34, 5);
        }


        /// <summary>
        /// Version request with no payload, so the frame is 4 bytes long; its answer is handled in
        /// the 'B' case, which continues the startup chain.
        /// </summary>
        private void PrepareCommandCPUVersion_B()
        {
            byte dim = 0;

            RequestInitialParameterCNT = 0;
            CommandCPUType = CommandCPUVersion_B;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            TxBufCPU[dim++] = 4;
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            PrepareCommandTx(dim, 4, 5);
        }


        /// <summary>
        /// Sends one selection name per call and returns true once it has sent the terminator. With
        /// NumSelections = 2: the first call sends selection 1, the second sends selection 2 and
        /// returns false, and the third finds the index equal to 2, sends a single 0 and returns
        /// true.
        /// </summary>
        private bool PrepareCommandSelDisplayName_N()
        {
            bool bFinished = false;
            byte dim = 0;

            RequestInitialParameterCNT = 0;
            CommandCPUType = CommandSelDisplayName_N;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            dim++;
            // Terminator frame: one zero payload byte once every selection has been sent.
            if (currentSelNameId == getVMCDataFile().VMCGen.NumSelections)
            {
                TxBufCPU[dim++] = 0;
                bFinished = true;
            }
            else
            {
                // Falls back to the friendly name when the display name is empty.
                string selName = getVMCDataFile().VMCSelections[currentSelNameId].SelDisplayName != string.Empty ? getVMCDataFile().VMCSelections[currentSelNameId].SelDisplayName : getVMCDataFile().VMCSelections[currentSelNameId].SelFriendlyName;

                char[] nameArray = selName.ToCharArray();
                // The name length is sent as one byte, and each char is cast to a byte, which
                // keeps only its low 8 bits.
                byte len = (byte)(selName.Length);
                // Selections are numbered from 1 on the wire, so the zero-based index is sent plus
                // one.
                TxBufCPU[dim++] = ((byte)(currentSelNameId + 1));
                TxBufCPU[dim++] = len;
                for (int k = 0; k < len; k++)
                    TxBufCPU[dim++] = ((byte)(nameArray[k]));
            }
            currentSelNameId++;

            TxBufCPU[2] = (byte)(dim+1);
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            PrepareCommandTx(dim, 4, 5);
            return bFinished;
        }


        /// <summary>
        /// Reset request with no payload; an answer of 'Y' sets RequestCPUreset to 2.
        /// </summary>
        private void PrepareCommandCPUReset()
        {
            byte dim = 0;

            RequestInitialParameterCNT = 0;
            CommandCPUType = CommandCPUReset;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            TxBufCPU[dim++] = 4;
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            PrepareCommandTx(dim, 4, 5);
        }

        /// <summary>
        /// Reports the current form ID in a 5-byte 'F' frame expecting a 4-byte answer. It sets the
        /// transfer counters and state directly rather than through PrepareCommandTx.
        /// </summary>
        private void PrepareCommandShareCurrentForm()
        {
            byte dim = 0;

            RequestInitialParameterCNT = 0;
            CommandCPUType = CommandCPUCheckForm_F;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            TxBufCPU[dim++] = 5;
            TxBufCPU[dim++] = (byte)Globals.peekCurrentFormID();
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            TxCurrentCPU = 0;
            RxCurrentCPU = 0;
            TxSizeCPU = dim;
            RxSizeCPU = (byte)(4);
            CommunicationCPUStatus = Comm_CPU_Tx;

        }
        
        
        /// <summary>
        /// Sends the local time as a 14-byte frame: year minus 2000, month, day, hour, minute,
        /// second, a weekday from 1 to 7, three 0xFF bytes and the checksum. For the year 2025 the
        /// year byte is 25.
        /// </summary>
        private void PrepareCommandSetDateTime()
        {
            byte dim = 0;
            RequestInitialParameterCNT = 0;
            CommandCPUType = CommandCPUSetDateTime;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            TxBufCPU[dim++] = (byte)14;
            TxBufCPU[dim++] = (byte)(System.DateTime.Now.Year - 2000);
            TxBufCPU[dim++] = (byte)(System.DateTime.Now.Month);
            TxBufCPU[dim++] = (byte)(System.DateTime.Now.Day);
            TxBufCPU[dim++] = (byte)(System.DateTime.Now.Hour);
            TxBufCPU[dim++] = (byte)(System.DateTime.Now.Minute);
            TxBufCPU[dim++] = (byte)(System.DateTime.Now.Second);
            byte dw = 0;
            // Maps DayOfWeek so that Monday (the default branch) is 0 and Sunday is 6; the + 1
            // below turns this into 1 to 7 with Monday as 1.
            switch (DateTime.Now.DayOfWeek)
            {
                case System.DayOfWeek.Tuesday:
                    dw = 1;
                    break;
                case System.DayOfWeek.Wednesday:
                    dw = 2;
                    break;
                case System.DayOfWeek.Thursday:
                    dw = 3;
                    break;
                case System.DayOfWeek.Friday:
                    dw = 4;
                    break;
                case System.DayOfWeek.Saturday:
                    dw = 5;
                    break;
                case System.DayOfWeek.Sunday:
                    dw = 6;
                    break;
                default:
                    dw = 0;
                    break;
            };
            TxBufCPU[dim++] = (byte)(dw + 1);
            TxBufCPU[dim++] = (byte)(0xff);
            TxBufCPU[dim++] = (byte)(0xff);
            TxBufCPU[dim++] = (byte)(0xff);
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            PrepareCommandTx(dim, 4, 5);
        }


        /// <summary>
        /// First step of the startup chain. The data file writes the frame body and returns the
        /// index where the checksum goes, and the length byte is patched from that index. The 'P'
        /// answer handler then queues 'p'.
        /// </summary>
        private void PrepareCommandInitialParameters_P()
        {
            byte dim = 0;

            RequestInitialParameterCNT = 0;
            CommandCPUType = CommandCPUInitialParameters_P;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            dim = getVMCDataFile().PrepareInitialParameters(TxBufCPU);
            TxBufCPU[2] = (byte)(dim + 1);
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            PrepareCommandTx(dim, 4, 5);
        }

        /// <summary>
        /// Second step of the startup chain, with its body from PrepareInitialParameters_B; an
        /// answer of 'Y' leads on to 'a'.
        /// </summary>
        private void PrepareCommandInitialParameters_p()
        {
            byte dim = 0;

            RequestInitialParameterCNT = 0;
            CommandCPUType = CommandCPUInitialParameters_p;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            dim = getVMCDataFile().PrepareInitialParameters_B(TxBufCPU);
            TxBufCPU[2] = (byte)(dim + 1);
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            PrepareCommandTx(dim, 4, 5);
        }

        /// <summary>
        /// Third step of the startup chain, with its body from PrepareInitialParameters_C; any
        /// complete answer leads on to 'B'.
        /// </summary>
        private void PrepareCommandInitialParameters_a()
        {
            byte dim = 0;

            RequestInitialParameterCNT = 0;
            CommandCPUType = CommandCPUInitialParameters_a;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            dim = getVMCDataFile().PrepareInitialParameters_C(TxBufCPU);
            TxBufCPU[2] = (byte)(dim + 1);
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            PrepareCommandTx(dim, 4, 5);
        }


        /// <summary>
        /// Warmup frame: 35, 'K', length, sub-command 0x30, six bytes from the data file's warmup
        /// buffer and the checksum, 11 bytes in all, expecting 6 back. GestioneCommCPU sets the
        /// warmup state to WAIT right after calling this.
        /// </summary>
        private void PrepareCommandSellWarmup()
        {
            byte[] localArray = getVMCDataFile().SelectionWarmupBuffer();
            VMCstatus ptrVMCstatus = Globals.getVMCStatus();
            byte dim = 0;
            CommandCPUType = CommandCPUWithSubcommand;
            CommandCPUSubCommand = CommandCPUSubCommandSellWarmup;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            dim++;
            TxBufCPU[dim++] = CommandCPUSubCommand;
            // Only the first six bytes of the warmup buffer are sent.
            for (int k = 0; k < 6; k++)
                TxBufCPU[dim++] = localArray[k];


            TxBufCPU[2] = (byte)(dim + 1);
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
           
            PrepareCommandTx(dim, 6, 5);
            Additional_microDelayTx = 2;
            NumCheckRequest = 0;
            ptrVMCstatus.SRQ_ItemNumClear();
        }

        /// <summary>
        /// Sell request, 38 bytes: selection at offset 3, price at 4–5, a zero at 6, preselections
        /// 0–2 at 7–9, the two spare items with their prices at 10–15, twelve zeros at 16–27,
        /// preselections 3–5 at 28–30, six CPU flags at 31–36 and the checksum at 37. The answer (7
        /// bytes expected) sets ComStatus.
        /// </summary>
        private void PrepareCommandSellRequest()
        {
            byte dim = 0;

            CommandCPUType = CommandCPUSellRequest;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            dim++;
            TxBufCPU[dim++] = getVMCStatus().getSelectionPressed();


            // Bingo and coffee-grinder selections go to the CPU with price 0; every other
            // selection is priced from the list in use.
            if (getVMCStatus().IsBingoSelection() || getVMCStatus().SelectionType ==NeoVMCDim.SELECTION_TYPE_Bingo_BIT4 || getVMCStatus().SelectionType == NeoVMCDim.SELECTION_TYPE_COFFEE_GRINDER) 
            {
                // i casi su Bingo <229> vanno a CPU CON prezzo=0
                getVMCStatus().SelPriceGPU = 0;
            }
            else
            {

                //adesso il prezzo arriva a cpu da gpu, e' necessario calcolarlo in base alla fascia di appartenenza
                byte priceListInUse = getVMCDataFile().GetPriceListInUse(); ;
                // When the data file reports no list in use, the happy-hour list is used during
                // happy hour and the cash list otherwise.
                if (priceListInUse == NeoVMCDim.BYTE_NOT_USED)
                {
                    if (getVMCDataFile().isNowHappyHour)
                        priceListInUse = getVMCDataFile().VMCPay.PriceListHappyHour;
                    else
                        priceListInUse = getVMCDataFile().VMCPay.PriceListCashExecToken;
                }
                getVMCStatus().SelPriceGPU = getVMCDataFile().GetSelectionPrice(getVMCStatus().getSelectionPressed(), priceListInUse);
            }
            // Price sent low byte first: 350 becomes 94, then 1.
            TxBufCPU[dim++] = ((byte)(getVMCStatus().SelPriceGPU % 256));
            TxBufCPU[dim++] = ((byte)(getVMCStatus().SelPriceGPU / 256));
            TxBufCPU[dim++] = (byte)(0);//m_types_platform



            TxBufCPU[dim++] = getVMCStatus().currentActivePreselection.getPreselNumByIndex(0);
            TxBufCPU[dim++] = getVMCStatus().currentActivePreselection.getPreselNumByIndex(1);
            TxBufCPU[dim++] = getVMCStatus().currentActivePreselection.getPreselNumByIndex(2);

            TxBufCPU[dim++] = getVMCStatus().selSpare1;
            TxBufCPU[dim++] = ((byte)(getVMCStatus().selSpare1Price % 256));
            TxBufCPU[dim++] = ((byte)(getVMCStatus().selSpare1Price / 256));
            TxBufCPU[dim++] = getVMCStatus().selSpare2;
            TxBufCPU[dim++] = ((byte)(getVMCStatus().selSpare2Price % 256));
            TxBufCPU[dim++] = ((byte)(getVMCStatus().selSpare2Price / 256));
            TxBufCPU[dim++] = (byte)0;
            TxBufCPU[dim++] = (byte)0;
            TxBufCPU[dim++] = (byte)0;
            TxBufCPU[dim++] = (byte)0;
            TxBufCPU[dim++] = (byte)0;
            TxBufCPU[dim++] = (byte)0;
            TxBufCPU[dim++] = (byte)0;
            TxBufCPU[dim++] = (byte)0;
            TxBufCPU[dim++] = (byte)0;
            TxBufCPU[dim++] = (byte)0;
            TxBufCPU[dim++] = (byte)0;
            TxBufCPU[dim++] = (byte)0;

            TxBufCPU[dim++] = getVMCStatus().currentActivePreselection.getPreselNumByIndex(3);
            TxBufCPU[dim++] = getVMCStatus().currentActivePreselection.getPreselNumByIndex(4);
            TxBufCPU[dim++] = getVMCStatus().currentActivePreselection.getPreselNumByIndex(5);

            // When MDBOffsetSel is non-zero, the no-cup marker replaces preselection slot 5
            // (offset 30), and a big cup size puts the plastic-cup marker in slot 4 (offset 29).
            // The pressed selection is numbered from 1, hence the − 1 when indexing VMCSelections.
            if (getVMCDataFile().VMCPay.MDBOffsetSel != 0)
            {
                byte no_cup = (byte)getVMCDataFile().VMCPay.MDBOffsetSel;
                

                if (getVMCDataFile().noCup)
                    TxBufCPU[dim - 1] = NeoVMCDim.BYTE_PRESEL_NO_CUP;
                if( getVMCDataFile().VMCSelections[getVMCStatus().getSelectionPressed() - 1].FlagCupSize == VMCdataFile.FLAG_CUPSIZE_BIG)
                    TxBufCPU[dim - 2] = NeoVMCDim.BYTE_PRESEL_PLASTIC_CUP;
            }

            for (byte n = 0; n < 6; n++)
            {
                TxBufCPU[dim++] = getVMCStatus().currentActivePreselection.getCPUFlagByIndex(n);
            }
            // Here dim is 37, so the length byte becomes 38 and the checksum goes at offset 37.
            TxBufCPU[2] = (byte)(dim + 1);
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            PrepareCommandTx(dim, 7, 5);
            // Sell frames get an extra per-byte delay of 2, and the count of check requests and
            // the queued SRQ item are cleared for the new request.
            Additional_microDelayTx = 2;
          
            NumCheckRequest = 0;
            getVMCStatus().SRQ_ItemNumClear();
        }

        /// <summary>
        /// Repeated while ComStatus is CheckWait: 35, 'v', 7, selection, price low and high bytes,
        /// checksum. Its answer can also carry the credit and the price-received flag.
        /// </summary>
        private void PrepareCommandSellRequestCheck()
        {
            byte dim = 0;
            CommandCPUType = CommandCPUSellRequestCheck;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            TxBufCPU[dim++] = 7;
            TxBufCPU[dim++] = getVMCStatus().getSelectionPressed();
            TxBufCPU[dim++] = ((byte)(getVMCStatus().SelPriceGPU % 256));
            TxBufCPU[dim++] = ((byte)(getVMCStatus().SelPriceGPU / 256));
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            PrepareCommandTx(dim, 7, 5);
        }


        /// <summary>
        /// Refuses the pressed selection with restype, one of the SRQDeny codes, in an 8-byte 'J'
        /// frame. When the CPU answers, ComStatus returns to Init; the queued SRQ item is cleared
        /// as soon as the frame is built.
        /// </summary>
        public void PrepareCommandSellRequestDeny(byte restype)
        {
            byte dim = 0;
            CommandCPUType = CommandCPUSellRequestCheckDeny;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            TxBufCPU[dim++] = 8;
            TxBufCPU[dim++] = getVMCStatus().getSelectionPressed();
            TxBufCPU[dim++] = ((byte)(getVMCStatus().SelPriceGPU % 256));
            TxBufCPU[dim++] = ((byte)(getVMCStatus().SelPriceGPU / 256));
            TxBufCPU[dim++] = restype;
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            PrepareCommandTx(dim, 7, 5);
            getVMCStatus().SRQ_ItemNumClear();
        }

        /// <summary>
        /// Start frame. Test selections take their body from PrepareSelTimingTestSel; all others
        /// take it from PrepareSelTiming with a price list. Either builder returns the index where
        /// the checksum goes.
        /// </summary>
        private void PrepareCommandStartSelection()
        {
            CommandCPUType = CommandCPUStartSelection;
            byte dim;
            if ((getVMCStatus().SelectionType == NeoVMCDim.SELECTION_TYPE_Test) ||
                 (getVMCStatus().SelectionType == NeoVMCDim.SELECTION_TYPE_TESTINDIVIDUAL))
            {
                dim = getVMCDataFile().PrepareSelTimingTestSel(TxBufCPU);
            }
            else
            {
                byte priceListInUse = NeoVMCDim.BYTE_NOT_USED;;

                if (getVMCStatus().IsBingoSelection() || getVMCStatus().SelectionType == NeoVMCDim.SELECTION_TYPE_Bingo_BIT4 || getVMCStatus().SelectionType == NeoVMCDim.SELECTION_TYPE_COFFEE_GRINDER)
                // i casi su Bingo <229> ed il macinacaffè NON HANNO ANCORA prezzo da gestire, quindi ne aggiungiamo uno di default (tanto non e' mai visualizzato)
                {
                    // Bingo and grinder selections are given list 1 as a default.
                    priceListInUse = 1;
                }
                else
                {	//non dovrebbe piu' servire perche' si e' sempre su una lista ben precisa
                    priceListInUse = getVMCDataFile().GetPriceListInUse();
                    if (priceListInUse == NeoVMCDim.BYTE_NOT_USED)
                    {
                        if (getVMCDataFile().isNowHappyHour)
                            priceListInUse = getVMCDataFile().VMCPay.PriceListHappyHour;
                        else
                            priceListInUse = getVMCDataFile().VMCPay.PriceListCashExecToken;
                    }
                }

                // A price list of 0 is raised to 1 before the timing frame is built.
                if(priceListInUse==0)   priceListInUse=1;   // spostato qui. anche in caso di bingo pero' sembra non servire!

                dim = getVMCDataFile().PrepareSelTiming(TxBufCPU, Globals.getVMCStatus().selectionToBeIgnited, priceListInUse);
            }


            TxBufCPU[2] = (byte)(dim + 1);
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            PrepareCommandTx(dim, 4, 5);
        }
        /// <summary>
        /// Generic 'G' frame: 35, 'G', length, type, 0, then parameters chosen by
        /// CommandCPUGettType, then the checksum. The answer sets RequestCPUGett to 2 and is
        /// decoded according to the same type.
        /// </summary>
        private void PrepareCommandGett()
        {
            byte dim = 0;
            CommandCPUType = CommandCPUGett;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            TxBufCPU[dim++] = 0;
            TxBufCPU[dim++] = CommandCPUGettType;
            TxBufCPU[dim++] = 0;
            // Types without a case here send only the type byte and the zero byte.
            switch (CommandCPUGettType)
            {
                case CommandCPUGettType_EnableDisablePaymentSys:
                    TxBufCPU[dim++] = ((byte)(CommandCPUGettParam & 0x00FFu));
                    TxBufCPU[dim++] = ((byte)(CommandCPUGettParam / 256));
                    break;
                case CommandCPUGettType_ManualEjectCoin:
                    Globals.DEBUGMSG("MDBCoinEject cmd send");
                    TxBufCPU[dim++] = ((byte)(CommandCPUGettParam & 0x00FFu));
                    TxBufCPU[dim++] = 1;
                    break;
                case CommandCPUGettType_GetDataAudit:
                    TxBufCPU[dim++] = ((byte)(CommandCPUGettParam & 0x00FFu));
                    TxBufCPU[dim++] = ((byte)(CommandCPUGettParam / 256));
                    break;
                case CommandCPUGettType_ResetCounterDA:
                    TxBufCPU[dim++] = ((byte)(CommandCPUGettParam & 0x00FFu));
                    TxBufCPU[dim++] = ((byte)(CommandCPUGettParam / 256));
                    break;
                case CommandCPUGettType_LavaggioSanitario:
                    TxBufCPU[dim++] = ((byte)(CommandCPUGettParam & 0x00FFu));
                    TxBufCPU[dim++] = ((byte)(CommandCPUGettParam / 256));
                    TxBufCPU[dim++] = LavaggioSanitario_state;
                    break;
                case CommandCPUGettType_XtraCommand:
                    TxBufCPU[dim++] = ((byte)(CommandCPUGettParam & 0x00FFu));
                    break;
                case CommandCPUGettType_EvaDtsGetRecord:
                    TxBufCPU[dim++] = ((byte)(EvaDtsSequenceNumber & 0x00FF));
                    TxBufCPU[dim++] = ((byte)(EvaDtsSequenceNumber / 256));
                    break;
                case CommandCPUGettType_TMON_WRITE_XML:
                    {
                        // Each TMON 'G' frame refreshes the activity time that the timer's
                        // watchdog checks.
                        lastTimeTMONWasActiveMSec = Globals.getTimeNowMSec();
                        TxBufCPU[dim++] = ((byte)(TMON_SequenceNumber & 0x00FF));
                        TxBufCPU[dim++] = ((byte)(TMON_SequenceNumber / 256));
                    }
                    break;
                case CommandCPUGettType_TMON_SEND_RESULT_CPU:
                    {
                        lastTimeTMONWasActiveMSec = Globals.getTimeNowMSec();
                        TxBufCPU[dim++] = ((byte)(CommandCPUGettParam & 0x00FF));
                    }
                    break;
                case CommandCPUGettType_TMON_READ_XML:
                    {
                        lastTimeTMONWasActiveMSec = Globals.getTimeNowMSec();
                        TxBufCPU[dim++] = ((byte)(TMON_SequenceNumber & 0x00FF));
                        TxBufCPU[dim++] = ((byte)(TMON_SequenceNumber / 256));

                        int len_file_xml_send = 0;
                        // Last chunk when fewer than 220 bytes are left after the index (or
                        // exactly 220). With size 1000 and index 900, the remaining 100 bytes go
                        // out with the flag byte set to 1.
                        if (TMON_File_Buffer_index + TMON_MAX_TX_BUFFER_SIZE >= TMON_File_Buffer_size)
                        {
                            TxBufCPU[dim++] = (byte)(1);
                            TMON_flag_last_packet = true;
                            len_file_xml_send = TMON_File_Buffer_size - TMON_File_Buffer_index;
                        }
                        else
                        {
                            // Otherwise searches backwards from the 220th byte ahead for ';', '>'
                            // or carriage return (13), so a chunk ends right after one of them.
                            // With index 0 and the last such byte at 150, the chunk holds 151
                            // bytes.
                            bool searching = true;
                            int index_complete_string_node =  TMON_File_Buffer_index + TMON_MAX_TX_BUFFER_SIZE - 1 ; 

                            while (searching) // cerco l'ultima apertura di tag completa
                            {
                                // If the search reaches the chunk start, the chunk is a full 220
                                // bytes, unless the start byte itself is a delimiter, in which
                                // case the check below sets the length to 1.
                                if (index_complete_string_node == TMON_File_Buffer_index)
                                {
                                    len_file_xml_send = TMON_MAX_TX_BUFFER_SIZE;
                                    searching = false;
                                }
                                if (TMON_File_Buffer[index_complete_string_node] == ';' || TMON_File_Buffer[index_complete_string_node] == '>' || TMON_File_Buffer[index_complete_string_node] == 13 )
                                {
                                    len_file_xml_send = (index_complete_string_node + 1) - TMON_File_Buffer_index;
                                    searching = false;
                                }
                                else
                                {
                                    index_complete_string_node--;
                                }
                            }

                            TxBufCPU[dim++] = (byte)(0);
                            TMON_flag_last_packet = false;
                        }

                        // Copies the slice and moves TMON_File_Buffer_index past it, so the next
                        // chunk starts right after it.
                        for (int k = 0; k < len_file_xml_send; k++)
                            TxBufCPU[dim++] = TMON_File_Buffer[TMON_File_Buffer_index++];
                    }
                    break;

                // Parameter 0 sends grinder A's rotation and any other value sends grinder B's,
                // each low byte first after the parameter byte.
                case CommandCPUGettType_Varigrind_SetRotation:
                    {
                        TxBufCPU[dim++] = (byte)(CommandCPUGettParam);
                        if(CommandCPUGettParam==0)
                        {
                            TxBufCPU[dim++] = (byte)(Globals.getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_A  );
                            TxBufCPU[dim++] = (byte)(Globals.getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_A / 256);
                        }
                        else
                        {
                            TxBufCPU[dim++] = (byte)(Globals.getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_B);
                            TxBufCPU[dim++] = (byte)(Globals.getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_B / 256);
                        }
                    }
                    break;
            }
            TxBufCPU[2] = (byte)(dim + 1);
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);

            // 'G' answers get 50 idle ticks, about 5 s at the 100 ms interval, against 5 ticks for
            // most commands.
            PrepareCommandTx(dim, 4, 50);
        }

        /// <summary>
        /// Runs a device test with all three physical test switches off.
        /// </summary>
        public void runDeviceTest(byte deviceID,  ushort durationUSec, byte param1, byte param2 ) 
        {
            runDeviceTest( deviceID, durationUSec, param1, param2, false, false, false);
        }
        /// <summary>
        /// Starts a single-device test by filling VMCstatus and raising a selection request with
        /// ComStatus already at CheckOK. GestioneCommCPU therefore skips the 'V' sell request and
        /// goes straight to the warmup check and the 'S' start frame.
        /// </summary>
        public void runDeviceTest( byte deviceID ,  ushort durationUSec,byte param1, byte param2 , bool testPalette, bool testTeaBag, bool testCover ) 
        {
            // set variabili su VMCstatus per "attivazione commutatori fisici"
            getVMCStatus().SelectionType = NeoVMCDim.SELECTION_TYPE_TESTINDIVIDUAL;

            // spostato qui. verra' eventualmente riabilitato nella ecb_sendTestIndividualService
            getVMCStatus().TestPaletteON =testPalette;
            getVMCStatus().TestTeaBagON = testTeaBag;
            getVMCStatus().TestCoverON = testCover;



            // preparazione parametri supplementari
            getVMCStatus().DeviceID = deviceID;
            getVMCStatus().DurationTime = durationUSec;
            if (getVMCDataFile().isIgnition_Espresso(deviceID))
            {
                // For espresso devices param1 must be at least 20: a value of 5 is sent as 20,
                // while 35 is left as it is.
                if (param1 < 20)    // acqua x2 espresso. e' un coefficiente di aumento comando, e NON puo' essere 0
                    param1 = 20;
            }
            else
            {
                if (getVMCDataFile().IsIgnition_EVhot(deviceID) || getVMCDataFile().IsIgnition_EVCold(deviceID))  //valvole
                {
                    // For valves, any value other than the slow, normal or fast code becomes the
                    // normal code.
                    if ((param1 != Globals.valveSpeedToInteger(eValveSpeed.slow))
                        && (param1 != Globals.valveSpeedToInteger(eValveSpeed.normal))
                        && (param1 != Globals.valveSpeedToInteger(eValveSpeed.fast)))
                        param1 = Globals.valveSpeedToInteger(eValveSpeed.normal);   // default "non valido"= veloce
                }
                else
                {
                    // For the hot mixer, any value other than its three speed codes becomes the
                    // normal code; other devices keep param1 as given.
                    if (getVMCDataFile().isIgnition_MixerHot(deviceID))
                        if (param1 != Globals.mixerSpeedToInteger(eMixerSpeed.slow)
                            && param1 != Globals.mixerSpeedToInteger(eMixerSpeed.normal)
                            && param1 != Globals.mixerSpeedToInteger(eMixerSpeed.fast) )
                         param1 = Globals.mixerSpeedToInteger(eMixerSpeed.normal);   // default "non valido"= medio
                }
            }

            getVMCStatus().SelParam1 = param1;
            getVMCStatus().SelParam2 = param2;


            // ecb target
            // Testing Test Cycles completa risposta al gruppo dopo un check da CPU andato bene. quindi anziché andare direttamente in start selection e passare dal check, lo facciamo adesso
            ComStatus = ComStatusSelRequestCheckOK;
            getVMCStatus().SetSelectionRequestToCPU(); // setta la richiesta e l'inizializzazione di SelTiming + semaforino VMC


        }

        /// <summary>
        /// Starts an EvaDts download: allocates a new 100000-byte buffer, zeroes the index, the
        /// sequence number and the timeout counter, and queues the first record request. The 'G'
        /// answer handler keeps asking for records until the CPU flags the last one.
        /// </summary>
        public void Init_EvaDtsDaqFromCPU()
        {
            Flag_isDataAuditFromCpuActive = true;
            EvaDtsArrayIndex = 0;
            EvaDtsSequenceNumber = 0;
            EvaDtsArray = new byte[EvaDtsArray_Size];
            ComErrorCounterTimeout = 0;
            CommandCPUGettType = CommandCPUGettType_EvaDtsGetRecord;

            RequestCPUGett = 1;
        }

        /// <summary>
        /// Writes the first EvaDtsArrayIndex bytes of the download to the given path, replacing any
        /// existing file. EvaDtsArray must already exist, which Init_EvaDtsDaqFromCPU ensures.
        /// </summary>
        public void Eva_WriteFileFromArray(string destFileFullPath)
        {
        	// Delete the file if it exists.
					    if (File.Exists(destFileFullPath))
						{
							File.Delete(destFileFullPath);
						}

            FileStream fs = new FileStream(destFileFullPath, FileMode.Create);

            BinaryWriter bw = new BinaryWriter(fs);
            bw.Write(EvaDtsArray, 0, (int)EvaDtsArrayIndex);

            bw.Close();
            fs.Close();



        }

        #region seriale
        /// <summary>
        /// Funzione che gestisce la Tx e la Rx verso/da CPU
        /// </summary>
        private void GestioneTxRxCPU()
        {


            // One step of the CPU link per call. Free does nothing; Tx sends the whole frame and
            // switches to Rx; Rx reads whatever bytes are waiting and stops as soon as a full
            // answer is in.
            if (CommunicationCPUStatus == Comm_CPU_Free)
            {
                return;
            }

            if (CommunicationCPUStatus == Comm_CPU_Tx)
            {
                TxAllDataCPU(1);
                return;
            }

            if (CommunicationCPUStatus == Comm_CPU_Rx)
            {

                // Bytes are read one at a time so the start byte and the length byte can be
                // checked as they arrive.
                int bytesToRead = serialCPU.BytesToRead;
                if (bytesToRead == 0)
                {
                    // A tick with nothing to read uses up one unit of RxTimeoutCPU; with 5 units
                    // the limit is five silent ticks, about half a second.
                    RxTimeoutCPU--;
                    if (RxTimeoutCPU == 0)
                    {
                        // A timeout during steps 3 to 6 of the startup chain abandons the chain
                        // (step 7) and arms an 'R' poll, so polling goes on.
                        if (RequestInitialParameter > 2 && RequestInitialParameter < 7)
                        {
                            RequestInitialParameter = 7;
                            EndCommandCPU();
                            PrepareCommandCheckStatus_R();
                        }
                        else if(  getVMCStatus().isSelectionRequestToCPU())
                        {
                            // During a selection request the timeout is not counted as an error:
                            // the link is freed and the state machine sends again on a later tick
                            // according to ComStatus.
                            EndCommandCPU();
                        }
                        else
                        {
                            // Any other timeout clears the communication part of VMCstatus and is
                            // counted.
                            getVMCStatus().ClearVMCstatusCom();
                            ComErrorString = " TimeoutResponse " + ComErrorCounterTimeout;
                            ComErrorCounterTimeout++;
                            EndCommandCPU();
                        }
                        return;
                    }

                }

                while (bytesToRead > 0)
                {
                    try
                    {
                        serialCPU.Read(CPUBytesTemp, 0, 1);

                        // Bytes before the start byte 42 are discarded; once a frame has begun,
                        // every byte is kept.
                        if (RxCurrentCPU > 0 || CPUBytesTemp[0] == 42)
                        {
                            bytesToRead--;

                            RxBufCPU[RxCurrentCPU] = CPUBytesTemp[0];

                            if (RxCurrentCPU == 1)
                            {
                                // Byte 1 carries the total answer length and replaces the expected
                                // size.
                                RxSizeCPU = RxBufCPU[1];
                            }

                            RxCurrentCPU++;
                            // The answer is handled as soon as its last byte arrives; any later
                            // bytes stay in the port for the next read.
                            if (RxCurrentCPU == RxSizeCPU)
                            {
                                InterpretaRispostaCPU();
                                return;
                            }
                        }
                        else
                        {
                            bytesToRead--;
                        }


                    }
                    catch (Exception)
                    {
                        // A read error clears the communication status, frees the link and, during
                        // a selection request, puts ComStatus into Error, which leads to 'R'
                        // polling.
                        getVMCStatus().ClearVMCstatusCom();
                        ComErrorString = " RxException " + ComErrorCounterGen;
                        ComErrorCounterGen++;
                        EndCommandCPU();
                        if (getVMCStatus().isSelectionRequestToCPU())
                        {
                            ComStatus = ComStatusError;
                        }
                        return;
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Frees the link, restarts the idle count and zeroes the first four bytes of the receive
        /// buffer. Every timeout, read error and normal answer path passes through here.
        /// </summary>
        private void EndCommandCPU()
        {
            CommCPUidleCounter = 0;
            CommunicationCPUStatus = Comm_CPU_Free;
            RxBufCPU[0] = 0;
            RxBufCPU[1] = 0;
            RxBufCPU[2] = 0;
            RxBufCPU[3] = 0;
        }

        /// <summary>
        /// Extra busy-wait added per transmitted byte. Sell, warmup and descaling frames set it to
        /// 2 and 'R' sets it back to 0; every other frame uses whatever value was left.
        /// </summary>
        private byte Additional_microDelayTx = 0;

        /// <summary>
        /// Sends the armed frame synchronously with the timer disabled. It returns 0 and moves the
        /// link to Rx on success. On failure it returns 1 after reopening the port, and the link is
        /// left Free.
        /// </summary>
        private byte TxAllDataCPU(byte microDelayTx)
        {
            // spegne l'interrupt  durante l'invio. poi lo riaccendiamo.
            myInterruptTimer.Enabled = false;

            Globals.DEBUG_COMM_MSG(TxBufCPU, (int)TxCurrentCPU, (int)(TxSizeCPU - TxCurrentCPU));

            try
            {
                while (TxCurrentCPU < TxSizeCPU)
                {
                    // After each byte the loop counts down 100 × (microDelayTx +
                    // Additional_microDelayTx) times; with microDelayTx 1 and the extra delay 2
                    // that is 300 empty iterations per byte.
                    serialCPU.Write(TxBufCPU, TxCurrentCPU, 1);
                    // modifiche per dec. velocità TX seriale da 180 a 200
                    for (int i =  (100 * (microDelayTx + Additional_microDelayTx)); i > 0; i--)
                    {
                        /*dummy*/;
                    }
                    TxCurrentCPU++;
                }
            }
            catch (Exception TxException)
            {
                // On a write error the port is closed and reopened after 2 ms, the command is
                // dropped, and a selection request goes to ComStatusError.
                getVMCStatus().ClearVMCstatusCom();
                serialCPU.Close();
                ComErrorString = "*Exception1W*" + ComErrorCounterGen + "-" + TxException.Message + "**" + TxException.StackTrace;
                ComErrorCounterGen++;
                EndCommandCPU();
                if (getVMCStatus().isSelectionRequestToCPU())
                {
                    ComStatus = ComStatusError;
                }
                Thread.Sleep(2);
                serialCPU.Open();

                // riaccende l'interrupt
                myInterruptTimer.Enabled = true;
                
                return 1;
            }
            // Only a complete send moves the link to Rx, so the answer is collected by the
            // following GestioneTxRxCPU calls or by priv_waitCPUAnswer.
            CommunicationCPUStatus = Comm_CPU_Rx;

            // riaccende l'interrupt
            myInterruptTimer.Enabled = true;

            return 0;
        }

        #region __Interpreter__
        /// <summary>
        /// Decodes the complete answer in RxBufCPU according to CommandCPUType, the command that
        /// was sent. Most cases store results in VMCstatus or the data file and fall through to
        /// EndCommandCPU. Startup-chain cases instead free the link, arm the next step and return
        /// early.
        /// </summary>
        private void InterpretaRispostaCPU()
        {
            byte i;
            string str;

            Globals.DEBUG_COMM_MSG(RxBufCPU, 0, RxSizeCPU);

            switch (CommandCPUType)
            {
                // Descaling answer. On success, and only while the prog form is current, the
                // descaling form (created on first use) reads the data from offset 4 and the prog
                // form opens its dialog; DescalingCommand is then cleared. Any other result leaves
                // the step queued.
                case CommandExtended:
                    if(  RxBufCPU[3] == Globals.SUCCESS)
                    {
                        if (Globals.peekCurrentFormID() == eFormID.prog)
                        {
                            FormProg01 prevForm = (FormProg01)(Globals.peekCurrentForm());
                            if (null == Globals.formDescaling)
                                Globals.formDescaling = new FormProg03Descaling();
                            Globals.formDescaling.ReceiveBufferProcess(RxBufCPU, 4);
                            prevForm.DescalingStartDialog();
                        }
                        CommunicationCPUStatus = Comm_CPU_Free;
                        CommCPUidleCounter = (Int16)IntervalCommandCPUCheckStatus;
                        DescalingCommandReset();
                    }
                    break;
                // Status is accepted only when the checksum matches; otherwise the status is
                // cleared and the bad checksum is counted.
                case CommandCPUCheckStatus_R:
                    if (ControlChecksum(RxBufCPU, RxSizeCPU) == 0)
                    {
                        getVMCStatus().SetVMCstatus(RxBufCPU);
                    }
                    else
                    {
                        getVMCStatus().ClearVMCstatusCom();
                        ComErrorCounterCk++;
                    }
                    break;

                // Sell answer: offset 2 is 'Y' (accepted), 'W' (wait) or anything else (refused),
                // offset 5 is the new VMC state, and offsets 3–4 hold the CPU price. An answer
                // without the start byte sets ComStatus to Error.
                case CommandCPUSellRequest:

                    if (RxBufCPU[0] == 42)
                    {
                        getVMCStatus().VMCstate = (eVMCState)RxBufCPU[5];

                        if (RxBufCPU[2] == (byte)'Y')
                        {
                            ComStatus = ComStatusSelRequestCheckOK;
                            getVMCStatus().SelPriceCPU = (UInt16)(RxBufCPU[3]+ (RxBufCPU[4] * (256))); // prezzo ricevuto da CPU
                        }
                        else
                        {
                            if (RxBufCPU[2] == (byte)'W')
                            {
                                ComStatus = ComStatusSelRequestCheckWait;
                            }
                            else
                            {
                                ComStatus = ComStatusSelRequestCheckKO;
                                getVMCStatus().SelPriceCPU = (UInt16)(RxBufCPU[3] + (RxBufCPU[4] * (256))); // prezzo ricevuto da CPU
                            }
                        }
                        // The price from offsets 3–4 is stored for every answer, whatever the
                        // result: bytes 44 and 1 give 300.
                        getVMCStatus().SelPriceCPU = (UInt16)(RxBufCPU[3] + (RxBufCPU[4] * (256))); // prezzo ricevuto da CPU
                    }
                    else
                    {
                        ComStatus = ComStatusError;
                    }
                    break;

                // Check answer, read like the sell answer, plus an optional credit and price flag
                // when the CPU sends longer frames.
                case CommandCPUSellRequestCheck:
                    if (RxBufCPU[0] == 42)
                    {
                        getVMCStatus().VMCstate = (eVMCState)RxBufCPU[5];

                        if (RxBufCPU[2] == (byte)'Y')
                        {
                            ComStatus = ComStatusSelRequestCheckOK;
                            getVMCStatus().SelPriceCPU = (UInt16)(RxBufCPU[3] + (RxBufCPU[4] * (256))); // prezzo ricevuto da CPU
                        }
                        else
                        {
                            if (RxBufCPU[2] == (byte)'W')
                            {
                                ComStatus = ComStatusSelRequestCheckWait;
                            }
                            else
                            {
                                ComStatus = ComStatusSelRequestCheckKO;
                                getVMCStatus().SelPriceCPU = (UInt16)(RxBufCPU[3] + (RxBufCPU[4] * (256))); // prezzo ricevuto da CPU
                            }
                        }
                        getVMCStatus().SelPriceCPU = (UInt16)(RxBufCPU[3] + (RxBufCPU[4] * (256))); // prezzo ricevuto da CPU
                        if (RxSizeCPU > 7)
                        {
                            // 24-bit credit from offsets 6–8, low byte first: 16, 39, 0 gives
                            // 10000. It is read only when the answer is longer than 7 bytes.
                            getVMCStatus().VMCcredit = RxBufCPU[6] + (UInt32)(RxBufCPU[7] * 256) + (UInt32)(RxBufCPU[8] * 65536);
                        }


                        // il prezzo autoritario arriva al return del check selezioni
                        // se il byte #10 *non* e' 0 allora il mode price e' >= 10. in questo caso il prezzo listino va inoltrato come controprova finale su Route Sp
                        if (RxSizeCPU > 11)
                        {
                            // A non-zero byte at offset 10 in an answer longer than 11 bytes marks
                            // the CPU price as received.
                            if (RxBufCPU[10] != 0)
                            {
                                getVMCStatus().SelPriceCPUreceived = true;
                            }
                        }
                    }
                    break;
                // Once the refusal is acknowledged, ComStatus returns to Init.
                case CommandCPUSellRequestCheckDeny:
                    if (RxBufCPU[0] == 42)
                    {
                        ComStatus = ComStatusInit;
                    }
                    break;
                // Start acknowledged: the VMC state comes from offset 2, the selection becomes
                // active, and ComStatus returns to Init so no further sell or check frames are
                // sent for it.
                case CommandCPUStartSelection:
                    if (RxBufCPU[0] == 42)
                    {
                        getVMCStatus().VMCstate = (eVMCState)RxBufCPU[2];
                        getVMCStatus().SetSelectionActive();
                        ComStatus = ComStatusInit; // Non dovro' piu' chiedere STATUS fino a fine Vendita
                    }
                    break;
                // An answer of 'Y' marks the reset as done with 2.
                case CommandCPUReset:
                    if (RxBufCPU[2] == (byte)'Y')
                    {
                        RequestCPUreset = 2;
                    }
                    break;
                case CommandCPUCheckForm_F:
                    break;

                case CommandCPUSetDateTime:
                    if (RxBufCPU[2] == (byte)'Y')
                    {
                        RequestSetDateTime = 2;
                    }
                    break;
                // Answer to 'P'. Only 'Y' goes on with the chain; any other answer ends the
                // exchange with RequestInitialParameter left at 0.
                case CommandCPUInitialParameters_P:
                    {
                        if (RxBufCPU[2] == (byte)'Y')
                        {
                            RequestInitialParameter = 2;
                            try
                            {
                                // Offsets 3–8 carry the year since 2000, month, day, hour, minute
                                // and second, and the system clock is set from them. An impossible
                                // date throws, the exception is ignored, and the clock is not
                                // touched.
                                DateTime tmDateTime =
                                new
                                DateTime(
                                    RxBufCPU[3] + 2000,
                                    RxBufCPU[4],
                                    RxBufCPU[5],
                                    RxBufCPU[6],
                                    RxBufCPU[7],
                                    RxBufCPU[8]
                                    );
                                getVMCStatus().LastSetDateFlag = DateChange.SetmyWinCeDate(tmDateTime);
                            }
                            catch (Exception)
                            {
                            };

                            // Module versions start at offsets 13, 15, 17 and 19 and are read only
                            // when the answer is long enough to reach each one.
                            if (RxSizeCPU > 14)
                            {
                                getVMCStatus().VersionModuleCPU = Utils.TwoLetterVersionFromByteArray(RxBufCPU, 13);
                            }
                            if (RxSizeCPU > 16)
                            {
                                getVMCStatus().VersionModulePow = Utils.TwoLetterVersionFromByteArray(RxBufCPU, 15);
                            }
                            if (RxSizeCPU > 18)
                            {
                                getVMCStatus().VersionModuleEsp = Utils.TwoLetterVersionFromByteArray(RxBufCPU, 17);
                            }
                            if (RxSizeCPU > 20)
                            {
                                getVMCStatus().VersionModuleIce = Utils.TwoLetterVersionFromByteArray(RxBufCPU, 19);
                            }

                            if( RxSizeCPU > 22)
                            {
                                // Three 32-bit values, low byte first, at offsets 21–24, 25–28 and
                                // 29–32; bytes 1, 0, 0, 0 give 1.
                                Int32 evadtsParam001 = RxBufCPU[21] + (RxBufCPU[22] << 8) + (RxBufCPU[23] << 16) + (RxBufCPU[24] << 24);
                                Int32 evadtsParam002 = RxBufCPU[25] + (RxBufCPU[26] << 8) + (RxBufCPU[27] << 16) + (RxBufCPU[28] << 24);
                                Int32 evadtsParam003 = RxBufCPU[29] + (RxBufCPU[30] << 8) + (RxBufCPU[31] << 16) + (RxBufCPU[32] << 24);
                                // A zero sum is taken to mean that no values were sent. If any of
                                // the three differs from the stored value, the data file is saved
                                // and the data-audit files are fully reset.
                                if( evadtsParam001 + evadtsParam002 + evadtsParam003 != 0)
                                {
                                    bool hasChanged = false;
                                    if (getVMCDataFile().VMCPay.EVADTS_Param[0] != evadtsParam001) hasChanged = true;
                                    if (getVMCDataFile().VMCPay.EVADTS_Param[1] != evadtsParam002) hasChanged = true;
                                    if (getVMCDataFile().VMCPay.EVADTS_Param[2] != evadtsParam003) hasChanged = true;

                                    getVMCDataFile().VMCPay.EVADTS_Param[0] = evadtsParam001;
                                    getVMCDataFile().VMCPay.EVADTS_Param[1] = evadtsParam002;
                                    getVMCDataFile().VMCPay.EVADTS_Param[2] = evadtsParam003;

                                    if (hasChanged)
                                    {
                                        getVMCDataFile().save();
                                        Globals.fullResetDataAuditFiles();
                                    }

                                }
                            }

                            // dopo aver inviato il comando P arriva la risposta
                            // accodiamo subito il comando p per il recupero dei prezzi
                            EndCommandCPU();
                            // Frees the link and arms 'p' immediately, so it goes out on the next
                            // tick ahead of any other request.
                            PrepareCommandInitialParameters_p();
                            return;
                        }
                    }
                    break;
                case CommandCPUInitialParameters_p:
                    {
                        if (RxBufCPU[2] == (byte)'Y')
                        {
                            RequestInitialParameter = 3;

                            EndCommandCPU();
                            PrepareCommandInitialParameters_a();
                            return;
                        }
                    }
                    break;

                // Any complete answer moves on: a non-'Y' answer raises the counter above zero,
                // which satisfies the second test. The version text is cleared before 'B' is
                // requested.
                case CommandCPUInitialParameters_a:
                    if (RxBufCPU[2] != (byte)'Y')
                        RequestInitialParameterCNT++;
                    if (RxBufCPU[2] == (byte)'Y' || RequestInitialParameterCNT > 0)
                    {

                        RequestInitialParameter = 4;
                        EndCommandCPU();
                        getVMCStatus().CPUVersionModules ="";
                        PrepareCommandCPUVersion_B();
                        return;
                    }
                    break;
                // Any complete answer moves the chain on, but the version text is stored only
                // after 'Y'.
                case CommandCPUVersion_B:

                    if (RxBufCPU[2] != (byte)'Y')
                        RequestInitialParameterCNT++;

                    if (RxBufCPU[2] == (byte)'Y' || RequestInitialParameterCNT > 0)
                    {
                        RequestInitialParameter = 5;
                        str = "";
                        if (RxBufCPU[2] == (byte)'Y')
                        {
                            // The version text runs from offset 4 to just before the checksum,
                            // with control bytes below 32 replaced by spaces.
                            for (i = 4; i < RxSizeCPU - 1; i++)
                            {
                                if (RxBufCPU[i] < 32)
                                {
                                    str += ' ';
                                }
                                else
                                {
                                    str += (char)(RxBufCPU[i]);
                                }
                            }

                            getVMCStatus().CPUVersionModules = str;


                        }
                        EndCommandCPU();

                        currentSelNameId = 0;
                        Globals.DEBUGMSG("** sending Z0x03");
                        // 'Z' 0x03 is sent and awaited right here, with a 500 ms busy wait; its
                        // reply lands in RxBufCPU but is not decoded. The first 'N' frame is then
                        // armed for the normal loop.
                        PrepareCommandInitialParameters_Z0x03();
                        TxAllDataCPU(1);

                        priv_waitCPUAnswer(500);
                        Globals.DEBUGMSG("** sending Z0x03::finished");
                        PrepareCommandSelDisplayName_N();
                        return;
                    }
                    break;
                // Each name acknowledged with 'Y' arms the next one. A non-'Y' answer, or the
                // answer that follows the terminator, ends the chain with an 'R' poll.
                case CommandSelDisplayName_N:
                    if (RxBufCPU[2] != (byte)'Y')
                        RequestInitialParameterCNT++;



                    if (RxBufCPU[2] == (byte)'Y' || RequestInitialParameterCNT > 0)
                    {
                        // Step 7 here means the terminator has already been acknowledged.
                        if(RequestInitialParameterCNT>0 || RequestInitialParameter == 7)
                        {
                            RequestInitialParameter = 7;                            
                            EndCommandCPU();
                            PrepareCommandCheckStatus_R();

                        }
                        else
                        {

                            // PrepareCommandSelDisplayName_N returns true once it has built the
                            // terminator frame, which moves the chain to step 7.
                            if (PrepareCommandSelDisplayName_N())
                            {
                                RequestInitialParameter = 7;
                            }
                            else
                            {

                                RequestInitialParameter = 6;

                            }
                      }
                        return;
                    }
                    break;
                // Printer answer: updates RequestPrinter from how much of PrinterString has been
                // sent, then sets the status's printer state.
                case CommandCPUPrinter:
                    DebugCounter_CCC++;
                    if (PrintBufferIndex < PrinterString.Length)
                    {
                        RequestPrinter = NeoVMCDim.RequestPrinter_MoreToSend;
                    }
                    else
                    {
                        RequestPrinter = NeoVMCDim.RequestPrinter_SentAll;
                    }
                    getVMCStatus().PrinterState = (byte)176;
                    break;
                case CommandCPUGett:

                    // 2 marks the answer as received; some branches below set it back to 1 to
                    // request the next piece at once.
                    RequestCPUGett = 2;

                    RxSizeCPUcopy = RxSizeCPU;
                    // Offset 4 bits 7 to 0 map to tubes 15 to 8, and offset 5 bits 7 to 0 to tubes
                    // 7 to 0. Flags are only ever set to true here, never cleared.
                    if (CommandCPUGettType == CommandCPUGettType_CoinMechTubes)
                    {

                        byte dim = 0;
                        dim = RxBufCPU[4];
                        if ((dim & 0x80) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[15] = true;
                        if ((dim & 0x40) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[14] = true;
                        if ((dim & 0x20) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[13] = true;
                        if ((dim & 0x10) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[12] = true;
                        if ((dim & 0x08) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[11] = true;
                        if ((dim & 0x04) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[10] = true;
                        if ((dim & 0x02) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[9] = true;
                        if ((dim & 0x01) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[8] = true;
                        dim = RxBufCPU[5];
                        if ((dim & 0x80) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[7] = true;
                        if ((dim & 0x40) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[6] = true;
                        if ((dim & 0x20) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[5] = true;
                        if ((dim & 0x10) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[4] = true;
                        if ((dim & 0x08) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[3] = true;
                        if ((dim & 0x04) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[2] = true;
                        if ((dim & 0x02) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[1] = true;
                        if ((dim & 0x01) != 0)
                            getVMCStatus().CoinMech_Tubes_FullFlag[0] = true;

                        // Coin counts for the 16 tubes, one byte each, at offsets 6–21.
                        for (dim = 0; dim < 16; dim++)
                        {
                            getVMCStatus().CoinMech_Tubes_NumCoins[dim] = RxBufCPU[6 + dim];
                        }

                        int posIndex;
                        posIndex =  22;
                        // Total coin value as 32 bits, low byte first, from offsets 22–25; C#
                        // evaluates the ++posIndex terms left to right, so bytes 16, 39, 0, 0 give
                        // 10000.
                        getVMCStatus().CoinMech_Tubes_TotalValCoins= (UInt32) (RxBufCPU[posIndex] + (RxBufCPU[++posIndex] * 256) + (RxBufCPU[++posIndex] * 65536) + (RxBufCPU[++posIndex] * 16777216));
                    }
                    else
                        if (CommandCPUGettType == CommandCPUGettType_CoinMechStatus)
                        {
                            // Same bit layout as the tube flags, marking coin types with 1; then
                            // 16 coin values of 16 bits each, low byte first, from offset 6 to
                            // offset 37.
                            byte dim = 0;
                            dim = RxBufCPU[4];
                            if ((dim & 0x80) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[15] = 1;
                            if ((dim & 0x40) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[14] = 1;
                            if ((dim & 0x20) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[13] = 1;
                            if ((dim & 0x10) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[12] = 1;
                            if ((dim & 0x08) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[11] = 1;
                            if ((dim & 0x04) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[10] = 1;
                            if ((dim & 0x02) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[9] = 1;
                            if ((dim & 0x01) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[8] = 1;
                            dim = RxBufCPU[5];
                            if ((dim & 0x80) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[7] = 1;
                            if ((dim & 0x40) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[6] = 1;
                            if ((dim & 0x20) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[5] = 1;
                            if ((dim & 0x10) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[4] = 1;
                            if ((dim & 0x08) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[3] = 1;
                            if ((dim & 0x04) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[2] = 1;
                            if ((dim & 0x02) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[1] = 1;
                            if ((dim & 0x01) != 0)
                                getVMCStatus().CoinMech_CoinsTypeCashBoxOrTube[0] = 1;

                            for (dim = 0; dim < 16; dim++)
                            {
                                getVMCStatus().CoinMech_CoinsValue[dim] = (UInt16)(RxBufCPU[6 + (dim * 2)] + (256 * RxBufCPU[6 + (dim * 2) + 1]));
                            }
                        }
                        else
                            if (CommandCPUGettType == CommandCPUGettType_GetDataAuditSelecta)
                            {
                                // Copies the payload from offset 4 to the end of the frame,
                                // checksum included, into RxBufCPUcopy.
                                for (int k = 0; k < RxSizeCPUcopy - 4; k++)
                                    RxBufCPUcopy[k] = RxBufCPU[k + 4];

                                // An answer shorter than 10 bytes repeats the request with the
                                // same type and parameter.
                                if (RxSizeCPU < 10)
                                {
                                    RequestCPUGett = 1;
                                }
                            }
                            else
                                if (CommandCPUGettType == CommandCPUGettType_LavaggioSanitario)
                                {
                                    // Copies the two result bytes from offsets 4 and 5.
                                    RxBufCPUcopy[0] = RxBufCPU[4];
                                    RxBufCPUcopy[1] = RxBufCPU[5];
                                }
                                else
                                    if (CommandCPUGettType == CommandCPUGettType_XtraGetNumConnected)
                                    {
                                        // Counts the low three bits of the mask: a mask of 0x05
                                        // gives 2 connected units.
                                        getVMCStatus().XtraConnectedNum = 0;
                                        getVMCStatus().XtraConnectedMask = RxBufCPU[4];
                                        if ((getVMCStatus().XtraConnectedMask & 0x04) != 0) getVMCStatus().XtraConnectedNum += 1;
                                        if ((getVMCStatus().XtraConnectedMask & 0x02) != 0) getVMCStatus().XtraConnectedNum += 1;
                                        if ((getVMCStatus().XtraConnectedMask & 0x01) != 0) getVMCStatus().XtraConnectedNum += 1;
                                    }
                                    else
                                        if (CommandCPUGettType == CommandCPUGettType_EvaDtsGetRecord)
                                        {
                                            // Record data sits from offset 5 up to the checksum,
                                            // which is RxSizeCPU − 6 bytes; anything past the
                                            // 100000-byte buffer is dropped.
                                            for (int k = 0; k < (RxSizeCPU - 5 - 1) && EvaDtsArrayIndex < EvaDtsArray.Length; k++)
                                            {
                                                EvaDtsArray[EvaDtsArrayIndex++] = RxBufCPU[k + 5];
                                            }


                                            // 0 at offset 4 means more records follow, so the next
                                            // one is requested at once. Any other value ends the
                                            // download, and that value is kept in RxBufCPUcopy[4].
                                            if (0 == RxBufCPU[4])
                                            {
                                                EvaDtsSequenceNumber++;
                                                RequestCPUGett = 1;
                                            }
                                            else
                                            {
                                                RxBufCPUcopy[4] = RxBufCPU[4];
                                                Flag_isDataAuditFromCpuActive = false;
                                                CommandCPUGettType = 0;
                                            }
                                        }
                                        else
                            if (CommandCPUGettType == CommandCPUGettType_ManualEjectCoin)
                            {
                                // Coin eject is acknowledged without data, and both the type and
                                // the request flag go back to 0.
                                Globals.DEBUGMSG("Answer at CommandCPUGettType_ManualEjectCoin");
                                CommandCPUGettType = 0;
                                RequestCPUGett = 0;
                            }
                            else
                             if (CommandCPUGettType == CommandCPUGettType_TMON_WRITE_XML)
                            {
                                // TMON write: the CPU pushes XML in chunks. Each answer advances
                                // the sequence number, a non-zero byte at offset 4 marks the last
                                // chunk, and the data from offset 5 is appended to
                                // TMON_File_Buffer.
                                TMON_SequenceNumber++;
                                if (RxBufCPU[4] == 0)
                                {
                                    TMON_flag_last_packet = false;
                                }
                                else
                                {
                                    TMON_flag_last_packet = true;
                                }
                                // Stops one byte before the end of the buffer, leaving room for
                                // the terminator.
                                for (int k = 0; k < (RxSizeCPU - 5 - 1) && TMON_File_Buffer_index < TMON_File_Buffer.Length - 1; k++)
                                {
                                    TMON_File_Buffer[TMON_File_Buffer_index++] = RxBufCPU[k + 5];
                                }

                                if (TMON_flag_last_packet)
                                {
                                    // After the last chunk the XML is zero-terminated and parsed
                                    // by the data file; a non-empty return string is an error
                                    // message. TMON_status is freed either way.
                                    TMON_File_Buffer[TMON_File_Buffer_index] = 0; // Ersatz pour \0
                                        bool flag_reload_data_alarm_MESS = false;
                                        bool flag_sendBack_XML_to_TMON = false;
                                        string TMON_ret_write_procedure = getVMCDataFile().TMON_parse_XML_received(ref flag_reload_data_alarm_MESS,ref flag_sendBack_XML_to_TMON);
                                        if (TMON_ret_write_procedure != "")
                                        {
                                            Globals.DEBUGMSG("VMCCom::1527  ERR = " + TMON_ret_write_procedure);

                                        }
                                        TMON_status = TMON_status_FREE;
                                    if (TMON_ret_write_procedure == "")
                                    {
                                    // C'è la nevessità di reinviare il file al TMON
                                        if (flag_sendBack_XML_to_TMON == true)
                                        {
                                            // The parser asked for the result to be sent back: the
                                            // transfer switches to a read from chunk zero, and it
                                            // is queued at once.
                                            Globals.DEBUGMSG("VMCCom::1527  sending back data to TMON");
                                            CommandCPUGettType = CommandCPUGettType_TMON_READ_XML;
                                            TMON_CPU_request_type = NeoVMCDim.VMC_REQUEST_TMON_READ_MSG_Layout;
                                            TMON_File_Buffer_index = 0;
                                            TMON_SequenceNumber = 0;
                                            TMON_status = TMON_status_IN_PROGRESS;
                                            TMON_timer_timeout = 0;
                                            getVMCStatus().TMON_CPU_request = 0;
                                            RequestCPUGett = 1;
                                        }

                                    if (flag_reload_data_alarm_MESS == true)
                                        {

                                            
                                            
                                            // When a reload was asked for, the exchange is closed
                                            // here, data file and locale are reloaded, and the
                                            // return skips the common EndCommandCPU at the end.
                                            EndCommandCPU();

                                            Globals.DEBUGMSG("VMCCom::1527  reloading DA2");
                                            Globals.reloadDataFile();
                                            Globals.reloadLocale();
                                            bNeedReloadFromTMON = flag_reload_data_alarm_MESS;

                                            
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // Se qualcosa è andato male manda messaggio al TMON
                                        CommandCPUGettType = CommandCPUGettType_TMON_SEND_RESULT_CPU;
                                        // A parse error is reported back through a
                                        // TMON_SEND_RESULT_CPU frame carrying the VMC_Err_In_AP
                                        // code.
                                        CommandCPUGettParam = (ushort)(NeoVMCDim.VMC_Err_In_AP);
                                        RequestCPUGett = 1;

                                    }
                                }

                            }
                            else
                             if (CommandCPUGettType == CommandCPUGettType_TMON_SEND_RESULT_CPU)
                            {
                                // The result report is acknowledged, which ends the TMON transfer.
                                TMON_status = TMON_status_FREE;
                            }
                            else
                                if (CommandCPUGettType == CommandCPUGettType_TMON_READ_XML)
                            {
                                // Read chunk acknowledged. This handler does not set
                                // RequestCPUGett again, so the next chunk goes out only when a new
                                // TMON request arrives; TMON_status stays IN_PROGRESS, so that
                                // request continues at the current index.
                                TMON_SequenceNumber++;
                                if (TMON_flag_last_packet == true)
                                {
                                    TMON_status = TMON_status_FREE;                                    
                                }
                            }


                    break;
                // Accepted only if the start byte, the 'K' echo at offset 2, the 0x30 sub-command
                // at offset 3 and the pending sub-command all match. The warmup state is then set
                // to WAIT, and both command fields are cleared.
                case CommandCPUWithSubcommand:
                    if (RxBufCPU[0] == 42 && RxBufCPU[2] == CommandCPUWithSubcommand && CommandCPUSubCommandSellWarmup == RxBufCPU[3] && CommandCPUSubCommand == CommandCPUSubCommandSellWarmup)
                    {
                        Globals.DEBUGMSG("Receive Answer to SelWarmup Cmd");

                        byte resultOfWarmupCmd = RxBufCPU[4];
                        getVMCDataFile().SelectionWarmupState = VMCdataFile.SEL_WARMUP_STATE_WAIT;

                        CommandCPUType = CommandCPUSubCommand = 0;
                    }

                    break;
                // For 'Z' answers, offset 1 is the length and offset 2 the sub-command. Only 0x01
                // (snack availability) is decoded, by the global snack-selection state.
                case CommandZ:

                    {
                        Globals.DEBUGMSG("rcv #Z len=" + RxBufCPU[1].ToString() + " cmd=" + RxBufCPU[2].ToString("X2"));

                        eZCommand CPU_COMMAND = (eZCommand)( RxBufCPU[2] ) ;
                        if(CPU_COMMAND == eZCommand.z0x01_snackGetSelAvailability)
                        {
                            // Availability is rechecked only when the snack state accepts the
                            // answer; RxCurrentCPU passes the number of bytes received.
                            if (Globals.statoSelezioniSnack.parseCPUAnswer(RxBufCPU, RxCurrentCPU))
                            {
                                getVMCStatus().CheckAllSelectionAvailability("z0x01");
                            }
                        }
                    }
                    break;
            }

            // Common exit: frees the link, except for cases that returned early after arming their
            // follow-up command.
            EndCommandCPU();
        }

        #endregion




        /// <summary>
        /// Returns 0 when the last of the bufSize bytes equals the 8-bit sum of all the bytes
        /// before it, and 1 otherwise, the receive-side counterpart of EvalChecksum.
        /// </summary>
        private byte ControlChecksum(byte[] myBuf, ushort bufSize)
        {
            byte sum = 0;
            for (ushort i = 0; i < bufSize - 1; i++)
            {
                sum += (myBuf[i]);
            }
            if (sum != myBuf[bufSize - 1])
            {
                return 1;
            }
            return 0;
        }


        #endregion


        #region Funzione: InitCom

        /// <summary>
        /// Touch board on COM4 at 9600 baud and CPU on COM2 at 115200, both with a 1 ms read
        /// timeout and DTR and RTS off. Only the touch port is opened here.
        /// </summary>
        private void InitCom()
        {
            serialTouch = new SerialPort("COM4", 9600);

            serialTouch.ReadTimeout = 1;
            serialTouch.DtrEnable = false;// aggiunto per disattivare il comando DTR che 
                                          // a volte blocca il driver di comunicazione
            serialTouch.RtsEnable = false;
            serialTouch.Open();
            // Drops anything the board sent before the port was ready, so the first frame starts
            // clean.
            if (serialTouch.BytesToRead > 0) serialTouch.ReadExisting();
            EnableCommTouch();
            
            string COMMCPU_COMPORT_VALUE = "COM2";
            serialCPU = new SerialPort(COMMCPU_COMPORT_VALUE, 115200);
            serialCPU.ReadTimeout = 1;
            serialCPU.DtrEnable = false; // aggiunto per disattivare il comando DTR che 
                                         // a volte blocca il driver di comunicazione
            serialCPU.RtsEnable = false;

         
            // Sends the touch board its setup frame before the timer starts.
            PCAP_Led_TX_initialParameters();


            myInterruptTimer = new System.Windows.Forms.Timer();
            // 100 ms per tick; every tick-based count in the class (receive timeouts, idle
            // polling, key release) is measured in these ticks.
            myInterruptTimer.Interval = 100;
            myInterruptTimer.Tick += new EventHandler(myInterruptTimerTick);
            // A second handler refreshes the memory statistics on every tick, independently of the
            // communication handler.
            myInterruptTimer.Tick += delegate { Globals.osMemoryInformation.update(Globals.getTimeNowMSec()); };
            myInterruptTimer.Enabled = true;
        }

        #endregion

        /// <summary>
        /// Timer handler. Price recovery takes priority when its conditions hold; next comes the
        /// TMON inactivity watchdog, then one step of the CPU link and one pass over the keypad,
        /// and finally the user form's own timer.
        /// </summary>
        private void myInterruptTimerTick(object sender, EventArgs e)
        {
            // When the CPU reports new prices and the link is free, and the machine is available,
            // in error, waiting for temperature or in energy saving, the whole recovery runs
            // synchronously and the tick ends there.
            if (getVMCStatus().hasCPUReceivedNewPrices() && CommunicationCPUStatus == Comm_CPU_Free)
            {
                switch (getVMCStatus().VMCstate)
                {
                    case eVMCState.Disponibile:
                    case eVMCState.Errore:
                    case eVMCState.AttesaTemperatura:
                    case eVMCState.EnergySaving:
                        myInterruptTimer.Enabled = false;
                        priv_handleRecuperoPrezziDaCPU();
                        myInterruptTimer.Enabled = true;
                        return;
                }
            }

            // Watchdog: with the last activity at 5000 ms, the transaction is ended on the first
            // tick after 15000 ms, and the time is reset to 0 so it fires only once.
            if (lastTimeTMONWasActiveMSec > 0 && Globals.getTimeNowMSec() > lastTimeTMONWasActiveMSec + TMON_ACTIVITY_TIMEOUT_MSec)
            {
                lastTimeTMONWasActiveMSec = 0;
                Globals.endTMONTransaction();
            }

            try
            {
                myInterruptTimer.Enabled = false;
                GestioneCommCPU();
                GestioneSchedaTastiLuceX2();

                if (Globals.peekCurrentFormID() == eFormID.user)
                {
                    Form40LuceX2 userForm = (Form40LuceX2)(Globals.peekCurrentForm());
                    if (userForm.myTimerEnabled)
                    {
                        // The user form's counter wraps to 0 when it reaches int.MaxValue.
                        if (userForm.TimerForm != int.MaxValue)
                            userForm.TimerForm++;
                        else
                            userForm.TimerForm = 0;

                        // The form's tick runs only while the link is free, or at any time during
                        // descaling.
                        if (CommunicationCPUStatus == Comm_CPU_Free)
                            userForm.myTimerTick(null, null);

                        if (getVMCStatus().IsVMCInDescaling())
                            userForm.myTimerTick(null, null);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception in the tick discards buffered input and output on both ports;
                // errors while discarding are ignored.
                try
                {
                    if (serialCPU != null)
                    {
                        serialCPU.DiscardInBuffer();
                        serialCPU.DiscardOutBuffer();
                        serialCPU.ReadExisting();
                    }
                    if (serialTouch != null)
                    {
                        serialTouch.DiscardInBuffer();
                        serialTouch.DiscardOutBuffer();
                        serialTouch.ReadExisting();
                    }
                }
                catch (Exception)
                {
                }
            }
            // The timer is enabled again whether or not the tick body failed.
            myInterruptTimer.Enabled = true;
        }


        #region setup

        /// <summary>
        /// Abilita la seriale CPU
        /// </summary>
        public byte EnableCommCPU()
        {
            // Opens the CPU port, drops stale input and makes the link ready for polling. It is
            // called once by the constructor.
            CommCPUEnableFlag = 1;
            serialCPU.Open();
            if (serialCPU.BytesToRead > 0) serialCPU.ReadExisting();
            CommunicationCPUStatus = Comm_CPU_Free;
            CommCPUidleCounter = (Int16)IntervalCommandCPUCheckStatus;
            return 0;
        }

        /// <summary>
        /// Disabilita la seriale CPU
        /// </summary>
        public byte DisableCommCPU()
        {
            // Clears all status, drains the port and closes it; GestioneCommCPU does nothing while
            // the flag is 0.
            CommCPUEnableFlag = 0;
            ClearCommunicationStatus();
            if (serialCPU.BytesToRead > 0) serialCPU.ReadExisting();
            serialCPU.Close();
            return 0;
        }

        /// <summary>
        /// Wipes the full VMC status and puts both the link and the selection state machine back at
        /// their start.
        /// </summary>
        private void ClearCommunicationStatus()
        {
            VMCstatus stato = getVMCStatus();

            stato.ClearVMCstatusFull();
            CommunicationCPUStatus = Comm_CPU_Free;
            CommCPUidleCounter = (Int16)IntervalCommandCPUCheckStatus;
            ComStatus = ComStatusInit;
        }
        #endregion

        #region Task
        /// <summary>
        /// Task principale della gestione seriale verso CPU
        /// </summary>
        private void GestioneCommCPU()
        {
            // if we disable communication we exit
            if (CommCPUEnableFlag == 0)
            {
                return;
            }


            // modalita' normale di funzionamento
            if (CommunicationCPUStatus == Comm_CPU_Free)
            {
                // At most one command is armed per free tick, in this order: reset, form change,
                // descaling, pending warmup, selection request, 'G', date and time, startup
                // parameters, TMON, then idle polling. A request lower in the list waits while any
                // request above it is pending.
                if (RequestCPUreset == 1)
                {
                    RequestCPUreset = 0;
                    PrepareCommandCPUReset();
                }
                else if (OldForm != Globals.peekCurrentFormID())
                {
                    // Reports the new form and remembers it, so each change is sent once.
                    PrepareCommandShareCurrentForm();
                    OldForm = Globals.peekCurrentFormID();
                }
                else if (VMCcom.eDescalingState.None != DescalingCommand)
                {
                    // Descaling stays queued until a successful answer clears it, so it is sent
                    // again on every free tick until then.
                    PrepareCommandDescalingRequest(DescalingCommand);
                }
                else if (VMCdataFile.SEL_WARMUP_STATE_TOSEND == getVMCDataFile().SelectionWarmupState)
                {
                    // Sends the warmup command once, marks it as waiting and starts the data
                    // file's warmup timeout.
                    PrepareCommandSellWarmup();
                    getVMCDataFile().SelectionWarmupState = VMCdataFile.SEL_WARMUP_STATE_WAIT;

                    getVMCDataFile().SelectionWarmupCommandTimeoutSet();
                }
                else
                    if (getVMCStatus().isSelectionRequestToCPU())
                    {
                        byte warmUpState = getVMCDataFile().SelectionWarmupState;// Temperature Control

                        if (ComStatus == ComStatusInit)
                        {
                            // A new request starts with the 'V' sell frame.
                            PrepareCommandSellRequest();
                        }
                        else if (ComStatus == ComStatusSelRequestWarmup)
                        {
                            // While the warmup runs, 'R' polls keep the status fresh. When the
                            // data file reports the cycle as ended, the selection's warmup mark is
                            // set and the start frame is sent.
                            if (VMCdataFile.SEL_WARMUP_STATE_WAIT == warmUpState)
                            {
                                PrepareCommandCheckStatus_R();
                            }
                            else if (VMCdataFile.SEL_WARMUP_STATE_ENDCYCLE == warmUpState)
                            {
                                Globals.DEBUGMSG("Selection warmup activated and complete");

                                if (getVMCStatus().getSelectionPressed() != 0x00)
                                    getVMCDataFile().SelectionWarmupBySelection(getVMCStatus().getSelectionPressed(), true);
                                PrepareCommandStartSelection();
                                getVMCDataFile().SelectionWarmupReset();
                            }

                        }
                        else if (ComStatus == ComStatusSelRequestCheckWait)
                        {
                            // The CPU asked to wait, so 'v' checks repeat until the answer is 'Y'
                            // or a refusal.
                            PrepareCommandSellRequestCheck();
                        }
                        else if (ComStatus == ComStatusSelRequestCheckOK)// sulla risposta PrepareCommandSellRequest() ---> VMC di la SEL OK
                        {
                            // With no warmup in progress, a selection that needs one queues the
                            // warmup command (sent next tick by the branch above); otherwise 'S'
                            // starts it. In any other warmup state nothing is sent.
                            if (VMCdataFile.SEL_WARMUP_STATE_IDLE == warmUpState)
                            {
                                if (getVMCDataFile().SelectionWarmupBySelection(getVMCStatus().getSelectionPressed(), false))
                                {
                                    getVMCDataFile().SelectionWarmupState = VMCdataFile.SEL_WARMUP_STATE_TOSEND;
                                    ComStatus = ComStatusSelRequestWarmup;
                                    Globals.DEBUGMSG("Selection warmup activated");
                                }
                                else
                                {
                                    PrepareCommandStartSelection();
                                }
                            }
                        }
                        else
                        {
                            // KO, Deny, Error and any other state just poll with 'R' until other
                            // code changes ComStatus.
                            PrepareCommandCheckStatus_R();
                        }
                    }
                    else if (RequestCPUGett == 1)
                    {
                        // The flag is cleared before the frame is built; the answer sets it to 2,
                        // and some branches set it back to 1.
                        RequestCPUGett = 0;
                        PrepareCommandGett();
                    }
                    else if (RequestSetDateTime == 1)
                    {
                        RequestSetDateTime = 0;
                        PrepareCommandSetDateTime();
                    }
                    else if (RequestInitialParameter == 1)
                    {
                        RequestInitialParameter = 0;
                        PrepareCommandInitialParameters_P();
                    }
                    else if (getVMCStatus().TMON_CPU_request != VMCstatus.TMON_request_NOT_USED)
                    {
                        // If Globals does not allow a new transaction yet, the request is only
                        // logged and stays pending for a later tick.
                        if( !Globals.canStartTMONTransaction())
                        {
                            Globals.DEBUGMSG("TMON: cpu requeset type=" + TMON_CPU_request_type);
                        }
                        else
                        {
                            lastTimeTMONWasActiveMSec = Globals.getTimeNowMSec();
                            Globals.startTMONTransaction();
                            TMON_CPU_request_type =
                            getVMCStatus().TMON_CPU_request;
                            Globals.DEBUGMSG("TMON: cpu requeset type=" + TMON_CPU_request_type);

                            // A write lets the CPU push XML to this side; any other request code
                            // is served as a read.
                            if (TMON_CPU_request_type == NeoVMCDim.VMC_REQUEST_TMON_WRITE_MSG)
                            {
                                Globals.DEBUGMSG("TMON: TMON_CPU_request_WRITE_XML");
                                CommandCPUGettType = CommandCPUGettType_TMON_WRITE_XML;
                            }
                            else
                            {
                                // The answer XML is rebuilt only when no transfer is in progress,
                                // so a request arriving mid-transfer continues the buffer already
                                // being sent.
                                if (TMON_status == TMON_status_FREE)
                                {
                                    if (TMON_CPU_request_type == NeoVMCDim.VMC_REQUEST_TMON_READ_MSG_SELECTIONS_Layout)
                                    {
                                        getVMCDataFile().TMON_answer_SELECTION(getVMCStatus().TMON_CPU_selNum); // Load Answer
                                    }
                                    else
                                    {
                                        getVMCDataFile().TMON_answer_CONFIG();  // Load Answer
                                    }
                                }

                                CommandCPUGettType = CommandCPUGettType_TMON_READ_XML;
                            }


                            // A fresh transfer starts at index and sequence zero; one already in
                            // progress keeps both values.
                            if (TMON_status == TMON_status_FREE)
                            {
                                TMON_File_Buffer_index = 0;
                                TMON_SequenceNumber = 0;
                                TMON_status = TMON_status_IN_PROGRESS;
                            }
                            getVMCStatus().TMON_CPU_request = VMCstatus.TMON_request_NOT_USED;
                            TMON_timer_timeout = 0;
                            PrepareCommandGett();
                        }
                    }
                    else
                    {
                        // The counter starts at 0 after each command, so the 'R' poll is armed on
                        // the fourth idle tick in a row. Until then, a machine that is available
                        // with Xtra enabled may send a snack availability request.
                        CommCPUidleCounter++;
                        if (CommCPUidleCounter > 3)
                        {
                            PrepareCommandCheckStatus_R();
                        }
                        else if (getVMCStatus().VMCstate == eVMCState.Disponibile && getVMCStatus().XtraStatus == NeoVMCDim.XTRA_STATUS_ON_IF_DEFINED)
                        {
                            Globals.statoSelezioniSnack.sendRequestToCPUIfNeeded(this);
                        }
                    }
            }

            // DO THE COMM TASK
            GestioneTxRxCPU();
        }


        #endregion
        #region SERIAL Variables



        /// <summary>
        /// Re-enables touch reading and drops any bytes that arrived while it was off.
        /// </summary>
        public byte EnableCommTouch()
        {
            CommTouchEnableFlag = 1;
            if (serialTouch.BytesToRead > 0) serialTouch.ReadExisting();
            return 0;

        }

        /// <summary>
        /// Stops reading the touch port; keys queued in VMCstatus are still handled.
        /// </summary>
        public byte DisableCommTouch()
        {
            CommTouchEnableFlag = 0;
            return 0;

        }



        /// <summary>
        /// Lights every LED and sets the remembered A byte to 0, so the next PCAP_Led_TX_output
        /// call finds a difference and sends.
        /// </summary>
        public void PCAP_LedTurnAllLeds_ON_forced()
        {
            PCAP_Led_status_A = 255;
            PCAP_Led_status_B = 255;
            PCAP_Led_status_C = 255;
            PCAP_Led_status_A_sent = 0;
        }

        /// <summary>
        /// Starts from all LEDs lit and turns off the LED of each unavailable selection among the
        /// first 24; flag index k controls selection k + 1.
        /// </summary>
        public void PCAP_Led_TurnOnOrOFFBasedOnSelAvailability()
        {
            // pulizia iniziale da parte di chi chiama

            PCAP_Led_status_A = 255;
            PCAP_Led_status_B = 255;
            PCAP_Led_status_C = 255;

            // pacchetto 1
            if (!getVMCStatus().SelectionsAvailabilityFlags[0])
            {
                PCAP_Led_status_A &= 0xfe;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[1])
            {
                PCAP_Led_status_A &= 0xfd;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[2])
            {
                PCAP_Led_status_A &= 0xfb;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[3])
            {
                PCAP_Led_status_A &= 0xf7;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[4])
            {
                PCAP_Led_status_A &= 0xef;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[5])
            {
                PCAP_Led_status_A &= 0xdf;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[6])
            {
                PCAP_Led_status_A &= 0xbf;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[7])
            {
                PCAP_Led_status_A &= 0x7f;
            }

            // pacchetto 2
            if (!getVMCStatus().SelectionsAvailabilityFlags[8])
            {
                PCAP_Led_status_B &= 0xfe;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[9])
            {
                PCAP_Led_status_B &= 0xfd;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[10])
            {
                PCAP_Led_status_B &= 0xfb;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[11])
            {
                PCAP_Led_status_B &= 0xf7;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[12])
            {
                PCAP_Led_status_B &= 0xef;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[13])
            {
                PCAP_Led_status_B &= 0xdf;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[14])
            {
                PCAP_Led_status_B &= 0xbf;
            }

            if (!getVMCStatus().SelectionsAvailabilityFlags[15])
            {
                PCAP_Led_status_B &= 0x7f;
            }

            // pacchetto 3
            if (!getVMCStatus().SelectionsAvailabilityFlags[16])
            {
                PCAP_Led_status_C &= 0xfe;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[17])
            {
                PCAP_Led_status_C &= 0xfd;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[18])
            {
                PCAP_Led_status_C &= 0xfb;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[19])
            {
                PCAP_Led_status_C &= 0xf7;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[20])
            {
                PCAP_Led_status_C &= 0xef;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[21])
            {
                PCAP_Led_status_C &= 0xdf;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[22])
            {
                PCAP_Led_status_C &= 0xbf;
            }
            if (!getVMCStatus().SelectionsAvailabilityFlags[23])
            {
                PCAP_Led_status_C &= 0x7f;
            }
        }

        public void PCAP_LedTurnAllLeds_OFF()
        {
            PCAP_Led_status_A = 0;
            PCAP_Led_status_B = 0;
            PCAP_Led_status_C = 0;
        }

        /// <summary>
        /// Lights one LED: selection 10 sets 0x02 in byte B. Values outside 1 to 24 change nothing.
        /// </summary>
        public void PCAP_Led_TurnSingleSelection_ON(byte currentSel)
        {
            switch (currentSel)
            {
                case 1: PCAP_Led_status_A |= 0x01;
                    break;
                case 2: PCAP_Led_status_A |= 0x02;
                    break;
                case 3: PCAP_Led_status_A |= 0x04;
                    break;
                case 4: PCAP_Led_status_A |= 0x08;
                    break;
                case 5: PCAP_Led_status_A |= 0x10;
                    break;
                case 6: PCAP_Led_status_A |= 0x20;
                    break;
                case 7: PCAP_Led_status_A |= 0x40;
                    break;
                case 8: PCAP_Led_status_A |= 0x80;
                    break;
                    // -----
                case 9: PCAP_Led_status_B |= 0x01;
                    break;
                case 10: PCAP_Led_status_B |= 0x02;
                    break;
                case 11: PCAP_Led_status_B |= 0x04;
                    break;
                case 12: PCAP_Led_status_B |= 0x08;
                    break;
                case 13: PCAP_Led_status_B |= 0x10;
                    break;
                case 14: PCAP_Led_status_B |= 0x20;
                    break;
                case 15: PCAP_Led_status_B |= 0x40;
                    break;
                case 16: PCAP_Led_status_B |= 0x80;
                    break;
                    // -----
                case 17: PCAP_Led_status_C |= 0x01;
                    break;
                case 18: PCAP_Led_status_C |= 0x02;
                    break;
                case 19: PCAP_Led_status_C |= 0x04;
                    break;
                case 20: PCAP_Led_status_C |= 0x08;
                    break;
                case 21: PCAP_Led_status_C |= 0x10;
                    break;
                case 22: PCAP_Led_status_C |= 0x20;
                    break;
                case 23: PCAP_Led_status_C |= 0x40;
                    break;
                case 24: PCAP_Led_status_C |= 0x80;
                    break;
                    // -----
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns off one LED by clearing its bit: selection 10 clears 0x02 in byte B. Values
        /// outside 1 to 24 change nothing.
        /// </summary>
        public void PCAP_Led_TurnSingleSelection_OFF(byte currentSel)
        {
            switch (currentSel)
            {
                case 1: PCAP_Led_status_A &= 0xfe;
                    break;
                case 2: PCAP_Led_status_A &= 0xfd;
                    break;
                case 3: PCAP_Led_status_A &= 0xfb;
                    break;
                case 4: PCAP_Led_status_A &= 0xf7;
                    break;
                case 5: PCAP_Led_status_A &= 0xef;
                    break;
                case 6: PCAP_Led_status_A &= 0xdf;
                    break;
                case 7: PCAP_Led_status_A &= 0xbf;
                    break;
                case 8: PCAP_Led_status_A &= 0x7f;
                    break;
                    // -----
                case 9: PCAP_Led_status_B &= 0xfe;
                    break;
                case 10: PCAP_Led_status_B &= 0xfd;
                    break;
                case 11: PCAP_Led_status_B &= 0xfb;
                    break;
                case 12: PCAP_Led_status_B &= 0xf7;
                    break;
                case 13: PCAP_Led_status_B &= 0xef;
                    break;
                case 14: PCAP_Led_status_B &= 0xdf;
                    break;
                case 15: PCAP_Led_status_B &= 0xbf;
                    break;
                case 16: PCAP_Led_status_B &= 0x7f;
                    break;
                    // -----
                case 17: PCAP_Led_status_C &= 0xfe;
                    break;
                case 18: PCAP_Led_status_C &= 0xfd;
                    break;
                case 19: PCAP_Led_status_C &= 0xfb;
                    break;
                case 20: PCAP_Led_status_C &= 0xf7;
                    break;
                case 21: PCAP_Led_status_C &= 0xef;
                    break;
                case 22: PCAP_Led_status_C &= 0xdf;
                    break;
                case 23: PCAP_Led_status_C &= 0xbf;
                    break;
                case 24: PCAP_Led_status_C &= 0x7f;
                    break;
                    // -----
                default:
                    break;
            }
        }



        /// <summary>
        /// Sends the LED frame when forced, or when any LED byte or the VMC state differs from what
        /// was last sent. The frame is 8 bytes: 42, 'I', length, A, B, C, state and the checksum.
        /// </summary>
        public void PCAP_Led_TX_output(bool bForceSend)
        {
            bool bMustBeSent = false;
            if (bForceSend)
            {
                bMustBeSent = true;
            }
            else
                if ((PCAP_Led_status_A != PCAP_Led_status_A_sent)
                        || (PCAP_Led_status_B != PCAP_Led_status_B_sent)
                        || (PCAP_Led_status_C != PCAP_Led_status_C_sent)
                        || (getVMCStatus().VMCstate != PCAP_vmc_status_sent))
            {
                bMustBeSent = true;
            }

            if (bMustBeSent)
            {
                // In the prog form the board is sent the Programmazione state instead of the real
                // one.
                if (Globals.peekCurrentFormID() == eFormID.prog)
                    PCAP_vmc_status_sent = eVMCState.Programmazione;
                else
                    PCAP_vmc_status_sent = getVMCStatus().VMCstate;

                TouchBytes_tx_size = 0;
                TouchBytesTX[TouchBytes_tx_size++] = 42;// '*'
                TouchBytesTX[TouchBytes_tx_size++] = (byte)'I';
                TouchBytesTX[TouchBytes_tx_size++] = 0;
                TouchBytesTX[TouchBytes_tx_size++] = PCAP_Led_status_A;
                TouchBytesTX[TouchBytes_tx_size++] = PCAP_Led_status_B;
                TouchBytesTX[TouchBytes_tx_size++] = PCAP_Led_status_C;
                TouchBytesTX[TouchBytes_tx_size++] = (byte)PCAP_vmc_status_sent;
                TouchBytesTX[2] = (byte)(TouchBytes_tx_size + 1);

                TouchBytesTX[TouchBytes_tx_size++] = EvalChecksum(TouchBytesTX, TouchBytes_tx_size - 1);

                serialTouch.Write(TouchBytesTX, 0, TouchBytes_tx_size);

                // Only the LED bytes are remembered here; the sent state was already recorded
                // above.
                PCAP_Led_status_A_sent = PCAP_Led_status_A;
                PCAP_Led_status_B_sent = PCAP_Led_status_B;
                PCAP_Led_status_C_sent = PCAP_Led_status_C;

                Globals.DEBUGMSG("PCAP = 0x" + PCAP_Led_status_A_sent.ToString("X2") + ", 0x" + PCAP_Led_status_B_sent.ToString("X2") + ", 0x" + PCAP_Led_status_C_sent.ToString("X2"));
            }
        }

        /// <summary>
        /// Picks debug mode when DisplayDebug is 0x93 and key-press mode otherwise, then sends the
        /// setup frame.
        /// </summary>
        public void PCAP_Led_TX_initialParameters()
        {
            if (getVMCDataFile().VMCxxx.DisplayDebug == 0x93/* == 147*/)
                PCAP_sw_mode = PCAP_SW_MODE_DEBUGPC;
            else
                PCAP_sw_mode = PCAP_SW_MODE_KEYPRESSED;
            
            PCAP_Led_TX_initialParametersExtended(PCAP_sw_mode);
        }

        /// <summary>
        /// Sends the setup frame in key-press mode whatever DisplayDebug holds.
        /// </summary>
        public void PCAP_Led_TX_initialParameters_ForceNoDebug()
        {
                PCAP_sw_mode = PCAP_SW_MODE_KEYPRESSED;
            PCAP_Led_TX_initialParametersExtended(PCAP_sw_mode);
        }


        /// <summary>
        /// Touch-board setup frame of 7 bytes: 42, 'P', length, mode, beep mode, bit timing and the
        /// checksum. The board answers with a 'P' frame carrying its version and pad count.
        /// </summary>
        private void PCAP_Led_TX_initialParametersExtended(byte mode)
        {
            TouchBytes_tx_size = 0;
            TouchBytesTX[TouchBytes_tx_size++] = 42;// '*'
            TouchBytesTX[TouchBytes_tx_size++] = (byte)'P';
            TouchBytesTX[TouchBytes_tx_size++] = 0;
            TouchBytesTX[TouchBytes_tx_size++] = mode;
            TouchBytesTX[TouchBytes_tx_size++] = PCAP_beep_mode;
            TouchBytesTX[TouchBytes_tx_size++] = 0xA5; // bit timing: 0xA5 for production board @12Mhz XT
            TouchBytesTX[2] = (byte)(TouchBytes_tx_size + 1);

            TouchBytesTX[TouchBytes_tx_size++] = EvalChecksum(TouchBytesTX, TouchBytes_tx_size - 1);
            serialTouch.Write(TouchBytesTX, 0, TouchBytes_tx_size);
        }

        /// <summary>
        /// Descaling frame: 35, 'X', 6, sub-command 0, the step value and the checksum, expecting
        /// 12 bytes back with the extra per-byte delay set to 2.
        /// </summary>
        private void PrepareCommandDescalingRequest( VMCcom.eDescalingState cmd)
        {
            byte dim = 0;

            CommandCPUType = CommandExtended;
            TxBufCPU[dim++] = 35;
            TxBufCPU[dim++] = CommandCPUType;
            dim++;
            TxBufCPU[dim++] = ExtendedSubCmdDescaling;
            TxBufCPU[dim++] = (byte)(cmd);
            TxBufCPU[2] = (byte)(dim + 1);
            TxBufCPU[dim++] = EvalChecksum(TxBufCPU, dim - 1);
            PrepareCommandTx(dim, 12, 5);
            Additional_microDelayTx = 2;
            NumCheckRequest = 0;
            getVMCStatus().SRQ_ItemNumClear();

            // While the prog form is current, the frame bytes are written in decimal to its debug
            // output.
            if (Globals.peekCurrentFormID() == eFormID.prog)
            {
                FormProg01 currForm = (FormProg01)(Globals.peekCurrentForm());
                String txt = "Commando Descaling preparato:";
                for (byte i=0; i<dim; i++)
                {
                    txt += String.Format(" {0}", TxBufCPU[i]);
                }
                currForm.DebugMessage(txt);
            }

        }
        #endregion
        #region Descaling

        /// <summary>
        /// Accepts 0, 1 or 2 only when nothing is queued and maps them to Start, Button_1 or
        /// Button_2. It returns false for any other value or when a step is already pending.
        /// </summary>
        public bool DescalingCommandSet(byte cmd)
        {
            bool result = false;
            if (VMCcom.eDescalingState.None == DescalingCommand)
            {
                result = true;
                if (cmd == 0)
                {
                    DescalingCommand = VMCcom.eDescalingState.Start;
                }
                else if (cmd == 1)
                {
                    DescalingCommand = VMCcom.eDescalingState.Button_1;
                }
                else if (cmd == 2)
                {
                    DescalingCommand = VMCcom.eDescalingState.Button_2;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Accepts the step when nothing is queued or when the same step is already queued, so
        /// repeating a request succeeds. Passing None when nothing is queued also returns true.
        /// </summary>
        public bool DescalingCommandSet(VMCcom.eDescalingState cmd)
        {
            bool result;

            if ((VMCcom.eDescalingState.None == DescalingCommand) || (DescalingCommand == cmd))
            {
                DescalingCommand = cmd;
                result = true;
            }
            else
            {
                result = false;
            }
               
            return result;
        }

        /// <summary>
        /// Clears the queued step and reports whether one was pending.
        /// </summary>
        public bool DescalingCommandReset()
        {
            bool result;
            if (DescalingCommand != VMCcom.eDescalingState.None)
            {
                DescalingCommand = VMCcom.eDescalingState.None;
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        public bool DescalingCommandIsSet()
        {
            return VMCcom.eDescalingState.None != DescalingCommand;
        }

        #endregion

        /// <summary>
        /// True only while no command is being sent or waited for.
        /// </summary>
        public bool IsCommunicationIdle()
        {
            return CommunicationCPUStatus == Comm_CPU_Free;
        }

        #region Tastiera

        /// <summary>
        /// Handles keys from two sources. A key queued in VMCstatus is dispatched to the current
        /// form and ends the pass; otherwise the touch port is read, frames are decoded, and the
        /// latest key is dispatched.
        /// </summary>
        private void GestioneSchedaTastiLuceX2()
        {
            // A queued key number, where 0 means none.
            byte key = (byte)getVMCStatus().SRQ_ItemNumCheck();
            if (key != 0)
            {
                switch (Globals.peekCurrentFormID())
                {
                    case eFormID.prog:
                        ((FormProg01)(Globals.peekCurrentForm())).KeyHandler(key);
                        break;
                    case eFormID.boot:
                        ((Form00Boot)(Globals.peekCurrentForm())).KeyHandler(key);
                        break;
                    case eFormID.user:
                        // In the user form, queued keys are ignored while the door magnet status
                        // is non-zero. A key starts a selection only if it is within range, no
                        // selection is pending, and the selection is available; with XtraStatus 3
                        // it starts Xtra programming instead.
                        if (((Form40LuceX2)(Globals.peekCurrentForm())).DoorOpenMagnet_Status != 0)
                            break;
                        if (key <= getVMCDataFile().VMCGen.NumSelections && getVMCStatus().getSelectionPressed() == 0)
                        {
                            if (getVMCStatus().XtraStatus == 3)
                                getVMCStatus().XtraProgStart();
                            else if (getVMCStatus().SelectionsAvailabilityFlags[key - 1])
                                getVMCStatus().InitializeSel(key);
                        }
                        break;
                    case eFormID.pinCode:
                        ((FormProg00PinCode)(Globals.peekCurrentForm())).KeyHandler(key);
                        break;
                    default:
                        break;
                }
                return;
            }

            if (CommTouchEnableFlag == 0)
            {
                return;
            }

            try
            {
                // Reads the touch port only while reading is enabled.
                int bytesToRead = serialTouch.BytesToRead;

                // nessun dato: dopo alcuni cicli vuoti il tasto viene considerato rilasciato
                if (bytesToRead == 0 && touchLastKey != 0)
                {
                    // After more than three silent ticks the held key counts as released, and the
                    // descaling form, if current, gets key 0.
                    touchEmptyCycle++;
                    if (touchEmptyCycle > 3)
                    {
                        touchEmptyCycle = 0;
                        touchLastKey = 0;
                        if (Globals.peekCurrentFormID() == eFormID.descaling)
                            ((FormProg03Descaling)(Globals.peekCurrentForm())).KeyHandler(0);
                    }
                    return;
                }

                while (bytesToRead > 0)
                {
                    serialTouch.Read(TouchBytesTemp, 0, 1);
                    bytesToRead--;

                    // Bytes are discarded until the start byte 35 opens a frame.
                    if (TouchBytesCount == 0 && TouchBytesTemp[0] != 35)
                        continue;

                    TouchBytes[TouchBytesCount] = TouchBytesTemp[0];
                    // The count stops at 140, so an over-long frame keeps overwriting the last
                    // slot.
                    if (TouchBytesCount < TouchBytes_size)
                        TouchBytesCount++;

                    // A frame is complete only when the count reaches TouchByteRxSize.
                    if (TouchBytesCount != TouchByteRxSize)
                        continue;

                    TouchBytesCount = 0;

                    // The board's 'P' reply carries the version at offsets 3–4 and the pad count
                    // at offset 5; no key is dispatched for it.
                    if (TouchBytes[1] == (byte)'P')
                    {
                        PCAP_BoardMajorVersion = TouchBytes[3];
                        PCAP_BoardMinorVersion = TouchBytes[4];
                        PCAP_num_pads = TouchBytes[5];
                        continue;
                    }

                    // A 'd' frame fills the debug holder, four bytes per pad for 26 pads starting
                    // at offset 3. On the user form in debug mode the form is refreshed and the
                    // LED frame is sent again.
                    if (TouchBytes[1] == (byte)'d')
                    {
                        if (pcapDebugFromSerialV2 == null)
                            pcapDebugFromSerialV2 = new PCapDebugFromSerialV2();

                        int index = 3;
                        for (int k = 0; k < PCapDebugFromSerialV2.N; k++)
                        {
                            pcapDebugFromSerialV2.blue[k] = TouchBytes[index++];
                            pcapDebugFromSerialV2.red[k] = TouchBytes[index++];
                            pcapDebugFromSerialV2.green[k] = TouchBytes[index++];
                            pcapDebugFromSerialV2.quarto[k] = TouchBytes[index++];
                        }

                        if (Globals.peekCurrentFormID() == eFormID.user && getVMCDataFile().VMCxxx.DisplayDebug == 0x93)
                        {
                            Form40LuceX2 userForm = (Form40LuceX2)(Globals.peekCurrentForm());
                            userForm.myTimerTick(null, null);
                            PCAP_Led_TX_output(true);
                        }
                    }
                    else if (TouchBytes[1] == (byte)'D')
                    {
                        int index = 3;
                        // Decodes no more than 26 pads, even if the board reported more.
                        int numPads = Math.Min((int)PCAP_num_pads, (int)NumMaxPCAP_pads);
                        for (int k = 0; k < numPads; k++)
                        {
                            PCAP_Debug_ArrayKey_ValueInstant[k] = (uint)(TouchBytes[index] + TouchBytes[index + 1] * 256);
                            index += 2;
                        }
                        for (int k = 0; k < numPads; k++)
                        {
                            PCAP_Debug_ArrayKey_Average[k] = (uint)(TouchBytes[index] + TouchBytes[index + 1] * 256);
                            index += 2;
                        }

                        // The touched position follows the two arrays and is also stored as the
                        // last key pressed.
                        TouchPosX = TouchBytes[index];
                        index++;
                        getVMCStatus().LastSelectionKeyPressed = (byte)TouchPosX;

                        for (int k = 0; k < 10; k++)
                        {
                            PCAP_Debug_Array_spare[k] = TouchBytes[index];
                            index++;
                        }
                    }
                    else
                    {
                        // Any other frame type is a key frame: the decoded key becomes the held
                        // key and the empty-tick count restarts.
                        TouchPosX = touchLastKey = lettura_tastiera_LuceX2();
                        touchEmptyCycle = 0;
                        getVMCStatus().LastSelectionKeyPressed = (byte)TouchPosX;
                    }

                    // The key is dispatched only when fewer bytes than a whole frame remain, so of
                    // several frames read in one pass only the latest one's key reaches the form.
                    if (bytesToRead < TouchByteRxSize)
                    {
                        byte pressedKey = (byte)TouchPosX;
                        TouchPosX = 0;

                        switch (Globals.peekCurrentFormID())
                        {
                            case eFormID.prog:
                                ((FormProg01)(Globals.peekCurrentForm())).KeyHandler(pressedKey);
                                break;
                            case eFormID.boot:
                                ((Form00Boot)(Globals.peekCurrentForm())).KeyHandler(pressedKey);
                                break;
                            case eFormID.user:
                                {
                                    Form40LuceX2 userForm = (Form40LuceX2)(Globals.peekCurrentForm());
                                    // While the door magnet status is non-zero, keys go to the
                                    // door handler instead of starting selections.
                                    if (userForm.DoorOpenMagnet_Status != 0)
                                    {
                                        userForm.DoorOpenMagnet_keyhandler(pressedKey);
                                    }
                                    else if (pressedKey != 0 && pressedKey <= getVMCDataFile().VMCGen.NumSelections && getVMCStatus().getSelectionPressed() == 0)
                                    {
                                        if (getVMCStatus().XtraStatus == 3)
                                            getVMCStatus().XtraProgStart();
                                        else
                                            getVMCStatus().InitializeSel(pressedKey);
                                    }
                                }
                                break;
                            case eFormID.pinCode:
                                ((FormProg00PinCode)(Globals.peekCurrentForm())).KeyHandler(pressedKey);
                                break;
                            case eFormID.descaling:
                                ((FormProg03Descaling)(Globals.peekCurrentForm())).KeyHandler(pressedKey);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // On a touch port error the port is reopened and the partial frame is dropped.
                serialTouch.Close();
                TouchBytesCount = 0;
                serialTouch.Open();
            }
        }

        /// <summary>
        /// Turns a key frame into a key number, or 0 when no key bit is set. Byte 6 bits 0 and 1
        /// report the sugar plus and minus keys; either one pressed raises an increment request if
        /// none is pending.
        /// </summary>
        private byte lettura_tastiera_LuceX2()
        {
            if (TouchByteRxSize >= 8)
            {
                if ((TouchBytes[6] & 0x01) != 0)
                {
                    getVMCStatus().SugarKeyPlus_MechPressed = 1;
                    if (getVMCStatus().SugarIncrementRequest == 0)
                        getVMCStatus().SugarIncrementRequest = 1;
                }
                else
                {
                    getVMCStatus().SugarKeyPlus_MechPressed = 0;
                }

                if ((TouchBytes[6] & 0x02) != 0)
                {
                    getVMCStatus().SugarKeyMinus_MechPressed = 1;
                    if (getVMCStatus().SugarIncrementRequest == 0)
                        getVMCStatus().SugarIncrementRequest = 1;
                }
                else
                {
                    getVMCStatus().SugarKeyMinus_MechPressed = 0;
                }
            }

            // No bits set in offsets 3–5 means no key is pressed.
            if (TouchBytes[3] + TouchBytes[4] + TouchBytes[5] == 0)
                return 0;

            // posizione del tasto all'interno di ogni gruppo da 8, per bit
            byte[] keyOfBit = { 1, 2, 3, 4, 8, 7, 6, 5 };
            // Only the lowest set bit of the first non-zero byte counts. Bits 0–3 map to keys 1–4
            // and bits 4–7 to keys 8 down to 5 of their group of eight: 0x01 in offset 3 gives key
            // 1, and 0x10 in offset 4 gives 8 + 8 = 16.
            for (int group = 0; group < 3; group++)
            {
                byte value = TouchBytes[3 + group];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((value & (1 << bit)) != 0)
                        return (byte)(group * 8 + keyOfBit[bit]);
                }
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Busy-waits until a whole answer is in RxBufCPU and returns its length, or returns 0 on
        /// timeout or read error. No timer ticks run while it waits, since the Forms timer ticks on
        /// the same thread.
        /// </summary>
        private byte priv_waitCPUAnswer(long timeout_msec)
        {
            long timeEnd = Globals.getTimeNowMSec() + timeout_msec;
            RxCurrentCPU = 0;
            // Reads with the same start-byte and length-byte rules as GestioneTxRxCPU, but without
            // touching the link state.
            while (Globals.getTimeNowMSec() < timeEnd)
            {
                int bytesToRead = serialCPU.BytesToRead;
                while (bytesToRead > 0)
                {
                    try
                    {
                        serialCPU.Read(CPUBytesTemp, 0, 1);
                        if (RxCurrentCPU > 0 || CPUBytesTemp[0] == 42)
                        {
                            bytesToRead--;
                            RxBufCPU[RxCurrentCPU] = CPUBytesTemp[0];
                            if (RxCurrentCPU == 1)
                            {
                                RxSizeCPU = RxBufCPU[1];
                            }
                            RxCurrentCPU++;
                            if (RxCurrentCPU == RxSizeCPU)
                            {
                                return RxCurrentCPU;
                            }
                        }
                        else
                        {
                            bytesToRead--;
                        }
                    }
                    catch (Exception)
                    {
                        return 0;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads price lists 0 to 3 from the CPU with 'Z' 0x02, each sent and awaited
        /// synchronously, and stores them in the data file. It then saves the file, resets the CPU,
        /// clears the status, and restarts the user form if it is showing.
        /// </summary>
        private void priv_handleRecuperoPrezziDaCPU()
        {
            Globals.DEBUGMSG("BEGIN _handleRecuperoPrezziDaCP");
            getVMCStatus().CheckAllSelectionAvailability("handleRecuperoPrezziDaCPU");

            for (byte priceList = 0; priceList < 4; priceList++)
            {
                Globals.DEBUGMSG("  asking price list " + priceList);
                byte[] payload = new byte[1];
                payload[0] = priceList;
                prepareCommandZ(eZCommand.z0x02_askPricesToCPU, payload);
                TxAllDataCPU(1);

                // An answer is used only when it is longer than 4 bytes and echoes sub-command 2
                // and the list asked for; otherwise the list is skipped and the loop moves on.
                if (priv_waitCPUAnswer(TIMEOUT_RICEZIONE_CPU_MSec) > 4)
                {
                    if (RxBufCPU[2] == 2 && RxBufCPU[3] == priceList)
                    {
                        Globals.DEBUG_COMM_MSG(RxBufCPU, 0, RxCurrentCPU);
                        byte listIndex = RxBufCPU[3];
                        byte numPrices = RxBufCPU[4];
                        byte index = 5;
                        // Prices are 16 bits, low byte first, from offset 5: with 2 prices and
                        // bytes 44, 1, 244, 1, selection 1 costs 300 and selection 2 costs 500.
                        for (byte sel = 0; sel < numPrices; sel++)
                        {
                            int price = RxBufCPU[index++];
                            price |= RxBufCPU[index++] << 8;
                            if (sel < 6)
                                Globals.DEBUGMSG("  list=" + listIndex + ", sel=" + (sel + 1) + ", price=" + price);

                            // A price of 65535 is not stored, and the list index must be below 6.
                            if (price < 65535 && listIndex < 6 && sel <= 64)
                                getVMCDataFile().VMCSelections[sel].Prices[listIndex] = (ushort)price;
                        }
                    }
                }
                else
                {
                    Globals.DEBUGMSG("  FAILED!");
                }
            }

            // The data file is saved once, after all four lists.
            getVMCDataFile().save();

            Globals.DEBUGMSG("  sending cpu reset");
            // The reset frame goes out synchronously; its answer is collected by the following
            // ticks, because the link is left in Rx.
            PrepareCommandCPUReset();
            TxAllDataCPU(1);
            getVMCStatus().ClearVMCstatusFull();
            Globals.DEBUGMSG("END _handleRecuperoPrezziDaCP");
            RequestInitialParameter = 0;

            if (Globals.peekCurrentFormID() == eFormID.user)
            {
                Form40LuceX2 userForm = (Form40LuceX2)(Globals.peekCurrentForm());
                // Restarting the user form ends it with FORCE_RESTART.
                userForm.closeWithRetCode(eFormRetCode.FORCE_RESTART);
            }
        }

        /// <summary>
        /// Shortcut to the global data file. Each call fetches it again, so a reload through
        /// Globals takes effect on the next access.
        /// </summary>
        private VMCdataFile getVMCDataFile()
        {
            return Globals.getVMCDataFile();
        }

        /// <summary>
        /// Shortcut to the global VMC status, fetched again on every call.
        /// </summary>
        private VMCstatus getVMCStatus()
        {
            return Globals.getVMCStatus();
        }
    }
}
