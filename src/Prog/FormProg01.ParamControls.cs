/*
 * Drives the parameter editor of the program form. A NumericUpDown holds the parameter as an
 * integer, and in one-decimal mode that integer is ten times the real value. In that mode a label
 * drawn over the control shows the scaled-down number. The get, set and add helpers convert
 * between the real value and the stored integer, so callers never touch paramNumeric.Value
 * directly. Other helpers take the selected element's limits and unit to pick the mode, and build
 * description texts for an ignition's duration or first parameter, converted into cc, seconds,
 * grams or millilitres.
 */
using System;
using System.Windows.Forms;

namespace galneTra.Prog
{
	public partial class FormProg01 : FormWithReturnCode
	{
        #region numeric utilities
        //numeric utilities
        private void priv_updateParamNumericLabel()
        {
            // Redraws the overlay text from the real value, using one decimal place in decimal
            // mode; for example, a stored 705 becomes 70.5 in the culture's format.
            if (bParamNumericWithDecimal)
                labelParamNumAsDecimal.Text = priv_getParamNumericValue().ToString("N1");
            else
                labelParamNumAsDecimal.Text = priv_getParamNumericValue().ToString();
        }
        private decimal priv_getParamNumericValue()
        {
            // In decimal mode the control stores tenths, so a stored 705 is returned as 70.5.
            if (bParamNumericWithDecimal)
                return paramNumeric.Value / 10m;
            else
                return paramNumeric.Value;
        }
        private void priv_addParamNumericValue(decimal d)
        {
            // Adding goes through the setter, so the sum is scaled, clamped and shown the same way
            // as a direct set.
            priv_setParamNumericValue(d + priv_getParamNumericValue());
        }
        private void priv_setParamNumericValue(decimal d)
        {
            // Converts the real value into the stored integer scale, so 3.5 becomes 35 before it
            // is assigned.
            if (bParamNumericWithDecimal)
                d *= 10m;
            // Assigning a value outside Minimum..Maximum makes NumericUpDown throw, so the catch
            // clamps to whichever limit was crossed instead of letting the exception escape.
            try
            {
                paramNumeric.Value = d;
            }
            catch (Exception)
            {
                //errore
                if (d > paramNumeric.Maximum)
                    paramNumeric.Value = paramNumeric.Maximum;
                else
                    paramNumeric.Value = paramNumeric.Minimum;
            }
            // Clamps again after the assignment, so Value ends up inside the current limits
            // whichever path was taken.
            if (paramNumeric.Value > paramNumeric.Maximum)
                paramNumeric.Value = paramNumeric.Maximum;
            else if (paramNumeric.Value < paramNumeric.Minimum)
                paramNumeric.Value = paramNumeric.Minimum;
            // Keeps the overlay label in step with the new value.
            priv_updateParamNumericLabel();
        }

        private void priv_setupComboParamNumericAsInt()
        {
            // Integer mode keeps the limits unscaled and hides the overlay, so the control shows
            // its own number.
            bParamNumericWithDecimal = false;
            paramNumeric.Increment = 1;
            labelParamNumAsDecimal.Visible = false;
        }
        private void priv_setupComboParamNumericAsFloat()
        {
            bParamNumericWithDecimal = true;
            // Limits are scaled by ten to match the tenths storage, so a range of 0..99 becomes
            // 0..990. This relies on the caller having just reset Maximum and Minimum from the
            // element's limits, as the unit setup does.
            paramNumeric.Maximum *= 10;
            paramNumeric.Minimum *= 10;
            // An increment of 1 in tenths means each arrow click changes the real value by 0.1.
            paramNumeric.Increment = 1;
        }
        private void priv_setupParanNumericAndShowHideUnitaMisura(eUnitaMisuraAccensione what)
        {
            // Limits are reset from the selected element first, so the float setup scales fresh
            // values rather than already scaled ones.
            paramNumeric.Maximum = myProgEl[GetIndexSelected()].MaxVal;
            paramNumeric.Minimum = myProgEl[GetIndexSelected()].MinVal;

            switch (what)
            {
                // cc values are whole numbers, so the control stays in integer mode.
                case eUnitaMisuraAccensione.cc:
                    this.labelUnitaMisura.Text = "cc";
                    this.labelUnitaMisura.Visible = true;
                    priv_setupComboParamNumericAsInt();
                    break;

                // Grams, seconds and millilitres use one decimal place through the tenths mode.
                case eUnitaMisuraAccensione.grammi:
                    this.labelUnitaMisura.Text = "g";
                    this.labelUnitaMisura.Visible = true;
                    priv_setupComboParamNumericAsFloat();
                    break;

                case eUnitaMisuraAccensione.secondi:
                    this.labelUnitaMisura.Text = "sec";
                    this.labelUnitaMisura.Visible = true;
                    priv_setupComboParamNumericAsFloat();
                    break;
                case eUnitaMisuraAccensione.millilitri:
                    this.labelUnitaMisura.Text = "ml";
                    this.labelUnitaMisura.Visible = true;
                    priv_setupComboParamNumericAsFloat();
                    break;
                // Any other unit hides the unit label and edits a plain integer.
                default:
                    this.labelUnitaMisura.Text = "";
                    this.labelUnitaMisura.Visible = false;
                    priv_setupComboParamNumericAsInt();
                    break;
            }
        }

