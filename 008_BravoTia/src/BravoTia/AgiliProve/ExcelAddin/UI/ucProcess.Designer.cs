namespace BravoTia.AgiliProve.ExcelAddin.UI {
    partial class ucProcess {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.ucThrobber1 = new ucThrobber();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(205, 191);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(186, 31);
            this.label1.TabIndex = 3;
            this.label1.Text = "Processing...";
            // 
            // ucThrobber1
            // 
            this.ucThrobber1.DrawColor = System.Drawing.Color.Blue;
            this.ucThrobber1.Location = new System.Drawing.Point(195, 8);
            this.ucThrobber1.Name = "ucThrobber1";
            this.ucThrobber1.Size = new System.Drawing.Size(190, 170);
            this.ucThrobber1.TabIndex = 2;
            // 
            // ucProcess
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ucThrobber1);
            this.Name = "ucProcess";
            this.Size = new System.Drawing.Size(580, 230);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private ucThrobber ucThrobber1;
    }
}
