/*
 * Works out selection timings, water totals, prices, money formatting, happy-hour state and touch
 * hits from the loaded machine data, and handles the XML exchange with TMON and the JavaScript
 * data files for the web pages. Pricing runs in steps: isNowWithingHappyHourFunction stores
 * isNowHappyHour, GetPriceListInUse reads that flag and the payment devices to pick a 1-based
 * list, and GetSelectionPrice turns that list into a price adjusted by the active preselections.
 * TMON replies are built from the current DA2 file, get a CRC element from priv_sendXMLToTMON, and
 * are copied into the shared TMON_File_Buffer of getVMCCom(). Incoming TMON XML is read from that
 * same buffer, can be answered and merged into the DA2 file, and the caller is told when to
 * reload.
 */
using System;
using System.IO;
using calvivelCommonLib;
using Microsoft.Win32;
using System.Text;

namespace galneTra
{
    public partial class VMCdataFile
    {
        //

        public string GetSelectionDisplayName(Byte SelNum)
        {
            // SelNum is 1-based; for example, with both names empty, selection 7 yields "S7".
            string ret = "";

            // SelDisplayName -> SelFriendlyName -> 'S'+SelNum
            //
            if (VMCSelections[SelNum - 1].SelDisplayName != "")
            {
                ret = VMCSelections[SelNum - 1].SelDisplayName;
            }
            else
            {
                if (VMCSelections[SelNum - 1].SelFriendlyName != "")
                {
                    ret = VMCSelections[SelNum - 1].SelFriendlyName;
                }
                else
                {
                    ret = "S" + SelNum;
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the estimated dispensing time of a 1-based selection, multiplied by 100 at the
        /// end.
        /// </summary>
        public int GetTotalTimeSelection(Byte SelNum)
        {
            int ret = 0;
            int val;
            int iTotalDeviceFiltro = 0;

            // tronca i secondi e ricalcola il totale di secondi per tutte le accensioni
            int nIndex;

            // Each ignition adds its duration plus its delay. Devices 21 and 22 add up in one
            // total. For every other device only the longest value is kept, so those ignitions
            // count as running in parallel.
            for (nIndex = 0; nIndex < VMCSelections[SelNum - 1].NumAccensioni; nIndex++)
            {
                val = VMCSelections[SelNum - 1].getIgnitionDuration(nIndex).viewAs_dsec() + VMCSelections[SelNum - 1].DelayTime[nIndex];



                // durata e intervallo del filtro
                //2007-02-16:
                //  Se siamo in queste righe di codice,
                //  sicuramente i parametri sono stati riconosciuti
                if (VMCSelections[SelNum - 1].DeviceID[nIndex] == 21 || VMCSelections[SelNum - 1].DeviceID[nIndex] == 22)
                {
                    iTotalDeviceFiltro += val;
                }
                else
                {
                    if (val > ret)
                    {
                        ret = val;
                    }
                }
            }
            if (iTotalDeviceFiltro != 0)
                iTotalDeviceFiltro = (iTotalDeviceFiltro * 10 / 12) + 70;  // coeff di correzione (vedi prova test sessione sett 2010)
            ret += iTotalDeviceFiltro;
            // 15/10/2010
            // conta il tempo di erogazione del bicchiere
            //
            if (noCup)
            {
                ret += 50;
            }
            else if (ret != 0)
                ret += 80;

            ret += VMCSelections[SelNum - 1].ArmDelay;

            // For example, a longest ignition of 30, no filter, a cup time of 80 and an ArmDelay
            // of 10 give 120, which is returned as 12000.
            return ret * 100;
        }
        /// <summary>
        /// GetPriceListInUse reads isNowHappyHour without recomputing it, so
        /// isNowWithingHappyHourFunction must run first for the happy-hour list to follow the
        /// clock.
        /// </summary>
        public Byte GetPriceListInUse()
        {
            // 255 remains when no payment device is reported. GetSelectionPrice then maps it to
            // the first price column.
            Byte priceListToUse = 255;

            if (this.isNowHappyHour)
            {
                priceListToUse = VMCPay.PriceListHappyHour;
            }
            else
                if (getVMCStatus().isCoinPresent() || getVMCStatus().isBillReaderPresent() || getVMCStatus().isExecutivePresent() || getVMCStatus().isTokenPresent())
                {
                    priceListToUse = VMCPay.PriceListCashExecToken;
                }
                else
                    if (getVMCStatus().isRFIDPresent())
                    {
                        priceListToUse = VMCPay.PriceListRFID;
                    }
                    else
                        if (getVMCStatus().isCashless1Present())
                        {
                            // CashlessWithHardcodedPriceList holds the value most recently stored
                            // by GetSelectionPrice. A nonzero value overrides the configured list
                            // after subtracting 1, so a stored 3 selects list 2.
                            priceListToUse = (getVMCStatus().CashlessWithHardcodedPriceList != 0) ? (Byte)(getVMCStatus().CashlessWithHardcodedPriceList - 1) : VMCPay.PriceListCashless1;
                        }
                        else
                            if (getVMCStatus().isCashless2Present())
                            {
                                priceListToUse = (getVMCStatus().CashlessWithHardcodedPriceList != 0) ? (Byte)(getVMCStatus().CashlessWithHardcodedPriceList - 1) : VMCPay.PriceListCashless2;
                            }
                            else
                                if (getVMCStatus().isAlwaysIdle1Present())
                                {
                                    priceListToUse = (getVMCStatus().CashlessWithHardcodedPriceList != 0) ? (Byte)(getVMCStatus().CashlessWithHardcodedPriceList - 1) : VMCPay.PriceListCashless1;
                                }
                                else
                                    if (getVMCStatus().isAlwaysIdle2Present())
                                {
                                    priceListToUse = (getVMCStatus().CashlessWithHardcodedPriceList != 0) ? (Byte)(getVMCStatus().CashlessWithHardcodedPriceList - 1) : VMCPay.PriceListCashless2;
                                }


            // A list of 0 is not usable here. It falls back to the cash/executive/token list, or
            // to 1 when that list is also 0.
            if (priceListToUse == 0)
            {
                if (this.VMCPay.PriceListCashExecToken == 0)
                {
                    priceListToUse = 1;
                }
                else
                    priceListToUse = this.VMCPay.PriceListCashExecToken;
            }
            return priceListToUse;
        }
        /// <summary>
        /// Takes a 1-based selection and a 1-based price list, as returned by GetPriceListInUse. As
        /// a side effect it refreshes CashlessWithHardcodedPriceList in the status object.
        /// </summary>
        public UInt16 GetSelectionPrice(Byte selNum1based, Byte priceListInUse)
        {
            UInt16 ret;
            int tempInt; //27/11/07

            // 27/11/07
            if (VMCPay.CashlessHardcodedPriceList_Enable == 0)
            {
                getVMCStatus().CashlessWithHardcodedPriceList = 0;
            }
            else
            {
                // gestione cashless with forced pricelist 
                tempInt = (getVMCStatus().StatusFlagByte_B & 0xfE);
                tempInt >>= 1;
                getVMCStatus().CashlessWithHardcodedPriceList = (Byte)(tempInt);
            }

            // Converts the list to a 0-based column. A list of 0 stays 0. Anything still above 6
            // also falls back to column 0, so the 255 "no device" value (254 after the decrement)
            // reads column 0.
            if (priceListInUse >= 1)
            {
                priceListInUse--;
            }
            if (priceListInUse > 6)
            {
                priceListInUse = 0;
            }
            ret = VMCSelections[selNum1based - 1].Prices[priceListInUse];

            //si guarda se ci sono prezzi per selezioni abbinate
            Int16 modifPriceForCombinedSel = 0;
            int nNumPreselezioniAttive = getVMCStatus().currentActivePreselection.getNumActivePresel();

            // Each active preselection that is enabled for this selection changes the price by its
            // own price in the same column. Flag bit 0x40 subtracts that price; otherwise it is
            // added.
            for (Byte nIndex = 0; nIndex < nNumPreselezioniAttive; nIndex++)
            {
                Byte preselNum = getVMCStatus().currentActivePreselection.getPreselNumByIndex(nIndex);

                if (this.VMCSelections[preselNum - 1].PreSelActivation[selNum1based - 1] != 0)
                {
                    byte myPreSelFlag = getVMCStatus().currentActivePreselection.getCPUFlagByIndex(nIndex);

                    if ((myPreSelFlag & 0x40) != 0)
                    {
                        modifPriceForCombinedSel -=
                            (Int16)this.VMCSelections[preselNum - 1].Prices[priceListInUse];
                    }
                    else
                    {
                        modifPriceForCombinedSel +=
                            (Int16)this.VMCSelections[preselNum - 1].Prices[priceListInUse];
                    }
                }
            }

            // The sum is done in int so a negative result can be caught and clamped. For example,
            // a base of 150 with a 0x40 preselection priced 200 gives -50, which becomes 0.
            if ((int)ret + (int)modifPriceForCombinedSel >= 0)
            {
                ret = (UInt16)((int)ret + (int)modifPriceForCombinedSel);
            }
            else
            {
                ret = 0;
            }

            // While an RFID jug is present, the price is forced to 0 whatever the lists say.
            if (getVMCStatus().isRFIDjugPresent)
            {
                ret = 0;
            }

            return ret;
        }
        public decimal GetMoneyWithDecimal(UInt32 Credit)
        {
            // Credit is an integer amount in the smallest unit. With DecimalDiv 100, a Credit of
            // 250 becomes 2.50.
            decimal ret = (decimal)Credit / (decimal)this.DecimalDiv;

            return ret;
        }
        public string GetMoneyWithDecimalString(UInt32 Credit)
        {
            decimal dTmp = (decimal)Credit / (decimal)this.DecimalDiv;
            // The format string is built at run time. A NumCifreDecimali of 2 gives "{0:F2}", so a
            // Credit of 250 is rendered as 2.50 with the current culture's decimal separator.
            string sTmp = String.Format("{0:F" + VMCPay.NumCifreDecimali + "}", dTmp);

            return sTmp;
        }

        /// <summary>
        /// Computes whether a discount band is active now, stores the answer in isNowHappyHour for
        /// GetPriceListInUse, and returns it.
        /// </summary>
        public bool isNowWithingHappyHourFunction()
        {
            DateTime now = DateTime.Now;

            // In yearly mode YearDiscountTimestamps holds start/end pairs, 2 * YearDiscountBandNum
            // entries in all. The search resumes from the stored YearDiscountCurrentIndex instead
            // of restarting at 0.
            if (VMCPwr.YearDiscountBandNum != 0)         // happy hour con scanatura annuale (date / ore dell anno xx/xx/xx nnn:nn:00)
            {
                while (true)
                {
                    // The index moves past every timestamp that now has reached. It stops at the
                    // first timestamp still in the future, or returns false once the last
                    // timestamp (index 2N-1) has passed.
                    int ret = System.DateTime.Compare(now, YearDiscountTimestamps[YearDiscountCurrentIndex]);
                    if (ret < 0)
                        break;
                    if (YearDiscountCurrentIndex == VMCPwr.YearDiscountBandNum * 2 - 1)
                    {
                        this.isNowHappyHour = false;
                        return this.isNowHappyHour;
                    }
                    this.YearDiscountCurrentIndex++;
                }
                // An odd index means a start has passed but its end has not. For example, with now
                // between entry 0 and entry 1, the index stops at 1, which gives true. Stopping at
                // 2 means now lies between two bands.
                if (YearDiscountCurrentIndex % 2 == 0)
                {
                    this.isNowHappyHour = false;
                    return this.isNowHappyHour;
                }
                else
                {
                    this.isNowHappyHour = true;
                    return isNowHappyHour;
                }
            }
            else   // happy hour tradizionale (ore di iin inifine e secondo giorni settimana)
            {
                // In daily mode three hour:minute windows are checked, and both ends are
                // inclusive. With a window of 12:30–14:15, 13:05 matches at once, 12:20 fails the
                // start-minute test, 14:15 matches and 14:16 does not.
                for (byte bIndex = 0; bIndex < 3; bIndex++)
                {
                    if (now.Hour >= VMCPwr.Happy_OnHour[(int)bIndex] &&
                        now.Hour <= VMCPwr.Happy_OffHour[(int)bIndex])
                    {
                        if (now.Hour > VMCPwr.Happy_OnHour[bIndex] &&
                            now.Hour < VMCPwr.Happy_OffHour[bIndex])
                        {
                            isNowHappyHour = true;
                            return isNowHappyHour;
                        }
                        // When a window starts and ends in the same hour, now must lie inside both
                        // minute limits at once.
                        if (now.Hour == VMCPwr.Happy_OnHour[bIndex] &&
                            now.Hour == VMCPwr.Happy_OffHour[bIndex])
                        {
                            if (now.Minute >= VMCPwr.Happy_OnMinute[bIndex] &&
                                now.Minute <= VMCPwr.Happy_OffMinute[bIndex])
                            {
                                isNowHappyHour = true;
                                return isNowHappyHour;
                            }
                        }
                        else
                            if (now.Hour == VMCPwr.Happy_OnHour[bIndex])
                            {
                                if (now.Minute >= VMCPwr.Happy_OnMinute[bIndex])
                                {
                                    isNowHappyHour = true;
                                    return isNowHappyHour;
                                }
                            }
                            else
                                if (now.Hour == VMCPwr.Happy_OffHour[bIndex])
                                {
                                    if (now.Minute <= VMCPwr.Happy_OffMinute[bIndex])
                                    {
                                        isNowHappyHour = true;
                                        return isNowHappyHour;
                                    }
                                }
                    }
                }
            }
            // Reached only when no daily window matched.
            isNowHappyHour = false;
            return isNowHappyHour;
        }
        /// <summary>
        /// Adds up, for a 1-based selection, the durations of every ignition whose device counts as
        /// a hot water valve, a cold water valve or an espresso device.
        /// </summary>
        public UInt16 getTotalWaterOfSel(Byte SelNum)
        {
            //08/09/19
            //LA SOMMA DELLE EROGAZIONI DELL ordinazione PREMUTA 
            //DA ORIGINE GIADA SULLE EV COLD E SE HOT SOLO SU ID 1 E ID 2,
            //sommassimo le identificazioni : ID 1 , ID 2, ID 31, ID32, ID 51, ED ID 52 !!
            Byte k;
            UInt16 res = 0;
            for (k = 0; k < VMCSelections[SelNum - 1].NumAccensioni; k++)
            {
                Byte x = VMCSelections[SelNum - 1].DeviceID[k];

                // The three tests are separate ifs, not else-ifs. A device id that passes more
                // than one of them adds its duration once for each test it passes.
                if (IsIgnition_EVhot(x))
                {
                    res += VMCSelections[SelNum - 1].getIgnitionDuration(k).viewAs_dsec();
                }
                if (IsIgnition_EVCold(x))
                {
                    res += VMCSelections[SelNum - 1].getIgnitionDuration(k).viewAs_dsec();
                }
                if (isIgnition_Espresso(x))
                {
                    res += VMCSelections[SelNum - 1].getIgnitionDuration(k).viewAs_dsec();
                }
            }
            return res;
        }
        //06/04/20 ritorna il tempo totale di erogazione di un device filtro/miscelatore/sciroppo
        //ATTENZIONE 12/05/20: USARE CON PIU PRECAUZIONE, POSSIBILE CONFUSIONE TRA ID FILTRO E IDSCIROPPO E al contrario !!!!!!!!!!!!!!!
        //ad esempio getTotalDurationDevice( dato il numero selezione , io dico quanto tempo devo attendere, da moltiplicare per qualche tentativo, per vedare il bicchiere uscire
        public UInt16 getTotalDurationDevice(Byte SelNum, Byte devIDp)
        {

            Byte k;
            UInt16 res = 0;
            //
            for (k = 0; k < VMCSelections[SelNum - 1].NumAccensioni; k++)
            {
                if (VMCSelections[SelNum - 1].DeviceID[k] == devIDp)
                {
                    //21/03/22 Ottimizzazione del flusso di ottenimento dei parametri T tramite richiesta prodotto
                    //Correzione del bug per il quale per selezioni con erogazione con controllo flussimetrico, dove T e R sono identici, 
                    //la risposta alla richiesta del T prevede sempre T pari ad 1 dSec
                    if (devIDp == 21 && VMCGen.getVMCType() != eVMCType.espresso1)
                        {
                        if (VMCSelections[SelNum - 1].getIgnitionParam1(k).viewAs_dsec() != 0)
                            res += VMCSelections[SelNum - 1].getIgnitionParam1(k).viewAs_dsec();
                        else
                            res++;
                    } //22/06/23
                    else if (devIDp == 22 && VMCGen.getVMCType() == eVMCType.espresso2)
                    {
                        if (VMCSelections[SelNum - 1].getIgnitionParam1(k).viewAs_dsec() != 0)
                            res += VMCSelections[SelNum - 1].getIgnitionParam1(k).viewAs_dsec();
                        else
                            res++;
                    }
                    else
                    {
                        res += VMCSelections[SelNum - 1].getIgnitionDuration(k).viewAs_dsec();
                    }
                }
            }
            //
            return res;
        }

        /// <summary>
        /// Loads the current DA2 file and sends its whole content to TMON. The CRC covers only what
        /// lies between the settings root tags, without the tags themselves.
        /// </summary>
        public void TMON_answer_CONFIG()
        {
            Globals.DEBUGMSG("TMON:   TMON_prepare_CONFIG() => BEGIN");


            //07/06/20 riscrittura di questa funzione con la nuova classe     		
            DA2Parser xmlToSend = new DA2Parser();
            //
            xmlToSend.parseXMLFromFile(getCurrentDa2FilePathAndName());
            // Entries are joined with "\r", the separator used for every XML sent to TMON here.
            string sCompleteXml = xmlToSend.getDA2AsXMLString(true, "\r");
            //
            priv_sendXMLToTMON(sCompleteXml, "<quaradexVMCSettings>", "</quaradexVMCSettings>", true);
        }
        /// <summary>
        /// Answers TMON with the settings of one selection, or of all of them when selNum is 99.
        /// </summary>
        public void TMON_answer_SELECTION(Byte selNum)
        {
            Globals.DEBUGMSG("TMON:   TMON_answer_SELECTION(" + selNum.ToString() + ")");


            Int32 start = 0;
            Int32 end = VMCGen.NumSelections - 1;
            if (selNum != 99)
            {
                // Any other value is clamped to 1..NumSelections. For example, 0 becomes 1, and
                // 200 becomes 48 on a 48-selection machine.
                if (selNum > VMCGen.NumSelections)
                    selNum = VMCGen.NumSelections;
                if (selNum == 0)
                    selNum = 1;
                start = selNum - 1;
                end = selNum - 1;

            }

            //07/06/20 riscrittura di questa funzione con la nuova classe 
            DA2Parser xmlThis = new DA2Parser();
            string lowerExpected = "";

            //
            xmlThis.parseXMLFromFile(this.getCurrentDa2FilePathAndName());
            // A request document is built with "?" as the value of each wanted VMCSel.
            // resolveQuestionMarkUsingThisOne then fills those values from the current DA2 file.
            lowerExpected += "<?xml version=\"1.0\"?>\r";
            lowerExpected += "<quaradexVMCSettings>\r";
            for (Int32 i = start; i <= end; i++)
            {
                lowerExpected += "<VMCSel S=\"" + (i + 1) + "\">?</VMCSel>\r";
            }
            lowerExpected += "</quaradexVMCSettings>\r";
            //
            DA2Parser xmlToSend = new DA2Parser();
            xmlToSend.parseXMLFromString(lowerExpected);
            xmlToSend.resolveQuestionMarkUsingThisOne(xmlThis);
            string sCompleteXml = xmlToSend.getDA2AsXMLString(true, "\r");
            //
            priv_sendXMLToTMON(sCompleteXml, "<VMCSel S=", "</VMCSel>", false);
        }
        /// <summary>
        /// Computes a CRC between a different settings root tag, of 24 characters, so InitPos
        /// starts right after it. The CRC element is put before the closing tag and the text is
        /// copied into the TMON buffer.
        /// </summary>
        private void priv_sendXMLToTMON_Melretec(String xml_string)
        {
            Globals.DEBUGMSG("VMCDataFile::priv_sendXMLToTMON: Begin");
            int InitPos;
            int EndPos;
            UInt16 crc;
            string sCRC = "0000";
            Byte[] send_buffer = System.Text.Encoding.ASCII.GetBytes(xml_string);

            //get the CRC
            InitPos = (xml_string.IndexOf("<rheavendorsVMCSettings>")) + 24;
            EndPos = (xml_string.IndexOf("</rheavendorsVMCSettings>"));

            crc = CalcCRC16(send_buffer, InitPos, EndPos);

            sCRC = string.Format("{0:X4}", crc);

            // build the file to send, default config
            xml_string = xml_string.Substring(0, EndPos) + "<CRC>c=" + sCRC + ";</CRC>\r" + "</rheavendorsVMCSettings>\r";

            send_buffer = System.Text.Encoding.ASCII.GetBytes(xml_string);
            getVMCCom().TMON_File_Buffer_index = 0;
            getVMCCom().TMON_File_Buffer_size = send_buffer.Length;
            for (int i = 0; i < getVMCCom().TMON_File_Buffer_size; i++)
            {
                getVMCCom().TMON_File_Buffer[i] = send_buffer[i];

            }
            Globals.DEBUGMSG("VMCDataFile::sending " + xml_string);
            Globals.DEBUGMSG("VMCDataFile::priv_sendXMLToTMON: End");
        }
        /// <summary>
        /// Sends xml_string to TMON with a CRC. keyS is searched from the start and keyE from the
        /// end. excludeKey picks whether the range runs from after keyS to the start of keyE, or
        /// from the start of keyS to the end of keyE.
        /// </summary>
        private void priv_sendXMLToTMON(string xml_string, string keyS, string keyE, bool excludeKey)
        {
            Byte[] send_buffer;
            string sCRC = "0000";
            UInt16 crc = 0;

            //
            send_buffer = System.Text.Encoding.ASCII.GetBytes(xml_string);
            int InitPos = (xml_string.IndexOf(keyS));
            int EndPos = (xml_string.LastIndexOf(keyE));
            if (excludeKey)
            {
                InitPos = InitPos + keyS.Length;
            }
            else
            {
                EndPos = EndPos + keyE.Length;
            }

            // The CRC is written as four uppercase hex digits, for example 0x1A2F becomes "1A2F".
            crc = CalcCRC16(send_buffer, InitPos, EndPos);
            sCRC = string.Format("{0:X4}", crc);
            // The text is cut at EndPos and closed with the CRC element plus the root closing tag.
            // So with excludeKey set, the original closing root tag is dropped and rewritten after
            // the CRC. Without it, whatever followed the last keyE is replaced.
            string sFirstPart = xml_string.Substring(0, EndPos);
            sFirstPart += "<CRC>c=" + sCRC + ";</CRC>\r";
            xml_string = sFirstPart + "</quaradexVMCSettings>\r";
            //
            Globals.DEBUGMSG("VMCDataFile::priv_sendXMLToTMON (KP): Begin\nkeyStart=" + keyS + "keyEnd=" + keyE + " " + InitPos + "," + EndPos + " CRC=" + sCRC);
            //
            send_buffer = System.Text.Encoding.ASCII.GetBytes(xml_string);
            // ASCII gives one byte per character, so the string length equals the byte count. The
            // read index is reset only after the whole buffer has been filled.
            getVMCCom().TMON_File_Buffer_size = xml_string.Length;
            for (int i = 0; i < getVMCCom().TMON_File_Buffer_size; i++)
            {
                getVMCCom().TMON_File_Buffer[i] = send_buffer[i];
            }
            getVMCCom().TMON_File_Buffer_index = 0;
            Globals.DEBUGMSG("VMCDataFile::sending " + xml_string);
            Globals.DEBUGMSG("VMCDataFile::priv_sendXMLToTMON (KP): End");
        }
        /// <summary>
        /// Parses the XML that TMON left in the shared buffer and returns "" on success or an error
        /// text otherwise. Both ref flags start false and are set only when a reply was queued or
        /// the DA2 file was rewritten.
        /// </summary>
        public string TMON_parse_XML_received(ref bool out_needReload, ref bool bSendBackDataToTMON)
        {
            string res;

            out_needReload = bSendBackDataToTMON = false;
            //
            Globals.DEBUGMSG("TMON_parse_XML_received: BEGIN");
            //

            string strRecXML = System.Text.Encoding.Default.GetString(getVMCCom().TMON_File_Buffer, 0, getVMCCom().TMON_File_Buffer_index);
            Globals.DEBUGMSG("TMON_parse_XML_received: FROM CPU =>" + strRecXML);

            //
            DA2Parser da2Received = new DA2Parser();

            // DA2Parser methods report failure with a non-empty string, and each failure returns
            // at once with that text.
            res = da2Received.parseXMLFromString(strRecXML);
            if (res != "")
            {
                Globals.DEBUGMSG("TMON_parse_XML_received: da2Received.parseXMLFromString ERR => " + res);
                return res;
            }
            Globals.DEBUGMSG("TMON_parse_XML_received: xml parsato=>" + da2Received.getDA2AsXMLString(true, "\n"));

            //
            DA2Parser da2This = new DA2Parser();

            // The current DA2 file serves both as the source of the answers and as the target of
            // the received values.
            res = da2This.parseXMLFromFile(getCurrentDa2FilePathAndName());
            if (res != "")
            {
                Globals.DEBUGMSG("TMON_parse_XML_received: da2This.parseXMLFromFile ERR => " + res);
                return res;
            }

            //
            bool hasQs = da2Received.hasAnyQuestionMark();
            bool hasValues = da2Received.hasAnyValorizedField();

            //
            if (hasQs)
            {
                Globals.DEBUGMSG("TMON_parse_XML_received: questions found in xml");
                // Questions are answered before any received value is merged. When one message
                // carries both, the answers reflect the file as it was before this update.
                res = da2Received.resolveQuestionMarkUsingThisOne(da2This);
                if (res != "")
                {
                    Globals.DEBUGMSG("TMON_parse_XML_received: ERR => " + res);
                    return res;
                }
                // The reply overwrites TMON_File_Buffer, which the request was read from. That
                // works because the request text was copied into a string first.
                this.priv_sendXMLToTMON(da2Received.getDA2AsXMLString(true, "\r"), "<quaradexVMCSettings>", "</quaradexVMCSettings>", true);
                bSendBackDataToTMON = true;

                Globals.DEBUGMSG("TMON_parse_XML_received: an xml need to be sent back to TMON");
            }

            //
            if (hasValues)
            {
                Globals.DEBUGMSG("TMON_parse_XML_received: value to be set have been found");
                // Received values are merged into the loaded copy and written back as Unicode text
                // with "\r\n" separators.
                res = da2This.updateMeWithThisOne(da2Received);
                if (res != "")
                {
                    Globals.DEBUGMSG("TMON_parse_XML_received: ERR => " + res);
                    return res;
                }

                //
                string fullpath = getCurrentDa2FilePathAndName();
                Globals.DEBUGMSG("TMON_parse_XML_received: writing to " + fullpath);
                Globals.DEBUGMSG(da2This.getDA2AsXMLString(false, "\r\n"));
                try
                {
                    Utils.FileWriteAllText(fullpath, da2This.getDA2AsXMLString(false, "\r\n"), Encoding.Unicode);
                }
                catch (Exception e)
                {
                    res = "TMON_parse_XML_received: ERR => " + e.Message;
                    Globals.DEBUGMSG(res);
                    return res;
                }

                //
                out_needReload = true;
                Globals.DEBUGMSG("TMON_parse_XML_received: da2 reload is needed");
            }

            //
            Globals.DEBUGMSG("TMON_parse_XML_received: OK!");

            return "";
        }
        /// <summary>
        /// Maps a touch point to a 1-based selection, or to 0 when no button area contains it.
        /// Selection i uses corner entries 2i and 2i+1 of TouchCoordX and TouchCoordY.
        /// </summary>
        public Byte GetTouchButton(Int32 PressX, Int32 PressY)
        {
            Int32 i;
            Int32 tmpX, tmpY, tmp2X, tmp2Y;


            for (i = 0; i < this.VMCGen.NumSelections; i++)
            {
                if (i == 0)
                {
                    tmpX = this.VMCTouch.TouchCoordX[i * 2];
                    tmpY = this.VMCTouch.TouchCoordY[i * 2];
                    tmp2X = this.VMCTouch.TouchCoordX[i * 2 + 1];
                    tmp2Y = this.VMCTouch.TouchCoordY[i * 2 + 1];
                    // Coordinates that add up to 0 mark an unset button, which is skipped.
                    if ((tmpX + tmpY + tmp2X + tmp2Y) != 0)
                    {
                        // The area is widened by SpaceTh on every side, and the bounds are
                        // exclusive. For example, corners (100,300) and (200,200) with SpaceTh 5
                        // accept 95 < X < 205 and 195 < Y < 305.
                        tmpX -= this.VMCTouch.SpaceTh;
                        tmpY += this.VMCTouch.SpaceTh;
                        tmp2X += this.VMCTouch.SpaceTh;
                        tmp2Y -= this.VMCTouch.SpaceTh;
                        if ((PressX > tmpX) && (PressX < tmp2X) &&
                            (PressY < tmpY) && (PressY > tmp2Y))
                        {
                            // Buttons are tested in selection order, so if areas overlap the
                            // lower-numbered selection wins.
                            return (byte)(i + 1);
                        }
                    }
                }
                else
                {
                    tmpX = this.VMCTouch.TouchCoordX[i * 2];
                    tmpY = this.VMCTouch.TouchCoordY[i * 2];
                    tmp2X = this.VMCTouch.TouchCoordX[i * 2 + 1];
                    tmp2Y = this.VMCTouch.TouchCoordY[i * 2 + 1];
                    if ((tmpX + tmpY + tmp2X + tmp2Y) != 0)
                    {
                        tmpX -= this.VMCTouch.SpaceTh;
                        tmpY += this.VMCTouch.SpaceTh;
                        tmp2X += this.VMCTouch.SpaceTh;
                        tmp2Y -= this.VMCTouch.SpaceTh;
                        if ((PressX > tmpX) && (PressX < tmp2X) &&
                            (PressY < tmpY) && (PressY > tmp2Y))
                        {
                            return (byte)(i + 1);
                        }
                    }
                }
            }
            return 0;
        }
        public string GetConfigStringUrlParameter()
        {
            string outString = "";

            // testi utente - U1.. U16
            for (int i = 0; i < 16; i++)
            {
                outString += "U" + (i + 1) + "=" + TRANSLATE((eMsgUsr)(i + 1)) + "&";
            }

            // nomi selezioni
            outString += "SN=";
            for (int i = 0; i < this.VMCGen.NumSelections; i++)
            {
                outString += getLocale().GetMsgSel(i) + "@";
            }

            // lingua
            outString += "&L=" + this.VMCAdv.langCode;

            // incasso     settimale e mensile
            outString += "&I=" + this.VMCPay.EVADTS_Param[0] + "@" + this.VMCPay.EVADTS_Param[1];

            return outString;
        }
        /// <summary>
        /// Writes pageMenuSelInfo.js with the function InitData_Rheaction. For each product it
        /// fills, per selection, its duration (Nut_T_P), its ProductVar value (Nut_T_stP) and, for
        /// the first NumValvesHot products, a valve duration (Nut_T_V). Container counts and
        /// product names follow.
        /// </summary>
        public void GenerateJsFileWithSelInfo()
        {
            try
            {
                string strJsFile = "";
                strJsFile = "function InitData_Rheaction()\r\n{\r\n";
                // id is 0-based. Product id matches device id+1, its espresso device is id+21 and
                // its water valve is id+31. The JavaScript arrays use 1-based product and
                // selection indexes.
                for (int id = 0; id < this.VMCGen.NumProducts; id++)
                {
                    strJsFile += String.Format("Nut_T_P[{0}]=new Array(40); ", id + 1);
                    strJsFile += String.Format("Nut_T_stP[{0}]=new Array(40); ", id + 1);  //16/10/23
                    //
                    if (id < this.VMCGen.NumValvesHot)
                    {
                        strJsFile += String.Format("Nut_T_V[{0}]=new Array(40); ", id + 1);
                    }
                    //
                    for (int k = 0; k < this.VMCGen.NumSelections; k++)
                    {
                        int T_product = 0;       // secondi <<per ripetuto>>
                        int T_product2 = 0;       // secondi <<per ripetuto>>
                        int T_valve = 0;         // secondi <<per ripetuto>>
                        // When several ignitions of one selection match the same device, the last
                        // one overwrites the earlier values. A selection with no match writes 0.
                        for (int j = 0; j < this.VMCSelections[k].NumAccensioni; j++)
                        {
                            // An espresso match fills the valve time and ProductVar. A plain
                            // product match sets ProductVar as well, so whichever match comes
                            // later decides Nut_T_stP.
                            if (isIgnition_Espresso(this.VMCSelections[k].DeviceID[j]) && (this.VMCSelections[k].DeviceID[j] == id + 21))
                            {
                                T_valve = this.VMCSelections[k].getIgnitionDuration(j).viewAs_dsec();
                                T_product2 = this.VMCSelections[k].ProductVar[j];
                            }
                            if (this.VMCSelections[k].DeviceID[j] == id + 1)
                            {
                                T_product = this.VMCSelections[k].getIgnitionDuration(j).viewAs_dsec();
                                T_product2 = this.VMCSelections[k].ProductVar[j];//16/10/23
                            }
                            if (this.VMCSelections[k].DeviceID[j] == id + 31)      // è una valvola acqua?? 
                            {
                                T_valve = this.VMCSelections[k].getIgnitionDuration(j).viewAs_dsec();
                            }
                        }
                        //
                        strJsFile += String.Format("Nut_T_P[{0}][{1}]={2}; ", id + 1, k + 1, T_product);
                        //16/10/23
                        strJsFile += String.Format("Nut_T_stP[{0}][{1}]={2}; ", id + 1, k + 1, T_product2);
                        //
                        if (id < this.VMCGen.NumValvesHot)
                        {
                            strJsFile += String.Format("Nut_T_V[{0}][{1}]={2}; ", id + 1, k + 1, T_valve);
                        }
                        //
                    }
                    //
                    strJsFile += "\r\n";
                }

                //
                strJsFile += String.Format("Nut_NumProducts={0}; ", VMCGen.NumProducts);
                //
                strJsFile += String.Format("Nut_NumValvesHot={0}; ", VMCGen.NumValvesHot);
                //
                strJsFile += String.Format("Nut_NumContainerCof={0}; ", NumContainerCof);
                strJsFile += String.Format("Nut_NumContainerCo2={0}; ", NumContainerCo2);
                strJsFile += String.Format("Nut_NumContainerCo3={0}; ", NumContainerCo3);
                strJsFile += String.Format("Nut_NumContainerDec={0}; ", NumContainerDec);
                strJsFile += String.Format("Nut_NumContainerMil={0}; ", NumContainerMil);
                strJsFile += String.Format("Nut_NumContainerTea={0}; ", NumContainerTea);
                strJsFile += String.Format("Nut_NumContainerCho={0}; ", NumContainerCho);
                strJsFile += String.Format("Nut_NumContainerSug={0}; ", NumContainerSug);
                strJsFile += String.Format("Nut_NumContainerPmx={0}; ", NumContainerPmx);
                strJsFile += String.Format("Nut_NumContainerPm2={0}; ", NumContainerPm2);
                strJsFile += String.Format("Nut_NumContainerPm3={0}; ", NumContainerPm3);
                strJsFile += String.Format("Nut_NumContainerPm4={0}; ", NumContainerPm4);
                //
                strJsFile += "\r\n";
                //
                for (int k = 0; k < this.VMCGen.NumProducts; k++)
                {
                    // Product names are placed inside single quotes as they are stored.
                    strJsFile += String.Format("Nut_P_name[{0}]='{1}';\r\n", k + 1, this.VMCGen.ProductsName[k]);
                }
                //
                strJsFile += "}";
                string pathAndFile = Globals.getDirectories().GUIdirPath + "\\web\\pageMenuSelInfo.js";
                try
                {
                    // An old file is deleted first, and delete errors are ignored. The outer catch
                    // swallows every failure, so a failed write gives callers no signal and can
                    // leave no file behind.
                    if (System.IO.File.Exists(pathAndFile))
                    {
                        System.IO.File.Delete(pathAndFile);
                    }
                }
                catch { };
                System.IO.TextWriter tw = new System.IO.StreamWriter(pathAndFile, false, System.Text.Encoding.UTF8);
                tw.Write(strJsFile);
                tw.Flush();
                tw.Close();
            }
            catch { };
        }
        /// <summary>
        /// Writes pageMenuSelAvailable.js. Its function first marks every selection 0..Nsel as
        /// available, then sets SelUnavailable to 1 for each 1-based selection whose availability
        /// flag is false.
        /// </summary>
        public void GenerateJsFileWithSelAvailability()
        {
            try
            {
                string strJsFile = "";
                strJsFile = "function InitData_SelAvailability()\r\n{\r\n";
                strJsFile += "for (var m=0; m<=Nsel; m++) SelUnavailable[m]=0;\r\n";
                //
                for (int id = 0; id < this.VMCGen.NumSelections; id++)
                {
                    if (!getVMCStatus().SelectionsAvailabilityFlags[id])
                    {
                        strJsFile += "SelUnavailable[" + (id + 1).ToString() + "]=1;\r\n";
                    }
                }
                //
                strJsFile += "}";
                string pathAndFile = Globals.getDirectories().GUIdirPath + "\\web\\pageMenuSelAvailable.js";
                try
                {
                    if (System.IO.File.Exists(pathAndFile))
                    {
                        System.IO.File.Delete(pathAndFile);
                    }
                }
                catch { };
                // Pending window messages are processed and finalizers run to completion before
                // the file is reopened for writing.
                System.Windows.Forms.Application.DoEvents();
                GC.Collect();
                GC.WaitForPendingFinalizers();

                System.IO.TextWriter tw = new System.IO.StreamWriter(pathAndFile, false, System.Text.Encoding.UTF8);
                tw.Write(strJsFile);
                tw.Flush();
                tw.Close();
            }
            catch { };
        }
        /// <summary>
        /// Writes pageMenuStatisticSales.js with total cups, total sales value, and each
        /// selection's display name and cup count from the audit counters. The arrays are sized
        /// NumSelections+1 so index 1 maps to selection 1.
        /// </summary>
        public void GenerateJsFileWithStatisticSales()
        {
            try
            {
                // var SelNameMachine = new Array("a","b","c","d","e","f","g","h",....);
                // var TCup = 331;
                // var TValueSales = 1234.54;
                // var SelTCup = new Array(0, 81,8,18,21,53);

                string strJsFile = "";


                //
                strJsFile += "var SelNameMachine = new Array(" + (VMCGen.NumSelections + 1) + ");\r\n";
                strJsFile += "var SelTCup = new Array(" + (VMCGen.NumSelections + 1) + ");\r\n";

                strJsFile += "var TCup;\r\n";
                strJsFile += "var TValueSales;\r\n";
                strJsFile += "function InitData_StatisticSales()\r\n{\r\n";
                // The counters are written with the current culture's ToString.
                strJsFile += "TCup=" + getVMCDataAudit().DACounter.selezioniNormali.numSelezioni.totale + ";\r\n";
                strJsFile += "TValueSales=" + getVMCDataAudit().DACounter.selezioniNormali.euro.totale + ";\r\n";
                for (int i = 0; i < VMCGen.NumSelections; i++)
                {
                    // Names come from GetSelectionDisplayName, so a selection with no configured
                    // name appears as "S" plus its number.
                    strJsFile += "SelNameMachine[" + (i + 1) + "]='" + GetSelectionDisplayName((byte)(i + 1)) + "';\r\n";
                    strJsFile += "SelTCup[" + (i + 1) + "]=" + getVMCDataAudit().DACounter.selezioniNormali.dettaglioPerSelezione[i].totale + ";\r\n";
                }

                //
                strJsFile += "}";
                string pathAndFile = Globals.getDirectories().GUIdirPath + "\\web\\pageMenuStatisticSales.js";
                try
                {
                    if (System.IO.File.Exists(pathAndFile))
                    {
                        System.IO.File.Delete(pathAndFile);
                    }
                }
                catch { };
                System.Windows.Forms.Application.DoEvents();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                System.IO.TextWriter tw = new System.IO.StreamWriter(pathAndFile, false, System.Text.Encoding.UTF8);
                tw.Write(strJsFile);
                tw.Flush();
                tw.Close();

            }
            catch { };
        }
    }
}
