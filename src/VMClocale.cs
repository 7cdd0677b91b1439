/*
 * Gives the rest of the program translated texts through the Translator singleton and holds the
 * display names of the machine's selections. The constructor applies the configured language,
 * writes back the language Translator actually settled on, then applies the configured currency
 * and finally fills the selection names, so later lookups already use the right language and
 * symbol. The msg overloads turn enum values into translated templates and fill their placeholders
 * with String.Format. Selection names live in a nested fixed-size list of 64 strings.
 */
using System;






namespace galneTra
{
    public class VMClocale
    {
        public VMClocale()
        {
            msgSelList = new MessageList(64);

            // The language code comes from the configuration object returned by
            // Globals.getVMCDataFile().
            eLangCode newLangCode = Globals.getVMCDataFile().VMCAdv.langCode;
            Translator.Instance.SetLanguage((int)newLangCode);
            // When the requested language file can't be read Translator falls back to language 0;
            // writing that code back keeps the configuration in step with the language actually
            // shown.
            if (Translator.Instance.GetCurrentLanguageCode() != (int)newLangCode)
            {
                Globals.getVMCDataFile().VMCAdv.langCode = (eLangCode)Translator.Instance.GetCurrentLanguageCode();
            }
            // Runs after the language is set because SetCurrency reads the active texts for the
            // old symbol, and its code 0 reads the active language file.
            Translator.Instance.SetCurrency(Globals.getVMCDataFile().VMCPay.CurrencySymbol);
            // Names are built last so the generated fallback names come out in the chosen
            // language.
            InitSelMsg();
        }

        /// <summary>
        /// Fills only slots that are still empty, so names set through SetMsgSel or an earlier call
        /// survive; nothing is filled while the configuration reports a load error. Indexes of 64
        /// or more are read as empty and their writes are dropped.
        /// </summary>
        public void InitSelMsg()
        {
            for (int i = 0; i < Globals.getVMCDataFile().VMCGen.NumSelections; i++)
            {
                if (msgSelList.get(i) == string.Empty)
                {
                    VMCdataFile.VMCSelectionType selectionType = Globals.getVMCDataFile().VMCSelections[i];

                    if (Globals.getVMCDataFile().getLastLoadErrorCode() == 0)
                    {
                        // A normal selection uses its display name, else its friendly name, else
                        // the translated Selection template formatted with the 1-based number, so
                        // index 2 is shown with number 3.
                        if (selectionType.getSelectionType() != eVMCSelectionType.presel)
                        {
                            if (selectionType.SelDisplayName != string.Empty)
                            {
                                msgSelList.set(i, selectionType.SelDisplayName);
                            }
                            else if (selectionType.SelFriendlyName != string.Empty)
                            {
                                msgSelList.set(i, selectionType.SelFriendlyName);
                            }
                            else
                            {
                                msgSelList.set(i, msg(eMsgUsr.Selection, (i + 1)));
                            }

                        }
                        else
                        {
                            string postName = string.Empty;
                            // A preselection of type NO_CUP always gets the fixed cup-option text,
                            // ignoring any configured names; other preselections end with the
                            // translated preselection label, a space and the 1-based number.
                            if (selectionType.getPreSelectionType() == ePreselType.NO_CUP)
                            {
                                postName = this.msg(eMsgUsr.MyCupOptionActivated);
                            }
                            else if (selectionType.SelDisplayName != string.Empty)
                            {
                                postName = selectionType.SelDisplayName;
                            }
                            else if (selectionType.SelFriendlyName != string.Empty)
                            {
                                postName = selectionType.SelFriendlyName;
                            }
                            else
                            {
                                postName = this.msg(eMsgProg.SelType_2Preselection);
                                postName = postName + " " + (i + 1).ToString();
                            }
                            msgSelList.set(i, postName);
                        }
                    }

                }
            }
        }

        #region msg
        public string msg(eMsgProg i)
        {
            return Translator.Instance.Translate<eMsgProg>(i);
        }

        /// <summary>
        /// If the template has placeholders beyond the supplied arguments String.Format throws
        /// FormatException to the caller; an untranslated key such as Prog.X has none, so the
        /// arguments are simply dropped.
        /// </summary>
        public string msg(eMsgProg i, object p1)
        {
            string message = Translator.Instance.Translate<eMsgProg>(i);
            return String.Format(message, p1);
        }

