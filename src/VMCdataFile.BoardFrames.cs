/*
 * Builds the byte payloads for the board CPU and answers per-selection and per-device queries. One
 * payload is a selection timing-test frame. Three are initial-parameter frames: general and
 * payment settings; power schedules with EVA-DTS values and price lists A/B; and price lists C/D.
 * Each builder writes into a caller-supplied buffer and returns the index just past its last byte,
 * which is the frame length. The initial-parameter builders start at index 3 and leave bytes 0–2
 * untouched, while the test frame writes its own three header bytes. The query methods take a
 * 1-based selection number or a device ID; some return results, others set shared fields such as
 * isSelWithCold for later reads.
 */
namespace galneTra {
  public partial class VMCdataFile {
    /// <summary>
    /// Writes a fixed 9-byte prefix: header, selection type, test flags, two zeros, pressed
    /// selection (low six bits) and a zero. Only selection types 11 and 254 add device blocks,
    /// giving 16 and 21 bytes; any other type returns 9, so the buffer must hold at least 21 bytes.
    /// </summary>
    public byte PrepareSelTimingTestSel(byte[] TxBufCPU)

    {
      byte ui8_size = 0;

      TxBufCPU[ui8_size++] = 35;                      /* Start Sent */
      TxBufCPU[ui8_size++] = 83; /* PGDT */
      TxBufCPU[ui8_size++] = 0;   /* Ack */


      // Index 3 carries the same selection type that the switch below uses to decide which device
      // blocks follow.
      TxBufCPU[ui8_size++] = getVMCStatus().SelectionType;

      // Flag bits are 0x01 cover test, 0x02 tea-bag test, 0x10 no cup and 0x20 palette test; all
      // other bits stay clear.
      byte ui8_flag = 0;
      if (getVMCStatus().TestCoverON)
        ui8_flag |= 0x01;
      if (getVMCStatus().TestTeaBagON)
        ui8_flag |= 0x02;
      if (noCup)
        ui8_flag |= 0x10;
      if (getVMCStatus().TestPaletteON)
        ui8_flag |= 0x20;

      TxBufCPU[ui8_size++] = ui8_flag;

      TxBufCPU[ui8_size++] = 0;
      TxBufCPU[ui8_size++] = 0;

      // produit pressé
      TxBufCPU[ui8_size++] = (byte)((uint)getVMCStatus().getSelectionPressed() & (0x3F));

      TxBufCPU[ui8_size++] = 0;

      switch (getVMCStatus().SelectionType) {
      case 11: {
        ushort Durata;
        sbyte CalibProd;

        byte deviceID = getVMCStatus().DeviceID;
        Durata = getVMCStatus().DurationTime;
        // The first matching range picks the calibration: IDs up to NumProducts use CalibP[id-1],
        // 31–39 use CalibVH, 51–59 use CalibVC, and 21 or 22 use the espresso pump value. Anything
        // else gets 0, e.g. ID 33 reads CalibVH[2].
        if (deviceID <= VMCGen.NumProducts) {
          CalibProd = VMCxxx.CalibP[deviceID - 1];
        } else if ((deviceID >= (0 + 31)) && (deviceID < (9 + 31))) {
          CalibProd = VMCxxx.CalibVH[deviceID - 31];
        } else if ((deviceID >= (0 + 51)) && (deviceID < (9 + 51))) {
          CalibProd = VMCxxx.CalibVC[deviceID - 51];
        } else if ((deviceID == 21) || (deviceID == 22)) {
          CalibProd = VMCxxx.CalibEspressoPump;
        } else {
          CalibProd = 0;
        }

        // A zero calibration leaves the duration as configured, without calling AdjustProd.
        if (CalibProd != 0) {
          Durata = AdjustProd(Durata, CalibProd, 1);
        }

        TxBufCPU[ui8_size++] = 1;         // Dispositivo assegnato 1
        TxBufCPU[ui8_size++] = deviceID;         // Numero dispositivo
        TxBufCPU[ui8_size++] = 0;
        // The high byte of the duration goes into the upper nibble, so only its low four bits
        // survive the byte cast. For example, 600 gives 600/256 = 2 → 0x20, and the next byte gets
        // 600 & 0xFF = 88.
        TxBufCPU[ui8_size++] = (byte)((int)0x10 * ((int)Durata / 256));
        TxBufCPU[ui8_size++] = (byte)(Durata);

        TxBufCPU[ui8_size++] = getVMCStatus().SelParam1;
        TxBufCPU[ui8_size++] = getVMCStatus().SelParam2;

      }
      break;
      case 254: {
        // Sends two six-byte device blocks with the same duration, for IDs 61+DeviceID and
        // 31+DeviceID; DeviceID 2 yields 63 and 33.
        TxBufCPU[ui8_size++] = 2;         // Dispositivo assegnato 2

        TxBufCPU[ui8_size++] = (byte)(61 + getVMCStatus().DeviceID);
        TxBufCPU[ui8_size++] = 0;
        TxBufCPU[ui8_size++] = (byte)((int)0x10 * ((int)getVMCStatus().DurationTime / 256));
        TxBufCPU[ui8_size++] = (byte)(getVMCStatus().DurationTime);
        TxBufCPU[ui8_size++] = 15;
        TxBufCPU[ui8_size++] = 0;

        TxBufCPU[ui8_size++] = (byte)(31 + getVMCStatus().DeviceID);
        TxBufCPU[ui8_size++] = 0;
        TxBufCPU[ui8_size++] = (byte)((int)0x10 * ((int)getVMCStatus().DurationTime / 256));
        TxBufCPU[ui8_size++] = (byte)(getVMCStatus().DurationTime);
        TxBufCPU[ui8_size++] = 15;
        TxBufCPU[ui8_size++] = 0;
      }
      break;
      }

      return (ui8_size);
    }


