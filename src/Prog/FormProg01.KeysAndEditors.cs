/*
 * Applies edits from the programming form's numeric, combo and text editors, and from the machine
 * keypad, to the selected programming element (myProgEl at GetIndexSelected()) and to the VMC data
 * file. Each editor handler first stores the new value in the element when SaveEnabled is set. It
 * then switches on the element's ParamKey to copy the value into getVMCDataFile(), snapping or
 * rounding it where the stored form differs, and writing the adjusted value back to the control.
 * KeyHandler turns keypad codes into tree navigation through synthetic arrow key events, into
 * plus/minus steps scaled from 1 up to 1000000, or into button clicks. It drops keys while an
 * operation or a timer task other than fetchMDBTubeStatus is running. Changing a selection's
 * ignition count saves all nodes, changes the selection and rebuilds the tree, so element indexes
 * must be read again afterwards.
 */
namespace galneTra.Prog {
    using System;
    using System.Windows.Forms;
    using calvivelCommonLib;
    using Newtonsoft.Json;
    using calvivelCustomControls;

    public partial class FormProg01 : FormWithReturnCode {

        /// <summary>
        /// analizza il controllo corrente per estrarne il valore
        /// e lo salva nel DataModel
        /// </summary>
        private void paramNumeric_ValueChanged(object sender, System.EventArgs e) {
            // Read-only elements reject the edit: the stored value is pushed back onto the numeric
            // control and nothing reaches the data file.
            if (myProgEl[GetIndexSelected()].readOnly) {
                priv_setParamNumericValue(myProgEl[GetIndexSelected()].value);
                return;
            }
            // leggo il vecchio valore
            decimal fOldValue = this.myProgEl[this.GetIndexSelected()].value;
            // leggo la posizione corrente del numeric up down e la associo
            // al valore della variabile
            decimal fNewValue = priv_getParamNumericValue();
            // The element keeps the new value only when SaveEnabled is set. Most cases below still
            // use fNewValue directly, while the Calib cases read the element value instead.
            if (SaveEnabled) this.myProgEl[this.GetIndexSelected()].value = fNewValue;
            // aggiorno il valore sul label
            this.priv_updateParamNumericLabel();
            // Copies the value into the data file field that matches the element's ParamKey. Keys
            // not listed here only update the element and its label.
            switch (myProgEl[GetIndexSelected()].ParamKey) {
                case "VMCSelections_DelayTime": {
                        // SelNum is 1-based, so 1 is subtracted to index VMCSelections. ArrayIndex
                        // is used unchanged as the index into the per-ignition arrays.
                        int iSelNum = myProgEl[GetIndexSelected()].SelNum-1;
                        int iIndex = myProgEl[GetIndexSelected()].ArrayIndex;
                        getVMCDataFile().VMCSelections[iSelNum].DelayTime[iIndex] = (ushort)(fNewValue);
                    }
                    break;
                case "VMCSelections_ProductVar": {
                        int iSelNum = myProgEl[GetIndexSelected()].SelNum-1;
                        int iIndex = myProgEl[GetIndexSelected()].ArrayIndex;
                        getVMCDataFile().VMCSelections[iSelNum].ProductVar[iIndex] = (byte)(fNewValue);
                    }
                    break;
                // Nothing is written here for the two conversion-factor keys. In KeyHandler, key 8
                // on these keys triggers paramButton instead.
                case "VMCGen_ConvFactor_Prod":
                case "VMCGen_ConvFactor_ValveH":
                    break;
                case "VMCxxx_CalibP":
                    // The calibration values are stored as sbyte, taken from the element value
                    // rather than from fNewValue.
                    getVMCDataFile().VMCxxx.CalibP[myProgEl[GetIndexSelected()].ArrayIndex] = (sbyte)myProgEl[GetIndexSelected()].value;
                    break;
                case "VMCxxx_CalibVH":
                    getVMCDataFile().VMCxxx.CalibVH[myProgEl[GetIndexSelected()].ArrayIndex] = (sbyte)myProgEl[GetIndexSelected()].value;
                    break;
                case "VMCxxx_CalibVC":
                    getVMCDataFile().VMCxxx.CalibVC[myProgEl[GetIndexSelected()].ArrayIndex] = (sbyte)myProgEl[GetIndexSelected()].value;
                    break;
                case "VMCxxx_CalibEspressoPump":
                    getVMCDataFile().VMCxxx.CalibEspressoPump = (sbyte)myProgEl[GetIndexSelected()].value;
                    break;
                case "VMCTouch.ButtonW":
                    getVMCDataFile().VMCTouch.ButtonW = (ushort)fNewValue;
                    break;
                case "VMCTouch.ButtonH":
                    getVMCDataFile().VMCTouch.ButtonH = (ushort)fNewValue;
                    break;
                case "VMCAdv_Varigrind_SelReference_Grinder":
                    // ArrayIndex 0 selects grinder A; any other index selects grinder B.
                    if (myProgEl[GetIndexSelected()].ArrayIndex == 0) {
                        getVMCDataFile().VMCAdv.Varigrind_SelReference_Grinder_A = (byte)fNewValue;
                    } else {
                        getVMCDataFile().VMCAdv.Varigrind_SelReference_Grinder_B = (byte)fNewValue;
                    }
                    break;
                case "VMCxxx_Varigrind_FlowDefault":
                    // Setting a default flow also zeroes the matching audit varigrind counter and
                    // writes the counter file at once, so every change of this value persists its
                    // own counter reset.
                    if (myProgEl[GetIndexSelected()].ArrayIndex == 0) {
                        getVMCDataFile().VMCxxx.Varigrind_FlowDefault_A = (ushort)fNewValue;
                        getVMCDataAudit().DACounter.varigrind_data_A = 0;
                        getVMCDataAudit().counterFile_serializeAndWrite();
                    } else {
                        getVMCDataFile().VMCxxx.Varigrind_FlowDefault_B = (ushort)fNewValue;
                        getVMCDataAudit().DACounter.varigrind_data_B = 0;
                        getVMCDataAudit().counterFile_serializeAndWrite();
                    }
                    break;
                case "VMCSelections_DurationTime": { // parametro di accensione
                        // Same 1-based SelNum to 0-based index conversion as above; iIgn is the
                        // ignition index inside the selection.
                        int iSelNum = this.myProgEl[this.GetIndexSelected()].SelNum-1;
                        int iIgn = myProgEl[this.GetIndexSelected()].ArrayIndex;
                        /*
                         * DevCod viene usato per determinare il tipo di accensione
                         * e la sua unità di misura di qntPrds e durataPrds
                         */
                        byte devCod = getVMCDataFile().VMCSelections[iSelNum].DeviceID[iIgn];
                        // The product and valve indexes derived from the device code pick the
                        // conversion factor used by the grams and millilitres cases below.
                        byte prodottoIndex = getVMCDataFile().fromDeviceIDToProdottoNum(devCod);
                        byte valveIndex = getVMCDataFile().fromDeviceIDToValveNum(devCod);
                        // The unit decides how the shown value maps to the stored SelDuration. For
                        // a unit not handled by the switch, nothing is written, but the
                        // description is still refreshed.
                        eUnitaMisuraAccensione eUM = getVMCDataFile().determinaUnitaMisuraParametroAccensione(iSelNum, iIgn, eParametroAccensione.duration);
                        switch (eUM) {
                            case eUnitaMisuraAccensione.cc: {
                                    // In cc the shown value is passed as a raw ushort count to the
                                    // SelDuration constructor, with no conversion.
                                    VMCdataFile.SelDuration noteTime = new VMCdataFile.SelDuration((ushort)myProgEl[GetIndexSelected()].value);
                                    getVMCDataFile().VMCSelections[iSelNum].internal_setIgnitionDuration(iIgn, noteTime);
                                }
                                break;
                            case eUnitaMisuraAccensione.secondi: {
                                    VMCdataFile.SelDuration noteTime = new VMCdataFile.SelDuration();
                                    // In seconds the value is converted by setTimeSec, so decimals
                                    // on the control are kept as a fraction of a second.
                                    noteTime.setTimeSec(myProgEl[GetIndexSelected()].value);
                                    getVMCDataFile().VMCSelections[iSelNum].internal_setIgnitionDuration(iIgn, noteTime);
                                }
                                break;
                            case eUnitaMisuraAccensione.grammi: {
                                    // Grams are not stored directly. The duration in dsec units is
                                    // stored, and the quantity is recomputed from it through the
                                    // product's conversion factor.
                                    VMCdataFile.SelDuration durataPrds = getVMCDataFile().VMCSelections[iSelNum].getIgnitionDuration(iIgn);
                                    ushort durataPrds_dsec = durataPrds.viewAs_dsec();
                                    VMCdataFile.ConvFactorP convFactorP = getVMCDataFile().VMCGen.getConversionFactorP(prodottoIndex);
                                    decimal qntPrds_g_computed_from_durataPrds = convFactorP.calcQuantitaInGrammiProdotta_time_dsec(durataPrds_dsec);
                                    decimal qntPrds_g_request_by_user = myProgEl[GetIndexSelected()].value;
                                    // Finds the dsec duration for the requested grams. If it
                                    // equals the current duration, the user's step was too small
                                    // to change anything.
                                    ushort durataPrds_dsec_needed = getVMCDataFile().calcTimeNeededToEmitGrammi(convFactorP, qntPrds_g_request_by_user);
                                    // Example: the current 20 dsec gives 10.0 g, and the user
                                    // steps to 10.2 g, but calcTimeNeededToEmitGrammi still
                                    // returns 20. Because 10.2 > 10.0, the needed time becomes 21,
                                    // so every step moves at least one dsec. A step down
                                    // decrements instead, but never below 0.
                                    if (durataPrds_dsec_needed == durataPrds_dsec) {
                                        // incrementiamo la richiesta utente per ottenere almeno 1 incremento
                                        if (qntPrds_g_request_by_user > qntPrds_g_computed_from_durataPrds) {
                                            ++durataPrds_dsec_needed;
                                        } else if (qntPrds_g_request_by_user < qntPrds_g_computed_from_durataPrds) {
                                            if (durataPrds_dsec_needed > 0) {
                                                --durataPrds_dsec_needed;
                                            }
                                        }
                                    }
                                    // When the duration is unchanged, nothing is written and the
                                    // control keeps what the user typed.
                                    if (durataPrds_dsec_needed != durataPrds_dsec) {
                                        durataPrds.setTimeDSec(durataPrds_dsec_needed);
                                        getVMCDataFile().VMCSelections[iSelNum].internal_setIgnitionDuration(iIgn, durataPrds);
                                        decimal qntPrds_g_actually_used = convFactorP.calcQuantitaInGrammiProdotta_time_dsec(durataPrds_dsec_needed);
                                        // The element and the control are reset to the grams that
                                        // the whole-dsec duration actually yields, so the display
                                        // matches what will be dispensed.
                                        myProgEl[GetIndexSelected()].value = qntPrds_g_actually_used;
                                        this.priv_setParamNumericValue(qntPrds_g_actually_used);
                                    }
                                }
                                break;
                            case eUnitaMisuraAccensione.millilitri: {
                                    VMCdataFile.SelDuration durataPrds = getVMCDataFile().VMCSelections[iSelNum].getIgnitionDuration(iIgn);
                                    // For millilitres the conversion factor depends on both the
                                    // valve speed stored in param1 of the same ignition and the
                                    // valve index. A change of param1 therefore changes how this
                                    // duration reads.
                                    eValveSpeed valveSpeed = getVMCDataFile().VMCSelections[iSelNum].getIgnitionParam1(iIgn).viewAs_valveSpeed();
                                    ushort durataPrds_dsec = durataPrds.viewAs_dsec();
                                    VMCdataFile.SingleConvFactorVH convFactor = getVMCDataFile().VMCGen.getSingleConversionFactorVH(valveSpeed, valveIndex);
                                    decimal qntPrds_ml_computed_from_durataPrds = convFactor.calcQuantitaInMlProdotta_time_dsec(durataPrds_dsec);
                                    decimal qntPrds_ml_requested_by_user = myProgEl[GetIndexSelected()].value;
                                    ushort durataPrds_dsec_needed = getVMCDataFile().calcTimeNeededToEmitMl(convFactor, qntPrds_ml_requested_by_user);
                                    // Same minimum-step rule as in the grams case: an unchanged
                                    // duration is pushed one dsec toward the request, never below
                                    // 0.
                                    if (durataPrds_dsec_needed == durataPrds_dsec) {
                                        // vogliamo l'incremento minimo
                                        if (qntPrds_ml_requested_by_user > qntPrds_ml_computed_from_durataPrds) {
                                            ++durataPrds_dsec_needed;
                                        } else if (qntPrds_ml_requested_by_user < qntPrds_ml_computed_from_durataPrds) {
                                            if (durataPrds_dsec_needed > 0) {
                                                --durataPrds_dsec_needed;
                                            }
                                        }
                                    }
                                    if (durataPrds_dsec_needed != durataPrds_dsec) {
                                        durataPrds.setTimeDSec(durataPrds_dsec_needed);
                                        getVMCDataFile().VMCSelections[iSelNum].internal_setIgnitionDuration(iIgn, durataPrds);
                                        decimal qntPrds_ml_actually_used = convFactor.calcQuantitaInMlProdotta_time_dsec(durataPrds_dsec_needed);
                                        // As for grams, the shown value is replaced by the
                                        // millilitres reachable with the rounded duration.
                                        myProgEl[GetIndexSelected()].value = qntPrds_ml_actually_used;
                                        this.priv_setParamNumericValue(qntPrds_ml_actually_used);
                                    }
                                }
                                break;
                        }
                        // The description is refreshed after every unit case, so it reflects the
                        // stored duration.
                        this.priv_setDescriptionForAccensione(iSelNum, iIgn, eParametroAccensione.duration);
                    }
                    break;
                case "VMCSelections_SelParam1": { // parametro di accensione
                        int iSelNum = myProgEl[GetIndexSelected()].SelNum-1;
                        int iIgn = myProgEl[GetIndexSelected()].ArrayIndex;
                        // selType is used for both the reads and the writes below.
                        VMCdataFile.VMCSelectionType selType = getVMCDataFile().VMCSelections[iSelNum];
                        byte devCod = selType.DeviceID[iIgn];
                        // Espresso param1 is a time, in seconds or grams. This branch ends with
                        // break, so the raw write further down is skipped for espresso devices.
                        if (getVMCDataFile().isIgnition_Espresso(devCod)) { // è una accensione ristretto
                            byte prodottoIndex = getVMCDataFile().fromDeviceIDToProdottoNum(devCod);
                            eUnitaMisuraAccensione eUM = getVMCDataFile().determinaUnitaMisuraParametroAccensione(iSelNum, iIgn, eParametroAccensione.param1);
                            switch (eUM) {
                                case eUnitaMisuraAccensione.secondi: {
                                        VMCdataFile.SelParam1 noteTime = new VMCdataFile.SelParam1();
                                        noteTime.setTimeSec(fNewValue);
                                        selType.internal_setIgnitionParam1(iIgn, noteTime);
                                    }
                                    break;
                                case eUnitaMisuraAccensione.grammi: {
                                        // Grams use the same rule as the duration case: the dsec
                                        // time is stored, and the grams are recomputed from it
                                        // with the product conversion factor.
                                        VMCdataFile.SelParam1 noteTime = selType.getIgnitionParam1(iIgn);
                                        ushort noteTime_dsec = noteTime.viewAs_dsec();
                                        VMCdataFile.ConvFactorP convFactorP = getVMCDataFile().VMCGen.getConversionFactorP(prodottoIndex);
                                        decimal quantita_g_ristretto_computed_from_noteTime = convFactorP.calcQuantitaInGrammiProdotta_time_dsec(noteTime_dsec);
                                        decimal quantita_g_ristretto_requested_by_user = myProgEl[GetIndexSelected()].value;
                                        ushort noteTime_dsec_needed = getVMCDataFile().calcTimeNeededToEmitGrammi(convFactorP, quantita_g_ristretto_requested_by_user);
                                        // An unchanged dsec time is moved one step toward the
                                        // user's request, decrementing only while above 0, so each
                                        // keypress has an effect.
                                        if (noteTime_dsec_needed == noteTime_dsec) {
                                            // incrementiamo la richiesta utente per ottenere almeno 1 incremento
                                            if (quantita_g_ristretto_requested_by_user > quantita_g_ristretto_computed_from_noteTime) {
                                                ++noteTime_dsec_needed;
                                            } else if (quantita_g_ristretto_requested_by_user < quantita_g_ristretto_computed_from_noteTime) {
                                                if (noteTime_dsec_needed > 0) {
                                                    --noteTime_dsec_needed;
                                                }
                                            }
                                        }
                                        if (noteTime_dsec_needed != noteTime_dsec) {
                                            noteTime.setTimeDSec(noteTime_dsec_needed);
                                            selType.internal_setIgnitionParam1(iIgn, noteTime);
                                            decimal quantita_g_ristretto_actually_used = convFactorP.calcQuantitaInGrammiProdotta_time_dsec(noteTime_dsec_needed);
                                            // The element and the control take the grams that the
                                            // stored time really gives.
                                            myProgEl[GetIndexSelected()].value = quantita_g_ristretto_actually_used;
                                            this.priv_setParamNumericValue(quantita_g_ristretto_actually_used);
                                        }

                                    }
                                    break;
                            }
                            this.priv_setDescriptionForAccensione(iSelNum, iIgn, eParametroAccensione.param1);
                            break;
                        } else if (getVMCDataFile().IsIgnition_EVhot(devCod)) {
                            // Hot valve speed only takes VALVE_SPEED_8, _11 or _15. The direction
                            // is judged against the sanitized old value. Example: old _11 and a
                            // higher value gives _15; old _11 and a lower value gives _8; old _15
                            // and any lower value gives _11.
                            byte sanitized_valveSpeed = VMCConfig.sanitizeValveSpeed((int)fOldValue);
                            switch (sanitized_valveSpeed) {
                                case VMCConfig.VALVE_SPEED_8:
                                    if (fNewValue > VMCConfig.VALVE_SPEED_8) fNewValue = VMCConfig.VALVE_SPEED_11;
                                    else fNewValue = VMCConfig.VALVE_SPEED_8;
                                    break;
                                case VMCConfig.VALVE_SPEED_11:
                                    if (fNewValue > VMCConfig.VALVE_SPEED_11) fNewValue = VMCConfig.VALVE_SPEED_15;
                                    else if (fNewValue < VMCConfig.VALVE_SPEED_11) fNewValue = VMCConfig.VALVE_SPEED_8;
                                    break;
                                default:
                                    if (fNewValue > VMCConfig.VALVE_SPEED_15) fNewValue = VMCConfig.VALVE_SPEED_15;
                                    else if (fNewValue < VMCConfig.VALVE_SPEED_15) fNewValue = VMCConfig.VALVE_SPEED_11;
                                    break;
                            }
                        } else if (getVMCDataFile().isIgnition_MixerHot(devCod)) {
                            // Mixer speed uses the same three-step snapping over 6, 8 and 15. An
                            // old value of 6 rises to 8; 8 moves to 15 or 6; anything else drops
                            // to 8 or is capped at 15.
                            byte sanitized_mixerSpeed = VMCConfig.sanitizeMixerSpeed((int)fOldValue);
                            switch (sanitized_mixerSpeed) {
                                case 6:
                                    if (fNewValue > 6) fNewValue = 8;
                                    else fNewValue = 6;
                                    break;
                                case 8:
                                    if (fNewValue > 8) fNewValue = 15;
                                    else if (fNewValue < 8) fNewValue = 6;
                                    break;
                                default:
                                    if (fNewValue > 15) fNewValue = 15;
                                    else if (fNewValue < 15) fNewValue = 8;
                                    break;
                            }
                        }
                        // Stores the value as a raw byte in param1. This runs for hot valve and
                        // hot mixer devices and also, unchanged, for devices that match no branch.
                        selType.getIgnitionParam1(iIgn).setRaw((byte)fNewValue);
                        // When snapping changed the value, the element and the control are updated
                        // so the next comparison starts from the snapped value.
                        if (fNewValue != myProgEl[GetIndexSelected()].value) {
                            myProgEl[GetIndexSelected()].value = fNewValue;
                            this.priv_setParamNumericValue(fNewValue);
                        }
                    }
                    break;
                case "VMCSelections_SelParam2": { // parametro di accensione
                        int iSelNum = myProgEl[GetIndexSelected()].SelNum-1;
                        int iIgn = myProgEl[GetIndexSelected()].ArrayIndex;
                        VMCdataFile.VMCSelectionType selType = getVMCDataFile().VMCSelections[iSelNum];
                        byte devCod = selType.DeviceID[iIgn];
                        if (getVMCDataFile().IsIgnition_EVhot(devCod)) {
                            // Hot temperature is either 0 or 75 to 95. From 0, any rise jumps to
                            // 75. From a nonzero old value, dropping below 75 goes back to 0, and
                            // anything above 95 is capped. Example: old 75 and new 74 gives 0.
                            byte sanitized_evHotTemp = VMCConfig.sanitizeEVHotTemperature((int)fOldValue);
                            if (sanitized_evHotTemp == 0) {
                                if (fNewValue > 0) fNewValue = 75;
                                else fNewValue = 0;
                            } else {
                                if (fNewValue < 75) fNewValue = 0;
                                else if (fNewValue > 95) fNewValue = 95;
                            }
                        } else if (getVMCDataFile().IsIgnition_EVCold(devCod)) {
                            // Cold valve and espresso values are passed through their sanitizers
                            // with no direction logic.
                            fNewValue = VMCConfig.sanitizeEVColdTemperature((int)fNewValue);
                        } else if (getVMCDataFile().isIgnition_Espresso(devCod)) {
                            fNewValue = VMCConfig.sanitizeEspressoDecompressione((int)fNewValue);
                        }
                        // Only pushed back when sanitizing changed the value, which avoids
                        // rewriting the control with the same number.
                        if (fNewValue != myProgEl[GetIndexSelected()].value) {
                            myProgEl[GetIndexSelected()].value = fNewValue;
                            this.priv_setParamNumericValue(fNewValue);
                        }
                    }
                    break;
                case "VMCSelections_Varitherm_Temperature":
                    // Same 0 or 75 to 95 rule as the hot valve temperature, with the direction
                    // judged from the sanitized old value.
                    byte sanitized_VarithermTemperature = VMCConfig.sanitizeSelectionVarithermTemperature((int)fOldValue);
                    if (sanitized_VarithermTemperature == 0) {
                        if (fNewValue > 0) { // mi sto alzando
                            fNewValue = 75;
                        } else {
                            fNewValue = 0;
                        }
                    } else {
                        if (fNewValue < 75) {
                            fNewValue = 0;
                        } else if (fNewValue > 95) {
                            fNewValue = 95;
                        }
                    }
                    if (fNewValue != myProgEl[GetIndexSelected()].value) {
                        myProgEl[GetIndexSelected()].value = fNewValue;
                        this.priv_setParamNumericValue(fNewValue);
                    }
                    break;
                case "VMCSelections_NumAccensioni": {
                        // The count is restructured only for user edits. Changes made while
                        // another operation runs, or while InitProgCtrl fills the controls, are
                        // ignored.
                        if (!OperationActive && !bIAmInsideInitProgCtrl) {
                            int iSelNum = myProgEl[GetIndexSelected()].SelNum - 1;
                            byte nuovoNumAccensioni = (byte)fNewValue;
                            byte vecchioNumAccens = getVMCDataFile().VMCSelections[iSelNum].NumAccensioni;
                            Globals.DEBUGMSG("new=" + nuovoNumAccensioni.ToString() + ", old=" + vecchioNumAccens.ToString());
                            // Adding: the element is set back to the old count while SaveNodesVal
                            // runs, so all other nodes are saved against the current structure,
                            // then the new count is restored.
                            if (nuovoNumAccensioni > vecchioNumAccens) { // aggiunta
                                // The timer stays off until the tree is rebuilt, so it cannot act
                                // on elements that are being replaced.
                                myTimer.Enabled = false;
                                myProgEl[GetIndexSelected()].value = vecchioNumAccens;
                                SaveNodesVal();
                                myProgEl[GetIndexSelected()].value = nuovoNumAccensioni;
                                // The count is read back from the data file after the save, and
                                // the new ignition is added at that position.
                                int locNumAccens = getVMCDataFile().VMCSelections[iSelNum].NumAccensioni;
                                Globals.DEBUGMSG("add accensione. Sel=" + (iSelNum+1).ToString() + ", accensione=" + locNumAccens.ToString());
                                int saveSelectedIndex = this.GetIndexSelected();
                                this.showPleaseWait(eMsgProg.OpInCorso);
                                this.SuspendLayout();
                                // The element list depends on the ignition count, so the tree is
                                // cleared and rebuilt. myProgEl indexes are valid again only after
                                // BuildProgTree.
                                getVMCDataFile().VMCSelections[iSelNum].addIgnitionAtPos(locNumAccens);
                                treeViewProg.Nodes.Clear();
                                BuildProgTree();
                                // Selects the element at the saved index + 3 + 5 times the count
                                // read above. Example: saved index 10 and count 2 gives element
                                // 23.
                                treeViewProg.SelectedNode = myProgEl[saveSelectedIndex + 3 + (5 * locNumAccens)].pNode;
                                this.ResumeLayout();
                                this.hidePleaseWaitNow();
                                this.OperationActive = false;
                                myTimer.Enabled = true;
                                treeViewProg.Focus();
                                treeViewEvent();
                            } else if (nuovoNumAccensioni < vecchioNumAccens) { // rimozione
                                // As for adding: the other nodes are saved with the old count.
                                myProgEl[GetIndexSelected()].value = vecchioNumAccens;
                                SaveNodesVal();
                                myProgEl[GetIndexSelected()].value = nuovoNumAccensioni;
                                int locNumAccens = getVMCDataFile().VMCSelections[iSelNum].NumAccensioni;
                                Globals.DEBUGMSG("Remove accensione. Sel=" + (iSelNum+1).ToString() + ", accensione=" + locNumAccens.ToString());
                                int saveSelectedIndex = this.GetIndexSelected();
                                this.showPleaseWait(eMsgProg.OpInCorso);
                                this.SuspendLayout();
                                // Removes the ignition at the position given by the count read
                                // back after the save, then rebuilds the tree as in the add path.
                                getVMCDataFile().VMCSelections[iSelNum].removeIgnitionAtPos(locNumAccens);
                                treeViewProg.Nodes.Clear();
                                BuildProgTree();
                                // The element at +3 is selected first, and then the count element
                                // itself at the saved index.
                                treeViewProg.SelectedNode = myProgEl[saveSelectedIndex + 3].pNode;
                                this.ResumeLayout();
                                this.hidePleaseWaitNow();
                                this.OperationActive = false;
                                treeViewProg.SelectedNode = myProgEl[saveSelectedIndex + 0].pNode;
                                treeViewProg.Focus();
                                treeViewEvent();
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// analizza il controllo corrente per estrarne il valore
        /// e lo salva nel DataModel
        /// </summary>
        private void paramCombo_SelectedIndexChanged(object sender, System.EventArgs e) {
            // A node without a Tag counts as tag 0.
            int tag = 0;
            if (treeViewProg.SelectedNode.Tag != null) {
                tag = (int)treeViewProg.SelectedNode.Tag;
            }
            // Tags strictly between a range's start and its _MAX bound belong to selection name
            // nodes or audit field nodes. Their combo changes are ignored here.
            if (tag > TAGINDEX_NODE_SELNAME && tag < TAGINDEX_NODE_SELNAME_MAX) {
                return;
            }
            if (tag > TAGINDEX_NODE_AUDITFIELD && tag < TAGINDEX_NODE_AUDITFIELD_MAX) {
                return;
            }
            // SelType is excluded here because its value is stored only after the checks in its
            // case below.
            if (this.SaveEnabled && myProgEl[GetIndexSelected()].ParamKey != "VMCSelections_SelType") {
                myProgEl[GetIndexSelected()].value = myProgEl[GetIndexSelected()].ComboValues[paramCombo.SelectedIndex];
            }
            switch (myProgEl[GetIndexSelected()].ParamKey) {
                case "VMCSelections_SelType": {// caso in cui sto editando il tipo di selezione
                        int newSelType = (int)myProgEl[GetIndexSelected()].ComboValues[paramCombo.SelectedIndex];
                        // SelNum is capped at the number of selections and then made 0-based. A
                        // SelNum of 0 stays at index 0.
                        int iSelNum = myProgEl[GetIndexSelected()].SelNum;
                        if (iSelNum > getVMCDataFile().VMCSelections.Length) {
                            iSelNum = getVMCDataFile().VMCSelections.Length;
                        }
                        if (iSelNum > 0) {
                            --iSelNum;
                        }
                        eVMCSelectionType uiType = getVMCDataFile().VMCSelections[iSelNum].getSelectionType();
                        // A preselection type cannot be changed from the combo. Negative combo
                        // values and the value 2 are also rejected without storing anything.
                        if (uiType == eVMCSelectionType.presel) {
                            return;
                        }
                        if (newSelType < 0) {
                            return;
                        }
                        if (newSelType == 2) {
                            return;
                        }
                        if (SaveEnabled) {
                            myProgEl[GetIndexSelected()].value = newSelType;
                        }
                        // Runs only after the new type has been accepted.
                        this.priv_onSelectionTypeChanged();
                    }
                    break;
                case "VMCSelections_DeviceID": {// caso in cui sto editando il deviceID di accensione
                        byte NumSel = myProgEl[GetIndexSelected()].SelNum;
                        byte NumIng = myProgEl[GetIndexSelected()].ArrayIndex;
                        // The device code comes from the element value already stored from the
                        // combo. The data file and labels are touched only when it differs from
                        // the stored DeviceID.
                        byte iDevId = (byte)myProgEl[GetIndexSelected()].value;
                        if (getVMCDataFile().VMCSelections[NumSel - 1].DeviceID[NumIng] != iDevId) {
                            getVMCDataFile().VMCSelections[NumSel - 1].DeviceID[NumIng] = iDevId;
                            // Layout is suspended while this element's label and value and the two
                            // param elements are relabelled.
                            this.SuspendLayout();
                            myProgEl[GetIndexSelected()].setLabelNode(device_getDeviceNodeLabelName(iDevId, NumIng));
                            myProgEl[GetIndexSelected()].setValueP(iDevId);
                            // The param1 element sits 3 after the device element and param2
                            // directly after it. Their label, description and editor type follow
                            // the new device code.
                            int locNdx = GetIndexSelected() + 3;
                            string paramLabel = "";
                            string paramDesc = "";
                            galneTra.ProgEl.eShow paramShow = ProgEl.eShow.none;
                            device_getParam1LabelDescriptionAndAction(iDevId, ref paramLabel, ref paramDesc, ref paramShow);
                            myProgEl[locNdx].setLabelNode(INDENTAZIONE_2 + paramLabel);
                            myProgEl[locNdx].setDescription(paramDesc);
                            myProgEl[locNdx].setWhatToShow(paramShow);
                            ++locNdx;
                            device_getParam2LabelDescriptionAndAction(iDevId, ref paramLabel, ref paramDesc, ref paramShow);
                            myProgEl[locNdx].setLabelNode(INDENTAZIONE_2 + paramLabel);
                            myProgEl[locNdx].setDescription(paramDesc);
                            myProgEl[locNdx].setWhatToShow(paramShow);
                            this.ResumeLayout();
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// analizza il controllo corrente per estrarne il valore
        /// e lo salva nel DataModel
        /// </summary>
        private void paramString_TextChanged(object sender, System.EventArgs e) {
            // A read-only text element puts its stored string back on the control; otherwise the
            // text is kept only when SaveEnabled is set.
            if (this.myProgEl[this.GetIndexSelected()].readOnly) {
                this.paramString.Text = myProgEl[GetIndexSelected()].valueString;
                return;
            }
            if (SaveEnabled) {
                myProgEl[GetIndexSelected()].valueString = this.paramString.Text;
            }
        }
        private void buttonSave_Click(object sender, EventArgs e) {
            // Editors are saved to the model before the data file is written. The locale and the
            // currency are refreshed only when they differ from oldLangCode and oldCurrencySymbol.
            SaveNodesVal();
            getVMCDataFile().save();
            if (getVMCDataFile().VMCAdv.langCode != oldLangCode) {
                Globals.reloadLocale();
            }
            if (getVMCDataFile().VMCPay.CurrencySymbol != oldCurrencySymbol) {
                Translator.Instance.SetCurrency(getVMCDataFile().VMCPay.CurrencySymbol);
            }

        }
        /// <summary>
        /// Key handler: keyboard management
        /// </summary>
        public void KeyHandler(byte Kpressed) {
            // Key 7 is only logged here; it is handled further down.
            if (Kpressed == PCAP_KEY_7) {
                Globals.DEBUGMSG("Prog::keyHandler(7)");
            }
            // Keys are dropped while an operation or any timer task runs. The fetchMDBTubeStatus
            // task is the only exception and lets keys through.
            if (this.OperationActive || this.timerTask.what() != FormProg01.TimerTask.eTask.None) {
                if (this.timerTask.what() != FormProg01.TimerTask.eTask.fetchMDBTubeStatus) {
                    if (Kpressed == PCAP_KEY_7) {
                        Globals.DEBUGMSG("Prog::keyHandler(7) operation discarded");
                    }
                    return;
                }
            }
            // In the short menu the keys pick entries directly, and keys above numTotNodes are
            // ignored.
            if (this.ProgrammingType == PROG_MENU_SHORT) {
                if (Kpressed == PCAP_KEY_7) {
                    Globals.DEBUGMSG(string.Format("Prog::keyHandler 7 in PROG_MENU_SHORT"));
                }
                if (Kpressed > this.numTotNodes) {
                    return;
                }
                treeViewProg.Focus();
                switch (Kpressed) {
                    case 1:
                        this.myTimer.Enabled = false;
                        this.labelProgTree.Text = "Entering full programming...";
                        this.Refresh();
                        // A non-zero PinCode sends the user to the PIN prompt before full
                        // programming; with no PIN the full programming form is opened directly.
                        if (getVMCDataFile().VMCAdv.PinCode != 0) {
                            base.closeWithRetCode(eFormRetCode.FORCE_SHOW_PIN);
                            return;
                        } else {
                            base.closeWithRetCode(eFormRetCode.FORCE_SHOW_FORM_PROG);
                        }
                        return;
                    default:
                        // Key n selects element n-1 and runs its button action as if clicked. The
                        // button is then hidden.
                        treeViewProg.SelectedNode = myProgEl[Kpressed - 1].pNode;
                        Globals.DEBUGMSG("KeyHandler to button click");
                        this.paramButton_Click(null, null);
                        this.paramButton.Visible = false;
                        return;
                }
            }
            try {
                // For the selection type the higher keys edit the spare fields; errors, such as a
                // value outside a control's range, consume the key.
                if (myProgEl[GetIndexSelected()].ParamKey == "VMCSelections_SelType") {
                    if (Kpressed == 9) { numericSpare1.Value++; return; }
                    if (Kpressed == 10) { numericSpare1.Value--; return; }
                    if (Kpressed == 11) { numericPrezzoSpare1.Value++; return; }
                    if (Kpressed == 12) { numericPrezzoSpare1.Value--; return; }

                    if (Kpressed == 13) { numericSpare2.Value++; return; }
                    if (Kpressed == 14) { numericSpare2.Value--; return; }
                    if (Kpressed == 15) { numericPrezzoSpare2.Value++; return; }
                    if (Kpressed == 16) { numericPrezzoSpare2.Value--; return; }
                }
            } catch { return; }
            // iMulti is the step size; it stays 1 unless one of the multiplier keys below replaces
            // it.
            int iMulti = 1;
            // A pressed mechanical sugar key overrides the keypad code with plus or minus. The
            // minus check runs last, so it wins when both keys are pressed.
            if (this.getVMCStatus().SugarKeyPlus_MechPressed != 0) {
                Kpressed = PCAP_KEY_PLUS;
            }
            if (this.getVMCStatus().SugarKeyMinus_MechPressed != 0) {
                Kpressed = PCAP_KEY_MINUS;
            }

            // Multiplier keys are turned into plain plus or minus with a step from 10 up to
            // 1000000, so the switches below only handle plus and minus.
            if (Kpressed == PCAP_KEY_PLUS10) { Kpressed = PCAP_KEY_PLUS; iMulti = 10; }
            if (Kpressed == PCAP_KEY_MINUS10) { Kpressed = PCAP_KEY_MINUS; iMulti = 10; }
            if (Kpressed == PCAP_KEY_PLUS100) { Kpressed = PCAP_KEY_PLUS; iMulti = 100; }
            if (Kpressed == PCAP_KEY_MINUS100) { Kpressed = PCAP_KEY_MINUS; iMulti = 100; }
            if (Kpressed == PCAP_KEY_PLUS1000) { Kpressed = PCAP_KEY_PLUS; iMulti = 1000; }
            if (Kpressed == PCAP_KEY_MINUS1000) { Kpressed = PCAP_KEY_MINUS; iMulti = 1000; }
            if (Kpressed == PCAP_KEY_PLUS10000) { Kpressed = PCAP_KEY_PLUS; iMulti = 10000; }
            if (Kpressed == PCAP_KEY_MINUS10000) { Kpressed = PCAP_KEY_MINUS; iMulti = 10000; }
            if (Kpressed == PCAP_KEY_PLUS100000) { Kpressed = PCAP_KEY_PLUS; iMulti = 100000; }
            if (Kpressed == PCAP_KEY_MINUS100000) { Kpressed = PCAP_KEY_MINUS; iMulti = 100000; }
            if (Kpressed == PCAP_KEY_PLUS1000000) { Kpressed = PCAP_KEY_PLUS; iMulti = 1000000; }
            if (Kpressed == PCAP_KEY_MINUS1000000) { Kpressed = PCAP_KEY_MINUS; iMulti = 1000000; }
            switch (Kpressed) {
                case PCAP_KEY_UP:
                    // Navigation focuses the tree and sends one synthetic arrow key event per
                    // iMulti, so a multiplied key moves several nodes.
                    treeViewProg.Focus();
                    for (; iMulti > 0; --iMulti) {
                        keybd_event(VK_UP, 0, 0, 0);
                    }
                    return;
                case PCAP_KEY_DOWN:
                    treeViewProg.Focus();
                    for (; iMulti > 0; --iMulti) {
                        keybd_event(VK_DOWN, 0, 0, 0);
                    }
                    return;
                case PCAP_KEY_LEFT:
                    treeViewProg.Focus();
                    for (; iMulti > 0; --iMulti) {
                        keybd_event(VK_LEFT, 0, 0, 0);
                    }
                    return;
                case PCAP_KEY_RIGHT:
                    treeViewProg.Focus();
                    for (; iMulti > 0; --iMulti) {
                        keybd_event(VK_RIGHT, 0, 0, 0);
                    }
                    return;
            }
            switch (Kpressed) {
                case PCAP_KEY_MINUS:
                case PCAP_KEY_PLUS:
                    switch (myProgEl[GetIndexSelected()].whatToShow) {
                        case galneTra.ProgEl.eShow.numericUpDown:
                            if (paramNumeric.ReadOnly == false) {
                                // On decimal controls the step is scaled by 0.1, the value of new
                                // decimal(1, 0, 0, false, 1). Example: the 10 key adds 1.0 instead
                                // of 10.
                                decimal fChangeVal = new decimal(iMulti);
                                if (bParamNumericWithDecimal) {
                                    fChangeVal = fChangeVal * new decimal(1, 0, 0, false, 1);
                                }
                                if (Kpressed == PCAP_KEY_MINUS) {
                                    priv_addParamNumericValue(-fChangeVal);
                                }
                                if (Kpressed == PCAP_KEY_PLUS) {
                                    priv_addParamNumericValue(fChangeVal);
                                }
                            }
                            break;
                        case galneTra.ProgEl.eShow.combo:
                            if (Kpressed == PCAP_KEY_MINUS) {
                                // Stepping past the ends of the combo stops at the
                                // first or last entry.
                                this.paramCombo.SelectedIndex = Math.Max(0, this.paramCombo.SelectedIndex - iMulti);
                            }
                            if (Kpressed == PCAP_KEY_PLUS) {
                                this.paramCombo.SelectedIndex = Math.Min(this.paramCombo.Items.Count - 1, this.paramCombo.SelectedIndex + iMulti);
                            }
                            break;
                        case galneTra.ProgEl.eShow.action:
                            // Action elements step the numeric control only when it is visible and
                            // editable, always in whole units.
                            if (Kpressed == PCAP_KEY_MINUS && this.paramNumeric.Visible && paramNumeric.ReadOnly == false) {
                                priv_addParamNumericValue(-iMulti);
                            }
                            if (Kpressed == PCAP_KEY_PLUS && this.paramNumeric.Visible && paramNumeric.ReadOnly == false) {
                                priv_addParamNumericValue(iMulti);
                            }
                            break;
                    }
                    break;
                case PCAP_KEY_7:
                    Globals.DEBUGMSG($"Prog::keyHandler PCAP_KEY_7");
                    // Key 7 is forwarded to the VMC status as the B10_PLUS_TEN key.
                    getVMCStatus().Kpressed = (int)KP.B10_PLUS_TEN;
                    break;
                case 8: // escape
                    bool bPressedByKeyboard = false;
                    // ParamKey is read inside try: any exception leaves bPressedByKeyboard false
                    // and the key does nothing.
                    try {
                        if (myProgEl[GetIndexSelected()].ParamKey == "VMCGen_ConvFactor_Prod" ||
                            myProgEl[GetIndexSelected()].ParamKey == "VMCGen_ConvFactor_ValveH") {
                            bPressedByKeyboard = true;
                        }
                    } catch (Exception) {
                    }
                    // Only for the two conversion-factor keys, and only when the button is shown,
                    // the key runs the button action; it is the path that replaces the no-op in
                    // the numeric handler.
                    if (bPressedByKeyboard && this.paramButton.Visible) {
                        this.paramButton_Click(null, null);
                    }
                    break;
            }
        }
        private void priv_showComboNumericAndBtnTestAndUnitaMisura(bool bAddFreevendToCaption) {
            // Places the button 50 pixels right of the numeric control, with the same top.
            this.paramButton.Visible = true;
            priv_setParamNumericPosAndSize(Margin_Left + 2, 100);
            this.paramButton.Width = 100;
            this.paramButton.Left = this.paramNumeric.Left + this.paramNumeric.Width + 50;
            this.paramButton.Top = this.paramNumeric.Top;
            // When requested, the caption is set to the Test text plus "/FVEND". In every case "
            // (7)" is appended to the current caption.
            if (bAddFreevendToCaption) {
                this.paramButton.Text = TRANSLATE(eMsgProg.Test) + "/FVEND";
            }
            this.paramButton.Text += " (7)";
            // On the LCD43i screen the button takes the numeric control's width and is placed 30
            // pixels right of the unit label, or of the numeric control when the label is hidden.
            if (VMCConfig.isScreen_LCD43i() && this.paramButton.Visible) {
                this.paramButton.Width = this.paramNumeric.Width;
                if (this.paramNumeric.Visible) {
                    this.paramButton.Top = this.paramNumeric.Top;
                    if (labelUnitaMisura.Visible) {
                        this.paramButton.Left = this.labelUnitaMisura.Right + 30;
                    } else {
                        this.paramButton.Left = this.paramNumeric.Right + 30;
                    }
                }
            }
        }
        private void numericSpare1_ValueChanged(object sender, EventArgs e) {
            // The rule applied depends on the selection type currently chosen in the combo, not on
            // the stored one.
            eVMCSelectionType selType = (eVMCSelectionType)(int)this.myProgEl[this.GetIndexSelected()].ComboValues[paramCombo.SelectedIndex];
            switch (selType){
                case eVMCSelectionType.active:
                    // For active selections the field is 0 or at least 65. Stepping up from 0 to 1
                    // jumps to 65, and stepping down from 65 to 64 drops to 0. The early return
                    // leaves the store to the ValueChanged raised by setting 65.
                    if (numericSpare1.Value == 1) {
                        numericSpare1.Value = 65;
                        return;
                    } else if (numericSpare1.Value < 65) {
                        numericSpare1.Value = 0;
                    }
                    break;
                case eVMCSelectionType.menu:
                    // For menu selections the field is capped at 64.
                    if (numericSpare1.Value >= 65) {
                        numericSpare1.Value = 64;
                    }
                    break;
            }
            int iSelNum = this.myProgEl[this.GetIndexSelected()].SelNum;
            // The spare value is written to the 0-based selection given by SelNum - 1, truncated
            // to a byte.
            getVMCDataFile().VMCSelections[iSelNum-1].SelSpare1 = (byte)numericSpare1.Value;
        }
        private void numericPrezzoSpare1_ValueChanged(object sender, EventArgs e) {
            // The spare price is written into slot 4 of the selection's Prices array, with SelNum
            // made 0-based as above.
            int iSelNum = this.myProgEl[this.GetIndexSelected()].SelNum;
            getVMCDataFile().VMCSelections[iSelNum-1].Prices[4] = (ushort)numericPrezzoSpare1.Value;
        }
    }
}
