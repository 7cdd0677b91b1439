/*
 * Root form that drives the device's whole screen sequence. Its constructor records where
 * translation, currency and message files live relative to the executable and arms a one-shot
 * timer. runOnce then loads translations and initialises Globals. It loops through PIN and boot
 * screens until the settings file loads, shows the start screen, and enters a loop in which each
 * modal form's return code chooses the next form. priv_doShowForm wraps each modal display,
 * registering the form with Globals while it is open, and a FORCE_RESTART result launches an
 * external process before the program exits.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace galneTra
{
	public class Form00Main : FormWithReturnCode
	{
        private const string TRANSLATIONS_FILE_NAME = @"Translations.json";
        private const string RESET_TRANSLATIONS_FILE_NAME = @"ResetTranslations.json";
        private const string CURRENCIES_FILE_NAME = @"Currencies.json";
        private const string MSG_DIR_NAME = @"calvivelMessages";

        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer timerRunOnce;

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
			this.SuspendLayout();
			// 
			// Form00Main
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.LimeGreen;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form00Main";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion

		public Form00Main()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Null background and paint arguments mean the form is only sized to the screen.
			Utils.InitScreen(this, null, null);

			Globals.pushForm(this, eFormID.main);
			Utils.showMouse(false);

            // Paths come from the first module's directory. With the executable in \A\B,
            // Translations.json resolves to \A\B\Translations.json and the message folder to
            // \A\calvivelMessages, one level up.
            System.Reflection.Module[] arrModules = Assembly.GetExecutingAssembly().GetModules();
            string applicationVMCDirectory = Path.GetDirectoryName(arrModules[0].FullyQualifiedName);
            Utils.TranslationsFileName = Path.Combine(applicationVMCDirectory, TRANSLATIONS_FILE_NAME);
            Utils.ResetTranslationsFileName = Path.Combine(applicationVMCDirectory, RESET_TRANSLATIONS_FILE_NAME);
            Utils.CurrenciesFileName = Path.Combine(applicationVMCDirectory, CURRENCIES_FILE_NAME);
            string applicationDir = Path.GetFullPath(Path.Combine(applicationVMCDirectory, @"..\"));
            Utils.LocalMsgFilePath = Path.Combine(applicationDir, MSG_DIR_NAME);
            // The startup work runs from a timer tick rather than from the constructor, so it
            // starts after the form's message loop is running.
            timerRunOnce = new System.Windows.Forms.Timer();
			this.timerRunOnce.Interval = 250;
			this.timerRunOnce.Tick += new System.EventHandler(this.runOnce);
			this.timerRunOnce.Enabled = true;
		}

		/// <summary>
		/// Each form shown through here is pushed onto Globals' form stack before display and
		/// popped after. An exception from the form becomes FORCE_RESTART, and bDisposeForm is
		/// false for a form that is reused.
		/// </summary>
		private eFormRetCode priv_doShowForm(FormWithReturnCode theForm, eFormID formID, bool bDisposeForm)
		{
			eFormRetCode retCode = eFormRetCode.NONE;

			Globals.pushForm(theForm, formID);

			try
			{
				theForm.ShowDialog();
				retCode = theForm.getRetCode();
			}
			catch (Exception)
			{
				retCode = eFormRetCode.FORCE_RESTART;
			}
			Globals.popCurrentFormID();

			if (bDisposeForm) { theForm.Dispose(); }

			return retCode;
		}

		private eFormRetCode showFormBoot()
		{
			getVMCCom().RequestInitialParameter = 1;

			Form00Boot form00Boot = new Form00Boot();
			Utils.showMouse(true);
			Utils.moveMouseOut();

			eFormRetCode dlgRetCode = priv_doShowForm(form00Boot, eFormID.boot, true);

			Utils.showMouse(false);
			return dlgRetCode;
		}

		private eFormRetCode showFormStart(int initErrorCode)
		{
			Form01Start form01Start = new Form01Start(initErrorCode);
			return priv_doShowForm(form01Start, eFormID.start, true);
		}

		private eFormRetCode showForm40LuceX2()
		{
			Form40LuceX2 form40 = new Form40LuceX2();
			return priv_doShowForm(form40, eFormID.user, true);
		}


		private eFormRetCode showPinForm()
		{
			if (getVMCDataFile().VMCAdv.PinCode != 0)
			{
				galneTra.Prog.FormProg00PinCode form00PinCode = new galneTra.Prog.FormProg00PinCode();
				return priv_doShowForm(form00PinCode, eFormID.pinCode, true);
			}

			return eFormRetCode.NONE;
		}

		/// <summary>
		/// With bFull false, a first FormProg01(1) is shown, and the full FormProg01(0) follows
		/// only when that one returns FORCE_SHOW_FORM_PROG. With bFull true, only the full form is
		/// shown.
		/// </summary>
		private eFormRetCode showFormProg(bool bFull)
		{
			eFormRetCode retCode;

			if (bFull == false)
			{
				galneTra.Prog.FormProg01 formProg01 = new galneTra.Prog.FormProg01(1);

				retCode = priv_doShowForm(formProg01, eFormID.prog, true);
				if (retCode != eFormRetCode.FORCE_SHOW_FORM_PROG)
				{
					return retCode;
				}
			}

			galneTra.Prog.FormProg01 formProg01Full = new galneTra.Prog.FormProg01(0);

			return priv_doShowForm(formProg01Full, eFormID.prog, true);
		}

		/// <summary>
		/// A single descaling form kept in Globals is reused and not disposed here. Its own return
		/// code is discarded and replaced by FORCE_SHOW_FORM_PROG or NONE, depending on the
		/// caller's flag.
		/// </summary>
		private eFormRetCode showFormDescaling(bool displayFormProg)
		{
			if (Globals.formDescaling == null)
			{
				Globals.formDescaling = new galneTra.Prog.FormProg03Descaling();
			}

			Globals.formDescaling.Enable();
			eFormRetCode retCode = priv_doShowForm(Globals.formDescaling, eFormID.descaling, false);
			Globals.formDescaling.Disable();


			if (displayFormProg)
			{
				retCode = eFormRetCode.FORCE_SHOW_FORM_PROG;
			}
			else
			{
				retCode = eFormRetCode.NONE;
			}
			return retCode;
		}

		/// <summary>
		/// Any dialog result other than OK becomes FORCE_QUIT, which makes runOnce close without
		/// continuing startup.
		/// </summary>
		private eFormRetCode showFormLoadTranslations()
		{
			eFormRetCode retCode = eFormRetCode.NONE;
			using (FormLoadTranslations frmLoadTranslations = new FormLoadTranslations())
            {
                DialogResult dlgRes = frmLoadTranslations.ShowDialog();
                if(dlgRes != DialogResult.OK)
                {
                    retCode = eFormRetCode.FORCE_QUIT;
                }
            }

			return retCode;
		}
		private void runOnce(object sender, EventArgs e)
		{
			// Disabled first because the modal dialogs below pump messages, and an enabled timer
			// would tick again and rerun startup.
			timerRunOnce.Enabled = false;

			DateChange.SetTimeZoneInfo(0);
			DateChange.ConfigureDST(0);
			DateTime date = new DateTime(2013, 1, 30, 09, 0, 00);
			DateChange.SetmyWinCeDate(date);

			Utils.SetSystemMemoryDivision(512);

            eFormRetCode retCode = showFormLoadTranslations();
			if (retCode == eFormRetCode.FORCE_QUIT)
			{
				closeWithRetCode(eFormRetCode.NONE);
				return;
			}

			// A non-zero init code sends each pass of the loop below through the PIN and boot
			// forms even when no USB update is pending.
			int initErrorCode = Globals.init();

			//Check if USB Key has updates. If so call FormBoot that will update the VMC and restart
			while (true)
			{
				// Repeats until the settings file reports no load error. Each pass with pending
				// updates or an init error first asks for the PIN, when one is set, and quits if
				// that form returns FORCE_QUIT; it then shows the boot form.
				if ((Form00Boot.CheckUSBForUpdates() != 0) ||
					(initErrorCode != 0))
				{
					if (eFormRetCode.FORCE_QUIT == showPinForm())
					{
						closeWithRetCode(eFormRetCode.NONE);
						return;
					}

					eFormRetCode retCode_1 = showFormBoot();
					switch (retCode_1)
					{
						case eFormRetCode.FORCE_QUIT:
						{
							closeWithRetCode(eFormRetCode.NONE);
							return;
						}

						case eFormRetCode.FORCE_RESTART:
						{
							RestartBoot();
							closeWithRetCode(eFormRetCode.NONE);
							Application.Exit();
							return;
						}
					}
				}

				//Last chance to check if VMC.DA2 is currently missing... 
				if (getVMCDataFile().getLastLoadErrorCode() == 0)
				{
					if (initErrorCode == 1) initErrorCode = 0;   // 1 means only the settings file failed, and it is now loaded
					break;
				}
				else
				{
					// The loop then retries, so startup stays here until a valid settings file is
					// found.
					MessageBox.Show("VMC settings file (.da2) is missing or corrupted. Please insert an USB with a proper VMC settings file. [" + 
                                    getVMCDataFile().getLastLoadErrorCode() + "]", "Critical Error");
				}

			} //while(true)

			Utils.InstallCustomFontsFromGUI(Globals.getDirectories().GUIdirPath + @"\web\Fonts");

			getVMCDataAudit().scanEventsForFreevendStart();

			// Files older than version 2 and machines of type Machine both get InstallationFlag
			// set to 1.
			if (getVMCDataFile().VMCGen.FileVersion < 2)
			{
				getVMCDataFile().VMCAdv.InstallationFlag = 1;
			}

			if (getVMCDataFile().VMCGen.getVMCType() == eVMCType.Machine)
			{
				getVMCDataFile().VMCAdv.InstallationFlag = 1;
			}

			Application.DoEvents();

			getVMCCom().PCAP_LedTurnAllLeds_OFF();
			getVMCCom().PCAP_Led_TX_output(true);

			// initErrorCode reaches the start form still non-zero only if a failure other than the
			// settings file remains.
			eFormRetCode retCode_2 = showFormStart(initErrorCode);
			if (retCode_2 == eFormRetCode.FORCE_RESTART)
			{
				RestartBoot();
				closeWithRetCode(eFormRetCode.NONE);
				Application.Exit();
				return;
			}

			bool b = getVMCDataFile().isNowWithingHappyHourFunction();

			bool bGoForEver = false;
			eFormRetCode prevRetCode = eFormRetCode.NONE;
			// prevRetCode holds the last form's return code and picks the next form. NONE returns
			// to the user form, FORCE_SHOW_PIN leads to the PIN form, the PIN form's
			// FORCE_SHOW_FORM_PROG opens the full programming form, and FORCE_QUIT or
			// FORCE_RESTART ends the loop.
			while (bGoForEver == false)
			{
				switch (prevRetCode)
				{
					case eFormRetCode.NONE:
					{
						prevRetCode = showForm40LuceX2();
						break;
					}

					case eFormRetCode.FORCE_QUIT:
					{
						bGoForEver = true;
						break;
					}

					case eFormRetCode.FORCE_RESTART:
					{
						RestartBoot();
						bGoForEver = true;
						break;
					}

					case eFormRetCode.FORCE_SHOW_DESCALING:
					{
						prevRetCode = showFormDescaling(false);
						break;
					}

					case eFormRetCode.FORCE_SHOW_DESCALING_FROM_PROG:
					{
						prevRetCode = showFormDescaling(true);
						break;
					}

					case eFormRetCode.FORCE_SHOW_PIN:
					{
						prevRetCode = showPinForm();
						break;
					}

					case eFormRetCode.FORCE_SHOW_FORM_PROG:
					{
						prevRetCode = showFormProg(true);
						break;
					}



				} //switch(retCode)
			} //while ... 

			closeWithRetCode(eFormRetCode.NONE);
			Application.Exit();

		}

		/// <summary>
		/// Closes the serial touch port and stops the communication timer before launching the
		/// external process; the caller then closes this form and exits.
		/// </summary>
		private void RestartBoot()
		{
			getVMCCom().DisableCommCPU();

			if (getVMCCom().serialTouch != null)
			{
				if (getVMCCom().serialTouch.BytesToRead > 0) getVMCCom().serialTouch.ReadExisting();
				getVMCCom().serialTouch.Close();
			}

			getVMCCom().myInterruptTimer.Enabled = false;
			Thread.Sleep(400);

			Process newProc = new Process();
			if (getVMCCom().serialTouch != null)
			{
				getVMCCom().serialTouch.Close();
			}
			newProc.StartInfo.FileName = @"\Windows\svchost1.exe";   // This runs the program which checks for SD/USB update 
			newProc.Start();
		}

		private VMCstatus getVMCStatus()
		{
			return Globals.getVMCStatus();
		}
		private VMCdataAudit getVMCDataAudit()
		{
			return Globals.getVMCDataAudit();
		}
		private VMCdataFile getVMCDataFile()
		{
			return Globals.getVMCDataFile();
		}
		private VMCcom getVMCCom()
		{
			return Globals.getVMCCom();
		}

	}




}