    /// <summary>
    /// Serialises the general, payment and selection configuration in a fixed order that the
    /// receiver must read the same way. 16-bit values go low byte first. Counting from index 3, the
    /// returned length is 102 + 2 × NumSelections, because each selection adds a type byte and a
    /// drink-code byte.
    /// </summary>
    public byte PrepareInitialParameters(byte[] TxBufCPU)

    {
      byte ui8_size = 3;

      TxBufCPU[ui8_size++] = VMCAdv.TemperatureSoluble;
      TxBufCPU[ui8_size++] = VMCAdv.TemperatureEspresso;
      TxBufCPU[ui8_size++] = VMCAdv.TemperatureCoffeeRoom;
      TxBufCPU[ui8_size++] = VMCAdv.TemperatureCold;

      byte ui8_flag = 0;
      // Bits 0x04 to 0x40 carry hot valves 0 to 4, and 0x80 is set when cashless recharge is
      // disabled.
      if (isThereSel_BigCup)
        ui8_flag |= 0x01;
      if (isTherePreSel_CupCover)
        ui8_flag |= 0x02;
      if (isThereSel_ValveH[0])
        ui8_flag |= 0x04;
      if (isThereSel_ValveH[1])
        ui8_flag |= 0x08;
      if (isThereSel_ValveH[2])
        ui8_flag |= 0x10;
      if (isThereSel_ValveH[3])
        ui8_flag |= 0x20;
      if (isThereSel_ValveH[4])
        ui8_flag |= 0x40;
      if (VMCPay.CashlessRechargeDisabled != 0)
        ui8_flag |= 0x80;
      TxBufCPU[ui8_size++] = ui8_flag;

      TxBufCPU[ui8_size++] = (byte)VMCGen.getVMCType();

      TxBufCPU[ui8_size++] = VMCAdv.EspressoGroupType;

      TxBufCPU[ui8_size++] = VMCGen.NumProducts;
      TxBufCPU[ui8_size++] = VMCGen.NumValvesHot;
      TxBufCPU[ui8_size++] = VMCGen.NumValvesCold;
      TxBufCPU[ui8_size++] = VMCGen.NumMixers;
      TxBufCPU[ui8_size++] = VMCGen.NumBagBoxes;


      TxBufCPU[ui8_size++] = (byte)(VMCAdv.ID_A);
      TxBufCPU[ui8_size++] = (byte)(VMCAdv.ID_A >> 8);

      TxBufCPU[ui8_size++] = (byte)(VMCAdv.ID_B);
      TxBufCPU[ui8_size++] = (byte)(VMCAdv.ID_B >> 8);

      TxBufCPU[ui8_size++] = (byte)(VMCAdv.ID_C);
      TxBufCPU[ui8_size++] = (byte)(VMCAdv.ID_C >> 8);

      TxBufCPU[ui8_size++] = (byte)(VMCAdv.ID_D);
      TxBufCPU[ui8_size++] = (byte)(VMCAdv.ID_D >> 8);

      TxBufCPU[ui8_size++] = (byte)(VMCAdv.SugarRelease);
      TxBufCPU[ui8_size++] = VMCAdv.BeepTime;
      TxBufCPU[ui8_size++] = VMCAdv.FanTime;
      TxBufCPU[ui8_size++] = VMCAdv.SensorCupTh;

      // Disabling the fall check replaces the cup-sensor threshold just written at ui8_size-1 with
      // 0, without advancing the index.
      if (VMCAdv.SensorCupDisableFallCheck != 0)
        TxBufCPU[ui8_size - 1] = 0;

      TxBufCPU[ui8_size++] = VMCAdv.InstallationFlag;
      byte ui8_flags = 0;
      if (VMCxxx.enableFastDispensing != 0)
        ui8_flags |= 0x01;
      TxBufCPU[ui8_size++] = ui8_flags;

      int i = 0;

      for (i = 0; i < 7; i++) {
        TxBufCPU[ui8_size++] = VMCAdv.SpareAdv[i];
      }

      for (i = 0; i < 3; i++) {
        TxBufCPU[ui8_size++] = (byte)(VMCAdv.SpareLongAdv[i]);
        TxBufCPU[ui8_size++] = (byte)(VMCAdv.SpareLongAdv[i] >> 8);
      }

      TxBufCPU[ui8_size++] = VMCAdv.DaylightSavingON;
      TxBufCPU[ui8_size++] = VMCxxx.DB1_CalibrationTime;
      TxBufCPU[ui8_size++] = VMCxxx.DB2_CalibrationTime;
      TxBufCPU[ui8_size++] = VMCAdv.TemperatureAirbreak;
      TxBufCPU[ui8_size++] = VMCAdv.TabletDissolvingTm;

      // Packs Tm24H into the upper five bits and ORs RFID_SL into the low bits. For example, Tm24H
      // 1 and RFID_SL 2 give 0x0A. RFID_SL is not masked, so values above 7 also reach the upper
      // bits.
      TxBufCPU[ui8_size] = VMCAdv.Tm24H;
      TxBufCPU[ui8_size] = (byte)(TxBufCPU[ui8_size] << 3);
      TxBufCPU[ui8_size] = (byte)(TxBufCPU[ui8_size] & 0xF8);
      TxBufCPU[ui8_size] |= VMCPay.RFID_SL;
      ui8_size++;

      TxBufCPU[ui8_size++] = VMCPay.PaymentType;
      TxBufCPU[ui8_size++] = VMCPay.NumCifreDecimali;
      TxBufCPU[ui8_size++] = VMCPay.BanknoteAcceptance;

      for (i = 0; i < 10; i++) {
        TxBufCPU[ui8_size++] = (byte)VMCPay.ParallelCoin[i];
        TxBufCPU[ui8_size++] = (byte)(VMCPay.ParallelCoin[i] >> 8);
      }

      TxBufCPU[ui8_size++] = VMCPay.MDBChangeDisabled;
      TxBufCPU[ui8_size++] = (byte)(VMCPay.MDBMaxCredit);
      TxBufCPU[ui8_size++] = (byte)(VMCPay.MDBMaxCredit >> 8);
      TxBufCPU[ui8_size++] = (byte)(VMCPay.MDBMaxChange);
      TxBufCPU[ui8_size++] = (byte)(VMCPay.MDBMaxChange >> 8);
      TxBufCPU[ui8_size++] = (byte)(VMCPay.MDBTokenValue);
      TxBufCPU[ui8_size++] = (byte)(VMCPay.MDBTokenValue >> 8);
      TxBufCPU[ui8_size++] = VMCPay.MDBVendingType;

      // Builds two 16-bit masks by adding entry i times 2^i. Entries of 0 or 1 therefore set bit
      // i: entries 0 and 3 equal to 1 give 0x0009. Larger entry values add multiples and carry
      // into higher bits.
      ushort ui16_msk = 1;
      ushort acceptedWithKeyMask = 0;
      ushort acceptedNoKeyMask = 0;
      for (i = 0; i < 16; i++) {
        acceptedWithKeyMask = (ushort)(acceptedWithKeyMask + VMCPay.MDBAcceptedWithKey[i] * ui16_msk);
        acceptedNoKeyMask = (ushort)(acceptedNoKeyMask + VMCPay.MDBAcceptedNoKey[i] * ui16_msk);

        ui16_msk = (ushort)(ui16_msk << 1);
      }

      TxBufCPU[ui8_size++] = (byte)(acceptedWithKeyMask);
      TxBufCPU[ui8_size++] = (byte)(acceptedWithKeyMask >> 8);
      TxBufCPU[ui8_size++] = (byte)(acceptedNoKeyMask);
      TxBufCPU[ui8_size++] = (byte)(acceptedNoKeyMask >> 8);
      for (i = 0; i < 6; i++) {
        TxBufCPU[ui8_size++] = VMCPay.TubeMin[i];
      }
      TxBufCPU[ui8_size++] = VMCPay.AlgoTubes;
      TxBufCPU[ui8_size++] = VMCPay.EnableEmptyTubesButton;

      TxBufCPU[ui8_size++] = VMCGen.NumSelections;
      TxBufCPU[ui8_size++] = VMCAdv.EspressoGrinderType;
      TxBufCPU[ui8_size++] = VMCAdv.ColdPreWashingTime;
      TxBufCPU[ui8_size++] = VMCAdv.CupDoorDelay;
      // BingoMode goes into bit 7 of the high byte and the counter keeps 15 bits. For example,
      // mode 1 with counter 0x0123 sends 0x81 then 0x23.
      TxBufCPU[ui8_size++] = (byte)((VMCAdv.BingoMode << 7) | ((VMCAdv.BingoCounter & 0x7FFF) >> 8));
      TxBufCPU[ui8_size++] = (byte)(VMCAdv.BingoCounter & 0x00FF);


      // Sends one type byte per selection; a preselection sends its preselection type instead of
      // the generic preselection value.
      for (i = 0; i < VMCGen.NumSelections; i++) {
        byte ui8_TipoSel = (byte)(VMCSelections[i].getSelectionType());
        if (VMCSelections[i].getSelectionType() == eVMCSelectionType.presel) {
          ui8_TipoSel = (byte)(VMCSelections[i].getPreSelectionType());
        }
        TxBufCPU[ui8_size++] = ui8_TipoSel;
      }

      // Compares the friendly name, or the display name when the friendly name is empty, with each
      // DrinkTypeCodes entry, ignoring case and spaces. For example, "Cafe Latte" matches
      // "cafelatte". The first match's index is sent, and no match sends 0, the same as matching
      // entry 0.
      for (i = 0; i < VMCGen.NumSelections; i++) {
        byte B = 0;
        for (byte j = 0; j < DrinkTypeCodes.Length; j++) {

          string ss;

          if (VMCSelections[i].SelFriendlyName != "") {
            ss = (VMCSelections[i].SelFriendlyName);
          } else {
            ss = (VMCSelections[i].SelDisplayName);
          }

          if ((ss.ToLower().Replace(" ", "")) == (DrinkTypeCodes[j].ToLower().Replace(" ", ""))) {
            B = j;
            break;
          }
        }
        TxBufCPU[ui8_size++] = (byte)B;
      }

      TxBufCPU[ui8_size++] = (byte)VMCPay.MDBOffsetSelSnack;
      TxBufCPU[ui8_size++] = (byte)(VMCPay.MDBOffsetSelSnack >> 8);
      TxBufCPU[ui8_size++] = (byte)VMCPay.MDBOffsetSel;
      TxBufCPU[ui8_size++] = (byte)(VMCPay.MDBOffsetSel >> 8);
      TxBufCPU[ui8_size++] = VMCPay.OffsetCashSaleNumber;


      return (ui8_size);
    }


