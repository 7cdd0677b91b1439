/*
 * Formats the coin-mechanism tube counts for display and runs the full-machine test as a state
 * machine that moves one state per call, chosen by fms.status. Most test states write a temporary
 * selection into the slot at index NumSelections and then ask the CPU to run it as selection
 * NumSelections + 1. Progress is shown through fms.test_start and fms.test_update. States 1 to 10
 * release product material, pulse the hot valves in turn, wait two seconds and run each mixer.
 * States 20 to 25 run all hot valves together twice. Both sequences end in state 99, which
 * restores the SugarRelease value saved when the sequence began.
 */
using System.Windows.Forms;

namespace galneTra.Prog
{
    public partial class FormProg01 : FormWithReturnCode
    {
        /// <summary>
        /// Builds one line from the VMC status, such as "Number of coins in the tubes: T1=5 full,
        /// T2=0, ..., T16=3  - Total Value: 120". Counts come from CoinMech_Tubes_NumCoins, the "
        /// full" suffix comes from CoinMech_Tubes_FullFlag, and the total comes from
        /// CoinMech_Tubes_TotalValCoins. Exactly 16 tubes are read, so both arrays must hold at
        /// least 16 entries.
        /// </summary>
        string Get_MDB_TubesStatusString()
        {
            string ret = "Number of coins in the tubes: ";

            // Tube labels are one-based, so index 0 prints as T1 and index 15 prints as T16.
            for (int ii = 0; ii < 16; ii++)
            {
                ret += ("T" + (ii + 1).ToString() + "=");
                ret += getVMCStatus().CoinMech_Tubes_NumCoins[ii];

                if (getVMCStatus().CoinMech_Tubes_FullFlag[ii])
                {
                    ret += " full";
                }

                // No separator is written after index 15, so the tube list ends directly before
                // the total.
                if (ii != 15)
                {
                    ret += ", ";
                }
            }

            // The two leading spaces and the dash set the total apart from the tube list.
            string info01 = "  - Total Value: " + getVMCStatus().CoinMech_Tubes_TotalValCoins;
            ret = ret + info01;
            return ret;
        }

        /// <summary>
        /// Runs the code for the state held in fms.status once per call, so the caller must call it
        /// repeatedly. In states 3, 5, 22 and 24 this method leaves fms.status unchanged and only
        /// refreshes the progress label through fms.test_update.
        /// </summary>
        private void GestioneFullMachineTest()
        {
            ushort ii, numSel;
            byte numAccensioni, durata_elettrovalvole, durata_mixer, durata_mix;
            ushort durata_hot;

            // numSel is the number of configured selections and is used as the index of the
            // selection slot the test overwrites. The CPU is then asked for selection numSel + 1.
            // For example, with 40 selections, slot 40 is filled and selection 41 is requested.
            numSel = getVMCDataFile().VMCGen.NumSelections;
            durata_elettrovalvole = 25; // durata accensione elettovalvole di selezione (ms) durante il test
            durata_mixer = 10; // durata accensione mixer di selezione (ms) durante il test
            // On time given to every hot valve in states 21 and 23, where all valves start
            // together.
            durata_hot = 3000;
            // Passed to runDeviceTest as the run time of each mixer in state 8.
            durata_mix = 20;

            switch (fms.status)
            {
                case 1:
                    // The configured value is kept so that state 99 can put it back after the test
                    // forces sugar release on.
                    fms.sugarRelease_old = getVMCDataFile().VMCAdv.SugarRelease;
                    getVMCDataFile().VMCAdv.SugarRelease = 1; // abilita sugar release 
                    fms.status++;
                    break;
                case 2:
                    // SGANCIAMENTO COPPA E MATERIALI DI PRODOTTO
                    if (!getVMCStatus().isVMCReady())
                    {
                        // A machine that is not ready ends the whole test by jumping to state 99,
                        // which still restores sugar release.
                        labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestVmcNotReady), false);
                        fms.status = 99;
                        return;
                    }

                    if (getVMCStatus().isSensorCupDetecting())
                    {
                        // With a cup detected, fms.status stays the same, so this state is retried
                        // on each later call until the cup is removed.
                        labelParamDescSet(TRANSLATE(eMsgUsr.SelNotAvailable_RemoveCup), false);
                        return;
                    }

