/*
 * Sets the Windows CE clock and time zone by calling coredll.dll through P/Invoke. SetTimeZoneInfo
 * writes one bias value into all three bias fields and zeroes the transition dates. ConfigureDST
 * passes its flag unchanged to SetDaylightTime. SetmyWinCeDate copies a DateTime into a SYSTEMTIME
 * and applies it with SetLocalTime. The structs mirror the native layouts, so their field order
 * and sizes must stay as they are. No state is kept between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace galneTra
{
    class DateChange
    {
        #region import_DLL
        [DllImport("coredll.dll")]
        private static extern bool SetTimeZoneInformation([In]ref TimeZoneInformation lpTimeZoneInformation);
 
        [DllImport("coredll.dll")]
        public static extern void SetDaylightTime (int dst);

        [DllImport("coredll.dll")]
        public static extern bool SetLocalTime(ref SYSTEMTIME Time);

        /// <summary>
        /// Sequential layout with Unicode strings, so the two names marshal as fixed 32-character
        /// buffers in the positions the native structure expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TimeZoneInformation
        {
            public Int32 bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string standardName;
            public SYSTEMTIME standardDate;
            public Int32 standardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string daylightName;
            public SYSTEMTIME daylightDate;
            public Int32 daylightBias;
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            public UInt16 wYear;
            public UInt16 wMonth;
            public UInt16 wDayOfWeek;
            public UInt16 wDay;
            public UInt16 wHour;
            public UInt16 wMinute;
            public UInt16 wSecond;
            public UInt16 wMilliseconds;
            /// <summary>
            /// Narrows each DateTime part to ushort. DayOfWeek casts Sunday to 0 and Saturday to 6,
            /// which matches how SYSTEMTIME numbers weekdays.
            /// </summary>
            public void FromDateTime(DateTime time)
            {
                wYear = (ushort)time.Year;
                wMonth = (ushort)time.Month;
                wDayOfWeek = (ushort)time.DayOfWeek;
                wDay = (ushort)time.Day;
                wHour = (ushort)time.Hour;
                wMinute = (ushort)time.Minute;
                wSecond = (ushort)time.Second;
                wMilliseconds = (ushort)time.Millisecond;
            }
        }
        #endregion


        /// <summary>
        /// Fills a fresh structure, so every field not set here is zero. The result is whatever the
        /// native call returns.
        /// </summary>
        public static bool SetTimeZoneInfo(int myBias)
        {
            TimeZoneInformation tzi = new TimeZoneInformation();

            tzi.bias = myBias;
            tzi.daylightBias = myBias;
            tzi.standardBias = myBias;

            // reset value
            SYSTEMTIME dt = new SYSTEMTIME();
            // A wMonth of 0 in both transition dates leaves the zone with no daylight-saving
            // changeover defined.
            dt.wMonth = 0;
            tzi.standardDate = dt;
            tzi.daylightDate = dt;
            tzi.daylightName = "";
            tzi.standardName = "";

            return SetTimeZoneInformation(ref tzi);

        }

        public static void ConfigureDST(int DSTvalue)
        {
            
            SetDaylightTime(DSTvalue);
        }

        public static bool SetmyWinCeDate(DateTime t)
        {
            SYSTEMTIME myTime = new SYSTEMTIME();
            myTime.FromDateTime(t);
            // The struct is passed by reference and read as local time, not UTC.
            bool ret = SetLocalTime(ref myTime);
            return ret;
        }

    }
}
