/*
 * Loads and saves the machine configuration as an XML file whose sections hold flat key=value;
 * item strings. Loading first checks that the file parses as XML and has the expected root. It
 * then streams through the file and hands each known section element to a reader that pulls keys
 * out of the element text. It also rescans the raw text to cut out each VMCSel element for the
 * selection reader. After parsing, it derives lookup data from the loaded values: container slots
 * per product type, product-to-mixer/valve combinations, flags for which kinds of selection exist,
 * discount timestamps and a decimal divisor. Saving backs up the existing file, then writes the
 * sections in a fixed order through the matching Write methods, using the same item format the
 * readers expect.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using calvivelCommonLib;

namespace galneTra
{
	public partial class VMCdataFile
	{
		//---------------------------------------------------------------
		//---- read
		//---------------------------------------------------------------
		private int priv_load(string da2FilePathAndName, eReadOption readOptionFlag, ref DataFileReadInfo out_info)
		{
			// The caller's read info is cleared first, so it is reset even when the method returns
			// early. Return codes: 0 loaded, 2 file not found, 3 any exception while parsing, 4
			// root element is not quaradexVMCSettings.
			out_info.reset();

			// file exists?
			if (!File.Exists(da2FilePathAndName))
				return 2;

			// Declared outside the try so the catch can close it if parsing fails midway.
			XmlTextReader xmlReader = null;
			try
			{
				//prova a verificare se è un file xml vero e proprio...
				XmlDocument xml = new XmlDocument();
				// The full DOM load is only a validation pass: malformed XML throws and ends up as
				// code 3, and the root name is checked before any selection or section value is
				// overwritten. A null resolver stops external DTDs and entities from being
				// fetched.
				xml.XmlResolver = null;
				xml.Load(da2FilePathAndName);
				if (xml.DocumentElement.Name != "quaradexVMCSettings")
					return 4;

				// inizializza vettori
				for (int v = 0; v < 65; v++)
					VMCSelections[v] = new VMCSelectionType();

				// The second pass streams the file and hands each section reader the reader
				// positioned on its start element; that reader then reads the element's text
				// itself. Sections are matched by name, so their order in the file does not
				// matter, and unlisted element names are passed over. The selection slots 0–64
				// were refilled with new objects just above, so nothing from an earlier load
				// survives there.
				xmlReader = new XmlTextReader(da2FilePathAndName);
				xmlReader.XmlResolver = null;
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element)
					{
						if (xmlReader.Name == TAG_VMCGEN)
							ReadVMCGenValues(xmlReader, readOptionFlag, ref out_info);
						else if (xmlReader.Name == TAG_VMCADV)
							ReadVMCAdvValues(xmlReader, readOptionFlag);
						else if (xmlReader.Name == TAG_VMCPAY)
							ReadVMCPayValues(xmlReader);
						else if (xmlReader.Name == TAG_VMCTOUCH)
							ReadVMCTouchValues(xmlReader);
						else if (xmlReader.Name == TAG_VMCPWR)
							ReadVMCPwrValues(xmlReader);
						else if (xmlReader.Name == TAG_VMCGUI)
							ReadVMCGuiValues(xmlReader);
						else if (xmlReader.Name == TAG_VMCXXX)
							ReadVMCxxxValues(xmlReader, readOptionFlag);
					}
				}
				// The stream reader is closed before the same file is read again as raw text
				// below.
				xmlReader.Close();

				// Selections are taken from the raw text rather than through the XML reader. All
				// lines are joined with their line breaks dropped, then the span from the first
				// opening VMCSel tag to the end of the last closing tag is cut out.
				string[] allFilelines = Utils.ReadAllLines(da2FilePathAndName);
				string allFilelinesSinlgeStringWithAllValues = "";
				string allFilelinesSinlgeStringWithInitCfgValues = "";
				foreach (string singleString in allFilelines)
					allFilelinesSinlgeStringWithAllValues += singleString;

				string finalString = "</VMCSel>"; // per ulteriore controllo finale
				int tagInit = 0;
				// If no bare <VMCSel> exists, the tag is assumed to carry attributes, and tagInit
				// = 1 makes each chunk's own opening tag be taken literally up to its first '>'.
				// With no VMCSel element at all, initPos stays -1, Substring throws and the load
				// returns 3.
				int initPos = allFilelinesSinlgeStringWithAllValues.IndexOf("<VMCSel>");
				if (initPos == -1)
				{
					initPos = allFilelinesSinlgeStringWithAllValues.IndexOf("<VMCSel");
					tagInit = 1;
				}
				int finalPos = allFilelinesSinlgeStringWithAllValues.LastIndexOf(finalString) + finalString.Length;
				allFilelinesSinlgeStringWithInitCfgValues = allFilelinesSinlgeStringWithAllValues.Substring(initPos, finalPos - initPos);
				string[] sel;

				// The chunk index numSel is passed to ReadVMCSelValues as the selection number, so
				// selections are numbered by their order in the file.
				sel = Utils.Split(allFilelinesSinlgeStringWithInitCfgValues, finalString);

				for (int numSel = 0; numSel < sel.Length; numSel++)
				{
					// Empty chunks are skipped but still use up an index.
					if (sel[numSel] != "")
					{
						string sXML_customSelValuesTmp = "";
						string openingTag;
						if (tagInit == 0)
						{
							openingTag = "<VMCSel>";
						}
						else
						{
							// Example: the chunk <VMCSel x="1">A=2; has its first '>' at 13, so
							// openingTag is the first 14 characters and stripping it leaves A=2;.
							int tagEnd = sel[numSel].IndexOf(">");
							openingTag = sel[numSel].Substring(0, tagEnd + 1);
						}
						// Any closing tag left in the chunk is removed as well, leaving only the
						// item string for the selection reader.
						sXML_customSelValuesTmp = sel[numSel].Replace(openingTag, "");
						sXML_customSelValuesTmp = sXML_customSelValuesTmp.Replace("</VMCSel>", "");
						ReadVMCSelValues(numSel, sXML_customSelValuesTmp);
					}
				}
			}
			catch (Exception e)
			{
				// Every exception becomes return code 3, including a non-numeric item value
				// rejected by Convert.ToInt32 in the section readers. Fields assigned before the
				// failure keep their new values.
				if (xmlReader != null)
					xmlReader.Close();
				return 3;
			}

			// Everything derived below is computed from the values after priv_sanitize, so this
			// call has to stay ahead of it.
			priv_sanitize();


			//init combinazioni prodotti-mixer / prodotti-valveH/ prodotti-valveC
			byte i;
			// Records the 1-based position of the product holding each container type, with 0
			// meaning none. Coffee and premix products fill successive fields, and the tests for 0
			// assume these fields start at 0. For the other types a later product overwrites an
			// earlier one. Example: the types [CoffeRistretto, Milk, CoffeRistretto] give Cof=1,
			// Mil=2, Co2=3.
			for (i = 1; i <= this.VMCGen.NumProducts; i++)
			{
				if (this.VMCGen.ProductsType[i - 1] == (byte)ePrType.CoffeRistretto)
				{
					// A third coffee product and any later one all write Co3, so it ends up
					// holding the last of them.
					if (this.NumContainerCof == 0)
						this.NumContainerCof = i;
					else if (this.NumContainerCo2 == 0)
						this.NumContainerCo2 = i;
					else
						this.NumContainerCo3 = i;
				}
				else if (this.VMCGen.ProductsType[i - 1] == (byte)ePrType.Decaf)
					this.NumContainerDec = i;
				else if (this.VMCGen.ProductsType[i - 1] == (byte)ePrType.Milk)
					this.NumContainerMil = i;
				else if (this.VMCGen.ProductsType[i - 1] == (byte)ePrType.The)
					this.NumContainerTea = i;
				else if (this.VMCGen.ProductsType[i - 1] == (byte)ePrType.Chocolate)
					this.NumContainerCho = i;
				else if (this.VMCGen.ProductsType[i - 1] == (byte)ePrType.Brodo)
					this.NumContainerSou = i;
				else if (this.VMCGen.ProductsType[i - 1] == (byte)ePrType.Barley)
					this.NumContainerBar = i;
				else if (this.VMCGen.ProductsType[i - 1] == (byte)ePrType.Sugar)
					this.NumContainerSug = i;
				else if (this.VMCGen.ProductsType[i - 1] == (byte)ePrType.Vanilla)
					this.NumContainerVan = i;
				else if (this.VMCGen.ProductsType[i - 1] == (byte)ePrType.SpareInPreMix)
				{
					// Up to three premix products get their own field; the fourth and any later
					// one all land in Pm4, and the last one wins.
					if (this.NumContainerPmx == 0)
						this.NumContainerPmx = i;
					else if (this.NumContainerPm2 == 0)
						this.NumContainerPm2 = i;
					else if (this.NumContainerPm3 == 0)
						this.NumContainerPm3 = i;
					else
						this.NumContainerPm4 = i;
				}
				else if (this.VMCGen.ProductsType[i - 1] == (byte)ePrType.FBT)
					this.NumContainerFbt = i;
			}

			byte ch1, ch2, ch3;
			for (ch1 = 0; ch1 < this.VMCGen.NumProducts; ch1++)
			{
				// Only the first NumProducts entries are cleared; entries past that keep whatever
				// they held.
				this.ProductMixerCombination[ch1] = 0;
				this.ProductValveHCombination[ch1] = 0;
				this.ProductValveCCombination[ch1] = 0;
			}

			// formula trovata per determinare l'effettiva combinazione prodotto-mixer/valveH/valveC
			for (ch1 = 0; ch1 < this.VMCGen.NumProducts; ch1++)
			{
				// Excluded product types keep combination 0, and Sugar is also skipped when
				// SugarRelease is MIXERS. DropDir decides whose assignment a product uses: sx1 its
				// own slot, dx1 the previous product's slot, nouseConPremiscele the next product's
				// slot. That slot's 1-based number goes to GetOrdinalPositionMixerOrValve, and the
				// result is stored at the product's own index. Example: product index 2 with dx1
				// and Mixer[1] != 0 calls it with slot 2 and writes ProductMixerCombination[2].
				if ((this.VMCGen.ProductsType[ch1] != (byte)ePrType.SpeciaGustoFreddo)
					&& (this.VMCGen.ProductsType[ch1] != (byte)ePrType.SpeciaGustoSnack)
					&& (this.VMCGen.ProductsType[ch1] != (byte)ePrType.Disable)
					&& (this.VMCGen.ProductsType[ch1] != (byte)ePrType.ZuccheroBustine)
					&& (this.VMCGen.ProductsType[ch1] != (byte)ePrType.Empty))
				{
					if (this.VMCGen.ProductsType[ch1] != (byte)ePrType.Sugar || this.VMCAdv.SugarRelease != (byte)DClass.MIXERS)
					{
						if (this.VMCGen.DropDir[ch1] == (byte)DInta.sx1)
						{
							if (this.VMCGen.Mixer[ch1] != 0)
								this.ProductMixerCombination[ch1] = GetOrdinalPositionMixerOrValve(this.VMCGen.Mixer, (byte)(ch1 + 1));
							if (this.VMCGen.ValveH[ch1] != 0)
								this.ProductValveHCombination[ch1] = GetOrdinalPositionMixerOrValve(this.VMCGen.ValveH, (byte)(ch1 + 1));
							if (this.VMCGen.ValveC[ch1] != 0)
								this.ProductValveCCombination[ch1] = GetOrdinalPositionMixerOrValve(this.VMCGen.ValveC, (byte)(ch1 + 1));
						}
						else if (this.VMCGen.DropDir[ch1] == (byte)DInta.dx1)
						{
							// The first product has no previous slot, so dx1 there leaves all
							// three of its combinations at 0.
							if (ch1 != 0)
							{
								if (this.VMCGen.Mixer[ch1 - 1] != 0)
									this.ProductMixerCombination[ch1] = GetOrdinalPositionMixerOrValve(this.VMCGen.Mixer, (byte)(ch1));
								if (this.VMCGen.ValveH[ch1 - 1] != 0)
									this.ProductValveHCombination[ch1] = GetOrdinalPositionMixerOrValve(this.VMCGen.ValveH, (byte)(ch1));
								if (this.VMCGen.ValveC[ch1 - 1] != 0)
									this.ProductValveCCombination[ch1] = GetOrdinalPositionMixerOrValve(this.VMCGen.ValveC, (byte)(ch1));
							}
						}
						else if (this.VMCGen.DropDir[ch1] == (byte)DInta.nouseConPremiscele)
						{
							// The last product has no next slot; ch1 + 1 + 1 is the next product's
							// 1-based number.
							if (ch1 != this.VMCGen.NumProducts - 1)
							{
								if (this.VMCGen.Mixer[ch1 + 1] != 0)
									this.ProductMixerCombination[ch1] = GetOrdinalPositionMixerOrValve(this.VMCGen.Mixer, (byte)(ch1 + 1 + 1));
								if (this.VMCGen.ValveH[ch1 + 1] != 0)
									this.ProductValveHCombination[ch1] = GetOrdinalPositionMixerOrValve(this.VMCGen.ValveH, (byte)(ch1 + 1 + 1));
								if (this.VMCGen.ValveC[ch1 + 1] != 0)
									this.ProductValveCCombination[ch1] = GetOrdinalPositionMixerOrValve(this.VMCGen.ValveC, (byte)(ch1 + 1 + 1));
							}
						}
					}
				}
			}

			// verifica la presenza di selezioni particolari
			this.isTherePreSel_ReplaceProd = false;
			this.isTherePreSel_NoCup = false;
			this.PreSel_NoCup_SelNum = 0;
			this.isTherePreSel_CupCover = false;
			this.isTherePreSel_IncrementSugarButton = false;

			this.isThereSel_BigCup = false;
			this.isThereSel_Cover = false;
			this.isThereSel_Cold = false;
			this.isThereEspressoAlternateEnabled = false;
			// Starts true and is cleared by the first beverage selection whose cup-size flag is
			// not FLAG_CUPSIZE_BIG_OR_SMALL, so with no beverage selections it stays true.
			this.isThereAllSelectionCup1orCup2 = true;
			this.isThereVariflex = false;
			if (this.VMCAdv.EspressoGroupType == (byte)EsprCoffeType.Varigrind_SyntheticDosing_Q_Finely_Groups3_v2 ||
				this.VMCAdv.EspressoGroupType == (byte)EsprCoffeType.Varigrind_SyntheticDosing_Q_Finely_Groups4)
				this.isThereVariflex = true;

			// 0 means no snack-side selection. Otherwise it holds the 1-based number of the first
			// such selection, because the assignment below only happens while it is still 0.
			this.isThereSelSnackNum = 0;
			for (i = 0; i < VMCConfig.NUM_MAX_VALVEHOT; i++)
				this.isThereSel_ValveH[i] = false;
			// Only the first NumSelections entries are scanned. Every preselection branch ends in
			// continue, so a preselection never reaches the beverage checks. For NO_CUP, the
			// 1-based number of the last such preselection is kept.
			for (ch1 = 0; ch1 < this.VMCGen.NumSelections; ch1++)
			{
				// checkpreselections
				if (this.VMCSelections[ch1].getSelectionType() == eVMCSelectionType.presel)
				{
					switch (this.VMCSelections[ch1].getPreSelectionType())
					{
						case ePreselType.NO_SUGAR:
							continue;
						case ePreselType.ESPRESSO_JUG:
							continue;
						case ePreselType.REPLACE_PROD:
							this.isTherePreSel_ReplaceProd = true;
							continue;
						case ePreselType.NO_CUP:
							this.isTherePreSel_NoCup = true;
							this.PreSel_NoCup_SelNum = (byte)(ch1 + 1);
							continue;
						case ePreselType.CUP_COVER:
							this.isTherePreSel_CupCover = true;
							continue;
						case ePreselType.INC_SUGAR_BUTTON:
							this.isTherePreSel_IncrementSugarButton = true;
							continue;
						default:
							continue;
					}
				}
				if (this.VMCSelections[ch1].getSelectionType() == eVMCSelectionType.bev)
				{
					// checkselections
					if (this.VMCSelections[ch1].FlagCupSize == FLAG_CUPSIZE_BIG)
						this.isThereSel_BigCup = true;
					if (this.VMCSelections[ch1].FlagReleaseCupCover != 0)
						this.isThereSel_Cover = true;
					if (this.VMCSelections[ch1].FlagCupSize != FLAG_CUPSIZE_BIG_OR_SMALL)
						this.isThereAllSelectionCup1orCup2 = false;

					for (ch2 = 0; ch2 < this.VMCSelections[ch1].NumAccensioni; ch2++)
					{
						// Device IDs 51–59 mark a cold selection, and 31–39 set the hot-valve flag
						// at ID − 31, so ID 33 sets index 2. An ID of 0 is rewritten in the
						// selection itself to 60 + NumMixers, e.g. 63 with three mixers, so
						// loading changes selection data and not just flags.
						if (this.VMCSelections[ch1].DeviceID[ch2] >= 51 && this.VMCSelections[ch1].DeviceID[ch2] < 60)
							this.isThereSel_Cold = true;
						else if (this.VMCSelections[ch1].DeviceID[ch2] >= 31 && this.VMCSelections[ch1].DeviceID[ch2] < 40)
							this.isThereSel_ValveH[this.VMCSelections[ch1].DeviceID[ch2] - 31] = true;

						// fix per mixer non contigui
						else if (this.VMCSelections[ch1].DeviceID[ch2] == 0)
							this.VMCSelections[ch1].DeviceID[ch2] = (byte)(60 + this.VMCGen.NumMixers);
					}
				}
				else if (this.VMCSelections[ch1].getSelectionType() == eVMCSelectionType.snackSide && this.isThereSelSnackNum == 0)
					this.isThereSelSnackNum = (byte)(ch1 + 1);
			}

			// Alternate espresso is flagged only for espresso2 machines whose first two products
			// share the same non-empty name.
			if (this.VMCGen.getVMCType() == eVMCType.espresso2 && this.VMCGen.ProductsName[0] != "" && this.VMCGen.ProductsName[0] == this.VMCGen.ProductsName[1])
				this.isThereEspressoAlternateEnabled = true;

			// produce elenco timestamp di fine validità dei valori di sconto
			DateTime now;
			// Two timestamps are built per discount band from strings laid out as YYMMDDhhmm:
			// characters 0–1 year, 2–3 month, 4–5 day, 6–7 hour, 8–9 minute.
			if (this.VMCPwr.YearDiscountBandNum != 0)
			{
				now = DateTime.Now;
				this.YearDiscountTimestamps = new DateTime[this.VMCPwr.YearDiscountBandNum * 2];
				// A string that is too short, has non-digits or gives an impossible date throws.
				// The catch then sets the band count to 0 and leaves the partly filled array
				// allocated.
				try
				{
					for (int band = 0; band < this.VMCPwr.YearDiscountBandNum * 2; band++)
					{
						// Year 00 stands for the current year; any other two digits are read as
						// 2000 + YY.
						int year = Convert.ToInt32(this.VMCPwr.YearDiscountStrings[band].Substring(0, 2));
						if (year == 0)
							year = now.Year;
						else
							year = 2000 + year;

						int month = Convert.ToInt32(this.VMCPwr.YearDiscountStrings[band].Substring(2, 2));
						int day = Convert.ToInt32(this.VMCPwr.YearDiscountStrings[band].Substring(4, 2));
						int hour = Convert.ToInt32(this.VMCPwr.YearDiscountStrings[band].Substring(6, 2));
						int minute = Convert.ToInt32(this.VMCPwr.YearDiscountStrings[band].Substring(8, 2));
						this.YearDiscountTimestamps[band] = new DateTime(year, month, day, hour, minute, 0);
					}
				}
				catch (Exception e)
				{
					// array non valido
					this.VMCPwr.YearDiscountBandNum = 0;
				}
			}

			// Divisor built from the configured number of decimal digits as 10^NumCifreDecimali,
			// e.g. 2 digits → 100 and 0 digits → 1.
			this.DecimalDiv = (uint)Math.Pow(10, this.VMCPay.NumCifreDecimali);

			return 0;
		}

		//---------------------------------------------------------------
		//---- save
		//---------------------------------------------------------------
		public int saveAs(string fullFilePathAndName)
		{
			// The current path changes for good, so later save() calls also write to the new file
			// and put the backup next to it.
			this.currentDa2FilePathAndName = fullFilePathAndName;
			return this.save();
		}

		public int save()
		{
			// backup - salvataggio
			string previousFileBackupName;
			try
			{
				// The backup name swaps the last four characters, the extension with its dot, for
				// .old: "cfg.da2" becomes "cfg.old". The old backup is deleted, then the current
				// file is copied to it and removed. Any failure here is swallowed, so the save
				// continues without a backup.
				previousFileBackupName = this.currentDa2FilePathAndName.Substring(0, this.currentDa2FilePathAndName.Length - 4) + ".old";
				if (File.Exists(previousFileBackupName))
					File.Delete(previousFileBackupName);
				if (File.Exists(this.currentDa2FilePathAndName))
				{
					File.Copy(this.currentDa2FilePathAndName, previousFileBackupName);
					File.Delete(this.currentDa2FilePathAndName);
				}
			}
			catch
			{ }
			this.priv_sanitize();

			// The output is UTF-16 and indented, and the file is created anew. Exceptions while
			// writing are not caught here and reach the caller; when the method does complete it
			// returns 0.
			XmlTextWriter xmlWriter = new XmlTextWriter(this.currentDa2FilePathAndName, Encoding.Unicode);
			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement("quaradexVMCSettings");
			// This is the section order in the file. The loader matches sections by element name,
			// so reading does not depend on it.
			this.WriteVMCVerValues(xmlWriter);
			this.WriteVMCGenValues(xmlWriter);
			this.WriteVMCAdvValues(xmlWriter);
			this.WriteVMCPayValues(xmlWriter);
			this.WriteVMCTouchValues(xmlWriter);
			this.WriteVMCPwrValues(xmlWriter);
			this.WriteVMCxxxValues(xmlWriter);
			this.WriteVMCSelValues(xmlWriter);
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();
			xmlWriter.Flush();
			xmlWriter.Close();
			return 0;
		}

		/* --------------------------------------------------------------------
		 * --------------------------------------------------------------------
		 * private
		 * --------------------------------------------------------------------
		 * --------------------------------------------------------------------
		 * */

		/* --------------------------------------------------------------------
		 * ------ read strings
		 * --------------------------------------------------------------------*/
		private string addItemInt(string tagVal, int value)
		{
			// This is the item format readItemValueInt reads back: key=value; with no spaces, e.g.
			// addItemInt("NP", 4) gives "NP=4;".
			return tagVal + "=" + value + ";";
		}
		/// <summary>
		/// This is the quoted form readItemValueStr reads back, e.g. MN="abc";. Ampersands become
		/// &amp;amp; before the XML writer applies its own escaping.
		/// </summary>
		private string addItemStr(string tagVal, string value)
		{
			return tagVal + "=\"" + value.Replace("&", "&amp;") + "\";";
		}

		/// <summary>
		/// A tag only matches at the start of an item: after ';', after a space, or at position 0.
		/// This keeps "P1=" from matching inside "SP1=". The return value is the index of the tag
		/// itself. Position 0 comes first, so a repeated key (the G entries) is found in order.
		/// </summary>
		private int priv_findTagInString(string sXML, string tagVal)
		{
			// Example: in "SP1=4;P1=7;", the first IndexOf for "P1=" finds 2, inside SP1, so it
			// falls through; ";P1=" is found at 5 and 6 is returned.
			int i = sXML.IndexOf(tagVal);
			if (i == 0)
				return 0;

			i = sXML.IndexOf(";" + tagVal);
			if (i >= 0)
				return i + 1;

			i = sXML.IndexOf(" " + tagVal);
			if (i >= 0)
				return i + 1;

			return -1;
		}

		/// <summary>
		/// Reads one integer item and cuts it out of sXML, so the next lookup of the same key finds
		/// the following occurrence. A missing key gives 0 and return 1; callers ignore the return,
		/// so absent keys simply load as 0. Example: with "FV=3;TY=2;" and key FV, initVal is 0,
		/// tagLen 3 and fineVal 4, so the value is 3 and sXML becomes "TY=2;".
		/// </summary>
		private int readItemValueInt(ref string sXML, string tagVal, ref int value)
		{
			// Searching for the key plus '=' keeps "H1" from matching "H1_fast=" or "H10=", and
			// "SL" from matching "SL1=".
			int initVal = this.priv_findTagInString(sXML, tagVal + "=");
			if (initVal < 0)
			{
				value = 0;
				return 1;
			}

			int tagLen = tagVal.Length + 1;
			int fineVal = sXML.IndexOf(";", initVal);
			// Convert.ToInt32 throws on a non-numeric value; inside priv_load that ends the load
			// with code 3.
			value = Convert.ToInt32(sXML.Substring(initVal + tagLen, fineVal - initVal - tagLen));
			sXML = sXML.Substring(0, initVal) + sXML.Substring(fineVal + 1);
			return 0;
		}

		/// <summary>
		/// String counterpart: the value runs from just after key=" to the next "; pair, and the
		/// whole item, including that pair, is removed. Example: MN="abc";NP=4; gives tagLen 4 and
		/// fineVal 7, so the value is abc and NP=4; is left. A missing key gives an empty value and
		/// return 1.
		/// </summary>
		private int readItemValueStr(ref string sXML, string tagVal, ref string value)
		{
			int initVal = this.priv_findTagInString(sXML, tagVal + "=\"");
			if (initVal < 0)
			{
				value = "";
				return 1;
			}

			int tagLen = tagVal.Length + 2;
			int fineVal = sXML.IndexOf("\";", initVal);
			value = sXML.Substring(initVal + tagLen, fineVal - initVal - tagLen);
			sXML = sXML.Substring(0, initVal) + sXML.Substring(fineVal + 2);
			return 0;
		}


		/* --------------------------------------------------------------------
		 * ------ write
		 * --------------------------------------------------------------------*/
		private int WriteVMCVerValues(XmlTextWriter xmlWriter)
		{
			// Unlike the other sections, this element holds plain text rather than key=value
			// items. The GPU firmware string is followed either by CPUVersionModules as a whole
			// or, when that is empty, by a " - CPU:"-style piece for each non-empty module
			// version.
			string strCompl = VersionInfo.getGPU_FW_Ver_AsString(this.getVMCStatus());
			if (getVMCStatus().CPUVersionModules != "")
			{
				strCompl += getVMCStatus().CPUVersionModules;
			}
			else
			{
				if (getVMCStatus().VersionModuleCPU != "") strCompl += " - CPU:" + getVMCStatus().VersionModuleCPU;
				if (getVMCStatus().VersionModulePow != "") strCompl += " - Pow:" + getVMCStatus().VersionModulePow;
				if (getVMCStatus().VersionModuleEsp != "") strCompl += " - Esp:" + getVMCStatus().VersionModuleEsp;
				if (getVMCStatus().VersionModuleIce != "") strCompl += " - Ice:" + getVMCStatus().VersionModuleIce;
			}
			xmlWriter.WriteElementString(TAG_VMCVER, strCompl);
			return 0;
		}
		private int WriteVMCGenValues(XmlTextWriter xmlWriter)
		{
			int j;
			string stringa;
			ushort convFactorH_NormalSpeed_ml_per_10sec, convFactorH_FastSpeed_ml_per_10sec, convFactorH_SlowSpeed_ml_per_10sec;
			// Counts are written before the arrays they size. The reader loops over these counts,
			// so only indexes below each count are written and read back.
			stringa = this.addItemInt("FV", this.VMCGen.FileVersion) +
						this.addItemInt("TY", (int)this.VMCGen.getVMCType()) +
						this.addItemInt("MC", this.VMCGen.VMCModelCode) +
						this.addItemStr("MN", this.VMCGen.VMCModelName) +
						this.addItemInt("NP", (int)this.VMCGen.NumProducts) +
						this.addItemInt("NB", (int)this.VMCGen.NumBagBoxes) +
						this.addItemInt("NM", (int)this.VMCGen.NumMixers) +
						this.addItemInt("NH", (int)this.VMCGen.NumValvesHot) +
						this.addItemInt("NC", (int)this.VMCGen.NumValvesCold) +
						this.addItemInt("NS", (int)this.VMCGen.NumSelections);

			// nome e tipo dei prodotti
			for (j = 0; j < this.VMCGen.NumProducts; j++)
				stringa += this.addItemInt("PT" + (j + 1), this.VMCGen.ProductsType[j]);
			for (j = 0; j < this.VMCGen.NumProducts; j++)
				stringa += this.addItemStr("PN" + (j + 1), this.VMCGen.ProductsName[j]);

			// nome e tipo delle bin-boxes
			for (j = 0; j < this.VMCGen.NumBagBoxes; j++)
				stringa += this.addItemInt("BT" + (j + 1), this.VMCGen.BagBoxesType[j]);
			for (j = 0; j < this.VMCGen.NumBagBoxes; j++)
				stringa += this.addItemStr("BN" + (j + 1), this.VMCGen.BagBoxesName[j]);

			// assegnazioni mixer, direzione drop
			for (j = 0; j < this.VMCGen.NumProducts; j++)
				stringa += this.addItemInt("MI" + (j + 1), this.VMCGen.Mixer[j]);
			for (j = 0; j < this.VMCGen.NumProducts; j++)
				stringa += this.addItemInt("VH" + (j + 1), this.VMCGen.ValveH[j]);
			for (j = 0; j < this.VMCGen.NumProducts; j++)
				stringa += this.addItemInt("VC" + (j + 1), this.VMCGen.ValveC[j]);
			for (j = 0; j < this.VMCGen.NumProducts; j++)
				stringa += this.addItemInt("DD" + (j + 1), this.VMCGen.DropDir[j]);
			for (j = 0; j < this.VMCGen.NumProducts; j++)
				stringa += this.addItemInt("SL" + (j + 1), this.VMCGen.SpiralLen[j]);
			// fattori di conversione
			for (j = 0; j < this.VMCGen.NumProducts; j++)
				stringa += this.addItemInt("P" + (j + 1), this.VMCGen.getConversionFactorP(j).internal_get());

			// Three items are written per hot valve: Hn for normal speed plus Hn_fast and Hn_slow,
			// each taken from internal_get_ml_sec_per_10 of the matching speed factor.
			for (j = 0; j < this.VMCGen.NumValvesHot; j++)
			{
				convFactorH_NormalSpeed_ml_per_10sec = this.VMCGen.getSingleConversionFactorVH(eValveSpeed.normal, j).internal_get_ml_sec_per_10();
				convFactorH_FastSpeed_ml_per_10sec = this.VMCGen.getSingleConversionFactorVH(eValveSpeed.fast, j).internal_get_ml_sec_per_10();
				convFactorH_SlowSpeed_ml_per_10sec = this.VMCGen.getSingleConversionFactorVH(eValveSpeed.slow, j).internal_get_ml_sec_per_10();
				stringa += this.addItemInt("H" + (j + 1), convFactorH_NormalSpeed_ml_per_10sec);
				stringa += this.addItemInt("H" + (j + 1) + "_fast", convFactorH_FastSpeed_ml_per_10sec);
				stringa += this.addItemInt("H" + (j + 1) + "_slow", convFactorH_SlowSpeed_ml_per_10sec);
			}
			for (j = 0; j < this.VMCGen.NumValvesCold; j++)
				stringa += this.addItemInt("C" + (j + 1), this.VMCGen.ConvFactor_ValveC[j]);
			xmlWriter.WriteElementString(TAG_VMCGEN, stringa);
			return 0;
		}
		/// <summary>
		/// Called with the reader on the section's start element; the extra Read moves onto its
		/// content, normally the text node whose Value is the whole item string. Keys are taken in
		/// the order they were written. Every count is cast to byte, so a value above 255 wraps.
		/// </summary>
		private int ReadVMCGenValues(XmlTextReader xmlReader, eReadOption readOptionFlag, ref DataFileReadInfo out_info)
		{
			int num = 0;
			int j;
			string str = "";

			xmlReader.Read();
			string sXML = xmlReader.Value;

			this.readItemValueInt(ref sXML, "FV", ref num);
			this.VMCGen.FileVersion = (byte)num;
			this.readItemValueInt(ref sXML, "TY", ref num);
			this.VMCGen.setVMCType((eVMCType)num);
			this.readItemValueInt(ref sXML, "MC", ref num);
			this.VMCGen.VMCModelCode = (byte)num;
			this.readItemValueStr(ref sXML, "MN", ref str);
			this.VMCGen.VMCModelName = str;
			this.readItemValueInt(ref sXML, "NP", ref num);
			this.VMCGen.NumProducts = (byte)num;
			this.readItemValueInt(ref sXML, "NB", ref num);
			this.VMCGen.NumBagBoxes = (byte)num;
			this.readItemValueInt(ref sXML, "NM", ref num);
			this.VMCGen.NumMixers = (byte)num;
			this.readItemValueInt(ref sXML, "NH", ref num);
			this.VMCGen.NumValvesHot = (byte)num;
			this.readItemValueInt(ref sXML, "NC", ref num);
			this.VMCGen.NumValvesCold = (byte)num;
			this.readItemValueInt(ref sXML, "NS", ref num);
			this.VMCGen.NumSelections = (byte)num;
			// The selection count is capped at 64, which stays within the 65 slots priv_load
			// allocates.
			if (this.VMCGen.NumSelections > 64)
				this.VMCGen.NumSelections = 64;

			// nome e tipo dei prodotti
			for (j = 0; j < this.VMCGen.NumProducts; j++)
			{
				this.readItemValueInt(ref sXML, "PT" + (j + 1), ref num);
				this.VMCGen.ProductsType[j] = (byte)num;
			}
			for (j = 0; j < this.VMCGen.NumProducts; j++)
			{
				this.readItemValueStr(ref sXML, "PN" + (j + 1), ref str);
				this.VMCGen.ProductsName[j] = str;
			}

			// nome e tipo delle bin-boxes
			for (j = 0; j < this.VMCGen.NumBagBoxes; j++)
			{
				this.readItemValueInt(ref sXML, "BT" + (j + 1), ref num);
				this.VMCGen.BagBoxesType[j] = (byte)num;
			}
			for (j = 0; j < this.VMCGen.NumBagBoxes; j++)
			{
				this.readItemValueStr(ref sXML, "BN" + (j + 1), ref str);
				this.VMCGen.BagBoxesName[j] = str;
			}

			for (j = 0; (j < this.VMCGen.NumProducts); j++)
			{
				this.readItemValueInt(ref sXML, "MI" + (j + 1), ref num);
				this.VMCGen.Mixer[j] = (byte)num;
			}
			for (j = 0; j < this.VMCGen.NumProducts; j++)
			{
				this.readItemValueInt(ref sXML, "VH" + (j + 1), ref num);
				this.VMCGen.ValveH[j] = (byte)num;
			}
			for (j = 0; j < this.VMCGen.NumProducts; j++)
			{
				this.readItemValueInt(ref sXML, "VC" + (j + 1), ref num);
				this.VMCGen.ValveC[j] = (byte)num;
			}
			for (j = 0; j < this.VMCGen.NumProducts; j++)
			{
				this.readItemValueInt(ref sXML, "DD" + (j + 1), ref num);
				this.VMCGen.DropDir[j] = (byte)num;
			}
			for (j = 0; j < this.VMCGen.NumProducts; j++)
			{
				this.readItemValueInt(ref sXML, "SL" + (j + 1), ref num);
				this.VMCGen.SpiralLen[j] = (byte)num;
			}

			// fattori di conversione
			out_info.numProdotti = this.VMCGen.NumProducts;
			// Factors from the file are always recorded in out_info. With eReadOption.partial, a
			// factor is copied into VMCGen only where the current one is zero, so existing
			// non-zero calibration survives a partial read; any other option overwrites it.
			out_info.fattoriConversionePOnFile = new ConvFactorP[this.VMCGen.NumProducts];
			for (j = 0; j < this.VMCGen.NumProducts; j++)
			{
				this.readItemValueInt(ref sXML, "P" + (j + 1), ref num);
				out_info.fattoriConversionePOnFile[j] = new ConvFactorP((ushort)num);

				if (readOptionFlag != eReadOption.partial || this.VMCGen.getConversionFactorP(j).isZero())
					this.VMCGen.internal_setConversionFactorP(j, new ConvFactorP((ushort)num));
			}

			out_info.numVH = this.VMCGen.NumValvesHot;
			out_info.fattoriConversioneVHOnFile = new ConvFactorVH[this.VMCGen.NumValvesHot];
			for (j = 0; j < this.VMCGen.NumValvesHot; j++)
			{
				out_info.fattoriConversioneVHOnFile[j] = new ConvFactorVH();
				// Indexed by (int)eValveSpeed. The loop below casts 0–2 back to eValveSpeed, so
				// the three speeds must map to those indices. Each speed is merged on its own
				// under the same partial rule as the product factors.
				int[] speed_ml_sec_per_10 = new int[3];
				this.readItemValueInt(ref sXML, "H" + (j + 1), ref speed_ml_sec_per_10[(int)eValveSpeed.normal]); // normal speed
				this.readItemValueInt(ref sXML, "H" + (j + 1) + "_fast", ref speed_ml_sec_per_10[(int)eValveSpeed.fast]); // fast speed
				this.readItemValueInt(ref sXML, "H" + (j + 1) + "_slow", ref speed_ml_sec_per_10[(int)eValveSpeed.slow]); // slow speed
				for (int i = 0; i < speed_ml_sec_per_10.Length; i++)
				{
					eValveSpeed speed = (eValveSpeed)i;
					num = speed_ml_sec_per_10[(int)speed];
					out_info.fattoriConversioneVHOnFile[j].getSingleFactor(speed).internal_set_ml_sec_per_10((ushort)num);

					if (readOptionFlag != eReadOption.partial || this.VMCGen.getSingleConversionFactorVH(speed, j).isZero())
					{
						SingleConvFactorVH sconvFactorVH = new SingleConvFactorVH();
						sconvFactorVH.internal_set_ml_sec_per_10((ushort)num);
						this.VMCGen.internal_setSingleConversionFactorVH(speed, j, sconvFactorVH);
					}
				}
			}
			// Cold-valve factors are not reported in out_info, but the partial rule still keeps a
			// non-zero current value.
			for (j = 0; j < this.VMCGen.NumValvesCold; j++)
			{
				this.readItemValueInt(ref sXML, "C" + (j + 1), ref num);
				if (readOptionFlag != eReadOption.partial || this.VMCGen.ConvFactor_ValveC[j] == 0)
					this.VMCGen.ConvFactor_ValveC[j] = (ushort)num;
			}
			return 0;
		}
		private int WriteVMCAdvValues(XmlTextWriter xmlWriter)
		{
			int i;
			string stringa;
			// Several keys here are prefixes of others: S and S1–S7, SL and SL1–SL3, D and D1–D20.
			// They stay apart because the readers search for the key followed by '='.
			stringa = this.addItemInt("TS", this.VMCAdv.TemperatureSoluble) +
						this.addItemInt("TE", this.VMCAdv.TemperatureEspresso) +
						this.addItemInt("TR", this.VMCAdv.TemperatureCoffeeRoom) +
						this.addItemInt("TA", this.VMCAdv.TemperatureAirbreak) +
						this.addItemInt("TC", this.VMCAdv.TemperatureCold) +
						this.addItemInt("IdA", this.VMCAdv.ID_A) +
						this.addItemInt("IdB", this.VMCAdv.ID_B) +
						this.addItemInt("IdC", this.VMCAdv.ID_C) +
						this.addItemInt("IdD", this.VMCAdv.ID_D) +
						this.addItemInt("ET", this.VMCAdv.EspressoGroupType) +
						this.addItemInt("EG", this.VMCAdv.EspressoGrinderType) +
						this.addItemInt("CT", this.VMCAdv.TabletDissolvingTm) +
						this.addItemInt("24H", this.VMCAdv.Tm24H) +
						this.addItemInt("BM", this.VMCAdv.BingoMode) +
						this.addItemInt("BC", this.VMCAdv.BingoCounter) +
						this.addItemInt("BT", this.VMCAdv.BeepTime) +
						this.addItemInt("FT", this.VMCAdv.FanTime) +
						this.addItemInt("PC", this.VMCAdv.PinCode) +
						this.addItemInt("PTh", this.VMCAdv.SensorPersonTh) +
						this.addItemInt("CTh", this.VMCAdv.SensorCupTh) +
						this.addItemInt("IF", this.VMCAdv.InstallationFlag) +
						this.addItemInt("TT", 220519);		// data
			// Fixed counts are written whatever the machine type: 7 spare bytes, 3 spare longs and
			// 20 decounters.
			for (i = 0; i < 7; i++)
				stringa += this.addItemInt("S" + (i + 1), this.VMCAdv.SpareAdv[i]);
			for (i = 0; i < 3; i++)
				stringa += this.addItemInt("SL" + (i + 1), this.VMCAdv.SpareLongAdv[i]);

			stringa += this.addItemInt("SP", this.VMCAdv.HasPersonSensor) +
						this.addItemInt("SC", this.VMCAdv.HasCupSensor) +

						this.addItemInt("DS", this.VMCAdv.HasSpade) +
						this.addItemInt("DB", this.VMCAdv.HasDoubleDB) +
						this.addItemInt("DC", this.VMCAdv.HasCupCover) +
						this.addItemInt("DT", this.VMCAdv.HasTeaBag) +
						this.addItemInt("SL", this.VMCAdv.HasSugarLevel) +
						this.addItemInt("SD", this.VMCAdv.DefaultSugarLevel) +
						this.addItemInt("SH", this.VMCAdv.SugarHandling) +
						this.addItemInt("SR", this.VMCAdv.SugarRelease);
			for (i = 0; i < 20; i++)
				stringa += this.addItemInt("D" + (i + 1), this.VMCAdv.Decounter[i]);

			// langCode is written as its byte value.
			stringa += this.addItemInt("L", (byte)this.VMCAdv.langCode) +
					this.addItemInt("CW", this.VMCAdv.ColdPreWashingTime) +
					this.addItemInt("K", this.VMCAdv.SensorCupDisableFallCheck) +
					this.addItemInt("D", this.VMCAdv.CupDoorDelay) +
					this.addItemInt("GA", this.VMCAdv.GuiOption_A) +
					this.addItemInt("FK", this.VMCAdv.FreevendKeyHW) +

					this.addItemInt("S", this.VMCAdv.DaylightSavingON) +

				// Varigrind
					this.addItemInt("E", this.VMCAdv.GrinderAutoAdjustEnable) +
					this.addItemInt("F", this.VMCAdv.Varigrind_SelReference_Grinder_A) +
					this.addItemInt("G", this.VMCAdv.Varigrind_SelReference_Grinder_B) +
					this.addItemInt("H", this.VMCAdv.Varigrind_NumSelAverage);

			// Selection Warmup
			if (getVMCDataFile().VMCGen.getVMCType() != eVMCType.slushEvo)
				stringa += this.addItemInt("SWET", this.SelectionWarmupEspressoTimeoutMin) +
						   this.addItemInt("SWED", this.SelectionWarmupEspressoDurationDsec);
			// The espresso warmup items above are left out for slushEvo machines, while these
			// hot-valve warmup items are always written.
			stringa += this.addItemInt("SWHT", this.SelectionWarmupEvHotTimeoutMin) +
					   this.addItemInt("SWHD", this.SelectionWarmupEvHotDurationDsec);

			xmlWriter.WriteElementString(TAG_VMCADV, stringa);
			return 0;
		}
	}
}
