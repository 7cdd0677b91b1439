/*
 * Saves audit counters for snack and drink selections to a binary file and loads them back.
 * TotaleParziale is the basic pair: a lifetime total and a partial that can be cleared on its own.
 * ContatoriSelezioni groups these pairs for one category of selections, split by payment type and
 * by selection slot. writeToFileTwice writes a checksum word, the version, the normal, free-vend,
 * happy-hour and test counters, then the loose fields. readFromFile reads back in that same order,
 * and also maps the older flat layouts (versions 1 and 2) onto the current fields.
 */
using System;
using System.IO;
using System.Linq;

namespace galneTra
{
    // serializza | deserializza
    // i contatori di statistica/audit delle selezioni degli snack e delle bevande
    // infatti da VMC 7,
    // i distributori snack e bibite avranno lo stesso SW.
    public class VMCAuditContatoreDAv1
    {
        
        /// <summary>
        /// Version written after the checksum word; deserialize sends any stored version other than
        /// 1 or 2 to the current layout.
        /// </summary>
        private const uint VERSIONE = 3; // questa classe := versione 3
        /// <summary>
        /// Length of decounters in the current layout; the legacy layout carries only 20 of them,
        /// and those are copied into the first 20 slots.
        /// </summary>
        private const uint NUM_DECOUNTERS = 64;

        /// <summary>
        /// Pair of counters that grow together: totale accumulates for the whole life of the data,
        /// while parziale can be cleared alone by reset(false).
        /// </summary>
        public class TotaleParziale
        {
            public uint totale;
            public uint parziale;

            public TotaleParziale()
            {
                reset(true);
            }
            /// <summary>
            /// Passing false clears only the partial, which is how resetParziali keeps lifetime
            /// totals.
            /// </summary>
            public void reset(bool bResetTotale)
            {
                parziale = 0;
                if (bResetTotale)
                    totale = 0;
            }
            /// <summary>
            /// Reads totale then parziale, the order write emits them, so the two methods must
            /// change together.
            /// </summary>
            public void read(BinaryReader fs)
            {
                totale = BufferUtils.readUINT(fs);
                parziale = BufferUtils.readUINT(fs);
            }
            public void write(MemoryStream ms)
            {
                BufferUtils.writeUINTtoMs(ms, totale);
                BufferUtils.writeUINTtoMs(ms, parziale);
            }
            /// <summary>
            /// Adds the same amount to both halves; for example totale 10 and parziale 3 plus 2
            /// become 12 and 5.
            /// </summary>
            public void add(uint i)
            {
                totale += i;
                parziale += i;
            }
        };

        /// <summary>
        /// Counters for one category of selections: the selection count, money collected overall
        /// and by payment type, and a count for each of the 64 selection slots.
        /// </summary>
        public class ContatoriSelezioni
        {
            const int NUM_SELEZIONI = 64;
            /// <summary>
            /// Per-group layout version, written ahead of each group's counters, so every group in
            /// the file starts with its own version word.
            /// </summary>
            const uint VERSIONE = 1;

            public TotaleParziale numSelezioni = new TotaleParziale();

            public TotaleParziale euro = new TotaleParziale();
            public TotaleParziale euroCoin = new TotaleParziale();
            public TotaleParziale euroCashless = new TotaleParziale();
            public TotaleParziale euroRFID = new TotaleParziale();
            public TotaleParziale euroOther = new TotaleParziale();
            public TotaleParziale[] dettaglioPerSelezione = new TotaleParziale[NUM_SELEZIONI];

