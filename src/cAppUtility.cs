/*
 * Declares the enums and byte constants shared across the program. They cover message ids for
 * audit, descaling, LAVSAN, off, programming, user and state texts. They also cover language
 * codes, form ids, form return codes, controller states, and selection, payment, device and
 * machine types. Several members take their values from VMCstatus constants, so those constants
 * fix their numbers. Where values are implicit they count in declaration order, so inserting or
 * moving a member renumbers every member after it.
 */
using System.Windows.Forms;

namespace galneTra
{
    /// <summary>
    /// Each group starts on a multiple of ten and its sub-entries follow at +1, +2 and, for CA3, up
    /// to +4. For example, TAGINDEX_CA3 is 60 and TAGINDEX_CA3_308_304 is 64. A new sub-entry needs
    /// a free slot inside its group's block.
    /// </summary>
    public enum eMsgAudit
    {
        TAGINDEX_VA1 = 10,
        TAGINDEX_VA1_102_101 = 11,
        TAGINDEX_VA1_104_103 = 12,
        TAGINDEX_VA2 = 30,
        TAGINDEX_VA2_202_201 = 31,
        TAGINDEX_VA2_204_203 = 32,
        TAGINDEX_VA3 = 40,
        TAGINDEX_VA3_302_301 = 41,
        TAGINDEX_VA3_304_303 = 42,
        TAGINDEX_CA2 = 50,
        TAGINDEX_CA2_202_201 = 51,
        TAGINDEX_CA2_204_203 = 52,
        TAGINDEX_CA3 = 60,
        TAGINDEX_CA3_305_301 = 61,
        TAGINDEX_CA3_306_302 = 62,
        TAGINDEX_CA3_307_303 = 63,
        TAGINDEX_CA3_308_304 = 64,
        TAGINDEX_CA4 = 70,
        TAGINDEX_CA4_403_401 = 71,
        TAGINDEX_CA4_404_402 = 72,
        TAGINDEX_DA2 = 80,
        TAGINDEX_DA2_202_201 = 81,
        TAGINDEX_DA2_204_203 = 82,
        TAGINDEX_DA4 = 90,
        TAGINDEX_DA4_401_402 = 91,
        TAGINDEX_DB2 = 100,
        TAGINDEX_DB2_202_201 = 101,
        TAGINDEX_DB2_204_203 = 102,
        TAGINDEX_DB4 = 110,
        TAGINDEX_DB4_401_402 = 111,
        TAGINDEX_TA2 = 120,
        TAGINDEX_TA2_202_201 = 121,
        TAGINDEX_TA2_204_203 = 122,
        TAGINDEX_PA3 = 130,
        TAGINDEX_PA3_301_302 = 131,
        TAGINDEX_PA3_303_304 = 132,
        TAGINDEX_PA4 = 140,
        TAGINDEX_PA4_401_402 = 141,
        TAGINDEX_PA4_403_404 = 142,
        TAGINDEX_PA7 = 150,
        TAGINDEX_PA7_705_706 = 151,
        TAGINDEX_PA7_707_708 = 152,
    }

    /// <summary>
    /// Five ids, each equal to the number in its name.
    /// </summary>
    public enum eMsgExt
    {
        m01 = 1,
        m02 = 2,
        m03 = 3,
        m04 = 4,
        m05 = 5
    }

    /// <summary>
    /// Button texts numbered 0 to 4. The leading zeros are plain decimal, because C# has no octal
    /// literals.
    /// </summary>
    public enum eMsgDescalingBtn
    {
        DESCALING_BUTTON_PRESS = 00,
        DESCALING_BUTTON_DONE = 01,
        DESCALING_BUTTON_CONTINUE = 02,
        DESCALING_BUTTON_FINISH = 03,
        DESCALING_BUTTON_REPEAT = 04
    }

    /// <summary>
    /// The three fixed texts take 0 to 2, so step text DESCALINGnnn has the value nnn + 2. For
    /// example, DESCALING010 is 12, and the last, DESCALING023, is 25.
    /// </summary>
    public enum eMsgDescaling
    {
        DESCALING_TITLE = 00,
        DESCALING_PLEASEWAIT = 01,
        DESCALING_TIME_REMAIN = 02,