        public string msg(eMsgProg i, object p1, object p2)
        {
            string message = Translator.Instance.Translate<eMsgProg>(i);
            return String.Format(message, p1, p2);
        }

        public string msg(eMsgProg i, object p1, object p2, object p3)
        {
            string message = Translator.Instance.Translate<eMsgProg>(i);
            return String.Format(message, p1, p2, p3);
        }

        public string msg(eMsgProg i, object p1, object p2, object p3, object p4)
        {
            string message = Translator.Instance.Translate<eMsgProg>(i);
            return String.Format(message, p1, p2, p3, p4);
        }

        public string msg(eMsgProg i, object p1, object p2, object p3, object p4, object p5)
        {
            string message = Translator.Instance.Translate<eMsgProg>(i);
            return String.Format(message, p1, p2, p3, p4, p5);
        }

        public string msg(eMsgUsr i)
        {
            return Translator.Instance.Translate<eMsgUsr>(i);
        }

        public string msg(eMsgUsr i, object p1)
        {
            string message = Translator.Instance.Translate<eMsgUsr>(i);
            return String.Format(message, p1);
        }

        public string msg(eMsgSta i)
        {
            return Translator.Instance.Translate<eMsgSta>(i);
        }

        public string msg(eMsgSta i, object p1)
        {
            string message = Translator.Instance.Translate<eMsgSta>(i);
            return String.Format(message, p1);
        }

        public string msg(eMsgOFF i)
        {
            return Translator.Instance.Translate<eMsgOFF>(i);
        }

        public string msg(eMsgLAVSAN i)
        {
            return Translator.Instance.Translate<eMsgLAVSAN>(i);
        }

        public string msg(eMsgExt i)
        {
            return Translator.Instance.Translate<eMsgExt>(i);
        }

        public string msg(eMsgAudit i)
        {
            return Translator.Instance.Translate<eMsgAudit>(i);
        }

        /// <summary>
        /// Returns an empty string for an unset slot or an index outside 0..63.
        /// </summary>
        public string GetMsgSel(int index)
        {
            return this.msgSelList.get(index);
        }

        /// <summary>
        /// Writes outside 0..63 are ignored.
        /// </summary>
        public void SetMsgSel(int index, string message)
        {
            this.msgSelList.set(index, message);
        }
        #endregion
        #region msg descaling
        public string msg(eMsgDescaling i)
        {
            return Translator.Instance.Translate<eMsgDescaling>(i);
        }

        public string msg(eMsgDescalingBtn i)
        {
            return Translator.Instance.Translate<eMsgDescalingBtn>(i);
        }
        #endregion

        /// <summary>
        /// Exact, case-sensitive match on the code text: 1A maps to OFF1A, while 1a or any unlisted
        /// code gives an empty string.
        /// </summary>
        public string getOFFDescription(string ErrorCodeString)
        {
            switch (ErrorCodeString)
            {
                case "1":
                    return msg(eMsgOFF.OFF1);
                case "1A":
                    return msg(eMsgOFF.OFF1A);
                case "1B":
                    return msg(eMsgOFF.OFF1B);
                case "2":
                    return msg(eMsgOFF.OFF2);
                case "2E":
                    return msg(eMsgOFF.OFF2E);
                case "2M":
                    return msg(eMsgOFF.OFF2M);
                case "3":
                    return msg(eMsgOFF.OFF3);
                case "4":
                    return msg(eMsgOFF.OFF4);
                case "5":
                    return msg(eMsgOFF.OFF5);
                case "5A":
                    return msg(eMsgOFF.OFF5A);
                case "5B":
                    return msg(eMsgOFF.OFF5B);
                case "6A":
                    return msg(eMsgOFF.OFF6A);
                case "6B":
                    return msg(eMsgOFF.OFF6B);
                case "6C":
                    return msg(eMsgOFF.OFF6C);
                case "6D":
                    return msg(eMsgOFF.OFF6D);
                case "7":
                    return msg(eMsgOFF.OFF7);
                case "8":
                    return msg(eMsgOFF.OFF8);
                case "8A":
                    return msg(eMsgOFF.OFF8A);
                case "8B":
                    return msg(eMsgOFF.OFF8B);
                case "9":
                    return msg(eMsgOFF.OFF9);
                case "9A":
                    return msg(eMsgOFF.OFF9A);
                case "9B":
                    return msg(eMsgOFF.OFF9B);
                case "9C":
                    return msg(eMsgOFF.OFF9C);
                case "10":
                    return msg(eMsgOFF.OFF10);
                case "14A":
                    return msg(eMsgOFF.OFF14A);
                case "14B":
                    return msg(eMsgOFF.OFF14B);
                case "15":
                    return msg(eMsgOFF.OFF15);
                case "15A":
                    return msg(eMsgOFF.OFF15A);
                case "15B":
                    return msg(eMsgOFF.OFF15B);
                case "16":
                    return msg(eMsgOFF.OFF16);
                case "17A":
                    return msg(eMsgOFF.OFF17A);
                case "17B":
                    return msg(eMsgOFF.OFF17B);
                case "24A":
                    return msg(eMsgOFF.OFF24A);
                case "24B":
                    return msg(eMsgOFF.OFF24B);
                case "25A":
                    return msg(eMsgOFF.OFF25A);
                case "25B":
                    return msg(eMsgOFF.OFF25B);
                case "25C":
                    return msg(eMsgOFF.OFF25C);
                case "31":
                    return msg(eMsgOFF.OFF31);
                case "32":
                    return msg(eMsgOFF.OFF32);
                case "33":
                    return msg(eMsgOFF.OFF33);
                case "34":
                    return msg(eMsgOFF.OFF34);
                case "35":
                    return msg(eMsgOFF.OFF35);
                case "50":
                    return msg(eMsgOFF.OFF50);
                case "51":
                    return msg(eMsgOFF.OFF51);
                case "52":
                    return msg(eMsgOFF.OFF52);
                case "53":
                    return msg(eMsgOFF.OFF53);
                default:
                    return "";
            }
        }




