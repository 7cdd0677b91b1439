/*
 * Converts each drink selection's settings to and from an XML element, forces stored temperatures,
 * speeds and pressures into the ranges that the VMCConfig sanitizers return, and packs one
 * selection's dispensing timeline into a byte buffer. WriteVMCSelValues emits one element per
 * selection, built by concatenating addItemInt/addItemStr pieces. ReadVMCSelValues parses one such
 * row back by the same keys, so a key renamed on one side must be renamed on the other. Presel
 * selections carry a different field set from all other types. PrepareSelTiming combines selection
 * data with run-time flags and calibrations and updates NumAccensioniReali and
 * EspressoAlternateCurrentGrinder on the instance.
 */
using System;
using System.Xml;

namespace galneTra
{
    public partial class VMCdataFile
    {
        //----------------------------------------------------------------------
        //----------------------------------------------------------------------
        //--  PRIVATE ----------------------------------------------------------
        //----------------------------------------------------------------------
        //----------------------------------------------------------------------

        //-------------------------------
        private int WriteVMCSelValues(XmlTextWriter xmlWriter)
        {
            // selPos walks the selections and accPos is reused as the index of every inner loop;
            // strPocket accumulates the item text of the element being built.
            int selPos, accPos;
            string strPocket;


            // One element is written per selection up to VMCGen.NumSelections, so slots beyond
            // that count are not saved; each switch branch closes its own element.
            for (selPos = 0; selPos < this.VMCGen.NumSelections; selPos++)
            {
                xmlWriter.WriteStartElement(TAG_VMCSEL);
                // Type, friendly name and display name are written first for every selection,
                // because the reader needs ST before it can tell which set of keys follows.
                strPocket = addItemInt("ST", (byte)(this.VMCSelections[selPos].getSelectionType())) +
                            addItemStr("FN", this.VMCSelections[selPos].SelFriendlyName) +
                            addItemStr("DN", this.VMCSelections[selPos].SelDisplayName);

                // A presel selection stores only its preselection rule, its activation table and
                // its prices; every other type stores prices, discounts, flags and the ignition
                // list.
                switch (this.VMCSelections[selPos].getSelectionType())
                {
                    case eVMCSelectionType.presel:
                        strPocket = strPocket +
                                   addItemInt("PT", (byte)(this.VMCSelections[selPos].getPreSelectionType())) +
                                   addItemInt("PDS", this.VMCSelections[selPos].PreSelDeltaSign) +
                                   addItemInt("PP1", this.VMCSelections[selPos].PreSelP1) +
                                   addItemInt("PP2", this.VMCSelections[selPos].PreSelP2) +
                                   addItemInt("PDA", this.VMCSelections[selPos].PreSelDeltaAmount);
                        // The activation table has one entry per configured selection, written as
                        // S1..Sn; with 12 selections the keys run S1 to S12.
                        for (accPos = 0; accPos < this.VMCGen.NumSelections; accPos++)
                        {
                            strPocket = strPocket + addItemInt("S" + (accPos + 1).ToString(), this.VMCSelections[selPos].PreSelActivation[accPos]);
                        }
                        // Exactly six prices are written, as keys P1 to P6, in both branches.
                        for (accPos = 0; accPos < 6; accPos++)
                        {
                            strPocket = strPocket + addItemInt("P" + (accPos + 1).ToString(), this.VMCSelections[selPos].Prices[accPos]);
                        }
                        // WriteRaw writes the concatenated items unchanged, so any escaping
                        // depends on what addItemInt and addItemStr produce.
                        xmlWriter.WriteRaw(strPocket);
                        xmlWriter.WriteEndElement();
                        break;
                    default:
                        for (accPos = 0; accPos < 6; accPos++)
                        {
                            strPocket = strPocket + addItemInt("P" + (accPos + 1).ToString(), this.VMCSelections[selPos].Prices[accPos]);
                        }
                        for (accPos = 0; accPos < 6; accPos++)
                        {
                            // Six discounts follow the six prices, as keys CD1 to CD6.
                            strPocket = strPocket + addItemInt("CD" + (accPos + 1).ToString(), this.VMCSelections[selPos].Discounts[accPos]);
                        }
                        strPocket = strPocket +
                                    addItemInt("NI", this.VMCSelections[selPos].NumAccensioni) +
                                    addItemInt("AD", this.VMCSelections[selPos].ArmDelay) +
                                    addItemInt("S1", this.VMCSelections[selPos].SelSpare1) +
                                    addItemInt("S2", this.VMCSelections[selPos].SelSpare2) +
                                    addItemInt("S3", this.VMCSelections[selPos].SelSpare3) +
                                    addItemInt("IC", this.VMCSelections[selPos].ImageCode) +
                                    addItemInt("CC", this.VMCSelections[selPos].FlagReleaseCupCover) +
                                    addItemInt("RT", this.VMCSelections[selPos].FlagReleaseTea) +
                                    addItemInt("RS", this.VMCSelections[selPos].FlagSpade) +
                                    addItemInt("RA", this.VMCSelections[selPos].FlagSpadeAfter) +
                                    addItemInt("RN", this.VMCSelections[selPos].FlagSpadeNoSugar) +
                                    addItemInt("F1", this.VMCSelections[selPos].FlagSpare1) +
                                    addItemInt("F2", this.VMCSelections[selPos].FlagSpare2) +
                                    addItemInt("CS", this.VMCSelections[selPos].FlagCupSize) +
                                    addItemInt("AE", this.VMCSelections[selPos].AddEspresso) +
                                    addItemInt("CA", this.VMCSelections[selPos].FlagCoffeeAfter) +
                                    addItemInt("P", this.VMCSelections[selPos].PreinfusionTime) +
                                    addItemInt("Q", this.VMCSelections[selPos].Varigrind_DeltaGrinder) +
                                    addItemInt("R", this.VMCSelections[selPos].Varitherm_Temperature) +
                                    addItemInt("NR", this.VMCSelections[selPos].NumRepJugRFID);
                        xmlWriter.WriteRaw(strPocket);
                        for (accPos = 0; accPos < this.VMCSelections[selPos].NumAccensioni; accPos++)
                        {
                            strPocket = addItemInt("X", this.VMCSelections[selPos].DeviceID[accPos]) +
                                        addItemInt("D", this.VMCSelections[selPos].DelayTime[accPos]) +
                                        addItemInt("T", this.VMCSelections[selPos].getIgnitionDuration(accPos).viewAs_raw()) +
                                        addItemInt("V", this.VMCSelections[selPos].ProductVar[accPos]) +
                                        addItemInt("Y", this.VMCSelections[selPos].getIgnitionParam1(accPos).viewAs_raw()) +
                                        addItemInt("Z", this.VMCSelections[selPos].ignitionParam2[accPos]);
                            xmlWriter.WriteElementString("I", strPocket);
                        }
                        xmlWriter.WriteEndElement();
                        break;
                }
            }

            // The return value is always 0; the work is done through xmlWriter.
            return 0;
        }


