/*
 * Runs the level peg test page. Readings A and B come from setup 1 and readings C and D from setup
 * 2, each typed into one of four text boxes. Typing is limited to digits and a dot, and each
 * reading is reformatted or cleared when its box loses focus. PageLoad fills the boxes from a
 * stored test found by its ID. PageSave is started by the "0" key on the message bar: it checks
 * that a header and a calibration exist, that no test is stored yet for that calibration and that
 * all four boxes are filled. It then compares the rod differences of the two setups, inserts a new
 * record and shows the result on the message bar. LoadedLevelTestID carries the ID of the loaded
 * or inserted record into the interface string built after a save.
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
    #region Class MobileControl_LevelTest
    /// <summary>
    /// Overrides the focus, key and save hooks of the shared mobile control base, which also
    /// provides the filtering helpers, the message bar and ValidateLevelReading used below.
    /// </summary>
    internal class LevelTest : _Common.Survey.MainForm.MobileControls._MobileControl
    {
        /********************************************/
        #region Class Data
        private System.ComponentModel.IContainer components;
        #endregion Class Data
        /********************************************/

        /********************************************/
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// The four rod boxes map to columns as A to Setup1RodA, B to Setup1RodB, C to Setup2RodA
        /// and D to Setup2RodB, both when loading and when saving.
        /// </summary>
        protected System.Windows.Forms.TextBox txtRodA;
        private System.Windows.Forms.Label label3;
        protected System.Windows.Forms.TextBox txtRodC;
        private System.Windows.Forms.Label label4;
        protected System.Windows.Forms.TextBox txtRodB;
        private System.Windows.Forms.Label label5;
        protected System.Windows.Forms.TextBox txtRodD;

        /********************************************/
        internal string LoadedLevelTestID = "";

        /********************************************/
        #region CLASS CONSTRUCTOR / INITIALIZATION METHODS
        internal LevelTest(_Application app)
            : base(app)
        {
            // Stores the application passed in, and every handler below reaches data access,
            // formatting and the main form through it.
            this.j = app;

            InitializeComponent();

            // This is set after InitializeComponent, which sets AutoScaleMode to Inherit, so that
            // DPI scaling against a 96 DPI design takes effect; in the reverse order Inherit would
            // stay in force.
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            /*******************************************/
            this.txtRodA.MaxLength = 6;
            // Together with the line above, this caps every rod reading at six characters, so
            // 12.345 fits exactly but a seventh character cannot be entered.
            this.txtRodB.MaxLength = 6;
            this.txtRodC.MaxLength = 6;
            this.txtRodD.MaxLength = 6;

            /*******************************************/
            this.SetStandardControlEvents();
        }
        #endregion CLASS CONSTRUCTOR / INITIALIZATION METHODS

        #region CONTROL MANAGEMENT
        /**********************************************************************/
        internal override void Activate(bool set_focus)
        {
            base.Activate(set_focus);
        }
        protected override void Control_GotFocus(System.Object sender, System.EventArgs e)
        {
            base.Control_GotFocus(sender, e);
        }
        /// <summary>
        /// Only the four rod boxes are handled, each in the same way: trim the text, leave empty
        /// text empty, keep a valid reading reformatted by DisplayDistanceAndType with argument 3,
        /// or clear an invalid one so that the completeness check in IsPageSaveAllowed later
        /// refuses the save.
        /// </summary>
        protected override void Control_LostFocus(System.Object sender, System.EventArgs e)
        {
            System.Windows.Forms.Control c = sender as System.Windows.Forms.Control;
            if (c == null) return;
            switch (c.Name)
            {
                case "txtRodA":
                    {
                        // The trimmed text is written back first, so the box never keeps
                        // surrounding spaces, even when it ends up empty.
                        this.txtRodA.Text = this.txtRodA.Text.Trim();
                        string s = this.txtRodA.Text;
                        // Empty input is neither validated nor formatted.
                        if (s != "")
                        {
                            if (this.ValidateLevelReading(s) == true)
                            {
                                this.txtRodA.Text =
                                    j.FormatMethods.DisplayDistanceAndType(s, 3);
                            }
                            else
                            {
                                // An invalid reading is wiped instead of kept, so it can never
                                // reach PageSave as typed.
                                this.txtRodA.Text = "";
                            }
                        }
                    }
                    break;
                case "txtRodB":
                    {
                        // Same steps as for txtRodA, applied to reading B; C and D below follow
                        // the same pattern.
                        this.txtRodB.Text = this.txtRodB.Text.Trim();
                        string s = this.txtRodB.Text;
                        if (s != "")
                        {
                            if (this.ValidateLevelReading(s) == true)
                            {
                                this.txtRodB.Text =
                                    j.FormatMethods.DisplayDistanceAndType(s, 3);
                            }
                            else
                            {
                                this.txtRodB.Text = "";
                            }
                        }
                    }
                    break;
                case "txtRodC":
                    {
                        this.txtRodC.Text = this.txtRodC.Text.Trim();
                        string s = this.txtRodC.Text;
                        if (s != "")
                        {
                            if (this.ValidateLevelReading(s) == true)
                            {
                                this.txtRodC.Text =
                                    j.FormatMethods.DisplayDistanceAndType(s, 3);
                            }
                            else
                            {
                                this.txtRodC.Text = "";
                            }
                        }
                    }
                    break;
                case "txtRodD":
                    {
                        this.txtRodD.Text = this.txtRodD.Text.Trim();
                        string s = this.txtRodD.Text;
                        if (s != "")
                        {
                            if (this.ValidateLevelReading(s) == true)
                            {
                                this.txtRodD.Text =
                                    j.FormatMethods.DisplayDistanceAndType(s, 3);
                            }
                            else
                            {
                                this.txtRodD.Text = "";
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /**********************************************************************/
        protected override bool MessageBar_KeyPress(string keychar)//override the MessageBar, KeyPress event
        {
            // Enter on the message bar leaves the page by showing the Switchboard control and
            // loading the Switchboard interface item, and it returns true.
            if (keychar == '\r'.ToString())
            {
                j.MainForm.ShowMobileControl(
                    "Switchboard", true);
                j.MainForm.LoadDesktopInterfaceItem("Switchboard");
                return true;
            }
            switch (keychar)
            {
                // On this page only "0" has an action, which is to save. Any other key falls
                // through and returns false.
                case "0":
                    this.PageSave();
                    return true;
                default:
                    break;
            }
            return false;
        }
        protected override void Control_KeyPress(System.Windows.Forms.KeyPressEventArgs e)
        {
            // Enter returns before any filtering, so it is never tested against the digit set.
            if (e.KeyChar == '\r')
            {
                return;
            }
            // Only the focused rod box is filtered, to digits and a dot. The checks stop at the
            // first focused box, and nothing is filtered when no rod box has focus.
            if (this.txtRodA.Focused == true)
            {
                TextBox_KeyPress_Filtered(this.txtRodA, e, "0123456789.");
                return;
            }
            if (this.txtRodB.Focused == true)
            {
                TextBox_KeyPress_Filtered(this.txtRodB, e, "0123456789.");
                return;
            }
            if (this.txtRodC.Focused == true)
            {
                TextBox_KeyPress_Filtered(this.txtRodC, e, "0123456789.");
                return;
            }
            if (this.txtRodD.Focused == true)
            {
                TextBox_KeyPress_Filtered(this.txtRodD, e, "0123456789.");
                return;
            }
        }
        protected override void TextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Applies the same digits-and-dot set to the focused rod box whenever its text
            // changes, not only on key presses.
            if (this.txtRodA.Focused == true)
            {
                TextBox_TextChanged_Filtered(this.txtRodA, "0123456789.");
                return;
            }
            if (this.txtRodB.Focused == true)
            {
                TextBox_TextChanged_Filtered(this.txtRodB, "0123456789.");
                return;
            }
            if (this.txtRodC.Focused == true)
            {
                TextBox_TextChanged_Filtered(this.txtRodC, "0123456789.");
                return;
            }
            if (this.txtRodD.Focused == true)
            {
                TextBox_TextChanged_Filtered(this.txtRodD, "0123456789.");
                return;
            }
        }


        /**********************************************************************/
        internal void PageLoad(string level_id_string)
        {
            try
            {
                // The ID is cleared before the lookup, so a missing record or an exception leaves
                // no stale ID from an earlier load.
                this.LoadedLevelTestID = "";
                SqlCeDataReader dr_levels = this.j.Data.LevelTests.CreatePrimaryDataReader(
                    level_id_string);
                // If no record matches, all four boxes are emptied and the page shows a blank
                // test.
                if (this.j.Data.Read(dr_levels) == false)
                {
                    this.LoadedLevelTestID = "";
                    this.txtRodA.Text = "";
                    this.txtRodB.Text = "";
                    this.txtRodC.Text = "";
                    this.txtRodD.Text = "";
                    return;
                }
                else
                {
                    // The boxes are filled from the setup columns (A and B from Setup1RodA and
                    // Setup1RodB, C and D from Setup2RodA and Setup2RodB), each formatted the same
                    // way as on focus loss.
                    this.LoadedLevelTestID = level_id_string;
                    this.txtRodA.Text = this.j.FormatMethods.DisplayDistanceAndType(
                        this.j.Data.LevelTests.GetString(dr_levels,
                        "Setup1RodA"),3);
                    this.txtRodB.Text = this.j.FormatMethods.DisplayDistanceAndType(
                        this.j.Data.LevelTests.GetString(dr_levels,
                        "Setup1RodB"),3);
                    this.txtRodC.Text = this.j.FormatMethods.DisplayDistanceAndType(
                        this.j.Data.LevelTests.GetString(dr_levels,
                        "Setup2RodA"),3);
                    this.txtRodD.Text = this.j.FormatMethods.DisplayDistanceAndType(
                        this.j.Data.LevelTests.GetString(dr_levels,
                        "Setup2RodB"),3);
                    this.j.Data.CloseAndDispose(dr_levels);
                }
            }
            catch (System.Exception ex) {System.Windows.Forms.MessageBox.Show(ex.Message);}
        }
        /// <summary>
        /// The steps run in a fixed order: permission checks, parsing, result calculation, insert,
        /// then interface refresh. Each early return happens before any database write.
        /// </summary>
        internal override void PageSave()
        {
            // gggg names the current step and is passed to the exception log, so a logged failure
            // shows how far the save got.
            string gggg = "Save Initialize";
            try
            {
                if (this.IsPageSaveAllowed(this.j.ActiveSegmentID,
                    this.j.ActiveCalibrationID) == false)
                {
                    return;
                }
                double Setup1RodA = 0.0;
                double Setup1RodB = 0.0;
                double Setup2RodA = 0.0;
                double Setup2RodB = 0.0;
                gggg = "Try Parse Values";
                // All four boxes must parse as doubles. The first one that fails ends the save
                // without a message, because IsPageSaveAllowed only checked that the boxes are
                // non-empty.
                if (this.j.FormatMethods.DoubleTryParse(this.txtRodA.Text, out Setup1RodA) == false)
                {
                    return;
                }
                if (this.j.FormatMethods.DoubleTryParse(this.txtRodB.Text, out Setup1RodB) == false)
                {
                    return;
                }
                if (this.j.FormatMethods.DoubleTryParse(this.txtRodC.Text, out Setup2RodA) == false)
                {
                    return;
                }
                if (this.j.FormatMethods.DoubleTryParse(this.txtRodD.Text, out Setup2RodB) == false)
                {
                    return;
                }
                gggg = "Calculate Results";
                //Setup 1: A: 5.423, B: 2.677
                //Setup 2: C: 5.424, D: 2.646
                //Setup 1 closer in = B - A = 2.746
                //Setup 2 closer in = D - C = 2.722
                double Setup1 = Setup1RodB - Setup1RodA; //2.746
                double Setup2 = Setup2RodB - Setup2RodA; //2.722
                // SetC is reading C shifted by setup 1's difference. It appears only in the result
                // text and is never stored.
                double SetC = Setup2RodA + Setup1; // C = 5.424 + 2.746 = 8.340
                // Worked example: A 1.500 and B 1.200 give Setup1 -0.300, and C 1.600 and D 1.302
                // give Setup2 -0.298. The error of 0.002 is at least 0.0005, so the text shows
                // SetC, which is 1.600 + -0.300, about 1.300. With D at 1.3004, Setup2 would be
                // -0.2996 and the error 0.0004, giving "Peg Test OK".
                double error = Math.Abs(Setup1 - Setup2);
                string results_text = "";
                // The threshold is inclusive, so an error of exactly 0.0005 still produces the
                // "Set D to" text.
                if (error >= 0.0005)
                {
                    results_text = "Set D to " + SetC.ToString();
                }
                else
                {
                    results_text = "Peg Test OK";
                }
                gggg = "Prepare Save";
                // PageLoading is raised before the result set is opened and lowered only after it
                // has been closed and disposed.
                this.j.MainForm.PageLoading = true;

                SqlCeResultSet rs_leveltests = this.j.Data.LevelTests.CreatePrimaryResultSet();
                // A new record is always created and no existing test is updated;
                // IsPageSaveAllowed refuses once a test exists for the calibration.
                SqlCeUpdatableRecord record = rs_leveltests.CreateRecord();

                gggg = "Set Record Values";
                this.j.Data.LevelTests.SetInteger(record,
                    "Calibration_ID", this.j.ActiveCalibrationID);
                this.j.Data.LevelTests.SetDateTime(record,
                    "TimeStamp", DateTime.Now);
                // SetDouble receives the raw box text, not the parsed doubles. The parsed values
                // serve only the result calculation.
                this.j.Data.LevelTests.SetDouble(record,
                    "Setup1RodA", this.txtRodA.Text);
                this.j.Data.LevelTests.SetDouble(record,
                    "Setup1RodB", this.txtRodB.Text);
                this.j.Data.LevelTests.SetDouble(record,
                    "Setup2RodA", this.txtRodC.Text);
                this.j.Data.LevelTests.SetDouble(record,
                    "Setup2RodB", this.txtRodD.Text);
                gggg = "Commit New Record";
                // PositionOnInsertedRow leaves the result set on the new row, so its ID, which was
                // not set above, can be read on the next line.
                rs_leveltests.Insert(record, 
                    DbInsertOptions.PositionOnInsertedRow);
                this.LoadedLevelTestID = 
                    this.j.Data.LevelTests.GetString(rs_leveltests,"ID");

                gggg = "Clean up";
                this.j.Data.CloseAndDispose(rs_leveltests);

                // Clears the pending test mode once the test is stored.
                this.j.ActiveTestModePending = "";

                this.j.MainForm.PageLoading = false;

                gggg = "Update interface";
                // Builds a string such as "Calibration:CalibrationID=12,LevelTestID=40", which
                // loads the calibration interface item pointing at the new test.
                string sss = "Calibration:CalibrationID=" + this.j.ActiveCalibrationID;
                sss += ",LevelTestID=" + this.LoadedLevelTestID;
                j.MainForm.LoadDesktopInterfaceItem(sss);

                // Focus moves to the message bar before the result text is set, so the outcome
                // appears where the next key, such as Enter, is typed.
                this.txtMessageBar.Focus();
                this.SetMessageBarText(results_text);
            }
            catch (System.Exception ex)
            {
                try
                {
                    // Logs the step label along with the exception. The nested catch keeps a
                    // failure during logging from escaping the handler.
                    this.j.PollingLog_AddExceptionLog(
                        ex.StackTrace, ex.Message,
                        "LevelTest", "PageSave", gggg);
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
                catch (System.Exception exx)
                {
                    System.Windows.Forms.MessageBox.Show(
                        "Exception in error handling: " + exx.Message);
                }
            }
        }
        /// <summary>
        /// Checks run in order and stop at the first failure, which leaves a note on the message
        /// bar: a header segment, a calibration, no stored test for that calibration, then four
        /// non-empty boxes after trimming. Both "" and "-1" count as a missing ID.
        /// </summary>
        private bool IsPageSaveAllowed(string segment_id, string calibration_id)
        {
            if (segment_id == "" || segment_id == "-1")
            {
                this.SetMessageBarText("ERROR No Header!");
                return false;
            }
            if (calibration_id == "" || calibration_id == "-1")
            {
                this.SetMessageBarText("No Calibration!");
                return false;
            }

            // Any record found under IDX_Calibration_ID for this calibration means the test is
            // already done, which limits each calibration to one level test.
            SqlCeDataReader dr_levels = this.j.Data.LevelTests.CreateDataReader(
                "IDX_Calibration_ID", calibration_id);
            if (this.j.Data.Read(dr_levels) == true)
            {
                this.j.Data.CloseAndDispose(dr_levels);
                this.SetMessageBarText("Test complete.");
                return false;
            }
            string texta = this.txtRodA.Text.Trim();
            string textb = this.txtRodB.Text.Trim();
            string textc = this.txtRodC.Text.Trim();
            string textd = this.txtRodD.Text.Trim();

            if (texta == "" || textb == "" || textc == "" || textd == "")
            {
                this.SetMessageBarText("Incomplete Data!");
                return false;
            }
            return true;
        }
        /**********************************************************************/
        #endregion CONTROL MANAGEMENT

        /**********************************************************************/
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when disposing is true, not on the finalizer path.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Lays the boxes out in two rows, A and B on top and C and D below, with tab order A, B,
        /// C, D. Each Tag holds the field's letter and a question-style label. The Inherit scale
        /// mode set here is replaced in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.txtRodA = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtRodC = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtRodB = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtRodD = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(1, 4);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 16);
            this.label2.Text = "A:";
            // 
            // txtRodA
            // 
            this.txtRodA.Location = new System.Drawing.Point(16, 2);
            this.txtRodA.Name = "txtRodA";
            this.txtRodA.Size = new System.Drawing.Size(94, 21);
            this.txtRodA.TabIndex = 0;
            this.txtRodA.Tag = "A, Setup 1: Rod A?";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(1, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(20, 16);
            this.label3.Text = "C:";
            // 
            // txtRodC
            // 
            this.txtRodC.Location = new System.Drawing.Point(16, 25);
            this.txtRodC.Name = "txtRodC";
            this.txtRodC.Size = new System.Drawing.Size(94, 21);
            this.txtRodC.TabIndex = 2;
            this.txtRodC.Tag = "C, Setup 2: Rod A?";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(126, 4);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(20, 16);
            this.label4.Text = "B:";
            // 
            // txtRodB
            // 
            this.txtRodB.Location = new System.Drawing.Point(142, 2);
            this.txtRodB.Name = "txtRodB";
            this.txtRodB.Size = new System.Drawing.Size(94, 21);
            this.txtRodB.TabIndex = 1;
            this.txtRodB.Tag = "B, Setup 1: Rod B?";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(126, 27);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(20, 16);
            this.label5.Text = "D:";
            // 
            // txtRodD
            // 
            this.txtRodD.Location = new System.Drawing.Point(142, 25);
            this.txtRodD.Name = "txtRodD";
            this.txtRodD.Size = new System.Drawing.Size(94, 21);
            this.txtRodD.TabIndex = 3;
            this.txtRodD.Tag = "D, Setup 2: Rod B?";
            // 
            // LevelTest
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.txtRodD);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtRodB);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtRodC);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtRodA);
            this.Controls.Add(this.label2);
            this.Name = "LevelTest";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);
        }
    }
    #endregion Class MobileControl_LevelTest
}
