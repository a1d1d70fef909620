/*
 * Edits the single set of settings shared by every control point: project name, units, state plane
 * code, NAD and NGVD. InitializeControl fills the four drop-down lists from comma-separated values
 * in the settings XML. PageLoad copies the row read from the ControlPointFiles primary reader into
 * the controls. PageSave checks the four lists, then SaveCurrentRecord updates that row or inserts
 * a new one. The row's ID is kept both in LoadedControlPointFileID and in j.ActiveCTLFileID, and
 * SaveCurrentRecord uses the latter to choose between update and insert, so a load or an insert
 * must set it before a later save can target the same row.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Drawing;
using System.Windows.Forms;


namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
    /// <summary>
    /// Summary description for ControlPointSettings.
    /// </summary>
    internal class ControlPointSettings : _Common.Survey.MainForm.MobileControls._MobileControl
    {
        #region Controls/Components and Mobile Constructors

        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Label label2;
        protected System.Windows.Forms.ComboBox cboNAD;
        private System.Windows.Forms.Label label4;
        protected System.Windows.Forms.ComboBox cboNGVD;
        protected System.Windows.Forms.ComboBox cboUnits;
        private System.Windows.Forms.Label label11;
        protected System.Windows.Forms.ComboBox cboStatePlane;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label1;
        protected System.Windows.Forms.TextBox txtProjectName;
        private System.Windows.Forms.Label label3;

        override protected void Dispose(bool disposing)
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
        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.cboNAD = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cboNGVD = new System.Windows.Forms.ComboBox();
            this.cboUnits = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.cboStatePlane = new System.Windows.Forms.ComboBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.txtProjectName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(39, 82);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(93, 16);
            this.label2.Text = "NAD - N:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cboNAD
            // 
            this.cboNAD.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboNAD.Location = new System.Drawing.Point(135, 80);
            this.cboNAD.Name = "cboNAD";
            this.cboNAD.Size = new System.Drawing.Size(72, 21);
            this.cboNAD.TabIndex = 4;
            this.cboNAD.Tag = "N, NAD = ?";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(50, 106);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(82, 16);
            this.label4.Text = "NGVD - V:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cboNGVD
            // 
            this.cboNGVD.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboNGVD.Location = new System.Drawing.Point(135, 104);
            this.cboNGVD.Name = "cboNGVD";
            this.cboNGVD.Size = new System.Drawing.Size(72, 21);
            this.cboNGVD.TabIndex = 5;
            this.cboNGVD.Tag = "V, NGVD = ?";
            // 
            // cboUnits
            // 
            this.cboUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUnits.Location = new System.Drawing.Point(135, 31);
            this.cboUnits.Name = "cboUnits";
            this.cboUnits.Size = new System.Drawing.Size(36, 22);
            this.cboUnits.TabIndex = 2;
            this.cboUnits.Tag = "U, Control Points Units";
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(24, 33);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(108, 16);
            this.label11.Text = "Units - U:";
            this.label11.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cboStatePlane
            // 
            this.cboStatePlane.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboStatePlane.Location = new System.Drawing.Point(135, 56);
            this.cboStatePlane.Name = "cboStatePlane";
            this.cboStatePlane.Size = new System.Drawing.Size(72, 21);
            this.cboStatePlane.TabIndex = 3;
            this.cboStatePlane.Tag = "S, State Plane Code";
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(7, 58);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(125, 16);
            this.label14.Text = "State Plane Code - S:";
            this.label14.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(7, 134);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(223, 30);
            this.label1.Text = "NOTE: Settings values apply to all control points.";
            // 
            // txtProjectName
            // 
            this.txtProjectName.Location = new System.Drawing.Point(135, 7);
            this.txtProjectName.Name = "txtProjectName";
            this.txtProjectName.Size = new System.Drawing.Size(94, 21);
            this.txtProjectName.TabIndex = 1;
            this.txtProjectName.Tag = "P, Project Name?";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(15, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(117, 18);
            this.label3.Text = "Project Name - P:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // ControlPointSettings
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtProjectName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cboStatePlane);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.cboUnits);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.cboNGVD);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cboNAD);
            this.Controls.Add(this.label2);
            this.Name = "ControlPointSettings";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Empty until a load, then the ID of the row shown after a load or insert, and "-1" after
        /// ClearCurrentPage when no row was read; PageLoad and SaveCurrentRecord copy it into
        /// j.ActiveCTLFileID.
        /// </summary>
        internal string LoadedControlPointFileID = "";

        internal ControlPointSettings(_Application app)
            : base(app)
        {
			// The application passed in is kept in j, and the data, settings and main-form calls
			// below go through it.
			j = app;
			
			// Required designer variable.
            InitializeComponent();

            // Set after InitializeComponent so Dpi scaling against 96 DPI replaces the designer's
            // Inherit mode; on a 192 DPI screen the layout doubles in size.
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

			// Limits typed project names to 66 characters.
			this.txtProjectName.MaxLength = 66;

			SetStandardControlEvents();
        }

		internal override void InitializeControl()
		{
			// Each list gets one item per comma-separated value, so "ft,m" under Units yields the
			// items "ft" and "m"; values are not trimmed. Each of the four settings nodes must
			// exist, because InnerText is read straight from the SelectSingleNode result, which is
			// null for a missing node.
			string[] items = new string[] { "" };
			items = j.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/ControlPointSettings/Units").InnerText.Split(',');
			foreach(string itm in items) { this.cboUnits.Items.Add(itm); }
			
			items = j.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/ControlPointSettings/StatePlaneCode").InnerText.Split(',');
			foreach(string itm in items) { this.cboStatePlane.Items.Add(itm); }

			items = j.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/ControlPointSettings/NAD").InnerText.Split(',');
			foreach(string itm in items) { this.cboNAD.Items.Add(itm); }

			items = j.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/ControlPointSettings/NGVD").InnerText.Split(',');
			foreach(string itm in items) { this.cboNGVD.Items.Add(itm); }

		}

        #region Overrides

		internal override void Activate(bool set_focus)
		{
			base.Activate(set_focus);
		}
		
        protected override void Control_GotFocus(object sender, EventArgs e)
        {
            base.Control_GotFocus(sender, e);
        }
        protected override void Control_LostFocus(object sender, EventArgs e)
        {
            Control c = sender as Control;
            if (c == null) { return; }
        }
        protected override bool MessageBar_KeyPress(string keychar)
        {
            // Returning true marks the key as handled; any other key returns false for the caller
            // to handle.
            switch (keychar)
            {
                case "\r":
                    {	// switchboard
                        // Shows the switchboard control and loads its desktop item without saving
                        // this page.
                        j.MainForm.ShowMobileControl("Switchboard", true);
                        j.MainForm.LoadDesktopInterfaceItem("Switchboard");
                        return true;
                    }
                case "0":
                    {	// save
                        PageSave();
                        return true;
                    }
                default:
                    return false;
            }
        }
        protected override void Control_KeyPress(KeyPressEventArgs e)
        {
            char keyChar = e.KeyChar;
            // Enter is kept away from the filter; other keys typed into the project name go to
            // TextBox_KeyPress_Filtered with digits, uppercase letters, hyphen and space as the
            // character set.
            if (keyChar != '\r')
            {
                if (txtProjectName.Focused)
                {
                    TextBox_KeyPress_Filtered(this.txtProjectName, e, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ- ");
                    return;
                }
            }
        }
		protected override void TextBox_TextChanged(object sender, EventArgs e)
		{
			// Re-checks the project name against the same character set whenever its text changes
			// while it has focus.
			if(txtProjectName.Focused)
			{
				TextBox_TextChanged_Filtered(this.txtProjectName, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ- ");
			}
		}
        #endregion

        #region Page Load/Save

        internal void PageLoad(string ctl_file_id_string)
        {
            SqlCeDataReader d = null;
            try
            {
                // Both IDs are cleared first, so an empty table or an exception leaves no stale
                // active ID for SaveCurrentRecord to update.
                LoadedControlPointFileID = "";
				j.ActiveCTLFileID = "";
				d = j.Data.ControlPointFiles.CreatePrimaryDataReader();
                // With no row the reader is disposed and the lists are emptied, and
                // ClearCurrentPage sets LoadedControlPointFileID to "-1" while j.ActiveCTLFileID
                // stays empty.
                if (j.Data.Read(d) == false)
                {
                    j.Data.CloseAndDispose(d);
                    ClearCurrentPage();
                    return;
                }

                LoadedControlPointFileID = j.Data.ControlPointFiles.GetString(d, "ID");
				j.ActiveCTLFileID = LoadedControlPointFileID;
				this.txtProjectName.Text = j.Data.ControlPointFiles.GetString(d, "ProjectName");
				this.cboStatePlane.Text = j.Data.ControlPointFiles.GetString(d, "StatePlaneCode");
				this.cboUnits.Text = j.Data.ControlPointFiles.GetString(d, "Units");
				this.cboNAD.Text = j.Data.ControlPointFiles.GetString(d, "NAD");
				this.cboNGVD.Text = j.Data.ControlPointFiles.GetString(d, "NGVD");
				
				j.Data.CloseAndDispose(d);
            }
            catch (Exception e)
            {
                // The reader is disposed on failure too, then the error text is shown.
                j.Data.CloseAndDispose(d);
                MessageBox.Show(e.Message);
            }
        }

        internal override void PageSave()
        {
            try
            {
            	// A failed check returns after IsPageSaveAllowed has already shown its message;
            	// "Saved" appears only when SaveCurrentRecord returns true.
            	if(!IsPageSaveAllowed()) { return;	}
            	if (SaveCurrentRecord()) SetMessageBarText("Saved");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Updates the row for ActiveCTLFileID if one exists, otherwise inserts a new row. Returns
        /// true only when the row was written.
        /// </summary>
        internal Boolean SaveCurrentRecord()
        {
            // location names the step reached, so the exception log records where a failure
            // happened.
            string location = "Save Initialize";
            Boolean saved = false;
            SqlCeResultSet rs = null;
            try
            {
                // PageLoading stays true while the row is written and is set back to false on each
                // exit path.
                j.MainForm.PageLoading = true;
                // Opens the row for j.ActiveCTLFileID; if rs.Read finds it, the fields are updated
                // in place, otherwise a fresh result set receives a new row.
                rs = j.Data.ControlPointFiles.CreatePrimaryResultSet(j.ActiveCTLFileID);
                if (rs != null)
                {
					if (rs.Read())
                    {
                        location = "Save Existing Data";
                        j.Data.ControlPointFiles.SetString(rs, "ProjectName", this.txtProjectName.Text);
                        j.Data.ControlPointFiles.SetString(rs, "Units", this.cboUnits.Text);
                        j.Data.ControlPointFiles.SetString(rs, "StatePlaneCode", this.cboStatePlane.Text);
                        j.Data.ControlPointFiles.SetString(rs, "NGVD", this.cboNGVD.Text);
                        j.Data.ControlPointFiles.SetString(rs, "NAD", this.cboNAD.Text);
                        location = "Commit Update of Existing Record";
                        rs.Update();
                    }
                    else
                    {
                        location = "Create New Record";
                        // The new result set replaces rs, so the first one is disposed here.
                        j.Data.CloseAndDispose(rs);
                        rs = j.Data.ControlPointFiles.CreatePrimaryResultSet();
                        SqlCeUpdatableRecord rec = rs.CreateRecord();
                        location = "Set New Record Values";
	                    j.Data.ControlPointFiles.SetString(rec, "ProjectName", this.txtProjectName.Text);
	                    j.Data.ControlPointFiles.SetString(rec, "Units", this.cboUnits.Text);
	                    j.Data.ControlPointFiles.SetString(rec, "StatePlaneCode", this.cboStatePlane.Text);
	                    j.Data.ControlPointFiles.SetString(rec, "NGVD", this.cboNGVD.Text);
	                    j.Data.ControlPointFiles.SetString(rec, "NAD", this.cboNAD.Text);
	                    location = "Commit New Record";
                        rs.Insert(rec, DbInsertOptions.PositionOnInsertedRow);
                        // The new ID becomes the active file too, so the next save updates this row.
                        this.LoadedControlPointFileID = j.Data.ControlPointFiles.GetString(rs, "ID");
                        j.ActiveCTLFileID = this.LoadedControlPointFileID;
                    }
                    location = "Cleanup";
                    j.Data.CloseAndDispose(rs);
                    saved = true;
                }
                else
                {
                    // A null result set writes nothing and returns false before the desktop item
                    // is reloaded.
                    SetMessageBarText("ERROR Not Saved!");
                    j.MainForm.PageLoading = false;
                    return false;
                }
            }
            catch (Exception e)
            {
                // On failure rs is disposed and the error is logged with the last location; saved
                // stays false, and the log call has its own catch so an error there is still
                // reported.
                j.Data.CloseAndDispose(rs);
                try
                {
                    j.PollingLog_AddExceptionLog(e.StackTrace, e.Message, "ControlPointSettings", "SaveCurrentRecord", location);
                    MessageBox.Show(e.Message);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception in error handling: " + ex.Message);
                }
            }
			// Reached after a success or a caught exception, so the desktop item is reloaded
			// either way.
			j.MainForm.PageLoading = false;
			j.MainForm.ReloadDesktopInterfaceItem();
			return saved;
        }
        
        private void ClearCurrentPage()
        {
            // "-1" marks that no row is loaded; the project name box keeps its text.
            LoadedControlPointFileID = "-1";
			this.cboUnits.Text = "";
			this.cboStatePlane.Text = "";
			this.cboNGVD.Text = "";
			this.cboNAD.Text = "";
        }
        
        /// <summary>
        /// Checks the lists in the order Units, State Plane, NAD, NGVD and reports only the first
        /// blank one: with Units "ft" and State Plane blank, the bar shows "State Plane Not Set!".
        /// Whitespace-only text counts as blank, and the project name is not checked.
        /// </summary>
        private bool IsPageSaveAllowed()
        {
			if(this.cboUnits.Text.Trim() == "")
			{
				SetMessageBarText("Units Not Set!");
				return false;
			}
			if(this.cboStatePlane.Text.Trim() == "")
			{
				SetMessageBarText("State Plane Not Set!");
				return false;
			}
			if(this.cboNAD.Text.Trim() == "")
			{
				SetMessageBarText("NAD Not Set!");
				return false;
			}
			if(this.cboNGVD.Text.Trim() == "")
			{
				SetMessageBarText("NGVD Not Set!");
				return false;
			}
            return true;
        }

        #endregion
    }
}
