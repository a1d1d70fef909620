/*
 * Records station, offset and rod readings of one point as seen from a setup. The point header
 * goes to the point list, each setup and point pair gets one observation row, and each save adds
 * one reading row. Focus and key handlers check each box as it is left and run the page commands
 * typed in the message bar; leaving the point name or the feature code pulls stored attributes or
 * feature defaults into the header. PageLoad fills the form from a reading ID, and PageSave writes
 * new rows or, after PageModify sets its one-shot flag, compares and rewrites the loaded record.
 * The Loaded IDs and PageModifyEnabled are shared by every paging command and decide whether save,
 * delete, reuse, increment or roll may run.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlServerCe;
using _Common.Survey;
using _Common.Survey.MainForm;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls {
    /// <summary>
    /// Station, offset and rod readings of a point seen from the active setup. The mode decides
    /// what a reading carries: SOR all three, SO station and offset, R the rods only. The point
    /// header (name, geometry, attribute, zone, feature code, reference, comment) works as on the
    /// HVD screen.
    /// </summary>
    internal class SORObservation : _Common.Survey.MainForm.MobileControls._MobileControl {
        #region Declarations
        /// <summary>
        /// The mode letter each reading field needs, in the order of ReadingBoxes: station S,
        /// offset O, upper, middle and lower rod R.
        /// </summary>
        private const string READING_MODE_LETTERS = "SORRR";

        /// <summary>
        /// Kept alongside the base class reference; every data, settings and main-form call in this
        /// class goes through it.
        /// </summary>
        protected _Application App;
        /// <summary>
        /// Setup of the record on screen, or "" when none is loaded. A modify save writes under
        /// this setup instead of the active one.
        /// </summary>
        internal string LoadedSetupID = "";
        /// <summary>
        /// Observation of the record on screen. PageSave replaces it with the header it wrote, and
        /// PageDelete and PageReUse read its Deleted flag.
        /// </summary>
        internal string LoadedObservationID = "";
        /// <summary>
        /// "" means no reading is loaded, and the paging commands also treat "-1" as none. Any
        /// other value makes a plain save stop with "Already Recorded".
        /// </summary>
        internal string LoadedReadingID = "";
        /// <summary>
        /// Point comment edited through the C command. It is saved into the point attributes and
        /// compared against the stored Comment when modifying.
        /// </summary>
        internal string ObservationComment = "";
        /// <summary>
        /// One-shot flag set by PageModify and cleared as PageSave starts, so only the save
        /// PageModify triggers runs as a modify.
        /// </summary>
        private bool SaveInitiatedByPageModify = false;
        /// <summary>
        /// True while the form shows a stored or just-saved reading, set by PageLoad, PageSave and
        /// RollPage. It gates PageModify, stops RecordShotCheck from blocking, and makes a
        /// point-name change clear the reading boxes.
        /// </summary>
        private bool PageModifyEnabled = false;
        /// <summary>
        /// Name whose attributes were last loaded. GetPointAttributeValues does a lookup only when
        /// the trimmed box text differs from it.
        /// </summary>
        private string CurrentPointName = "";
        /// <summary>
        /// Name put in by RollPage. In entry mode PageIncrement advances the name only while the
        /// box still holds it, and Activate resets it.
        /// </summary>
        private string RolledPointName = "";
        /// <summary>
        /// Feature code held when the feature box gained focus or F was pressed. FeatureCodeEntered
        /// compares it with the new code and then resets it to "".
        /// </summary>
        private string CurrentFC = "";
        /// <summary>
        /// Name before the current edit. GetPointAttributeValues checks it against the new name's
        /// prefix to decide whether the feature code is kept.
        /// </summary>
        private string LastPointName = "";
        /// <summary>
        /// Code as typed when validation turned it into a different code. FeatureCodeToCheck
        /// prefers it, and applying the defaults clears it.
        /// </summary>
        private string AliasFC_Temp = "";
        /// <summary>
        /// Set when '-' opens the builder, so the next feature-code exit skips the default-value
        /// prompt. FeatureCodeEntered resets it.
        /// </summary>
        private bool InFCB;
        /// <summary>
        /// Index i lines up with READING_MODE_LETTERS[i] and with the stored Station, Offset and
        /// hair columns.
        /// </summary>
        private TextBox[] ReadingBoxes;
        /// <summary>
        /// Parallel to Filters: box i is filtered with Filters[i]. The feature and reference boxes
        /// are not in it; they have their own handlers.
        /// </summary>
        private TextBox[] FilteredBoxes;
        private string[] Filters;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label lblSetup;
        /// <summary>
        /// Its Text is the mode string, such as SOR. ModeUses, SaveReading and IsPageSaveAllowed
        /// read mode letters from it.
        /// </summary>
        protected System.Windows.Forms.ComboBox cboMode;
        protected System.Windows.Forms.Button btnComments;
        protected System.Windows.Forms.TextBox txtPointName;
        protected System.Windows.Forms.ComboBox cboGeometry;
        protected System.Windows.Forms.ComboBox cboAttribute;
        protected System.Windows.Forms.ComboBox cboZone;
        protected System.Windows.Forms.TextBox txtFeature;
        protected System.Windows.Forms.Button btnFeatureCodeBuilder;
        protected System.Windows.Forms.TextBox txtReference;
        protected System.Windows.Forms.TextBox txtStation;
        protected System.Windows.Forms.TextBox txtOffset;
        protected System.Windows.Forms.TextBox txtUpper;
        protected System.Windows.Forms.TextBox txtMiddle;
        protected System.Windows.Forms.TextBox txtLower;
        /// <summary>
        /// Route is stored on the observation, not on the point, so a route change counts as a
        /// header change.
        /// </summary>
        protected System.Windows.Forms.TextBox txtRoute;
        #endregion

        #region Constructor and Component Designer generated code
        /// <summary>
        /// The control arrays are built only after InitializeComponent has created the boxes,
        /// because they capture the box references. SetStandardControlEvents runs last, so the
        /// handlers it wires already find the arrays filled.
        /// </summary>
        internal SORObservation(_Application app) : base(app) {
            this.App = app;
            this.InitializeComponent();
            // InitializeComponent leaves AutoScaleMode at Inherit, so DPI scaling at 96 dpi is set
            // afterwards.
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            // These caps limit what can be typed. For example, a point name takes at most 8
            // characters and each rod reading 6.
            this.txtPointName.MaxLength = 8;
            this.txtFeature.MaxLength = 18;
            this.txtReference.MaxLength = 16;
            this.txtStation.MaxLength = 10;
            this.txtOffset.MaxLength = 9;
            this.txtUpper.MaxLength = 6;
            this.txtMiddle.MaxLength = 6;
            this.txtLower.MaxLength = 6;
            this.txtRoute.MaxLength = 8;
            this.ReadingBoxes = new TextBox[] { this.txtStation, this.txtOffset, this.txtUpper, this.txtMiddle, this.txtLower };
            this.FilteredBoxes = new TextBox[] { this.txtPointName, this.txtRoute, this.txtStation, this.txtOffset, this.txtUpper, this.txtMiddle, this.txtLower };
            // Same order as FilteredBoxes; the FILTER_ constants come from the base class.
            this.Filters = new string[] { FILTER_POINT_NAME, FILTER_ROUTE, FILTER_STATION, FILTER_OFFSET, FILTER_UPPERWIRE, FILTER_CROSSHAIR, FILTER_LOWERWIRE };
            this.SetStandardControlEvents();
        }

        /// <summary>
        /// Each Tag begins with the field's hotkey letter. Control_GotFocus, Control_LostFocus and
        /// IsPageSaveAllowed read that first character to name the field, so a new Tag must keep
        /// the letter first.
        /// </summary>
        private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.lblSetup = new System.Windows.Forms.Label();
            this.cboMode = new System.Windows.Forms.ComboBox();
            this.btnComments = new System.Windows.Forms.Button();
            this.txtPointName = new System.Windows.Forms.TextBox();
            this.cboGeometry = new System.Windows.Forms.ComboBox();
            this.cboAttribute = new System.Windows.Forms.ComboBox();
            this.cboZone = new System.Windows.Forms.ComboBox();
            this.txtFeature = new System.Windows.Forms.TextBox();
            this.btnFeatureCodeBuilder = new System.Windows.Forms.Button();
            this.txtReference = new System.Windows.Forms.TextBox();
            this.txtStation = new System.Windows.Forms.TextBox();
            this.txtOffset = new System.Windows.Forms.TextBox();
            this.txtUpper = new System.Windows.Forms.TextBox();
            this.txtMiddle = new System.Windows.Forms.TextBox();
            this.txtLower = new System.Windows.Forms.TextBox();
            this.txtRoute = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            //
            //lblSetup
            //
            this.lblSetup.Location = new System.Drawing.Point(16, 5);
            this.lblSetup.Name = "lblSetup";
            this.lblSetup.Size = new System.Drawing.Size(62, 16);
            this.lblSetup.Text = "Setup";
            //
            //label1
            //
            this.label1.Location = new System.Drawing.Point(95, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(20, 16);
            this.label1.Text = "M:";
            //
            //cboMode
            //
            this.cboMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboMode.Location = new System.Drawing.Point(111, 2);
            this.cboMode.Name = "cboMode";
            this.cboMode.Size = new System.Drawing.Size(66, 22);
            this.cboMode.TabIndex = 1;
            this.cboMode.Tag = ("M, Mode?");
            //
            //btnComments
            //
            this.btnComments.Location = new System.Drawing.Point(180, 2);
            this.btnComments.Name = "btnComments";
            this.btnComments.Size = new System.Drawing.Size(56, 21);
            this.btnComments.TabIndex = 16;
            this.btnComments.Tag = ("C, Enter Comments");
            this.btnComments.Text = "C:";
            //
            //label3
            //
            this.label3.Location = new System.Drawing.Point(1, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(20, 16);
            this.label3.Text = "N:";
            //
            //txtPointName
            //
            this.txtPointName.Location = new System.Drawing.Point(16, 25);
            this.txtPointName.Name = "txtPointName";
            this.txtPointName.Size = new System.Drawing.Size(65, 21);
            this.txtPointName.TabIndex = 2;
            this.txtPointName.Tag = ("N, Point Name = ?");
            //
            //label4
            //
            this.label4.Location = new System.Drawing.Point(81, 27);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(20, 16);
            this.label4.Text = "G:";
            //
            //cboGeometry
            //
            this.cboGeometry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboGeometry.Location = new System.Drawing.Point(96, 25);
            this.cboGeometry.Name = "cboGeometry";
            this.cboGeometry.Size = new System.Drawing.Size(36, 22);
            this.cboGeometry.TabIndex = 3;
            this.cboGeometry.Tag = ("G, Point Geometry");
            //
            //label5
            //
            this.label5.Location = new System.Drawing.Point(133, 27);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(20, 16);
            this.label5.Text = "A:";
            //
            //cboAttribute
            //
            this.cboAttribute.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboAttribute.Location = new System.Drawing.Point(148, 25);
            this.cboAttribute.Name = "cboAttribute";
            this.cboAttribute.Size = new System.Drawing.Size(36, 22);
            this.cboAttribute.TabIndex = 4;
            this.cboAttribute.Tag = ("A, DTM Attribute");
            //
            //label6
            //
            this.label6.Location = new System.Drawing.Point(185, 27);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(20, 16);
            this.label6.Text = "Z:";
            //
            //cboZone
            //
            this.cboZone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboZone.Location = new System.Drawing.Point(200, 25);
            this.cboZone.Name = "cboZone";
            this.cboZone.Size = new System.Drawing.Size(36, 22);
            this.cboZone.TabIndex = 5;
            this.cboZone.Tag = ("Z, Zone # (1-9) = ?");
            //
            //label7
            //
            this.label7.Location = new System.Drawing.Point(1, 50);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(20, 16);
            this.label7.Text = "F:";
            //
            //txtFeature
            //
            this.txtFeature.Location = new System.Drawing.Point(16, 48);
            this.txtFeature.Name = "txtFeature";
            this.txtFeature.Size = new System.Drawing.Size(168, 21);
            this.txtFeature.TabIndex = 6;
            this.txtFeature.Tag = ("F, Feature Code = ?");
            //
            //btnFeatureCodeBuilder
            //
            this.btnFeatureCodeBuilder.Location = new System.Drawing.Point(185, 48);
            this.btnFeatureCodeBuilder.Name = "btnFeatureCodeBuilder";
            this.btnFeatureCodeBuilder.Size = new System.Drawing.Size(51, 21);
            this.btnFeatureCodeBuilder.TabIndex = 7;
            this.btnFeatureCodeBuilder.Text = "Q:FCB";
            this.btnFeatureCodeBuilder.Tag = ("Q, Feature Code Builder");
            //
            //label8
            //
            this.label8.Location = new System.Drawing.Point(1, 73);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(20, 16);
            this.label8.Text = "B:";
            //
            //txtReference
            //
            this.txtReference.Location = new System.Drawing.Point(16, 71);
            this.txtReference.Name = "txtReference";
            this.txtReference.Size = new System.Drawing.Size(220, 21);
            this.txtReference.TabIndex = 8;
            this.txtReference.Tag = ("B, Reference Name?");
            //
            //label9
            //
            this.label9.Location = new System.Drawing.Point(1, 96);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(20, 16);
            this.label9.Text = "S:";
            //
            //txtStation
            //
            this.txtStation.Location = new System.Drawing.Point(16, 94);
            this.txtStation.Name = "txtStation";
            this.txtStation.Size = new System.Drawing.Size(90, 21);
            this.txtStation.TabIndex = 9;
            this.txtStation.Tag = ("S, Station = ?");
            //
            //label10
            //
            this.label10.Location = new System.Drawing.Point(124, 96);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(20, 16);
            this.label10.Text = "O:";
            //
            //txtOffset
            //
            this.txtOffset.Location = new System.Drawing.Point(139, 94);
            this.txtOffset.Name = "txtOffset";
            this.txtOffset.Size = new System.Drawing.Size(97, 21);
            this.txtOffset.TabIndex = 10;
            this.txtOffset.Tag = ("O, Offset = ?");
            //
            //label11
            //
            this.label11.Location = new System.Drawing.Point(1, 119);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(20, 16);
            this.label11.Text = "U:";
            //
            //txtUpper
            //
            this.txtUpper.Location = new System.Drawing.Point(16, 117);
            this.txtUpper.Name = "txtUpper";
            this.txtUpper.Size = new System.Drawing.Size(55, 21);
            this.txtUpper.TabIndex = 11;
            this.txtUpper.Tag = ("U, Upper Wire = ?");
            //
            //label12
            //
            this.label12.Location = new System.Drawing.Point(79, 119);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(20, 16);
            this.label12.Text = "X:";
            //
            //txtMiddle
            //
            this.txtMiddle.Location = new System.Drawing.Point(94, 117);
            this.txtMiddle.Name = "txtMiddle";
            this.txtMiddle.Size = new System.Drawing.Size(55, 21);
            this.txtMiddle.TabIndex = 12;
            this.txtMiddle.Tag = ("X, Cross Hair = ?");
            //
            //label13
            //
            this.label13.Location = new System.Drawing.Point(157, 119);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(20, 16);
            this.label13.Text = "L:";
            //
            //txtLower
            //
            this.txtLower.Location = new System.Drawing.Point(172, 117);
            this.txtLower.Name = "txtLower";
            this.txtLower.Size = new System.Drawing.Size(64, 21);
            this.txtLower.TabIndex = 13;
            this.txtLower.Tag = ("L, Lower Wire = ?");
            //
            //label14
            //
            this.label14.Location = new System.Drawing.Point(1, 142);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(20, 16);
            this.label14.Text = "R:";
            //
            //txtRoute
            //
            this.txtRoute.Location = new System.Drawing.Point(16, 140);
            this.txtRoute.Name = "txtRoute";
            this.txtRoute.Size = new System.Drawing.Size(90, 21);
            this.txtRoute.TabIndex = 14;
            this.txtRoute.Tag = ("R, Route Name = ?");
            //
            //SORObservation
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.lblSetup);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cboMode);
            this.Controls.Add(this.btnComments);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtPointName);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cboGeometry);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.cboAttribute);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.cboZone);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtFeature);
            this.Controls.Add(this.btnFeatureCodeBuilder);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.txtReference);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.txtStation);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.txtOffset);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.txtUpper);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.txtMiddle);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.txtLower);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.txtRoute);
            this.Name = "SORObservation";
            this.ResumeLayout(false);
        }
        #endregion

        #region Interface
        /// <summary>
        /// Combo items come from the comma-separated lists under HandheldForms/SORObservations;
        /// the first item of each list is selected.
        /// </summary>
        internal override void InitializeControl() {
            // combos[i] is filled from the settings node nodes[i], so both arrays must stay in the
            // same order.
            ComboBox[] combos = { this.cboMode, this.cboGeometry, this.cboAttribute, this.cboZone };
            string[] nodes = { "Mode", "Geometry", "Attribute", "Zone" };
            for (int i = 0; i < combos.Length; i++) {
                // SelectSingleNode returns null when nothing matches, so each of the four nodes
                // must exist in the settings XML.
                string list = this.App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/SORObservations/" + nodes[i]).InnerText;
                // Split always yields at least one item, even one empty item for empty text, so
                // SelectedIndex 0 below is always in range. For example, "SOR,SO,R" gives three
                // items and SOR is selected.
                combos[i].Items.AddRange(list.Split(new char[] { ',' }));
                combos[i].SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The base class clears its own comment state, and the form's copy is dropped as well so
        /// the next save stores no comment.
        /// </summary>
        internal override void ClearComment() {
            base.ClearComment();
            this.ObservationComment = "";
        }

        internal override void Activate(bool set_focus) {
            base.Activate(set_focus);
            // Shows the active setup each time the screen is entered, because another screen may
            // have changed it.
            this.lblSetup.Text = this.App.ActiveSetupNameDisplay;
            // A blank mode would make every reading field refuse focus and make a save fail with
            // "No mode!", so SOR is used.
            if (this.cboMode.Text == "") {
                this.cboMode.Text = "SOR";
            }
            // Forgets any rolled name, so after re-entry PageIncrement in entry mode will not
            // advance a name left over from earlier.
            this.RolledPointName = "";
        }

        /// <summary>
        /// A reading field the mode does not carry refuses focus and is cleared.
        /// </summary>
        protected override void Control_GotFocus(object sender, System.EventArgs e) {
            if (this.txtPointName.Focused) {
                // Records the name before editing starts, for the prefix comparison made when the
                // box is left.
                this.LastPointName = this.txtPointName.Text;
            }
            // The code is captured only when CurrentFC is empty, so a value already stored by the
            // F hotkey is not overwritten.
            if (this.txtFeature.Focused && this.CurrentFC == "") {
                this.CurrentFC = this.FeatureCodeOf(this.txtFeature.Text);
            }
            // A reading box the mode does not carry is emptied, and focus goes back to the message
            // bar before the base handler runs. For example, in mode SO, focusing the upper wire
            // shows "Can't Modify U:".
            for (int i = 0; i < this.ReadingBoxes.Length; i++) {
                if (this.ReadingBoxes[i].Focused && this.ModeUses(i) == false) {
                    this.ReadingBoxes[i].Text = "";
                    this.MessageBarErrorMessage = "Can't Modify " + this.ReadingBoxes[i].Tag.ToString().Substring(0, 1) + ":";
                    this.SetMessageBarFocus();
                    return;
                }
            }
            base.Control_GotFocus(sender, e);
        }

        protected override void Control_LostFocus(object sender, System.EventArgs e) {
            // Only controls carry a Name to switch on. Combos and other controls not listed fall
            // through with nothing done.
            Control ctrl = sender as Control;
            if (ctrl == null) {
                return;
            }
            string text = ctrl.Text.Trim();
            switch (ctrl.Name) {
                case "txtPointName":
                    this.GetPointAttributeValues();
                    return;
                case "txtFeature":
                    this.FeatureCodeEntered();
                    return;
                case "txtStation":
                    // ValidateStation may reformat text through ref; the reformatted text is
                    // shown, and invalid input empties the box.
                    this.txtStation.Text = this.ValidateStation(ref text) ? text : "";
                    return;
                case "txtOffset":
                    this.txtOffset.Text = this.ValidateOffset(ref text) ? text : "";
                    return;
                case "txtUpper":
                case "txtMiddle":
                case "txtLower":
                    // The tag's hotkey (U, X or L) is the field letter ValidateRodReadings takes.
                    string msg = this.App.ValidateRodReadings(ctrl.Tag.ToString().Substring(0, 1), this.txtUpper.Text.Trim(), this.txtMiddle.Text.Trim(), this.txtLower.Text.Trim());
                    // Any message from the rod check is shown and only the box being left is
                    // emptied; the other two rods keep their text.
                    if (msg != "") {
                        this.MessageBarErrorMessage = msg;
                        ctrl.Text = "";
                    } else {
                        // A valid rod is shown rounded to three decimals; RodDisplay leaves blank
                        // as blank.
                        ctrl.Text = this.RodDisplay(text);
                    }
                    return;
            }
        }

        /// <summary>
        /// Runs when the feature code loses focus. A code changed from the one held when focus
        /// arrived drops the comment; a valid code may prompt for the code's defaults, except when
        /// the builder is filling the box.
        /// </summary>
        private void FeatureCodeEntered() {
            // The old state is read before the fields are reset. The reset has to happen on every
            // path, including a validation failure, so the next focus starts clean.
            string fd = this.txtFeature.Text;
            string typed_code = this.FeatureCodeOf(fd);
            // A change counts only when a code was held. Typing into an empty box or changing only
            // the description after the code keeps the comment.
            bool code_changed = this.CurrentFC != "" && this.CurrentFC != typed_code;
            bool in_fcb = this.InFCB;
            this.CurrentFC = "";
            this.InFCB = false;
            if (this.ValidateFeatureCode("P", ref fd) == false) {
                this.AliasFC_Temp = "";
                this.txtFeature.Text = "";
                return;
            }
            // If validation returned a different code, the typed code is kept as the alias; when
            // the codes match, the alias is cleared.
            this.AliasFC_Temp = this.FeatureCodeOf(fd) == typed_code ? "" : typed_code;
            this.txtFeature.Text = fd;
            if (code_changed) {
                this.ObservationComment = "";
            }
            // A code filled by the builder, or a blank code, never prompts for defaults.
            if (in_fcb == false && fd != "") {
                this.CheckFCUpdatePrompt(false);
            }
        }

        /// <summary>
        /// Only the code part is returned; the description is parsed and discarded.
        /// </summary>
        private string FeatureCodeOf(string feature_text) {
            string code = "";
            string desc = "";
            this.App.FormatMethods.ParseFeatureDescription(feature_text, out code, out desc);
            return code;
        }

        /// <summary>
        /// Runs when the point name loses focus. A new name loads that point's stored attributes
        /// (or the next free number for a prefix); either way the loaded reading is released and
        /// the form returns to entry mode.
        /// </summary>
        private void GetPointAttributeValues() {
            // Leaving the box with the same name skips the lookup and only shows "Existing Name",
            // unless another message is already pending.
            string point_name = this.txtPointName.Text.Trim();
            if (point_name != this.CurrentPointName) {
                // Compared, ignoring case, with the setup label rather than with the database, so
                // the label has to be current (Activate and PageLoad set it).
                if (point_name.ToUpper() == this.lblSetup.Text.ToUpper()) {
                    this.txtPointName.Text = "";
                    this.MessageBarErrorMessage = "Same as Setup!!!";
                    return;
                }
                // Cleared before the lookup, so a failed or blank name forces a fresh lookup the
                // next time the box is left.
                this.CurrentPointName = "";
                // The three early returns leave LoadedReadingID and PageModifyEnabled unchanged;
                // only the paths below release the loaded reading.
                if (point_name == "") {
                    return;
                }
                _Application.PointAttributes point_atts;
                string found_message = "";
                string error = this.App.GetValidPointNameAndAttributes(point_name, out point_atts, out found_message);
                if (error != "") {
                    this.txtPointName.Text = "";
                    this.MessageBarErrorMessage = error;
                    return;
                }
                // The lookup may complete the name, for example by adding the next free number to
                // a bare prefix, so the box takes the returned name.
                this.txtPointName.Text = point_atts.point_name;
                // The feature code is kept when the new name shares the previous one's prefix.
                if (this.txtFeature.Text == "" || this.App.DoesPrefixMatch(this.LastPointName, point_atts.point_name) == false) {
                    this.txtFeature.Text = point_atts.feature_code;
                }
                this.txtReference.Text = point_atts.ref_name;
                this.cboGeometry.Text = point_atts.point_geometry;
                this.cboAttribute.Text = point_atts.dtm_attrib;
                this.cboZone.Text = point_atts.zone.ToString();
                this.ObservationComment = point_atts.comment;
                // Both names are set to the final box text, so leaving the box again without
                // changes does not trigger a lookup.
                this.CurrentPointName = this.txtPointName.Text;
                this.LastPointName = this.txtPointName.Text;
                this.MessageBarErrorMessage = found_message;
            } else if (this.MessageBarErrorMessage == "") {
                this.MessageBarErrorMessage = "Existing Name";
            }
            // Readings in the boxes belong to the loaded record only in modify mode. In entry
            // mode, readings typed before the name are kept for the next save.
            if (this.PageModifyEnabled) {
                this.ClearReadingFields();
            }
            this.LoadedReadingID = "";
            this.PageModifyEnabled = false;
            this.SetMessageBarText(this.MessageBarErrorMessage);
        }

        /// <summary>
        /// The alias wins when set. Otherwise the code is the text before the first '-': "CURB-TOP"
        /// gives "CURB". A leading '-' (n = 0) or no dash returns the whole text.
        /// </summary>
        private string FeatureCodeToCheck() {
            if (this.AliasFC_Temp != "") {
                return this.AliasFC_Temp;
            }
            int n = this.txtFeature.Text.IndexOf("-");
            return n > 0 ? this.txtFeature.Text.Substring(0, n) : this.txtFeature.Text;
        }

        /// <summary>
        /// True when the feature code's defaults for prefix, geometry, attribute or zone differ
        /// from the form. Blank defaults never trigger. The prefix is the name before its first
        /// digit.
        /// </summary>
        private bool RequirePrompts() {
            // Every default is looked up with the code FeatureCodeToCheck gives, so an alias set
            // by validation or the builder decides the defaults.
            string code = this.FeatureCodeToCheck();
            // Reading point_prefix may overwrite FC_AliasValue, so it is restored.
            string alias = this.App.FC_AliasValue;
            string point_prefix = this.App.GetAttributeFromFeature("point_prefix", code, "P");
            this.App.FC_AliasValue = alias;
            // The prefix is the text before the first digit. "TP12" gives "TP", while "12A" (digit
            // at 0) and "TP" (no digit, -1) both give "".
            int digit = this.txtPointName.Text.IndexOfAny("0123456789".ToCharArray());
            string[] defaults = { point_prefix, this.App.GetAttributeFromFeature("geometry", code, "P"), this.App.GetAttributeFromFeature("dtm_attrib", code, "P"), this.App.GetAttributeFromFeature("zone", code, "P") };
            string[] current = { digit > 0 ? this.txtPointName.Text.Substring(0, digit) : "", this.cboGeometry.Text, this.cboAttribute.Text, this.cboZone.Text };
            for (int i = 0; i < defaults.Length; i++) {
                // The comparison ignores case and stops at the first mismatch. For example, a zone
                // default "3" against a combo showing "1" returns true at once.
                if (defaults[i].Length > 0 && defaults[i].ToUpper() != current[i].ToUpper()) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With an empty header all the code's defaults are applied. In CEFB mode the user is
        /// prompted on any mismatch; otherwise the values are kept. from_fcb tells that the feature
        /// code builder made the code; the prompt is the same.
        /// </summary>
        internal void CheckFCUpdatePrompt(bool from_fcb) {
            // A builder or validation alias set on the application is copied here, so
            // RequirePrompts and the update both use it.
            if (this.App.FC_AliasValue != "") {
                this.AliasFC_Temp = this.App.FC_AliasValue;
            }
            // With all four header fields blank, nothing can be lost, so both prefix and
            // attributes are filled in without asking.
            if (this.txtPointName.Text == "" && this.cboAttribute.Text == "" && this.cboGeometry.Text == "" && this.cboZone.Text == "") {
                this.UpdateFeatureDefaultValues("B");
            } else if (this.App.CEFB_Mode == false) {
                // Outside CEFB mode, K is applied: the header values stay as they are, the reading
                // stays loaded in modify mode, and the aliases are cleared.
                this.UpdateFeatureDefaultValues("K");
            } else if (this.RequirePrompts()) {
                this.App.MainForm.ShowFeatureAttribPrompt("SORObservation");
            } else {
                // No mismatch means nothing to ask, so the alias is dropped here; otherwise
                // UpdateFeatureDefaultValues would clear it.
                this.AliasFC_Temp = "";
            }
        }

        /// <summary>
        /// update_type picks what to refill from the feature code: B both, P prefix (a new name),
        /// A attributes, K none. K and A keep a loaded reading in modify mode.
        /// </summary>
        internal void UpdateFeatureDefaultValues(string update_type) {
            // update_type is upper-cased, so "b" works like "B". A letter other than B, P, A or K
            // changes no value but, unlike K, releases a loaded reading.
            string code = this.FeatureCodeToCheck();
            string type = update_type.ToUpper();
            // Saved because GetPointAttributeValues below clears LoadedReadingID.
            string loaded_reading = this.LoadedReadingID;
            // PageModifyEnabled is turned off around the call below so that
            // GetPointAttributeValues does not clear the reading boxes, then restored with the
            // saved reading ID.
            bool keep_modify = this.PageModifyEnabled && (type == "K" || type == "A");
            // Every header value is taken before GetPointAttributeValues overwrites the combos,
            // feature and comment; the wanted ones are then written back.
            string pn = this.txtPointName.Text;
            string gm = this.cboGeometry.Text;
            string att = this.cboAttribute.Text;
            string zn = this.cboZone.Text;
            string fc = this.txtFeature.Text;
            string cmt = this.ObservationComment;
            if (type == "B" || type == "P") {
                // The name becomes the bare prefix, and the lookup below turns it into a full
                // name.
                pn = this.App.GetAttributeFromFeature("point_prefix", code, "P");
                if (this.PageModifyEnabled) {
                    // A new point name in modify mode belongs to a different point, so the loaded
                    // point's comment is not carried over.
                    cmt = "";
                }
            }
            if (type == "B" || type == "A") {
                gm = this.App.GetAttributeFromFeature("geometry", code, "P");
                att = this.App.GetAttributeFromFeature("dtm_attrib", code, "P");
                zn = this.App.GetAttributeFromFeature("zone", code, "P");
            }
            if (keep_modify) {
                this.PageModifyEnabled = false;
            }
            // The old name goes into LastPointName, so the prefix check in GetPointAttributeValues
            // compares it with the new name.
            this.LastPointName = this.txtPointName.Text;
            this.txtPointName.Text = pn;
            // This overwrites the combos and the comment, so the wanted values are written back.
            this.GetPointAttributeValues();
            this.cboGeometry.Text = gm;
            this.cboAttribute.Text = att;
            this.cboZone.Text = zn;
            this.txtFeature.Text = fc;
            this.ObservationComment = cmt;
            if (keep_modify) {
                this.PageModifyEnabled = true;
                this.LoadedReadingID = loaded_reading;
            }
            // Both aliases are cleared, so a later code exit starts from the typed text again.
            this.App.FC_AliasValue = "";
            this.AliasFC_Temp = "";
        }

        /// <summary>
        /// Enter returns to the switchboard; digits run the page commands. Letters not handled
        /// here fall through to the field hotkeys.
        /// </summary>
        protected override bool MessageBar_KeyPress(string keychar) {
            switch (keychar) {
                case "\r":
                    // Enter leaves the screen for the switchboard on both the mobile and desktop
                    // interfaces.
                    this.App.MainForm.ShowMobileControl("Switchboard", true);
                    this.App.MainForm.LoadDesktopInterfaceItem("Switchboard");
                    return true;
                case "F1":
                case "J":
                    // Sets the screen the chain view returns to before the chain of the name's
                    // prefix is opened.
                    this.App.OBSChainBounceBack = "SOR";
                    this.App.MainForm.LoadInterfaceItem("Chain:ChainID=" + this.App.GetChainIdFromPrefix(this.txtPointName.Text).Trim());
                    this.App.MainForm.ActivateCurrentMobileControl(true);
                    return true;
                case "Q":
                    this.App.MainForm.ShowFeatureCodeBuilder("SORObservation", "P", this.txtFeature);
                    return true;
                // Digits are page commands: 1 and 2 page back and forward, 3 deletes, 4 and 5 roll
                // back and forward, 6 modifies, 7 reuses the point, 8 increments it, and 0 saves.
                case "1":
                    this.PageBack();
                    return true;
                case "2":
                    this.PageForward();
                    return true;
                case "3":
                    this.PageDelete();
                    return true;
                case "4":
                    this.RollPage(-1);
                    return true;
                case "5":
                    this.RollPage(1);
                    return true;
                case "6":
                    this.PageModify();
                    return true;
                case "7":
                    this.PageReUse();
                    return true;
                case "8":
                    this.PageIncrement();
                    return true;
                case "0":
                    this.PageSave();
                    return true;
                case "C":
                    this.App.MainForm.ShowComment("SORObservation", this.ObservationComment);
                    return true;
                case "F":
                    // F still returns false below so the hotkey goes on to focus the box. The code
                    // is recorded first, and Control_GotFocus then keeps it because CurrentFC is
                    // no longer empty.
                    this.CurrentFC = this.FeatureCodeOf(this.txtFeature.Text);
                    break;
                case "-":
                    // '-' is reported as handled even when the builder does not open.
                    this.ShowBuilderOnDash();
                    return true;
            }
            return false;
        }

        /// <summary>
        /// In CEFB mode a '-' after a code that has a builder template opens the builder on it.
        /// </summary>
        private bool ShowBuilderOnDash() {
            // InFCB is set before the builder opens, so the feature box exit that follows skips
            // the default-value prompt.
            if (this.App.CEFB_Mode && this.App.MainForm.HHFCB.FeatureCodeExists(this.txtFeature.Text, "p")) {
                this.InFCB = true;
                this.App.MainForm.ShowFeatureCodeBuilder("SORObservation", "P", this.txtFeature, true);
                return true;
            }
            return false;
        }

        protected override void Control_KeyPress(System.Windows.Forms.KeyPressEventArgs e) {
            // Enter is left to the message bar and focus handling; no filter sees it.
            if (e.KeyChar == '\r') {
                return;
            }
            if (this.txtFeature.Focused) {
                this.TextBox_KeyPress_FeatureCode(this.txtFeature, e);
                // When '-' opens the builder, the key is marked handled, so the dash is not also
                // typed into the box.
                if (e.KeyChar == '-' && this.ShowBuilderOnDash()) {
                    e.Handled = true;
                }
                return;
            }
            // FilteredBoxes[i] is filtered with Filters[i]; only the focused box takes the key.
            for (int i = 0; i < this.FilteredBoxes.Length; i++) {
                if (this.FilteredBoxes[i].Focused) {
                    this.TextBox_KeyPress_Filtered(this.FilteredBoxes[i], e, this.Filters[i]);
                }
            }
        }

        /// <summary>
        /// The feature and reference boxes are not in FilteredBoxes, so each changed text goes
        /// through exactly one of these handlers.
        /// </summary>
        protected override void TextBox_TextChanged(object sender, System.EventArgs e) {
            if (this.txtFeature.Focused) {
                this.TextBox_TextChanged_FeatureCode(this.txtFeature);
            } else if (this.txtReference.Focused) {
                this.TextBox_TextChanged_ReferenceName(this.txtReference);
            }
            for (int i = 0; i < this.FilteredBoxes.Length; i++) {
                if (this.FilteredBoxes[i].Focused) {
                    this.TextBox_TextChanged_Filtered(this.FilteredBoxes[i], this.Filters[i]);
                }
            }
        }

        /// <summary>
        /// Cycling the mode clears the reading fields the new mode does not carry.
        /// </summary>
        protected override void IncrementComboBoxSelection(System.Windows.Forms.ComboBox combo) {
            // The base call runs first, so cboMode.Text already holds the new mode when ModeUses
            // reads it.
            base.IncrementComboBoxSelection(combo);
            if (combo == this.cboMode) {
                for (int i = 0; i < this.ReadingBoxes.Length; i++) {
                    if (this.ModeUses(i) == false) {
                        this.ReadingBoxes[i].Text = "";
                    }
                }
                this.SetMessageBarText("Mode Changed!");
            }
        }

        private bool ModeUses(int reading_box) {
            // The letter for box i is looked up in the mode text. In mode "SO", box 2 (upper rod,
            // 'R') is not found and returns false, while box 0 ('S') returns true.
            return this.cboMode.Text.IndexOf(READING_MODE_LETTERS[reading_box]) > -1;
        }

        private void ClearReadingFields() {
            foreach (TextBox box in this.ReadingBoxes) {
                box.Text = "";
            }
        }

        private string RodDisplay(string rod_reading) {
            // A non-blank reading becomes text rounded to three decimals, the form compared with
            // in ModifyRecord.
            return rod_reading == "" ? "" : this.App.FormatMethods.RoundString(rod_reading, 3);
        }

        /// <summary>
        /// A stored offset is signed, negative to the left; it is shown as typed ones are, e.g.
        /// -12.3 as "12.30 L".
        /// </summary>
        private string OffsetDisplay(double offset) {
            // InvariantCulture keeps '.' as the decimal point. A zero offset gets the R suffix.
            string text = Math.Abs(offset).ToString(System.Globalization.CultureInfo.InvariantCulture) + (offset < 0 ? " L" : " R");
            // The ValidateOffset result is ignored; its ref formatting gives the displayed text.
            this.ValidateOffset(ref text);
            return text;
        }

        /// <summary>
        /// The texts the form shows for a stored reading, in the order mode, station, offset,
        /// upper, middle, lower; what the mode does not carry is blank.
        /// </summary>
        private string[] ReadingDisplay(SqlCeDataReader reading) {
            // The stored Type decides which values are filled, not the combo's current mode.
            string mode = this.App.Data.ObservationReadings.GetString(reading, "Type");
            string[] values = { mode, "", "", "", "", "" };
            // Each value is put in the form the boxes hold after validation, so stored and typed
            // readings compare as equal text.
            if (mode.IndexOf("S") > -1) {
                values[1] = this.App.FormatMethods.ConvertStationValueToText(this.App.Data.ObservationReadings.GetDouble(reading, "Station"));
            }
            if (mode.IndexOf("O") > -1) {
                values[2] = this.OffsetDisplay(this.App.Data.ObservationReadings.GetDouble(reading, "Offset"));
            }
            if (mode.IndexOf("R") > -1) {
                values[3] = this.RodDisplay(this.App.Data.ObservationReadings.GetString(reading, "UpperHair"));
                values[4] = this.RodDisplay(this.App.Data.ObservationReadings.GetString(reading, "MiddleHair"));
                values[5] = this.RodDisplay(this.App.Data.ObservationReadings.GetString(reading, "LowerHair"));
            }
            return values;
        }

        private Control[] ReadingFields() {
            // The order matches ReadingDisplay, with the mode first, so a changed mode also counts
            // as a reading change in ModifyRecord.
            return new Control[] { this.cboMode, this.txtStation, this.txtOffset, this.txtUpper, this.txtMiddle, this.txtLower };
        }

        /// <summary>
        /// Follows the setup to its point and returns that point's name, or "" when either row is
        /// missing.
        /// </summary>
        private string GetSetupText(string setup_id) {
            string txt = "";
            SqlCeDataReader setup_result = this.App.Data.Setups.CreatePrimaryDataReader(setup_id);
            if (this.App.Data.Read(setup_result)) {
                SqlCeDataReader point_result = this.App.Data.PointList.CreatePrimaryDataReader(this.App.Data.Setups.GetInt32(setup_result, "Point_ID"));
                if (this.App.Data.Read(point_result)) {
                    txt = this.App.Data.PointList.GetString(point_result, "PointName");
                }
                this.App.Data.CloseAndDispose(point_result);
            }
            this.App.Data.CloseAndDispose(setup_result);
            return txt;
        }

        /// <summary>
        /// False, with "Same as Setup!!!", when name is the active setup's point; otherwise the
        /// setup name is shown.
        /// </summary>
        private bool ShowActiveSetup(string name) {
            // Checks against the active setup, not the loaded one, and on success also updates the
            // application's setup display.
            string setup_text = this.GetSetupText(this.App.ActiveSetupID);
            if (name.ToUpper() == setup_text.ToUpper()) {
                this.SetMessageBarText("Same as Setup!!!");
                return false;
            }
            this.App.ActiveSetupNameDisplay = setup_text;
            this.lblSetup.Text = setup_text;
            return true;
        }
        #endregion

        #region Paging Functions
        /// <summary>
        /// Follows reading → observation → point → setup. Any missing link clears the form.
        /// </summary>
        internal void PageLoad(string reading_id) {
            try {
                // The IDs are cleared first, so a failed load leaves no record marked as loaded.
                this.LoadedSetupID = "";
                this.LoadedObservationID = "";
                this.LoadedReadingID = "";
                SqlCeDataReader observation = null;
                SqlCeDataReader point = null;
                SqlCeDataReader setup = null;
                // Each reader is opened only when the previous link was read. The ones never
                // opened stay null and are passed to CloseAndDispose below as they are.
                SqlCeDataReader reading = this.App.Data.ObservationReadings.CreatePrimaryDataReader(reading_id);
                bool success = this.App.Data.Read(reading);
                if (success) {
                    observation = this.App.Data.Observations.CreatePrimaryDataReader(this.App.Data.ObservationReadings.GetInt32(reading, "Observation_ID"));
                    success = this.App.Data.Read(observation);
                }
                if (success) {
                    point = this.App.Data.PointList.CreatePrimaryDataReader(this.App.Data.Observations.GetInt32(observation, "Point_ID"));
                    setup = this.App.Data.Setups.CreatePrimaryDataReader(this.App.Data.Observations.GetInt32(observation, "Setup_ID"));
                    // The && short-circuit means the setup is read only when the point was found.
                    success = this.App.Data.Read(point) && this.App.Data.Read(setup);
                }
                if (success) {
                    this.LoadedSetupID = this.App.Data.Setups.GetString(setup, "ID");
                    this.LoadedObservationID = this.App.Data.Observations.GetString(observation, "ID");
                    this.LoadedReadingID = reading_id;
                    // A loaded reading puts the form in modify mode: PageModify is allowed and
                    // RecordShotCheck no longer blocks paging.
                    this.PageModifyEnabled = true;
                    this.txtPointName.Text = this.App.Data.PointList.GetString(point, "PointName");
                    // Set so that a later prefix comparison starts from the loaded name.
                    this.LastPointName = this.txtPointName.Text;
                    this.txtFeature.Text = this.App.Data.PointList.GetString(point, "FeatureCode");
                    this.txtReference.Text = this.App.Data.PointList.GetString(point, "PointRefName");
                    this.cboGeometry.Text = this.App.Data.PointList.GetString(point, "PointGeometry");
                    this.cboAttribute.Text = this.App.Data.PointList.GetString(point, "DTMAttribute");
                    this.cboZone.Text = this.App.Data.PointList.GetString(point, "Zone");
                    this.ObservationComment = this.App.Data.PointList.GetString(point, "Comment");
                    this.txtRoute.Text = this.App.Data.Observations.GetString(observation, "RouteName");
                    // Fills the mode combo and the five reading boxes, leaving blank whatever the
                    // stored mode does not carry.
                    string[] values = this.ReadingDisplay(reading);
                    Control[] fields = this.ReadingFields();
                    for (int i = 0; i < fields.Length; i++) {
                        fields[i].Text = values[i];
                    }
                }
                // All four readers are closed before the success check, so neither outcome leaves
                // one open.
                this.App.Data.CloseAndDispose(reading);
                this.App.Data.CloseAndDispose(observation);
                this.App.Data.CloseAndDispose(point);
                this.App.Data.CloseAndDispose(setup);
                if (success == false) {
                    this.LastPointName = "";
                    this.App.MainForm.ClearMobileControl(this);
                    return;
                }
                // The label shows the loaded record's setup, which can differ from the one the
                // form was entered under.
                this.App.ActiveSetupNameDisplay = this.GetSetupText(this.LoadedSetupID);
                this.lblSetup.Text = this.App.ActiveSetupNameDisplay;
            } catch (System.Exception e) {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Saves a new reading, or rewrites a loaded one when called from PageModify: a changed
        /// point header is written in place, the old reading is flagged Modified and a new reading
        /// takes its page.
        /// </summary>
        internal override void PageSave() {
            // logic_path names the current stage, so a caught exception is logged and shown with
            // the step it failed in.
            string logic_path = "Save Initialize";
            // Read and reset first, so every early return below also clears the flag.
            bool modify = this.SaveInitiatedByPageModify;
            this.SaveInitiatedByPageModify = false;
            try {
                // In a modify, the record keeps its own setup and observation.
                string setup_id = modify ? this.LoadedSetupID : this.App.ActiveSetupID;
                string obs_id = modify ? this.LoadedObservationID : "";
                string previous_reading_id = this.LoadedReadingID;
                logic_path = "Page Save Allowed Check";
                if (this.IsPageSaveAllowed(setup_id, modify) == false) {
                    return;
                }
                // A new record always writes both header and reading; ModifyRecord narrows them in
                // modify mode.
                bool header_change = true;
                bool reading_change = true;
                if (modify) {
                    if (MessageBox.Show("Do you want to modify this record?", "Modify?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) {
                        return;
                    }
                    logic_path = "Modified Records Check";
                    // When nothing differs from the stored record, the save stops quietly; no
                    // reading is added and nothing is flagged.
                    if (this.ModifyRecord(ref header_change, ref reading_change) == false || (header_change == false && reading_change == false)) {
                        return;
                    }
                }
                this.App.MainForm.PageLoading = true;
                logic_path = "Save Point Info";
                _Application.PointAttributes atts = new _Application.PointAttributes();
                atts.point_name = this.txtPointName.Text;
                atts.ref_name = this.txtReference.Text;
                atts.point_geometry = this.cboGeometry.Text;
                atts.dtm_attrib = this.cboAttribute.Text;
                this.App.FormatMethods.IntTryParse(this.cboZone.Text, out atts.zone);
                atts.feature_code = this.txtFeature.Text;
                atts.comment = this.ObservationComment;
                atts.role = _Application.PointRoles.Measured;
                // The point row is written on every save and its ID becomes the active point; the
                // observation header is saved against that ID.
                this.App.AddPointName(this.txtPointName.Text);
                int point_id = this.App.AddPointListValue(atts, false, false);
                this.App.ActivePointListID = point_id.ToString();
                // Kept so that, in a modify, child rows and remarks can be moved from the old
                // observation ID to the one just saved.
                string previous_obs_id = obs_id;
                if (header_change) {
                    logic_path = "Save Observation Header";
                    // Without a header change in modify, obs_id stays the loaded observation and
                    // only a new reading is inserted under it.
                    obs_id = this.SaveObservationHeader(setup_id, point_id);
                }
                logic_path = "Save Observation Reading";
                string reading_id = this.SaveReading(obs_id);
                this.LoadedSetupID = setup_id;
                this.LoadedObservationID = obs_id;
                this.LoadedReadingID = reading_id;
                string new_id = "Observation:ObservationID=" + obs_id + ",ReadingID=" + reading_id;
                if (modify) {
                    logic_path = "Page Modify Updates";
                    // In a modify, the page entry at the bookmark is replaced in place, so the
                    // page order stays the same.
                    this.App.OBSPages[this.App.OBSBookmark] = new_id;
                    if (header_change) {
                        // Readings and remarks under the old observation are re-pointed to the
                        // saved one, and the old reading's remarks follow the new reading.
                        this.App.Data.UpdateObservationReadings(previous_obs_id, obs_id);
                        this.App.Data.UpdateObservationRemarks(previous_obs_id, obs_id);
                    }
                    this.App.Data.UpdateReadingRemarks(previous_reading_id, reading_id);
                } else {
                    logic_path = "Page Save Updates";
                    this.App.ActiveObservationID = obs_id;
                    this.App.ActiveReadingID = reading_id;
                    this.App.OBSPages.Add(new_id);
                    // A new page is appended and becomes current. With four pages already listed,
                    // the bookmark becomes 4.
                    this.App.OBSBookmark = this.App.OBSPages.Count - 1;
                    this.App.UpdateOBSRollPages(this.txtPointName.Text, this.cboGeometry.Text, this.cboAttribute.Text, this.cboZone.Text, this.txtReference.Text, this.txtFeature.Text, this.ObservationComment);
                    this.App.ActiveRemarkRefParentTable = this.App.Data.Observations.TableID;
                    this.App.ActiveRemarkRefParentID = obs_id;
                    this.App.ActiveRemarkRefTable = this.App.Data.ObservationReadings.TableID;
                    this.App.ActiveRemarkRefID = reading_id;
                }
                // The just-saved record counts as loaded, so a second plain save is refused with
                // "Already Recorded" and modify is allowed.
                this.PageModifyEnabled = true;
                logic_path = "Reload Interface";
                this.App.MainForm.LoadDesktopInterface();
                this.App.MainForm.LoadDesktopInterfaceItem(new_id);
                this.SetMessageBarText("Saved");
                this.txtMessageBar.Focus();
                this.App.MainForm.PageLoading = false;
            } catch (System.Exception e) {
                this.App.PollingLog_AddExceptionLog(e.StackTrace, e.Message, "SORObservation", "PageSave", logic_path);
                MessageBox.Show("Log=" + logic_path + " | " + e.Message);
            }
        }

        /// <summary>
        /// One observation per setup and point: an existing one, even a deleted one, is revived;
        /// a new one also puts the point on the active chains. Returns the observation ID.
        /// </summary>
        private string SaveObservationHeader(string setup_id, int point_id) {
            int setup_number = 0;
            // The ID text is parsed for the index lookup; text that does not parse leaves
            // setup_number at 0.
            this.App.FormatMethods.IntTryParse(setup_id, out setup_number);
            // Seeks the IDX_Setup_IDAndPoint_ID index on setup and point, so at most one
            // observation is kept for each pair.
            SqlCeResultSet o = this.App.Data.Observations.CreateResultSet("IDX_Setup_IDAndPoint_ID", setup_number, point_id);
            if (this.App.Data.Read(o)) {
                this.App.Data.Observations.SetBoolean(o, "Deleted", false);
                // A revived observation keeps its ID and takes the current route.
                this.App.Data.Observations.SetString(o, "RouteName", this.txtRoute.Text);
                o.Update();
            } else {
                SqlCeUpdatableRecord rec = o.CreateRecord();
                this.App.Data.Observations.SetInteger(rec, "Setup_ID", setup_id);
                this.App.Data.Observations.SetInteger(rec, "Point_ID", point_id);
                this.App.Data.Observations.SetString(rec, "RouteName", this.txtRoute.Text);
                // Positioned on the inserted row, so the ID read below is the new row's ID.
                o.Insert(rec, DbInsertOptions.PositionOnInsertedRow);
                // Only a point new to this setup is added to the chain list; re-saving an existing
                // pair does not add it again.
                this.App.AddPointToChainList(this.txtPointName.Text);
            }
            string obs_id = this.App.Data.Observations.GetString(o, "ID");
            this.App.Data.CloseAndDispose(o);
            return obs_id;
        }

        /// <summary>
        /// Inserts the reading with the values its mode carries; the others stay NULL. The offset
        /// is stored signed, negative to the left. Returns the reading ID.
        /// </summary>
        private string SaveReading(string obs_id) {
            string mode = this.cboMode.Text;
            SqlCeResultSet r = this.App.Data.ObservationReadings.CreatePrimaryResultSet();
            SqlCeUpdatableRecord rec = r.CreateRecord();
            this.App.Data.ObservationReadings.SetInteger(rec, "Observation_ID", obs_id);
            this.App.Data.ObservationReadings.SetString(rec, "Type", mode);
            // Timestamp of the save on the device's local clock, not of the reading's first entry.
            this.App.Data.ObservationReadings.SetDateTime(rec, "TimeStamp", DateTime.Now);
            if (mode.IndexOf("S") > -1) {
                this.App.Data.ObservationReadings.SetDouble(rec, "Station", this.App.FormatMethods.ConvertStationTextToValue(this.txtStation.Text));
            }
            if (mode.IndexOf("O") > -1) {
                double offset = 0;
                string side = "";
                // "12.30 L" splits into 12.3 and "L" and is stored as -12.3. Any other suffix
                // gives a positive value.
                this.App.FormatMethods.SplitDisplayToDistanceAndSuffix(this.txtOffset.Text, out offset, out side);
                this.App.Data.ObservationReadings.SetDouble(rec, "Offset", side == "L" ? -Math.Abs(offset) : Math.Abs(offset));
            }
            if (mode.IndexOf("R") > -1) {
                this.App.Data.ObservationReadings.SetDouble(rec, "UpperHair", this.txtUpper.Text);
                this.App.Data.ObservationReadings.SetDouble(rec, "MiddleHair", this.txtMiddle.Text);
                this.App.Data.ObservationReadings.SetDouble(rec, "LowerHair", this.txtLower.Text);
            }
            // A new reading starts neither deleted nor modified; ModifyRecord and PageDelete set
            // those flags later.
            this.App.Data.ObservationReadings.SetBoolean(rec, "Deleted", false);
            this.App.Data.ObservationReadings.SetBoolean(rec, "Modified", false);
            // Positioned on the inserted row, so the generated ID can be read.
            r.Insert(rec, DbInsertOptions.PositionOnInsertedRow);
            string reading_id = this.App.Data.ObservationReadings.GetString(r, "ID");
            this.App.Data.CloseAndDispose(r);
            return reading_id;
        }

        /// <summary>
        /// Checks, in order: reading not yet saved (unless modifying), setup exists and is not
        /// deleted, point name, mode, and every field the mode carries.
        /// </summary>
        private bool IsPageSaveAllowed(string setup_id, bool modify) {
            if (this.LoadedReadingID != "" && modify == false) {
                this.SetMessageBarText("Already Recorded");
                return false;
            }
            SqlCeDataReader setup_result = this.App.Data.Setups.CreatePrimaryDataReader(setup_id);
            // A missing setup row and a row flagged Deleted give the same message.
            bool setup_live = this.App.Data.Read(setup_result) && this.App.Data.Setups.GetBoolean(setup_result, "Deleted") == false;
            this.App.Data.CloseAndDispose(setup_result);
            if (setup_live == false) {
                this.SetMessageBarText("No Setup Record!");
                return false;
            }
            if (this.txtPointName.Text.Trim() == "") {
                this.SetMessageBarText("No Point Name!");
                return false;
            }
            if (this.cboMode.Text == "") {
                this.SetMessageBarText("No mode!");
                return false;
            }
            for (int i = 0; i < this.ReadingBoxes.Length; i++) {
                // The first carried field left blank stops the save. In mode SOR with a blank
                // offset, the message is "Missing O".
                if (this.ModeUses(i) && this.ReadingBoxes[i].Text.Trim() == "") {
                    this.SetMessageBarText("Missing " + this.ReadingBoxes[i].Tag.ToString().Substring(0, 1));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares the form with the stored point, route and reading. A changed point header is
        /// written in place; a changed record gets its old reading flagged Modified (PageSave
        /// inserts the replacement). Returns false only when the point cannot be found.
        /// </summary>
        private bool ModifyRecord(ref bool header_change, ref bool reading_change) {
            header_change = false;
            reading_change = false;
            SqlCeDataReader observation = this.App.Data.Observations.CreatePrimaryDataReader(this.LoadedObservationID);
            SqlCeResultSet point = null;
            if (this.App.Data.Read(observation)) {
                // A route change alone already counts as a header change.
                header_change = this.txtRoute.Text != this.App.Data.Observations.GetString(observation, "RouteName");
                point = this.App.Data.PointList.CreatePrimaryResultSet(this.App.Data.Observations.GetInt32(observation, "Point_ID"));
            }
            this.App.Data.CloseAndDispose(observation);
            if (this.App.Data.Read(point) == false) {
                this.App.Data.CloseAndDispose(point);
                MessageBox.Show("Unable to modify observation.  Could not find point: " + this.txtPointName.Text);
                return false;
            }
            // columns[i] is compared with values[i]. Both arrays must keep the same order, since a
            // changed column also marks the header changed.
            string[] columns = { "PointName", "PointGeometry", "DTMAttribute", "Zone", "FeatureCode", "PointRefName", "Comment" };
            string[] values = { this.txtPointName.Text, this.cboGeometry.Text, this.cboAttribute.Text, this.cboZone.Text, this.txtFeature.Text, this.txtReference.Text, this.ObservationComment };
            for (int i = 0; i < columns.Length; i++) {
                // Values are compared as exact text, so a case change in the name or feature code
                // counts as a change.
                if (values[i] != this.App.Data.PointList.GetString(point, columns[i])) {
                    header_change = true;
                }
            }
            if (header_change) {
                for (int i = 0; i < columns.Length; i++) {
                    // Zone is the only column written with SetInteger; the rest are written as
                    // text.
                    if (columns[i] == "Zone") {
                        this.App.Data.PointList.SetInteger(point, columns[i], values[i]);
                    } else {
                        this.App.Data.PointList.SetString(point, columns[i], values[i]);
                    }
                }
                // The point row is updated in place, so every observation of this point sees the
                // new header.
                point.Update();
            }
            this.App.Data.CloseAndDispose(point);

            SqlCeResultSet reading = this.App.Data.ObservationReadings.CreatePrimaryResultSet(this.LoadedReadingID);
            if (this.App.Data.Read(reading)) {
                // Stored values are formatted as the form shows them before comparing. A stored
                // offset of -12.3 matches a box showing "12.30 L".
                string[] stored = this.ReadingDisplay(reading);
                Control[] fields = this.ReadingFields();
                for (int i = 0; i < fields.Length; i++) {
                    if (fields[i].Text != stored[i]) {
                        reading_change = true;
                    }
                }
                if (reading_change || header_change) {
                    // The old row is kept and flagged Modified; PageSave inserts the replacement,
                    // and PageDelete refuses a flagged row afterwards.
                    this.App.Data.ObservationReadings.SetBoolean(reading, "Modified", true);
                    reading.Update();
                }
            }
            this.App.Data.CloseAndDispose(reading);
            return true;
        }

        /// <summary>
        /// Soft delete: the reading is flagged Deleted, and the observation too when no live
        /// reading remains under it. A reading already flagged Modified cannot be deleted.
        /// </summary>
        internal override void PageDelete() {
            // Nothing loaded, or the "-1" marker, means there is nothing to delete.
            if (this.LoadedReadingID == "" || this.LoadedReadingID == "-1") {
                this.SetMessageBarText("No Record Selected!");
                return;
            }
            SqlCeResultSet reading = this.App.Data.ObservationReadings.CreatePrimaryResultSet(this.LoadedReadingID);
            if (this.App.Data.Read(reading) == false) {
                this.App.Data.CloseAndDispose(reading);
                this.SetMessageBarText("No Record Selected!");
                return;
            }
            if (this.App.Data.ObservationReadings.GetBoolean(reading, "Modified")) {
                this.App.Data.CloseAndDispose(reading);
                MessageBox.Show("Record is modified. Delete not allowed.");
                return;
            }
            if (MessageBox.Show("Do you want to delete this record?", "Delete?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) {
                this.App.Data.CloseAndDispose(reading);
                return;
            }
            // The point-list entry is removed by name before the reading is flagged.
            this.App.DeletePointListValue(this.txtPointName.Text);
            this.App.Data.ObservationReadings.SetBoolean(reading, "Deleted", true);
            reading.Update();
            this.App.Data.CloseAndDispose(reading);

            // The scan over the observation's readings stops at the first one not flagged Deleted.
            // The reading flagged just above no longer counts.
            bool live_reading = false;
            SqlCeDataReader check = this.App.Data.ObservationReadings.CreateDataReader("IDX_Observation_ID", this.LoadedObservationID);
            while (live_reading == false && this.App.Data.Read(check)) {
                live_reading = this.App.Data.ObservationReadings.GetBoolean(check, "Deleted") == false;
            }
            this.App.Data.CloseAndDispose(check);
            if (live_reading == false) {
                // With no live reading left, the observation is flagged Deleted too. A later save
                // for the same setup and point clears that flag again.
                SqlCeResultSet observation = this.App.Data.Observations.CreatePrimaryResultSet(this.LoadedObservationID);
                if (this.App.Data.Read(observation)) {
                    this.App.Data.Observations.SetBoolean(observation, "Deleted", true);
                    observation.Update();
                }
                this.App.Data.CloseAndDispose(observation);
            }

            // The page is removed by its ID string; the previous page is then shown.
            string id = "Observation:ObservationID=" + this.LoadedObservationID + ",ReadingID=" + this.LoadedReadingID;
            this.App.MainForm.LoadInterface();
            this.App.MainForm.LoadInterfaceItem(id);
            // IndexOf returns -1 when the ID string is not in the list, and then no page is
            // removed.
            this.App.OBSBookmark = this.App.OBSPages.IndexOf(id);
            if (this.App.OBSBookmark > -1) {
                this.App.OBSPageDelete();
            }
            this.SetMessageBarFocus();
        }

        /// <summary>
        /// Allowed only on a loaded, non-deleted reading; PageSave does the comparison and write.
        /// </summary>
        internal override void PageModify() {
            // The lower-case "No record!" covers a form not in modify mode or without a loaded
            // reading.
            if (this.PageModifyEnabled == false || this.LoadedReadingID == "" || this.LoadedReadingID == "-1") {
                this.SetMessageBarText("No record!");
                return;
            }
            SqlCeResultSet rs = this.App.Data.ObservationReadings.CreatePrimaryResultSet(this.LoadedReadingID);
            bool found = this.App.Data.Read(rs);
            // Deleted is read only when the row was found.
            bool deleted = found && this.App.Data.ObservationReadings.GetBoolean(rs, "Deleted");
            this.App.Data.CloseAndDispose(rs);
            if (found == false) {
                this.SetMessageBarText("No Record!");
                return;
            }
            if (deleted) {
                MessageBox.Show("Record is deleted. Modify not allowed.");
                return;
            }
            this.SaveInitiatedByPageModify = true;
            // PageSave runs as a modify because of the flag. Afterwards the Loaded IDs hold the
            // new IDs it wrote, or the old ones when it stopped early, and that record is
            // reloaded.
            this.PageSave();
            this.App.MainForm.LoadInterface();
            this.App.MainForm.LoadInterfaceItem("Observation:ObservationID=" + this.LoadedObservationID + ",ReadingID=" + this.LoadedReadingID);
            this.SetMessageBarFocus();
        }

        /// <summary>
        /// Keeps the point header and clears the readings, so the same point can be read again.
        /// Refused for a deleted observation or a point equal to the setup.
        /// </summary>
        internal override void PageReUse() {
            if (this.LoadedReadingID == "" || this.LoadedReadingID == "-1") {
                this.SetMessageBarText("Record Last Shot!");
                return;
            }
            // Checks the observation's Deleted flag, not the reading's, since the reuse records
            // under that observation.
            SqlCeDataReader rs = this.App.Data.Observations.CreatePrimaryDataReader(this.LoadedObservationID);
            bool found = this.App.Data.Read(rs);
            bool deleted = found && this.App.Data.Observations.GetBoolean(rs, "Deleted");
            this.App.Data.CloseAndDispose(rs);
            if (found == false) {
                this.SetMessageBarText("No Record!");
                return;
            }
            if (deleted) {
                MessageBox.Show("Record is deleted. Can not reuse.");
                return;
            }
            if (this.ShowActiveSetup(this.txtPointName.Text) == false) {
                return;
            }
            // The header stays and the reading is released. The next save inserts a new reading,
            // and for the same setup it finds the existing observation.
            this.ClearReadingFields();
            this.LoadedReadingID = "";
            this.PageModifyEnabled = false;
            this.SetMessageBarText("Reuse Point Name");
        }

        /// <summary>
        /// Moves on to the next point name after a saved reading. The feature code is cut back to
        /// the part before its first '-' and the comment is dropped.
        /// </summary>
        internal override void PageIncrement() {
            if (this.LoadedReadingID == "" || this.LoadedReadingID == "-1") {
                this.SetMessageBarText("Record Last Shot!");
                return;
            }
            // An empty result means the name could not be advanced.
            string new_name = this.App.IncrementPointValue(this.txtPointName.Text);
            if (new_name == "") {
                this.SetMessageBarText("Invalid Point!");
                return;
            }
            if (this.ShowActiveSetup(new_name) == false) {
                return;
            }
            // In entry mode the name only advances if it is still the name rolled in.
            if (this.PageModifyEnabled) {
                // In modify mode CurrentPointName follows the new name, so leaving the box
                // unchanged does not trigger a lookup.
                this.txtPointName.Text = new_name;
                this.CurrentPointName = new_name;
            } else if (this.txtPointName.Text == this.RolledPointName) {
                // In entry mode CurrentPointName is left as it was, so the new name is looked up
                // when the point box is next left.
                this.txtPointName.Text = new_name;
            }
            this.ClearReadingFields();
            // Only the first dash-separated part is kept: "CURB-TOP" becomes "CURB".
            int dash = this.txtFeature.Text.IndexOf("-");
            if (dash > -1) {
                this.txtFeature.Text = this.txtFeature.Text.Substring(0, dash);
            }
            this.ObservationComment = "";
            this.LoadedReadingID = "";
            this.PageModifyEnabled = false;
            this.SetMessageBarText("Next Point Name");
        }

        /// <summary>
        /// Loads a point header from the roll list without readings. The tab-separated fields are:
        /// prefix, number, geometry, attribute, zone, reference, feature, comment.
        /// </summary>
        private void RollPage(int direction) {
            // Unsaved readings block the roll, so they are not lost.
            if (this.RecordShotCheck()) {
                return;
            }
            string page = direction >= 0 ? this.App.OBSPageRollForward() : this.App.OBSPageRollBack();
            string[] flds = page.Split(new char[] { '\t' });
            // Fewer than eight fields, for example the single empty field from an empty roll list,
            // leaves the form unchanged.
            if (flds.Length < 8) {
                this.SetMessageBarText("Setup List Empty");
                return;
            }
            // The name is prefix plus number, such as "TP" and "12" giving "TP12". A name equal to
            // the setup stops the roll before anything is written.
            if (this.ShowActiveSetup(flds[0] + flds[1]) == false) {
                return;
            }
            // The reading ID is taken from the page string at the current bookmark, and modify
            // mode is turned on, so RecordShotCheck does not block the next roll.
            this.LoadedReadingID = this.App.GetIdTagValue(this.App.OBSPages[this.App.OBSBookmark], "ReadingID");
            this.PageModifyEnabled = true;
            this.txtPointName.Text = flds[0] + flds[1];
            this.CurrentPointName = this.txtPointName.Text;
            this.RolledPointName = this.txtPointName.Text;
            this.cboGeometry.Text = flds[2];
            this.cboAttribute.Text = flds[3];
            this.cboZone.Text = flds[4];
            this.txtReference.Text = flds[5];
            this.txtFeature.Text = flds[6];
            this.ObservationComment = flds[7];
            // Readings are cleared even in modify mode; the roll brings only the point header.
            this.ClearReadingFields();
            this.SetMessageBarText("");
        }

        /// <summary>
        /// Pages back only when no unsaved reading would be lost.
        /// </summary>
        internal override void PageBack() {
            if (this.RecordShotCheck() == false) {
                this.App.OBSPageBack();
            }
        }

        /// <summary>
        /// Pages forward only when no unsaved reading would be lost.
        /// </summary>
        internal override void PageForward() {
            if (this.RecordShotCheck() == false) {
                this.App.OBSPageForward();
            }
        }

        /// <summary>
        /// Blocks navigation while an unsaved reading has any value. A loaded record never blocks.
        /// </summary>
        private bool RecordShotCheck() {
            if (this.PageModifyEnabled) {
                return false;
            }
            // Any box with text counts, including one the mode does not carry; whitespace is not
            // trimmed here.
            foreach (TextBox box in this.ReadingBoxes) {
                if (box.Text.Length > 0) {
                    this.SetMessageBarText("Record Last Shot!");
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