        //-------------------------------
        private int ReadVMCSelValues(int selectionPos, string xmlRow)
        {
            // strPocket and iPocket receive each value that readItemValueStr and readItemValueInt
            // parse from xmlRow, which is passed by ref to each call.
            string strPocket = string.Empty;
            int iPocket = 0;
            int accPos;


            // The type is read before anything else because the switch below picks the keys to
            // read from it. The integer is cast to eVMCSelectionType without a range check.
            readItemValueInt(ref xmlRow, "ST", ref iPocket);
            this.VMCSelections[selectionPos].setSelectionType((eVMCSelectionType)iPocket);

            readItemValueStr(ref xmlRow, "FN", ref strPocket);
            this.VMCSelections[selectionPos].SelFriendlyName = strPocket;
            readItemValueStr(ref xmlRow, "DN", ref strPocket);
            this.VMCSelections[selectionPos].SelDisplayName = strPocket;

            switch (this.VMCSelections[selectionPos].getSelectionType())
            {
                case eVMCSelectionType.presel:
                    // Every value is parsed as int and narrowed by a cast. In C#'s default
                    // unchecked context this truncates, so 300 read into a byte field becomes 44.
                    readItemValueInt(ref xmlRow, "PT", ref iPocket); this.VMCSelections[selectionPos].setPreSelectionType((ePreselType)(iPocket));
                    readItemValueInt(ref xmlRow, "PDS", ref iPocket); this.VMCSelections[selectionPos].PreSelDeltaSign = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "PP1", ref iPocket); this.VMCSelections[selectionPos].PreSelP1 = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "PP2", ref iPocket); this.VMCSelections[selectionPos].PreSelP2 = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "PDA", ref iPocket); this.VMCSelections[selectionPos].PreSelDeltaAmount = (short)iPocket;
                    // The number of activation keys read is the current VMCGen.NumSelections, so
                    // that count decides how many S keys are looked up for this row.
                    for (accPos = 0; accPos < this.VMCGen.NumSelections; accPos++) { readItemValueInt(ref xmlRow, "S" + (accPos + 1).ToString(), ref iPocket); this.VMCSelections[selectionPos].PreSelActivation[accPos] = (byte)iPocket; }
                    // Presel rows read six prices, just as they were written.
                    for (accPos = 0; accPos < 6; accPos++) { readItemValueInt(ref xmlRow, "P" + (accPos + 1).ToString(), ref iPocket); this.VMCSelections[selectionPos].Prices[accPos] = (ushort)iPocket; }
                    break;
                default:
                    for (accPos = 0; accPos < 6; accPos++) { readItemValueInt(ref xmlRow, "P" + (accPos + 1).ToString(), ref iPocket); this.VMCSelections[selectionPos].Prices[accPos] = (ushort)iPocket; }
                    for (accPos = 0; accPos < 6; accPos++) { readItemValueInt(ref xmlRow, "CD" + (accPos + 1).ToString(), ref iPocket); this.VMCSelections[selectionPos].Discounts[accPos] = (ushort)iPocket; }

