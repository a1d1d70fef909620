namespace _Common.Survey.MainForm.MobileControls
{
    partial class _MobileControl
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
            this.txtMessageBar = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtMessageBar
            // 
            this.txtMessageBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtMessageBar.Location = new System.Drawing.Point(2, 166);
            this.txtMessageBar.Name = "txtMessageBar";
            this.txtMessageBar.ReadOnly = true;
            this.txtMessageBar.Size = new System.Drawing.Size(234, 21);
            this.txtMessageBar.TabIndex = 0;
            this.txtMessageBar.Text = "MSG> Select Field";
            // 
            // _MobileControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.txtMessageBar);
            this.Name = "_MobileControl";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);

        }

        #endregion

        protected System.Windows.Forms.ProgressBar PBar;
        protected System.Windows.Forms.TextBox txtMessageBar;

    }
}
