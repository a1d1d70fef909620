/*
 * Shows one remark and adds new remarks to the record named by App.ActiveRemarkRefTable and
 * App.ActiveRemarkRefID. PageLoad fills the timestamp and text from the Remarks row with the given
 * ID, or clears both when none is found. PageSave inserts a new Remarks row every time and never
 * updates one. It links the row to the referenced record, and for an observation reading also to
 * App.ActiveObservationID. It then appends a tag describing the remark to App.OBSPages and loads
 * that tag in the main container. Message bar keys return to the switchboard, save, or step
 * through the OBS pages via App.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Drawing;
using System.Windows.Forms;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
    internal class Remark : _Common.Survey.MainForm.MobileControls._MobileControl
    {
        #region Controls/Components and Mobile Constructors

        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Label label2;
        protected System.Windows.Forms.TextBox txtRemarks;
        protected System.Windows.Forms.TextBox txtTimeStamp;
        protected _Application App;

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
            this.txtRemarks = new System.Windows.Forms.TextBox();
            this.txtTimeStamp = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(1, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 16);
            this.label2.Text = "R:";
            // 
            // txtRemarks
            // 
            this.txtRemarks.Location = new System.Drawing.Point(16, 25);
            this.txtRemarks.Multiline = true;
            this.txtRemarks.Name = "txtRemarks";
            this.txtRemarks.Size = new System.Drawing.Size(220, 136);
            this.txtRemarks.TabIndex = 1;
            this.txtRemarks.Tag = "R, Enter Remark";
            // 
            // txtTimeStamp
            // 
            this.txtTimeStamp.Location = new System.Drawing.Point(16, 2);
            this.txtTimeStamp.Name = "txtTimeStamp";
            this.txtTimeStamp.ReadOnly = true;
            this.txtTimeStamp.Size = new System.Drawing.Size(220, 21);
            this.txtTimeStamp.TabIndex = 0;
            this.txtTimeStamp.TabStop = false;
            // 
            // Remark
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.txtTimeStamp);
            this.Controls.Add(this.txtRemarks);
            this.Controls.Add(this.label2);
            this.Name = "Remark";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Empty until a load finds a row or a save inserts one; it then holds that row's ID, which
        /// a save also copies into App.ActiveRemarkID.
        /// </summary>
        internal string LoadedRemarkID = "";

        internal Remark(_Application app) : base(app)
        {
            App = app;

            // Required designer variable.
            InitializeComponent();

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            // Limits typed remarks to 118 characters.
            this.txtRemarks.MaxLength = 118;

            SetStandardControlEvents();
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
            base.Control_LostFocus(sender, e);
        }
        protected override bool MessageBar_KeyPress(string keychar)
        {
            // Enter returns to the switchboard, 1 and 2 step back and forward through the OBS
            // pages, and 0 saves; other keys return false for the caller.
            switch (keychar)
            {
                case "\r":
                    {	// switchboard
                        App.MainForm.ShowMobileControl("Switchboard", true);
                        App.MainForm.LoadDesktopInterfaceItem("Switchboard");
                        return true;
                    }
                case "1":
                    {	// page back
                        PageBack();
                        return true;
                    }
                case "2":
                    {	// page forward
                        PageForward();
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
        }

        #endregion

        #region Page Load/Save/Back/Forward

        internal void PageLoad(string remark_id_string)
        {
            SqlCeDataReader d = null;
            try
            {
                // Cleared first so a failed or empty read leaves no stale ID; it is set to
                // remark_id_string only once a row has been read.
                LoadedRemarkID = "";
                d = App.Data.Remarks.CreatePrimaryDataReader(remark_id_string);
                if (!App.Data.Read(d))
                {
                    LoadedRemarkID = "";
                    // clear form
                    txtTimeStamp.Text = "";
                    txtRemarks.Text = "";
                    App.Data.CloseAndDispose(d);
                    return;
                }
                LoadedRemarkID = remark_id_string;
                this.txtTimeStamp.Text = App.Data.Remarks.GetString(d, "TimeStamp");
                this.txtRemarks.Text = App.Data.Remarks.GetString(d, "Comment");
                App.Data.CloseAndDispose(d);
            }
            catch (Exception e)
            {
                App.Data.CloseAndDispose(d);
                MessageBox.Show(e.Message);
            }
        }

        internal override void PageSave()
        {
            string location = "Save Initialize";
            SqlCeResultSet rs = null;
            try
            {
                // Both checks run before PageLoading is set, so a blank table, or an ID of "" or
                // "-1", shows the error and writes nothing.
                if (App.ActiveRemarkRefTable == "")
                {
                    SetMessageBarText("ERROR No Record!");
                    return;
                }
                if ((App.ActiveRemarkRefID == "") || (App.ActiveRemarkRefID == "-1"))
                {
                    SetMessageBarText("ERROR No Record!");
                    return;
                }

                // PageLoading is set for the whole insert; the catch resets it on an exception.
                App.MainForm.PageLoading = true;

                // One timestamp string in the current culture's format is stored in the row and
                // later shown in txtTimeStamp, so both match.
                string timestamp = System.DateTime.Now.ToString();

                location = "Create Record";
                rs = App.Data.Remarks.CreatePrimaryResultSet();
                SqlCeUpdatableRecord rec = rs.CreateRecord();
                location = "Set Values";
                App.Data.Remarks.SetBoolean(rec, "OD99", false);
                App.Data.Remarks.SetDateTime(rec, "TimeStamp", timestamp);
                App.Data.Remarks.SetString(rec, "Comment", this.txtRemarks.Text);
                // The table ID and the record ID are joined as text before SetInteger gets them,
                // so table 3 and record 42 give "342". Observation readings use the same scheme
                // for the parent, with the observations table and App.ActiveObservationID; every
                // other table stores -1.
                App.Data.Remarks.SetInteger(rec, "XRef_ID", App.ActiveRemarkRefTable + App.ActiveRemarkRefID);
                if (App.ActiveRemarkRefTable == App.Data.ObservationReadings.TableID)
                {
                    App.Data.Remarks.SetInteger(rec, "XRef_Parent_ID", App.Data.Observations.TableID + App.ActiveObservationID);
                }
                else
                {
                    App.Data.Remarks.SetInteger(rec, "XRef_Parent_ID", (int)-1);
                }
                location = "Commit New Record";
                // PositionOnInsertedRow leaves rs on the new row so its generated ID can be read
                // next.
                rs.Insert(rec, DbInsertOptions.PositionOnInsertedRow);
                this.LoadedRemarkID = App.Data.Remarks.GetString(rs, "ID");
                App.ActiveRemarkID = LoadedRemarkID;
                location = "Cleanup";
                App.Data.CloseAndDispose(rs);

                // The tag names the referenced table and record plus the new remark ID, for
                // example "Setup:SetupID=42,RemarkID=7"; for a table other than the four checked
                // it stays empty, and that empty string is still added.
                string new_rem = "";
                location = "Add OBSPage Tag";
                if (App.ActiveRemarkRefTable == App.Data.Segments.TableID)
                {
                    new_rem = "Segment:SegmentID=" + App.ActiveRemarkRefID;
                    new_rem += ",RemarkID=" + App.ActiveRemarkID;
                }
                else if (App.ActiveRemarkRefTable == App.Data.Calibrations.TableID)
                {
                    new_rem = "Calibration:CalibrationID=" + App.ActiveRemarkRefID;
                    new_rem += ",RemarkID=" + App.ActiveRemarkID;
                }
                else if (App.ActiveRemarkRefTable == App.Data.Setups.TableID)
                {
                    new_rem = "Setup:SetupID=" + App.ActiveRemarkRefID;
                    new_rem += ",RemarkID=" + App.ActiveRemarkID;
                }
                else if (App.ActiveRemarkRefTable == App.Data.ObservationReadings.TableID)
                {
                    new_rem = "Observation:ObservationID=" + App.ActiveRemarkRefID;
                    new_rem += ",RemarkID=" + App.ActiveRemarkID;
                }
                // Add this item to the OBS Pages list and force the setting of the
                // Bookmark so the tag is loaded when the OBS Page is displayed.
                App.OBSPages.Add(new_rem);
                // With four pages the bookmark becomes 3, the index of the tag just added.
                App.OBSBookmark = App.OBSPages.Count - 1;
                location = "Update Display";
                SetMessageBarText("Saved");
                App.MainForm.PageLoading = false;

                // Refresh this display remarks list
                txtTimeStamp.Text = timestamp;
                // Reload OBS Page currently loaded in main container
                App.MainForm.LoadDesktopInterfaceItem(new_rem);

                // Focus returns to the message bar, ready for the next command key.
                txtMessageBar.Focus();
            }
            catch (Exception e)
            {
                // PageLoading is reset first; rs is disposed even if the insert failed, and
                // location tells the log which step threw.
                App.MainForm.PageLoading = false;
                App.Data.CloseAndDispose(rs);
                try
                {
                    App.PollingLog_AddExceptionLog(e.StackTrace, e.Message, "Remarks", "PageSave", location);
                    MessageBox.Show(e.Message);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception in error handling: " + ex.Message);
                }
            }

        }

        /// <summary>
        /// Paging goes through App, which holds OBSPages and OBSBookmark.
        /// </summary>
        internal override void PageBack()
        {
            App.OBSPageBack();
        }
        internal override void PageForward()
        {
            App.OBSPageForward();
        }

        #endregion
    }
}
