/*
 * Lists the feature codes of a FeatureCodeBuilder and hands the chosen one back to it. Display
 * must be called first: it stores the builder, shows and activates this control and fills the
 * list, and the key handlers later use the stored builder. Choosing an entry sets the builder's
 * CurrentFeature and calls ParseParameters, while the C command marks the builder cancelled and
 * closes it.
 */
using System.Windows.Forms;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls.FCB
{
    internal class Start : _Common.Survey.MainForm.MobileControls._MobileControl
    {
        protected _Application App;
        FeatureCodeBuilder FCB;

        #region Controls/Components and Mobile Constructors

        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.ListBox lstFeatureCodes;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.Button btnCancel;

        internal Start(_Application app)
            : base(app)
        {
            App = app;

            // Required designer variables.
            InitializeComponent();

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            SetStandardControlEvents();
        }

        #endregion

        internal void Display(FeatureCodeBuilder fcb)
        {
            FCB = fcb;
            App.MainForm.ShowMobileControl("FCBStart");
            App.MainForm.ActivateCurrentMobileControl(true);
            PopulateListbox();
        }

        private void PopulateListbox()
        {
            // populate list with feature names
            lstFeatureCodes.Items.Clear();
            // Entries are added in feature_codes order, so a list index maps straight back to that
            // collection in CallBack; each entry reads "Name : Prompt".
            foreach (FeatureCodeBuilder.FeatureCode c in FCB.feature_codes)
            {
                lstFeatureCodes.Items.Add(c.Name + " : " + c.Prompt);
            }
            // The first entry is preselected so Enter works at once; feature_codes must hold at
            // least one code or Items[0] throws.
            lstFeatureCodes.SelectedItem = lstFeatureCodes.Items[0];
            lstFeatureCodes.Focus();
        }

        /// <summary>
        /// selected is a list index and is used directly as an index into feature_codes.
        /// </summary>
        private void CallBack(int selected)
        {
            FCB.CurrentFeature = FCB.feature_codes[selected];
            FCB.ParseParameters();
        }

        internal override void Activate(bool set_focus)
        {
            // With focus, the main form is focused before this control and the base activation is
            // skipped; without focus, only the base runs.
            if (set_focus == true)
            {
                App.MainForm.Focus();
                this.Focus();
            }
            else
            {
                base.Activate(false);
            }
        }

        protected override void Control_KeyPress(KeyPressEventArgs e)
        {
            // Enter selects only while the list has focus, and Handled stops further processing of
            // the key.
            if ((e.KeyChar == '\r') && (lstFeatureCodes.Focused))
            {
                CallBack(lstFeatureCodes.SelectedIndex);
                e.Handled = true;
            }
        }

        protected override bool MessageBar_KeyPress(string keychar)
        {
            // Keys.Enter.ToString() is the text "Enter", so this matches that command word rather
            // than a "\r" character.
            if (keychar == Keys.Enter.ToString())
            {
                CallBack(lstFeatureCodes.SelectedIndex);
                return true;
            }

            switch (keychar)
            {
                case "C":
                    {
						// cancelled is set before Close so it is already true when Close runs.
						FCB.cancelled = true;
						FCB.Close();
                        return true;
                    }
                case "S":
                    {
						CallBack(lstFeatureCodes.SelectedIndex);
                        return true;
                    }
                default:
                    break;
            }

            return false;
        }

        #region Dispose and Other IDE Generated Stuff

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.lstFeatureCodes = new System.Windows.Forms.ListBox();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstFeatureCodes
            // 
            this.lstFeatureCodes.Location = new System.Drawing.Point(3, 3);
            this.lstFeatureCodes.Name = "lstFeatureCodes";
            this.lstFeatureCodes.Size = new System.Drawing.Size(232, 136);
            this.lstFeatureCodes.TabIndex = 0;
            this.lstFeatureCodes.Tag = "F, Feature Code = ?";
            // 
            // btnSelect
            // 
            this.btnSelect.Location = new System.Drawing.Point(3, 141);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(75, 21);
            this.btnSelect.TabIndex = 1;
            this.btnSelect.Text = "&Select";
            this.btnSelect.Tag = "S, Select Feature";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(163, 141);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 21);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.Tag = "C, Cancel Process";
            // 
            // Start
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSelect);
            this.Controls.Add(this.lstFeatureCodes);
            this.Name = "Start";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion
    }
}