        DESCALING001 = 03,
        DESCALING002 = 04,
        DESCALING003 = 05,
        DESCALING004 = 06,
        DESCALING005 = 07,
        DESCALING006 = 08,
        DESCALING007 = 09,
        DESCALING008 = 10,
        DESCALING009 = 11,
        DESCALING010 = 12,
        DESCALING011 = 13,
        DESCALING012 = 14,
        DESCALING013 = 15,
        DESCALING014 = 16,
        DESCALING015 = 17,
        DESCALING016 = 18,
        DESCALING017 = 19,
        DESCALING018 = 20,
        DESCALING019 = 21,
        DESCALING020 = 22,
        DESCALING021 = 23,
        DESCALING022 = 24,
        DESCALING023 = 25
    }

    /// <summary>
    /// Step texts hold 1 to 8. OK and error sit apart at 100 and 110, so counting up by one from
    /// LAVSAN008 reaches no defined member.
    /// </summary>
    public enum eMsgLAVSAN
    {
        LAVSAN001 = 1,
        LAVSAN002 = 2,
        LAVSAN003 = 3,
        LAVSAN004 = 4,
        LAVSAN005 = 5,
        LAVSAN006 = 6,
        LAVSAN007 = 7,
        LAVSAN008 = 8,
        LAVSANOK = 100,
        LAVSANERR = 110
    }

    /// <summary>
    /// Values run without gaps from 1 to 46 in declaration order and do not follow the numbers in
    /// the names. For example, OFF14A is 25 and OFF53 is 46. Inserting a member means renumbering
    /// every member after it.
    /// </summary>
    public enum eMsgOFF
    {
        OFF1 = 1,
        OFF1A = 2,
        OFF1B = 3,
        OFF2 = 4,
        OFF2E = 5,
        OFF2M = 6,
        OFF3 = 7,
        OFF4 = 8,
        OFF5 = 9,
        OFF5A = 10,
        OFF5B = 11,
        OFF6A = 12,
        OFF6B = 13,
        OFF6C = 14,
        OFF6D = 15,
        OFF7 = 16,
        OFF8 = 17,
        OFF8A = 18,
        OFF8B = 19,
        OFF9 = 20,
        OFF9A = 21,
        OFF9B = 22,
        OFF9C = 23,
        OFF10 = 24,
        OFF14A = 25,
        OFF14B = 26,
        OFF15 = 27,
        OFF15A = 28,
        OFF15B = 29,
        OFF16 = 30,
        OFF17A = 31,
        OFF17B = 32,
        OFF24A = 33,
        OFF24B = 34,
        OFF25A = 35,
        OFF25B = 36,
        OFF25C = 37,
        OFF31 = 38,
        OFF32 = 39,
        OFF33 = 40,
        OFF34 = 41,
        OFF35 = 42,
        OFF50 = 43,
        OFF51 = 44,
        OFF52 = 45,
        OFF53 = 46
    }

    /// <summary>
    /// Language indices 0 to 14. English is 0, so default(eLangCode) is English.
    /// </summary>
    public enum eLangCode
    {
        English = 0,
        German = 1, 
        Italian = 2, 
        French = 3,
        Spanish = 4, 
        Czech = 5,
        Slovenian = 6,
        Hungarian = 7,
        Romanian = 8,
        Polish = 9,
        Russian = 10, 
        Slovak = 11,
        Serbian = 12,
        Dutch = 13,
        Croatian = 14
    }

    /// <summary>
    /// NONE is 0, so a default eFormRetCode asks for no forced action.
    /// </summary>
    public enum eFormRetCode
    {
        NONE = 0,
        FORCE_QUIT = 1,
        FORCE_SHOW_FORM_BOOT = 2,
        FORCE_SHOW_FORM_PROG = 3,
        FORCE_RESTART = 4,
        FORCE_SHOW_DESCALING = 5,
        FORCE_SHOW_DESCALING_FROM_PROG = 6,
        FORCE_SHOW_PIN = 7
    }

