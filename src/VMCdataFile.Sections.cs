/*
 * Converts several groups of vending-machine settings held on VMCdataFile (VMCAdv, VMCPay,
 * VMCTouch, VMCPwr, VMCxxx and an empty GUI section) to and from XML elements whose text is one
 * flat string of keyed integer and string items. The Write methods build that string with
 * addItemInt and addItemStr and emit it through WriteElementString under a section tag. The Read
 * methods step the reader one node to that text and pull values back out key by key with
 * readItemValueInt and readItemValueStr, which take the string by ref, then narrow each int with a
 * cast to the field's type. Some keys are written only when non-zero, and the matching readers
 * fall back to defaults when the lookup does not return 0. Loop bounds for touch coordinates and
 * calibration arrays come from VMCGen counts, and eReadOption.partial lets a load keep existing
 * IDs or skip the xxx section.
 */
using System;
using System.Xml;

namespace galneTra {
  public partial class VMCdataFile {
    /// <summary>
    /// Fills VMCAdv from the section text; readOptionFlag only changes how the four IDs are
    /// applied. Each lookup writes into the shared tmpValue, and the result is stored without
    /// checking the lookup's return value except for the warm-up keys at the end. Always returns 0.
    /// </summary>
    private int ReadVMCAdvValues(XmlTextReader xmlReader, eReadOption readOptionFlag) {
      int tmpValue = 0;

      // One Read moves from the section element to its next node, expected to be the text written
      // by the matching WriteElementString; its Value is the whole key/value string that every
      // lookup below searches.
      xmlReader.Read();
      string strParameters = xmlReader.Value;

      // Byte casts keep only the low 8 bits in the default unchecked context, so a stored 300
      // becomes 44.
      readItemValueInt(ref strParameters, "TS", ref tmpValue);
      VMCAdv.TemperatureSoluble = (byte)tmpValue;
      readItemValueInt(ref strParameters, "TE", ref tmpValue);
      VMCAdv.TemperatureEspresso = (byte)tmpValue;
      readItemValueInt(ref strParameters, "TR", ref tmpValue);
      VMCAdv.TemperatureCoffeeRoom = (byte)tmpValue;
      readItemValueInt(ref strParameters, "TA", ref tmpValue);
      VMCAdv.TemperatureAirbreak = (byte)tmpValue;
      readItemValueInt(ref strParameters, "TC", ref tmpValue);
      VMCAdv.TemperatureCold = (byte)tmpValue;

      // The IDs go into separate locals first so the partial-load rule below can decide per ID
      // whether to apply them.
      int tmp_1 = 0;
      int tmp_2 = 0;
      int tmp_3 = 0;
      int tmp_4 = 0;
      readItemValueInt(ref strParameters, "IdA", ref tmp_1);
      readItemValueInt(ref strParameters, "IdB", ref tmp_2);
      readItemValueInt(ref strParameters, "IdC", ref tmp_3);
      readItemValueInt(ref strParameters, "IdD", ref tmp_4);

      // On a partial read an ID is taken from the text only when the current one is 0, so ID_A =
      // 12 with a text value of 40 stays 12; a full read replaces all four.
      if (readOptionFlag == eReadOption.partial) {
        if (VMCAdv.ID_A == 0) {
          VMCAdv.ID_A = tmp_1;
        }
        if (VMCAdv.ID_B == 0) {
          VMCAdv.ID_B = tmp_2;
        }
        if (VMCAdv.ID_C == 0) {
          VMCAdv.ID_C = tmp_3;
        }
        if (VMCAdv.ID_D == 0) {
          VMCAdv.ID_D = tmp_4;
        }

      }
      else {
        VMCAdv.ID_A = tmp_1;
        VMCAdv.ID_B = tmp_2;
        VMCAdv.ID_C = tmp_3;
        VMCAdv.ID_D = tmp_4;
      }

      readItemValueInt(ref strParameters, "ET", ref tmpValue);
      VMCAdv.EspressoGroupType = (byte)tmpValue;
      readItemValueInt(ref strParameters, "EG", ref tmpValue);
      VMCAdv.EspressoGrinderType = (byte)tmpValue;
      readItemValueInt(ref strParameters, "CT", ref tmpValue);
      VMCAdv.TabletDissolvingTm = (byte)tmpValue;
      // Caps the tablet dissolving time at 15 after the byte cast, so a text value of 20 is stored
      // as 15.
      if (VMCAdv.TabletDissolvingTm > 15) {
        VMCAdv.TabletDissolvingTm = 15;
      }
      readItemValueInt(ref strParameters, "24H", ref tmpValue);
      VMCAdv.Tm24H = (byte)tmpValue;

      readItemValueInt(ref strParameters, "BM", ref tmpValue);
      // Ushort casts keep the low 16 bits, so 70000 would be stored as 4464.
      VMCAdv.BingoMode = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "BC", ref tmpValue);
      VMCAdv.BingoCounter = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "BT", ref tmpValue);
      VMCAdv.BeepTime = (byte)tmpValue;
      readItemValueInt(ref strParameters, "FT", ref tmpValue);
      VMCAdv.FanTime = (byte)tmpValue;


