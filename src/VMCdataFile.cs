using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace galneTra
{
    public partial class VMCdataFile
    {
        //------------------------------------------
        //Varibili da array, stringhe, etc da convertire.

        private const string TAG_VMCVER = "VMCVer";
        private const string TAG_VMCGEN = "VMCGen";
        private const string TAG_VMCADV = "VMCAdv";
        private const string TAG_VMCPAY = "VMCPay";
        private const string TAG_VMCTOUCH = "VMCTouch";
        private const string TAG_VMCPWR = "VMCPwr";
        private const string TAG_VMCGUI = "VMCGui";
        private const string TAG_VMCXXX = "VMCx";
        private const string TAG_VMCSEL = "VMCSel";
        private const string TAG_VMCSELACC = "I";

        //-------------------------------------------------



        //Costanti importanti per le varie gestioni
        public const byte LenMaxDescSel = 32;
        public const byte NUM_MAX_COIN_PARALLEL = 10;       //Max num di coin acceptor in parallelo
        public const byte NUM_MAX_COIN_MDB = 16;            //Max num monete parlando con mdb.
        public const byte NUM_MAX_TUBES = 6;                //Estrazione spirali nella nostra logica deve considerare al massimo questo numero.
        public const byte NUM_MAX_SPARE_ADV = 7;
        public const byte NUM_MAX_SPARE_LONG_ADV = 3;

        public const byte NUM_DAYS_WEEK = 7;

        //Meglio poterle cambiare 
        public const byte NUM_HAPPYTIME_BANDS = 3;
        public const byte LENY_DISCOUNT_STR = 10;

        public const byte NUM_MAX_YDISC_BANDS = 128;       //Numero massimo di date nell'anno di sconto possibili (assolute, e non relative
        //alla bande oraiaria del lunedì, etc. In effetti 16 sarebbe più che sufficiente, ma ok..

        public const sbyte CALIB_PERC_MAX = 80;
        public const sbyte CALIB_PERC_MIN = -80;

        //Cop&Stop con prodotto solubile associato
        public const byte NUM_MAX_TOP_STOP_SOLUBLE = 3;

        public const byte DECOUNTER_PRODUCTS_BASE_INDEX = 10; //Se varia occorre cambiarlo nella GUI dove è messo, il 10

        public const ushort VARIGRIND_MIN_ROTATION = 100;
        public const ushort VARIGRIND_DEFAULT_ROTATION = 300;
        public const ushort VARIGRIND_MAX_ROTATION = 500;

        //Unknwon not here: 255
        public const byte PaymentType_ParallelSingle = 0x00;                //Coin in Parallel + Di-Sel
        public const byte PaymentType_ParallelMultiple = 0x01;              //Coin in Parallel + Multiple Selections
        public const byte PaymentType_ExecutiveNormal = 0x02;               //Executive - the refund of coins paid not buyed 
        public const byte PaymentType_ExecutivePriceHolding = 0x03;         //Executive - the retention of coins paid not buyed for the next vending
        public const byte PaymentType_MDB = 0x04;                           //MDB
        public const byte PaymentType_ParallelCalvivelSingle = 0x05;            //Parallel Calvivel 1-1
        public const byte PaymentType_ParallelCalvivelMultiple = 0x06;          //Parallel Calvivel Multi
        public const byte PaymentType_CalvivelCardParallel = 0x07;              //Parallel + CashLess Calvivel 1-1
        public const byte PaymentType_CalvivelCardParallelCalvivel = 0x08;          //Parallel + CashLess Calvivel Parallel

        //ID base dei dispositivi delle accensioni
        public const byte BASEID_MOTOR_H = 1;
        public const byte BASEID_MOTOR_E = 21;
        public const byte BASEID_BAGBOX = 91;
        public const byte BASEID_EVHOT = 31;
        public const byte BASEID_EVCOLD = 51;
        public const byte BASEID_MIXERHOT = 61;

        //Codici prodotto
        public const byte PRODUCT_CODE_COF = 0;
        public const byte PRODUCT_CODE_DEC = 1;
        public const byte PRODUCT_CODE_MIL = 2;
        public const byte PRODUCT_CODE_TEA = 3;
        public const byte PRODUCT_CODE_CHO = 4;
        public const byte PRODUCT_CODE_SOU = 5;
        public const byte PRODUCT_CODE_BAR = 6;
        public const byte PRODUCT_CODE_SUG = 7;
        public const byte PRODUCT_CODE_VAN = 8;
        public const byte PRODUCT_CODE_PMX = 9;
        public const byte PRODUCT_CODE_TOP = 10;
        public const byte PRODUCT_CODE_FBT = 11;
        public const byte PRODUCT_CODE_GRI = 12;
        public const byte PRODUCT_CODE_SP_C = 13;
        public const byte PRODUCT_CODE_SP_D = 14;
        public const byte PRODUCT_CODE_NO_U = 99;
        public const byte PRODUCT_CODE_OTH = 100;
        public const byte PRODUCT_CODE_ES1 = 101;
        public const byte PRODUCT_CODE_ES2 = 102;

        //Modalità di rilascio dello zucchero
        public const byte SUGAR_RELEASE_THROUGH_MIXER = 1;
        public const byte SUGAR_RELEASE_ONE_SHOT = 0;

        //Direzione di caduta
        public const byte DROP_DIR_RIGHT = 0;
        public const byte DROP_DIR_CENTER = 1;
        public const byte DROP_DIR_LEFT = 2;

        //Flag di installazione
        public const byte INSTALLATION_FLAG_FIRST = 0;
        public const byte INSTALLATION_FLAG_NORMAL = 1;
        public const byte INSTALLATION_FLAG_UNINSTALL = 2;

        public const byte VMCModelCode_Saronno = 51;
        public const byte VMCModelCode_LuceX2Touch57 = 52;
        public const byte VMCModelCode_LuceX2TouchTV = 53;
        public const byte VMCModelCode_CaffeEuropaTouch = 54;
        public const byte VMCModelCode_LuceX2TouchTouchPanel = 55;
        public const byte VMCModelCode_LuceX2TVSnackSide = 56;
        public const byte VMCModelCode_SaronnoGP2 = 57;
        public const byte VMCModelCode_LuceZero = 58;
        public const byte VMCModelCode_LuceZeroIH = 59;
        public const byte VMCModelCode_Lioness = 80;
        public const byte VMCModelCode_Generic = 81;
        public const byte VMCModelCode_CinoLaCalvivel = 82;
        public const byte VMCModelCode_nextttt = 83;

        //Valori per il campo VMCGen.EspressoGroupType
        public const byte ESPRESSO_GROUP_TYPE_V1_GRUPPO_MICRO = 1;
        public const byte ESPRESSO_GROUP_TYPE_V2_GRUPPO_CARIMALI = 2;
        public const byte ESPRESSO_GROUP_TYPE_V3_GRUPPO_VARIFLEX_45mm = 3;
        public const byte ESPRESSO_GROUP_TYPE_V3_GRUPPO_VARIFLEX_36mm = 4;

        public const byte FLAG_COFFEEAFTER_BEFORE = 0;
        public const byte FLAG_COFFEEAFTER_AFTER = 1;
        public const byte FLAG_COFFEEAFTER_TOGETHER = 2;

        //Campo Flag Small - primo campo delle strutture selezioni
        public const byte FLAG_CUPSIZE_SMALL = (byte)0;
        public const byte FLAG_CUPSIZE_BIG = (byte)1;
        public const byte FLAG_CUPSIZE_NOCUP = (byte)2;
        public const byte FLAG_CUPSIZE_SMALL_OR_BIG = (byte)3;  //Installata solo la small ma in realtà la selezione prevede le big e le pagherà
        public const byte FLAG_CUPSIZE_BIG_OR_SMALL = (byte)4;  //Installata solo la big ma in realtà la selezione prevede le small e le pagherà

        public const byte PRICE_LIST_UNKNOWN = (byte)255;

        public const byte PRICE_LIST_MAX_VALUE = (byte)4;   //Non indica massimo valore valido  ma indica 'ultimo valore accettabile'.
        
        //Quando si tratta di impostare quali selezioni sono disponibili nel momento in cui deve cambiare il Price List in uso
        //deve tornare anche questo valore

        //-------------------- Language - per VMCx -------------------
        public const byte LanguageCode_English = 0;
        public const byte LanguageCode_German = 1;    
        public const byte LanguageCode_Italian = 2;					   
        public const byte LanguageCode_French = 3;
        public const byte LanguageCode_Spanish = 4;
        public const byte LanguageCode_Czech = 5;
        public const byte LanguageCode_Slovenian = 6;
        public const byte LanguageCode_Hungarian = 7;
        public const byte LanguageCode_Romanian = 8;
        public const byte LanguageCode_Polish = 9;
        public const byte LanguageCode_Russian = 10;
        public const byte LanguageCode_Slovak = 11;
        public const byte LanguageCode_Serbian = 12;
        public const byte LanguageCode_Dutch = 13;

        public const int IDx_MAX_VALUE = 2147483647;

        //Costanti per lavorare il warmup
        public const byte SEL_WARMUP_STATE_IDLE         = 0;
        public const byte SEL_WARMUP_STATE_TOSEND       = 1;
        public const byte SEL_WARMUP_STATE_WAIT         = 2;
        public const byte SEL_WARMUP_STATE_ENDCYCLE     = 3;

        //Una stringa di testo a runtime
        private const string TMON_CR = "\r";

        //Gestione esplicita degli ignition '-' e '+' durante il vending
        public const byte IgnitionMarkers_Disabled = 0;
        public const byte IgnitionMarkers_Active = 1;
        public const byte IgnitionMarkers_DoseAdjust = 2;

        //Vettori di conteggio containers - 10 i prodotti discreti + 3 indipendenti
        // Alcuni sono riempiti da ML300, come l'RFID_SL
        public byte RFID_SL;     //Svuotamento smart container del solubile
        public byte NumContainerCof;       //Caffè
        public byte NumContainerCo2;       
        public byte NumContainerCo3;
        public byte NumContainerDec;
        public byte NumContainerMil;
        public byte NumContainerTea;
        public byte NumContainerCho;
        public byte NumContainerSou;
        public byte NumContainerBar;
        public byte NumContainerSug;
        public byte NumContainerVan;
        public byte NumContainerPmx;
        public byte NumContainerPm2;
        public byte NumContainerPm3;
        public byte NumContainerPm4;
        public byte NumContainerFbt;

        //stato interno
        //Flag che viene settato a true non appena una selezione preleva la preselazione
        public bool isTherePreSel_ReplaceProd;
        public bool isTherePreSel_NoCup;
        public byte PreSel_NoCup_SelNum;
        public bool isTherePreSel_CupCover;
        public bool isTherePreSel_IncrementSugarButton;

        //300113
        public bool isThereSel_BigCup;
        public bool isThereSel_Cover;
        public bool isThereSel_Cold;
        public bool isThereEspressoAlternateEnabled;
        public bool isThereAllSelectionCup1orCup2;
        
        //Flag che indica se il Variflex è presente - lo spiega
        public bool isThereVariflex;

        //130713
        public byte isThereSelSnackNum;   //Flag che indica se la macchina ha nel suo assortimento una selezione snack -
                                            //e quindi se variato si deve variare l'elemento su Lucia.

        //Variabili legate all'alternanza di grinder da usare
        private byte EspressoAlternateCurrentGrinder;               //0: prima 1: seconda

        public bool[] isThereSel_ValveH = new bool[VMCConfig.NUM_MAX_VALVEHOT];
        public byte[] ProductMixerCombination = new byte[10];
        public byte[] ProductValveHCombination = new byte[10];
        public byte[] ProductValveCCombination = new byte[10];

        public uint DecimalDiv = 1;                   //Divisione per pagamento da file

        //-------------------------- Gestione Calibration -------------------
        public DateTime[] YearDiscountTimestamps;
        public int YearDiscountCurrentIndex;

        //--------- Gestione listini
        public byte PriceListInUse;

        //------------- Gestione Warmup
        private byte SelectionWarmupStatus;                 //Indica lo stato dell'invio dei dati

        //Timeout di invio via seriale - se scade occorre togliere il contenuto del canale, se c'è,
        //ed evitare l'intasamento delle risposte a runtime in DialogMessage
        private DateTime SelectionWarmupCommandTimeout;


        private System.DateTime SelectionWarmupEspressoNext = new DateTime();
        private UInt16 SelectionWarmupEspressoTimeoutMin = 1;
        private Byte SelectionWarmupEspressoDurationDsec = 20;

        private DateTime[] SelectionWarmupEvHotNext = new System.DateTime[6];
        private UInt16 SelectionWarmupEvHotTimeoutMin = 1;
        private Byte SelectionWarmupEvHotDurationDsec = 50;

        private byte[] SelectionWarmupBuf = new byte[1 + 6];

        //-------------------- Helper Fields

        private string[] deviceStringList;
        private byte[] deviceIDList;                        
        private byte numDevices;

        //------------------- Helper per le accensioni.

        //Working vars per il lookup
        public byte currentCoffe;
        public byte isSelectionWithEspress_macinaUsata;
        public byte isSelectionWithEspress_grinderTime;
        public bool isSelWithCold;  //Flag per sconto
        public bool isSelWithFbt;   //Flag per selezioni con floating bottle
        public bool isSelWithBB1;   //Flag per selezioni con bag-in-box 1
        public bool isSelWithBB2;   //Flag per selezioni con bag-in-box 2

        //110416
        public bool isNowHappyHour;

        //080516
        private byte NumAccensioniReali;                    //Accensioni che effettivamente partono, in realtà un pelo differenti
        //dalla NumAccensioni che sono quelle, supponiamo, con le accensioni a 0 comprese...
        //Nel calcolo del prezzo si deve tenere in considerazione solo quelle
        //valide e questo campo aiuta cmq

        //300816 - Accorgimenti per non fare checkboxes o pushbuttons multipli
        public bool noSugar;
        public bool noCup;
        public bool withCupCover;

        //210516 - Numeri di riferimento per association... Praticamente
        //quelli dopo l'effettiva aggiunta alle NumContainer siccome solo da DA2
        //XForm vuole il riferimento numerico...
        private byte DeviceIDLinkProduct;
        private byte DeviceIDLinkValveH;
        private byte DeviceIDLinkValveC;
        private byte DeviceIDLinkMixer;

        //--------------- Gets/Sets
        public byte SelectionWarmupState
        {
            get { return SelectionWarmupStatus; }
            set
            {
                if ((value >= SEL_WARMUP_STATE_IDLE && value <= SEL_WARMUP_STATE_ENDCYCLE))
                {
                    SelectionWarmupStatus = value;
                }
            }
        }
        #region SelectionWarmup - Functions
        
        /// <summary>
        /// Checks or arms warm-up for one selection, numbered 1..64 and read from
        /// VMCSelections[selNum - 1]. With updateTime false it fills SelectionWarmupBuf and returns
        /// true if any device is due. With updateTime true it only pushes the next-due times
        /// forward. It returns false if the number is out of range or both intervals are zero.
        /// </summary>
        public bool SelectionWarmupBySelection(byte selNum, bool updateTime)
        {
            bool retval = false;

            if (selNum > 0 && selNum <= 64)
            {
                //Check preliminari di validità dei dati caricati nella struttura - se un count e una durata sono entrambi a zero il warmup
                //per quell'elemento è disabilitato.
                if (SelectionWarmupEvHotTimeoutMin > 0 || SelectionWarmupEspressoTimeoutMin > 0)
                {
                    byte deviceEspressoInvolved = 0;
                    byte deviceEvHotInvolved = 0;

                    // WarmupUsedDevice reports, through the two refs, which devices this selection
                    // uses. The EvHot value is a bit mask: bit 0 is hot valve 1, bit 1 is hot
                    // valve 2, and so on.
                    if (VMCSelections[selNum - 1].WarmupUsedDevice(ref deviceEspressoInvolved, ref deviceEvHotInvolved))
                    {
                        DateTime now = System.DateTime.Now;

                        if (!updateTime)
                        {
                            // The espresso group is due only once its next-due time has passed.
                            // Slot 0 of the buffer gets its duration in tenths of a second, or 0
                            // when nothing is to be sent.
                            if (deviceEspressoInvolved != 0 && SelectionWarmupEspressoTimeoutMin > 0 && SelectionWarmupEspressoNext < now)
                            {
                                SelectionWarmupBuf[0] = SelectionWarmupEspressoDurationDsec;
                                retval = true;
                            }
                            else
                            {
                                SelectionWarmupBuf[0] = 0;
                            }

                            if (deviceEvHotInvolved != 0 && SelectionWarmupEvHotTimeoutMin > 0)
                            {
                                int j = 0;
                                int k = 1;

                                // Buffer slots 1..6 map one to one to hot valves 0..5, so the loop
                                // covers Length - 1 = 6 valves. Valves not in the mask, or not yet
                                // due, are written as 0 so that values from an earlier call are
                                // cleared.
                                while (j < (SelectionWarmupBuf.Length / 1) - 1)
                                {
                                    if ((deviceEvHotInvolved & k) != 0 && SelectionWarmupEvHotNext[j] < now)
                                    {
                                        SelectionWarmupBuf[j + 1] = SelectionWarmupEvHotDurationDsec;
                                        retval = true;
                                    }
                                    else
                                    {
                                        SelectionWarmupBuf[j + 1] = 0;
                                    }

                                    j++;
                                    k <<= 1;
                                }
                            }
                        }
                        else
                        {
                            // This branch runs after a warm-up has been sent. The next due time
                            // becomes now plus the interval, for example now + 1 minute with the
                            // default interval.
                            if (deviceEspressoInvolved != 0 && SelectionWarmupEspressoTimeoutMin > 0)
                            {
                                System.TimeSpan temp = new System.TimeSpan(0, (int)SelectionWarmupEspressoTimeoutMin, 0);

                                SelectionWarmupEspressoNext = now + temp;
                                retval = true;
                            }

                            if (deviceEvHotInvolved != 0 && SelectionWarmupEvHotTimeoutMin > 0)
                            {
                                System.TimeSpan temp = new System.TimeSpan(0, (int)SelectionWarmupEvHotTimeoutMin, 0);

                                // now is moved forward once, so every hot valve in the mask gets
                                // the same next-due time.
                                now += temp;

                                int j = 0;
                                int k = 0x01;

                                while (j < ((SelectionWarmupBuf.Length / 1) - 1))
                                {
                                    if ((deviceEvHotInvolved & k) != 0)
                                    {
                                        SelectionWarmupEvHotNext[j] = now;
                                        retval = true;
                                    }

                                    j++;
                                    k <<= 1;
                                }
                            }
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Sets the buffer slots chosen by deviceMask, bit i for slot i with i up to 5, to value
        /// truncated to a byte. The state becomes TOSEND if at least one bit matched, otherwise
        /// IDLE. Slot 6 is never reached by this method.
        /// </summary>
        public bool SelectionWarmupDirect(byte deviceMask, int value)
        {
            bool retval = false;
            byte checkMask = 0x01;

            for (int i = 0; i < VMCConfig.NUM_MAX_VALVEHOT; i++)
            {
                if ((checkMask & deviceMask) == checkMask)
                {
                    SelectionWarmupBuf[i] = (byte)value;
                    retval = true;
                }

                // Doubling walks the mask one bit at a time: 0x01, 0x02, 0x04 and so on.
                checkMask *= 2;
            }

            if (retval)
                SelectionWarmupState = SEL_WARMUP_STATE_TOSEND;
            else
                SelectionWarmupState = SEL_WARMUP_STATE_IDLE;

            return retval;
        }

        /// <summary>
        /// Clears every slot, including the espresso slot 0, and goes back to IDLE. It always
        /// returns true.
        /// </summary>
        public bool SelectionWarmupReset()
        {
            SelectionWarmupState = SEL_WARMUP_STATE_IDLE;

            for (int i = 0; i < SelectionWarmupBuf.Length; i++)
            {
                SelectionWarmupBuf[i] = 0;
            }

            return true;
        }

        /// <summary>
        /// Returns the internal array itself, so changes made by the caller change the pending
        /// warm-up data.
        /// </summary>
        public byte[] SelectionWarmupBuffer()
        {
            return SelectionWarmupBuf;
        }

        //Versione comoda per i test.
        public bool SelectionWarmupDirect(bool espresso, int evNum)
        {
            bool retval = false;

            //110915: le durate a 0 potrebbero capitare e bloccare un 'buon' funzionamento - non ha senso inviare durate a 0
            if (espresso && SelectionWarmupEspressoDurationDsec > 0)
            {
                SelectionWarmupBuf[0] = SelectionWarmupEspressoDurationDsec;
                retval = true;
            }

            //110915: le durate a 0 potrebbero capitare e bloccare un 'buon' funzionamento - non ha senso inviare durate a 0
            if (evNum > 0 && SelectionWarmupEvHotDurationDsec > 0 && evNum < SelectionWarmupBuf.Length - 1)
            {
                SelectionWarmupBuf[evNum] = SelectionWarmupEvHotDurationDsec;
                retval = true;
            }

            return retval;
        }

        #endregion

        #region SelectionWarmup - Getsets

        //Assumptions:
        //  1) intervalInMinutes   [0..65535] - 0 indica che occorre impostare a zero la durata; quindi ignora la durata dsec e disabilita il tutto.
        //  2) durationDsec        [0..255]   - come 1)

        public bool SelectionWarmupEvHotSet(int intervalInMinutes, int durationDsec)
        {
            bool retval = false;

            if ((intervalInMinutes < 0 || intervalInMinutes > 65535) ||
                (durationDsec < 0 || durationDsec > 255))
            {
                retval = false;
            }
            else
            {
                retval = true;

                if (intervalInMinutes == 0 || durationDsec == 0)
                {
                    SelectionWarmupEvHotTimeoutMin = SelectionWarmupEvHotDurationDsec = 0;
                }
                else
                {
                    SelectionWarmupEvHotTimeoutMin = (UInt16)intervalInMinutes;
                    SelectionWarmupEvHotDurationDsec = (byte)durationDsec;
                }
            }

            return retval;
        }

        public bool SelectionWarmupEvHotGet(ref UInt16 intervalInMinutes, ref Byte durationDsec)
        {
            intervalInMinutes = SelectionWarmupEvHotTimeoutMin;
            durationDsec = SelectionWarmupEvHotDurationDsec;

            return true;
        }


        //Assumpyions si veda corrispondente EvHot
        public bool SelectionWarmupEspressoSet(int intervalInMinutes, int durationDsec)
        {
            bool retval = false;

            if ((intervalInMinutes < 0 || intervalInMinutes > 65535) ||
                (durationDsec < 0 || durationDsec > 255))
            {
                retval = false;
            }
            else
            {
                retval = true;

                if (intervalInMinutes == 0 || durationDsec == 0)
                {
                    SelectionWarmupEspressoTimeoutMin = SelectionWarmupEspressoDurationDsec = 0;
                }
                else
                {
                    SelectionWarmupEspressoTimeoutMin = (UInt16)intervalInMinutes;
                    SelectionWarmupEspressoDurationDsec = (byte)durationDsec;
                }
            }

            return retval;
        }

        public bool SelectionWarmupEspressoGet(ref UInt16 intervalInMinutes, ref Byte durationDsec)
        {
            intervalInMinutes = SelectionWarmupEspressoTimeoutMin;
            durationDsec = SelectionWarmupEspressoDurationDsec;

            return true;
        }

        public bool SelectionWarmupCommandTimeoutSet()
        {
            // Gives the serial warm-up command a 20-second window. After it,
            // SelectionWarmupCommandTimeoutIsExpired returns true.
            SelectionWarmupCommandTimeout = System.DateTime.Now.AddSeconds(20);      //Prossimi 20 secondi

            return true;
        }

        public bool SelectionWarmupCommandTimeoutIsExpired()
        {
            bool retval = false;

            if (System.DateTime.Now > SelectionWarmupCommandTimeout)
            {
                retval = true;
            }
            else
            {
                retval = false;
            }

            return retval;
        }
        #endregion


        #region Helpers
        //-----------------------------------------
        //HELPERS
        //-----------------------------------------
        public byte getNumDevices()
        {
            // The helper lists are rebuilt on every call, so the count always matches the current
            // data.
            priv_setup_deviceHelperStuff();

            return numDevices;
        }

        /// <summary>
        /// Returns "" for an index outside 0..numDevices-1.
        /// </summary>
        public string getDeviceStringByIndex(int i)
        {
            if (i >= 0 && i < getNumDevices())
            {
                return deviceStringList[i];
            }

            return "";
        }

        /// <summary>
        /// Returns 255 for an index outside the range. 255 is the "not found" value used across
        /// these helpers.
        /// </summary>
        public byte getDeviceIDByIndex(int i)
        {
            if (i >= 0 && i < getNumDevices())
            {
                return deviceIDList[i];
            }

            return (byte)255;
        }

        public string[] getDeviceStingList()
        {
            priv_setup_deviceHelperStuff();

            return deviceStringList;
        }

        public byte[] getDeviceIDList()
        {
            priv_setup_deviceHelperStuff();

            return deviceIDList;
        }

        /// <summary>
        /// Returns the position of deviceID in deviceIDList, which is used as the product number.
        /// It returns 255 if the ID is not listed.
        /// </summary>
        public byte fromDeviceIDToProdottoNum(int deviceID)
        {
            for (byte i = getNumDevices(), j = 0; j < i; j++)
            {
                if (deviceIDList[j] == deviceID)
                    return j;
            }

            return 255;
        }

        public string fromDeviceToProductName(byte deviceID)
        {
            byte prodNum = fromDeviceIDToProdottoNum(deviceID);

            if (prodNum != 255)
            {
                return getDeviceStringByIndex(prodNum);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Valve number is the offset from the base ID. For example, deviceID 33 gives hot valve 2
        /// (33 - 31), and 53 gives cold valve 2 (53 - 51). Any other ID gives 255.
        /// </summary>
        public byte fromDeviceIDToValveNum(byte deviceID)
        {
            //Funziona anche per quelli cold.
            if (IsIgnition_EVhot(deviceID))
            {
                return (byte)(deviceID - BASEID_EVHOT);
            }
            else if (IsIgnition_EVCold(deviceID))
            {
                return (byte)(deviceID - BASEID_EVCOLD);
            }

            return 255; //Errore
        }
        #endregion

        //Funzioni per verificare le proprietà degli NUM_MAX_ACC totatli di una selezione
        #region VMCSelectionsProperties

        //Determina, per la selezione 'selNum', l'unità di misura che identifica i parametri in input.
        public eUnitaMisuraAccensione determinaUnitaMisuraParametroAccensione(
            int selNum,
            int accNum,
            eParametroAccensione what)
        {
            // selNum indexes VMCSelections directly here, with no -1 offset. It is not
            // range-checked.
            byte deviceID = VMCSelections[selNum].DeviceID[accNum];
            byte prodNum = fromDeviceIDToProdottoNum(deviceID);
            byte valveNum = fromDeviceIDToValveNum(deviceID);

            if (isIgnition_Espresso(deviceID))
            {
                switch (what)
                {
                    case eParametroAccensione.duration:
                        return eUnitaMisuraAccensione.cc;

                    case eParametroAccensione.param1:
                        if (isThereVariflex)
                        {
                            if (VMCGen.getConversionFactorP(prodNum).isZero() == false)
                            {
                                return eUnitaMisuraAccensione.grammi;
                            }
                            else
                                return eUnitaMisuraAccensione.secondi;
                        }
                        else
                        {
                            return eUnitaMisuraAccensione.secondi;
                        }

                    default:
                        return eUnitaMisuraAccensione.nessuna;
                }
            }
            else if (IsIgnition_Soluble(deviceID))
            {
                switch (what)
                {
                    case eParametroAccensione.duration:
                        if (VMCGen.getConversionFactorP(prodNum).isZero() == false)
                        {
                            return eUnitaMisuraAccensione.grammi;
                        }
                        else
                            return eUnitaMisuraAccensione.secondi;

                    default:
                        return eUnitaMisuraAccensione.nessuna;
                }
            }
            else if (IsIgnition_EVhot(deviceID))
            {
                switch (what)
                {
                    case eParametroAccensione.duration:
                        // For a hot valve, param1 holds the valve speed, and each speed has its
                        // own conversion factor.
                        eValveSpeed valveSpeed = VMCSelections[selNum].getIgnitionParam1(accNum).viewAs_valveSpeed();

                        if (VMCGen.getSingleConversionFactorVH(valveSpeed, valveNum).isZero() == false)
                        {
                            return eUnitaMisuraAccensione.millilitri;
                        }
                        else
                            return eUnitaMisuraAccensione.secondi;

                    default:
                        return eUnitaMisuraAccensione.nessuna;
                }
            }
            else if (IsIgnition_EVCold(deviceID) || IsIgnition_BagBox(deviceID))
            {
                switch (what)
                {
                    case eParametroAccensione.duration:
                        return eUnitaMisuraAccensione.secondi;

                    default:
                        return eUnitaMisuraAccensione.nessuna;
                }
            }
            else if (isIgnition_MixerHot(deviceID))
            {
                switch (what)
                {
                    case eParametroAccensione.duration:
                        return eUnitaMisuraAccensione.secondi;

                    default:
                        return eUnitaMisuraAccensione.nessuna;
                }
            }
            else
            {
                return eUnitaMisuraAccensione.nessuna;
            }
        }
        #endregion

        #region Gestione cambio & tuning valori conversione x GUI

        public ConvFactorP[] getListaFattoriDiConversioneProd()
        {
            ConvFactorP[] retval = new ConvFactorP[VMCConfig.NUM_MAX_PRODUCTS];

            for (int i = 0; i < VMCConfig.NUM_MAX_PRODUCTS; i++)
            {
                retval[i] = VMCGen.getConversionFactorP(i);
            }

            return retval;
        }

        public ConvFactorVH[] getListaFattoriDiConversioneValveH()
        {
            ConvFactorVH[] retval = new ConvFactorVH[VMCConfig.NUM_MAX_VALVEHOT];

            for (int i = 0; i < VMCConfig.NUM_MAX_VALVEHOT; i++)
            {
                retval[i] = VMCGen.getWholeConversionFactorVH(i);
            }

            return retval;
        }

        /// <summary>
        /// Linear search, one tenth of a second at a time, for the longest time whose output does
        /// not exceed grammi. For example, at 0.5 g per dsec and 3 g requested, time 7 gives 3.5
        /// &gt; 3, so the result is 6. If even 1 dsec overshoots, the result is 0. If the target is
        /// never passed, the loop stops at 65535.
        /// </summary>
        public UInt16 calcTimeNeededToEmitGrammi(ConvFactorP fc, decimal grammi)
        {
            UInt16 time_ret = (UInt16)0x01;
            decimal produced;

            do
            {
                produced = fc.calcQuantitaInGrammiProdotta_time_dsec(time_ret);

                if (produced > grammi)
                {
                    time_ret--;
                    break;
                }
                else
                {
                    time_ret++;
                }
            } while (time_ret != 65535);

            return time_ret;
        }

        /// <summary>
        /// Same search as calcTimeNeededToEmitGrammi, measured in millilitres.
        /// </summary>
        public UInt16 calcTimeNeededToEmitMl(SingleConvFactorVH fc, decimal ml)
        {
            UInt16 time_ret = (UInt16)0x01;
            decimal produced;

            do
            {
                produced = fc.calcQuantitaInMlProdotta_time_dsec(time_ret);

                if (produced > ml)
                {
                    time_ret--;
                    break;
                }
                else
                {
                    time_ret++;
                }
            } while (time_ret != 65535);

            return time_ret;
        }

        /// <summary>
        /// Rescales every recipe time so that it still delivers the same grams or millilitres under
        /// the new factors, and then stores the new factors. The order matters: the old factors are
        /// read from VMCGen while recalculating, so VMCGen must not be updated before the loop
        /// ends.
        /// </summary>
        public void impostaNuoviFattoriDiConversioneERicalcolaTempiRicette(ConvFactorP[] new_fattoriConversioneP, ConvFactorVH[] new_fattoriConversioneVH)
        {
            for (byte i = 0; i < VMCGen.NumSelections; i++)
            {
                for (byte j = 0; j < VMCSelections[i].NumAccensioni; j++)
                {
                    byte deviceID = VMCSelections[i].DeviceID[j];
                    byte prodNum = fromDeviceIDToProdottoNum(deviceID);
                    byte valveNum = fromDeviceIDToValveNum(deviceID);

                    //Accensione su prodotto P
                    if (isIgnition_Espresso(deviceID))
                    {
                        UInt16 orig = VMCSelections[i].getIgnitionParam1(j).viewAs_dsec();
                        ConvFactorP orig_fc = VMCGen.getConversionFactorP(prodNum);

                        UInt16 temp = priv_ricalcolaTempoAccensione_dsec(orig, orig_fc, new_fattoriConversioneP[prodNum]);

                        // Espresso param1 is stored as a byte. A recalculated time above 255 dsec
                        // is capped at 255.
                        VMCSelections[i].internal_setIgnitionParam1(j, new SelParam1((byte)Math.Min(temp, (UInt16)byte.MaxValue)));
                    }
                    else if (IsIgnition_Soluble(deviceID))
                    {
                        UInt16 orig = VMCSelections[i].getIgnitionDuration(j).viewAs_dsec();
                        ConvFactorP orig_fc = VMCGen.getConversionFactorP(prodNum);

                        UInt16 temp = priv_ricalcolaTempoAccensione_dsec(orig, orig_fc, new_fattoriConversioneP[prodNum]);

                        VMCSelections[i].internal_setIgnitionDuration(j, new SelDuration(temp));
                    }
                    else if (IsIgnition_EVhot(deviceID))
                    {
                        eValveSpeed valveSpeed = VMCSelections[i].getIgnitionParam1(j).viewAs_valveSpeed();
                        UInt16 orig = VMCSelections[i].getIgnitionDuration(j).viewAs_dsec();

                        SingleConvFactorVH orig_fc = VMCGen.getSingleConversionFactorVH(valveSpeed, valveNum);

                        UInt16 temp = priv_ricalcolaTempoAccensione_dsec(orig, orig_fc, new_fattoriConversioneVH[valveNum].getSingleFactor(valveSpeed));

                        VMCSelections[i].internal_setIgnitionDuration(j, new SelDuration(temp));
                    }
                    else if (IsIgnition_EVCold(deviceID))
                    {
                        //Non è necessario fare altro
                    }
                    else if (IsIgnition_BagBox(deviceID))
                    {
                        //non serve. Non era stato convertito.
                    }
                }
            }

            // The new factors are stored only after all recipes have been converted with the old
            // ones.
            for (int i = 0; i < VMCConfig.NUM_MAX_PRODUCTS; i++)
            {
                VMCGen.internal_setConversionFactorP(i, new_fattoriConversioneP[i]);
            }

            for (int i = 0; i < VMCConfig.NUM_MAX_VALVEHOT; i++)
            {
                VMCGen.internal_setWholeConversionFactorVH(i, new_fattoriConversioneVH[i]);
            }
        }

        //Chiamata dopo aver caricato da file una struttura che contiene sicuramente fattori di conversione da applicare, sperando che ci siano
        //ma tanto è verificato
        public void aggiornaRicetteDopoLetturaParzialeDaFile(ConvFactorP[] old_fattoriConversioneP, ConvFactorVH[] old_fattoriConversioneVH, DataFileReadInfo fileReadInfo)
        {
            int k = VMCConfig.NUM_MAX_PRODUCTS;

            if (fileReadInfo.numProdotti < VMCConfig.NUM_MAX_PRODUCTS)
            {
                k = fileReadInfo.numProdotti;
            }

            for (int i = 0; i < k; i++)
            {
                VMCGen.internal_setConversionFactorP(i, fileReadInfo.fattoriConversionePOnFile[i]);

                //Fatto poco più sotto il rinfresco, posso impostare le vecchi fattori per ricalcolare
                if (old_fattoriConversioneP[i].isZero())
                {
                    old_fattoriConversioneP[i] = fileReadInfo.fattoriConversionePOnFile[i];
                }
            }

            k = VMCConfig.NUM_MAX_VALVEHOT;

            if (fileReadInfo.numVH < VMCConfig.NUM_MAX_VALVEHOT)
            {
                k = fileReadInfo.numVH;
            }

            for (int i = 0; i < k; i++)
            {
                VMCGen.internal_setWholeConversionFactorVH(i, fileReadInfo.fattoriConversioneVHOnFile[i]);

                //Fatto poco più sotto il rinfresco, posso impostare le vecchi fattori per ricalcolare
                for (int j = 0; j < 3; j++)
                {
                    eValveSpeed speed = (eValveSpeed)j;

                    if (old_fattoriConversioneVH[i].getSingleFactor(speed).isZero())
                    {
                        old_fattoriConversioneVH[i].setSingleFactor(speed, fileReadInfo.fattoriConversioneVHOnFile[i].getSingleFactor(speed));
                    }
                }
            }

            impostaNuoviFattoriDiConversioneERicalcolaTempiRicette(old_fattoriConversioneP, old_fattoriConversioneVH);
        }

        /// <summary>
        /// Keeps the delivered quantity constant: Q = old_fc(t_old), then t_new is the longest time
        /// with new_fc(t_new) &lt;= Q. If either factor is zero, there is no conversion to base it
        /// on, and the old time is returned unchanged.
        /// </summary>
        private UInt16 priv_ricalcolaTempoAccensione_dsec(UInt16 old_time_dsec, ConvFactorP old_fc, ConvFactorP new_fc)
        {
            //Mah - non ci voleva tanto si tratta solamente di stare attenti a come ricalcolare sui corsi di analisi 2..
            if (old_fc.isZero() == false)
            {
                if (new_fc.isZero())
                {
                    //Se non c'è la nuova conversione va bene cmq il tempo

                    return old_time_dsec;
                }

                //Allora, di solito si andrebbe in fondo e si usa una delle funzioni che abbiamo definito per i grammi/secondi e ml/secondi
                //nel commutare i dati sulla macchina.
                //Ok, ma allora, considerando le seguenti linee:
                //
                // f1(t1)=Q1     - da cui si ricava t1 = f1^-1 (Q1)   e quindi t1 = t2 = f1^-1(Q) == f1^-1(f2(t2))
                // f2(t2)=Q2     - e quindi tempo 2 equivalente = t2 
                // f3(t3)=Q3     - e quindi t3 = t2 = f1^-1(f2(t2))
                //
                //Allora per ricavare il tempo t2 conoscendo t1 si ha semplicemente una traslaizone della f1^-1 con f2(t2), cioè
                //
                // Q1 = f1(t1) and Q2 = f2(t2) and Q2_= f2(t2-k) dove Q_2 significa Q2 ma della f2 decalata di k sull'asse delle ascisse (il tempo =)
                //
                // se Q2 = Q2_ si ha che
                //
                //          Q2 = f2(t2) = f2(t2 - k) dove k è il decalaggio sul tempo
                //          pertanto t2 = t2 + k     ^^^^^^^^^^^^^
                //      quindi Q2 = f2(t2) pur non conoscendo k!!  e da ciò si ottiene:   t1 = f1^-1(f2(t2)) o meglio, di converso:
                //
                //      quindi t1 = f1^-1( f2(t2) )
                //      quindi f1(t1) = f2(t2)
                //      ovviamente f1(t1) -> Q1 e di conseguenza ho solo 
                //      
                //          f1(t1) = f2(t2)                 e quindi basta calcolare Q1 e calcolare t2 che mi aspetto ma conoscendo Q1

                decimal quantity = old_fc.calcQuantitaInGrammiProdotta_time_dsec(old_time_dsec);

                return calcTimeNeededToEmitGrammi(new_fc, quantity);
            }
            else
            {
                return old_time_dsec;
            }
        }

        /// <summary>
        /// Millilitre version for hot valves, with the same rules: the quantity is kept, and a zero
        /// factor on either side keeps the old time.
        /// </summary>
        private UInt16 priv_ricalcolaTempoAccensione_dsec(UInt16 old_time_dsec, SingleConvFactorVH old_fc, SingleConvFactorVH new_fc)
        {
            //Mah - non ci voleva tanto si tratta solamente di stare attenti a come ricalcolare sui corsi di analisi 2..
            if (old_fc.isZero() == false)
            {
                if (new_fc.isZero())
                {
                    //Se non c'è la nuova conversione va bene cmq il tempo

                    return old_time_dsec;
                }

                //Allora, di solito si andrebbe in fondo e si usa una delle funzioni che abbiamo definito per i grammi/secondi e ml/secondi
                //nel commutare i dati sulla macchina.
                //Ok, ma allora, considerando le seguenti linee:
                //
                // f1(t1)=Q1     - da cui si ricava t1 = f1^-1 (Q1)   e quindi t1 = t2 = f1^-1(Q) == f1^-1(f2(t2))
                // f2(t2)=Q2     - e quindi tempo 2 equivalente = t2 
                // f3(t3)=Q3     - e quindi t3 = t2 = f1^-1(f2(t2))
                //
                //Allora per ricavare il tempo t2 conoscendo t1 si ha semplicemente una traslaizone della f1^-1 con f2(t2), cioè
                //
                // Q1 = f1(t1) and Q2 = f2(t2) and Q2_ = f2(t2-k) dove Q_2 significa Q2 ma della f2 decalata di k sull'asse delle ascisse (il tempo =)
                //
                // se Q2 = Q2_ si ha che
                //
                //          Q2 = f2(t2) = f2(t2 - k)  --  dove k è il decalaggio sul tempo
                //          t2 = t2 + k               -- quindi Q2 = f2(t2) pur non conoscendo k!! 
                //                                                 e da ciò si ottiene:   t1 = f1^-1(f2(t2))

                //      quindi t1 = f1^-1( f2(t2) )
                //      quindi f1(t1) = f2(t2)
                //      ovviamente f1(t1) -> Q1 e di conseguenza ho solo 
                //      
                //          f1(t1) = f2(t2)                 e quindi basta calcolare Q1 e calcolare t2 che mi aspetto ma conoscendo Q1

                decimal quantity = old_fc.calcQuantitaInMlProdotta_time_dsec(old_time_dsec);

                return calcTimeNeededToEmitMl(new_fc, quantity);
            }
            else
            {
                return old_time_dsec;
            }
        }
        #endregion

        //-----------------------------------Gestione tutto da da2

        //Veniamo a noi
        public VMCGenType VMCGen = new VMCGenType();

        /// <summary>
        /// 65 entries. The warm-up code uses indexes 0..63 through selNum - 1.
        /// </summary>
        public VMCSelectionType[] VMCSelections = new VMCSelectionType[64 + 1];

        public VMCAdvType VMCAdv = new VMCAdvType();

        public VMCPayType VMCPay = new VMCPayType();

        public VMCTouchType VMCTouch = new VMCTouchType();

        public VMCPwrType VMCPwr = new VMCPwrType();

        public VMCGuiType VMCGui = new VMCGuiType();

        public VMCxxxType VMCxxx = new VMCxxxType();

        public byte[] IgnitionMarkers = new byte[1 + 3 * 4];
        public Int16[] IgnitionAdjust = new Int16[1 + 3 * 4];
        public VMCdataFile()
        {
            currentDa2FilePathAndName = "";
            lastLoadErrorCode = XFORM_LOADER_FILE_NOT_FOUND_ERROR;
        }

        private string currentDa2FilePathAndName = "";
        private int lastLoadErrorCode = XFORM_LOADER_FILE_NOT_FOUND_ERROR;

        public string getCurrentDa2FilePathAndName()
        {
            return currentDa2FilePathAndName;
        }

        public int getLastLoadErrorCode()
        {
            return lastLoadErrorCode;
        }


        /// <summary>
        /// Loads the first *.da2 file that Directory.GetFiles returns from the data folder. That
        /// order is not defined, so which file is loaded is not fixed when the folder holds
        /// several. It returns a specific error code when the folder is missing or contains no .da2
        /// file.
        /// </summary>
        public int loadFirstDA2FromCalvivelDataFolder(eReadOption readOptionFlag)
        {
            lastLoadErrorCode = XFORM_LOADER_ERROR_NO_ERROR;
            currentDa2FilePathAndName = "";

            //Open .da2 file
            if (Directory.Exists(Globals.getDirectories().dataFileDirectoryPath) == false)
            {
                lastLoadErrorCode = XFORM_LOADER_FILE_NOT_FOUND_ERROR;

                return lastLoadErrorCode;
            }

            string[] filePath = Directory.GetFiles(Globals.getDirectories().dataFileDirectoryPath, "*.da2");

            if (filePath.Length == 0)
            {
                lastLoadErrorCode = XFORM_LOADER_NO_DA2_IN_DEFAULT_PATH_ERROR;

                return lastLoadErrorCode;
            }

            return load(filePath[0], readOptionFlag);
        }

        public int load(string da2FilePathAndName, eReadOption readOptionFlag)
        {
            VMCdataFile.DataFileReadInfo dummy = new VMCdataFile.DataFileReadInfo();

            return load(da2FilePathAndName, readOptionFlag, ref dummy);
        }

        /// <summary>
        /// The current path is cleared before loading and set only on success. After a failed load
        /// it stays "".
        /// </summary>
        public int load(string da2FilePathAndName, eReadOption readOptionFlag, ref DataFileReadInfo out_info)
        {
            currentDa2FilePathAndName = "";

            lastLoadErrorCode = priv_load(da2FilePathAndName, readOptionFlag, ref out_info);

            if (lastLoadErrorCode == XFORM_LOADER_ERROR_NO_ERROR)
                currentDa2FilePathAndName = da2FilePathAndName;

            return lastLoadErrorCode;
        }

        //-------------------- Load error codes

        public const int XFORM_LOADER_ERROR_NO_ERROR = 0;
        public const int XFORM_LOADER_FILE_NOT_FOUND_ERROR = 2;
        /// <summary>
        /// The data folder exists but holds no .da2 file. Distinct from priv_load's 2, 3 and 4.
        /// </summary>
        public const int XFORM_LOADER_NO_DA2_IN_DEFAULT_PATH_ERROR = 5;

        /// <summary>
        /// Drink codes sent to the CPU in the P frame: the index of the entry that matches the
        /// selection name (case and spaces ignored). Entry 0 stands for "no known drink".
        /// </summary>
        public static string[] DrinkTypeCodes = new string[]
        {
            "",
            "Espresso",
            "Coffee",
            "Long Coffee",
            "Coffee with milk",
            "Cappuccino",
            "Latte Macchiato",
            "Milk",
            "Chocolate",
            "Chocolate with milk",
            "Tea",
            "Hot Water",
            "Soup"
        };

        #region Helpers - forwarders to Globals
        private VMCstatus getVMCStatus()
        {
            return Globals.getVMCStatus();
        }

        private VMCcom getVMCCom()
        {
            return Globals.getVMCCom();
        }

        private VMCdataAudit getVMCDataAudit()
        {
            return Globals.getVMCDataAudit();
        }

        private VMCdataFile getVMCDataFile()
        {
            return Globals.getVMCDataFile();
        }

        private VMClocale getLocale()
        {
            return Globals.getLocale();
        }

        private string TRANSLATE(eMsgUsr i)
        {
            return Globals.getLocale().msg(i);
        }
        #endregion

        /// <summary>
        /// Fills the device lists in the order the programming tree shows them: the products
        /// first, so that a device's list position is its product number, then hot valves (31..),
        /// cold valves (51..), mixers (61..) and bag-in-boxes (91..). Product 1 is device 21 on
        /// every machine but the base one, product 2 is device 22 on espresso2; any other product
        /// n is device n.
        /// </summary>
        private void priv_setup_deviceHelperStuff()
        {
            if (deviceIDList == null)
            {
                deviceIDList = new byte[VMCConfig.NUM_MAX_DEVICES];
                deviceStringList = new string[VMCConfig.NUM_MAX_DEVICES];
            }

            byte n = 0;
            for (int i = 0; i < VMCGen.NumProducts && i < VMCConfig.NUM_MAX_PRODUCTS; i++)
            {
                byte id = (byte)(i + 1);
                if (i == 0 && VMCGen.getVMCType() != eVMCType.@base)
                    id = 21;
                else if (i == 1 && VMCGen.getVMCType() == eVMCType.espresso2)
                    id = 22;
                deviceIDList[n] = id;
                deviceStringList[n++] = VMCGen.ProductsName[i];
            }
            for (int i = 0; i < VMCGen.NumValvesHot && i < VMCConfig.NUM_MAX_VALVEHOT; i++)
            {
                deviceIDList[n] = (byte)(BASEID_EVHOT + i);
                deviceStringList[n++] = "Hot valve " + (i + 1);
            }
            for (int i = 0; i < VMCGen.NumValvesCold && i < VMCConfig.NUM_MAX_VALVEC; i++)
            {
                deviceIDList[n] = (byte)(BASEID_EVCOLD + i);
                deviceStringList[n++] = "Cold valve " + (i + 1);
            }
            for (int i = 0; i < VMCGen.NumMixers && i < VMCConfig.NUM_MAX_MIXER; i++)
            {
                deviceIDList[n] = (byte)(BASEID_MIXERHOT + i);
                deviceStringList[n++] = "Mixer " + (i + 1);
            }
            for (int i = 0; i < VMCGen.NumBagBoxes && i < VMCConfig.NUM_MAX_BAGBOX; i++)
            {
                deviceIDList[n] = (byte)(BASEID_BAGBOX + i);
                deviceStringList[n++] = (VMCGen.BagBoxesName[i] != "") ? VMCGen.BagBoxesName[i] : "Bag-in-box " + (i + 1);
            }

            numDevices = n;
        }

        /// <summary>
        /// Mixers and valves are numbered in product order: the one of product p (1-based) is the
        /// count of products 1..p that have one in assignment. 0 when product p has none.
        /// </summary>
        private byte GetOrdinalPositionMixerOrValve(byte[] assignment, byte productPos1B)
        {
            if (productPos1B == 0 || productPos1B > assignment.Length || assignment[productPos1B - 1] == 0)
                return 0;

            byte ordinal = 0;
            for (int i = 0; i < productPos1B; i++)
            {
                if (assignment[i] != 0)
                    ordinal++;
            }
            return ordinal;
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE (polynomial 0x1021, initial value 0xFFFF, no reflection, no final
        /// XOR; "123456789" gives 0x29B1) of buf[start] up to, not including, buf[end]. The
        /// callers pass the end position, not a length.
        /// </summary>
        private ushort CalcCRC16(byte[] buf, int start, int end)
        {
            ushort crc = 0xFFFF;

            if (end > buf.Length)
                end = buf.Length;

            for (int i = Math.Max(start, 0); i < end; i++)
            {
                crc ^= (ushort)(buf[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    else
                        crc = (ushort)(crc << 1);
                }
            }
            return crc;
        }

        public bool isVMCModelCode_LuceZeroIH()
        {
            return VMCGen.VMCModelCode == VMCModelCode_LuceZeroIH;
        }

        /// <summary>
        /// Prepares the vend of selection selNum (1-based; the slot after the last selection is
        /// the programming menu's test vend): every ignition with a non-zero duration is marked to
        /// be sent by PrepareSelTiming, and NumAccensioniReali counts them. Selection 0 or out of
        /// range sends nothing.
        /// </summary>
        public void InitCurrentSelIgnitions(byte selNum)
        {
            NumAccensioniReali = 0;
            for (int i = 0; i < IgnitionMarkers.Length; i++)
            {
                IgnitionMarkers[i] = IgnitionMarkers_Disabled;
                IgnitionAdjust[i] = 0;
            }

            if (selNum == 0 || selNum > VMCSelections.Length || VMCSelections[selNum - 1] == null)
                return;

            VMCSelectionType sel = VMCSelections[selNum - 1];
            for (int i = 0; i < sel.NumAccensioni && i < IgnitionMarkers.Length; i++)
            {
                if (sel.getIgnitionDuration(i).viewAs_raw() != 0)
                {
                    IgnitionMarkers[i] = IgnitionMarkers_Active;
                    NumAccensioniReali++;
                }
            }
        }

        //-----------------------------------------------------------------
        //  .da2 data model
        //-----------------------------------------------------------------

        /// <summary>
        /// partial keeps the calibration factors, the IDs and the VMCx section already in memory,
        /// and fills only the ones still zero from the file.
        /// </summary>
        public enum eReadOption
        {
            full,
            partial
        }

        /// <summary>
        /// What the last load found on file, so that recipes can be converted to the factors
        /// kept in memory after a partial read.
        /// </summary>
        public class DataFileReadInfo
        {
            public int numProdotti;
            public int numVH;
            public ConvFactorP[] fattoriConversionePOnFile;
            public ConvFactorVH[] fattoriConversioneVHOnFile;

            public void reset()
            {
                numProdotti = 0;
                numVH = 0;
                fattoriConversionePOnFile = new ConvFactorP[0];
                fattoriConversioneVHOnFile = new ConvFactorVH[0];
            }
        }

        /// <summary>
        /// Product conversion factor. The raw value (.da2 "P1".."Pn") is the grams a product
        /// motor gives in 10 seconds, in tenths of a gram: 250 is 25.0 g per 10 s, 0 is not
        /// calibrated. Immutable, so a changed factor is always a new object.
        /// </summary>
        public class ConvFactorP
        {
            private ushort raw;

            public ConvFactorP(ushort raw)
            {
                this.raw = raw;
            }

            public bool isZero()
            {
                return raw == 0;
            }

            public ushort internal_get()
            {
                return raw;
            }

            public decimal calcQuantitaInGrammiProdotta_time_dsec(ushort dsec)
            {
                return (decimal)raw * dsec / 1000m;
            }

            public decimal calcQuantitaInGrammiProdotta_time_sec(decimal sec)
            {
                return (decimal)raw * sec / 100m;
            }
        }

        /// <summary>
        /// Hot-valve factor at one speed: whole millilitres the valve gives in 10 seconds (.da2
        /// "H1", "H1_fast", "H1_slow"). 0 is not calibrated.
        /// </summary>
        public class SingleConvFactorVH
        {
            private ushort ml_per_10sec;

            public bool isZero()
            {
                return ml_per_10sec == 0;
            }

            public ushort internal_get_ml_sec_per_10()
            {
                return ml_per_10sec;
            }

            public void internal_set_ml_sec_per_10(ushort value)
            {
                ml_per_10sec = value;
            }

            public decimal calcQuantitaInMlProdotta_time_dsec(ushort dsec)
            {
                return (decimal)ml_per_10sec * dsec / 100m;
            }

            public decimal calcQuantitaInMlProdotta_time_sec(decimal sec)
            {
                return (decimal)ml_per_10sec * sec / 10m;
            }
        }

        /// <summary>
        /// The three speed factors of one hot valve, indexed by eValveSpeed. getSingleFactor
        /// returns the held object itself.
        /// </summary>
        public class ConvFactorVH
        {
            private SingleConvFactorVH[] factors = new SingleConvFactorVH[3];

            public ConvFactorVH()
            {
                for (int i = 0; i < factors.Length; i++)
                    factors[i] = new SingleConvFactorVH();
            }

            public SingleConvFactorVH getSingleFactor(eValveSpeed speed)
            {
                return factors[(int)speed];
            }

            public void setSingleFactor(eValveSpeed speed, SingleConvFactorVH factor)
            {
                factors[(int)speed] = factor;
            }
        }

        /// <summary>
        /// Ignition duration (.da2 ignition "T"): tenths of a second, or cc of water for an
        /// espresso ignition, where the raw value is shown as it is.
        /// </summary>
        public class SelDuration
        {
            private ushort raw;

            public SelDuration()
            {
            }

            public SelDuration(ushort raw)
            {
                this.raw = raw;
            }

            public ushort viewAs_raw()
            {
                return raw;
            }

            public ushort viewAs_dsec()
            {
                return raw;
            }

            public decimal viewAs_sec()
            {
                return raw / 10m;
            }

            /// <summary>
            /// Rounded to the nearest tenth of a second and kept within 0..65535 dsec.
            /// </summary>
            public void setTimeSec(decimal sec)
            {
                raw = (ushort)Math.Max(0m, Math.Min(ushort.MaxValue, Math.Round(sec * 10m, MidpointRounding.AwayFromZero)));
            }

            public void setTimeDSec(ushort dsec)
            {
                raw = dsec;
            }
        }

        /// <summary>
        /// Ignition param1 (.da2 ignition "Y"), one byte whose meaning follows the device: grind
        /// time in tenths of a second for espresso, speed 8/11/15 for a hot valve, speed 6/8/15
        /// for a mixer, pre-dose pulses 0..3 for a product.
        /// </summary>
        public class SelParam1
        {
            private byte raw;

            public SelParam1()
            {
            }

            public SelParam1(byte raw)
            {
                this.raw = raw;
            }

            public byte viewAs_raw()
            {
                return raw;
            }

            public ushort viewAs_dsec()
            {
                return raw;
            }

            public decimal viewAs_sec()
            {
                return raw / 10m;
            }

            public eValveSpeed viewAs_valveSpeed()
            {
                return Globals.valveIntegerSpeedToValveSpeed(raw);
            }

            public void setRaw(byte value)
            {
                raw = value;
            }

            /// <summary>
            /// Rounded to the nearest tenth of a second and kept within 0..255 dsec.
            /// </summary>
            public void setTimeSec(decimal sec)
            {
                raw = (byte)Math.Max(0m, Math.Min(byte.MaxValue, Math.Round(sec * 10m, MidpointRounding.AwayFromZero)));
            }

            public void setTimeDSec(ushort dsec)
            {
                raw = (byte)Math.Min(dsec, byte.MaxValue);
            }
        }

        /// <summary>
        /// .da2 section "VMCGen": the machine's make-up.
        /// </summary>
        public class VMCGenType
        {
            public byte FileVersion;
            public byte VMCModelCode;
            public string VMCModelName = "";
            public byte NumProducts;
            public byte NumBagBoxes;
            public byte NumMixers;
            public byte NumValvesHot;
            public byte NumValvesCold;
            public byte NumSelections;

            /// <summary>
            /// Per product: ePrType code, name, mixer/valve present (non-zero), DInta drop
            /// direction.
            /// </summary>
            public byte[] ProductsType = new byte[VMCConfig.NUM_MAX_PRODUCTS];
            public string[] ProductsName = new string[VMCConfig.NUM_MAX_PRODUCTS];
            public byte[] Mixer = new byte[VMCConfig.NUM_MAX_PRODUCTS];
            public byte[] ValveH = new byte[VMCConfig.NUM_MAX_PRODUCTS];
            public byte[] ValveC = new byte[VMCConfig.NUM_MAX_PRODUCTS];
            public byte[] DropDir = new byte[VMCConfig.NUM_MAX_PRODUCTS];
            public byte[] SpiralLen = new byte[VMCConfig.NUM_MAX_PRODUCTS];

            public byte[] BagBoxesType = new byte[VMCConfig.NUM_MAX_BAGBOX];
            public string[] BagBoxesName = new string[VMCConfig.NUM_MAX_BAGBOX];

            public ushort[] ConvFactor_ValveC = new ushort[VMCConfig.NUM_MAX_VALVEC];

            private eVMCType vmcType = eVMCType.@base;
            private ConvFactorP[] convFactorP = new ConvFactorP[VMCConfig.NUM_MAX_PRODUCTS];
            private ConvFactorVH[] convFactorVH = new ConvFactorVH[VMCConfig.NUM_MAX_VALVEHOT];

            public VMCGenType()
            {
                for (int i = 0; i < VMCConfig.NUM_MAX_PRODUCTS; i++)
                    ProductsName[i] = "";
                for (int i = 0; i < VMCConfig.NUM_MAX_BAGBOX; i++)
                    BagBoxesName[i] = "";
                internal_clearConversionFactor();
            }

            public eVMCType getVMCType()
            {
                return vmcType;
            }

            public void setVMCType(eVMCType type)
            {
                vmcType = type;
            }

            public ConvFactorP getConversionFactorP(int prod)
            {
                return convFactorP[prod];
            }

            public void internal_setConversionFactorP(int prod, ConvFactorP factor)
            {
                convFactorP[prod] = factor;
            }

            public SingleConvFactorVH getSingleConversionFactorVH(eValveSpeed speed, int valve)
            {
                return convFactorVH[valve].getSingleFactor(speed);
            }

            public void internal_setSingleConversionFactorVH(eValveSpeed speed, int valve, SingleConvFactorVH factor)
            {
                convFactorVH[valve].setSingleFactor(speed, factor);
            }

            /// <summary>
            /// Returns a new holder with the valve's three factors: setting a factor on it does
            /// not change the machine until internal_setWholeConversionFactorVH, so that recipes
            /// can still be converted from the old factors.
            /// </summary>
            public ConvFactorVH getWholeConversionFactorVH(int valve)
            {
                ConvFactorVH copy = new ConvFactorVH();
                for (int i = 0; i < 3; i++)
                    copy.setSingleFactor((eValveSpeed)i, convFactorVH[valve].getSingleFactor((eValveSpeed)i));
                return copy;
            }

            public void internal_setWholeConversionFactorVH(int valve, ConvFactorVH factor)
            {
                for (int i = 0; i < 3; i++)
                    convFactorVH[valve].setSingleFactor((eValveSpeed)i, factor.getSingleFactor((eValveSpeed)i));
            }

            public void internal_clearConversionFactor()
            {
                for (int i = 0; i < convFactorP.Length; i++)
                    convFactorP[i] = new ConvFactorP(0);
                for (int i = 0; i < convFactorVH.Length; i++)
                    convFactorVH[i] = new ConvFactorVH();
                for (int i = 0; i < ConvFactor_ValveC.Length; i++)
                    ConvFactor_ValveC[i] = 0;
            }

            /// <summary>
            /// New factor from a calibration: grams weighed after sec seconds of dispensing.
            /// </summary>
            public ConvFactorP calcConversionFactorProd(decimal grammi, decimal sec)
            {
                if (sec <= 0)
                    return new ConvFactorP(0);
                return new ConvFactorP((ushort)Math.Max(0m, Math.Min(ushort.MaxValue, Math.Round(grammi * 100m / sec, MidpointRounding.AwayFromZero))));
            }

            /// <summary>
            /// New factor from a calibration: millilitres measured after sec seconds.
            /// </summary>
            public SingleConvFactorVH calcSingleConversionFactorVH(decimal ml, decimal sec)
            {
                SingleConvFactorVH fc = new SingleConvFactorVH();
                if (sec > 0)
                    fc.internal_set_ml_sec_per_10((ushort)Math.Max(0m, Math.Min(ushort.MaxValue, Math.Round(ml * 10m / sec, MidpointRounding.AwayFromZero))));
                return fc;
            }
        }

        /// <summary>
        /// One selection (.da2 "VMCSel"). Its ignitions are the first NumAccensioni entries of
        /// the per-ignition arrays; DelayTime is in tenths of a second.
        /// </summary>
        public class VMCSelectionType
        {
            public string SelFriendlyName = "";
            public string SelDisplayName = "";

            public byte NumAccensioni;
            public byte[] DeviceID = new byte[VMCConfig.NUM_MAX_ACCENSIONI];
            public ushort[] DelayTime = new ushort[VMCConfig.NUM_MAX_ACCENSIONI];
            public byte[] ProductVar = new byte[VMCConfig.NUM_MAX_ACCENSIONI];
            public byte[] ignitionParam2 = new byte[VMCConfig.NUM_MAX_ACCENSIONI];
            private SelDuration[] ignitionDuration = new SelDuration[VMCConfig.NUM_MAX_ACCENSIONI];
            private SelParam1[] ignitionParam1 = new SelParam1[VMCConfig.NUM_MAX_ACCENSIONI];

            /// <summary>
            /// Price lists P1..P6 and cup discounts, in the smallest currency unit.
            /// </summary>
            public ushort[] Prices = new ushort[VMCConfig.NUM_MAX_PRICE_LISTS];
            public ushort[] Discounts = new ushort[VMCConfig.NUM_MAX_PRICE_LISTS];

            /// <summary>
            /// FLAG_CUPSIZE_* value.
            /// </summary>
            public byte FlagCupSize;
            public byte FlagSpade;
            public byte FlagReleaseTea;
            public byte FlagReleaseCupCover;
            public byte ArmDelay;
            public byte FlagSpadeAfter;
            public byte FlagSpadeNoSugar;
            public byte FlagSpare1;
            public byte FlagSpare2;
            public byte FlagCoffeeAfter;
            public byte PreinfusionTime;
            public byte AddEspresso;
            public byte Varitherm_Temperature;
            public byte NumRepJugRFID;
            public byte SelSpare1;
            public byte SelSpare2;
            public byte SelSpare3;
            public byte ImageCode;
            public sbyte Varigrind_DeltaGrinder;

            public byte PreSelDeltaSign;
            public byte PreSelP1;
            public byte PreSelP2;
            public short PreSelDeltaAmount;
            /// <summary>
            /// For a preselection: non-zero at index n when selection n+1 can be combined with it.
            /// </summary>
            public byte[] PreSelActivation = new byte[VMCConfig.NUM_MAX_SELECTIONS];

            private eVMCSelectionType selectionType = eVMCSelectionType.active;
            private ePreselType preSelectionType = ePreselType.none;

            public VMCSelectionType()
            {
                for (int i = 0; i < VMCConfig.NUM_MAX_ACCENSIONI; i++)
                    priv_clearIgnition(i);
            }

            public eVMCSelectionType getSelectionType()
            {
                return selectionType;
            }

            public void setSelectionType(eVMCSelectionType type)
            {
                selectionType = type;
            }

            public ePreselType getPreSelectionType()
            {
                return preSelectionType;
            }

            public void setPreSelectionType(ePreselType type)
            {
                preSelectionType = type;
            }

            public SelDuration getIgnitionDuration(int pos)
            {
                return ignitionDuration[pos];
            }

            public void internal_setIgnitionDuration(int pos, SelDuration duration)
            {
                ignitionDuration[pos] = duration;
            }

            /// <summary>
            /// Returns the stored instance: changing it changes the selection.
            /// </summary>
            public SelParam1 getIgnitionParam1(int pos)
            {
                return ignitionParam1[pos];
            }

            public void internal_setIgnitionParam1(int pos, SelParam1 param1)
            {
                ignitionParam1[pos] = param1;
            }

            /// <summary>
            /// Inserts an empty ignition at pos (0-based, past the end appends) and shifts the
            /// following ones up. Nothing happens when all NUM_MAX_ACCENSIONI are in use.
            /// </summary>
            public void addIgnitionAtPos(int pos)
            {
                if (NumAccensioni >= VMCConfig.NUM_MAX_ACCENSIONI)
                    return;
                if (pos < 0)
                    pos = 0;
                if (pos > NumAccensioni)
                    pos = NumAccensioni;

                for (int i = NumAccensioni; i > pos; i--)
                    priv_copyIgnition(i - 1, i);

                priv_clearIgnition(pos);
                NumAccensioni++;
            }

            /// <summary>
            /// Removes the ignition at pos (0-based, past the end removes the last one) and
            /// shifts the following ones down. Nothing happens when there is none.
            /// </summary>
            public void removeIgnitionAtPos(int pos)
            {
                if (NumAccensioni == 0)
                    return;
                if (pos < 0)
                    pos = 0;
                if (pos >= NumAccensioni)
                    pos = NumAccensioni - 1;

                for (int i = pos; i < NumAccensioni - 1; i++)
                    priv_copyIgnition(i + 1, i);

                NumAccensioni--;
                priv_clearIgnition(NumAccensioni);
            }

            private void priv_copyIgnition(int from, int to)
            {
                DeviceID[to] = DeviceID[from];
                DelayTime[to] = DelayTime[from];
                ProductVar[to] = ProductVar[from];
                ignitionParam2[to] = ignitionParam2[from];
                ignitionDuration[to] = ignitionDuration[from];
                ignitionParam1[to] = ignitionParam1[from];
            }

            private void priv_clearIgnition(int pos)
            {
                DeviceID[pos] = 0;
                DelayTime[pos] = 0;
                ProductVar[pos] = 0;
                ignitionParam2[pos] = 0;
                ignitionDuration[pos] = new SelDuration();
                ignitionParam1[pos] = new SelParam1();
            }

            /// <summary>
            /// For a preselection: whether selection sel1B (1-based) can be combined with it.
            /// </summary>
            public bool isSelectionEnabledForThisPreselection(byte sel1B)
            {
                if (sel1B == 0 || sel1B > PreSelActivation.Length)
                    return false;
                return PreSelActivation[sel1B - 1] != 0;
            }

            /// <summary>
            /// Reports the devices that need a warm-up: espressoInvolved gets bit 0 for grinder 1
            /// (device 21) and bit 1 for grinder 2 (22); bit n of evHotMask is hot valve n+1
            /// (device 31+n). Returns true if any is used.
            /// </summary>
            public bool WarmupUsedDevice(ref byte espressoInvolved, ref byte evHotMask)
            {
                espressoInvolved = 0;
                evHotMask = 0;

                for (int i = 0; i < NumAccensioni; i++)
                {
                    byte id = DeviceID[i];
                    if (id == 21 || id == 22)
                        espressoInvolved |= (byte)(1 << (id - 21));
                    else if (id >= BASEID_EVHOT && id < BASEID_EVHOT + 8)
                        evHotMask |= (byte)(1 << (id - BASEID_EVHOT));
                }
                return espressoInvolved != 0 || evHotMask != 0;
            }
        }

        /// <summary>
        /// .da2 section "VMCAdv": temperatures, options and counters.
        /// </summary>
        public class VMCAdvType
        {
            public byte TemperatureSoluble;
            public byte TemperatureEspresso;
            public byte TemperatureCoffeeRoom;
            public byte TemperatureAirbreak;
            public byte TemperatureCold;
            /// <summary>
            /// Machine IDs, sent to the CPU as 16 bits each.
            /// </summary>
            public int ID_A;
            public int ID_B;
            public int ID_C;
            public int ID_D;
            public byte EspressoGroupType;
            public byte EspressoGrinderType;
            public byte TabletDissolvingTm;
            public byte Tm24H;
            public ushort BingoMode;
            public ushort BingoCounter;
            public byte BeepTime;
            public byte FanTime;
            /// <summary>
            /// 0 means no PIN asked to enter programming.
            /// </summary>
            public ushort PinCode;
            public byte SensorPersonTh;
            public byte SensorCupTh;
            /// <summary>
            /// INSTALLATION_FLAG_* value.
            /// </summary>
            public byte InstallationFlag;
            public byte[] SpareAdv = new byte[NUM_MAX_SPARE_ADV];
            public ushort[] SpareLongAdv = new ushort[NUM_MAX_SPARE_LONG_ADV];
            public byte HasPersonSensor;
            public byte HasCupSensor;
            public byte HasSpade;
            public byte HasDoubleDB;
            public byte HasCupCover;
            public byte HasTeaBag;
            public byte HasSugarLevel;
            public byte DefaultSugarLevel;
            public byte SugarHandling;
            public byte SugarRelease;
            public int[] Decounter = new int[VMCConfig.NUM_MAX_DECOUNTER];
            public eLangCode langCode = eLangCode.English;
            public byte ColdPreWashingTime;
            public byte SensorCupDisableFallCheck;
            public byte CupDoorDelay;
            public byte GuiOption_A;
            public byte FreevendKeyHW;
            public byte DaylightSavingON;
            public byte GrinderAutoAdjustEnable;
            public byte Varigrind_SelReference_Grinder_A;
            public byte Varigrind_SelReference_Grinder_B;
            public byte Varigrind_NumSelAverage;
        }

        /// <summary>
        /// .da2 section "VMCPay": payment system. Amounts are in the smallest currency unit
        /// (NumCifreDecimali decimals).
        /// </summary>
        public class VMCPayType
        {
            /// <summary>
            /// PaymentType_* value.
            /// </summary>
            public byte PaymentType;
            public byte NumCifreDecimali;
            public byte BanknoteAcceptance;
            public ushort[] ParallelCoin = new ushort[NUM_MAX_COIN_PARALLEL];
            public byte MDBChangeDisabled;
            public ushort MDBMaxCredit;
            public ushort MDBMaxChange;
            public ushort MDBTokenValue;
            public byte MDBVendingType;
            public byte[] MDBAcceptedWithKey = new byte[NUM_MAX_COIN_MDB];
            public byte[] MDBAcceptedNoKey = new byte[NUM_MAX_COIN_MDB];
            public int[] EVADTS_Param = new int[5];
            public ushort[] TubeVal = new ushort[NUM_MAX_TUBES];
            public byte[] TubeMin = new byte[NUM_MAX_TUBES];
            public byte AlgoTubes;
            public byte EnableEmptyTubesButton;
            public byte PriceUsage2;
            public byte PriceUsage3;
            public byte PriceUsage4;
            public byte CashlessHardcodedPriceList_Enable;
            public byte CashlessRechargeDisabled;
            public byte RFID_SL;
            public ushort MDBOffsetSelSnack;
            public ushort MDBOffsetSel;
            public byte OffsetCashSaleNumber;
            /// <summary>
            /// ISO 4217 numeric currency code (.da2 "CurrencyCode"), 0 when not set.
            /// </summary>
            public ushort CurrencySymbol;
            /// <summary>
            /// Price list (1-based) used per payment device and in happy hour.
            /// </summary>
            public byte PriceListCashExecToken;
            public byte PriceListCashless1;
            public byte PriceListCashless2;
            public byte PriceListRFID;
            public byte PriceListHappyHour;
        }

        /// <summary>
        /// .da2 section "VMCTouch": touch areas of the selections, two corners per selection.
        /// </summary>
        public class VMCTouchType
        {
            public byte FlagEnabled;
            public ushort TouchSizeX;
            public ushort TouchSizeY;
            public sbyte SpaceTh;
            public ushort TimeTh;
            public ushort ButtonW;
            public ushort ButtonH;
            public ushort[] TouchCoordX = new ushort[VMCConfig.NUM_MAX_SELECTIONS * 2];
            public ushort[] TouchCoordY = new ushort[VMCConfig.NUM_MAX_SELECTIONS * 2];
        }

        /// <summary>
        /// .da2 section "VMCPwr": energy saving per weekday, happy hours, washing times and
        /// yearly discount bands.
        /// </summary>
        public class VMCPwrType
        {
            public byte[] VMC_OnHour = new byte[NUM_DAYS_WEEK];
            public byte[] VMC_OnMinute = new byte[NUM_DAYS_WEEK];
            public byte[] VMC_OffHour = new byte[NUM_DAYS_WEEK];
            public byte[] VMC_OffMinute = new byte[NUM_DAYS_WEEK];
            public byte VMC_TempH_Standby;
            public byte VMC_TempE_Standby;
            public byte FlagBacklightOffStandby;
            public byte[] Happy_OnHour = new byte[NUM_HAPPYTIME_BANDS];
            public byte[] Happy_OnMinute = new byte[NUM_HAPPYTIME_BANDS];
            public byte[] Happy_OffHour = new byte[NUM_HAPPYTIME_BANDS];
            public byte[] Happy_OffMinute = new byte[NUM_HAPPYTIME_BANDS];
            public byte Washing_1_Hour;
            public byte Washing_1_Minute;
            public byte Washing_2_Hour;
            public byte Washing_2_Minute;
            public byte YearDiscountBandNum;
            /// <summary>
            /// Start and end of each band, "YYMMDDhhmm".
            /// </summary>
            public string[] YearDiscountStrings = new string[NUM_MAX_YDISC_BANDS * 2];
        }

        /// <summary>
        /// .da2 section "VMCGui": read and ignored.
        /// </summary>
        public class VMCGuiType
        {
        }

        /// <summary>
        /// .da2 section "VMCx": machine identity, debug and calibrations.
        /// </summary>
        public class VMCxxxType
        {
            /// <summary>
            /// 0xC0 opens the debug window.
            /// </summary>
            public byte DisplayDebug;
            public byte AutoRestart;
            public string MachineUniqueStringIdentifier = "";
            /// <summary>
            /// Dose corrections in percent, CALIB_PERC_MIN..CALIB_PERC_MAX.
            /// </summary>
            public sbyte[] CalibP = new sbyte[VMCConfig.NUM_MAX_PRODUCTS];
            public sbyte[] CalibVH = new sbyte[VMCConfig.NUM_MAX_VALVEHOT];
            public sbyte[] CalibVC = new sbyte[VMCConfig.NUM_MAX_VALVEC];
            public sbyte CalibEspressoPump;
            public byte ComPortNumber;
            public int GrinderCalibrationFactor_1;
            public int GrinderCalibrationFactor_2;
            public byte MachineTypeIdentifier;
            public byte DB1_CalibrationTime;
            public byte DB2_CalibrationTime;
            public ushort Varigrind_Rotation_Grinder_A;
            public ushort Varigrind_Rotation_Grinder_B;
            public ushort Varigrind_FlowDefault_A;
            public ushort Varigrind_FlowDefault_B;
            public byte enableFastDispensing;
            public byte pushNotificationMode;
        }
    }
}
