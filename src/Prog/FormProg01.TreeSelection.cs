using System;
using System.Collections.Generic;
using System.Windows.Forms;



namespace galneTra.Prog
{
	public partial class FormProg01 : FormWithReturnCode
	{

//*************************************************************************************
		private void SaveNodesVal()
		{
			int warmupInterval, warmupDurationDsec;
			
			VMCdataFile.VMCSelectionType R1SelX;
			byte x;

			try
			{		
				pIndex = 0;

				///<summary>
				/// ProgEl[0]
				/// Node:			Lingua
				/// Context:		VMCAdv
				/// VarName:		langCode
				/// VarByte:		[eLangCode]				
				///<summary>
				getVMCDataFile().VMCAdv.langCode = (eLangCode)(int)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[1]
				/// Node:			Model Code Index
				/// Context:		?
				///<summary>
				pIndex++;

				
				///<summary>
				/// ProgEl[2]
				/// Node:			Model Key
				/// Context:		?			
				///<summary>
				pIndex++;
				

				///<summary>
				/// ProgEl[3]
				/// Node:			Model Key2
				/// Context:		?			
				///<summary>
				pIndex++;
				

				///<summary>
				/// ProgEl[4]
				/// Node:			Model Key3
				/// Context:		?			
				///<summary>
				pIndex++;
				

				///<summary>
				/// ProgEl[5]
				/// Node:			Model Key4
				/// Context:		?			
				///<summary>
				pIndex++;

			
				///<summary>
				/// ProgEl[6]
				/// Node:			VarName not set
				/// Context:		?			
				///<summary>
				pIndex++;
				

				///<summary>
				/// ProgEl[7]
				/// Node:			VarName not set
				/// Context:		?			
				///<summary>
				pIndex++;


				///<summary>
				/// ProgEl[8]
				/// Node:			VarName not set
				/// Context:		?			
				///<summary>
				pIndex++;

			
				///<summary>
				/// ProgEl[9]
				/// Node:			Num prodotti
				/// Context:		VMCGen
				/// VarName:		NumProducts
				/// VarByte + 
				///				[numProdotti]			
				///<summary>
				getVMCDataFile().VMCGen.NumProducts = (byte)(myProgEl[pIndex++].value);
			
				
				///<summary>
				/// ProgEl[10]
				/// Node:			Num selezioni
				/// Context:		VMCGen
				/// VarName:		NumSelections
				/// VarByte + 
				///				[numSelezioni]			
				///<summary>
				getVMCDataFile().VMCGen.NumSelections = (byte)(myProgEl[pIndex++].value);




				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV]
				/// Node:			Opzioni avanzate
				/// Context:		?
				///<summary>
				pIndex = TAGINDEX_OPZIONI_ADV;


				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 0]
				/// Node:			Temperatura solubile					
				/// Context:		VMCAdv
				/// VarName:		TemperatureSoluble
				/// VarByte + 
				///				[temperatura in gradi]			
				///<summary>
				getVMCDataFile().VMCAdv.TemperatureSoluble = (byte)(myProgEl[pIndex++].value);