                    // Sets up material release: spade and tea release on, cup size 0 and no arm
                    // delay. The cup cover is released only when the data file reports a cover
                    // selection.
                    getVMCDataFile().VMCSelections[numSel].setSelectionType(eVMCSelectionType.active);
                    getVMCDataFile().VMCSelections[numSel].FlagCupSize = 0;
                    getVMCDataFile().VMCSelections[numSel].FlagSpade = 1; // attiva rilascio materiale
                    getVMCDataFile().VMCSelections[numSel].FlagReleaseTea = 1; // attiva test rilascio tea
                    getVMCDataFile().VMCSelections[numSel].FlagReleaseCupCover = 0;
                    getVMCDataFile().VMCSelections[numSel].ArmDelay = 0; // no ritardo! rilascia subito

                    if (getVMCDataFile().isThereSel_Cover) getVMCDataFile().VMCSelections[numSel].FlagReleaseCupCover = 1;

                    // valuta il numero di prodotti (ciascuno pu๒ avere stessa strategia di accensione)
                    numAccensioni = getVMCDataFile().VMCGen.NumProducts;
                    // BTio machines number product motors from device 1 and use all NumProducts.
                    // Other machines start at device 3 and drop two from the count.
                    if (getVMCDataFile().VMCGen.getVMCType() == eVMCType.BTio)
                    {
                        myDeviceID = 1; // primo motore di prodotto
                    }
                    else
                    {
                        myDeviceID = 3; // primo motore di prodotto
                        numAccensioni = (byte)(numAccensioni - 2); // buchi 29-30 non legati a prodotti
                    }

                    getVMCDataFile().VMCSelections[numSel].NumAccensioni = numAccensioni;

                    for (ii = 0; ii < numAccensioni; ii++)
                    {
                        getVMCDataFile().VMCSelections[numSel].DeviceID[ii] = myDeviceID;
                        getVMCDataFile().VMCSelections[numSel].internal_setIgnitionDuration(ii, new VMCdataFile.SelDuration((ushort)durata_elettrovalvole));
                        // Staggers the starts so device ii begins at 25*ii + 10*(ii+1), giving 10,
                        // 45, 80 and so on. Each start is 35 after the previous one, so each
                        // 25-long pulse ends 10 before the next one begins and no two devices are
                        // on at once.
                        getVMCDataFile().VMCSelections[numSel].DelayTime[ii] = (ushort)(durata_elettrovalvole * ii + durata_mixer * (ii + 1));
                        getVMCDataFile().VMCSelections[numSel].ProductVar[ii] = 0;
                        getVMCDataFile().VMCSelections[numSel].internal_setIgnitionParam1(ii, new VMCdataFile.SelParam1((byte)0));
                        getVMCDataFile().VMCSelections[numSel].ignitionParam2[ii] = 0;
                        // Device IDs are consecutive, one for each ignition entry.
                        myDeviceID++;
                    }

                    // InitializeSel takes the one-based selection number, hence numSel + 1. The
                    // price is set to zero and the type to post_sale before
                    // SetSelectionRequestToCPU raises the request.
                    getVMCStatus().InitializeSel((byte)(numSel + 1));
                    getVMCStatus().SelPriceGPU = 0;
                    getVMCStatus().SelectionType = (byte)eVMCSelectionType.post_sale; // user cmd
                    getVMCStatus().SetSelectionRequestToCPU();
                    showPleaseWait(1);
                    // numAccensioni is reused in the label text, for example "27 product motors".
                    fms.test_start(20, true, labelParamDesc,
                        TRANSLATE(eMsgProg.DeviceTestInitializing), TRANSLATE(eMsgProg.DeviceTestInProgress), TRANSLATE(eMsgProg.DeviceTestFinished),
                        numAccensioni + " product motors");
                    fms.status++;
                    break;
                case 3:
                    // fms.status is not changed here, so this state repeats on every call while
                    // the label is refreshed.
                    fms.test_update(labelParamDesc);
                    break;
                // VALVOLE HOT
                case 4:
                    // Clears the wait indicator that was shown while the previous selection ran.
                    hidePleaseWaitNow();