            /// <summary>
            /// The slot objects must exist before reset runs, because reset walks every slot.
            /// </summary>
            public ContatoriSelezioni()
            {
                for (var i = 0; i < NUM_SELEZIONI; i++)
                    dettaglioPerSelezione[i] = new TotaleParziale();
                reset(true);
            }
            public void reset(bool bResetTotale)
            {
                numSelezioni.reset(bResetTotale);
                euro.reset(bResetTotale);
                euroCoin.reset(bResetTotale);
                euroCashless.reset(bResetTotale);
                euroRFID.reset(bResetTotale);
                euroOther.reset(bResetTotale);
                for (var i = 0; i < NUM_SELEZIONI; i++)
                    dettaglioPerSelezione[i].reset(bResetTotale);
            }
            /// <summary>
            /// Clears everything first, then reads the group's version word only to keep the stream
            /// aligned, followed by the fields in the order write emits them.
            /// </summary>
            public void read(BinaryReader fs)
            {
                reset(true);
                var fileVersion = BufferUtils.readUINT(fs);
                numSelezioni.read(fs);
                euro.read(fs);
                euroCoin.read(fs);
                euroCashless.read(fs);
                euroRFID.read(fs);
                euroOther.read(fs);
                for (var i = 0; i < NUM_SELEZIONI; i++)
                    dettaglioPerSelezione[i].read(fs);
            }
            public void write(MemoryStream ms)
            {
                BufferUtils.writeUINTtoMs(ms, VERSIONE);
                numSelezioni.write(ms);
                euro.write(ms);
                euroCoin.write(ms);
                euroCashless.write(ms);
                euroRFID.write(ms);
                euroOther.write(ms);
                for (var i = 0; i < NUM_SELEZIONI; i++)
                    dettaglioPerSelezione[i].write(ms);
            }

            /// <summary>
            /// selNum indexes dettaglioPerSelezione directly, so it is zero-based and must be below
            /// 64. Example: registra(5, Coin, 120) adds 1 to numSelezioni and to slot 5, and adds
            /// 120 to euro and to euroCoin.
            /// </summary>
            public void registra(byte selNum, eVMCPaymentType paymentType, uint price)
            {
                numSelezioni.add(1);    // ho fatto la seselz
                dettaglioPerSelezione[selNum].add(1);   // ho fatto la seselznum
                // With no payment type only the counts move. Any paid selection adds to euro and
                // to exactly one per-type counter, and types not listed go to euroOther.
                if (paymentType != eVMCPaymentType.None)
                {
                    euro.add(price);
                    // conta anche il pagamento per tipo
                    switch (paymentType)
                    {
                        case eVMCPaymentType.Coin:
                            euroCoin.add(price);
                            break;
                        case eVMCPaymentType.Cashless1:
                            euroCashless.add(price);
                            break;
                        case eVMCPaymentType.RFID:   // aggiunta 5/10/2015
                            euroRFID.add(price);  
                            break;
                        default:
                            euroOther.add(price);
                            break;
                    }
                }
            }
        };

        public ContatoriSelezioni selezioniPL1 = new ContatoriSelezioni();
        public ContatoriSelezioni selezioniPL2 = new ContatoriSelezioni();
        public ContatoriSelezioni selezioniPL3 = new ContatoriSelezioni();
        public ContatoriSelezioni selezioniPL4 = new ContatoriSelezioni();
        public ContatoriSelezioni selezioniCA = new ContatoriSelezioni();
        public ContatoriSelezioni selezioniDA = new ContatoriSelezioni();
        public ContatoriSelezioni selezioniDB = new ContatoriSelezioni();
        /// <summary>
        /// Only these three groups and selezioniDiTest are cleared by reset and written and read by
        /// the file routines below.
        /// </summary>
        public ContatoriSelezioni selezioniNormali = new ContatoriSelezioni();
        public ContatoriSelezioni selezioniFreevend = new ContatoriSelezioni();
        public ContatoriSelezioni selezioniHappyhour = new ContatoriSelezioni();
        public TotaleParziale selezioniDiTest = new TotaleParziale();


        public uint numEspressoWashings;

        public uint varigrind_data_A;
        public uint varigrind_data_B;

        public uint dateFirstInstall; // castabile in DateTime
        public uint timeFirstInstall; // castabile in DateTime
        /// <summary>
        /// resetParziali stamps this pair; the install pair is set only by loading from file or
        /// cleared by reset.
        /// </summary>
        public uint dateLastResetPC; // castabile in DateTime
        public uint timeLastResetPC; // castabile in DateTime
        public uint totValueEjectedChangeGiver;
        public uint partValueEjectedChangeGiver;

        public uint[] decounters = new uint[NUM_DECOUNTERS];