    /// <summary>
    /// Serialises wash times, three happy-hour windows and seven daily on/off times (four bytes
    /// each), standby temperatures and EVA-DTS parameters. It then sends a format byte, price lists
    /// 0 and 1 and the second wash time. Counting from index 3, the length is 64 + 4 × selections
    /// sent.
    /// </summary>
    public byte PrepareInitialParameters_B(byte[] TxBufCPU)

    {
      byte ui8_size = 3;

      TxBufCPU[ui8_size++] = VMCPwr.Washing_1_Hour;
      TxBufCPU[ui8_size++] = VMCPwr.Washing_1_Minute;

      for (int i = 0; i < 3; i++) {
        TxBufCPU[ui8_size++] = VMCPwr.Happy_OnHour[i];
        TxBufCPU[ui8_size++] = VMCPwr.Happy_OnMinute[i];
        TxBufCPU[ui8_size++] = VMCPwr.Happy_OffHour[i];
        TxBufCPU[ui8_size++] = VMCPwr.Happy_OffMinute[i];
      }

      for (int i = 0; i < 7; i++) {
        TxBufCPU[ui8_size++] = VMCPwr.VMC_OnHour[i];
        TxBufCPU[ui8_size++] = VMCPwr.VMC_OnMinute[i];
        TxBufCPU[ui8_size++] = VMCPwr.VMC_OffHour[i];
        TxBufCPU[ui8_size++] = VMCPwr.VMC_OffMinute[i];
      }

      TxBufCPU[ui8_size++] = VMCPwr.VMC_TempH_Standby;
      TxBufCPU[ui8_size++] = VMCPwr.VMC_TempE_Standby;

      // Parameters 0–2 are sent as four bytes each, low byte first, while parameters 3 and 4 keep
      // only their low byte.
      TxBufCPU[ui8_size++] = (byte)VMCPay.EVADTS_Param[0];
      TxBufCPU[ui8_size++] = (byte)((VMCPay.EVADTS_Param[0]) >> 8);
      TxBufCPU[ui8_size++] = (byte)((VMCPay.EVADTS_Param[0]) >> 16);
      TxBufCPU[ui8_size++] = (byte)((VMCPay.EVADTS_Param[0]) >> 24);

      TxBufCPU[ui8_size++] = (byte)VMCPay.EVADTS_Param[1];
      TxBufCPU[ui8_size++] = (byte)((VMCPay.EVADTS_Param[1]) >> 8);
      TxBufCPU[ui8_size++] = (byte)((VMCPay.EVADTS_Param[1]) >> 16);
      TxBufCPU[ui8_size++] = (byte)((VMCPay.EVADTS_Param[1]) >> 24);

      TxBufCPU[ui8_size++] = (byte)VMCPay.EVADTS_Param[2];
      TxBufCPU[ui8_size++] = (byte)((VMCPay.EVADTS_Param[2]) >> 8);
      TxBufCPU[ui8_size++] = (byte)((VMCPay.EVADTS_Param[2]) >> 16);
      TxBufCPU[ui8_size++] = (byte)((VMCPay.EVADTS_Param[2]) >> 24);

      TxBufCPU[ui8_size++] = (byte)VMCPay.EVADTS_Param[3];
      TxBufCPU[ui8_size++] = (byte)VMCPay.EVADTS_Param[4];


      // Format byte with the same value as the one marked for A/B prices in
      // PrepareInitialParameters_C.
      TxBufCPU[ui8_size++] = 0x02;

      // Capping at 46 keeps the length at most 64 + 184 = 248, within the byte counter.
      int tmpNumSel = VMCGen.NumSelections;
      if (tmpNumSel > 46)
        tmpNumSel = 46;

      // Sends all list-0 prices first and then all list-1 prices, two bytes each with the low byte
      // first.
      for (int i = 0; i < tmpNumSel; i++) {
        TxBufCPU[ui8_size++] = (byte)VMCSelections[i].Prices[0];
        TxBufCPU[ui8_size++] = (byte)(VMCSelections[i].Prices[0] >> 8);
      }
      for (int i = 0; i < tmpNumSel; i++) {
        TxBufCPU[ui8_size++] = (byte)VMCSelections[i].Prices[1];
        TxBufCPU[ui8_size++] = (byte)(VMCSelections[i].Prices[1] >> 8);
      }

      TxBufCPU[ui8_size++] = VMCPwr.Washing_2_Hour;
      TxBufCPU[ui8_size++] = VMCPwr.Washing_2_Minute;

      return (ui8_size);
    }