      readItemValueInt(ref strParameters, "PC", ref tmpValue);
      VMCAdv.PinCode = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "PTh", ref tmpValue);
      VMCAdv.SensorPersonTh = (byte)tmpValue;
      readItemValueInt(ref strParameters, "CTh", ref tmpValue);
      VMCAdv.SensorCupTh = (byte)tmpValue;
      readItemValueInt(ref strParameters, "IF", ref tmpValue);
      VMCAdv.InstallationFlag = (byte)tmpValue;
      // Seven spare bytes under keys S1 to S7; index i holds key S(i+1).
      for (int i = 0; i < 7; i++) {
        readItemValueInt(ref strParameters, "S" + (i + 1).ToString(), ref tmpValue);
        VMCAdv.SpareAdv[i] = (byte)tmpValue;
      }

      // Three spare 16-bit values under keys SL1 to SL3.
      for (int i = 0; i < 3; i++) {
        readItemValueInt(ref strParameters, "SL" + (i + 1).ToString(), ref tmpValue);
        VMCAdv.SpareLongAdv[i] = (ushort)tmpValue;
      }

      readItemValueInt(ref strParameters, "SP", ref tmpValue);
      VMCAdv.HasPersonSensor = (byte)tmpValue;
      readItemValueInt(ref strParameters, "SC", ref tmpValue);
      VMCAdv.HasCupSensor = (byte)tmpValue;
      readItemValueInt(ref strParameters, "DS", ref tmpValue);
      VMCAdv.HasSpade = (byte)tmpValue;
      readItemValueInt(ref strParameters, "DB", ref tmpValue);
      VMCAdv.HasDoubleDB = (byte)tmpValue;
      readItemValueInt(ref strParameters, "DC", ref tmpValue);
      VMCAdv.HasCupCover = (byte)tmpValue;
      readItemValueInt(ref strParameters, "DT", ref tmpValue);
      VMCAdv.HasTeaBag = (byte)tmpValue;
      readItemValueInt(ref strParameters, "SL", ref tmpValue);
      VMCAdv.HasSugarLevel = (byte)tmpValue;
      readItemValueInt(ref strParameters, "SD", ref tmpValue);
      VMCAdv.DefaultSugarLevel = (byte)tmpValue;
      readItemValueInt(ref strParameters, "SH", ref tmpValue);
      VMCAdv.SugarHandling = (byte)tmpValue;
      readItemValueInt(ref strParameters, "SR", ref tmpValue);
      VMCAdv.SugarRelease = (byte)tmpValue;

      // Twenty decounters under keys D1 to D20, stored as full ints with no narrowing.
      for (int i = 0; i < 20; i++) {
        readItemValueInt(ref strParameters, "D" + (i + 1).ToString(), ref tmpValue);
        VMCAdv.Decounter[i] = tmpValue;
      }

      readItemValueInt(ref strParameters, "L", ref tmpValue);
      // The integer is cast straight to eLangCode with no range check, so any number in the text
      // becomes an enum value.
      VMCAdv.langCode = (eLangCode)tmpValue;
      readItemValueInt(ref strParameters, "CW", ref tmpValue);
      VMCAdv.ColdPreWashingTime = (byte)tmpValue;

      readItemValueInt(ref strParameters, "K", ref tmpValue);
      VMCAdv.SensorCupDisableFallCheck = (byte)tmpValue;
      readItemValueInt(ref strParameters, "D", ref tmpValue);
      VMCAdv.CupDoorDelay = (byte)tmpValue;
      readItemValueInt(ref strParameters, "GA", ref tmpValue);
      VMCAdv.GuiOption_A = (byte)tmpValue;
      readItemValueInt(ref strParameters, "FK", ref tmpValue);
      VMCAdv.FreevendKeyHW = (byte)tmpValue;
      readItemValueInt(ref strParameters, "S", ref tmpValue);
      VMCAdv.DaylightSavingON = (byte)tmpValue;
      readItemValueInt(ref strParameters, "E", ref tmpValue);
      VMCAdv.GrinderAutoAdjustEnable = (byte)tmpValue;

      readItemValueInt(ref strParameters, "F", ref tmpValue);
      VMCAdv.Varigrind_SelReference_Grinder_A = (byte)tmpValue;
      readItemValueInt(ref strParameters, "G", ref tmpValue);
      VMCAdv.Varigrind_SelReference_Grinder_B = (byte)tmpValue;
      readItemValueInt(ref strParameters, "H", ref tmpValue);
      VMCAdv.Varigrind_NumSelAverage = (byte)tmpValue;

      // Runs only after SL, SD and SH are read: when the sugar-level feature is on and
      // SugarHandling is 1, all three are reset, so HasSugarLevel 1 with SugarHandling 1 ends as
      // 0, 0, 0.
      if (VMCAdv.HasSugarLevel != 0) {
        if (VMCAdv.SugarHandling == 1) {
          VMCAdv.DefaultSugarLevel = 0;
          VMCAdv.HasSugarLevel = 0;
          VMCAdv.SugarHandling = 0;
        }
      }

      // Espresso warm-up values are read only for machine types other than SNK; SNK always passes
      // 0, 0. Otherwise a return of 1 from the SWET lookup, or from SWED, zeroes both values;
      // because of ||, SWED is not looked up when SWET already returned 1.
      if (getVMCDataFile().VMCGen.getVMCType() != eVMCType.SNK) {
        // tmp_1 is reused as the second warm-up value and still holds the IdA value until the SWED
        // lookup assigns it.
        if ((1 == readItemValueInt(ref strParameters, "SWET", ref tmpValue)) || (1 == readItemValueInt(ref strParameters, "SWED", ref tmp_1))) {
          tmpValue = tmp_1 = 0;
        }
      }
      else {
        tmpValue = tmp_1 = 0;
      }
      // The pair is handed to SelectionWarmupEspressoSet instead of being assigned to VMCAdv
      // fields here.
      SelectionWarmupEspressoSet(tmpValue, tmp_1);
      // Hot-water warm-up uses the same rule for every machine type: a return of 1 from SWHT or
      // SWHD zeroes both values before SelectionWarmupEvHotSet.
      if ((1 == readItemValueInt(ref strParameters, "SWHT", ref tmpValue)) || (1 == readItemValueInt(ref strParameters, "SWHD", ref tmp_1))) {
        tmpValue = tmp_1 = 0;
      }
      SelectionWarmupEvHotSet(tmpValue, tmp_1);

      return 0;
    }

    /// <summary>
    /// Serialises VMCPay into one string in a fixed key order, the same order ReadVMCPayValues
    /// looks the keys up in, then writes it as the text of a TAG_VMCPAY element. Always returns 0.
    /// </summary>
    private int WriteVMCPayValues(XmlTextWriter xmlWriter) {
      int i;
      string strValues = addItemInt("PayType", VMCPay.PaymentType) +
                                  addItemInt("NDec", VMCPay.NumCifreDecimali) +
                                  addItemInt("BA", VMCPay.BanknoteAcceptance);
      // Ten parallel coin values under keys PaC1 to PaC10.
      for (i = 0; i < 10; i++) {
        strValues += addItemInt("PaC" + (i + 1).ToString(), VMCPay.ParallelCoin[i]);
      }


      strValues += addItemInt("MdbCE", VMCPay.MDBChangeDisabled);

      strValues += addItemInt("MdbMCr", VMCPay.MDBMaxCredit);
      strValues += addItemInt("MdbMCh", VMCPay.MDBMaxChange);
      strValues += addItemInt("MdbTV", VMCPay.MDBTokenValue);
      strValues += addItemInt("MdbVT", VMCPay.MDBVendingType);


      // Sixteen MDB acceptance flags with key (Y1 to Y16), then sixteen without (N1 to N16).
      for (i = 0; i < 16; i++) {
        strValues += addItemInt("Y" + (i + 1).ToString(), VMCPay.MDBAcceptedWithKey[i]);
      }

      for (i = 0; i < 16; i++) {
        strValues += addItemInt("N" + (i + 1).ToString(), VMCPay.MDBAcceptedNoKey[i]);
      }

      strValues += addItemInt("Eva1", VMCPay.EVADTS_Param[0]);
      strValues += addItemInt("Eva2", VMCPay.EVADTS_Param[1]);
      strValues += addItemInt("Eva3", VMCPay.EVADTS_Param[2]);
      strValues += addItemInt("Eva4", VMCPay.EVADTS_Param[3]);
      strValues += addItemInt("Eva5", VMCPay.EVADTS_Param[4]);

      // Six tube values (T1 to T6) and six tube minimums (TM1 to TM6).
      for (i = 0; i < 6; i++) {
        strValues += addItemInt("T" + (i + 1).ToString(), VMCPay.TubeVal[i]);
      }

      for (i = 0; i < 6; i++) {
        strValues += addItemInt("TM" + (i + 1).ToString(), VMCPay.TubeMin[i]);
      }

      strValues += addItemInt("AT", VMCPay.AlgoTubes);
      strValues += addItemInt("EB", VMCPay.EnableEmptyTubesButton);

      strValues += addItemInt("L2", VMCPay.PriceUsage2);
      strValues += addItemInt("L3", VMCPay.PriceUsage3);
      strValues += addItemInt("L4", VMCPay.PriceUsage4);

      strValues += addItemInt("H", VMCPay.CashlessHardcodedPriceList_Enable);
      strValues += addItemInt("I", VMCPay.CashlessRechargeDisabled);


      strValues += addItemInt("RL", VMCPay.RFID_SL);
      strValues += addItemInt("MdbOS", VMCPay.MDBOffsetSelSnack);
      strValues += addItemInt("MdbOH", VMCPay.MDBOffsetSel);
      strValues += addItemInt("OC", VMCPay.OffsetCashSaleNumber);

      // CurrencyCode is left out when CurrencySymbol is 0; the reader sets the symbol to 0 when
      // that lookup does not return 0.
      if (VMCPay.CurrencySymbol != 0) {
        strValues += addItemInt("CurrencyCode", VMCPay.CurrencySymbol);
      }

      // The five price-list selectors are always written, so text from this writer gives the
      // reader a PL1 to PL5 item to look up each time.
      strValues += addItemInt("PL1", VMCPay.PriceListCashExecToken);
      strValues += addItemInt("PL2", VMCPay.PriceListCashless1);
      strValues += addItemInt("PL3", VMCPay.PriceListCashless2);
      strValues += addItemInt("PL4", VMCPay.PriceListRFID);
      strValues += addItemInt("PL5", VMCPay.PriceListHappyHour);

      xmlWriter.WriteElementString(TAG_VMCPAY, strValues);
      return 0;
    }

    /// <summary>
    /// Mirrors WriteVMCPayValues key for key. Fixed keys are stored without checking the lookup
    /// result; CurrencyCode and PL1 to PL5 are applied only when the lookup returns 0 and otherwise
    /// get defaults. Always returns 0.
    /// </summary>
    private int ReadVMCPayValues(XmlTextReader xmlReader) {
      int tmpValue = 0;
      xmlReader.Read();
      string strParameters = xmlReader.Value;

      readItemValueInt(ref strParameters, "PayType", ref tmpValue);
      VMCPay.PaymentType = (byte)tmpValue;
      readItemValueInt(ref strParameters, "NDec", ref tmpValue);
      VMCPay.NumCifreDecimali = (byte)(tmpValue);
      readItemValueInt(ref strParameters, "BA", ref tmpValue);
      VMCPay.BanknoteAcceptance = (byte)tmpValue;
      for (int i = 0; i < 10; i++) {
        readItemValueInt(ref strParameters, "PaC" + (i + 1).ToString(), ref tmpValue);
        VMCPay.ParallelCoin[i] = (ushort)tmpValue;
      }

      readItemValueInt(ref strParameters, "MdbCE", ref tmpValue);
      VMCPay.MDBChangeDisabled = (byte)tmpValue;
      readItemValueInt(ref strParameters, "MdbMCr", ref tmpValue);
      VMCPay.MDBMaxCredit = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "MdbMCh", ref tmpValue);
      VMCPay.MDBMaxChange = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "MdbTV", ref tmpValue);
      VMCPay.MDBTokenValue = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "MdbVT", ref tmpValue);
      VMCPay.MDBVendingType = (byte)tmpValue;


      for (int i = 0; i < 16; i++) {
        readItemValueInt(ref strParameters, "Y" + (i + 1).ToString(), ref tmpValue);
        VMCPay.MDBAcceptedWithKey[i] = (byte)tmpValue;
      }

      for (int i = 0; i < 16; i++) {
        readItemValueInt(ref strParameters, "N" + (i + 1).ToString(), ref tmpValue);
        VMCPay.MDBAcceptedNoKey[i] = (byte)tmpValue;
      }

      readItemValueInt(ref strParameters, "Eva1", ref tmpValue);
      VMCPay.EVADTS_Param[0] = tmpValue;
      readItemValueInt(ref strParameters, "Eva2", ref tmpValue);
      VMCPay.EVADTS_Param[1] = tmpValue;
      readItemValueInt(ref strParameters, "Eva3", ref tmpValue);
      VMCPay.EVADTS_Param[2] = tmpValue;
      readItemValueInt(ref strParameters, "Eva4", ref tmpValue);
      VMCPay.EVADTS_Param[3] = tmpValue;
      readItemValueInt(ref strParameters, "Eva5", ref tmpValue);
      VMCPay.EVADTS_Param[4] = tmpValue;


      for (int i = 0; i < 6; i++) {
        readItemValueInt(ref strParameters, "T" + (i + 1).ToString(), ref tmpValue);
        VMCPay.TubeVal[i] = (ushort)tmpValue;
      }

      for (int i = 0; i < 6; i++) {
        readItemValueInt(ref strParameters, "TM" + (i + 1).ToString(), ref tmpValue);
        VMCPay.TubeMin[i] = (byte)tmpValue;
      }

      readItemValueInt(ref strParameters, "AT", ref tmpValue);
      VMCPay.AlgoTubes = (byte)tmpValue;
      readItemValueInt(ref strParameters, "EB", ref tmpValue);
      VMCPay.EnableEmptyTubesButton = (byte)tmpValue;

      readItemValueInt(ref strParameters, "L2", ref tmpValue);
      VMCPay.PriceUsage2 = (byte)tmpValue;
      readItemValueInt(ref strParameters, "L3", ref tmpValue);
      VMCPay.PriceUsage3 = (byte)tmpValue;
      readItemValueInt(ref strParameters, "L4", ref tmpValue);
      VMCPay.PriceUsage4 = (byte)tmpValue;

      readItemValueInt(ref strParameters, "H", ref tmpValue);
      VMCPay.CashlessHardcodedPriceList_Enable = (byte)tmpValue;
      readItemValueInt(ref strParameters, "I", ref tmpValue);
      VMCPay.CashlessRechargeDisabled = (byte)tmpValue;
      readItemValueInt(ref strParameters, "RL", ref tmpValue);
      VMCPay.RFID_SL = (byte)tmpValue;
      readItemValueInt(ref strParameters, "MdbOS", ref tmpValue);
      VMCPay.MDBOffsetSelSnack = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "MdbOH", ref tmpValue);
      VMCPay.MDBOffsetSel = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "OC", ref tmpValue);
      VMCPay.OffsetCashSaleNumber = (byte)tmpValue;

      // Any non-zero lookup result sets the symbol to 0 rather than leaving its previous value.
      if (readItemValueInt(ref strParameters, "CurrencyCode", ref tmpValue) == 0) {
        VMCPay.CurrencySymbol = (ushort)tmpValue;
      }
      else {
        VMCPay.CurrencySymbol = 0;
      }


      // When the PL1 lookup does not return 0, the cash/exec/token price list defaults to 1.
      if (readItemValueInt(ref strParameters, "PL1", ref tmpValue) == 0) {
        VMCPay.PriceListCashExecToken = (byte)tmpValue;
      }
      else {
        VMCPay.PriceListCashExecToken = 1;
      }

      // A missing PL2 is derived from PriceUsage2 and PriceUsage3, which are read earlier and must
      // stay above this block: PriceUsage2 of 1 gives 2, else PriceUsage3 of 1 gives 3, else 0.
      // PriceUsage2 0 with PriceUsage3 1 yields PriceListCashless1 = 3.
      if (readItemValueInt(ref strParameters, "PL2", ref tmpValue) == 0) {
        VMCPay.PriceListCashless1 = (byte)tmpValue;
      }
      else {
        if (VMCPay.PriceUsage2 == 1) {
          VMCPay.PriceListCashless1 = 2;
        }
        else if (VMCPay.PriceUsage3 == 1) {
          VMCPay.PriceListCashless1 = 3;
        }
        else {
          VMCPay.PriceListCashless1 = 0;
        }
      }

      if (readItemValueInt(ref strParameters, "PL3", ref tmpValue) == 0) {
        VMCPay.PriceListCashless2 = (byte)tmpValue;
      }
      else {
        VMCPay.PriceListCashless2 = 0;
      }

      if (readItemValueInt(ref strParameters, "PL4", ref tmpValue) == 0) {
        VMCPay.PriceListRFID = (byte)tmpValue;
      }
      else {
        VMCPay.PriceListRFID = 0;
      }

      // A missing PL5 follows the same pattern keyed on the value 2: PriceUsage2 of 2 gives 2,
      // else PriceUsage3 of 2 gives 3, else 0; when both are 2 the first test wins and the result
      // is 2.
      if (readItemValueInt(ref strParameters, "PL5", ref tmpValue) == 0) {
        VMCPay.PriceListHappyHour = (byte)tmpValue;
      }
      else {
        if (VMCPay.PriceUsage2 == 2) {
          VMCPay.PriceListHappyHour = 2;
        }
        else if (VMCPay.PriceUsage3 == 2) {
          VMCPay.PriceListHappyHour = 3;
        }
        else {
          VMCPay.PriceListHappyHour = 0;
        }
      }


      return 0;
    }

    /// <summary>
    /// When FlagEnabled is 0 it returns 0 without emitting any TAG_VMCTOUCH element at all.
    /// </summary>
    private int WriteVMCTouchValues(XmlTextWriter xmlWriter) {
      if (VMCTouch.FlagEnabled == 0) return 0;
      int i;
      string strValues = addItemInt("SX", VMCTouch.TouchSizeX) +
                                 addItemInt("SY", VMCTouch.TouchSizeY) +
                                 addItemInt("STh", VMCTouch.SpaceTh) +
                                 addItemInt("TTh", VMCTouch.TimeTh) +
                                 addItemInt("BW", VMCTouch.ButtonW) +
                                 addItemInt("BH", VMCTouch.ButtonH);
      // Writes NumSelections * 2 coordinate pairs, each as an X item followed by a Y item under
      // the same repeated keys; 10 selections give 20 X and 20 Y items.
      for (i = 0; i < (VMCGen.NumSelections * 2); i++) {
        strValues += addItemInt("X", VMCTouch.TouchCoordX[i]);
        strValues += addItemInt("Y", VMCTouch.TouchCoordY[i]);
      }
      xmlWriter.WriteElementString(TAG_VMCTOUCH, strValues);
      return 0;
    }

    /// <summary>
    /// Reads touch geometry and the coordinate table from the section text. Always returns 0.
    /// </summary>
    private int ReadVMCTouchValues(XmlTextReader xmlReader) {
      int tmpValue = 0;

      xmlReader.Read();
      string strParameters = xmlReader.Value;
      // Being called is what marks touch as enabled; no flag is read from the text.
      VMCTouch.FlagEnabled = 1;

      readItemValueInt(ref strParameters, "SX", ref tmpValue);
      VMCTouch.TouchSizeX = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "SY", ref tmpValue);
      VMCTouch.TouchSizeY = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "STh", ref tmpValue);
      // SpaceTh is signed, so a stored 255 becomes -1 after the sbyte cast.
      VMCTouch.SpaceTh = (sbyte)tmpValue;
      readItemValueInt(ref strParameters, "TTh", ref tmpValue);
      VMCTouch.TimeTh = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "BW", ref tmpValue);
      VMCTouch.ButtonW = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "BH", ref tmpValue);
      VMCTouch.ButtonH = (ushort)tmpValue;

      // The same keys X and Y are requested on each pass, so a different value per index relies on
      // the lookups moving through strParameters, which they receive by ref. A coordinate is
      // overwritten only when its lookup returns 0; otherwise the array keeps its current entry.
      // The count comes from VMCGen.NumSelections at read time.
      for (int i = 0; i < (VMCGen.NumSelections * 2); i++) {
        if (readItemValueInt(ref strParameters, "X", ref tmpValue) == 0) {
          VMCTouch.TouchCoordX[i] = (ushort)tmpValue;
        }
        if (readItemValueInt(ref strParameters, "Y", ref tmpValue) == 0) {
          VMCTouch.TouchCoordY[i] = (ushort)tmpValue;
        }
      }
      return 0;
    }

    /// <summary>
    /// Encodes each time as hour * 100 + minute and skips slots whose parts are all 0, so the text
    /// holds only the schedules in use. Always returns 0.
    /// </summary>
    private int WriteVMCPwrValues(XmlTextWriter xmlWriter) {
      int i;
      string strValues = "";


      bool anyDayScheduled = false;
      // Seven on/off slots under A1 to A7 and B1 to B7; 7:30 on and 22:05 off write A = 730 and B
      // = 2205.
      for (i = 0; i < 7; i++) {
        if ((VMCPwr.VMC_OnHour[i] + VMCPwr.VMC_OnMinute[i] + VMCPwr.VMC_OffHour[i] +
                VMCPwr.VMC_OffMinute[i]) != 0) {
          anyDayScheduled = true;
          strValues += addItemInt("A" + (i + 1).ToString(), (VMCPwr.VMC_OnHour[i] * 100) + VMCPwr.VMC_OnMinute[i]);
          strValues += addItemInt("B" + (i + 1).ToString(), (VMCPwr.VMC_OffHour[i] * 100) + VMCPwr.VMC_OffMinute[i]);
        }
      }

      // Standby temperatures and the backlight flag are written only when at least one day has a
      // non-zero on/off time.
      if (anyDayScheduled) {
        strValues += addItemInt("H", VMCPwr.VMC_TempH_Standby);
        strValues += addItemInt("E", VMCPwr.VMC_TempE_Standby);
        strValues += addItemInt("BK", VMCPwr.FlagBacklightOffStandby);
      }


      // Three happy-hour windows under C1 to C3 and D1 to D3, with the same encoding and skip
      // rule.
      for (i = 0; i < 3; i++) {
        if ((VMCPwr.Happy_OnHour[i] + VMCPwr.Happy_OnMinute[i] + VMCPwr.Happy_OffHour[i] + VMCPwr.Happy_OffMinute[i]) != 0) {
          strValues += addItemInt("C" + (i + 1).ToString(), (VMCPwr.Happy_OnHour[i] * 100) + VMCPwr.Happy_OnMinute[i]);
          strValues += addItemInt("D" + (i + 1).ToString(), (VMCPwr.Happy_OffHour[i] * 100) + VMCPwr.Happy_OffMinute[i]);
        }
      }

      // Both washing times hinge on the first alone: Washing_2 is written whenever Washing_1 is
      // set, even as 0, and is dropped whenever Washing_1 is 0:00.
      if ((VMCPwr.Washing_1_Hour + VMCPwr.Washing_1_Minute) != 0) {
        strValues += addItemInt("W", (VMCPwr.Washing_1_Hour * 100) + VMCPwr.Washing_1_Minute);
        strValues += addItemInt("Y", (VMCPwr.Washing_2_Hour * 100) + VMCPwr.Washing_2_Minute);
      }

      // The band count F is always written, followed by two G strings per band under the same
      // repeated key; 3 bands give six G items.
      strValues += addItemInt("F", VMCPwr.YearDiscountBandNum);
      if (VMCPwr.YearDiscountBandNum != 0) {
        for (i = 0; i < (VMCPwr.YearDiscountBandNum * 2); i++) {
          strValues += addItemStr("G", VMCPwr.YearDiscountStrings[i]);
        }
      }


      xmlWriter.WriteElementString(TAG_VMCPWR, strValues);
      return 0;
    }

    /// <summary>
    /// Restores VMCPwr from the section text. Every slot key is looked up, not only those the
    /// writer emitted, and each result is stored without checking the lookup's return value. Always
    /// returns 0.
    /// </summary>
    private int ReadVMCPwrValues(XmlTextReader xmlReader) {
      int tmpValue = 0; int i;
      String tmpStr = "";
      xmlReader.Read();
      string strParameters = xmlReader.Value;


      // Decodes hour * 100 + minute by integer division: 2205 gives hour 22 and minute 2205 - 2200
      // = 5. The minute uses the already-cast byte hour.
      for (i = 0; i < 7; i++) {
        readItemValueInt(ref strParameters, "A" + (i + 1).ToString(), ref tmpValue);
        VMCPwr.VMC_OnHour[i] = (byte)(tmpValue / 100);
        VMCPwr.VMC_OnMinute[i] = (byte)(tmpValue - (VMCPwr.VMC_OnHour[i] * 100));
        readItemValueInt(ref strParameters, "B" + (i + 1).ToString(), ref tmpValue);
        VMCPwr.VMC_OffHour[i] = (byte)(tmpValue / 100);
        VMCPwr.VMC_OffMinute[i] = (byte)(tmpValue - (VMCPwr.VMC_OffHour[i] * 100));
      }

      readItemValueInt(ref strParameters, "H", ref tmpValue);
      VMCPwr.VMC_TempH_Standby = (byte)tmpValue;
      readItemValueInt(ref strParameters, "E", ref tmpValue);
      VMCPwr.VMC_TempE_Standby = (byte)tmpValue;
      readItemValueInt(ref strParameters, "BK", ref tmpValue);
      VMCPwr.FlagBacklightOffStandby = (byte)tmpValue;


      // Happy-hour windows decode the same way from C1 to C3 and D1 to D3.
      for (i = 0; i < 3; i++) {
        readItemValueInt(ref strParameters, "C" + (i + 1).ToString(), ref tmpValue);
        VMCPwr.Happy_OnHour[i] = (byte)(tmpValue / 100);
        VMCPwr.Happy_OnMinute[i] = (byte)(tmpValue - (VMCPwr.Happy_OnHour[i] * 100));
        readItemValueInt(ref strParameters, "D" + (i + 1).ToString(), ref tmpValue);
        VMCPwr.Happy_OffHour[i] = (byte)(tmpValue / 100);
        VMCPwr.Happy_OffMinute[i] = (byte)(tmpValue - (VMCPwr.Happy_OffHour[i] * 100));
      }

      // Washing times W and Y decode the same way; 1945 gives 19 and 45.
      readItemValueInt(ref strParameters, "W", ref tmpValue);
      VMCPwr.Washing_1_Hour = (byte)(tmpValue / 100);
      VMCPwr.Washing_1_Minute = (byte)(tmpValue - (VMCPwr.Washing_1_Hour * 100));
      readItemValueInt(ref strParameters, "Y", ref tmpValue);
      VMCPwr.Washing_2_Hour = (byte)(tmpValue / 100);
      VMCPwr.Washing_2_Minute = (byte)(tmpValue - (VMCPwr.Washing_2_Hour * 100));

      readItemValueInt(ref strParameters, "F", ref tmpValue);
      VMCPwr.YearDiscountBandNum = (byte)tmpValue;
      // Reads BandNum * 2 strings under the repeated key G, the same count the writer emits;
      // distinct strings rely on the by-ref lookup moving forward through the text.
      if (VMCPwr.YearDiscountBandNum != 0) {
        for (i = 0; i < (VMCPwr.YearDiscountBandNum * 2); i++) {
          readItemValueStr(ref strParameters, "G", ref tmpStr);
          VMCPwr.YearDiscountStrings[i] = tmpStr;
        }
      }

      return 0;
    }

    /// <summary>
    /// Emits the TAG_VMCGUI element with empty text, so the section is present but holds no items.
    /// </summary>
    private int WriteVMCGuiValues(XmlTextWriter xmlWriter) {
      string strValues = "";
      xmlWriter.WriteElementString(TAG_VMCGUI, strValues);
      return 0;
    }

    /// <summary>
    /// Steps the reader one node like the other section readers; no field is assigned from the
    /// text.
    /// </summary>
    private int ReadVMCGuiValues(XmlTextReader xmlReader) {
      xmlReader.Read();
      string strParameters = xmlReader.Value;

      return 0;
    }



    /// <summary>
    /// Always writes D, OH, UID, the calibration arrays and the trailing group, while C and MT are
    /// omitted when 0. Array lengths follow VMCGen counts: P1 to P(NumProducts), V1 to
    /// V(NumValvesHot), Z1 to Z(NumValvesCold). Always returns 0.
    /// </summary>
    private int WriteVMCxxxValues(XmlTextWriter xmlWriter) {
      int i;
      string strValues = addItemInt("D", VMCxxx.DisplayDebug) +
                                 addItemInt("OH", VMCxxx.AutoRestart) +
                                 addItemStr("UID", VMCxxx.MachineUniqueStringIdentifier);
      for (i = 0; i < VMCGen.NumProducts; i++) {
        strValues += addItemInt("P" + (i + 1).ToString(), VMCxxx.CalibP[i]);
      }
      for (i = 0; i < VMCGen.NumValvesHot; i++) {
        strValues += addItemInt("V" + (i + 1).ToString(), VMCxxx.CalibVH[i]);
      }
      for (i = 0; i < VMCGen.NumValvesCold; i++) {
        strValues += addItemInt("Z" + (i + 1).ToString(), VMCxxx.CalibVC[i]);
      }
      strValues += addItemInt("E", VMCxxx.CalibEspressoPump);

      if (VMCxxx.ComPortNumber != 0) {
        strValues += addItemInt("C", VMCxxx.ComPortNumber);
      }

      strValues += addItemInt("GA", VMCxxx.GrinderCalibrationFactor_1);
      strValues += addItemInt("GB", VMCxxx.GrinderCalibrationFactor_2);
      if (VMCxxx.MachineTypeIdentifier != 0) {
        strValues += addItemInt("MT", VMCxxx.MachineTypeIdentifier);
      }
      strValues += addItemInt("DA", VMCxxx.DB1_CalibrationTime) +
                        addItemInt("DB", VMCxxx.DB2_CalibrationTime) +
                        addItemInt("HA", VMCxxx.Varigrind_Rotation_Grinder_A) +
                        addItemInt("HB", VMCxxx.Varigrind_Rotation_Grinder_B) +
                        addItemInt("IA", VMCxxx.Varigrind_FlowDefault_A) +
                        addItemInt("IB", VMCxxx.Varigrind_FlowDefault_B) +
                        addItemInt("EFD", VMCxxx.enableFastDispensing) +
                        addItemInt("PNM", VMCxxx.pushNotificationMode);
      xmlWriter.WriteElementString(TAG_VMCXXX, strValues);
      return 0;
    }

    /// <summary>
    /// A partial read returns before xmlReader.Read(), so the reader is not advanced and no VMCxxx
    /// field changes.
    /// </summary>
    private int ReadVMCxxxValues(XmlTextReader xmlReader, eReadOption readOptionFlag) {
      if (readOptionFlag == eReadOption.partial) return 0;

      int tmpValue = 0;
      int i;
      string tmpStr = "";
      xmlReader.Read();
      string strParameters = xmlReader.Value;
      readItemValueInt(ref strParameters, "D", ref tmpValue);
      VMCxxx.DisplayDebug = (byte)tmpValue;
      readItemValueInt(ref strParameters, "OH", ref tmpValue);
      VMCxxx.AutoRestart = (byte)tmpValue;
      readItemValueStr(ref strParameters, "UID", ref tmpStr);
      VMCxxx.MachineUniqueStringIdentifier = tmpStr;
      // Calibration values are signed bytes, so a stored 250 becomes -6. The loop bounds come from
      // VMCGen at read time, so they must equal the counts used when writing for the P, V and Z
      // keys to line up.
      for (i = 0; i < VMCGen.NumProducts; i++) {
        readItemValueInt(ref strParameters, "P" + (i + 1).ToString(), ref tmpValue);
        VMCxxx.CalibP[i] = (sbyte)tmpValue;
      }
      for (i = 0; i < VMCGen.NumValvesHot; i++) {
        readItemValueInt(ref strParameters, "V" + (i + 1).ToString(), ref tmpValue);
        VMCxxx.CalibVH[i] = (sbyte)tmpValue;
      }
      for (i = 0; i < VMCGen.NumValvesCold; i++) {
        readItemValueInt(ref strParameters, "Z" + (i + 1).ToString(), ref tmpValue);
        VMCxxx.CalibVC[i] = (sbyte)tmpValue;
      }

      readItemValueInt(ref strParameters, "E", ref tmpValue);
      VMCxxx.CalibEspressoPump = (sbyte)tmpValue;


      // C and MT are looked up and stored with no check of the lookup's return value, though the
      // writer omits them when 0.
      readItemValueInt(ref strParameters, "C", ref tmpValue);
      VMCxxx.ComPortNumber = (byte)tmpValue;

      // Grinder calibration factors keep the full int with no narrowing.
      readItemValueInt(ref strParameters, "GA", ref tmpValue);
      VMCxxx.GrinderCalibrationFactor_1 = tmpValue;
      readItemValueInt(ref strParameters, "GB", ref tmpValue);
      VMCxxx.GrinderCalibrationFactor_2 = tmpValue;
      readItemValueInt(ref strParameters, "MT", ref tmpValue);
      VMCxxx.MachineTypeIdentifier = (byte)tmpValue;
      readItemValueInt(ref strParameters, "DA", ref tmpValue);
      VMCxxx.DB1_CalibrationTime = (byte)tmpValue;
      readItemValueInt(ref strParameters, "DB", ref tmpValue);
      VMCxxx.DB2_CalibrationTime = (byte)tmpValue;
      readItemValueInt(ref strParameters, "HA", ref tmpValue);
      VMCxxx.Varigrind_Rotation_Grinder_A = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "HB", ref tmpValue);
      VMCxxx.Varigrind_Rotation_Grinder_B = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "IA", ref tmpValue);
      VMCxxx.Varigrind_FlowDefault_A = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "IB", ref tmpValue);
      VMCxxx.Varigrind_FlowDefault_B = (ushort)tmpValue;
      readItemValueInt(ref strParameters, "EFD", ref tmpValue);
      VMCxxx.enableFastDispensing = (byte)tmpValue;
      readItemValueInt(ref strParameters, "PNM", ref tmpValue);
      VMCxxx.pushNotificationMode = (byte)tmpValue;

      return 0;
    }

  }
}
