/*
 * Asks whether a point should keep its name prefix and parameters or take feature defaults for the
 * prefix, the parameters or both. The answer is a one-letter code: K, B, P or A. Initialize
 * records the calling screen and preselects the keep option. Enter or "O" from the message bar
 * sends the chosen letter to that screen's UpdateFeatureDefaultValues. It then shows the calling
 * screen again and activates it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
    internal class FeatureAttribPrompt : _Common.Survey.MainForm.MobileControls._MobileControl
    {
        #region Private Members
        protected _Application App;
        /// <summary>
        /// Name of the screen that opened the prompt. It is used both to route the selection and to
        /// return to that screen.
        /// </summary>
        private String CallingControl = "";
        #endregion
        #region Designer Members
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton rdbKeepValues;
        private System.Windows.Forms.RadioButton rdbChangeAll;
        private System.Windows.Forms.RadioButton rdbPrefixOnly;
        private System.Windows.Forms.RadioButton rdbAttribsOnly;
        private System.Windows.Forms.Button btnOK;
        #endregion
        #region Methods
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
            this.label2 = new System.Windows.Forms.Label();
            this.rdbKeepValues = new System.Windows.Forms.RadioButton();
            this.rdbChangeAll = new System.Windows.Forms.RadioButton();
            this.rdbPrefixOnly = new System.Windows.Forms.RadioButton();
            this.rdbAttribsOnly = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(48, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(147, 22);
            this.label2.Text = "Modify Point Parameters?";
            // 
            // rdbKeepValues
            // 
            this.rdbKeepValues.Location = new System.Drawing.Point(3, 34);
            this.rdbKeepValues.Name = "rdbKeepValues";
            this.rdbKeepValues.Size = new System.Drawing.Size(236, 20);
            this.rdbKeepValues.TabIndex = 2;
            this.rdbKeepValues.Tag = "K, Leave values unchanged";
            this.rdbKeepValues.Text = "K:Keep name prefix && parameters.";
            // 
            // rdbChangeAll
            // 
            this.rdbChangeAll.Location = new System.Drawing.Point(3, 60);
            this.rdbChangeAll.Name = "rdbChangeAll";
            this.rdbChangeAll.Size = new System.Drawing.Size(236, 20);
            this.rdbChangeAll.TabIndex = 3;
            this.rdbChangeAll.Tag = "B, Use FC defaults for both.";
            this.rdbChangeAll.Text = "B:Update name prefix && parameters.";
            // 
            // rdbPrefixOnly
            // 
            this.rdbPrefixOnly.Location = new System.Drawing.Point(3, 86);
            this.rdbPrefixOnly.Name = "rdbPrefixOnly";
            this.rdbPrefixOnly.Size = new System.Drawing.Size(210, 20);
            this.rdbPrefixOnly.TabIndex = 4;
            this.rdbPrefixOnly.Tag = "P, Use FC prefix default.";
            this.rdbPrefixOnly.Text = "P:Update name prefix only.";
            // 
            // rdbAttribsOnly
            // 
            this.rdbAttribsOnly.Location = new System.Drawing.Point(3, 112);
            this.rdbAttribsOnly.Name = "rdbAttribsOnly";
            this.rdbAttribsOnly.Size = new System.Drawing.Size(210, 20);
            this.rdbAttribsOnly.TabIndex = 5;
            this.rdbAttribsOnly.Tag = "A, Use FC parameter defaults.";
            this.rdbAttribsOnly.Text = "A:Update parameters only.";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(83, 141);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(72, 21);
            this.btnOK.TabIndex = 7;
            this.btnOK.Tag = "O, Accept Selected Option";
            this.btnOK.Text = "&OK";
            // 
            // FeatureAttribPrompt
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.rdbAttribsOnly);
            this.Controls.Add(this.rdbPrefixOnly);
            this.Controls.Add(this.rdbChangeAll);
            this.Controls.Add(this.rdbKeepValues);
            this.Controls.Add(this.label2);
            this.Name = "FeatureAttribPrompt";
            this.Size = new System.Drawing.Size(238, 188);
            this.Tag = "";
            this.ResumeLayout(false);
        }

        #endregion
        #region Constructors
        internal FeatureAttribPrompt(_Application app)
            : base(app)
        {
            this.App = app;

            this.InitializeComponent();

            this.AutoScaleDimensions = new SizeF(96F, 96F);	// Added to ease CE Resizing (see CERESIZING.DOC)
            this.AutoScaleMode = AutoScaleMode.Dpi;			// Added to ease CE Resizing (see CERESIZING.DOC)

            this.SetStandardControlEvents();
        }
        #endregion
        #region ActivatePage
        /// <summary>
        /// Unlike the comment editor, no child receives focus here. Focus goes only from the main
        /// form to this control.
        /// </summary>
        internal override void Activate(bool set_focus)
        {
            if (set_focus)
            {
                this.App.MainForm.Focus();
                Focus();
            }
            else
            {
                base.Activate(false);
            }
        }
        #endregion
        #region Control events
        protected override void Control_KeyPress(KeyPressEventArgs e)
        {
            char c = e.KeyChar;
        }
        /// <summary>
        /// Enter and "O" both accept the current option and return true. Every other key returns
        /// false.
        /// </summary>
        protected override bool MessageBar_KeyPress(string keychar)
        {
            switch (keychar)
            {
                case "\r":
                    PassBackSelection();
                    return true;
                case "O":
                    PassBackSelection();
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Call this before showing the prompt so that "keep" is the default answer each time.
        /// </summary>
        internal void Initialize(String calling_control)
        {
            this.CallingControl = calling_control;
            this.rdbKeepValues.Checked = true;
        }
        /// <summary>
        /// Turns the checked radio button into a letter. The later checks override earlier ones,
        /// and if none is checked an empty string is sent. For example, with "Update parameters
        /// only" checked, "A" goes to the caller.
        /// </summary>
        private void PassBackSelection()
        {
            String selection = "";
            if (this.rdbKeepValues.Checked) selection = "K";
            if (this.rdbChangeAll.Checked) selection = "B";
            if (this.rdbPrefixOnly.Checked) selection = "P";
            if (this.rdbAttribsOnly.Checked) selection = "A";

            // Only the six listed screens receive the selection. Any other caller name gets no
            // update but is still shown again below.
            switch (this.CallingControl)
            {
                case "Setup":
                    this.App.MainForm.HHSetupControl.UpdateFeatureDefaultValues(selection);
                    break;
                case "ControlPoint":
                    this.App.MainForm.HHControlPointControl.UpdateFeatureDefaultValues(selection);
                    break;
                case "HVDObservation":
                    this.App.MainForm.HHHVDObservationControl.UpdateFeatureDefaultValues(selection);
                    break;
                case "SORObservation":
                    this.App.MainForm.HHSORObservationControl.UpdateFeatureDefaultValues(selection);
                    break;
                case "Chain":
                    this.App.MainForm.HHChainControl.UpdateFeatureDefaultValues(selection);
                    break;
                case "Taping":
                    this.App.MainForm.HHTapingControl.UpdateFeatureDefaultValues(selection);
                    break;
            }
            this.App.MainForm.ShowMobileControl(this.CallingControl, false);
            this.App.MainForm.ActivateCurrentMobileControl(true);
        }
        #endregion

        #endregion
    }

}