                    if (!getVMCStatus().isVMCReady())
                    {
                        labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestVmcNotReady), false);
                        fms.status = 99;
                        return;
                    }

                    if (getVMCStatus().isSensorCupDetecting())
                    {
                        labelParamDescSet(TRANSLATE(eMsgUsr.SelNotAvailable_RemoveCup), false);
                        return;
                    }

                    getVMCDataFile().VMCSelections[numSel].setSelectionType(eVMCSelectionType.active);
                    // Cup size code 1 is used when the data file has a big-cup selection,
                    // otherwise code 2.
                    if (getVMCDataFile().isThereSel_BigCup)
                        getVMCDataFile().VMCSelections[numSel].FlagCupSize = 1;
                    else
                        getVMCDataFile().VMCSelections[numSel].FlagCupSize = 2; // small

                    // These flags are zeroed here, including FlagSpade and FlagReleaseTea that
                    // state 2 left at 1. Without this, the valve run would repeat the spade and
                    // tea release.
                    getVMCDataFile().VMCSelections[numSel].FlagSpade = 0; // no changer
                    getVMCDataFile().VMCSelections[numSel].FlagReleaseTea = 0; // no test rilascio tea
                    getVMCDataFile().VMCSelections[numSel].FlagReleaseCupCover = 0; // no coperchi
                    getVMCDataFile().VMCSelections[numSel].ArmDelay = 0; // no ritardo gruppo
                    getVMCDataFile().VMCSelections[numSel].FlagSpadeAfter = 0;  // no change after
                    getVMCDataFile().VMCSelections[numSel].FlagSpadeNoSugar = 0;  // no change, no sugar
                    getVMCDataFile().VMCSelections[numSel].FlagSpare1 = 0;
                    getVMCDataFile().VMCSelections[numSel].FlagSpare2 = 0;
                    getVMCDataFile().VMCSelections[numSel].FlagCoffeeAfter = 0;
                    getVMCDataFile().VMCSelections[numSel].PreinfusionTime = 0;

                    // Hot valves are numbered upward from device 31, one per valve.
                    myDeviceID = 31; // deviceID primo ingrediente

                    // The chained assignment sets both the selection's ignition count and the
                    // local loop bound to NumValvesHot.
                    numAccensioni = getVMCDataFile().VMCSelections[numSel].NumAccensioni = getVMCDataFile().VMCGen.NumValvesHot;

                    for (ii = 0; ii < numAccensioni; ii++)
                    {
                        getVMCDataFile().VMCSelections[numSel].DeviceID[ii] = myDeviceID; // pa22x
                        getVMCDataFile().VMCSelections[numSel].internal_setIgnitionDuration(ii, new VMCdataFile.SelDuration((ushort)durata_elettrovalvole));
                        // Uses the same 35-step stagger as the product motors, so the hot valves
                        // open one after another and never together.
                        getVMCDataFile().VMCSelections[numSel].DelayTime[ii] = (ushort)(durata_elettrovalvole * ii + durata_mixer * (ii + 1));
                        getVMCDataFile().VMCSelections[numSel].ProductVar[ii] = 0;
                        getVMCDataFile().VMCSelections[numSel].internal_setIgnitionParam1(ii, new VMCdataFile.SelParam1((byte)15)); // mix_later=1 + delivery_timeout_secs=14 (14+1=15)
                        getVMCDataFile().VMCSelections[numSel].ignitionParam2[ii] = 0;
                        myDeviceID++;
                    }

                    getVMCStatus().InitializeSel((byte)(numSel + 1));
                    getVMCStatus().SelPriceGPU = 0;
                    getVMCStatus().SelectionType = (byte)eVMCSelectionType.post_sale;
                    getVMCStatus().SetSelectionRequestToCPU();
                    showPleaseWait(1);
                    fms.test_start(20, true, labelParamDesc,
                        TRANSLATE(eMsgProg.DeviceTestInitializing), TRANSLATE(eMsgProg.DeviceTestInProgress), TRANSLATE(eMsgProg.DeviceTestFinished),
                        numAccensioni + " hot valves");
                    fms.status++;
                    break;
                case 5:
                    // Like state 3, this state leaves fms.status alone and only refreshes
                    // progress.
                    fms.test_update(labelParamDesc);
                    break;

                // utilizzo dell'apertura delle vie aria per togliere l'alimentazione alla scheda
                case 6:
                    // Same readiness and cup checks as states 2 and 4, made before the timed
                    // pause.
                    hidePleaseWaitNow();

                    if (!getVMCStatus().isVMCReady())
                    {
                        labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestVmcNotReady), false);
                        fms.status = 99;
                        return;
                    }

                    if (getVMCStatus().isSensorCupDetecting())
                    {
                        labelParamDescSet(TRANSLATE(eMsgUsr.SelNotAvailable_RemoveCup), false);
                        return;
                    }

                    // user_spare1 holds an absolute deadline on the millisecond clock, and state 7
                    // polls against it.
                    fms.user_spare1 = Globals.getTimeNowMSec() + 2000; // 2000 = tempo per spegnere scheda
                    fms.status++;
                    break;

                case 7:
                    // Until the deadline passes, each call leaves at once. The wait is measured
                    // against the clock, so it lasts about 2000 ms however often the method is
                    // called.
                    if (Globals.getTimeNowMSec() < fms.user_spare1) break;

                    fms.status++;
                    break;

                // MIXER - uso runDeviceTest poich้ ha priorit… in VMCCom - paX 1F 3D seguito da paX 1B 3D
                case 8:
                    // curMixerInTest counts the mixers already tested, and once it reaches
                    // NumMixers the test goes to state 99. With NumMixers at 0, state 99 follows
                    // immediately.
                    if (fms.curMixerInTest >= getVMCDataFile().VMCGen.NumMixers)
                    {
                        fms.status = 99;
                    }
                    else
                    {
                        // Mixer device IDs are 61 plus the zero-based index, so mixer 1 is 61 and
                        // mixer 2 is 62. This state drives the device directly instead of building
                        // a selection.
                        getVMCCom().runDeviceTest((byte)(61 + fms.curMixerInTest),
                            durata_mix, (byte)0, (byte)0);
                        showPleaseWait(1);
                        fms.test_start(20, true, labelParamDesc,
                            TRANSLATE(eMsgProg.DeviceTestInitializing), TRANSLATE(eMsgProg.DeviceTestInProgress), TRANSLATE(eMsgProg.DeviceTestFinished),
                            "mixer " + (fms.curMixerInTest + 1) + " / " + getVMCDataFile().VMCGen.NumMixers);
                        fms.status++;
                    }
                    break;
                case 9:
                    // The state stays here while test_update returns 0. Any other result counts
                    // the mixer as done and returns to state 8 for the next one.
                    if (fms.test_update(labelParamDesc) == 0) return;
                    fms.curMixerInTest++;
                    fms.status = 8; // salta a gestire il prossimo mixer
                    break;
                case 10:
                    hidePleaseWaitNow();
                    // Clears the wait indicator and ends the test through state 99.
                    fms.status = 99; // go to end
                    break;
                // FUNZIONAMENTO CONTEMPORANEO DI TUTTE LE VALVOLE - SELEZIONE HOT VALVE
                case 20:
                    // Entry to the second sequence. It saves and forces sugar release exactly like
                    // state 1, so state 99 restores the value in either sequence.
                    fms.sugarRelease_old = getVMCDataFile().VMCAdv.SugarRelease;
                    getVMCDataFile().VMCAdv.SugarRelease = 1; // abilita sugar release 
                    fms.status++;
                    break;
                case 21:
                    hidePleaseWaitNow();

                    if (!getVMCStatus().isVMCReady())
                    {
                        labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestVmcNotReady), false);
                        fms.status = 99;
                        return;
                    }

                    if (getVMCStatus().isSensorCupDetecting())
                    {
                        labelParamDescSet(TRANSLATE(eMsgUsr.SelNotAvailable_RemoveCup), false);
                        return;
                    }

                    // The wait indicator is also shown again just before test_start below.
                    showPleaseWait(1);

                    getVMCDataFile().VMCSelections[numSel].setSelectionType(eVMCSelectionType.active);
                    if (getVMCDataFile().isThereSel_BigCup)
                        getVMCDataFile().VMCSelections[numSel].FlagCupSize = 1;
                    else
                        getVMCDataFile().VMCSelections[numSel].FlagCupSize = 2; // small

                    getVMCDataFile().VMCSelections[numSel].FlagSpade = 0; // no changer
                    getVMCDataFile().VMCSelections[numSel].FlagReleaseTea = 0; // no test rilascio tea
                    getVMCDataFile().VMCSelections[numSel].FlagReleaseCupCover = 0; // no coperchi
                    getVMCDataFile().VMCSelections[numSel].ArmDelay = 0; // no ritardo gruppo
                    getVMCDataFile().VMCSelections[numSel].FlagSpadeAfter = 0;  // no change after
                    getVMCDataFile().VMCSelections[numSel].FlagSpadeNoSugar = 0;  // no change, no sugar
                    getVMCDataFile().VMCSelections[numSel].FlagSpare1 = 0;
                    getVMCDataFile().VMCSelections[numSel].FlagSpare2 = 0;
                    getVMCDataFile().VMCSelections[numSel].FlagCoffeeAfter = 0;
                    getVMCDataFile().VMCSelections[numSel].PreinfusionTime = 0;

                    myDeviceID = 31; // deviceID primo ingrediente

                    // Like state 4, this uses one ignition entry per hot valve.
                    getVMCDataFile().VMCSelections[numSel].NumAccensioni = getVMCDataFile().VMCGen.NumValvesHot;

                    for (ii = 0; ii < getVMCDataFile().VMCSelections[numSel].NumAccensioni; ii++)
                    {
                        getVMCDataFile().VMCSelections[numSel].DeviceID[ii] = myDeviceID; // pa22x
                        getVMCDataFile().VMCSelections[numSel].internal_setIgnitionDuration(ii, new VMCdataFile.SelDuration(durata_hot));
                        // DelayTime 0 starts every hot valve at the same moment, and each stays on
                        // for durata_hot. State 4 staggers the same valves instead.
                        getVMCDataFile().VMCSelections[numSel].DelayTime[ii] = 0;
                        getVMCDataFile().VMCSelections[numSel].ProductVar[ii] = 0;
                        getVMCDataFile().VMCSelections[numSel].internal_setIgnitionParam1(ii, new VMCdataFile.SelParam1((byte)8)); // mix=8 - mix_waits_when_dispensing=1 + mix_later=0 (mix=8)
                        getVMCDataFile().VMCSelections[numSel].ignitionParam2[ii] = 0;
                        // Device IDs climb from 31 as in state 4.
                        myDeviceID++;
                    }

                    getVMCStatus().InitializeSel((byte)(numSel + 1));
                    getVMCStatus().SelPriceGPU = 0;
                    getVMCStatus().SelectionType = (byte)eVMCSelectionType.post_sale;
                    // The request goes out with price zero and type post_sale, as in the other
                    // selection states.
                    getVMCStatus().SetSelectionRequestToCPU();
                    showPleaseWait(1);
                    fms.test_start(20, true, labelParamDesc,
                        TRANSLATE(eMsgProg.DeviceTestInitializing), TRANSLATE(eMsgProg.DeviceTestInProgress), TRANSLATE(eMsgProg.DeviceTestFinished),
                        "all valves running - part 1");
                    fms.status++;
                    break;
                case 22:
                    // Refreshes progress only and leaves fms.status unchanged.
                    fms.test_update(labelParamDesc);
                    break;
                case 23:
                    // Repeats the checks and the selection setup of state 21 unchanged, so the
                    // valves run together a second time as part 2.
                    hidePleaseWaitNow();

                    if (!getVMCStatus().isVMCReady())
                    {
                        labelParamDescSet(TRANSLATE(eMsgProg.DeviceTestVmcNotReady), false);
                        fms.status = 99;
                        return;
                    }

                    if (getVMCStatus().isSensorCupDetecting())
                    {
                        labelParamDescSet(TRANSLATE(eMsgUsr.SelNotAvailable_RemoveCup), false);
                        return;
                    }

                    getVMCDataFile().VMCSelections[numSel].setSelectionType(eVMCSelectionType.active);
                    if (getVMCDataFile().isThereSel_BigCup)
                        getVMCDataFile().VMCSelections[numSel].FlagCupSize = 1;
                    else
                        getVMCDataFile().VMCSelections[numSel].FlagCupSize = 2; // small

                    getVMCDataFile().VMCSelections[numSel].FlagSpade = 0; // no changer
                    getVMCDataFile().VMCSelections[numSel].FlagReleaseTea = 0; // no test rilascio tea
                    getVMCDataFile().VMCSelections[numSel].FlagReleaseCupCover = 0; // no coperchi
                    getVMCDataFile().VMCSelections[numSel].ArmDelay = 0; // no ritardo gruppo
                    getVMCDataFile().VMCSelections[numSel].FlagSpadeAfter = 0;  // no change after
                    getVMCDataFile().VMCSelections[numSel].FlagSpadeNoSugar = 0;  // no change, no sugar
                    getVMCDataFile().VMCSelections[numSel].FlagSpare1 = 0;
                    getVMCDataFile().VMCSelections[numSel].FlagSpare2 = 0;
                    getVMCDataFile().VMCSelections[numSel].FlagCoffeeAfter = 0;
                    getVMCDataFile().VMCSelections[numSel].PreinfusionTime = 0;

                    myDeviceID = 31; // deviceID primo ingrediente

                    getVMCDataFile().VMCSelections[numSel].NumAccensioni = getVMCDataFile().VMCGen.NumValvesHot;

                    for (ii = 0; ii < getVMCDataFile().VMCSelections[numSel].NumAccensioni; ii++)
                    {
                        getVMCDataFile().VMCSelections[numSel].DeviceID[ii] = myDeviceID; // pa22x
                        // Every valve again gets durata_hot with no start delay.
                        getVMCDataFile().VMCSelections[numSel].internal_setIgnitionDuration(ii, new VMCdataFile.SelDuration(durata_hot));
                        getVMCDataFile().VMCSelections[numSel].DelayTime[ii] = 0;
                        getVMCDataFile().VMCSelections[numSel].ProductVar[ii] = 0;
                        getVMCDataFile().VMCSelections[numSel].internal_setIgnitionParam1(ii, new VMCdataFile.SelParam1((byte)8)); // mix=8 - mix_waits_when_dispensing=1 + mix_later=0 (mix=8)
                        getVMCDataFile().VMCSelections[numSel].ignitionParam2[ii] = 0;
                        myDeviceID++;
                    }

                    getVMCStatus().InitializeSel((byte)(numSel + 1));
                    getVMCStatus().SelPriceGPU = 0;
                    getVMCStatus().SelectionType = (byte)eVMCSelectionType.post_sale;
                    getVMCStatus().SetSelectionRequestToCPU();
                    showPleaseWait(1);
                    fms.test_start(20, true, labelParamDesc,
                        TRANSLATE(eMsgProg.DeviceTestInitializing), TRANSLATE(eMsgProg.DeviceTestInProgress), TRANSLATE(eMsgProg.DeviceTestFinished),
                        "all valves running - part 2");
                    fms.status++;
                    break;
                case 24:
                    // Like state 22, this state only refreshes progress.
                    fms.test_update(labelParamDesc);
                    break;
                case 25:
                    // Ends the second sequence through state 99.
                    fms.status = 99; // go to end
                    break;

                case 99:
                    // End state for both sequences and for every not-ready abort. It appends the
                    // finished text to whatever the label already shows.
                    hidePleaseWaitNow();
                    labelParamDesc.Text = labelParamDesc.Text + " - " + TRANSLATE(eMsgProg.DeviceTestFinished);
                    getVMCDataFile().VMCAdv.SugarRelease = fms.sugarRelease_old; // ripristina stato di partenza
                    // Clearing OperationActive and setting the timer task to None ends the
                    // operation that this state machine belongs to.
                    OperationActive = false;
                    timerTask.setWhat(TimerTask.eTask.None);
                    break;
            }
        }
    }
}