        private void priv_setParamNumericPosAndSize(int left, int width)
        {
            // A width of zero or less keeps the current width and only repositions the attached
            // labels.
            if (width >0 )
                this.paramNumeric.Width = width;
            // Places the unit label 2 pixels to the right of the control and centres it vertically
            // on the control.
            this.labelUnitaMisura.Left = this.paramNumeric.Left + this.paramNumeric.Width + 2;
            this.labelUnitaMisura.Top = this.paramNumeric.Top + (this.paramNumeric.Height - this.labelUnitaMisura.Height) / 2;
            if (bParamNumericWithDecimal)
            {   // attento al fatto che "paramNumeric.Value" come VALORE è sempre come lavoro di INTERO, e la visualizzazione la faccio con "70,0" tramite LABEL visibile
                // Insets the overlay by one pixel inside the control's border so the frame stays
                // visible.
                labelParamNumAsDecimal.Top = this.paramNumeric.Top + 1;
                labelParamNumAsDecimal.Left = this.paramNumeric.Left + 1;
                labelParamNumAsDecimal.Width = this.paramNumeric.Width - 20 - 1 - 1;     // larghezza bottoni di UpDown
                labelParamNumAsDecimal.Height = this.paramNumeric.Height - 1 - 1;
                //
                labelParamNumAsDecimal.Visible = true;
                // Brings the overlay to the front so it hides the integer that NumericUpDown draws
                // itself.
                labelParamNumAsDecimal.BringToFront();
            }
        }

        #endregion
        /// <summary>
        /// Reads the duration or first parameter of ignition accensioneNum in selection selNum,
        /// writes a description in the chosen unit to the description label, and returns the
        /// converted value. For example, in seconds mode a duration of 2.5 s gives "...: 2.50 sec"
        /// and returns 2.5.
        /// </summary>
        private decimal priv_setDescriptionForAccensione(int selNum, int accensioneNum, eParametroAccensione what)
        {
            decimal retVal = 0;
            // The device behind the ignition selects the product index used for grams and the
            // valve index used for millilitres.
            byte deviceID = this.getVMCDataFile().VMCSelections[selNum].DeviceID[accensioneNum];
            byte indexProdotto = this.getVMCDataFile().fromDeviceIDToProdottoNum(deviceID);
            byte indexValvola = this.getVMCDataFile().fromDeviceIDToValveNum(deviceID);
            Globals.DEBUGMSG("priv_setDescriptionForAccensione: deviceID["+deviceID+"] prodottoNum["+indexProdotto+"] valvola["+indexValvola+"] what["+what+"]");
            decimal durationTime = 0;
            if (what == eParametroAccensione.duration)
            {
                durationTime = this.getVMCDataFile().VMCSelections[selNum].getIgnitionDuration(accensioneNum).viewAs_sec();
            }
            else
            {
                durationTime = this.getVMCDataFile().VMCSelections[selNum].getIgnitionParam1(accensioneNum).viewAs_sec();
            }
            // Adds 1 to accensioneNum so the description shows a 1-based ignition number.
            string description = TRANSLATE(eMsgProg.SelIgnDurationTime_Desc, accensioneNum + 1)+": ";
            switch (this.getVMCDataFile().determinaUnitaMisuraParametroAccensione(selNum, accensioneNum, what))
            {
                case eUnitaMisuraAccensione.cc:
                    ushort rawData = 0;
                    // The cc unit uses the raw stored count directly rather than the value
                    // converted to seconds.
                    if (what == eParametroAccensione.duration)
                    {
                        rawData = this.getVMCDataFile().VMCSelections[selNum].getIgnitionDuration(accensioneNum).viewAs_raw();
                    }
                    else
                    {
                        rawData = this.getVMCDataFile().VMCSelections[selNum].getIgnitionParam1(accensioneNum).viewAs_raw();
                    }
                    description += rawData + " cc";
                    retVal = rawData;
                    break;
                case eUnitaMisuraAccensione.secondi:
                    description += durationTime.ToString("N2")+" sec";
                    retVal = durationTime;
                    break;
                case eUnitaMisuraAccensione.grammi:
                    // Grams come from the product's conversion factor applied to the time in
                    // seconds, and both values are shown.
                    decimal g = this.getVMCDataFile().VMCGen.getConversionFactorP(indexProdotto).calcQuantitaInGrammiProdotta_time_sec(durationTime);
                    description += g.ToString("N2")+" g  -  "+ durationTime.ToString("N2")+" sec";
                    retVal = g;
                    break;
                case eUnitaMisuraAccensione.millilitri:
                    // Millilitres depend on the valve speed stored in the ignition's first
                    // parameter, which selects the conversion factor for that valve.
                    eValveSpeed speed = this.getVMCDataFile().VMCSelections[selNum].getIgnitionParam1(accensioneNum).viewAs_valveSpeed();
                    decimal ml = this.getVMCDataFile().VMCGen.getSingleConversionFactorVH(speed, indexValvola).calcQuantitaInMlProdotta_time_sec(durationTime);
                    description += ml.ToString("N2")+" ml  -  "+ durationTime.ToString("N2")+" sec";
                    retVal = ml;
                    break;
                case eUnitaMisuraAccensione.nessuna:
                default:
                    labelParamDescSet(myProgEl[GetIndexSelected()].labelDesc, false);
                    // With no unit, the element's own label and stored value are used and the
                    // converted description is skipped.
                    return myProgEl[GetIndexSelected()].value;
            }
            labelParamDescSet(description, false);
            return retVal;
        }

