/*
 * Samples operating-system memory figures through the native GlobalMemoryStatus call and reports
 * them as a one-line text summary through Globals.DEBUGMSG. Callers drive it with update, passing
 * the current time in milliseconds. Each update refreshes the public fields, then reports if
 * memory moved noticeably or five minutes have passed since the last report. The private last_
 * fields hold the baseline that changes are measured against. logMessageToFile reports on demand
 * without touching that baseline or the report timer.
 */
using System;
using System.Runtime.InteropServices;

namespace galneTra
{
    public class OSMemoryInformation
    {

        //#####################################################################################
        public long lastTimeUpdatedMSec = 0;
        public long memoryLoad_0_100 = 0;
        public long phyMemory_tot = 0;
        public long phyMemory_avail = 0;
        public long virtMemory_tot = 0;
        public long virtMemory_avail = 0;
        public long pageFile_tot = 0;
        public long pageFile_avail = 0;

        [DllImport("coredll.dll", SetLastError = false)]
        public static extern void GlobalMemoryStatus (out MEMORYSTATUS memCE);

        //#####################################################################################

        private MEMORYSTATUS memStatus;

        /// <summary>
        /// Baselines start at 0, so the first update counts as significant whenever the load is
        /// above 3 or more than 1 MiB of physical memory is free.
        /// </summary>
        private long last_memoryLoad_0_100;
        private long last_phyMemory_avail;
        private long last_virtMemory_avail;
        private long lastTimeLoggedMSec;


        //#####################################################################################
        public OSMemoryInformation()
        {
            memStatus = new MEMORYSTATUS();
        }
        //#####################################################################################
        public void update(long timeNowMSec)
        {
            lastTimeUpdatedMSec = timeNowMSec;

            queryOSMemoryInfo();

            // The limit is 5 * 60 * 1000 = 300,000 ms, so a summary still goes out every five
            // minutes when memory is steady. Because lastTimeLoggedMSec starts at 0, any first
            // timeNowMSec of 300,000 or more also triggers a report.
            if (wasASignificativeUpdate() || (timeNowMSec - lastTimeLoggedMSec >= 5 * 60 * 1000))
            {
                doLogToFile("");
                lastTimeLoggedMSec = timeNowMSec;
            }
        }
        //#####################################################################################
        public string getInfoAsString()
        {
            // GC.GetTotalMemory(false) reads the managed heap size without forcing a collection,
            // so sampling it does not disturb the application.
            string info = "glob: " + memoryLoad_0_100 + "%" +
                          ", GC: " + toNiceKb(System.GC.GetTotalMemory(false)) + " Kb" +
                          " - phy avail: " + toNiceKb(phyMemory_avail) + "/" + toNiceKb(phyMemory_tot) + " Kb";
            return info;
        }
        //#####################################################################################
        public void logMessageToFile(string message)
        {
            // Refreshes the fields first so that the summary written after the caller's message is
            // current.
            queryOSMemoryInfo();
            doLogToFile(message);
            doLogToFile("");
        }

        //*************************************************************************************
        //*************************************************************************************
        private void queryOSMemoryInfo()
        {
            memStatus.nLength = Marshal.SizeOf(typeof(MEMORYSTATUS));
            GlobalMemoryStatus(out memStatus);

            memoryLoad_0_100 = memStatus.nMemoryLoad;
            phyMemory_tot = memStatus.uTotalPhys;
            phyMemory_avail = memStatus.uAvailPhys;
            virtMemory_tot = memStatus.uTotalVirtual;
            virtMemory_avail = memStatus.uAvailVirtual;
            pageFile_tot = memStatus.uTotalPageFile;
            pageFile_avail = memStatus.uAvailPageFile;
        }
        //*************************************************************************************
        private void doLogToFile(string whatToLog)
        {
            // An empty string selects the standard summary line instead of a custom message.
            Globals.DEBUGMSG(whatToLog != "" ? whatToLog : getInfoAsString());
        }
        //*************************************************************************************
        private bool wasASignificativeUpdate()
        {
            bool significative = false;

            // Thresholds: more than 3 load points, more than 1,048,576 bytes of physical memory,
            // or more than 16 MiB of virtual memory.
            if (Math.Abs(last_memoryLoad_0_100 - memoryLoad_0_100) > 3)
            {
                significative = true;
            }

            if (Math.Abs(last_phyMemory_avail - phyMemory_avail) > 1 * 1024 * 1024)
            {
                significative = true;
            }

            if (Math.Abs(last_virtMemory_avail - virtMemory_avail) > 16 * 1024 * 1024)
            {
                significative = true;
            }

            // Baselines move only on a significant change, so slow drift adds up. For example, if
            // the load rises 2 points per update from 50, it is reported at 54 (difference 4), and
            // 50 stays the baseline until then.
            if (significative)
            {
                last_memoryLoad_0_100 = memoryLoad_0_100;
                last_phyMemory_avail = phyMemory_avail;
                last_virtMemory_avail = virtMemory_avail;
            }
            return significative;
        }
        //*************************************************************************************
        private string toNiceKb(long bytes)
        {
            var euroCulture = new System.Globalization.CultureInfo("it-IT");
            // Dividing by 1024 truncates to whole Kb. Formatting with it-IT uses a dot as the
            // group separator, so 2,097,152 bytes shows as "2.048".
            return String.Format(euroCulture, "{0:n0}", bytes / 1024);
        }


        //*************************************************************************************
        //*************************************************************************************
        public struct MEMORYSTATUS
        {
            /// <summary>
            /// C# lays out struct fields in the order they are declared, and the native call fills
            /// them by position, so reordering them would scramble every value.
            /// </summary>
            public int nLength;		         // sizeof(MEMORYSTATUS) 
            public int nMemoryLoad;		 // percent of memory in use 
            public uint uTotalPhys;	     // bytes of physical memory 
            public uint uAvailPhys;		 // free physical memory bytes 
            public uint uTotalPageFile;	 // bytes of paging file 
            public uint uAvailPageFile;	 // free bytes of paging file 
            public uint uTotalVirtual; 	 // user bytes of address space 
            public uint uAvailVirtual;	 // free user bytes 
        }; // struct _MEMORYSTATUS 

    }


}