				// The espresso and coffee-room temperature nodes exist only on non-normal machine
				// types. When they are absent, every later node in this section shifts down by
				// two, so the same conditions must be kept in step with the tree layout.
				if (getVMCDataFile().VMCGen.getVMCType() != eVMCType.@base)
				{
					///<summary>
					/// ProgEl[TAGINDEX_OPZIONI_ADV + 3]
					/// Node:			Temperatura espresso					
					/// Context:		VMCAdv
					/// VarName:		TemperatureEspresso
					/// VarByte + 
					///				[temperatura in gradi]			
					///<summary>
					getVMCDataFile().VMCAdv.TemperatureEspresso = (byte)(myProgEl[pIndex++].value);


					///<summary>
					/// ProgEl[TAGINDEX_OPZIONI_ADV + 1]
					/// Node:			Temperatura coffee room					
					/// Context:		VMCAdv
					/// VarName:		TemperatureCoffeeRoom
					/// VarByte + 
					///				[temperatura in gradi]			
					///<summary>
					getVMCDataFile().VMCAdv.TemperatureCoffeeRoom = (byte)(myProgEl[pIndex++].value);
				}


				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 4]
				/// Node:			Temperatura airbreak					
				/// Context:		VMCAdv
				/// VarName:		TemperatureAirbreak
				/// VarByte + 
				///				[temperatura in gradi]			
				///<summary>
				getVMCDataFile().VMCAdv.TemperatureAirbreak = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 2]
				/// Node:			Temperatura fria					
				/// Context:		VMCAdv
				/// VarName:		TemperatureCold
				/// VarByte + 
				///				[temperatura in gradi]			
				///<summary>
				getVMCDataFile().VMCAdv.TemperatureCold = (byte)(myProgEl[pIndex++].value);
		
				
				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 3]
				/// Node:			Gruppo Espresso (A)					
				/// Context:		VMCAdv
				/// VarName:		ID_A
				/// VarByte + 
				///				[id gruppo A]			
				///<summary>
				getVMCDataFile().VMCAdv.ID_A = (int)(myProgEl[pIndex++].value);
				

				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 4]
				/// Node:			Gruppo Uno (B)					
				/// Context:		VMCAdv
				/// VarName:		ID_B
				/// VarByte + 
				///				[id gruppo B]			
				///<summary>
				getVMCDataFile().VMCAdv.ID_B = (int)(myProgEl[pIndex++].value);
				

				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 5]
				/// Node:			Gruppo Due (C)					
				/// Context:		VMCAdv
				/// VarName:		ID_C
				/// VarByte + 
				///				[id gruppo C]			
				///<summary>
				getVMCDataFile().VMCAdv.ID_C = (int)(myProgEl[pIndex++].value);
				
			
				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 6]
				/// Node:			Gruppo Tre (D)					
				/// Context:		VMCAdv
				/// VarName:		ID_D
				/// VarByte + 
				///				[id gruppo D]			
				///<summary>
				getVMCDataFile().VMCAdv.ID_D = (int)(myProgEl[pIndex++].value);
				
			
				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 7]
				/// Node:			Fan ON-OFF					
				/// Context:		VMCAdv
				/// VarName:		FanTime
				/// VarByte + 
				///				[FanTime in minuti]			
				///<summary>
				getVMCDataFile().VMCAdv.FanTime = (byte)(myProgEl[pIndex++].value);
				

				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 8]
				/// Node:			Tipo gruppo(e) espresso				
				/// Context:		VMCAdv
				/// VarName:		EspressoGroupType
				/// VarByte + 
				///				[eEspressoGroupType]			
				///<summary>
				getVMCDataFile().VMCAdv.EspressoGroupType = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 9]
				/// Node:			Sensore Persona					
				/// Context:		VMCAdv
				/// VarName:		SensorPersonTh
				/// VarByte:		[valore soglia sensore]				
				///<summary>
				getVMCDataFile().VMCAdv.SensorPersonTh = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 10]
				/// Node:			Sensore Bicchiere					
				/// Context:		VMCAdv
				/// VarName:		SensorCupTh
				/// VarByte:		[valore soglia sensore]				
				///<summary>
				getVMCDataFile().VMCAdv.SensorCupTh = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 11]
				/// Node:			Sensore Bicchiere granita slush					
				/// Context:		VMCAdv
				/// VarName:		SensorCupDisableFallCheck
				/// VarByte:		[boolean]				
				///<summary>
				getVMCDataFile().VMCAdv.SensorCupDisableFallCheck = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 11]
				/// Node:			InstallationFlag					
				/// Context:		VMCAdv
				/// VarName:		InstallationFlag
				/// VarByte:		[boolean]				
				///<summary>
				getVMCDataFile().VMCAdv.InstallationFlag = (byte)(myProgEl[pIndex++].value);


				// The grinder type, tablet dissolving time and 24H timing nodes are present only
				// on non-normal machine types.
				if (getVMCDataFile().VMCGen.getVMCType() != eVMCType.@base)
				{
					///<summary>
					/// ProgEl[TAGINDEX_OPZIONI_ADV + 4]
					/// Node:			Grinder type (for DGM mechatronic)					
					/// Context:		VMCAdv
					/// VarName:		EspressoGrinderType
					/// VarByte:		[eEspressoGrinderType]				
					///<summary>
					getVMCDataFile().VMCAdv.EspressoGrinderType = (byte)(myProgEl[pIndex++].value);


					///<summary>
					/// ProgEl[TAGINDEX_OPZIONI_ADV + 5]
					/// Node:			Tempo scioglimento tavolette espresso (for DGM)					
					/// Context:		VMCAdv
					/// VarName:		TabletDissolvingTm
					/// VarByte:		[value 1 - 255]				
					///<summary>
					getVMCDataFile().VMCAdv.TabletDissolvingTm = (byte)(myProgEl[pIndex++].value);


					///<summary>
					/// ProgEl[TAGINDEX_OPZIONI_ADV + 6]
					/// Node:			Timing 24H					
					/// Context:		VMCAdv
					/// VarName:		Tm24H
					/// VarByte:		[value 1 - 255]				
					///<summary>
					getVMCDataFile().VMCAdv.Tm24H = (byte)(myProgEl[pIndex++].value);
				}
				

				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 14]
				/// Node:			Bingo Machine					
				/// Context:		VMCAdv
				/// VarName:		BingoMode
				/// VarByte:		[value]				
				///<summary>
				getVMCDataFile().VMCAdv.BingoMode = (ushort)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 15]
				/// Node:			Bingo valore contatore					
				/// Context:		VMCAdv
				/// VarName:		BingoCounter
				/// VarByte:		[value]				
				///<summary>
				getVMCDataFile().VMCAdv.BingoCounter = (ushort)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 16]
				/// Node:			Opzioni varie A					
				/// Context:		VMCAdv
				/// VarName:		GuiOption_A
				/// VarByte:		[value]				
				///<summary>
				getVMCDataFile().VMCAdv.GuiOption_A = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 17]
				/// Node:			Tastierino Freevend separato					
				/// Context:		VMCAdv
				/// VarName:		FreevendKeyHW
				/// VarByte:		[value]				
				///<summary>
				getVMCDataFile().VMCAdv.FreevendKeyHW = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_OPZIONI_ADV + 18]
				/// Node:			Default sugar level (value from 0 to 7)					
				/// Context:		VMCAdv
				/// VarName:		DefaultSugarLevel
				/// VarByte:		[value]				
				///<summary>
				getVMCDataFile().VMCAdv.DefaultSugarLevel = (byte)(myProgEl[pIndex++].value);




				///<summary>
				/// WARMUP OPTIONS: specialmente per DGM
				/// Node:			Warm up Espresso / EVHot		
				/// Context:		VMCAdv (Get), VMCDataFile (Set)
				/// VarName:		Selection (Esp) / EVHot(Espresso)
				/// VarByte:		[Value / boolean]				
				///<summary>
				if (getVMCDataFile().VMCGen.getVMCType() != eVMCType.@base)
				{
					// Warm-up values are read in pairs, selection first and then quantity, and
					// passed to the data file's setter instead of being assigned field by field.
					// The espresso pair exists only on non-normal machines, while the EVHot pair
					// is always present.
					warmupInterval = (int)myProgEl[pIndex++].value;
					warmupDurationDsec = (int)myProgEl[pIndex++].value;
					getVMCDataFile().SelectionWarmupEspressoSet(warmupInterval, warmupDurationDsec);
				}
		
				warmupInterval = (int)myProgEl[pIndex++].value;
				warmupDurationDsec = (int)myProgEl[pIndex++].value;
				getVMCDataFile().SelectionWarmupEvHotSet(warmupInterval, warmupDurationDsec);








				///<summary>
				/// ProgEl[TAGINDEX_PAYMENT_SYSTEM + 0]
				/// Node:			Sistema di pagamento			
				/// Context:		VMCPay
				/// VarName:		PaymentType
				/// VarByte:		[id]				
				///<summary>
				pIndex = TAGINDEX_PAYMENT_SYSTEM;
				// The payment section restarts from its own fixed offset, so any drift in the
				// option count above cannot carry over into it.
				getVMCDataFile().VMCPay.PaymentType = (byte)(myProgEl[pIndex++].value);

	
				///<summary>
				/// ProgEl[TAGINDEX_PAYMENT_SYSTEM + 1]
				/// Node:			Numero di cifre decimali			
				/// Context:		VMCPay
				/// VarName:		NumCifreDecimali
				/// VarByte:		[id]				
				///<summary>
				getVMCDataFile().VMCPay.NumCifreDecimali = (byte)(myProgEl[pIndex++].value);

	
				
				///<summary>
				/// ProgEl[TAGINDEX_PAYMENT_SYSTEM + 2]
				/// Node:			Currency Symbol			
				/// Context:		VMCPay
				/// VarName:		CurrencySymbol
				/// VarByte:		[id valuta]				
				///<summary>
				getVMCDataFile().VMCPay.CurrencySymbol = (ushort)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_PAYMENT_SYSTEM + 3]
				/// Node:			Banknote Acceptance			
				/// Context:		VMCPay
				/// VarName:		BanknoteAcceptance
				/// VarByte:		[id]				
				///<summary>
				getVMCDataFile().VMCPay.BanknoteAcceptance = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_PAYMENT_SYSTEM + 4]
				/// Node:			List crosscheck	token			
				/// Context:		VMCPay
				/// VarName:		PriceListCashExecToken
				/// VarByte:		[id]				
				///<summary>
				getVMCDataFile().VMCPay.PriceListCashExecToken = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_PAYMENT_SYSTEM + 5]
				/// Node:			List crosscheck 1	cashless	
				/// Context:		VMCPay
				/// VarName:		PriceListCashless1
				/// VarByte:		[id]				
				///<summary>
				getVMCDataFile().VMCPay.PriceListCashless1 = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_PAYMENT_SYSTEM + 6]
				/// Node:			List crosscheck 2	cashless	
				/// Context:		VMCPay
				/// VarName:		PriceListCashless2
				/// VarByte:		[id]				
				///<summary>
				getVMCDataFile().VMCPay.PriceListCashless2 = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_PAYMENT_SYSTEM + 7]
				/// Node:			List crosscheck RFID	cashless	
				/// Context:		VMCPay
				/// VarName:		PriceListRFID
				/// VarByte:		[id]				
				///<summary>
				getVMCDataFile().VMCPay.PriceListRFID = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[TAGINDEX_PAYMENT_SYSTEM + 8]
				/// Node:			List crosscheck Happy Hour			
				/// Context:		VMCPay
				/// VarName:		PriceListHappyHour
				/// VarByte:		[id]				
				///<summary>
				getVMCDataFile().VMCPay.PriceListHappyHour = (byte)(myProgEl[pIndex++].value);




				///<summary>
				/// ProgEl[TAGINDEX_PAYMENT_SYSTEM + 9]
				/// Node:			Parallel coin controller status			
				/// Context:		VMCPay
				/// VarName:		ParallelCoin[x=0 - 9]
				/// VarByte:		[bit mask]				
				///<summary>
				for (L3 = 0; L3 < 10; L3++)
				{
					// There are ten parallel coin entries in consecutive nodes.
					getVMCDataFile().VMCPay.ParallelCoin[L3] = (ushort)(myProgEl[pIndex++].value);
				}


				///<summary>
				/// ProgEl[pIndex + 1]
				/// Node:			Disable MDB CHANGE SEND COMMAND			
				/// Context:		VMCPay
				/// VarName:		MDBChangeDisabled
				/// VarByte:		[boolean]				
				///<summary>
				getVMCDataFile().VMCPay.MDBChangeDisabled = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[pIndex + 2]
				/// Node:			Limit Max Credit
				/// Context:		VMCPay
				/// VarName:		MDBMaxCredit
				/// VarByte:		[monete in decimi]				
				///<summary>
				getVMCDataFile().VMCPay.MDBMaxCredit = (ushort)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[pIndex + 3]
				/// Node:			Limit Max Change
				/// Context:		VMCPay
				/// VarName:		MDBMaxChange
				/// VarByte:		[monete in decimi]				
				///<summary>
				getVMCDataFile().VMCPay.MDBMaxChange = (ushort)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[pIndex + 4]
				/// Node:			Type of vending for MDB 
				/// Context:		VMCPay
				/// VarName:		MDBVendingType
				/// VarByte:		[eMDBbehaviour]				
				///<summary>
				getVMCDataFile().VMCPay.MDBVendingType = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[pIndex + 5]
				/// Node:			Token value for MDB 
				/// Context:		VMCPay
				/// VarName:		MDBTokenValue
				/// VarByte:		[tokenvalue_lsb, msb]				
				///<summary>
				getVMCDataFile().VMCPay.MDBTokenValue = (ushort)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[pIndex + 6]
				/// Node:			Selecteion table for no-key-press for MDB
				/// Context:		VMCPay
				/// VarName:		MDBOptions
				/// VarByte:		[byte * 16]				
				///<summary>
				/// 
				///<summary>
				/// ProgEl[pIndex + 7]
				/// Node:			Selecteion table for key-press for MDB
				/// Context:		VMCPay
				/// VarName:		MDBOptions
				/// VarByte:		[byte * 16]				
				///<summary>
				for (L4 = 0; L4 < 16; L4++)
				{
					// The two tables are interleaved in the tree, with the with-key value first
					// and then the no-key value for each of the 16 entries, so this loop consumes
					// 32 nodes.
					getVMCDataFile().VMCPay.MDBAcceptedWithKey[L4] = (byte)myProgEl[pIndex++].value;
					getVMCDataFile().VMCPay.MDBAcceptedNoKey[L4] = (byte)myProgEl[pIndex++].value;
				}

			
				///<summary>
				/// ProgEl[pIndex + 8]
				/// Node:			Selection Offset			
				/// Context:		VMCPay
				/// VarName:		MDBOffsetSelSnack
				/// VarByte:		[valore]				
				///<summary>
				pIndex++;
				// Two nodes after the MDB tables are not stored and are skipped before the offset
				// values.
				pIndex++;
				getVMCDataFile().VMCPay.MDBOffsetSelSnack = (ushort)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[pIndex + 9]
				/// Node:			Selection Offset			
				/// Context:		VMCPay
				/// VarName:		MDBOffsetSel
				/// VarByte:		[valore]				
				///<summary>
				getVMCDataFile().VMCPay.MDBOffsetSel = (ushort)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[pIndex + 10]
				/// Node:			Disable Cashless recharge while credit is already > 0			
				/// Context:		VMCPay
				/// VarName:		CashlessRechargeDisabled
				/// VarByte:		[boolean]				
				///<summary>
				getVMCDataFile().VMCPay.CashlessRechargeDisabled = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[pIndex + 11]
				/// Node:			Search limit (SL) for reading RFID Chip 
				/// Context:		VMCPay
				/// VarName:		RFID_SL
				/// VarByte:		[RFID_SL]				
				///<summary>
				getVMCDataFile().VMCPay.RFID_SL = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[pIndex + 12]
				/// Node:			Cash and Cashless mixed sales
				/// Context:		VMCPay
				/// VarName:		OffsetCashSaleNumber 
				/// VarByte:		[value]				
				///<summary>
				getVMCDataFile().VMCPay.OffsetCashSaleNumber = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[pIndex + 13-17]
				/// Node:			Payment protocol EVADTS
				/// Context:		VMCPay
				/// VarName:		EVADTS_Param
				/// VarByte:		[param1, param2, param3, param4, param5]				
				///<summary>
				getVMCDataFile().VMCPay.EVADTS_Param[0] = (int)(myProgEl[pIndex++].value);
				// The five EVADTS parameters occupy consecutive nodes.
				getVMCDataFile().VMCPay.EVADTS_Param[1] = (int)(myProgEl[pIndex++].value);
				getVMCDataFile().VMCPay.EVADTS_Param[2] = (int)(myProgEl[pIndex++].value);
				getVMCDataFile().VMCPay.EVADTS_Param[3] = (int)(myProgEl[pIndex++].value);
				getVMCDataFile().VMCPay.EVADTS_Param[4] = (int)(myProgEl[pIndex++].value);




				
				///<summary>
				/// ProgEl[TAGINDEX_INIZIO_SELEZIONI]
				/// Starting point for Selections Nodes
				///<summary>
				pIndex = TAGINDEX_INIZIO_SELEZIONI;
				// Only the first NumSelections entries are written back. NumSelections was stored
				// from ProgEl[10] above, so an edited count takes effect in this loop.
				for (L2 = 0; L2 < getVMCDataFile().VMCGen.NumSelections; L2++)
				{
					// Each selection's nodes start at an offset stored per selection, because
					// their count varies with selection type, installed options and the number of
					// ignitions. Building the tree and this loop must agree on those offsets.
					pIndex = TAGINDEX_INIZIO_SINGOLA_SELEZIONE[L2];		
				
					
					R1SelX = getVMCDataFile().VMCSelections[L2];

					///<summary>
					/// ProgEl[TAGINDEX_INIZIO_SELEZIONI] + SelNum * xxx + 0
					/// Node:			Tipo selezione 		
					/// Context:		VMCSelections
					/// VarName:		SelectionTypeByte 
					/// VarByte:		[selezione = 0 / preselezione = 128]				
					///<summary>
					R1SelX.setSelectionType((eVMCSelectionType)(int)(myProgEl[pIndex++].value));
					
					
					// A preselection stores only its four prices. The cup, option, discount and
					// ignition nodes below exist only for normal selections, so taking this branch
					// changes how many nodes the selection consumes.
					if (R1SelX.getSelectionType() == eVMCSelectionType.presel)
					{
						///<summary>
						/// ProgEl[TAGINDEX_INIZIO_SELEZIONI] + SelNum * xxx + 1-4
						/// Node:			Prezzo					
						/// Context:		VMCSelections
						/// VarName:		Prices[x=0-3] 
						/// VarByte:		[Price di ciascun slot preselezione]				
						///<summary>
						for (L4 = 0; L4 < 4; L4++)
						{
							R1SelX.Prices[L4] = (ushort)(myProgEl[pIndex++].value);
						}

					}
					else
					{
						///<summary>
						/// ProgEl[pIndex + 1]
						/// Node:			Formato Cup					
						/// Context:		VMCSelections
						/// VarName:		FlagCupSize
						/// VarByte:		[eFlagCupSize]				
						///<summary>
						R1SelX.FlagCupSize = (byte)(myProgEl[pIndex++].value);
			
						
						///<summary>
						/// ProgEl[pIndex + 1]
						/// Node:			Cup Rotation					
						/// Context:		VMCSelections
						/// VarName:		FlagSpade
						/// VarByte:		[FALSE / TRUE]				
						///<summary>
						R1SelX.FlagSpade = (byte)(myProgEl[pIndex++].value);
			


						///<summary>
						/// ProgEl[pIndex + 1]
						/// Node:			Cup Rotation		
						/// Context:		VMCSelections
						/// VarName:		FlagSpadeAfter 
						/// VarByte:		[FALSE / TRUE]				
						///<summary>
						R1SelX.FlagSpadeAfter = (byte)(myProgEl[pIndex++].value);


				
						///<summary>
						/// ProgEl[pIndex + 1]
						/// Node:			Release Cup Cover					
						/// Context:		VMCSelections
						/// VarName:		FlagReleaseCupCover
						/// VarByte:		[FALSE / TRUE]				
						///<summary>
						R1SelX.FlagReleaseCupCover = (byte)(myProgEl[pIndex++].value);



						///<summary>
						/// ProgEl[pIndex + 1]
						/// Node:			Tempo ritardo arm (Cup Release)				
						/// Context:		VMCSelections
						/// VarName:		ArmDelay
						/// VarByte:		[value: 10 ms step]				
						///<summary>
						R1SelX.ArmDelay = (byte)(myProgEl[pIndex++].value);


						///<summary>
						/// ProgEl[pIndex + 1]
						/// Node:			Add Caffe dopo distribuzione bevanda		
						/// Context:		VMCSelections
						/// VarName:		FlagCoffeeAfter
						/// VarByte:		[TRUE / FALSE]				
						///<summary>
						R1SelX.FlagCoffeeAfter = (byte)(myProgEl[pIndex++].value);






						if (getVMCDataFile().isThereVariflex == true)
						{
							///<summary>
							/// ProgEl[pIndex + 1]
							/// Node:			PreInfusione Group				
							/// Context:		VMCSelections
							/// VarName:		PreinfusionTime
							/// VarByte:		[00 - 10s]				
							///<summary>
							R1SelX.PreinfusionTime = (byte)(myProgEl[pIndex++].value);


					
							///<summary>
							/// ProgEl[pIndex + 1]
							/// Node:			Add Espresso				
							/// Context:		VMCSelections
							/// VarName:		AddEspresso
							/// VarByte:		[value]				
							///<summary>
							R1SelX.AddEspresso = (byte)(myProgEl[pIndex++].value);



							if (getVMCDataFile().isVMCModelCode_LuceZeroIH() == true)
							{
								///<summary>
								/// ProgEl[pIndex + 1]
								/// Node:			Varitherm_Temperature				
								/// Context:		VMCSelections
								/// VarName:		Varitherm_Temperature
								/// VarByte:		[value]				
								///<summary>
								R1SelX.Varitherm_Temperature = (byte)(myProgEl[pIndex++].value);
							}
						}

						




						if ((getVMCDataFile().isVMCModelCode_LuceZeroIH() == true) && (VarigrindPresent == true))
						{
							///<summary>
							/// ProgEl[pIndex + 1]
							/// Node:			Delta grinder				
							/// Context:		VMCSelections
							/// VarName:		Varigrind_DeltaGrinder
							/// VarByte:		[value]				
							///<summary>
							R1SelX.Varigrind_DeltaGrinder = (sbyte)(myProgEl[pIndex++].value);
						}







						///<summary>
						/// ProgEl[pIndex + 1]
						/// Node:			Num Ripetizioni dopo Jug Sensor		
						/// Context:		VMCSelections
						/// VarName:		NumRepJugRFID
						/// VarByte:		[00-10]				
						///<summary>
						R1SelX.NumRepJugRFID = (byte)(myProgEl[pIndex++].value);

						
						
						///<summary>
						/// ProgEl[pIndex + 1-4]
						/// Node:			Prezzo slot				
						/// Context:		VMCSelections
						/// VarName:		Prices[x=0-3] 
						/// VarByte:		[Price di ciascun slot]				
						///<summary>
						for (L4 = 0; L4 < 4; L4++)
						{
							R1SelX.Prices[L4] = (ushort)(myProgEl[pIndex++].value);
						}



						///<summary>
						/// ProgEl[pIndex + 1-4]
						/// Node:			Sconto slot				
						/// Context:		VMCSelections
						/// VarName:		Discounts[x=0-3] 
						/// VarByte:		[Discount di ciascun slot]				
						///<summary>
						for (L4 = 0; L4 < 4; L4++)
						{
							R1SelX.Discounts[L4] = (ushort)(myProgEl[pIndex++].value);
						}
						
						
						///<summary>
						/// ProgEl[pIndex + 5]
						/// Node:			Num Accensioni
						/// Context:		VMCSelections
						/// VarName:		NumAccensioni 
						/// VarByte:		[Number of nametags in the following rows]				
						///<summary>
						R1SelX.NumAccensioni = (byte)(myProgEl[pIndex++].value);
					
						
						// Two tree nodes follow NumAccensioni without being stored. They are
						// skipped so that pIndex lands on the first DeviceID node.
						pIndex++;
						pIndex++;

						// Only NumAccensioni ignitions are read back, and each one takes exactly
						// five nodes: the device, a skipped node, the delay, another skipped node
						// and the optional param2 slot. For example, 3 ignitions consume 15 nodes.
						for (L4 = 0; L4 < R1SelX.NumAccensioni; L4++)
						{
							///<summary>
							/// ProgEl[pIndex + 1]
							/// Node:			Device ID				
							/// Context:		VMCSelections
							/// VarName:		DeviceID[x=0-8] 
							/// VarByte:		[eDeviceIDs]				
							///<summary>
							x = (byte)myProgEl[pIndex++].value;
							// The device ID is kept in x because the param2 check below depends on
							// it.
							R1SelX.DeviceID[L4] = x;


							// This node sits between the device and the delay and is not written
							// back. It still has to be skipped to keep the node positions in step.
							pIndex++;
				
						
							///<summary>
							/// ProgEl[pIndex + 1]
							/// Node:			Ritardo di partenza				
							/// Context:		VMCSelections
							/// VarName:		DelayTime[x=0-8] 
							/// VarByte:		[SSSSSMMM]				
							///<summary>
							R1SelX.DelayTime[L4] = (ushort)(myProgEl[pIndex++].value);
					



							// This node sits after the delay and is also not stored. It is skipped
							// for the same reason.
							pIndex++;

			
							// The param2 node is read without advancing pIndex. The pIndex++ after
							// this block always moves past it, so every ignition takes the same
							// number of nodes whether or not its device uses param2.
							if (device_hasParam2(x))
							{
								///<summary>
								/// ProgEl[pIndex + 1]
								/// Node:			Grinder
								/// Context:		VMCSelections
								/// VarName:		ignitionParam2 
								/// VarByte:		[0-7]
								///<summary>
								R1SelX.ignitionParam2[L4] = (byte)(myProgEl[pIndex].value);
							}


							// This step advances past the param2 slot for every device, including
							// devices whose param2 node is not stored.
							pIndex++;
						}
		
					}

				}			
				
				
				
				
				
				///<summary>
				/// ProgEl[TAGINDEX_DAYLIGHT_SAVING_ON + 0]
				/// Node:			Daylight saving ON		
				/// Context:		VMCAdv
				/// VarName:		DaylightSavingON 
				/// VarByte:		[eDaylightSavingStatus]				
				///<summary>
				pIndex = TAGINDEX_DAYLIGHT_SAVING_ON;
				// The daylight-saving and decounter nodes are located by fixed offsets rather than
				// by continuing from the selections, whose node counts vary.
				getVMCDataFile().VMCAdv.DaylightSavingON = (byte)(myProgEl[pIndex++].value);

	
		
				///<summary>
				/// ProgEl[pIndex + 1-20]				
				/// Node:			Decounters
				/// Context:		VMCAdv
				/// VarName:		Decounter[x=0-19] 
				/// VarByte:		[Total Selection Vended / Motor Steps
				///						Total Selection Value / Bev Made]				
				///<summary>
				pIndex = TAGINDEX_DECOUNTER;
				// Each of the 20 decounters owns NumDecounterItemTree consecutive nodes, and only
				// the first node of each group holds the value. For example, with a group size of
				// 3, the values are read from TAGINDEX_DECOUNTER + 0, 3, 6, and so on.
				for (L2 = 0; L2 < 20; L2++)
				{
					getVMCDataFile().VMCAdv.Decounter[L2] = (int)(myProgEl[pIndex].value);
			
					pIndex += NumDecounterItemTree;
				}








		
				// This increment has no effect on what follows, because pIndex is reassigned to
				// TAGINDEX_TIME_TABLES on the next step.
				pIndex++;																				// Decounters
		
			
			
				///<summary>
				/// ProgEl[]				
				/// Node:			VMC ON/OFF timing
				/// Context:		VMCPwr
				/// VarName:		VMC_OnHour[x=0-6] 
				/// VarByte:		[hour, min, hour, min]				
				///<summary>
				pIndex = TAGINDEX_TIME_TABLES;
				// Each of the 7 days takes 4 nodes in the order on hour, on minute, off hour, off
				// minute, so the timetable spans 28 nodes. The standby temperatures follow
				// straight after them.
				for (L2 = 0; L2 < 7; L2++)
				{
					getVMCDataFile().VMCPwr.VMC_OnHour[L2] = (byte)(myProgEl[pIndex++].value);
					getVMCDataFile().VMCPwr.VMC_OnMinute[L2] = (byte)(myProgEl[pIndex++].value);
					getVMCDataFile().VMCPwr.VMC_OffHour[L2] = (byte)(myProgEl[pIndex++].value);
					getVMCDataFile().VMCPwr.VMC_OffMinute[L2] = (byte)(myProgEl[pIndex++].value);
				}
		

			
				///<summary>
				/// ProgEl[]				
				/// Node:			Temperature standby evahot
				/// Context:		VMCPwr
				/// VarName:		VMC_TempE_Standby 
				/// VarByte:		[gradi]				
				///<summary>
				getVMCDataFile().VMCPwr.VMC_TempE_Standby = (byte)(myProgEl[pIndex++].value);
		
		
				///<summary>
				/// ProgEl[]				
				/// Node:			Temperature standby group hot
				/// Context:		VMCPwr
				/// VarName:		VMC_TempH_Standby 
				/// VarByte:		[gradi]				
				///<summary>
				getVMCDataFile().VMCPwr.VMC_TempH_Standby = (byte)(myProgEl[pIndex++].value);
		
		
				
				///<summary>
				/// ProgEl[]				
				/// Node:			HAPPY HOUR TIMING
				/// Context:		VMCPwr
				/// VarName:		Happy_OnHour[x=0-2] 
				/// VarByte:		[hour, min, hour, min]				
				///<summary>
				for (L2 = 0; L2 < 3; L2++)
				{
					// There are 3 happy-hour bands of 4 nodes each, in the same on/off hour-minute
					// order as the daily timetable.
					getVMCDataFile().VMCPwr.Happy_OnHour[L2] = (byte)(myProgEl[pIndex++].value);
					getVMCDataFile().VMCPwr.Happy_OnMinute[L2] = (byte)(myProgEl[pIndex++].value);
					getVMCDataFile().VMCPwr.Happy_OffHour[L2] = (byte)(myProgEl[pIndex++].value);
					getVMCDataFile().VMCPwr.Happy_OffMinute[L2] = (byte)(myProgEl[pIndex++].value);
				}



				///<summary>
				/// ProgEl[]				
				/// Node:			WASHING 
				/// Context:		VMCPwr
				/// VarName:		Washing_1_Hour 
				/// VarByte:		[hour, min]				
				///<summary>
				getVMCDataFile().VMCPwr.Washing_1_Hour = (byte)(myProgEl[pIndex++].value);
				getVMCDataFile().VMCPwr.Washing_1_Minute = (byte)(myProgEl[pIndex++].value);


				///<summary>
				/// ProgEl[]				
				/// Node:			WASHING second time
				/// Context:		VMCPwr
				/// VarName:		Washing_2_Hour 
				/// VarByte:		[hour, min]				
				///<summary>
				getVMCDataFile().VMCPwr.Washing_2_Hour = (byte)(myProgEl[pIndex++].value);
				getVMCDataFile().VMCPwr.Washing_2_Minute = (byte)(myProgEl[pIndex++].value);







				///<summary>
				/// ProgEl[TAGINDEX_VARIE + 0]				
				/// Node:			Debug
				/// Context:		VMCxxx
				/// VarName:		DisplayDebug 
				/// VarByte:		[eDebugDisplayMode]				
				///<summary>
				pIndex = TAGINDEX_VARIE;
				getVMCDataFile().VMCxxx.DisplayDebug = (byte)(myProgEl[pIndex++].value);

			
				///<summary>
				/// ProgEl[pIndex + 1]				
				/// Node:			Programming password
				/// Context:		?
				///<summary>
				pIndex++;
		
		
				///<summary>
				/// ProgEl[pIndex + 2]				
				/// Node:			AutoRestart
				/// Context:		VMCxxx
				/// VarName:		AutoRestart 
				/// VarByte:		[AutoRestart Flag]				
				///<summary>
				getVMCDataFile().VMCxxx.AutoRestart = (byte)(myProgEl[pIndex++].value);
		

				///<summary>
				/// ProgEl[TAGINDEX_MACHINE_UID]				
				/// Node:			Machine identification string
				/// Context:		VMCxxx
				/// VarName:		MachineUniqueStringIdentifier 
				/// VarString:		[alfanumeric string up to 64 char]				
				///<summary>
				pIndex = TAGINDEX_MACHINE_UID;
				// The machine ID comes from valueString rather than value because it is the one
				// text parameter in this section.
				getVMCDataFile().VMCxxx.MachineUniqueStringIdentifier = myProgEl[pIndex++].valueString;





		
		
				///<summary>
				/// ProgEl[TAGINDEX_CALIB_MOTORI + 0-X]				
				/// Node:			MOTORI calib
				/// Context:		VMCxxx
				/// VarName:		CalibP 
				/// VarByte:		[100]				
				///<summary>
				pIndex = TAGINDEX_CALIB_MOTORI;
				// There is one calibration node per product, counted from the NumProducts stored
				// above. The hot valve nodes and then the cold valve nodes follow contiguously,
				// and their counts come from VMCGen.
				for (L2 = 0; L2 < getVMCDataFile().VMCGen.NumProducts; L2++)
				{
					getVMCDataFile().VMCxxx.CalibP[L2] = (sbyte)(myProgEl[pIndex++].value);
				}
			
				
				///<summary>
				/// ProgEl[pIndex + 1-X]				
				/// Node:			Valvole HOT calib
				/// Context:		VMCxxx
				/// VarName:		CalibVH 
				/// VarByte:		[128]				
				///<summary>
				/// ProgEl[pIndex + 1-X]				
				/// Node:			Valvole COLD calib
				/// Context:		VMCxxx
				/// VarName:		CalibVC 
				/// VarByte:		[128]				
				///<summary>
				for (L2 = 0; L2 < getVMCDataFile().VMCGen.NumValvesHot;  L2++) getVMCDataFile().VMCxxx.CalibVH[L2] = (sbyte)(myProgEl[pIndex++].value);
				for (L2 = 0; L2 < getVMCDataFile().VMCGen.NumValvesCold; L2++) getVMCDataFile().VMCxxx.CalibVC[L2] = (sbyte)(myProgEl[pIndex++].value);



				// This Varigrind block exists only on non-normal machines of the LuceZeroIH model.
				// The check must match the condition used when the tree was built, or the DB1, DB2
				// and pump calibration values will be read from the wrong nodes.
				if ((getVMCDataFile().VMCGen.getVMCType() != eVMCType.@base)
					&& (getVMCDataFile().isVMCModelCode_LuceZeroIH() == true))				// Varigrind
				{
					///<summary>
					/// ProgEl[pIndex + 1]
					/// Node:			Varigrind_SelReference_Grinder_A
					/// Context:		VMCAdv
					/// VarName:		Varigrind_SelReference_Grinder_A
					/// VarByte:		[sel number: 0 - 31]				
					///<summary>
					getVMCDataFile().VMCAdv.Varigrind_SelReference_Grinder_A = (byte)(myProgEl[pIndex++].value);

	
					///<summary>
					/// ProgEl[pIndex + 1]
					/// Node:			Varigrind_SelReference_Grinder_B
					/// Context:		VMCAdv
					/// VarName:		Varigrind_SelReference_Grinder_B
					/// VarByte:		[sel number: 0 - 31]				
					///<summary>
					getVMCDataFile().VMCAdv.Varigrind_SelReference_Grinder_B = (byte)(myProgEl[pIndex++].value);
			

					///<summary>
					/// ProgEl[pIndex + 1]
					/// Node:			Varigrind_NumSelAverage
					/// Context:		VMCAdv
					/// VarName:		Varigrind_NumSelAverage 
					/// VarByte:		[value]				
					///<summary>
					getVMCDataFile().VMCAdv.Varigrind_NumSelAverage = (byte)(myProgEl[pIndex++].value);


			
					///<summary>
					/// ProgEl[pIndex + 1]
					/// Node:			Varigrind_FlowDefault_A
					/// Context:		VMCxxx
					/// VarName:		Varigrind_FlowDefault_A
					/// VarByte:		[flow: 1 - 999]				
					///<summary>
					getVMCDataFile().VMCxxx.Varigrind_FlowDefault_A = (ushort)(myProgEl[pIndex++].value);

	
					///<summary>
					/// ProgEl[pIndex + 1]
					/// Node:			Varigrind_FlowDefault_B
					/// Context:		VMCxxx
					/// VarName:		Varigrind_FlowDefault_B
					/// VarByte:		[flow: 1 - 999]				
					///<summary>
					getVMCDataFile().VMCxxx.Varigrind_FlowDefault_B = (ushort)(myProgEl[pIndex++].value);
			

					// The two trailing Varigrind nodes are not written back, but they are skipped
					// so that the DB1 calibration time is read from its own node.
					pIndex++;
					pIndex++;
				}







		
				///<summary>
				/// ProgEl[pIndex + 1]
				/// Node:			DB1
				/// Context:		VMCxxx
				/// VarName:		DB1_CalibrationTime 
				/// VarByte:		[tempo]				
				///<summary>
				getVMCDataFile().VMCxxx.DB1_CalibrationTime = (byte)(myProgEl[pIndex++].value);

		
			
				///<summary>
				/// ProgEl[pIndex + 1]
				/// Node:			DB2
				/// Context:		VMCxxx
				/// VarName:		DB2_CalibrationTime 
				/// VarByte:		[tempo]				
				///<summary>
				getVMCDataFile().VMCxxx.DB2_CalibrationTime = (byte)(myProgEl[pIndex++].value);
		
		
				if (getVMCDataFile().VMCGen.getVMCType() != eVMCType.@base)
				{
					///<summary>
					/// ProgEl[pIndex + 1]
					/// Node:			Espresso pump calib
					/// Context:		VMCxxx
					/// VarName:		CalibEspressoPump 
					/// VarByte:		[tempo]				
					///<summary>
					getVMCDataFile().VMCxxx.CalibEspressoPump = (sbyte)(myProgEl[pIndex++].value);
				}












				// Fast dispensing and push notification sit at their own fixed offset, so they do
				// not depend on the running pIndex above.
				pIndex = TAGINDEX_FAST_DISPENSING;
				getVMCDataFile().VMCxxx.enableFastDispensing = (byte)(myProgEl[pIndex++].value);

				getVMCDataFile().VMCxxx.pushNotificationMode = (byte)(myProgEl[pIndex++].value);
			}
			catch (Exception e)
			{
				// Any exception is only logged. Fields assigned before the failure keep their new
				// values and the rest keep their old ones, so a partial write is possible.
				Globals.DEBUGMSG("SaveNodesVal() => ex: " + e.Message);
			}
		}

        /// <summary>
        /// All tree selection changes are routed through treeViewEvent, so the selection logic
        /// lives in one place.
        /// </summary>
        private void treeViewProg_AfterSelect(object sender, TreeViewEventArgs e)
        {
            treeViewEvent();
        }


        //===============================================================================================
        void treeViewEvent()
		{
			// Selecting a node is ignored while an operation is running.
			if (OperationActive == true)
			{
				return;
			}
			
			
			
			// Any pending timer task is cancelled before the editor controls are rebuilt for the
			// new node.
			timerTask.setWhat(FormProg01.TimerTask.eTask.None);
			
			SuspendLayout();
			
			
			// Group nodes carry no Tag. For those, every editor control is hidden, the description
			// is cleared and the method returns early without rebuilding.
			if (treeViewProg.SelectedNode.Tag != null)
			{
				SetIndexSelected((int)(treeViewProg.SelectedNode.Tag));
			}
			else
			{
				SetIndexSelected(0);
				paramNumeric.Visible = false;
				panelSpareUnoEDue.Visible = false;
				paramCombo.Visible = false;
				paramButton.Visible = false;
				paramString.Visible = false;
				labelParamDesc.Text = "";
				labelUnitaMisura.Visible = false;
				labelParamNumAsDecimal.Visible = false;
				// The early return has to resume the layout that was suspended above.
				ResumeLayout();
				return;
			}

			
            // Tags strictly between the audit bounds, or between 3000 and
            // TAGINDEX_NODE_SELNAME_MAX, are treated as group nodes: the index is reset and the
            // value editors are hidden. The combo box and button stay untouched, and
            // InitProgControls still runs afterwards.
            if ((GetIndexSelected() > TAGINDEX_NODE_AUDITFIELD) && (GetIndexSelected() < TAGINDEX_NODE_AUDITFIELD_MAX) ||
				(GetIndexSelected() > TAGINDEX_NODE_SELNAME) && (GetIndexSelected() < TAGINDEX_NODE_SELNAME_MAX))
			{
                SetIndexSelected(0);
                paramNumeric.Visible = false;
                panelSpareUnoEDue.Visible = false;
                paramString.Visible = false;
                labelUnitaMisura.Visible = false;
                labelParamNumAsDecimal.Visible = false;
            }



            

			// SaveEnabled is false while InitProgControls fills the controls, and is switched back
			// on once they have their values.
			SaveEnabled = false;
			InitProgControls();
			SaveEnabled = true;
			

			ResumeLayout();
		}
	}
}