    /// <summary>
    /// none is 0, the default; load_translations is the highest value, 8.
    /// </summary>
    public enum eFormID
    {
        none = 0,
        user = 1,
        prog = 2,
        boot = 3,
        pinCode = 4,
        start = 5,
        main = 6,
        descaling = 7,
        load_translations = 8
    }

    /// <summary>
    /// Speeds 0 to 2 from slow to fast. eValveSpeed uses the same numbers, so casting between the
    /// two keeps the speed name.
    /// </summary>
    public enum eMixerSpeed
    {
        slow = 0,
        normal = 1,
        fast = 2
    }


    /// <summary>
    /// Programming texts, keyed by name in the translation files. DecounterLimitText01..20 and
    /// EnergySavingMonday..Sunday must stay consecutive: the code walks them by adding to the first.
    /// </summary>
    public enum eMsgProg
    {
        /// <summary>
        /// Values are implicit, counted from 0 here, so inserting a member shifts every later
        /// value. As offsets, DecounterLimitText01 + 4 is DecounterLimitText05 and
        /// EnergySavingMonday + 6 is EnergySavingSunday. EnergySavingMonday + 7 lands on
        /// EnergySavingOffHour rather than on an undefined value.
        /// </summary>
        AdvancedOptionsTitle,
        ArmDelay,
        ArmDelay_Desc,
        BanknoteAcceptance,
        BanknoteAcceptance_Desc,
        BingoCounter,
        BingoCounter_Desc,
        BingoMode,
        BingoMode_Desc,
        Calibration_Failed,
        Calibration_In_Progress,
        Calibration_Integrated_Result,
        ConvFactor_Prod_Desc,
        ConvFactor_Prod_Desc_2,
        ConvFactor_Prod_Title,
        ConvFactor_ValveH_Desc,
        ConvFactor_ValveH_Title,
        DA_ResetFullFinished,
        DA_ResetPartial,
        DA_ResetPartial_Desc,
        DA_ResetPartialFinished,
        DA_Title,
        DateTimeDay,
        DateTimeDay_Desc,
        DateTimeError1,
        DateTimeError2,
        DateTimeFinished,
        DateTimeHour,
        DateTimeHour_Desc,
        DateTimeMinute,
        DateTimeMinute_Desc,
        DateTimeMonth,
        DateTimeMonth_Desc,
        DateTimeSave,
        DateTimeSave_Desc,
        DateTimeSecond,
        DateTimeSecond_Desc,
        DateTimeTitle,
        DateTimeYear,
        DateTimeYear_Desc,
        DaylightSavingON,
        DaylightSavingON_Desc,
        DB1_CalibrationTime,
        DB1_CalibrationTime_Desc,
        DecounterFinished,
        DecounterLimit,
        DecounterLimit_Desc,
        DecounterLimitText01,
        DecounterLimitText02,
        DecounterLimitText03,
        DecounterLimitText04,
        DecounterLimitText05,
        DecounterLimitText06,
        DecounterLimitText07,
        DecounterLimitText08,
        DecounterLimitText09,
        DecounterLimitText10,
        DecounterLimitText11,
        DecounterLimitText12,
        DecounterLimitText13,
        DecounterLimitText14,
        DecounterLimitText15,
        DecounterLimitText16,
        DecounterLimitText17,
        DecounterLimitText18,
        DecounterLimitText19,
        DecounterLimitText20,
        DecounterReset,
        DecounterReset_Desc,
        DecounterTitle,
        DecounterValue,
        DecounterValue_Desc,
        DefaultSugarLevel,
        DefaultSugarLevel_Desc,
        Descaling,
        Descaling_desc,
        DeviceNameBagInBoxShort,
        DeviceNameProduct,
        DeviceNameValveHot,
        DeviceTest_Desc,
        DeviceTestCupCover,
        DeviceTestCupCoverNotReady,
        DeviceTestDevicesTitle,
        DeviceTestFinished,
        DeviceTestInitializing,
        DeviceTestInProgress,
        DeviceTestPalette,
        DeviceTestPalette_Desc,
        DeviceTestTeaBagNotReady,
        DeviceTestTitle,
        DeviceTestVmcNotReady,
        Eject,
        EnergySavingMonday,
        EnergySavingTuesday,
        EnergySavingWednesday,
        EnergySavingThursday,
        EnergySavingFriday,
        EnergySavingSaturday,
        EnergySavingSunday,
        EnergySavingOffHour,
        EnergySavingOffMinute,
        EnergySavingOnHour,
        EnergySavingOnMinute,
        EnergySavingTempE_Standby,
        EnergySavingTempE_Standby_Desc,
        EnergySavingTempH_Standby,
        EnergySavingTempH_Standby_Desc,
        EnergySavingTitle,
        ErrorsLogExplanation,
        ErrorsLogReset,
        ErrorsLogReset_Desc,
        ErrorsLogResetFinished,
        ErrorsLogTitle,
        EspressoGrinderType,
        EspressoGrinderType_Desc,
        FanTime,
        FanTime_Desc,
        FlagReleaseCupCover,
        FlagReleaseCupCover_Desc,
        FreevendHoursActionDisabled,
        FreevendHoursActionEnabled,
        FreevendHoursActive,
        FreevendHoursNotActive,
        FreevendKeyHW,
        FreevendKeyHW_Desc,
        FreeVendSel,
        FreeVendSel_Desc,
        FreeVendSelFinished,
        FreeVendSelInit,
        FreeVendSelInProgress,
        FreeVendSelWithoutAcc,
        FreeVendStartEvent,
        FreeVendStartEvent_Desc,
        FreeVendTitle,
        GeneralOptionsTitle,
        GrinderCalibration,
        GrinderCalibration_Desc,
        GrinderCalibrationResult,
        GroupWashing,
        GuiOption_A,
        GuiOption_A_Desc,
        HappyHourOffHour,
        HappyHourOffMinute,
        HappyHourOnHour,
        HappyHourOnMinute,
        HappyHourTitle,
        ID_Desc,
        InstallationFlag,
        InstallationFlag_Desc,
        Language,
        Language_Desc,
        MassSetCupDiscount,
        MassSetCupDiscount_Desc,
        MassSetPrice,
        MassSetPrice_Desc,
        /// <summary>
        /// None is a text id with its own nonzero value. The member holding 0 is
        /// AdvancedOptionsTitle.
        /// </summary>
        None,
        NotUsed,
        NumCifreDecimali,
        NumCifreDecimali_Desc,
        NumProd,
        NumProd_Desc,
        NumSel,
        NumSel_Desc,
        OpInCorso,
        PaymentCurrencySymbol,
        PaymentCurrencySymbol_Default,
        PaymentEvaDtsAddress,
        PaymentEvaDtsAddress_Desc,
        PaymentEvaDtsPort,
        PaymentEvaDtsPort_Desc,
        PaymentEvaDtsTitle,
        PaymentMDBAcceptedNoKey,
        PaymentMDBAcceptedNoKey_Desc,
        PaymentMDBAcceptedWithKey,
        PaymentMDBAcceptedWithKey_Desc,
        PaymentMDBChangeDisabled,
        PaymentMDBChangeDisabled_Desc,
        PaymentMDBCoinEject,
        PaymentMDBCoinEject_Desc,
        PaymentMDBCoinEnableTableTitle,
        PaymentMDBMaxChange,
        PaymentMDBMaxChange_Desc,
        PaymentMDBMaxCredit,
        PaymentMDBMaxCredit_Desc,
        PaymentMDBOffsetSel,
        PaymentMDBOffsetSel_Desc,
        PaymentMDBOffsetSelSnack,
        PaymentMDBOffsetSelSnack_Desc,
        PaymentMDBTitle,
        PaymentMDBTokenValue,
        PaymentMDBTokenValue_Desc,
        PaymentMDBVendingType,
        PaymentMDBVendingType_Desc,
        PaymentParallelCoin,
        PaymentParallelCoin_Desc,
        PaymentParallelTitle,
        PaymentSystemTitle,
        PaymentType,
        /// <summary>
        /// PaymentType_0 through PaymentType_9 are consecutive, so PaymentType_0ParallelSingle + n
        /// is the text named for payment type n, for n from 0 to 9.
        /// </summary>
        PaymentType_0ParallelSingle,
        PaymentType_1ParallelMultiple,
        PaymentType_2ExecutiveNormal,
        PaymentType_3ExecutivePriceHolding,
        PaymentType_4MDB,
        PaymentType_5ParallelCalvivelSingle,
        PaymentType_6ParallelCalvivelMultiple,
        PaymentType_7CalvivelCardParallel,
        PaymentType_8CalvivelCardParallelCalvivel,
        PaymentType_9MDBLevel2,
        PaymentType_Desc,
        PinCodeEnter,
        PinCodeOK,
        PinCodePleaseEnterPinCode,
        PinCodeWrong,
        PinCodeWrongRestart,
        PipeMovementTest,
        PipeMovementTest_Desc,
        PreinfusionTime,
        PreinfusionTime_Desc,
        PriceList,
        /// <summary>
        /// The five price list titles are consecutive, so PriceList1_Title + 4 is PriceList5_Title.
        /// </summary>
        PriceList1_Title,
        PriceList2_Title,
        PriceList3_Title,
        PriceList4_Title,
        PriceList5_Title,
        PricesTitle,
        Programming,
        ProgrammingMainTitle,
        QuickMenu_EnterFull,
        QuickMenu_Title,
        QuickMenu_WashingMixer,
        Rebooting,
        Reset,
        Rfid_Jug_Repeat_Nr,
        Rfid_Jug_Repeat_Nr_Desc,
        SavingSettings,
        SelCupDiscount,
        SelCupDiscount_Desc,
        SelCupDiscountTitle,
        SelFlagCupSize,
        /// <summary>
        /// The five cup size texts are consecutive: SelFlagCupSize_0Cup1 + 3 is
        /// SelFlagCupSize_3Cup1OrCup2.
        /// </summary>
        SelFlagCupSize_0Cup1,
        SelFlagCupSize_1Cup2,
        SelFlagCupSize_2NoCup,
        SelFlagCupSize_3Cup1OrCup2,
        SelFlagCupSize_4Cup2OrCup1,
        SelFlagSpade,
        SelFlagSpade_Desc,
        SelFlagSpadeAfter,
        SelFlagSpadeAfter_Desc,
        SelIgnAdd,
        SelIgnAdd_Desc,
        SelIgnDecompressionePastiglia,
        SelIgnDelayTime,
        SelIgnDelayTime_Desc,
        SelIgnDeviceID_Desc,
        SelIgnDurationTime,
        SelIgnDurationTime_Desc,
        SelIgnParam1,
        SelIgnParam1_Desc,
        SelIgnParam2,
        SelIgnParam2_Desc,
        SelIgnParamNotUsed,
        SelIgnParamNotUsed_Desc,
        SelIgnRemove,
        SelIgnRemove_Desc,
        SelIgnSpeed,
        SelIgnSpeed_Desc,
        SelIgnTemperature,
        SelIgnTemperature_Desc,
        SelIgnTempoDiMacina,
        SelIgnTitle,
        SelIgnTopStop,
        SelIgnTopStop_Desc,
        SelNameTitle,
        SelNumAcc,
        SelNumAcc_Desc,
        SelPrice,
        SelPrice_Desc,
        SelPriceTitle,
        SelTitle,
        SelType,
        /// <summary>
        /// Consecutive, so SelType_0Active + 2 is SelType_2Preselection. Its offset 2 equals
        /// eVMCSelectionType.presel.
        /// </summary>
        SelType_0Active,
        SelType_1NotActive,
        SelType_2Preselection,
        SelType_Desc,
        SelWarmupEspressoDuration,
        SelWarmupEspressoDuration_Desc,
        SelWarmupEspressoInterval,
        SelWarmupEspressoInterval_Desc,
        SelWarmupEvHotDuration,
        SelWarmupEvHotDuration_Desc,
        SelWarmupEvHotInterval,
        SelWarmupEvHotInterval_Desc,
        SelWarmupEvHotTest,
        SelWarmupEvHotTest_Desc,
        SensorCupDisableFallCheck,
        SensorCupDisableFallCheck_Desc,
        SensorCupTh,
        SensorCupTh_Desc,
        SensorPersonTh,
        SensorPersonTh_Desc,
        Start,
        TabletDissolvingTime,
        TabletDissolvingTime_Desc,
        TempAirbreak,
        TempAirbreak_Desc,
        TempCoffeeRoom,
        TempCoffeeRoom_Desc,
        TempCold,
        TempCold_Desc,
        TempEspresso,
        TempEspresso_Desc,
        TempSoluble,
        TempSoluble_Desc,
        Test,
        TimetablesTitle,
        ValveAtFastSpeed,
        ValveAtNormalSpeed,
        ValveAtSlowSpeed,
        VariflexGroupDiameter,
        VariflexGroupDiameter_Desc,
        VariousCalibEspressoPump,
        VariousCalibEspressoPump_Desc,
        VariousCalibProduct,
        VariousCalibProduct_Desc,
        VariousCalibProductTitle,
        VariousCalibValveCold,
        VariousCalibValveCold_Desc,
        VariousCalibValveColdTitle,
        VariousCalibValveHot,
        VariousCalibValveHot_Desc,
        VariousCalibValveHotTitle,
        VariousDisplayDebug,
        VariousDisplayDebug_Desc,
        VariousFirmwareVersions,
        VariousTitle,
        Washing_1_Hour,
        Washing_1_Minute,
        Washing_2_Hour,
        Washing_2_Minute,
        WashingFinished,
        WashingInProgress,
        WashingTitle,
        XtraProgEnter,
        XtraProgExit
    }