    /// <summary>
    /// Writes cashless price-list settings and a format byte, then price lists 2 and 3 for up to 61
    /// selections. The result is a length of 7 + 4 × selections, at most 251.
    /// </summary>
    public byte PrepareInitialParameters_C(byte[] TxBufCPU)

    {
      byte ui8_size = 3;

      TxBufCPU[ui8_size++] = VMCPay.CashlessHardcodedPriceList_Enable;
      TxBufCPU[ui8_size++] = VMCPay.PriceUsage3;
      TxBufCPU[ui8_size++] = 0;

      TxBufCPU[ui8_size++] = 0x02;        // formato prezzi A/B

      // At most 61 selections are sent, so the byte-sized length counter, with the checksum the
      // caller adds, stays within 255 for the two 2-byte price blocks written here.
      int tmpNumSel = VMCGen.NumSelections;
      if (tmpNumSel > 61)
        tmpNumSel = 61;

      for (int i = 0; i < tmpNumSel; i++) {
        TxBufCPU[ui8_size++] = (byte)VMCSelections[i].Prices[2];
        TxBufCPU[ui8_size++] = (byte)(VMCSelections[i].Prices[2] >> 8);
      }
      for (int i = 0; i < tmpNumSel; i++) {
        TxBufCPU[ui8_size++] = (byte)VMCSelections[i].Prices[3];
        TxBufCPU[ui8_size++] = (byte)(VMCSelections[i].Prices[3] >> 8);
      }

      return (ui8_size);
    }




