/*
 * Builds the whole programming tree shown by the form. It fills treeViewProg with root groups and
 * nested nodes and, in step with them, fills the myProgEl array with one ProgEl for each editable,
 * read-only or action entry. Values come from the data file, the audit data, the live VMC status
 * and the local clock, and labels come from TRANSLATE or literal text. The fields L0..L4 track the
 * current position at each tree depth, and pIndex is the next free ProgEl slot; each entry is
 * stored at myProgEl[pIndex], its pNode is attached under the node those indexes pick, and pIndex
 * is advanced. The machine type, the model checks, the device, product and valve counts and the
 * connected extra units decide which entries exist, so the TAGINDEX_ fields record slot positions
 * as they are reached rather than relying on fixed numbers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace galneTra.Prog
{
    public partial class FormProg01 : FormWithReturnCode
    {
        //COSTRUZIONE DI TUTTO IL TREEARRAY
        private void BuildProgTree()
        {
            // Scratch locals are reused across groups. k and m first receive the warmup interval
            // and duration pairs, and m is later reassigned to the 1-based selection number for
            // ignition entries; s, lci, strlabel, tmpIndex and tmpIndex2 are likewise set again by
            // each group before use. The order in which a group assigns these locals matters
            // wherever one call overwrites a value that a later constructor still needs.
            int i;
            ushort k;
            byte m, n;
            string s, s1, s2;
            List<ComboItem> lci;
            TreeNode tn;
            int NumMsgNazioni;
            int tagindex;
            VMCdataFile.VMCSelectionType ms;
            byte tmpIndex, tmpIndex2, accidx;
            byte deviceID;
            string strlabel, strdesc;
            ProgEl.eShow action;
            int minVal, maxVal;
            string tmp2;
            byte TempByte;
            string tmp;
            int tmpNum, tmpNum2, tmpNum3, tmpNum4;
            string newVersionString;
            TreeNode nd1;
            int nLogs;
            string[] slogs;
            // The product and hot-valve counts are read once here and bound the conversion-factor
            // and calibration loops near the end. Other loops, such as the selection, free-vend
            // and cold-valve loops, call getVMCDataFile() again on every test, so they read the
            // stored count directly each time.
            int numProds = getVMCDataFile().VMCGen.NumProducts;
            int numValvesHot = getVMCDataFile().VMCGen.NumValvesHot;

            // This one-byte buffer is decoded by Globals.textEncoding.GetString into a one-letter
            // label; incrementing its byte gives the next letter, so the coin labels below are
            // produced by counting up from 'A'.
            byte[] tmpbyte = new byte[1];

            // Every depth index and the slot counter restart at zero, so the build is purely
            // positional. Root positions addressed as treeViewProg.Nodes[L0] only match the groups
            // added here if the tree holds no root nodes when this method starts, because
            // Nodes[L0] picks by position and not by label.
            L0 = L1 = L2 = L3 = 0;
            pIndex = 0;
            // When the translator returns no language list, the maximum passed to the language
            // entry falls back to 14; otherwise the maximum is the count of the returned list.
            lci = Translator.Instance.GetAvailableLanguages();
            if (lci == null)
                NumMsgNazioni = 14;
            else
                NumMsgNazioni = lci.Count;
            // Every entry follows one pattern: a ProgEl is built from the current value, a key
            // string, an index, a subindex, a label, a description, a minimum, a maximum, a
            // display kind, a flag and its own slot number. Its pNode is then added to the tree,
            // and pIndex is post-incremented in that same statement, so the array slot, the
            // constructor's last argument and the build order always agree. Here the language code
            // is cast to int.
            myProgEl[pIndex] = new ProgEl((int)getVMCDataFile().VMCAdv.langCode, "VMCAdv_LanguageCode", 0, 0,
                                          TRANSLATE(eMsgProg.Language),
                                          TRANSLATE(eMsgProg.Language_Desc), 0, NumMsgNazioni, ProgEl.eShow.combo, false, pIndex);
            // Only a non-null, non-empty translator list replaces the built-in combo. In the
            // fallback, the sixteen names pair with the values 0..15 in the same order, so the
            // name at position i carries the value i; for example "Italian/Italiano" at position 2
            // carries value 2.
            if (lci != null && lci.Count > 0)
            {
                myProgEl[pIndex].setComboValues(lci);
            }
            else
                myProgEl[pIndex].setComboValues(new string[] { "English",
                                                              "German/Deutsch",
                                                              "Italian/Italiano",
                                                              "French/Français",
                                                              "Spanish/Español",
                                                              "Czech/Čeština",
                                                              "Slovenian/Slovenščina",
                                                              "Hungarian/Magyar",
                                                              "Romanian/Română",
                                                              "Polish/Polski",
                                                              "Russian/Русский",
                                                              "Slovak/Slovenský",
                                                              "Serbian/Српски",
                                                              "Nederlands/Dutch",
                                                              "Croatian/Hrvatski",
                                                              "Spare (15)"
                                                    }, new decimal[]{ 0,1,2,3,4,5,6,7,8,9,10,11,12,
                                                                        13, 14, 15}, 16);

            // The language entry becomes root node 0. L0 then moves to 1, where the Programming
            // group is added as the second root and receives the price, option, payment and
            // selection subgroups below.
            treeViewProg.Nodes.Add(myProgEl[pIndex++].pNode);
            L0++;

            //ALTRI
            treeViewProg.Nodes.Add(TRANSLATE(eMsgProg.Programming));
            //PREZZI MASSIVI IN TESTA
            L1 = 0;
            // With L1 at 0, the prices title is the first child of the Programming group. The four
            // mass-price actions and the four mass-discount actions that follow are all attached
            // beneath this title.
            treeViewProg.Nodes[L0].Nodes.Add(TRANSLATE(eMsgProg.PricesTitle));
            // The four mass-price actions share the key VMCPay_MassSetPrice and differ only by
            // subindex 0..3, with a range up to Globals.MAXUSHORTVALUE. The labels for lists 2..4
            // come from the list-1 translation through Replace, which swaps every '1' in the text,
            // so any other '1' in the translated wording changes as well.
            myProgEl[pIndex] = new ProgEl(0, "VMCPay_MassSetPrice", 0, 0,
                                          TRANSLATE(eMsgProg.MassSetPrice),
                                          TRANSLATE(eMsgProg.MassSetPrice_Desc), 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(0, "VMCPay_MassSetPrice", 0, 1,
                                          TRANSLATE(eMsgProg.MassSetPrice).Replace("1","2"),
                                          TRANSLATE(eMsgProg.MassSetPrice_Desc).Replace("1", "2"), 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(0, "VMCPay_MassSetPrice", 0, 2,
                                          TRANSLATE(eMsgProg.MassSetPrice).Replace("1", "3"),
                                          TRANSLATE(eMsgProg.MassSetPrice_Desc).Replace("1", "3"), 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(0, "VMCPay_MassSetPrice", 0, 3,
                                          TRANSLATE(eMsgProg.MassSetPrice).Replace("1", "4"),
                                          TRANSLATE(eMsgProg.MassSetPrice_Desc).Replace("1", "4"), 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);


            // Cup discounts use the same four-way layout with the key VMCPay_MassSetCupDiscount,
            // subindex 0..3 and a range of 0..5. That range matches the per-selection cup-discount
            // entries built later in the selection subtrees.
            myProgEl[pIndex] = new ProgEl(0, "VMCPay_MassSetCupDiscount", 0, 0,
                                          TRANSLATE(eMsgProg.MassSetCupDiscount),
                                          TRANSLATE(eMsgProg.MassSetCupDiscount_Desc), 0, 5, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(0, "VMCPay_MassSetCupDiscount", 0, 1,
                                          TRANSLATE(eMsgProg.MassSetCupDiscount).Replace("1", "2"),
                                          TRANSLATE(eMsgProg.MassSetCupDiscount_Desc).Replace("1", "2"), 0, 5, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(0, "VMCPay_MassSetCupDiscount", 0, 2,
                                          TRANSLATE(eMsgProg.MassSetCupDiscount).Replace("1", "3"),
                                          TRANSLATE(eMsgProg.MassSetCupDiscount_Desc).Replace("1", "3"), 0, 5, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(0, "VMCPay_MassSetCupDiscount", 0, 3,
                                          TRANSLATE(eMsgProg.MassSetCupDiscount).Replace("1", "4"),
                                          TRANSLATE(eMsgProg.MassSetCupDiscount_Desc).Replace("1", "4"), 0, 5, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);

            //OPZIONI
            L1 = 1;
            // The general options group sits at L1 = 1. It holds the product count, with a range
            // of 1..10, and the selection count, with a range of 1..64. The selection loop further
            // down reads the stored NumSelections to decide how many selection subtrees to create.
            treeViewProg.Nodes[L0].Nodes.Add(TRANSLATE(eMsgProg.GeneralOptionsTitle));
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCGen.NumProducts, "VMCGen_NumProducts", 0, 0,
                                          TRANSLATE(eMsgProg.NumProd),
                                          TRANSLATE(eMsgProg.NumProd_Desc), 1, 10, ProgEl.eShow.numericUpDown, true, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            // The selection count entry is created from the stored value; the true flag it passes
            // is the same one given to the product count above.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCGen.NumSelections, "VMCGen_NumSelections", 0, 0,
                                          TRANSLATE(eMsgProg.NumSel),
                                          TRANSLATE(eMsgProg.NumSel_Desc), 1, 64, ProgEl.eShow.numericUpDown, true, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);

            //OpzioniAvanzate
            L1++;
            // The slot is recorded before the first advanced entry is created, so
            // TAGINDEX_OPZIONI_ADV points at the TemperatureSoluble entry. Several entries in this
            // group exist only on non-base machine types, so later slots shift by type.
            TAGINDEX_OPZIONI_ADV = pIndex;
            treeViewProg.Nodes[L0].Nodes.Add(TRANSLATE(eMsgProg.AdvancedOptionsTitle));
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.TemperatureSoluble, "VMCAdv_TemperatureSoluble", 0, 0,
                                          TRANSLATE(eMsgProg.TempSoluble),
                                          TRANSLATE(eMsgProg.TempSoluble_Desc), 0, 95, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            
            // The espresso and coffee-room temperatures (ranges 0..120 and 0..40) are added only
            // when the machine type is not base. On a base machine both slots are absent, and
            // TemperatureAirbreak directly follows TemperatureSoluble.
            if (getVMCDataFile().VMCGen.getVMCType() != eVMCType.@base)
            {
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.TemperatureEspresso, "VMCAdv_TemperatureEspresso", 0, 0,
                                              TRANSLATE(eMsgProg.TempEspresso),
                                              TRANSLATE(eMsgProg.TempEspresso_Desc), 0, 120, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);

                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.TemperatureCoffeeRoom, "VMCAdv_TemperatureCoffeeRoom", 0, 0,
                                              TRANSLATE(eMsgProg.TempCoffeeRoom),
                                              TRANSLATE(eMsgProg.TempCoffeeRoom_Desc), 0, 40, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            }
            // The airbreak and cold temperature entries are present on every machine type, with
            // ranges of 0..40 and 0..35.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.TemperatureAirbreak, "VMCAdv_TemperatureAirbreak", 0, 0,
                                          TRANSLATE(eMsgProg.TempAirbreak),
                                          TRANSLATE(eMsgProg.TempAirbreak_Desc), 0, 40, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.TemperatureCold, "VMCAdv_TemperatureCold", 0, 0,
                                          TRANSLATE(eMsgProg.TempCold),
                                          TRANSLATE(eMsgProg.TempCold_Desc), 0, 35, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            // The four ID entries share one translated description, formatted with the letter A..D
            // in place of its first placeholder. Their range reaches int.MaxValue, which is wider
            // than the ushort ceiling used for prices.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.ID_A, "VMCAdv_ID_A", 0, 0,
                                          "ID A",
                                          string.Format(TRANSLATE(eMsgProg.ID_Desc), "A"), 0, int.MaxValue, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.ID_B, "VMCAdv_ID_B", 0, 0,
                                          "ID B",
                                          string.Format(TRANSLATE(eMsgProg.ID_Desc), "B"), 0, int.MaxValue, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.ID_C, "VMCAdv_ID_C", 0, 0,
                                          "ID C",
                                          string.Format(TRANSLATE(eMsgProg.ID_Desc), "C"), 0, int.MaxValue, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.ID_D, "VMCAdv_ID_D", 0, 0,
                                          "ID D",
                                          string.Format(TRANSLATE(eMsgProg.ID_Desc), "D"), 0, int.MaxValue, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            // The fan time range of 0..255 fits a byte, like the sensor thresholds that follow.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.FanTime, "VMCAdv_FanTime", 0, 0,
                                          TRANSLATE(eMsgProg.FanTime),
                                          TRANSLATE(eMsgProg.FanTime_Desc), 0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.EspressoGroupType, "VMCAdv_EspressoGroupType", 0, 0,
                                          TRANSLATE(eMsgProg.VariflexGroupDiameter),
                                          TRANSLATE(eMsgProg.VariflexGroupDiameter_Desc), 0, 2, ProgEl.eShow.combo, false, pIndex);
            // The group-diameter combo pairs "45mm" with the value 3 and "36mm" with the value 4,
            // so the values carried are codes and not the positions of the items in the list.
            myProgEl[pIndex].setComboValues(new string[] { "45mm", "36mm" }, new decimal[] { 3, 4 }, 2);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            // The person and cup sensor thresholds range over 0..255. The cup fall-check disable
            // and the installation flag that follow are plain numeric entries with ranges of 0..1
            // and 0..2.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.SensorPersonTh, "VMCAdv_SensorPersonTh", 0, 0,
                                          TRANSLATE(eMsgProg.SensorPersonTh),
                                          TRANSLATE(eMsgProg.SensorPersonTh_Desc), 0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.SensorCupTh, "VMCAdv_SensorCupTh", 0, 0,
                                          TRANSLATE(eMsgProg.SensorCupTh),
                                          TRANSLATE(eMsgProg.SensorCupTh_Desc), 0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.SensorCupDisableFallCheck, "VMCAdv_SensorCupDisableFallCheck", 0, 0,
                                          TRANSLATE(eMsgProg.SensorCupDisableFallCheck),
                                          TRANSLATE(eMsgProg.SensorCupDisableFallCheck_Desc), 0, 1, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.InstallationFlag, "VMCAdv_InstallationFlag", 0, 0,
                                          TRANSLATE(eMsgProg.InstallationFlag),
                                          TRANSLATE(eMsgProg.InstallationFlag_Desc), 0, 2, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            // The grinder type (0..7), the tablet dissolving time (0..15) and the 24 h rinse combo
            // are again limited to non-base machine types.
            if (getVMCDataFile().VMCGen.getVMCType() != eVMCType.@base)
            {
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.EspressoGrinderType, "VMCAdv_EspressoGrinderType", 0, 0,
                                              TRANSLATE(eMsgProg.EspressoGrinderType),
                                              TRANSLATE(eMsgProg.EspressoGrinderType_Desc), 0, 7, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.TabletDissolvingTm, "VMCAdv_TabletDissolvingTime", 0, 0,
                                              TRANSLATE(eMsgProg.TabletDissolvingTime),
                                              TRANSLATE(eMsgProg.TabletDissolvingTime_Desc), 0, 15, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.Tm24H, "VMCAdv_Tm24H", 0, 0,
                                                 "24/h small rinse after downtime",
                                                 "Choose after how much downtime a small rinse will be performed", 0, 3, ProgEl.eShow.combo, false, pIndex);
                // The rinse combo pairs Disabled, 6h, 12h and 24h with the values 0, 6, 12 and 24,
                // so the value is the hour count itself; for example, 12 is shown as "12h".
                myProgEl[pIndex].setComboValues(new string[] { "Disabled", "6h", "12h", "24h"}, new decimal[] { 0, 6, 12, 24}, 4);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            }

            // The bingo mode (0..1), the bingo counter (0..9999) and the option byte (0..255) read
            // directly from the advanced settings.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.BingoMode, "VMCAdv_Bingo_Mode", 0, 0,
                                                TRANSLATE(eMsgProg.BingoMode),
                                                TRANSLATE(eMsgProg.BingoMode_Desc), 0, 1, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.BingoCounter, "VMCAdv_Bingo_Counter", 0, 0,
                                                TRANSLATE(eMsgProg.BingoCounter),
                                                TRANSLATE(eMsgProg.BingoCounter_Desc), 0, 9999, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            // GuiOption_A, FreevendKeyHW (0..1) and DefaultSugarLevel (0..6) are plain numeric
            // entries added on every machine type.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.GuiOption_A, "VMCAdv_GuiOption_A", 0, 0,
                                             TRANSLATE(eMsgProg.GuiOption_A),
                                             TRANSLATE(eMsgProg.GuiOption_A_Desc), 0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.FreevendKeyHW, "VMCAdv_FreevendKeyHW", 0, 0,
                                              TRANSLATE(eMsgProg.FreevendKeyHW),
                                              TRANSLATE(eMsgProg.FreevendKeyHW_Desc), 0, 1, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.DefaultSugarLevel, "VMCAdv_DefaultSugarLevel", 0, 0,
                                              TRANSLATE(eMsgProg.DefaultSugarLevel),
                                              TRANSLATE(eMsgProg.DefaultSugarLevel_Desc), 0, 6, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            // k and m are zeroed because C# requires ref arguments to be definitely assigned.
            // SelectionWarmupEspressoGet then fills them with an interval and a duration. The call
            // runs on every machine type, but the two entries are built only for non-base types.
            k = 0; m = 0;
            getVMCDataFile().SelectionWarmupEspressoGet(ref k, ref m);
            if (getVMCDataFile().VMCGen.getVMCType() != eVMCType.@base)
            {
                myProgEl[pIndex] = new ProgEl(k, "VMCAdv_SelEspressoWarmupInterval", 0, 0,
                                                TRANSLATE(eMsgProg.SelWarmupEspressoInterval),
                                                TRANSLATE(eMsgProg.SelWarmupEspressoInterval_Desc), 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(m, "VMCAdv_SelEspressoWarmupDuration", 0, 0,
                                                TRANSLATE(eMsgProg.SelWarmupEspressoDuration),
                                                TRANSLATE(eMsgProg.SelWarmupEspressoDuration_Desc), 0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            }
            // The same k and m are overwritten by the hot-valve warmup pair. This call therefore
            // has to come after the espresso constructors, which have already copied the espresso
            // values into their entries.
            getVMCDataFile().SelectionWarmupEvHotGet(ref k, ref m);
            myProgEl[pIndex] = new ProgEl(k, "VMCAdv_SelEvHotWarmupInterval", 0, 0,
                                            TRANSLATE(eMsgProg.SelWarmupEvHotInterval),
                                            TRANSLATE(eMsgProg.SelWarmupEvHotInterval_Desc), 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(m, "VMCAdv_SelEvHotWarmupDuration", 0, 0,
                                            TRANSLATE(eMsgProg.SelWarmupEvHotDuration),
                                            TRANSLATE(eMsgProg.SelWarmupEvHotDuration_Desc), 0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            // The hot-valve warmup test entry starts at the fixed value 1, with a range of 1..5,
            // instead of reading stored data.
            myProgEl[pIndex] = new ProgEl(1, "VMCAdv_SelEvHotWarmupTest", 0, 0,
                                            TRANSLATE(eMsgProg.SelWarmupEvHotTest),
                                            TRANSLATE(eMsgProg.SelWarmupEvHotTest_Desc), 1, 5, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);

            //PAYMENT SYSTEM
            TAGINDEX_PAYMENT_SYSTEM = pIndex;
            // In the payment system group, n counts the children already added, so it equals the
            // index of the next child. Trace: PaymentType 0, decimals 1, currency 2, banknote 3,
            // and five price-list combos 4..8, which leaves n at 9 for the parallel title and 10
            // for the MDB title.
            L1++;
            treeViewProg.Nodes[L0].Nodes.Add(TRANSLATE(eMsgProg.PaymentSystemTitle));
            n = 0;
            // The payment type combo pairs the ten translated type names with the values 0..9 in
            // order; its range is 0..9.
            myProgEl[pIndex] = new ProgEl((int)(getVMCDataFile().VMCPay.PaymentType), "VMCPay_PaymentType", 0, 0,
                                          TRANSLATE(eMsgProg.PaymentType),
                                          TRANSLATE(eMsgProg.PaymentType_Desc), 0, 9, ProgEl.eShow.combo, false, pIndex);
            myProgEl[pIndex].setComboValues(new string[] {
                TRANSLATE(eMsgProg.PaymentType_0ParallelSingle),
                TRANSLATE(eMsgProg.PaymentType_1ParallelMultiple),
                TRANSLATE(eMsgProg.PaymentType_2ExecutiveNormal),
                TRANSLATE(eMsgProg.PaymentType_3ExecutivePriceHolding),
                TRANSLATE(eMsgProg.PaymentType_4MDB),
                TRANSLATE(eMsgProg.PaymentType_5ParallelCalvivelSingle),
                TRANSLATE(eMsgProg.PaymentType_6ParallelCalvivelMultiple),
                TRANSLATE(eMsgProg.PaymentType_7CalvivelCardParallel),
                TRANSLATE(eMsgProg.PaymentType_8CalvivelCardParallelCalvivel),
                TRANSLATE(eMsgProg.PaymentType_9MDBLevel2)
                }, new decimal[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, 10);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            n++;
            // The number of decimal digits ranges over 0..3.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.NumCifreDecimali, "VMCPay_NumCifreDecimali", 0, 0,
                                          TRANSLATE(eMsgProg.NumCifreDecimali),
                                          TRANSLATE(eMsgProg.NumCifreDecimali_Desc), 0, 3, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            n++;
            // The currency slot is taken before the constructor runs, so it equals that entry's
            // own pIndex.
            TAGINDEX_PAYMENT_CURRENCY = pIndex;
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.CurrencySymbol, "VMCPay_PaymentCurrency", 0, 0,
                                          TRANSLATE(eMsgProg.PaymentCurrencySymbol),
                                          TRANSLATE(eMsgProg.PaymentCurrencySymbol), 0, 1000, ProgEl.eShow.combo, false, pIndex);
            // The translated default symbol is passed to GetAvailableCurrencies. If that call
            // yields null or an empty list, no combo values are set on the currency entry.
            s = TRANSLATE(eMsgProg.PaymentCurrencySymbol_Default);
            lci = Translator.Instance.GetAvailableCurrencies(s);
            if (lci != null && lci.Count > 0)
            {
                myProgEl[pIndex].setComboValues(lci);
            }
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            n++;
            // Banknote acceptance is a numeric entry with a range of 0..2.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.BanknoteAcceptance, "VMCPay_BanknoteAcceptance", 0, 0,
                                          TRANSLATE(eMsgProg.BanknoteAcceptance),
                                          TRANSLATE(eMsgProg.BanknoteAcceptance_Desc), 0, 2, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            n++;
            // Five price-list combos (cash/exec/token, two cashless, RFID and happy hour) each
            // offer NotUsed as value 0 and "PriceList 1".."PriceList 4" as values 1..4, so the
            // value matches the list number and 0 is the NotUsed item.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.PriceListCashExecToken, "VMCPay_PriceListCashExecToken", 0, 0,
                                          TRANSLATE(eMsgProg.PriceList1_Title),
                                          TRANSLATE(eMsgProg.PriceList1_Title), 0, 4, ProgEl.eShow.combo, false, pIndex);
            myProgEl[pIndex].setComboValues(new string[] { TRANSLATE(eMsgProg.NotUsed),
                                                    TRANSLATE(eMsgProg.PriceList) + " 1",
                                                    TRANSLATE(eMsgProg.PriceList) + " 2",
                                                    TRANSLATE(eMsgProg.PriceList) + " 3",
                                                    TRANSLATE(eMsgProg.PriceList) + " 4" }, new decimal[] { 0, 1, 2, 3, 4 }, 5);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            n++;
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.PriceListCashless1, "VMCPay_PriceListCashless1", 0, 0,
                                          TRANSLATE(eMsgProg.PriceList2_Title),
                                          TRANSLATE(eMsgProg.PriceList2_Title), 0, 4, ProgEl.eShow.combo, false, pIndex);
            myProgEl[pIndex].setComboValues(new string[] { TRANSLATE(eMsgProg.NotUsed),
                                                    TRANSLATE(eMsgProg.PriceList) + " 1",
                                                    TRANSLATE(eMsgProg.PriceList) + " 2",
                                                    TRANSLATE(eMsgProg.PriceList) + " 3",
                                                    TRANSLATE(eMsgProg.PriceList) + " 4" }, new decimal[] { 0, 1, 2, 3, 4 }, 5);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            n++;
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.PriceListCashless2, "VMCPay_PriceListCashless2", 0, 0,
                                          TRANSLATE(eMsgProg.PriceList3_Title),
                                          TRANSLATE(eMsgProg.PriceList3_Title), 0, 4, ProgEl.eShow.combo, false, pIndex);
            myProgEl[pIndex].setComboValues(new string[] { TRANSLATE(eMsgProg.NotUsed),
                                                    TRANSLATE(eMsgProg.PriceList) + " 1",
                                                    TRANSLATE(eMsgProg.PriceList) + " 2",
                                                    TRANSLATE(eMsgProg.PriceList) + " 3",
                                                    TRANSLATE(eMsgProg.PriceList) + " 4" }, new decimal[] { 0, 1, 2, 3, 4 }, 5);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            n++;
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.PriceListRFID, "VMCPay_PriceListRFID", 0, 0,
                                          TRANSLATE(eMsgProg.PriceList4_Title),
                                          TRANSLATE(eMsgProg.PriceList4_Title), 0, 4, ProgEl.eShow.combo, false, pIndex);
            myProgEl[pIndex].setComboValues(new string[] { TRANSLATE(eMsgProg.NotUsed),
                                                    TRANSLATE(eMsgProg.PriceList) + " 1",
                                                    TRANSLATE(eMsgProg.PriceList) + " 2",
                                                    TRANSLATE(eMsgProg.PriceList) + " 3",
                                                    TRANSLATE(eMsgProg.PriceList) + " 4" }, new decimal[] { 0, 1, 2, 3, 4 }, 5);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            n++;
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.PriceListHappyHour, "VMCPay_PriceListHappyHour", 0, 0,
                                          TRANSLATE(eMsgProg.PriceList5_Title),
                                          TRANSLATE(eMsgProg.PriceList5_Title), 0, 4, ProgEl.eShow.combo, false, pIndex);
            myProgEl[pIndex].setComboValues(new string[] { TRANSLATE(eMsgProg.NotUsed),
                                                    TRANSLATE(eMsgProg.PriceList) + " 1",
                                                    TRANSLATE(eMsgProg.PriceList) + " 2",
                                                    TRANSLATE(eMsgProg.PriceList) + " 3",
                                                    TRANSLATE(eMsgProg.PriceList) + " 4" }, new decimal[] { 0, 1, 2, 3, 4 }, 5);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            n++;
            // The parallel title lands at child index n = 9, and the coin loop addresses it as
            // Nodes[n]. Adding a payment entry above it without a matching n++ would attach the
            // coins under the wrong sibling.
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(TRANSLATE(eMsgProg.PaymentParallelTitle));
            // The label letter starts at 'A' and goes up once per coin, so the ten parallel coins
            // are labelled A..J through Globals.textEncoding.
            tmpbyte[0] = (byte)'A';
            // Ten parallel coins use L3 = 0..9 both as the index into ParallelCoin and as the
            // subindex, and all share the key VMCPay_ParallelCoin, with a range up to
            // Globals.MAXUSHORTVALUE.
            for (L3 = 0; L3 < 10; L3++)
            {
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.ParallelCoin[L3], "VMCPay_ParallelCoin", 0, L3, string.Format(TRANSLATE(eMsgProg.PaymentParallelCoin), Globals.textEncoding.GetString(tmpbyte, 0, 1)), string.Format(TRANSLATE(eMsgProg.PaymentParallelCoin_Desc), Globals.textEncoding.GetString(tmpbyte, 0, 1)), 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.numericUpDown, false, pIndex);
                // Nodes[n] is the parallel title added just above, because n has not moved since
                // that title was added.
                treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(myProgEl[pIndex++].pNode);
                tmpbyte[0]++;
            }

            L2++;
            // The MDB title becomes child 10 of the payment group. The n++ that follows moves n
            // onto it, so the MDB options go under Nodes[10].
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(TRANSLATE(eMsgProg.PaymentMDBTitle));
            //PayS_MDBOptions
            n++;
            // The MDB options are children of the MDB title: change disabled (0..1), max credit,
            // max change, vending type (0..3) and token value.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.MDBChangeDisabled, "VMCPay_MDBChangeDisabled", 0, 0,
                                          TRANSLATE(eMsgProg.PaymentMDBChangeDisabled),
                                          TRANSLATE(eMsgProg.PaymentMDBChangeDisabled_Desc), 0, 1, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.MDBMaxCredit, "VMCPay_MaxCredit", 0, 0,
                                          TRANSLATE(eMsgProg.PaymentMDBMaxCredit),
                                          TRANSLATE(eMsgProg.PaymentMDBMaxCredit_Desc), 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.MDBMaxChange, "VMCPay_MaxChange", 0, 0,
                                          TRANSLATE(eMsgProg.PaymentMDBMaxChange),
                                          TRANSLATE(eMsgProg.PaymentMDBMaxChange_Desc), 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.MDBVendingType, "VMCPay_MDBVendingType", 0, 0,
                                          TRANSLATE(eMsgProg.PaymentMDBVendingType),
                                          TRANSLATE(eMsgProg.PaymentMDBVendingType_Desc), 0, 3, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.MDBTokenValue, "VMCPay_MDBTokenValue", 0, 0,
                                          TRANSLATE(eMsgProg.PaymentMDBTokenValue),
                                          TRANSLATE(eMsgProg.PaymentMDBTokenValue_Desc), 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(myProgEl[pIndex++].pNode);
            //MDBCoinEnableTable
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(TRANSLATE(eMsgProg.PaymentMDBCoinEnableTableTitle));
            // The coin enable table title is the sixth child of the MDB node (ChangeDisabled 0,
            // MaxCredit 1, MaxChange 2, VendingType 3, TokenValue 4, title 5), which gives the
            // fixed L3 = 5. Inserting an MDB entry before the title would require changing this
            // number.
            L3 = 5;
            tmpbyte[0] = (byte)'A';
            // Sixteen coins each get a with-key and a no-key entry (range 0..1) that share the
            // subindex L4. The letter buffer restarts at 'A', so the labels run A..P, and the
            // table uses 32 slots in all.
            for (L4 = 0; L4 < 16; L4++)
            {
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.MDBAcceptedWithKey[L4], "VMCPay_MDBAcceptedWithKey", 0, L4, TRANSLATE(eMsgProg.PaymentMDBAcceptedWithKey, Globals.textEncoding.GetString(tmpbyte, 0, 1)), TRANSLATE(eMsgProg.PaymentMDBAcceptedWithKey_Desc), 0, 1, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes[L3].Nodes.Add(myProgEl[pIndex++].pNode);

                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.MDBAcceptedNoKey[L4], "VMCPay_MDBAcceptedNoKey", 0, L4, TRANSLATE(eMsgProg.PaymentMDBAcceptedNoKey, Globals.textEncoding.GetString(tmpbyte, 0, 1)), TRANSLATE(eMsgProg.PaymentMDBAcceptedNoKey_Desc), 0, 1, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes[L3].Nodes.Add(myProgEl[pIndex++].pNode);
                tmpbyte[0]++;
            }
            // The coin eject action starts at the value 1, with a range of 1..6.
            myProgEl[pIndex] = new ProgEl(1, "VMCPay_MDBCoinEject", 0, 0,
                                TRANSLATE(eMsgProg.PaymentMDBCoinEject),
                                TRANSLATE(eMsgProg.PaymentMDBCoinEject_Desc), 1, 6, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(myProgEl[pIndex++].pNode);
            // The tubes status description is computed once by Get_MDB_TubesStatusString during
            // the build, so it reflects the state at that moment; the range is 0..0.
            myProgEl[pIndex] = new ProgEl(0, "VMCPay_MDBTubesStatus", 0, 0,
                                "Tubes status",
                                Get_MDB_TubesStatusString(), 0, 0, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(myProgEl[pIndex++].pNode);
            // Both snack and normal selection offsets are cast to int, with ranges of 0..1000 and
            // 0..100.
            myProgEl[pIndex] = new ProgEl((int)getVMCDataFile().VMCPay.MDBOffsetSelSnack, "VMCPay_MDBOffsetSelSnack", 0, 0,
                                TRANSLATE(eMsgProg.PaymentMDBOffsetSelSnack),
                                TRANSLATE(eMsgProg.PaymentMDBOffsetSelSnack_Desc), 0, 1000, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl((int)getVMCDataFile().VMCPay.MDBOffsetSel, "VMCPay_MDBOffsetSel", 0, 0,
                                TRANSLATE(eMsgProg.PaymentMDBOffsetSel),
                                TRANSLATE(eMsgProg.PaymentMDBOffsetSel_Desc), 0, 100, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(myProgEl[pIndex++].pNode);

            //CashlessDisaveld - 23/11/2016
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.CashlessRechargeDisabled, "VMCPay_CashlessRechargeDisabled", 0, 0,
                                "Cashless Recharge Disable",
                                "0=Cashless recharge enabled, 1=Cashless recharge disabled", 0, 1, ProgEl.eShow.numericUpDown, false, pIndex);
            // The cashless recharge flag uses literal English text, and its description spells out
            // 0 as enabled and 1 as disabled.
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(myProgEl[pIndex++].pNode);

            //RFID Security Level 18/01/2017
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.RFID_SL, "VMCPay_RFID_SL", 0, 0,
                                "RFID Security Level",
                                "", 0, 4, ProgEl.eShow.numericUpDown, false, pIndex);
            // The RFID security level (0..4) and the offset cash sale number (0..255) have empty
            // descriptions.
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.OffsetCashSaleNumber, "VMCPay_OffsetCashSaleNumber", 0, 0,
                                "Offset Cash Sale Number",
                                "", 0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[n].Nodes.Add(myProgEl[pIndex++].pNode);


            //PayS_EvaDtsOptions
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(TRANSLATE(eMsgProg.PaymentEvaDtsTitle));
            // Instead of a hand-kept counter, L2 is set to the last child index of the payment
            // group, which is the EvaDts node just added (index 11 in the trace above: items 0..8,
            // parallel 9, MDB 10).
            L2 = (byte)(treeViewProg.Nodes[L0].Nodes[L1].Nodes.Count - 1);
            // The first three EVA-DTS parameters use the literal labels ID101, ID104 and ID106,
            // with ranges up to int.MaxValue. Each parameter has its own key with the array index
            // embedded in it, and each uses subindex 0.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.EVADTS_Param[0], "VMCPay_EVADTS_Param_0", 0, 0,
                                "ID101",
                                "ID101", 0, int.MaxValue, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.EVADTS_Param[1], "VMCPay_EVADTS_Param_1", 0, 0,
                                "ID104",
                                "ID104", 0, int.MaxValue, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.EVADTS_Param[2], "VMCPay_EVADTS_Param_2", 0, 0,
                                "ID106",
                                "ID106", 0, int.MaxValue, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPay.EVADTS_Param[3], "VMCPay_EVADTS_Param_3", 0, 0,
                                TRANSLATE(eMsgProg.PaymentEvaDtsAddress),
                                TRANSLATE(eMsgProg.PaymentEvaDtsAddress_Desc), 0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
            // The fifth parameter, the port, is cast to int and limited to 0..6; the address
            // before it ranges over 0..255.
            myProgEl[pIndex] = new ProgEl((int)getVMCDataFile().VMCPay.EVADTS_Param[4], "VMCPay_EVADTS_Param_4", 0, 0,
                                TRANSLATE(eMsgProg.PaymentEvaDtsPort),
                                TRANSLATE(eMsgProg.PaymentEvaDtsPort_Desc), 0, 6, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);

            //SELEZIONI
            L1++;
            treeViewProg.Nodes[L0].Nodes.Add(TRANSLATE(eMsgProg.SelTitle));
            // This marks the slot where the first selection's entries begin. Together with
            // TAGINDEX_FINE_SELEZIONI, set after the loop, it brackets every selection slot as the
            // half-open range [start, end).
            TAGINDEX_INIZIO_SELEZIONI = pIndex;
            // The loop builds one subtree per selection. The selections group starts empty, so the
            // header added for selection L2 becomes its child L2, which is why Nodes[L2] addresses
            // it.
            for (L2 = 0; L2 < getVMCDataFile().VMCGen.NumSelections; L2++)
            {
                // This is the start slot for each selection, so the type combo of selection L2
                // sits at TAGINDEX_INIZIO_SINGOLA_SELEZIONE[L2].
                TAGINDEX_INIZIO_SINGOLA_SELEZIONE[L2] = pIndex;

                s = TRANSLATE(eMsgProg.SelNameTitle, L2 + 1, TRANSLATE_SELECTION(L2));
                tn = new TreeNode(s);
                // The header is a plain orange TreeNode and not a ProgEl, so it takes no slot. Its
                // Tag is TAGINDEX_NODE_SELNAME + L2 + 1, which is also stored in
                // TAGINDEX_INIZIO_SELEZIONE[L2]; for L2 = 0 the tag is TAGINDEX_NODE_SELNAME + 1.
                tagindex = TAGINDEX_NODE_SELNAME + L2 + 1;
                TAGINDEX_INIZIO_SELEZIONE[L2] = tagindex;
                tn.Tag = tagindex;
                tn.ForeColor = System.Drawing.Color.Orange;
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(tn);
                ms = getVMCDataFile().VMCSelections[L2];
                // L3 tracks the index of this selection node's latest child. It is incremented
                // just before each add, so the title loops below can address their own title as
                // Nodes[L3].
                L3 = 0;
                // The index argument is the 1-based selection number (L2 + 1), used the same way
                // by every entry of this selection. The type combo pairs eight labels with the
                // values 0..7.
                myProgEl[pIndex] = new ProgEl(((byte)ms.getSelectionType()), "VMCSelections_SelType", (byte)(L2 + 1), 0,
                                              TRANSLATE(eMsgProg.SelType),
                                              TRANSLATE(eMsgProg.SelType_Desc), 0, 5, ProgEl.eShow.combo, false, pIndex);
                myProgEl[pIndex].setComboValues(new string[] { TRANSLATE(eMsgProg.SelType_0Active),
                                                    TRANSLATE(eMsgProg.SelType_1NotActive),
                                                    "---",
                                                    "---",
                                                    "---",
                                                    "Menù",
                                                    "Snack side Sel",
                                                    "Washing"
                                              }, new decimal[] { 0, 1, 2, 3, 4, 5, 6, 7 }, 8);

                treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                // A presel selection gets only its type and a price title with four prices. Every
                // other type gets the full set of flags, prices, cup discounts and ignitions.
                if (ms.getSelectionType() == eVMCSelectionType.presel)
                {
                    L3++;
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(TRANSLATE(eMsgProg.SelPriceTitle));
                    for (L4 = 0; L4 < 4; L4++)
                    {
                        myProgEl[pIndex] = new ProgEl((int)(ms.Prices[L4]), "VMCSelections_Prices", (byte)(L2 + 1), L4,
                                                      TRANSLATE(eMsgProg.SelPrice, L4 + 1),
                                                      TRANSLATE(eMsgProg.SelPrice_Desc, L4 + 1, L2 + 1), 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.numericUpDown, false, pIndex);
                        treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes[L3].Nodes.Add(myProgEl[pIndex++].pNode);
                    }
                }
                else
                {
                    // From here on, each L3++ runs just before its add, so L3 equals the child
                    // index: cup size 1, spade 2, spade-after 3, cup cover 4, arm delay 5,
                    // coffee-after 6. The optional variflex and varigrind entries then push the
                    // remaining children further along.
                    L3++;
                    myProgEl[pIndex] = new ProgEl(ms.FlagCupSize, "VMCSelections_FlagCupSize", (byte)(L2 + 1), 0,
                                                  TRANSLATE(eMsgProg.SelFlagCupSize),
                                                  TRANSLATE(eMsgProg.SelFlagCupSize), 0, 4, ProgEl.eShow.combo, false, pIndex);
                    myProgEl[pIndex].setComboValues(new string[] { TRANSLATE(eMsgProg.SelFlagCupSize_0Cup1),
                                                    TRANSLATE(eMsgProg.SelFlagCupSize_1Cup2),
                                                    TRANSLATE(eMsgProg.SelFlagCupSize_2NoCup),
                                                    TRANSLATE(eMsgProg.SelFlagCupSize_3Cup1OrCup2),
                                                    TRANSLATE(eMsgProg.SelFlagCupSize_4Cup2OrCup1) }, new decimal[] { 0, 1, 2, 3, 4 }, 5);
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                    L3++;
                    myProgEl[pIndex] = new ProgEl(ms.FlagSpade, "VMCSelections_FlagSpade", (byte)(L2 + 1), 0,
                                                  TRANSLATE(eMsgProg.SelFlagSpade),
                                                  TRANSLATE(eMsgProg.SelFlagSpade_Desc), 0, 1, ProgEl.eShow.numericUpDown, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                    L3++;
                    myProgEl[pIndex] = new ProgEl(ms.FlagSpadeAfter, "VMCSelections_FlagSpadeAfter", (byte)(L2 + 1), 0,
                                                  TRANSLATE(eMsgProg.SelFlagSpadeAfter),
                                                  TRANSLATE(eMsgProg.SelFlagSpadeAfter_Desc), 0, 1, ProgEl.eShow.numericUpDown, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                    L3++;
                    myProgEl[pIndex] = new ProgEl(ms.FlagReleaseCupCover, "VMCSelections_FlagReleaseCupCover", (byte)(L2 + 1), 0,
                                                  TRANSLATE(eMsgProg.FlagReleaseCupCover),
                                                  TRANSLATE(eMsgProg.FlagReleaseCupCover_Desc), 0, 1, ProgEl.eShow.numericUpDown, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                    L3++;
                    myProgEl[pIndex] = new ProgEl(ms.ArmDelay, "VMCSelections_ArmDelay", (byte)(L2 + 1), 0,
                                                  TRANSLATE(eMsgProg.ArmDelay),
                                                  TRANSLATE(eMsgProg.ArmDelay_Desc), 0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                    L3++;
                    myProgEl[pIndex] = new ProgEl(ms.FlagCoffeeAfter, "VMCSelections_FlagCoffeeAfter", (byte)(L2 + 1), 0,
                                                  "Espresso before/after",
                                                  "Espresso preparation VS soluble products: 0=espresso before; 1=after; 2=together", 0, 2, ProgEl.eShow.numericUpDown, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                    // Preinfusion (0..255) and additional espresso (0..2) appear only when a
                    // variflex group exists.
                    if (getVMCDataFile().isThereVariflex)
                    {
                        L3++;
                        myProgEl[pIndex] = new ProgEl(ms.PreinfusionTime, "VMCSelections_PreinfusionTime", (byte)(L2 + 1), 0,
                                                      TRANSLATE(eMsgProg.PreinfusionTime),
                                                      TRANSLATE(eMsgProg.PreinfusionTime_Desc), 0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
                        treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                        L3++;
                        myProgEl[pIndex] = new ProgEl(ms.AddEspresso, "VMCSelections_AddEspresso", (byte)(L2 + 1), 0,
                                                      "Additional Espresso",
                                                      "Additional Espresso", 0, 2, ProgEl.eShow.numericUpDown, false, pIndex);
                        treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                        // The Varitherm temperature is nested inside the variflex branch, so it
                        // requires both variflex and a passing model-code check.
                        if (getVMCDataFile().isVMCModelCode_LuceZeroIH())
                        {
                            L3++;
                            myProgEl[pIndex] = new ProgEl(ms.Varitherm_Temperature, "VMCSelections_Varitherm_Temperature", (byte)(L2 + 1), 0,
                                                          "Varitherm espresso temperature",
                                                          "Temperature of the espresso water in this selection [°C]", 0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
                            treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                        }
                    }
                    // The varigrind delta appears when the model check passes and the two grinder
                    // reference settings do not sum to zero; it is signed, with a range of
                    // -128..127. VarigrindPresent is set as soon as any selection adds this entry
                    // and is not cleared anywhere in this method.
                    if (getVMCDataFile().isVMCModelCode_LuceZeroIH() && 
                        getVMCDataFile().VMCAdv.Varigrind_SelReference_Grinder_A + getVMCDataFile().VMCAdv.Varigrind_SelReference_Grinder_B != 0)
                    {
                        VarigrindPresent = true;
                        L3++;
                        myProgEl[pIndex] = new ProgEl(ms.Varigrind_DeltaGrinder, "VMCSelections_Varigrind_DeltaGrinder", (byte)(L2 + 1), 0,
                                                      "Grinder Adjustment (varigrind)",
                                                      "Grinder rotation adjustment [°] - could be negative", -128, 127, ProgEl.eShow.numericUpDown, false, pIndex);
                        treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                    }
                    L3++;
                    myProgEl[pIndex] = new ProgEl(ms.NumRepJugRFID, "VMCSelections_NumRepJugRFID", (byte)(L2 + 1), 0,
                                                  TRANSLATE(eMsgProg.Rfid_Jug_Repeat_Nr),
                                                  TRANSLATE(eMsgProg.Rfid_Jug_Repeat_Nr_Desc), 0, 6, ProgEl.eShow.numericUpDown, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);

                    //PREZZI
                    L3++;
                    // The price title is added after L3++, so the four prices below go under it,
                    // with subindex L4 = 0..3 and label number L4 + 1.
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(TRANSLATE(eMsgProg.SelPriceTitle));
                    for (L4 = 0; L4 < 4; L4++)
                    {
                        myProgEl[pIndex] = new ProgEl((int)(ms.Prices[L4]), "VMCSelections_Prices", (byte)(L2 + 1), L4,
                                                      TRANSLATE(eMsgProg.SelPrice, L4 + 1),
                                                      TRANSLATE(eMsgProg.SelPrice_Desc, L4 + 1, L2 + 1), 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.numericUpDown, false, pIndex);
                        treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes[L3].Nodes.Add(myProgEl[pIndex++].pNode);
                    }

                    //SCONTI BICCHIERI
                    L3++;
                    // Cup discounts follow the same layout as prices, with a range of 0..5 and the
                    // key VMCSelections_CupDiscounts.
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(TRANSLATE(eMsgProg.SelCupDiscountTitle));
                    for (L4 = 0; L4 < 4; L4++)
                    {
                        myProgEl[pIndex] = new ProgEl((int)(ms.Discounts[L4]), "VMCSelections_CupDiscounts", (byte)(L2 + 1), L4,
                                                      TRANSLATE(eMsgProg.SelCupDiscount, L4 + 1),
                                                      TRANSLATE(eMsgProg.SelCupDiscount_Desc, L4 + 1, L2 + 1), 0, 5, ProgEl.eShow.numericUpDown, false, pIndex);
                        treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes[L3].Nodes.Add(myProgEl[pIndex++].pNode);
                    }

                    //DEVICE AVVIO
                    tmpIndex = ms.NumAccensioni;
                    // tmpIndex holds the ignition count for the three count entries. With
                    // NumAccensioni = 3, the count entry shows 3 (range 0..13), the add entry
                    // defaults to 4 with a range of 1..4, and the remove entry defaults to 3 with
                    // a range of 1..3.
                    L3++;
                    myProgEl[pIndex] = new ProgEl(tmpIndex, "VMCSelections_NumAccensioni", (byte)(L2 + 1), 0,
                                                  TRANSLATE(eMsgProg.SelNumAcc),
                                                  TRANSLATE(eMsgProg.SelNumAcc_Desc), 0, 13, ProgEl.eShow.numericUpDown, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                    L3++;
                    // The add entry's upper bound is one past the current count, so any position
                    // from 1 up to just after the last ignition can be chosen.
                    myProgEl[pIndex] = new ProgEl(tmpIndex + 1, "VMCSelections_AddAccensione", (byte)(L2 + 1), 0,
                                                  INDENTAZIONE_2 + TRANSLATE(eMsgProg.SelIgnAdd),
                                                  TRANSLATE(eMsgProg.SelIgnAdd_Desc), 1, tmpIndex + 1, ProgEl.eShow.numericUpDown, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                    L3++;
                    // The remove entry's upper bound is the count itself, so only existing
                    // ignition numbers fall inside its range.
                    myProgEl[pIndex] = new ProgEl(ms.NumAccensioni, "VMCSelections_RemoveAccensione", (byte)(L2 + 1), 0,
                                                  INDENTAZIONE_2 + TRANSLATE(eMsgProg.SelIgnRemove),
                                                  TRANSLATE(eMsgProg.SelIgnRemove_Desc), 1, tmpIndex, ProgEl.eShow.numericUpDown, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                    L3++;
                    // The ignition title becomes the last child of the selection node, at index
                    // L3, and every ignition entry built by the loop is placed under it.
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(TRANSLATE(eMsgProg.SelIgnTitle));
                    // Each ignition adds five entries (device, duration, delay, param 1 and param
                    // 2), so a selection with three ignitions uses 15 slots here.
                    for (accidx = 0; accidx < ms.NumAccensioni; accidx++)
                    {
                        // tmpIndex2 is simply L2, and m becomes the 1-based selection number; m
                        // last held a warmup duration and is reassigned here.
                        tmpIndex2 = L2;
                        m = (byte)(tmpIndex2 + 1);

                        deviceID = getVMCDataFile().VMCSelections[tmpIndex2].DeviceID[accidx];
                        // strlabel holds the device label only until the param-1 lookup below
                        // overwrites it, so the device entry has to be built before that lookup.
                        strlabel = device_getDeviceNodeLabelName(deviceID, accidx);

                        myProgEl[pIndex] = new ProgEl(deviceID, "VMCSelections_DeviceID", m, accidx,
                                                      strlabel, TRANSLATE(eMsgProg.SelIgnDeviceID_Desc, accidx + 1), 0, 20, ProgEl.eShow.combo, false, pIndex);
                        // The device combo takes the data file's device names, IDs and count, so
                        // its values are device IDs rather than list positions.
                        myProgEl[pIndex].setComboValues(getVMCDataFile().getDeviceStingList(), getVMCDataFile().getDeviceIDList(), getVMCDataFile().getNumDevices());
                        treeViewProg.Nodes[L0].Nodes[L1].Nodes[tmpIndex2].Nodes[L3].Nodes.Add(myProgEl[pIndex++].pNode);

                        myProgEl[pIndex] = new ProgEl(0, "VMCSelections_DurationTime", m, accidx,
                                                      INDENTAZIONE_2 + TRANSLATE(eMsgProg.SelIgnDurationTime), "", 0, 4095, ProgEl.eShow.numericUpDown, false, pIndex);
                        // The delay reads DelayTime at the same accidx position as the device ID,
                        // with a range of 0..4095.
                        treeViewProg.Nodes[L0].Nodes[L1].Nodes[tmpIndex2].Nodes[L3].Nodes.Add(myProgEl[pIndex++].pNode);

                        myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCSelections[tmpIndex2].DelayTime[accidx], "VMCSelections_DelayTime", m, accidx,
                                                      INDENTAZIONE_2 + TRANSLATE(eMsgProg.SelIgnDelayTime),
                                                      TRANSLATE(eMsgProg.SelIgnDelayTime_Desc), 0, 4095, ProgEl.eShow.numericUpDown, false, pIndex);
                        treeViewProg.Nodes[L0].Nodes[L1].Nodes[tmpIndex2].Nodes[L3].Nodes.Add(myProgEl[pIndex++].pNode);
                        strdesc = string.Empty;
                        action = ProgEl.eShow.none;
                        minVal = 0;
                        maxVal = 255;
                        // The param-1 range depends on the device type: 0..3 for a soluble device
                        // and 0..255 otherwise. The display kind starts as none and keeps that
                        // value unless the lookup sets another.
                        if (getVMCDataFile().getDeviceType(deviceID) == eVMCDeviceType.solubile)
                        {
                            maxVal = 3;
                        }
                        // The lookup fills the label, description and display kind for param 1
                        // from the device ID through its ref arguments.
                        device_getParam1LabelDescriptionAndAction(deviceID, ref strlabel, ref strdesc, ref action);
                        myProgEl[pIndex] = new ProgEl(0, "VMCSelections_SelParam1", m, accidx,
                                                      INDENTAZIONE_2 + strlabel,
                                                      strdesc, minVal, maxVal, action, false, pIndex);
                        treeViewProg.Nodes[L0].Nodes[L1].Nodes[tmpIndex2].Nodes[L3].Nodes.Add(myProgEl[pIndex++].pNode);
                        // Param 2 passes the same three variables to its own lookup, so it reuses
                        // the param-1 text and kind unless that lookup overwrites them. Its range
                        // is always 0..255, and its value comes from ignitionParam2.
                        device_getParam2LabelDescriptionAndAction(deviceID, ref strlabel, ref strdesc, ref action);
                        myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCSelections[tmpIndex2].ignitionParam2[accidx], "VMCSelections_SelParam2", m, accidx,
                                                      INDENTAZIONE_2 + strlabel,
                                                      strdesc, 0, 255, action, false, pIndex);
                        treeViewProg.Nodes[L0].Nodes[L1].Nodes[tmpIndex2].Nodes[L3].Nodes.Add(myProgEl[pIndex++].pNode);
                    }
                }
            }
            // This is the first slot after the last selection entry.
            TAGINDEX_FINE_SELEZIONI = pIndex;
            //PREMI LIBERI
            L0++;
            // The free-vend group is root 2. Its entries are added directly under it, with no
            // subgroup.
            treeViewProg.Nodes.Add(TRANSLATE(eMsgProg.FreeVendTitle));
            for (L1 = 0; L1 < getVMCDataFile().VMCGen.NumSelections; L1++)
            {
                // Each selection gets two actions with index L1 + 1 and subindex L1; the second
                // action's label and description append FreeVendSelWithoutAcc after " * ".
                myProgEl[pIndex] = new ProgEl(0, "FreeVend", (byte)(L1 + 1), L1, TRANSLATE(eMsgProg.FreeVendSel, L1 + 1, TRANSLATE_SELECTION(L1)), TRANSLATE(eMsgProg.FreeVendSel_Desc, L1 + 1, TRANSLATE_SELECTION(L1)), 0, 0, ProgEl.eShow.action, false, pIndex);
                treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(0, "FreeVend_AccLess", (byte)(L1 + 1), L1, TRANSLATE(eMsgProg.FreeVendSel, L1 + 1, TRANSLATE_SELECTION(L1)) + " * " + TRANSLATE(eMsgProg.FreeVendSelWithoutAcc), TRANSLATE(eMsgProg.FreeVendSel, L1 + 1, TRANSLATE_SELECTION(L1)) + " * " + TRANSLATE(eMsgProg.FreeVendSelWithoutAcc), 0, 0, ProgEl.eShow.action, false, pIndex);
                treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);

            }
            //FREEVEND 0 PRICE NRHOURS:
            s1 = ". - " + TRANSLATE(eMsgProg.FreevendHoursActive);
            // s1 and s2 prefix the translated texts with ". - " so that they read as a suffix to
            // the start-event description.
            s2 = ". - " + TRANSLATE(eMsgProg.FreevendHoursNotActive);
            s = "";
            if (getVMCStatus().FreeVendStartEvent_isPresent)
            {
                // When a start event is present, string.Format fills the placeholders in the
                // translated text with the current time and the current time plus
                // FreeVendStartEvent_Nhours hours; for example, Nhours = 8 gives a second argument
                // eight hours ahead of now.
                s = string.Format(s1, DateTime.Now, DateTime.Now.AddHours(getVMCStatus().FreeVendStartEvent_Nhours));
            }
            else
                s = s2;
            // L1 still holds the loop's exit value, NumSelections, so this action gets index
            // NumSelections + 1 (65 with 64 selections) and subindex NumSelections. It starts at
            // 1, with a range up to UInt16.MaxValue.
            myProgEl[pIndex] = new ProgEl(1, "FreeVendStartEvent", (byte)(L1 + 1), L1, TRANSLATE(eMsgProg.FreeVendStartEvent), TRANSLATE(eMsgProg.FreeVendStartEvent_Desc) + s, 0, UInt16.MaxValue, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);

            //TEST COMPONENTI
            L0++;
            // The device test root is index 3, and its Devices child sits at L1 = 0.
            treeViewProg.Nodes.Add(TRANSLATE(eMsgProg.DeviceTestTitle));
            L1 = 0;
            //Devices
            treeViewProg.Nodes[L0].Nodes.Add(TRANSLATE(eMsgProg.DeviceTestDevicesTitle));
            // Each configured device gets a test action whose subindex is its position L2 in the
            // device list, with a starting value of 20 and a range of 0..4095.
            L2 = 0;
            while (L2 < getVMCDataFile().getNumDevices())
            {
                deviceID = getVMCDataFile().getDeviceIDByIndex(L2);
                strlabel = getVMCDataFile().getDeviceStringByIndex(L2);
                // The label appends the device ID; for example, a device with ID 7 shows as its
                // name followed by "[ID: 7]", and this same string is formatted into the
                // description.
                s = strlabel + "[ID: " + deviceID + "]";
                myProgEl[pIndex] = new ProgEl(20, "DeviceTest", 0, L2,
                                              s, TRANSLATE(eMsgProg.DeviceTest_Desc, s), 0, 4095, ProgEl.eShow.action, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                L2++;
            }
            //Palette
            L2 = getVMCDataFile().getNumDevices();
            // The palette, pipe movement and cup cover tests continue the subindex after the
            // devices: with 10 devices they get 10, 11 and 12. A subindex at or above
            // getNumDevices() therefore identifies these three entries.
            myProgEl[pIndex] = new ProgEl(20, "DeviceTest", 0, L2,
                                          TRANSLATE(eMsgProg.DeviceTestPalette), TRANSLATE(eMsgProg.DeviceTestPalette_Desc), 0, 4095, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            L2++;
            //Pipe Movement
            myProgEl[pIndex] = new ProgEl(20, "DeviceTest", 0, L2,
                                          TRANSLATE(eMsgProg.PipeMovementTest), TRANSLATE(eMsgProg.PipeMovementTest_Desc), 0, 4095, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            L2++;
            //CupCover
            myProgEl[pIndex] = new ProgEl(20, "DeviceTest", 0, L2,
                                          TRANSLATE(eMsgProg.DeviceTestCupCover), string.Format(TRANSLATE(eMsgProg.DeviceTest_Desc), TRANSLATE(eMsgProg.DeviceTestCupCover)), 0, 4095, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            // The param-1 slot for the tests is recorded here.
            TAGINDEX_DEVICE_TEST_PARAM1 = pIndex;
            myProgEl[pIndex] = new ProgEl(0, "DeviceTest_P1", 0, 0,
                                          string.Format(TRANSLATE(eMsgProg.SelIgnParam1), TRANSLATE(eMsgProg.DeviceTestTitle)),
                                          TRANSLATE(eMsgProg.SelIgnParam1_Desc, TRANSLATE(eMsgProg.DeviceTestTitle)), 0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
            // This entry is a sibling of the Devices node, added straight under the test root, not
            // among the device actions.
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);

            //2) WASHING / LAVAGGI
            L0++;
            treeViewProg.Nodes.Add(TRANSLATE(eMsgProg.WashingTitle));
            L1 = 0;
            // One washing action per bag-in-box. The index L1 + 1 is the 1-based box number, with
            // the box name as description; the subindex counts after the mixers, as the washing
            // action reads it (bag-in-box i is CNTR device 0x5B + i).
            for (i = 0; i < getVMCDataFile().VMCGen.NumBagBoxes; i++)
            {
                // L1 runs in step with i, so it serves as both the box number and the offset past
                // the mixers; with 4 mixers and 2 boxes, the subindexes are 4 and 5.
                myProgEl[pIndex] = new ProgEl(0, "Washing", (byte)(L1 + 1), (byte)(getVMCDataFile().VMCGen.NumMixers + L1), TRANSLATE(eMsgProg.DeviceNameBagInBoxShort) + (i + 1).ToString(), getVMCDataFile().VMCGen.BagBoxesName[i], 0, 0, ProgEl.eShow.action, false, pIndex);
                treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
                L1++;
            }
            // The descaling action starts at the fixed value 1 and has a range of 0..0.
            myProgEl[pIndex] = new ProgEl(1, "VMCAdv_Descaling", 0, 0, TRANSLATE(eMsgProg.Descaling), TRANSLATE(eMsgProg.Descaling_desc), 0, 0, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);

            tmpNum = 0; tmpNum2 = 0; tmpNum3 = 0; tmpNum4 = 0;
            // countTotNumLavaggiFromFile fills four counters from the audit files. Only the third
            // counter is shown, as the entry value and in the description, which reads "Num "
            // followed by the GroupWashing text and the count.
            Globals.getVMCDataAudit().countTotNumLavaggiFromFile(ref tmpNum, ref tmpNum2, ref tmpNum3, ref tmpNum4);
            newVersionString = "Num " + TRANSLATE(eMsgProg.GroupWashing) + ": " + tmpNum3;
            // This counter entry uses display kind none, so it is shown with its value and
            // description but not as an editor or action.
            myProgEl[pIndex] = new ProgEl(tmpNum3, "NumLavaggiSanitari", 0, 0, TRANSLATE(eMsgProg.GroupWashing), newVersionString, 0, 0, ProgEl.eShow.none, true, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);

            //4) DATE TIME
            L0++;
            treeViewProg.Nodes.Add(TRANSLATE(eMsgProg.DateTimeTitle));
            // The slot of the first date/time entry (the year) is recorded.
            TAGINDEX_DATA_ORA = pIndex;
            // The date and time entries are seeded from the local clock at build time. The year is
            // stored minus 2000 so that it fits the 1..99 range, and the seconds start at 0
            // instead of the clock's current second.
            myProgEl[pIndex] = new ProgEl(DateTime.Now.Year - 2000, "DateTime_Year", 0, 0,
                                          TRANSLATE(eMsgProg.DateTimeYear),
                                          TRANSLATE(eMsgProg.DateTimeYear_Desc), 1, 99, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(DateTime.Now.Month, "DateTime_Month", 0, 0,
                                          TRANSLATE(eMsgProg.DateTimeMonth),
                                          TRANSLATE(eMsgProg.DateTimeMonth_Desc), 1, 12, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(DateTime.Now.Day, "DateTime_Day", 0, 0,
                                          TRANSLATE(eMsgProg.DateTimeDay),
                                          TRANSLATE(eMsgProg.DateTimeDay_Desc), 1, 31, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(DateTime.Now.Hour, "DateTime_Hour", 0, 0,
                                          TRANSLATE(eMsgProg.DateTimeHour),
                                          TRANSLATE(eMsgProg.DateTimeHour_Desc), 0, 23, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(DateTime.Now.Minute, "DateTime_Minute", 0, 0,
                                          TRANSLATE(eMsgProg.DateTimeMinute),
                                          TRANSLATE(eMsgProg.DateTimeMinute_Desc), 0, 59, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(0, "DateTime_Second", 0, 0,
                                          TRANSLATE(eMsgProg.DateTimeSecond),
                                          TRANSLATE(eMsgProg.DateTimeSecond_Desc), 0, 59, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            // The daylight saving slot is recorded; its value is cast to int, with a range of
            // 0..1.
            TAGINDEX_DAYLIGHT_SAVING_ON = pIndex;
            myProgEl[pIndex] = new ProgEl((int)getVMCDataFile().VMCAdv.DaylightSavingON, "DateTime_DaylightSavingON", 0, 0,
                                          TRANSLATE(eMsgProg.DaylightSavingON),
                                          TRANSLATE(eMsgProg.DaylightSavingON_Desc), 0, 1, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(0, "DateTime_Save", 0, 0,
                                          TRANSLATE(eMsgProg.DateTimeSave),
                                          TRANSLATE(eMsgProg.DateTimeSave_Desc), 0, 0, ProgEl.eShow.action, false, pIndex);
            // The save action comes after the six clock fields and the daylight flag, with a range
            // of 0..0.
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);

            //5) Decounters

            L0++;
            treeViewProg.Nodes.Add(TRANSLATE(eMsgProg.DecounterTitle));
            // The decounter marker is taken before the loop, so it points at the first limit
            // entry.
            TAGINDEX_DECOUNTER = pIndex;

            L1 = 0;
            while (L1 < 20)
            {
                // Twenty decounters each get three entries: the limit from VMCAdv.Decounter, the
                // current value from the audit decounters, and a reset action. The per-decounter
                // text is chosen by adding L1 to DecounterLimitText01, which relies on the twenty
                // texts being consecutive enum values, and the format placeholder receives L1 + 1.
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.Decounter[L1], "DecounterLimit", 0, L1,
                    string.Format(TRANSLATE(eMsgProg.DecounterLimit) + TRANSLATE((eMsgProg)((int)eMsgProg.DecounterLimitText01 + L1)),
                        L1 + 1),
                    string.Format(TRANSLATE(eMsgProg.DecounterLimit_Desc) + TRANSLATE((eMsgProg)((int)eMsgProg.DecounterLimitText01 + L1)),
                        L1 + 1),
                    0, 2000000000, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
                // The current value is cast to int and flagged true, unlike the limit; both share
                // the range 0..2000000000.
                myProgEl[pIndex] = new ProgEl((int)getVMCDataAudit().DACounter.decounters[L1], "DecounterValue", 0, L1,
                    INDENTAZIONE_2 + TRANSLATE(eMsgProg.DecounterValue, L1 + 1),
                    string.Format(TRANSLATE(eMsgProg.DecounterValue_Desc) + TRANSLATE((eMsgProg)((int)eMsgProg.DecounterLimitText01 + L1)),
                        L1 + 1),
                    0, 2000000000, ProgEl.eShow.numericUpDown, true, pIndex);
                treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(0, "DecounterReset", 0, L1,
                    INDENTAZIONE_2 + TRANSLATE(eMsgProg.DecounterReset, L1 + 1),
                    string.Format(TRANSLATE(eMsgProg.DecounterReset_Desc) + TRANSLATE((eMsgProg)((int)eMsgProg.DecounterLimitText01 + L1)),
                        L1 + 1),
                    0, 0, ProgEl.eShow.action, false, pIndex);
                treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
                if (L1 == 0)
                {
                    // After the first decounter, pIndex - TAGINDEX_DECOUNTER is 3, the slot stride
                    // per decounter. Every iteration adds three entries, so decounter k's limit
                    // entry is at TAGINDEX_DECOUNTER + 3k; for example, k = 4 gives +12.
                    NumDecounterItemTree = (byte)(pIndex - TAGINDEX_DECOUNTER);
                }
                L1++;
            }

            //6) Data Audit
            nd1 = treeViewProg.Nodes.Add(TRANSLATE(eMsgProg.DA_Title));
            // Unlike the other groups, the data audit root is added before L0++, so L0 goes from 6
            // to 7 to match it, and the node is kept in nodeDataAudit. The second L0++ prepares
            // index 8 for the timetables.
            L0++;
            nodeDataAudit = nd1;
            myProgEl[pIndex] = new ProgEl(0, "DA_PartialReset", 0, 0, TRANSLATE(eMsgProg.DA_ResetPartial), TRANSLATE(eMsgProg.DA_ResetPartial_Desc), 0, 0, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            L0++;

            //7) Tempificazioni
            treeViewProg.Nodes.Add(TRANSLATE(eMsgProg.TimetablesTitle));
            // The timetables marker points at the first energy-saving entry.
            TAGINDEX_TIME_TABLES = pIndex;
            L1 = 0;
            //EnergySaving
            treeViewProg.Nodes[L0].Nodes.Add(TRANSLATE(eMsgProg.EnergySavingTitle));
            // Seven days get four entries each, with index L2 = day 0..6 and day names taken from
            // EnergySavingMonday + L2, which again relies on consecutive enum values; the hours
            // range over 0..23 and the minutes over 0..59.
            for (L2 = 0; L2 < 7; L2++)
            {
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.VMC_OnHour[L2], "VMCPwr.VMC_OnHour", L2, 0,
                                              TRANSLATE(eMsgProg.EnergySavingOnHour) + TRANSLATE((eMsgProg)((int)eMsgProg.EnergySavingMonday + L2)),
                                              TRANSLATE(eMsgProg.EnergySavingOnHour) + TRANSLATE((eMsgProg)((int)eMsgProg.EnergySavingMonday + L2)), 0, 23, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.VMC_OnMinute[L2], "VMCPwr.VMC_OnMinute", L2, 0,
                                              TRANSLATE(eMsgProg.EnergySavingOnMinute) + TRANSLATE((eMsgProg)((int)eMsgProg.EnergySavingMonday + L2)),
                                              TRANSLATE(eMsgProg.EnergySavingOnMinute) + TRANSLATE((eMsgProg)((int)eMsgProg.EnergySavingMonday + L2)), 0, 59, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.VMC_OffHour[L2], "VMCPwr.VMC_OffHour", L2, 0,
                                              TRANSLATE(eMsgProg.EnergySavingOffHour) + TRANSLATE((eMsgProg)((int)eMsgProg.EnergySavingMonday + L2)),
                                              TRANSLATE(eMsgProg.EnergySavingOffHour) + TRANSLATE((eMsgProg)((int)eMsgProg.EnergySavingMonday + L2)), 0, 23, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.VMC_OffMinute[L2], "VMCPwr.VMC_OffMinute", L2, 0,
                                              TRANSLATE(eMsgProg.EnergySavingOffMinute) + TRANSLATE((eMsgProg)((int)eMsgProg.EnergySavingMonday + L2)),
                                              TRANSLATE(eMsgProg.EnergySavingOffMinute) + TRANSLATE((eMsgProg)((int)eMsgProg.EnergySavingMonday + L2)), 0, 59, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            }
            // The two standby temperatures follow the 28 day entries inside the same energy-saving
            // node, each with a range of 0..100.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.VMC_TempE_Standby, "VMCPwr.VMC_TempE_Standby", 0, 0,
                                          TRANSLATE(eMsgProg.EnergySavingTempE_Standby),
                                          TRANSLATE(eMsgProg.EnergySavingTempE_Standby_Desc), 0, 100, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.VMC_TempH_Standby, "VMCPwr.VMC_TempH_Standby", 0, 0,
                                          TRANSLATE(eMsgProg.EnergySavingTempH_Standby),
                                          TRANSLATE(eMsgProg.EnergySavingTempH_Standby_Desc), 0, 100, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            //HappyHour
            L1++;
            // The happy hour node holds three bands, L2 = 0..2, each with on and off hour and
            // minute, and the label suffix is L2 + 1.
            treeViewProg.Nodes[L0].Nodes.Add(TRANSLATE(eMsgProg.HappyHourTitle));
            for (L2 = 0; L2 < 3; L2++)
            {
                // Label and description are the same string for each happy hour field.
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.Happy_OnHour[L2], "VMCPwr.Happy_OnHour", L2, 0,
                                              TRANSLATE(eMsgProg.HappyHourOnHour) + (L2 + 1).ToString(), TRANSLATE(eMsgProg.HappyHourOnHour) + (L2 + 1).ToString(), 0, 23, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.Happy_OnMinute[L2], "VMCPwr.Happy_OnMinute", L2, 0,
                                              TRANSLATE(eMsgProg.HappyHourOnMinute) + (L2 + 1).ToString(), TRANSLATE(eMsgProg.HappyHourOnMinute) + (L2 + 1).ToString(), 0, 59, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.Happy_OffHour[L2], "VMCPwr.Happy_OffHour", L2, 0,
                                              TRANSLATE(eMsgProg.HappyHourOffHour) + (L2 + 1).ToString(), TRANSLATE(eMsgProg.HappyHourOffHour) + (L2 + 1).ToString(), 0, 23, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.Happy_OffMinute[L2], "VMCPwr.Happy_OffMinute", L2, 0,
                                              TRANSLATE(eMsgProg.HappyHourOffMinute) + (L2 + 1).ToString(), TRANSLATE(eMsgProg.HappyHourOffMinute) + (L2 + 1).ToString(), 0, 59, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            }
            //Washing
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.Washing_1_Hour, "VMCPwr.Washing_1_Hour", 0, 0,
                                          TRANSLATE(eMsgProg.Washing_1_Hour), TRANSLATE(eMsgProg.Washing_1_Hour), 0, 23, ProgEl.eShow.numericUpDown, false, pIndex);
            // The four washing time entries go straight under the timetables root, not under the
            // happy hour node, because they use Nodes[L0].
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.Washing_1_Minute, "VMCPwr.Washing_1_Minute", 0, 0,
                                          TRANSLATE(eMsgProg.Washing_1_Minute), TRANSLATE(eMsgProg.Washing_1_Minute), 0, 59, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.Washing_2_Hour, "VMCPwr.Washing_2_Hour", 0, 0,
                                          TRANSLATE(eMsgProg.Washing_2_Hour), TRANSLATE(eMsgProg.Washing_2_Hour), 0, 23, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCPwr.Washing_2_Minute, "VMCPwr.Washing_2_Minute", 0, 0,
                                          TRANSLATE(eMsgProg.Washing_2_Minute), TRANSLATE(eMsgProg.Washing_2_Minute), 0, 59, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);

            //8) ERRORS LOG
            L0++;
            // The errors log root comes first, followed by a reset action and then one entry per
            // log line.
            treeViewProg.Nodes.Add(TRANSLATE(eMsgProg.ErrorsLogTitle));
            myProgEl[pIndex] = new ProgEl(0, "EventLog_Reset", 0, 0, TRANSLATE(eMsgProg.ErrorsLogReset), TRANSLATE(eMsgProg.ErrorsLogReset_Desc), 0, 0, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            nLogs = 0;
            // readErrorsFromFiles is asked for NUM_EVENTS_TO_DISPLAY events and reports the count
            // through nLogs, which the loop uses as its bound instead of the array length.
            slogs = getVMCDataAudit().readErrorsFromFiles(NUM_EVENTS_TO_DISPLAY, ref nLogs);
            for (L1 = 0; L1 < nLogs; L1++)
            {
                // Each error line is a flagged numeric entry whose value is its 1-based position,
                // whose label is the line itself, and whose description prefixes the explanation
                // text.
                myProgEl[pIndex] = new ProgEl(L1 + 1, "EventLog_Errors", 0, L1, slogs[L1], TRANSLATE(eMsgProg.ErrorsLogExplanation) + "\r" + slogs[L1], 0, int.MaxValue, ProgEl.eShow.numericUpDown, true, pIndex);
                treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            }

            //LAVAGGI
            L0++;
            // The washing log root reuses the washing title with " - LOG" appended, and its reset
            // action has no description.
            treeViewProg.Nodes.Add(TRANSLATE(eMsgProg.WashingTitle) + " - LOG");
            myProgEl[pIndex] = new ProgEl(0, "LogLavaggi_Reset", 0, 0, "Reset log", "", 0, 0, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            nLogs = 0;
            slogs = getVMCDataAudit().readLavaggiFromFiles(NUM_EVENTS_TO_DISPLAY, ref nLogs);
            for (L1 = 0; L1 < nLogs; L1++)
            {
                // Washing log lines are plain TreeNodes with no ProgEl, so they take no slots and
                // do not count towards numTotNodes.
                nd1 = treeViewProg.Nodes[L0].Nodes.Add(slogs[L1]);
            }

            //9) VARIE
            L0++;
            // The various root holds debug, version, restart and identifier entries followed by
            // the calibration subgroups; L1 counts only the direct children that carry subgroups.
            treeViewProg.Nodes.Add(TRANSLATE(eMsgProg.VariousTitle));
            // The marker points at the DisplayDebug entry (range 0..200).
            TAGINDEX_VARIE = pIndex;
            L1 = 0;
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCxxx.DisplayDebug, "VMCxxx_DisplayDebug", 0, 0,
                                          TRANSLATE(eMsgProg.VariousDisplayDebug),
                                          TRANSLATE(eMsgProg.VariousDisplayDebug_Desc), 0, 200, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            L1++;
            // The version text starts from the firmware string built by VersionInfo.
            newVersionString = VersionInfo.getGPU_FW_Ver_AsString(getVMCStatus());
            // A non-empty CPUVersionModules is used as it stands. Otherwise, each non-empty module
            // version is appended with its prefix, so if only the CPU and Pow versions are set the
            // text gains " - CPU:" and " - Pow:" parts.
            if (getVMCStatus().CPUVersionModules != "")
            {
                newVersionString = newVersionString + getVMCStatus().CPUVersionModules;
            }
            else
            {
                if (getVMCStatus().VersionModuleCPU != "")
                {
                    newVersionString = newVersionString + " - CPU:" + getVMCStatus().VersionModuleCPU;
                }
                if (getVMCStatus().VersionModulePow != "")
                {
                    newVersionString = newVersionString + " - Pow:" + getVMCStatus().VersionModulePow;
                }
                if (getVMCStatus().VersionModuleEsp != "")
                {
                    newVersionString = newVersionString + " - Esp:" + getVMCStatus().VersionModuleEsp;
                }
                if (getVMCStatus().VersionModuleIce != "")
                {
                    newVersionString = newVersionString + " - Ice:" + getVMCStatus().VersionModuleIce;
                }
            }
            // A newline and the OS version always follow, whichever branch was taken above.
            newVersionString = newVersionString + "\n" + Globals.getRealOSVersionInfo();
            myProgEl[pIndex] = new ProgEl(0, "ShowVersionInfo", 0, 0, TRANSLATE(eMsgProg.VariousFirmwareVersions), newVersionString, 0, 1, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            L1++;
            // Auto restart is a 0..1 entry with literal English text.
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCxxx.AutoRestart, "VMCxxx_AutoRestart", 0, 0,
                                          "Auto Restart", "Auto Restart: 0=Disabled, 1=Enabled", 0, 1, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            L1++;
            // The machine UID slot is recorded; the entry is shown as a message and carries the
            // identifier string as its value.
            TAGINDEX_MACHINE_UID = pIndex;
            myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCxxx.MachineUniqueStringIdentifier, "VMCxxx_MachineUniqueStringIdentifier", 0, 0,
                                          "Machine UID", "Machine identification string", 0, 0, ProgEl.eShow.message, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            L1++;
            // The product conversion-factor entries are bracketed by TAGINDEX_FCONVP_START and
            // TAGINDEX_FCONVP_END.
            TAGINDEX_FCONVP_START = pIndex;
            treeViewProg.Nodes[L0].Nodes.Add(TRANSLATE(eMsgProg.ConvFactor_Prod_Title));
            TempByte = 0;
            // Each product is mapped to a device ID: product 0 maps to 21 on non-base types,
            // product 1 maps to 22 on espresso2, and every other product L2 maps to L2 + 1. With
            // espresso2 and four products the IDs are 21, 22, 3 and 4, and with base they are 1,
            // 2, 3 and 4.
            for (L2 = TempByte; L2 < numProds; L2++)
            {
                if (L2 == 0 && getVMCDataFile().VMCGen.getVMCType() != eVMCType.@base)
                    tmpIndex = 21;
                else if (L2 == 1 && getVMCDataFile().VMCGen.getVMCType() == eVMCType.espresso2)
                    tmpIndex = 22;
                else
                    tmpIndex = (byte)(1 + L2);
                s = TRANSLATE(eMsgProg.DeviceNameProduct) + " " + (L2 + 1).ToString();
                // When the data file returns 255 for the device ID, the generic "product n" label
                // is kept; otherwise the device's own name replaces it.
                tmpIndex2 = getVMCDataFile().fromDeviceIDToProdottoNum(tmpIndex);
                if (tmpIndex2 != 255)
                {
                    s = getVMCDataFile().getDeviceStringByIndex(tmpIndex2);
                }
                tmp2 = "";
                myProgEl[pIndex] = new ProgEl(0, "VMCGen_ConvFactor_Prod", 0, L2,
                                              s, tmp2, 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.numericUpDown, false, pIndex);
                // The device ID is stored as a string in the additional parameter, since the
                // subindex holds only the product position.
                myProgEl[pIndex].setAdditionalParam1(tmpIndex.ToString());
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            }
            // The end marker is the first slot after the product factors.
            TAGINDEX_FCONVP_END = pIndex;
            L1++;
            treeViewProg.Nodes[L0].Nodes.Add(TRANSLATE(eMsgProg.ConvFactor_ValveH_Title));
            TAGINDEX_FCONVVH_START = pIndex;
            // Each hot valve gets a title entry of kind none, followed by three speed entries
            // beneath it. Every valve adds exactly one direct child, so Nodes[L2] is that valve's
            // title.
            for (L2 = 0; L2 < numValvesHot; L2++)
            {
                s = TRANSLATE(eMsgProg.DeviceNameValveHot) + " " + (L2 + 1).ToString();
                // This title entry is flagged true and has a range of 0..0.
                myProgEl[pIndex] = new ProgEl(0, "VMCGen_ConvFactor_ValveH_titolo", 0, L2, s, "", 0, 0, ProgEl.eShow.none, true, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                string[] validVHTitleList = new string[3];
                validVHTitleList[0] = TRANSLATE(eMsgProg.ValveAtSlowSpeed);
                validVHTitleList[1] = TRANSLATE(eMsgProg.ValveAtNormalSpeed);
                validVHTitleList[2] = TRANSLATE(eMsgProg.ValveAtFastSpeed);
                // The three speed entries share the valve's subindex L2, and the additional
                // parameter 0, 1 or 2 marks slow, normal or fast speed.
                for (L3 = 0; L3 < 3; L3++)
                {
                    tmp = "";
                    myProgEl[pIndex] = new ProgEl(0, "VMCGen_ConvFactor_ValveH", 0, L2, validVHTitleList[L3], tmp, 0, Globals.MAXUSHORTVALUE, ProgEl.eShow.numericUpDown, false, pIndex);
                    myProgEl[pIndex].setAdditionalParam1(L3.ToString());
                    treeViewProg.Nodes[L0].Nodes[L1].Nodes[L2].Nodes.Add(myProgEl[pIndex++].pNode);
                }
            }
            // The end marker is the first slot after all valve titles and speed entries, four per
            // valve.
            TAGINDEX_FCONVVH_END = pIndex;
            L1++;
            treeViewProg.Nodes[L0].Nodes.Add(TRANSLATE(eMsgProg.VariousCalibProductTitle));
            // The motor calibration marker points at the first product calibration.
            TAGINDEX_CALIB_MOTORI = pIndex;
            for (L2 = 0; L2 < numProds; L2++)
            {
                // Product calibrations range over -80..80. The description appends the product
                // name after " - " and is then formatted with L2 + 1.
                myProgEl[pIndex] = new ProgEl((int)getVMCDataFile().VMCxxx.CalibP[L2], "VMCxxx_CalibP", 0, L2,
                                              TRANSLATE(eMsgProg.VariousCalibProduct, L2 + 1), string.Format(TRANSLATE(eMsgProg.VariousCalibProduct_Desc) + " - " +
                                              getVMCDataFile().VMCGen.ProductsName[L2], L2 + 1), -80, 80, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            }
            L1++;
            treeViewProg.Nodes[L0].Nodes.Add(TRANSLATE(eMsgProg.VariousCalibValveHotTitle));
            for (L2 = 0; L2 < numValvesHot; L2++)
            {
                myProgEl[pIndex] = new ProgEl((int)getVMCDataFile().VMCxxx.CalibVH[L2], "VMCxxx_CalibVH", 0, L2,
                                              TRANSLATE(eMsgProg.VariousCalibValveHot, L2 + 1), TRANSLATE(eMsgProg.VariousCalibValveHot_Desc, L2 + 1), -80, 80, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            }
            L1++;
            treeViewProg.Nodes[L0].Nodes.Add(TRANSLATE(eMsgProg.VariousCalibValveColdTitle));
            // The cold-valve count is read from the data file on each test, unlike the cached
            // hot-valve count.
            for (L2 = 0; L2 < getVMCDataFile().VMCGen.NumValvesCold; L2++)
            {
                myProgEl[pIndex] = new ProgEl((int)getVMCDataFile().VMCxxx.CalibVC[L2], "VMCxxx_CalibVC", 0, L2,
                                              TRANSLATE(eMsgProg.VariousCalibValveCold, L2 + 1), TRANSLATE(eMsgProg.VariousCalibValveCold_Desc, L2 + 1), -80, 80, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            }

            // The varigrind subgroup exists only for non-base types that also pass the model-code
            // check.
            if (getVMCDataFile().VMCGen.getVMCType() != eVMCType.@base && getVMCDataFile().isVMCModelCode_LuceZeroIH())
            {
                L1++;
                treeViewProg.Nodes[L0].Nodes.Add("Varigrind");
                // The two reference settings share one key and differ by subindex 0 and 1, with a
                // range of 0..NumSelections.
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.Varigrind_SelReference_Grinder_A,
                    "VMCAdv_Varigrind_SelReference_Grinder", 0, 0, "Grinder 1 selection reference",
                    "This selection will be the one used as reference for the default flow and for the adjustment",
                    0, (int)getVMCDataFile().VMCGen.NumSelections, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.Varigrind_SelReference_Grinder_B,
                    "VMCAdv_Varigrind_SelReference_Grinder", 0, 1, "Grinder 2 selection reference",
                    "This selection will be the one used as reference for the default flow and for the adjustment",
                    0, (int)getVMCDataFile().VMCGen.NumSelections, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCAdv.Varigrind_NumSelAverage,
                    "VMCAdv_Varigrind_NumSelAverage", 0, 0, "Number of selection for the average",
                    "Number of selections used to evaluate the average of the flow, for the reference selections",
                    0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCxxx.Varigrind_FlowDefault_A,
                    "VMCxxx_Varigrind_FlowDefault", 0, 0, "Grinder 1 default flow",
                    "This will be the default flow for grinder 1 [CC*100/sec], for the reference selection",
                    0, Globals.MAXUSHORTVALUE, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCxxx.Varigrind_FlowDefault_B,
                    "VMCxxx_Varigrind_FlowDefault", 0, 1, "Grinder 2 default flow",
                    "This will be the default flow for grinder 2 [CC*100/sec], for the reference selection",
                    0, Globals.MAXUSHORTVALUE, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                // The grinder rotations are actions with a range of 100..500, subindex 0 for A and
                // 1 for B.
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_A,
                    "VMCxxx_Varigrind_Rotation_Grinder", 0, 0, "Grinder A rotation", "Set Grinder A rotation [°]",
                    100, 500, ProgEl.eShow.action, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
                myProgEl[pIndex] = new ProgEl(getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_B,
                    "VMCxxx_Varigrind_Rotation_Grinder", 0, 1, "Grinder B rotation", "Set Grinder B rotation [°]",
                    100, 500, ProgEl.eShow.action, false, pIndex);
                treeViewProg.Nodes[L0].Nodes[L1].Nodes.Add(myProgEl[pIndex++].pNode);
            }
            // The DB1 and DB2 calibration times (0..255) are added straight under the various
            // root.
            myProgEl[pIndex] = new ProgEl((int)getVMCDataFile().VMCxxx.DB1_CalibrationTime,
                "VMCxxx_DB1_CalibrationTime", 0, 0, TRANSLATE(eMsgProg.DB1_CalibrationTime),
                TRANSLATE(eMsgProg.DB1_CalibrationTime_Desc), 0, 255, ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            // The DB2 label and description come from the DB1 texts through Replace("1", "2"),
            // which changes every '1' in those texts.
            myProgEl[pIndex] = new ProgEl((int)getVMCDataFile().VMCxxx.DB2_CalibrationTime,
                "VMCxxx_DB2_CalibrationTime", 0, 0, TRANSLATE(eMsgProg.DB1_CalibrationTime).Replace("1", "2"),
                TRANSLATE(eMsgProg.DB1_CalibrationTime_Desc).Replace("1", "2"), 0, 255,
                ProgEl.eShow.numericUpDown, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            // The espresso pump calibration (-80..80) exists only on non-base types.
            if (getVMCDataFile().VMCGen.getVMCType() != eVMCType.@base)
            {
                myProgEl[pIndex] = new ProgEl((int)getVMCDataFile().VMCxxx.CalibEspressoPump, "VMCxxx_CalibEspressoPump", 0, 0, TRANSLATE(eMsgProg.VariousCalibEspressoPump), TRANSLATE(eMsgProg.VariousCalibEspressoPump_Desc), -80, 80, ProgEl.eShow.numericUpDown, false, pIndex);
                treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            }
            // Grinder calibration needs variflex: grinder 1 (subindex 0) is added on non-base
            // types, and grinder 2 (subindex 1) only on espresso2. Each description ends with the
            // stored calibration factor.
            if (getVMCDataFile().isThereVariflex)
            {
                if (getVMCDataFile().VMCGen.getVMCType() != eVMCType.@base)
                {
                    myProgEl[pIndex] = new ProgEl(20, "GrinderCalibration", 0, 0, TRANSLATE(eMsgProg.GrinderCalibration), TRANSLATE(eMsgProg.GrinderCalibration_Desc) + getVMCDataFile().VMCxxx.GrinderCalibrationFactor_1.ToString(), 0, 255, ProgEl.eShow.action, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
                }
                if (getVMCDataFile().VMCGen.getVMCType() == eVMCType.espresso2)
                {
                    myProgEl[pIndex] = new ProgEl(20, "GrinderCalibration", 0, 1, TRANSLATE(eMsgProg.GrinderCalibration).Replace("1", "2"), TRANSLATE(eMsgProg.GrinderCalibration_Desc).Replace("1", "2") + getVMCDataFile().VMCxxx.GrinderCalibrationFactor_2.ToString(), 0, 255, ProgEl.eShow.action, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
                }
            }

            // The modem test and clear-factors actions are added unconditionally.
            myProgEl[pIndex] = new ProgEl(0, "ModemTest", 0, 0, "Modem test", "Start the modem test", 0, 255, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            myProgEl[pIndex] = new ProgEl(0, "DA_ClearFC", 0, 0, "Clear Calibration Factors", "Clear Calibration Factors", 0, 0, ProgEl.eShow.action, false, pIndex);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            // The fast dispensing slot is recorded before its combo is built.
            TAGINDEX_FAST_DISPENSING = pIndex;
            // The combo pairs Disabled with the value 0 and Enabled with the value 1.
            myProgEl[pIndex] = new ProgEl((int)getVMCDataFile().VMCxxx.enableFastDispensing, "FastDispensing", 0, 0, "Fast dispensing", "Enable/Disable fast dispensing", 0, 1, ProgEl.eShow.combo, false, pIndex);
            myProgEl[pIndex].setComboValues(new string[] { "Disabled", "Enabled" }, new decimal[] { 0, 1 }, 2);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
            // The push notification combo pairs three labels with the values 0, 1 and 2.
            myProgEl[pIndex] = new ProgEl((int)getVMCDataFile().VMCxxx.pushNotificationMode, "pushNotMode", 0, 0, "Push notification mode", "Set the push notification mode", 0, 1, ProgEl.eShow.combo, false, pIndex);
            myProgEl[pIndex].setComboValues(new string[] { "Disabled", "Enabled DDCMP", "Enabled MDB/FTL" }, new decimal[] { 0, 1, 2 }, 3);
            treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);

            //SNACK SELEZ
            if (getVMCStatus().XtraStatus != 0)
            {
                // The XTRA root is added only when XtraStatus is non-zero. Each set bit of
                // XtraConnectedMask adds an enter and exit action pair: bit 0x04 uses the
                // unchanged labels, bit 0x02 swaps '1' for '2', and bit 0x01 swaps '1' for '3'.
                L0++;
                treeViewProg.Nodes.Add("XTRA (snack)");
                if ((getVMCStatus().XtraConnectedMask & 0x04) != 0)
                {
                    myProgEl[pIndex] = new ProgEl(66, "Xtra_EnterProg", 0, 0, TRANSLATE(eMsgProg.XtraProgEnter), "", 0, 0, ProgEl.eShow.action, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
                    myProgEl[pIndex] = new ProgEl(0, "Xtra_ExitProg", 0, 0, TRANSLATE(eMsgProg.XtraProgExit), "", 0, 0, ProgEl.eShow.action, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
                }
                if ((getVMCStatus().XtraConnectedMask & 0x02) != 0)
                {
                    myProgEl[pIndex] = new ProgEl(34, "Xtra_EnterProg", 0, 0, TRANSLATE(eMsgProg.XtraProgEnter).Replace("1", "2"), "", 0, 0, ProgEl.eShow.action, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
                    myProgEl[pIndex] = new ProgEl(0, "Xtra_ExitProg", 0, 0, TRANSLATE(eMsgProg.XtraProgExit).Replace("1", "2"), "", 0, 0, ProgEl.eShow.action, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
                }
                if ((getVMCStatus().XtraConnectedMask & 0x01) != 0)
                {
                    myProgEl[pIndex] = new ProgEl(18, "Xtra_EnterProg", 0, 0, TRANSLATE(eMsgProg.XtraProgEnter).Replace("1", "3"), "", 0, 0, ProgEl.eShow.action, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
                    myProgEl[pIndex] = new ProgEl(0, "Xtra_ExitProg", 0, 0, TRANSLATE(eMsgProg.XtraProgExit).Replace("1", "3"), "", 0, 0, ProgEl.eShow.action, false, pIndex);
                    treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
                }
            }

            // The tree takes focus, and the language entry, root 0, is selected.
            treeViewProg.Focus();
            treeViewProg.SelectedNode = treeViewProg.Nodes[0];
            // numTotNodes is the total number of ProgEl slots filled, since pIndex is one past the
            // last slot used.
            numTotNodes = pIndex;
        }//fine BuildProgTree
    }//FormProg01

}//namespace
