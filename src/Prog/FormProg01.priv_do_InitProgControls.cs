/*
 * Sets up the programming form's parameter editor for the tree entry that has just been selected.
 * It first hides every editor control. It then works out the description, unit and stored value
 * for calibration factors and ignition parameters. Next it shows and places a numeric box, combo
 * box, text field or action button according to the element's display kind and key. Selection-name
 * and audit-field tree nodes then override the description and combo, and a final pass lays out
 * the button against whichever control is still visible; the element list myProgEl, indexed by
 * GetIndexSelected(), is read and written throughout.
 */
using System;
using System.Windows.Forms;

namespace galneTra.Prog
{
    public partial class FormProg01 : FormWithReturnCode
    {
        // setup che viene fatta quando viene scelto un elemento dell'albero....
        private void priv_do_InitProgControls()
        {
            int selNum;
            int arrayIndex;
            int valveSpeed;
            eUnitaMisuraAccensione unitaMisura;
            String productName;
            byte devID;
            // Starts at zero so that a tree node with a null Tag falls outside both the
            // selection-name and audit-field tag ranges tested below.
            int tag_node = 0;
            // si nasconde tutto
            panelSpareUnoEDue.Visible = false;
            // Every editor control starts hidden, so each branch below only has to turn on what it
            // needs and nothing stays visible from the previously selected entry.
            labelUnitaMisura.Visible = false;
            labelParamNumAsDecimal.Visible = false;
            paramCombo.Visible = false;
            paramNumeric.Visible = false;
            paramButton.Visible = false;
            // Re-enables the button, because the FreeVend branch can disable it for a preselection
            // and the disabled state would otherwise carry over to the next entry.
            paramButton.Enabled = true;
            paramString.Visible = false;
            // Product calibration-factor entries occupy the half-open tag range from
            // TAGINDEX_FCONVP_START up to, but not including, TAGINDEX_FCONVP_END.
            if ((GetIndexSelected() >= TAGINDEX_FCONVP_START) && (GetIndexSelected() < TAGINDEX_FCONVP_END))
            {
                arrayIndex = myProgEl[GetIndexSelected()].ArrayIndex;
                productName = getVMCDataFile().VMCGen.ProductsName[arrayIndex];

                // The device id is kept as text in the element's first additional parameter;
                // int.Parse throws on non-numeric text, and the unchecked cast to byte keeps only
                // the low 8 bits, so 300 would become 44.
                devID = (byte)int.Parse(myProgEl[GetIndexSelected()].getAdditionalParam1());
                // When the factor cannot be set, only an explanatory description is written and
                // the element value is left as it was; the numeric box stays hidden.
                if (canConversionFactorPBeSet(devID) == false)
                {
                    // Picks between the two refusal messages: a device recognised as an espresso
                    // ignition gets the product-specific text, any other device gets the generic
                    // "not used" text.
                    if (getVMCDataFile().isIgnition_Espresso(devID))
                    {
                        labelParamDesc.Text = "You can't set calibration factor for " + productName + " because this machine does not has Variflex";
                    }
                    else
                    {
                        labelParamDesc.Text = "You can't set calibration factor for this product because it's not used";
                    }
                }
                else
                {
                    // Settable case: writes the description for this product index and prepares
                    // the numeric box with the grams unit before the value is computed.
                    labelParamDesc.Text = priv_getDescrizioneFattoreCalibrazioneP(arrayIndex);
                    priv_setupParanNumericAndShowHideUnitaMisura(eUnitaMisuraAccensione.grammi);
                    // per semplificare la stampa moltiplico il fattore di conversione per 10, così il valore in grammi è 10 volte maggiore rispetto a T/10
                    myProgEl[GetIndexSelected()].value = getVMCDataFile().VMCGen.getConversionFactorP(arrayIndex).calcQuantitaInGrammiProdotta_time_sec((decimal)10.0);
                }
            }
            else if ((GetIndexSelected() >= TAGINDEX_FCONVVH_START) && (GetIndexSelected() < TAGINDEX_FCONVVH_END))
            {
                // The title entry inside the valve range is skipped here, so it gets no
                // description, unit or value from this branch.
                if (myProgEl[GetIndexSelected()].ParamKey != "VMCGen_ConvFactor_ValveH_titolo")
                {
                    // il valore del fattore di conversione varia a seconda se la lettura è fatta rispetto alla velocità normale o rallentata
                    arrayIndex = myProgEl[GetIndexSelected()].ArrayIndex;
                    // The first additional parameter holds the valve speed as an integer, which is
                    // cast straight to eValveSpeed and selects which of the stored factors is
                    // read.
                    valveSpeed = int.Parse(myProgEl[GetIndexSelected()].getAdditionalParam1());
                    labelParamDesc.Text = priv_getDescrizioneFattoreCalibrazioneVH((eValveSpeed)valveSpeed, arrayIndex);

                    // Sets the millilitre unit first and then the integer combo/numeric setup; the
                    // value written next uses the same 10-second scaling as the product factor.
                    priv_setupParanNumericAndShowHideUnitaMisura(eUnitaMisuraAccensione.millilitri);
                    priv_setupComboParamNumericAsInt();

                    // per semplificare la stampa moltiplico il fattore di conversione per 10, così il valore in MILLILITRI è 10 volte maggiore rispetto a T/10
                    myProgEl[GetIndexSelected()].value = getVMCDataFile().VMCGen.getSingleConversionFactorVH((eValveSpeed)valveSpeed, arrayIndex).calcQuantitaInMlProdotta_time_sec((decimal)10.0);

                    // Debug trace only; it reads the same factor again and prints its per-10
                    // internal figure alongside the speed and index.
                    Globals.DEBUGMSG("VH" + arrayIndex.ToString() + ": speed=" + ((eValveSpeed)valveSpeed).ToString() + ", f=" + getVMCDataFile().VMCGen.getSingleConversionFactorVH((eValveSpeed)valveSpeed, arrayIndex).internal_get_ml_sec_per_10().ToString());
                }
            }
            else if (myProgEl[GetIndexSelected()].ParamKey == "VMCSelections_DurationTime")
            {
                // caso particolare di Param0 (Duration)
                // l'unità di misura dipende dal tipo di device a cui è associata l'accensione
                selNum = myProgEl[GetIndexSelected()].SelNum - 1;
                // SelNum on the element is 1-based while VMCSelections is 0-based, hence the minus
                // one above; ArrayIndex picks the ignition within that selection.
                arrayIndex = myProgEl[GetIndexSelected()].ArrayIndex;
                // The unit for the duration depends on the device the ignition drives, so it is
                // asked of the data file rather than fixed.
                unitaMisura = getVMCDataFile().determinaUnitaMisuraParametroAccensione(selNum, arrayIndex, eParametroAccensione.duration);
                priv_setupParanNumericAndShowHideUnitaMisura(unitaMisura);
                // The helper returns the value to show and the numeric box is then loaded with it,
                // after the unit setup so the box is already configured.
                myProgEl[GetIndexSelected()].value = priv_setDescriptionForAccensione(selNum, arrayIndex, eParametroAccensione.duration);
                priv_setParamNumericValue(myProgEl[GetIndexSelected()].value);
            }
            else if (myProgEl[GetIndexSelected()].ParamKey == "VMCSelections_SelParam1")
            {
                // caso particolare di SelParam1
                // quello in formato Espresso è gestito nel paramNumeric con la sua unità di misura
                // quello delle altre macchine è gestito come valore grezzo
                selNum = myProgEl[GetIndexSelected()].SelNum - 1;
                arrayIndex = myProgEl[GetIndexSelected()].ArrayIndex;
                // Reads the device id of this ignition straight from the selection, unlike the
                // calibration branch which parses it from the element's text parameter.
                devID = getVMCDataFile().VMCSelections[selNum].DeviceID[arrayIndex];
                if (getVMCDataFile().isIgnition_Espresso(devID))
                {
                    // Espresso ignitions show param1 with a real unit, so the same
                    // unit-plus-description path as the duration entry is used.
                    unitaMisura = getVMCDataFile().determinaUnitaMisuraParametroAccensione(selNum, arrayIndex, eParametroAccensione.param1);
                    priv_setupParanNumericAndShowHideUnitaMisura(unitaMisura);
                    myProgEl[GetIndexSelected()].value = priv_setDescriptionForAccensione(selNum, arrayIndex, eParametroAccensione.param1);
                    // Caches whatever text the description label now shows on the element, so
                    // later visits and the non-espresso path have a description to reuse.
                    myProgEl[GetIndexSelected()].labelDesc = labelParamDesc.Text;
                    priv_setParamNumericValue(myProgEl[GetIndexSelected()].value);
                }
                else
                {
                    // Non-espresso devices show param1 as a plain integer: the cached description
                    // is reused and the raw stored value is converted to decimal for the box.
                    priv_setupComboParamNumericAsInt();
                    labelParamDesc.Text = myProgEl[GetIndexSelected()].labelDesc;
                    myProgEl[GetIndexSelected()].value = (decimal)getVMCDataFile().VMCSelections[selNum].getIgnitionParam1(arrayIndex).viewAs_raw();
                    priv_setParamNumericValue(myProgEl[GetIndexSelected()].value);
                }
            }
            else
            {
                // Every other element uses the plain integer setup and its own stored description.
                priv_setupComboParamNumericAsInt();
                labelParamDesc.Text =  myProgEl[GetIndexSelected()].labelDesc;
            }
            // Display stage: the element's display kind decides which control becomes visible, and
            // the key then refines its layout and the button beside it.
            switch (myProgEl[GetIndexSelected()].whatToShow)
            {
                case ProgEl.eShow.numericUpDown:
                    {
                        paramNumeric.Visible = true;
                        // Read-only, range and value come from the element; the range is set
                        // before the value is written so the value is loaded against the element's
                        // own limits.
                        paramNumeric.ReadOnly = myProgEl[GetIndexSelected()].readOnly;
                        paramNumeric.Maximum = myProgEl[GetIndexSelected()].MaxVal;
                        paramNumeric.Minimum = myProgEl[GetIndexSelected()].MinVal;
                        // Default placement for numeric entries is just inside the left margin
                        // with size 100; some keys below move or resize it again.
                        priv_setParamNumericPosAndSize(Margin_Left + 2, 100);
                        priv_setParamNumericValue(myProgEl[GetIndexSelected()].value);
                        switch (myProgEl[GetIndexSelected()].ParamKey)
                        {
                            case "VMCPay_EVADTS_Param_0":
                            case "VMCPay_EVADTS_Param_1":
                            case "VMCPay_EVADTS_Param_2":
                                // specializzo le caratteristiche dei parametri 0, 1 e 2 per EVADTS
                                priv_setParamNumericPosAndSize(Margin_Left + 2, 200);
                                priv_setParamNumericValue(myProgEl[GetIndexSelected()].value);
                                break;
                            case "VMCGen_ConvFactor_Prod":
                                // Repeats the settability test from the top of the method so the
                                // button stays hidden when the factor cannot be set.
                                devID = (byte)int.Parse(myProgEl[GetIndexSelected()].getAdditionalParam1());
                                if (canConversionFactorPBeSet(devID) == false)
                                    paramButton.Visible = false;
                                else
                                {
                                    // Both calibration factor keys pass false here, while the
                                    // duration and espresso param1 keys below pass true.
                                    priv_showComboNumericAndBtnTestAndUnitaMisura(false);
                                    paramButton.Text = "OK";
                                    paramButton.Text += " (8)";
                                }
                                break;
                            case "VMCGen_ConvFactor_ValveH":
                                priv_showComboNumericAndBtnTestAndUnitaMisura(false);
                                paramButton.Text = "OK";
                                paramButton.Text += " (8)";
                                break;
                            case "VMCSelections_AddAccensione":
                                // ADD and REMOVE place a 100-wide button 30 pixels right of the
                                // numeric box on the same row; the final layout pass at the end of
                                // the method can move it again.
                                paramButton.Visible = true;
                                paramButton.Width = 100;
                                paramButton.Top = paramNumeric.Top;
                                paramButton.Left = paramNumeric.Left + paramNumeric.Width + 30;
                                paramButton.Text = "ADD";
                                paramButton.Text += " (7)";
                                break;
                            case "VMCSelections_RemoveAccensione":
                                paramButton.Visible = true;
                                paramButton.Width = 100;
                                paramButton.Top = paramNumeric.Top;
                                paramButton.Left = paramNumeric.Left + paramNumeric.Width + 30;
                                paramButton.Text = "REMOVE";
                                paramButton.Text += " (7)";
                                break;
                            case "VMCSelections_DurationTime":
                                priv_showComboNumericAndBtnTestAndUnitaMisura(true);
                                break;
                            case "VMCSelections_DelayTime":
                                // The unit label sits 2 pixels right of the numeric box and is
                                // centred vertically: a box 30 high with a label 20 high gives an
                                // offset of 5.
                                labelUnitaMisura.Left = paramNumeric.Left + paramNumeric.Width + 2;
                                labelUnitaMisura.Top = paramNumeric.Top + (paramNumeric.Height - labelUnitaMisura.Height) / 2;
                                labelUnitaMisura.Text = "dSec";
                                labelUnitaMisura.Visible = true;
                                break;
                            case "VMCSelections_SelParam1":
                                // SelNum is converted to a 0-based index inline here, matching the
                                // earlier param1 branch, so both branches agree on which device is
                                // tested.
                                selNum = myProgEl[GetIndexSelected()].SelNum;
                                arrayIndex = myProgEl[GetIndexSelected()].ArrayIndex;
                                if (getVMCDataFile().isIgnition_Espresso(getVMCDataFile().VMCSelections[selNum - 1].DeviceID[arrayIndex]))
                                {
                                    priv_showComboNumericAndBtnTestAndUnitaMisura(true);
                                }
                                break;
                            case "VMCAdv_SelEspressoWarmupDuration":
                            case "VMCAdv_SelEvHotWarmupTest":
                                // Warm-up entries only add a translated Test button; its placement
                                // is left to the final layout pass.
                                paramButton.Visible = true;
                                paramButton.Text = TRANSLATE(eMsgProg.Test);
                                paramButton.Text += " (7)";
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case ProgEl.eShow.combo:
                    {
                        // Tag is unboxed as int, so a node whose Tag is set to any other type
                        // throws here.
                        if (treeViewProg.SelectedNode.Tag != null) tag_node = (int)treeViewProg.SelectedNode.Tag;
                        // The combo is filled only when the node is outside both the open
                        // selection-name range and the open audit-field range; those nodes get
                        // their combo or description after this switch.
                        if ((tag_node <= TAGINDEX_NODE_SELNAME || tag_node >= TAGINDEX_NODE_SELNAME_MAX) && (tag_node <= TAGINDEX_NODE_AUDITFIELD || tag_node >= TAGINDEX_NODE_AUDITFIELD_MAX))
                        {
                            paramCombo.Visible = true;
                            paramCombo.Enabled = !myProgEl[GetIndexSelected()].readOnly;
                            // Items are rebuilt on every selection; ComboValues must be at least
                            // as long as ComboLabels, since it is indexed with the same counter.
                            paramCombo.Items.Clear();
                            for (int c = 0; c < myProgEl[GetIndexSelected()].ComboLabels.Length; c++)
                            {
                                paramCombo.Items.Add(myProgEl[GetIndexSelected()].ComboLabels[c]);
                                // The entry whose value equals the element's value is selected;
                                // with duplicate values the last match wins, and with no match
                                // this loop sets no index.
                                if (myProgEl[GetIndexSelected()].value == myProgEl[GetIndexSelected()].ComboValues[c])
                                {
                                    paramCombo.SelectedIndex = c;
                                }
                            }
                        }

                        switch (myProgEl[GetIndexSelected()].ParamKey)
                        {
                            case "VMCAdv_LanguageCode":
                                // Same range guard as above, so the Refresh button only appears
                                // when the language combo itself was shown.
                                if ((tag_node <= TAGINDEX_NODE_SELNAME || tag_node >= TAGINDEX_NODE_SELNAME_MAX) && (tag_node <= TAGINDEX_NODE_AUDITFIELD || tag_node >= TAGINDEX_NODE_AUDITFIELD_MAX))
                                {
                                    paramButton.Text = "Refresh";
                                    paramButton.Text += " (7)";
                                    // On the LCD43i screen the button sits 30 pixels right of the
                                    // combo on the same row; otherwise it goes 5 pixels below,
                                    // right-aligned with the combo.
                                    if (VMCConfig.isScreen_LCD43i())
                                    {
                                        paramButton.Top = paramCombo.Top;
                                        paramButton.Left = paramCombo.Right + 30;
                                    }
                                    else
                                    {
                                        paramButton.Top = paramCombo.Bottom + 5;
                                        paramButton.Left = paramCombo.Right - paramButton.Width;
                                    }
                                    paramButton.Visible = true;
                                }
                                break;
                            case "VMCSelections_SelType":
                                // caso particolare selezioni
                                selNum = myProgEl[GetIndexSelected()].SelNum;
                                // Clamps SelNum to the array length and then makes it 0-based, so
                                // 0 maps to index 0 and any value above the length L maps to L-1.
                                if (selNum > getVMCDataFile().VMCSelections.Length) selNum = getVMCDataFile().VMCSelections.Length;
                                if (selNum > 0) selNum -= 1;
                                eVMCSelectionType tipoSel = getVMCDataFile().VMCSelections[selNum].getSelectionType();
                                // Inactive, washing and preselection types leave the spare panel
                                // hidden; every other type shows it.
                                switch (tipoSel)
                                {
                                    case eVMCSelectionType.notActive:
                                    case eVMCSelectionType.washing:
                                    case eVMCSelectionType.presel:
                                        break;
                                    default:
                                        // The panel is moved to the bottom of the page before it
                                        // is shown and filled with the selection's two spare
                                        // values.
                                        priv_movePanelToBottomPage(panelSpareUnoEDue);
                                        panelSpareUnoEDue.Visible = true;
                                        labelPrezzoSpare1.Text = labelPrezzoSpare2.Text = TRANSLATE(eMsgProg.SelPrice);
                                        numericSpare1.Value = getVMCDataFile().VMCSelections[selNum].SelSpare1;
                                        // Spare prices come from positions 4 and 5 of the
                                        // selection's price array, so that array needs at least
                                        // six entries.
                                        numericPrezzoSpare1.Value = getVMCDataFile().VMCSelections[selNum].Prices[4];
                                        numericSpare2.Value = getVMCDataFile().VMCSelections[selNum].SelSpare2;
                                        numericPrezzoSpare2.Value = getVMCDataFile().VMCSelections[selNum].Prices[5];
                                        // Called after the panel is filled, so the type-change
                                        // handler works on the values just loaded.
                                        priv_onSelectionTypeChanged();
                                        break;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case ProgEl.eShow.message:
                    paramString.Visible = true;
                    // Reading valueString may throw; the field then shows "x" instead of failing
                    // the whole setup.
                    try
                    {
                        paramString.Text = myProgEl[GetIndexSelected()].valueString;
                    }
                    catch (Exception)
                    {
                        paramString.Text = "x";
                    }
                    break;
                case ProgEl.eShow.action:
                    // Marks an operation as running; the branches below clear it, except a
                    // successful DateTime_Save and any key with no branch here, which leave it
                    // set.
                    OperationActive = true;
                    paramNumeric.Maximum = myProgEl[GetIndexSelected()].MaxVal;
                    paramNumeric.Minimum = myProgEl[GetIndexSelected()].MinVal;
                    if (myProgEl[GetIndexSelected()].ParamKey == "DateTime_Save")
                    {
                        labelParamDesc.Text = TRANSLATE(eMsgProg.DateTimeSave_Desc);
                        DateTime dt;
                        try
                        {
                            // The date comes from the six elements just before the selected one,
                            // at offsets 7 down to 2 (year, month, day, hour, minute, second); the
                            // year is stored offset from 2000 and the element one position back is
                            // not read.
                            dt = new DateTime((int)myProgEl[GetIndexSelected() - 7].value + 2000,
                                                (int)myProgEl[GetIndexSelected() - 6].value,
                                                (int)myProgEl[GetIndexSelected() - 5].value,
                                                (int)myProgEl[GetIndexSelected() - 4].value,
                                                (int)myProgEl[GetIndexSelected() - 3].value,
                                                (int)myProgEl[GetIndexSelected() - 2].value);
                            // An impossible combination such as month 13 makes the DateTime
                            // constructor throw, which lands in the catch below.
                            getVMCStatus().LastSetDateFlag = DateChange.SetmyWinCeDate(dt);
                        }
                        catch (Exception)
                        {
                            // On failure an error description is shown and the method returns at
                            // once, skipping the tree-node handling and the button layout at the
                            // end.
                            labelParamDesc.Text = TRANSLATE(eMsgProg.DateTimeError1);
                            OperationActive = false;
                            return;
                        }

                        // comunico al VMC la nuova data
                        getVMCCom().RequestSetDateTime = (byte)0x1;
                        Refresh();
                        timerTask.setWhat(TimerTask.eTask.DateTime);
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "FreeVend" ||
                        myProgEl[GetIndexSelected()].ParamKey == "FreeVend_AccLess")
                    {
                        paramButton.Visible = true;
                        paramButton.Width = 100;
                        paramButton.Left = Margin_Left + 70;
                        paramButton.Text = TRANSLATE(eMsgProg.Start);
                        paramButton.Text += " (7)";
                        // SelNum is 1-based here too; for a preselection the Start button is shown
                        // but disabled, which the reset at the top of the method undoes on the
                        // next entry.
                        if (getVMCDataFile().VMCSelections[myProgEl[GetIndexSelected()].SelNum - 1].getSelectionType() == eVMCSelectionType.presel)
                            paramButton.Enabled = false;
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "FreeVendStartEvent")
                    {
                        paramNumeric.Visible = true;
                        paramNumeric.ReadOnly = false;
                        paramButton.Visible = true;

                        // Entries with a numeric input and a button beside it share this layout:
                        // the box at left margin plus 105 and a 60-wide button at left margin plus
                        // 185, before the final pass adjusts them.
                        priv_setParamNumericPosAndSize(Margin_Left + 105, 100);
                        paramButton.Width = 60;
                        paramButton.Left = Margin_Left + 185;

                        paramButton.Text = TRANSLATE(eMsgProg.Start);
                        paramButton.Text += " (7)";
                        priv_setParamNumericValue(myProgEl[GetIndexSelected()].value);
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "DeviceTest")
                    {
                        paramNumeric.Visible = true;
                        paramNumeric.ReadOnly = false;
                        paramButton.Visible = true;

                        priv_setParamNumericPosAndSize(Margin_Left + 105, 100);
                        paramButton.Width = 60;
                        paramButton.Left = Margin_Left + 185;

                        paramButton.Text = TRANSLATE(eMsgProg.Test);
                        paramButton.Text += " (7)";
                        // Device test entries whose index is past the number of devices keep the
                        // Test button but hide the numeric box.
                        if (myProgEl[GetIndexSelected()].ArrayIndex >= getVMCDataFile().getNumDevices())
                        {
                            paramNumeric.Visible = false;
                        }
                        priv_setParamNumericValue(myProgEl[GetIndexSelected()].value);
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "FullMachineTest")
                    {
                        paramNumeric.Visible = true;
                        paramNumeric.ReadOnly = false;
                        paramButton.Visible = true;

                        paramButton.Width = 60;
                        paramButton.Left = Margin_Left + 185;

                        paramButton.Text = TRANSLATE(eMsgProg.Test);
                        paramButton.Text += " (7)";
                        // Full machine test always starts from 0 and does not reposition the
                        // numeric box, so it keeps its previous position.
                        priv_setParamNumericValue(0);
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "Washing")
                    {
                        paramButton.Visible = true;
                        paramButton.Width = 100;
                        paramButton.Left = Margin_Left + 70;
                        paramButton.Text = TRANSLATE(eMsgProg.Start);
                        paramButton.Text += " (7)";
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "LavaggioSanitario")
                    {
                        paramNumeric.Visible = true;
                        paramNumeric.ReadOnly = false;
                        paramButton.Visible = true;

                        priv_setParamNumericPosAndSize(Margin_Left + 105, 100);
                        paramButton.Width = 60;
                        paramButton.Left = Margin_Left + 185;
                        paramButton.Text = TRANSLATE(eMsgProg.Start);
                        paramButton.Text += " (7)";
                        priv_setParamNumericValue(myProgEl[GetIndexSelected()].value);

                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "DecounterReset")
                    {
                        // Reset-style entries share one layout: an 80-wide translated Reset button
                        // at left margin plus 140, with no numeric input.
                        paramButton.Visible = true;
                        paramButton.Width = 80;
                        paramButton.Left = Margin_Left + 140;
                        paramButton.Text = TRANSLATE(eMsgProg.Reset);
                        paramButton.Text += " (7)";
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "DA_PartialReset" ||
                             myProgEl[GetIndexSelected()].ParamKey == "DA_FullReset" ||
                             myProgEl[GetIndexSelected()].ParamKey == "EventLog_Reset" ||
                             myProgEl[GetIndexSelected()].ParamKey == "LogLavaggi_Reset")
                    {
                        paramButton.Visible = true;
                        paramButton.Width = 80;
                        paramButton.Left = Margin_Left + 140;
                        paramButton.Text = TRANSLATE(eMsgProg.Reset);
                        paramButton.Text += " (7)";
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "DA_ClearFC")
                    {
                        paramButton.Visible = true;
                        paramButton.Width = 80;
                        paramButton.Left = Margin_Left + 140;
                        paramButton.Text = TRANSLATE(eMsgProg.Reset);
                        paramButton.Text += " (7)";
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "VMCPay_MDBCoinEject")
                    {
                        // Coin eject shows an editable number and an Eject button; the numeric box
                        // keeps its ReadOnly setting from whatever element set it last.
                        paramNumeric.Visible = true;
                        paramButton.Visible = true;

                        priv_setParamNumericPosAndSize(Margin_Left + 2, 100);
                        paramButton.Width = 60;
                        paramButton.Left = Margin_Left + 125;
                        paramButton.Text = TRANSLATE(eMsgProg.Eject);
                        paramButton.Text += " (7)";
                        priv_setParamNumericValue(myProgEl[GetIndexSelected()].value);
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "VMCPay_MDBTubesStatus")
                    {
                        // The tubes status text is shown once now and the timer task is switched
                        // to fetch it again.
                        labelParamDesc.Text = Get_MDB_TubesStatusString();
                        timerTask.setWhat(TimerTask.eTask.fetchMDBTubeStatus);
                        OperationActive = false;
                    }
                    else if ((myProgEl[GetIndexSelected()].ParamKey == "VMCPay_MassSetPrice") || (myProgEl[GetIndexSelected()].ParamKey == "VMCPay_MassSetCupDiscount"))
                    {
                        // Mass price and mass cup discount share one layout: number at the left
                        // margin plus 2 and a Set button at left margin plus 125.
                        paramNumeric.Visible = true;
                        paramButton.Visible = true;

                        priv_setParamNumericPosAndSize(Margin_Left + 2, 100);
                        paramButton.Width = 60;
                        paramButton.Left = Margin_Left + 125;
                        paramButton.Text = "Set";
                        paramButton.Text += " (7)";
                        priv_setParamNumericValue(myProgEl[GetIndexSelected()].value);
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "ShowVersionInfo")
                    {
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "GrinderCalibration")
                    {
                        paramNumeric.Visible = true;
                        paramNumeric.ReadOnly = false;
                        paramButton.Visible = true;

                        priv_setParamNumericPosAndSize(Margin_Left + 105, 100);
                        paramButton.Width = 60;
                        paramButton.Left = Margin_Left + 185;

                        paramButton.Text = TRANSLATE(eMsgProg.Test);
                        paramButton.Text += " (7)";
                        
                        decimal dv;
                        // Grinder calibration ignores the element value and preloads a time chosen
                        // by the espresso group type.
                        if (getVMCDataFile().VMCAdv.EspressoGroupType == 3)
                            dv = 60; // 1'
                        else
                            dv = 40; // 40''
                        priv_setParamNumericValue(dv);
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "VMCxxx_Varigrind_Rotation_Grinder")
                    {
                        paramNumeric.Visible = true;
                        paramNumeric.ReadOnly = false;
                        paramButton.Visible = true;

                        priv_setParamNumericPosAndSize(Margin_Left + 105, 100);
                        paramButton.Width = 60;
                        paramButton.Left = Margin_Left + 185;

                        paramButton.Text = TRANSLATE(eMsgProg.Start);
                        paramButton.Text += " (7)";

                        // ArrayIndex 0 selects grinder A and any other index selects grinder B.
                        if (myProgEl[GetIndexSelected()].ArrayIndex == 0)
                        {
                            // grinder A
                            if (getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_A == 0)
                                getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_A = 300;
                            priv_setParamNumericValue(getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_A);
                        }
                        else
                        {
                            // grinder B
                            if (getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_B == 0)
                                getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_B = 300;
                            priv_setParamNumericValue(getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_B);
                        }
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "ModemTest")
                    {
                        paramButton.Visible = true;
                        paramButton.Width = 80;
                        paramButton.Left = Margin_Left + 140;
                        paramButton.Text = TRANSLATE(eMsgProg.Start);
                        paramButton.Text += " (7)";
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "Xtra_EnterProg")
                    {
                        // Entering Xtra programming sends the element value as the command
                        // parameter; the decimal to UInt16 cast throws if the value is negative or
                        // above 65535.
                        getVMCCom().CommandCPUGettType = VMCcom.CommandCPUGettType_XtraCommand;
                        getVMCCom().CommandCPUGettParam = (UInt16)myProgEl[GetIndexSelected()].value;
                        // The request flag is raised after the command type and parameter are
                        // written, so the link picks up both together; the timer task then follows
                        // the Xtra menu.
                        getVMCCom().RequestCPUGett = (byte)0x1;
                        timerTask.setWhat(TimerTask.eTask.XtraMenuProgramming);
                        OperationActive = false;
                    }
                    else if (myProgEl[GetIndexSelected()].ParamKey == "Xtra_ExitProg")
                    {
                        getVMCCom().CommandCPUGettType = VMCcom.CommandCPUGettType_XtraCommand;
                        // Exit sends the fixed parameter 3 rather than the element value and sets
                        // the timer task to none.
                        getVMCCom().CommandCPUGettParam = (UInt16)3;
                        getVMCCom().RequestCPUGett = (byte)0x1;
                        timerTask.setWhat(TimerTask.eTask.None);
                        OperationActive = false;
                    }
                    else if ("VMCAdv_Descaling" == myProgEl[GetIndexSelected()].ParamKey)
                    {
                        paramButton.Visible = true;
                        paramButton.Width = 80;
                        paramButton.Left = Margin_Left + 140;
                        paramButton.Text = TRANSLATE(eMsgProg.Start);
                        paramButton.Text += " (7)";
                        OperationActive = false;
                    }
                    break;
                case ProgEl.eShow.none:
                    break;
            }


            // Tree-node stage: selection-name and audit-field nodes are recognised by their Tag
            // and override the description set above.
            if (treeViewProg.SelectedNode.Tag != null)
            {
                tag_node = (int)treeViewProg.SelectedNode.Tag;
                // Both bounds are exclusive, matching the guard used when filling the combo
                // earlier.
                if (tag_node > TAGINDEX_NODE_SELNAME && tag_node < TAGINDEX_NODE_SELNAME_MAX)
                {
                    labelParamDesc.Visible = true;
                    labelParamDesc.Text = "Choose drink name and press button (7) for change";
                    // The position of the matching tag in TAGINDEX_INIZIO_SELEZIONE gives the
                    // selection number as i + 1, so the first entry is selection 1.
                    for (var i = 0; i < TAGINDEX_INIZIO_SELEZIONE.Length; i++)
                    {
                        if (tag_node == TAGINDEX_INIZIO_SELEZIONE[i])
                        {
                            string selName = getVMCDataFile().GetSelectionDisplayName((byte)(i + 1));
                            paramCombo.Visible = true;
                            paramCombo.Items.Clear();
                            // The name list has no count; it is read until TRANSLATE_SELECTION
                            // returns an empty string.
                            for (int x = 0; ; x++)
                            {
                                string vocedaKbd = TRANSLATE_SELECTION(x);
                                if (vocedaKbd == "") break;
                                paramCombo.Items.Add(vocedaKbd);
                                // Item x was added just before this test, so index x always
                                // exists; if a name repeats, the last matching entry is selected.
                                if (selName == vocedaKbd)
                                    paramCombo.SelectedIndex = x;
                            }
                            // The Change button is shown only when at least one name was listed,
                            // using the same LCD43i-dependent placement as the language Refresh
                            // button.
                            if (paramCombo.Items.Count > 0)
                            {
                                paramButton.Text = "Change";
                                paramButton.Text += " (7)";
                                if (VMCConfig.isScreen_LCD43i())
                                {
                                    paramButton.Top = paramCombo.Top;
                                    paramButton.Left = paramCombo.Right + 30;
                                }
                                else
                                {
                                    paramButton.Top = paramCombo.Bottom + 5;
                                    paramButton.Left = paramCombo.Right - paramButton.Width;
                                }
                                paramButton.Visible = true;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    if (tag_node > TAGINDEX_NODE_AUDITFIELD && tag_node < TAGINDEX_NODE_AUDITFIELD_MAX)
                    {
                        // The offset from the audit base tag picks the message: a tag 3 above
                        // TAGINDEX_NODE_AUDITFIELD shows audit message 3, and the exclusive bound
                        // means the offset is at least 1.
                        int auditIndex = tag_node - TAGINDEX_NODE_AUDITFIELD;
                        labelParamDesc.Visible = true;
                        labelParamDesc.Text = TRANSLATE((eMsgAudit)auditIndex);
                    }
                }
            }
            // Final layout: whenever the button is visible its width is set to the numeric box
            // width, replacing the widths given in the branches above.
            if (paramButton.Visible)
            {
                int gapX = 30;
                paramButton.Width = paramNumeric.Width;
                // Next to a numeric box the gap is 30 pixels on LCD43i and 15 otherwise; when the
                // unit label is shown, the button goes 15 pixels right of the label instead.
                if (paramNumeric.Visible)
                {
                    if (VMCConfig.isScreen_LCD43i() == false)
                        gapX = gapX / 2;
                    paramButton.Top = paramNumeric.Top;
                    if (labelUnitaMisura.Visible)
                        paramButton.Left = labelUnitaMisura.Right + 15;
                    else
                        paramButton.Left = paramNumeric.Right + gapX;
                }
                else
                {
                    // With only the combo visible, the button moves beside it on LCD43i and
                    // otherwise keeps the position set earlier.
                    if (paramCombo.Visible)
                    {
                        if (VMCConfig.isScreen_LCD43i())
                        {
                            paramButton.Top = paramCombo.Top;
                            paramButton.Left = paramCombo.Right + gapX;
                        }
                    }
                    else
                    {
                        // With neither control visible the button is centred: on a 480-wide screen
                        // with a 100-wide box it goes to 190.
                        paramButton.Top = paramNumeric.Top;
                        paramButton.Left = (VMCConfig.getScreenW() - paramNumeric.Width) / 2;
                    }
                }
            }
        }
    }
}
