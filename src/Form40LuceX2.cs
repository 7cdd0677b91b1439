using System;
using System.Drawing;
using System.Windows.Forms;

namespace galneTra
{
	/// <summary>
	/// The user screen (eFormID.user): state, credit, price, sugar and the selection in progress.
	/// It has no timer of its own: VMCcom counts TimerForm every 100 ms and calls myTimerTick while
	/// the board line is free, and that tick drives everything here, the vend included.
	/// </summary>
	public class Form40LuceX2 : FormWithReturnCode
	{
		#region members used by VMCcom, VMCstatus and FormProg01
		/// <summary>
		/// VMCcom counts TimerForm and calls myTimerTick only while this is true. It goes false
		/// before the screen closes.
		/// </summary>
		public bool myTimerEnabled = true;
		/// <summary>
		/// Counted by VMCcom every 100 ms; the screen's holds and timeouts are measured on it.
		/// </summary>
		public int TimerForm = 0;
		/// <summary>
		/// 0: off. DOOR_STATUS_CODE: the door code is being typed, and VMCcom sends the keys to
		/// DoorOpenMagnet_keyhandler instead of starting selections.
		/// </summary>
		public int DoorOpenMagnet_Status = DOOR_STATUS_OFF;
		/// <summary>
		/// The audit-read state of the programming form (FormProg01.ConstructorAndTimer.cs), kept here.
		/// </summary>
		public int havetoreadDataAudit = 0;
		/// <summary>
		/// Set with sugarChangedCounter = 0 whenever the sugar level changes. The counter counts
		/// ticks since then; the level goes back to the default after SUGAR_RESET_TICKS.
		/// </summary>
		public bool sugarChangedFlag = false;
		public int sugarChangedCounter = 0;
		/// <summary>
		/// Sugar level 0..6; VMCstatus.DeltaSug = Value - 3.
		/// </summary>
		public System.Windows.Forms.TrackBar SugarBar;
		#endregion

		public const int DOOR_STATUS_OFF = 0;
		public const int DOOR_STATUS_CODE = 1;

		// Holds and timeouts in TimerForm counts (100 ms each).
		private const int MESSAGE_HOLD_COUNTS = 40;
		private const int FINAL_PAGE_HOLD_COUNTS = 30;
		private const int REQUEST_TIMEOUT_COUNTS = 300;
		private const int START_TIMEOUT_COUNTS = 150;
		private const int VEND_EXTRA_COUNTS = 600;
		private const int DOOR_TIMEOUT_COUNTS = 300;
		private const int DOOR_MAX_ATTEMPTS = 3;
		private const int SUGAR_RESET_TICKS = 300;
		private const int KEY_REPEAT_MSEC = 400;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.WebBrowser webBrowserPage;
		private System.Windows.Forms.Label labelState;
		private System.Windows.Forms.Label labelMessage;
		private System.Windows.Forms.Label labelPresel;
		private System.Windows.Forms.Label labelPrice;
		private System.Windows.Forms.Label labelCredit;
		private System.Windows.Forms.ProgressBar progressBarSelection;

		private bool closing = false;
		private string currentPage = null;

		// The selection this screen is looking after (1-based, 0 none), kept on screen after
		// VMCstatus has ended it while a message or the final page is held.
		private byte shownSel = 0;
		private byte lastSelectionStatus = VMCstatus.SelectionStatusNoSel;
		private int stepStartCount = 0;
		private bool preparationSeen = false;
		private DateTime preparationStart;
		private int totalTimeMSec = 0;

		private string message = "";
		private int messageUntilCount = 0;
		private string messagePage = "";
		private int finalPageUntilCount = 0;

		private string doorCode = "";
		private int doorAttempts = 0;
		private int doorLastActivityCount = 0;
		private byte doorLastKey = 0;
		private DateTime doorLastKeyTime;

		private int sugarLastStep = 0;
		private DateTime sugarLastStepTime;

		public Form40LuceX2()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The designer size is overridden by the configured screen size.
			this.ClientSize = new System.Drawing.Size(VMCConfig.getScreenW(), VMCConfig.getScreenH());

			Globals.form40LuceX2 = this;

			priv_placeControls();

			this.SugarBar.Value = priv_clampSugar(getVMCStatus().DeltaSug - VMCstatus.MinValDelta);
			this.SugarBar.ValueChanged += new System.EventHandler(this.SugarBar_ValueChanged);
			this.SugarBar.Scroll += new System.EventHandler(this.SugarBar_Scroll);
		}