    /// <summary>
    /// User texts U1..U16 are the values 1 to 16.
    /// </summary>
    public enum eMsgUsr
    {
        /// <summary>
        /// Values 1 to 12 are defined. They do not line up with eVMCSelectionAvailError: UseYourCup
        /// is 10 here and 1 there, so casting one enum to the other picks a different text.
        /// </summary>
        Selection = 1,
        MyCupOptionActivated = 2,
        SelNotAvailable_RemoveCup = 3,
        SelNotAvailable_VendingMachineNotReady = 4,
        SelNotAvailable_MissingEspressoCoffee = 5,
        SelNotAvailable_EspressoGroupFailure = 6,
        SelNotAvailable_NoSmallCup = 7,
        SelNotAvailable_NoBigCup = 8,
        SelNotAvailable_NoColdDrinks = 9,
        SelNotAvailable_UseYourCup = 10,
        SelNotAvailable_DecountersLimit = 11,
        SelNotAvailable_PlaceJug = 12
    }

    /// <summary>
    /// State texts, one for each eVMCState that GetVMCStatusMessage shows.
    /// </summary>
    public enum eMsgSta
    {
        /// <summary>
        /// ComErr fixes 1 and the rest count up from it. Through CheckPaymentsInProgress (20) each
        /// value equals the eVMCState value in the same position, with Off on 6 where eVMCState has
        /// Errore. After that they diverge: WaitReboot is 21 here and 22 there, and
        /// SelWarmupInProgress is 22 here and 25 there.
        /// </summary>
        ComErr = 1,
        Ready,
        PrepDrinkStatus,
        Prog,
        InitialCheck,
        Off,
        WashManualMixer,
        WashManualGruppo,
        WashAuto,
        RefillWater,
        WaitTemperature,
        LoadCPUFirmware,
        FirstInstall,
        Uninstall,
        FirstInstallOK,
        UninstallOK,
        EnergySaving,
        LavaggioSanitario,
        DataAuditInProgress,
        CheckPaymentsInProgress,
        WaitReboot,
        SelWarmupInProgress
    }