        public VMCAuditContatoreDAv1()
        {
            reset();
        }
        /// <summary>
        /// Clears totals and partials alike. readFromFile calls it first, so a missing file or a
        /// failed read leaves zeroed counters rather than stale ones.
        /// </summary>
        public void reset()
        {
            selezioniNormali.reset(true);
            selezioniFreevend.reset(true);
            selezioniHappyhour.reset(true);
            selezioniDiTest.reset(true);
            numEspressoWashings = 0;
            varigrind_data_A = 0;
            varigrind_data_B = 0;
            dateFirstInstall = 0;
            timeFirstInstall = 0;
            dateLastResetPC = 0;
            timeLastResetPC = 0;
            totValueEjectedChangeGiver = 0;
            partValueEjectedChangeGiver = 0;
            for (var i = 0; i < NUM_DECOUNTERS; i++)
                decounters[i] = 0;
        }
        /// <summary>
        /// Clears only the partial halves, keeping lifetime totals, and records when this reset
        /// happened.
        /// </summary>
        public void resetParziali()
        {
            selezioniNormali.reset(false);
            selezioniFreevend.reset(false);
            selezioniHappyhour.reset(false);
            selezioniDiTest.reset(false);

            DateTime d = DateTime.Now;
            // Packs the date into one word, one byte each from low to high: year minus 2000,
            // month, day.
            dateLastResetPC = (uint)(d.Year - 2000 + d.Month * 256 + d.Day * 256 * 256);
            // Packs the time the same way: hour, minute, second. For example 14:30:05 gives 14 +
            // 30*256 + 5*65536 = 335374.
            timeLastResetPC = (uint)(d.Hour + d.Minute * 256 + d.Second * 256 * 256);
        }
        /// <summary>
        /// Returns true only after deserialize succeeds. It returns false when the file is missing
        /// or when reading throws, and in both cases the counters stay at their reset values.
        /// </summary>
        public bool readFromFile(string filename)
        {
            // With a single try the loop body runs once.
            const int MAX_TRIES = 1;

            reset();
            if (!System.IO.File.Exists(filename))
                return false;
            for (var numTry = 0; numTry < MAX_TRIES; numTry++)
            {
                FileStream fs = null;
                BinaryReader br = null;
                try
                {
                    fs = new System.IO.FileStream(filename, FileMode.Open, FileAccess.Read);
                    br = new System.IO.BinaryReader(fs);
                    bool bSuccess = deserialize(br);
                    br.Close();
                    fs.Close();
                    if (bSuccess)
                        return true;
                }
                catch (Exception)
                {
                    // On any exception it closes the streams and discards partly read data by
                    // calling reset. A full garbage collection then runs before the loop ends and
                    // false is returned.
                    if (br != null)
                        br.Close();
                    if (fs != null)
                        fs.Close();
                    br = null;
                    fs = null;
                    reset();
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();

                }
            }
            return false;
        }

        /// <summary>
        /// Chooses the layout by the second word. Versions other than 1 and 2, including any
        /// unknown value, go to the current layout, which continues right after the version word.
        /// </summary>
        private bool deserialize(BinaryReader fs)
        {
            /*skippo il checksum*/
            var csum = BufferUtils.readUINT(fs);
            var fileVersion = BufferUtils.readUINT(fs); 

            // Versions 1 and 2 share the old flat layout and differ only in how many per-selection
            // counters they hold. That layout is read from the file's start, checksum and version
            // included.
            if (fileVersion == 1 || fileVersion == 2)
            {
                fs.BaseStream.Seek(0, SeekOrigin.Begin);
                return deserializeV1(fs, fileVersion);
            }
            return deserializeV3(fs);
        }
        private bool deserializeV3(BinaryReader fs)
        {
            // The order here must mirror writeToFileTwice exactly, and each group consumes its own
            // leading version word.
            selezioniNormali.read(fs);
            selezioniFreevend.read(fs);
            selezioniHappyhour.read(fs);
            selezioniDiTest.read(fs);

            numEspressoWashings = BufferUtils.readUINT(fs);
            varigrind_data_A = BufferUtils.readUINT(fs);
            varigrind_data_B = BufferUtils.readUINT(fs);
            dateFirstInstall = BufferUtils.readUINT(fs);
            timeFirstInstall = BufferUtils.readUINT(fs);
            dateLastResetPC = BufferUtils.readUINT(fs);
            timeLastResetPC = BufferUtils.readUINT(fs);
            totValueEjectedChangeGiver = BufferUtils.readUINT(fs);
            partValueEjectedChangeGiver = BufferUtils.readUINT(fs);
            // Fills decounters with NUM_DECOUNTERS words, the last field of the current layout.
            BufferUtils.readUINTArray(fs, NUM_DECOUNTERS, ref decounters);

            return true;

        }
        /// <summary>
        /// Reads the old flat layout into locals, then maps them onto the current groups. Payout
        /// figures go to selezioniNormali, and fields that had no partial in that layout get a
        /// parziale of zero.
        /// </summary>
        private bool deserializeV1(BinaryReader fs, uint fileVersion)
        {
            // legacy, serializzazione della prima versione del file

            uint numEspressoWashings = 0, varigrind_data_A = 0, varigrind_data_B = 0,
                totNumPayouts = 0, partNumPayouts = 0, totPayout = 0, partPayout = 0,
                totEuroCoin = 0, partEuroCoin = 0, totEuroCashless = 0, partEuroCashless = 0,
                totEuroRFID = 0, partEuroRFID = 0, totEuroOther = 0, partEuroOther = 0,
                totEspressoSelected = 0, totNumPayoutsFreeVend = 0,
                dateFirstInstall = 0, timeFirstInstall = 0,
                dateLastResetPC = 0, timeLastResetPC = 0, totValueEjectedChangeGiver = 0, partValueEjectedChangeGiver = 0;
            // Sized for the larger layout; version 1 fills only the first 50 entries and the rest
            // stay zero.
            uint[] totCountPerSelection = new uint[VMCConfig.NUM_MAX_SELECTIONS];
            uint[] partCountPerSelection = new uint[VMCConfig.NUM_MAX_SELECTIONS];
            uint[] decounters = new uint[20];
            int k;
            for (k = 0; k < VMCConfig.NUM_MAX_SELECTIONS; k++)
                totCountPerSelection[k] = partCountPerSelection[k] = 0;
            for (k = 0; k < 20; k++)
                decounters[k] = 0;

            /*skippo il checksum della prima versione del file*/
            BufferUtils.readUINT(fs);

            /*skippo la version info nella prime versioni del file*/
            BufferUtils.readUINT(fs);

            // The legacy file fixes this order: three values, five ignored words, the payout
            // block, ten ignored words, the change-giver pair, seven ignored words, then the
            // per-selection arrays and the decounters.
            numEspressoWashings = BufferUtils.readUINT(fs);
            varigrind_data_A = BufferUtils.readUINT(fs);
            varigrind_data_B = BufferUtils.readUINT(fs);

            /*skippo*/
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);

