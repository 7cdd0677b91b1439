/*
 * Carries out the action of the programming form's parameter button for whatever is selected in
 * treeViewProg. Node tags handle audit-field and selection-name nodes first. Every other case is
 * chosen by the ParamKey of the selected myProgEl entry. Some branches finish at once: they save a
 * value, reset counters or rebuild the tree. Others start a machine operation through getVMCCom()
 * or getVMCStatus() and give the follow-up to timerTask by setting its task. OperationActive is
 * the shared guard: it is set on entry, cleared by branches that finish at once, and left set by
 * hand-off branches, so later clicks return early until it is cleared elsewhere.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using System.Threading;
using calvivelCommonLib;
using calvivelCustomControls;


namespace galneTra.Prog
{
    public partial class FormProg01 : FormWithReturnCode
    {
        /// <summary>
        /// Runs on each button click. Every path either clears OperationActive before returning or
        /// leaves it set together with a timerTask task or a pending CPU request.
        /// </summary>
        private void paramButton_Click(object sender, EventArgs e)
        {
            // Ignores the click while the button is disabled, while another operation holds
            // OperationActive, or while timerTask has any task other than None. This is the only
            // check against re-entry.
            if (!paramButton.Enabled || OperationActive || (timerTask.what() != FormProg01.TimerTask.eTask.None))
                return;

            // Set before any branch runs, so a second click during a long branch such as the
            // integrated calibration loop is rejected at the check above.
            OperationActive = true;

            // A node with no Tag keeps 0, which lies outside both tag ranges below, so dispatch
            // continues on ParamKey. A non-null Tag must be a boxed int for the cast to succeed.
            int tag = 0;
            if (treeViewProg.SelectedNode.Tag != null)
            {
                tag = (int)treeViewProg.SelectedNode.Tag;
            }

           

            // Both bounds are exclusive, so only tags strictly between TAGINDEX_NODE_AUDITFIELD
            // and its MAX are swallowed here without any action.
            if ((tag > TAGINDEX_NODE_AUDITFIELD) && 
                (tag < TAGINDEX_NODE_AUDITFIELD_MAX))
            {
                OperationActive = false;
                return;
            }

            // For selection-name nodes, k is the zero-based position in TAGINDEX_INIZIO_SELEZIONE
            // whose entry equals the tag. k + 1 is the one-based selection number used for the
            // display name and the node title.
            if ((tag > TAGINDEX_NODE_SELNAME) && (tag < TAGINDEX_NODE_SELNAME_MAX))
            {
                int k, kMax;

                kMax = TAGINDEX_INIZIO_SELEZIONE.Length;
                for (k = 0; k < kMax; k++)
                {
                    // Only an exact tag match acts. A tag inside the range that matches no entry
                    // runs the loop to the end and changes nothing.
                    if (tag == TAGINDEX_INIZIO_SELEZIONE[k])
                    {
                        string recipeName;

                        recipeName = paramCombo.SelectedItem.ToString();
                        // No save or redraw when the combo's name already equals the stored one.
                        // For example, with k = 2 the name is compared against selection 3's
                        // display name.
                        if (recipeName == getVMCDataFile().GetSelectionDisplayName((byte)(k + 1)))
                            break;

                        // The please-wait indicator and SuspendLayout are paired with ResumeLayout
                        // and hidePleaseWait below, so the data change and node update happen
                        // inside one layout pass.
                        showPleaseWait(1);
                        SuspendLayout();

                        // save
                        getVMCDataFile().VMCSelections[k].SelDisplayName = recipeName;

                        // update UI
                        treeViewProg.SelectedNode.ForeColor = Color.Blue;
                        // The new title is built from the one-based number and the new name, so
                        // the tree shows the change without a rebuild.
                        treeViewProg.SelectedNode.Text = TRANSLATE(eMsgProg.SelNameTitle, (k + 1), recipeName);


                        ResumeLayout();
                        hidePleaseWait();

                        Refresh();

                        break;
                    }
                }
                // Cleared whether or not a matching tag or a changed name was found.
                OperationActive = false;
                return;
            }

            // Both free-vend keys share the checks below. FreeVend_AccLess differs only in calling
            // FreeVend_AccLess_Init and skipping the cup-sensor check.
            if ((myProgEl[GetIndexSelected()].ParamKey == "FreeVend") ||
                (myProgEl[GetIndexSelected()].ParamKey == "FreeVend_AccLess"))
            {
                byte numSel;

                numSel = myProgEl[GetIndexSelected()].SelNum;
                // SelNum is one-based, so numSel - 1 indexes VMCSelections. A notActive selection
                // is refused before anything is sent.
                if (getVMCDataFile().VMCSelections[numSel - 1].getSelectionType() == eVMCSelectionType.notActive)
                {
                    labelParamDescSet(TRANSLATE(eMsgProg.SelType_1NotActive), false);
                    OperationActive = false;
                    return;
                }

                eVMCSelectionAvailError resp;
                // Only None and UseYourCup go on to vend. Any other availability error is shown
                // through translateSelectionAvailError and clears the guard.
                resp = getVMCStatus().isSelectionAvailable(numSel, false, false);
                switch (resp)
                {
                    case eVMCSelectionAvailError.None:
                    case eVMCSelectionAvailError.UseYourCup:
                        if (!getVMCStatus().isVMCReady())
                        {
                            labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestVmcNotReady), false);
                            OperationActive = false;
                            return;
                        }

                        if (myProgEl[GetIndexSelected()].ParamKey == "FreeVend_AccLess")
                        {
                            FreeVend_AccLess_Init();
                        }
                        else
                        {
                            if (getVMCStatus().isSensorCupDetecting())
                            {
                                labelParamDescSet(TRANSLATE(eMsgUsr.SelNotAvailable_RemoveCup), false);
                                OperationActive = false;
                                return;
                            }
                        }
                    

                        // The status is prepared in this order: DeltaSug is reset to its default,
                        // the selection is initialized, the price is zeroed and the type is set to
                        // freeVend. Only then is the CPU request raised and the selection marked
                        // as pressed, so the request carries these values.
                        getVMCStatus().DeltaSug = getVMCStatus().DeltaSugDefault;
                        getVMCStatus().InitializeSel(numSel);

                        getVMCStatus().SelPriceGPU = 0;
                        getVMCStatus().SelectionType = eSelectionType.freeVend;
                        getVMCStatus().SetSelectionRequestToCPU();

                        getVMCStatus().setSelectionPressed(numSel);

                        // Only when PaymentType is 3 does the com status get set to 5 before the
                        // test starts.
                        if (getVMCDataFile().VMCPay.PaymentType == 3)
                        {
                            getVMCCom().ComStatus = (byte)5;
                        }

                        // Each of the three stage messages is formatted with numSel, so
                        // labelParamDesc names the selection being vended through the whole test.
                        fms.begin(0);
                        fms.test_start(60.0d,
                                        false,
                                        labelParamDesc,
                                        TRANSLATE(eMsgProg.FreeVendSelInit, numSel),
                                        TRANSLATE(eMsgProg.FreeVendSelInProgress, numSel),
                                        TRANSLATE(eMsgProg.FreeVendSelFinished, numSel),
                                        "");

                        Refresh();

                        // Hand-off point: OperationActive stays true and the FreeVend timer task
                        // takes over. Only the error paths in this branch clear the guard.
                        timerTask.setWhat(FormProg01.TimerTask.eTask.FreeVend);
                        break;

                    default:
                        // Shows why the selection cannot be vended and releases the guard without
                        // starting anything.
                        labelParamDescSet(getVMCStatus().translateSelectionAvailError(resp), false);
                        OperationActive = false;
                        break;
                }

                return;
            }

            

            // The event is written with the entry's value truncated to int, and the events are
            // rescanned before FreeVendStartEvent_Nhours is read for the message.
            if (myProgEl[GetIndexSelected()].ParamKey == "FreeVendStartEvent")
            {
                getVMCDataAudit().WriteEvent_FreeVendStart((int)myProgEl[GetIndexSelected()].value);
                getVMCDataAudit().scanEventsForFreevendStart();

                // Zero hours selects the disabled text. Otherwise the text gets the hour count,
                // now, and now plus that many hours; for example, 8 hours at 10:00 gives 18:00.
                if (getVMCStatus().FreeVendStartEvent_Nhours == 0)
                {
                    labelParamDescSet(TRANSLATE( eMsgProg.FreevendHoursActionDisabled ), false);
                }
                else
                {
                    labelParamDescSet( TRANSLATE( eMsgProg.FreevendHoursActionEnabled, getVMCStatus().FreeVendStartEvent_Nhours, DateTime.Now , DateTime.Now.AddHours(getVMCStatus().FreeVendStartEvent_Nhours) ), false );
                }
                OperationActive = false;

                return;
            }

            // Integrated calibration of a product conversion factor. It needs a ready machine, and
            // for devices 21 and 22 also fc_presenza_gruppo.
            if ((myProgEl[GetIndexSelected()].ParamKey == "VMCGen_ConvFactor_Prod"))
            {
                byte devID;

                // On a base machine ArrayIndex 0 and 1 become devID 1 and 2. Otherwise they become
                // 21 and 22, which are the only IDs that take the extra checks and the wash time
                // below.
                if (getVMCDataFile().VMCGen.getVMCType() == eVMCType.@base)
                {
                    devID = (byte)(1 + myProgEl[GetIndexSelected()].ArrayIndex);
                }
                else
                {//gruppo
                    devID = (byte)(21 + myProgEl[GetIndexSelected()].ArrayIndex); 
                }

                if ((devID == 21) || (devID == 22))
                {
                    // Returns without any message when fc_presenza_gruppo is false.
                    if (!getVMCStatus().fc_presenza_gruppo )
                    {
                        OperationActive = false;
                        return;
                    }
                }

                if (!getVMCStatus().isVMCReady())
                {
                    labelParamDesc.Text = TRANSLATE(eMsgProg.DeviceTestVmcNotReady);
                    OperationActive = false;
                    return;
                }

                // A CHECKSUM_FAILED group code stops here and shows the locale's OFF description
                // "8" instead of running the test.
                if (getVMCStatus().GroupEspressoCode == (byte)eGroupErrFC.CHECKSUM_FAILED)
                {
                    labelParamDesc.Text = Globals.getLocale().getOFFDescription("8");
                    OperationActive = false;
                    return;
                }

                VMCdataFile.ConvFactorP[] fcList;
                int index;
                decimal grammiInputati;
                VMCdataFile.ConvFactorP fc;

                // The entered value is turned into a factor with calcConversionFactorProd(value,
                // 10.0M).
                fcList = getVMCDataFile().getListaFattoriDiConversioneProd();
                index = myProgEl[GetIndexSelected()].ArrayIndex;
                grammiInputati = myProgEl[GetIndexSelected()].value;
                fc = getVMCDataFile().VMCGen.calcConversionFactorProd(grammiInputati, 10.0M);

                // The (object) casts force a reference comparison that ignores any overloaded ==.
                // The list entry is replaced, and
                // impostaNuoviFattoriDiConversioneERicalcolaTempiRicette is called, only when a
                // different instance comes back. The ValveH list is fetched only to be passed
                // along unchanged.
                if ((object)fc != (object)fcList[index])
                {
                    fcList[index] = fc;
                    VMCdataFile.ConvFactorVH[] fc_valveH;
                    fc_valveH = getVMCDataFile().getListaFattoriDiConversioneValveH();

                    getVMCDataFile().impostaNuoviFattoriDiConversioneERicalcolaTempiRicette(fcList, fc_valveH);
                }
                

                byte durataMacinata;
                ushort tempoDiLavaggio;
             
                // Both durataMacinata and tempoDiLavaggio are 60 for the IDRO espresso group type
                // and 40 for any other type.
                durataMacinata = (getVMCDataFile().VMCAdv.EspressoGroupType == (byte)eEspressoGroupType.IDRO) ? (byte)60 : (byte)40;
                tempoDiLavaggio = (getVMCDataFile().VMCAdv.EspressoGroupType == (byte)eEspressoGroupType.IDRO) ? (ushort)60 : (ushort)40;

                // The flag is raised and the timer task is set before the device test is sent, so
                // whatever ends the calibration finds both already in place.
                integratedCalibrationInProgress = true;                
                timerTask.setWhat(FormProg01.TimerTask.eTask.GrinderCalibrationIntegrated);
                
                // Devices 21 and 22 get tempoDiLavaggio as the second argument. Every other device
                // gets 0 there with the same durataMacinata.
                if ((devID == 21) || (devID == 22))
                {
                    getVMCCom().runDeviceTest(devID, tempoDiLavaggio, durataMacinata, 0);
                }
                else
                {
                    getVMCCom().runDeviceTest(devID, 0, durataMacinata, 0);
                }

                string msgInIntegratedCalibration;
                msgInIntegratedCalibration = string.Empty;
                // Blocks the click handler until integratedCalibrationInProgress becomes false;
                // nothing in this method clears it. Each pass calls showPleaseWait and rewrites
                // the label only when its text differs from the translated in-progress message.
                while (integratedCalibrationInProgress)
                {
                    showPleaseWait(1);
                    msgInIntegratedCalibration = TRANSLATE(eMsgProg.Calibration_In_Progress);

                    if (labelParamDesc.Text != msgInIntegratedCalibration)
                    {
                        labelParamDesc.Text = msgInIntegratedCalibration;
                    }                        
                }

                // After the loop, integratedCalibrationKO chooses between the failure text and the
                // result description for this factor index.
                if (integratedCalibrationKO)
                {
                    labelParamDesc.Text = TRANSLATE(eMsgProg.Calibration_Failed);
                }
                else
                {
                    labelParamDesc.Text = getIntegratedCalibrationResultDesc(index);
                }
                
                // The guard and the please-wait indicator are released only after the loop has
                // ended.
                OperationActive = false;

                hidePleaseWait();
                return;
            }

            // Calibration of one valve factor at one speed. Unlike the product case, it runs
            // without a readiness check or a device test: it only recomputes and stores the
            // factor.
            if ((myProgEl[GetIndexSelected()].ParamKey == "VMCGen_ConvFactor_ValveH") )
            {
                showPleaseWait(1);

                VMCdataFile.ConvFactorVH[] fcList;
                int index;
                decimal mlInputati;
                eValveSpeed speed;
                VMCdataFile.SingleConvFactorVH fc;

                fcList = getVMCDataFile().getListaFattoriDiConversioneValveH();
                index = myProgEl[GetIndexSelected()].ArrayIndex;
                mlInputati = myProgEl[GetIndexSelected()].value;
                // The speed comes from the entry's first additional parameter. int.Parse throws on
                // text that is not an integer, and the result is cast to eValveSpeed without a
                // range check.
                speed = (eValveSpeed)(int.Parse(myProgEl[GetIndexSelected()].getAdditionalParam1()));
                fc =  getVMCDataFile().VMCGen.calcSingleConversionFactorVH(mlInputati, 10.0M);

                Globals.DEBUGMSG("VH_CALIB: mlInputati=" + mlInputati);
                Globals.DEBUGMSG("VH_CALIB: fh internal=" + fc.internal_get_ml_sec_per_10().ToString());

                // As in the product branch, the factor for this speed is replaced, and the
                // recalculation runs with the current product list, only when a different instance
                // is returned.
                if ((object)fc != (object)fcList[index].getSingleFactor(speed))
                {
                    fcList[index].setSingleFactor(speed, fc);

                    VMCdataFile.ConvFactorP[] fc_prod;
                    fc_prod = getVMCDataFile().getListaFattoriDiConversioneProd();

                    getVMCDataFile().impostaNuoviFattoriDiConversioneERicalcolaTempiRicette(fc_prod, fcList);

                    Globals.DEBUGMSG("VH_CALIB: fh internal (post conv)=" + fc.internal_get_ml_sec_per_10().ToString());
                }
           
                // The guard is cleared and the wait hidden before the description for this speed
                // and index is shown.
                OperationActive = false;

                hidePleaseWait();

                labelParamDesc.Text = priv_getDescrizioneFattoreCalibrazioneVH(speed, index);
                return;
            }

            // The three keys share a readiness check and the hand-off to the DeviceTest timer
            // task. DeviceTest tests a device from the device list; the two selection keys test
            // one ignition of a selection.
            if ((myProgEl[GetIndexSelected()].ParamKey == "DeviceTest")
               || (myProgEl[GetIndexSelected()].ParamKey == "VMCSelections_DurationTime") 
               || (myProgEl[GetIndexSelected()].ParamKey == "VMCSelections_SelParam1"))
            {
                ushort durataOParametro1;
                byte parametro1OParametro2;
                byte numDevices;

                if (!getVMCStatus().isVMCReady())
                {
                    labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestVmcNotReady), false);
                    OperationActive = false;
                    return;
                }

                labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestInitializing), false);

                // Starts at 0. For DeviceTest with ArrayIndex 32 or above it stays 0 unless one of
                // the special branches below assigns 0x42.
                myDeviceID = 0;

                durataOParametro1 = 0;
                numDevices = getVMCDataFile().getNumDevices();
                // Disabling the button means the Enabled check at the top rejects clicks until the
                // button is enabled again.
                paramButton.Enabled = false;

                if (getVMCStatus().LastSelectionKeyPressed == 0x07)
                {
                    getVMCStatus().LastSelectionKeyPressed = 0x00; // copre anche in caso credito non sufficiente erogazione bloccata
                }

                if (getVMCStatus().Kpressed == (int)KP.B10_PLUS_TEN)
                {
                    getVMCStatus().Kpressed = 0x00; // copre anche in caso credito non sufficiente erogazione bloccata
                }

                // ArrayIndex layout, where N is getNumDevices(): 0 to N-1 are devices, N is the
                // rotator, N+1 is the cup-only selection, N+2 is the cup cover and N+3 is the tea
                // bag. With N = 10, index 12 is the cup cover; an index of 14 or more sends no
                // command but still sets the DeviceTest task.
                if (myProgEl[GetIndexSelected()].ParamKey == "DeviceTest")
                {
                    if (myProgEl[GetIndexSelected()].ArrayIndex < 32)
                    {
                        myDeviceID = getVMCDataFile().getDeviceIDByIndex(myProgEl[GetIndexSelected()].ArrayIndex);
                    }

                    // The duration comes from the numeric control and the second argument from the
                    // DEVICE_TEST_PARAM1 entry; both decimals are cast, which drops any fraction.
                    durataOParametro1 = (ushort)priv_getParamNumericValue();

                    parametro1OParametro2 = (byte)myProgEl[TAGINDEX_DEVICE_TEST_PARAM1].value;

                    //Devices
                    if (myProgEl[GetIndexSelected()].ArrayIndex < numDevices)
                    {
                        getVMCCom().runDeviceTest(myDeviceID, durataOParametro1, parametro1OParametro2, 0);
                    }
                    // Rotator
                    else if (myProgEl[GetIndexSelected()].ArrayIndex == numDevices)
                    {
                        myDeviceID = (byte)0x42;
                        // The rotator, cup cover and tea bag all use device 0x42 with fixed
                        // arguments. Their last three flags differ: the rotator sets the first,
                        // the tea bag the second and the cup cover the third.
                        getVMCCom().runDeviceTest(myDeviceID, 0x0002, 0x00, 0x00,true,false,false);
                    }
                    //cup only selection
                    else if (myProgEl[GetIndexSelected()].ArrayIndex == numDevices + 1)
                    {
                        byte selLast;

                        // NumSelections is used as a zero-based index, so this addresses the entry
                        // just past the last configured selection. With 40 selections it is
                        // VMCSelections[40], which InitializeSel receives as selection 41.
                        selLast = getVMCDataFile().VMCGen.NumSelections;

                        getVMCDataFile().VMCSelections[selLast].setSelectionType(eVMCSelectionType.active);
                        getVMCDataFile().VMCSelections[selLast].FlagCupSize = 2;
                        getVMCDataFile().VMCSelections[selLast].FlagSpade = 0;
                        getVMCDataFile().VMCSelections[selLast].FlagReleaseTea = 1;
                        getVMCDataFile().VMCSelections[selLast].FlagReleaseCupCover = 0;
                        getVMCDataFile().VMCSelections[selLast].ArmDelay = 0;
                        getVMCDataFile().VMCSelections[selLast].NumAccensioni = 1;

                        // Sets up that entry with a single ignition: device 0x1F, duration 2,
                        // param1 0x0F, and zero delay, product variation and param2.
                        getVMCDataFile().VMCSelections[selLast].DeviceID[0] = 0x1F;
                        getVMCDataFile().VMCSelections[selLast].internal_setIgnitionDuration(0, new VMCdataFile.SelDuration(2));
                        getVMCDataFile().VMCSelections[selLast].DelayTime[0] = 0;
                        getVMCDataFile().VMCSelections[selLast].ProductVar[0] = 0;
                        getVMCDataFile().VMCSelections[selLast].internal_setIgnitionParam1(0, new VMCdataFile.SelParam1(0x0F));
                        getVMCDataFile().VMCSelections[selLast].ignitionParam2[0] = 0;

                        // Then it is vended like a free vend at price 0, but without the
                        // availability, ready-state and cup checks of the FreeVend branch.
                        getVMCStatus().InitializeSel((byte)(selLast+1));
                        getVMCStatus().SelPriceGPU = 0;
                        getVMCStatus().SelectionType = eSelectionType.freeVend;                       

                        getVMCStatus().SetSelectionRequestToCPU();

                        timerTask.setWhat(FormProg01.TimerTask.eTask.DeviceTest);
                        return;
                    }
                    // Cup cover
                    else if (myProgEl[GetIndexSelected()].ArrayIndex == numDevices + 2)
                    {                        
                        // The cup cover test needs CoverState to be exactly 100. Any other value
                        // is shown in the message and the guard is released.
                        if (getVMCStatus().CoverState != 100)
                        {
                            labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestCupCoverNotReady, getVMCStatus().CoverState), false);

                            OperationActive = false;
                            return;
                        }                        

                        myDeviceID = (byte)0x42;
                        getVMCCom().runDeviceTest(myDeviceID, 0x8C, 0x00, 0x00,false,false,true);

                    }
                    // Tea bag
                    else if (myProgEl[GetIndexSelected()].ArrayIndex == numDevices + 3)
                    {
                        // The same rule applies to the tea bag test with TeaBagState.
                        if (getVMCStatus().TeaBagState != 100)
                        {
                            labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestTeaBagNotReady, getVMCStatus().TeaBagState), false);

                            OperationActive = false;
                            return;
                        }

                        myDeviceID = (byte)0x42;
                        getVMCCom().runDeviceTest(myDeviceID, 0x6E, 0x00, 0x00, false, true, false);
                    }
                }
                else
                {
                    // The selection-ignition tests refuse to run while the cup sensor detects a
                    // cup.
                    if (getVMCStatus().isSensorCupDetecting())
                    {
                        labelParamDescSet(TRANSLATE(eMsgUsr.SelNotAvailable_RemoveCup), false);
                        OperationActive = false;
                        return;
                    }

                    int numSel;
                    int numInsie;

                    numSel = myProgEl[GetIndexSelected()].SelNum - 1; // l'indici delle selezioni parte da 1
                    numInsie = myProgEl[GetIndexSelected()].ArrayIndex;

                    // ArrayIndex is the ignition index within the selection, and the device,
                    // duration and param1 are taken from that ignition's stored data.
                    myDeviceID = getVMCDataFile().VMCSelections[numSel].DeviceID[numInsie];

                    durataOParametro1 = getVMCDataFile().VMCSelections[numSel].getIgnitionDuration(numInsie).viewAs_raw();
                    // For the SelParam1 key the duration is sent as 0, so only the stored param1
                    // reaches the device.
                    if (myProgEl[GetIndexSelected()].ParamKey == "VMCSelections_SelParam1")
                    {
                        durataOParametro1 = 0;
                    }
                    parametro1OParametro2 = getVMCDataFile().VMCSelections[numSel].getIgnitionParam1(numInsie).viewAs_raw();

                    getVMCCom().runDeviceTest(myDeviceID, durataOParametro1, parametro1OParametro2, 0);
                }

                // Shared hand-off for the device and ignition tests; OperationActive and the
                // disabled button stay as they are.
                timerTask.setWhat(FormProg01.TimerTask.eTask.DeviceTest);
                return;
            }

            // Adds an ignition. The entered position is clamped to 1 to NumAccensioni + 1 and made
            // zero-based, so with 3 ignitions an entry of 7 gives position 3, after the last one,
            // and 0 gives position 0.
            if (myProgEl[GetIndexSelected()].ParamKey == "VMCSelections_AddAccensione")
            {
                try
                {
                    SaveNodesVal();

                    int nSel;
                    int accens;
                    int savedSelectedIndex;

                    nSel = myProgEl[GetIndexSelected()].SelNum - 1;
                    accens = (int)myProgEl[GetIndexSelected()].value;

                    if (accens < 1)
                        accens = 1;

                    if (accens > getVMCDataFile().VMCSelections[nSel].NumAccensioni + 1)
                        accens = getVMCDataFile().VMCSelections[nSel].NumAccensioni + 1;

                    accens--;

                    Globals.DEBUGMSG("add accensione. Sel=" + (nSel + 1).ToString() + ", accensione=" + accens.ToString());

                    // The index is captured before the tree is rebuilt, because myProgEl entries
                    // are read from the rebuilt tree afterwards.
                    savedSelectedIndex = GetIndexSelected();

                    showPleaseWait(1);
                    SuspendLayout();

                    SaveNodesVal();
                    getVMCDataFile().VMCSelections[nSel].addIgnitionAtPos(accens);

                    // The tree is cleared and rebuilt from the data file so it shows the new
                    // ignition.
                    treeViewProg.Nodes.Clear();
                    BuildProgTree();

                    // The node selected is savedSelectedIndex + 2 + 5 × accens. For example, 100
                    // with accens 2 selects entry 112.
                    treeViewProg.SelectedNode = myProgEl[savedSelectedIndex + 2 + (5 * accens)].pNode;

                    ResumeLayout();
                    hidePleaseWaitNow();

                    hidePleaseWaitNow();
                    OperationActive = false;
                    treeViewProg.Focus();

                    // treeViewEvent is called directly after selecting and focusing the node.
                    treeViewEvent();
                }
                catch (Exception ex)
                {
                    // Any exception in this branch is only logged and the guard released.
                    Globals.DEBUGMSG("3576 => ex = " + ex.Message);
                    OperationActive = false;
                }

                return;
            }

            // Removes an ignition. The position is clamped to 1 to NumAccensioni and made
            // zero-based, so with 3 ignitions an entry of 5 removes position 2.
            if (myProgEl[GetIndexSelected()].ParamKey == "VMCSelections_RemoveAccensione")
            {
                int nSel;
                int accens;
                int nAt;

                nSel = myProgEl[GetIndexSelected()].SelNum - 1;
                accens = (int)myProgEl[GetIndexSelected()].value;

                if (accens < 1)
                    accens = 1;

                if (accens > getVMCDataFile().VMCSelections[nSel].NumAccensioni)
                    accens = getVMCDataFile().VMCSelections[nSel].NumAccensioni;

                accens--;

                Globals.DEBUGMSG("Remove accensione. Sel=" + (nSel + 1).ToString() + ", accensione=" + accens.ToString());

                nAt = GetIndexSelected();

                showPleaseWait(1);
                SuspendLayout();

                SaveNodesVal();
                getVMCDataFile().VMCSelections[nSel].removeIgnitionAtPos(accens);

                treeViewProg.Nodes.Clear();
                BuildProgTree();

                // Selects entry nAt + 1 first and then, after the guard is cleared, entry nAt,
                // which remains the final selection.
                treeViewProg.SelectedNode = myProgEl[nAt + 1].pNode;

                ResumeLayout();
                hidePleaseWaitNow();

                OperationActive = false;
                treeViewProg.SelectedNode = myProgEl[nAt].pNode;
                treeViewProg.Focus();

                treeViewEvent();
                return;
            }

            // Washing test. It needs a ready machine and sets noCup on the data file before
            // sending.
            if (myProgEl[GetIndexSelected()].ParamKey == "Washing")
            {
                byte indexCNTRDevice;
                byte indexMix;

                if (!getVMCStatus().isVMCReady())
                {
                    labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestVmcNotReady), false);
                    OperationActive = false;
                    return;
                }

                getVMCDataFile().noCup = true;

                labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestInitializing), false);

                // Indexes below NumMixers are sent as the device ID directly. Higher ones are
                // offset from 0x5B; for example, with 3 mixers ArrayIndex 4 sends device 0x5C.
                if (myProgEl[GetIndexSelected()].ArrayIndex >= getVMCDataFile().VMCGen.NumMixers) // valvole + mixers comandati da CNTR
                {
                    indexCNTRDevice = (byte)(0x5B + (myProgEl[GetIndexSelected()].ArrayIndex - getVMCDataFile().VMCGen.NumMixers));
                    getVMCCom().runDeviceTest(indexCNTRDevice, NUM_EVENTS_TO_DISPLAY, 0x00, 0x00);
                }
                else
                {
                    indexMix = myProgEl[GetIndexSelected()].ArrayIndex;
                    getVMCCom().runDeviceTest(indexMix, NUM_EVENTS_TO_DISPLAY, 0x00, 0x00);
                }

                timerTask.setWhat(FormProg01.TimerTask.eTask.Washing);
                return;
            }

            // Two steps driven by LavaggioSanitario_state. From 0 it checks readiness, hides the
            // controls, sends the command with the numeric value, moves to state 1 and starts the
            // timer task. From any other state a click sets state 3 and raises the request again.
            if (myProgEl[GetIndexSelected()].ParamKey == "LavaggioSanitario")
            {
                if (getVMCCom().LavaggioSanitario_state == 0)
                {
                    if (!getVMCStatus().isVMCReady())
                    {
                        labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestVmcNotReady), false);
                        OperationActive = false;
                        return;
                    }

                    paramButton.Visible = false;
                    paramNumeric.Visible = false;

                    labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestInitializing), false);

                    getVMCCom().CommandCPUGettType = VMCcom.CommandCPUGettType_LavaggioSanitario;
                    getVMCCom().CommandCPUGettParam = (ushort)priv_getParamNumericValue();
                    getVMCCom().LavaggioSanitario_state = 1;
                    getVMCCom().RequestCPUGett = 1;

                    timerTask.setWhat(FormProg01.TimerTask.eTask.LavaggioSanitario);
                    return;
                }
                else
                {
                    // The second step has no readiness check and no timer change, and
                    // OperationActive stays set.
                    paramButton.Visible = false;

                    labelParamDescSet("starting washing...", false);
                    getVMCCom().LavaggioSanitario_state = 3;
                    getVMCCom().RequestCPUGett = 1;

                    return;
                }
            }

            // Zeroes the decounter at ArrayIndex and also the value of the myProgEl entry just
            // before the selected one, then writes the counter file.
            if (myProgEl[GetIndexSelected()].ParamKey == "DecounterReset")
            {
                int dcIndex;

                dcIndex = myProgEl[GetIndexSelected()].ArrayIndex;

                getVMCDataAudit().DACounter.decounters[dcIndex] = 0;
                myProgEl[GetIndexSelected() - 1].value = 0;
                getVMCDataAudit().counterFile_serializeAndWrite();

                labelParamDescSet(TRANSLATE(eMsgProg.DecounterFinished), false);
                OperationActive = false;

                return;
            }

            // Partial reset: the event is written first. The CPU request with parameter 1 is
            // raised, the local partial counters are reset and written, and the whole tree is
            // rebuilt.
            if (myProgEl[GetIndexSelected()].ParamKey == "DA_PartialReset")
            {
                getVMCDataAudit().WriteEvent_ResetPartialMan();

                showPleaseWait(1);
                getVMCCom().CommandCPUGettType = VMCcom.CommandCPUGettType_ResetCounterDA;
                getVMCCom().CommandCPUGettParam = 1;
                getVMCCom().RequestCPUGett = 1;
                getVMCDataAudit().counterFile_resetPartialCountersAndWriteFile();

                SaveNodesVal();
                buildTree();

                labelParamDescSet(TRANSLATE( eMsgProg.DA_ResetPartialFinished ), false);
                hidePleaseWait();

                // Sleeps for 100 ms on the click thread before the guard is released.
                Thread.Sleep(100);

                OperationActive = false;
                return;
            }

            // Full reset uses the same CPU command with parameter 2 and writes no event. Globals
            // resets the data-audit files, and only the data-audit subtree is rebuilt.
            if (myProgEl[GetIndexSelected()].ParamKey == "DA_FullReset")
            {
                getVMCCom().CommandCPUGettType = VMCcom.CommandCPUGettType_ResetCounterDA;
                getVMCCom().CommandCPUGettParam = 2;
                getVMCCom().RequestCPUGett = 1;

                Globals.fullResetDataAuditFiles();
                buildDataAuditSubtree(nodeDataAudit, true);

                labelParamDescSet(TRANSLATE( eMsgProg.DA_ResetFullFinished ), false);
                OperationActive = false;
                return;
            }

            // Writes the reset event and rebuilds the tree; no CPU command is sent.
            if (myProgEl[GetIndexSelected()].ParamKey == "EventLog_Reset")
            {
                getVMCDataAudit().WriteEvent_ResetErrorLog();

                showPleaseWait(1);
                SaveNodesVal();
                buildTree();

                labelParamDescSet( TRANSLATE( eMsgProg.ErrorsLogResetFinished ), false);
                hidePleaseWait();
                Refresh();

                Thread.Sleep(100);

                OperationActive = false;

                return;
            }

            // Same sequence for the washing log, ending with the literal text "done".
            if (myProgEl[GetIndexSelected()].ParamKey == "LogLavaggi_Reset")
            {
                getVMCDataAudit().WriteEvent_ResetLogLavaggi();

                showPleaseWait(1);
                SaveNodesVal();
                buildTree();

                labelParamDescSet("done", false);
                hidePleaseWait();
                Refresh();

                Thread.Sleep(100);

                OperationActive = false;

                return;

            }

            // A coin eject is requested only when RequestCPUGett is not already 1. Otherwise the
            // click is logged and dropped.
            if (myProgEl[GetIndexSelected()].ParamKey == "VMCPay_MDBCoinEject")
            {
                Globals.DEBUGMSG("MDBCoinEject button pressed");
                
                if (1 != getVMCCom().RequestCPUGett)
                {
                    Globals.DEBUGMSG(string.Format("MDBCoinEject button pressed ->{0}", (int)getVMCCom().RequestCPUGett));
                    getVMCCom().CommandCPUGettType = VMCcom.CommandCPUGettType_ManualEjectCoin;
                    // The numeric control is one-based and the command takes a zero-based tube
                    // index, so 2 requests tube 1.
                    getVMCCom().CommandCPUGettParam = (ushort)(paramNumeric.Value - 1);
                    getVMCCom().RequestCPUGett = 1;

                    // The same tube's TubeVal is added to both the partial and the total ejected
                    // change-giver values when the request is raised.
                    getVMCDataAudit().DACounter.partValueEjectedChangeGiver += getVMCDataFile().VMCPay.TubeVal[(int)(priv_getParamNumericValue() - 1)];
                    getVMCDataAudit().DACounter.totValueEjectedChangeGiver += getVMCDataFile().VMCPay.TubeVal[(int)(priv_getParamNumericValue() - 1)];


                    OperationActive = false;

                    Globals.DEBUGMSG("MDBCoinEject button pressed exit");
                }
                else
                {
                    OperationActive = false;

                    Globals.DEBUGMSG("MDBCoinEject button pressed aborted");
                }
                OperationActive = false;

                return;
            }

            // Copies one price into every selection whose type is not presel. It scans myProgEl
            // forward from the selection's start index to the VMCSelections_Prices entry with the
            // same ArrayIndex. Only myProgEl values change here.
            if (myProgEl[GetIndexSelected()].ParamKey == "VMCPay_MassSetPrice")
            {
                byte priceIndex;
                decimal valore;
                byte k;
                int q;

                priceIndex = myProgEl[GetIndexSelected()].ArrayIndex;
                valore = priv_getParamNumericValue();

                showPleaseWait(1);

                for (k = 0; k < getVMCDataFile().VMCGen.NumSelections; k++)
                {
                    q = TAGINDEX_INIZIO_SINGOLA_SELEZIONE[k];
                    if (getVMCDataFile().VMCSelections[k].getSelectionType() != eVMCSelectionType.presel)
                    {
                        // The scan stops only when a matching entry is found.
                        while (true)
                        {
                            if ((myProgEl[q].ParamKey == "VMCSelections_Prices") &&
                                (myProgEl[q].ArrayIndex == priceIndex))
                            {
                                myProgEl[q].value = valore;
                                break;
                            }
                            q++;
                        }
                    }
                }

                hidePleaseWaitNow();
                labelParamDescSet("ALL PRICES ARE SET", false);
                OperationActive = false;
                return;
            }

            // Same scan as the price branch, for VMCSelections_CupDiscounts entries with the same
            // ArrayIndex.
            if (myProgEl[GetIndexSelected()].ParamKey == "VMCPay_MassSetCupDiscount")
            {
                byte discIndex;
                decimal valore;
                byte k;
                int q;

                discIndex = myProgEl[GetIndexSelected()].ArrayIndex;
                valore = priv_getParamNumericValue();

                showPleaseWait(1);

                for (k = 0; k < getVMCDataFile().VMCGen.NumSelections; k++)
                {
                    q = TAGINDEX_INIZIO_SINGOLA_SELEZIONE[k];

                    if (getVMCDataFile().VMCSelections[k].getSelectionType() != eVMCSelectionType.presel)
                    {
                        while (true)
                        {
                            if ((myProgEl[q].ParamKey == "VMCSelections_CupDiscounts") &&
                                (myProgEl[q].ArrayIndex == discIndex))
                            {
                                myProgEl[q].value = valore;
                                break;
                            }
                            q++;
                        }
                    }
                }

                hidePleaseWaitNow();
                labelParamDescSet("ALL DISCOUNTS ARE SET", false);
                OperationActive = false;
                return;
            }

            // Grinder calibration. It needs a ready machine and always targets device 21 or 22
            // from ArrayIndex.
            if (myProgEl[GetIndexSelected()].ParamKey == "GrinderCalibration")
            {

                if (!getVMCStatus().isVMCReady())
                {
                    labelParamDesc.Text = TRANSLATE(eMsgProg.DeviceTestVmcNotReady);
                    OperationActive = false;
                    return;
                }

                byte grinderDevID;

                //Siamo per forza in un caffe
                grinderDevID = (byte)(21 + myProgEl[GetIndexSelected()].ArrayIndex);

                //tempoDiLavaggio
                ushort tempoDiLavaggio;
                tempoDiLavaggio = (getVMCDataFile().VMCAdv.EspressoGroupType == (byte)eEspressoGroupType.IDRO) ? (ushort)60 : (ushort)40;

                // The wash time is 60 for IDRO and 40 otherwise, and the grind value comes from
                // the numeric control cast to byte. The please-wait indicator stays up for the
                // timer task.
                getVMCCom().runDeviceTest(grinderDevID, tempoDiLavaggio, (byte)paramNumeric.Value, 0);

                showPleaseWait(1);
                timerTask.setWhat(FormProg01.TimerTask.eTask.GrinderCalibration);
                return;
            }

            // Sends the rotation command for the grinder at ArrayIndex and stores the entered
            // value in field A when the index is 0, and in field B for any other index.
            if (myProgEl[GetIndexSelected()].ParamKey == "VMCxxx_Varigrind_Rotation_Grinder")
            {
                if (!getVMCStatus().isVMCReady())
                {
                    labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestVmcNotReady), false);
                    OperationActive = false;
                    return;
                }

                getVMCCom().CommandCPUGettType = VMCcom.CommandCPUGettType_Varigrind_SetRotation;
                getVMCCom().RequestCPUGett = 1; // il comando deve partire
                // The parameter is assigned after RequestCPUGett is already 1.
                getVMCCom().CommandCPUGettParam = myProgEl[GetIndexSelected()].ArrayIndex;

                if (myProgEl[GetIndexSelected()].ArrayIndex == 0)
                {
                    getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_A = (ushort)myProgEl[GetIndexSelected()].value;
                }
                else
                {
                    getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_B = (ushort)myProgEl[GetIndexSelected()].value;
                }

                timerTask.setWhat(FormProg01.TimerTask.eTask.Varigrind_SetRotation);

                showPleaseWait(1);
                labelParamDescSet("initializing...", false);

                return;
            }

            // Writes the ClearFC event, clears the conversion factors in VMCGen, saves and
            // rebuilds the tree so the cleared values appear.
            if (myProgEl[GetIndexSelected()].ParamKey == "DA_ClearFC")
            {
                getVMCDataAudit().WriteEvent_ClearFC();
             
                showPleaseWait(1);
                getVMCDataFile().VMCGen.internal_clearConversionFactor();
                SaveNodesVal();
            
                buildTree();
                                
                labelParamDescSet("Clear Calibration Factors DONE", false);
                hidePleaseWait();
                Refresh();
                
                Thread.Sleep(100);
                OperationActive = false;

                return;
            }

            // Starts the modem test through the CPU request and hides the button while the timer
            // task runs.
            if (myProgEl[GetIndexSelected()].ParamKey == "ModemTest")
            {
                if (!getVMCStatus().isVMCReady())
                {
                    labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestVmcNotReady), false);
                    OperationActive = false;
                    return;
                }

                getVMCCom().CommandCPUGettType = VMCcom.CommandCPUGettType_ModemTest;
                getVMCCom().RequestCPUGett = 1; // il comando deve partire

                timerTask.setWhat(FormProg01.TimerTask.eTask.ModemTest);


                labelParamDescSet("initializing", false);
                paramButton.Visible = false;

                return;
            }

            if (myProgEl[GetIndexSelected()].ParamKey == "VMCAdv_LanguageCode")
            {
                showPleaseWait(1);

                // The entry's value is cast to eLangCode. The locale is reloaded before buildTree,
                // so the rebuilt tree and the message are both in the new language.
                getVMCDataFile().VMCAdv.langCode = (eLangCode)(int)myProgEl[GetIndexSelected()].value;
                SaveNodesVal();

                Globals.reloadLocale();
                buildTree();

                labelParamDescSet( TRANSLATE( eMsgProg.Language_Desc ), false);
                hidePleaseWait();
                Refresh();

                OperationActive = false;
                return;
            }

            if (myProgEl[GetIndexSelected()].ParamKey == "VMCAdv_Descaling")
            {
                // Asks for descaling state 0. If the call returns false, the message goes to
                // labelProgTree, not labelParamDesc, with the current DescalingCommand.
                if (!getVMCCom().DescalingCommandSet((VMCcom.eDescalingState) (byte)0 ))
                {
                    labelProgTree.Text = String.Format("Descaling command not processed {0}", getVMCCom().DescalingCommand);
                }
                OperationActive = false;
                return;
            }

            // Espresso warmup needs a nonzero duration. If the start fails, OperationActive is
            // cleared at the end of the method.
            if ("VMCAdv_SelEspressoWarmupDuration" == myProgEl[GetIndexSelected()].ParamKey )
            {
                // Short-circuit: SelectionWarmupStart is called, with 1 as its first argument,
                // only for a nonzero value.
                if ((myProgEl[GetIndexSelected()].value != 0) && 
                    getVMCStatus().SelectionWarmupStart(1, (int)myProgEl[GetIndexSelected()].value) )
                {
                    OperationActive = true;

                    timerTask.setWhat(FormProg01.TimerTask.eTask.SelectioWarmupActivation);
                    showPleaseWait(1);

                    Refresh();
                    return;
                }
            }
            else if ("VMCAdv_SelEvHotWarmupTest" == myProgEl[GetIndexSelected()].ParamKey)
            {
                byte warmupDsec;
                byte valveMask;
                int k;
                
                // The warmup duration comes from the entry just before the selected one, and the
                // selected entry's value chooses the valve.
                warmupDsec = (byte)myProgEl[GetIndexSelected()-1].value;

                if ( (warmupDsec > 0 ) &&
                     (myProgEl[GetIndexSelected()].value > 0) )
                {
                    // The mask starts at 2 and is doubled value - 1 times, giving 2^value. For
                    // value 3 the mask is 8, and the debug line logs 8 / 2 = 4.
                    valveMask = 2;
                    for (k = 0 ; k < (myProgEl[GetIndexSelected()].value - 1) ; k++)
                    {
                        valveMask *= 2;
                    }

                    Globals.DEBUGMSG(String.Format("SelectionWarmupTest on EVHot={0:x2} duration {1}dsec", valveMask / 2, warmupDsec));
                    // Only a successful start hands off to the timer task. Otherwise control falls
                    // through to the final clear.
                    if (getVMCStatus().SelectionWarmupStart(valveMask, warmupDsec))
                    {
                        OperationActive = true;

                        timerTask.setWhat(FormProg01.TimerTask.eTask.SelectioWarmupActivation);
                        showPleaseWait(1);                        
                        Refresh();
                        return;
                    }
                }
            }

            // Reached when no key matched, or when a warmup branch did not start; it releases the
            // guard.
            OperationActive = false;
        }

        public void DebugMessage(string text) 
        {
        }
    }

}
