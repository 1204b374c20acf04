namespace BravoTia.AgiliProve.ExcelAddin.UI
{
    partial class ucAnalyze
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ucThrobber1 = new ucThrobber();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // ucThrobber1
            // 
            this.ucThrobber1.DrawColor = System.Drawing.Color.Blue;
            this.ucThrobber1.Location = new System.Drawing.Point(164, 3);
            this.ucThrobber1.Name = "ucThrobber1";
            this.ucThrobber1.Size = new System.Drawing.Size(190, 170);
            this.ucThrobber1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(174, 186);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(168, 31);
            this.label1.TabIndex = 1;
            this.label1.Text = "Analyzing...";
            // 
            // ucAnalyze
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ucThrobber1);
            this.Name = "ucAnalyze";
            this.Size = new System.Drawing.Size(580, 230);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ucThrobber ucThrobber1;
        private System.Windows.Forms.Label label1;

    }
}