    /// <summary>
    /// Resets both shared espresso fields, then scans the selection's ignitions. Device 21 sets bit
    /// 0x01 and device 22 sets 0x02. The grinder time comes from parameter 1 of the last matching
    /// ignition, and the return value is the 0–3 mask. SelNum must be at least 1, since it indexes
    /// SelNum-1.
    /// </summary>
    public byte isSelectionWithEspress(byte SelNum)

    {
      isSelectionWithEspress_macinaUsata = 0;
      isSelectionWithEspress_grinderTime = 0;
      for (byte i = 0; i < VMCSelections[SelNum - 1].NumAccensioni; i++) {
        if (VMCSelections[SelNum - 1].DeviceID[i] == 21) {
          isSelectionWithEspress_macinaUsata |= 0x01;
          isSelectionWithEspress_grinderTime = VMCSelections[SelNum - 1].getIgnitionParam1(i).viewAs_raw();
        }
        if (VMCSelections[SelNum - 1].DeviceID[i] == 22) {
          isSelectionWithEspress_macinaUsata |= 0x02;
          isSelectionWithEspress_grinderTime = VMCSelections[SelNum - 1].getIgnitionParam1(i).viewAs_raw();
        }
      }
      return ((byte)isSelectionWithEspress_macinaUsata);
    }


