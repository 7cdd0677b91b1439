/*
 * Appends fixed-size 16-byte event records to pairs of mirrored binary files and keeps sales and
 * decounter totals in a counter object saved to its own pair of files. Each record holds an event
 * code at byte 0, the day, month, year minus 2000, hour, minute and second in bytes 1–6, a payload
 * in bytes 7–14 and a checksum in byte 15. The constructor reconciles the mirrored event files and
 * loads the counters; UpdateDataAudit then logs each selection, updates the counters and saves
 * them. Readers scan event log 1 to rebuild wash history, the error list, wash counts and the
 * free-vend state.
 */
using System;
using System.IO;


namespace galneTra
{
    public class VMCdataAudit
    {
        // CONSTANTS---------------------------------------------------
        const byte NumMaxSelDA = 64;
        const byte NumMaxDecounterDA = 20;
        const uint CurrentFileVersionDA = 2;
        /// <summary>
        /// Length of every record in the selection and event-log files. Readers count records as
        /// file length / EVENT_SIZE, so a trailing partial record is never counted.
        /// checkIntegrityFile tests lengths with a literal 16, so the two values must stay equal.
        /// </summary>
        const byte EVENT_SIZE = 16;
        /// <summary>
        /// Event codes stored in byte 0 of each record, which the readers switch on; changing a
        /// value makes records already on disk read as a different event. WashingEnd (16) also
        /// serves as the "no wash open" marker in readLavaggiFromFiles.
        /// </summary>
        const byte EVENT_CODE_Sel                   =  1;
        const byte EVENT_CODE_Error                 =  2;
        const byte EVENT_CODE_SelExtInfoDoseAdj     =  3;
        const byte EVENT_CODE_ErrorEnd              =  4;
        const byte EVENT_CODE_InitialCheckStart     =  5;
        const byte EVENT_CODE_InitialCheckEnd       =  6;
        const byte EVENT_CODE_VMCinfoGpuA           =  7;
        const byte EVENT_CODE_VMCinfoGpuB           =  8;
        const byte EVENT_CODE_VMCinfoStdA           =  9;
        const byte EVENT_CODE_VMCinfoStdB           = 10;
        const byte EVENT_CODE_VMCinfoStdC           = 11;
        const byte EVENT_CODE_ProgrammingStart      = 13;
        const byte EVENT_CODE_ProgrammingEnd        = 14;
        const byte EVENT_CODE_WashingStart          = 15;
        const byte EVENT_CODE_WashingEnd            = 16;
        const byte EVENT_CODE_PaymentCashLess_ID    = 17;
        const byte EVENT_CODE_ResetErrorLog         = 18;
        const byte EVENT_CODE_WriteReadFile         = 19;
        const byte EVENT_CODE_DebugSW               = 20;
        const byte EVENT_CODE_FreeVendStart         = 21;
        const byte EVENT_CODE_UnlockDoor            = 22;
        const byte EVENT_CODE_VarigrindAdjustiment  = 23;
        const byte EVENT_CODE_ResetLavaggiLog       = 30;
        const byte EVENT_CODE_ResetPartialMan       = 31;
        const byte EVENT_CODE_ResetFullMan          = 32;
        const byte EVENT_CODE_ClearFC               = 33;
        const UInt16 CounterFileSize                = 1024;

        /// <summary>
        /// Passed as errorDeviceCode to WriteEvent_Error and stored in byte 7 of the error record;
        /// readErrorsFromFiles prints it as the first number after "E".
        /// </summary>
        public const byte ERROR_DEVICE_CODE_VMC         = 0;
        public const byte ERROR_DEVICE_CODE_EspressoGroup = 1;
        public const byte ERROR_DEVICE_CODE_IceModule   = 2;
        public const byte ERROR_DEVICE_CODE_DB1         = 3;
        public const byte ERROR_DEVICE_CODE_DB2         = 4;
        public const byte ERROR_DEVICE_CODE_TeaBag      = 5;
        public const byte ERROR_DEVICE_CODE_CupCover    = 6;

        /// <summary>
        /// Passed to WriteEvent_WriteReadFile and stored as p1 in byte 7 of a WriteReadFile record.
        /// </summary>
        public const byte WriteReadFileType_WriteConfigurationFile = 0;
        public const byte WriteReadFileType_WriteCPU = 1;
        public const byte WriteReadFileType_WriteGUI = 2;
        public const byte WriteReadFileType_ReadConfigurationfile = 3;
        public const byte WriteReadFileType_DownloadGUI = 4;

        /// <summary>
        /// Stored in byte 7 of a DebugSW record by WriteEvent_DebugSW.
        /// </summary>
        public const byte DebugSWcode_ErrorUserForm = 1;
        // VARIABLES---------------------------------------------------

        private string dataFolder;

        /// <summary>
        /// The Sel pair receives only selection records, and the EventLog pair receives every other
        /// record type. Each pair is written together by myWriteFileTwice and reconciled by
        /// checkIntegrityFile at construction.
        /// </summary>
        private String FileNameDASel1;
        private String FileNameDASel2;
        /// <summary>
        /// Counter file pair: the constructor reads them in order, and DACounter.writeToFileTwice
        /// writes both.
        /// </summary>
        private String FileNameDACounter1;
        private String FileNameDACounter2;
        /// <summary>
        /// Readers in this class read EventLog1 directly; only countTotNumLavaggiFromFile falls
        /// back to EventLog2 when EventLog1 is missing.
        /// </summary>
        public String FileNameDAEventLog1;
        public String FileNameDAEventLog2;
        public String FileNameDA_EVA;

        /// <summary>
        /// In-memory totals changed by UpdateDACounters and resetParziali. Changes reach disk only
        /// when counterFile_serializeAndWrite runs.
        /// </summary>
        public VMCAuditContatoreDAv1 DACounter;

        /// <summary>
        /// Set from Globals.getTimeNowMSec each time the counters are updated or the partial
        /// counters are reset.
        /// </summary>
        public Int64 lastTimeDACounterUpdatedMSec;

        /// <summary>
        /// Scratch buffer shared by all record writers. Each writer fills positions 0–15 in order
        /// and then writes the buffer, so between calls it holds the last record written.
        /// </summary>
        private Byte[] EventArray = new Byte[EVENT_SIZE];