    /// <summary>
    /// The controller board's state byte (R reply byte 2); unknown is 0.
    /// </summary>
    public enum eVMCState
    {
        /// <summary>
        /// Values are explicit, so the order of members does not matter. For example, a state byte
        /// of 21 reads as DescalingInProgress. A byte above 25 still casts, but to an unnamed
        /// value.
        /// </summary>
        unknown = 0,
        ComError = 1,
        Disponibile = 2,
        PreparazioneBevanda = 3,
        Programmazione = 4,
        InitialCheck = 5,
        Errore = 6,
        LavaggioManualeMixer = 7,
        LavaggioManualeGruppo = 8,
        LavaggioAuto = 9,
        RicaricaAcqua = 10,
        AttesaTemperatura = 11,
        LoadCPUFirmware = 12,
        FirstInstall = 13,
        Uninstall = 14,
        FirstInstallOK = 15,
        UninstallOK = 16,
        EnergySaving = 17,
        LavaggioSanitario = 18,
        DataAuditInProgress = 19,
        CheckPaymentsInProgress = 20,
        DescalingInProgress = 21,
        WaitReboot = 22,
        SelectionAlmostFinished = 23,
        StartUp = 24,
        SelWarmupInProgress = 25
    }

    /// <summary>
    /// Hot valve speeds, ordered as eMixerSpeed; raw speeds 8/11/15.
    /// </summary>
    public enum eValveSpeed
    {
        /// <summary>
        /// default(eValveSpeed) is slow.
        /// </summary>
        slow = 0,
        normal = 1,
        fast = 2
    }

