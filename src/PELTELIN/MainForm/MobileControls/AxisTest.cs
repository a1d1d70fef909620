/*
 * Records and evaluates a two-face axis test for the active calibration. Each shot's horizontal
 * and vertical angles, typed in or read through Polling, are saved as an AxisTests row, with a
 * telescope face derived from the vertical angle. Shots in the first face make an observation
 * counter go up, and after the face switches the counter goes down. UpdateObservationCounter
 * rebuilds that counter from the stored rows after every load and save. When both faces hold the
 * same number of shots, CalculateAxisResults averages each face, derives standard deviations and
 * horizontal and vertical collimation, shows them on the result labels and writes them as a remark
 * against the calibration. Observation_Counter, Count_Increment and Current_Telescope_Face are
 * shared by PageSave, the focus handler and the counter rebuild.
 */
using System;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Data.SqlClient;
using _Common;
using _Common.Survey;

using _Common.Survey.Polling;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls {
    /// <summary>
    /// 200803.01 ~ Formulated initial version.
    /// </summary>
    internal class AxisTest : _Common.Survey.MainForm.MobileControls._MobileControl {
        /// <summary>
        /// Id of the AxisTests row last shown by PageLoad or inserted by PageSave, and "" when
        /// PageLoad finds no row. PageSave puts it in the descriptor it sends to the main form.
        /// </summary>
        internal string LoadedAxisTestID = "";
        /// <summary>
        /// Same object that is passed to the base constructor, used here for data access,
        /// formatting, navigation and the active test state.
        /// </summary>
        protected _Application App;
        // Observation Counter Variables
        private int Observation_Counter;
        private string Current_Telescope_Face = ""; // initial -> ""
        /// <summary>
        /// Stays +1 while shots build up in the first face and becomes -1 once the face has
        /// switched, so the counter walks back toward zero.
        /// </summary>
        private int Count_Increment = 1; // initial -> 1, (+/-)

        #region Global Object Variables
        /// <summary>
        /// Non-null only while a reading is in progress; PagePoll refuses to start a second one,
        /// and every cancel or finish path sets it back to null.
        /// </summary>
        private _Common.Survey.Polling.Polling Polling;
        #endregion

        #region "Windows Form Designer generated code "

        //Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.
        //Do not modify it using the code editor.
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The lbl result labels start blank, are filled only by CalculateAxisResults and are
        /// blanked again by ClearTestResults.
        /// </summary>
        private System.Windows.Forms.Label label2;
        protected System.Windows.Forms.TextBox txtHorizontal;
        private System.Windows.Forms.Label label3;
        protected System.Windows.Forms.TextBox txtNumber;
        private System.Windows.Forms.Label label4;
        protected System.Windows.Forms.TextBox txtVertical;
        private System.Windows.Forms.Label label5;
        protected System.Windows.Forms.TextBox txtTelescopeFace;
        private System.Windows.Forms.Label lblTest;
        private System.Windows.Forms.Label lblCount;
        private System.Windows.Forms.Label lblVR;
        private System.Windows.Forms.Label lblCorH;
        private System.Windows.Forms.Label lblHR;
        private System.Windows.Forms.Label lblHD;
        private System.Windows.Forms.Label lblVD;
        private System.Windows.Forms.Label lblHDSD;
        private System.Windows.Forms.Label lblHRSD;
        private System.Windows.Forms.Label lblVDSD;
        private System.Windows.Forms.Label lblVRSD;
        private System.Windows.Forms.Label lblCorV;

        /// <summary>
        /// Positions and sizes are in pixels, written in hex (0x10 is 16). txtNumber and
        /// txtTelescopeFace are read-only because the counter and the face are computed rather than
        /// typed.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent() {
            this.label2 = new System.Windows.Forms.Label();
            this.txtHorizontal = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtNumber = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtVertical = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtTelescopeFace = new System.Windows.Forms.TextBox();
            this.lblTest = new System.Windows.Forms.Label();
            this.lblCount = new System.Windows.Forms.Label();
            this.lblVR = new System.Windows.Forms.Label();
            this.lblCorH = new System.Windows.Forms.Label();
            this.lblHR = new System.Windows.Forms.Label();
            this.lblHD = new System.Windows.Forms.Label();
            this.lblVD = new System.Windows.Forms.Label();
            this.lblHDSD = new System.Windows.Forms.Label();
            this.lblHRSD = new System.Windows.Forms.Label();
            this.lblVDSD = new System.Windows.Forms.Label();
            this.lblVRSD = new System.Windows.Forms.Label();
            this.lblCorV = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // label2
            this.label2.Location = new System.Drawing.Point(0x1, 0x4);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0x14, 0x10);
            this.label2.Text = "H:";
            // txtHorizontal
            this.txtHorizontal.Location = new System.Drawing.Point(0x10, 0x2);
            this.txtHorizontal.Name = "txtHorizontal";
            this.txtHorizontal.Size = new System.Drawing.Size(0x5e, 0x15);
            this.txtHorizontal.TabIndex = 0;
            this.txtHorizontal.Tag = "H, H Direction = ?";
            // label3
            this.label3.Location = new System.Drawing.Point(0x7d, 0x4);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(0x14, 0x10);
            this.label3.Text = "N:";
            // txtNumber
            this.txtNumber.Location = new System.Drawing.Point(0x8e, 0x2);
            this.txtNumber.Name = "txtNumber";
            this.txtNumber.ReadOnly = true;
            this.txtNumber.Size = new System.Drawing.Size(0x3c, 0x15);
            this.txtNumber.TabIndex = 1;
            this.txtNumber.Tag = "N, Observation Number";
            // label4
            this.label4.Location = new System.Drawing.Point(0x1, 0x1b);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(0x14, 0x10);
            this.label4.Text = "V:";
            // txtVertical
            this.txtVertical.Location = new System.Drawing.Point(0x10, 0x19);
            this.txtVertical.Name = "txtVertical";
            this.txtVertical.Size = new System.Drawing.Size(0x5e, 0x15);
            this.txtVertical.TabIndex = 2;
            this.txtVertical.Tag = "V, V Direction = ?";
            // label5
            this.label5.Location = new System.Drawing.Point(0x7e, 0x1b);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(0x14, 0x10);
            this.label5.Text = "I:";
            // txtTelescopeFace
            this.txtTelescopeFace.Location = new System.Drawing.Point(0x8e, 0x19);
            this.txtTelescopeFace.Name = "txtTelescopeFace";
            this.txtTelescopeFace.ReadOnly = true;
            this.txtTelescopeFace.Size = new System.Drawing.Size(0x3c, 0x15);
            this.txtTelescopeFace.TabIndex = 3;
            this.txtTelescopeFace.Tag = "I, Telescope Face";
            // lblTest
            this.lblTest.Location = new System.Drawing.Point(0xe, 0x39);
            this.lblTest.Name = "lblTest";
            this.lblTest.Size = new System.Drawing.Size(0x64, 0x13);
            // lblCount
            this.lblCount.Location = new System.Drawing.Point(0x8d, 0x38);
            this.lblCount.Name = "lblCount";
            this.lblCount.Size = new System.Drawing.Size(0x45, 0x14);
            // lblVR
            this.lblVR.Location = new System.Drawing.Point(0xe, 0x7b);
            this.lblVR.Name = "lblVR";
            this.lblVR.Size = new System.Drawing.Size(0x76, 0x14);
            // lblCorH
            this.lblCorH.Location = new System.Drawing.Point(0xe, 0x89);
            this.lblCorH.Name = "lblCorH";
            this.lblCorH.Size = new System.Drawing.Size(0x76, 0x14);
            // lblHR
            this.lblHR.Location = new System.Drawing.Point(0xe, 0x5e);
            this.lblHR.Name = "lblHR";
            this.lblHR.Size = new System.Drawing.Size(0x76, 0x14);
            // lblHD
            this.lblHD.Location = new System.Drawing.Point(0xe, 0x4f);
            this.lblHD.Name = "lblHD";
            this.lblHD.Size = new System.Drawing.Size(0x76, 0x14);
            // lblVD
            this.lblVD.Location = new System.Drawing.Point(0xe, 0x6c);
            this.lblVD.Name = "lblVD";
            this.lblVD.Size = new System.Drawing.Size(0x76, 0x14);
            // lblHDSD
            this.lblHDSD.Location = new System.Drawing.Point(0x8d, 0x4f);
            this.lblHDSD.Name = "lblHDSD";
            this.lblHDSD.Size = new System.Drawing.Size(90, 20);
            // lblHRSD
            this.lblHRSD.Location = new System.Drawing.Point(0x8d, 0x5e);
            this.lblHRSD.Name = "lblHRSD";
            this.lblHRSD.Size = new System.Drawing.Size(90, 20);
            // lblVDSD
            this.lblVDSD.Location = new System.Drawing.Point(0x8d, 0x6c);
            this.lblVDSD.Name = "lblVDSD";
            this.lblVDSD.Size = new System.Drawing.Size(90, 20);
            // lblVRSD
            this.lblVRSD.Location = new System.Drawing.Point(0x8d, 0x7b);
            this.lblVRSD.Name = "lblVRSD";
            this.lblVRSD.Size = new System.Drawing.Size(90, 20);
            // lblCorV
            this.lblCorV.Location = new System.Drawing.Point(0x8d, 0x89);
            this.lblCorV.Name = "lblCorV";
            this.lblCorV.Size = new System.Drawing.Size(90, 20);
            // AxisTest
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.lblCorV);
            this.Controls.Add(this.lblVRSD);
            this.Controls.Add(this.lblVDSD);
            this.Controls.Add(this.lblHRSD);
            this.Controls.Add(this.lblHDSD);
            this.Controls.Add(this.lblCorH);
            this.Controls.Add(this.lblVR);
            this.Controls.Add(this.lblCount);
            this.Controls.Add(this.txtTelescopeFace);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtVertical);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtNumber);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtHorizontal);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblVD);
            this.Controls.Add(this.lblHR);
            this.Controls.Add(this.lblHD);
            this.Controls.Add(this.lblTest);
            this.Name = "AxisTest";
            this.Size = new System.Drawing.Size(0xee, 0xbc);
            this.ResumeLayout(false);
        }

        #endregion

        internal AxisTest(_Application app)
            : base(app) {
            //This call is required by the Windows Form Designer.
            App = app;
            InitializeComponent();
            // Replaces the Inherit scale mode set inside InitializeComponent, so the control
            // scales by font against a 96 dpi design baseline; this must come after
            // InitializeComponent or it would be overwritten.
            this.AutoScaleDimensions = new System.Drawing.SizeF(96, 96);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            // Repeats the read-only settings from InitializeComponent; only code writes the
            // counter and face boxes.
            txtNumber.ReadOnly = true;
            txtTelescopeFace.ReadOnly = true;

            // Handle all 'standard' control events
            SetStandardControlEvents();
        }

        /// <summary>
        /// Adds nothing to the base activation.
        /// </summary>
        internal override void Activate(bool set_focus) {
            base.Activate(set_focus);
        }

        protected override void Control_GotFocus(object sender, System.EventArgs e) {
            // With AXIS active and nothing pending the test counts as finished, so any control
            // gaining focus hands focus to the message bar with "Test Complete!" and no further
            // input is taken; the Focused check keeps the message bar from triggering this on
            // itself.
            if (!txtMessageBar.Focused && App.ActiveTestMode == "AXIS" && App.ActiveTestModePending == "") {
                MessageBarErrorMessage = "Test Complete!";
                txtMessageBar.Focus();
            }
            else {
                base.Control_GotFocus(sender, e);
            }
        }

        protected override void Control_LostFocus(object sender, System.EventArgs e) {
            // Only the two angle boxes react; any other control, or a sender that is not a
            // Control, is ignored.
            Control control_sent = sender as Control;
            if (control_sent == null) {
                return;
            }
            switch (control_sent.Name) {
                case "txtHorizontal":
                    string horizontal_display = txtHorizontal.Text.Trim();
                    // Default Format and Validity
                    if (horizontal_display != "") {
                        // An empty box is left empty; otherwise the typed text is replaced by its
                        // normalised angle display.
                        txtHorizontal.Text = App.FormatMethods.GetValidAngleDisplay(horizontal_display);
                    }
                    return;

                case "txtVertical":
                    string vertical_display = txtVertical.Text.Trim();
                    // Default Format and Validity
                    if (vertical_display != "") {
                        txtVertical.Text = App.FormatMethods.GetValidAngleDisplay(vertical_display);
                        // The face is taken from the raw typed text, not from the reformatted
                        // display written on the line above.
                        txtTelescopeFace.Text = App.FormatMethods.GetTelescopeFaceFromAngle(vertical_display);
                        // While counting down, a shot in the other face only raises a warning
                        // here; PageSave is what rejects it.
                        if (Current_Telescope_Face != "" && Count_Increment < 0 && txtTelescopeFace.Text != Current_Telescope_Face) {
                            MessageBarErrorMessage = "Shot Must Be '" + Current_Telescope_Face + "'";
                        }
                    }
                    return;
            }
        }

        protected override bool MessageBar_KeyPress(string keychar) {
            // Enter returns to the Switchboard, "0" saves and "9" reads the instrument; true means
            // the key was consumed, and any other key returns false.
            if (keychar == ((char)13).ToString()) {
                App.MainForm.ShowMobileControl("Switchboard", true);
                App.MainForm.LoadDesktopInterfaceItem("Switchboard");
                return true;
            }
            switch (keychar) {
                case "0":
                    PageSave();
                    return true;

                case "9":
                    PagePoll();
                    return true;
            }
            return false;
        }

        protected override void Control_KeyPress(KeyPressEventArgs e) {
            // Enter passes through untouched. Other keys are limited to digits, dot and space in
            // the two angle boxes, the characters used in a "deg min sec" entry.
            switch (e.KeyChar) {
                case (char)13:
                    break;

                default:
                    if (txtHorizontal.Focused) {
                        TextBox_KeyPress_Filtered(txtHorizontal, e, "0123456789. ");
                    }
                    else {
                        if (txtVertical.Focused) {
                            TextBox_KeyPress_Filtered(txtVertical, e, "0123456789. ");
                        }
                    }
                    break;
            }
        }

        protected override void TextBox_TextChanged(object sender, System.EventArgs e) {
            // Applies the same character set as Control_KeyPress to text changes in whichever
            // angle box has focus.
            if (txtHorizontal.Focused) {
                TextBox_TextChanged_Filtered(txtHorizontal, "0123456789. ");
            }
            else if (txtVertical.Focused) {
                TextBox_TextChanged_Filtered(txtVertical, "0123456789. ");
            }
        }

        /// <summary>
        /// Shows a stored shot by id. An unknown id clears all four boxes and LoadedAxisTestID. The
        /// counter is then rebuilt from every row of the calibration, not from this row alone.
        /// </summary>
        internal void PageLoad(string axis_id_string) {
            try {
                LoadedAxisTestID = "";
                SqlCeDataReader axistests_reader = App.Data.AxisTests.CreatePrimaryDataReader(axis_id_string);
                if (App.Data.Read(axistests_reader) == false) {
                    App.Data.CloseAndDispose(axistests_reader);
                    LoadedAxisTestID = "";
                    txtHorizontal.Text = "";
                    txtVertical.Text = "";
                    txtNumber.Text = "";
                    txtTelescopeFace.Text = "";
                    return;
                }
                LoadedAxisTestID = axis_id_string;
                // Cleared here and refilled by UpdateObservationCounter at the end.
                txtNumber.Text = "";
                string deg;
                string min;
                string sec;
                deg = App.Data.AxisTests.GetString(axistests_reader, "HorizDeg");
                min = App.Data.AxisTests.GetString(axistests_reader, "HorizMin");
                sec = App.Data.AxisTests.GetString(axistests_reader, "HorizSec");
                // The three columns are joined with spaces, so 10, 5 and 20.5 become "10 5 20.5"
                // before formatting.
                txtHorizontal.Text = App.FormatMethods.GetValidAngleDisplay(deg + " " + min + " " + sec);

                deg = App.Data.AxisTests.GetString(axistests_reader, "VertDeg");
                min = App.Data.AxisTests.GetString(axistests_reader, "VertMin");
                sec = App.Data.AxisTests.GetString(axistests_reader, "VertSec");
                txtVertical.Text = App.FormatMethods.GetValidAngleDisplay(deg + " " + min + " " + sec);
                txtTelescopeFace.Text = App.Data.AxisTests.GetString(axistests_reader, "TelescopeOrient");
                App.Data.CloseAndDispose(axistests_reader);
                UpdateObservationCounter();
            }
            catch (System.Exception e) {
                // Any failure while reading is only shown in a message box and is not logged.
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Checks the face sequence, inserts one AxisTests row and rebuilds the counter from the
        /// table. When both faces then hold equal counts it runs CalculateAxisResults. log_message
        /// names the current step so that a failure is logged with the place it happened.
        /// </summary>
        internal override void PageSave() {
            string log_message = "Save Initialize";
            try {
                // Once the test has finished (AXIS active, nothing pending), no more shots are
                // stored.
                if (App.ActiveTestMode == "AXIS" && App.ActiveTestModePending == "") {
                    SetMessageBarText("Test Complete!");
                    return;
                }

                string calibration_id_string = App.ActiveCalibrationID;
                // Both "" and "-1" mean that no calibration is selected.
                if (calibration_id_string == "" || calibration_id_string == "-1") {
                    SetMessageBarText("No Calibration!");
                    return;
                }

                int hdeg = 0;
                int hmin = 0;
                double hsec = 0;
                log_message = "Validation";

                // 200803.01 ~ Added for global Observation counting, the measurments will break
                // if the telescope is in the same face.
                if (Current_Telescope_Face != "") {
                    // While counting down, only shots in the current face are accepted; a shot in
                    // the other face is refused before anything is written.
                    if (Count_Increment < 0 && txtTelescopeFace.Text != Current_Telescope_Face) {
                        MessageBarErrorMessage = "Shot Must Be '" + Current_Telescope_Face + "'";
                        return;
                    }
                    // The first shot in the other face flips the direction but leaves the counter
                    // unchanged; any later shot in the same face moves the counter by the
                    // increment.
                    if (txtTelescopeFace.Text != Current_Telescope_Face) {
                        Count_Increment = -1;
                        Current_Telescope_Face = txtTelescopeFace.Text;
                    }
                    else {
                        Observation_Counter = Observation_Counter + Count_Increment;
                    }
                }
                else {
                    // The first shot of a test starts the count at 1 in its own face.
                    Current_Telescope_Face = txtTelescopeFace.Text;
                    Count_Increment = 1;
                    Observation_Counter = 1;
                }

                App.MainForm.PageLoading = true;
                string timestamp_string = DateTime.Now.ToString();
                txtNumber.Text = Observation_Counter.ToString();

                log_message = "Save Record";
                // OPEN RECORD
                SqlCeResultSet axistest_table = App.Data.AxisTests.CreatePrimaryResultSet();
                SqlCeUpdatableRecord record = axistest_table.CreateRecord();
                // ** Measurements Set Values
                App.Data.AxisTests.SetInteger(record, "Calibration_ID", calibration_id_string);
                App.Data.AxisTests.SetDateTime(record, "TimeStamp", timestamp_string);
                App.Data.AxisTests.SetString(record, "TelescopeOrient", txtTelescopeFace.Text);
                // The same three locals receive the horizontal components and then the vertical
                // ones, so the horizontal values must be stored before the second call overwrites
                // them.
                App.FormatMethods.DisplayAngleToComponents(txtHorizontal.Text, out hdeg, out hmin, out hsec);
                App.Data.AxisTests.SetInteger(record, "HorizDeg", hdeg);
                App.Data.AxisTests.SetInteger(record, "HorizMin", hmin);
                App.Data.AxisTests.SetDouble(record, "HorizSec", hsec);
                App.FormatMethods.DisplayAngleToComponents(txtVertical.Text, out hdeg, out hmin, out hsec);
                App.Data.AxisTests.SetInteger(record, "VertDeg", hdeg);
                App.Data.AxisTests.SetInteger(record, "VertMin", hmin);
                App.Data.AxisTests.SetDouble(record, "VertSec", hsec);
                // PositionOnInsertedRow leaves the result set on the new row, so its generated ID
                // can be read on the next line.
                axistest_table.Insert(record, DbInsertOptions.PositionOnInsertedRow);
                // WRITE RECORD
                LoadedAxisTestID = App.Data.AxisTests.GetString(axistest_table, "ID");
                App.Data.CloseAndDispose(axistest_table);

                log_message = "Update  Counter";
                // The values worked out above are replaced by the count rebuilt from all stored
                // rows. For example, D, D, R gives direct 2 and reverse 1 with a face switch, so
                // the counter is 1, the increment -1 and the face R.
                UpdateObservationCounter();
                // RESET PAGE
                App.MainForm.PageLoading = false;
                MessageBarErrorMessage = "Saved";

                // when the observations of both faces balance out, calculate results - end of test.
                if (Observation_Counter == 0 && Count_Increment == 1) {
                    log_message = "Calculate Results";
                    CalculateAxisResults();
                    Observation_Counter = 0;
                    Count_Increment = 1;
                    Current_Telescope_Face = "";
                    App.ActiveTestModePending = "";
                    txtNumber.Text = "";
                    txtTelescopeFace.Text = "";
                }

                log_message = "Update Interface";
                // The descriptor reads "Calibration:CalibrationID=<id>,AxisTestID=<id>" and is
                // handed to the main form to show the calibration with this shot.
                string control_type = "Calibration:CalibrationID=" + calibration_id_string;
                control_type += ",AxisTestID=" + LoadedAxisTestID;
                App.MainForm.LoadDesktopInterfaceItem(control_type);
                txtMessageBar.Focus();

                // "Saved" is shown unless CalculateAxisResults replaced it with its own verdict;
                // the message is shown once and then cleared.
                if (MessageBarErrorMessage != "") {
                    SetMessageBarText(MessageBarErrorMessage);
                    MessageBarErrorMessage = "";
                }
            }
            catch (System.Exception e) {
                // Logging can fail as well, so it has its own handler that still reports the step
                // name.
                try {
                    App.PollingLog_AddExceptionLog(e.StackTrace, e.Message, "AxisTest", "PageSave", log_message);
                    MessageBox.Show(e.Message);
                }
                catch (System.Exception exception) {

                    MessageBox.Show("Exception in error handling @ " + log_message + ": " + exception.Message);
                }
            }
        }

        /// <summary>
        /// Starts one reading of the horizontal and vertical angles. The values arrive later
        /// through PagePoll_PollingFinishedEvent and fill the boxes without saving; the user still
        /// has to press "0".
        /// </summary>
        internal override void PagePoll() {
            string segment_id_string = App.ActiveSegmentID;
            string calibration_id_string = App.ActiveCalibrationID;
            if (calibration_id_string == "" || calibration_id_string == "-1") {
                SetMessageBarText("No Calibration!");
                return;
            }
            // A reading also needs an active segment, which saving does not.
            if (segment_id_string == "" || segment_id_string == "-1") {
                SetMessageBarText("ERROR No Header!");
                return;
            }

            // check for polling exisitence
            if (Polling != null) {
                // A non-null Polling means an earlier request has not yet finished or been
                // cancelled.
                SetMessageBarText("Gun Already Busy");
                return;
            }
            else {
                
                Polling = new _Common.Survey.Polling.Polling(App);
                // Construction can already report Cancelled; StatusMessage then gives the reason,
                // and the object is dropped so that a later poll can start.
                if (Polling.Cancelled) {
                    SetMessageBarText(Polling.StatusMessage);
                    Polling = null;
                    return;
                }
                // The handler is attached before ObservePoint, so a finish raised during that call
                // still reaches this page.
                Polling.PollingFinishedEvent += new PollingFinishedDelegate(PagePoll_PollingFinishedEvent);
                Polling.ObservePoint("HV");
                // 201610 If the gun is communicating then don't disturb.
                if (Polling.Cancelled) {
                    // A cancel reported by ObservePoint itself ends the attempt here, and the
                    // finished handler is not relied on.
                    SetMessageBarText(Polling.StatusMessage);
                    Polling = null;
                    return;
                }
                SetMessageBarText("Reading Data.");
            }
        }

        /// <summary>
        /// On cancel it shows the status and resets. Otherwise it fills both angle boxes from the
        /// degree, minute and second parts, derives the face and shows any status. Polling is
        /// cleared last in both paths because DisplayPollingMessage still reads it.
        /// </summary>
        private void PagePoll_PollingFinishedEvent() {
            App.PollingLog_ProcessingWaypoint("AxisTest", "PagePoll_PollingFinishedEvent", "Update form with results.");

            if (Polling.Cancelled) {
                App.PollingLog_ProcessingWaypoint("AxisTest", "PagePoll_PollingFinishedEvent", "Polling Canceled");
                DisplayPollingMessage();

                Polling = null;
                return;
            }

            String hand_display = App.FormatMethods.HandHeldAngleDisplay(Polling.HDeg.ToString(), Polling.HMin.ToString(), Polling.HSec.ToString()); ;
            txtHorizontal.Text = hand_display;

            String vand_display = App.FormatMethods.HandHeldAngleDisplay(Polling.VDeg.ToString(), Polling.VMin.ToString(), Polling.VSec.ToString()); ;
            txtVertical.Text = vand_display;

            // The face is derived from the formatted vertical display just written, not from the
            // raw parts.
            txtTelescopeFace.Text = App.FormatMethods.GetTelescopeFaceFromAngle(txtVertical.Text);
            DisplayPollingMessage();

            App.PollingLog_ProcessingWaypoint("AxisTest", "PagePoll_PollingFinishedEvent", "Reset Polling object.");
            // Releasing the object lets PagePoll start another reading.
            Polling = null;
        }

        private void DisplayPollingMessage() {
            // Polling must still be set when this runs. A non-empty status is shown as it is.
            string polling_status_message = Polling.StatusMessage;

            if (polling_status_message.Length > 0) {
                SetMessageBarText(polling_status_message);
                return;
            }

            System.EventArgs e = new System.EventArgs();
            // With no status, the message bar is treated as focused; after a finished test this
            // shows "Test Complete!", otherwise the base focus handling runs.
            Control_GotFocus(txtMessageBar, e);

        }
        #region Axis Test Calculations - Calculate_Results ~ 200712.01 ~ Formulated, ~ 200803.01 ~ Modified.

        /// <summary>
        /// Calculates test and Stores record.
        /// </summary>
        /// <remarks>
        /// 200712.01 ~ Formulated documentation header.
        /// 200803.01 ~ Modified to use the telescope face of each measurement to calculate the distribution of measurements,
        /// because the telescope face is not prompted for on the handheld.
        /// </remarks>
        protected void CalculateAxisResults() {
            int calibration_id_value = 0;
            // A calibration id that is not an integer ends the calculation silently, and the
            // labels and remark stay untouched.
            if (!App.FormatMethods.IntTryParse(App.ActiveCalibrationID, out calibration_id_value)) {
                return;
            }

            // Perform Calculations
            #region Primary Measurement Averages
            // Build Datasets
            string select =
                "SELECT * FROM AxisTests " +
                "WHERE Calibration_ID=@Calibration_ID " +
                "ORDER BY TelescopeOrient ASC, TimeStamp ASC";

            // Ordering by face and then by time keeps each face's rows together; the sums
            // themselves do not depend on the order.
            SqlCeDataReader axistest_reader = App.Data.CreateDataReader(App.Data.AxisTests, select, "Calibration_ID", calibration_id_value);
            if (axistest_reader == null) {
                return;
            }
            // Sums for averaging
            double horiz_degrees_direct = 0;
            // All accumulators are in arc seconds.
            double vert_degrees_direct = 0;
            double horiz_degrees_reverse = 0;
            double vert_degrees_reverse = 0;
            // Horizontal range per telescope face
            double horiz_direct_min = 1296000; // 360 x 60 x 60
            // The minimum starts at one full circle in seconds and the maximum at 0, so the first
            // reading sets both.
            double horiz_direct_max = 0;
            double horiz_reverse_min = 1296000; // 360 x 60 x 60
            double horiz_reverse_max = 0;
            // Readings under 180° are counted per face so that a spread across 0°/360° can be
            // unwrapped later.
            int direct_180_count = 0;
            int reverse_180_count = 0;
            int direct_count = 0;
            int reverse_count = 0;

            string deg;
            string min;
            string sec;
            string horizontal_angle;
            double horizontal_angle_seconds;
            string vertical_angle;
            double vertical_angle_seconds;

            while (axistest_reader.Read()) {

                deg = App.Data.AxisTests.GetString(axistest_reader, "HorizDeg");
                min = App.Data.AxisTests.GetString(axistest_reader, "HorizMin");
                sec = App.Data.AxisTests.GetString(axistest_reader, "HorizSec");
                horizontal_angle = deg + " " + min + " " + sec;
                horizontal_angle_seconds = App.ConversionMethods.DisplayAngleToSeconds(horizontal_angle);

                deg = App.Data.AxisTests.GetString(axistest_reader, "VertDeg");
                min = App.Data.AxisTests.GetString(axistest_reader, "VertMin");
                sec = App.Data.AxisTests.GetString(axistest_reader, "VertSec");
                vertical_angle = deg + " " + min + " " + sec;

                // Any face value other than "D" is counted as reverse.
                if (App.Data.AxisTests.GetString(axistest_reader, "TelescopeOrient") == "D") {
                    // 0 - 359
                    if (horizontal_angle_seconds > horiz_direct_max) {
                        horiz_direct_max = horizontal_angle_seconds;
                    }
                    if (horizontal_angle_seconds < horiz_direct_min) {
                        horiz_direct_min = horizontal_angle_seconds;
                    }
                    // 0 - 179 count
                    if (horizontal_angle_seconds < (180 * 3600)) {
                        direct_180_count += 1;
                    }
                    horiz_degrees_direct += horizontal_angle_seconds; // for averaging
                    vert_degrees_direct += App.ConversionMethods.DisplayAngleToSeconds(vertical_angle); // for averaging
                    direct_count += 1;
                }
                else {
                    // 0 - 359
                    if (horizontal_angle_seconds > horiz_reverse_max) {
                        horiz_reverse_max = horizontal_angle_seconds;
                    }
                    if (horizontal_angle_seconds < horiz_reverse_min) {
                        horiz_reverse_min = horizontal_angle_seconds;
                    }
                    // 0 - 179 count
                    if (horizontal_angle_seconds < (180 * 3600)) {
                        reverse_180_count += 1;
                    }
                    // Converts the horizontal angle again rather than reusing
                    // horizontal_angle_seconds; the result is the same value.
                    horiz_degrees_reverse += App.ConversionMethods.DisplayAngleToSeconds(horizontal_angle); // for averaging
                    vert_degrees_reverse += App.ConversionMethods.DisplayAngleToSeconds(vertical_angle); // for averaging
                    reverse_count += 1;
                }
            }
            App.Data.CloseAndDispose(axistest_reader);

            // average values obtained in differnt telescope faces for testing span differences
            if (direct_count < 1 || reverse_count < 1) {
                // Each face needs at least one shot; otherwise nothing is calculated and the
                // previous labels remain.
                return;
            }
            // normalizing the azimuth over the 0/360 degree transition.
            bool direct_add = false;
            // A spread wider than 90° within one face is taken as readings straddling 0°. For
            // example, 359°59'50" (1295990 s) and 0°00'10" (10 s) span more than 90°, so the one
            // reading under 180° gains 1296000 s, the sum becomes 2592000 and the average 1296000,
            // which the correction further down brings back to 0.
            if ((horiz_direct_max - horiz_direct_min) > (90 * 3600)) {
                direct_add = true;
                horiz_degrees_direct += 1296000.0 * direct_180_count;
            }
            bool reverse_add = false;
            if ((horiz_reverse_max - horiz_reverse_min) > (90 * 3600)) {
                reverse_add = true;
                horiz_degrees_reverse += 1296000.0 * reverse_180_count;
            }
            // average
            double horiz_degrees_direct_ave = Math.Floor(horiz_degrees_direct / direct_count);
            double vert_degrees_direct_ave = Math.Floor(vert_degrees_direct / direct_count);
            double horiz_degrees_reverse_ave = Math.Floor(horiz_degrees_reverse / reverse_count);
            double vert_degrees_reverse_ave = Math.Floor(vert_degrees_reverse / reverse_count);
            #endregion Primary Measurement Averages

            #region Primary Measurement SD
            // sums of squared deviations
            double horiz_direct_squares = 0;
            double vert_direct_squares = 0;
            double horiz_reverse_squares = 0;
            double vert_reverse_squares = 0;
            // The counts are rebuilt by the second pass, which reads the same rows again.
            direct_count = 0;
            reverse_count = 0;

            // Build Datasets
            axistest_reader = App.Data.CreateDataReader(App.Data.AxisTests, select, "Calibration_ID", calibration_id_value);
            if (axistest_reader == null) {
                return;
            }
            while (axistest_reader.Read()) {
                deg = App.Data.AxisTests.GetString(axistest_reader, "HorizDeg");
                min = App.Data.AxisTests.GetString(axistest_reader, "HorizMin");
                sec = App.Data.AxisTests.GetString(axistest_reader, "HorizSec");
                horizontal_angle = deg + " " + min + " " + sec;
                horizontal_angle_seconds = App.ConversionMethods.DisplayAngleToSeconds(horizontal_angle);

                deg = App.Data.AxisTests.GetString(axistest_reader, "VertDeg");
                min = App.Data.AxisTests.GetString(axistest_reader, "VertMin");
                sec = App.Data.AxisTests.GetString(axistest_reader, "VertSec");
                vertical_angle = deg + " " + min + " " + sec;
                vertical_angle_seconds = App.ConversionMethods.DisplayAngleToSeconds(vertical_angle);
                if (App.Data.AxisTests.GetString(axistest_reader, "TelescopeOrient") == "D") {
                    // Applies the same unwrap per reading that was applied to the sum, so
                    // deviations are measured against the unwrapped average and not across the 0°
                    // seam.
                    if (horizontal_angle_seconds < (180 * 3600)) {
                        if (direct_add) {
                            horizontal_angle_seconds += 1296000;
                        }
                    }
                    horiz_direct_squares += Math.Pow(horizontal_angle_seconds - horiz_degrees_direct_ave, 2);
                    vert_direct_squares += Math.Pow(vertical_angle_seconds - vert_degrees_direct_ave, 2);
                    direct_count += 1;
                }
                else {
                    if (horizontal_angle_seconds < (180 * 3600)) {
                        if (reverse_add) {
                            horizontal_angle_seconds += 1296000;
                        }
                    }
                    horiz_reverse_squares += Math.Pow(horizontal_angle_seconds - horiz_degrees_reverse_ave, 2);
                    vert_reverse_squares += Math.Pow(vertical_angle_seconds - vert_degrees_reverse_ave, 2);
                    reverse_count += 1;
                }
            }
            App.Data.CloseAndDispose(axistest_reader);
            #endregion Primary Measurement SD

            // 99.9 is both the default and the ceiling for each standard deviation.
            double horiz_direct_sd = 99.9;
            double vert_direct_sd = 99.9;
            double horiz_reverse_sd = 99.9;
            double vert_reverse_sd = 99.9;
            if (direct_count > 1 || reverse_count > 1) {
                // Sample standard deviation with n-1. For example, readings 10, 12 and 14 s
                // average 12, the squares sum to 4+0+4=8, 8/2=4, and the SD is 2.0.
                horiz_direct_sd = Math.Sqrt(horiz_direct_squares / (direct_count - 1));
                if (horiz_direct_sd > 99.9) {
                    horiz_direct_sd = 99.9;
                }
                vert_direct_sd = Math.Sqrt(vert_direct_squares / (direct_count - 1));
                if (vert_direct_sd > 99.9) {
                    vert_direct_sd = 99.9;
                }
                horiz_reverse_sd = Math.Sqrt(horiz_reverse_squares / (reverse_count - 1));
                if (horiz_reverse_sd > 99.9) {
                    horiz_reverse_sd = 99.9;
                }
                vert_reverse_sd = Math.Sqrt(vert_reverse_squares / (reverse_count - 1));
                if (vert_reverse_sd > 99.9) {
                    vert_reverse_sd = 99.9;
                }
            }

            // Correction
            if ( horiz_degrees_direct_ave >= (360 * 3600) ) {
                // Brings an unwrapped average back below 360°.
                horiz_degrees_direct_ave -= (360 * 3600);
            }
            if ( horiz_degrees_reverse_ave >= (360 * 3600) ) {
                horiz_degrees_reverse_ave -= (360 * 3600);
            }
            // shift direct average to reverse reference frame
            double horiz_degrees_direct_ave_shifted = horiz_degrees_direct_ave;
            // Moves the direct average by 180° so it can be compared with the reverse average in
            // the same frame.
            if( horiz_degrees_direct_ave_shifted < (180 * 3600) ) {
                horiz_degrees_direct_ave_shifted += (180 * 3600);
            }
            else {
                horiz_degrees_direct_ave_shifted -= (180 * 3600);
            }
            // Half the difference between the two faces. Direct 10°00'00" (36000 s) shifts to
            // 684000 s; with reverse 190°00'20" (684020 s) the result is (684020-684000)/2 = 10.0,
            // clamped to ±999.9.
            double horiz_collimation = (horiz_degrees_reverse_ave - horiz_degrees_direct_ave_shifted)/ 2 ;
            if ( horiz_collimation > 999.9 ) {
                horiz_collimation = 999.9;
            }
            else {
                if ( horiz_collimation < -999.9 ) {
                    horiz_collimation = -999.9;
                }
            }
            // The two vertical readings should sum to 360°. Direct 324010 s and reverse 971980 s
            // sum to 1295990, so (1296000-1295990)/2 = 5.0, clamped to ±999.9.
            double vert_collimation = ( 360*3600 - vert_degrees_reverse_ave - vert_degrees_direct_ave ) / 2 ;
            if ( vert_collimation > 999.9 ) {
                vert_collimation = 999.9;
            }
            else {
                if ( vert_collimation < -999.9 ) {
                    vert_collimation = -999.9;
                }
            }
            // Displays use the floored and corrected averages, so any unwrap has already been
            // removed.
            string horiz_display = App.FormatMethods.DisplayAngleFromSeconds( horiz_degrees_direct_ave );
            string vert_display = App.FormatMethods.DisplayAngleFromSeconds( vert_degrees_direct_ave );
            string horiz_reverse_display = App.FormatMethods.DisplayAngleFromSeconds( horiz_degrees_reverse_ave );
            string vert_reverse_display = App.FormatMethods.DisplayAngleFromSeconds( vert_degrees_reverse_ave ); 
            // create remark for audit
            string remark_string = "Axis Test;   N: ";
            remark_string += App.FormatMethods.FixedLengthRight( direct_count.ToString(), " ", 2 );
            remark_string += App.FormatMethods.FixedLengthLeft( "", " ", 1 );

            remark_string += App.FormatMethods.FixedLengthLeft( "HD ", " ", 3 );
            remark_string += App.FormatMethods.FixedLengthRight( horiz_display, " ", 9 );
            remark_string += App.FormatMethods.FixedLengthLeft( "", " ", 1 );
            remark_string += App.FormatMethods.FixedLengthLeft( "SD", " ", 2 );
            remark_string += App.FormatMethods.FixedLengthRight( horiz_direct_sd.ToString( "#0.0" ), " ", 4);
            remark_string += App.FormatMethods.FixedLengthLeft( "", " ", 1 );

            remark_string += App.FormatMethods.FixedLengthLeft( "HR ", " ", 3 );
            remark_string += App.FormatMethods.FixedLengthRight( horiz_reverse_display, " ", 9 );
            remark_string += App.FormatMethods.FixedLengthLeft( "", " ", 1 );
            remark_string += App.FormatMethods.FixedLengthLeft( "SD", " ", 2 );
            remark_string += App.FormatMethods.FixedLengthRight( horiz_reverse_sd.ToString( "#0.0" ), " ", 4);
            remark_string += App.FormatMethods.FixedLengthLeft( "", " ", 1 );

            remark_string += App.FormatMethods.FixedLengthLeft( "VD ", " ", 3 );
            remark_string += App.FormatMethods.FixedLengthRight( vert_display, " ", 9 );
            remark_string += App.FormatMethods.FixedLengthLeft( "", " ", 1 );
            remark_string += App.FormatMethods.FixedLengthLeft( "SD", " ", 2 );
            remark_string += App.FormatMethods.FixedLengthRight( vert_direct_sd.ToString( "#0.0" ), " ", 4);
            remark_string += App.FormatMethods.FixedLengthLeft( "", " ", 1 );

            remark_string += App.FormatMethods.FixedLengthLeft( "VR ", " ", 3 );
            remark_string += App.FormatMethods.FixedLengthRight( vert_reverse_display, " ", 9 );
            remark_string += App.FormatMethods.FixedLengthLeft( "", " ", 1 );
            remark_string += App.FormatMethods.FixedLengthLeft( "SD", " ", 2 );
            remark_string += App.FormatMethods.FixedLengthRight( vert_reverse_sd.ToString( "#0.0" ), " ", 4);
            remark_string += App.FormatMethods.FixedLengthLeft( "", " ", 1 );

            remark_string += App.FormatMethods.FixedLengthLeft( "COR H", " ", 5 );
            remark_string += App.FormatMethods.FixedLengthRight( horiz_collimation.ToString( "#0.0" ), " ", 6 );
            remark_string += App.FormatMethods.FixedLengthLeft( "", " ", 1 );
            remark_string += App.FormatMethods.FixedLengthLeft( "V", " ", 1 );
            remark_string += App.FormatMethods.FixedLengthRight( vert_collimation.ToString( "#0.0" ), " ", 6 );
            // The remark is written before the labels are set, so a database failure here leaves
            // the labels unchanged.
            WriteResultsToRemark( remark_string );

            lblTest.Text = "R: AXIS TEST";
            // N shows the direct shot count from the second pass; at the end of a test it equals
            // the reverse count.
            lblCount.Text = "N: " + direct_count.ToString();

            lblHD.Text = "HD: " + horiz_display;
            lblHDSD.Text = "SD: " + horiz_direct_sd.ToString("#0.0");
            lblHR.Text = "HR: " + horiz_reverse_display;
            lblHRSD.Text = "SD: " + horiz_reverse_sd.ToString("#0.0");

            lblVD.Text = "VD: " + vert_display;
            lblVDSD.Text = "SD: " + vert_direct_sd.ToString("#0.0");
            lblVR.Text = "VR: " + vert_reverse_display;
            lblVRSD.Text = "SD: " + vert_reverse_sd.ToString("#0.0");

            lblCorH.Text = "COR  H: " + horiz_collimation.ToString("#0.0");
            lblCorV.Text = "V: " + vert_collimation.ToString("#0.0");

            // Display Warning if test is not acceptable
            if (horiz_direct_sd > 3
                    || horiz_reverse_sd > 3
                    || vert_direct_sd > 3
                    || vert_reverse_sd > 3
                    || Math.Abs(horiz_collimation) > 10
                    || Math.Abs(vert_collimation) > 10) {
                // Any SD above 3 or any collimation above 10 in magnitude, all in arc seconds,
                // flags the test; PageSave shows this message after the save.
                MessageBarErrorMessage = "CHECK RESULTS!";
            }
            else {
                MessageBarErrorMessage = "Test Complete!";
            }
        }

        /// <summary>
        /// Writes the test results as an audit remark referencing the active calibration record.
        /// </summary>
        /// <param name="remark_text"></param>
        /// <remarks>
        /// Remark Audit for Axis ~ 200803.01 ~ Formulated
        /// Adds an audit trail to the Remarks table, with a cross reference to the Calibration record,
        /// creating an entry for every test entered.
        /// </remarks>
        protected void WriteResultsToRemark( string remark_text ) {
            // Sets the active remark reference to the calibration; these values stay set after the
            // method returns.
            App.ActiveRemarkRefTable = App.Data.Calibrations.TableID;
            App.ActiveRemarkRefID = App.ActiveCalibrationID;

            // save remark reference

            string timestamp_string = DateTime.Now.ToString();
            // WRITING REMARK
            // OPEN RECORD
            SqlCeResultSet remarks_table = App.Data.Remarks.CreatePrimaryResultSet();
            SqlCeUpdatableRecord record = remarks_table.CreateRecord();
            // ActiveRemarkRefID holds the calibration id string, so + joins the table id and the
            // calibration id as text.
            App.Data.Remarks.SetInteger(record, "XRef_ID", App.ActiveRemarkRefTable + App.ActiveRemarkRefID);
            App.Data.Remarks.SetDateTime(record, "TimeStamp", timestamp_string);
            App.Data.Remarks.SetString(record, "Comment", remark_text);
            // Positions on the new row so that its generated ID can be read straight after the
            // insert.
            remarks_table.Insert(record, DbInsertOptions.PositionOnInsertedRow);
            // WRITE RECORD
            App.ActiveRemarkID = App.Data.Setups.GetString(remarks_table, "ID");
            App.Data.CloseAndDispose(remarks_table);

            // 201204.01 ~ Makes this form the parent page
            string control_type = "Calibration:CalibrationID=" + App.ActiveRemarkRefID;
            control_type += ",RemarkID=" + App.ActiveRemarkID;
            // Adds the remark page to the navigation list and points the bookmark at this newest
            // entry.
            App.OBSPages.Add(control_type);
            App.OBSBookmark = App.OBSPages.Count - 1;
        }

        #endregion Axis Test Calculations - Calculate_Results ~ 200712.01 ~ Formulated, ~ 200803.01 ~ Modified.

        /// <summary>
        /// Blanks every result label (CalculateAxisResults is what fills them) and starts the
        /// count afresh from the active calibration's shots.
        /// </summary>
        internal void ClearTestResults() {
            lblTest.Text = "";
            lblCount.Text = ""; ;

            lblHD.Text = "";
            lblHDSD.Text = "";
            lblHR.Text = "";
            lblHRSD.Text = "";

            lblVD.Text = "";
            lblVDSD.Text = "";
            lblVR.Text = "";
            lblVRSD.Text = "";

            lblCorH.Text = "";
            lblCorV.Text = "";
            // Rebuilding the counter here means shots already stored for the calibration keep
            // counting after the labels are cleared.
            UpdateObservationCounter();
        }

        /// <summary>
        /// ~ 200803.01 ~ Observation Counter
        /// </summary>
        private void UpdateObservationCounter() {
            // clear observation values
            txtNumber.Text = "";
            // The "no shots" state; it is also the state left when the calibration id is invalid,
            // no reader is made, or the two face counts are equal.
            Observation_Counter = 0;
            Count_Increment = 1;
            Current_Telescope_Face = "";

            #region Standard Table Reader, open,reads,checks,closes table.

            int calibration_id_value = 0;
            if (!App.FormatMethods.IntTryParse(App.ActiveCalibrationID, out calibration_id_value)) {
                return;
            }
            // Build Dataset
            string select =
                "SELECT * FROM AxisTests " +
                "WHERE Calibration_ID=@Calibration_ID " +
                "ORDER BY TimeStamp ASC";
            // Ordered by time, so face_switched reflects the order in which the shots were taken.
            SqlCeDataReader axistest_reader = App.Data.CreateDataReader(App.Data.AxisTests, select, "Calibration_ID", calibration_id_value);
            if (axistest_reader == null) {
                return;
            }
            int direct = 0;
            int reverse = 0;

            String current_face = "";
            string previous_face = "";
            bool face_switched = false;

            while (axistest_reader.Read()) {
                current_face = App.Data.AxisTests.GetString(axistest_reader, "TelescopeOrient");
                // Any change of face between consecutive rows counts as a switch; D, D, R sets it,
                // while D, D does not.
                if (previous_face != "" && current_face != previous_face) { face_switched = true;}

                if (current_face == "D") {
                    direct++;
                }
                else {
                    reverse++;
                }
                previous_face = current_face;
            }
            App.Data.CloseAndDispose(axistest_reader);
            // Equal counts, including none at all, mean the test is unstarted or complete; the
            // counter stays 0 with increment 1, which PageSave reads as the end of the test.
            if (direct == reverse) { return; }
            // case in which user changes direction.
            if (face_switched) { Count_Increment = -1; }
            // The counter is the difference between the face counts. The face is the one now being
            // shot: the minority face after a switch, otherwise the majority face. So D, D, R
            // gives counter 1 and face R with increment -1, and D, D gives counter 2 and face D.
            if (direct > reverse) {
                Observation_Counter = direct - reverse;
                if (face_switched) {
                    Current_Telescope_Face = "R";
                }
                else {
                    Current_Telescope_Face = "D";

                }

            }
            else {
                Observation_Counter = reverse - direct;
                if (face_switched) {
                    Current_Telescope_Face = "D";
                }
                else {
                    Current_Telescope_Face = "R";
                }
            }
            txtNumber.Text = Observation_Counter.ToString();
            #endregion Observation Counter Calc
        }

    }
}