            totNumPayouts = BufferUtils.readUINT(fs);
            partNumPayouts = BufferUtils.readUINT(fs);
            totPayout = BufferUtils.readUINT(fs);
            partPayout = BufferUtils.readUINT(fs);
            totEuroCoin = BufferUtils.readUINT(fs);
            partEuroCoin = BufferUtils.readUINT(fs);
            totEuroCashless = BufferUtils.readUINT(fs);
            partEuroCashless = BufferUtils.readUINT(fs);
            totEuroRFID = BufferUtils.readUINT(fs);
            partEuroRFID = BufferUtils.readUINT(fs);
            totEuroOther = BufferUtils.readUINT(fs);
            partEuroOther = BufferUtils.readUINT(fs);
            totEspressoSelected = BufferUtils.readUINT(fs);
            totNumPayoutsFreeVend = BufferUtils.readUINT(fs);
            dateFirstInstall = BufferUtils.readUINT(fs);
            timeFirstInstall = BufferUtils.readUINT(fs);

            dateLastResetPC = BufferUtils.readUINT(fs);
            timeLastResetPC = BufferUtils.readUINT(fs);


            /*skippo*/
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);

            totValueEjectedChangeGiver = BufferUtils.readUINT(fs);
            partValueEjectedChangeGiver = BufferUtils.readUINT(fs);

