/*
 * Sets up the programming form's parameter controls for grinder calibration, and temporarily
 * overrides a selection's settings for the FreeVend_AccLess parameter. The grinder setup hides
 * every parameter control, then in phase 2 shows a numeric editor and a test button.
 * FreeVend_AccLess_Init saves three values before overwriting them, and FreeVend_AccLess_End
 * writes them back, so End must follow Init while the same element is selected.
 */
using System.Windows.Forms;

namespace galneTra.Prog {
    public partial class FormProg01 : FormWithReturnCode {
        #region InitProgControls - Gestione variabili specifiche a seconda del tipo di programmazione

        /// <summary>
        /// Every control is hidden first, so any phase other than 2 leaves no parameter control
        /// visible.
        /// </summary>
        private void InitProgControls_GrinderCalibration(int phase) {
            panelSpareUnoEDue.Visible = false;
            labelUnitaMisura.Visible = false;
            labelParamNumAsDecimal.Visible = false;
            paramCombo.Visible = false;
            paramNumeric.Visible = false;
            paramButton.Visible = false;
            paramButton.Enabled = false;
            paramString.Visible = false;
            if (phase == 2) {
                paramNumeric.Visible = true;
                paramNumeric.ReadOnly = false;
                paramButton.Visible = true;
                priv_setParamNumericPosAndSize(Margin_Left + 100 + 5, 100);
                paramButton.Width = 60;
                paramButton.Left = Margin_Left + 185;
                paramButton.Text = TRANSLATE(eMsgProg.Test);
                paramButton.Text = paramButton.Text + " (7)";
                // The editor starts at 60, and the button shows the translated Test label followed
                // by " (7)".
                priv_setParamNumericValue(60);
                OperationActive = false;
                // On the LCD43i screen the button takes the editor's width and row, 30 pixels
                // right of the unit label if that is visible, otherwise right of the editor.
                if (VMCConfig.isScreen_LCD43i() && paramButton.Visible) {
                    paramButton.Width = paramNumeric.Width;
                    if (paramNumeric.Visible) {
                        paramButton.Top = paramNumeric.Top;
                        if (labelUnitaMisura.Visible) {
                            paramButton.Left = labelUnitaMisura.Right + 30;
                        } else {
                            paramButton.Left = paramNumeric.Right + 30;
                        }
                    }
                }
            }
        }

        private void FreeVend_AccLess_Init() {
            if (myProgEl[GetIndexSelected()].ParamKey == "FreeVend_AccLess") {
                getVMCStatus().DeltaSug = -3;
                // SelNum is 1-based, so selection 1 maps to VMCSelections[0]; backups are taken
                // before the overwrites below.
                FreeVend_AccLess_FlagCupSize_backup = getVMCDataFile().VMCSelections[(myProgEl[GetIndexSelected()].SelNum - 1)].FlagCupSize;
                FreeVend_AccLess_FlagSpade_backup = getVMCDataFile().VMCSelections[(myProgEl[GetIndexSelected()].SelNum - 1)].FlagSpade;
                FreeVend_AccLess_isTherePreSel_NoCup_backup = getVMCDataFile().isTherePreSel_NoCup;
                getVMCDataFile().VMCSelections[(myProgEl[GetIndexSelected()].SelNum - 1)].FlagCupSize = 2;
                getVMCDataFile().VMCSelections[(myProgEl[GetIndexSelected()].SelNum - 1)].FlagSpade = 0;
                getVMCDataFile().isTherePreSel_NoCup = false;
            }
        }

        private void FreeVend_AccLess_End() {
            if (myProgEl[GetIndexSelected()].ParamKey == "FreeVend_AccLess") {
                // Restores only the three values Init saved; without a prior Init, the backup
                // fields hold whatever they last held.
                getVMCDataFile().VMCSelections[(myProgEl[GetIndexSelected()].SelNum - 1)].FlagCupSize = FreeVend_AccLess_FlagCupSize_backup;
                getVMCDataFile().VMCSelections[(myProgEl[GetIndexSelected()].SelNum - 1)].FlagSpade = FreeVend_AccLess_FlagSpade_backup;
                getVMCDataFile().isTherePreSel_NoCup = FreeVend_AccLess_isTherePreSel_NoCup_backup;

            }
        }


        #endregion

    }

}