    /// <summary>
    /// Why a selection can't be served; None means it can.
    /// </summary>
    public enum eVMCSelectionAvailError
    {
        /// <summary>
        /// None is 0 and the rest count up in order, ending with unknown at 19. Adding a reason
        /// before unknown moves unknown's value.
        /// </summary>
        None = 0,
        UseYourCup,
        VMCNotReady,
        MissingEspressoCoffee12,
        MissingEspressoCoffee1,
        MissingEspressoCoffee2,
        EspressoGroupFailure,
        NoSmallCup,
        NoBigCup,
        TeaBagNotReady,
        RemoveCup,
        NoColdDrinks,
        FBTgroupNotAvail,
        BB1Empty,
        BB2Empty,
        DecountersLimit,
        PlaceJug,
        SelectionNotAvailable,
        SnackNotReady,
        unknown
    }

    /// <summary>
    /// How a sale was paid, from the credit type bits; stored in the audit events.
    /// </summary>
    public enum eVMCPaymentType
    {
        /// <summary>
        /// Explicit values 0 to 5; default(eVMCPaymentType) is None.
        /// </summary>
        None = 0,
        Coin = 1,
        BillReader = 2,
        Cashless1 = 3,
        RFID = 4,
        Token = 5
    }

    /// <summary>
    /// Unit of an ignition's parameter.
    /// </summary>
    public enum eUnitaMisuraAccensione
    {
        /// <summary>
        /// nessuna is 0 and the others count 1 to 4 in declaration order.
        /// </summary>
        nessuna = 0,
        secondi,
        grammi,
        millilitri,
        cc
    }