        #region MessageList class
        /// <summary>
        /// Fixed-capacity array of strings; out-of-range writes are ignored and out-of-range reads
        /// return an empty string, so callers never get an index exception.
        /// </summary>
        class MessageList
        {
            private string[] elenco;
            private int nMaxElem;

            /// <summary>
            /// Every slot starts as an empty string, so get returns null only if null was stored.
            /// </summary>
            public MessageList(int nMaxElemIN)
            {
                nMaxElem = nMaxElemIN;
                elenco = new string[nMaxElem];
                this.clearAllItems();
            }

            public void set(int iMessage, string m)
            {
                if (iMessage >= 0 && iMessage < nMaxElem)
                {
                    elenco[iMessage] = m;
                }
            }

            public int getNumMaxElem()
            {
                return nMaxElem;
            }

            public string get(int iMessage)
            {
                if (iMessage >= 0 && iMessage < nMaxElem)
                {
                    return elenco[iMessage];
                }
                else
                {
                    return "";
                }
            }

            /// <summary>
            /// A template without {0} is returned unchanged and the argument ignored; a format
            /// error, such as a {1} placeholder, yields an empty string.
            /// </summary>
            public string get(int iMessage, object p1)
            {
                string newMsg = get(iMessage);
                if (newMsg.IndexOf("{0}") == -1) return get(iMessage);
                if (newMsg != "")
                {
                    try
                    {
                        return String.Format(newMsg, p1);
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }

            /// <summary>
            /// Unlike the one-argument version there is no {0} check, but an empty slot or a format
            /// error still gives an empty string.
            /// </summary>
            public string get(int iMessage, object p1, object p2)
            {
                string newMsg = get(iMessage);
                if (newMsg != "")
                {
                    try
                    {
                        return String.Format(newMsg, p1, p2);
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }

            public string get(int iMessage, object p1, object p2, object p3)
            {
                string newMsg = get(iMessage);
                if (newMsg != "")
                {
                    try
                    {
                        return String.Format(newMsg, p1, p2, p3);
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }


            /// <summary>
            /// Replaces every occurrence as plain text; an out-of-range index reads an empty string
            /// and the write back is ignored.
            /// </summary>
            public void replace(int iMessage, string whatToFind, string replaceWith)
            {
                string newMsg = get(iMessage);
                set(iMessage, newMsg.Replace(whatToFind, replaceWith));
            }

            public void clearAllItems()
            {
                for (int i = 0; i < nMaxElem; i++) elenco[i] = "";
            }
        }

        /// <summary>
        /// Holds the selection names indexed from 0; created in the constructor before InitSelMsg
        /// runs.
        /// </summary>
        private MessageList msgSelList;
        #endregion
    }
}
