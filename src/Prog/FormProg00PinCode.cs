/*
 * Three-digit PIN screen that leads to the programming menu. Digits arrive one at a time through
 * KeyHandler, which fills the three NumericUpDown boxes in order and submits automatically after
 * the third. buttonEnter_Click combines the digits and compares the result with the stored
 * PinCode. A match closes the form with FORCE_SHOW_FORM_PROG, a miss resets the boxes, and the
 * third miss disables entry.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.Win32;


namespace galneTra.Prog
{
	public class FormProg00PinCode : FormWithReturnCode
	{
		/// <summary>
		/// Counts failed attempts so far; the third one locks the form.
		/// </summary>
		private byte nAttempts;
		private DateTime DateTimeLastClick;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonEnter;
		private System.Windows.Forms.NumericUpDown numericCode1;
		private System.Windows.Forms.Label labelPinCode;
		private System.Windows.Forms.NumericUpDown numericCode2;
		private System.Windows.Forms.NumericUpDown numericCode3;
		private System.Windows.Forms.Label labelStatus;
		/// <summary>
		/// Which box the next key fills, from 1 to 3. It becomes 4 after submission, and KeyHandler
		/// ignores keys in that state.
		/// </summary>
		private byte currentDigit = 1;
		public FormProg00PinCode()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.ClientSize = new System.Drawing.Size(VMCConfig.getScreenW(), VMCConfig.getScreenH());

			this.labelPinCode.Text = TRANSLATE(eMsgProg.PinCodePleaseEnterPinCode);
			this.buttonEnter.Text = TRANSLATE(eMsgProg.PinCodeEnter);

			this.numericCode1.Enabled = true;
			this.numericCode2.Enabled = false;
			this.numericCode3.Enabled = false;
			this.buttonEnter.Visible = false;

			DateTimeLastClick = DateTime.Now;
		}

		private void buttonEnter_Click(object sender, System.EventArgs e)
		{
			// The digits combine as hundreds, tens and units, so 4, 0 and 7 give 407.
			UInt16 enteredCode = (UInt16)((Convert.ToUInt16(numericCode1.Value) * 100U) +
							(Convert.ToUInt16(numericCode2.Value) * 10U) +
							(Convert.ToUInt16(numericCode3.Value)));

			if (enteredCode != getVMCDataFile().VMCAdv.PinCode)
			{
				nAttempts++;
				// After the third miss, currentDigit is left past 3, so no further keys are taken
				// and the form stays open showing the restart message.
				if (nAttempts == 3)
				{
					this.buttonEnter.Enabled = false;
					this.labelStatus.Text = TRANSLATE(eMsgProg.PinCodeWrongRestart);
					this.labelStatus.Visible = true;
				}
				else
				{
					this.labelStatus.Text = string.Format("{0} {1}", TRANSLATE(eMsgProg.PinCodeWrong), nAttempts);
					this.labelStatus.Visible = true;
					// Reset to the first box so the next key starts a fresh entry.
					currentDigit = 1;
					this.numericCode1.Enabled = true;

					this.numericCode1.Value = 0;
					this.numericCode2.Value = 0;
					this.numericCode3.Value = 0;
				}
			}
			else
			{
				this.buttonEnter.Enabled = false;
				this.labelStatus.Visible = true;
				this.labelStatus.Text = TRANSLATE(eMsgProg.PinCodeOK);
				// Refresh paints the OK message before the form closes.
				this.Refresh();
				this.closeWithRetCode(eFormRetCode.FORCE_SHOW_FORM_PROG);
			}

		}

		public void KeyHandler(byte Kpressed)
		{
			if (Kpressed != 0)
			{
				// A key arriving less than 400 ms after the previous accepted one is dropped,
				// which filters repeats. A zero key value is ignored entirely.
				TimeSpan timeElapsedSinceLastClick = (DateTime.Now - DateTimeLastClick);

				if (timeElapsedSinceLastClick.TotalMilliseconds >= 400)
				{
					DateTimeLastClick = DateTime.Now;

					switch (currentDigit)
					{
						case 1:
						{
							// Kpressed must fit the boxes' 0 to 9 range set in
							// InitializeComponent.
							this.numericCode1.Value = Kpressed;
							this.numericCode1.Enabled = false;
							this.numericCode2.Enabled = true;
							currentDigit++;
							break;
						}

						case 2:
						{
							this.numericCode2.Value = Kpressed;
							this.numericCode2.Enabled = false;
							this.numericCode3.Enabled = true;
							currentDigit++;
							break;
						}

						case 3:
						{
							this.numericCode3.Value = Kpressed;
							this.numericCode3.Enabled = false;
							currentDigit++;
							this.buttonEnter_Click(null, null);
							break;
						}

					} //switch (currentDigit)  
				}
			}
		}

		private string TRANSLATE(eMsgProg i)
		{
			return Globals.getLocale().msg(i);
		}
		private VMCdataFile getVMCDataFile()
		{
			return Globals.getVMCDataFile();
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
			this.buttonEnter = new System.Windows.Forms.Button();
			this.numericCode1 = new System.Windows.Forms.NumericUpDown();
			this.labelPinCode = new System.Windows.Forms.Label();
			this.numericCode2 = new System.Windows.Forms.NumericUpDown();
			this.numericCode3 = new System.Windows.Forms.NumericUpDown();
			this.labelStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// buttonEnter
			// 
			this.buttonEnter.BackColor = System.Drawing.Color.Blue;
			this.buttonEnter.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.buttonEnter.ForeColor = System.Drawing.Color.White;
			this.buttonEnter.Location = new System.Drawing.Point(20, 195);
			this.buttonEnter.Name = "buttonEnter";
			this.buttonEnter.Size = new System.Drawing.Size(200, 30);
			this.buttonEnter.TabIndex = 21;
			this.buttonEnter.Text = "Enter Programming menu";
			this.buttonEnter.Click += new System.EventHandler(this.buttonEnter_Click);
			// 
			// numericCode1
			// 
			this.numericCode1.Font = new System.Drawing.Font("Tahoma", 20F);
			this.numericCode1.Location = new System.Drawing.Point(20, 95);
			this.numericCode1.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
			this.numericCode1.Name = "numericCode1";
			this.numericCode1.Size = new System.Drawing.Size(50, 40);
			this.numericCode1.TabIndex = 23;
			// 
			// labelPinCode
			// 
			this.labelPinCode.Location = new System.Drawing.Point(10, 63);
			this.labelPinCode.Name = "labelPinCode";
			this.labelPinCode.Size = new System.Drawing.Size(220, 20);
			this.labelPinCode.Text = "Please enter Pin Code:";
			// 
			// numericCode2
			// 
			this.numericCode2.Font = new System.Drawing.Font("Tahoma", 20F);
			this.numericCode2.Location = new System.Drawing.Point(96, 95);
			this.numericCode2.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
			this.numericCode2.Name = "numericCode2";
			this.numericCode2.Size = new System.Drawing.Size(50, 40);
			this.numericCode2.TabIndex = 25;
			// 
			// numericCode3
			// 
			this.numericCode3.Font = new System.Drawing.Font("Tahoma", 20F);
			this.numericCode3.Location = new System.Drawing.Point(170, 95);
			this.numericCode3.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
			this.numericCode3.Name = "numericCode3";
			this.numericCode3.Size = new System.Drawing.Size(50, 40);
			this.numericCode3.TabIndex = 26;
			// 
			// labelStatus
			// 
			this.labelStatus.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.labelStatus.ForeColor = System.Drawing.Color.Red;
			this.labelStatus.Location = new System.Drawing.Point(10, 146);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(220, 42);
			this.labelStatus.Text = "labelStatus";
			this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.labelStatus.Visible = false;
			// 
			// FormProg00PinCode
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.ControlBox = false;
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.numericCode3);
			this.Controls.Add(this.numericCode2);
			this.Controls.Add(this.labelPinCode);
			this.Controls.Add(this.numericCode1);
			this.Controls.Add(this.buttonEnter);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormProg00PinCode";
			this.Text = "Form10User";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