    /// <summary>
    /// Which parameter of an ignition.
    /// </summary>
    public enum eParametroAccensione
    {
        /// <summary>
        /// duration is 0, so a default eParametroAccensione picks duration; param1 is 1.
        /// </summary>
        duration = 0,
        param1
    }

    public enum eVMCDeviceType
    {
        /// <summary>
        /// unknown is 0, the default. The device kinds count up from 1, ending with mixerHot at 5.
        /// </summary>
        unknown = 0,
        espresso,
        solubile,
        EVHot,
        EVCold,
        mixerHot
    }

    /// <summary>
    /// Preselection type, stored in the .da2 as "PT"; none is an empty slot.
    /// </summary>
    public enum ePreselType
    {
        /// <summary>
        /// The explicit numbers are what the .da2 holds, so each member must keep its value even if
        /// members are reordered.
        /// </summary>
        none = 0,
        NO_SUGAR = 1,
        ESPRESSO_JUG = 2,
        REPLACE_PROD = 3,
        NO_CUP = 4,
        CUP_COVER = 5,
        INC_SUGAR_BUTTON = 6
    }

    /// <summary>
    /// Selection type, stored in the .da2 as "ST", with the values of the SelType combo; bev and
    /// normal are a regular drink, as active. post_sale is VMCstatus.SelectionTypeTestVend.
    /// </summary>
    public enum eVMCSelectionType
    {
        /// <summary>
        /// bev and normal share 0 with active, so ToString on 0 returns one of the three names, and
        /// which one is not defined; compare by value, not by name. Values 3, 4 and 8 to 11 have no
        /// member, yet a cast from a stored byte still produces them.
        /// </summary>
        active = 0,
        bev = active,
        normal = active,
        notActive = 1,
        presel = 2,
        menu = 5,
        snackSide = 6,
        washing = 7,
        post_sale = 12
    }