        private bool canConversionFactorPBeSet(byte deviceID)
        {
            // Espresso ignitions have no product factor to set unless a Variflex is present.
            if (this.getVMCDataFile().isIgnition_Espresso(deviceID) && this.getVMCDataFile().isThereVariflex == false)
                return false;

            byte indexProdotto = this.getVMCDataFile().fromDeviceIDToProdottoNum(deviceID);
            string descrProdotto = this.getVMCDataFile().VMCGen.ProductsName[indexProdotto];
            // A product with an empty name or named "Not Used" counts as unconfigured.
            if (descrProdotto == "" || descrProdotto == "Not Used")
                return false;
            return true;
        }
        private string priv_getDescrizioneFattoreCalibrazioneP(int indexProdotto)
        {
            string prodotto = this.getVMCDataFile().VMCGen.ProductsName[indexProdotto];
            // The factor is described by the grams it yields in 10 seconds.
            decimal grammi_10sec = this.getVMCDataFile().VMCGen.getConversionFactorP(indexProdotto).calcQuantitaInGrammiProdotta_time_sec(10m);
            string s = TRANSLATE(eMsgProg.ConvFactor_Prod_Desc, indexProdotto + 1, prodotto, grammi_10sec.ToString("N1"));
            return s;
        }

        private string getIntegratedCalibrationResultDesc(int indexProdotto)
        {
            string prodotto = this.getVMCDataFile().VMCGen.ProductsName[indexProdotto];
            decimal grammi_10sec = this.getVMCDataFile().VMCGen.getConversionFactorP(indexProdotto).calcQuantitaInGrammiProdotta_time_sec(10m);
            // Integer arithmetic, so fractions are dropped: a height of 12 with SelParam1 equal to
            // 400 gives 12*1000/400 = 30.
            int grInt = this.getVMCStatus().Variflex_PastilleHeightLastSel * 1000 / this.getVMCStatus().SelParam1;
            string s = TRANSLATE(eMsgProg.Calibration_Integrated_Result, 
                    indexProdotto + 1, 
                    prodotto, 
                    grammi_10sec.ToString("N1"),
                    this.getVMCStatus().Variflex_PastilleHeightLastSel,
                    grInt
                );
            return s;
        }

        private string priv_getDescrizioneFattoreCalibrazioneVH(eValveSpeed speed, int indexProdotto)
        {
            string prodotto = TRANSLATE(eMsgProg.DeviceNameValveHot) + (indexProdotto + 1) + " ["+speed+"]";
            // Describes the valve factor for one speed by the millilitres it delivers in 10
            // seconds.
            decimal ML_10sec = this.getVMCDataFile().VMCGen.getSingleConversionFactorVH(speed, indexProdotto).calcQuantitaInMlProdotta_time_sec(10m);
            string s = TRANSLATE(eMsgProg.ConvFactor_ValveH_Desc, prodotto, ML_10sec.ToString("N1"));
            return s;
        }

        private void InitProgControls()
        {
            // The flag marks that initialisation is running so other handlers can tell setup from
            // user edits; it is cleared once the inner setup returns.
            this.bIAmInsideInitProgCtrl = true;
            priv_do_InitProgControls();
            this.bIAmInsideInitProgCtrl = false;
        }
    }
}