		/// <summary>
		/// The screen's clock. Each call: error log and Xtra bookkeeping, exits (descaling, Prog
		/// key), door code, sugar, the vend state machine, then the display.
		/// </summary>
		public void myTimerTick(object sender, EventArgs e)
		{
			if (closing || IsDisposed)
			{
				return;
			}

			VMCstatus st = getVMCStatus();

			st.GestioneErrorLog();
			st.SaveCurrentStateForErrorLog();
			st.Xtra_Handler(this);

			if (st.IsVMCInDescaling())
			{
				DescalingStartDialog();
				return;
			}

			if (st.SelectionStatus == VMCstatus.SelectionStatusNoSel && st.Kpressed == VMCstatus.KpressedValProg)
			{
				// Consumed, so that the next user screen does not see the same press again.
				st.Kpressed = 0;
				priv_close(getVMCDataFile().VMCAdv.PinCode != 0 ? eFormRetCode.FORCE_SHOW_PIN : eFormRetCode.FORCE_SHOW_FORM_PROG);
				return;
			}

			priv_handleDoor(st);
			priv_handleSugar(st);
			priv_handleSelection(st);
			priv_updateScreen(st);
		}

		/// <summary>
		/// The board reports descaling (state 21): the descaling form takes over.
		/// </summary>
		public void DescalingStartDialog()
		{
			priv_close(eFormRetCode.FORCE_SHOW_DESCALING);
		}

		/// <summary>
		/// A preselection key was added to VMCstatus.currentActivePreselection.
		/// </summary>
		public void EnablePresel(byte selNum)
		{
			if (IsDisposed)
			{
				return;
			}
			VMCstatus.CurrentActivePreselection presel = getVMCStatus().currentActivePreselection;
			string text = "";
			for (byte i = 0; i < presel.getNumActivePresel(); i++)
			{
				if (text.Length > 0)
				{
					text += ", ";
				}
				text += getVMCDataFile().GetSelectionDisplayName(presel.getPreselNumByIndex(i));
			}
			priv_setText(labelPresel, text);
		}

		/// <summary>
		/// The preselections were dropped. VMCstatus calls this often, also when nothing is shown.
		/// </summary>
		public void DisablePresel()
		{
			if (IsDisposed || labelPresel.Text.Length == 0)
			{
				return;
			}
			labelPresel.Text = "";
		}