    /// <summary>
    /// Machine type, .da2 "TY".
    /// </summary>
    public enum eVMCType
    {
        /// <summary>
        /// base is a C# keyword, hence the @. The member's name is still base, and that is what
        /// ToString returns.
        /// </summary>
        @base = 0,
        espresso1 = 1,
        espresso2 = 2,
        slushEvo = 3,
        SNK = 4,
        BTio = 5,
        Machine = 6,
        CounterProgram = 7
    }

    public enum eEspressoGroupType
    {
        /// <summary>
        /// IDRO is the only member, so any other group number casts to an unnamed value.
        /// </summary>
        IDRO = 3
    }

    /// <summary>
    /// Key codes as VMCstatus.Kpressed holds them (VMCstatus.KpressedVal*).
    /// </summary>
    public enum KP
    {
        /// <summary>
        /// Members after B0_NO_VALUE take their values from VMCstatus constants. Those must be
        /// compile-time integer constants, and if two are equal, two names share one value.
        /// </summary>
        B0_NO_VALUE = 0,
        B1_PROGRAMMING = VMCstatus.KpressedValProg,
        B10_PLUS_TEN = VMCstatus.KpressedValFreeVend,
        B11_XDATAAUDIT = VMCstatus.KpressedValShowDataAudit
    }

    /// <summary>
    /// Byte constants of the controller board protocol.
    /// </summary>
    public static class NeoVMCDim
    {
        /// <summary>
        /// Every constant must fit in a byte at compile time. The ones copied from VMCstatus stop
        /// compiling if their source exceeds 255 or is no longer const.
        /// </summary>
        public const byte SELECTION_TYPE_TESTINDIVIDUAL = VMCstatus.SelectionTypeDeviceTest;
        public const byte SELECTION_TYPE_Test = VMCstatus.SelectionTypeTestVend;
        /// <summary>
        /// 0x10 is bit 4 counting from 0, a single flag bit: for example, 0x13 &amp; 0x10 is
        /// nonzero and 0x13 &amp; ~0x10 leaves 3.
        /// </summary>
        public const byte SELECTION_TYPE_Bingo_BIT4 = 0x10;
        public const byte SELECTION_TYPE_COFFEE_GRINDER = 14;
        /// <summary>
        /// 255 is the largest value a byte can hold.
        /// </summary>
        public const byte BYTE_NOT_USED = 255;
        public const byte BYTE_PRESEL_NO_CUP = 1;
        public const byte BYTE_PRESEL_PLASTIC_CUP = 2;
        /// <summary>
        /// The two request values are distinct and nonzero, so neither one matches a zero byte.
        /// </summary>
        public const byte RequestPrinter_MoreToSend = 1;
        public const byte RequestPrinter_SentAll = 2;
        public const byte VMC_REQUEST_TMON_READ_MSG_Layout = VMCstatus.TMON_CPU_request_READ_XML_ALL_SEL;
        public const byte VMC_REQUEST_TMON_WRITE_MSG = VMCstatus.TMON_CPU_request_WRITE_XML;
        public const byte VMC_REQUEST_TMON_READ_MSG_SELECTIONS_Layout = VMCstatus.TMON_CPU_request_READ_XML_SINGLE_SEL;
        public const byte VMC_Err_In_AP = 1;
        public const byte XTRA_STATUS_ON_IF_DEFINED = VMCstatus.XtraStatus_Ready;
    }

}
