using System.Windows.Forms;

namespace galneTra
{
    class VMCConfig
    {
        public const byte NUM_MAX_PRODUCTS   = 10;
        public const byte NUM_MAX_MIXER   = 6;
        public const byte NUM_MAX_VALVEHOT = 6;
        public const byte NUM_MAX_VALVEC  = 4;
        public const byte NUM_MAX_BAGBOX = 3;
        public const byte LEN_MAX_PRODUCT_NAME = 32;
        public const byte NUM_MAX_SELECTIONS = 64;
        public const byte NUM_MAX_ACCENSIONI = 13;
        public const byte VALVE_SPEED_8 = 8;
        public const byte VALVE_SPEED_11 = 11;
        public const byte VALVE_SPEED_15 = 15;
        public const byte NUM_MAX_PRICE_LISTS = 6;
        public const byte NUM_SHOWN_PRICE_PROG = 4;
        public const byte NUM_MAX_DECOUNTER = 20;
        public const byte NUM_MAX_DEVICES = 32;
        public const byte DECOUNTER_PRODUCTS_BASEINDEX = 10;
        public const byte TEMPERATURA_SOLUBILE_MIN_GRADI = 0;
        public const byte TEMPERATURA_SOLUBILE_MAX_GRADI = 95;
        public const byte TEMPERATURA_ESPRESSO_MIN_GRADI = 0;
        public const byte TEMPERATURA_ESPRESSO_MAX_GRADI = 120;
        public const byte TEMPERATURA_COFFEEROOM_MIN_GRADI = 0;
        public const byte TEMPERATURA_COFFEEROOM_MAX_GRADI = 40;
        /// <summary>
        /// The stored minimum is 0 even though the UI message asks for a value below 30.
        /// </summary>
        public const byte TEMPERATURA_AIRBREAK_MIN_GRADI = 0;  // Not managed as minimum by GPU code ("value less than 30") check locale/en/ValueInfoList.xml
        public const byte TEMPERATURA_AIRBREAK_MAX_GRADI = 40;
        public const byte TEMPERATURA_COLD_MIN_GRADI = 0;
        public const byte TEMPERATURA_COLD_MAX_GRADI = 35;

        // From locale:
        // SelectionVarithermTempError
        // Between 75 and 95
        public const byte SELEZIONE_VARITHERM_TEMP_MIN_GRADI = 75;
        public const byte SELEZIONE_VARITHERM_TEMP_MAX_GRADI = 95;

        // From locale:
        // AccensioneEVHotTempError
        // Between 75 and 95
        public const byte ACCENSIONE_EVHot_TEMP_MIN_GRADI = 75;
        public const byte ACCENSIONE_EVHot_TEMP_MAX_GRADI = 95;


        // From locale:
        // AccensioneEspressoDecompressioneError
        // between 0 and 10;


        public const byte ACCENSIONE_ESPRESSO_DECOMPRESSIONE_MIN_VALUE = 0;
        public const byte ACCENSIONE_ESPRESSO_DECOMPRESSIONE_MAX_VALUE = 10;

        public const byte TABLET_DISSOLVING_TIME_MIN = 0;
        public const byte TABLET_DISSOLVING_TIME_MAX = 15;

        /// <summary>
        /// 0xFFFF means no credit value is known.
        /// </summary>
        public const uint VMC_UNDEFINED_CREDIT = 0xFFFF;

   

        /// <returns>Eg: 800 for the Tablet</returns>
        public static int getScreenW()
        {
            return Screen.PrimaryScreen.Bounds.Width;
        }

        /// <returns>Eg: 480 for the Tablet</returns>
        public static int getScreenH()
        {
            return Screen.PrimaryScreen.Bounds.Height;
        }

        /// <summary>
        /// A 480x272 panel selects the PCAP model name and the compact start layout.
        /// </summary>
        public static bool isScreen_LCD43i()
        {
            return (getScreenW() == 480 && getScreenH() == 272);
        }

        public static string getModelName()
        {
            if(isScreen_LCD43i()) {
                return "LuceX2 PCAP";
            }
            return "LuceX2 Touch";
        }

        /// <returns>
        /// Value: [0..95] <para>
        /// 0=temperature sensor not installed
        /// </para></returns>
        /// <seealso cref="TEMPERATURA_SOLUBILE_MIN_GRADI"/>
        public static byte sanitizeTemperatureSoluble(int value)
        {
            return priv_sanitizeMinMax(value, TEMPERATURA_SOLUBILE_MIN_GRADI, TEMPERATURA_SOLUBILE_MAX_GRADI);
        }