		/// <summary>
		/// Keys from the keyboard board while the door code is being typed. Key k is digit k % 10
		/// (key 10 is 0). The code is complete with as many digits as VMCstatus.RFID_codeB has.
		/// </summary>
		public void DoorOpenMagnet_keyhandler(byte key)
		{
			if (DoorOpenMagnet_Status == DOOR_STATUS_OFF || key == 0 || IsDisposed)
			{
				return;
			}

			// The keyboard repeats its frame while a key is held: the same key again within
			// KEY_REPEAT_MSEC is the same press.
			DateTime now = DateTime.Now;
			if (key == doorLastKey && (now - doorLastKeyTime).TotalMilliseconds < KEY_REPEAT_MSEC)
			{
				return;
			}
			doorLastKey = key;
			doorLastKeyTime = now;
			doorLastActivityCount = TimerForm;

			doorCode += (char)('0' + (key % 10));
			string expected = getVMCStatus().RFID_codeB.ToString();
			if (doorCode.Length < expected.Length)
			{
				return;
			}

			if (doorCode == expected)
			{
				getVMCStatus().UnlockDoor();
				priv_doorEnd();
				priv_showMessage("Door unlocked", "");
			}
			else
			{
				doorAttempts++;
				doorCode = "";
				if (doorAttempts >= DOOR_MAX_ATTEMPTS)
				{
					priv_doorEnd();
				}
				priv_showMessage("Wrong code " + doorAttempts, "");
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// VMCcom may close this screen itself (price recovery): stop the ticks here too.
			myTimerEnabled = false;
			closing = true;
			base.OnFormClosing(e);
		}

		#region door
		private void priv_handleDoor(VMCstatus st)
		{
			if (DoorOpenMagnet_Status == DOOR_STATUS_OFF)
			{
				// The board's 'E' message: an RFID card asks to open the door.
				if (st.RFID_unlockDoor_present && st.SelectionStatus == VMCstatus.SelectionStatusNoSel)
				{
					st.RFID_unlockDoor_present = false;
					doorCode = "";
					doorAttempts = 0;
					doorLastKey = 0;
					doorLastActivityCount = TimerForm;
					DoorOpenMagnet_Status = DOOR_STATUS_CODE;
				}
			}
			else if (TimerForm - doorLastActivityCount > DOOR_TIMEOUT_COUNTS)
			{
				priv_doorEnd();
			}
		}

		private void priv_doorEnd()
		{
			DoorOpenMagnet_Status = DOOR_STATUS_OFF;
			doorCode = "";
			doorAttempts = 0;
		}
		#endregion

		#region sugar
		private void priv_handleSugar(VMCstatus st)
		{
			if (st.SugarIncrementRequest != 0)
			{
				st.SugarIncrementRequest = 0;

				int step;
				if (st.SugarKeyPlus_MechPressed != 0)
				{
					step = 1;
				}
				else if (st.SugarKeyMinus_MechPressed != 0)
				{
					step = -1;
				}
				else
				{
					// A single sugar button (INC_SUGAR_BUTTON preselection) steps up and round.
					step = (SugarBar.Value >= SugarBar.Maximum) ? -SugarBar.Maximum : 1;
				}

				// The keyboard repeats its frame while a key is held: a step in the same direction
				// within KEY_REPEAT_MSEC is the same press.
				DateTime now = DateTime.Now;
				if (step != sugarLastStep || (now - sugarLastStepTime).TotalMilliseconds >= KEY_REPEAT_MSEC)
				{
					sugarLastStep = step;
					sugarLastStepTime = now;
					SugarBar.Value = priv_clampSugar(SugarBar.Value + step);
					st.DeltaSug = SugarBar.Value + VMCstatus.MinValDelta;
					sugarChangedFlag = true;
					sugarChangedCounter = 0;
				}
			}

			if (sugarChangedFlag)
			{
				sugarChangedCounter++;
				if (sugarChangedCounter > SUGAR_RESET_TICKS && st.SelectionStatus == VMCstatus.SelectionStatusNoSel)
				{
					priv_resetSugar();
				}
			}
		}

		private void priv_resetSugar()
		{
			VMCstatus st = getVMCStatus();
			st.DeltaSug = st.DeltaSugDefault;
			SugarBar.Value = priv_clampSugar(st.DeltaSugDefault - VMCstatus.MinValDelta);
			sugarChangedFlag = false;
			sugarChangedCounter = 0;
		}

		private int priv_clampSugar(int value)
		{
			return Math.Max(SugarBar.Minimum, Math.Min(SugarBar.Maximum, value));
		}

		private void SugarBar_ValueChanged(object sender, EventArgs e)
		{
			getVMCStatus().DeltaSug = SugarBar.Value + VMCstatus.MinValDelta;
		}

		private void SugarBar_Scroll(object sender, EventArgs e)
		{
			sugarChangedFlag = true;
			sugarChangedCounter = 0;
		}
		#endregion

		#region vend
		/// <summary>
		/// SelectionStatus 1 (InitializeSel): the checks here, then 2. At 2 VMCcom sends V (v
		/// while the board answers 'W', then S once it answers 'Y'); the S reply makes it 3. At 3
		/// the board prepares the drink; when PreparazioneBevanda ends the sale is recorded.
		/// </summary>
		private void priv_handleSelection(VMCstatus st)
		{
			byte status = st.SelectionStatus;
			if (status != lastSelectionStatus)
			{
				stepStartCount = TimerForm;
				if (status == VMCstatus.SelectionStatusActive)
				{
					priv_startActive(st);
				}
				lastSelectionStatus = status;
			}

			switch (status)
			{
				case VMCstatus.SelectionStatusRequestFromUser:
					priv_checkRequestFromUser(st);
					break;

				case VMCstatus.SelectionStatusRequestToCPU:
					priv_followRequestToCPU(st);
					break;

				case VMCstatus.SelectionStatusActive:
					priv_followActive(st);
					break;
			}
		}

		private void priv_checkRequestFromUser(VMCstatus st)
		{
			byte sel = st.getSelectionPressed();
			shownSel = sel;
			finalPageUntilCount = 0;

			eVMCSelectionAvailError err = st.isSelectionAvailable(sel, true, false);
			if (err != eVMCSelectionAvailError.None)
			{
				priv_refuse(priv_availErrorText(sel, err), getDirectories().Web21SelNotAvailable);
				return;
			}

			if (!st.isFreeVend_Active && !st.isCreditEnough())
			{
				priv_refuse(priv_creditText(sel, priv_getPrice(sel)), getDirectories().Web02InsertCoin);
				return;
			}

			getVMCCom().ComStatus = VMCcom.ComStatusInit;
			getVMCCom().NumCheckRequest = 0;
			st.SetSelectionRequestToCPU();
			lastSelectionStatus = st.SelectionStatus;
			stepStartCount = TimerForm;
		}

		private void priv_followRequestToCPU(VMCstatus st)
		{
			VMCcom com = getVMCCom();
			byte sel = st.getSelectionPressed();

			switch (com.ComStatus)
			{
				case VMCcom.ComStatusSelRequestCheckKO:
					com.ComStatus = VMCcom.ComStatusInit;
					priv_refuse(priv_boardRefusalText(st, sel), getDirectories().Web21SelNotAvailable);
					break;

				case VMCcom.ComStatusError:
					com.ComStatus = VMCcom.ComStatusInit;
					priv_refuse(priv_availErrorText(sel, eVMCSelectionAvailError.VMCNotReady), getDirectories().Web20OutOfOrder);
					break;

				case VMCcom.ComStatusSelRequestCheckWait:
					// One v exchange per call: the line is free only between them.
					com.NumCheckRequest++;
					if (com.NumCheckRequest > VMCcom.NumCheckRequest_max)
					{
						com.ComStatus = VMCcom.ComStatusSelRequestCheckDeny;
						if (com.IsCommunicationIdle())
						{
							com.PrepareCommandSellRequestDeny(VMCcom.SRQDenyDABusy);
						}
						priv_refuse(priv_availErrorText(sel, eVMCSelectionAvailError.SelectionNotAvailable), getDirectories().Web21SelNotAvailable);
					}
					break;

				case VMCcom.ComStatusInit:
				case VMCcom.ComStatusSelRequestCheckOK:
					// V (or S) unanswered for too long: the board is not there.
					if (TimerForm - stepStartCount > REQUEST_TIMEOUT_COUNTS)
					{
						priv_refuse(priv_availErrorText(sel, eVMCSelectionAvailError.VMCNotReady), getDirectories().Web20OutOfOrder);
					}
					break;

				// ComStatusSelRequestWarmup: the board warms up and VMCstatus resumes the request.
			}
		}

		private void priv_startActive(VMCstatus st)
		{
			byte sel = priv_selToIgnite(st);
			preparationSeen = false;
			totalTimeMSec = (sel != 0) ? getVMCDataFile().GetTotalTimeSelection(sel) : 0;

			Rectangle bounds = new Rectangle(20, 230, 200, 20);
			Directories dirs = getDirectories();
			if (sel != 0 && dirs.GetProgressBarInfo(sel) && dirs.PB_dimX > 0 && dirs.PB_dimY > 0)
			{
				bounds = new Rectangle(dirs.PB_posX, dirs.PB_posY, dirs.PB_dimX, dirs.PB_dimY);
			}
			progressBarSelection.Bounds = priv_keepOnScreen(bounds);
			progressBarSelection.Value = 0;
			progressBarSelection.Maximum = Math.Max(1, totalTimeMSec);
		}

		private void priv_followActive(VMCstatus st)
		{
			eVMCState state = st.VMCstate;
			bool inPreparation = (state == eVMCState.PreparazioneBevanda || state == eVMCState.SelectionAlmostFinished);
			int elapsed = TimerForm - stepStartCount;

			if (inPreparation)
			{
				if (!preparationSeen)
				{
					preparationSeen = true;
					preparationStart = DateTime.Now;
				}
				int msec = (int)(DateTime.Now - preparationStart).TotalMilliseconds;
				progressBarSelection.Value = Math.Min(progressBarSelection.Maximum, Math.Max(0, msec));
				if (elapsed <= totalTimeMSec / 100 + VEND_EXTRA_COUNTS)
				{
					return;
				}
				// The board stays in preparation far longer than the selection lasts.
			}
			else if (preparationSeen)
			{
				// A lost status reply (ComError) does not end the drink.
				if (state == eVMCState.ComError && elapsed <= totalTimeMSec / 100 + VEND_EXTRA_COUNTS)
				{
					return;
				}
			}
			else
			{
				// The board has not started yet.
				if (state != eVMCState.Errore && elapsed <= START_TIMEOUT_COUNTS)
				{
					return;
				}
				priv_refuse(priv_availErrorText(st.getSelectionPressed(), eVMCSelectionAvailError.VMCNotReady), getDirectories().Web20OutOfOrder);
				return;
			}

			// PreparazioneBevanda has ended: the sale goes into the audit files.
			progressBarSelection.Value = progressBarSelection.Maximum;
			shownSel = st.getSelectionPressed();
			st.EndSelection(true);
			lastSelectionStatus = st.SelectionStatus;
			finalPageUntilCount = TimerForm + FINAL_PAGE_HOLD_COUNTS;
			priv_resetSugar();
		}

		/// <summary>
		/// The selection is not served: its reason is shown and VMCstatus ends it without a sale.
		/// </summary>
		private void priv_refuse(string reason, string page)
		{
			priv_showMessage(reason, page);
			getVMCStatus().EndSelection(false);
			lastSelectionStatus = getVMCStatus().SelectionStatus;
		}

		private string priv_boardRefusalText(VMCstatus st, byte sel)
		{
			// The reply has updated the state (and the v reply the credit): the screen's own
			// checks say why, if they can; else the board's price, else plain refusal.
			eVMCSelectionAvailError err = st.isSelectionAvailable(sel, false, false);
			if (err != eVMCSelectionAvailError.None)
			{
				return priv_availErrorText(sel, err);
			}
			if (st.SelPriceCPU != 0 && st.VMCcredit != st.VMCundefinedCredit && st.VMCcredit < st.SelPriceCPU)
			{
				return priv_creditText(sel, st.SelPriceCPU);
			}
			return priv_availErrorText(sel, eVMCSelectionAvailError.SelectionNotAvailable);
		}

		private string priv_availErrorText(byte sel, eVMCSelectionAvailError err)
		{
			string text = getVMCStatus().translateSelectionAvailError(err);
			if (text.Length == 0)
			{
				text = "Selection not available";
			}
			return priv_selName(sel) + text;
		}

		private string priv_creditText(byte sel, uint price)
		{
			return priv_selName(sel) + "Insufficient credit, price " + priv_money(price);
		}

		private string priv_selName(byte sel)
		{
			if (sel == 0 || sel > getVMCDataFile().VMCGen.NumSelections)
			{
				return "";
			}
			return getVMCDataFile().GetSelectionDisplayName(sel) + ": ";
		}

		private byte priv_selToIgnite(VMCstatus st)
		{
			return (st.selectionToBeIgnited != 0) ? st.selectionToBeIgnited : st.getSelectionPressed();
		}

		private uint priv_getPrice(byte sel)
		{
			return getVMCDataFile().GetSelectionPrice(sel, getVMCDataFile().GetPriceListInUse());
		}

		private string priv_money(uint value)
		{
			return getVMCDataFile().GetMoneyWithDecimalString(value);
		}
		#endregion

		#region display
		private void priv_showMessage(string text, string page)
		{
			message = text;
			messagePage = page;
			messageUntilCount = TimerForm + MESSAGE_HOLD_COUNTS;
		}

		private void priv_updateScreen(VMCstatus st)
		{
			byte status = st.SelectionStatus;
			bool messageHeld = (message.Length > 0 && TimerForm < messageUntilCount);
			bool finalHeld = (finalPageUntilCount != 0 && TimerForm < finalPageUntilCount);
			if (!messageHeld)
			{
				message = "";
			}
			if (!finalHeld)
			{
				finalPageUntilCount = 0;
			}
			if (status == VMCstatus.SelectionStatusNoSel && !messageHeld && !finalHeld)
			{
				shownSel = 0;
			}
			else if (status != VMCstatus.SelectionStatusNoSel)
			{
				shownSel = st.getSelectionPressed();
			}

			string stateText = TRANSLATE(st.GetVMCStatusMessage());
			if (st.VMCstate == eVMCState.Errore)
			{
				stateText += " " + st.VMCerrorCodeString;
			}
			priv_setText(labelState, stateText);

			priv_setText(labelCredit, (st.VMCcredit == st.VMCundefinedCredit) ? "" : priv_money(st.VMCcredit));
			priv_setText(labelPrice, (shownSel != 0) ? priv_money(priv_getPrice(shownSel)) : "");

			string text;
			if (DoorOpenMagnet_Status != DOOR_STATUS_OFF)
			{
				text = "Door code: " + new string('*', doorCode.Length);
			}
			else if (messageHeld)
			{
				text = message;
			}
			else if (shownSel != 0)
			{
				text = getVMCDataFile().GetSelectionDisplayName(shownSel);
			}
			else
			{
				text = "";
			}
			priv_setText(labelMessage, text);

			bool showProgress = (status == VMCstatus.SelectionStatusActive) || finalHeld;
			if (progressBarSelection.Visible != showProgress)
			{
				progressBarSelection.Visible = showProgress;
			}

			priv_showPage(priv_choosePage(st, messageHeld, finalHeld));
		}

		private string priv_choosePage(VMCstatus st, bool messageHeld, bool finalHeld)
		{
			Directories dirs = getDirectories();
			byte sel = shownSel;

			if (st.SelectionStatus == VMCstatus.SelectionStatusActive && sel != 0)
			{
				if (st.VMCstate == eVMCState.SelectionAlmostFinished)
				{
					return dirs.GetSelEndWebPage(sel);
				}
				return dirs.GetSelWebPage(sel);
			}
			if (finalHeld && sel != 0)
			{
				return dirs.GetSelFinalWebPage(sel);
			}
			if (messageHeld && messagePage.Length > 0)
			{
				return messagePage;
			}
			if (st.VMCstate == eVMCState.Errore || st.VMCstate == eVMCState.ComError)
			{
				return dirs.Web20OutOfOrder;
			}
			if (st.VMCcredit != 0 && st.VMCcredit != st.VMCundefinedCredit)
			{
				return (dirs.Web03Credit.Length > 0) ? dirs.Web03Credit : dirs.Web02InsertCoin;
			}
			return dirs.Web01Standby;
		}

		private void priv_showPage(string page)
		{
			if (page == currentPage)
			{
				return;
			}
			currentPage = page;
			Utils.mySetWebBrowser(webBrowserPage, page, "");
		}

		private static void priv_setText(Label label, string text)
		{
			if (label.Text != text)
			{
				label.Text = text;
			}
		}

		/// <summary>
		/// Credit and price labels, and the sugar bar, where the standby page puts them; the
		/// Directories defaults where it says nothing.
		/// </summary>
		private void priv_placeControls()
		{
			Directories dirs = getDirectories();

			dirs.GetCreditLabelPriceLabelInfo();
			priv_placeLabel(labelCredit, dirs.CL_posX, dirs.CL_posY, dirs.CL_dimX, dirs.CL_dimY, dirs.CL_fontDim, dirs.CL_CB, dirs.CL_CF);
			priv_placeLabel(labelPrice, dirs.PL_posX, dirs.PL_posY, dirs.PL_dimX, dirs.PL_dimY, dirs.PL_fontDim, dirs.PL_CB, dirs.PL_CF);

			dirs.GetSugarBarInfo();
			if (dirs.SB_dimX > 0 && dirs.SB_dimY > 0)
			{
				SugarBar.Bounds = priv_keepOnScreen(new Rectangle(dirs.SB_posX, dirs.SB_posY, dirs.SB_dimX, dirs.SB_dimY));
			}
		}

		/// <summary>
		/// The defaults were drawn for 240x320: on a lower screen a control is moved up into it.
		/// </summary>
		private Rectangle priv_keepOnScreen(Rectangle r)
		{
			r.Y = Math.Max(0, Math.Min(r.Y, ClientSize.Height - r.Height));
			r.X = Math.Max(0, Math.Min(r.X, ClientSize.Width - r.Width));
			return r;
		}

		private static void priv_placeLabel(Label label, int x, int y, int w, int h, int fontDim, Color back, Color fore)
		{
			label.Bounds = new Rectangle(x, y, w, h);
			label.Font = new System.Drawing.Font("Tahoma", (fontDim > 0) ? fontDim : 18, System.Drawing.FontStyle.Bold);
			label.BackColor = back;
			label.ForeColor = fore;
		}
		#endregion

		private void priv_close(eFormRetCode retCode)
		{
			if (closing)
			{
				return;
			}
			myTimerEnabled = false;
			closing = true;
			closeWithRetCode(retCode);
		}

		private string TRANSLATE(eMsgSta i)
		{
			return Globals.getLocale().msg(i);
		}
		private VMCstatus getVMCStatus()
		{
			return Globals.getVMCStatus();
		}
		private VMCdataFile getVMCDataFile()
		{
			return Globals.getVMCDataFile();
		}
		private VMCcom getVMCCom()
		{
			return Globals.getVMCCom();
		}
		private Directories getDirectories()
		{
			return Globals.getDirectories();
		}

		/// Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		private void InitializeComponent()
		{
			this.webBrowserPage = new System.Windows.Forms.WebBrowser();
			this.labelState = new System.Windows.Forms.Label();
			this.labelMessage = new System.Windows.Forms.Label();
			this.labelPresel = new System.Windows.Forms.Label();
			this.labelPrice = new System.Windows.Forms.Label();
			this.labelCredit = new System.Windows.Forms.Label();
			this.progressBarSelection = new System.Windows.Forms.ProgressBar();
			this.SugarBar = new System.Windows.Forms.TrackBar();
			this.SuspendLayout();
			// 
			// webBrowserPage
			// 
			this.webBrowserPage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.webBrowserPage.Location = new System.Drawing.Point(0, 0);
			this.webBrowserPage.Name = "webBrowserPage";
			this.webBrowserPage.ScrollBarsEnabled = false;
			this.webBrowserPage.Size = new System.Drawing.Size(240, 320);
			this.webBrowserPage.TabIndex = 0;
			// 
			// labelState
			// 
			this.labelState.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.labelState.BackColor = System.Drawing.Color.White;
			this.labelState.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.labelState.Location = new System.Drawing.Point(0, 0);
			this.labelState.Name = "labelState";
			this.labelState.Size = new System.Drawing.Size(240, 30);
			this.labelState.Text = "";
			this.labelState.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// labelMessage
			// 
			this.labelMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.labelMessage.BackColor = System.Drawing.Color.White;
			this.labelMessage.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
			this.labelMessage.ForeColor = System.Drawing.Color.DarkRed;
			this.labelMessage.Location = new System.Drawing.Point(10, 40);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(220, 60);
			this.labelMessage.Text = "";
			this.labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// labelPresel
			// 
			this.labelPresel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.labelPresel.BackColor = System.Drawing.Color.White;
			this.labelPresel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.labelPresel.Location = new System.Drawing.Point(10, 105);
			this.labelPresel.Name = "labelPresel";
			this.labelPresel.Size = new System.Drawing.Size(220, 20);
			this.labelPresel.Text = "";
			this.labelPresel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// labelPrice
			// 
			this.labelPrice.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
			this.labelPrice.Location = new System.Drawing.Point(30, 160);
			this.labelPrice.Name = "labelPrice";
			this.labelPrice.Size = new System.Drawing.Size(80, 30);
			this.labelPrice.Text = "";
			this.labelPrice.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelCredit
			// 
			this.labelCredit.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
			this.labelCredit.Location = new System.Drawing.Point(30, 190);
			this.labelCredit.Name = "labelCredit";
			this.labelCredit.Size = new System.Drawing.Size(80, 30);
			this.labelCredit.Text = "";
			this.labelCredit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// progressBarSelection
			// 
			this.progressBarSelection.Location = new System.Drawing.Point(20, 230);
			this.progressBarSelection.Name = "progressBarSelection";
			this.progressBarSelection.Size = new System.Drawing.Size(200, 20);
			this.progressBarSelection.Visible = false;
			// 
			// SugarBar
			// 
			this.SugarBar.AutoSize = false;
			this.SugarBar.LargeChange = 1;
			this.SugarBar.Location = new System.Drawing.Point(20, 262);
			this.SugarBar.Maximum = 6;
			this.SugarBar.Minimum = 0;
			this.SugarBar.Name = "SugarBar";
			this.SugarBar.Size = new System.Drawing.Size(200, 20);
			this.SugarBar.TickStyle = System.Windows.Forms.TickStyle.None;
			this.SugarBar.Value = 3;
			// 
			// Form40LuceX2
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.ControlBox = false;
			this.Controls.Add(this.SugarBar);
			this.Controls.Add(this.progressBarSelection);
			this.Controls.Add(this.labelCredit);
			this.Controls.Add(this.labelPrice);
			this.Controls.Add(this.labelPresel);
			this.Controls.Add(this.labelMessage);
			this.Controls.Add(this.labelState);
			this.Controls.Add(this.webBrowserPage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form40LuceX2";
			this.Text = "Form40LuceX2";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
