namespace MivaRel
{
    partial class UpdateProcess
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pbPercent = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // pbPercent
            // 
            this.pbPercent.Location = new System.Drawing.Point(12, 12);
            this.pbPercent.Name = "pbPercent";
            this.pbPercent.Size = new System.Drawing.Size(268, 18);
            this.pbPercent.TabIndex = 1;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            // 
            // UpdateProcess
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 43);
            this.ControlBox = false;
            this.Controls.Add(this.pbPercent);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "UpdateProcess";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "下载";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ProgressBar pbPercent;
        private System.Windows.Forms.Timer timer1;
    }
}
