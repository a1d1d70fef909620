/*
 * A mobile screen for picking the paging filter, with five radio buttons for the type and a box
 * for the name. InitializeControl and every Activate call ShowSearch, which copies App.SearchType
 * and App.SearchName into the controls, so the screen opens on the filter currently in force.
 * Enter or O calls StoreSearch to write the choice back to App, then returns to the switchboard.
 * Keys typed into the name box go through a filter given digits and upper-case letters.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
    /// <summary>
    /// Search filter for paging: the chosen type (A all, S setups, R points with a reference name,
    /// N a point name, P a point-name prefix) and name are stored in App.SearchType and
    /// App.SearchName, which OBSPageSearchCriteriaMatch applies to every page key.
    /// </summary>
    internal class Search : _Common.Survey.MainForm.MobileControls._MobileControl
    {
        #region Private Members
        protected _Application App;
        #endregion
        #region Designer Members
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton rdbAll;
        private System.Windows.Forms.RadioButton rdbSetups;
        private System.Windows.Forms.RadioButton rdbReference;
        private System.Windows.Forms.RadioButton rdbPointName;
        private System.Windows.Forms.RadioButton rdbPrefix;
        private System.Windows.Forms.Label label3;
        protected System.Windows.Forms.TextBox txtSearchName;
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
            this.rdbAll = new System.Windows.Forms.RadioButton();
            this.rdbSetups = new System.Windows.Forms.RadioButton();
            this.rdbReference = new System.Windows.Forms.RadioButton();
            this.rdbPointName = new System.Windows.Forms.RadioButton();
            this.rdbPrefix = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.txtSearchName = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(48, 2);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(147, 20);
            this.label2.Text = "Page Through";
            // 
            // rdbAll
            // 
            this.rdbAll.Location = new System.Drawing.Point(3, 22);
            this.rdbAll.Name = "rdbAll";
            this.rdbAll.Size = new System.Drawing.Size(236, 20);
            this.rdbAll.TabIndex = 1;
            this.rdbAll.Tag = "A, All pages";
            this.rdbAll.Text = "A:All pages.";
            // 
            // rdbSetups
            // 
            this.rdbSetups.Location = new System.Drawing.Point(3, 42);
            this.rdbSetups.Name = "rdbSetups";
            this.rdbSetups.Size = new System.Drawing.Size(236, 20);
            this.rdbSetups.TabIndex = 2;
            this.rdbSetups.Tag = "S, Setups only";
            this.rdbSetups.Text = "S:Setups only.";
            // 
            // rdbReference
            // 
            this.rdbReference.Location = new System.Drawing.Point(3, 62);
            this.rdbReference.Name = "rdbReference";
            this.rdbReference.Size = new System.Drawing.Size(236, 20);
            this.rdbReference.TabIndex = 3;
            this.rdbReference.Tag = "R, Points with a reference name";
            this.rdbReference.Text = "R:Points with a reference name.";
            // 
            // rdbPointName
            // 
            this.rdbPointName.Location = new System.Drawing.Point(3, 82);
            this.rdbPointName.Name = "rdbPointName";
            this.rdbPointName.Size = new System.Drawing.Size(236, 20);
            this.rdbPointName.TabIndex = 4;
            this.rdbPointName.Tag = "N, Point named below";
            this.rdbPointName.Text = "N:Point named below.";
            // 
            // rdbPrefix
            // 
            this.rdbPrefix.Location = new System.Drawing.Point(3, 102);
            this.rdbPrefix.Name = "rdbPrefix";
            this.rdbPrefix.Size = new System.Drawing.Size(236, 20);
            this.rdbPrefix.TabIndex = 5;
            this.rdbPrefix.Tag = "P, Points with the prefix below";
            this.rdbPrefix.Text = "P:Points with the prefix below.";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(1, 126);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(20, 16);
            this.label3.Text = "T:";
            // 
            // txtSearchName
            // 
            this.txtSearchName.Location = new System.Drawing.Point(22, 124);
            this.txtSearchName.Name = "txtSearchName";
            this.txtSearchName.Size = new System.Drawing.Size(120, 21);
            this.txtSearchName.TabIndex = 6;
            this.txtSearchName.Tag = "T, Enter Point Name or Prefix";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(150, 124);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(72, 21);
            this.btnOK.TabIndex = 7;
            this.btnOK.Tag = "O, Accept Search";
            this.btnOK.Text = "&OK";
            // 
            // Search
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtSearchName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.rdbPrefix);
            this.Controls.Add(this.rdbPointName);
            this.Controls.Add(this.rdbReference);
            this.Controls.Add(this.rdbSetups);
            this.Controls.Add(this.rdbAll);
            this.Controls.Add(this.label2);
            this.Name = "Search";
            this.Size = new System.Drawing.Size(238, 188);
            this.Tag = "";
            this.ResumeLayout(false);
        }

        #endregion
        #region Constructors
        internal Search(_Application app)
            : base(app)
        {
            this.App = app;

            this.InitializeComponent();

            // Set after InitializeComponent, which had set AutoScaleMode to Inherit; these two
            // lines replace that. The designer sizes are then taken as 96 dpi and scaled to the
            // device's DPI.
            this.AutoScaleDimensions = new SizeF(96F, 96F);	// Added to ease CE Resizing (see CERESIZING.DOC)
            this.AutoScaleMode = AutoScaleMode.Dpi;			// Added to ease CE Resizing (see CERESIZING.DOC)

            this.SetStandardControlEvents();
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Shows the filter in force, so the screen always starts from what paging applies.
        /// </summary>
        internal override void InitializeControl()
        {
            // Caps the typed name at 16 characters. StoreSearch then trims it and upper-cases it.
            this.txtSearchName.MaxLength = 16;
            this.ShowSearch();
        }
        internal override void Activate(bool set_focus)
        {
            this.ShowSearch();
            base.Activate(set_focus);
        }
        #endregion
        #region Control events
        /// <summary>
        /// Point names are upper-case letters and digits.
        /// </summary>
        protected override void Control_KeyPress(KeyPressEventArgs e)
        {
            // Only keys typed while the name box has focus are filtered, so the radio buttons get
            // keys unchanged. Enter is passed over because it is not in the allowed set.
            if (e.KeyChar != '\r' && this.txtSearchName.Focused)
            {
                TextBox_KeyPress_Filtered(this.txtSearchName, e, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            }
        }
        protected override bool MessageBar_KeyPress(string keychar)
        {
            // Returns true only for the keys it acts on; any other key gives false.
            switch (keychar)
            {
                // Enter and the OK shortcut letter both store the search and return to the
                // switchboard.
                case "\r":
                case "O":
                    this.StoreSearch();
                    this.App.MainForm.ShowMobileControl("Switchboard", true);
                    this.App.MainForm.LoadDesktopInterfaceItem("Switchboard");
                    return true;
            }
            return false;
        }
        #endregion
        #region Search
        private void ShowSearch()
        {
            // If SearchType holds none of the five letters, no button ends up checked.
            this.rdbAll.Checked = this.App.SearchType == "A";
            this.rdbSetups.Checked = this.App.SearchType == "S";
            this.rdbReference.Checked = this.App.SearchType == "R";
            this.rdbPointName.Checked = this.App.SearchType == "N";
            this.rdbPrefix.Checked = this.App.SearchType == "P";
            this.txtSearchName.Text = this.App.SearchName;
        }
        /// <summary>
        /// Only N and P use the name; the other types keep it empty.
        /// </summary>
        private void StoreSearch()
        {
            // Defaults to A when no button is checked. Each later test overrides an earlier one,
            // so P wins if more than one is checked. For example, with only rdbPrefix checked the
            // result is "P".
            string search_type = "A";
            if (this.rdbSetups.Checked) search_type = "S";
            if (this.rdbReference.Checked) search_type = "R";
            if (this.rdbPointName.Checked) search_type = "N";
            if (this.rdbPrefix.Checked) search_type = "P";

            this.App.SearchType = search_type;
            // Cleared first so that switching from N or P to another type leaves no old name
            // behind. For example, "  ab12 " under P is stored as "AB12", and under S as "".
            this.App.SearchName = "";
            if (search_type == "N" || search_type == "P")
            {
                this.App.SearchName = this.txtSearchName.Text.Trim().ToUpper();
            }
        }
        #endregion

        #endregion
    }

}