        /// <returns>
        /// Value: [0..120] <para>
        /// 0=temperature sensor not installed
        /// </para></returns>
        /// <seealso cref="TEMPERATURA_ESPRESSO_MIN_GRADI"/>
        public static byte sanitizeTemperatureEspresso(int value)
        {
            return priv_sanitizeMinMax(value, TEMPERATURA_ESPRESSO_MIN_GRADI, TEMPERATURA_ESPRESSO_MAX_GRADI);
        }

        /// <returns>
        /// Value: [0..40] <para>
        /// 0=temperature sensor not installed
        /// </para></returns>
        /// <seealso cref="TEMPERATURA_COFFEEROOM_MIN_GRADI"/>
        /// <seealso cref="TEMPERATURA_COFFEEROOM_MAX_GRADI"/>
        public static byte sanitizeTemperatureCoffeeRoom(int value)
        {
            return priv_sanitizeMinMax(value, TEMPERATURA_COFFEEROOM_MIN_GRADI, TEMPERATURA_COFFEEROOM_MAX_GRADI);
        }

        /// <returns>
        /// Value: [0..35] <para>
        /// 0=temperature sensor not installed
        /// </para></returns>
        /// <seealso cref="TEMPERATURA_COLD_MAX_GRADI"/>
        public static byte sanitizeTemperatureCold(int value)
        {
            return priv_sanitizeMinMax(value, TEMPERATURA_COLD_MIN_GRADI, TEMPERATURA_COLD_MAX_GRADI);
        }

        /// <summary>
        /// Values: Slow; Normal; Fast <para>
        /// 0=default value. Never managed since default firmware at startup is 19/03/2017
        /// </para></summary>
        public static byte sanitizeValveSpeed(int value)
        {
            // Any value rounds to one of the three speeds: 15 and up gives 15, 8 and down gives 8,
            // anything between gives 11 (so 14 gives 11).
            if(value >= 15)
                return 15;
            else if(value <= 8)
                return 8;

            return 11;
        }

        /// <returns>
        /// Value: 0 or [75..95] <para>
        /// 75=0   is "varitherm disabled"<para>
        /// 95=>95: default value<para>
        /// </para></para></returns>
        public static byte sanitizeEVHotTemperature(int value)
        {
            // Values below 75 mean disabled and give 0, for example 60 gives 0. Values above 95
            // are capped, for example 100 gives 95.
            if(value < ACCENSIONE_EVHot_TEMP_MIN_GRADI)
                return (byte)0;

            return priv_sanitizeMinMax(value, ACCENSIONE_EVHot_TEMP_MIN_GRADI, ACCENSIONE_EVHot_TEMP_MAX_GRADI);
        }

        /// <returns>
        /// Value: 0 or [75..95] <para>
        /// 0= product temperature driven from the accensione <para>
        /// 2 or 3 digits: the actual temperature of the boiler to reach
        /// </para></para></returns>
        public static byte sanitizeSelectionVarithermTemperature(int value)
        {
            // The lower limit uses the EVHot minimum; both minimums are 75, so the results match.
            if((value < ACCENSIONE_EVHot_TEMP_MIN_GRADI))
                return (byte)0;

            return priv_sanitizeMinMax(value, SELEZIONE_VARITHERM_TEMP_MIN_GRADI, SELEZIONE_VARITHERM_TEMP_MAX_GRADI);
        }

        /// <returns>
        /// value: [0..35] <para>
        /// 0: "EV cold not managed"
        /// </para></returns>
        public static byte sanitizeEVColdTemperature(int value)
        {
            if(value <= 0)
                return (byte)0;

            if(value >= 35)
                return (byte)35;

            return (byte)value;
        }

        /// <summary>
        /// Values: Slow; Normal; Fast <para>
        /// 0=default value. Never managed since default firmware at startup is 19/03/2017
        /// </para></summary>
        public static byte sanitizeMixerSpeed(int value)
        {
            // The same rounding as valve speed: 7 gives 8, and 20 gives 15.
            if(value >= 15)
                return 15;
            else if(value <= 6)
                return 6;

            return 8;
        }

        /// <returns>
        /// Value: [0..10] <para>
        /// 0=disabled
        /// </para></returns>
        public static byte sanitizeEspressoDecompressione(int value)
        {
            return priv_sanitizeMinMax(value, ACCENSIONE_ESPRESSO_DECOMPRESSIONE_MIN_VALUE, ACCENSIONE_ESPRESSO_DECOMPRESSIONE_MAX_VALUE);
        }

        /// <summary>
        /// Clamps to [minV, maxV]. The casts assume the limits fit in a byte.
        /// </summary>
        private static byte priv_sanitizeMinMax(int value, int minV, int maxV)
        {
            if(value < minV)
                return (byte)minV;

            if(value > maxV)
                return (byte)maxV;

            return (byte)value;
        }
        
    }
}
