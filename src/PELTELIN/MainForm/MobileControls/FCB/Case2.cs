/*
 * A mobile control screen that prompts for one typed value for a FeatureCodeBuilder. Display
 * stores the builder, brings this control up through the main form, shows final_string in the
 * message bar and the parameter prompt in label1. Pressing Enter in the text box, or "S", appends
 * the typed text to final_string and calls ParseParameters; "C" marks the builder cancelled and
 * closes it. The key handlers use FCB, so Display must run first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls.FCB
{
    class Case2 : _Common.Survey.MainForm.MobileControls._MobileControl
    {
        TextBox textBox1;
        Label label1;
        Button btnStore;
        Button btnCancel;
        protected _Application App;
        private System.ComponentModel.IContainer components;

        FeatureCodeBuilder FCB;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnStore = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(3, 24);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(232, 90);
            this.textBox1.TabIndex = 0;
            this.textBox1.Tag = "K, Keyin Value";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(232, 20);
            this.label1.Text = "label1";
            // 
            // btnStore
            // 
            this.btnStore.Location = new System.Drawing.Point(3, 119);
            this.btnStore.Name = "btnStore";
            this.btnStore.Size = new System.Drawing.Size(75, 21);
            this.btnStore.TabIndex = 1;
            this.btnStore.Text = "&Store";
            this.btnStore.Tag = "S, Store Value";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(163, 119);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 21);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.Tag = "C, Cancel Process";
            // 
            // Case2
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnStore);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Name = "Case2";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);

        }

        internal Case2(_Application app)
            : base(app)
        {
            App = app;
            InitializeComponent();
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.txtMessageBar.Multiline = true;
            // AutoScaleDimensions was just set to 96, so these give height 42 and top 144, just
            // below the buttons, which end at 140.
            this.txtMessageBar.Height = (int)(42F * this.AutoScaleDimensions.Height / 96F);
            this.txtMessageBar.Top = (int)(144F * this.AutoScaleDimensions.Height / 96F);
            this.SetStandardControlEvents();
        }


        internal void Display(FeatureCodeBuilder fcb, string parameters)
        {
            this.FCB = fcb;
            App.MainForm.ShowMobileControl("FCBCase2");
            App.MainForm.ActivateCurrentMobileControl(true);

            txtMessageBar.Text = this.FCB.final_string;
            label1.Text = parameters;
            textBox1.Text = "";
            textBox1.Focus();
        }

        private void CallBack()
        {
            // With an empty box and a required prompt, nothing happens and the screen stays up.
            // Otherwise Parameters is restored from temp_parameters before the text is appended.
            if (textBox1.Text != "" || !this.FCB.CurrentFeature.PromptRequired)
            {
                this.FCB.CurrentFeature.Parameters = this.FCB.temp_parameters;
                this.FCB.final_string += this.textBox1.Text;
                this.FCB.ParseParameters();
            }
        }

        protected override void Control_KeyPress(KeyPressEventArgs e)
        {
            if (textBox1.Focused && e.KeyChar == '\r')
            {
                this.CallBack();
                // Marking the key handled keeps Enter from adding a newline to the multiline box.
                e.Handled = true;
            }
        }
        protected override bool MessageBar_KeyPress(string keychar)
        {
            // The letters match the first field of the buttons' Tag strings.
            switch (keychar)
            {
                case "C":
                    this.FCB.cancelled = true;
                    this.FCB.Close();
                    return true;
                case "S":
                    this.CallBack();
                    return true;
            }
            return false;
        }

        protected override void Control_GotFocus(object sender, EventArgs e)
        {

            if (this.textBox1.Focused)
            {
                string temp = "";
                // The hint is the last comma-separated field of the Tag, without a leading "+".
                // For "K, Keyin Value" the message becomes final_string followed by "{Keyin
                // Value}".
                string[] keyprops = this.textBox1.Tag.ToString().Split(',');
                if (keyprops.Length > 0)
                {
                    temp = keyprops[keyprops.Length - 1].Trim();
                    if (temp.Length > 1 && temp.StartsWith("+"))
                    {
                        temp = temp.Substring(1);
                    }
                }
                MessageBarErrorMessage = this.FCB.final_string + "{" + temp + "}";
            }
            base.Control_GotFocus(sender, e);
        }

    }
}
