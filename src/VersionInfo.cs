/*
 * Builds the firmware version text and reads the board OS version. getGPU_FW_Ver_AsString joins a
 * build-configuration tag, the major and minor numbers, the build time decoded from the assembly
 * version, and the OS version. get_OS_Version reads the first line of \BoardVer.txt once and
 * caches it in OSversion. isWin10 compares that cached value with a fixed threshold.
 */
using System;
using System.Reflection;
using System.IO;

namespace galneTra
{
    class VersionInfo
    {
        #region GETTER
        
        /// <summary>
        /// -1 means not read yet. After the first get_OS_Version call it holds the file's value, or
        /// 0 if the file is missing or cannot be parsed.
        /// </summary>
        private static int OSversion = -1;
        public const int VERSION_MAJOR = 3;
        private const int VERSION_MINOR = 6;
        private const int VERSION_BETA = 0;
        private const int VERSION_HOTFIX = 0;
        private const int WIN10_MIN_OS_VERSION = 30;

        public static String getGPU_FW_Ver_AsString(VMCstatus vmcStatus)
        {
            String sRoutineType = "";

            string gpu_name = "";
            // With the current configuration constant no case matches, so the tag is _x_.
            switch (CompilerAutoGenerateSolutionInfo.SolutionConfigutationName )
            {
                case "DALM_AU Luce_16_24_AllVersion":
                    gpu_name += "_DALM-AU_";
                    break;
                case "DALM_CH Luce_16_24_AllVersion":
                    gpu_name += "_DALM-CH_";
                    break;
                case "Luce_16_24_MEMORY_DEBUG":
                    gpu_name += "_MEMORY-DEBUG_";
                    break;
                case "Luce_16_24_CaffeEuropaMTouch":
                    gpu_name += "_CaffeEuropaMTouch_";
                    break;
                case "CICLICO":
                    gpu_name += "_CICLICO_";
                    break;
                default:
                    gpu_name += "_x_";
                    break;
            }
            // With the current constants this gives GPU_LZLX2_TP_x_3.6, which is then followed by
            // the bracketed build time and [OS n].
            String strVersion = "GPU_LZLX2_TP" + gpu_name + VERSION_MAJOR + "." + VERSION_MINOR;
            strVersion = strVersion + " [" + getGPU_FW_DateCompiled_AsString() + "]" + sRoutineType;
            strVersion = strVersion + " [OS " + get_OS_Version() + "]";
            return strVersion;
        }

        public static String getGPU_FW_DateCompiled_AsString()
        {
            DateTime d = getGPU_FW_DateCompiled();
            // Day, month, hour and minute are zero-padded to two digits (day 5 becomes 05); the
            // year is written as is.
            return d.Day.ToString("D2") + "/"
                    + d.Month.ToString("D2") + "/"
                    + d.Year.ToString() + " "
                    + d.Hour.ToString("D2") + ":"
                    + d.Minute.ToString("D2");
        }

        /// <summary>
        /// Build counts days from 1 January 2000, and Revision counts two-second steps since
        /// midnight. For example, Build 1 with Revision 1800 gives one day and one hour past the
        /// base.
        /// </summary>
        public static DateTime getGPU_FW_DateCompiled()
        {
           
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Daylight saving is checked for the current time, not the build time, so the same
            // build can show a different hour across the year.
            Boolean bDayLightTime = TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now);
            
            DateTime RetVal = new DateTime(2000, 1, 1);
            RetVal = RetVal.AddDays(ver.Build);
            RetVal = RetVal.AddSeconds(ver.Revision * 2);
            RetVal = RetVal.AddHours( bDayLightTime ? 1 : 0);
            return RetVal;
        }

        public static Boolean isWin10()
        {
            // A board value of 30 or more counts as Windows 10. The 0 cached for a missing file
            // never does.
            return (get_OS_Version() >= WIN10_MIN_OS_VERSION);
        }

        public static Int32 getWin10_min_os_version()
        {
            return WIN10_MIN_OS_VERSION;
        }

        /// <summary>
        /// Returns the cached value after the first call. A failed read also caches 0, so the file
        /// is never read again in this process.
        /// </summary>
        public static int get_OS_Version()
        {
            if (OSversion >= 0)
                return OSversion;

            OSversion = 0;
            try
            {
                String sFilename = @"\BoardVer.txt";
                if (!File.Exists(sFilename))
                    return OSversion;

                StreamReader reader = File.OpenText(sFilename);
                string sRet = "";
                sRet = reader.ReadLine();
                // A null line from an empty file converts to 0. Non-numeric text throws, and the
                // catch then leaves the 0 set before the try.
                OSversion = Convert.ToInt32(sRet);
                reader.Close();
            }
            catch (Exception ex) { }
            return OSversion;
        }
        #endregion GETTER
    }
}