            /*skippo*/
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);
            BufferUtils.readUINT(fs);

            int numSelezioniDaLeggere;
            // Version 1 stored 50 per-selection pairs and version 2 stored
            // VMCConfig.NUM_MAX_SELECTIONS. Reading the wrong count would shift the decounters
            // that follow.
            if (fileVersion == 1)
                numSelezioniDaLeggere = 50;
            else
                numSelezioniDaLeggere = VMCConfig.NUM_MAX_SELECTIONS;
            BufferUtils.readUINTArray(fs, (uint)numSelezioniDaLeggere, ref totCountPerSelection);
            BufferUtils.readUINTArray(fs, (uint)numSelezioniDaLeggere, ref partCountPerSelection);
            // The legacy layout always holds 20 decounters.
            BufferUtils.readUINTArray(fs, 20, ref decounters);

            this.numEspressoWashings = numEspressoWashings;
            this.varigrind_data_A = varigrind_data_A;
            this.varigrind_data_B = varigrind_data_B;

            this.dateFirstInstall = dateFirstInstall;
            this.timeFirstInstall = timeFirstInstall;
            this.dateLastResetPC = dateLastResetPC;
            this.timeLastResetPC = timeLastResetPC;
            this.totValueEjectedChangeGiver = totValueEjectedChangeGiver;
            this.partValueEjectedChangeGiver = partValueEjectedChangeGiver;
            // Only the first 20 decounters are restored; the rest keep the zero that readFromFile
            // set through reset.
            for (var i = 0; i < 20; i++)
            {
                this.decounters[i] = decounters[i];
            }

            
            {
                // Lifetime and partial payout figures land in selezioniNormali. The money counters
                // of the free-vend and happy-hour groups stay at zero.
                selezioniNormali.numSelezioni.totale = totNumPayouts;
                selezioniNormali.numSelezioni.parziale = partNumPayouts;

                selezioniNormali.euro.totale = totPayout;
                selezioniNormali.euro.parziale = partPayout;

                selezioniNormali.euroCashless.totale = totEuroCashless;
                selezioniNormali.euroCashless.parziale = partEuroCashless;

                selezioniNormali.euroCoin.totale = totEuroCoin;
                selezioniNormali.euroCoin.parziale = partEuroCoin;

                selezioniNormali.euroRFID.totale = totEuroRFID;
                selezioniNormali.euroRFID.parziale = partEuroRFID;

                selezioniNormali.euroOther.totale = totEuroOther;
                selezioniNormali.euroOther.parziale = partEuroOther;

                for (int i = 0; i < numSelezioniDaLeggere; i++)
                {
                    selezioniNormali.dettaglioPerSelezione[i].totale = totCountPerSelection[i];
                    selezioniNormali.dettaglioPerSelezione[i].parziale = partCountPerSelection[i];
                }
                selezioniDiTest.totale = totNumPayoutsFreeVend; // c'è stato un doppio scambio di campi a sto giro!
                selezioniDiTest.parziale = 0;

                // le freevend sono diventate dei selezioniFreevend
                selezioniFreevend.numSelezioni.totale = totEspressoSelected;
                selezioniFreevend.numSelezioni.parziale = 0;
            }
            
            return true;

        }
        /// <summary>
        /// Builds the whole image in memory, then passes the same bytes for both file names to
        /// BufferUtils.writeToFileTwice, which creates or overwrites the files.
        /// </summary>
        public void writeToFileTwice(string filename1, string filename2)
        {
            // mette un checksum come primo campo del file 

            uint csum = 0;

            byte[] arrBuf = null;
            using (var ms = new MemoryStream(1024))
            {

                // Zero placeholder that reserves the checksum's place; it is overwritten once the
                // rest of the buffer is known.
                BufferUtils.writeUINTtoMs(ms, csum);         // checksum 

                // The layout order below must match deserialize and deserializeV3.
                BufferUtils.writeUINTtoMs(ms, VERSIONE);
                selezioniNormali.write(ms);
                selezioniFreevend.write(ms);
                selezioniHappyhour.write(ms);
                selezioniDiTest.write(ms);

                BufferUtils.writeUINTtoMs(ms, numEspressoWashings);
                BufferUtils.writeUINTtoMs(ms, varigrind_data_A);
                BufferUtils.writeUINTtoMs(ms, varigrind_data_B);

                BufferUtils.writeUINTtoMs(ms, dateFirstInstall);
                BufferUtils.writeUINTtoMs(ms, timeFirstInstall);
                BufferUtils.writeUINTtoMs(ms, dateLastResetPC);
                BufferUtils.writeUINTtoMs(ms, timeLastResetPC);
                BufferUtils.writeUINTtoMs(ms, totValueEjectedChangeGiver);
                BufferUtils.writeUINTtoMs(ms, partValueEjectedChangeGiver);
                BufferUtils.writeUINTArraytoMs(ms, decounters, NUM_DECOUNTERS);
                arrBuf = ms.ToArray();
            }
            // The checksum covers the whole buffer while its leading field still holds zero.
            csum = BufferUtils.calcChecksumAsUInt(arrBuf, arrBuf.Length);
            int i = 0;
            // Writes the checksum back at offset 0, replacing the placeholder.
            BufferUtils.writeUInt(arrBuf, ref i, csum);
            BufferUtils.writeToFileTwice(arrBuf, arrBuf.Length, filename1, filename2, FileMode.Create);

        }


    };
}
