/*
 * Builds, or refreshes in place, a section of the programming tree view that shows vend and cash
 * counters read from the machine's data-audit file. The method parses that file with EvaDtsFile.
 * Only if the parse result is zero does it write a fixed sequence of rows under the given root
 * node: full-period and partial-period vend totals split into cash, two cashless channels and TA,
 * each with one child per selection; free-vend and test-vend totals; two sales summaries; and
 * cash-flow and cashless-recharge rows. buildDataAuditSubtree_formatRiga formats every row's text,
 * and buildDataAuditSubtree_addNode places each top-level row, with all those calls sharing the
 * running counter numRiga. When bOnlyUpdateText is true, the same sequence overwrites the text of
 * nodes that already exist, matching them by position. The tree must therefore have been built
 * earlier by a call with false, with the same selection count.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

using _500_Lib;

namespace galneTra.Prog
{
    public partial class FormProg01 : FormWithReturnCode
    {
        #region private methods


        /// <summary>
        /// root is the parent under which every top-level row is placed. bOnlyUpdateText picks
        /// between two modes. With false, the method creates the rows and their children and sets
        /// the children's colours. With true, it only rewrites the text of nodes already at the
        /// same positions. Both modes run the same statements in the same order, which is what
        /// keeps the positions aligned. Any row added, removed or moved in one mode must be matched
        /// in the other, or later rows will overwrite the wrong nodes or index past the end of a
        /// node collection.
        /// </summary>
        private void buildDataAuditSubtree(TreeNode root, bool bOnlyUpdateText)
        {
            // Two column layouts for buildDataAuditSubtree_formatRiga. Every top-level row placed
            // through buildDataAuditSubtree_addNode is formatted with format001, and every child
            // row under one of them is formatted with format002. The two differ only in their
            // first entry.
            int[] format001 = { 5, 9, 8 };
            int[] format002 = { 3, 9, 8 };

            // LABELS
            string strCASH = "CASH";

            // Short default labels. When the screen is LCD43i, the block below replaces some of
            // them with longer text. Only the text changes, so both screens produce the same
            // number and order of rows.
            string strCashless1 = "CL 1";
            string strCashless2 = "CL 2";

            // strValueRead labels every top-level total row. strValueWrite and
            // strValuePartialWrite label the test-vend and free-vend children in the two sales
            // summaries.
            string strValueRead = "VA1";
            string strValueWrite = "VA2";
            string strValuePartialWrite = "VA3";

            // Child labels used only in the two sales summaries, one each for the cash, cashless 1
            // and cashless 2 totals.
            string strCashPartial = "CA2";

            string strCashless1Partial = "DA2";
            string strCashless2Partial = "DB2";

            // Besides labelling the TA child in the sales summaries, strTotalPartial also labels
            // the two top-level TA rows that carry per-selection children.
            string strTotalPartial = "TA2";

            // strSales is combined with a "T." / "TOTAL " or "P." / "PARTIAL " prefix for the
            // summary headers. strNumber and strValue are the second and third columns of the blue
            // header rows.
            string strSales = "SALES";
            string strFreeVend = "FREEV";
            string strTestVend = "TESTV";
            string strTotal = "TOTAL";
            string strPartial = "PART.";
            string strNumber = "Number";
            string strValue = "Value";

            // Headings for the two refilling groups. Their header rows use strTotal and strPartial
            // as column titles instead of strNumber and strValue.
            string strCashRifilling = "CASH";
            string strCashlessRifilling = "CASHL";

            // Always the most recently placed top-level row. Each per-selection loop and each
            // summary child attaches to whatever rootRiga holds at that moment. Reordering an
            // addNode call relative to the code that follows it would move those children under a
            // different row.
            TreeNode rootRiga = null;
            // Passed by reference to every buildDataAuditSubtree_addNode call in this method, so
            // the position it carries runs across all top-level rows. It restarts at zero on each
            // call of this method.
            int numRiga = 0;
            string strRiga;

            // On the LCD43i screen the wider labels replace the short ones. Other labels chosen
            // further down use the same test inline.
            if (VMCConfig.isScreen_LCD43i()) {
                #region ***LCD43i****
                strCashless1 = "CASHLESS #1";
                strCashless2 = "CASHLESS #2";

                strFreeVend = "FREE VEND";
                strTestVend = "TEST VEND";
                strPartial = "PARTIAL";

                strCashlessRifilling = "CASHLESS";
                #endregion
            }

            #region **** Tot. ****
            // Parses the file whose name getVMCDataAudit() reports. All counters shown below are
            // read from this one parsed instance.
            EvaDtsFile evaDts = new EvaDtsFile(getVMCDataAudit().FileNameDA_EVA);
            // A nonzero parse result skips everything that follows, including BeginUpdate and
            // EndUpdate. In that case the tree is left untouched and keeps whatever text it showed
            // before.
            if (evaDts.EvaDtsFileParseRes == 0) {
                UInt32 tempU32;
                // Labels for the per-selection child rows. Only the first NumSelections slots are
                // filled, and only those are read by the loops below.
                string[] strSelection = new string[64];

                string cVAL1, cVAL2;


                byte sel;

                byte t;

                // Builds "S" plus the one-based selection number padded on the left to two
                // characters. For example, t = 0 gives "S 1" and t = 11 gives "S12".
                for (t = 0; t < getVMCDataFile().VMCGen.NumSelections; t++) {
                    strSelection[t] = "S" + (t + 1).ToString().PadLeft(2, ' ');
                }

                // Suspends tree redrawing while the many rows are added or rewritten. The matching
                // EndUpdate is the last statement inside this if block.
                treeViewProg.BeginUpdate();

                //************
                strRiga = buildDataAuditSubtree_formatRiga(format001, strTotal, false, strNumber, true, strValue, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                // Colours on top-level rows are assigned in both modes, so they are reapplied on
                // every refresh.
                rootRiga.BackColor = Color.Blue;
                rootRiga.ForeColor = Color.White;

                #region valori
                // Throughout this method the count field fills the second column (cVAL1) and the
                // value field fills the third (cVAL2). Here that is VA102 then VA101.
                tempU32 = evaDts.VA102_Tot_Vend_F_Num;
                cVAL1 = tempU32.ToString();
                
                tempU32 = evaDts.VA101_Tot_Vend_F_Val;
                cVAL2 = tempU32.ToString();

                strRiga = buildDataAuditSubtree_formatRiga(format001, strValueRead, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.Blue;
                rootRiga.ForeColor = Color.LightGreen;
                // Tags attach an integer code to each row. The same code appears on more than one
                // row further down, so a tag by itself does not single out one node.
                rootRiga.Tag = 4010;
                #endregion

                #region total cash
                // Cash row for the full period. Its children below read slice 0 of the third index
                // of the per-selection arrays.
                tempU32 = evaDts.CA202_TotCash_F_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.CA201_TotCash_F_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, strCASH, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.Tag = 4051;

                // One child per selection. In update mode, Nodes[sel] must already exist, which
                // holds only if the tree was built with at least as many selections as
                // NumSelections now reports.
                for (sel = 0; sel < getVMCDataFile().VMCGen.NumSelections; sel++)
                {
                    // The count for one selection in this group is the sum of the four
                    // validation-type slots CASH, FA, TA and Other at third index 0. For example,
                    // counts 2, 0, 1 and 0 give 3.
                    tempU32 = 
                        evaDts.PA705_Sel_Vend_F_Num[sel, (int)VMCValidationType.CASH, 0] +
                        evaDts.PA705_Sel_Vend_F_Num[sel, (int)VMCValidationType.FA, 0] +
                        evaDts.PA705_Sel_Vend_F_Num[sel, (int)VMCValidationType.TA, 0] +
                        evaDts.PA705_Sel_Vend_F_Num[sel, (int)VMCValidationType.Other, 0];

                    cVAL1 = tempU32.ToString();

                    // The value column is summed the same way over the matching PA706 slots.
                    tempU32 = 
                        evaDts.PA706_Sel_Vend_F_Val[sel, (int)VMCValidationType.CASH, 0] +
                        evaDts.PA706_Sel_Vend_F_Val[sel, (int)VMCValidationType.FA, 0] +
                        evaDts.PA706_Sel_Vend_F_Val[sel, (int)VMCValidationType.TA, 0] +
                        evaDts.PA706_Sel_Vend_F_Val[sel, (int)VMCValidationType.Other, 0];

                    cVAL2 = tempU32.ToString();

                    strRiga = buildDataAuditSubtree_formatRiga(format002, strSelection[sel], false, cVAL1, true, cVAL2, true);
                    // In build mode the children are appended in sel order. Provided the row had
                    // no children before, Nodes[sel] on the next line is the child just added. In
                    // update mode the existing child's text is replaced.
                    if (bOnlyUpdateText) {
                        rootRiga.Nodes[sel].Text = strRiga;
                    } else {
                        rootRiga.Nodes.Add(strRiga);
                    }
                    // Every selection child in the full-period groups carries the same code. Which
                    // selection a child stands for is known only from its index.
                    rootRiga.Nodes[sel].Tag = 4151;
                }
                #endregion

                #region 1
                // Cashless 1 row for the full period: DA202 count and DA201 value. Its
                // per-selection children read the PAYMENT_TYPE.MDB slice.
                tempU32 = evaDts.DA202_TotCashless_F_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.DA201_TotCashless_F_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, strCashless1, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.Tag = 4081;
                for (sel = 0; sel < getVMCDataFile().VMCGen.NumSelections; sel++)
                {
                    // Same four-way sum as the cash group, taken at third index PAYMENT_TYPE.MDB
                    // instead of 0.
                    tempU32 = 
                        evaDts.PA705_Sel_Vend_F_Num[sel, (int)VMCValidationType.CASH, (int)PAYMENT_TYPE.MDB] +
                        evaDts.PA705_Sel_Vend_F_Num[sel, (int)VMCValidationType.FA, (int)PAYMENT_TYPE.MDB] +
                        evaDts.PA705_Sel_Vend_F_Num[sel, (int)VMCValidationType.TA, (int)PAYMENT_TYPE.MDB] +
                        evaDts.PA705_Sel_Vend_F_Num[sel, (int)VMCValidationType.Other, (int)PAYMENT_TYPE.MDB];

                    cVAL1 = tempU32.ToString();

                    tempU32 = 
                        evaDts.PA706_Sel_Vend_F_Val[sel, (int)VMCValidationType.CASH, (int)PAYMENT_TYPE.MDB] +
                        evaDts.PA706_Sel_Vend_F_Val[sel, (int)VMCValidationType.FA, (int)PAYMENT_TYPE.MDB] +
                        evaDts.PA706_Sel_Vend_F_Val[sel, (int)VMCValidationType.TA, (int)PAYMENT_TYPE.MDB] +
                        evaDts.PA706_Sel_Vend_F_Val[sel, (int)VMCValidationType.Other, (int)PAYMENT_TYPE.MDB];

                    cVAL2 = tempU32.ToString();

                    strRiga = buildDataAuditSubtree_formatRiga(format002, strSelection[sel], false, cVAL1, true,cVAL2, true);
                    if(bOnlyUpdateText){
                        rootRiga.Nodes[sel].Text = strRiga;
                    }else{
                        rootRiga.Nodes.Add(strRiga);
                    }
                    rootRiga.Nodes[sel].Tag = 4151;
                }
                #endregion

                #region 2
                // Cashless 2 row for the full period: DB202 count and DB201 value. Its
                // per-selection children read the PAYMENT_TYPE.EXE slice.
                tempU32 = evaDts.DB202_TotCashless_F_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.DB201_TotCashless_F_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, strCashless2, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.Tag = 4101;
                for (sel = 0; sel < getVMCDataFile().VMCGen.NumSelections; sel++)
                {
                    // Same four-way sum, taken at third index PAYMENT_TYPE.EXE.
                    tempU32 =
                        evaDts.PA705_Sel_Vend_F_Num[sel, (int)VMCValidationType.CASH, (int)PAYMENT_TYPE.EXE] +
                        evaDts.PA705_Sel_Vend_F_Num[sel, (int)VMCValidationType.FA, (int)PAYMENT_TYPE.EXE] +
                        evaDts.PA705_Sel_Vend_F_Num[sel, (int)VMCValidationType.TA, (int)PAYMENT_TYPE.EXE] +
                        evaDts.PA705_Sel_Vend_F_Num[sel, (int)VMCValidationType.Other, (int)PAYMENT_TYPE.EXE];

                    cVAL1 = tempU32.ToString();

                    tempU32 = 
                        evaDts.PA706_Sel_Vend_F_Val[sel, (int)VMCValidationType.CASH, (int)PAYMENT_TYPE.EXE] +
                        evaDts.PA706_Sel_Vend_F_Val[sel, (int)VMCValidationType.FA, (int)PAYMENT_TYPE.EXE] +
                        evaDts.PA706_Sel_Vend_F_Val[sel, (int)VMCValidationType.TA, (int)PAYMENT_TYPE.EXE] +
                        evaDts.PA706_Sel_Vend_F_Val[sel, (int)VMCValidationType.Other, (int)PAYMENT_TYPE.EXE];

                    cVAL2 = tempU32.ToString();

                    strRiga = buildDataAuditSubtree_formatRiga(format002, strSelection[sel], false, cVAL1, true, cVAL2, true);
                    if(bOnlyUpdateText){
                        rootRiga.Nodes[sel].Text = strRiga;
                    }else{
                        rootRiga.Nodes.Add(strRiga);
                    }
                    rootRiga.Nodes[sel].Tag = 4151;
                }
                #endregion

                #region . 3 Total TAsecondary
                // TA row for the full period, labelled with strTotalPartial, with TA202 count and
                // TA201 value.
                tempU32 = evaDts.TA202_TotTA_F_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.TA201_TotTA_F_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, strTotalPartial, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.Tag = 4121;
                for (sel = 0; sel < getVMCDataFile().VMCGen.NumSelections; sel++)
                {
                    // Here the sum uses literal indices: second index 0 through 3 with third index
                    // 3, rather than the enum names used in the groups above.
                    tempU32 = evaDts.PA705_Sel_Vend_F_Num[sel, 0, 3] + evaDts.PA705_Sel_Vend_F_Num[sel, 1, 3] + evaDts.PA705_Sel_Vend_F_Num[sel, 2, 3] + evaDts.PA705_Sel_Vend_F_Num[sel, 3, 3];
                    cVAL1 = tempU32.ToString();
                    // The value column is summed over the same four literal PA706 slots.
                    tempU32 = evaDts.PA706_Sel_Vend_F_Val[sel, 0, 3] + evaDts.PA706_Sel_Vend_F_Val[sel, 1, 3] + evaDts.PA706_Sel_Vend_F_Val[sel, 2, 3] + evaDts.PA706_Sel_Vend_F_Val[sel, 3, 3];
                    cVAL2 = tempU32.ToString();
                    strRiga = buildDataAuditSubtree_formatRiga(format002, strSelection[sel], false, cVAL1, true, cVAL2, true);
                    if(bOnlyUpdateText){
                        rootRiga.Nodes[sel].Text = strRiga;
                    }else{
                        rootRiga.Nodes.Add(strRiga);
                    }
                    rootRiga.Nodes[sel].Tag = 4151;
                }
                #endregion

                //==========================

                strRiga = buildDataAuditSubtree_formatRiga(format001, strPartial, false, strNumber, true, strValue, true);
                // Blue header opening the partial-period vend group. This group repeats the
                // full-period layout with the _P fields and the PA707/PA708 arrays.
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.Blue;
                rootRiga.ForeColor = Color.White;

                #region valori
                // Partial counterparts of the first value row: VA104 count and VA103 value. The
                // tag is the same as the full-period value row.
                tempU32 = evaDts.VA104_Tot_Vend_P_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.VA103_Tot_Vend_P_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, strValueRead, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.Blue;
                rootRiga.ForeColor = Color.LightGreen;
                rootRiga.Tag = 4010;
                #endregion

                #region cash
                // Partial cash row: CA204 count and CA203 value. Its children sum PA707/PA708 at
                // third index 0 and are tagged 4152 instead of 4151.
                tempU32 = evaDts.CA204_TotCash_P_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.CA203_TotCash_P_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, strCASH, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.Tag = 4052;
                for (sel = 0; sel < getVMCDataFile().VMCGen.NumSelections; sel++)
                {

                    // Same four-way validation-type sum as the full-period cash loop, over PA707
                    // instead of PA705.
                    tempU32 = 
                        evaDts.PA707_Sel_Vend_P_Num[sel, (int)VMCValidationType.CASH, 0] +
                        evaDts.PA707_Sel_Vend_P_Num[sel, (int)VMCValidationType.FA,   0] +
                        evaDts.PA707_Sel_Vend_P_Num[sel, (int)VMCValidationType.TA,   0] +
                        evaDts.PA707_Sel_Vend_P_Num[sel, (int)VMCValidationType.Other,0];

                    cVAL1 = tempU32.ToString();

                    tempU32 = 
                        evaDts.PA708_Sel_Vend_P_Val[sel, (int)VMCValidationType.CASH, 0] +
                        evaDts.PA708_Sel_Vend_P_Val[sel, (int)VMCValidationType.FA,   0] +
                        evaDts.PA708_Sel_Vend_P_Val[sel, (int)VMCValidationType.TA,   0] +
                        evaDts.PA708_Sel_Vend_P_Val[sel, (int)VMCValidationType.Other,0];

                    cVAL2 = tempU32.ToString();

                    strRiga = buildDataAuditSubtree_formatRiga(format002, strSelection[sel], false, cVAL1, true, cVAL2, true);
                    if(bOnlyUpdateText){
                        rootRiga.Nodes[sel].Text = strRiga;
                    }else{
                        rootRiga.Nodes.Add(strRiga);
                    }
                    rootRiga.Nodes[sel].Tag = 4152;
                }
                #endregion

                #region 1
                // Partial cashless 1 row: DA204 count and DA203 value, with children from the
                // PAYMENT_TYPE.MDB slice.
                tempU32 = evaDts.DA204_TotCashless_P_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.DA203_TotCashless_P_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, strCashless1, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.Tag = 4082;
                for (sel = 0; sel < getVMCDataFile().VMCGen.NumSelections; sel++)
                {
                    // Four-way sum over PA707 at third index PAYMENT_TYPE.MDB.
                    tempU32 = 
                        evaDts.PA707_Sel_Vend_P_Num[sel, (int)VMCValidationType.CASH, (int)PAYMENT_TYPE.MDB] +
                        evaDts.PA707_Sel_Vend_P_Num[sel, (int)VMCValidationType.FA,   (int)PAYMENT_TYPE.MDB] +
                        evaDts.PA707_Sel_Vend_P_Num[sel, (int)VMCValidationType.TA,   (int)PAYMENT_TYPE.MDB] +
                        evaDts.PA707_Sel_Vend_P_Num[sel, (int)VMCValidationType.Other,(int)PAYMENT_TYPE.MDB];

                    cVAL1 = tempU32.ToString();

                    tempU32 = 
                        evaDts.PA708_Sel_Vend_P_Val[sel, (int)VMCValidationType.CASH, (int)PAYMENT_TYPE.MDB] +
                        evaDts.PA708_Sel_Vend_P_Val[sel, (int)VMCValidationType.FA,   (int)PAYMENT_TYPE.MDB] +
                        evaDts.PA708_Sel_Vend_P_Val[sel, (int)VMCValidationType.TA,   (int)PAYMENT_TYPE.MDB] +
                        evaDts.PA708_Sel_Vend_P_Val[sel, (int)VMCValidationType.Other,(int)PAYMENT_TYPE.MDB];

                    cVAL2 = tempU32.ToString();

                    strRiga = buildDataAuditSubtree_formatRiga(format002, strSelection[sel], false, cVAL1, true, cVAL2, true);
                    if(bOnlyUpdateText){
                        rootRiga.Nodes[sel].Text = strRiga;
                    }else{
                        rootRiga.Nodes.Add(strRiga);
                    }
                    rootRiga.Nodes[sel].Tag = 4152;
                }
                #endregion

                #region 2
                // Partial cashless 2 row: DB204 count and DB203 value, with children from the
                // PAYMENT_TYPE.EXE slice.
                tempU32 = evaDts.DB204_TotCashless_P_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.DB203_TotCashless_P_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, strCashless2, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.Tag = 4102;
                for (sel = 0; sel < getVMCDataFile().VMCGen.NumSelections; sel++)
                {
                    // Four-way sum over PA707 at third index PAYMENT_TYPE.EXE.
                    tempU32 = 
                        evaDts.PA707_Sel_Vend_P_Num[sel, (int)VMCValidationType.CASH, (int)PAYMENT_TYPE.EXE] +
                        evaDts.PA707_Sel_Vend_P_Num[sel, (int)VMCValidationType.FA,   (int)PAYMENT_TYPE.EXE] +
                        evaDts.PA707_Sel_Vend_P_Num[sel, (int)VMCValidationType.TA,   (int)PAYMENT_TYPE.EXE] +
                        evaDts.PA707_Sel_Vend_P_Num[sel, (int)VMCValidationType.Other,(int)PAYMENT_TYPE.EXE];

                    cVAL1 = tempU32.ToString();

                    tempU32 = 
                        evaDts.PA708_Sel_Vend_P_Val[sel, (int)VMCValidationType.CASH, (int)PAYMENT_TYPE.EXE] +
                        evaDts.PA708_Sel_Vend_P_Val[sel, (int)VMCValidationType.FA,   (int)PAYMENT_TYPE.EXE] +
                        evaDts.PA708_Sel_Vend_P_Val[sel, (int)VMCValidationType.TA,   (int)PAYMENT_TYPE.EXE] +
                        evaDts.PA708_Sel_Vend_P_Val[sel, (int)VMCValidationType.Other,(int)PAYMENT_TYPE.EXE];

                    cVAL2 = tempU32.ToString();

                    strRiga = buildDataAuditSubtree_formatRiga(format002, strSelection[sel], false, cVAL1, true, cVAL2, true);
                    if(bOnlyUpdateText){
                        rootRiga.Nodes[sel].Text = strRiga;
                    }else{
                        rootRiga.Nodes.Add(strRiga);
                    }
                    rootRiga.Nodes[sel].Tag = 4152;
                }
                #endregion

                #region . 3 Total TAsecondary
                // Partial TA row: TA204 count and TA203 value.
                tempU32 = evaDts.TA204_TotTA_P_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.TA203_TotTA_P_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, strTotalPartial, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.Tag = 4122;
                for (sel = 0; sel < getVMCDataFile().VMCGen.NumSelections; sel++)
                {
                    // Literal indices again: second index 0 through 3 at third index 3, the
                    // partial counterpart of the full-period TA loop.
                    tempU32 = evaDts.PA707_Sel_Vend_P_Num[sel, 0, 3] + evaDts.PA707_Sel_Vend_P_Num[sel, 1, 3] + evaDts.PA707_Sel_Vend_P_Num[sel, 2, 3] + evaDts.PA707_Sel_Vend_P_Num[sel, 3, 3];
                    cVAL1 = tempU32.ToString();
                    tempU32 = evaDts.PA708_Sel_Vend_P_Val[sel, 0, 3] + evaDts.PA708_Sel_Vend_P_Val[sel, 1, 3] + evaDts.PA708_Sel_Vend_P_Val[sel, 2, 3] + evaDts.PA708_Sel_Vend_P_Val[sel, 3, 3];
                    cVAL2 = tempU32.ToString();
                    strRiga = buildDataAuditSubtree_formatRiga(format002, strSelection[sel], false, cVAL1, true, cVAL2, true);
                    if(bOnlyUpdateText){
                        rootRiga.Nodes[sel].Text = strRiga;
                    }else{
                        rootRiga.Nodes.Add(strRiga);
                    }
                    rootRiga.Nodes[sel].Tag = 4152;
                }
                #endregion

                //**********
                //**********

                strRiga = buildDataAuditSubtree_formatRiga(format001, strFreeVend, false, strNumber, true, strValue, true);
                // Blue header opening the free-vend group. Its total and partial rows each carry
                // their own per-selection children.
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.Blue;
                rootRiga.ForeColor = Color.White;

                string tempS;
                #region valori
                // Label for the full-period free-vend row, "T. FV" by default or the longer LCD43i
                // text. tempS is reassigned before every row that uses it.
                tempS = "T. FV";
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "TOTAL Free Vend";
                }
                // Full-period free-vend totals: VA302 count and VA301 value.
                tempU32 = evaDts.VA302_Tot_Free_F_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.VA301_Tot_Free_F_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, tempS, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.Blue;
                rootRiga.ForeColor = Color.LightGreen;
                rootRiga.Tag = 4041;
                #endregion

                #region cash
                // Free-vend children read one-dimensional per-selection arrays directly, so there
                // is no summing over validation or payment slices.
                for (sel = 0; sel < getVMCDataFile().VMCGen.NumSelections; sel++)
                {
                    tempU32 = evaDts.PA401_Sel_Free_F_Num[sel];
                    cVAL1 = tempU32.ToString();
                    tempU32 = evaDts.PA402_Sel_Free_F_Val[sel];
                    cVAL2 = tempU32.ToString();
                    strRiga = buildDataAuditSubtree_formatRiga(format002, strSelection[sel], false, cVAL1, true, cVAL2, true);
                    if(bOnlyUpdateText){
                        rootRiga.Nodes[sel].Text = strRiga;
                    }else{
                        rootRiga.Nodes.Add(strRiga);
                    }
                    rootRiga.Nodes[sel].Tag = 4141;
                }
                #endregion

                #region valori
                // Partial free-vend row. It is placed after the full-period children, so those
                // children stay under the full-period row.
                tempS = "P. FV";
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "PARTIAL Free Vend";
                }
                tempU32 = evaDts.VA304_Tot_Free_P_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.VA303_Tot_Free_P_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, tempS, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.Blue;
                rootRiga.ForeColor = Color.LightGreen;
                rootRiga.Tag = 4042;
                #endregion

                #region cash
                // Partial free-vend children from PA403 and PA404, tagged 4142.
                for (sel = 0; sel < getVMCDataFile().VMCGen.NumSelections; sel++)
                {
                    tempU32 = evaDts.PA403_Sel_Free_P_Num[sel];
                    cVAL1 = tempU32.ToString();
                    tempU32 = evaDts.PA404_Sel_Free_P_Val[sel];
                    cVAL2 = tempU32.ToString();
                    strRiga = buildDataAuditSubtree_formatRiga(format002, strSelection[sel], false, cVAL1, true, cVAL2, true);
                    if(bOnlyUpdateText){
                        rootRiga.Nodes[sel].Text = strRiga;
                    }else{
                        rootRiga.Nodes.Add(strRiga);
                    }
                    rootRiga.Nodes[sel].Tag = 4142;
                }
                #endregion

                //**********
                //**********

                strRiga = buildDataAuditSubtree_formatRiga(format001, strTestVend, false, strNumber, true, strValue, true);
                // Blue header opening the test-vend group, laid out like the free-vend group.
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.Blue;
                rootRiga.ForeColor = Color.White;

                #region valori
                tempS = "T. TV";
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "TOTAL Test Vend";
                }
                // Full-period test-vend totals: VA202 count and VA201 value.
                tempU32 = evaDts.VA202_Tot_Test_F_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.VA201_Tot_Test_F_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, tempS, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.Blue;
                rootRiga.ForeColor = Color.LightGreen;
                rootRiga.Tag = 4031;
                #endregion

                #region cash
                // Test-vend children from PA301 and PA302, one array element per selection.
                for (sel = 0; sel < getVMCDataFile().VMCGen.NumSelections; sel++)
                {
                    tempU32 = evaDts.PA301_Sel_Test_F_Num[sel];
                    cVAL1 = tempU32.ToString();
                    tempU32 = evaDts.PA302_Sel_Test_F_Val[sel];
                    cVAL2 = tempU32.ToString();
                    strRiga = buildDataAuditSubtree_formatRiga(format002, strSelection[sel], false, cVAL1, true, cVAL2, true);
                    if(bOnlyUpdateText){
                        rootRiga.Nodes[sel].Text = strRiga;
                    }else{
                        rootRiga.Nodes.Add(strRiga);
                    }
                    rootRiga.Nodes[sel].Tag = 4131;
                }
                #endregion

                #region valori
                tempS = "P. TV";
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "PARTIAL Test Vend";
                }
                // Partial test-vend totals: VA204 count and VA203 value.
                tempU32 = evaDts.VA204_Tot_Test_P_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.VA203_Tot_Test_P_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, tempS, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.Blue;
                rootRiga.ForeColor = Color.LightGreen;
                rootRiga.Tag = 4032;
                #endregion

                #region cash
                // Partial test-vend children from PA303 and PA304, tagged 4132.
                for (sel = 0; sel < getVMCDataFile().VMCGen.NumSelections; sel++)
                {
                    tempU32 = evaDts.PA303_Sel_Test_P_Num[sel];
                    cVAL1 = tempU32.ToString();
                    tempU32 = evaDts.PA304_Sel_Test_P_Val[sel];
                    cVAL2 = tempU32.ToString();
                    strRiga = buildDataAuditSubtree_formatRiga(format002, strSelection[sel], false, cVAL1, true, cVAL2, true);
                    if(bOnlyUpdateText){
                        rootRiga.Nodes[sel].Text = strRiga;
                    }else{
                        rootRiga.Nodes.Add(strRiga);
                    }
                    rootRiga.Nodes[sel].Tag = 4132;
                }
                #endregion

                #endregion

                #region **** Parziale ****

                // tempNodoRiga holds the summary child just added or updated, so its tag can be
                // set after the branch. numSubRiga is the child index used only in update mode.
                TreeNode tempNodoRiga = null;
                byte numSubRiga = 0;

                // ***TOT VEND TOTAL
                tempS = "T." + strSales;
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "TOTAL " + strSales;
                }
                strRiga = buildDataAuditSubtree_formatRiga(format001, tempS, false, strNumber, true, strValue, true);
                // Summary header row, coloured DarkSeaGreen to set it apart from the blue groups
                // above.
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.DarkSeaGreen;
                rootRiga.ForeColor = Color.White;

                // ***TOT VEND TOTAL * VA
                tempU32 = evaDts.VA102_Tot_Vend_F_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.VA101_Tot_Vend_F_Val;
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, strValueRead, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.DarkSeaGreen;
                rootRiga.ForeColor = Color.SeaGreen;
                rootRiga.Tag = 4011;

                // Reset before each summary's children. In update mode the post-increment walks
                // the six children as indexes 0 to 5. In build mode numSubRiga stays 0 and is not
                // read, because Add appends.
                numSubRiga = 0;
                tempU32 = evaDts.VA202_Tot_Test_F_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.VA201_Tot_Test_F_Val;
                cVAL2 = tempU32.ToString();
                // The VA2-labelled child carries the full-period test-vend totals VA202 and VA201.
                strRiga = buildDataAuditSubtree_formatRiga(format002, strValueWrite, false, cVAL1, true, cVAL2, true);

                // In build mode the child's ForeColor is set once, when it is created. In update
                // mode only the text is replaced, so the colour set earlier is kept.
                if (bOnlyUpdateText){
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else{
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.DarkSeaGreen;
                }

                // Same code as the full-period test-vend row, which shows these same values higher
                // up.
                tempNodoRiga.Tag = 4031;

                tempU32 = evaDts.VA302_Tot_Free_F_Num;
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.VA301_Tot_Free_F_Val;
                cVAL2 = tempU32.ToString();
                // The VA3-labelled child carries the full-period free-vend totals VA302 and VA301.
                strRiga = buildDataAuditSubtree_formatRiga(format002, strValuePartialWrite, false, cVAL1, true, cVAL2, true);

                if (bOnlyUpdateText){
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else{
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.DarkSeaGreen;
                }
                // Same code as the full-period free-vend row.
                tempNodoRiga.Tag = 4041;

                // The CA2-labelled child repeats the full-period cash totals. It is tagged like
                // the cash row of the first group.
                tempU32 = evaDts.CA202_TotCash_F_Num; // CASH
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.CA201_TotCash_F_Val; // CASH
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format002, strCashPartial, false, cVAL1, true, cVAL2, true);

                if (bOnlyUpdateText)
                {
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else
                {
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.DarkSeaGreen;
                }

                tempNodoRiga.Tag = 4051;

                // The DA2-labelled child repeats the full-period cashless 1 totals, with the same
                // tag as that group's row.
                tempU32 = evaDts.DA202_TotCashless_F_Num; // 1
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.DA201_TotCashless_F_Val; // 1
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format002, strCashless1Partial, false, cVAL1, true, cVAL2, true);

                if (bOnlyUpdateText)
                {
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else
                {
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.DarkSeaGreen;
                }
                tempNodoRiga.Tag = 4081;

                // The DB2-labelled child repeats the full-period cashless 2 totals, with the same
                // tag as that group's row.
                tempU32 = evaDts.DB202_TotCashless_F_Num; // 2
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.DB201_TotCashless_F_Val; // 2
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format002, strCashless2Partial, false, cVAL1, true, cVAL2, true);

                if (bOnlyUpdateText)
                {
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else
                {
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.DarkSeaGreen;
                }

                tempNodoRiga.Tag = 4101;

                // The TA2-labelled child repeats the full-period TA totals, with the same tag as
                // that group's row.
                tempU32 = evaDts.TA202_TotTA_F_Num; // TA
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.TA201_TotTA_F_Val; // TA
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format002, strTotalPartial, false, cVAL1, true, cVAL2, true);

                if (bOnlyUpdateText)
                {
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else
                {
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.DarkSeaGreen;
                }

                tempNodoRiga.Tag = 4121;

                // ***TOT VEND PARTIAL
                tempS = "P." + strSales;
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "PARTIAL " + strSales;
                }
                strRiga = buildDataAuditSubtree_formatRiga(format001, tempS, false, strNumber, true, strValue, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.DarkSeaGreen;
                rootRiga.ForeColor = Color.White;

                // ***TOT VEND PARTIAL * VA
                tempU32 = evaDts.VA104_Tot_Vend_P_Num; // PARTIAL
                // The partial summary mirrors the full one using the _P fields. Its row tag 4012
                // pairs with 4011 above.
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.VA103_Tot_Vend_P_Val; // PARTIAL
                cVAL2 = tempU32.ToString();
                strRiga = buildDataAuditSubtree_formatRiga(format001, strValueRead, false, cVAL1, true, cVAL2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.DarkSeaGreen;
                rootRiga.ForeColor = Color.SeaGreen;
                rootRiga.Tag = 4012;

                // Restarts the update-mode child index for this row's six children.
                numSubRiga = 0;
                tempU32 = evaDts.VA204_Tot_Test_P_Num; // PARTIAL
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.VA203_Tot_Test_P_Val; // PARTIAL
                cVAL2 = tempU32.ToString();
                // The VA2-labelled child carries the partial test-vend totals VA204 and VA203,
                // tagged like the partial test-vend row.
                strRiga = buildDataAuditSubtree_formatRiga(format002, strValueWrite, false, cVAL1, true, cVAL2, true);

                if (bOnlyUpdateText)
                {
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else
                {
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.DarkSeaGreen;
                }
                tempNodoRiga.Tag = 4032;

                tempU32 = evaDts.VA304_Tot_Free_P_Num; // PARTIAL
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.VA303_Tot_Free_P_Val; // PARTIAL
                cVAL2 = tempU32.ToString();
                // The VA3-labelled child carries the partial free-vend totals VA304 and VA303.
                strRiga = buildDataAuditSubtree_formatRiga(format002, strValuePartialWrite, false, cVAL1, true, cVAL2, true);

                if (bOnlyUpdateText)
                {
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else
                {
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.DarkSeaGreen;
                }
                tempNodoRiga.Tag = 4042;

                tempU32 = evaDts.CA204_TotCash_P_Num; // CASH
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.CA203_TotCash_P_Val; // CASH
                cVAL2 = tempU32.ToString();
                // The CA2-labelled child carries the partial cash totals, tagged like the partial
                // cash row.
                strRiga = buildDataAuditSubtree_formatRiga(format002, strCashPartial, false, cVAL1, true, cVAL2, true);

                if (bOnlyUpdateText)
                {
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else
                {
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.DarkSeaGreen;
                }

                tempNodoRiga.Tag = 4052;

                tempU32 = evaDts.DA204_TotCashless_P_Num; // 1
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.DA203_TotCashless_P_Val; // 1
                cVAL2 = tempU32.ToString();
                // The DA2-labelled child carries the partial cashless 1 totals.
                strRiga = buildDataAuditSubtree_formatRiga(format002, strCashless1Partial, false, cVAL1, true, cVAL2, true);

                if (bOnlyUpdateText)
                {
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else
                {
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.DarkSeaGreen;
                }
                tempNodoRiga.Tag = 4082;

                tempU32 = evaDts.DB204_TotCashless_P_Num; // 2
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.DB203_TotCashless_P_Val; // 2
                cVAL2 = tempU32.ToString();
                // The DB2-labelled child carries the partial cashless 2 totals.
                strRiga = buildDataAuditSubtree_formatRiga(format002, strCashless2Partial, false, cVAL1, true, cVAL2, true);

                if (bOnlyUpdateText)
                {
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else
                {
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.DarkSeaGreen;
                }
                tempNodoRiga.Tag = 4102;

                tempU32 = evaDts.TA204_TotTA_P_Num; // TA
                cVAL1 = tempU32.ToString();
                tempU32 = evaDts.TA203_TotTA_P_Val; // TA
                cVAL2 = tempU32.ToString();
                // The TA2-labelled child carries the partial TA totals.
                strRiga = buildDataAuditSubtree_formatRiga(format002, strTotalPartial, false, cVAL1, true, cVAL2, true);

                if (bOnlyUpdateText)
                {
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else
                {
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.DarkSeaGreen;
                }
                tempNodoRiga.Tag = 4122;

                //**********
                strRiga = buildDataAuditSubtree_formatRiga(format001, strCashRifilling, false, strTotal, true, strPartial, true);
                // Header for the cash-refilling rows. Here the second and third columns are headed
                // total and partial, so each row below puts an _F field in the second column and
                // the matching _P field in the third.
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.SeaGreen;
                rootRiga.ForeColor = Color.White;

                tempU32 = evaDts.CA305_TotCashIn_F; // CASH
                // strM1 and strM2 play the role that cVAL1 and cVAL2 play above, for the total and
                // partial columns.
                string strM1 = tempU32.ToString();
                tempU32 = evaDts.CA301_TotCashIn_P; // CASH
                string strM2 = tempU32.ToString();
                tempS = "CASH>";
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "CASH Collected";
                }
                // Cash-collected row with CA305 as total and CA301 as partial. Its three children
                // follow.
                strRiga = buildDataAuditSubtree_formatRiga(format001, tempS, false, strM1, true, strM2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.SeaGreen;
                rootRiga.ForeColor = Color.LightGreen;
                rootRiga.Tag = 4061;

                // Restarts the update-mode child index for the three children of the
                // cash-collected row.
                numSubRiga = 0;
                tempU32 = evaDts.CA307_TotCashIn_ToTubes_F; // CASH
                strM1 = tempU32.ToString();
                tempU32 = evaDts.CA303_TotCashIn_ToTubes_P; // CASH
                strM2 = tempU32.ToString();
                tempS = ">Tubes";
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "in Tubes";
                }
                // The child for cash sent to the tubes: CA307 total and CA303 partial.
                strRiga = buildDataAuditSubtree_formatRiga(format002, tempS, false, strM1, true, strM2, true);

                if (bOnlyUpdateText)
                {
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else
                {
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.SeaGreen;
                }
                tempNodoRiga.Tag = 4063;

                // The child for cash sent to the cash box: CA306 total and CA302 partial.
                tempU32 = evaDts.CA306_TotCashIn_ToCashbox_F; // CASH
                strM1 = tempU32.ToString();
                tempU32 = evaDts.CA302_TotCashIn_ToCashbox_P; // CASH
                strM2 = tempU32.ToString();
                tempS = ">CBox";
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "in CashBox";
                }
                strRiga = buildDataAuditSubtree_formatRiga(format002, tempS, false, strM1, true, strM2, true);

                if (bOnlyUpdateText)
                {
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else
                {
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.SeaGreen;
                }
                tempNodoRiga.Tag = 4062;

                // The child for banknotes: CA308 total and CA304 partial.
                tempU32 = evaDts.CA308_TotCashIn_Bill_F; // CASH
                strM1 = tempU32.ToString();
                tempU32 = evaDts.CA304_TotCashIn_Bill_P; // CASH
                strM2 = tempU32.ToString();
                tempS = ">Bills";
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "in Banknotes";
                }
                strRiga = buildDataAuditSubtree_formatRiga(format002, tempS, false, strM1, true, strM2, true);

                if (bOnlyUpdateText)
                {
                    rootRiga.Nodes[numSubRiga].Text = strRiga;
                    tempNodoRiga = rootRiga.Nodes[numSubRiga++];
                }
                else
                {
                    tempNodoRiga = rootRiga.Nodes.Add(strRiga);
                    tempNodoRiga.ForeColor = Color.SeaGreen;
                }
                tempNodoRiga.Tag = 4064;

                // Cash paid out is a top-level row, not a child. Only its ForeColor is set, so its
                // background is whatever buildDataAuditSubtree_addNode leaves.
                tempU32 = evaDts.CA403_TotCashOut_F; // CASH
                strM1 = tempU32.ToString();
                tempU32 = evaDts.CA401_TotCashOut_P; // CASH
                strM2 = tempU32.ToString();
                tempS = "<CASH";
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "CASH out";
                }
                // Formatted with format001 because it is placed through addNode like the other
                // top-level rows.
                strRiga = buildDataAuditSubtree_formatRiga(format001, tempS, false, strM1, true, strM2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.ForeColor = Color.SeaGreen;
                rootRiga.Tag = 4071;

                // Manually paid-out cash, also a top-level row: CA404 total and CA402 partial.
                tempU32 = evaDts.CA404_TotCashOutMan_F; // CASH
                strM1 = tempU32.ToString();
                tempU32 = evaDts.CA402_TotCashOutMan_P; // CASH
                strM2 = tempU32.ToString();
                tempS = "<CMan";
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "CASH out manually";
                }
                strRiga = buildDataAuditSubtree_formatRiga(format001, tempS, false, strM1, true, strM2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.ForeColor = Color.SeaGreen;
                rootRiga.Tag = 4072;

                //**********
                strRiga = buildDataAuditSubtree_formatRiga(format001, strCashlessRifilling, false, strTotal, true, strPartial, true);
                // Header for the cashless-recharge rows, again with total and partial as column
                // titles.
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.BackColor = Color.SeaGreen;
                rootRiga.ForeColor = Color.White;

                // Cashless 1 recharge row: DA401 value in the total column and DA402 value in the
                // partial column. No count is shown here.
                tempU32 = evaDts.DA401_TotCashlessCharged_F_Val;
                strM1 = tempU32.ToString();
                tempU32 = evaDts.DA402_TotCashlessCharged_P_Val;
                strM2 = tempU32.ToString();
                tempS = ">CL 1";
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "CASHLESS#1 recharge";
                }
                strRiga = buildDataAuditSubtree_formatRiga(format001, tempS, false, strM1, true, strM2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.ForeColor = Color.SeaGreen;
                rootRiga.Tag = 4091;

                // Cashless 2 recharge row: DB401 total and DB402 partial.
                tempU32 = evaDts.DB401_TotCashlessCharged_F_Val;
                strM1 = tempU32.ToString();
                tempU32 = evaDts.DB402_TotCashlessCharged_P_Val;
                strM2 = tempU32.ToString();
                tempS = ">CL 2";
                if (VMCConfig.isScreen_LCD43i()) {
                    tempS = "CASHLESS#2 recharge";
                }
                strRiga = buildDataAuditSubtree_formatRiga(format001, tempS, false, strM1, true, strM2, true);
                rootRiga = buildDataAuditSubtree_addNode(bOnlyUpdateText, root, ref numRiga, strRiga);
                rootRiga.ForeColor = Color.SeaGreen;
                rootRiga.Tag = 4111;

                #endregion

                // Resumes redrawing so that all rows added or rewritten above appear at once. It
                // is reached only when parsing succeeded, matching the BeginUpdate above.
                treeViewProg.EndUpdate();
            }
        }
        #endregion
    }
}