        /// <summary>
        /// Captured once per record, so the six timestamp bytes all come from the same instant and
        /// cannot straddle a minute or day change.
        /// </summary>
        private DateTime dt;

        public UInt32 Varigrind_avg_A;
        public Byte Varigrind_counter_sel_A;
        public UInt32 Varigrind_avg_B;
        public Byte Varigrind_counter_sel_B;

        public VMCdataAudit()
        {
            // Paths are built by concatenation with a backslash, so dataAuditDirectoryPath is
            // expected without a trailing separator.
            dataFolder = Globals.getDirectories().dataAuditDirectoryPath;

            FileNameDASel1          = dataFolder + @"\eventS1.ds1";
            FileNameDASel2          = dataFolder + @"\eventS2.ds1";
            FileNameDACounter1      = dataFolder + @"\counter1.dc1";
            FileNameDACounter2      = dataFolder + @"\counter2.dc1";
            FileNameDAEventLog1     = dataFolder + @"\event1.de1";
            FileNameDAEventLog2     = dataFolder + @"\event2.de1";
            FileNameDA_EVA          = dataFolder + @"\Eva.txt";

            // The folder must exist before any file below is opened. FileMode.Append creates
            // missing files but not missing folders.
            if (!Directory.Exists(dataFolder))
                Directory.CreateDirectory(dataFolder);

            // Reconciles each mirrored pair before any append, so both copies grow from the same
            // length. The counter files are not checked here; the two-file read below handles
            // them.
            checkIntegrityFile(FileNameDASel1, FileNameDASel2);
            checkIntegrityFile(FileNameDAEventLog1, FileNameDAEventLog2);

            DACounter = new VMCAuditContatoreDAv1();
            // The second counter file is read only when the first read returns false. If both
            // fail, the counters start from reset and get a first-install stamp.
            if(    !DACounter.readFromFile(FileNameDACounter1) 
                && !DACounter.readFromFile(FileNameDACounter2))
            {
                // file corrupted...
                DACounter.reset();
                // Each field sits in its own byte: the low byte, then ×256, then ×65536. For
                // example, time 14:05:30 gives 14 + 5*256 + 30*65536 = 1967374. The date uses the
                // same packing, with year minus 2000 in the low byte.
                DateTime dt1 = DateTime.Now;
                DACounter.dateFirstInstall = (uint)((dt1.Year - 2000) + dt1.Month * 256 + dt1.Day * 65536);
                DACounter.timeFirstInstall = (uint)((dt1.Hour) + dt1.Minute * 256 + dt1.Second * 65536);
            }
        }

