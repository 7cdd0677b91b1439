/*
 * Runs the programming-menu form of a vending machine controller: it lays out the screen, builds
 * the settings tree and starts a 250 ms UI timer. Each tick either handles the programming and
 * shortcut keys and polls a data-audit transfer, or, when a timer task is set, advances that task.
 * Tasks include saving and rebooting, device tests, free vends, calibrations, washing and modem or
 * extra-menu sessions. Key handlers start a task by sending a command to the CPU and setting the
 * task on timerTask. The tick then polls machine state until the task finishes or times out,
 * clears OperationActive and returns the timer to idle.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

using calvivelVMSerial;
using calvivelCustomControls;

namespace galneTra.Prog
{
	public partial	class FormProg01 : FormWithReturnCode
	{
		private string debugMessage = String.Empty;
		/// <summary>
		/// Shared between the key handler, which chooses the running task, and myTimerTick, which
		/// counts ticks and runs it; None means idle.
		/// </summary>
		private TimerTask timerTask = new TimerTask();
		/// <summary>
		/// Test tracker used by the FreeVend and DeviceTest tasks; test_update returns nonzero once
		/// the test is over.
		/// </summary>
		private FullMachineTestStatus fms = new FullMachineTestStatus();
		/// <summary>
		/// One entry per tree item, indexed by the selected index; ParamKey, SelNum, ArrayIndex and
		/// the additional parameter of the selected entry pick what a key or task does.
		/// </summary>
		private ProgEl[] myProgEl = new ProgEl[ProgElNum];
		private int[] TAGINDEX_INIZIO_SINGOLA_SELEZIONE = new int[64];
		private int[] TAGINDEX_INIZIO_SELEZIONE = new int[64];

		public FormProg01( byte pProgrammingType )
        {
            InitializeComponent();

			// The LCD43i layout stacks tree, description and editors at fixed pixel positions and
			// uses smaller fonts; other screens keep the designer layout except the combo position
			// and the spare panel height.
			if (VMCConfig.isScreen_LCD43i())
			{
				treeViewProg.Location = new Point(0,0);
				treeViewProg.Size = new Size(VMCConfig.getScreenW(), 168);

				labelProgTree.Location = new Point(4, 256);
				labelProgTree.Size = new Size(VMCConfig.getScreenW(), 12);

				labelParamDesc.Location = new Point(4, 168);
				labelParamDesc.Size = new Size(472, 52);

				paramCombo.Location = new Point(4, 220);
				paramString.Location = new Point(4, 220);
				paramNumeric.Location = new Point(4, 220);
				paramButton.Location = new Point(382, 220);
				Margin_Left = VMCConfig.getScreenW()/2;
				labelParamDesc.Font = new Font("Tahoma", 10, FontStyle.Regular);
				treeViewProg.Font   = new Font("Courier New", 10, FontStyle.Regular);
			}
			else
			{
				paramCombo.Location = new Point(0, 250);

				panelSpareUnoEDue.Height = label1.Top - 2;
			}


            labelParamDesc.ForeColor = Color.Blue;
			// The please-wait panel fills the gap between the bottom of the title label and the
			// top of the description label, with the text placed halfway down.
			panelPlsWait.Left = 0;
			panelPlsWait.Top = labelProgTree.Top + labelProgTree.Height + 2;
			panelPlsWait.Height = labelParamDesc.Top - panelPlsWait.Top - 1;
			panelPlsWait.Width = this.Width;
			labelPlsWait.Left = 0;
			labelPlsWait.Width = panelPlsWait.Width;
			labelPlsWait.Top = panelPlsWait.Height / 2;

            // Entering programming puts the machine status into the programming state and asks the
            // CPU for a Stampa_Stampa data request.
            getVMCStatus().VMCstate = eVMCState.Programmazione;
            getVMCCom().PCAP_Led_TX_initialParameters_ForceNoDebug();
            getVMCCom().PCAP_Led_TX_output(true);

			ProgrammingType = pProgrammingType;

            getVMCCom().CommandCPUGettType = (byte)E_GetTypes.Stampa_Stampa;
            getVMCCom().RequestCPUGett = 1;

			labelProgTree.Text = TRANSLATE(eMsgProg.ProgrammingMainTitle);

			// Clears the last selection key and resets every delta counter, with sugar going back
			// to its default value, before editing starts.
			getVMCStatus().LastSelectionKeyPressed = (int)KP.B0_NO_VALUE;
			getVMCStatus().DeltaSug = getVMCStatus().DeltaSugDefault;// sviluppare la rimozione delle 2ł nella segnalazione Delta
			getVMCStatus().DeltaCof = 0;
			getVMCStatus().DeltaCho = 0;
			getVMCStatus().DeltaMil = 0;
			getVMCStatus().DeltaVan = 0;
			getVMCStatus().DeltaPmx = 0;
			getVMCStatus().DeltaTea = 0; // gestione delta gruppo: Inserire parametri TEAMax/TEAMin

			{
				this.ClientSize = new Size(VMCConfig.getScreenW(), VMCConfig.getScreenH());
				// The key legend replaces the translated title; the LCD43i screen gets the longer
				// legend that includes the ten, hundred and thousand steps.
				labelProgTree.Text = "VMC Settings - B1:ˇ B6:^ B2:> B3:< B4:+ B5:-";

				if (VMCConfig.isScreen_LCD43i())
				{
					labelProgTree.Text = "B1:ˇ B6:^ B2:> B3:< B4:+1 B5:-1 B9:+10 B10:-10 B11:+100 B12:-100 B13:+1000 B14:-1000";
				}

				Utils.moveMouseOut();
				Cursor.Show();              // when the vendima code ends the cursor is forced by the dotnet to off mode if the
			                                // cursor is not moved. We ensure that the cursor is always visible...
				buildTree();
				// Language code and currency symbol are recorded as they stand once the tree is
				// built.
				oldLangCode = getVMCDataFile().VMCAdv.langCode;
				oldCurrencySymbol = getVMCDataFile().VMCPay.CurrencySymbol;

				// The combo position is recorded after the screen-specific layout above, so it
				// holds the position for this screen.
				defaultParamComboTop = paramCombo.Top;
				defaultParamComboLeft = paramCombo.Left;
				// The timer is created and enabled last, after the tree and all state above are
				// ready.
				myTimer = new System.Windows.Forms.Timer();
				myTimer.Interval = 250;
				myTimer.Tick += new EventHandler(myTimerTick);
				myTimer.Enabled = true;
			}

        }

		int GetIndexSelected()
		{
			return _IndexSelected;
		}

		void SetIndexSelected(int i)
		{
			_IndexSelected = i;
		}

		/// <summary>
		/// Sets or appends the parameter description, but does nothing while the machine is in the
		/// sanitary washing state, so messages from other tasks cannot overwrite that screen.
		/// </summary>
		public void labelParamDescSet(string s, bool fAppend)
		{
			if (Globals.getVMCStatus().VMCstate == eVMCState.LavaggioSanitario)
			{
				return;
			}

			if (fAppend)
			{
				labelParamDesc.Text += s;
			}
			else
			{
				labelParamDesc.Text = s;
			}
		}

		/// <summary>
		/// Picks the name and description messages for a selection's first parameter from the
		/// device type: grind time for espresso, top stop for soluble, speed for valves and the hot
		/// mixer, generic names otherwise. Every branch returns true.
		/// </summary>
		private bool device_hasParam1(byte deviceID, ref eMsgProg msgParamName, ref eMsgProg msgParamDescr)
		{
			msgParamName = eMsgProg.SelIgnParam1;
			msgParamDescr = eMsgProg.SelIgnParam1_Desc;
			switch (getVMCDataFile().getDeviceType(deviceID))
			{
				case eVMCDeviceType.espresso:
					msgParamName = eMsgProg.SelIgnTempoDiMacina;
					msgParamDescr = eMsgProg.None;
					return true;

				case eVMCDeviceType.solubile:
					msgParamName = eMsgProg.SelIgnTopStop;
					msgParamDescr = eMsgProg.SelIgnTopStop_Desc;
					return true;

				case eVMCDeviceType.EVHot:
				case eVMCDeviceType.EVCold:
				case eVMCDeviceType.mixerHot:
					msgParamName = eMsgProg.SelIgnSpeed;
					msgParamDescr = eMsgProg.SelIgnSpeed_Desc;
					return true;

				default:
					return true;
			}
		}

		/// <summary>
		/// Overload for callers that only need the yes or no answer.
		/// </summary>
		private bool device_hasParam1(byte deviceID)
		{
			eMsgProg msgParamName = eMsgProg.None;
			eMsgProg msgParamDescr = eMsgProg.None;
			return device_hasParam1(deviceID, ref msgParamName, ref msgParamDescr);
		}

		/// <summary>
		/// Second parameter exists only on machines with Variflex. Espresso uses tablet
		/// decompression, cold valves and hot valves on the LuceZeroIH model use temperature.
		/// Soluble, hot mixer and other hot valves have none, and other devices get the generic
		/// names.
		/// </summary>
		private bool device_hasParam2(byte deviceID, ref eMsgProg msgParamName, ref eMsgProg msgParamDescr)
		{
			// Returns before the messages are set, so the caller's values stay as they were.
			if (!getVMCDataFile().isThereVariflex)
				return false;

			msgParamName = eMsgProg.SelIgnParam2;
			msgParamDescr = eMsgProg.SelIgnParam2_Desc;
			switch (getVMCDataFile().getDeviceType(deviceID))
			{
				case eVMCDeviceType.espresso:
					msgParamName = eMsgProg.SelIgnDecompressionePastiglia;
					msgParamDescr = eMsgProg.None;
					return true;

				case eVMCDeviceType.solubile:
					return false;

				case eVMCDeviceType.mixerHot:
					return false;

				case eVMCDeviceType.EVHot:
					if (!getVMCDataFile().isVMCModelCode_LuceZeroIH())
					{
						return false;
					}

					msgParamName = eMsgProg.SelIgnTemperature;
					msgParamDescr = eMsgProg.SelIgnTemperature_Desc;
					return true;

				case eVMCDeviceType.EVCold:
					msgParamName = eMsgProg.SelIgnTemperature;
					msgParamDescr = eMsgProg.SelIgnTemperature_Desc;
					return true;

				default:
					return true;
			}
		}

		private bool device_hasParam2(byte deviceID)
		{
			eMsgProg msgParamName = eMsgProg.None;
			eMsgProg msgParamDescr = eMsgProg.None;
			return device_hasParam2(deviceID, ref msgParamName, ref msgParamDescr);
		}

		/// <summary>
		/// Turns the parameter-1 answer into translated label and description and a numeric editor;
		/// a device without the parameter gets the not-used texts and no editor.
		/// </summary>
		private void device_getParam1LabelDescriptionAndAction(byte deviceID, ref string out_label, ref string out_descr, ref ProgEl.eShow out_action)
		{
			eMsgProg msgParamName = eMsgProg.None;
			eMsgProg msgParamDescr = eMsgProg.None;

			if (device_hasParam1(deviceID, ref msgParamName, ref msgParamDescr))
			{
				out_label = TRANSLATE(msgParamName);
				out_descr = TRANSLATE(msgParamDescr);
				out_action = ProgEl.eShow.numericUpDown;
			}
			else
			{
				out_label = TRANSLATE(eMsgProg.SelIgnParamNotUsed);
				out_descr = TRANSLATE(eMsgProg.SelIgnParamNotUsed_Desc);
				out_action = ProgEl.eShow.none;
			}
		}

		/// <summary>
		/// Same as the parameter-1 version, using the parameter-2 rules, so for example every
		/// device on a machine without Variflex shows not used.
		/// </summary>
		private void device_getParam2LabelDescriptionAndAction(byte deviceID, ref string out_label, ref string out_descr, ref ProgEl.eShow out_action)
		{
			eMsgProg msgParamName = eMsgProg.None;
			eMsgProg msgParamDescr = eMsgProg.None;

			if (device_hasParam2(deviceID, ref msgParamName, ref msgParamDescr))
			{
				out_label = TRANSLATE(msgParamName);
				out_descr = TRANSLATE(msgParamDescr);
				out_action = ProgEl.eShow.numericUpDown;
			}
			else
			{
				out_label = TRANSLATE(eMsgProg.SelIgnParamNotUsed);
				out_descr = TRANSLATE(eMsgProg.SelIgnParamNotUsed_Desc);
				out_action = ProgEl.eShow.none;
			}
		}

		/// <summary>
		/// Builds a device node label from the ignition number shown from one and the product name;
		/// for example accNum 0 gives "[1]" followed by the name.
		/// </summary>
		private string device_getDeviceNodeLabelName(byte deviceID, byte accNum)
		{
			string sRis = "";
			byte prodottoIndex = getVMCDataFile().fromDeviceIDToProdottoNum(deviceID);
			// 255 marks a device with no product index; the label is then empty.
			if (prodottoIndex != 255)
			{
				sRis = "[" + (accNum + 1).ToString() + "]" + getVMCDataFile().getDeviceStringByIndex(prodottoIndex);
			}
			return sRis;
		}

		void buildTree()
		{
			// Restarts the data-audit read state machine in myTimerTick from its first step each
			// time the tree is rebuilt.
			Globals.form40LuceX2.havetoreadDataAudit = 0;

			// Layout is suspended while all nodes are cleared and re-added, then resumed once; the
			// menu type chosen in the constructor selects the full or the short tree.
			base.SuspendLayout();

			treeViewProg.Nodes.Clear();
			if (ProgrammingType == PROG_MENU_FULL)
			{
				BuildProgTree();
			}
			else
			{
				BuildProgTree_Short();
			}

			base.ResumeLayout();
		}

		/// <summary>
		/// Handles the programming key and the B10 shortcut. It is called every idle tick and also
		/// during the MDB tube polling task.
		/// </summary>
		private void handleBtnProgAndFreevend()
		{
			// The programming key is acted on only after a tick with no key pressed, so a key
			// still held from entering the menu is not taken as a new press.
			if (getVMCStatus().Kpressed == 0)
			{
				ProgButtonReleased = true;
			}

			// abortire qualunque operazione attesa e tornare a idle
			if (getVMCStatus().Kpressed == (int)KP.B1_PROGRAMMING && ProgButtonReleased)
			{
				// From the short menu the form closes to the PIN screen when a PIN is set,
				// otherwise straight to the full programming form.
				if (ProgrammingType == PROG_MENU_SHORT)
				{
					myTimer.Enabled = false;
					labelProgTree.Text = "Entering full programming...";
					this.Refresh();
					{
						if (getVMCDataFile().VMCAdv.PinCode != 0)
						{
							closeWithRetCode(eFormRetCode.FORCE_SHOW_PIN);
						}
						else
						{
							closeWithRetCode(eFormRetCode.FORCE_SHOW_FORM_PROG);
						}
					}
				}
				else
				{
					// From the full menu: save settings, ask the CPU to reset, end any selection,
					// then hand over to the EndProg task, which closes the form for a restart.
					showPleaseWait(500);
					myTimer.Enabled = false;
					labelProgTree.Text = TRANSLATE(eMsgProg.SavingSettings);
					labelProgTree.ForeColor = Color.Red;
					getVMCCom().RequestCPUreset = 1;
					this.Refresh();
					buttonSave_Click(null, null);
					getVMCStatus().EndSelection(false);
					timerTask.setWhat(TimerTask.eTask.EndProg);
					myTimer.Enabled = true;
					Thread.Sleep(myTimer.Interval);
				}
			}
			else
				// simulo KP.B10_PLUS_TEN per velocizzare le operazioni
				// sui parametri solo in operazioni di programmazione
				if (getVMCStatus().Kpressed == (int)KP.B10_PLUS_TEN)
				{
					// Inside the selection range B10 stands for pressing the parameter button, for
					// a real selection only, numbered above zero.
					if (GetIndexSelected() >= TAGINDEX_INIZIO_SELEZIONI && GetIndexSelected() < TAGINDEX_FINE_SELEZIONI)
					{
						byte selezioneCode = myProgEl[GetIndexSelected()].SelNum;
						if (selezioneCode > 0)
						{
							if (myProgEl[GetIndexSelected()].ParamKey == "VMCSelections_DurationTime")
							{
								if (paramButton.Visible)
								{
									Globals.DEBUGMSG("KeyHandler isFreeVend button click");
									paramButton_Click(null, null);
								}
							}
							else
									if (myProgEl[GetIndexSelected()].ParamKey == "VMCSelections_SelParam1" ||
										myProgEl[GetIndexSelected()].ParamKey == "VMCSelections_AddAccensione" ||
										myProgEl[GetIndexSelected()].ParamKey == "VMCSelections_RemoveAccensione")
									{
										// check dt prima per freevend
										if (paramButton.Visible)
										{
											Globals.DEBUGMSG("KeyHandler MVCSelections_ to button click");
											paramButton_Click(null, null);
											// Clears the key so the same press does not remove a second
											// ignition on the next tick.
											getVMCStatus().Kpressed = (int)KP.B0_NO_VALUE;
										}
									}
						}
					}
					else
						if (myProgEl[GetIndexSelected()].ParamKey == "VMCGen_ConvFactor_Prod")
						{
							// The additional parameter of the entry holds the device ID as text.
							byte deviceID = (byte)int.Parse(myProgEl[GetIndexSelected()].getAdditionalParam1());
							// For devices 21 and 22 nothing is dispensed when the status flag
							// fc_presenza_gruppo is set; the operation is just marked inactive.
							if (deviceID == 21 || deviceID == 22)
							{
								if (getVMCStatus().fc_presenza_gruppo == true)
								{
									OperationActive = false;
									return;
								}
							}
							if (!getVMCStatus().isVMCReady())
							{
								labelParamDesc.Text = TRANSLATE(eMsgProg.DeviceTestVmcNotReady);
								return;
							}

							if (!canConversionFactorPBeSet(deviceID)) return;

							ushort quantity = 0;
							byte ignition = 0;
							// Espresso devices get the 100 as ignition with zero quantity; others
							// get a quantity of 100 with zero ignition.
							if (getVMCDataFile().isIgnition_Espresso(deviceID))
							{
								ignition = 100;
							}
							else
							{
								quantity = 100;
							}
							getVMCCom().runDeviceTest(deviceID, quantity, ignition, 0);
							showPleaseWait(1);
							// The calibration task then waits 12 s before reading the result.
							timerTask.setWhat(TimerTask.eTask.GrinderCalibration);
						}
						else
							if (myProgEl[GetIndexSelected()].ParamKey == "VMCGen_ConvFactor_ValveH")
							{
								if (!getVMCStatus().isVMCReady())
								{
									labelParamDesc.Text = TRANSLATE(eMsgProg.DeviceTestVmcNotReady);
									return;
								}
								// The hot valve number is the hot-valve base ID plus the entry's
								// array index; for example index 2 gives base plus 2. Speed comes
								// from the additional parameter.
								byte deviceNumber = (byte)(VMCdataFile.BASEID_EVHOT + myProgEl[GetIndexSelected()].ArrayIndex);
								eValveSpeed valveSpeed = (eValveSpeed)int.Parse(myProgEl[GetIndexSelected()].getAdditionalParam1());
								getVMCCom().runDeviceTest(deviceNumber,
														100,
														Globals.valveSpeedToInteger(valveSpeed),
														TEMPERATURA_DA_USARE_DURANTE_CALIBRAZIONE_EVHot);
								showPleaseWait(1);
								timerTask.setWhat(TimerTask.eTask.GrinderCalibration);
							}
							else
								if (paramButton.Visible)
								{
									Globals.DEBUGMSG("handlerBtnProgAndFreevend KeyHandler to button click");
									paramButton_Click(null, null);
									getVMCStatus().Kpressed = (int)KP.B0_NO_VALUE;
								}

			}
		}

        private void myTimerTick(Object sender, EventArgs e)
        {
			// Idle ticks run the key handler and the data-audit read; once a task is set, ticks
			// only drive that task.
			if (timerTask.what() == TimerTask.eTask.None)
			{
				Cursor.Show();

				handleBtnProgAndFreevend();
				// The audit read only runs while the data-audit node is selected. The counter goes
				// 0, 1, then 2 to 1000 while packets arrive; 10000 means done and stops further
				// reads until buildTree resets it.
				if ((nodeDataAudit != null) && (nodeDataAudit.IsSelected))
				{
					if (Globals.form40LuceX2.havetoreadDataAudit < 10000)
					{
						switch (Globals.form40LuceX2.havetoreadDataAudit)
						{
							// 1000 is seen here only when the tick count runs out while the transfer
							// is still active: the audit collected so far is written and shown.
							case 1000:
								getVMCCom().Eva_WriteFileFromArray(getVMCDataAudit().FileNameDA_EVA);
								buildDataAuditSubtree(nodeDataAudit, false);
								Globals.form40LuceX2.havetoreadDataAudit = 10000;
								break;
							case 0:
								// forzato ogni volta perche` il TMR cambia il colore...
								labelParamDesc.ForeColor = Color.Blue;
								// Step 0 injects the data-audit key into the machine status and
								// moves to step 1.
								this.getVMCStatus().Kpressed = (int)KP.B11_XDATAAUDIT;
								labelParamDesc.Text += nodeDataAudit.Text + ": " + Globals.form40LuceX2.havetoreadDataAudit + "\n";
								Globals.form40LuceX2.havetoreadDataAudit++;
								break;
							case 1:
								labelParamDesc.Text += nodeDataAudit.Text + ": " + Globals.form40LuceX2.havetoreadDataAudit + "\n";
								// Step 1 waits while the machine is in its initial check, then
								// starts the EVA-DTS audit transfer from the CPU.
								if (getVMCStatus().VMCstate == eVMCState.InitialCheck)
								{
									labelParamDesc.Text += "Please wait, VMC not ready (" + getVMCStatus().VMCstate + ")\n";
								}
								else
								{
									getVMCCom().Init_EvaDtsDaqFromCPU();
									labelParamDesc.Text += "Getting Audit...";
									Globals.form40LuceX2.havetoreadDataAudit++;
								}
								break;
							default:
								// The counter goes up once per 250 ms tick while packets arrive.
								// If the transfer takes longer than about 250 seconds, the counter
								// reaches 1000 and the audit collected so far is written and shown.
								if (Globals.form40LuceX2.havetoreadDataAudit <= 1000)
								{
									if (getVMCCom().Flag_isDataAuditFromCpuActive)
									{
										labelParamDesc.Text = nodeDataAudit.Text + ": " + Globals.form40LuceX2.havetoreadDataAudit + "\n";
										labelParamDesc.Text += "Getting Audit... [packet:" + getVMCCom().EvaDtsSequenceNumber + "]";
										Globals.form40LuceX2.havetoreadDataAudit++;
									}
									else
									{
										// Transfer ended: the received audit is written to file
										// and the node's subtree is rebuilt from it.
										getVMCCom().Eva_WriteFileFromArray(getVMCDataAudit().FileNameDA_EVA);
										Globals.form40LuceX2.havetoreadDataAudit = 1000;

										buildDataAuditSubtree(nodeDataAudit, false);

										Globals.form40LuceX2.havetoreadDataAudit = 10000;
										labelParamDesc.Text += "\nGetting Audit... SUCCESS";
									}
								}
								break;
						}
					}
				}
			}
			else
			{
				// Elapsed time in a task is the counter times the 250 ms interval; for example
				// 1500 ms is reached on the sixth counted tick.
				timerTask.incCounter();
				// On the first counted tick the task name is shown in the title.
				if (timerTask.getCounter() == 1)
				{
					labelProgTree.Text = "Task " + timerTask.what();
					this.Refresh();
				}

				switch (timerTask.what())
				{
					case TimerTask.eTask.EndProg:
						// With a 250 ms interval this product is already 250 on the first counted
						// tick, so EndProg closes the form on that tick.
						if ((timerTask.getCounter() * myTimer.Interval) >= 2)
						{
							myTimer.Enabled = false;
							labelProgTree.Text = TRANSLATE(eMsgProg.Rebooting);
							this.Refresh();

							// Clears the initial-parameter request before closing with the restart
							// code.
							getVMCCom().RequestInitialParameter = 0;
							// showPleaseWait left the form disabled, and a disabled form does not close.
							Enabled = true;
							closeWithRetCode(eFormRetCode.FORCE_RESTART);
						}
						break;

					case TimerTask.eTask.fetchMDBTubeStatus:
						// poll cpu for mdb stock
						if ((timerTask.getCounter() * myTimer.Interval) >= 1000)
						{
							getVMCCom().CommandCPUGettType = (byte)E_GetTypes.Stampa_Stampa;
							getVMCCom().RequestCPUGett = 1;

							labelParamDesc.Text = Get_MDB_TubesStatusString();
							timerTask.zeroCounter();
						}
						handleBtnProgAndFreevend();
						break;

					case TimerTask.eTask.DateTime:
						// After 1.5 s the date-time result is shown. A finished request still
						// reports error A when the last date set failed, or error B when the
						// machine is not ready, B taking precedence.
						if ((timerTask.getCounter() * myTimer.Interval) >= 1500)
						{
							if (getVMCCom().RequestSetDateTime == (int)E_DateTimeCfgStatus.DataFinish)
							{
								labelParamDesc.Text = TRANSLATE(eMsgProg.DateTimeFinished) + string.Format(" {0:dd/MM/yyyy HH:mm}", DateTime.Now);
								if (!getVMCStatus().LastSetDateFlag)
								{
									labelParamDesc.Text = TRANSLATE(eMsgProg.DateTimeError2) + " (A) " + string.Format(" {0:dd/MM/yyyy HH:mm}", DateTime.Now);
								}
								if (!getVMCStatus().isVMCReady())
								{
									labelParamDesc.Text = TRANSLATE(eMsgProg.DateTimeError2) + " (B - machine not ready) " + string.Format(" {0:dd/MM/yyyy HH:mm}", DateTime.Now);
								}
							}
							else
							{
								labelParamDesc.Text = TRANSLATE(eMsgProg.DateTimeError2);
							}
							OperationActive = false;
							timerTask.setWhat(TimerTask.eTask.None);
						}
						break;

					case TimerTask.eTask.FreeVend:
						// The first tick presses the selection of the entry and shows please-wait
						// with 30.
						if ((timerTask.getCounter()) == 1)
						{
							getVMCStatus().setSelectionPressed(myProgEl[GetIndexSelected()].SelNum);
							showPleaseWait(30);
						}
						int testResult = fms.test_update(labelParamDesc);
						if (testResult != 0)
						{
							hidePleaseWaitNow();
							// A result of 1 on a Varigrind reference selection also shows the last
							// measured flow.
							if (testResult == 1)
							{
								if (getVMCStatus().getSelectionPressed() == getVMCDataFile().VMCAdv.Varigrind_SelReference_Grinder_A ||
									getVMCStatus().getSelectionPressed() == getVMCDataFile().VMCAdv.Varigrind_SelReference_Grinder_B)
								{
									labelParamDesc.Text += " - Last flow = " + getVMCStatus().Varigrind_Flow_LastSel + " [CC*100/sec]";
								}
							}
							// The selection is ended as a free vend whatever the result, and the
							// key and operation state are cleared.
							getVMCStatus().SelectionType = eSelectionType.FREEVEND_COIN;
							getVMCStatus().EndSelection(true);
							FreeVend_AccLess_End();
							getVMCStatus().LastSelectionKeyPressed = (int)KP.B0_NO_VALUE;
							OperationActive = false;
							timerTask.setWhat(TimerTask.eTask.None);
						}
						break;

					case TimerTask.eTask.DeviceTest:
						if ((timerTask.getCounter() == 1))
						{
							showPleaseWait(30);
							string s = "";
							// Finds the name of the device under test; the name stays empty if no
							// device matches myDeviceID.
							for (int j = getVMCDataFile().getNumDevices(), i = 0; i < j; i++)
								if (getVMCDataFile().getDeviceIDByIndex(i) == myDeviceID)
								{
									s = getVMCDataFile().getDeviceStringByIndex(i);
									break;
								}

							fms.begin(0);
							fms.test_start(20, true, labelParamDesc,
									 TRANSLATE(eMsgProg.DeviceTestInitializing),
									 TRANSLATE(eMsgProg.DeviceTestInProgress),
									 TRANSLATE(eMsgProg.DeviceTestFinished), s);
						}
						// The test button is re-enabled only when the test reports its end.
						if (fms.test_update(labelParamDesc) != 0)
						{
							OperationActive = false;
							paramButton.Enabled = true;
							timerTask.setWhat(TimerTask.eTask.None);
							hidePleaseWaitNow();
						}
						break;

					case TimerTask.eTask.Washing:
						// From 1.5 s on, washing is running while the machine prepares a drink;
						// any other state ends the wash.
						if ((timerTask.getCounter() * myTimer.Interval) >= 1500)
						{
							if (getVMCStatus().VMCstate == eVMCState.PreparazioneBevanda)
							{
								labelParamDescSet(TRANSLATE(eMsgProg.WashingInProgress), false);
							}
							else
							{
								labelParamDescSet(TRANSLATE(eMsgProg.WashingFinished), false);
								getVMCStatus().EndSelection(false);
								OperationActive = false;
								timerTask.setWhat(TimerTask.eTask.None);
							}
						}
						break;
					case TimerTask.eTask.GrinderCalibration:
						// The result is read after 12 s, 48 ticks, and only once the machine has
						// left drink preparation.
						if ((timerTask.getCounter() * myTimer.Interval) >= 12000)
						{
							if (getVMCStatus().VMCstate == eVMCState.PreparazioneBevanda)
							{
								labelParamDesc.Text = TRANSLATE(eMsgProg.DeviceTestInProgress);
							}
							else
							{
								if (myProgEl[GetIndexSelected()].ParamKey == "GrinderCalibration")
								{
									// Factor is last pastille height * 1000 / SelParam1. For
									// example, height 45 and SelParam1 90 give 45 * 1000 / 90 =
									// 500. With a SelParam1 of zero no factor is computed or stored.
									int grinderCalibrationFactor = 0;
									if (getVMCStatus().SelParam1 != 0)
									{
										grinderCalibrationFactor = getVMCStatus().Variflex_PastilleHeightLastSel * 1000 / getVMCStatus().SelParam1;
										// Device 21 stores into factor 1; any other device stores
										// into factor 2.
										if (getVMCStatus().DeviceID == 21)
										{
											getVMCDataFile().VMCxxx.GrinderCalibrationFactor_1 = grinderCalibrationFactor;
										}
										else
										{
											getVMCDataFile().VMCxxx.GrinderCalibrationFactor_2 = grinderCalibrationFactor;
										}
									}
									labelParamDesc.Text = string.Format(TRANSLATE(eMsgProg.GrinderCalibrationResult), getVMCStatus().Variflex_PastilleHeightLastSel, grinderCalibrationFactor);
								}
								else
									if (myProgEl[GetIndexSelected()].ParamKey == "VMCGen_ConvFactor_Prod")
									{
										int arrayIndex = myProgEl[GetIndexSelected()].ArrayIndex;
										// Devices 21 and 22 get a fixed description; other devices
										// show the computed factor for the entry's array index.
										if (getVMCStatus().DeviceID == 21 ||
											getVMCStatus().DeviceID == 22)
										{
											labelParamDesc.Text = string.Format(TRANSLATE(eMsgProg.ConvFactor_Prod_Desc_2));
										}
										else
										{
											labelParamDesc.Text = priv_getDescrizioneFattoreCalibrazioneP(arrayIndex);
										}
									}
									else
									{
										getVMCStatus().EndSelection(false);
										labelParamDesc.Text += " - OK";
									}
								OperationActive = false;
								hidePleaseWaitNow();
								timerTask.setWhat(TimerTask.eTask.None);
							}
						}
						break;

					case TimerTask.eTask.GrinderCalibrationIntegrated:
						// After 12 s the integrated calibration is in progress while preparing,
						// done on available, and failed on start-up or error; any other state
						// keeps polling.
						if ((timerTask.getCounter() * myTimer.Interval) >= 12000)
						{
							if (getVMCStatus().VMCstate == eVMCState.PreparazioneBevanda)
							{
								integratedCalibrationInProgress = true;
							}
							else
								if (getVMCStatus().VMCstate == eVMCState.Disponibile)
								{
									integratedCalibrationInProgress = false;
									timerTask.setWhat(TimerTask.eTask.None);
								}
								else
									if (getVMCStatus().VMCstate == eVMCState.StartUp ||
										getVMCStatus().VMCstate == eVMCState.Errore)
									{
										integratedCalibrationKO = true;
										integratedCalibrationInProgress = false;
										timerTask.setWhat(TimerTask.eTask.None);
									}
						}
						break;

					case TimerTask.eTask.Varigrind_SetRotation:
						bool fRotationSet = false;
						string s2 = "current rotation: ";
						// controlla
						if (myProgEl[GetIndexSelected()].ArrayIndex == 0/*GRINDER_A*/)
						{
							s2 += getVMCStatus().Varigrind_RotationFromCPU_Grinder_A;
							if (getVMCStatus().Varigrind_RotationFromCPU_Grinder_A == getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_A)
							{
								fRotationSet = true;
							}
						}
						else
						{
							s2 += getVMCStatus().Varigrind_RotationFromCPU_Grinder_B;
							if (getVMCStatus().Varigrind_RotationFromCPU_Grinder_B == getVMCDataFile().VMCxxx.Varigrind_Rotation_Grinder_B)
							{
								fRotationSet = true;
							}
						}

						// and terminate when rotation is set or timeout
						if (fRotationSet || (timerTask.getCounter() * myTimer.Interval) >= 30000)
						{
							OperationActive = false;
							timerTask.setWhat(TimerTask.eTask.None);
							hidePleaseWaitNow();
						}
						break;

					case TimerTask.eTask.ModemTest:
						// Any payment-system message ends the modem test and is shown once, then
						// cleared; with no message the test ends after 5 s.
						if (getVMCStatus().PaymentSystemMsg != "")
						{
							labelParamDescSet(getVMCStatus().PaymentSystemMsg, false);
							getVMCStatus().PaymentSystemMsg = "";
							OperationActive = false;
							timerTask.setWhat(TimerTask.eTask.None);
						}
						else
						{
							// timeout
							if ((timerTask.getCounter() * myTimer.Interval) >= 5000)
							{
								OperationActive = false;
								timerTask.setWhat(TimerTask.eTask.None);
							}
						}
						break;

					case TimerTask.eTask.XtraMenuProgramming:
						{
							string s;
							// A 32-character message is shown as two 16-character lines split at
							// the midpoint.
							if (getVMCStatus().PaymentSystemMsg.Length != 32)
							{
								s = getVMCStatus().PaymentSystemMsg;
							}
							else
							{
								s = getVMCStatus().PaymentSystemMsg.Substring(0, 16) + "\r" + getVMCStatus().PaymentSystemMsg.Substring(16, 16);
							}

							// The counter is zeroed whenever the shown text changes, so the 2.5 s
							// measures time since the last change.
							if (labelParamDesc.Text != s)
							{
								timerTask.zeroCounter();
								labelParamDescSet(s, false);
							}

							// The menu ends only when, in addition, the extra status is not 5.
							if ((timerTask.getCounter() * myTimer.Interval) >= 2500 && getVMCStatus().XtraStatus != 5)
							{
								labelParamDescSet("End programming menu", false);
								OperationActive = false;
								timerTask.setWhat(TimerTask.eTask.None);
							}
						}
						break;

					case TimerTask.eTask.debugMessage:
						// Shows the queued message in the title once and returns to idle.
						labelProgTree.Text = debugMessage;
						timerTask.setWhat(TimerTask.eTask.None);
						break;

					case TimerTask.eTask.DescalingActivation:
						// The timer is stopped before closing so no further tick runs during the
						// hand-over to descaling.
						myTimer.Enabled = false;
						closeWithRetCode(eFormRetCode.FORCE_SHOW_DESCALING_FROM_PROG);
						break;

					case TimerTask.eTask.SelectioWarmupActivation:
						// 05/11/2012
						if ((int)eSelectionWarmupState.ON == getVMCDataFile().SelectionWarmupState && eVMCState.SelWarmupInProgress != getVMCStatus().VMCstate)
						{
							if (getVMCDataFile().SelectionWarmupCommandTimeoutIsExpired())
							{
								Globals.DEBUGMSG("Test selection warmup timeout expired");
								getVMCDataFile().SelectionWarmupReset();
							}
						}
						// The task ends when the warmup state reads off.
						if (getVMCDataFile().SelectionWarmupState == (int)eSelectionWarmupState.OFF)
						{
							OperationActive = false;
							timerTask.setWhat(TimerTask.eTask.None);
							hidePleaseWaitNow();
						}
						break;

					// These tasks do nothing on a tick, so while one of them is set the idle key
					// handling and audit polling do not run.
					case TimerTask.eTask.VMCTouch_Calib:
						break;

					case TimerTask.eTask.Printer_Test:
						break;

					case TimerTask.eTask.Printer_DataAudit:
						break;

					case TimerTask.eTask.Printer_ErrorLog:
						break;

					case TimerTask.eTask.Printer_Barcode:
						break;

					case TimerTask.eTask.FullMachineTest:
						break;

					case TimerTask.eTask.LavaggioSanitario:
						break;

					default:
						break;
				}

			}
			return;
		}

	}
}