    /// <summary>
    /// Clears four shared flags before scanning, so they reflect only this selection. Cold is set
    /// for IDs 51–59, Fbt for an ID equal to NumContainerFbt, and BB1 and BB2 for IDs 91 and 92.
    /// </summary>
    public void isSelectionWith_Cold_Fbt_BB(byte SelNum)

    {
      isSelWithCold = false;
      isSelWithFbt = false;
      isSelWithBB1 = false;
      isSelWithBB2 = false;
      for (byte i = 0; i < VMCSelections[SelNum - 1].NumAccensioni; i++) {
        if ((VMCSelections[SelNum - 1].DeviceID[i] >= (0 + 51)) && (VMCSelections[SelNum - 1].DeviceID[i] < (9 + 51)))
          isSelWithCold = true;
        if ((VMCSelections[SelNum - 1].DeviceID[i] == NumContainerFbt))
          isSelWithFbt = true;
        if ((VMCSelections[SelNum - 1].DeviceID[i] == 91))
          isSelWithBB1 = true;
        if ((VMCSelections[SelNum - 1].DeviceID[i] == 92))
          isSelWithBB2 = true;
      }
    }


    /// <summary>
    /// Small and big cup are separate checks against FlagCupSize, so a selection can match neither.
    /// </summary>
    public bool isSelectionWithSmallCup(byte SelNum)

