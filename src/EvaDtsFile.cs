/*
 * Reads an EVA-DTS style readout text file in the constructor and copies its records into public
 * fields and into per-selection and per-event arrays, storing success or failure in
 * EvaDtsFileParseRes. Each line that contains "*" is split at its first "*" into a record tag and
 * the rest. A switch on the tag chooses the target fields, and the private helpers consume the
 * rest one "*"-separated element at a time, shortening the string they receive by ref. PA1 and EA1
 * records advance running counters, so the PA2, PA3, PA4 and PA7 records that follow a PA1 land in
 * that selection's slot. Any exception ends the parse, sets the KO code and shows a message box.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.IO;

namespace galneTra
{
    public class EvaDtsFile
    {
        /// <summary>
        /// Size of every per-selection array and of the first dimension of the PA7 arrays. Each PA1
        /// record takes the next slot, so a file with more than 128 PA1 records indexes past the
        /// arrays, and the resulting exception ends the parse with the KO code.
        /// </summary>
        public const byte NumMaxSelections = 128;
        /// <summary>
        /// Second dimension of the PA7 arrays. The PA7 parser clamps any price list index at or
        /// above this value to NumMaxPriceList - 1, so with 4 the indices 0..3 are kept as they are
        /// and every higher one folds into 3.
        /// </summary>
        public const byte NumMaxPriceList = 4;       // MUST BE 4
        /// <summary>
        /// Third dimension of the PA7 arrays, indexed by the pay type that the PA7 parser derives
        /// from the condition element as CA 0, DA 1, DB 2 and TA 3. A value below 4 would put the
        /// DB or TA index outside the arrays and throw during parsing.
        /// </summary>
        public const byte NumMaxPayType = 4;         // MUST BE 4
        /// <summary>
        /// Size of the EA1 event arrays; a 101st EA1 record would index past them, and the
        /// exception ends the parse with the KO code.
        /// </summary>
        public const byte NumMaxEvents = 100;

        // === Tag
        //
        private const string EVADTS_Tag_ApplicationHeader      = "DXS"; // Tag DXS                      MANDATORY
        /// <summary>
        /// The switch below names only DXS, ST, G85, SE and DXE through these constants. ST, SE and
        /// DXE are matched but read nothing, and every other tag is written as a string literal in
        /// its case.
        /// </summary>
        private const string EVADTS_Tag_TransactionHeader      = "ST";  // Tag ST                       MANDATORY
        //                                                            ⇓
        // eSP-KL ID                         MANDATORY    VM-KL Key identification       [ID01]    MANDATORY
        //                                                            ⇓
        // eSO-AC Amounts                    OPTIONAL     VM-AC Amounts                  [VA]      OPTIONAL
        //                                                            ⇓
        // •eSP-ST Sel Tally                 OPTIONAL     VM-ST Sel Tally                [PA]      MANDATORY
        //                                                            ⇓
        //                                                  Selections                      
        // •eSP-ST Sel Tally                 OPTIONAL     VM-ST Sel Tally                [PA]      OPTIONAL
        //                                                            ⇓
        //                                                  Selections , ecc
            //                                                            ⇓
        // ⇓
        // eSO-ST Sel Tally                  OPTIONAL     VM-ST Sel Tally                [PA]      OPTIONAL
        //                                                         ⇓
        // eSO-CA Cash Amounts               OPTIONAL     VM-CA Cash Amounts             [CA]      OPTIONAL
        //                                                         ⇓
        // eSO-CA Cash Amounts Tubes I       OPTIONAL     VM-CA Cash Amounts Tubes I     [CA1501]  OPTIONAL
        //                                                         ⇓
        // eSO-DA Cashless AmountsM          OPTIONAL     VM-DA Cashless Amounts A       [DA]      OPTIONAL
        //                                                         ⇓
        // eSO-DA Cashless ChargedM          OPTIONAL     VM-DA Cashless Charged         [DA4]     OPTIONAL
        //                                                         ⇓
        // eSO-DA Cashless AmountsM          OPTIONAL     VM-DA Cashless Amounts B       [DB]      OPTIONAL
        //                                                         ⇓
        // ⇓
        // eSO-DA Cashless ChargedM          OPTIONAL     VM-DA Cashless Charged         [DB4]     OPTIONAL
        //                                                         ⇓
        // eSO-TA AmountsM                   OPTIONAL     VM-TA Amounts                  [TA]      OPTIONAL
        //                                                         ⇓
        // eSO-CA Cash Amounts Outs          OPTIONAL     VM-CA Cash Amounts Outs        [CA4]     OPTIONAL
        //                                                         ⇓
        // eSO-EV Event Records              OPTIONAL     VM-EV Event Records            [EA1]     OPTIONAL
        //                                                         ⇓
        // eSO-EV Event Records              OPTIONAL     VM-EV Event Records            [EA1]     OPTIONAL
        //                                                         ⇓
        // eSO-HI VM History                 OPTIONAL     VM-HI VM History               [EA3]     OPTIONAL
        //                                                         ⇓
        // ⇓ ⇓ ⇓
        // eSO-RS Configuration Status       OPTIONAL     VM-RS Configuration Status     [EA4]     OPTIONAL
        //                                                         ⇓
        // eSO-EV Event Records              OPTIONAL     VM-EV Event Records            [EA1]     OPTIONAL
        //                                                         ⇓
        // eSO-HI VM History                 OPTIONAL     VM-HI VM History               [EA3]     OPTIONAL
        //                                                         ⇓
        // eSO-RS Configuration Status       OPTIONAL     VM-RS Configuration Status     [EA4]     OPTIONAL
        //                                                         ⇓
        // Record Integrity Check            MANDATORY    Record Integrity Check         [G85]     MANDATORY
        private const string EVADTS_Tag_RecordIntegrityCheck = "G85";
        //                                                         ⇓
        private const string EVADTS_Tag_TransactionTrailer     = "SE";  // Tag SE                       MANDATORY
        //                                                         ⇓
        //                                                  ︙
        //                                                         ⇓
        // eSP-KL ID                         MANDATORY    VM-KL Key identification       ID01      MANDATORY
        //                                                         ⇓
        // eSO-AC Amounts                    OPTIONAL     VM-AC Amounts                  VA        MANDATORY
        //                                                         ⇓
        // •eSO-ST Sel Tally                 OPTIONAL     VM-ST Sel Tally                PA        OPTIONAL
        //                                                         ⇓
        // Record Integrity Check            MANDATORY    Record Integrity Check         G85       MANDATORY
        //                                                         ⇓
        private const string EVADTS_Tag_ApplicationTrailer     = "DXE"; // Tag DXE                      MANDATORY

        // === Error returned by readout file reading function
        public const byte EvaDtsFileParseRes_OK = 0;
        /// <summary>
        /// Set by the constructor's catch block after any exception during reading; the constructor
        /// first stores EvaDtsFileParseRes_OK. Callers read the field after construction, and on KO
        /// the fields filled before the failure keep their values.
        /// </summary>
        public const byte EvaDtsFileParseRes_KO = 1;
        public const byte EvaDtsFileParseRes_notCalvivel = 99;

        /// <summary>
        /// Take the five DXS elements in order; an empty element, or a record that ends early,
        /// leaves the matching field at the "" set by the constructor.
        /// </summary>
        public string DXS_01;
        public string DXS_02;
        public string DXS_03;
        public string DXS_04;
        public string DXS_05;

        /// <summary>
        /// Filled from the ID1 record in this order, with the third element read as a number and
        /// cast to ushort (0 when empty or non-numeric). Empty string elements leave their field
        /// unchanged, which is "" before the first ID1.
        /// </summary>
        public string ID101_MachineSerialNumber;     // Element 005     [AN(15)]
        public string ID102_MachineModelNumber;      // Element 006     [AN(15)]
        public ushort ID103_MachineBuildStandard;    // Element 007     [N(2)]
        public string ID104_MachineLocation;         // Element 024     [AN(40)]
        public string ID105_UserDefined;             // Element 025     [AN(25)]
        public string ID106_MachineAssetNumber;      // Element 055     [AN(25)]
        /// <summary>
        /// Starts at 2, and the alphanumeric currency code starts at "€", when no ID4 record is
        /// present. ID4 sets the decimal position and numeric code to 0 if those elements are empty
        /// or non-numeric. The alphanumeric code keeps "€" when its element is empty or missing.
        /// </summary>
        public byte ID401_DecimalPointPosition;      // Element 102     [N(1)]       (SI tg 1.1 AND later)
        public ushort ID402_NumericCurrencyCode;     // Element 103     [N(3)]       (SI tg 1.1 AND later)    
        public string ID403_AlphanumericCurrencyCode; // Element 104     [L(3)]
        /// <summary>
        /// DateTime fields stay at default(DateTime) when their record is absent. When the record
        /// is present, its date and time strings go through ConvertToDate, so an empty date element
        /// yields 2010-01-01 00:00:00.
        /// </summary>
        public DateTime ID501_SystemDateTime;        // Element 198,399 [DATE, TIME]

        /// <summary>
        /// VA1, VA2 and VA3 each fill four of these totals in element order; a missing or
        /// non-numeric element stores 0.
        /// </summary>
        public uint VA101_Tot_Vend_F_Val;            // Element 770  [N(9)]
        public uint VA102_Tot_Vend_F_Num;            // Element 771  [N(9)]
        public uint VA103_Tot_Vend_P_Val;            // Element 772  [N(9)]
        public uint VA104_Tot_Vend_P_Num;            // Element 773  [N(9)]
        public uint VA201_Tot_Test_F_Val;            // Element 780  [N(9)]
        public uint VA202_Tot_Test_F_Num;            // Element 781  [N(9)]
        public uint VA203_Tot_Test_P_Val;            // Element 782  [N(9)]
        public uint VA204_Tot_Test_P_Num;            // Element 783  [N(9)]
        public uint VA301_Tot_Free_F_Val;            // Element 790  [N(9)]
        public uint VA302_Tot_Free_F_Num;            // Element 791  [N(9)]
        public uint VA303_Tot_Free_P_Val;            // Element 792  [N(9)]
        public uint VA304_Tot_Free_P_Num;            // Element 793  [N(9)]

        public string CA101_CoinMechSerialNumber;    // Element 100   [AN(20)]
        public string CA102_CoinMechModelNumber;     // Element 101   [AN(20)]
        public string CA103_CoinMechSoftwareRevision;// Element 113   [AN(10)]
        public uint CA201_TotCash_F_Val;             // Element 802   [N(9)]  COIN FREE VEND VALUE
        public uint CA202_TotCash_F_Num;             // Element 804   [N(9)]  COIN FREE VEND COUNT
        public uint CA203_TotCash_P_Val;             // Element 803   [N(9)]  COIN PAID VEND VALUE 
        public uint CA204_TotCash_P_Num;             // Element 805   [N(9)]  COIN PAID VEND COUNT 
        public uint CA301_TotCashIn_P;               // Element 820   [N(9)]  COIN ROUTED TO TUBE OR CASHBOX
        public uint CA302_TotCashIn_ToCashbox_P;     // Element 821   [N(9)]  COIN ROUTED TO CASHBOX
        public uint CA303_TotCashIn_ToTubes_P;       // Element 822   [N(9)]  COIN ROUTED TO TUBES
        public uint CA304_TotCashIn_Bill_P;          // Element 823   [N(9)]  BILL ROUTED TO ESCROW
        public uint CA305_TotCashIn_F;               // Element 826   [N(9)]  COIN FALLBACK ROUTED TO TUBE OR CASHBOX
        public uint CA306_TotCashIn_ToCashbox_F;     // Element 827   [N(9)]  COIN FALLBACK ROUTED TO CASHBOX
        public uint CA307_TotCashIn_ToTubes_F;       // Element 828   [N(9)]  COIN FALLBACK ROUTED TO TUBES
        public uint CA308_TotCashIn_Bill_F;          // Element 829   [N(9)]  BILL FALLBACK ROUTED TO ESCROW
        /// <summary>
        /// CA309 and CA310 fall back to CA304 and CA308 when the CA3 record gives 0 or stops before
        /// the ninth or tenth element. A 0 left here after parsing therefore means both the element
        /// and its fallback were 0.
        /// </summary>
        public uint CA309_TotCashIn_Bill_P;          // Element 1622  [N(9)]  BILL ROUTED TO CASHBOX
        public uint CA310_TotCashIn_Bill_F;          // Element 1623  [N(9)]  BILL FALLBACK ROUTED TO CASHBOX
        /// <summary>
        /// Taken from the first element of a CA15 record; any further elements on that line are
        /// ignored.
        /// </summary>
        public uint CA1501_TotTubes_Val;             // Element 824   [N(9)]

        /// <summary>
        /// DA2 and DA4 fill this first cashless group and DB2 and DB4 the second. Each is read by
        /// position, and empty or non-numeric elements give 0.
        /// </summary>
        public uint DA201_TotCashless_F_Val;         // Element 850   [N(9)]  CA.D_1 FREE VEND VALUE
        public uint DA202_TotCashless_F_Num;         // Element 852   [N(9)]  CA.D_1 FREE VEND VALUE
        public uint DA203_TotCashless_P_Val;         // Element 851   [N(9)]  CA.D_1 PAID VEND VALUE
        public uint DA204_TotCashless_P_Num;         // Element 853   [N(9)]  CA.D_1 PAID VEND VALUE
        public uint DA401_TotCashlessCharged_F_Val;  // Element 854   [N(9)]  CA.D_1 COMMAND CHARGED VALUE
        public uint DA402_TotCashlessCharged_P_Val;  // Element 855   [N(9)]  CA.D_1 COMMAND CHARGED VALUE

        public uint DB201_TotCashless_F_Val;         // Element 856   [N(9)]  CA.D_c FREE VEND VALUE
        public uint DB202_TotCashless_F_Num;         // Element 857   [N(9)]  CA.D_c FREE VEND VALUE
        public uint DB203_TotCashless_P_Val;         // Element 858   [N(9)]  CA.D_c PAID VEND VALUE
        public uint DB204_TotCashless_P_Num;         // Element 859   [N(9)]  CA.D_c PAID VEND VALUE
        public uint DB401_TotCashlessCharged_F_Val;  // Element 860   [N(9)]  CA.D_c COMMAND CHARGED VALUE
        public uint DB402_TotCashlessCharged_P_Val;  // Element 861   [N(9)]  CA.D_c COMMAND CHARGED VALUE

        public uint TA201_TotTA_F_Val;               // Element 876   [N(9)]
        public uint TA202_TotTA_F_Num;               // Element 877   [N(9)]
        public uint TA203_TotTA_P_Val;               // Element 878   [N(9)]
        public uint TA204_TotTA_P_Num;               // Element 879   [N(9)]

        /// <summary>
        /// Filled by the CA4 record's four elements in order, independently of the CA3 totals.
        /// </summary>
        public uint CA401_TotCashOut_P;              // Element 825   [N(9)]  PAYOUT COINS CONTINOUS
        public uint CA402_TotCashOutMan_P;           // Element 830   [N(9)]  PAYOUT COINS MANUALLY
        public uint CA403_TotCashOut_F;              // Element 831   [N(9)]  PAYOUT COINS CONTINOUS FALLBACK
        public uint CA404_TotCashOutMan_F;           // Element 832   [N(9)]  PAYOUT COINS MANUALLY FALLBACK

        /// <summary>
        /// One slot per PA1 record, in file order. Slots at or beyond NumSelections keep the "" or
        /// 0 written by the constructor.
        /// </summary>
        public string[] PA101_SelNum;                          // Element 200-327   [AN(32)]
        public uint[] PA102_SelPrice;                          // Element 328-455   [N(9)]
        public string[] PA103_SelName;                         // Element 456-583   [AN(10)]
        public ushort[] PA104_SelMaxCapacity;                  // Element 584-711   [N(3)]

        /// <summary>
        /// PA2, PA3 and PA4 write into the slot of the most recent PA1, so their counters belong to
        /// whichever selection preceded them in the file, not to any number inside the record
        /// itself.
        /// </summary>
        public uint[] PA201_Sel_Vend_F_Num;                    // Element  840 [N(9)]  SELECTION FREE VEND COUNT
        public uint[] PA202_Sel_Vend_F_Val;                    // Element  841 [N(9)]  SELELCTION FREE VEND VALUE
        public uint[] PA203_Sel_Vend_P_Num;                    // Element  842 [N(9)]  SELECTION PAID VEND COUNT
        public uint[] PA204_Sel_Vend_P_Val;                    // Element  843 [N(9)]  SELECTION PAID VEND VALUE
        public uint[] PA301_Sel_Test_F_Num;                    // Element  840 [N(9)]  SELECTION FREE TEST VEND COUNT
        public uint[] PA302_Sel_Test_F_Val;                    // Element  841 [N(9)]  SELELCTION FREE TEST VEND VALUE
        public uint[] PA303_Sel_Test_P_Num;                    // Element  842 [N(9)]  SELECTION PAID TEST VEND COUNT
        public uint[] PA304_Sel_Test_P_Val;                    // Element  843 [N(9)]  SELECTION PAID TEST VEND VALUE
        public uint[] PA401_Sel_Free_F_Num;                    // Element  850 [N(9)]  SELECTION FREE VEND COUNT
        public uint[] PA402_Sel_Free_F_Val;                    // Element  851 [N(9)]  SELELCTION FREE VEND VALUE
        public uint[] PA403_Sel_Free_P_Num;                    // Element  852 [N(9)]  SELECTION PAID VEND COUNT
        public uint[] PA404_Sel_Free_P_Val;                    // Element  853 [N(9)]  SELECTION PAID VEND VALUE

        /// <summary>
        /// Indexed [selection slot, price list, pay type]. One PA7 record fills one cell in each of
        /// the five arrays, and a later PA7 with the same slot, price list and pay type overwrites
        /// that cell.
        /// </summary>
        public uint[,,] PA704_Sel_PriceApplied;    // Element 992 [N(9)]  SELECTION PriceApplied Vend
                                                   //                                              - PriceList  (0-3) PayType   (0,1,2,3)
        public uint[,,] PA705_Sel_Vend_F_Num;      // Element 994 [N(9)]  SELECTION FREE VEND COUNT
        public uint[,,] PA706_Sel_Vend_F_Val;      // Element 995 [N(9)]  SELELCTION FREE VEND VALUE
        public uint[,,] PA707_Sel_Vend_P_Num;      // Element 996 [N(9)]  SELECTION PAID VEND COUNT
        public uint[,,] PA708_Sel_Vend_P_Val;      // Element 997 [N(9)]  SELECTION PAID VEND VALUE

        public uint[] PA801;                                             // Element 1000 [N(9)]  SELECTION Index from which the new PriceList is used.
        public uint[] PA802;                                             // Element 1001 [N(9)]  SELECTION new price1.
        public uint[] PA803;                                             // Element 1002 [N(9)]  SELECTION new price2.
        public uint[] PA804;                                             // Element 1003 [N(9)]  SELECTION new price3.

        /// <summary>
        /// Indexed by event order: the n-th EA1 record fills slot n-1 of all five arrays, and
        /// NumEvents holds how many slots were filled. EA102 slots with no record keep
        /// default(DateTime).
        /// </summary>
        public string[] EA101_EventID;                              // Element  1050   [AN(18)]
        public DateTime[] EA102_EventDateTime;                      // Element 1051,1052 [DATE, TIME]
        public uint[] EA104_EventDurationMinute;                    // Element 1053    [N(4)]
        public uint[] EA105_EventDurationMillisec;                  // Element 1054    [N(4)]
        public string[] EA106_EventUserData;                        // Element 1055    [AN(20)]

        /// <summary>
        /// Filled from EA3, whose readout count is read as a number; the two date and time pairs
        /// are combined through ConvertToDate.
        /// </summary>
        public uint EA301_NumReadoutWithReset;                      // Element    [N 4]
        public DateTime EA302_ThisReadoutDateTime;                  // Element    [DATE, TIME]
        public string EA304_ThisReadoutTerminalID;                  // Element    [AN(15)]
        public DateTime EA305_PrevReadoutDateDateTime;              // Element    [DATE, TIME]
        public string EA307_PrevReadoutTerminalID;                  // Element    [AN(15)]
        public string EA308_UserDefinedData;                        // Element    [AN(25)]
        /// <summary>
        /// Receive the ninth and tenth EA3 elements as numbers, 0 when they are empty, missing or
        /// non-numeric.
        /// </summary>
        public uint EA309;
        public uint EA310;

        /// <summary>
        /// Built from the first two EA4 elements (date, then time); the terminal ID is the third
        /// element.
        /// </summary>
        public DateTime EA401_VMCinitDateTime;                      // Element       [DATE, TIME]
        public string EA403_VMCinitTerminalID;                      // Element       [AN(15)]

        /// <summary>
        /// Taken from the two EA7 elements in order.
        /// </summary>
        public uint EA701_NumPowerOutage_P;                         // Element    [N(4)]   PowerFail ok
        public uint EA702_NumPowerOutage_F;                         // Element    [N(4)]   PowerFail lifted on waked-up by communication

        // Record Integrity Check
        public ushort G85;

        // not coming from G85
        public string FileEvaPath;
        /// <summary>
        /// Assigned after the read loop from the running counters, as the number of PA1 and EA1
        /// records read. They stay 0 if the parse throws, because that assignment comes after the
        /// loop inside the try.
        /// </summary>
        public short NumSelections;
        public short NumEvents;

        // not coming from PA7 - Eva-DTS v2.00
        public bool isPA7present = false;
        /// <summary>
        /// Decided by the first PA7 record only. It becomes true when that record's price list
        /// element is 0, and then every later price list is used as given. Otherwise every price
        /// list is reduced by one before use.
        /// </summary>
        private bool isPA7priceListZeroIndex = false;


        // === File opening result
        //
        public byte EvaDtsFileParseRes;


        /// <summary>
        /// Parse EVADTS COMPLIANT FORMAT
        /// </summary>
        public EvaDtsFile(string pFileEvaPath)
        {
            // The constructor does all the work. It sets defaults, allocates and initialises every
            // array, then reads the whole file at pFileEvaPath in one pass. Errors are reported
            // through EvaDtsFileParseRes and a message box rather than thrown, so callers check
            // that field afterwards.
            int elem;
            int selnum;
            string strLine;


            // These "" defaults matter because GetNextElementValueStr leaves its target untouched
            // when an element is empty or the record ends early. A field the file never sets
            // therefore reads as "" instead of null.
            DXS_01 = "";
            DXS_02 = "";
            DXS_03 = "";
            DXS_04 = "";
            DXS_05 = "";

            ID101_MachineSerialNumber = "";
            ID102_MachineModelNumber = "";
            ID104_MachineLocation = "";
            ID105_UserDefined = "";
            ID106_MachineAssetNumber = "";
            ID401_DecimalPointPosition = 2;                 ///* 00 - 99. 
            ID403_AlphanumericCurrencyCode = "€";

            CA101_CoinMechSerialNumber = "";
            CA102_CoinMechModelNumber = "";
            CA103_CoinMechSoftwareRevision = "";

            // Arrays are created per instance with NumMaxSelections slots. A new string array
            // holds null in every slot, which is why the loops below fill the string arrays with
            // "".
            PA101_SelNum = new string[NumMaxSelections];
            PA102_SelPrice = new uint[NumMaxSelections];
            PA103_SelName = new string[NumMaxSelections];
            PA104_SelMaxCapacity = new ushort[NumMaxSelections];
            PA201_Sel_Vend_F_Num = new uint[NumMaxSelections];
            PA202_Sel_Vend_F_Val = new uint[NumMaxSelections];
            PA203_Sel_Vend_P_Num = new uint[NumMaxSelections];
            PA204_Sel_Vend_P_Val = new uint[NumMaxSelections];
            PA301_Sel_Test_F_Num = new uint[NumMaxSelections];
            PA302_Sel_Test_F_Val = new uint[NumMaxSelections];
            PA303_Sel_Test_P_Num = new uint[NumMaxSelections];
            PA304_Sel_Test_P_Val = new uint[NumMaxSelections];
            PA401_Sel_Free_F_Num = new uint[NumMaxSelections];
            PA402_Sel_Free_F_Val = new uint[NumMaxSelections];
            PA403_Sel_Free_P_Num = new uint[NumMaxSelections];
            PA404_Sel_Free_P_Val = new uint[NumMaxSelections];

            PA704_Sel_PriceApplied = new uint[NumMaxSelections, NumMaxPriceList, NumMaxPayType];
            PA705_Sel_Vend_F_Num = new uint[NumMaxSelections, NumMaxPriceList, NumMaxPayType];
            PA706_Sel_Vend_F_Val = new uint[NumMaxSelections, NumMaxPriceList, NumMaxPayType];
            PA707_Sel_Vend_P_Num = new uint[NumMaxSelections, NumMaxPriceList, NumMaxPayType];
            PA708_Sel_Vend_P_Val = new uint[NumMaxSelections, NumMaxPriceList, NumMaxPayType];

            PA801 = new uint[NumMaxSelections];
            PA802 = new uint[NumMaxSelections];
            PA803 = new uint[NumMaxSelections];
            PA804 = new uint[NumMaxSelections];

            EA101_EventID = new string[NumMaxEvents];
            EA102_EventDateTime = new DateTime[NumMaxEvents];
            EA104_EventDurationMinute = new uint[NumMaxEvents];
            EA105_EventDurationMillisec = new uint[NumMaxEvents];
            EA106_EventUserData = new string[NumMaxEvents];

            EA304_ThisReadoutTerminalID = "";
            EA307_PrevReadoutTerminalID = "";
            EA308_UserDefinedData = "";
            EA403_VMCinitTerminalID = "";

            this.FileEvaPath = pFileEvaPath;


            // === Assignment
            //
            for (elem = 0; elem < PA101_SelNum.Length; elem++)
            {
                // Without this, the PA101 slot of a selection whose PA1 number element is empty,
                // and every slot past the last PA1, would be null rather than "".
                PA101_SelNum[elem] = "";
            }
            // Sets each numeric per-selection counter to 0. That is the value callers see for
            // slots past NumSelections and for selections that have no PA2, PA3 or PA4 record.
            for (elem = 0; elem < PA102_SelPrice.Length; elem++)
            {
                PA102_SelPrice[elem] = 0;
            }
            for (elem = 0; elem < PA103_SelName.Length; elem++)
            {
                PA103_SelName[elem] = "";
            }
            for (elem = 0; elem < PA104_SelMaxCapacity.Length; elem++)
            {
                PA104_SelMaxCapacity[elem] = 0;
            }
            for (elem = 0; elem < PA201_Sel_Vend_F_Num.Length; elem++)
            {
                PA201_Sel_Vend_F_Num[elem] = 0;
            }
            for (elem = 0; elem < PA202_Sel_Vend_F_Val.Length; elem++)
            {
                PA202_Sel_Vend_F_Val[elem] = 0;
            }
            for (elem = 0; elem < PA203_Sel_Vend_P_Num.Length; elem++)
            {
                PA203_Sel_Vend_P_Num[elem] = 0;
            }
            for (elem = 0; elem < PA204_Sel_Vend_P_Val.Length; elem++)
            {
                PA204_Sel_Vend_P_Val[elem] = 0;
            }
            for (elem = 0; elem < PA301_Sel_Test_F_Num.Length; elem++)
            {
                PA301_Sel_Test_F_Num[elem] = 0;
            }
            for (elem = 0; elem < PA302_Sel_Test_F_Val.Length; elem++)
            {
                PA302_Sel_Test_F_Val[elem] = 0;
            }
            for (elem = 0; elem < PA303_Sel_Test_P_Num.Length; elem++)
            {
                PA303_Sel_Test_P_Num[elem] = 0;
            }
            for (elem = 0; elem < PA304_Sel_Test_P_Val.Length; elem++)
            {
                PA304_Sel_Test_P_Val[elem] = 0;
            }
            for (elem = 0; elem < PA401_Sel_Free_F_Num.Length; elem++)
            {
                PA401_Sel_Free_F_Num[elem] = 0;
            }
            for (elem = 0; elem < PA402_Sel_Free_F_Val.Length; elem++)
            {
                PA402_Sel_Free_F_Val[elem] = 0;
            }
            for (elem = 0; elem < PA403_Sel_Free_P_Num.Length; elem++)
            {
                PA403_Sel_Free_P_Num[elem] = 0;
            }
            for (elem = 0; elem < PA404_Sel_Free_P_Val.Length; elem++)
            {
                PA404_Sel_Free_P_Val[elem] = 0;
            }

            // Zeroes every [selection, price list, pay type] cell, so any combination that no PA7
            // record mentions reads as 0.
            for (selnum = 0; selnum < NumMaxSelections; selnum++)
            {
                for (byte i = 0; i < NumMaxPriceList; i++)
                {
                    for (byte y = 0; y < NumMaxPayType; y++)
                    {
                        PA704_Sel_PriceApplied[selnum, i, y] = 0;

                        PA705_Sel_Vend_F_Num[selnum, i, y] = 0;
                        PA706_Sel_Vend_F_Val[selnum, i, y] = 0;
                        PA707_Sel_Vend_P_Num[selnum, i, y] = 0;
                        PA708_Sel_Vend_P_Val[selnum, i, y] = 0;
                    }
                }
            }
            for (elem = 0; elem < PA801.Length; elem++)
            {
                PA801[elem] = 0;
            }
            for (elem = 0; elem < PA802.Length; elem++)
            {
                PA802[elem] = 0;
            }
            for (elem = 0; elem < PA803.Length; elem++)
            {
                PA803[elem] = 0;
            }
            for (elem = 0; elem < PA804.Length; elem++)
            {
                PA804[elem] = 0;
            }

            // Event ID and user data slots get "" for the same reason as the selection strings.
            // EA102 has no loop, and its unused slots keep default(DateTime).
            for (elem = 0; elem < EA101_EventID.Length; elem++)
            {
                EA101_EventID[elem] = "";
            }
            for (elem = 0; elem < EA104_EventDurationMinute.Length; elem++)
            {
                EA104_EventDurationMinute[elem] = 0;
            }
            for (elem = 0; elem < EA105_EventDurationMillisec.Length; elem++)
            {
                EA105_EventDurationMillisec[elem] = 0;
            }
            for (elem = 0; elem < EA106_EventUserData.Length; elem++)
            {
                EA106_EventUserData[elem] = "";
            }


				// === READ
				//
				strLine = "";          // line complete
				// Counts only lines that contain "*" and is incremented after each such line is
				// handled. In the error message it therefore equals the number of starred lines
				// completed before the failing one. strLine, set before the try, still holds the
				// text being parsed when an exception occurs.
				ushort LineNumber = 0;
            try
            {
                string RecordTag;
                string RecordValue;

                // Scratch value shared by all numeric reads. GetNextElementValueInt always writes
                // it (0 on an empty, missing or non-numeric element), so one field's number cannot
                // carry over into the next.
                uint ExcValue = 0;

                long pos;
                // Both counters start at -1 so that the first PA1 or EA1 increment gives index 0.
                // A PA2, PA3, PA4 or PA7 seen before any PA1 would index -1, which throws and ends
                // the parse with the KO code.
                short countSelections = -1;
                short countEvents = -1;

                // Set to OK before anything can fail; only the catch block changes it afterwards.
                EvaDtsFileParseRes = EvaDtsFileParseRes_OK;        // OK

                // Opening the reader on FileEvaPath throws for a missing or unreadable file. The
                // exception reaches the catch with LineNumber 0 and an empty strLine.
                System.IO.StreamReader reader = new System.IO.StreamReader(FileEvaPath);
                while ((strLine = reader.ReadLine()) != null)
                {
                    // Lines without "*" are skipped entirely and are not counted. For
                    // "PA1*11*150*COFFEE" the tag is "PA1" and the value is "11*150*COFFEE"; a
                    // line starting with "*" yields an empty tag and falls to the default case.
                    pos = strLine.IndexOf("*");
                    if (pos >= 0)                  // found an element
                    {
                        RecordTag = strLine.Substring(0, (int)pos);
                        // RecordValue is everything after the first "*", so for "ST*" it is "".
                        RecordValue = strLine.Substring(RecordTag.Length + 1, strLine.Length - RecordTag.Length - 1);

                        // Each case consumes RecordValue left to right, so the order of the calls
                        // inside a case fixes which element lands in which field. Swapping two
                        // calls shifts every field after them.
                        switch (RecordTag)
                        {
                            // The DXS elements are read positionally into the five DXS fields; a
                            // sixth or later element is left in RecordValue and discarded.
                            case EVADTS_Tag_ApplicationHeader:
                                GetNextElementValueStr(ref RecordValue, ref DXS_01);
                                GetNextElementValueStr(ref RecordValue, ref DXS_02);
                                GetNextElementValueStr(ref RecordValue, ref DXS_03);
                                GetNextElementValueStr(ref RecordValue, ref DXS_04);
                                GetNextElementValueStr(ref RecordValue, ref DXS_05);
                                break;

                            case EVADTS_Tag_TransactionHeader:
                                break;
                            case "ID1":
                                GetNextElementValueStr(ref RecordValue, ref ID101_MachineSerialNumber);
                                GetNextElementValueStr(ref RecordValue, ref ID102_MachineModelNumber);
                                // The third ID1 element is numeric and goes through ExcValue, so
                                // it becomes 0 if empty, while the string elements around it keep
                                // earlier values.
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                ID103_MachineBuildStandard = (ushort)ExcValue;
                                GetNextElementValueStr(ref RecordValue, ref ID104_MachineLocation);
                                GetNextElementValueStr(ref RecordValue, ref ID105_UserDefined);
                                GetNextElementValueStr(ref RecordValue, ref ID106_MachineAssetNumber);
                                break;

                            case "ID4":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                ID401_DecimalPointPosition = (byte)ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                ID402_NumericCurrencyCode = (ushort)ExcValue;
                                GetNextElementValueStr(ref RecordValue, ref ID403_AlphanumericCurrencyCode);
                                break;

                            // Builds ID501 from the first two elements (date, then time). The
                            // locals start as "", so an empty date element makes ConvertToDate
                            // fall back to 2010-01-01 00:00:00 even when a time is present.
                            case "ID5":
                                string valueTransactionDate = "";
                                string valueTransactionTime = "";
                                GetNextElementValueStr(ref RecordValue, ref valueTransactionDate);
                                GetNextElementValueStr(ref RecordValue, ref valueTransactionTime);
                                ConvertToDate(valueTransactionDate, valueTransactionTime, ref ID501_SystemDateTime);
                                break;

                            // The VA1, VA2 and VA3 cases are the same except for their targets:
                            // four numeric elements each, stored in order.
                            case "VA1":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                VA101_Tot_Vend_F_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                VA102_Tot_Vend_F_Num = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                VA103_Tot_Vend_P_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                VA104_Tot_Vend_P_Num = ExcValue;
                                break;
                            case "VA2":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                VA201_Tot_Test_F_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                VA202_Tot_Test_F_Num = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                VA203_Tot_Test_P_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                VA204_Tot_Test_P_Num = ExcValue;
                                break;
                            case "VA3":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                VA301_Tot_Free_F_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                VA302_Tot_Free_F_Num = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                VA303_Tot_Free_P_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                VA304_Tot_Free_P_Num = ExcValue;
                                break;

                            // Each PA1 opens a new selection slot and fills selection number,
                            // price, name and capacity, with the capacity cast to ushort. Example:
                            // "11*150*COFFEE" fills slot 0 with "11", 150, "COFFEE" and capacity
                            // 0, because the fourth read finds the string used up.
                            case "PA1":
                                countSelections++;
                                GetNextElementValueStr(ref RecordValue, ref PA101_SelNum[countSelections]);
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA102_SelPrice[countSelections] = ExcValue;
                                GetNextElementValueStr(ref RecordValue, ref PA103_SelName[countSelections]);
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA104_SelMaxCapacity[countSelections] = (ushort)ExcValue;
                                break;
                            // PA2, PA3 and PA4 each store four counters into slot countSelections,
                            // the index of the latest PA1.
                            case "PA2":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA201_Sel_Vend_F_Num[countSelections] = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA202_Sel_Vend_F_Val[countSelections] = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA203_Sel_Vend_P_Num[countSelections] = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA204_Sel_Vend_P_Val[countSelections] = ExcValue;
                                break;
                            case "PA3":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA301_Sel_Test_F_Num[countSelections] = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA302_Sel_Test_F_Val[countSelections] = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA303_Sel_Test_P_Num[countSelections] = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA304_Sel_Test_P_Val[countSelections] = ExcValue;
                                break;
                            case "PA4":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA401_Sel_Free_F_Num[countSelections] = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA402_Sel_Free_F_Val[countSelections] = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA403_Sel_Free_P_Num[countSelections] = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA404_Sel_Free_P_Val[countSelections] = ExcValue;
                                break;
                            case "PA7":
                                // The first PA7 element is read into ExcValue only to move past
                                // it. The slot comes from the latest PA1 rather than from this
                                // element, and ExcValue is overwritten by the reads below.
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                string condition = "";
                                byte paytype = 0;
                                GetNextElementValueStr(ref RecordValue, ref condition);
                                // Any condition other than CA, DA, DB or TA, including an empty
                                // element, leaves paytype at 0, so its values are stored with CA.
                                switch (condition)
                                {
                                    case "CA": paytype = 0; break;
                                    case "DA": paytype = 1; break;
                                    case "DB": paytype = 2; break;
                                    case "TA": paytype = 3; break;
                                }

                                uint priceList = 0;
                                // An empty or non-numeric price list element gives 0 here, which
                                // on the first PA7 switches the whole file to zero-index mode.
                                GetNextElementValueInt(ref RecordValue, ref priceList);

                                // Detect PriceList as zero-index or not zero-index 
                                // PriceList can be zero-index because of PA7 appearing in CU_O_x
                                // However, EvaDTS format for PA7 lists the PriceList indices, and those begin from 1!
                                // Thus, PA7 list comes as     PriceList |       PayType                         
                                //                                0      |  CA (Coin Acceptance)
                                //                                0      |  DA (Cashless “type one”)
                                //                                0      |  DB (Cashless “type two”)
                                //                                0      |  TA (Transaction acceptance)
                                if (!isPA7present && priceList == 0)
                                        isPA7priceListZeroIndex = true;

                                // Setting this flag after the check means only the first PA7
                                // record can turn on zero-index mode; later records are never
                                // re-examined.
                                isPA7present = true;

                                // In a one-based file the list is shifted down by one, so price
                                // list 1 goes to index 0 and 4 goes to index 3. A price list of 0
                                // in such a file wraps the uint to 4294967295, which the clamp
                                // below turns into 3.
                                if (!isPA7priceListZeroIndex)
                                    priceList--;

                                // Keeps the index within 0..3. For example, a one-based price list
                                // of 6 becomes 5 and is stored at index 3, and so is a zero-based
                                // 7.
                                if (priceList >= NumMaxPriceList)
                                    priceList = NumMaxPriceList - 1;

                                // The remaining five elements are price applied, then free count,
                                // free value, paid count and paid value, all stored at the same
                                // [slot, price list, pay type] cell.
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA704_Sel_PriceApplied[countSelections, priceList, paytype] = ExcValue;

                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA705_Sel_Vend_F_Num[countSelections, priceList, paytype] = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA706_Sel_Vend_F_Val[countSelections, priceList, paytype] = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA707_Sel_Vend_P_Num[countSelections, priceList, paytype] = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                PA708_Sel_Vend_P_Val[countSelections, priceList, paytype] = ExcValue;
                                break;

                            // Each CA1 string element is trimmed after it is read, so padding
                            // spaces in the serial, model and revision are removed.
                            case "CA1":
                                GetNextElementValueStr(ref RecordValue, ref CA101_CoinMechSerialNumber);
                                CA101_CoinMechSerialNumber = CA101_CoinMechSerialNumber.Trim();
                                GetNextElementValueStr(ref RecordValue, ref CA102_CoinMechModelNumber);
                                CA102_CoinMechModelNumber = CA102_CoinMechModelNumber.Trim();
                                GetNextElementValueStr(ref RecordValue, ref CA103_CoinMechSoftwareRevision);
                                CA103_CoinMechSoftwareRevision = CA103_CoinMechSoftwareRevision.Trim();
                                break;
                            case "CA2":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA201_TotCash_F_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA202_TotCash_F_Num = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA203_TotCash_P_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA204_TotCash_P_Num = ExcValue;
                                break;
                            // CA3 reads ten numeric elements in order; a record that stops early
                            // leaves the rest at 0 before the fallbacks run.
                            case "CA3":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA301_TotCashIn_P = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA302_TotCashIn_ToCashbox_P = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA303_TotCashIn_ToTubes_P = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA304_TotCashIn_Bill_P = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA305_TotCashIn_F = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA306_TotCashIn_ToCashbox_F = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA307_TotCashIn_ToTubes_F = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA308_TotCashIn_Bill_F = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA309_TotCashIn_Bill_P = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                // After the ten reads, CA309 falls back to CA304 and CA310 to
                                // CA308 whenever they came out 0. Example: "100*60*40*20*0*0*0*5"
                                // gives CA304 20 and CA308 5, and both missing elements then take
                                // those values.
                                CA310_TotCashIn_Bill_F = ExcValue;

                                // not present feeding bill values from V1.10
                                //
                                if (CA309_TotCashIn_Bill_P == 0)
                                    CA309_TotCashIn_Bill_P = CA304_TotCashIn_Bill_P;

								// not present because found old session in readout
								if (CA310_TotCashIn_Bill_F == 0)
									CA310_TotCashIn_Bill_F = CA308_TotCashIn_Bill_F;
								break;
                            // Only the first CA15 element is stored.
                            case "CA15":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA1501_TotTubes_Val = ExcValue;
                                break;

                            // DA2 and DB2 each take four numeric elements, and DA4 and DB4 take
                            // two.
                            case "DA2":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                DA201_TotCashless_F_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                DA202_TotCashless_F_Num = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                DA203_TotCashless_P_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                DA204_TotCashless_P_Num = ExcValue;
                                break;
                            case "DA4":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                DA401_TotCashlessCharged_F_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                DA402_TotCashlessCharged_P_Val = ExcValue;
                                break;
                            case "DB2":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                DB201_TotCashless_F_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                DB202_TotCashless_F_Num = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                DB203_TotCashless_P_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                DB204_TotCashless_P_Num = ExcValue;
                                break;
                            case "DB4":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                DB401_TotCashlessCharged_F_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                DB402_TotCashlessCharged_P_Val = ExcValue;
                                break;

                            case "TA2":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                TA201_TotTA_F_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                TA202_TotTA_F_Num = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                TA203_TotTA_P_Val = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                TA204_TotTA_P_Num = ExcValue;
                                break;
                            // CA4 stores its four numeric elements in order.
                            case "CA4":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA401_TotCashOut_P = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA402_TotCashOutMan_P = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA403_TotCashOut_F = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                CA404_TotCashOutMan_F = ExcValue;
                                break;

                            // Each EA1 record takes the next event slot: event ID, date, time, two
                            // durations and user data. The date and time locals start as "", so a
                            // missing date gives 2010-01-01 00:00:00.
                            case "EA1":             // up to NumMaxEvents
                                countEvents++;
                                string valueEvaEvDate = "";
                                string valueEvaEvTime = "";
                                GetNextElementValueStr(ref RecordValue, ref EA101_EventID[countEvents]);
                                GetNextElementValueStr(ref RecordValue, ref valueEvaEvDate);
                                GetNextElementValueStr(ref RecordValue, ref valueEvaEvTime);
                                ConvertToDate(valueEvaEvDate, valueEvaEvTime, ref EA102_EventDateTime[countEvents]);
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                EA104_EventDurationMinute[countEvents] = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                EA105_EventDurationMillisec[countEvents] = ExcValue;
                                GetNextElementValueStr(ref RecordValue, ref EA106_EventUserData[countEvents]);
                                break;

                            // EA3 is read strictly by position as count, date, time, terminal,
                            // date, time, terminal, user data and two numbers. An empty date
                            // element resets that timestamp to the 2010-01-01 fallback.
                            case "EA3":
                                string valueHisThisDate = "";
                                string valueHisThisTime = "";
                                string valueHisPrevDate = "";
                                string valueHisPrevTime = "";

                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                EA301_NumReadoutWithReset = ExcValue;

                                GetNextElementValueStr(ref RecordValue, ref valueHisThisDate);
                                GetNextElementValueStr(ref RecordValue, ref valueHisThisTime);
                                ConvertToDate(valueHisThisDate, valueHisThisTime, ref EA302_ThisReadoutDateTime);
                                GetNextElementValueStr(ref RecordValue, ref EA304_ThisReadoutTerminalID);

                                GetNextElementValueStr(ref RecordValue, ref valueHisPrevDate);
                                GetNextElementValueStr(ref RecordValue, ref valueHisPrevTime);
                                ConvertToDate(valueHisPrevDate, valueHisPrevTime, ref EA305_PrevReadoutDateDateTime);
                                GetNextElementValueStr(ref RecordValue, ref EA307_PrevReadoutTerminalID);
                                GetNextElementValueStr(ref RecordValue, ref EA308_UserDefinedData);
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                EA309 = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                EA310 = ExcValue;
                                break;

                            // EA4 takes its date and time, then the terminal ID; an empty terminal
                            // element keeps the previous value.
                            case "EA4":
                                string valueCfgDatVmcinit = "";
                                string valueCfgTimVmcinit = "";
                                GetNextElementValueStr(ref RecordValue, ref valueCfgDatVmcinit);
                                GetNextElementValueStr(ref RecordValue, ref valueCfgTimVmcinit);
                                ConvertToDate(valueCfgDatVmcinit, valueCfgTimVmcinit, ref EA401_VMCinitDateTime);
                                GetNextElementValueStr(ref RecordValue, ref EA403_VMCinitTerminalID);
                                break;

                            // EA7 stores two numeric counters in order.
                            case "EA7":
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                EA701_NumPowerOutage_P = ExcValue;
                                GetNextElementValueInt(ref RecordValue, ref ExcValue);
                                EA702_NumPowerOutage_F = ExcValue;
                                break;

                            // The first element is read as four hex digits. Example: "A1B2" gives
                            // 0xA1 × 256 + 0xB2 = 41216 + 178 = 41394. An empty or missing element
                            // keeps "0000" and gives 0. A shorter element makes Substring throw,
                            // and non-hex characters make short.Parse throw; either way the parse
                            // ends with KO.
                            case EVADTS_Tag_RecordIntegrityCheck:

                                string ss = "0000";
                                GetNextElementValueStr(ref RecordValue, ref ss);

                                // Each two-digit hex pair is at most FF = 255, so short.Parse
                                // cannot overflow and the high byte times 256 fits in a ushort.
                                G85 = (ushort)(256 * short.Parse(ss.Substring(0, 2), NumberStyles.HexNumber));
                                G85 += (ushort)short.Parse(ss.Substring(2, 2), NumberStyles.HexNumber);
                                break;

                            // SE and DXE are recognised but carry nothing that is stored.
                            case EVADTS_Tag_TransactionTrailer:
                                break;

                            case EVADTS_Tag_ApplicationTrailer:
                                break;

                            // Tags not listed above, such as DA1 or PA5, are skipped without error
                            // and their elements are never read.
                            default:
                                break;
                        }
                        // Counted only for lines that contain "*", after their case has run
                        // without throwing.
                        LineNumber++;
                    }     // if end
                }


                // Turns the last used index into a count; with no PA1 record, countSelections
                // stays -1 and NumSelections becomes 0.
                NumSelections = (short)(countSelections + 1);
                NumEvents = (short)(countEvents + 1);

                reader.Close();
            }
            catch (Exception ex)
            {
                // Any exception from opening, reading, array indexing, hex parsing or DateTime
                // construction lands here. Fields keep whatever was filled before the failure, and
                // NumSelections and NumEvents remain 0.
                EvaDtsFileParseRes = EvaDtsFileParseRes_KO;

                // Shows the exception text, the path, the starred-line count and the raw line in a
                // modal dialog, so creating this class on a bad file blocks until the user
                // dismisses it.
                MessageBox.Show(ex.Message + "\nPath: " + FileEvaPath + " line n.: " + LineNumber.ToString() + " " + strLine);
            }
        }


        /// <summary>
        /// Takes the next element from the front of lineS_partial and shortens it in place. It
        /// returns 0 when it takes a value, 1 for an empty element and 2 when nothing is left; on 1
        /// and 2 valueS is not touched. The constructor ignores this code, while
        /// GetNextElementValueInt uses it to store 0.
        /// </summary>
        private byte GetNextElementValueStr(ref string lineS_partial, ref string valueS)
        {
            int posElem;

            // A leading "*" means the element is empty. Example: "ABC*12**X" yields "ABC", then
            // "12", then an empty element (returning 1 and leaving "X"), then "X", after which the
            // string is "".
            if (lineS_partial.StartsWith("*"))    // if something like *TA2*47*1*329**0**0** (Sales which swaldn't record a selection number or price)
            {
                lineS_partial = lineS_partial.Substring(1, lineS_partial.Length - 1);
                return 1;   // special case
            }
            // Reached once a record has fewer elements than its case reads. Every further call
            // returns 2 and leaves valueS unchanged.
            if (lineS_partial.Length == 0)
            {
                return 2;
            }

            // With no further "*", the final element runs to the end of the string.
            posElem = lineS_partial.IndexOf("*");
            if (posElem < 0)
            {
                posElem = lineS_partial.Length;
            }

            valueS = lineS_partial.Substring(0, posElem);
            // After the last element the remainder is "", so the next call returns 2. A trailing
            // "*" as in "12*" also leaves "" through the else branch, since Substring(3, 0) is
            // empty.
            if (posElem == lineS_partial.Length)
            {
                lineS_partial = "";
            }
            else
            {
                lineS_partial = lineS_partial.Substring(posElem + 1, lineS_partial.Length - posElem - 1);
            }
            return 0;
        }

        /// <summary>
        /// Reads the next element and converts it with Convert.ToUInt32, storing 0 for empty or
        /// missing elements and passing on code 1 or 2. A value that fails conversion, such as
        /// "12.5", "-5" or one above 4294967295, also stores 0 but returns 0. Callers therefore
        /// cannot tell a failed conversion from a real zero.
        /// </summary>
        private byte GetNextElementValueInt(ref string lineS_partial, ref uint valueInt)
        {
            string strRtn = "";

            byte result = GetNextElementValueStr(ref lineS_partial, ref strRtn);
            if (result != 0)
            {
                valueInt = 0;
                return result;
            }

            try
            {
                valueInt = Convert.ToUInt32(strRtn);
            }
            catch
            {
                valueInt = 0;
            }

            return 0;
        }

        /// <summary>
        /// Works like the two-argument form, except that an element that fails conversion stores
        /// the caller's value instead of 0; empty or missing elements still store 0.
        /// </summary>
        private byte GetNextElementValueInt(ref string lineS_partial, ref uint valueInt, uint value)
        {
            string strRtn = "";

            byte result = GetNextElementValueStr(ref lineS_partial, ref strRtn);
            if (result != 0)
            {
                valueInt = 0;
                return result;
            }

            try
            {
                valueInt = Convert.ToUInt32(strRtn);
            }
            catch
            {
                valueInt = value;
            }

            return 0;
        }

        /// <summary>
        /// Builds a DateTime from a YYMMDD or YYYYMMDD date and an HHMM or HHMMSS time. Each part
        /// starts at 2010-01-01 00:00:00 and keeps that value unless it is parsed before an
        /// exception occurs. The return value is always 0.
        /// </summary>
        private byte ConvertToDate(string strDate, string strTime, ref DateTime myDate)
        {
            int aa = 2010;      ///   YEAR
            int mm = 1;         //     MONTH
            int gg = 1;         //    DAY
            int hh = 0;         ///   HOUR
            int mi = 0;         ///   MINUTE
            int ss = 0;         ///   SECOND


            try
            {
                // Six or fewer characters are read as YYMMDD with 2000 added, so "230515" and
                // "20230515" both give 2023-05-15. A shorter date throws partway through and keeps
                // the parts parsed before the failure, so "2305" gives 2023-05-01. An empty date
                // keeps all of 2010-01-01.
                if (strDate.Length <= 6)    // version 2.00 number has only two digits when year 2000
                {                           // version 2.28 number has four digits
                    aa = 2000 + Convert.ToInt16(strDate.Substring(0, 2));
                    mm = Convert.ToInt16(strDate.Substring(2, 2));
                    gg = Convert.ToInt16(strDate.Substring(4, 2));
                }
                else
                {
                    aa = Convert.ToInt16(strDate.Substring(0, 4));
                    mm = Convert.ToInt16(strDate.Substring(4, 2));
                    gg = Convert.ToInt16(strDate.Substring(6, 2));
                }

                // Day and month are checked only against 1..31 and 1..12, not against each other.
                // "230231" therefore keeps day 31 for February, and the DateTime constructor below
                // then throws.
                if (gg < 1 || gg > 31)
                {
                    gg = 1;
                }

                if (mm < 1 || mm > 12)
                {
                    mm = 1;
                }

                // "1430" gives 14:30:00 and "143005" gives 14:30:05. An empty or one-character
                // time throws at the first Substring, and the empty catch leaves the time at
                // 00:00:00.
                hh = Convert.ToInt16(strTime.Substring(0, 2));
                mi = Convert.ToInt16(strTime.Substring(2, 2));
                if (strTime.Length > 4) ss = Convert.ToInt16(strTime.Substring(4, 2));
            }
            catch
            {
            }

            // Runs outside the try, so a value outside DateTime's ranges, such as hour 24, minute
            // 60 or 31 February, throws to the caller. In the constructor that ends the parse with
            // the KO code.
            myDate = new DateTime(aa, mm, gg, hh, mi, ss);

            return 0;

        }
    }
}
