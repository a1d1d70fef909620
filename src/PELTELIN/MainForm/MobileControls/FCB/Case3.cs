/*
 * Provides a mobile-control step for the feature code builder that prompts for values one after
 * another. Display binds the builder and shows the prompt text, and it must be called before any
 * key handling, because every handler uses FCB. Each Next appends the typed text and a space to
 * the builder's final_string, which the message bar echoes. Store restores the feature's
 * parameters from temp_parameters and reparses them. Cancel marks the builder as cancelled and
 * closes it.
 */
namespace _Common.Survey.PELTELIN.MainForm.MobileControls.FCB
{
    using _Common.Survey.MainForm.MobileControls;

    /// <summary>
    /// Case3 - input values one after another with Next, then store them via callback
    /// </summary>
    internal class Case3 : _MobileControl
    {

        #region Component Designer

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button btnStore;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Releases resources used by this control.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnStore = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.btnNext = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this.btnStore.Location = new System.Drawing.Point(3, 119);
            this.btnStore.Name = "btnStore";
            this.btnStore.Size = new System.Drawing.Size(75, 21);
            this.btnStore.TabIndex = 2;
            this.btnStore.Text = "&Store";
            this.btnStore.Tag = "S, Store Value";

            this.btnCancel.Location = new System.Drawing.Point(163, 119);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 21);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.Tag = "C, Cancel Process";

            this.textBox1.Location = new System.Drawing.Point(3, 24);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(192, 90);
            this.textBox1.TabIndex = 0;
            this.textBox1.Tag = "K, Keyin Value";

            this.btnNext.Location = new System.Drawing.Point(198, 24);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(40, 90);
            this.btnNext.TabIndex = 1;
            this.btnNext.Text = "&Next";
            this.btnNext.Tag = "N, Next Value";

            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(232, 20);
            this.label1.Text = "label1";

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnStore);
            this.Name = "Case3";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);
        }

        #endregion Component Designer

        internal Case3(_Common.Survey.PELTELIN._Application app)
            : base(app)
        {
            App = app;

            InitializeComponent();

            //----------
            // Create Autoscaling variables
            //----------
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            // After InitializeComponent, the control switches to DPI scaling against a 96 DPI
            // baseline.
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            //----------
            // Message bar
            //----------
            this.txtMessageBar.Multiline = true;
            // The AutoScaleDimensions height was just set to 96, so this ratio is 1. The message
            // bar is therefore 42 px tall at top 144, ending at 186 within the 188 px control.
            this.txtMessageBar.Height = (int)(42F * this.AutoScaleDimensions.Height / 96F);
            this.txtMessageBar.Top = (int)(144F * this.AutoScaleDimensions.Height / 96F);

            //----------
            // Set standard events
            //----------
            this.SetStandardControlEvents();
        }

        #region Private Fields

        /// <summary>
        /// Typed as the PELTELIN application so that MainForm is reachable for showing this
        /// control.
        /// </summary>
        protected _Common.Survey.PELTELIN._Application App;

        private FeatureCodeBuilder FCB;

        #endregion Private Fields

        #region Internal Methods

        internal void Display(FeatureCodeBuilder fcb, string parameters)
        {
            FCB = fcb;
            App.MainForm.ShowMobileControl("FCBCase3");
            App.MainForm.ActivateCurrentMobileControl(true);

            // Leading and trailing tabs are stripped before the parameters become the prompt
            // label.
            parameters = parameters.Trim('\t');
            // The bar starts with the text built so far, and Next extends it.
            txtMessageBar.Text = FCB.final_string;
            label1.Text = parameters;
            textBox1.Text = "";
            textBox1.Focus();
        }

        #endregion Internal Methods

        #region Protected Methods

        protected override void Control_GotFocus(object sender, System.EventArgs e)
        {
            if (textBox1.Focused)
            {
                string msg = "";
                // The prompt comes from the last comma-separated part of the Tag, so "K, Keyin
                // Value" gives "Keyin Value". A leading "+" is dropped only when the text is
                // longer than one character.
                string[] holdArray = textBox1.Tag.ToString().Split(',');
                if (holdArray.Length > 0)
                {
                    msg = holdArray[holdArray.Length - 1].Trim();
                    if (msg.Length > 1)
                    {
                        if (msg.StartsWith("+"))
                            msg = msg.Substring(1);
                    }
                }
                MessageBarErrorMessage = FCB.final_string + "{" + msg + "}";
            }
            base.Control_GotFocus(sender, e);
        }

        protected override void Control_KeyPress(System.Windows.Forms.KeyPressEventArgs e)
        {
            // In the multiline box, Enter advances to the next value instead of inserting a line
            // break.
            if (textBox1.Focused && e.KeyChar == '\r')
            {
                e.Handled = true;
                Next();
                return;
            }
        }

        protected override bool MessageBar_KeyPress(string keychar)
        {
            // The letters match the first part of each button's Tag: C cancels, N goes to the next
            // value and S stores.
            switch (keychar)
            {
                case "C":
                    Cancel_Pressed(); return true;
                case "N":
                    Next(); return true;
                case "S":
                    CallBack(); return true;
            }
            return false;
        }

        #endregion Protected Methods

        #region Private Methods

        private void Cancel_Pressed()
        {
            textBox1.Text = "";
            FCB.cancelled = true;
            FCB.Close();
        }

        private void Next()
        {
            // An empty entry is refused only when the current feature requires a prompt. Otherwise
            // it still appends a space, so "TREE " with "12" becomes "TREE 12 ".
            if (textBox1.Text != "" || !FCB.CurrentFeature.PromptRequired)
            {
                FCB.final_string = FCB.final_string + textBox1.Text + " ";
                textBox1.Text = "";
                txtMessageBar.Text = FCB.final_string;
            }
        }

        private void CallBack()
        {
            // The feature's parameters are put back from temp_parameters before ParseParameters
            // runs again.
            FCB.CurrentFeature.Parameters = FCB.temp_parameters;
            FCB.ParseParameters();
        }

        #endregion Private Methods

    }
}
