// Stand-in for the maker's shared libraries (calvivelCommonLib, _500_Lib, rmcommon,
// calvivelCustomControls, calvivelVMSerial), which are not to be had: only the types and
// members this program uses, with the values it implies. Built into the program.

namespace calvivelCommonLib
{
    /// <summary>
    /// Product type codes of VMCGen.ProductsType.
    /// </summary>
    public enum ePrType
    {
        Empty = 0,
        Disable,
        CoffeRistretto,
        Decaf,
        Milk,
        The,
        Chocolate,
        Brodo,
        Barley,
        Sugar,
        Vanilla,
        SpareInPreMix,
        FBT,
        SpeciaGustoFreddo,
        SpeciaGustoSnack,
        ZuccheroBustine
    }

    /// <summary>
    /// Drop direction codes of VMCGen.DropDir.
    /// </summary>
    public enum DInta
    {
        sx1 = 0,
        dx1 = 1,
        nouseConPremiscele = 2
    }

    /// <summary>
    /// Sugar release mode of VMCAdv.SugarRelease.
    /// </summary>
    public enum DClass
    {
        MIXERS = 1
    }

    /// <summary>
    /// Espresso group types of VMCAdv.EspressoGroupType; 3 and 4 are the Variflex group diameters.
    /// </summary>
    public enum EsprCoffeType
    {
        Varigrind_SyntheticDosing_Q_Finely_Groups3_v2 = 3,
        Varigrind_SyntheticDosing_Q_Finely_Groups4 = 4
    }

    /// <summary>
    /// Espresso group error codes, as VMCstatus.GroupEspressoCode holds them.
    /// </summary>
    public enum eGroupErrFC
    {
        CHECKSUM_FAILED = 1
    }
}

namespace _500_Lib
{
    /// <summary>
    /// Second index of EvaDtsFile.PA705/PA706: how a sale was validated.
    /// </summary>
    public enum VMCValidationType
    {
        CASH = 0,
        FA = 1,
        TA = 2,
        Other = 3
    }

    /// <summary>
    /// Third index of EvaDtsFile.PA705/PA706 (CA = 0, DA = 1, DB = 2, TA = 3).
    /// </summary>
    public enum PAYMENT_TYPE
    {
        MDB = 1,
        EXE = 2
    }
}

namespace rmcommon
{
    /// <summary>
    /// The S frame's selection type byte, as VMCstatus.SelectionType holds it.
    /// </summary>
    public enum eGPUModeRequest
    {
        normal = galneTra.VMCstatus.SelectionTypeNormal,
        freevend = galneTra.VMCstatus.SelectionTypeFreeVend,
        dev_test = galneTra.VMCstatus.SelectionTypeDeviceTest,
        test_vend = galneTra.VMCstatus.SelectionTypeTestVend,
        menu = galneTra.VMCstatus.SelectionTypeMenu,
        wash_manual = galneTra.VMCstatus.SelectionTypeWashingManual
    }
}

namespace calvivelCustomControls
{
    /// <summary>
    /// Selection types as VMCstatus.SelectionType holds them.
    /// </summary>
    public static class eSelectionType
    {
        public const byte freeVend = galneTra.VMCstatus.SelectionTypeFreeVend;
        public const byte FREEVEND_COIN = galneTra.VMCstatus.SelectionTypeFreeVend;
    }
}

namespace calvivelVMSerial
{
    /// <summary>
    /// G command types, as VMCcom.CommandCPUGettType holds them.
    /// </summary>
    public enum E_GetTypes
    {
        Stampa_Stampa = galneTra.VMCcom.CommandCPUGettType_CoinMechTubes
    }

    /// <summary>
    /// States of VMCcom.RequestSetDateTime; the board's 'Y' sets DataFinish.
    /// </summary>
    public enum E_DateTimeCfgStatus
    {
        DataFinish = 2
    }

    /// <summary>
    /// VMCdataFile.SelectionWarmupState: OFF is SEL_WARMUP_STATE_IDLE, ON is SEL_WARMUP_STATE_TOSEND.
    /// </summary>
    public enum eSelectionWarmupState
    {
        OFF = galneTra.VMCdataFile.SEL_WARMUP_STATE_IDLE,
        ON = galneTra.VMCdataFile.SEL_WARMUP_STATE_TOSEND
    }
}
