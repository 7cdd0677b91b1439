namespace galneTra
{
    partial class Form01Start
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form01Start));
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelModel = new System.Windows.Forms.Label();
            this.labelInitStatus = new System.Windows.Forms.Label();
            this.pictureBoxCalvivel = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            this.labelVersion.BackColor = System.Drawing.Color.Transparent;
            this.labelVersion.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelVersion.Location = new System.Drawing.Point(50, 82);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(185, 51);
            this.labelVersion.Text = "Firmware: V1.00";
            this.labelModel.BackColor = System.Drawing.Color.Transparent;
            this.labelModel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelModel.Location = new System.Drawing.Point(50, 60);
            this.labelModel.Name = "labelModel";
            this.labelModel.Size = new System.Drawing.Size(185, 25);
            this.labelModel.Text = "Model: Saronna";
            this.labelInitStatus.BackColor = System.Drawing.Color.Transparent;
            this.labelInitStatus.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelInitStatus.Location = new System.Drawing.Point(50, 136);
            this.labelInitStatus.Name = "labelInitStatus";
            this.labelInitStatus.Size = new System.Drawing.Size(185, 160);
            this.labelInitStatus.Text = "Init status";
            this.pictureBoxCalvivel.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxCalvivel.Image")));
            this.pictureBoxCalvivel.Location = new System.Drawing.Point(10, 20);
            this.pictureBoxCalvivel.Name = "pictureBoxCalvivel";
            this.pictureBoxCalvivel.Size = new System.Drawing.Size(34, 280);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.ControlBox = false;
            this.Controls.Add(this.pictureBoxCalvivel);
            this.Controls.Add(this.labelInitStatus);
            this.Controls.Add(this.labelModel);
            this.Controls.Add(this.labelVersion);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form01Start";
            this.TopMost = true;
            this.Click += new System.EventHandler(this.Form01Start_Click);
            this.ResumeLayout(false);
        }
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Label labelModel;
        private System.Windows.Forms.Label labelInitStatus;
        private System.Windows.Forms.PictureBox pictureBoxCalvivel;
    }
}
