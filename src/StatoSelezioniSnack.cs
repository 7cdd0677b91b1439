namespace galneTra
{
    // classe per scambiarsi le informazioni fra VMC e BDAD
    // sulla disponibilitò delle selezioni
    public class StatoSelezioniSnack
    {
        /// <summary>
        /// 64 selections at 2 bits each fill the 16 status bytes of the controller's reply.
        /// </summary>
        const int NUM_SEL = 64;
        const byte SEL_STATUS_KO = 0;
        const byte SEL_STATUS_OK = 3; 
        private byte[] statoSelezioni; // vedere STZ_STATUS dentro VMC.h

        public StatoSelezioniSnack()
        {
            statoSelezioni = new byte[NUM_SEL];
            reset();
        }
        public void reset()
        {
            bLastCPUMsgWasAFullReport = false;
            nextTimeSentToCPU_msec = 0;
            for (int i = 0; i < NUM_SEL; i++)
                statoSelezioni[i] = SEL_STATUS_KO;
        }
        /// <summary>
        /// Takes a selection number from 1 to 64; anything out of range is reported as unavailable
        /// instead of throwing.
        /// </summary>
        public bool isSelectionAvail(int selNum1toN)
        {
            if (selNum1toN < 1 || selNum1toN > NUM_SEL)
                return false;
            if (statoSelezioni[selNum1toN - 1] == SEL_STATUS_OK)
                return true;
            return false;
        }

        bool bLastCPUMsgWasAFullReport;
        long nextTimeSentToCPU_msec;
        public void sendRequestToCPUIfNeeded(VMCcom vmccom)
        {
            // Keeps requests spaced out: after a full report the next one waits 20 s, otherwise 4
            // s.
            if (Globals.getTimeNowMSec() < nextTimeSentToCPU_msec)
                return;

            vmccom.prepareCommandZ(VMCcom.eZCommand.z0x01_snackGetSelAvailability, null);

            /*
            Se l'ultimo messaggio era un report full, 
            aspetto 20 sec prima di richiederlo, 
            altrimenti lo richiedo dopo 4 secondi
            */
            if (bLastCPUMsgWasAFullReport)  
                nextTimeSentToCPU_msec = Globals.getTimeNowMSec() + 20   * 1000;    // dopo 20 secondi
            else
                nextTimeSentToCPU_msec = Globals.getTimeNowMSec() + 4   * 1000;    // dopo 4 secondi
                 
        }
        /// <summary>
        /// Returns true only when at least one selection changed status; a reply shorter than 22
        /// bytes leaves the status unchanged and holds off the next request for 30 s.
        /// </summary>
        public bool parseCPUAnswer(byte[] answer, int answerLen)
        {
            // la risposta è long 22 byte:
            // vedere protocollo VMC 7.0 - MDB slave.pdf per il significato dei campi
            //        
            // validReportBits :
            //      il primo bit è a 1 se reporto dallo stato 0
            //                  è a zero se reporto solo le variazioni
            //      

            if (answerLen < 22)
            {
                Globals.DEBUGMSG("ERR, msg Z 0x01 length is " + answerLen );
                nextTimeSentToCPU_msec = Globals.getTimeNowMSec() + 30 * 1000;    // dopo 30 secondi al prossim tentativo 
                return false;
            }
            // vedo se mi ha mandato un report full oppure le variazioni
            var validReportBits = answer[4];
            if ((validReportBits & 0x01) != 0)
                bLastCPUMsgWasAFullReport = true;
            else
                bLastCPUMsgWasAFullReport = false;

            // Snapshot of the old status so it can be compared after the new values are decoded.
            byte[] copiaStatoSel = new byte[NUM_SEL];
            for (int trasversale = 0; trasversale < NUM_SEL; trasversale++)
                copiaStatoSel[trasversale] = statoSelezioni[trasversale];

            // estraggo i dati del buffer
            int dataOffset = 5;
            int numSel = 0;
            for (int bufIdx = 0; bufIdx < 16; bufIdx++)
            {
                byte b = answer[dataOffset + bufIdx];
                // Each byte holds four selections, high bits first: byte 0xC3 gives 3, 0, 0, 3.
                statoSelezioni[numSel++] = (byte)((b >> 6) & 0x03);       // 2 bit: primo 
                statoSelezioni[numSel++] = (byte)((b >> 4) & 0x03);       // 2 bit: secondo 
                statoSelezioni[numSel++] = (byte)((b >> 2) & 0x03);       // 2 bit: terzo
                statoSelezioni[numSel++] = (byte)((b ) & 0x03);       // 2 bit: ultimo
            }
            // vedo se le cose sono cambiate
            for (int trasversale = 0; trasversale < NUM_SEL; trasversale++)
                if (statoSelezioni[trasversale] != copiaStatoSel[trasversale])
                    return true;

            return false;
        }

    };
}
