/*
 * Edits the segment header: units chosen from a list read from the settings XML, a filtered
 * segment name and free-form remarks. InitializeControl fills the unit list. PageLoad reads the
 * segment record, stores its ID in App.ActiveSegmentID and fills the fields. PageSave writes the
 * fields back into the record with that ID and updates App.Project_Units. The message bar drives
 * the page: Enter returns to the switchboard, 1 and 2 page back and forward, and 0 saves.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;
using _Common.Survey;
using _Common.Survey.MainForm.MobileControls;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
    #region Class SegmentHeader
    /// <summary>
    /// Keeps the application in its own App field besides passing it to the base constructor.
    /// </summary>
    internal class SegmentHeader : _Common.Survey.MainForm.MobileControls._MobileControl
    {
        #region Class Data
        private System.ComponentModel.IContainer components;
        private Label label4;
        private Label label3;
        private Label label2;

        /// <summary>
        /// Remarks, segment name and units map to the Remarks, ProjectName and Units columns of the
        /// segment record.
        /// </summary>
        protected TextBox txtRemarks;
        protected TextBox txtSegmentName;
        protected ComboBox cboUnits;

        protected _Application App;

        #endregion Class Data
        #region Initialization
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Stacks units, name and remarks from top to bottom with tab order 0 to 2. The units combo
        /// is a DropDownList, so only listed values can be picked, and the remarks box is
        /// multiline.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtRemarks = new System.Windows.Forms.TextBox();
            this.txtSegmentName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cboUnits = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // txtRemarks
            // 
            this.txtRemarks.Location = new System.Drawing.Point(16, 48);
            this.txtRemarks.Multiline = true;
            this.txtRemarks.Name = "txtRemarks";
            this.txtRemarks.Size = new System.Drawing.Size(220, 113);
            this.txtRemarks.TabIndex = 2;
            this.txtRemarks.Tag = "R, +Remarks?";
            // 
            // txtSegmentName
            // 
            this.txtSegmentName.Location = new System.Drawing.Point(16, 25);
            this.txtSegmentName.Name = "txtSegmentName";
            this.txtSegmentName.Size = new System.Drawing.Size(220, 21);
            this.txtSegmentName.TabIndex = 1;
            this.txtSegmentName.Tag = "N, Segment Name = ?";
            this.txtSegmentName.WordWrap = false;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(1, 50);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(20, 16);
            this.label4.Text = "R:";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(1, 4);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(20, 16);
            this.label3.Text = "U:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(1, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 16);
            this.label2.Text = "N:";
            // 
            // cboUnits
            // 
            this.cboUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUnits.Location = new System.Drawing.Point(16, 2);
            this.cboUnits.Name = "cboUnits";
            this.cboUnits.Size = new System.Drawing.Size(121, 22);
            this.cboUnits.TabIndex = 0;
            this.cboUnits.Tag = "U, Units?";
            // 
            // SegmentHeader
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.txtRemarks);
            this.Controls.Add(this.txtSegmentName);
            this.Controls.Add(this.cboUnits);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Name = "SegmentHeader";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);
        }
        internal SegmentHeader(_Application app)
            : base(app)
        {
            this.App = app;

            InitializeComponent();

            // Applied after InitializeComponent so that DPI scaling replaces the Inherit mode set
            // there.
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            // The segment name is capped at 17 characters and the remarks at 98.
            this.txtSegmentName.MaxLength = 17;
            this.txtRemarks.MaxLength = 98;

            this.SetStandardControlEvents();
        }
        internal override void InitializeControl()
        {
            // Selection and text are reset before the items are cleared, so no stale unit stays
            // shown while the list is rebuilt.
            this.cboUnits.SelectedIndex = -1;
            this.cboUnits.Text = "";
            this.cboUnits.Items.Clear();
            // The Units node must exist, or this call throws. Its text is split on commas without
            // trimming, so "ENGLISH,OTHER" gives two items, while "ENGLISH, OTHER" gives a second
            // item with a leading space.
            string[] items = this.App.Settings_XML.SelectSingleNode(
                "/EFBMetaData/HandheldForms/SegmentHeader/Units").InnerText.Split(',');
            foreach (string item in items)
            {
                this.cboUnits.Items.Add(item);
            }
        }
        #endregion Initialization
        #region Control Management

        /************************************************************************************/
        internal override void Activate(bool set_focus)
        {
            base.Activate(set_focus);
        }
        protected override void Control_GotFocus(System.Object sender, System.EventArgs e)
        {
            base.Control_GotFocus(sender, e);
        }
        protected override void Control_LostFocus(System.Object sender, System.EventArgs e)
        {
            System.Windows.Forms.Control c = sender as System.Windows.Forms.Control;
            if (c == null) return;
            switch (c.Name)
            {
                case "":
                    break;
                default:
                    break;
            }
        }
        /************************************************************************************/
        protected override bool MessageBar_KeyPress(string keychar)//override the MessageBar, KeyPress event
        {
            // Enter shows the Switchboard control, loads the Switchboard interface item and
            // returns true.
            if (keychar == '\r'.ToString())
            {
                App.MainForm.ShowMobileControl(
                    "Switchboard", true);
                App.MainForm.LoadDesktopInterfaceItem("Switchboard");
                return true;
            }
            switch (keychar)
            {
                // 1 and 2 page back and forward through App, and 0 saves. Other keys return false.
                case "1":
                    this.PageBack();
                    return true;
                case "2":
                    this.PageForward();
                    return true;
                case "0":
                    this.PageSave();
                    return true;
            }
            return false;
        }
        protected override void Control_KeyPress(System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                return;
            }
            // Only the segment name is filtered, to digits, upper-case letters, hyphen and space;
            // the remarks accept any character.
            if (this.txtSegmentName.Focused == true)
            {
                TextBox_KeyPress_Filtered(this.txtSegmentName, e,
                    "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ- ");
            }
        }
        protected override void TextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Applies the same character set to the segment name whenever its text changes, not
            // only on key presses.
            if (this.txtSegmentName.Focused == true)
            {
                TextBox_TextChanged_Filtered(this.txtSegmentName,
                    "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ- ", false);
            }
        }
        /************************************************************************************/

        internal void PageLoad()
        {
            try
            {
                // The ID is cleared first, so after a missing record or an exception
                // ActiveSegmentID stays empty.
                this.App.ActiveSegmentID = "";
                SqlCeDataReader dr_segment = this.App.Data.Segments.CreatePrimaryDataReader();
                // With no segment record, the fields get defaults and units become ENGLISH.
                if (this.App.Data.Read(dr_segment) == false)
                {
                    //Default Header Values
                    this.txtSegmentName.Text = "";
                    this.txtRemarks.Text = "";
                    this.cboUnits.Text = "ENGLISH"; //Same as default at the bottom on the else portion.
                    this.App.Data.CloseAndDispose(dr_segment);
                    return;
                }
                else
                {
                    //Set the Active SegmentID
                    this.App.ActiveSegmentID = this.App.Data.Segments.GetString(
                        dr_segment, "ID");
                    //Load Text Boxes with Values
                    this.txtSegmentName.Text = this.App.Data.Segments.GetString(
                        dr_segment, "ProjectName");
                    this.txtRemarks.Text = this.App.Data.Segments.GetString(
                        dr_segment, "Remarks");
                    string set_units = this.App.Data.Segments.GetString(
                        dr_segment, "Units");
                    // An empty stored unit keeps whatever the combo already shows, and only if
                    // that is also empty is ENGLISH used. For example, a stored "" with a blank
                    // combo ends as ENGLISH.
                    if (set_units != "")
                    {
                        this.cboUnits.Text = set_units;
                    }
                    if (this.cboUnits.Text == "")
                    {
                        this.cboUnits.Text = "ENGLISH";
                    }
                    //Clean Up DataReader
                    this.App.Data.CloseAndDispose(dr_segment);
                }
            }
            catch (System.Exception ex) { MessageBox.Show(ex.Message); }
        }
        internal override void PageSave()
        {
            string gggg = "Save Initialize";
            SqlCeResultSet rs_segment = null;
            try
            {
                // Opens the record for the ActiveSegmentID that PageLoad set; if that record
                // cannot be read, nothing is written.
                rs_segment = this.App.Data.Segments.CreatePrimaryResultSet(
                    this.App.ActiveSegmentID);
                if (this.App.Data.Read(rs_segment) == false)
                {
                    this.App.Data.CloseAndDispose(rs_segment);
                    this.SetMessageBarText("No record!");
                    return;
                }
                gggg = "Update Project Vars";
                // Project_Units is updated before the record, so the Units column receives the
                // defaulted value, and a blank combo stores ENGLISH.
                this.App.Project_Units = this.cboUnits.Text;
                if (this.App.Project_Units == "")
                {
                    this.App.Project_Units = "ENGLISH";
                }
                App.MainForm.PageLoading = true;

                gggg = "Get version value";
                // Version is read before any write, so an existing value is kept and only an empty
                // one becomes "3.1".
                string direct_version_string = this.App.Data.Segments.GetString(
                    rs_segment, "Version");
                gggg = "Update existing values";
                this.App.Data.Segments.SetString(rs_segment,
                    "ProjectName", this.txtSegmentName.Text);
                this.App.Data.Segments.SetString(rs_segment,
                    "Units", this.App.Project_Units);
                if (direct_version_string.Length < 1)
                {
                    this.App.Data.Segments.SetString(rs_segment,
                        "Version", "3.1");
                }
                this.App.Data.Segments.SetString(rs_segment,
                    "Remarks", this.txtRemarks.Text);
                gggg = "Commit Record Changes";
                // Update commits all the SetString changes together.
                rs_segment.Update();
                gggg = "Clean up";
                this.App.Data.CloseAndDispose(rs_segment);
                gggg = "Update display";
                // The interface is reloaded only after the result set has been closed and
                // disposed.
                this.App.MainForm.ReloadDesktopInterfaceItem();
                this.SetMessageBarText("Saved");
                this.txtMessageBar.Focus();
                App.MainForm.PageLoading = false;
            }
            catch (System.Exception ex)
            {
                // On failure the result set is closed and PageLoading is reset before logging, so
                // the loading flag does not stay raised.
                this.App.Data.CloseAndDispose(rs_segment);
                App.MainForm.PageLoading = false;
                try
                {
                    this.App.PollingLog_AddExceptionLog(
                        ex.StackTrace, ex.Message,
                        "SegmentHeader", "PageSave", gggg);
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
                catch(System.Exception exx)
                {
                    System.Windows.Forms.MessageBox.Show(
                        "Exception in error handling: " + exx.Message);
                }
            }
        }
        internal override void PageBack()
        {
            // Paging is handed to App; this page keeps no position of its own.
            App.OBSPageBack();
        }
        internal override void PageForward()
        {
            App.OBSPageForward();
        }
        #endregion Control Management


    }
    #endregion Class SegmentHeader
}
