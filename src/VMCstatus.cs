/*
 * Keeps the GUI-side copy of the vending machine controller's state and works out from it which
 * selections can be offered. SetVMCstatus decodes each CPU status frame into the public fields,
 * handles state changes for selection warmup and descaling, and refreshes availability through
 * CheckAllSelectionAvailability, which calls isSelectionAvailable for each selection.
 * InitializeSel and EndSelection move SelectionStatus through a vend. GestioneErrorLog writes
 * audit events by comparing fields with the snapshot kept by SaveCurrentStateForErrorLog. Requests
 * to the CPU go out through bit flags and request fields on the shared VMCcom object, and the
 * nested CurrentActivePreselection holds the preselections the user has touched.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using galneTra.Prog;

namespace galneTra
{

    /// <summary>
    /// The nested preselection list reads CoverState back through Globals.getVMCStatus(), so that
    /// accessor must return the instance updated by SetVMCstatus for cup-cover preselections to see
    /// the real cover state.
    /// </summary>
    public class VMCstatus
    {
        //VMC controls 99
        public const byte CoverStateOK = 100;
		/// <summary>
		/// CoverStateOK and TeaBagStateOK share the value 100. The tea-bag checks in
		/// isSelectionAvailable and CheckAllSelectionAvailability compare TeaBagState with the
		/// literal 100, so those checks and this constant have to change together.
		/// </summary>
		public const byte TeaBagStateOK = 100;
		/// <summary>
		/// The OK value for DB1State and DB2State. The cup-size checks treat any nonzero value from
		/// frame bytes 10 and 11 as that dispenser being unavailable.
		/// </summary>
		public const byte DBstateOK = 0;

        /// <summary>
        /// These are the values of TMON_CPU_request (frame byte 29). On the first frame of a busy
        /// TMON exchange, SetVMCstatus replaces the received value with a pending VMCcom read
        /// request of 2 or 3.
        /// </summary>
        public const byte TMON_request_NOT_USED = 0;
        //def CPU_REQUEST_WRITE_DEFAULT_SEL_XML(1)
        public const byte TMON_CPU_request_WRITE_XML = 1;
        //def CPU_REQUEST_READ_SEL_XML_SINGLE_SEL(2)
        public const byte TMON_CPU_request_READ_XML_SINGLE_SEL = 2;
        //def CPU_REQUEST_READ_SEL_XML_ALL_SEL(3)
        public const byte TMON_CPU_request_READ_XML_ALL_SEL = 3;

        //Extra Controls 40
        //XTRA_STATUS_LEN 1
        //XTRA_STATUS_NOT_CONNECTED 0
        public const byte XtraStatus_NotConnected = 0;
        //XTRA_STATUS_READY 1
        public const byte XtraStatus_Ready = 1;
        //XTRA_STATUS_ERROR 2
        public const byte XtraStatus_Error = 2;
        //XTRA_STATUS_PROGRAMMING_MASTER_A 3
        public const byte XtraStatus_ProgrammingMaster_A = 3;
        //XTRA_STATUS_PROGRAMMING_MASTER_B 4
        public const byte XtraStatus_ProgrammingMaster_B = 4;
        //XTRA_STATUS_MENU_PROGRAMMING 5
        public const byte XtraStatus_MenuProgramming = 5;

        //Printer Controls 145
        //PRINTER_STATE_OFFLINE 0xff
        public const byte PrinterStateOffline = 0xff;
        //PRINTER_STATE_READY 0xa0
        public const byte PrinterStateReady = 0xa0;
        //PRINTER_STATE_BUSY 0xb0
        public const byte PrinterStateBusy = 0xb0;
        //PRINTER_STATE_NO_PAPER 0xa4
        public const byte PrinterStateNoPaper = 0xa4;

        //selections
        public const byte SelectionGroupSize = 4;
        /// <summary>
        /// SelectionStatus steps: InitializeSel sets 1, SetSelectionRequestToCPU and
        /// SelectionWarmupStart set 2, SetSelectionActive sets 3, and EndSelection or a failed
        /// warmup end in SetVMCstatus set it back to 0.
        /// </summary>
        public const byte SelectionStatusNoSel = 0;
        public const byte SelectionStatusRequestFromUser = 1;
        public const byte SelectionStatusRequestToCPU = 2;
        public const byte SelectionStatusActive = 3;
        /// <summary>
        /// InitializeSel leaves SelectionType at Normal or Menu after each press. FreeVend is only
        /// read there, before it is overwritten.
        /// </summary>
        public const byte SelectionTypeNormal = 0;                      //SEL_TYPE_NORMAL
        public const byte SelectionTypeFreeVend = 10;                   //SEL_TYPE_FREE_VEND
        public const byte SelectionTypeDeviceTest = 11;                 //SEL_TYPE_DEVICE_TEST
        public const byte SelectionTypeTestVend = 12;                   //SEL_TYPE_TEST_VEND
        public const byte SelectionTypeMenu = 13;                       //SEL_TYPE_MENU
        public const byte SelectionTypeWashingManual = 254;             //SEL_TYPE_PROG_WASHING_ACQUA

        /// <summary>
        /// Bounds of the slider deltas. InitDefaultSugar maps DefaultSugarLevel 0..6 onto -3..3 by
        /// adding MinValDelta, and isColdUnitReady subtracts MaxValDelta from Temp4.
        /// </summary>
        public const int MinValDelta = -3;
        public const int MaxValDelta = 3;

        //Valori del FREE_VEND_KEY_HW
        //0 No attiva
        //1 Attiva dal Passaggio 1
        //2 Attiva dal Passaggio 2
        //3 Attiva via hardware [default 9V]
        //4 Attiva via hardware [default 5V]

        public const byte FreeVendKey_MinValAnalogPlugged  = 144;
        /// <summary>
        /// GestioneErrorLog tests Sensor4 against these bounds when FreevendKeyHW is nonzero. Only
        /// values strictly between 144 and 160 enable free vend, so 144 or 160 themselves disable
        /// it.
        /// </summary>
        public const byte FreeVendKey_MaxValAnalogPlugged  = 160;

        //programming keypad command
        public const byte KpressedValProg = 9;           //KPRESSED_VAL_PROG
        /// <summary>
        /// Kpressed is the bit position plus one of the key word built from frame byte 21. Byte 21
        /// = 1 gives Keypad 256 = 2^8 and Kpressed 9, the PROG value, and byte 21 = 2 gives 10, the
        /// free-vend value. The debug_ methods force these same values.
        /// </summary>
        public const byte KpressedValFreeVend = 10;      //KPRESSED_VAL_FREE
        public const byte KpressedValShowDataAudit = 11; //KPRESSED_VAL_DATA

        public const ushort SizeStorageGUImb = 180;

        /// <summary>
        /// Seconds after the last preselection touch before GestioneTimeoutPresel clears the
        /// preselections. That check runs only on every sixth status frame.
        /// </summary>
        public const int NumSecondsTimeoutPresel = 12;

        // tipi di lavaggio per lo storico eventi
        public const byte WashingType_Automatic = 0;
        /// <summary>
        /// GestioneErrorLog passes these to WriteEvent_WashingStart when VMCstate enters the
        /// matching washing state.
        /// </summary>
        public const byte WashingType_Manual_Mixer = 1;
        public const byte WashingType_SanitatarioGruppo = 2;
        public const byte WashingType_Manual_Gruppo = 3;

        public bool LastSetDateFlag = false;

        // FRAME RICEVUTO DA CPU PER GUI-GPU
        //--stato VMC 5-------
        public eVMCState VMCstate = 0; //static char VMC_status; 0x00
        public byte stato_lavaggio_sanitario_cpu = 0;  	//1=attivo/2=disattivo
        public byte stato_lavaggio_sanitario_cpu_phase = 0;  	//0= abilitazione manuale   1=accensione resistenza   2=attesa   3=lavaggio   4=fine 5=inattivo
        public byte stato_gruppo_iniz = 0; 		//GRUPPO_INIZIALE_OK/GRUPPO_INIZIALE_INIZIALIZZAZIONE/GRUPPO_INIZIALE_ATTESA_RIEMPIMENTO/GRUPPO_INIZIALE_MACINANDO_INIZIO/GRUPPO_INIZIALE_MACINANDO_FINE/GRUPPO_INIZIALE_STABILIZZAZIONE/GRUPPO_INIZIALE_PRIMO_SCARICO_FANGHI
        public byte stato_ciclo_caffe = 0;		//CICLO_CAFFE_ERR_PRESENTE/CICLO_CAFFE_ERR_INIZIALIZZAZIONE/CICLO_CAFFE_ERR_ATTESA_RIEMPIM/CICLO_CAFFE_ERR_NO_RISCALDO_CALD/CICLO_CAFFE_ERR_MACINANDO/CICLO_CAFFE_ERR_STABILIZZAZIONE/CICLO_CAFFE_ERR_DOSE_CACCIA_FANGHI/CICLO_CAFFE_ERR_NO_VASCHETTA/CICLO_CAFFE_ERR_FINE_STAND_BY/CICLO_CAFFE_ERR_SVUOTAMENTO_GRUPPO/CICLO_CAFFE_ERR_SCARICO_GRUPPO
        /// <summary>
        /// Built in SetVMCstatus from two frame bytes, high byte first. For example, bytes 0x01 and
        /// 0x05 give 0x0105 = 261.
        /// </summary>
        public int stato_v24=0;			//VMLK_INIT/VMLK_ALARM/VMLK_ALARM_OPENING/VMLK_ALARM_OPEN/VMLK_ALARM_CLOSING/VMLK_NORMAL/VMLK_HC_PROBE_DEFECT/VMLK_MOTOR_FAILURE/VMLK_VOLTAGE_SUPPLY_FAILURE
        public bool fc_presenza_gruppo = false; 		//FC_PRESENZA_GRUPPO/FC_ASSENZA_GRUPPO

        /// <summary>
        /// Item-number request received in the 'S' subtype 2 message. SRQ_ItemNumSet accepts a new
        /// one only while SRQ_ItemNum is 0, so a request stays in place until SRQ_ItemNumClear.
        /// </summary>
        public ushort SRQ_ItemNumDeny = 0;
        public ushort SRQ_ItemNum = 0;
        public uint SRQ_ItemOpt = 0;

        public DateTime dt;

        //--errore stato VMC 8--
        public byte VMCErrorCode = 0;
        /// <summary>
        /// Holds the error code digits followed by the character decoded from frame byte 4; code 12
        /// with a byte decoding to 'A' gives "12A". It is set in the Errore state, and also outside
        /// it when an espresso group code arrives without type bits.
        /// </summary>
        public string VMCerrorCodeString = "";
        public byte VMCErrorType = 0;

        //--credito VMC 4--
        public uint VMCcredit = 0;            //valore in tutte le persistenti
        public uint VMCundefinedCredit = 65535;

        //--tipo pagamento 1--
        public byte CreditType = 0;           //CRTYP_COIN 0x01 - CRTYP_BILL 0x02 - CRTYP_CASHLESS 0x04 - CRTYP_EXECUTIVE 0x08 - CRTYP_RFID 0x10 - CRTYP_BINGO 0x20 - CRTYP_EXECUTIVE_TEA_COFFEE 0x40 - CRTYP_TOKEN 0x80

        //--byte di stato ricevuti da CPU--
        public byte StatusFlagByte_A = 0;
        /// <summary>
        /// Frame byte 27. Bit 0x01 sets isRFIDjugPresent, and bit 0x80 is what
        /// hasCPUReceivedNewPrices reads.
        /// </summary>
        public byte StatusFlagByte_B = 0;

        //--rimborso possibile--
        public bool isRestImpossible = false;
        // pagamenti cashless / token?
        public bool isCoinMechOff = false;
        /// <summary>
        /// Bit 0x10 of frame byte 9. While it is set, isSelectionAvailable reports every selection
        /// as VMCNotReady.
        /// </summary>
        public bool isDataAuditCPUActive = false;
        public byte CashlessWithHardcodedPriceList = 0; 	//NOCASHLESS_NOPRICES 0 //CASHLESS_WITH_HARDCODED_PRICES 1  //CASHLESS_WITHOUT_HARDCODED_PRICES 2

        /// <summary>
        /// The espresso group code as text, with a suffix A, B or C taken from bits 0x02 and 0x04
        /// of frame byte 9. translateSelectionAvailError shows it for EspressoGroupFailure.
        /// </summary>
        public string GroupEspressCodeString = "";
        public bool isRFIDjugPresent = false;

        //--DATI RICEVUTI DAL VMC PER IL CICLO ATTIVO
        public ushort SelPriceGPU = 0;
        public ushort SelPriceCPU = 0;
        public bool SelPriceCPUreceived = false;
        /// <summary>
        /// A copy of VMCcredit cut to 16 bits, taken each time isSelectionAvailable passes every
        /// check.
        /// </summary>
        public ushort SelPriceIntroduced = 0;
        public byte selSpare1 = 0;
        public byte selSpare2 = 0;
        /// <summary>
        /// The selection whose ignitions InitializeSel prepares: for a menu, the selection named by
        /// the menu's SelSpare1; otherwise the pressed one. EndSelection passes it to
        /// SelectionWarmupBySelection and then clears it.
        /// </summary>
        public byte selectionToBeIgnited = 0;
        public ushort selSpare1Price = 0;
        public ushort selSpare2Price = 0;

        // aggiungo credito dopo preparazione
        public uint LastCreditBeforeDrink = 0;

        // Stato DB1
        public byte DB1State = 0;
        /// <summary>
        /// Each _old field holds the value from the last SaveCurrentStateForErrorLog.
        /// GestioneErrorLog writes an error event only when the current value differs from it and
        /// is nonzero.
        /// </summary>
        public byte DB1State_old = 0;
        // Stato DB2
        public byte DB2State = 0;
        public byte DB2State_old = 0;
        // Stato Cover
        public byte CoverState = 0;
        public byte CoverState_old = 0;
        // Stato teaBags
        public byte TeaBagState = 0;
        public byte TeaBagState_old = 0;

        // Variabili statiche per GESTIONE RIAVVIO TMON E/O CPU
        public bool ForceRestartF = false;
        public byte ForceRestartS = 0;
        public byte ForceRestartC = 0;
        public DateTime ForceRestartDT;

        //--VERSIONE DEI MODULI CPU--6+5x16+4+4
        public byte GroupEspressoCode = 0;
        /// <summary>
        /// GestioneErrorLog resets these code snapshots to 0 when the previous state was
        /// InitialCheck, so a group or ice code already present at start-up is still logged once.
        /// </summary>
        public byte GroupEspressoCode_old = 0;
        public byte GroupEspressoType = 0;
        public byte GroupEspressoType_old = 0;
        public byte GroupIceCode = 0;
        public byte GroupIceCode_old = 0;

        public string CPUVersionModules = "";
        public string VersionModuleCPU = "";
        public string VersionModulePow = "";
        public string VersionModuleEsp = "";
        public string VersionModuleIce = "";

        //--ALLARMI DA CPU 8b--
        public byte Sensor1 = 0;
        /// <summary>
        /// Sensor1 to Sensor4 come from frame bytes 16 to 19. Sensor1 is compared with SensorCupTh
        /// for cup detection, Sensor2 with SensorPersonTh, and Sensor4 with the free-vend key
        /// range.
        /// </summary>
        public byte Sensor2 = 0;
        public byte Sensor3 = 0;
        public byte Sensor4 = 0;

        //--VALORI TEMPERATURE X 11--
        public byte WarmupState = 0;
        public byte Variflex_PastilleHeightLastSel = 0;
        /// <summary>
        /// Filled from frame byte 21 shifted up 8 bits, but only when VMCstate is not
        /// PreparazioneBevanda. During a preparation it keeps its previous value.
        /// </summary>
        public ushort Keypad = 0;
        /// <summary>
        /// Recomputed on every frame from Keypad. It is 0 unless Keypad is exactly one power of two
        /// from 2^0 to 2^11, so two keys at once (0x0300) give 0.
        /// </summary>
        public byte Kpressed = 0;
        public byte Temp1 = 0;
        public byte Temp2 = 0;
        public byte Temp3 = 0;
        public byte Temp4 = 0;

        //--MESSAGGI DI PAGAMENTO
        public string PaymentSystemMsg = "";
        public byte PaymentSystemMsgTime = 0;
        /// <summary>
        /// The cashless or RFID identifier from the 'C' or 'E' message, read with BitConverter.
        /// EndSelection with data audit sets it back to 0.
        /// </summary>
        public ulong PaymentCashLess_ID;
        /// <summary>
        /// Raw bytes of the same identifier, in frame order. A 4-byte identifier fills only the
        /// first four entries and leaves the rest as they were.
        /// </summary>
        public byte[] PaymentCashLess_ID_array = new byte[8];

        //--XTRA INFORMATION - GUI-CPU ARE LINKED 21
        public byte XtraStatus_old = 0;
        /// <summary>
        /// Frame byte 26. Any value other than XtraStatus_Ready resets Globals.statoSelezioniSnack,
        /// and snack selections then report SnackNotReady.
        /// </summary>
        public byte XtraStatus = 0;
        public byte PrinterState = 0;
        /// <summary>
        /// TMON_CPU_request and TMON_CPU_selNum come from frame bytes 29 and 30.
        /// </summary>
        public byte TMON_CPU_request = 0;
        public byte TMON_CPU_selNum = 0;

        // 3 RFID codeA-A, codeB-U, PWD_LEN
        public bool RFID_unlockDoor_present = false;
        public byte LastSelectionKeyPressed = 0;
        public ushort RFID_codeB = 0;
        /// <summary>
        /// Xtra_Handler sets this to 1 when it sends the connected-count request, which also stops
        /// its own retries.
        /// </summary>
        public byte XtraConnectedNum = 0;
        public byte XtraConnectedMask = 0;

        //--
        public uint CoinMech_Tubes_TotalValCoins = 0;
        /// <summary>
        /// Each of the four coin mechanism arrays has 16 entries, and the constructor clears them.
        /// </summary>
        public byte[] CoinMech_CoinsTypeCashBoxOrTube = new byte[16];
        public ushort[] CoinMech_CoinsValue = new ushort[16];
        public bool[] CoinMech_Tubes_FullFlag = new bool[16];
        public byte[] CoinMech_Tubes_NumCoins = new byte[16];

        //--VARIABILI GESTIONE
        private int TimerDemux = 0;

        //--stato selezione 13
        public byte SelectionPressed = 0;
        /// <summary>
        /// SelectionLast keeps the last pressed number after EndSelection clears SelectionPressed.
        /// </summary>
        public byte SelectionLast = 0;
        public byte SelectionGroup = 0;
        public byte SelectionStatus = SelectionStatusNoSel;

        //--TIPO DI SELEZIONE - 1
        public byte SelectionType = 0;

        //-- autorizzazione cup TX - 1
        public byte EnableCupTX = 0;


        //--VALORI SLIDER ZUCCHERO E LATTE (int?)
        public int DeltaSugDefault;
        /// <summary>
        /// DeltaSug stays within -3..3 when InitDefaultSugar or SRQ_ItemOptSetSugar sets it.
        /// </summary>
        public int DeltaSug;
        public int DeltaCof;
        public int DeltaCho;
        public int DeltaMil;
        public int DeltaVan;
        public int DeltaPmx;
        public int DeltaTea;

        // debug
        public DateTime TimeSelStart;
        public DateTime TimeSelEnd;
        /// <summary>
        /// SetVMCstatus chooses this from CreditType only while credit is nonzero, so with zero
        /// credit the last type stays. IsBingoSelection reads it.
        /// </summary>
        public eVMCPaymentType paymentTypeUsed;

        public byte DeviceID = 0;
        public ushort DurationTime = 0;
        public byte SelParam1 = 0;
        public byte SelParam2 = 0;
        public bool TestPaletteON = false;
        public bool TestCoverON = false;
        public bool TestTeaBagON = false;

        //--FreevendKey_HW,  tastiera sempre attiva----
        public bool FreeVendStartEvent_isPresent = false;
        /// <summary>
        /// Timed free vend. GestioneErrorLog keeps free vend enabled while fewer than
        /// FreeVendStartEvent_Nhours hours have passed since FreeVendStartEvent_DateTimeStart, then
        /// clears FreeVendStartEvent_isPresent.
        /// </summary>
        public DateTime FreeVendStartEvent_DateTimeStart;
        public Int32 FreeVendStartEvent_Nhours;
        /// <summary>
        /// GestioneErrorLog recomputes this as the OR of the CPU flag (CreditType bit 0x20) and the
        /// GPU flag set by FreeVend_Enable.
        /// </summary>
        public bool isFreeVend_Active = false;    //tastiera x free vend attiva per tutti i sistemi di pagamento
        private bool isFreeVend_Active_GPU = false;     //dato dal software
        private bool isFreeVend_Active_CPU = false;     //dato dalla CPU

        //--Varigrid: comunicazione da cpu ad interfaccia
        public int Variflex_FactorCalibrationLast = 0;
        public ushort Varigrind_Flow_LastSel = 0;
        public ushort Varigrind_RotationFromCPU_Grinder_A = 0;
        public ushort Varigrind_RotationFromCPU_Grinder_B = 0;

        // DEBUG MESSAGES
        public byte RefillWaterOffStatus = 0;

        // DEBUG - Simula pressione del tasto PROG oppure del tasto FreeVend.
        private byte debug_forceKpressed = 0;
        /// <summary>
        /// A time in Globals.getTimeNowMSec units; until then, debug_forceKpressed overrides
        /// Kpressed. SetVMCstatus clears the override on the first frame after it passes.
        /// </summary>
        private long debug_forceKpressedUntil_MSec = 0L;

        /// <summary>
        /// These five flags come from bit 0x80 of frame byte 9 and bits 0x01 to 0x08 of frame byte
        /// 31. They are read only through their getters.
        /// </summary>
        private bool isBingoSelection = false;
        private bool isCashless1 = false;
        private bool isCashless2 = false;
        private bool isAlwayIdle1 = false;
        private bool isAlwayIdle2 = false;

        // Incrementa lo zucchero di 1.. richiesta dalla pressione del tasto associato per macchine che non hanno uno slider
        public byte SugarIncrementRequest = 0;
        public byte SugarKeyPlus_MechPressed = 0;
        public byte SugarKeyMinus_MechPressed = 0;

        // valori di GPU per COMPILATION TIME E VERSIONE
        public Version GPUversion;
        /// <summary>
        /// GetGPUVersion fills this and GPUversion from the executing assembly's version when the
        /// object is built.
        /// </summary>
        public DateTime GPUdateCompiled;

        // stato precedente per lo storico errori
        public byte VMCErrorCode_old = 0;
        public byte VMCErrorType_old = 0;
        public bool isDataAuditCPUActive_old = false;
        public int DT_minute_old = 0;
        public bool isCoinMechOff_SetOnce = false;
        public eVMCState VMCstate_old = eVMCState.unknown;
        /// <summary>
        /// True until the first GestioneErrorLog call. That call only takes the snapshot, so the
        /// first comparison is not made against default values.
        /// </summary>
        private bool isFirstRunErrorLog = true;

        // Xtra
        private Button buttonXtra;
        /// <summary>
        /// Counts Xtra_Handler calls while no Xtra module count is known; once it passes 10, a
        /// count request is sent.
        /// </summary>
        private int Xtra_Counter_init = 0;

        // preselezioni e disponibilita' selezioni
        public VMCstatus.CurrentActivePreselection currentActivePreselection = new VMCstatus.CurrentActivePreselection();
        /// <summary>
        /// Both flag arrays are indexed by selection number minus 1 and have 64 entries. The
        /// constructor sets every decounter flag to true, and CheckAllSelectionAvailability clears
        /// one when a device decounter reaches its limit.
        /// </summary>
        public bool[] SelectionsAvailabilityFlags_Decounters = new bool[64];
        /// <summary>
        /// The main availability flags. CheckAllSelectionAvailability rebuilds them,
        /// isSelectionAvailable reads them, and ClearVMCstatusCom sets all 64 to false.
        /// </summary>
        public bool[] SelectionsAvailabilityFlags = new bool[64];
        /// <summary>
        /// The selection that was pressed at the last CheckAllSelectionAvailability; it is 200
        /// until that first runs.
        /// </summary>
        private byte SelectionsAvailability_lastSelectionPressed = 200;

        /// <summary>
        /// ClearVMCstatusFull can run here because the field initializer has already created
        /// currentActivePreselection before the constructor body starts. The loop below repeats the
        /// availability clearing done by ClearVMCstatusCom and sets every decounter flag to true,
        /// so selections start unavailable until the first availability check.
        /// </summary>
        public VMCstatus()
        {
            ClearVMCstatusFull();
            GetGPUVersion();

            for (int i = 0; i < 16; i++)
            {
                CoinMech_CoinsTypeCashBoxOrTube[i] = 0;
                CoinMech_CoinsValue[i] = 0;
                CoinMech_Tubes_FullFlag[i] = false;
                CoinMech_Tubes_NumCoins[i] = 0;
            }

            for (int i = 0; i < 64; i++)
            {
                SelectionsAvailabilityFlags[i] = false;
                SelectionsAvailabilityFlags_Decounters[i] = true;
            }
        }

        /// <summary>
        /// Clears the communication fields through ClearVMCstatusCom. It also drops the pressed
        /// selection, its status, the active preselections, both prices and status byte B.
        /// </summary>
        public void ClearVMCstatusFull()
        {
            ClearVMCstatusCom();
            SelectionPressed = 0;
            SelectionStatus = SelectionStatusNoSel;
            currentActivePreselection.reset();
            SelPriceCPU = 0;
            SelPriceGPU = 0;
            StatusFlagByte_B = 0;
        }

        /// <summary>
        /// Resets what the CPU frame reports. Setting VMCstate to ComError makes isVMCReady and
        /// isSelectionAvailable fail until the next SetVMCstatus call.
        /// </summary>
        public void ClearVMCstatusCom()
        {
            for (int i = 0; i < 64; i++)
            {
                SelectionsAvailabilityFlags[i] = false;
            }
            Globals.statoSelezioniSnack.reset();
            VMCstate = eVMCState.ComError;
            VMCerrorCodeString = "";
            VMCcredit = 0;
            CreditType = 0;
            isRestImpossible = false;
        }

        /// <summary>
        /// Decodes one status frame. Index 1 is the length, 2 the state, 3 and 4 the error code and
        /// type, 5 to 7 the credit, 8 the credit type and 9 status flags A. Indexes 10 to 15 hold
        /// device states and group codes, 16 to 25 sensors, key and temperatures, and 26 to 31 Xtra
        /// status, flags B, printer, TMON and payment bits. A tagged message starts at index 32.
        /// The buffer must reach the highest index the received message uses, and the only value
        /// returned is 0.
        /// </summary>
        public int SetVMCstatus(byte[] RxBufCPU)
        {
            // se ho ricevuto apposito comando da CPU avvio descaling
            if (RxBufCPU[2] == 21) // 21 = VMC_STATO_DESCALING
            {
                // The start dialog is requested from the user or programming form only on the
                // first frame with state 21, while VMCstate still holds the earlier state. Later
                // frames in that state skip it.
                if (VMCstate != eVMCState.DescalingInProgress)
                {
                    if (Globals.peekCurrentFormID() == eFormID.user)
                    {
                        Form40LuceX2 f = (Form40LuceX2)Globals.peekCurrentForm();
                        f.DescalingStartDialog();
                    }
                    else if (Globals.peekCurrentFormID() == eFormID.prog)
                    {
                        Prog.FormProg01 f = (Prog.FormProg01)Globals.peekCurrentForm();
                        f.DescalingStartDialog();
                    }
                }
            }

            // VMCstate still holds the previous frame's state here. This block therefore sees the
            // first frame after descaling ends and closes the descaling form if it is on top.
            if (VMCstate == eVMCState.DescalingInProgress)
            {
                // se ho ricevuto apposito comando dalla CPU esco da pagina avvio descaling
                if (RxBufCPU[2] != 21)
                {
                    if (Globals.peekCurrentFormID() == eFormID.descaling)
                    {
                        Prog.FormProg03Descaling f = (Prog.FormProg03Descaling)Globals.peekCurrentForm();
                        f.CloseDialog();
                    }
                    else if (Globals.peekCurrentFormID() == eFormID.prog)
                    {
                        Prog.FormProg01 f = (Prog.FormProg01)Globals.peekCurrentForm();
                    }
                }
            }

            // The previous state and the cup detection result are captured before the new bytes
            // overwrite them. The transition checks and the availability refresh at the end
            // compare old against new.
            eVMCState VMCstate_prev = VMCstate;

            bool isCupDetectingOldStatus = isSensorCupDetecting();
            // - Stato Vmac 5-----
            VMCstate = (eVMCState) RxBufCPU[2];

            // - Errore dettagli 4------
            VMCErrorCode = RxBufCPU[3];
            VMCErrorType = RxBufCPU[4];
            if (VMCstate == eVMCState.Errore)
            {
                // For code 5 and a type byte decoding to a space, the string is "5 ", and Trim
                // leaves "5".
                VMCerrorCodeString = String.Concat(VMCErrorCode.ToString(), Globals.textEncoding.GetString(RxBufCPU, 4, 1));
                VMCerrorCodeString = VMCerrorCodeString.Trim();
            }

            if (VMCstate == eVMCState.DescalingInProgress)
            {
                if (Globals.peekCurrentFormID() == eFormID.prog)
                {
                    // A descaling message is recognised by 'S' at index 32 followed by subtype 3.
                    // Its seven bytes are echoed to the programming form's debug output; any other
                    // frame is dumped raw.
                    if (RxBufCPU[32] == 'S' && RxBufCPU[33] == 3)
                    {
                        int base_idx = 32;
                        DebugMessage( String.Format("ShowStatus DESCALING STATE {0}/{1} msg:{2} time:{3:0}:{4:00} btn:{5}-{6}",
                            RxBufCPU[base_idx + 0], RxBufCPU[base_idx + 1], RxBufCPU[base_idx + 2],
                            RxBufCPU[base_idx + 3], RxBufCPU[base_idx + 4], RxBufCPU[base_idx + 5], RxBufCPU[base_idx + 6]));
                    }
                    else
                    {
                        string s = String.Format("ShSts Dsc errFrm(len={0}): ", RxBufCPU[1]);
                        int first_idx = 30;
                        // Frames shorter than 30 bytes are dumped from index 0. Longer ones are
                        // dumped only from index 30 up to the length in byte 1, tagged "(Frame)".
                        if (RxBufCPU[1] < 30)
                            first_idx = 0;
                        else
                            s += "(Frame) ";
                        for( int i = first_idx; i < RxBufCPU[1]; ++i )
                        {
                            s += String.Format(" {0}", RxBufCPU[i]);
                        }
                        DebugMessage(s);
                    }
                }
            }

            // - Credito in corso 4------
            // 3 byte ricevuti per compatibilità
            VMCcredit = (uint)RxBufCPU[5] + ((uint)RxBufCPU[6] * 256) + ((uint)RxBufCPU[7] * 65536);
            CreditType = RxBufCPU[8];

            // VMCcredit was built from bytes 5 to 7, low byte first: 0x10, 0x27, 0x00 give 16 + 39
            // * 256 = 10000. With credit present, paymentTypeUsed takes the first CreditType bit
            // set, in the order 0x02 bill, 0x04 cashless, 0x10 RFID, 0x80 token, and falls back to
            // Coin.
            if (VMCcredit > 0)
            {
                eVMCPaymentType prev_paymentTypeUsed = paymentTypeUsed;
                if( (CreditType & 0x02) != 0 ) {
                    paymentTypeUsed = eVMCPaymentType.BillReader;
                }else if( (CreditType & 0x04) != 0 ) {
                    paymentTypeUsed = eVMCPaymentType.Cashless1;
                }else if( (CreditType & 0x10) != 0 ) {
                    paymentTypeUsed = eVMCPaymentType.RFID;
                }else if( (CreditType & 0x80) != 0 ) {
                    paymentTypeUsed = eVMCPaymentType.Token;
                }else {
                    paymentTypeUsed = eVMCPaymentType.Coin;
                }
                if( paymentTypeUsed != prev_paymentTypeUsed )
                    Globals.DEBUGMSG("277 paymentTypeUsed=" + paymentTypeUsed.ToString());
            }

            // - Stati flag 1----
            //BYTE StatusFlags
            //BIT0 -> 0: Unable to give change
            //BIT3 -> 1: Do not accept coins
            //BIT4 -> 1: Data audit from CPU active
            //BIT6 -> 1: gruppo presente
            //BIT7 -> 1: bingo selection

            StatusFlagByte_A = RxBufCPU[9];
            // A clear bit 0x01 means change cannot be given, so isRestImpossible is the inverse of
            // that bit. The other flags are true when their bit is 1.
            isRestImpossible = ((StatusFlagByte_A & 0x01) == 0);
            isCoinMechOff = ((StatusFlagByte_A & 0x08) != 0);
            isDataAuditCPUActive = ((StatusFlagByte_A & 0x10) != 0);
            isBingoSelection = ((StatusFlagByte_A & 0x80) != 0);
            fc_presenza_gruppo = ((StatusFlagByte_A & 0x40) != 0);

            // - Stati DB 2-------
            DB1State = RxBufCPU[10];
            DB2State = RxBufCPU[11];

            // - Stato CoverState 1---
            CoverState = RxBufCPU[12];

            // - Stato TeaBagState 1----
            TeaBagState = RxBufCPU[13];

            // controllo presenza gruppo
            GroupEspressoCode = RxBufCPU[14];
            // A nonzero group code gets a letter from bits 0x02 and 0x04 of byte 9: 0x02 gives
            // 'A', 0x04 gives 'B' and both give 'C'. Code 9 with both bits set becomes "9C", which
            // isSelectionAvailable reads as coffee 1 and 2 missing.
            if (GroupEspressoCode != 0)
            {
                //1 - 4095
                //1 errore mancanza caffe' 1 espresso
                //2 errore mancanza caffe' 2 espresso
                //3 errore mancanza caffe' 1 e 2 espresso
                //8 errore tubo OH
                //9 espresso
                //12 errore caffe' 1 lungo
                //13 errore caffe' 2 lungo
                //16 errore mancanza caffe' americano 1
                //17 errore mancanza caffe' americano 2
                //18 errore no caffe' ne' americano
                //20 errore mancanza caffe' super 1

                switch (RxBufCPU[9] & 0x06)
                {
                    case 0x02:
                        {
                            GroupEspressoType = (byte)'A';
                            GroupEspressCodeString = GroupEspressoCode.ToString() + "A";
                        }
                        break;
                    case 0x04:
                        {
                            GroupEspressoType = (byte)'B';
                            GroupEspressCodeString = GroupEspressoCode.ToString() + "B";
                        }
                        break;
                    case 0x06:
                        {
                            GroupEspressoType = (byte)'C';
                            GroupEspressCodeString = GroupEspressoCode.ToString() + "C";
                        }
                        break;
                    // With neither bit set and the machine not in Errore, the type comes from byte
                    // 4. The byte-4 character is appended to both the error string and the group
                    // string, and decoding failures are swallowed so the rest of the frame is
                    // still processed.
                    default:
                        {
                            GroupEspressoType = 0;
                            GroupEspressCodeString = GroupEspressoCode.ToString();
                            if( VMCstate != eVMCState.Errore )
                            {
                                GroupEspressoType = RxBufCPU[4];
                                try
                                {
                                    VMCerrorCodeString = VMCErrorCode.ToString();
                                    VMCerrorCodeString += Globals.textEncoding.GetString(RxBufCPU, 4, 1);

                                    GroupEspressCodeString += Globals.textEncoding.GetString(RxBufCPU, 4, 1);
                                }
                                catch( Exception e1 )
                                { }
                            }
                        }
                        break;
                }
            }
            else
            {
                // With no group code, both the type and the text are cleared, so
                // translateSelectionAvailError shows an empty code.
                GroupEspressoType = 0;
                GroupEspressCodeString = "";
            }

            GroupIceCode = RxBufCPU[15];

            // Byte 21 is shared. During PreparazioneBevanda only byte 20 is taken here; otherwise
            // byte 21 becomes the key word. WarmupState below reads byte 21 in every state.
            if (VMCstate == eVMCState.PreparazioneBevanda)
                Variflex_PastilleHeightLastSel = RxBufCPU[20];
            else
                Keypad = (ushort)(256 * RxBufCPU[21]);  // must be USHORT type instead of BYTE

            Kpressed = 0;
            // Finds which single bit of Keypad is set, from 2^0 to 2^11, and stores its position
            // plus one. Since Keypad is a multiple of 256, only Kpressed 9 to 12 can result, from
            // byte 21 values 1, 2, 4 and 8.
            for (byte i = 1; i <= 12; i++)
            {
                if (Math.Pow(2, i - 1) == Keypad)
                {
                    Kpressed = i;
                    break;
                }
            }


            // A simulated debug key overrides the decoded key until its deadline. The first frame
            // after the deadline clears the override and keeps the decoded value.
            if (debug_forceKpressed != 0)
            {
                if ((Globals.getTimeNowMSec() > debug_forceKpressedUntil_MSec))
                {
                    debug_forceKpressed = 0;
                }
                else
                {
                    Kpressed = debug_forceKpressed;
                }
            }

            isCashless1 = ((RxBufCPU[31] & 0x01) != 0);
            isCashless2 = ((RxBufCPU[31] & 0x02) != 0);
            isAlwayIdle1 = ((RxBufCPU[31] & 0x04) != 0);
            isAlwayIdle2 = ((RxBufCPU[31] & 0x08) != 0);

            //--VALORI TEMPERATURE E ALLARMIx9 + XTRA SELECTION STATUSx1
            Sensor1 = RxBufCPU[16];
            Sensor2 = RxBufCPU[17];
            Sensor3 = RxBufCPU[18];
            Sensor4 = RxBufCPU[19];
            WarmupState = RxBufCPU[21];
            Temp1 = RxBufCPU[22];
            Temp2 = RxBufCPU[23];
            Temp3 = RxBufCPU[24];
            Temp4 = RxBufCPU[25];

            XtraStatus_old = XtraStatus;
            XtraStatus = RxBufCPU[26];

            // Snack availability is reset on every frame in which the Xtra status is not Ready.
            if (XtraStatus != XtraStatus_Ready)
            {
                Globals.statoSelezioniSnack.reset();
            }
            StatusFlagByte_B = RxBufCPU[27];

            isRFIDjugPresent = ((StatusFlagByte_B & 0x01) == 0x01);
            PrinterState = RxBufCPU[28];
            TMON_CPU_request = RxBufCPU[29];
            TMON_CPU_selNum = RxBufCPU[30];

            // While a TMON exchange is busy, each frame adds one to its timer and counts as 200
            // ms, so a TMON_timeour_MSEC of 2000 would free the status on the tenth frame. On the
            // first frame of the exchange, a pending read request type replaces the CPU's byte 29
            // value.
            if (getVMCCom().TMON_status != VMCcom.TMON_status_FREE)
            {
                getVMCCom().TMON_timer_timeout++;
                if ((getVMCCom().TMON_timer_timeout * 100 * 2) >= VMCcom.TMON_timeour_MSEC)
                {
                    getVMCCom().TMON_status = VMCcom.TMON_status_FREE;
                }

                if (getVMCCom().TMON_timer_timeout == 1)
                {
                    if ( (getVMCCom().TMON_CPU_request_type == TMON_CPU_request_READ_XML_ALL_SEL) ||
                        (getVMCCom().TMON_CPU_request_type == TMON_CPU_request_READ_XML_SINGLE_SEL))
                    {
                        TMON_CPU_request = getVMCCom().TMON_CPU_request_type;
                    }
                }
            }



            //--MESSAGGI CENTRALE 69
            byte curMemIdx = 32;
            // Index 32 holds a message tag, with 0 meaning none. After the switch reads the tag,
            // curMemIdx is 33, so for most tags the byte there is a length and the fields start at
            // curMemIdx + 1.
            if ( RxBufCPU[curMemIdx] != 0)
            {
                switch (RxBufCPU[curMemIdx++])
                {
                    // A length of 4 selects a 4-byte identifier at offset 34, which equals
                    // curMemIdx + 1. Any other length reads 8 bytes.
                    case (byte)'C': //payment communication = cashless
                        {
                            //C(1),len(1),payment_memory_structure(1-16)

                            if (RxBufCPU[curMemIdx] == 4)
                            {
                                //Janus - esercizio 4 bytes
                                PaymentCashLess_ID = BitConverter.ToUInt32(RxBufCPU, 34);
                                PaymentCashLess_ID_array[0] = RxBufCPU[curMemIdx + 1];
                                PaymentCashLess_ID_array[1] = RxBufCPU[curMemIdx + 2];
                                PaymentCashLess_ID_array[2] = RxBufCPU[curMemIdx + 3];
                                PaymentCashLess_ID_array[3] = RxBufCPU[curMemIdx + 4];
                            }
                            else
                            {
                                //Loyalty - esercizio 8 bytes
                                PaymentCashLess_ID = BitConverter.ToUInt64(RxBufCPU, curMemIdx + 1);
                                PaymentCashLess_ID_array[0] = RxBufCPU[curMemIdx + 1];
                                PaymentCashLess_ID_array[1] = RxBufCPU[curMemIdx + 2];
                                PaymentCashLess_ID_array[2] = RxBufCPU[curMemIdx + 3];
                                PaymentCashLess_ID_array[3] = RxBufCPU[curMemIdx + 4];
                                PaymentCashLess_ID_array[4] = RxBufCPU[curMemIdx + 5];
                                PaymentCashLess_ID_array[5] = RxBufCPU[curMemIdx + 6];
                                PaymentCashLess_ID_array[6] = RxBufCPU[curMemIdx + 7];
                                PaymentCashLess_ID_array[7] = RxBufCPU[curMemIdx + 8];
                            }
                        }
                        break;
                    case (byte)'D':
                        // Three 16-bit values follow the length byte, each low byte first; bytes
                        // 0x2C and 0x01 give 300.
                        Varigrind_Flow_LastSel = (ushort)(RxBufCPU[curMemIdx + 1] + ((ushort)RxBufCPU[curMemIdx + 2] << 8));
                        Varigrind_RotationFromCPU_Grinder_A = (ushort)(RxBufCPU[curMemIdx + 3] + ((ushort)RxBufCPU[curMemIdx + 4] << 8));
                        Varigrind_RotationFromCPU_Grinder_B = (ushort)(RxBufCPU[curMemIdx + 5] + ((ushort)RxBufCPU[curMemIdx + 6] << 8));
                        break;
                    // Sets RFID_unlockDoor_present, reads an 8-byte identifier after the length
                    // byte, and reads a 16-bit code B from the next two bytes, low byte first.
                    case (byte)'E':
                        //E(1),len(1),codeA(3),codeU(8),PWD(2)

                        RFID_unlockDoor_present = true;
                        PaymentCashLess_ID = BitConverter.ToUInt64(RxBufCPU, curMemIdx + 1);
                        PaymentCashLess_ID_array[0] = RxBufCPU[curMemIdx + 1];
                        PaymentCashLess_ID_array[1] = RxBufCPU[curMemIdx + 2];
                        PaymentCashLess_ID_array[2] = RxBufCPU[curMemIdx + 3];
                        PaymentCashLess_ID_array[3] = RxBufCPU[curMemIdx + 4];
                        PaymentCashLess_ID_array[4] = RxBufCPU[curMemIdx + 5];
                        PaymentCashLess_ID_array[5] = RxBufCPU[curMemIdx + 6];
                        PaymentCashLess_ID_array[6] = RxBufCPU[curMemIdx + 7];
                        PaymentCashLess_ID_array[7] = RxBufCPU[curMemIdx + 8];
                        RFID_codeB = (ushort)((ushort)RxBufCPU[curMemIdx + 9] + ((ushort)RxBufCPU[curMemIdx + 10] << 8));

                        break;
                    // The display time is the byte after the length. The text starts after it and
                    // is the length byte minus one characters long, so a length of 6 gives the
                    // time plus 5 text bytes.
                    case (byte)'M':
                        //M(1),len(1),msg(time_len)
                        PaymentSystemMsgTime = RxBufCPU[curMemIdx + 1];
                        PaymentSystemMsg = Globals.textEncoding.GetString(RxBufCPU, (curMemIdx + 2), (RxBufCPU[(curMemIdx + 1 - 1)] - 1));
                        break;
                    // Unlike the other tags, byte 33 here is a subtype and not a length. Each case
                    // advances curMemIdx over the bytes it reads.
                    case (byte)'S':
                        switch (RxBufCPU[curMemIdx++])
                        {
                            //S(1),t,a,c,d
                            case 1:
                                //lavaggio sanitario
                                stato_lavaggio_sanitario_cpu = RxBufCPU[curMemIdx++];
                                stato_lavaggio_sanitario_cpu_phase = RxBufCPU[curMemIdx++];
                                break;
                            // Subtype 0 reads two status bytes and a length. With a nonzero length
                            // it also reads a 16-bit value, high byte first, into stato_v24; with
                            // a zero length it only moves curMemIdx on.
                            case 0:
                                //errore gruppo
                                stato_gruppo_iniz = RxBufCPU[curMemIdx++];
                                stato_ciclo_caffe = RxBufCPU[curMemIdx++];
                                byte vl_len = RxBufCPU[curMemIdx++];
                                if (vl_len > 0)
                                {
                                    stato_v24 = RxBufCPU[curMemIdx++];
                                    stato_v24 = (stato_v24 << 8) & 0xFF00;
                                    stato_v24 = stato_v24 + RxBufCPU[curMemIdx++];
                                }
                                else
                                {
                                    curMemIdx += 2;
                                    curMemIdx += 2;
                                }
                                break;
                            // Subtype 2 reads two status bytes, then a length that must be at
                            // least 6. That covers the 16-bit item number and the 32-bit options,
                            // both low byte first. SRQ_ItemNumSet then also applies the sugar
                            // level carried in the options.
                            case 2:
                                {
                                    //SRQ_ITEM_NUM
                                    stato_gruppo_iniz = RxBufCPU[curMemIdx++];
                                    stato_ciclo_caffe = RxBufCPU[curMemIdx++];

                                    // numero item e opzioni
                                    if ((RxBufCPU[curMemIdx++] >= 3 + 3))
                                    {
                                        ushort n = (ushort)((ushort)RxBufCPU[curMemIdx] + ((ushort)RxBufCPU[curMemIdx + 1] << 8));
                                        uint o = RxBufCPU[curMemIdx + 2] + ((uint)RxBufCPU[curMemIdx + 3] << 8) + ((uint)RxBufCPU[curMemIdx + 4] << 16) + ((uint)RxBufCPU[curMemIdx + 5] << 24);
                                        SRQ_ItemNumSet((ushort)n, o);
                                    }
                                }
                                break;
                            case 3:
                                // messaggio descaling
                                if( VMCstate == eVMCState.DescalingInProgress )
                                {
                                    // On the descaling form, the whole frame and the index just
                                    // after the subtype go to ReceiveBufferProcess.
                                    if( Globals.peekCurrentFormID() == eFormID.descaling)
                                    {
                                        Prog.FormProg03Descaling f = (Prog.FormProg03Descaling)Globals.peekCurrentForm();
                                        f.ReceiveBufferProcess(RxBufCPU, curMemIdx);
                                    }else if( Globals.peekCurrentFormID() == eFormID.prog )
                                    {
                                        // On the programming form, the remaining time is built
                                        // from frame bytes 3 (high) and 5 (low) and shown as
                                        // minutes and seconds. Bytes 1 and 44 give 300 s, shown as
                                        // 5:00.
                                        ushort descaling_time_s = (ushort)(RxBufCPU[3] * 256 + RxBufCPU[5]);

                                        DebugMessage(String.Format("DESCALING STATE {0}/{1} msg{2} {3:0}:{4:00} {5}-{6}",
                                            RxBufCPU[curMemIdx + 0], RxBufCPU[curMemIdx + 1], RxBufCPU[curMemIdx + 2],
                                            descaling_time_s / 60, descaling_time_s % 60, RxBufCPU[curMemIdx + 5], RxBufCPU[curMemIdx + 6]));
                                    }
                                }
                               break;
                        }
                        break;
                }
            }

            if (VMCstate != VMCstate_prev)
            {
                Globals.DEBUGMSG(String.Format("Cambio stato CPU da {0} a {1}", VMCstate_prev, VMCstate));

                // On leaving selection warmup: if no selection is pressed, or the CPU went to any
                // state other than Disponibile, the warmup is reset and the selection dropped.
                // Otherwise the warmup is marked as ended and the pressed selection moves to
                // RequestToCPU.
                if (eVMCState.SelWarmupInProgress == VMCstate_prev)
                {
                    Globals.DEBUGMSG("End of Selection warmup");
                    if (SelectionPressed == 0 ||
                        eVMCState.Disponibile != VMCstate)
                    {
                        if (eVMCState.Errore == this.VMCstate)
                            Globals.DEBUGMSG("Condizione di errore: " + this.VMCerrorCodeString);

                        getVMCDataFile().SelectionWarmupReset();

                        SelectionStatus = SelectionStatusNoSel;
                    }
                    else
                    {
                        getVMCDataFile().SelectionWarmupState = VMCdataFile.SEL_WARMUP_STATE_ENDCYCLE;
                        SetSelectionRequestToCPU();
                    }
                }else
                    if (eVMCState.InitialCheck == VMCstate)
                {
                    // stabilita comunicazione dopo reset con CPU ---
                    Globals.getVMCCom().RequestInitialParameter = 0;
                }
                else if (eVMCState.PreparazioneBevanda == VMCstate &&
                            eVMCState.Disponibile == VMCstate_prev &&
                            getVMCDataFile().SelectionWarmupState == VMCdataFile.SEL_WARMUP_STATE_ENDCYCLE)
                {
                    // A drink that starts straight after an ended warmup returns the warmup state
                    // to idle.
                    getVMCDataFile().SelectionWarmupState = VMCdataFile.SEL_WARMUP_STATE_IDLE;
                }
            }

            // Entering selection warmup from any other state forces the data-file warmup state to
            // WAIT, even when the GUI did not start it.
            if ((eVMCState.SelWarmupInProgress == VMCstate) &&
                (eVMCState.SelWarmupInProgress != VMCstate_prev))
            {
                if (VMCdataFile.SEL_WARMUP_STATE_WAIT != getVMCDataFile().SelectionWarmupState)
                {
                    getVMCDataFile().SelectionWarmupState = VMCdataFile.SEL_WARMUP_STATE_WAIT;
                    Globals.DEBUGMSG("Forced Entering in SelWarmup");
                }
            }

            // TimerDemux wraps to 0 instead of overflowing. Because it is incremented first, the
            // preselection timeout runs on the sixth frame, the twelfth, and so on.
            if (TimerDemux != int.MaxValue)
                TimerDemux++;
            else
                TimerDemux = 0;

            if (TimerDemux % 6 == 0)
                GestioneTimeoutPresel();

            // Availability is recomputed only when the CPU state, the Xtra status or the cup
            // detection changes, not on every frame.
            if (VMCstate != VMCstate_prev ||
                XtraStatus_old != XtraStatus ||
                isCupDetectingOldStatus != isSensorCupDetecting())
            {
                CheckAllSelectionAvailability("VMCStatus");
            }

            return 0;
        }

        public bool IsVMCInDescaling()
        {
            return this.VMCstate == eVMCState.DescalingInProgress;
        }


        public bool isVMCReady()
        {
            if (VMCstate == eVMCState.Disponibile)
                return true;
            else
                return false;
        }

        public byte getSelectionPressed()
        {
            return this.SelectionPressed;
        }

        public void setSelectionPressed(byte s)
        {
            SelectionPressed = s;
            Globals.DEBUGMSG("SelectionPressed=" + s);
        }

        public void SetSelectionRequestToCPU()
        {
            SelectionStatus = SelectionStatusRequestToCPU; //2
        }

        public void SetSelectionActive()
        {
            SelectionStatus = SelectionStatusActive;
        }
        public bool isSelectionRequestFromUser()
        {
            if (SelectionStatus == SelectionStatusRequestFromUser)
                return true;
            else
                return false;
        }

        public bool isSelectionRequestToCPU()
        {
            if (SelectionStatus == SelectionStatusRequestToCPU)
                return true;
            else
                return false;
        }

        public bool isSelectionActive()
        {
            if (SelectionStatus == SelectionStatusActive)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Prepares a press of a selection numbered from 1, so SelNum must be at least 1. Inactive
        /// selections only record the press. Preselections raise the sugar request or join the
        /// preselection list without touching SelectionStatus. Menus take price and spare from
        /// their own entry and ignite the selection named by SelSpare1. Normal selections are
        /// priced from the price list in use.
        /// </summary>
        public void InitializeSel(byte SelNum)
        {
            VMCdataFile.VMCSelectionType sel;
            selSpare2 = selSpare1 = 0;
            selSpare2Price = selSpare1Price = 0;
            selectionToBeIgnited = 0;

            sel = ( getVMCDataFile().VMCSelections[SelNum - 1] );

            if (sel.getSelectionType() == eVMCSelectionType.notActive)
            {
                SelectionPressed = SelNum;
                SelectionLast = SelNum;
                SelectionStatus = SelectionStatusRequestFromUser;
                return;
            }else if (sel.getSelectionType() == eVMCSelectionType.presel)
            {
                // The sugar-increment preselection only raises SugarIncrementRequest from 0 to 1,
                // so repeated presses before it is consumed count once.
                if (sel.getPreSelectionType() == ePreselType.INC_SUGAR_BUTTON)
                {
                    // richiesta incremento dello zucchero
                    if (SugarIncrementRequest == 0)
                    {
                        SugarIncrementRequest = 1;
                    }
                }
                else
                {
                    // preselezione
                    currentActivePreselection._addPreselectionIfNotExists(SelNum);
                    Globals.form40LuceX2.EnablePresel(SelNum);
                }
                return;
            }

            // For a menu entry, selSpare1 is the menu's SelSpare2, priced from Prices[5], while
            // the entry's SelSpare1 is the selection to ignite. SelPriceGPU stays unchanged when
            // the price list in use is 255.
            if (( getVMCDataFile().VMCSelections[SelNum - 1]).getSelectionType() == eVMCSelectionType.menu)
            {
                byte selNumForPrice = SelNum;
                byte selNumToBeIgnited = getVMCDataFile().VMCSelections[SelNum - 1].SelSpare1;

                byte priceListInUse = getVMCDataFile().GetPriceListInUse();
                if (priceListInUse != 255)
                {
                    SelPriceGPU = getVMCDataFile().GetSelectionPrice(selNumForPrice, priceListInUse);
                }
                selSpare1 = getVMCDataFile().VMCSelections[selNumForPrice - 1].SelSpare2;
                selSpare1Price = (ushort)(getVMCDataFile().VMCSelections[selNumForPrice - 1].Prices[5]);
                selSpare2 = 0;
                selSpare2Price = 0;
                selectionToBeIgnited = selNumToBeIgnited;

                SelectionType = SelectionTypeMenu;
            }
            else
            {
                selSpare1 = getVMCDataFile().VMCSelections[SelNum - 1].SelSpare1;
                selSpare1Price = (ushort)(getVMCDataFile().VMCSelections[SelNum - 1].Prices[4]);
                selSpare2 = getVMCDataFile().VMCSelections[SelNum - 1].SelSpare2;
                selSpare2Price = (ushort)(getVMCDataFile().VMCSelections[SelNum - 1].Prices[5]);
                // SelectionType is read here before it is set to Normal further down. A free vend
                // therefore needs SelectionTypeFreeVend set before the call, and each call leaves
                // the type at Normal.
                if (SelectionType == SelectionTypeFreeVend)
                {
                    //credito minimo per Free Vend
                    SelPriceGPU = 0;
                }
                else
                {
                    //SEL_TYPE_NORMAL
                    byte priceListInUse = getVMCDataFile().GetPriceListInUse();
                    if (priceListInUse != 255)
                    {
                        SelPriceGPU = getVMCDataFile().GetSelectionPrice(SelNum, priceListInUse);
                    }
                    else
                    {
                        // When the price list in use is 255, the cash/executive/token list is used
                        // instead, or the happy-hour list while isNowHappyHour is set.
                        byte priceListCash = getVMCDataFile().VMCPay.PriceListCashExecToken;
                        if (getVMCDataFile().isNowHappyHour)
                        {
                            priceListCash = getVMCDataFile().VMCPay.PriceListHappyHour;
                        }
                        SelPriceGPU = getVMCDataFile().GetSelectionPrice(SelNum, priceListCash);
                    }
                }

                Globals.DEBUGMSG(String.Format("VmcStatus::InitializeSel | SEL: {0} | PRICE: {1}",
                        SelNum ,SelPriceGPU));

                selectionToBeIgnited = SelNum;
                SelectionType = SelectionTypeNormal; // 0;
            }

            SelectionPressed = SelNum;
            SelectionLast = SelNum;
            SelectionStatus = SelectionStatusRequestFromUser; // 1;

            // Errors while preparing the ignitions are swallowed, so the press is still recorded.
            try
            {
                getVMCDataFile().InitCurrentSelIgnitions(selectionToBeIgnited);
            }
            catch (Exception e)
            {
            }

            TimeSelStart = DateTime.Now;

            // This check fails when the cup sensor already detects a cup, unless noCup is set. On
            // success it also stores the credit in SelPriceIntroduced and LastCreditBeforeDrink,
            // and the LEDs are then set to light only the pressed selection.
            if (isSelectionAvailable(SelectionPressed, true, false) == eVMCSelectionAvailError.None)
            {
                getVMCCom().PCAP_LedTurnAllLeds_OFF();
                getVMCCom().PCAP_Led_TurnSingleSelection_ON(SelectionPressed);
                getVMCCom().PCAP_Led_TX_output(true);
            }
        }

        /// <summary>
        /// Closes a vend. With performDataAudit, the audit counters are updated, the preselections
        /// cleared and the cashless ID zeroed. In every case the selection's warmup is updated, the
        /// selection and cup flags are cleared, and availability is recomputed after the audit
        /// update.
        /// </summary>
        public void EndSelection(bool performDataAudit)
        {
            TimeSelEnd = DateTime.Now;
            if(performDataAudit)
            {
                getVMCDataAudit().UpdateDataAudit();
                currentActivePreselection.reset();

                PaymentCashLess_ID = 0;
            }

            getVMCDataFile().SelectionWarmupBySelection(selectionToBeIgnited, true);

            selectionToBeIgnited = 0;
            SelectionPressed = 0;
            SelectionStatus = SelectionStatusNoSel;
            EnableCupTX = 0;
            ClearPreselFlag();
            CheckAllSelectionAvailability("endSelection");
        }

        /// <summary>
        /// Clears the noCup, noSugar and withCupCover flags in the data file; the preselection list
        /// is what sets noCup and withCupCover.
        /// </summary>
        public void ClearPreselFlag()
        {
            getVMCDataFile().noCup = false;
            getVMCDataFile().noSugar = false;
            getVMCDataFile().withCupCover = false;
        }

        /// <summary>
        /// Maps an availability result to text for the user. SelectionNotAvailable maps to an empty
        /// string, as None does, and the FBT, BB and snack cases return fixed text that is not
        /// translated.
        /// </summary>
        public string translateSelectionAvailError(eVMCSelectionAvailError i)
        {
            switch( i )
            {
                case eVMCSelectionAvailError.None:
                        return "";
                case eVMCSelectionAvailError.VMCNotReady:
                        return TRANSLATE(eMsgUsr.SelNotAvailable_VendingMachineNotReady);
                case eVMCSelectionAvailError.MissingEspressoCoffee12:
                        return TRANSLATE(eMsgUsr.SelNotAvailable_MissingEspressoCoffee) + " (1 & 2)";
                case eVMCSelectionAvailError.MissingEspressoCoffee1:
                        return TRANSLATE(eMsgUsr.SelNotAvailable_MissingEspressoCoffee) + " (1)";
                case eVMCSelectionAvailError.MissingEspressoCoffee2:
                        return TRANSLATE(eMsgUsr.SelNotAvailable_MissingEspressoCoffee) + " (2)";
                case eVMCSelectionAvailError.EspressoGroupFailure:
                        return TRANSLATE(eMsgUsr.SelNotAvailable_EspressoGroupFailure) + String.Format(" ({0})", GroupEspressCodeString);
                case eVMCSelectionAvailError.NoSmallCup:
                        return TRANSLATE(eMsgUsr.SelNotAvailable_NoSmallCup);
                case eVMCSelectionAvailError.NoBigCup:
                        return TRANSLATE(eMsgUsr.SelNotAvailable_NoBigCup);
                case eVMCSelectionAvailError.TeaBagNotReady:
                        return TRANSLATE(eMsgProg.DeviceTestTeaBagNotReady);
                case eVMCSelectionAvailError.RemoveCup:
                        return TRANSLATE(eMsgUsr.SelNotAvailable_RemoveCup);
                case eVMCSelectionAvailError.NoColdDrinks:
                        return TRANSLATE(eMsgUsr.SelNotAvailable_NoColdDrinks);
                case eVMCSelectionAvailError.UseYourCup:
                        return TRANSLATE(eMsgUsr.SelNotAvailable_UseYourCup);
                case eVMCSelectionAvailError.FBTgroupNotAvail:
                        return "FBT group not available - " + TeaBagState;
                case eVMCSelectionAvailError.BB1Empty:
                        return "BB1 empty";
                case eVMCSelectionAvailError.BB2Empty:
                        return "BB2 empty";
                case eVMCSelectionAvailError.DecountersLimit:
                        return TRANSLATE(eMsgUsr.SelNotAvailable_DecountersLimit);
                case eVMCSelectionAvailError.PlaceJug:
                        return TRANSLATE(eMsgUsr.SelNotAvailable_PlaceJug);
                case eVMCSelectionAvailError.SelectionNotAvailable:
                        return String.Empty;
                case eVMCSelectionAvailError.SnackNotReady:
                        return "Snack not ready";
                default:
                        return "unknown error";
            }
        }

        //LastError
        //X00 funziona, comando accettato
        //X01 macchina non pronta                   ERR
        //x02 attenzione mancanza caffe' 1
        //x03 attenzione mancanza caffe' 2
        //x04 attenzione errore gruppo caffe'
        //x05 attenzione errore gruppo the'
        //x08 attenzione nessuna tazzina
        //x09 attenzione tazzina non prevista
        //x0a legge solo monete, banconote e cards
        //A0F attenzione togliere tazza
        //A10 attenzione mancanza freddi            ERR
        //A11 attenzione togliere brocca
        //A20 utilizza la tua tazza /  coppetta
        //A21 attenzione gruppo the' non disponibile
        //A40 attenzione risciacquolo 1
        //A41 attenzione risciacquolo 2
        //A80 attenzione CONTATORE LIMITE RAGGIUNTO!
       

public eVMCSelectionAvailError isSelectionAvailable(byte selNum1Based, bool bFailIfCupAlreadyPresent, bool callerIsCheckAllSelectionAvailability)
{
    // The checks run in a fixed order and the first failure is returned: CPU state and data audit,
    // selection number, RFID jug, stored flags, espresso group, cups, cold unit, FBT, rinse
    // decounters, snack module, cup already present, and device decounters. Only a full pass
    // stores the credit, and the cup-size checks can set EnableCupTX along the way.
    if (VMCstate != eVMCState.Disponibile)
    {
        return eVMCSelectionAvailError.VMCNotReady;
    }

    if(isDataAuditCPUActive || Globals.getVMCCom().Flag_isDataAuditFromCpuActive)
        return eVMCSelectionAvailError.VMCNotReady;

    //--------------------------------------------------------
    if (selNum1Based == 0)
        return eVMCSelectionAvailError.unknown;


    // When called directly, a jug selection (NumRepJugRFID above 1) needs a detected cup.
    // CheckAllSelectionAvailability passes true as its last argument to skip this, because it
    // applies its own jug rule.
    if (isRFIDjugPresent && 
        !callerIsCheckAllSelectionAvailability &&
        (getVMCDataFile().VMCSelections[selNum1Based-1].NumRepJugRFID > 1) &&
        !isSensorCupDetecting())
    {
        return eVMCSelectionAvailError.PlaceJug;
    }

    // When called from CheckAllSelectionAvailability, this flag has just been set to true for the
    // selection being checked, so the test only has an effect on direct calls.
    if (!SelectionsAvailabilityFlags[selNum1Based - 1])
    {
        // disabilitata nella selezione via DataFile
        return eVMCSelectionAvailError.SelectionNotAvailable;
    }

    //--selezione con caffe?
    byte espressoCupNeeded = Globals.getVMCDataFile().isSelectionWithEspress(selNum1Based);
    // The checks below read bit 1 of the returned value as needing coffee 1 and bit 2 as needing
    // coffee 2. Group code 9 with type 'C' blocks every espresso selection, 'A' blocks only those
    // with bit 1, and 'B' only those with bit 2. Any other nonzero code is a group failure. With
    // code 0, a coffee cycle state from 1 to 99 reports not ready.
    if (espressoCupNeeded != 0)
    {
        if (GroupEspressoCode != 0)
        {
            if (GroupEspressoCode == 9)
            {
                //--il 9 viene assegnato se ci sono errori di mancanza caffe' o vuoto
                //--no caffe' 1
                if (GroupEspressoType == 'C')
                    return eVMCSelectionAvailError.MissingEspressoCoffee12;
                if ((GroupEspressoType == 'A') && ((espressoCupNeeded & 1) != 0))
                    return eVMCSelectionAvailError.MissingEspressoCoffee1;
                //--no caffe' 2
                if ((GroupEspressoType == 'B') && ((espressoCupNeeded & 2) != 0))
                    return eVMCSelectionAvailError.MissingEspressoCoffee2;
            }
            else
            {
                //--errore tubo OH
                //--errore gruppo ciclo caffe'
                return eVMCSelectionAvailError.EspressoGroupFailure;
            }
        }
        else
        {
            //--in preparazione tra attesa riempimento gruppo e fine stand by
            if ((stato_ciclo_caffe > 0) && (stato_ciclo_caffe < 100))
            {
                return eVMCSelectionAvailError.VMCNotReady;   // errore dispositivo
            }
        }
    }

    //--selezioni senza tazza
    if (currentActivePreselection.hasPreselectionNoCup())
    {
        // With a no-cup preselection active, only the selections that preselection entry enables
        // pass, and the cup-dispenser checks are skipped.
        VMCdataFile.VMCSelectionType presel = this.getVMCDataFile().VMCSelections[this.getVMCDataFile().PreSel_NoCup_SelNum - 1];
        if (!presel.isSelectionEnabledForThisPreselection(selNum1Based))
            return eVMCSelectionAvailError.unknown;
    }
    else
    {
        // A small or big selection fails when its dispenser state is nonzero, unless a no-cup
        // preselection exists and a cup is detected. The either-size cases fail only when both
        // dispensers report nonzero, and they set EnableCupTX to 1 when the first choice is
        // missing. A no-cup selection needs a detected cup, and fails outright when a no-cup
        // preselection exists.
        switch (Globals.getVMCDataFile().VMCSelections[selNum1Based - 1].FlagCupSize)
        {
            case VMCdataFile.FLAG_CUPSIZE_SMALL:
                if (DB1State != 0)
                {
                    //no tazza grande
                    if (Globals.getVMCDataFile().isTherePreSel_NoCup)
                    {
                        if (!isSensorCupDetecting())
                            return eVMCSelectionAvailError.UseYourCup;
                    }
                    else
                    {
                        return eVMCSelectionAvailError.NoSmallCup;     //SOLO TAZZE GRANDI
                    }
                }
                break;
            case VMCdataFile.FLAG_CUPSIZE_BIG:
                if (DB2State != 0)
                {
                    //no tazza piccola
                    if (Globals.getVMCDataFile().isTherePreSel_NoCup)
                    {
                        if (!isSensorCupDetecting())
                            return eVMCSelectionAvailError.UseYourCup;
                    }
                    else
                    {
                        return eVMCSelectionAvailError.NoBigCup;   //SOLO TAZZE PICCOLE
                    }
                }
                break;
            case VMCdataFile.FLAG_CUPSIZE_SMALL_OR_BIG:
                if (DB1State != 0)
                {
                    if (DB2State != 0)
                    {
                        if (Globals.getVMCDataFile().isTherePreSel_NoCup)
                        {
                            return eVMCSelectionAvailError.UseYourCup;
                        }
                        else
                        {
                            return eVMCSelectionAvailError.NoSmallCup;      //ENTRAMBE TAZZE NON CI SONO
                        }
                    }
                    EnableCupTX = 1;
                }
                break;
            case VMCdataFile.FLAG_CUPSIZE_BIG_OR_SMALL:
                if (DB2State != 0)
                {
                    if (DB1State != 0)
                    {
                        if (Globals.getVMCDataFile().isTherePreSel_NoCup)
                        {
                            return eVMCSelectionAvailError.UseYourCup;
                        }
                        else
                        {
                            return eVMCSelectionAvailError.NoBigCup;
                        }
                    }
                    EnableCupTX = 1;
                }
                break;
            case VMCdataFile.FLAG_CUPSIZE_NOCUP:
                //con cover

                if (getVMCDataFile().isTherePreSel_NoCup)
                {
                    return eVMCSelectionAvailError.UseYourCup;
                }
                else
                {
                    if (!isSensorCupDetecting())
                    {
                        return eVMCSelectionAvailError.UseYourCup;
                    }
                }
                break;
            default:
                break;
        }
    }

    // This call fills the data file's isSelWith flags for this selection. The cold, FBT and BB
    // checks below depend on it running first.
    Globals.getVMCDataFile().isSelectionWith_Cold_Fbt_BB(selNum1Based);
    // freddi
    if (getVMCDataFile().isSelWithCold)
    {
        if (!this.isColdUnitReady())
            return eVMCSelectionAvailError.NoColdDrinks;
    }

    // Tea bag
    if (Globals.getVMCDataFile().isSelWithFbt)
    {
        if (TeaBagState != 100)
        {
            return eVMCSelectionAvailError.FBTgroupNotAvail;
        }
    }

    //--rubi, sciacquoni e brocca
    //--sciacquone 1
    if (getVMCDataFile().isSelWithBB1 &&
        (getVMCDataFile().VMCAdv.Decounter[3] != 0) &&
        ((UInt64)getVMCDataAudit().DACounter.decounters[3] >= (UInt64)getVMCDataFile().VMCAdv.Decounter[3]) )
        {
            // For decounters 3 (BB1) and 4 (BB2), a limit of 0 means no limit. Otherwise the audit
            // count reaching the limit blocks the selection; a count of 500 with a limit of 500
            // already blocks it.
            return eVMCSelectionAvailError.BB1Empty;     //Attenzione BB1 Empty
    }
    //--sciacquone 2
    if (getVMCDataFile().isSelWithBB2 &&
        (getVMCDataFile().VMCAdv.Decounter[4] != 0) &&
        ((UInt64)getVMCDataAudit().DACounter.decounters[4] >= (UInt64)getVMCDataFile().VMCAdv.Decounter[4]))
        {
        return eVMCSelectionAvailError.BB2Empty;     //Attenzione BB2 Empty
    }

    byte xtraSel1 = 0;
    byte xtraSel2 = 0;

    // Snack selections need the Xtra module to be Ready. Each linked snack code of 'A' or above
    // must also be available, with 'A' mapping to snack 1, 'B' to snack 2, and so on.
    if( getVMCDataFile().isSelectionWithSnack( selNum1Based, ref xtraSel1, ref xtraSel2 ) )
    {
        if (XtraStatus != XtraStatus_Ready)
        {
            return eVMCSelectionAvailError.SnackNotReady;
        }

        if( xtraSel1 >= 'A' )
        {
            if( !Globals.statoSelezioniSnack.isSelectionAvail(xtraSel1-'A'+1))
            {
                return eVMCSelectionAvailError.SnackNotReady;
            }
        }

        if (xtraSel2 >= 'A')
        {
            if (!Globals.statoSelezioniSnack.isSelectionAvail(xtraSel2 - 'A' + 1))
            {
                return eVMCSelectionAvailError.SnackNotReady;
            }
        }
    }

    // Fails when the cup sensor is enabled and sees a cup, unless noCup was set by a no-cup
    // preselection. CheckAllSelectionAvailability passes false here, so a cup left in place does
    // not mark selections unavailable.
    if (bFailIfCupAlreadyPresent && isSensorCupEnabled() && isSensorCupDetecting() && !Globals.getVMCDataFile().noCup )
    {
        return eVMCSelectionAvailError.RemoveCup;
    }

    if (!SelectionsAvailabilityFlags_Decounters[selNum1Based - 1])
    {
        return eVMCSelectionAvailError.DecountersLimit;  
    }

    SelPriceIntroduced = (ushort) VMCcredit;
    LastCreditBeforeDrink = VMCcredit;

    return (eVMCSelectionAvailError.None);
}

        /// <summary>
        /// Rebuilds SelectionsAvailabilityFlags for the first NumSelections entries. Each starts
        /// true and can then be cleared by the new-price flag, the selection type, the RFID jug
        /// rule, isSelectionAvailable, FBT, device decounters or dispenser states. If any flag
        /// changed, the data file regenerates its availability script. On the user form with no
        /// pressed selection, the LEDs are then set from the new flags.
        /// </summary>
        public void CheckAllSelectionAvailability(string debug_from)
        {
            // debug
            VMCdataFile datafile = Globals.getVMCDataFile();
            bool[] flagSaveBefore = new bool[64];
            int i;
            for (i = 0; i < datafile.VMCGen.NumSelections; i++)
            {
                flagSaveBefore[i] = SelectionsAvailabilityFlags[i];
                SelectionsAvailabilityFlags[i] = true;
            }

            for (i = 0; i < datafile.VMCGen.NumSelections; i++)
            {
                eVMCSelectionType selType = datafile.VMCSelections[i].getSelectionType();

                // While the CPU reports new prices (flags B bit 0x80), every selection,
                // preselections included, is marked unavailable.
                if (hasCPUReceivedNewPrices())
                {
                    SelectionsAvailabilityFlags[i] = false;
                    continue;
                }

                if (selType == eVMCSelectionType.notActive)
                {
                    SelectionsAvailabilityFlags[i] = false;
                }else if (selType == eVMCSelectionType.presel)
                {
                    // Preselections are available whenever the CPU is Disponibile, with no further
                    // checks.
                    SelectionsAvailabilityFlags[i] = (VMCstate == eVMCState.Disponibile);
                }else if (selType == eVMCSelectionType.normal)
                {
                    // With an RFID jug present and outside the programming form, only selections
                    // with NumRepJugRFID of 2 or more stay available.
                    if (isRFIDjugPresent &&
                        (Globals.peekCurrentFormID() != eFormID.prog) &&
                        (datafile.VMCSelections[i].NumRepJugRFID < 2))
                    {
                        SelectionsAvailabilityFlags[i] = false;
                    }
                    else
                    {
                        byte sel = System.Convert.ToByte(i + 1);
                        if ( isSelectionAvailable(sel,false, true) != eVMCSelectionAvailError.None)
                        {
                            SelectionsAvailabilityFlags[i] = false;
                        }
                        else if (getVMCDataFile().isSelectionWithTeaBag(sel) &&
                            TeaBagState != 100)
                        {
                            // FBT non pronto
                            SelectionsAvailabilityFlags[i] = false;
                        }else
                        {
                            //4 ignition positions
                            for (int j = 0; j < getVMCDataFile().VMCSelections[i].NumAccensioni; j++)
                            {
                                // Device ids 21 and 22 map to 1 and 2, and any id below 21 selects
                                // decounter 10 + id - 1. Device 3 uses decounter 12, device 21
                                // uses 10, and an id of 0 uses 9. Ids above 22 are not checked.
                                byte device_id = getVMCDataFile().VMCSelections[i].DeviceID[j];
                                //puo essere maggiore di 10, se maggiore di 20 rappresenta comunque i canali IF-1 [1]  IF-2 [2]
                                if (device_id == 21)
                                    device_id = 1;
                                else if (device_id == 22)
                                    device_id = 2;
                                if( device_id < 21 )
                                {
                                    byte dec_idx = (byte) (10 + device_id - 1);
                                    if (datafile.VMCAdv.Decounter[dec_idx] != 0 &&
                                            (UInt64)getVMCDataAudit().DACounter.decounters[dec_idx] >= (UInt64)datafile.VMCAdv.Decounter[dec_idx])
                                    {
                                        // A reached limit also clears the decounter flag, which
                                        // isSelectionAvailable then reports as DecountersLimit.
                                        // Nothing in this class sets that flag back to true after
                                        // the constructor.
                                        SelectionsAvailabilityFlags_Decounters[i] = false;
                                        SelectionsAvailabilityFlags[i] = false;
                                        break;
                                    }
                                }
                            }

                            // When no no-cup preselection number is configured, a single-size
                            // selection also goes off when its dispenser state is nonzero.
                            if (( Globals.getVMCDataFile().PreSel_NoCup_SelNum == 0 ))
                            {
                                if(  datafile.VMCSelections[i].FlagCupSize == VMCdataFile.FLAG_CUPSIZE_BIG )
                                {
                                    if (DB2State != 0)
                                    {
                                        SelectionsAvailabilityFlags[i] = false;
                                    }
                                }else if (datafile.VMCSelections[i].FlagCupSize == VMCdataFile.FLAG_CUPSIZE_SMALL)
                                {
                                    if (DB1State != 0)
                                    {
                                        SelectionsAvailabilityFlags[i] = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // debug
            string sss = "";
            // The flags are compared with those saved before the rebuild, so the script file is
            // regenerated only on a real change.
            bool modified = false;
            for (int i1 = 0; i1 < datafile.VMCGen.NumSelections; i1++)
            {
                if (SelectionsAvailabilityFlags[i1] != flagSaveBefore[i1])
                    modified = true;
                if (SelectionsAvailabilityFlags[i1])
                    sss += "1";
                else
                    sss += "0";
            }

            if( modified )
            {
                datafile.GenerateJsFileWithSelAvailability();
            }

            SelectionsAvailability_lastSelectionPressed = this.SelectionPressed;
            // LEDs follow availability only on the user form with no pressed selection, so a
            // running vend keeps the single LED lit by InitializeSel.
            if ((Globals.peekCurrentFormID() == eFormID.user) && (SelectionPressed == 0))
            {
                getVMCCom().PCAP_Led_TurnOnOrOFFBasedOnSelAvailability();
                getVMCCom().PCAP_Led_TX_output(true);
            }
        }


        /// <summary>
        /// True only when davice_ceriani_isCreditEnought returns 0.
        /// </summary>
        public bool isCreditEnough()
        {
            if (davice_ceriani_isCreditEnought() == 0)
            {
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// Returns 0 when the credit covers the pressed selection and 1 otherwise. No pressed
        /// selection gives 1, payment type 3 gives 0 whatever the credit, and a price list of 255
        /// gives 1. A price of 0 gives 0; otherwise the credit must reach the price, so credit 50
        /// against price 60 gives 1. The price is also stored in SelPriceGPU.
        /// </summary>
        byte davice_ceriani_isCreditEnought()
        {
            if (SelectionPressed == 0)
            {
                //nessuna selezione selezionata
                return (1);
            }
            //credito introdotto o prezzo pagamento tramite executive sufficienti per la selezione
            if (getVMCDataFile().VMCPay.PaymentType == 3)
            {
                //executive
                return (0);
            }

            byte priceListInUse = getVMCDataFile().GetPriceListInUse();
            if (priceListInUse != 255)
            {
                SelPriceGPU = getVMCDataFile().GetSelectionPrice(SelectionPressed, priceListInUse);

                if (SelPriceGPU == 0)
                {
                    //nessuna selezione selezionata, free vend
                    return (0);
                }

                if (VMCcredit < SelPriceGPU)
                {
                    //credito minore prezzo
                    return (1);
                }

                return (0);
            }

            return (1);
        }

        public bool isSensorPersonEnabled()
        {
            if ((getVMCDataFile().VMCAdv.SensorPersonTh == 0))
                return false;
            return true;
        }

        /// <summary>
        /// Detecting means the sensor is enabled (nonzero SensorPersonTh) and Sensor2 is at or
        /// above that threshold.
        /// </summary>
        public bool isSensorPersonDetecting()
        {
            if (isSensorPersonEnabled() == false)
                return false;
            if (this.Sensor2 < getVMCDataFile().VMCAdv.SensorPersonTh)
                return false;
            return true;
        }

        public bool isSensorCupEnabled()
        {
            if ((getVMCDataFile().VMCAdv.SensorCupTh == 0))
                return false;
            return true;
        }

        /// <summary>
        /// Detecting needs a nonzero SensorCupTh and Sensor1 at or above it. With threshold 50, a
        /// reading of 50 detects and 49 does not.
        /// </summary>
        public bool isSensorCupDetecting()
        {
            bool flag = true;
            if (isSensorCupEnabled() == false)
                flag = false;
            else
            if (this.Sensor1 < getVMCDataFile().VMCAdv.SensorCupTh)
                flag = false;
            return flag;
        }

        /// <summary>
        /// Ready when Temp4 minus 3 is at or below TemperatureCold. The subtraction is done in int,
        /// so Temp4 0 gives -3. With a setting of 7, Temp4 10 is ready and 11 is not.
        /// </summary>
        public bool isColdUnitReady()
        {
            if ((this.Temp4 - MaxValDelta) <= (getVMCDataFile().VMCAdv.TemperatureCold))
                return true;
            return (false);
        }

        // pagamenti cashless / token?
        public bool isCashlessPresent()
        {
            // These getters test the CreditType bits listed on that field: 0x04 cashless, 0x80
            // token, 0x10 RFID, 0x01 coin and 0x02 bill.
            if ((CreditType & 0x04) != 0)
                return true;
            return false;
        }

        public bool isCashlessOrTokenPresent()
        {
            if ((CreditType & 0x04) != 0)
                return true;
            if ((CreditType & 0x80) != 0)
                return true;
            return false;
        }

        public bool isCashlessOrRFIDPresent()
        {
            if ((CreditType & 0x04) != 0)
                return true;
            if ((CreditType & 0x10) != 0)
                return true;
            return false;
        }

        public bool isTokenPresent()
        {
            if ((CreditType & 0x80) != 0)
                return true;
            return false;
        }

        public bool isAlwaysIdle1Present()
        {
            return isAlwayIdle1;
        }

        public bool isAlwaysIdle2Present()
        {
            return isAlwayIdle2;
        }

        public bool isRFIDPresent()
        {
            if ((CreditType & 0x10) == 0)
                return false;
            return true;
        }

        public bool isCoinPresent()
        {
            if ((CreditType & 0x01) == 0)
                return false;
            return true;
        }

        public bool isCashless1Present()
        {
            return isCashless1;
        }

        public bool isCashless2Present()
        {
            return isCashless2;
        }

        /// <summary>
        /// Payment types 2 and 3 both count as executive here, while davice_ceriani_isCreditEnought
        /// bypasses the price check only for 3.
        /// </summary>
        public bool isExecutivePresent()
        {
            if (getVMCDataFile().VMCPay.PaymentType == 3 || getVMCDataFile().VMCPay.PaymentType == 2)
                return true;
            return (false);
        }

        public ushort SRQ_ItemNumGet()
        {
            return SRQ_ItemNum;
        }

        public bool isBillReaderPresent()
        {
            return ((CreditType & 0x02) == 0 ? false : true);
        }

        /// <summary>
        /// Needs both bits 0x04 and 0x08: 0x0C or 0x0D gives true, and 0x04 alone gives false.
        /// </summary>
        public bool isAIDevPresent()
        {
            return ((CreditType & 0x0C) == 0x0C);
        }

        public ushort SRQ_ItemNumCheck()
        {
            return SRQ_ItemNum;
        }

        public uint SRQ_ItemOptGet()
        {
            return SRQ_ItemOpt;
        }
        /// <summary>
        /// The sugar level is in bits 2 to 4 of the options. Level 0 restores the default, placing
        /// the slider at DeltaSugDefault + 3. Any other level puts the slider at level - 1 and
        /// DeltaSug at slider - 3, so options 0x0C give level 3, slider 2 and DeltaSug -1. Setting
        /// the form's changed flag and resetting its counter marks the change.
        /// </summary>
        public void SRQ_ItemOptSetSugar()
        {
            uint sugarLevel = SRQ_ItemOptGet();
            sugarLevel >>= 2;
            sugarLevel &= 0x07;
            switch (sugarLevel)
            {
                case 0:
                    DeltaSug = DeltaSugDefault;
                    Globals.form40LuceX2.SugarBar.Value = DeltaSugDefault - MinValDelta;
                    break;
                case 1:
                default:
                    Globals.form40LuceX2.SugarBar.Value = (int) sugarLevel - 1 ;
                    DeltaSug = Globals.form40LuceX2.SugarBar.Value - 3;
                    break;
            }
            Globals.form40LuceX2.sugarChangedFlag = true;
            Globals.form40LuceX2.sugarChangedCounter = 0;
        }

        public ushort SRQ_ItemNumDenyGet()
        {
            return SRQ_ItemNumDeny;
        }

        /// <summary>
        /// Returns the deny code only while a request is pending. With SRQ_ItemNum 0 it gives 0,
        /// even if a deny code is stored.
        /// </summary>
        public ushort SRQ_ItemNumDenyCheck()
        {
            if ((SRQ_ItemNum != 0) &&
                 (SRQ_ItemNumDeny != 0))
                return SRQ_ItemNumDeny;
            else
                return 0;
        }

        /// <summary>
        /// Ignored while a request is pending. A new request clears the deny code and applies its
        /// sugar level to the form's slider at once.
        /// </summary>
        public void SRQ_ItemNumSet(ushort num, uint opt)
        {
            if (SRQ_ItemNum != 0)
                return;
            SRQ_ItemNum = num;
            SRQ_ItemOpt = opt;
            SRQ_ItemNumDeny = 0;
            SRQ_ItemOptSetSugar();
        }

        public void SRQ_ItemNumClear()
        {
            SRQ_ItemNum = 0;
            SRQ_ItemNumDeny = 0;
        }

        //--DEBUG COMPILATION TIME---
        public static DateTime DateCompiled()
        {
            // The build number is taken as days after the base day and the revision as two-second
            // steps, so Build 100 with Revision 1800 gives 100 days plus 3600 seconds. The extra
            // hour depends on daylight saving at the time of the call, not on the build day.
            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            bool dst = TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now);

            var d = new DateTime(2000, 1, 1);
            d = d.AddDays(v.Build);
            d = d.AddSeconds(v.Revision * 2);
            d = d.AddHours(dst ? 1 : 0);
            return d;
        }

        public void GetGPUVersion()
        {
            GPUdateCompiled = DateCompiled();
            GPUversion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        }

        public void UnlockDoor()
        {
            // Sets bit 0x01 of VMCcom's command byte A and writes an unlock-door event to the
            // audit.
            getVMCCom().CPU_status_command_byte_A = (byte)(getVMCCom().CPU_status_command_byte_A | 0x01);
            getVMCDataAudit().WriteEvent_UnlockDoor();
        }

        public void UnlockCashbox()
        {
            getVMCCom().CPU_status_command_byte_A = (byte)(getVMCCom().CPU_status_command_byte_A | 0x02);
        }

        /// <summary>
        /// Sets the GPU free-vend flag and bit 0x04 of command byte A. isFreeVend_Active turns on
        /// at once, whereas FreeVend_Disable leaves it for GestioneErrorLog to recompute from both
        /// sources.
        /// </summary>
        public void FreeVend_Enable()
        {
            isFreeVend_Active_GPU = true;
            isFreeVend_Active = true;
            getVMCCom().CPU_status_command_byte_A = (byte)(getVMCCom().CPU_status_command_byte_A | 0x04);
        }
        public void FreeVend_Disable()
        {
            isFreeVend_Active_GPU = false;
            // Masking with 0xFB clears only bit 0x04 and keeps the other command bits.
            getVMCCom().CPU_status_command_byte_A = (byte)(getVMCCom().CPU_status_command_byte_A & 0xFB);
        }

        public void LED_spiral_TurnON()
        {
            getVMCCom().CPU_status_command_byte_A = (byte)(getVMCCom().CPU_status_command_byte_A | 0x08);
        }

        public void LED_spiral_TurnOFF()
        {
            // Masking with 0xF7 clears only bit 0x08, the bit that LED_spiral_TurnON sets.
            getVMCCom().CPU_status_command_byte_A = (byte)(getVMCCom().CPU_status_command_byte_A & 0xF7);
        }

        public void InitDefaultSugar()
        {
            // The stored level is clamped to 6 before use, so the default delta lies in -3..3;
            // level 6 gives 3 and level 0 gives -3.
            if (getVMCDataFile().VMCAdv.DefaultSugarLevel > 6)
                getVMCDataFile().VMCAdv.DefaultSugarLevel = 6;

            DeltaSugDefault = getVMCDataFile().VMCAdv.DefaultSugarLevel + MinValDelta;
            DeltaSug = DeltaSugDefault;
        }

        /// <summary>
        /// SetVMCstatus calls this on every sixth frame. During a preparation or away from the user
        /// form, it returns early when no preselection is active or a selection is pressed.
        /// Otherwise the preselections are cleared when the cup sensor sees no cup that a no-cup
        /// setup or an active no-cup preselection needs, or when the Seconds part of the time since
        /// the last touch reaches NumSecondsTimeoutPresel.
        /// </summary>
        private void GestioneTimeoutPresel()
        {
            bool forceTimeout = false;

            if (VMCstate == eVMCState.PreparazioneBevanda || Globals.peekCurrentFormID() != eFormID.user)
            {
                if (currentActivePreselection.getNumActivePresel() == 0 || SelectionPressed != 0)
                    return;
            }

            if (getVMCDataFile().isTherePreSel_NoCup &&
                getVMCDataFile().VMCAdv.SensorCupTh != 0 &&
                Globals.peekCurrentFormID() == eFormID.user &&
                !isSensorCupDetecting())
            {
                forceTimeout = true;
            }

            if (currentActivePreselection.hasPreselectionNoCup() && !isSensorCupDetecting())
            {
                forceTimeout = true;
            }

            TimeSpan elapsed = DateTime.Now - currentActivePreselection.getPreselTouchTime();
            if (forceTimeout || elapsed.Seconds >= NumSecondsTimeoutPresel)
            {
                ClearPreselFlag();
                currentActivePreselection.reset();
                Globals.form40LuceX2.DisablePresel();
            }
        }

        /// <summary>
        /// Starts a warmup through the data file. Only if it started does it clear the spare and
        /// ignition fields, move SelectionStatus to RequestToCPU and set VMCcom's ComStatus to the
        /// warmup request.
        /// </summary>
        public bool SelectionWarmupStart(byte deviceMask, int value)
        {
            bool started = getVMCDataFile().SelectionWarmupDirect(deviceMask, value);
            if (started)
            {
                selSpare2 = selSpare1 = 0;
                selSpare2Price = selSpare1Price = 0;
                selectionToBeIgnited = 0;
                SelectionStatus = SelectionStatusRequestToCPU;
                Globals.getVMCCom().ComStatus = VMCcom.ComStatusSelRequestWarmup;
            }
            return started;
        }

        /// <summary>
        /// Each call updates the free-vend sources, logs error events for codes that changed since
        /// the snapshot, and logs washing start and end on state changes. The first call only takes
        /// the snapshot. The comparisons read the _old fields, which SaveCurrentStateForErrorLog
        /// refreshes.
        /// </summary>
        public void GestioneErrorLog()
        {
            //--init once---
            if (isFirstRunErrorLog)
            {
                isFirstRunErrorLog = false;
                SaveCurrentStateForErrorLog();
                return;
            }

            // With the hardware free-vend key configured, Sensor4 inside the plugged range enables
            // free vend and any other reading disables it.
            if (getVMCDataFile().VMCAdv.FreevendKeyHW != 0)
            {
                if ((Sensor4 > FreeVendKey_MinValAnalogPlugged) && (Sensor4 < FreeVendKey_MaxValAnalogPlugged))
                    FreeVend_Enable();
                else
                    FreeVend_Disable();
            }

            // The timed event overrides the key result while it lasts. Once the hours run out, it
            // disables free vend and removes itself.
            if (FreeVendStartEvent_isPresent)
            {
                if ((DateTime.Now - FreeVendStartEvent_DateTimeStart).TotalHours < FreeVendStartEvent_Nhours)
                {
                    FreeVend_Enable();
                }
                else
                {
                    FreeVendStartEvent_isPresent = false;
                    FreeVend_Disable();
                }
            }

            // The CPU's free-vend flag is CreditType bit 0x20, and free vend is active when either
            // the CPU or the GPU flag is set.
            if ((CreditType & 0x20) != 0)
                isFreeVend_Active_CPU = true;
            else
                isFreeVend_Active_CPU = false;

            if (isFreeVend_Active_CPU || isFreeVend_Active_GPU)
                isFreeVend_Active = true;
            else
                isFreeVend_Active = false;

            switch (VMCstate)
            {
                case eVMCState.Disponibile:
                case eVMCState.PreparazioneBevanda:
                case eVMCState.Errore:
                    // Events are logged only in Disponibile, PreparazioneBevanda and Errore, and
                    // only once an earlier state is known (VMCstate_old nonzero).
                    if (VMCstate_old != 0)
                    {
                        if (VMCstate_old == eVMCState.InitialCheck)
                        {
                            GroupEspressoCode_old = 0;
                            GroupIceCode_old = 0;
                            TeaBagState_old = 100;
                            CoverState_old = 100;
                            DB1State_old = 0;
                            DB2State_old = 0;
                            // With payment type 4, the CPU is also asked for the coin mechanism
                            // status after the initial check.
                            if (getVMCDataFile().VMCPay.PaymentType == 4)
                            {
                                getVMCCom().CommandCPUGettType = VMCcom.CommandCPUGettType_CoinMechStatus;
                                getVMCCom().RequestCPUGett = 1;
                            }
                        }

                        if (VMCErrorCode != VMCErrorCode_old && VMCErrorCode != 0)
                        {
                            getVMCDataAudit().WriteEvent_Error(0, VMCErrorCode, VMCErrorType);
                        }

                        if (GroupEspressoCode != GroupEspressoCode_old && GroupEspressoCode != 0)
                        {
                            getVMCDataAudit().WriteEvent_Error(1, GroupEspressoCode, GroupEspressoType);

                            //8 errore tubo OH
                            if (GroupEspressoCode == 8 && getVMCDataFile().VMCxxx.AutoRestart != 0)
                            {
                                // With auto restart configured, code 8 writes OH.txt in the
                                // data-audit directory. The file holds "0" and a restart time 5
                                // minutes ahead when DisplayDebug is 1, or one hour ahead
                                // otherwise. An existing file is left untouched, so the first
                                // restart time stands.
                                string ohFilePath = Globals.getDirectories().dataAuditDirectoryPath + "\\OH.txt";
                                if (!File.Exists(ohFilePath))
                                {
                                    using (StreamWriter sw = File.CreateText(ohFilePath))
                                    {
                                        string firstLine = "0";
                                        DateTime restartTime;
                                        if (getVMCDataFile().VMCxxx.DisplayDebug == 1)
                                            restartTime = DateTime.Now.AddMinutes(5);
                                        else
                                            restartTime = DateTime.Now.AddHours(1);

                                        sw.WriteLine(firstLine);
                                        sw.WriteLine(restartTime.ToString());
                                        sw.Flush();
                                        sw.Close();
                                    }
                                }
                            }
                        }

                        // Ice group errors are logged only when cold selections exist and the ice
                        // module version string is non-empty with a nonzero first character.
                        if (getVMCDataFile().isThereSel_Cold &&
                            GroupIceCode != GroupIceCode_old &&
                            GroupIceCode != 0 &&
                            VersionModuleIce.Length > 0 &&
                            VersionModuleIce[0] != 0)
                        {
                            getVMCDataAudit().WriteEvent_Error(2, GroupIceCode, 32);
                        }

                        if (DB1State != DB1State_old && DB1State != 0)
                        {
                            getVMCDataAudit().WriteEvent_Error(3, DB1State, 32);
                        }

                        // DB2 errors are logged only when big-cup selections are configured.
                        if (DB2State != DB2State_old && DB2State != 0 && getVMCDataFile().isThereSel_BigCup)
                        {
                            getVMCDataAudit().WriteEvent_Error(4, DB2State, 32);
                        }

                        // isCoinMechOff_SetOnce keeps this event from repeating while it stays
                        // set.
                        if (isCoinMechOff && !isCoinMechOff_SetOnce)
                        {
                            getVMCDataAudit().WriteEvent_Error(0, 80, 32);
                            isCoinMechOff_SetOnce = true;
                        }
                    }
                    break;
            }

            // On a state change, leaving any of the four washing states writes a washing-end
            // event. Entering one writes a start event with the matching WashingType value.
            if (VMCstate != VMCstate_old)
            {
                if (VMCstate_old == eVMCState.LavaggioManualeMixer)
                    getVMCDataAudit().WriteEvent_WashingEnd();
                else if (VMCstate_old == eVMCState.LavaggioManualeGruppo)
                    getVMCDataAudit().WriteEvent_WashingEnd();
                else if (VMCstate_old == eVMCState.LavaggioAuto)
                    getVMCDataAudit().WriteEvent_WashingEnd();
                else if (VMCstate_old == eVMCState.LavaggioSanitario)
                    getVMCDataAudit().WriteEvent_WashingEnd();

                if (VMCstate == eVMCState.LavaggioManualeMixer)
                    getVMCDataAudit().WriteEvent_WashingStart(WashingType_Manual_Mixer);
                else if (VMCstate == eVMCState.LavaggioManualeGruppo)
                    getVMCDataAudit().WriteEvent_WashingStart(WashingType_Manual_Gruppo);
                else if (VMCstate == eVMCState.LavaggioAuto)
                    getVMCDataAudit().WriteEvent_WashingStart(WashingType_Automatic);
                else if (VMCstate == eVMCState.LavaggioSanitario)
                    getVMCDataAudit().WriteEvent_WashingStart(WashingType_SanitatarioGruppo);
            }
        }

        /// <summary>
        /// Snapshots every field GestioneErrorLog compares. It also rechecks the happy-hour window
        /// whenever the clock minute differs from the last call.
        /// </summary>
        public void SaveCurrentStateForErrorLog()
        {
            VMCstate_old = VMCstate;
            VMCErrorCode_old = VMCErrorCode;
            VMCErrorType_old = VMCErrorType;
            DB1State_old = DB1State;
            DB2State_old = DB2State;
            CoverState_old = CoverState;
            TeaBagState_old = TeaBagState;
            GroupEspressoCode_old = GroupEspressoCode;
            GroupEspressoType_old = GroupEspressoType;
            GroupIceCode_old = GroupIceCode;
            isDataAuditCPUActive_old = isDataAuditCPUActive;

            int cur_minute = DateTime.Now.Minute;
            if (cur_minute != DT_minute_old)
            {
                getVMCDataFile().isNowWithingHappyHourFunction();
            }
            DT_minute_old = cur_minute;
        }

        /// <summary>
        /// While no Xtra count is known, a count request is sent once more than 10 calls have
        /// passed and no other GETT request is pending. Entering ProgrammingMaster_A shows the
        /// start button. XtraStatus_old is updated both here and in SetVMCstatus.
        /// </summary>
        public void Xtra_Handler(Form myUserForm)
        {
            if (XtraConnectedNum == 0)
            {
                Xtra_Counter_init++;
                if (Xtra_Counter_init > 10 && getVMCCom().RequestCPUGett != 1)
                {
                    Xtra_Counter_init = 0;
                    XtraConnectedNum = 1;
                    getVMCCom().CommandCPUGettType = VMCcom.CommandCPUGettType_XtraGetNumConnected;
                    getVMCCom().RequestCPUGett = 1;
                }
            }

            if (XtraStatus != XtraStatus_old)
            {
                if (XtraStatus == XtraStatus_ProgrammingMaster_A)
                {
                    if (buttonXtra == null)
                    {
                        // The button is created once on the given form and reused afterwards;
                        // later entries into the status only show and enable it again.
                        buttonXtra = new Button();
                        buttonXtra.Font = new Font("Tahoma", 8f, FontStyle.Regular);
                        buttonXtra.Name = "buttonXtra";
                        buttonXtra.Size = new Size(100, 50);
                        buttonXtra.Location = new Point(myUserForm.Width / 3, 100);
                        buttonXtra.Text = "1-Start";
                        buttonXtra.Visible = true;
                        buttonXtra.Click += new EventHandler(buttonXtra_Click);
                        myUserForm.Controls.Add(buttonXtra);
                        buttonXtra.BringToFront();
                    }
                    else
                    {
                        buttonXtra.Visible = true;
                        buttonXtra.Enabled = true;
                        buttonXtra.BringToFront();
                    }
                }
            }
            XtraStatus_old = XtraStatus;
        }

        /// <summary>
        /// Acts only in ProgrammingMaster_A. It hides the button and queues Xtra command parameter
        /// 1 through VMCcom, so buttonXtra must already exist from Xtra_Handler.
        /// </summary>
        public void XtraProgStart()
        {
            if (XtraStatus == XtraStatus_ProgrammingMaster_A)
            {
                buttonXtra.Enabled = false;
                buttonXtra.Visible = false;
                getVMCCom().CommandCPUGettType = VMCcom.CommandCPUGettType_XtraCommand;
                getVMCCom().CommandCPUGettParam = 1;
                getVMCCom().RequestCPUGett = 1;
            }
        }

        /// <summary>
        /// Queues Xtra command parameter 3 through VMCcom's GETT request fields, whatever the
        /// current Xtra status.
        /// </summary>
        public void Xtra_ExitProg()
        {
            getVMCCom().CommandCPUGettType = VMCcom.CommandCPUGettType_XtraCommand;
            getVMCCom().CommandCPUGettParam = 3;
            getVMCCom().RequestCPUGett = 1;
        }

        private void buttonXtra_Click(object sender, EventArgs e)
        {
            XtraProgStart();
        }

        /// <summary>
        /// Forces Kpressed to the PROG value on status frames for the next 1000 ms; the free-vend
        /// version below works the same way.
        /// </summary>
        public void debug_simulaPressioneTastoPROG()
        {
            debug_forceKpressed = KpressedValProg;
            debug_forceKpressedUntil_MSec = Globals.getTimeNowMSec() + 1000L;
        }

        public void debug_simulaPressioneTastoFREEVEND()
        {
            debug_forceKpressed = KpressedValFreeVend;
            debug_forceKpressedUntil_MSec = Globals.getTimeNowMSec() + 1000L;
        }

        /// <summary>
        /// Errore maps to Off, and ComError or any state not listed maps to ComErr.
        /// </summary>
        public eMsgSta GetVMCStatusMessage()
        {
            eMsgSta msg = eMsgSta.ComErr;
            switch (VMCstate)
            {
                case eVMCState.Disponibile:
                    msg = eMsgSta.Ready;
                    break;
                case eVMCState.PreparazioneBevanda:
                    msg = eMsgSta.PrepDrinkStatus;
                    break;
                case eVMCState.Programmazione:
                    msg = eMsgSta.Prog;
                    break;
                case eVMCState.InitialCheck:
                    msg = eMsgSta.InitialCheck;
                    break;
                case eVMCState.Errore:
                    msg = eMsgSta.Off;
                    break;
                case eVMCState.LavaggioManualeMixer:
                    msg = eMsgSta.WashManualMixer;
                    break;
                case eVMCState.LavaggioManualeGruppo:
                    msg = eMsgSta.WashManualGruppo;
                    break;
                case eVMCState.LavaggioAuto:
                    msg = eMsgSta.WashAuto;
                    break;
                case eVMCState.RicaricaAcqua:
                    msg = eMsgSta.RefillWater;
                    break;
                case eVMCState.AttesaTemperatura:
                    msg = eMsgSta.WaitTemperature;
                    break;
                case eVMCState.LoadCPUFirmware:
                    msg = eMsgSta.LoadCPUFirmware;
                    break;
                case eVMCState.FirstInstall:
                    msg = eMsgSta.FirstInstall;
                    break;
                case eVMCState.Uninstall:
                    msg = eMsgSta.Uninstall;
                    break;
                case eVMCState.FirstInstallOK:
                    msg = eMsgSta.FirstInstallOK;
                    break;
                case eVMCState.UninstallOK:
                    msg = eMsgSta.UninstallOK;
                    break;
                case eVMCState.EnergySaving:
                    msg = eMsgSta.EnergySaving;
                    break;
                case eVMCState.LavaggioSanitario:
                    msg = eMsgSta.LavaggioSanitario;
                    break;
                case eVMCState.DataAuditInProgress:
                    msg = eMsgSta.DataAuditInProgress;
                    break;
                case eVMCState.CheckPaymentsInProgress:
                    msg = eMsgSta.CheckPaymentsInProgress;
                    break;
                case eVMCState.WaitReboot:
                    msg = eMsgSta.WaitReboot;
                    break;
                case eVMCState.SelWarmupInProgress:
                    msg = eMsgSta.SelWarmupInProgress;
                    break;
                case eVMCState.ComError:
                default:
                    msg = eMsgSta.ComErr;
                    break;
            }
            return msg;
        }

        private string TRANSLATE(eMsgUsr i)
        {
            return Globals.getLocale().msg(i);
        }

        private string TRANSLATE(eMsgUsr i, object p1)
        {
            return Globals.getLocale().msg(i, p1);
        }

        private string TRANSLATE(eMsgProg i)
        {
            return Globals.getLocale().msg(i);
        }

        private string TRANSLATE(eMsgSta i)
        {
            return Globals.getLocale().msg(i);
        }

        private VMCdataAudit getVMCDataAudit()
        {
            return Globals.getVMCDataAudit();
        }

        private VMCdataFile getVMCDataFile()
        {
            return Globals.getVMCDataFile();
        }

        private VMCcom getVMCCom()
        {
            return Globals.getVMCCom();
        }

        /// <summary>
        /// Returns true only when the programming form is on top and the message was passed to it.
        /// </summary>
        private bool DebugMessage(string message)
        {
            bool shown = true;
            if (Globals.peekCurrentFormID() == eFormID.prog)
            {
                Prog.FormProg01 f = (Prog.FormProg01)Globals.peekCurrentForm();
                f.DebugMessage(message);
            }
            else
            {
                shown = false;
            }
            return shown;
        }

        /// <summary>
        /// A bill-reader payment always gives false; otherwise the result is bit 0x80 of frame byte
        /// 9.
        /// </summary>
        public bool IsBingoSelection()
        {
            if (paymentTypeUsed == eVMCPaymentType.BillReader)
            {
                return false;
            }
            return isBingoSelection;
        }

        /// <summary>
        /// When this bit is set, CheckAllSelectionAvailability marks every selection unavailable.
        /// </summary>
        public bool hasCPUReceivedNewPrices()
        {
            if ((StatusFlagByte_B & 0x80) != 0)
                return true;
            return false;
        }

        /// <summary>
        /// A fixed list of up to six touched preselections, packed from index 0. A selection number
        /// of 0 marks an empty slot and ends the used part, which hasPreselectionNoCup and
        /// removePreselectionIfExists rely on.
        /// </summary>
        public class CurrentActivePreselection
        {
            public const byte NUM_MAX_ACTIVE_PRESEL = 6;
            private DateTime preselTouchTime;
            private SinglePreselection[] elenco;
            
            private class SinglePreselection
            {
                /// <summary>
                /// Selection number from 1; 0 means the slot is empty.
                /// </summary>
                public byte selNum_1toN;
                /// <summary>
                /// Bits for the CPU: 0x20 for a no-cup preselection, plus 0x80 or 0x40 from
                /// PreSelDeltaSign.
                /// </summary>
                public byte flagForCPU;

                public SinglePreselection()
                {
                    reset();
                }

                public void reset()
                {
                    selNum_1toN = 0;
                    flagForCPU = 0;
                }

                public void copyFrom(SinglePreselection from)
                {
                    this.selNum_1toN = from.selNum_1toN;
                    this.flagForCPU = from.flagForCPU;
                }
            }

            public CurrentActivePreselection()
            {
                elenco = new SinglePreselection[NUM_MAX_ACTIVE_PRESEL];

                for( byte i = 0; i < NUM_MAX_ACTIVE_PRESEL; ++i )
                {
                    elenco[i] = new SinglePreselection();
                }
                reset();
            }

            public void reset()
            {
                for (byte i = 0; i < NUM_MAX_ACTIVE_PRESEL; i++)
                {
                    elenco[i].reset();
                }
            }

            /// <summary>
            /// Adds a preselection if it is not already listed and sets the data-file flag for its
            /// type.
            /// </summary>
            public void _addPreselectionIfNotExists(byte selNum_1toN)
            {
                // The touch time is updated before the type check, so any call restarts the
                // preselection timeout.
                preselTouchTime = DateTime.Now;

                VMCdataFile.VMCSelectionType sel = Globals.getVMCDataFile().VMCSelections[selNum_1toN-1];
                if (eVMCSelectionType.presel != sel.getSelectionType())
                    return;

                // The loop stops at an existing entry or fills the first empty slot. With all six
                // slots in use, a new preselection is not added.
                for (byte idx = 0; idx < NUM_MAX_ACTIVE_PRESEL; idx++)
                {
                    if (elenco[idx].selNum_1toN == selNum_1toN)
                    {
                        //preselection already in list
                        break;
                    }

                    if (0 == elenco[idx].selNum_1toN)
                    {
                        elenco[idx].reset();
                        elenco[idx].selNum_1toN = selNum_1toN;

                        switch ( sel.getPreSelectionType())
                        {
                            case ePreselType.NO_CUP:
                                Globals.getVMCDataFile().noCup = true;
                                elenco[idx].flagForCPU = 0x20;
                                break;
                            case ePreselType.CUP_COVER:
                                // A cup cover is kept only while CoverState equals CoverStateOK;
                                // otherwise the slot is emptied again. The flag bits set below
                                // then stay in a slot that manufacturePreselectionFlag skips.
                                if ( Globals.getVMCStatus().CoverState == VMCstatus.CoverStateOK )
                                {
                                    Globals.getVMCDataFile().withCupCover = true;
                                }else
                                {
                                    elenco[idx].reset();
                                }
                                break;
                        }
                        // PreSelDeltaSign 0 sets bit 0x80 and any other value sets 0x40, so a
                        // no-cup entry holds 0x20 | 0x80 = 0xA0 or 0x20 | 0x40 = 0x60.
                        if (sel.PreSelDeltaSign == 0 )
                        {
                            elenco[idx].flagForCPU |= 0x80;
                        }
                        else
                        {
                            elenco[idx].flagForCPU |= 0x40;
                        }
                        break;
                    }
                }
            }

            /// <summary>
            /// Removes a listed preselection, clears its data-file flag, and shifts later entries
            /// up so the list stays packed.
            /// </summary>
            public void removePreselectionIfExists(byte selNum_1toN)
            {
                VMCdataFile.VMCSelectionType sel = Globals.getVMCDataFile().VMCSelections[selNum_1toN - 1];
                if (eVMCSelectionType.presel != sel.getSelectionType())
                    return;

                for (byte idx = 0; idx < NUM_MAX_ACTIVE_PRESEL; idx++)
                {
                    // An empty slot means no later entry can be used, because the list is packed.
                    if (elenco[idx].selNum_1toN == 0)
                    {
                        // end of list
                        break;
                    }

                    if (elenco[idx].selNum_1toN == selNum_1toN)
                    {
                        switch (sel.getPreSelectionType())
                        {
                            case ePreselType.NO_CUP:
                                Globals.getVMCDataFile().noCup = false;
                                break;
                            case ePreselType.CUP_COVER:
                                if (Globals.getVMCStatus().CoverState == VMCstatus.CoverStateOK)
                                {
                                    Globals.getVMCDataFile().withCupCover = false;
                                }
                                break;
                        }
                        elenco[idx].reset();

                        // shift left-up elenco array
                        for (byte ii = (byte)(idx + 1); ii < NUM_MAX_ACTIVE_PRESEL; ii++)
                        {
                            // Each later slot is copied one place up, and the last slot is then
                            // emptied. Removing index 1 of entries 5, 7, 9 leaves 5, 9.
                            elenco[ii - 1].copyFrom(elenco[ii]);
                        }
                        // cleanup very last
                        elenco[NUM_MAX_ACTIVE_PRESEL - 1].reset();
                        break;
                    }
                }
            }

            /// <summary>
            /// ORs the flags of every used slot, so entries with 0xA0 and 0x80 give 0xA0.
            /// </summary>
            public byte manufacturePreselectionFlag()
            {
                byte retByte = 0;
                for( byte i = 0; i < NUM_MAX_ACTIVE_PRESEL; i++ )
                {
                    if( elenco[i].selNum_1toN != 0 )
                    {
                        retByte |= elenco[i].flagForCPU;
                    }
                }
                return (retByte);
            }

            public bool anyPreselectionInList()
            {
                return getNumActivePresel() > 0;
            }

            public byte getNumActivePresel()
            {
                byte ist = 0;
                for (byte i = 0; i < NUM_MAX_ACTIVE_PRESEL; i++)
                {
                    if (elenco[i].selNum_1toN != 0)
                        ist++;
                }
                return ist;
            }

            /// <summary>
            /// This and the other index getters return 0 (or none) for an index of 6 or more, or
            /// for an empty slot.
            /// </summary>
            public byte getPreselNumByIndex(byte index_0toN)
            {
                if (index_0toN >= VMCstatus.CurrentActivePreselection.NUM_MAX_ACTIVE_PRESEL)
                    return 0;
                    return elenco[index_0toN].selNum_1toN;
            }

            public byte getCPUFlagByIndex(byte index_0toN)
            {
                if (index_0toN >= VMCstatus.CurrentActivePreselection.NUM_MAX_ACTIVE_PRESEL)
                    return 0;
                return elenco[index_0toN].flagForCPU;
            }

            /// <summary>
            /// The type is looked up in the data file through the stored selection number minus 1.
            /// </summary>
            public ePreselType getTypeByIndex(byte index_0toN)
            {
                if (index_0toN >= VMCstatus.CurrentActivePreselection.NUM_MAX_ACTIVE_PRESEL)
                    return ePreselType.none;

                byte iSelectionNum = elenco[index_0toN].selNum_1toN;
                if (iSelectionNum == 0)
                    return ePreselType.none;

                VMCdataFile.VMCSelectionType selection = Globals.getVMCDataFile().VMCSelections[iSelectionNum - 1];

                return selection.getPreSelectionType();
            }

            public byte getParamP1ByIndex(byte index_0toN)
            {
                if (index_0toN >= VMCstatus.CurrentActivePreselection.NUM_MAX_ACTIVE_PRESEL)
                    return 0;

                byte iSelectionNum = elenco[index_0toN].selNum_1toN;
                if (iSelectionNum == 0)
                    return 0;

                VMCdataFile.VMCSelectionType selection = Globals.getVMCDataFile().VMCSelections[iSelectionNum - 1];

                return selection.PreSelP1;
            }

            public byte getParamP2ByIndex(byte index_0toN)
            {
                if (index_0toN >= VMCstatus.CurrentActivePreselection.NUM_MAX_ACTIVE_PRESEL)
                    return 0;

                byte iSelectionNum = elenco[index_0toN].selNum_1toN;
                if (iSelectionNum == 0)
                    return 0;

                VMCdataFile.VMCSelectionType selection = Globals.getVMCDataFile().VMCSelections[iSelectionNum - 1];

                return selection.PreSelP2;
            }

            public DateTime getPreselTouchTime()
            {
                return preselTouchTime;
            }

            /// <summary>
            /// Returns false at the first empty slot, since the list is packed, and true as soon as
            /// a used slot holds a NO_CUP preselection.
            /// </summary>
            public bool hasPreselectionNoCup()
            {
                for (byte i = 0; i < NUM_MAX_ACTIVE_PRESEL; i++)
                {
                    if (elenco[i].selNum_1toN == 0)
                    {
                        return false;
                    }
                    if (getTypeByIndex(i) == ePreselType.NO_CUP)
                        return true;
                }
                return false;
            }
        }
    }


}
