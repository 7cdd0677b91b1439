namespace galneTra
{
    partial class FormDebugCOM
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.btnForceStateRefresh = new System.Windows.Forms.Button();
            this.btnCLEAR = new System.Windows.Forms.Button();
            this.btnPROG = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Font = new System.Drawing.Font("Courier New", 7F, System.Drawing.FontStyle.Regular);
            this.textBox1.Location = new System.Drawing.Point(3, 37);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(328, 168);
            this.textBox1.TabIndex = 0;
            // 
            // textBox2
            // 
            this.textBox2.Font = new System.Drawing.Font("Courier New", 6F, System.Drawing.FontStyle.Regular);
            this.textBox2.Location = new System.Drawing.Point(61, 1);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox2.Size = new System.Drawing.Size(270, 35);
            this.textBox2.TabIndex = 1;
            // 
            // btnForceStateRefresh
            // 
            this.btnForceStateRefresh.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.btnForceStateRefresh.Location = new System.Drawing.Point(42, 0);
            this.btnForceStateRefresh.Name = "btnForceStateRefresh";
            this.btnForceStateRefresh.Size = new System.Drawing.Size(18, 20);
            this.btnForceStateRefresh.TabIndex = 2;
            this.btnForceStateRefresh.Text = "R";
            this.btnForceStateRefresh.Click += new System.EventHandler(this.btnForceStateRefresh_Click);
            // 
            // btnCLEAR
            // 
            this.btnCLEAR.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.btnCLEAR.Location = new System.Drawing.Point(3, 0);
            this.btnCLEAR.Name = "btnCLEAR";
            this.btnCLEAR.Size = new System.Drawing.Size(18, 20);
            this.btnCLEAR.TabIndex = 3;
            this.btnCLEAR.Text = "C";
            this.btnCLEAR.Click += new System.EventHandler(this.btnCLEAR_Click);
            // 
            // btnPROG
            // 
            this.btnPROG.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.btnPROG.Location = new System.Drawing.Point(22, 0);
            this.btnPROG.Name = "btnPROG";
            this.btnPROG.Size = new System.Drawing.Size(18, 20);
            this.btnPROG.TabIndex = 4;
            this.btnPROG.Text = "P";
            this.btnPROG.Click += new System.EventHandler(this.btnPROG_Click);
            // 
            // FormDebugCOM
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.ClientSize = new System.Drawing.Size(334, 207);
            this.Controls.Add(this.btnPROG);
            this.Controls.Add(this.btnCLEAR);
            this.Controls.Add(this.btnForceStateRefresh);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.textBox1);
            this.Font = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Regular);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDebugCOM";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "FormDebugCOM";
            this.TopMost = true;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormDebugCOM_Closing);
            this.Resize += new System.EventHandler(this.FormDebugCOM_Resize);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Button btnForceStateRefresh;
        private System.Windows.Forms.Button btnCLEAR;
        private System.Windows.Forms.Button btnPROG;
        private System.Windows.Forms.Timer timerBringToFront;
        private char lastGPUCommand = '\x00';
    }
}