                    readItemValueInt(ref xmlRow, "NI", ref iPocket); this.VMCSelections[selectionPos].NumAccensioni = (byte)iPocket;
                    if (this.VMCSelections[selectionPos].NumAccensioni > 13) { this.VMCSelections[selectionPos].NumAccensioni = 13; }
                    readItemValueInt(ref xmlRow, "AD", ref iPocket); this.VMCSelections[selectionPos].ArmDelay = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "S1", ref iPocket); this.VMCSelections[selectionPos].SelSpare1 = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "S2", ref iPocket); this.VMCSelections[selectionPos].SelSpare2 = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "S3", ref iPocket); this.VMCSelections[selectionPos].SelSpare3 = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "IC", ref iPocket); this.VMCSelections[selectionPos].ImageCode = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "CC", ref iPocket); this.VMCSelections[selectionPos].FlagReleaseCupCover = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "RT", ref iPocket); this.VMCSelections[selectionPos].FlagReleaseTea = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "RS", ref iPocket); this.VMCSelections[selectionPos].FlagSpade = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "RA", ref iPocket); this.VMCSelections[selectionPos].FlagSpadeAfter = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "RN", ref iPocket); this.VMCSelections[selectionPos].FlagSpadeNoSugar = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "F1", ref iPocket); this.VMCSelections[selectionPos].FlagSpare1 = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "F2", ref iPocket); this.VMCSelections[selectionPos].FlagSpare2 = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "CS", ref iPocket); this.VMCSelections[selectionPos].FlagCupSize = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "AE", ref iPocket); this.VMCSelections[selectionPos].AddEspresso = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "CA", ref iPocket); this.VMCSelections[selectionPos].FlagCoffeeAfter = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "P", ref iPocket); this.VMCSelections[selectionPos].PreinfusionTime = (byte)iPocket;
                    // Varigrind_DeltaGrinder is the only signed byte here, so a stored -5 reads
                    // back as -5 and not as 251.
                    readItemValueInt(ref xmlRow, "Q", ref iPocket); this.VMCSelections[selectionPos].Varigrind_DeltaGrinder = (sbyte)iPocket;
                    readItemValueInt(ref xmlRow, "R", ref iPocket); this.VMCSelections[selectionPos].Varitherm_Temperature = (byte)iPocket;
                    readItemValueInt(ref xmlRow, "NR", ref iPocket); this.VMCSelections[selectionPos].NumRepJugRFID = (byte)iPocket;
                    // The repetition count is capped at 6; a stored 9 is read back as 6.
                    if (this.VMCSelections[selectionPos].NumRepJugRFID > 6) { this.VMCSelections[selectionPos].NumRepJugRFID = 6; }

                    xmlRow = xmlRow.Trim();
                    int posAcc = xmlRow.IndexOf("<I>");
                    if (posAcc > -1)
                    {
                        xmlRow = xmlRow.Substring(posAcc);
                        string xml_separator = "<I>";
                        // The row is split on the opening tag, and the number of pieces
                        // Utils.Split returns becomes NumAccensioni. Convert.ToByte throws
                        // OverflowException if that number is above 255.
                        string[] arrayAcc = Utils.Split(xmlRow, xml_separator);
                        this.VMCSelections[selectionPos].NumAccensioni = Convert.ToByte(arrayAcc.Length);
                        for (accPos = 0; accPos < arrayAcc.Length; accPos++)
                        {
                            // Removing the closing tag leaves each piece holding only its X, D, T,
                            // V, Y and Z items for the key lookups that follow.
                            xmlRow = arrayAcc[accPos].Replace("</I>", string.Empty);
                            readItemValueInt(ref xmlRow, "X", ref iPocket); this.VMCSelections[selectionPos].DeviceID[accPos] = (byte)iPocket;
                            readItemValueInt(ref xmlRow, "D", ref iPocket); this.VMCSelections[selectionPos].DelayTime[accPos] = (ushort)iPocket;
                            // The raw duration goes through internal_setIgnitionDuration rather
                            // than a direct array write, and the first parameter is set the same
                            // way on the line after next.
                            readItemValueInt(ref xmlRow, "T", ref iPocket); this.VMCSelections[selectionPos].internal_setIgnitionDuration(accPos, new VMCdataFile.SelDuration((ushort)iPocket));
                            readItemValueInt(ref xmlRow, "V", ref iPocket); this.VMCSelections[selectionPos].ProductVar[accPos] = (byte)iPocket;
                            readItemValueInt(ref xmlRow, "Y", ref iPocket); this.VMCSelections[selectionPos].internal_setIgnitionParam1(accPos, new VMCdataFile.SelParam1((byte)iPocket));
                            readItemValueInt(ref xmlRow, "Z", ref iPocket); this.VMCSelections[selectionPos].ignitionParam2[accPos] = (byte)iPocket;
                        }
                    }

                    break;
            }
            // Always returns 0; the parsed values land in VMCSelections[selectionPos].
            return 0;
        }

        //-------------------------------
        private void priv_sanitize()
        {
            //  SANITIZE ADVANCED SETTINGS
            byte curr = this.VMCAdv.TemperatureSoluble;
            // Each of the four advanced temperatures goes through its own VMCConfig sanitizer. The
            // field is overwritten and a debug line logged only when the returned value differs,
            // so values already in range are untouched and produce no log output.
            byte sane = VMCConfig.sanitizeTemperatureSoluble(curr);
            if (curr != sane)
            {
                Globals.DEBUGMSG("SANITIZED Tsoluble [old=" + curr + "][new=" + sane + "]");
                this.VMCAdv.TemperatureSoluble = sane;
            }
            curr = this.VMCAdv.TemperatureEspresso;
            sane = VMCConfig.sanitizeTemperatureEspresso(curr);
            if (curr != sane)
            {
                Globals.DEBUGMSG("SANITIZED Tespresso [old=" + curr + "][new=" + sane + "]");
                this.VMCAdv.TemperatureEspresso = sane;
            }
            curr = this.VMCAdv.TemperatureCoffeeRoom;
            sane = VMCConfig.sanitizeTemperatureCoffeeRoom(curr);
            if (curr != sane)
            {
                Globals.DEBUGMSG("SANITIZED TcofRoom [old=" + curr + "][new=" + sane + "]");
                this.VMCAdv.TemperatureCoffeeRoom = sane;
            }
            curr = this.VMCAdv.TemperatureCold;
            sane = VMCConfig.sanitizeTemperatureCold(curr);
            if (curr != sane)
            {
                Globals.DEBUGMSG("SANITIZED Tice [old=" + curr + "][new=" + sane + "]");
                this.VMCAdv.TemperatureCold = sane;
            }

            //  SANITIZE EACH SELECTION
            byte selNum;
            byte accNum;
            VMCdataFile.VMCSelectionType sel;
            string defPrefix;
            // Only the first VMCGen.NumSelections selections are checked. sel refers to the array
            // element, so assignments through it change the stored selection.
            for (selNum = 0; selNum < this.VMCGen.NumSelections; selNum++)
            {
                sel = this.VMCSelections[selNum];
                // The log prefix is the 1-based number padded to two digits; selNum 0 gives Sel01.
                defPrefix = "Sel" + (selNum + 1).ToString("D2");

                curr = sel.Varitherm_Temperature;
                // The per-selection Varitherm temperature is checked before any of its ignitions.
                sane = VMCConfig.sanitizeSelectionVarithermTemperature(curr);
                if (curr != sane)
                {
                    Globals.DEBUGMSG("SANITIZED " + defPrefix + "::varithermTemp [old=" + curr + "][new=" + sane + "]");
                    sel.Varitherm_Temperature = sane;
                }

                //  SANITIZE ALL ACCENSIONS
                byte devID;
                // Only the first NumAccensioni ignitions of the selection are checked.
                for (accNum = 0; accNum < sel.NumAccensioni; accNum++)
                {
                    // The prefix names both selection and ignition; selNum 2 and accNum 0 give
                    // Sel03::acc01::.
                    defPrefix = "Sel" + (selNum + 1).ToString("D2") + "::" + "acc" + (accNum + 1).ToString("D2") + "::";
                    // The device ID alone picks which parameters are checked. The tests form an
                    // if/else chain, so the first matching device kind wins, and an ID that
                    // matches none is left as it is.
                    devID = sel.DeviceID[accNum];

                    //  SANITIZE SPEED FOR EV_HOT
                    //  SANITIZE TEMPERATURE FOR EV_HOT
                    if (IsIgnition_EVhot(devID))
                    {
                        // Hot valves have two checked parameters: the first parameter is a valve
                        // speed and the second is a temperature.
                        curr = sel.getIgnitionParam1(accNum).viewAs_raw();
                        sane = VMCConfig.sanitizeValveSpeed(curr);
                        if (curr != sane)
                        {
                            Globals.DEBUGMSG("SANITIZED " + defPrefix + "EVHot::speed [old=" + curr + "][new=" + sane + "]");
                            // A corrected speed is stored by building a new SelParam1 from the
                            // sanitized raw byte.
                            sel.internal_setIgnitionParam1(accNum, (new VMCdataFile.SelParam1(sane)));
                        }

                        curr = sel.ignitionParam2[accNum];
                        sane = VMCConfig.sanitizeEVHotTemperature(curr);
                        if (curr != sane)
                        {
                            Globals.DEBUGMSG("SANITIZED " + defPrefix + "EVHot::temp [old=" + curr + "][new=" + sane + "]");
                            sel.ignitionParam2[accNum] = sane;
                        }
                    }
                    //  SANITIZE TEMPERATURE FOR EV_COLD
                    else if (IsIgnition_EVCold(devID))
                    {
                        // For cold valves only the second parameter, a temperature, is checked.
                        curr = sel.ignitionParam2[accNum];
                        sane = VMCConfig.sanitizeEVColdTemperature(curr);
                        if (curr != sane)
                        {
                            Globals.DEBUGMSG("SANITIZED " + defPrefix + "EVCold::temp [old=" + curr + "][new=" + sane + "]");
                            sel.ignitionParam2[accNum] = sane;
                        }
                    }
                    //  SANITIZE EXTRA PARAMETER
                    else if (isIgnition_Espresso(devID))
                    {
                        // For espresso ignitions the second parameter is passed through the
                        // decompression sanitizer.
                        curr = sel.ignitionParam2[accNum];
                        sane = VMCConfig.sanitizeEspressoDecompressione(curr);
                        if (curr != sane)
                        {
                            Globals.DEBUGMSG("SANITIZED " + defPrefix + "Espresso::decompr [old=" + curr + "][new=" + sane + "]");
                            sel.ignitionParam2[accNum] = sane;
                        }
                    }
                    //  SANITIZE SPEED FOR MIXER_HOT
                    else if (isIgnition_MixerHot(devID))
                    {
                        // Hot mixers have only the speed in the first parameter checked.
                        curr = sel.getIgnitionParam1(accNum).viewAs_raw();
                        sane = VMCConfig.sanitizeMixerSpeed(curr);
                        if (curr != sane)
                        {
                            Globals.DEBUGMSG("SANITIZED " + defPrefix + "Mixer::speed [old=" + curr + "][new=" + sane + "]");
                            sel.internal_setIgnitionParam1(accNum, (new VMCdataFile.SelParam1(sane)));
                        }
                    }
                }
            }
        }

        //----------------------------------------------------------------------
        //----------------------------------------------------------------------
        //--  PUBLIC -----------------------------------------------------------
        //----------------------------------------------------------------------
        //----------------------------------------------------------------------

        //-------------------------------
        public byte PrepareSelTiming(byte[] TxBufCPU, byte SelNum, byte priceListInUse)
        {
            // BufBytePointer is a byte, so the whole packet must fit in 255 bytes or the pointer
            // wraps and overwrites the start of the buffer. SelNum is 1-based, and every selection
            // lookup uses SelNum - 1.
            byte BufBytePointer = 0;

            byte Espresso, numIgnitionsBytePos;
            int Accensioni;
            byte num_merge = 0;
            byte FlagCC;
            // Up to four predosed products can be split into slices per call. The M_ arrays hold
            // each one's ID, running delay, gap between slices, slice length and slice count.
            byte[] M_ID = new byte[4];
            ushort[] M_Delay = new ushort[4];
            ushort[] M_OnWindow = new ushort[4];
            ushort[] M_SliceWindow = new ushort[4];
            byte[] M_Num = new byte[4];

            // Cup-cover release starts from the selection's flag; withCupCover can force it on
            // below.
            FlagCC = VMCSelections[SelNum - 1].FlagReleaseCupCover;


            Espresso = 0;
            int accendPos, accendPos2;
            ushort tempShort;
            ushort tempShort2;
            int productDelta;


            // The spade is dropped when noSugar is set and the selection does not allow the spade
            // on no-sugar drinks.
            byte FlagSpadino = VMCSelections[SelNum - 1].FlagSpade;
            if ((FlagSpadino == 1) && this.noSugar && (VMCSelections[SelNum - 1].FlagSpadeNoSugar == 0))
            {
                FlagSpadino = 0;
            }
            byte FlagCupSize = VMCSelections[SelNum - 1].FlagCupSize;
            // The two either-way cup modes resolve to a single bit from EnableCupTX. SMALL_OR_BIG
            // gives 1 when it is enabled and 0 otherwise, and BIG_OR_SMALL gives the reverse.
            if (FlagCupSize == FLAG_CUPSIZE_SMALL_OR_BIG)
            {
                FlagCupSize = 0;
                if (this.getVMCStatus().EnableCupTX == 1)
                {
                    FlagCupSize = 1;
                }
            }
            else if (FlagCupSize == FLAG_CUPSIZE_BIG_OR_SMALL)
            {
                FlagCupSize = 1;
                if (this.getVMCStatus().EnableCupTX == 1)
                {
                    FlagCupSize = 0;
                }
            }
            byte FlagNoCup = 0;
            // A no-cup selection or the noCup state clears the cup-size bit and sets the no-cup
            // bit.
            if (FlagCupSize == FLAG_CUPSIZE_NOCUP || this.noCup)
            {
                FlagCupSize = 0;
                FlagNoCup = 1;
            }
            byte cupLampOnOff = 0;
            if (this.withCupCover)
            {
                FlagCC = 1;
             }
            byte FlagCoffeeAfter = VMCSelections[SelNum - 1].FlagCoffeeAfter;
            // A coffee-after value of 2 is turned into the cup-lamp bit and clears coffee-after,
            // so bit 2 of the flag byte stays 0 or 1.
            if (FlagCoffeeAfter == 2)
            {
                cupLampOnOff = 1;
                FlagCoffeeAfter = 0;
            }

            //-----------------
            //  START PACKET
            TxBufCPU[BufBytePointer++] = 35;
            TxBufCPU[BufBytePointer++] = (byte)('S');
            TxBufCPU[BufBytePointer++] = 0;
            TxBufCPU[BufBytePointer++] = this.getVMCStatus().SelectionType;
            // Each flag is weighted by a power of two, so a flag that is not 0 or 1 would carry
            // into the next bit. For example, cup cover 1, tea 1 and cup size 1 give 1 + 2 + 8 =
            // 11.
            TxBufCPU[BufBytePointer++] = (byte)(FlagCC +
                                                (VMCSelections[SelNum - 1].FlagReleaseTea * 2) +
                                                (FlagCoffeeAfter * 4) +
                                                (FlagCupSize * 8) +
                                                (FlagNoCup * 16) +
                                                (FlagSpadino * 32) +
                                                (VMCSelections[SelNum - 1].FlagSpadeAfter * 64) +
                                                (cupLampOnOff * 128));
            // The sugar container number is sent only when SugarRelease is 0; otherwise 0 is sent.
            TxBufCPU[BufBytePointer++] = (VMCAdv.SugarRelease == 0 ? NumContainerSug : (byte)(0));
            TxBufCPU[BufBytePointer++] = VMCSelections[SelNum - 1].ArmDelay;
            priceListInUse--;
            // The low six bits carry SelNum and the top two bits carry the 1-based price list made
            // 0-based. SelNum 5 with price list 2 gives 5 + 64 = 69.
            TxBufCPU[BufBytePointer++] = (byte)(((SelNum & 0x3F) + (64 * priceListInUse)));
            TxBufCPU[BufBytePointer++] = VMCSelections[SelNum - 1].PreinfusionTime;
            // The position of the ignition-count byte is saved so it can be rewritten once the
            // split slices are appended.
            numIgnitionsBytePos = BufBytePointer;
            TxBufCPU[BufBytePointer++] = NumAccensioniReali;
            Accensioni = VMCSelections[SelNum - 1].NumAccensioni;
            // The loop runs to the larger of the selection's ignition count and
            // NumAccensioniReali, but only ignitions with a nonzero IgnitionMarkers entry produce
            // a record.
            if (NumAccensioniReali > Accensioni)
            {
                Accensioni = NumAccensioniReali;
            }
            for (accendPos = 0; accendPos < Accensioni; accendPos++)
            {

                if (IgnitionMarkers[accendPos] != 0)
                {
                    byte devID = VMCSelections[SelNum - 1].DeviceID[accendPos];
                    ushort delay = VMCSelections[SelNum - 1].DelayTime[accendPos];
                    ushort ignitionDurationTime = VMCSelections[SelNum - 1].getIgnitionDuration(accendPos).viewAs_dsec();
                    byte ignitionParam1 = VMCSelections[SelNum - 1].getIgnitionParam1(accendPos).viewAs_raw();
                    byte ignitionExtraParam = VMCSelections[SelNum - 1].ignitionParam2[accendPos];
                    byte prodVariation = VMCSelections[SelNum - 1].ProductVar[accendPos];

                    // Devices 21 and 22 are the two espresso grinders. Espresso keeps the last one
                    // seen and later picks which rotation goes in the trailer.
                    if (devID == 21)
                    {
                        Espresso = 1;
                    }
                    else if (devID == 22)
                    {
                        Espresso = 2;
                    }

                    // In alternate mode each espresso ignition is redirected to the grinder held
                    // in EspressoAlternateCurrentGrinder, and that member is toggled. The next
                    // espresso ignition, in this call or a later one, uses the other grinder.
                    if (this.isThereEspressoAlternateEnabled)
                    {
                        if (devID == 21 || devID == 22)
                        {
                            if (this.EspressoAlternateCurrentGrinder == 0)
                            {
                                devID = 21;
                                Espresso = 1;
                            }
                            else
                            {
                                devID = 22;
                                Espresso = 2;
                            }

                            //Toggle flag for next espresso utilization
                            if (this.EspressoAlternateCurrentGrinder == 0)
                            {
                                this.EspressoAlternateCurrentGrinder = 1;
                            }
                            else
                            {
                                this.EspressoAlternateCurrentGrinder = 0;
                            }
                        }
                    }

                    // The sugar container is adjusted by DeltaSug whenever that delta is nonzero,
                    // with a product variation of 0 treated as 25.
                    if (devID == NumContainerSug && this.getVMCStatus().DeltaSug != 0)
                    {
                        if (prodVariation == 0)
                        {
                            prodVariation = 25;
                        }
                        ignitionDurationTime = AdjustProd(ignitionDurationTime, this.getVMCStatus().DeltaSug, prodVariation);
                    }
                    else if (prodVariation != 0)
                    {
                        // For other products with a nonzero variation, the delta comes from the
                        // container's family. Every coffee container shares DeltaCof, and every
                        // Pmx container shares DeltaPmx. A product that matches no container gets
                        // delta 0.
                        productDelta = 0;
                        if (devID <= this.VMCGen.NumProducts)
                        {
                            if (devID == NumContainerCof) productDelta = this.getVMCStatus().DeltaCof;
                            else if (devID == NumContainerCo2) productDelta = this.getVMCStatus().DeltaCof;
                            else if (devID == NumContainerCo3) productDelta = this.getVMCStatus().DeltaCof;
                            else if (devID == NumContainerDec) productDelta = this.getVMCStatus().DeltaCof;
                            else if (devID == NumContainerCho) productDelta = this.getVMCStatus().DeltaCho;
                            else if (devID == NumContainerMil) productDelta = this.getVMCStatus().DeltaMil;
                            else if (devID == NumContainerVan) productDelta = this.getVMCStatus().DeltaVan;
                            else if (devID == NumContainerPmx) productDelta = this.getVMCStatus().DeltaPmx;
                            else if (devID == NumContainerPm2) productDelta = this.getVMCStatus().DeltaPmx;
                            else if (devID == NumContainerPm3) productDelta = this.getVMCStatus().DeltaPmx;
                            else if (devID == NumContainerPm4) productDelta = this.getVMCStatus().DeltaPmx;
                            else if (devID == NumContainerTea) productDelta = this.getVMCStatus().DeltaTea;
                            ignitionDurationTime = AdjustProd(ignitionDurationTime, productDelta, prodVariation);
                        }
                    }

                    // Marker value 2 adds the per-ignition IgnitionAdjust with variation 1 on top
                    // of any product delta already applied.
                    if (IgnitionMarkers[accendPos] == 2)
                    {
                        ignitionDurationTime = AdjustProd(ignitionDurationTime, this.IgnitionAdjust[accendPos], 1);
                    }

                    // Calibration is chosen by ID range in this order: products up to NumProducts
                    // use CalibP[devID - 1], 31 to 39 use CalibVH and 51 to 59 use CalibVC. A
                    // devID of 0 also passes the first test and indexes CalibP at -1, which
                    // throws.
                    sbyte calibr = 0;
                    if (devID <= this.VMCGen.NumProducts)
                    {
                        calibr = this.VMCxxx.CalibP[devID - 1];
                    }
                    else if (devID >= 31 && devID < 40)
                    {
                        calibr = this.VMCxxx.CalibVH[devID - 31];
                    }
                    else if (devID >= 51 && devID < 60)
                    {
                        calibr = this.VMCxxx.CalibVC[devID - 51];
                    }
                    else if (devID == 21 || devID == 22)
                    {
                        // Espresso ignitions use the pump calibration for their duration. Their
                        // first parameter gets CalibP at index 0 for grinder 21 or 1 for grinder
                        // 22. This branch is reached only when NumProducts is below 21.
                        calibr = this.VMCxxx.CalibEspressoPump;
                        // --  Adds Grinder timing to the Ignition
                        ignitionParam1 = (byte)AdjustProd(ignitionParam1, this.VMCxxx.CalibP[devID - 21], 1);
                    }
                    if (calibr != 0)
                    {
                        ignitionDurationTime = AdjustProd(ignitionDurationTime, calibr, 1);
                    }
                    /*Predosaggio CH1+CH2*/
                    if (devID <= this.VMCGen.NumProducts &&
                        ignitionParam1 != 0 &&
                        ignitionParam1 <= 3)
                    {
                        tempShort = 0;
                        tempShort2 = 0;
                        // The loop below compares each device against DeviceIDLinkValveH and
                        // DeviceIDLinkValveC, read after GetRelatedIgnition(devID) has run for
                        // this product.
                        GetRelatedIgnition(devID);

                        // The durations of all linked valve ignitions are added up, and the delay
                        // of the first one found is kept.
                        for (accendPos2 = 0; accendPos2 < VMCSelections[SelNum - 1].NumAccensioni; accendPos2++)
                        {
                            if (VMCSelections[SelNum - 1].DeviceID[accendPos2] == DeviceIDLinkValveH ||
                                VMCSelections[SelNum - 1].DeviceID[accendPos2] == DeviceIDLinkValveC)
                            {
                                tempShort += VMCSelections[SelNum - 1].getIgnitionDuration(accendPos2).viewAs_dsec();
                                if (tempShort2 == 0)
                                {
                                    tempShort2 = VMCSelections[SelNum - 1].DelayTime[accendPos2];
                                }
                            }
                        }
                        M_ID[num_merge] = devID;
                        M_Delay[num_merge] = delay;
                        // Valves totalling 100 with a first delay of 10, and a product delay of
                        // 20, give a window of 100 - 20 + 10 = 90.
                        tempShort = (ushort)(tempShort - delay + tempShort2);
                        // The gap between slices defaults to 2 and is widened only when the valve
                        // window is longer than the product duration.
                        M_OnWindow[num_merge] = 2;
                        if (tempShort > ignitionDurationTime)
                        {
                            // Continuing the example with duration 40 and parameter 1, the gap is
                            // (90 - 40) / 2 = 25, the slice is 40 / 2 = 20 and the count is 2. The
                            // record written now carries the first slice of 20.
                            M_OnWindow[num_merge] = (ushort)((tempShort - ignitionDurationTime) / (ignitionParam1 + 1));
                        }
                        M_SliceWindow[num_merge] = (ushort)(ignitionDurationTime / (ignitionParam1 + 1));
                        M_Num[num_merge] = (byte)(ignitionParam1 + 1);
                        ignitionDurationTime = M_SliceWindow[num_merge];
                        num_merge++;
                    }

                    // Each ignition record is 6 bytes. Delay and duration are 12-bit values whose
                    // high nibbles share the third byte. Delay 300 and duration 520 give 44, 1 +
                    // 16 * 2 = 33 and 8.
                    TxBufCPU[BufBytePointer++] = devID;
                    TxBufCPU[BufBytePointer++] = (byte)(delay);
                    TxBufCPU[BufBytePointer++] = (byte)((delay / 256) + 16 * (ignitionDurationTime / 256));
                    TxBufCPU[BufBytePointer++] = (byte)(ignitionDurationTime);
                    TxBufCPU[BufBytePointer++] = ignitionParam1;
                    TxBufCPU[BufBytePointer++] = ignitionExtraParam;
                }
            }
            if (num_merge != 0)
            {
                // Each split product gets M_Num - 1 more records. Each moves the delay on by one
                // slice plus one gap, so the example's second slice starts at 20 + 20 + 25 = 65
                // and lasts 20.
                for (accendPos = 0; accendPos < num_merge; accendPos++)
                {
                    for (accendPos2 = 0; accendPos2 < (M_Num[accendPos] - 1); accendPos2++)
                    {
                        M_Delay[accendPos] = (ushort)(M_Delay[accendPos] + M_SliceWindow[accendPos] + M_OnWindow[accendPos]);
                        TxBufCPU[BufBytePointer++] = M_ID[accendPos];
                        tempShort = M_Delay[accendPos];
                        tempShort2 = M_SliceWindow[accendPos];
                        TxBufCPU[BufBytePointer++] = (byte)(tempShort);
                        TxBufCPU[BufBytePointer++] = (byte)((tempShort / 256) + 16 * (tempShort2 / 256));
                        TxBufCPU[BufBytePointer++] = (byte)(tempShort2);
                        // The extra slice records carry zero for both parameters.
                        TxBufCPU[BufBytePointer++] = 0x00;
                        TxBufCPU[BufBytePointer++] = 0;
                        // NumAccensioniReali itself is increased for every appended slice, and the
                        // count byte saved earlier is rewritten with the new total.
                        NumAccensioniReali++;
                    }
                }
                TxBufCPU[numIgnitionsBytePos] = NumAccensioniReali;
            }
            // The trailer holds the Varitherm temperature, a 16-bit grinder word with its low byte
            // first, the jug repetition count, and AddEspresso.
            TxBufCPU[BufBytePointer++] = VMCSelections[SelNum - 1].Varitherm_Temperature;
            tempShort = 0;
            if (Espresso == 1)
            {
                // The grinder word is the grinder's base rotation plus the selection's signed
                // delta, or 0 when no espresso ignition was sent. Grinder B also sets the top bit,
                // so base 100 with delta -5 gives 0x805F.
                tempShort = (ushort)(VMCxxx.Varigrind_Rotation_Grinder_A + VMCSelections[SelNum - 1].Varigrind_DeltaGrinder);
            }
            else if (Espresso == 2)
            {
                tempShort = (ushort)(VMCxxx.Varigrind_Rotation_Grinder_B + VMCSelections[SelNum - 1].Varigrind_DeltaGrinder);
                tempShort = (ushort)(tempShort | 0x8000);        /*Selezione motore pesatore*/
            }
            TxBufCPU[BufBytePointer++] = (byte)(tempShort);
            TxBufCPU[BufBytePointer++] = (byte)(tempShort / 256);
            TxBufCPU[BufBytePointer++] = VMCSelections[SelNum - 1].NumRepJugRFID;
            TxBufCPU[BufBytePointer++] = VMCSelections[SelNum - 1].AddEspresso;

            // The return value is the packet length, the number of bytes written into TxBufCPU.
            return (BufBytePointer);
        }

    }
}
