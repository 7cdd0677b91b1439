using System.Windows.Forms;

namespace galneTra
{
    /// <summary>
    /// Values are grouped in steps of ten per audit tag, with each tag's sub-entries numbered from
    /// its base plus one.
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
    /// Numbered from 1, so 0 belongs to no member.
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
    /// Numbered from zero in on-screen order.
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
    /// The three fixed entries take 0 to 2, so the numbered descaling steps start at 3.
    /// </summary>
    public enum eMsgDescaling
    {
        DESCALING_TITLE = 00,
        DESCALING_PLEASEWAIT = 01,
        DESCALING_TIME_REMAIN = 02,

        /// <summary>
        /// DESCALING001 is 3, not 1; each step's value is its number plus two.
        /// </summary>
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
    /// The numbered steps run 1 to 8; the result codes are kept apart at 100 and 110.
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
    /// Values run without gaps from 1 to 46 and do not follow the numbers in the names; OFF14A is
    /// 25.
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
    /// Index of each language, English at 0.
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
    /// Code a form returns to say what must happen next; NONE is 0, so a zero value means no
    /// action.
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
    /// Identifies each screen; none is 0.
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
    /// Ordered from slowest at 0 to fastest at 2.
    /// </summary>
    public enum eMixerSpeed
    {
        slow = 0,
        normal = 1,
        fast = 2
    }

}