    {
      if (VMCSelections[SelNum - 1].FlagCupSize == FLAG_CUPSIZE_SMALL)
        return (true);
      else return (false);
    }

    public bool isSelectionWithBigCup(byte SelNum)

    {
      if (VMCSelections[SelNum - 1].FlagCupSize == FLAG_CUPSIZE_BIG)
        return (true);
      else return (false);
    }

    public bool isSelectionWithCover(byte SelNum)

    {
      if (VMCSelections[SelNum - 1].FlagReleaseCupCover != 0)
        return (true);
      else return (false);
    }

    public bool isSelectionWithTeaBag(byte SelNum)

    {
      if (VMCSelections[SelNum - 1].FlagReleaseTea != 0)
        return (true);
      else return (false);
    }

    /// <summary>
    /// A menu selection reports only SelSpare2 as the first snack; other selections report
    /// SelSpare1 and SelSpare2. The result is true when either value is at least 0x41, and
    /// otherwise both outputs are zeroed. For example, 0x30 and 0x42 return true with both values
    /// kept.
    /// </summary>
    public bool isSelectionWithSnack(byte SelNum, ref byte out_snack1, ref byte out_snack2)

    {
      if (VMCSelections[SelNum - 1].getSelectionType() == eVMCSelectionType.menu) {
        out_snack1 = VMCSelections[SelNum - 1].SelSpare2;
        out_snack2 = 0;
      } else {
        out_snack1 = VMCSelections[SelNum - 1].SelSpare1;
        out_snack2 = VMCSelections[SelNum - 1].SelSpare2;
      }

      if ((out_snack1 >= 0x41) || (out_snack2 >= 0x41))
        return (true);
      else {
        out_snack1 = out_snack2 = 0;
        return (false);
      }
    }

    /// <summary>
    /// Checks run in order and the first match wins, so IDs 21 and 22 count as espresso before the
    /// soluble test. Every ID below BASEID_MOTOR_E counts as soluble. Bag-box IDs are not tested
    /// here and fall through to unknown.
    /// </summary>
    public eVMCDeviceType getDeviceType(byte pDeviceID)

    {
      if (isIgnition_Espresso(pDeviceID))
        return (eVMCDeviceType.espresso);
      if (IsIgnition_Soluble(pDeviceID))
        return (eVMCDeviceType.solubile);
      if (IsIgnition_EVhot(pDeviceID))
        return (eVMCDeviceType.EVHot);
      if (IsIgnition_EVCold(pDeviceID))
        return (eVMCDeviceType.EVCold);
      if (isIgnition_MixerHot(pDeviceID))
        return (eVMCDeviceType.mixerHot);
      return (eVMCDeviceType.unknown);
    }

    public bool isIgnition_Espresso(byte pDeviceID)

    {
      // Espresso covers exactly two consecutive IDs, BASEID_MOTOR_E and the next one.
      return ((pDeviceID == BASEID_MOTOR_E) || (pDeviceID == BASEID_MOTOR_E + 1));
    }

    public bool IsIgnition_Soluble(byte pDeviceID)

    {
      return (pDeviceID < BASEID_MOTOR_E);
    }

    public bool IsIgnition_EVhot(byte pDeviceID)

    {
      // Each of these range checks covers nine consecutive IDs, from the base up to base+8.
      return ((pDeviceID >= BASEID_EVHOT) && (pDeviceID < BASEID_EVHOT + 9));
    }

    public bool isIgnition_MixerHot(byte pDeviceID)

    {
      return ((pDeviceID >= BASEID_MIXERHOT) && (pDeviceID < BASEID_MIXERHOT + 9));
    }

    public bool IsIgnition_EVCold(byte pDeviceID)

    {
      return ((pDeviceID >= BASEID_EVCOLD) && (pDeviceID < BASEID_EVCOLD + 9));
    }

    public bool IsIgnition_BagBox(byte pDeviceID)

    {
      // The bag box covers two consecutive IDs, its base and the next one.
      return ((pDeviceID == BASEID_BAGBOX) || (pDeviceID == BASEID_BAGBOX + 1));
    }

  }
}