        /// <summary>
        /// Reconciles two mirrored record files, but only when both exist. Returns 0 when nothing
        /// was done (a file is missing or the lengths match), 1 when B was copied over a shorter A,
        /// 2 when A was copied over a shorter B, 3 when the shorter B was copied over an A whose
        /// length is not a multiple of 16, and 4 when both files were deleted.
        /// </summary>
        private Byte checkIntegrityFile(String File_A, String File_B)
        {
            if (File.Exists(File_A) && File.Exists(File_B))
            {
                FileInfo fileInfo_A = new FileInfo(File_A);
                FileInfo fileInfo_B = new FileInfo(File_B);

                // A length that is a multiple of 16 is taken as a whole number of records. The
                // longer file is copied over the shorter one only when that holds; otherwise the
                // method falls through to the second test.
                if (fileInfo_A.Length != fileInfo_B.Length)
                {
                    if (fileInfo_A.Length < fileInfo_B.Length)                         //  FILE_A è più corto e FILE_B dovrebbe essere più recente
                    {
                        if ((fileInfo_B.Length % 16) == 0)                  //  FILE_B ha giusta lunghezza
                        {                                                   //  per cui si copia da FILE_B a FILE_A
                            fileInfo_A = null;
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            fileInfo_B = null;
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            File.Delete(File_A);
                            File.Copy(File_B, File_A, true);
                            return 1;
                        }
                    }

                    else if (fileInfo_B.Length < fileInfo_A.Length)                     //  FILE_B è più corto e FILE_A dovrebbe essere più recente
                    {
                        if ((fileInfo_A.Length % 16) == 0)                  //  FILE_A ha giusta lunghezza
                        {                                                   //  per cui si copia da FILE_A a FILE_B
                            fileInfo_A = null;
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            fileInfo_B = null;
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            File.Delete(File_B);
                            File.Copy(File_A, File_B, true);
                            return 2;
                        }
                    }
                }

                // Reached only when the lengths differ and the longer file is not a multiple of
                // 16. Example: A is 40 bytes and B is 32; B is shorter, 40 % 16 = 8, B is 32 % 16
                // = 0, so B is copied over A and the result is 3.
                if (fileInfo_A.Length != fileInfo_B.Length)
                {
                    if ((fileInfo_B.Length % 16) == 0)                  //  FILE_B ha giusta lunghezza
                    {                                                   //  per cui si copia da FILE_B a FILE_A
                        fileInfo_A = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        fileInfo_B = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        File.Delete(File_A);
                        File.Copy(File_B, File_A, true);
                        return 3;
                    }

                    else
                    {                                                   //rompiamo tutto
                        // Neither usable length was found, so both copies are removed. The next
                        // append starts both files empty.
                        fileInfo_A = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        fileInfo_B = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        File.Delete(File_A);
                        File.Delete(File_B);

                        return 4;
                    }
                }

                // Same length on both sides: the files are left untouched and the method returns
                // 0.
                fileInfo_A = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                fileInfo_B = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            return 0;
        }

        /// <summary>
        /// Sum of the first dim bytes, wrapping modulo 256 in a Byte. For example, bytes summing to
        /// 300 give 44. Writers pass 15, so the sum covers bytes 0–14 and is stored in byte 15.
        /// </summary>
        private Byte EvalChecksum(Byte[] Buf, Int32 dim)
        {
            Byte num = 0;

            for (Int32 i = 0; i < dim; i++)
                num += Buf[i];

            return num;
        }

        /// <summary>
        /// The same byte sum accumulated in 32 bits, so it does not wrap for buffers below about 16
        /// million bytes.
        /// </summary>
        private UInt32 EvalChecksumInt(Byte[] Buf, Int32 dim)
        {
            UInt32 num = 0;

            for (Int32 i = 0; i < dim; i++)
                num += Buf[i];

            return num;
        }

        /// <summary>
        /// Builds a selection record and appends it to both Sel files. The payload holds the
        /// product number (7), the 16-bit price in low/high order (8–9), the selection type (10),
        /// the payment type (11), the first preselection (12) and the duration (13). Byte 14 is
        /// zero.
        /// </summary>
        private void WriteEvent_Sel()
        {
            Byte byteArrCounter = 0;

            dt = DateTime.Now;

            // Duration comes from the start and end times held in VMCstatus, so both must be set
            // for this selection before UpdateDataAudit runs.
            TimeSpan SelTime = getVMCStatus().TimeSelEnd - getVMCStatus().TimeSelStart;

            EventArray[byteArrCounter++] = EVENT_CODE_Sel;
            EventArray[byteArrCounter++] = (Byte)dt.Day;
            EventArray[byteArrCounter++] = (Byte)dt.Month;
            EventArray[byteArrCounter++] = (Byte)(dt.Year - 2000);
            EventArray[byteArrCounter++] = (Byte)dt.Hour;
            EventArray[byteArrCounter++] = (Byte)dt.Minute;
            EventArray[byteArrCounter++] = (Byte)dt.Second;
            EventArray[byteArrCounter++] = getVMCStatus().getSelectionPressed();                // [7]  product number
            // Only 16 bits of the price are kept. For example, price 530 becomes byte 8 = 18 and
            // byte 9 = 2, since 2*256 + 18 = 530.
            EventArray[byteArrCounter++] = (Byte)getVMCStatus().SelPriceCPU;                    // [8]  price
            EventArray[byteArrCounter++] = (Byte)(getVMCStatus().SelPriceCPU / 256);            // [9]  price
            EventArray[byteArrCounter++] = getVMCStatus().SelectionType;                        // [10] seltype
            EventArray[byteArrCounter++] = (Byte)getVMCStatus().paymentTypeUsed;                // [11] payment type
            // Only the preselection at index 0 is logged here, while UpdateDACounters counts every
            // active preselection.
            EventArray[byteArrCounter++] = getVMCStatus().currentActivePreselection.getPreselNumByIndex(0);    // [12] preselection
            // Hours are dropped and the byte cast keeps the total modulo 256. For example, 1
            // minute 30 seconds is stored as 90.
            EventArray[byteArrCounter++] = (Byte)(SelTime.Seconds + SelTime.Minutes * 60);      // [13] time d'erogazione
            EventArray[byteArrCounter++] = 0;
            // The index on the left is evaluated first: it yields 15 and leaves the counter at 16.
            // The right side therefore passes 15, and the checksum covers bytes 0–14.
            EventArray[byteArrCounter++] = EvalChecksum(EventArray, byteArrCounter - 1);

            myWriteFileTwice(FileNameDASel1, FileNameDASel2, EventArray, EVENT_SIZE, FileMode.Append);
        }

        /// <summary>
        /// Adds the current selection to the counters in DACounter and stamps
        /// lastTimeDACounterUpdatedMSec. It only changes memory; UpdateDataAudit saves afterwards.
        /// </summary>
        private void UpdateDACounters(bool bIsHappyHour)
        {
            this.lastTimeDACounterUpdatedMSec = Globals.getTimeNowMSec();

            // Converts the 1-based selection number to a 0-based product index. UpdateDataAudit
            // returns earlier when the selection is 0, so the value never wraps to 255 on that
            // path.
            Byte prodNum = (Byte)(getVMCStatus().getSelectionPressed() - 1);

            // Selection type 10 is counted as free vend, with no payment and price 0. Type 12 only
            // adds one to the test counter, with no per-product or preselection counts. Any other
            // type goes to the happy-hour or normal counters with its payment type and price.
            if (getVMCStatus().SelectionType == 10)              //  Freevend
            {
                DACounter.selezioniFreevend.registra(prodNum, eVMCPaymentType.None, 0);

                Byte Num_p_selez = getVMCStatus().currentActivePreselection.getNumActivePresel();

                // Each active preselection is also counted as a product, with payment None and
                // price 0, so the price is attributed only once, to the main product.
                for (Byte i = 0; i < Num_p_selez; i++)
                {
                    Byte t = getVMCStatus().currentActivePreselection.getPreselNumByIndex(i);
                    Byte prodNum_ = (Byte)(t - 1);

                    DACounter.selezioniFreevend.registra(prodNum_, eVMCPaymentType.None, 0);
                }
            }
            else if(getVMCStatus().SelectionType== 12)
            {
                DACounter.selezioniDiTest.add(1); 
            }
            else
            {
                eVMCPaymentType pType = getVMCStatus().paymentTypeUsed;
                UInt32 price = getVMCStatus().SelPriceCPU;

                if (bIsHappyHour)
                    DACounter.selezioniHappyhour.registra(prodNum, pType, price);
                else
                    DACounter.selezioniNormali.registra(prodNum, pType, price);
                
                Byte Num_p_selez = getVMCStatus().currentActivePreselection.getNumActivePresel();

                // The same preselection counting as in the free-vend branch, routed to the
                // happy-hour or normal set like the main product.
                for (Byte i = 0; i < Num_p_selez; i++)
                {
                    Byte t = getVMCStatus().currentActivePreselection.getPreselNumByIndex(i);
                    Byte prodNum_ = (Byte)(t - 1);

                    if (bIsHappyHour)
                        DACounter.selezioniHappyhour.registra(prodNum_, eVMCPaymentType.None, 0);
                    else
                        DACounter.selezioniNormali.registra(prodNum_, eVMCPaymentType.None, 0);
                }
            }

            // decounter
            if (getVMCDataFile().VMCAdv.Decounter[0] != 0)
                DACounter.decounters[0]++;

            // Decounter slot 0 counts while VMCAdv.Decounter[0] is nonzero. Slots 1 and 2 follow
            // bits 0 and 1 of isSelectionWithEspress_macinaUsata, so a value of 3 increments both.
            if ((getVMCDataFile().isSelectionWithEspress_macinaUsata & 1) != 0)
                DACounter.decounters[1]++;

            if ((getVMCDataFile().isSelectionWithEspress_macinaUsata & 2) != 0)
                DACounter.decounters[2]++;

            UInt32 aux = 0;
            // Slots 3 and 4 accumulate the selection's total duration for devices 91 and 92. A
            // duration of 0 adds nothing.
            aux = getVMCDataFile().getTotalDurationDevice(getVMCStatus().getSelectionPressed(), 91);
            if (aux != 0)
                DACounter.decounters[3] += aux;

            aux = getVMCDataFile().getTotalDurationDevice(getVMCStatus().getSelectionPressed(), 92);
            if (aux != 0)
                DACounter.decounters[4] += aux;

            // Slot 5 counts selections for which isSelectionWithEspress returns nonzero.
            if (getVMCDataFile().isSelectionWithEspress(getVMCStatus().getSelectionPressed()) != 0)
                DACounter.decounters[5]++;

            // Slots from 10 upward take per-device durations, with product i mapped to device i+1.
            // For example, with NumProducts 4, slots 10–13 receive devices 1–4.
            for (int i = 0; i < getVMCDataFile().VMCGen.NumProducts; i++)
            {
                aux = getVMCDataFile().getTotalDurationDevice(getVMCStatus().getSelectionPressed(), (Byte)(i + 1));

                if (aux != 0)
                    DACounter.decounters[10 + i] += aux;
            }
        }

        // ERROR_DEVICE_CODE_VMC, ERROR_DEVICE_CODE_EspressoGroup, ERROR_DEVICE_CODE_IceModule, ERROR_DEVICE_CODE_DB1, ERROR_DEVICE_CODE_DB2, ERROR_DEVICE_CODE_TeaBag, ERROR_DEVICE_CODE_CupCover
        public void WriteEvent_Error(Byte errorDeviceCode, Byte ErrorCode, Byte ErrorType)
        {
            Byte byteArrCounter = 0;

            dt = DateTime.Now;

            EventArray[byteArrCounter++] = EVENT_CODE_Error;        // [0] Event Code
            EventArray[byteArrCounter++] = (Byte)dt.Day;
            EventArray[byteArrCounter++] = (Byte)dt.Month;
            EventArray[byteArrCounter++] = (Byte)(dt.Year - 2000);
            EventArray[byteArrCounter++] = (Byte)dt.Hour;
            EventArray[byteArrCounter++] = (Byte)dt.Minute;
            EventArray[byteArrCounter++] = (Byte)dt.Second;         // [6]
            EventArray[byteArrCounter++] = errorDeviceCode;      // [7] Error Device Code
            EventArray[byteArrCounter++] = ErrorCode;               // [8] Error Code
            EventArray[byteArrCounter++] = ErrorType;               // [9] Error Type
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = 0;                       // [13]
            EventArray[byteArrCounter++] = 0;
            // As in WriteEvent_Sel, the checksum covers bytes 0–14.
            EventArray[byteArrCounter++] = EvalChecksum(EventArray, byteArrCounter - 1);

            myWriteFileTwice(FileNameDAEventLog1, FileNameDAEventLog2, EventArray, EVENT_SIZE, FileMode.Append);
        }

        
        /// <summary>
        /// Counts WashingStart records by the type in byte 7: 1 for mixer, 2 for sanitary, 3 for
        /// group and 0 for automatic; other types are ignored. Unlike readLavaggiFromFiles, it
        /// counts the whole file and does not restart at ResetLavaggiLog records.
        /// </summary>
        public void countTotNumLavaggiFromFile(ref int out_nLavaggiManualiMixer, ref int out_nLavaggiManualiGruppo, ref int out_nLavaggiSanitari, ref int out_nLavaggiAutomatici)
        {
            // Zeroed first, so a missing log returns all four counts as 0.
            out_nLavaggiManualiMixer = out_nLavaggiManualiGruppo = out_nLavaggiSanitari = out_nLavaggiAutomatici = 0;

            string fileName = FileNameDAEventLog1;

            if (!File.Exists(fileName))
            {
                fileName = FileNameDAEventLog2;
                if (!File.Exists(fileName)) return;
            }

            // Uses EventLog1 when it exists, otherwise EventLog2, and returns if neither exists.
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            System.IO.BinaryReader binReader = new BinaryReader(fs);

            int numTotEventi;

            // Any exception ends the count, keeping the totals reached so far. The reader and
            // stream are still closed below.
            try
            {
                // Integer division leaves out a trailing partial record.
                numTotEventi = (int)(fs.Length / EVENT_SIZE);

                while (numTotEventi > 0)
                {
                    // lettura eventi
                    numTotEventi--;

                    Byte[] event_ = binReader.ReadBytes(EVENT_SIZE);

                    if (EVENT_CODE_WashingStart != event_[0])
                        continue;

                    byte washingType = event_[7];
                    
                    switch(washingType)
                    {
                        case 1:
                            out_nLavaggiManualiMixer++;
                            break;

                        case 2:
                            out_nLavaggiSanitari++;
                            break;
                            
                        case 3:
                            out_nLavaggiManualiGruppo++;
                            break;

                        case 0:
                            out_nLavaggiAutomatici++;
                            break;
                    }
                }
            }
            catch
            {
                // do nothing...
            }

            binReader.Close();
            fs.Close();

            return;
        }

        /// <summary>
        /// Returns an array of numMaxEventsToRead strings filled from index 0, newest first, with
        /// out_nEventiLetti giving how many are set. Only records after the last ResetLavaggiLog
        /// count, and only EventLog1 is read; when it is missing, the array stays all null and the
        /// count is 0.
        /// </summary>
        public string[] readLavaggiFromFiles(int numMaxEventsToRead, ref int out_nEventiLetti)
        {
            out_nEventiLetti = 0;

            string[] events = new string[numMaxEventsToRead];

            if (File.Exists(FileNameDAEventLog1))
            {
                // The wash state machine starts with lastWashEvent 16 (no wash open) and
                // openWashType 255 (no type recorded).
                Byte lastWashEvent = 16;
                Byte openWashType = 255;

                // Ring of the newest entries. firstWrittenEventOfCircBuffer is -1 while empty and
                // otherwise points to the oldest kept entry; indexFirstUnusedItemOfCircBuffer is
                // the next slot to write.
                string[] eventsCircBuffer = new string[numMaxEventsToRead];
                int firstWrittenEventOfCircBuffer = -1;
                int indexFirstUnusedItemOfCircBuffer = 0;
                FileStream fs = new FileStream(FileNameDAEventLog1, FileMode.Open, FileAccess.Read);

                //leggo eventi da file
                System.IO.BinaryReader binReader = new BinaryReader(fs);
                Byte[] event_ = binReader.ReadBytes(EVENT_SIZE);

                while (event_.Length > 0)
                {
                    // lettura eventi
                    switch(event_[0])
                    {
                        case EVENT_CODE_WashingStart:
                            // A start is accepted only when no wash is open and its type is 0–3. A
                            // second start before an end is ignored, so each wash yields one
                            // entry.
                            if (    (16 == lastWashEvent)
		                            && ((event_[7] == 2) || (event_[7] == 1) || (event_[7] == 3) || (event_[7] == 0)))
                            {

                                DateTime evtDt = new DateTime(event_[3] + 2000, (int)event_[2], (int)event_[1], (int)event_[4], (int)event_[5], (int)event_[6]);

                                string strEvent = string.Empty;
                                if (event_[7] == 2)
                                {
                                    strEvent = Globals.getLocale().msg(eMsgSta.LavaggioSanitario);
                                }
                                else if (event_[7] == 1)
                                {
                                    strEvent = Globals.getLocale().msg(eMsgSta.WashManualMixer);
                                }
                                else if (event_[7] == 3)
                                {
                                    strEvent = Globals.getLocale().msg(eMsgSta.WashManualGruppo);
                                }
                                else if (event_[7] == 0)
                                {
                                    strEvent = Globals.getLocale().msg(eMsgSta.WashAuto);
                                }
                                                                                                                                    // add new event to circ buffer
                                lastWashEvent = EVENT_CODE_WashingStart;
                                openWashType = event_[7];

                                eventsCircBuffer[indexFirstUnusedItemOfCircBuffer] = String.Format("{0:dd/MM/yyyy HH:mm} - {1}", evtDt, strEvent);

                                // When the buffer is full, writing over the oldest slot moves the
                                // oldest pointer forward. With size 3 and entries A–D, D
                                // overwrites A in slot 0 and the oldest becomes slot 1.
                                if (firstWrittenEventOfCircBuffer == -1)
                                    firstWrittenEventOfCircBuffer = indexFirstUnusedItemOfCircBuffer;
                                else if (indexFirstUnusedItemOfCircBuffer == firstWrittenEventOfCircBuffer)
                                    firstWrittenEventOfCircBuffer = (indexFirstUnusedItemOfCircBuffer + 1) % eventsCircBuffer.Length;

                                if (++indexFirstUnusedItemOfCircBuffer == eventsCircBuffer.Length)
                                    indexFirstUnusedItemOfCircBuffer = 0;
                            }

                            break;

                        case EVENT_CODE_WashingEnd:
                            // An end closes an open wash; an end with no wash open changes
                            // nothing.
                            if (openWashType != 255) // esci se non ho letto nessun evento
                            {
                                lastWashEvent = 16;   // il carattere #16 ? usato per trasformare qualsiasi evento in un carattere non utile
                                openWashType = 255;
                            }
                            break;

                        case EVENT_CODE_InitialCheckEnd:    // alla fine, se ci ? stato un lavaggio devo cambiare lo stato e devo aggiungere lo stato e devo aggiungere il check iniziale
                            // An initial-check end while a type-2 wash is open adds an entry at
                            // the check's own time and leaves the wash open. For any other open
                            // type, it closes the wash without adding an entry.
                            if (EVENT_CODE_WashingStart == lastWashEvent)
                            {
                                if (openWashType == 2)
                                {
                                    DateTime evtDt = new DateTime(event_[3] + 2000, (int)event_[2], (int)event_[1], (int)event_[4], (int)event_[5], (int)event_[6]);

                                    string strEvent = Globals.getLocale().msg(eMsgSta.InitialCheck);

                                    eventsCircBuffer[indexFirstUnusedItemOfCircBuffer] = String.Format("{0:dd/MM/yyyy HH:mm} - {1}", evtDt, strEvent);
                                    if (firstWrittenEventOfCircBuffer == -1)
                                        firstWrittenEventOfCircBuffer = indexFirstUnusedItemOfCircBuffer;
                                    else if (indexFirstUnusedItemOfCircBuffer == firstWrittenEventOfCircBuffer)
                                        firstWrittenEventOfCircBuffer = (indexFirstUnusedItemOfCircBuffer + 1) % eventsCircBuffer.Length;

                                    if (++indexFirstUnusedItemOfCircBuffer == eventsCircBuffer.Length)
                                        indexFirstUnusedItemOfCircBuffer = 0;
                                }
                                else
                                {
                                    lastWashEvent = 16;   // il carattere #16 ? usato per trasformare qualsiasi evento in un carattere non utile
                                    openWashType = 255;
                                }
                            }
                            break;

                        // Resetting the pointers makes earlier entries unreachable even though the
                        // strings stay in the array, so only washes after the newest reset are
                        // returned.
                        case EVENT_CODE_ResetLavaggiLog:
                            lastWashEvent = 16;   // il carattere #16 ? usato per trasformare qualsiasi evento in un carattere non utile
                            openWashType = 255;
                            indexFirstUnusedItemOfCircBuffer = 0;
                            firstWrittenEventOfCircBuffer = -1;
                            break;
                    }
                    
                    event_ = binReader.ReadBytes(EVENT_SIZE);
                }
                binReader.Close();
                fs.Close();

                // copio array circolare nell'array da tornare e gli annullo.
                if ((indexFirstUnusedItemOfCircBuffer > 0) || (firstWrittenEventOfCircBuffer > -1))   // controllo che ci sia qualcosa
                {
                    bool bEventiFiniti = false;

                    // Steps back from the next free slot to the newest entry, wrapping from 0 to
                    // the last index.
                    if (indexFirstUnusedItemOfCircBuffer == 0)          // riporto indietro l'indice che punta al primo elemento valido
                        indexFirstUnusedItemOfCircBuffer = eventsCircBuffer.Length - 1;
                    else
                        indexFirstUnusedItemOfCircBuffer--;

                    // Copies from newest to oldest and stops at the oldest pointer. In the size-3
                    // example, slots 0, 2 and 1 are read, giving D, C, B.
                    do
                    {
                        events[out_nEventiLetti++] = eventsCircBuffer[indexFirstUnusedItemOfCircBuffer];

                        if (indexFirstUnusedItemOfCircBuffer == firstWrittenEventOfCircBuffer)
                            bEventiFiniti = true;
                        else
                        {
                            if (indexFirstUnusedItemOfCircBuffer == 0)          // riporto indietro l'indice che punta al prossimo elemento valido
                                indexFirstUnusedItemOfCircBuffer = eventsCircBuffer.Length;
                            indexFirstUnusedItemOfCircBuffer--;
                        }
                    }
                    while (!bEventiFiniti);
                }            
            }

            return events;
        }

        /// <summary>
        /// The error log, as readLavaggiFromFiles reads the washes: the last numMaxEventsToRead
        /// error events since the last error-log reset, newest first.
        /// </summary>
        public string[] readErrorsFromFiles(int numMaxEventsToRead, ref int out_nEventiLetti)
        {
            out_nEventiLetti = 0;
            string[] events = new string[numMaxEventsToRead];
            // Returns the all-null array with count 0 when the log is missing or no entries are
            // requested.
            if (!File.Exists(FileNameDAEventLog1) || numMaxEventsToRead <= 0)
                return events;

            System.Collections.Generic.List<string> found = new System.Collections.Generic.List<string>();
            using (BinaryReader binReader = new BinaryReader(new FileStream(FileNameDAEventLog1, FileMode.Open, FileAccess.Read)))
            {
                Byte[] event_ = binReader.ReadBytes(EVENT_SIZE);
                // The loop stops at the first short read, so a trailing partial record is ignored.
                while (event_.Length == EVENT_SIZE)
                {
                    // A reset record clears the list, so only errors after the newest reset
                    // remain.
                    if (event_[0] == EVENT_CODE_ResetErrorLog)
                        found.Clear();
                    else if (event_[0] == EVENT_CODE_Error)
                    {
                        DateTime evtDt = new DateTime(event_[3] + 2000, (int)event_[2], (int)event_[1], (int)event_[4], (int)event_[5], (int)event_[6]);
                        // Device and code are printed as numbers and the type byte as a character.
                        // For example, bytes 1, 5, 65 give "E1.5A".
                        found.Add(String.Format("{0:dd/MM/yyyy HH:mm} - E{1}.{2}{3}", evtDt, event_[7], event_[8], (char)event_[9]));
                    }
                    event_ = binReader.ReadBytes(EVENT_SIZE);
                }
            }
            // Walks the list from its end, so the newest error comes first, and stops after
            // numMaxEventsToRead entries.
            for (int i = found.Count - 1; i >= 0 && out_nEventiLetti < numMaxEventsToRead; i--)
                events[out_nEventiLetti++] = found[i];
            return events;
        }

        /// <summary>
        /// Copies the scan result into VMCstatus. When the log exists, hours and start time are
        /// always overwritten: with the newest FreeVendStart values if one was read, otherwise with
        /// 0 and the current time. Only the present flag shows whether free vend is active.
        /// </summary>
        public void scanEventsForFreevendStart()
        {
            bool bfree=false;
            int numH=0;
            DateTime dtStart=DateTime.Now;

            if (priv_doScanEventsForFreevendStart(FileNameDAEventLog1, ref bfree, ref numH, ref dtStart))
            { 
                getVMCStatus().FreeVendStartEvent_isPresent = bfree;
                getVMCStatus().FreeVendStartEvent_Nhours = numH;
                getVMCStatus().FreeVendStartEvent_DateTimeStart = dtStart;
            }
            else
            {
                getVMCStatus().FreeVendStartEvent_isPresent = false;
            }
        }

        // scorre la lista degli eventi (dal fondo alla cima) e verifica se un evento di freevend. N.b.: questa funzione setta il bFreeVendStartEvent_isPresent a FALSE se l'evento non è stato trovato.
        static bool priv_doScanEventsForFreevendStart(string filename, 
                                                ref bool out_bFreeVendStartEvent_isPresent, 
                                                ref int out_FreeVendStartEvent_Nhours,
                                                ref DateTime out_FreeVendStartEvent_DateTimeStart)
        {
            // Returns false only when the file is missing. Otherwise it returns true even if no
            // event was found or an exception occurred, with the present flag left false.
            if (!File.Exists(filename))
                return false;

            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            System.IO.BinaryReader binReader = new BinaryReader(fs);
            out_bFreeVendStartEvent_isPresent = false;
            
            try
            {
                int counter = 0;
                // Reads records from the last whole one back to the first by seeking to each
                // position.
                int numTotEventi = (int)(fs.Length / EVENT_SIZE);

                while (counter < numTotEventi)
                {
                        // ricerco partendo dal fondo
                    fs.Seek((numTotEventi - counter - 1) * EVENT_SIZE, SeekOrigin.Begin);

                    Byte[] event_ = binReader.ReadBytes(EVENT_SIZE);
                    counter++;

                    // Only the newest FreeVendStart is examined, because both branches break.
                    // Example: bytes 7–8 = 44, 1 give 300 hours; a start 10 hours ago is still
                    // active.
                    if (event_[0] == EVENT_CODE_FreeVendStart)
                    {
                        out_FreeVendStartEvent_Nhours = (int)(event_[7] + 256 * event_[8]);
                        out_FreeVendStartEvent_DateTimeStart = new DateTime(event_[3] + 2000, (int)event_[2], (int)event_[1], (int)event_[4], (int)event_[5], (int)event_[6]);

                        // A duration of 0 counts as not active, even when the start is recent.
                        if (((DateTime.Now - out_FreeVendStartEvent_DateTimeStart).TotalHours >= out_FreeVendStartEvent_Nhours)
                            || (0 == out_FreeVendStartEvent_Nhours))
                        {
                            // tempo scaduto
                            break;
                        }
                        else
                        {
                            // trovato evento con non ancora scaduto - NON LEGGI PIU' ALTRI EVENTI
                            out_bFreeVendStartEvent_isPresent = true;
                            break;
                        }
                    }
                }
            }
            catch
            {
                // do nothing
            }

            binReader.Close();
            fs.Close();

            return true;
        }

        /// <summary>
        /// Generic record writer: p1 and p2 go to bytes 7 and 8, bytes 9–14 are zero and byte 15
        /// holds the checksum. The one-line wrappers below all go through it.
        /// </summary>
        public void WriteEvent_Log(byte eventCode, byte p1, byte p2)
        {
            Byte byteArrCounter = 0;

            dt = DateTime.Now;

            EventArray[byteArrCounter++] = eventCode;         // [0] Event Code
            EventArray[byteArrCounter++] = (Byte)dt.Day;
            EventArray[byteArrCounter++] = (Byte)dt.Month;
            EventArray[byteArrCounter++] = (Byte)(dt.Year - 2000);
            EventArray[byteArrCounter++] = (Byte)dt.Hour;
            EventArray[byteArrCounter++] = (Byte)dt.Minute;
            EventArray[byteArrCounter++] = (Byte)dt.Second;         // [6]

            EventArray[byteArrCounter++] = p1;
            EventArray[byteArrCounter++] = p2;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = EvalChecksum(EventArray, byteArrCounter - 1);

            myWriteFileTwice(FileNameDAEventLog1, FileNameDAEventLog2, EventArray, EVENT_SIZE, FileMode.Append);
        }

        public void WriteEvent_ResetPartialMan()
        {
            WriteEvent_Log(EVENT_CODE_ResetPartialMan, 0, 0);
        }

        public void WriteEvent_ResetFullMan()
        {
            WriteEvent_Log(EVENT_CODE_ResetFullMan, 0, 0);
        }

        public void WriteEvent_ClearFC()
        {
            WriteEvent_Log(EVENT_CODE_ClearFC, 0, 0);
        }

        public void WriteEvent_ResetErrorLog()
        {
            WriteEvent_Log(EVENT_CODE_ResetErrorLog, 0, 0);
        }

        /// <summary>
        /// The type is stored in byte 7. countTotNumLavaggiFromFile and readLavaggiFromFiles only
        /// recognise values 0–3.
        /// </summary>
        public void WriteEvent_WashingStart(byte washingType)
        {
            WriteEvent_Log(EVENT_CODE_WashingStart, washingType, 0);
        }

        public void WriteEvent_WashingEnd()
        {
            WriteEvent_Log(EVENT_CODE_WashingEnd, 0, 0);
        }

        public void WriteEvent_ResetLogLavaggi()
        {
            WriteEvent_Log(EVENT_CODE_ResetLavaggiLog, 0, 0);
        }

        public void WriteEvent_WriteReadFile(Byte pWriteReadFileType)
        {
            WriteEvent_Log(EVENT_CODE_WriteReadFile, pWriteReadFileType, 0);
        }


        /// <summary>
        /// Stores the debug code, the pressed selection, the selection status and the machine state
        /// in bytes 7–10. Bytes 11–14 are zero.
        /// </summary>
        public void WriteEvent_DebugSW(Byte pDebugSWcode)
        {
            Byte byteArrCounter = 0;

            dt = DateTime.Now;

            EventArray[byteArrCounter++] = EVENT_CODE_DebugSW;      // [0] DebugSW code
            EventArray[byteArrCounter++] = (Byte)dt.Day;
            EventArray[byteArrCounter++] = (Byte)dt.Month;
            EventArray[byteArrCounter++] = (Byte)(dt.Year - 2000);
            EventArray[byteArrCounter++] = (Byte)dt.Hour;
            EventArray[byteArrCounter++] = (Byte)dt.Minute;
            EventArray[byteArrCounter++] = (Byte)dt.Second;
            EventArray[byteArrCounter++] = pDebugSWcode;
            EventArray[byteArrCounter++] = getVMCStatus().getSelectionPressed();
            EventArray[byteArrCounter++] = getVMCStatus().SelectionStatus;
            EventArray[byteArrCounter++] = (Byte)getVMCStatus().VMCstate;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = EvalChecksum(EventArray, byteArrCounter - 1);

            myWriteFileTwice(FileNameDAEventLog1, FileNameDAEventLog2, EventArray, EVENT_SIZE, FileMode.Append);
        }
        
        /// <summary>
        /// Splits the hour count into a low and high byte, so only 0–65535 round-trips.
        /// priv_doScanEventsForFreevendStart rebuilds it as byte7 + 256*byte8.
        /// </summary>
        public void WriteEvent_FreeVendStart(int pFreeVendStart_N_Hours)
        {
            WriteEvent_Log(EVENT_CODE_FreeVendStart, (byte)(pFreeVendStart_N_Hours), (byte)(pFreeVendStart_N_Hours / 256));
        }

        /// <summary>
        /// The first eight bytes of PaymentCashLess_ID_array fill the whole payload (bytes 7–14),
        /// so this record has no zero padding.
        /// </summary>
        public void WriteEvent_UnlockDoor()
        {
            Byte byteArrCounter = 0;

            dt = DateTime.Now;

            EventArray[byteArrCounter++] = EVENT_CODE_UnlockDoor;
            EventArray[byteArrCounter++] = (Byte)dt.Day;
            EventArray[byteArrCounter++] = (Byte)dt.Month;
            EventArray[byteArrCounter++] = (Byte)(dt.Year - 2000);
            EventArray[byteArrCounter++] = (Byte)dt.Hour;
            EventArray[byteArrCounter++] = (Byte)dt.Minute;
            EventArray[byteArrCounter++] = (Byte)dt.Second;         
            EventArray[byteArrCounter++] = getVMCStatus().PaymentCashLess_ID_array[0];      
            EventArray[byteArrCounter++] = getVMCStatus().PaymentCashLess_ID_array[1];  
            EventArray[byteArrCounter++] = getVMCStatus().PaymentCashLess_ID_array[2];
            EventArray[byteArrCounter++] = getVMCStatus().PaymentCashLess_ID_array[3];
            EventArray[byteArrCounter++] = getVMCStatus().PaymentCashLess_ID_array[4];
            EventArray[byteArrCounter++] = getVMCStatus().PaymentCashLess_ID_array[5];
            EventArray[byteArrCounter++] = getVMCStatus().PaymentCashLess_ID_array[6];
            EventArray[byteArrCounter++] = getVMCStatus().PaymentCashLess_ID_array[7];
            EventArray[byteArrCounter++] = EvalChecksum(EventArray, byteArrCounter - 1);

            myWriteFileTwice(FileNameDAEventLog1, FileNameDAEventLog2, EventArray, EVENT_SIZE, FileMode.Append);
        }

        /// <summary>
        /// Stores the grinder index in byte 7 and the two 16-bit values in low/high order in bytes
        /// 8–9 and 10–11. Bytes 12–14 are zero.
        /// </summary>
        public void WriteEvent_VarigrindAdjustiment(byte grinderIndex, UInt16 Varigrind_flow_mid_measured, UInt16 Varigrind_Rotation_Grinder_x_new)
        {
            Byte byteArrCounter = 0;
            dt = DateTime.Now;

            EventArray[byteArrCounter++] = EVENT_CODE_VarigrindAdjustiment;         // [0] Event Code
            EventArray[byteArrCounter++] = (Byte)dt.Day;
            EventArray[byteArrCounter++] = (Byte)dt.Month;
            EventArray[byteArrCounter++] = (Byte)(dt.Year - 2000);
            EventArray[byteArrCounter++] = (Byte)dt.Hour;
            EventArray[byteArrCounter++] = (Byte)dt.Minute;
            EventArray[byteArrCounter++] = (Byte)dt.Second;         // [6]
            EventArray[byteArrCounter++] = grinderIndex;            // [7]
            EventArray[byteArrCounter++] = (Byte)Varigrind_flow_mid_measured;            // [8]
            EventArray[byteArrCounter++] = (Byte)(Varigrind_flow_mid_measured / 256);    // [9]
            EventArray[byteArrCounter++] = (Byte)Varigrind_Rotation_Grinder_x_new;       // [10]
            EventArray[byteArrCounter++] = (Byte)(Varigrind_Rotation_Grinder_x_new / 256);    //[11]
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = 0;
            EventArray[byteArrCounter++] = EvalChecksum(EventArray, byteArrCounter - 1);

            myWriteFileTwice(FileNameDAEventLog1, FileNameDAEventLog2, EventArray, EVENT_SIZE, FileMode.Append);
        }

        /// <summary>
        /// Writes the first fSize bytes of myArray to File1 and then File2, each with its own try,
        /// so a failure on the first still attempts the second. Returns the number of failed writes
        /// (0–2); the callers in this class ignore it.
        /// </summary>
        private Byte myWriteFileTwice(String File1, String File2, Byte[] myArray, int fSize, FileMode fMode)
        {
            FileStream fs;
            BinaryWriter binWriter;

            Byte ii = 1;
            Byte nErr = 0;

            do
            {
                try
                {
                    if (ii == 1)
                        fs = new FileStream(File1, fMode);
                    else
                        fs = new FileStream(File2, fMode);

                    binWriter = new BinaryWriter(fs);
                    binWriter.Write(myArray, 0, fSize);
                    binWriter.Close();
                    fs.Close();
                }
                catch (Exception)
                {
                    // The exception is swallowed and only counted.
                    nErr++;
                }

                ii++;

            } while (ii <= 2);

            return nErr;
        }

        /// <summary>
        /// Persists the in-memory counters to both counter files through the counter object.
        /// </summary>
        public void counterFile_serializeAndWrite()
        {
            DACounter.writeToFileTwice(FileNameDACounter1, FileNameDACounter2);
        }

        /// <summary>
        /// Stamps the update time, clears the partial counters, then saves, so the files hold the
        /// cleared values.
        /// </summary>
        public void counterFile_resetPartialCountersAndWriteFile()
        {
            this.lastTimeDACounterUpdatedMSec = Globals.getTimeNowMSec();

            DACounter.resetParziali();
            this.counterFile_serializeAndWrite();
        }
        
        /// <summary>
        /// Does nothing when no selection is pressed (0). Otherwise it logs the selection first,
        /// then updates the counters, then saves them, so the save persists the counter changes
        /// made by this call; the web menu's sales file follows them.
        /// </summary>
        public void UpdateDataAudit()
        {
            Byte SelPressed = getVMCStatus().getSelectionPressed();

            if (SelPressed == 0)
                return;

            WriteEvent_Sel();

            // The happy-hour flag is read at this moment and decides which counter set receives
            // the selection.
            UpdateDACounters(getVMCDataFile().isNowHappyHour);

            counterFile_serializeAndWrite();
            // Runs after the save, so the sales file is built from the counters just updated.
            getVMCDataFile().GenerateJsFileWithStatisticSales();
        }

        VMCdataFile getVMCDataFile()
        {
            return Globals.getVMCDataFile();
        }

        VMCstatus getVMCStatus()
        {
            return Globals.getVMCStatus();
        }

        VMCdataAudit getVMCDataAudit()
        {
            return Globals.getVMCDataAudit();
        }

        
        /// <summary>
        /// Reads event records from the end of a file toward its start. Callers open, call getEvent
        /// until it returns null, then close.
        /// </summary>
        class ReverseFileEventScanner 
        {
            FileStream fs = null;
            System.IO.BinaryReader br = null;
            int numTotEventi = 0;
            int curEvento = 0;
            

            public ReverseFileEventScanner()
            {
            }

            public bool open(string filename)
            {
                if (!File.Exists(filename))
                    return false;

                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                br = new System.IO.BinaryReader(fs);
                numTotEventi = (int)(fs.Length / EVENT_SIZE);
                
                // curEvento is the number of records still unread, so reading starts from the last
                // whole record.
                curEvento = numTotEventi;

                return true;
            }

            public void close()
            {
                if (br != null)
                {
                    br.Close();
                }

                if (fs != null)
                {
                    fs.Close();
                }
            }

            public byte[] getEvent(ref DateTime out_eventDatetime, ref byte out_eventCode)
            {
                // Null once every record has been returned, or when open was never called or
                // failed.
                if (curEvento == 0)
                    return null;

                try
                {
                    // Record curEvento-1 is the newest one not yet returned.
                    fs.Seek((curEvento - 1) * EVENT_SIZE, SeekOrigin.Begin);

                    byte[] event_ = br.ReadBytes(EVENT_SIZE);

                    out_eventCode = event_[0];
                    out_eventDatetime = new DateTime(event_[3] + 2000, (int)event_[2], (int)event_[1], (int)event_[4], (int)event_[5], (int)event_[6]);

                    curEvento--;

                    return event_;
                }
                catch
                {
                    // On a read or date error it returns null without decrementing, so curEvento
                    // still points at the failing record.
                    return null;
                }
            }
        }
    }
}
