/*
 * Provides the handheld data-entry page for one survey observation reading: horizontal angle,
 * zenith angle and distance, plus the point name and attributes, target height, eccentricity,
 * position set and telescope face. Values come from the keyboard or from a polled instrument, are
 * checked as each field loses focus, and PageSave writes them to the point list, observation
 * header and observation reading tables through App.Data. PageLoad reads them back by following
 * reading, then observation, then point and setup. The Loaded*ID fields and PageModifyEnabled are
 * shared state that tell every page command whether the screen shows a saved reading or a new,
 * unsaved shot. DisplayUserError compares a new shot with earlier readings through RepetitionCheck
 * or TraverseCheck and puts the differences on the message bar.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.ComponentModel;
using _Common.Survey;
using _Common.Survey.Polling;
using _Common.Survey.MainForm;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls {
    /// <summary>
    /// Page control built on _MobileControl. It uses inherited members such as txtMessageBar,
    /// MessageBarErrorMessage, SetMessageBarText, the Validate* helpers and the FILTER_* strings.
    /// Commands come from single keys typed into the message bar (see MessageBar_KeyPress).
    /// </summary>
    internal class HVDObservation : _Common.Survey.MainForm.MobileControls._MobileControl {
        protected _Application App;
        /// <summary>
        /// IDs of the record on screen. PageLoad and PageSave set them. An empty string, or "-1" in
        /// some checks, means no saved reading is loaded. A non-empty LoadedReadingID blocks a new
        /// save or poll unless the save comes from PageModify.
        /// </summary>
        internal string LoadedSetupID = "";
        internal string LoadedObservationID = "";
        internal string LoadedReadingID = "";
        /// <summary>
        /// Comment text for the point. It is not shown in a box; the "C" key opens it in
        /// MainForm.ShowComment, and it is saved to the point record's Comment column.
        /// </summary>
        internal string ObservationComment = "";
        /// <summary>
        /// SaveObservation and SaveReading are chosen by PageSave on each call. A fresh save sets
        /// both to true. A modify sets them from the header and reading differences that
        /// ModifyRecord finds.
        /// </summary>
        private bool SaveObservation = true;
        private bool SaveReading = true;
        /// <summary>
        /// True only while PageModify is inside its PageSave call. It makes PageSave use the loaded
        /// IDs instead of the active setup, and lets IsPageSaveAllowed and PagePoll accept a page
        /// that already has a LoadedReadingID.
        /// </summary>
        private bool SaveInitiatedByPageModify = false;
        /// <summary>
        /// True when the page shows a stored reading (after PageLoad, after a save, after
        /// RollPage). While true, H, V and D cannot be entered and their lost-focus checks are
        /// skipped. Leaving a loaded record for a new or same point name sets it back to false.
        /// </summary>
        private bool PageModifyEnabled = false;
        /// <summary>
        /// Name whose attributes were last looked up. GetPointAttributeValues compares the typed
        /// name with it to choose between a full lookup and a simple reset of the reading fields.
        /// </summary>
        private string CurrentPointName = "";
        /// <summary>
        /// Name placed by RollPage. In the new-shot state, PageIncrement replaces the point name
        /// only if the box still holds this value. Activate clears it.
        /// </summary>
        private string RolledPointName = "";
        /// <summary>
        /// Feature code as it was before editing. Focus on the feature box or the "F" key captures
        /// it. On lost focus it is compared with the new code to decide whether the comment must be
        /// cleared, and then it is reset to "".
        /// </summary>
        private string CurrentFC = "";
        /// <summary>
        /// Last valid target height the user typed. Clearing the box clears it. When a loaded
        /// record turns into a new shot, the target box is refilled from this value, so the height
        /// carries from shot to shot.
        /// </summary>
        private string TargetHeightSessionDefault = "";
        /// <summary>
        /// Point name from before the current edit. GetPointAttributeValues passes it to
        /// DoesPrefixMatch to decide whether the typed feature code is kept.
        /// </summary>
        private string LastPointName = "";
        /// <summary>
        /// Non-null while an instrument poll is running. PagePoll treats it as a busy flag, and
        /// PagePoll_PollingFinishedEvent sets it back to null.
        /// </summary>
        private _Common.Survey.Polling.Polling Polling = null;
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        protected System.Windows.Forms.TextBox txtPointName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        protected System.Windows.Forms.Button btnComments;
        private System.Windows.Forms.Label label7;
        protected System.Windows.Forms.TextBox txtFeature;
        private System.Windows.Forms.Label label8;
        protected System.Windows.Forms.TextBox txtReference;
        private System.Windows.Forms.Label label9;
        protected System.Windows.Forms.TextBox txtHorizontal;
        private System.Windows.Forms.Label label10;
        protected System.Windows.Forms.TextBox txtZenith;
        private System.Windows.Forms.Label label11;
        protected System.Windows.Forms.TextBox txtDistance;
        private System.Windows.Forms.Label label12;
        protected System.Windows.Forms.TextBox txtTarget;
        private System.Windows.Forms.Label label13;
        protected System.Windows.Forms.TextBox txtEccentricity;
        private System.Windows.Forms.Label label14;
        protected System.Windows.Forms.NumericUpDown updnPosition;
        private System.Windows.Forms.Label label15;
        protected System.Windows.Forms.ComboBox cboMode;
        protected System.Windows.Forms.ComboBox cboGeometry;
        protected System.Windows.Forms.ComboBox cboAttribute;
        protected System.Windows.Forms.ComboBox cboZone;
        protected System.Windows.Forms.ComboBox cboTelescopeFace;
        private System.Windows.Forms.Label lblSetup;
        protected System.Windows.Forms.Button btnFeatureCodeBuilder;

        /// <summary>
        /// Alias feature code that the default lookups in RequirePrompts and
        /// UpdateFeatureDefaultValues use instead of txtFeature. It is cleared after each update,
        /// and also when no prompt is needed.
        /// </summary>
        private string AliasFC_Temp = "";
        /// <summary>
        /// CheckFCUpdatePrompt records here whether the update came from the feature code builder;
        /// UpdateFeatureDefaultValues resets it.
        /// </summary>
        private bool FromFCB;
        /// <summary>
        /// Set when the "-" key opens the feature code builder from the feature box. The next
        /// feature lost focus clears it and skips the attribute prompt once.
        /// </summary>
        private bool InFCB;
        /// <summary>
        /// True only in modes "H" and "HD". In every other mode the telescope face follows the
        /// zenith angle and the face box refuses focus.
        /// </summary>
        private bool AllowTelescopeFaceChange;
        /// <summary>
        /// Face value saved when the face box gets focus, so Control_LostFocus can restore it if
        /// the change was not allowed.
        /// </summary>
        private string CurrentTelescopeFaceValue = "";
        /// <summary>
        /// Sets App before the rest of the setup. MaxLength caps the entry lengths, e.g. 8
        /// characters for point names. The spinner's Maximum is set to 9 before Value becomes 1 and
        /// Minimum becomes 1, so every assignment stays within the current range.
        /// </summary>
        internal HVDObservation(_Application app) : base(app) {
            AllowTelescopeFaceChange = false;
            this.App = app;
            this.InitializeComponent();
            // Runs after InitializeComponent, so DPI scaling replaces the Inherit mode the
            // designer code set.
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.txtPointName.MaxLength = 8;
            this.txtFeature.MaxLength = 18;
            this.txtReference.MaxLength = 16;
            this.txtHorizontal.MaxLength = 9;
            this.txtZenith.MaxLength = 9;
            this.txtDistance.MaxLength = 11;
            this.txtTarget.MaxLength = 7;
            this.txtEccentricity.MaxLength = 7;
            this.updnPosition.Maximum = 9;
            this.updnPosition.Value = 1;
            this.updnPosition.Minimum = 1;
            // Wired after InitializeComponent. InitializeControl later selects index 0 in cboMode,
            // and that selection already raises this handler.
            this.cboMode.SelectedIndexChanged += new System.EventHandler(this.cboMode_SelectedIndexChanged);
            this.SetStandardControlEvents();
        }
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (this.components != null) {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        // Component Designer generated code
        private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.txtPointName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.btnComments = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.txtFeature = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtReference = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.txtHorizontal = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.txtZenith = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.txtDistance = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.txtTarget = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.txtEccentricity = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.updnPosition = new System.Windows.Forms.NumericUpDown();
            this.label15 = new System.Windows.Forms.Label();
            this.cboMode = new System.Windows.Forms.ComboBox();
            this.cboGeometry = new System.Windows.Forms.ComboBox();
            this.cboAttribute = new System.Windows.Forms.ComboBox();
            this.cboZone = new System.Windows.Forms.ComboBox();
            this.cboTelescopeFace = new System.Windows.Forms.ComboBox();
            this.lblSetup = new System.Windows.Forms.Label();
            this.btnFeatureCodeBuilder = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            //txtMessageBar
            //
            this.txtMessageBar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtMessageBar.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.txtMessageBar.Size = new System.Drawing.Size(234, 21);
            //
            //label1
            //
            this.label1.Location = new System.Drawing.Point(95, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(20, 16);
            this.label1.Text = "M:";
            //
            //label3
            //
            this.label3.Location = new System.Drawing.Point(1, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(20, 16);
            this.label3.Text = "N:";
            //
            //label4
            //
            this.label4.Location = new System.Drawing.Point(81, 27);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(20, 16);
            this.label4.Text = "G:";
            //
            //txtPointName
            //
            this.txtPointName.Location = new System.Drawing.Point(16, 25);
            this.txtPointName.Name = "txtPointName";
            this.txtPointName.Size = new System.Drawing.Size(65, 21);
            this.txtPointName.TabIndex = 2;
            this.txtPointName.Tag = ("N, Point Name = ?");
            //
            //label5
            //
            this.label5.Location = new System.Drawing.Point(133, 27);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(20, 16);
            this.label5.Text = "A:";
            //
            //label6
            //
            this.label6.Location = new System.Drawing.Point(185, 27);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(20, 16);
            this.label6.Text = "Z:";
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
            this.label9.Text = "H:";
            //
            //txtHorizontal
            //
            this.txtHorizontal.Location = new System.Drawing.Point(16, 94);
            this.txtHorizontal.Name = "txtHorizontal";
            this.txtHorizontal.Size = new System.Drawing.Size(90, 21);
            this.txtHorizontal.TabIndex = 9;
            this.txtHorizontal.Tag = ("H, +H Direction = ?");
            //
            //label10
            //
            this.label10.Location = new System.Drawing.Point(1, 119);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(20, 16);
            this.label10.Text = "V:";
            //
            //txtZenith
            //
            this.txtZenith.Location = new System.Drawing.Point(16, 117);
            this.txtZenith.Name = "txtZenith";
            this.txtZenith.Size = new System.Drawing.Size(90, 21);
            this.txtZenith.TabIndex = 10;
            this.txtZenith.Tag = ("V, +V Direction = ?");
            //
            //label11
            //
            this.label11.Location = new System.Drawing.Point(1, 142);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(20, 16);
            this.label11.Text = "D:";
            //
            //txtDistance
            //
            this.txtDistance.Location = new System.Drawing.Point(16, 140);
            this.txtDistance.Name = "txtDistance";
            this.txtDistance.Size = new System.Drawing.Size(90, 21);
            this.txtDistance.TabIndex = 11;
            this.txtDistance.Tag = ("D, +Distance = ?");
            //
            //label12
            //
            this.label12.Location = new System.Drawing.Point(124, 96);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(20, 16);
            this.label12.Text = "T:";
            //
            //txtTarget
            //
            this.txtTarget.Location = new System.Drawing.Point(139, 94);
            this.txtTarget.Name = "txtTarget";
            this.txtTarget.Size = new System.Drawing.Size(97, 21);
            this.txtTarget.TabIndex = 12;
            this.txtTarget.Tag = ("T, Target Height?");
            //
            //label13
            //
            this.label13.Location = new System.Drawing.Point(124, 119);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(20, 16);
            this.label13.Text = "E:";
            //
            //txtEccentricity
            //
            this.txtEccentricity.Location = new System.Drawing.Point(139, 117);
            this.txtEccentricity.Name = "txtEccentricity";
            this.txtEccentricity.Size = new System.Drawing.Size(97, 21);
            this.txtEccentricity.TabIndex = 13;
            this.txtEccentricity.Tag = ("E, Eccentricity = ?");
            //
            //label14
            //
            this.label14.Location = new System.Drawing.Point(124, 142);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(20, 16);
            this.label14.Text = "P:";
            //
            //updnPosition
            //
            this.updnPosition.Location = new System.Drawing.Point(139, 140);
            this.updnPosition.Name = "updnPosition";
            this.updnPosition.Size = new System.Drawing.Size(40, 21);
            this.updnPosition.TabIndex = 14;
            this.updnPosition.Tag = ("P, Position Set?");
            //
            //label15
            //
            this.label15.Location = new System.Drawing.Point(183, 142);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(20, 16);
            this.label15.Text = "I:";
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
            //cboGeometry
            //
            this.cboGeometry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboGeometry.Location = new System.Drawing.Point(96, 25);
            this.cboGeometry.Name = "cboGeometry";
            this.cboGeometry.Size = new System.Drawing.Size(36, 22);
            this.cboGeometry.TabIndex = 3;
            this.cboGeometry.Tag = ("G, Point Geometry");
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
            //cboZone
            //
            this.cboZone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboZone.Location = new System.Drawing.Point(200, 25);
            this.cboZone.Name = "cboZone";
            this.cboZone.Size = new System.Drawing.Size(36, 22);
            this.cboZone.TabIndex = 5;
            this.cboZone.Tag = ("Z, Zone # (1-9) = ?");
            //
            //cboTelescopeFace
            //
            this.cboTelescopeFace.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTelescopeFace.Location = new System.Drawing.Point(196, 140);
            this.cboTelescopeFace.Name = "cboTelescopeFace";
            this.cboTelescopeFace.Size = new System.Drawing.Size(40, 21);
            this.cboTelescopeFace.TabIndex = 15;
            this.cboTelescopeFace.Tag = ("I, Telescope Face?");
            //
            //lblSetup
            //
            this.lblSetup.Location = new System.Drawing.Point(16, 5);
            this.lblSetup.Name = "lblSetup";
            this.lblSetup.Size = new System.Drawing.Size(62, 16);
            this.lblSetup.Text = "Setup";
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
            //HVDObservation
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.lblSetup);
            this.Controls.Add(this.cboTelescopeFace);
            this.Controls.Add(this.cboZone);
            this.Controls.Add(this.cboAttribute);
            this.Controls.Add(this.btnFeatureCodeBuilder);
            this.Controls.Add(this.cboGeometry);
            this.Controls.Add(this.cboMode);
            this.Controls.Add(this.txtDistance);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.updnPosition);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.txtEccentricity);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.txtZenith);
            this.Controls.Add(this.txtTarget);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.txtHorizontal);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.txtReference);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.txtFeature);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.btnComments);
            this.Controls.Add(this.txtPointName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label6);
            this.Name = "HVDObservation";
            this.Controls.SetChildIndex(this.label6, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.txtPointName, 0);
            this.Controls.SetChildIndex(this.btnComments, 0);
            this.Controls.SetChildIndex(this.label7, 0);
            this.Controls.SetChildIndex(this.txtFeature, 0);
            this.Controls.SetChildIndex(this.label8, 0);
            this.Controls.SetChildIndex(this.txtReference, 0);
            this.Controls.SetChildIndex(this.label9, 0);
            this.Controls.SetChildIndex(this.txtHorizontal, 0);
            this.Controls.SetChildIndex(this.label12, 0);
            this.Controls.SetChildIndex(this.label10, 0);
            this.Controls.SetChildIndex(this.txtTarget, 0);
            this.Controls.SetChildIndex(this.txtZenith, 0);
            this.Controls.SetChildIndex(this.label13, 0);
            this.Controls.SetChildIndex(this.txtEccentricity, 0);
            this.Controls.SetChildIndex(this.label14, 0);
            this.Controls.SetChildIndex(this.updnPosition, 0);
            this.Controls.SetChildIndex(this.label15, 0);
            this.Controls.SetChildIndex(this.label11, 0);
            this.Controls.SetChildIndex(this.txtDistance, 0);
            this.Controls.SetChildIndex(this.cboMode, 0);
            this.Controls.SetChildIndex(this.cboGeometry, 0);
            this.Controls.SetChildIndex(this.btnFeatureCodeBuilder, 0);
            this.Controls.SetChildIndex(this.cboAttribute, 0);
            this.Controls.SetChildIndex(this.cboZone, 0);
            this.Controls.SetChildIndex(this.cboTelescopeFace, 0);
            this.Controls.SetChildIndex(this.lblSetup, 0);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Fills the mode, geometry, attribute, zone and face lists from comma-separated text under
        /// /EFBMetaData/HandheldForms/HVDObservations in the settings XML, then selects the first
        /// item of each non-empty list. A missing node makes SelectSingleNode return null, so
        /// reading InnerText throws.
        /// </summary>
        internal override void InitializeControl() {
            // A read-only spinner with an Increment of 0 cannot be stepped by the user. The
            // position set changes only through PagePositionSet, PageLoad and the resets to
            // App.Position_Set.
            this.updnPosition.ReadOnly = true;
            this.updnPosition.Increment = 0;
            string list = "";
            string[] items = { "" };
            int i;
            list = this.App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/HVDObservations/Mode").InnerText;
            // Items are split but not trimmed. For example "H,HD,HVD" gives three items, "H, HD"
            // gives "H" and " HD", and empty text gives one empty item.
            items = list.Split(new char[] { ',' });
            for (i = 0; i <= items.Length - 1; i++) {
                this.cboMode.Items.Add(items[i]);
            }
            list = this.App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/HVDObservations/Geometry").InnerText;
            items = list.Split(new char[] { ',' });
            for (i = 0; i <= items.Length - 1; i++) {
                this.cboGeometry.Items.Add(items[i]);
            }
            list = this.App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/HVDObservations/Attribute").InnerText;
            items = list.Split(new char[] { ',' });
            for (i = 0; i <= items.Length - 1; i++) {
                this.cboAttribute.Items.Add(items[i]);
            }
            list = this.App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/HVDObservations/Zone").InnerText;
            items = list.Split(new char[] { ',' });
            for (i = 0; i <= items.Length - 1; i++) {
                this.cboZone.Items.Add(items[i]);
            }
            list = this.App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/HVDObservations/TelescopeFace").InnerText;
            items = list.Split(new char[] { ',' });
            for (i = 0; i <= items.Length - 1; i++) {
                this.cboTelescopeFace.Items.Add(items[i]);
            }
            // Setting index 0 raises cboMode_SelectedIndexChanged, which sets
            // AllowTelescopeFaceChange and shows "Mode Changed!".
            if (this.cboMode.Items.Count > 0) {
                this.cboMode.SelectedIndex = 0;
            }
            if (this.cboGeometry.Items.Count > 0) {
                this.cboGeometry.SelectedIndex = 0;
            }
            if (this.cboAttribute.Items.Count > 0) {
                this.cboAttribute.SelectedIndex = 0;
            }
            if (this.cboZone.Items.Count > 0) {
                this.cboZone.SelectedIndex = 0;
            }
            if (this.cboTelescopeFace.Items.Count > 0) {
                this.cboTelescopeFace.SelectedIndex = 0;
            }
            this.updnPosition.Value = 1;
        }

        /// <summary>
        /// Clears the base comment state and also this page's own comment field.
        /// </summary>
        internal override void ClearComment() {
            base.ClearComment();
            this.ObservationComment = "";
        }

        /// <summary>
        /// Shows the active setup's name and defaults the mode to "HVD" if none is selected. It
        /// clears RolledPointName so that PageIncrement does not treat a name left from an earlier
        /// visit as rolled.
        /// </summary>
        internal override void Activate(bool set_focus) {
            base.Activate(set_focus);
            this.lblSetup.Text = this.App.ActiveSetupNameDisplay;
            if (this.updnPosition.Value.ToString() == "") {
                this.updnPosition.Value = 1;
            }
            if (this.cboMode.Text == "") {
                this.cboMode.Text = "HVD";
            }
            this.RolledPointName = "";
        }

        /// <summary>
        /// Runs when a control gets focus. It records values from before the edit and sends focus
        /// back to the message bar from fields that the mode or the loaded-record state does not
        /// allow. Every refusal returns before the base handler runs.
        /// </summary>
        protected override void Control_GotFocus(object sender, System.EventArgs e) {
            // Captured as focus arrives, so the lookup on leaving the box can compare the new
            // name's prefix with the name from before the edit.
            if (this.txtPointName.Focused) {
                this.LastPointName = this.txtPointName.Text;
            }
            if (this.txtFeature.Focused) {
                // Only captured when empty, so a code already taken by the "F" key is not
                // overwritten by the focus event that follows.
                if (this.CurrentFC == "") {
                    string alias_code = "";
                    string alias_desc = "";
                    this.App.FormatMethods.ParseFeatureDescription(this.txtFeature.Text, out alias_code, out alias_desc);
                    this.CurrentFC = alias_code;
                }
            }
            if (this.txtHorizontal.Focused) {
                // H is refused when the mode has no "H" (e.g. "VD": IndexOf returns -1) or when a
                // saved record is shown. For a new shot the box is cleared; for a loaded record
                // the saved value stays visible.
                if (this.cboMode.Text.IndexOf("H") < 0 || this.PageModifyEnabled == true) {
                    if (this.PageModifyEnabled == false) {
                        this.txtHorizontal.Text = "";
                    }
                    this.MessageBarErrorMessage = "Can't Modify H:";
                    this.SetMessageBarFocus();
                    return;
                }
            }
            if (this.txtZenith.Focused) {
                // Same rule for the zenith: refused when the mode has no "V" or a saved record is
                // shown.
                if (this.cboMode.Text.IndexOf("V") < 0 || this.PageModifyEnabled == true) {
                    if (this.PageModifyEnabled == false) {
                        this.txtZenith.Text = "";
                    }
                    this.MessageBarErrorMessage = "Can't Modify V:";
                    this.SetMessageBarFocus();
                    return;
                }
            }
            if (this.txtDistance.Focused) {
                // Same rule for the distance: refused when the mode has no "D" or a saved record
                // is shown.
                if (this.cboMode.Text.IndexOf("D") < 0 || this.PageModifyEnabled == true) {
                    if (this.PageModifyEnabled == false) {
                        this.txtDistance.Text = "";
                    }
                    this.MessageBarErrorMessage = "Can't Modify D:";
                    this.SetMessageBarFocus();
                    return;
                }
            }
            if (this.txtEccentricity.Focused) {
                // Eccentricity needs both H and D in the mode, so "HD" and "HVD" accept it and
                // "HV" or "D" do not. It is not locked on loaded records.
                if (this.cboMode.Text.IndexOf("H") < 0 || this.cboMode.Text.IndexOf("D") < 0) {
                    this.txtEccentricity.Text = "";
                    this.MessageBarErrorMessage = "Wrong mode!";
                    this.SetMessageBarFocus();
                    return;
                }
            }
            if (this.cboTelescopeFace.Focused) {
                // Keeps the current face so that Control_LostFocus can put it back if the user
                // changes the list in a mode that does not allow it.
                if (this.AllowTelescopeFaceChange == false) {
                    this.CurrentTelescopeFaceValue = this.cboTelescopeFace.Text;
                    this.MessageBarErrorMessage = "Wrong mode!";
                    this.SetMessageBarFocus();
                    return;
                }
            }
            base.Control_GotFocus(sender, e);
        }

        /// <summary>
        /// Runs when a control loses focus. It dispatches on the control's Name to validate or
        /// normalise the value and to run follow-up lookups and checks. Controls not listed are
        /// ignored.
        /// </summary>
        protected override void Control_LostFocus(object sender, System.EventArgs e) {
            Control ctrl;
            string horiz_string;
            string zenith_string;
            string dist_string;
            string tgt_string;
            string eccent_string;

            ctrl = sender as Control;
            if (ctrl == null) {
                return;
            }
            switch (ctrl.Name) {
                case "txtPointName":
                    // Leaving the name box starts the point lookup that fills in attributes or
                    // resets the reading fields.
                    this.GetPointAttributeValues();
                    return;
                case "txtFeature":
                    string fd = this.txtFeature.Text;
                    string tmp_code = "";
                    string tmp_desc = "";
                    this.App.FormatMethods.ParseFeatureDescription(fd, out tmp_code, out tmp_desc);
                    bool update_prompt_required = false;
                    // A prompt is needed only if a code was captured before editing and it
                    // differs. For example, CurrentFC "TREE" and a new code "POLE" give true; an
                    // empty CurrentFC never does.
                    if (CurrentFC != tmp_code && CurrentFC != "") {
                        update_prompt_required = true;
                    }
                    this.CurrentFC = "";
                    // Keeps the code as typed. ValidateFeatureCode may rewrite fd, and if the code
                    // after validation equals the typed code no alias is involved, so the
                    // temporary alias is dropped.
                    this.AliasFC_Temp = tmp_code;
                    if (this.ValidateFeatureCode("P", ref fd)) {
                        this.App.FormatMethods.ParseFeatureDescription(fd, out tmp_code, out tmp_desc);
                        if (this.AliasFC_Temp == tmp_code) {
                            this.AliasFC_Temp = "";
                        }
                        this.txtFeature.Text = fd;
                        if (update_prompt_required) {
                            // The comment belonged to the old feature code, so it is cleared when
                            // the code changed.
                            this.ObservationComment = "";
                        }
                        // When focus left because the builder opened, the prompt is skipped once.
                        // An empty code also skips the prompt.
                        if (this.InFCB) {
                            this.InFCB = false;
                        } else {
                            if (this.txtFeature.Text == "") {
                                return;
                            }
                            this.CheckFCUpdatePrompt();
                        }
                    } else {
                        if (this.InFCB) {
                            this.InFCB = false;
                        }
                        // A code that fails validation is cleared together with any pending alias.
                        this.AliasFC_Temp = "";
                        this.txtFeature.Text = "";
                    }
                    return;
                case "txtHorizontal":
                    // Angles, zenith and distance are only checked for a new shot, because on a
                    // loaded record these boxes cannot be edited. Empty text is left alone. A
                    // valid value is written back in the form the validator returns, then
                    // DisplayUserError may show the repetition or traverse differences.
                    if (this.PageModifyEnabled == false) {
                        this.txtHorizontal.Text = this.txtHorizontal.Text.Trim();
                        horiz_string = this.txtHorizontal.Text;
                        if (horiz_string != "") {
                            if (this.ValidateHorizontalAngle(ref horiz_string)) {
                                this.txtHorizontal.Text = horiz_string;
                                this.DisplayUserError();
                            } else {
                                this.txtHorizontal.Text = "";
                            }
                        }
                    }
                    return;
                case "txtZenith":
                    if (this.PageModifyEnabled == false) {
                        this.txtZenith.Text = this.txtZenith.Text.Trim();
                        zenith_string = this.txtZenith.Text;
                        if (zenith_string != "") {
                            if (this.ValidateVerticalAngle(ref zenith_string)) {
                                this.txtZenith.Text = zenith_string;
                                this.DisplayUserError();
                            } else {
                                this.txtZenith.Text = "";
                            }
                        }
                        // Recomputed from whatever is now in the zenith box, even when it was just
                        // cleared as invalid, so the face always matches the shown zenith.
                        this.cboTelescopeFace.Text = this.App.FormatMethods.GetTelescopeFaceFromAngle(this.txtZenith.Text);
                    }
                    return;
                case "txtDistance":
                    if (this.PageModifyEnabled == false) {
                        this.txtDistance.Text = this.txtDistance.Text.Trim();
                        dist_string = this.txtDistance.Text;
                        if (dist_string != "") {
                            // The current mode is passed on, so the distance check can depend on
                            // it.
                            if (this.ValidateDistance(ref dist_string, this.cboMode.Text)) {
                                this.txtDistance.Text = dist_string;
                                this.DisplayUserError();
                            } else {
                                this.txtDistance.Text = "";
                            }
                        }
                    }
                    return;
                case "txtTarget":
                    // Not locked on loaded records. A valid height becomes the session default;
                    // emptying the box removes the default.
                    this.txtTarget.Text = this.txtTarget.Text.Trim();
                    tgt_string = this.txtTarget.Text;
                    if (tgt_string != "") {
                        if (this.ValidateTargetHeight(ref tgt_string)) {
                            this.txtTarget.Text = tgt_string;
                            this.TargetHeightSessionDefault = tgt_string;
                            this.DisplayUserError();
                        } else {
                            this.txtTarget.Text = "";
                        }
                    } else {
                        this.TargetHeightSessionDefault = "";
                    }
                    return;
                case "txtEccentricity":
                    this.txtEccentricity.Text = this.txtEccentricity.Text.Trim();
                    eccent_string = this.txtEccentricity.Text;
                    if (eccent_string != "") {
                        if (this.ValidateEccentricity(ref eccent_string)) {
                            this.txtEccentricity.Text = eccent_string;
                        } else {
                            this.txtEccentricity.Text = "";
                        }
                    }
                    return;
                case "cboMode":
                    // Mirrors cboMode_SelectedIndexChanged in case the mode text changed without a
                    // selection event.
                    if (this.cboMode.Text == "H" || this.cboMode.Text == "HD") {
                        this.AllowTelescopeFaceChange = true;
                    } else {
                        this.AllowTelescopeFaceChange = false;
                    }
                    return;
                case "cboTelescopeFace":
                    // Reverts any face change made in a mode where faces are derived from the
                    // zenith.
                    if (this.AllowTelescopeFaceChange == false) {
                        this.cboTelescopeFace.Text = this.CurrentTelescopeFaceValue;
                    }
                    return;
            }
        }

        /// <summary>
        /// Looks up or resets the page after the point name is edited. There are three paths: a
        /// changed, valid name fills attributes from App; a changed, invalid name is cleared with
        /// the lookup's message; an unchanged name only resets the reading fields if a saved record
        /// was shown. Each path that finishes leaves PageModifyEnabled false and LoadedReadingID
        /// empty.
        /// </summary>
        private void GetPointAttributeValues() {
            string tmp = "";
            string point_name = this.txtPointName.Text.Trim();
            if (point_name != this.CurrentPointName) {
                // lblSetup shows the setup point's name, so a shot to the point the instrument
                // stands on is refused (case-insensitive, "ab1" matches "AB1").
                if (point_name.ToUpper() == this.lblSetup.Text.ToUpper()) {
                    this.txtPointName.Text = "";
                    this.MessageBarErrorMessage = "Same as Setup!!!";
                    return;
                }
                // Reset before the lookup, so a failed or empty name leaves no stale match. An
                // empty name returns with the other fields untouched.
                this.CurrentPointName = "";
                if (point_name != "") {
                    _Application.PointAttributes point_atts;
                    point_atts = new _Application.PointAttributes();
                    string ignore = "";
                    // An empty return string means success. The name stored in point_atts is
                    // written back to the box, and ignore carries a message to show even on
                    // success.
                    tmp = this.App.GetValidPointNameAndAttributes(point_name, out point_atts, out ignore);
                    if (tmp == "") {
                        this.txtPointName.Text = point_atts.point_name;
                        // A typed feature code is kept only when the box is non-empty and
                        // DoesPrefixMatch reports that the old and new names share a prefix;
                        // otherwise the point's stored code replaces it.
                        if (this.txtFeature.Text == "" || this.App.DoesPrefixMatch(this.LastPointName, point_atts.point_name) == false) {
                            this.txtFeature.Text = point_atts.feature_code;
                        }
                        this.txtReference.Text = point_atts.ref_name;
                        this.cboGeometry.Text = point_atts.point_geometry;
                        this.cboAttribute.Text = point_atts.dtm_attrib;
                        this.cboZone.Text = point_atts.zone.ToString();
                        this.ObservationComment = point_atts.comment;
                        this.CurrentPointName = this.txtPointName.Text;
                        this.MessageBarErrorMessage = ignore;
                        // Moving from a loaded record to another name turns the page into a new
                        // shot: measurements are cleared, the session target height and
                        // App.Position_Set come back, and the face is emptied.
                        if (PageModifyEnabled == true) {
                            this.txtHorizontal.Text = "";
                            this.txtZenith.Text = "";
                            this.txtDistance.Text = "";
                            this.txtTarget.Text = this.TargetHeightSessionDefault;
                            this.txtEccentricity.Text = "";
                            this.updnPosition.Value = this.App.Position_Set;
                            this.cboTelescopeFace.Text = "";
                        }
                        this.LoadedReadingID = "";
                        this.LastPointName = this.txtPointName.Text;
                        // Runs the checks after the attributes are in place. It can overwrite the
                        // message from the lookup, and whatever message remains is then shown.
                        this.DisplayUserError(true);
                        this.SetMessageBarText(this.MessageBarErrorMessage);
                        this.PageModifyEnabled = false;
                        return;
                    } else {
                        this.txtPointName.Text = "";
                        this.MessageBarErrorMessage = tmp;
                    }
                }
            } else {
                // Same reset as above for an unchanged name, so re-entering the name of a loaded
                // record starts a new shot of that point.
                if (PageModifyEnabled == true) {
                    this.txtHorizontal.Text = "";
                    this.txtZenith.Text = "";
                    this.txtDistance.Text = "";
                    this.txtTarget.Text = this.TargetHeightSessionDefault;
                    this.txtEccentricity.Text = "";
                    this.updnPosition.Value = this.App.Position_Set;
                    this.cboTelescopeFace.Text = "";
                }
                this.LoadedReadingID = "";
                this.PageModifyEnabled = false;
                this.DisplayUserError(true);
                if (this.MessageBarErrorMessage == "") {
                    this.SetMessageBarText("Existing Name");
                } else {
                    this.SetMessageBarText(this.MessageBarErrorMessage);
                }
            }
        }

        /// <summary>
        /// Returns true when any non-empty feature default (point prefix, geometry, DTM attribute,
        /// zone) differs, case-insensitively, from the page. For example, a default geometry "L"
        /// against cboGeometry "P" gives true. An empty default never causes a prompt.
        /// </summary>
        private bool RequirePrompts() {
            string dgn_level = "P";
            bool flag = false;
            string code_to_check = "";
            if (this.AliasFC_Temp != "") {
                code_to_check = this.AliasFC_Temp;
            } else {
                // Uses the part before the first "-": "CURB-TOP" becomes "CURB". A leading "-" (n
                // == 0) leaves the whole text.
                code_to_check = this.txtFeature.Text;
                int n = code_to_check.IndexOf("-");
                if (n > 0) {
                    code_to_check = code_to_check.Substring(0, n);
                }
            }
            string temp = "";
            // App.FC_AliasValue is restored after the point_prefix lookup, so whatever that lookup
            // leaves there does not last. The three later lookups run without this restore.
            temp = this.App.FC_AliasValue;
            string point_prefix = this.App.GetAttributeFromFeature("point_prefix", code_to_check, dgn_level);
            this.App.FC_AliasValue = temp;
            string geometry = this.App.GetAttributeFromFeature("geometry", code_to_check, dgn_level);
            string dtm_attrib = this.App.GetAttributeFromFeature("dtm_attrib", code_to_check, dgn_level);
            string zone = this.App.GetAttributeFromFeature("zone", code_to_check, dgn_level);

            // The prefix is the text before the first digit: "AB12" gives "AB". A name with no
            // digit, such as "ABC", or one starting with a digit gives "", so a non-empty
            // point_prefix then counts as a mismatch.
            string pointname_prefix = "";
            for (int i = 0; i <= this.txtPointName.Text.Length - 1; i++) {
                if (Char.IsDigit(this.txtPointName.Text, i)) {
                    pointname_prefix = this.txtPointName.Text.Substring(0, i);
                    break;
                }
            }
            if (point_prefix.Length > 0) {
                if (point_prefix.ToUpper() != pointname_prefix.ToUpper()) {
                    flag = true;
                }
            }
            if (geometry.Length > 0) {
                if (geometry.ToUpper() != this.cboGeometry.Text.ToUpper()) {
                    flag = true;
                }
            }
            if (dtm_attrib.Length > 0) {
                if (dtm_attrib.ToUpper() != this.cboAttribute.Text.ToUpper()) {
                    flag = true;
                }
            }
            if (zone.Length > 0) {
                if (zone.ToUpper() != this.cboZone.Text.ToUpper()) {
                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// Runs the prompt check as an ordinary update, not one from the feature code builder.
        /// </summary>
        internal void CheckFCUpdatePrompt() {
            this.CheckFCUpdatePrompt(false);
        }

        /// <summary>
        /// Decides how feature defaults reach the page. On a blank page all defaults are applied
        /// silently ("B"). In CEFB mode a mismatch opens the attribute prompt and a match drops the
        /// alias. Otherwise the page is refreshed with its own values kept ("K").
        /// </summary>
        internal void CheckFCUpdatePrompt(bool from_fcb) {
            this.FromFCB = from_fcb;
            // A pending alias from the builder takes priority over any alias set during lost
            // focus.
            if (this.App.FC_AliasValue != "") {
                this.AliasFC_Temp = this.App.FC_AliasValue;
            }
            if (this.txtPointName.Text == "" && this.cboAttribute.Text == "" && this.cboGeometry.Text == "" && this.cboZone.Text == "") {
                this.UpdateFeatureDefaultValues("B");
                return;
            }
            if (App.CEFB_Mode) {
                if (this.RequirePrompts()) {
                    this.App.MainForm.ShowFeatureAttribPrompt("HVDObservation");
                    return;
                } else {
                    this.AliasFC_Temp = "";
                }
            } else {
                this.UpdateFeatureDefaultValues("K");
            }
        }

        /// <summary>
        /// Applies feature defaults for update_type: "B" sets point prefix and attributes, "P" only
        /// the point prefix, "A" only the attributes while keeping modify state, and "K" keeps
        /// everything but re-runs the lookup. Current values are copied first, the point name is
        /// set and looked up, and then the copied or default values are written back so they win
        /// over the stored point's values.
        /// </summary>
        internal void UpdateFeatureDefaultValues(string update_type) {
            string dgn_level = "P";
            string code_to_check = "";
            if (this.AliasFC_Temp != "") {
                code_to_check = this.AliasFC_Temp;
            } else {
                code_to_check = this.txtFeature.Text;
                int n = code_to_check.IndexOf("-");
                if (n > 0) {
                    code_to_check = code_to_check.Substring(0, n);
                }
            }
            bool unlock_modify = false;
            // GetPointAttributeValues clears LoadedReadingID and PageModifyEnabled. For "K" and
            // "A" on a loaded record both are restored afterwards, so the page stays in modify
            // state.
            string mem_page_modfy = this.LoadedReadingID;
            string pn = this.txtPointName.Text;
            string gm = this.cboGeometry.Text;
            string att = this.cboAttribute.Text;
            string zn = this.cboZone.Text;
            string fc = this.txtFeature.Text;
            string cmt = this.ObservationComment;
            if (update_type.ToUpper() == "B" || update_type.ToUpper() == "P") {
                // The point name becomes the feature's prefix (e.g. a code with prefix "TR" puts
                // "TR" in the name box). The old comment is dropped when a saved record was shown.
                pn = this.App.GetAttributeFromFeature("point_prefix", code_to_check, dgn_level);
                if (this.PageModifyEnabled == true) {
                    cmt = "";
                }
            }
            if (update_type.ToUpper() == "B" || update_type.ToUpper() == "A") {
                gm = this.App.GetAttributeFromFeature("geometry", code_to_check, dgn_level);
                att = this.App.GetAttributeFromFeature("dtm_attrib", code_to_check, dgn_level);
                zn = this.App.GetAttributeFromFeature("zone", code_to_check, dgn_level);
            }
            if (update_type.ToUpper() == "K" || update_type.ToUpper() == "A") {
                // Switching modify off before the lookup keeps the unchanged-name branch from
                // clearing H, V and D, so the measurements survive the refresh.
                if (this.PageModifyEnabled == true) {
                    unlock_modify = true;
                    this.PageModifyEnabled = false;
                }
            }
            this.LastPointName = this.txtPointName.Text;
            this.txtPointName.Text = pn;
            GetPointAttributeValues();
            this.cboGeometry.Text = gm;
            this.cboAttribute.Text = att;
            this.cboZone.Text = zn;
            this.txtFeature.Text = fc;
            this.ObservationComment = cmt;

            if (unlock_modify) {
                this.PageModifyEnabled = true;
                this.LoadedReadingID = mem_page_modfy;
            }

            // Alias state is cleared after every update, so the next lookup reads txtFeature
            // again.
            this.FromFCB = false;
            this.App.FC_AliasValue = "";
            this.AliasFC_Temp = "";
        }

        /// <summary>
        /// Handles command keys typed into the message bar. True means the key was consumed here.
        /// "I" and "F" can fall through to false after their side effects. Enter returns to the
        /// switchboard.
        /// </summary>
        protected override bool MessageBar_KeyPress(string keychar) {
            if (keychar == "\r") {
                this.App.MainForm.ShowMobileControl("Switchboard", true);
                this.App.MainForm.LoadDesktopInterfaceItem("Switchboard");
                return true;
            }

            switch (keychar) {
                case "F1":
                case "J":
                    // Tells the chain page to come back to this page, then opens the chain whose
                    // ID App derives from the point name's prefix.
                    this.App.OBSChainBounceBack = "HVD";
                    this.App.MainForm.LoadInterfaceItem("Chain:ChainID=" + this.App.GetChainIdFromPrefix(this.txtPointName.Text).Trim());
                    this.App.MainForm.ActivateCurrentMobileControl(true);
                    return true;
                case "Q":
                    this.App.MainForm.ShowFeatureCodeBuilder("HVDObservation", "P", this.txtFeature);
                    return true;
                // Digit keys are page commands: 1 back, 2 forward, 3 delete, 4 and 5 roll back or
                // forward, 6 modify, 7 reuse, 8 increment, 9 poll, 0 save.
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
                case "9":
                    this.PagePoll();
                    return true;
                case "0":
                    this.PageSave();
                    return true;
                case "C":
                    this.App.MainForm.ShowComment("HVDObservation", this.ObservationComment);
                    return true;
                case "P":
                    this.PagePositionSet();
                    return true;
                case "I":
                    // The face key is swallowed unless the mode allows manual face changes ("H" or
                    // "HD").
                    if (this.cboMode.Text != "H" && this.cboMode.Text != "HD") {
                        return true;
                    }
                    break;
                case "F":
                    // Captures the current feature code before it is edited, just as focus on the
                    // box does.
                    string alias_code = "";
                    string alias_desc = "";
                    this.App.FormatMethods.ParseFeatureDescription(this.txtFeature.Text, out alias_code, out alias_desc);
                    this.CurrentFC = alias_code;
                    break;
                case "-":
                    // Opens the builder in its continuation form only when the code exists at
                    // level "p". The key is consumed in every case.
                    if (this.App.CEFB_Mode) {
                        if (this.App.MainForm.HHFCB.FeatureCodeExists(this.txtFeature.Text, "p")) {
                            this.InFCB = true;
                            this.App.MainForm.ShowFeatureCodeBuilder("HVDObservation", "P", this.txtFeature, true);
                        }
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Filters key presses for the focused box. Enter is never filtered. Point names accept
        /// digits and upper-case letters; angles accept digits and spaces, e.g. "123 45 30".
        /// </summary>
        protected override void Control_KeyPress(System.Windows.Forms.KeyPressEventArgs e) {
            if (e.KeyChar != '\r') {
                if (this.txtPointName.Focused) {
                    this.TextBox_KeyPress_Filtered(this.txtPointName, e, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");
                } else if (this.txtFeature.Focused) {
                    this.TextBox_KeyPress_FeatureCode(this.txtFeature, e);
                    // "-" in the feature box behaves as it does in the message bar: it opens the
                    // builder for an existing code and swallows the key.
                    if (e.KeyChar == '-') {
                        if (this.App.CEFB_Mode) {
                            if (this.App.MainForm.HHFCB.FeatureCodeExists(this.txtFeature.Text, "p")) {
                                this.InFCB = true;
                                this.App.MainForm.ShowFeatureCodeBuilder("HVDObservation", "P", this.txtFeature, true);
                                e.Handled = true;
                            }
                        }
                    }
                } else if (this.txtReference.Focused) {
                    this.TextBox_KeyPress_Filtered(this.txtReference, e, "");
                } else if (this.txtHorizontal.Focused) {
                    this.TextBox_KeyPress_Filtered(this.txtHorizontal, e, "0123456789 ");
                } else if (this.txtZenith.Focused) {
                    this.TextBox_KeyPress_Filtered(this.txtZenith, e, "0123456789 ");
                } else if (this.txtDistance.Focused) {
                    this.TextBox_KeyPress_Filtered(this.txtDistance, e, FILTER_DISTANCE);
                } else if (this.txtTarget.Focused) {
                    this.TextBox_KeyPress_Filtered(this.txtTarget, e, FILTER_TARGET);
                } else if (this.txtEccentricity.Focused) {
                    this.TextBox_KeyPress_Filtered(this.txtEccentricity, e, FILTER_ECCENTRICITY);
                }
            }
        }

        /// <summary>
        /// Applies the same per-box filters when the text changes, with separate routines for
        /// feature codes and reference names.
        /// </summary>
        protected override void TextBox_TextChanged(object sender, System.EventArgs e) {
            if (this.txtPointName.Focused) {
                this.TextBox_TextChanged_Filtered(this.txtPointName, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            } else if (this.txtFeature.Focused) {
                this.TextBox_TextChanged_FeatureCode(this.txtFeature);
            } else if (this.txtReference.Focused) {
                this.TextBox_TextChanged_ReferenceName(this.txtReference);
            } else if (this.txtHorizontal.Focused) {
                this.TextBox_TextChanged_Filtered(this.txtHorizontal, "0123456789 ");
            } else if (this.txtZenith.Focused) {
                this.TextBox_TextChanged_Filtered(this.txtZenith, "0123456789 ");
            } else if (this.txtDistance.Focused) {
                this.TextBox_TextChanged_Filtered(this.txtDistance, FILTER_DISTANCE);
            } else if (this.txtTarget.Focused) {
                this.TextBox_TextChanged_Filtered(this.txtTarget, FILTER_TARGET);
            } else if (this.txtEccentricity.Focused) {
                this.TextBox_TextChanged_Filtered(this.txtEccentricity, FILTER_ECCENTRICITY);
            }
        }

        /// <summary>
        /// Loads a saved reading by following reading, then observation, then point, and
        /// observation then setup, one primary reader each. If any link is missing, the page is
        /// cleared. On success the page holds the stored values and enters modify state.
        /// </summary>
        internal void PageLoad(string reading_id_string) {
            try {
                // IDs are cleared first, so a failed load leaves nothing that points at the
                // previous record.
                LoadedSetupID = "";
                LoadedObservationID = "";
                LoadedReadingID = "";
                bool success = false;
                SqlCeDataReader reading_result = this.App.Data.ObservationReadings.CreatePrimaryDataReader(reading_id_string);
                if (reading_result != null) {
                    success = reading_result.Read();
                }
                int observation_id = -1;
                SqlCeDataReader observation_result = null;
                if (success) {
                    success = false;
                    observation_id = this.App.Data.ObservationReadings.GetInt32(reading_result, "Observation_ID");
                    observation_result = this.App.Data.Observations.CreatePrimaryDataReader(observation_id);
                    if (observation_result != null) {
                        success = observation_result.Read();
                    }
                }
                int point_id = -1;
                SqlCeDataReader point_result = null;
                if (success) {
                    success = false;
                    point_id = this.App.Data.Observations.GetInt32(observation_result, "Point_ID");
                    point_result = this.App.Data.PointList.CreatePrimaryDataReader(point_id);
                    if (point_result != null) {
                        success = point_result.Read();
                    }
                }
                int setup_id = -1;
                SqlCeDataReader setup_result = null;
                if (success) {
                    success = false;
                    setup_id = this.App.Data.Observations.GetInt32(observation_result, "Setup_ID");
                    setup_result = this.App.Data.Setups.CreatePrimaryDataReader(setup_id);
                    if (setup_result != null) {
                        success = setup_result.Read();
                    }
                }
                // Closes the readers opened so far, then clears the page and its name and comment
                // state.
                if (success == false) {
                    this.App.Data.CloseAndDispose(reading_result);
                    this.App.Data.CloseAndDispose(observation_result);
                    this.App.Data.CloseAndDispose(point_result);
                    this.App.Data.CloseAndDispose(setup_result);
                    this.LastPointName = "";
                    this.App.MainForm.ClearMobileControl(this);
                    this.ObservationComment = "";
                    return;
                }
                LoadedSetupID = this.App.Data.Setups.GetString(setup_result, "ID");
                LoadedObservationID = observation_id.ToString();
                LoadedReadingID = reading_id_string;

                // Marks the page as showing a stored reading: H, V and D are locked and a plain
                // save is refused.
                PageModifyEnabled = true;
                this.txtPointName.Text = this.App.Data.PointList.GetString(point_result, "PointName");
                this.LastPointName = this.txtPointName.Text;
                this.txtFeature.Text = this.App.Data.PointList.GetString(point_result, "FeatureCode");
                this.txtReference.Text = this.App.Data.PointList.GetString(point_result, "PointRefName");
                this.cboGeometry.Text = this.App.Data.PointList.GetString(point_result, "PointGeometry");
                this.cboAttribute.Text = this.App.Data.PointList.GetString(point_result, "DTMAttribute");
                this.cboZone.Text = this.App.Data.PointList.GetString(point_result, "Zone");
                this.ObservationComment = this.App.Data.PointList.GetString(point_result, "Comment");

                string degree = "";
                string minute = "";
                string second = "";
                string mode = this.App.Data.ObservationReadings.GetString(reading_result, "Type");
                this.cboMode.Text = mode;
                this.txtHorizontal.Text = "";
                // Only the parts named in the mode are read. The three components are joined with
                // spaces, e.g. "45 30 15", and GetValidAngleDisplay formats them.
                if (mode.IndexOf("H") > -1) {
                    degree = this.App.Data.ObservationReadings.GetString(reading_result, "HorizDeg");
                    minute = this.App.Data.ObservationReadings.GetString(reading_result, "HorizMin");
                    second = this.App.Data.ObservationReadings.GetString(reading_result, "HorizSec");
                    this.txtHorizontal.Text = this.App.FormatMethods.GetValidAngleDisplay(degree + " " + minute + " " + second);
                }
                this.txtZenith.Text = "";
                if (mode.IndexOf("V") > -1) {
                    degree = this.App.Data.ObservationReadings.GetString(reading_result, "VertDeg");
                    minute = this.App.Data.ObservationReadings.GetString(reading_result, "VertMin");
                    second = this.App.Data.ObservationReadings.GetString(reading_result, "VertSec");
                    this.txtZenith.Text = this.App.FormatMethods.GetValidAngleDisplay(degree + " " + minute + " " + second);
                }
                this.txtDistance.Text = "";
                if (mode.IndexOf("D") > -1) {
                    string val = this.App.Data.ObservationReadings.GetString(reading_result, "Distance");
                    string suffix = this.App.Data.ObservationReadings.GetString(reading_result, "DistanceType");
                    // Value and type are joined, e.g. "12.345" and "H" give "12.345H".
                    // ModifyRecord formats distances the same way, so an unchanged page compares
                    // equal.
                    this.txtDistance.Text = this.App.FormatMethods.DisplayDistanceAndType(val + suffix, 3, "S");
                }
                int pos = this.App.Data.ObservationReadings.GetInt32(reading_result, "PositionNo");
                // Zero or negative stored positions show as 1, the spinner's Minimum.
                if (pos <= 0) {
                    pos = 1;
                }
                this.updnPosition.Value = pos;
                this.cboTelescopeFace.Text = this.App.Data.ObservationReadings.GetString(reading_result, "TelescopeOrient");
                this.txtTarget.Text = this.App.FormatMethods.DisplayDistanceAndType(this.App.Data.ObservationReadings.GetString(reading_result, "TargetHeight"), 3);
                string orientation = this.App.Data.ObservationReadings.GetString(reading_result, "EccentricOrientation");
                string dToDisplay = this.App.Data.ObservationReadings.GetString(reading_result, "EccentricDistance");
                this.txtEccentricity.Text = this.App.FormatMethods.DisplayDistanceAndType(dToDisplay, 3, orientation);

                this.App.Data.CloseAndDispose(reading_result);
                this.App.Data.CloseAndDispose(observation_result);
                this.App.Data.CloseAndDispose(point_result);
                this.App.Data.CloseAndDispose(setup_result);

                // The loaded reading may belong to another setup than the active one, so the setup
                // label follows the record.
                this.App.ActiveSetupNameDisplay = this.GetSetupText(LoadedSetupID);
                this.lblSetup.Text = this.App.ActiveSetupNameDisplay;
            } catch (System.Exception e) {
                // Any error is shown in a box; fields set before it keep their new values.
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Writes the page. Checks come first, then the point list entry, then the observation
        /// header (found by setup and point, or created), then a new reading row, and finally the
        /// page list and interface are updated. A modify never edits the old reading: it flags it
        /// Modified and inserts a replacement.
        /// </summary>
        internal override void PageSave() {
            // logic_path names the current stage so the exception log shows where a failure
            // happened.
            string logic_path = "Save Initialize";
            string log_msg = "";
            try {
                string setup_id = App.ActiveSetupID;
                string obs_id = "";
                string reading_id = "";

                // A modify writes under the loaded record's setup and IDs; a fresh save uses the
                // active setup.
                if (SaveInitiatedByPageModify == true) {
                    setup_id = LoadedSetupID;
                    obs_id = LoadedObservationID;
                    reading_id = LoadedReadingID;
                }
                log_msg = "setup_id=" + setup_id;
                log_msg += " observation_id=" + obs_id;
                log_msg += " reading_id=" + reading_id;

                logic_path = "Page Save Allowed Check";
                if (IsPageSaveAllowed(setup_id) == false) {
                    return;
                }

                // The old IDs are kept before new rows replace the Loaded* fields, so the page
                // list and remarks can be re-pointed afterwards.
                string previous_obs_id = LoadedObservationID;
                string previous_reading_id = LoadedReadingID;
                log_msg += " old_observation_id=" + previous_obs_id;
                log_msg += " old_reading_id=" + previous_reading_id;

                bool flag_modified = false;
                bool header_change = false;
                bool reading_change = false;
                if (SaveInitiatedByPageModify) {
                    string msg = "Do you want to modify this record?";
                    if (MessageBox.Show(msg, "Modify?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) {
                        return;
                    }
                    logic_path = "Modified Records Check";
                    // ModifyRecord updates the point row in place and flags the old reading; a
                    // false return means the point could not be found.
                    if (ModifyRecord(ref header_change, ref reading_change) == false) {
                        return;
                    }

                    log_msg += " header_change=" + header_change.ToString();
                    log_msg += " reading_change=" + reading_change.ToString();

                    SaveInitiatedByPageModify = false;
                    flag_modified = true;
                    // A header change forces both writes. For example, if only H changed, the
                    // header pass is skipped and a new reading goes under the existing observation
                    // ID. Because SaveObservation true implies SaveReading true, the reading
                    // branch below always runs when anything is saved.
                    this.SaveObservation = header_change;
                    if (header_change) {
                        this.SaveReading = header_change;
                    } else {
                        this.SaveReading = reading_change;
                    }
                } else {
                    this.SaveObservation = true;
                    this.SaveReading = true;
                }
                // A modify with no differences ends here without writing.
                if (SaveObservation == false && SaveReading == false) {
                    return;
                }

                int deg = 0;
                int min = 0;
                double sec = 0;
                double val = 0;
                logic_path = "Initialize Time Stamp";
                // The main form is marked as loading until the reading branch finishes.
                App.MainForm.PageLoading = true;
                string tm = DateTime.Now.ToString();

                logic_path = "Save Point Info 1";
                _Application.PointAttributes atts = new _Application.PointAttributes();
                atts.point_name = this.txtPointName.Text;
                atts.ref_name = this.txtReference.Text;
                atts.point_geometry = this.cboGeometry.Text;
                atts.dtm_attrib = this.cboAttribute.Text;
                // A zone that does not parse leaves atts.zone at its default.
                if (this.App.FormatMethods.IntTryParse(this.cboZone.Text, out deg)) {
                    atts.zone = deg;
                }
                atts.feature_code = this.txtFeature.Text;
                atts.comment = this.ObservationComment;
                atts.role = "measured";
                logic_path = "Save Point Info 2";
                this.App.AddPointName(this.txtPointName.Text);
                logic_path = "Save Point Info 3";
                // p is the point list ID that keys the observation header.
                int p = this.App.AddPointListValue(atts, false, false);
                this.App.ActivePointListID = p.ToString();
                log_msg += " point_id=" + p;
                log_msg += " time_stamp=" + tm;

                int setup_id_number = 0;
                this.App.FormatMethods.IntTryParse(setup_id, out setup_id_number);
                if (this.SaveObservation) {
                    logic_path = "Save Observation Header";
                    // One header per setup and point pair. A repeat shot of the same point from
                    // the same setup reuses the header, and its Deleted flag is cleared so a
                    // deleted header comes back.
                    SqlCeResultSet o = App.Data.Observations.CreateResultSet("IDX_Setup_IDAndPoint_ID", setup_id_number, p);
                    if (o != null) {
                        if (o.Read()) {
                            logic_path = "Update Observation Header";
                            obs_id = App.Data.Observations.GetString(o, "ID");
                            this.LoadedObservationID = obs_id;
                            this.LoadedSetupID = setup_id;

                            App.Data.Observations.SetBoolean(o, "Deleted", false);
                            logic_path = "Commit Observation Header Update";
                            o.Update();

                        } else {
                            logic_path = "Create New Observation Header";
                            SqlCeUpdatableRecord rec = o.CreateRecord();
                            App.Data.Observations.SetInteger(rec, "Setup_ID", setup_id);
                            App.Data.Observations.SetInteger(rec, "Point_ID", p);
                            logic_path = "Commit New Observation Header Record";
                            // Positioning on the inserted row lets the next line read the new ID.
                            o.Insert(rec, DbInsertOptions.PositionOnInsertedRow);
                            logic_path = "Set New Observation Header Vars";
                            obs_id = App.Data.Observations.GetString(o, "ID");
                            this.LoadedObservationID = obs_id;
                            this.LoadedSetupID = setup_id;

                            logic_path = "Add Point to Chain List.";
                            // Only a newly created header adds the point to the chain list.
                            this.App.AddPointToChainList(this.txtPointName.Text);
                        }
                        logic_path = "Observation Header Clean up";
                        App.Data.CloseAndDispose(o);
                    }
                }
                if (this.SaveReading) {
                    logic_path = "Save Observation Reading 1";
                    // Every save inserts a new reading row, and the timestamp is shared with the
                    // log.
                    SqlCeResultSet r = App.Data.ObservationReadings.CreatePrimaryResultSet();
                    SqlCeUpdatableRecord rec = r.CreateRecord();
                    logic_path = "Save Observation Reading 2";
                    App.Data.ObservationReadings.SetInteger(rec, "Observation_ID", obs_id);
                    App.Data.ObservationReadings.SetString(rec, "Type", this.cboMode.Text);
                    App.Data.ObservationReadings.SetDateTime(rec, "TimeStamp", tm);
                    App.Data.ObservationReadings.SetInteger(rec, "PositionNo", this.updnPosition.Value.ToString());
                    App.Data.ObservationReadings.SetString(rec, "TelescopeOrient", this.cboTelescopeFace.Text);
                    App.Data.ObservationReadings.SetDouble(rec, "TargetHeight", this.txtTarget.Text);
                    logic_path = "Save Observation Reading E";
                    // Eccentricity is stored only when entered; its display text is split into a
                    // number and a suffix.
                    if (this.txtEccentricity.Text.Length > 0) {
                        val = 0;
                        string dir = "";
                        this.App.FormatMethods.SplitDisplayToDistanceAndSuffix(this.txtEccentricity.Text, out val, out dir);
                        App.Data.ObservationReadings.SetDouble(rec, "EccentricDistance", val);
                        App.Data.ObservationReadings.SetString(rec, "EccentricOrientation", dir);
                    }
                    logic_path = "Save Observation Reading H";
                    // Only the components in the mode are stored; the other angle and distance
                    // columns are left unset on the new row.
                    if (this.cboMode.Text.IndexOf("H") > -1) {
                        this.App.FormatMethods.DisplayAngleToComponents(this.txtHorizontal.Text, out deg, out min, out sec);
                        App.Data.ObservationReadings.SetInteger(rec, "HorizDeg", deg);
                        App.Data.ObservationReadings.SetInteger(rec, "HorizMin", min);
                        App.Data.ObservationReadings.SetDouble(rec, "HorizSec", sec);
                    }
                    logic_path = "Save Observation Reading V";
                    if (this.cboMode.Text.IndexOf("V") > -1) {
                        this.App.FormatMethods.DisplayAngleToComponents(this.txtZenith.Text, out deg, out min, out sec);
                        App.Data.ObservationReadings.SetInteger(rec, "VertDeg", deg);
                        App.Data.ObservationReadings.SetInteger(rec, "VertMin", min);
                        App.Data.ObservationReadings.SetDouble(rec, "VertSec", sec);
                    }
                    logic_path = "Save Observation Reading D";
                    if (this.cboMode.Text.IndexOf("D") > -1) {
                        val = 0;
                        string dir = "";
                        this.App.FormatMethods.SplitDisplayToDistanceAndSuffix(this.txtDistance.Text, out val, out dir);
                        App.Data.ObservationReadings.SetDouble(rec, "Distance", val);
                        App.Data.ObservationReadings.SetString(rec, "DistanceType", dir);
                    }
                    logic_path = "Save Observation Reading Commit";
                    r.Insert(rec, DbInsertOptions.PositionOnInsertedRow);
                    reading_id = App.Data.ObservationReadings.GetString(r, "ID");
                    this.LoadedReadingID = reading_id;
                    App.Data.CloseAndDispose(r);
                    log_msg += " LoadedReadingID=" + LoadedReadingID;
                    string new_id = "";
                    // A modify replaces the old reading's own page entry. A fresh save appends a
                    // page and moves the bookmark to it.
                    if (flag_modified) {
                        logic_path = "Page Modify OBSPages Updates";
                        new_id = "Observation:ObservationID=" + this.LoadedObservationID;
                        new_id += ",ReadingID=" + this.LoadedReadingID;
                        // The old page entry is found by the exact string built from the previous
                        // IDs and replaced in place, so the page order is kept.
                        this.App.OBSPages[this.App.OBSPages.IndexOf("Observation:ObservationID=" + previous_obs_id + ",ReadingID=" + previous_reading_id)] = new_id;
                        if (header_change) {
                            logic_path = "Page Modify Observations Readings ID Updates";
                            // Readings and remarks filed under the previous observation ID move to
                            // the one written now.
                            App.Data.UpdateObservationReadings(previous_obs_id, LoadedObservationID);
                            logic_path = "Page Modify Observation Remark ID Updates";
                            App.Data.UpdateObservationRemarks(previous_obs_id, LoadedObservationID);
                        }
                        logic_path = "Page Modify Reading Remark ID Updates";
                        // Remarks on the old reading always move to the replacement reading.
                        App.Data.UpdateReadingRemarks(previous_reading_id, LoadedReadingID);

                        this.txtMessageBar.Focus();
                    } else {
                        logic_path = "Page Save OBSPages Updates";
                        App.ActiveObservationID = obs_id;
                        App.ActiveReadingID = reading_id;
                        new_id = "Observation:ObservationID=" + this.App.ActiveObservationID;
                        new_id += ",ReadingID=" + this.App.ActiveReadingID;
                        this.App.OBSPages.Add(new_id);
                        // The bookmark moves to the new entry at Count - 1; with 4 pages before
                        // the Add it becomes 4. Remark targets are set to the new observation and
                        // reading.
                        this.App.OBSBookmark = this.App.OBSPages.Count - 1;
                        this.App.UpdateOBSRollPages(this.txtPointName.Text, this.cboGeometry.Text, this.cboAttribute.Text, this.cboZone.Text, this.txtReference.Text, this.txtFeature.Text, this.ObservationComment);
                        this.App.ActiveRemarkRefParentTable = App.Data.Observations.TableID;
                        this.App.ActiveRemarkRefParentID = this.App.ActiveObservationID;
                        this.App.ActiveRemarkRefTable = App.Data.ObservationReadings.TableID;
                        this.App.ActiveRemarkRefID = this.App.ActiveReadingID;
                    }
                    // After a save the page shows the stored reading, so a second save is refused
                    // until the user modifies or starts a new shot.
                    PageModifyEnabled = true;
                    logic_path = "Reload Interface";
                    App.MainForm.LoadDesktopInterface();
                    App.MainForm.LoadDesktopInterfaceItem(new_id);
                    this.SetMessageBarText("Saved");
                    this.txtMessageBar.Focus();
                    App.MainForm.PageLoading = false;
                }
            } catch (System.Exception e) {
                // Logs every field and the stage with the stack trace. A second try shows a
                // simpler box if the logging itself fails.
                try {
                    log_msg += " M=" + this.cboMode.Text;
                    log_msg += " N=" + this.txtPointName.Text;
                    log_msg += " G=" + this.cboGeometry.Text;
                    log_msg += " A=" + this.cboAttribute.Text;
                    log_msg += " Z=" + this.cboZone.Text;
                    log_msg += " F=" + this.txtFeature.Text;
                    log_msg += " B=" + this.txtReference.Text;
                    log_msg += " H=" + this.txtHorizontal.Text;
                    log_msg += " V=" + this.txtZenith.Text;
                    log_msg += " D=" + this.txtDistance.Text;
                    log_msg += " T=" + this.txtTarget.Text;
                    log_msg += " E=" + this.txtEccentricity.Text;
                    log_msg += " P=" + this.updnPosition.Value.ToString();
                    log_msg += " I=" + this.cboTelescopeFace.Text;
                    log_msg += " C=" + this.ObservationComment + " || ";
                    log_msg += e.StackTrace;
                    App.PollingLog_AddExceptionLog(log_msg, e.Message, "HVDObservation", "PageSave", logic_path);
                    MessageBox.Show("Log=" + logic_path + " | " + e.Message);
                } catch (System.Exception ee) {
                    MessageBox.Show("Exception in error handling: Log=" + logic_path + " | " + ee.Message);
                }
            }
        }

        /// <summary>
        /// Soft-deletes the loaded reading after confirmation. Readings flagged Modified (already
        /// replaced by a modify) are refused. If no live reading is left under the observation, the
        /// observation is flagged too, and the page entry is removed.
        /// </summary>
        internal override void PageDelete() {
            if (this.LoadedReadingID == "" || this.LoadedReadingID == "-1") {
                this.SetMessageBarText("No Record Selected!");
                return;
            }
            SqlCeResultSet reading_result = App.Data.ObservationReadings.CreatePrimaryResultSet(this.LoadedReadingID);
            bool success = App.Data.Read(reading_result);
            if (success == false) {
                this.SetMessageBarText("No Record Selected!");
                return;
            }

            if (App.Data.ObservationReadings.GetBoolean(reading_result, "Modified")) {
                App.Data.CloseAndDispose(reading_result);
                MessageBox.Show("Record is modified. Delete not allowed.");
                return;
            }
            string msg = "Do you want to delete this record?";
            if (MessageBox.Show(msg, "Delete?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes) {
                App.Data.CloseAndDispose(reading_result);
                return;
            }
            // The point list entry is removed by name before the reading is flagged.
            this.App.DeletePointListValue(this.txtPointName.Text);
            App.Data.ObservationReadings.SetBoolean(reading_result, "Deleted", true);
            reading_result.Update();
            App.Data.CloseAndDispose(reading_result);

            // Starts true; any reading of the observation whose Deleted flag is false keeps the
            // header live. Modified readings count as live here.
            bool flag = true;
            SqlCeDataReader check_result = App.Data.ObservationReadings.CreateDataReader("IDX_Observation_ID", LoadedObservationID);
            if (check_result != null) {
                while (check_result.Read()) {
                    if (App.Data.ObservationReadings.GetBoolean(check_result, "Deleted") == false) {
                        flag = false;
                        break;
                    }
                }
                App.Data.CloseAndDispose(check_result);
            }
            if (flag) {
                SqlCeResultSet observation_result = App.Data.Observations.CreatePrimaryResultSet(LoadedObservationID);
                success = App.Data.Read(observation_result);
                if (success) {
                    App.Data.Observations.SetBoolean(observation_result, "Deleted", true);
                    observation_result.Update();
                    App.Data.CloseAndDispose(observation_result);
                }
            }

            App.MainForm.LoadInterface();
            App.MainForm.LoadInterfaceItem("Observation:ObservationID=" + LoadedObservationID + ",ReadingID=" + LoadedReadingID);
            // Moves the bookmark to this record's page entry and removes it. Any exception here is
            // ignored, so the record stays deleted even if the page list cannot be updated.
            try {
                string id;
                id = "Observation:ObservationID=" + LoadedObservationID + ",ReadingID=" + LoadedReadingID;
                App.OBSBookmark = App.OBSPages.IndexOf(id);
                App.OBSPageDelete();
            } catch {
            }
            this.SetMessageBarFocus();
        }

        /// <summary>
        /// Clears Deleted on the loaded reading and its observation, each only if the row is found,
        /// then reloads the interface. Its page entry is not added back here.
        /// </summary>
        internal void PageUnDelete() {
            SqlCeResultSet reading_result = App.Data.ObservationReadings.CreatePrimaryResultSet(LoadedReadingID);
            bool success = App.Data.Read(reading_result);
            if (success) {
                App.Data.ObservationReadings.SetBoolean(reading_result, "Deleted", false);
                reading_result.Update();
                App.Data.CloseAndDispose(reading_result);
            }

            SqlCeResultSet observation_result = App.Data.Observations.CreatePrimaryResultSet(LoadedObservationID);
            success = App.Data.Read(observation_result);
            if (success) {
                App.Data.Observations.SetBoolean(observation_result, "Deleted", false);
                observation_result.Update();
                App.Data.CloseAndDispose(observation_result);
            }
            App.MainForm.LoadInterface();
            App.MainForm.LoadInterfaceItem("Observation:ObservationID=" + LoadedObservationID + ",ReadingID=" + LoadedReadingID);
        }

        /// <summary>
        /// Re-saves a loaded, not-deleted reading as a modify. PageSave catches its own exceptions,
        /// so the flag is always reset on the next line even if the save stops early.
        /// </summary>
        internal override void PageModify() {
            if (!this.PageModifyEnabled || this.LoadedReadingID == "" || this.LoadedReadingID == "-1") {
                this.SetMessageBarText("No record!");
                return;
            }
            SqlCeResultSet rs = App.Data.ObservationReadings.CreatePrimaryResultSet(this.LoadedReadingID);
            bool success = App.Data.Read(rs);
            if (success == false) {
                this.SetMessageBarText("No Record!");
                return;
            }
            if (App.Data.ObservationReadings.GetBoolean(rs, "Deleted")) {
                App.Data.CloseAndDispose(rs);
                MessageBox.Show("Record is deleted. Modify not allowed.");
                return;
            }
            App.Data.CloseAndDispose(rs);

            this.SaveInitiatedByPageModify = true;
            this.PageSave();
            this.SaveInitiatedByPageModify = false;

            App.MainForm.LoadInterface();
            App.MainForm.LoadInterfaceItem("Observation:ObservationID=" + LoadedObservationID + ",ReadingID=" + LoadedReadingID);
            this.SetMessageBarFocus();
        }

        /// <summary>
        /// Keeps the point and its attributes but clears the measurements for another reading of
        /// the same point. It needs a saved reading whose observation is not deleted, and it
        /// refuses the active setup's own point.
        /// </summary>
        internal override void PageReUse() {
            if (this.LoadedReadingID == "" || this.LoadedReadingID == "-1") {
                this.SetMessageBarText("Record Last Shot!");
                return;
            }

            // The label goes back to the active setup, since the loaded record could belong to
            // another setup.
            string setup_text = this.GetSetupText(this.App.ActiveSetupID);
            if (this.txtPointName.Text.ToUpper() == setup_text.ToUpper()) {
                this.SetMessageBarText("Same as Setup!!!");
                return;
            }

            SqlCeResultSet rs = App.Data.Observations.CreatePrimaryResultSet(this.LoadedObservationID);
            bool success = App.Data.Read(rs);
            if (success == false) {
                this.SetMessageBarText("No Record!");
                return;
            }
            if (App.Data.Observations.GetBoolean(rs, "Deleted")) {
                App.Data.CloseAndDispose(rs);
                MessageBox.Show("Record is deleted. Can not reuse.");
                return;
            }
            App.Data.CloseAndDispose(rs);

            this.App.ActiveSetupNameDisplay = setup_text;
            this.lblSetup.Text = this.App.ActiveSetupNameDisplay;

            this.txtHorizontal.Text = "";
            this.txtZenith.Text = "";
            this.txtDistance.Text = "";
            this.txtEccentricity.Text = "";
            // The position comes from App.Position_Set and the target height is kept; the page
            // becomes a new shot.
            this.updnPosition.Value = this.App.Position_Set;
            this.cboTelescopeFace.Text = "";
            this.LoadedReadingID = "";
            this.PageModifyEnabled = false;
            this.DisplayUserError(true);
            if (this.MessageBarErrorMessage == "") {
                this.SetMessageBarText("Reuse Point Name");
            } else {
                this.SetMessageBarText(this.MessageBarErrorMessage);
            }
        }

        /// <summary>
        /// Moves to the next point name from App.IncrementPointValue and clears the reading for a
        /// new shot. It needs a saved reading and refuses a name equal to the active setup's point.
        /// </summary>
        internal override void PageIncrement() {
            if (this.LoadedReadingID == "" || this.LoadedReadingID == "-1") {
                this.SetMessageBarText("Record Last Shot!");
                return;
            }
            string NewPointName = this.App.IncrementPointValue(this.txtPointName.Text);
            if (NewPointName == "") {
                this.SetMessageBarText("Invalid Point!");
                return;
            }

            string setup_text = this.GetSetupText(this.App.ActiveSetupID);
            if (NewPointName.ToUpper() == setup_text.ToUpper()) {
                this.SetMessageBarText("Same as Setup!!!");
                return;
            }

            // On a loaded record the name is always replaced, and CurrentPointName is set so
            // leaving the box does not reload attributes. In the new-shot state it is replaced
            // only if it is still the rolled name.
            if (this.PageModifyEnabled == true) {
                this.txtPointName.Text = NewPointName;
                this.CurrentPointName = this.txtPointName.Text;
            } else {
                if (this.txtPointName.Text == this.RolledPointName) {
                    this.txtPointName.Text = NewPointName;
                }
            }
            this.App.ActiveSetupNameDisplay = setup_text;
            this.lblSetup.Text = this.App.ActiveSetupNameDisplay;
            this.txtHorizontal.Text = "";
            this.txtZenith.Text = "";
            this.txtDistance.Text = "";
            this.txtEccentricity.Text = "";
            // The feature code is cut at the first "-": "CURB-2" becomes "CURB", "-2" becomes "".
            // Position, target and face are kept.
            int occurence = this.txtFeature.Text.IndexOf("-");
            if (occurence > -1) {
                if (occurence > 0) {
                    this.txtFeature.Text = this.txtFeature.Text.Substring(0, occurence);
                } else {
                    this.txtFeature.Text = "";
                }
            }
            this.ObservationComment = "";
            this.LoadedReadingID = "";
            this.PageModifyEnabled = false;

            this.SetMessageBarText("Next Point Name");
        }

        /// <summary>
        /// Starts an instrument reading for the current mode. The result arrives through
        /// PagePoll_PollingFinishedEvent. It refuses a page already recorded, an empty mode, or a
        /// poll still running.
        /// </summary>
        internal override void PagePoll() {
            if (this.LoadedReadingID != "" && this.SaveInitiatedByPageModify == false) {
                this.SetMessageBarText("Already Recorded");
                return;
            }
            if (this.cboMode.Text.Length < 1) {
                this.txtMessageBar.Text = "MSG> No Mode!";
                return;
            }
            if ((this.Polling != null)) {
                this.SetMessageBarText("Gun Already Busy");
                return;
            }
            this.Polling = new _Common.Survey.Polling.Polling(this.App);
            // The Polling constructor can already be cancelled; its StatusMessage is shown and the
            // busy flag is released.
            if (this.Polling.Cancelled) {
                this.SetMessageBarText(this.Polling.StatusMessage);
                this.Polling = null;
                return;
            }
            // The handler is attached before ObservePoint starts the reading.
            this.Polling.PollingFinishedEvent += new _Common.Survey.Polling.PollingFinishedDelegate(this.PagePoll_PollingFinishedEvent);
            this.Polling.ObservePoint(this.cboMode.Text);
            if (this.Polling.Cancelled) {
                this.SetMessageBarText(this.Polling.StatusMessage);
                this.Polling = null;
                return;
            }
            this.SetMessageBarText("Reading Data.");
        }

        /// <summary>
        /// Fills the fields from the finished poll. A mode with H also sets the face from the
        /// polled vertical angle, even without V. Modes "D" and "HD" take horizontal distance with
        /// suffix "H"; the others take slope distance with "S". The _M values are used when project
        /// units are "METRIC".
        /// </summary>
        private void PagePoll_PollingFinishedEvent() {
            this.App.PollingLog_ProcessingWaypoint("HVDObservation", "PagePoll_PollingFinishedEvent", "Update form with results.");
            if (this.Polling.Cancelled) {
                this.App.PollingLog_ProcessingWaypoint("HVDObservation", "PagePoll_PollingFinishedEvent", "Polling Canceled.");
                this.DisplayPollingMessage();
                this.Polling = null;
                return;
            }

            string mode = this.cboMode.Text;
            string horiz = "";
            string zn = "";
            string dist = "";
            if (mode.IndexOf("H") > -1) {
                horiz = this.App.FormatMethods.HandHeldAngleDisplay(this.Polling.HDeg.ToString(), this.Polling.HMin.ToString(), this.Polling.HSec.ToString());
                this.txtHorizontal.Text = horiz;
                zn = this.App.FormatMethods.HandHeldAngleDisplay(this.Polling.VDeg.ToString(), this.Polling.VMin.ToString(), this.Polling.VSec.ToString());
                this.cboTelescopeFace.Text = this.App.FormatMethods.GetTelescopeFaceFromAngle(zn);
            }

            if (mode.IndexOf("V") > -1) {
                zn = this.App.FormatMethods.HandHeldAngleDisplay(this.Polling.VDeg.ToString(), this.Polling.VMin.ToString(), this.Polling.VSec.ToString());
                this.txtZenith.Text = zn;
                this.cboTelescopeFace.Text = this.App.FormatMethods.GetTelescopeFaceFromAngle(this.txtZenith.Text);
            }

            if (mode.IndexOf("D") > -1) {
                dist = "-1";
                if (this.App.Project_Units == "METRIC") {
                    if (mode == "D" || mode == "HD") {
                        dist = this.App.FormatMethods.DisplayDistanceAndType(this.Polling.HD_M.ToString() + "H", 3);
                    } else {
                        dist = this.App.FormatMethods.DisplayDistanceAndType(this.Polling.SD_M.ToString() + "S", 3);
                    }
                } else {
                    if (mode == "D" || mode == "HD") {
                        dist = this.App.FormatMethods.DisplayDistanceAndType(this.Polling.HD.ToString() + "H", 3);
                    } else {
                        dist = this.App.FormatMethods.DisplayDistanceAndType(this.Polling.SD.ToString() + "S", 3);
                    }
                }
                this.txtDistance.Text = dist;
            }
            this.DisplayPollingMessage();
            this.App.PollingLog_ProcessingWaypoint("HVDObservation", "PagePoll_PollingFinishedEvent", "Reset Polling object.");
            // Releasing the object lets the next poll start.
            this.Polling = null;
        }

        /// <summary>
        /// A non-empty polling status message is shown as is. Otherwise the checks run and the
        /// focus gate runs again for whichever control currently has focus, then the base handler.
        /// </summary>
        private void DisplayPollingMessage() {
            string message;
            message = this.Polling.StatusMessage;

            if (message.Length > 0) {
                this.SetMessageBarText(message);
                return;
            }

            this.DisplayUserError();
            EventArgs eventArgs = new EventArgs();
            Control_GotFocus(this.txtMessageBar, eventArgs);
        }

        /// <summary>
        /// Refills the name and attributes from the next or previous roll page. It refuses while an
        /// unsaved shot exists. The page text has at least 8 tab-separated fields: [0]+[1] name
        /// (e.g. "TR" and "12" give "TR12"), [2] geometry, [3] attribute, [4] zone, [5] reference,
        /// [6] feature, [7] comment.
        /// </summary>
        private void RollPage(int direction) {
            if (this.RecordShotCheck() == true) {
                return;
            }

            string page = "";
            if (direction >= 0) {
                page = this.App.OBSPageRollForward();
            } else {
                page = this.App.OBSPageRollBack();
            }

            if (page == "") {
                this.SetMessageBarText("Setup List Empty");
                return;
            }

            string[] flds;
            flds = page.Split(new char[] { '\t' });
            if (flds.Length < 8) {
                this.SetMessageBarText("Setup List Empty");
                return;
            }
            string name = flds[0] + flds[1];

            string setup_text = this.GetSetupText(this.App.ActiveSetupID);

            if (name.ToUpper() == setup_text.ToUpper()) {
                this.SetMessageBarText("Same as Setup!!!");
                return;
            }

            this.App.ActiveSetupNameDisplay = setup_text;
            this.lblSetup.Text = this.App.ActiveSetupNameDisplay;
            // The reading ID comes from the page entry at the current bookmark, and the page
            // enters modify state with the measurements cleared.
            string page_id = this.App.OBSPages[this.App.OBSBookmark].ToString();
            this.LoadedReadingID = this.App.GetIdTagValue(page_id, "ReadingID");
            this.PageModifyEnabled = true;
            this.txtPointName.Text = name;
            this.CurrentPointName = this.txtPointName.Text;
            this.RolledPointName = this.txtPointName.Text;
            this.cboGeometry.Text = flds[2];
            this.cboAttribute.Text = flds[3];
            this.cboZone.Text = flds[4];
            this.txtFeature.Text = flds[6];
            this.txtReference.Text = flds[5];
            this.txtHorizontal.Text = "";
            this.txtZenith.Text = "";
            this.txtDistance.Text = "";
            this.txtEccentricity.Text = "";
            this.ObservationComment = flds[7];
            this.SetMessageBarText("");
        }

        /// <summary>
        /// Page navigation is refused while a new shot has unsaved measurements.
        /// </summary>
        internal override void PageBack() {
            if (this.RecordShotCheck() == true) {
                return;
            }
            this.App.OBSPageBack();
        }

        internal override void PageForward() {
            if (this.RecordShotCheck() == true) {
                return;
            }
            this.App.OBSPageForward();
        }

        /// <summary>
        /// Returns true, and shows "Record Last Shot!", when a new shot has any H, V or D text. A
        /// loaded record never blocks.
        /// </summary>
        private bool RecordShotCheck() {
            bool flag = false;
            if (this.PageModifyEnabled == false) {
                if (this.txtHorizontal.Text.Length > 0) {
                    flag = true;
                }
                if (this.txtZenith.Text.Length > 0) {
                    flag = true;
                }
                if (this.txtDistance.Text.Length > 0) {
                    flag = true;
                }
            }
            if (flag) {
                this.SetMessageBarText("Record Last Shot!");
            }
            return flag;
        }

        /// <summary>
        /// After confirmation, moves to the next position set, never above the spinner's 9, if the
        /// current one already has readings under the active setup. Otherwise it steps back, never
        /// below 1.
        /// </summary>
        private void PagePositionSet() {
            string msg = "Do you want to Increment Position Set?";
            string title = "Confirm? [Y/N]";
            if (MessageBox.Show(msg, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) {
                return;
            }

            // flag stays true only if no reading under any observation of the active setup has the
            // spinner's position. Deleted and modified readings count too, since no flag is
            // checked. The inner reader is closed before the outer one moves on.
            bool flag = true;
            SqlCeDataReader check_result = this.App.Data.Observations.CreateDataReader("IDX_Setup_ID", this.App.ActiveSetupID);
            if (check_result != null) {
                while (check_result.Read()) {
                    int obs_id = this.App.Data.Observations.GetInt32(check_result, "ID");
                    SqlCeDataReader reading_result = this.App.Data.ObservationReadings.CreateDataReader("IDX_Observation_ID", obs_id);
                    if (reading_result != null) {
                        while (reading_result.Read()) {
                            int position = this.App.Data.ObservationReadings.GetInt32(reading_result, "PositionNo");
                            if (position == (int)this.updnPosition.Value) {
                                flag = false;
                                break;
                            }
                        }
                        this.App.Data.CloseAndDispose(reading_result);
                    }
                    if (flag == false) {
                        break;
                    }
                }
                this.App.Data.CloseAndDispose(check_result);
            }
            // The step uses App.Position_Set. For example, Position_Set 3 with readings at
            // position 3 gives 4; with none it gives 2. The spinner is then synced to the result.
            if (flag) {
                if (this.App.Position_Set > 1) {
                    this.App.Position_Set--;
                } else {
                    this.App.Position_Set = 1;
                }
            } else if (this.App.Position_Set < this.updnPosition.Maximum) {
                this.App.Position_Set++;
            }
            this.updnPosition.Value = this.App.Position_Set;
        }

        /// <summary>
        /// Besides the face flag, the face is recomputed from the zenith box, so a mode change
        /// resets any manual face choice.
        /// </summary>
        protected void cboMode_SelectedIndexChanged(object sender, System.EventArgs e) {
            if (this.cboMode.Text == "H" || this.cboMode.Text == "HD") {
                this.AllowTelescopeFaceChange = true;
            } else {
                this.AllowTelescopeFaceChange = false;
            }
            this.cboTelescopeFace.Text = this.App.FormatMethods.GetTelescopeFaceFromAngle(this.txtZenith.Text);
            this.SetMessageBarText("Mode Changed!");
        }

        /// <summary>
        /// After the base changes the selection, a mode change is announced on the message bar.
        /// </summary>
        protected override void IncrementComboBoxSelection(System.Windows.Forms.ComboBox combo) {
            base.IncrementComboBoxSelection(combo);
            if (combo.Name == "cboMode") {
                this.SetMessageBarText("Mode Changed!");
            }
        }

        /// <summary>
        /// Returns the point name of a setup's point, or "" when the setup or its point row is
        /// missing. Used by the "Same as Setup" checks.
        /// </summary>
        private string GetSetupText(string setup_id) {
            string txt = "";
            SqlCeDataReader setup_result = App.Data.Setups.CreatePrimaryDataReader(setup_id);
            if (App.Data.Read(setup_result)) {
                int point_id = App.Data.Setups.GetInt32(setup_result, "Point_ID");
                SqlCeDataReader point_result = App.Data.PointList.CreatePrimaryDataReader(point_id);
                if (App.Data.Read(point_result)) {
                    txt = App.Data.PointList.GetString(point_result, "PointName");
                    App.Data.CloseAndDispose(point_result);
                }
                App.Data.CloseAndDispose(setup_result);
            }
            return txt;
        }

        /// <summary>
        /// Compares the current shot with the mean of earlier live "HVD" readings of the same
        /// point, from the active setup, at the same position set. The differences go to
        /// MessageBarErrorMessage as "H&lt;seconds&gt; D&lt;m&gt; Z&lt;m&gt;". It returns silently
        /// whenever a lookup finds nothing.
        /// </summary>
        protected void RepetitionCheck(bool called_by_pointname, bool missing_values) {
            SqlCeDataReader point_result = App.Data.PointList.CreateDataReader("IDX_PointName", this.txtPointName.Text);
            if (App.Data.Read(point_result) == false) {
                return;
            }
            int point_id = App.Data.PointList.GetInt32(point_result, "ID"); 
            App.Data.CloseAndDispose(point_result);

            int setup_id = 0;
            if (this.App.FormatMethods.IntTryParse(this.App.ActiveSetupID, out setup_id) == false) {
                return;
            }
            int observation_id = 0;
            bool success = false;
            SqlCeDataReader observation_result = App.Data.Observations.CreateDataReader("IDX_Setup_IDAndPoint_ID", setup_id, point_id);
            if (observation_result != null) {
                while (observation_result.Read()) {
                    // The first observation that is neither deleted nor modified is the one
                    // compared.
                    if (App.Data.Observations.GetBoolean(observation_result, "Deleted") == false && App.Data.Observations.GetBoolean(observation_result, "Modified") == false) {
                        observation_id = App.Data.Observations.GetInt32(observation_result, "ID");
                        success = true;
                        break;
                    }
                }
                App.Data.CloseAndDispose(observation_result);
            }
            if (success == false) {
                return;
            }
            SqlCeDataReader setup_result = App.Data.Setups.CreatePrimaryDataReader(setup_id);
            if (App.Data.Read(setup_result) == false) {
                return;
            }
            double measured_setup_ht = App.Data.Setups.GetDouble(setup_result, "InstrumentHeight");
            App.Data.CloseAndDispose(setup_result);

            int num_reads = 0;
            int mult_turns = 0;
            int l_turns = 0;
            double mean_horiz_angle = 0;
            double mean_horiz_dist = 0;
            double mean_vert = 0;
            success = false;
            SqlCeDataReader reading_result = App.Data.ObservationReadings.CreateDataReader("IDX_Observation_ID", observation_id);
            if (reading_result != null) {
                while (reading_result.Read()) {
                    if (App.Data.ObservationReadings.GetString(reading_result, "Type") == "HVD" && App.Data.ObservationReadings.GetInt32(reading_result, "PositionNo") == (int)this.updnPosition.Value && App.Data.ObservationReadings.GetBoolean(reading_result, "Deleted") == false && App.Data.ObservationReadings.GetBoolean(reading_result, "Modified") == false) {
                        string ang_deg = App.Data.ObservationReadings.GetString(reading_result, "HorizDeg");
                        string ang_min = App.Data.ObservationReadings.GetString(reading_result, "HorizMin");
                        string ang_sec = App.Data.ObservationReadings.GetString(reading_result, "HorizSec");
                        string temp_ang_str = ang_deg + " " + ang_min + " " + ang_sec;
                        int i = 0;
                        int l = 0;
                        double s = 0;
                        this.App.FormatMethods.DisplayAngleToComponents(temp_ang_str, out i, out l, out s);
                        // The angle becomes total seconds: 12 30 15 gives 12*3600 + 30*60 + 15 =
                        // 45015.
                        s += i * 60 * 60;
                        s += l * 60;
                        ang_deg = App.Data.ObservationReadings.GetString(reading_result, "VertDeg");
                        ang_min = App.Data.ObservationReadings.GetString(reading_result, "VertMin");
                        ang_sec = App.Data.ObservationReadings.GetString(reading_result, "VertSec");
                        string temp_vert_ang_str = ang_deg + " " + ang_min + " " + ang_sec;
                        int iv = 0;
                        int lv = 0;
                        double sv = 0;
                        this.App.FormatMethods.DisplayAngleToComponents(temp_vert_ang_str, out iv, out lv, out sv);
                        //horizontal angle
                        if (iv >= 180) {
                            s += 180 * 60 * 60;
                        }
                        if (s >= 360 * 60 * 60) { //angle is at least 360 degrees 
                            s -= 360 * 60 * 60;
                        }
                        // Counts readings near 0 and near 360 degrees, so a set straddling north
                        // can be averaged correctly below.
                        if (s < 90 * 60 * 60) { //close to 0 deg
                            mult_turns++;
                        } else if (s > 270 * 60 * 60) { //close to 360 deg
                            l_turns++;
                        }
                        mean_horiz_angle += s;
                        double d = App.Data.ObservationReadings.GetDouble(reading_result, "Distance");


                        double v = 0;
                        if (App.Data.ObservationReadings.GetString(reading_result, "DistanceType") == "H") {
                            mean_horiz_dist += d;
                            v = this.App.ConversionMethods.Calc_VertDistanceFromHorz(iv, lv, sv, d);
                        } else {
                            mean_horiz_dist += this.App.ConversionMethods.Calc_HorizDistance(iv, lv, sv, d);
                            v = this.App.ConversionMethods.Calc_VertDistance(iv, lv, sv, d);
                        }
                        double meas_ht = App.Data.ObservationReadings.GetDouble(reading_result, "TargetHeight");
                        // The elevation term adds instrument height and subtracts target height.
                        // Current shots are reduced the same way further down, so the two stay
                        // comparable.
                        v = v + measured_setup_ht - meas_ht;
                        mean_vert += v;
                        num_reads++;
                        success = true;
                    }
                }
                App.Data.CloseAndDispose(reading_result);
            }
            if (success == false) {
                return;
            }

            // When the shot is incomplete, only the fact that a repeat exists is reported, and
            // only when a point name edit triggered the check.
            if (missing_values) {
                if (called_by_pointname) {
                    this.MessageBarErrorMessage = "Multiple Turns";
                }
                return;
            }

            // Straddling readings are unwrapped by adding 360 degrees per near-0 reading. For
            // example, 359 59 50 (1295990) and 0 00 20 (20) sum to 1296010, plus 1296000, divided
            // by 2 gives 1296005, which wraps to 5 seconds.
            if (mult_turns > 0 && l_turns > 0) {
                mean_horiz_angle += mult_turns * 360 * 60 * 60;
            }
            mean_horiz_angle /= num_reads;
            if (mean_horiz_angle > 360 * 60 * 60) {
                mean_horiz_angle -= 360 * 60 * 60;
            }
            mean_horiz_dist /= num_reads;
            mean_vert /= num_reads;

            int degree = 0;
            int minute = 0;
            double second = 0;
            // The current shot gets the same face and wrap reduction as the stored readings.
            this.App.FormatMethods.DisplayAngleToComponents(this.txtHorizontal.Text, out degree, out minute, out second);
            double hz = degree * 60 * 60;
            hz += minute * 60;
            hz += second;

            degree = 0;
            minute = 0;
            second = 0;
            this.App.FormatMethods.DisplayAngleToComponents(this.txtZenith.Text, out degree, out minute, out second);
            if (degree >= 180) {
                hz += 180 * 60 * 60;
            }
            if (hz > 360 * 60 * 60) {
                hz -= 360 * 60 * 60;
            }

            string cur_suffix = "";
            double num = 0;
            double cur_horiz_dist = 0;
            double cur_vert_dist = 0;
            this.App.FormatMethods.SplitDisplayToDistanceAndSuffix(this.txtDistance.Text, out num, out cur_suffix);
            // After the zenith call, degree, minute and second hold the zenith, which drives the
            // distance conversion.
            if (cur_suffix == "H") {
                cur_horiz_dist = num;
                cur_vert_dist = this.App.ConversionMethods.Calc_VertDistanceFromHorz(degree, minute, second, num);
            } else {
                cur_horiz_dist = this.App.ConversionMethods.Calc_HorizDistance(degree, minute, second, num);
                cur_vert_dist = this.App.ConversionMethods.Calc_VertDistance(degree, minute, second, num);
            }

            double t = 0;
            this.App.FormatMethods.DoubleTryParse(this.txtTarget.Text, out t);
            cur_vert_dist = cur_vert_dist + measured_setup_ht - t;

            // The difference is in whole seconds. Near a full circle it is folded: 1295990 against
            // 10 gives 1295980, which exceeds 1292400, so 20 seconds. Values are capped at 999
            // seconds and 9.99 units so the message keeps a fixed width.
            double del_angle = Math.Abs(mean_horiz_angle - hz);
            del_angle = Math.Round(del_angle, 0);
            if (del_angle > 360 * 60 * 60 - 3600) {
                del_angle = Math.Abs(360 * 60 * 60 - del_angle);
            }
            if (del_angle >= 1000) {
                del_angle = 999;
            }
            double del_dist = Math.Abs(mean_horiz_dist - cur_horiz_dist);
            if (del_dist >= 10) {
                del_dist = 9.99;
            }
            double del_z = Math.Abs(mean_vert - cur_vert_dist);
            if (del_z >= 10) {
                del_z = 9.99;
            }

            // For example "H" followed by the three-place angle difference, then " D0.05 Z0.01",
            // formatted with two decimals.
            string msg = "H" + this.App.FormatMethods.FixedLengthRight(del_angle.ToString(), "0", 3) + " ";
            msg += " D" + string.Format("{0:0.00}", del_dist);
            msg += " Z" + string.Format("{0:0.00}", del_z);
            this.MessageBarErrorMessage = msg;
        }

        /// <summary>
        /// Checks a traverse leg. It looks for a setup standing on the current point that has a
        /// live observation to the active setup's point, averages that back observation's
        /// horizontal distance and height difference, and compares them with the current shot as "D
        /// x.xx Z x.xx".
        /// </summary>
        protected void TraverseCheck(bool called_by_pointname, bool missing_values) {
            SqlCeDataReader setup_result = App.Data.Setups.CreatePrimaryDataReader(App.ActiveSetupID);
            if (App.Data.Read(setup_result) == false) {
                return;
            }
            int setup_point_id = App.Data.Setups.GetInt32(setup_result, "Point_ID");
            App.Data.CloseAndDispose(setup_result);

            SqlCeDataReader point_result = App.Data.PointList.CreateDataReader("IDX_PointName", this.txtPointName.Text);
            if (App.Data.Read(point_result) == false) {
                return;
            }
            int point_id = App.Data.PointList.GetInt32(point_result, "ID");
            App.Data.CloseAndDispose(point_result);

            int observation_id = 0;
            int setup_id = 0;
            double measured_setup_ht = 0;
            bool success = false;
            setup_result = App.Data.Setups.CreateDataReader("IDX_Point_ID", point_id);
            if (setup_result != null) {
                // The first setup with a live observation wins; its instrument height goes with
                // the back readings.
                while (setup_result.Read()) {
                    setup_id = App.Data.Setups.GetInt32(setup_result, "ID");
                    measured_setup_ht = App.Data.Setups.GetDouble(setup_result, "InstrumentHeight");
                    SqlCeDataReader observation_result = App.Data.Observations.CreateDataReader("IDX_Setup_IDAndPoint_ID", setup_id, setup_point_id);
                    if (observation_result != null) {
                        while (observation_result.Read()) {
                            if (App.Data.Observations.GetBoolean(observation_result, "Deleted") == false && App.Data.Observations.GetBoolean(observation_result, "Modified") == false) {
                                observation_id = App.Data.Observations.GetInt32(observation_result, "ID");
                                success = true;
                                break;
                            }
                        }
                        App.Data.CloseAndDispose(observation_result);
                    }
                    if (success) {
                        break;
                    }
                }
                App.Data.CloseAndDispose(setup_result);
            }
            if (success == false) {
                return;
            }
            setup_result = App.Data.Setups.CreatePrimaryDataReader(App.ActiveSetupID);
            if (App.Data.Read(setup_result) == false) {
                return;
            }
            double setup_ht = App.Data.Setups.GetDouble(setup_result, "InstrumentHeight");
            App.Data.CloseAndDispose(setup_result);

            int num_reads = 0;
            double mean_horiz_dist = 0;
            double mean_vert_dist = 0;
            success = false;
            SqlCeDataReader reading_result = App.Data.ObservationReadings.CreateDataReader("IDX_Observation_ID", observation_id);
            if (reading_result != null) {
                while (reading_result.Read()) {
                    if (App.Data.ObservationReadings.GetString(reading_result, "Type") == "HVD" && App.Data.ObservationReadings.GetBoolean(reading_result, "Deleted") == false && App.Data.ObservationReadings.GetBoolean(reading_result, "Modified") == false) {
                        string ang_deg = App.Data.ObservationReadings.GetString(reading_result, "VertDeg");
                        string ang_min = App.Data.ObservationReadings.GetString(reading_result, "VertMin");
                        string ang_sec = App.Data.ObservationReadings.GetString(reading_result, "VertSec");
                        string temp_ang_str = ang_deg + " " + ang_min + " " + ang_sec;
                        int iv = 0;
                        int lv = 0;
                        double sv = 0;
                        this.App.FormatMethods.DisplayAngleToComponents(temp_ang_str, out iv, out lv, out sv);
                        if (iv >= 180) {
                            // A zenith of 180 or more is mirrored below 180: 270 30 00 gives 360 -
                            // 270.5 = 89.5 degrees. Dividing by 60.0 keeps the minutes fractional.
                            double temp_iv = 360 - (iv + lv / 60.0 + sv / 60 / 60); //ensure angle is < 180
                            this.App.ConversionMethods.AngleComponentsFromDouble(temp_iv, out iv, out lv, out sv);
                        }
                        double d = App.Data.ObservationReadings.GetDouble(reading_result, "Distance");
                        double v = 0;
                        if (App.Data.ObservationReadings.GetString(reading_result, "DistanceType") == "H") {
                            mean_horiz_dist += d;
                            v = this.App.ConversionMethods.Calc_VertDistanceFromHorz(iv, lv, sv, d); //this is actually change in elevation
                        } else {
                            mean_horiz_dist += this.App.ConversionMethods.Calc_HorizDistance(iv, lv, sv, d);
                            v = this.App.ConversionMethods.Calc_VertDistance(iv, lv, sv, d); //this is actually change in elevation
                        }
                        double meas_ht = App.Data.ObservationReadings.GetDouble(reading_result, "TargetHeight");
                        // Height differences are compared as magnitudes. A negative change adds
                        // target height and subtracts instrument height, e.g. -1.20 with target
                        // 1.5 and instrument 1.6 gives 1.10; a positive one does the reverse.
                        if (v < 0) {
                            v = Math.Abs(v);
                            v = v + meas_ht - measured_setup_ht;
                        } else {
                            v = v + measured_setup_ht - meas_ht;
                        }
                        mean_vert_dist += v;
                        num_reads++;
                        success = true;
                    }
                }
                App.Data.CloseAndDispose(reading_result);
            }
            if (success == false) {
                return;
            }
            // As in RepetitionCheck, an incomplete shot only reports that a traverse point exists,
            // and only for a point name edit.
            if (missing_values) {
                if (called_by_pointname) {
                    this.MessageBarErrorMessage = "Traverse Point";
                }
                return;
            }
            mean_horiz_dist /= num_reads;
            mean_vert_dist /= num_reads;

            int degree = 0;
            int minute = 0;
            double second = 0;
            this.App.FormatMethods.DisplayAngleToComponents(this.txtZenith.Text, out degree, out minute, out second);
            double temp_degree;
            if (degree >= 180) { //ensure angle is < 180
                temp_degree = 360 - (degree + minute / 60.0 + second / 60 / 60);
                this.App.ConversionMethods.AngleComponentsFromDouble(temp_degree, out degree, out minute, out second);
            }
            string cur_suffix = "";
            double num = 0;
            double cur_horiz_dist = 0;
            double cur_vert_dist = 0;
            this.App.FormatMethods.SplitDisplayToDistanceAndSuffix(this.txtDistance.Text, out num, out cur_suffix);
            if (cur_suffix == "H") {
                cur_horiz_dist = num;
                cur_vert_dist = this.App.ConversionMethods.Calc_VertDistanceFromHorz(degree, minute, second, num); //change in elevation.
            } else {
                cur_horiz_dist = this.App.ConversionMethods.Calc_HorizDistance(degree, minute, second, num);
                cur_vert_dist = this.App.ConversionMethods.Calc_VertDistance(degree, minute, second, num);
            }

            double tgt_ht = 0;
            this.App.FormatMethods.DoubleTryParse(this.txtTarget.Text, out tgt_ht);

            // The current shot uses the active setup's instrument height and the typed target
            // height in the same sign rule as the back readings.
            if (cur_vert_dist < 0) {
                cur_vert_dist = Math.Abs(cur_vert_dist);
                cur_vert_dist = cur_vert_dist + tgt_ht - setup_ht;
            } else {
                cur_vert_dist = cur_vert_dist + setup_ht - tgt_ht;
            }

            double del_dist = Math.Abs(mean_horiz_dist - cur_horiz_dist);
            if (del_dist >= 10) {
                del_dist = 9.99;
            }
            double del_z = Math.Abs(mean_vert_dist - cur_vert_dist);
            if (del_z >= 10) {
                del_z = 9.99;
            }

            string msg = "D " + string.Format("{0:0.00}", del_dist);
            msg += " Z " + string.Format("{0:0.00}", del_z);
            this.MessageBarErrorMessage = msg;
        }
        private void DisplayUserError() {
            this.DisplayUserError(false);
        }
        /// <summary>
        /// Runs only in mode "HVD" with a numeric active setup and a point name present in the
        /// point list. A live observation from this setup to the point selects RepetitionCheck;
        /// otherwise TraverseCheck runs. A blank H, V, D or target marks the shot incomplete.
        /// </summary>
        private void DisplayUserError(bool called_by_pointname) {
            if (this.cboMode.Text != "HVD") {
                return;
            }
            if (this.App.ActiveSetupID == "" || this.App.ActiveSetupID == "-1") {
                return;
            }
            int setup_id = 0;
            if (this.App.FormatMethods.IntTryParse(this.App.ActiveSetupID, out setup_id) == false) {
                return;
            }
            string point_name = this.txtPointName.Text.Trim();
            string horiz = this.txtHorizontal.Text.Trim();
            string zn = this.txtZenith.Text.Trim();
            string dist = this.txtDistance.Text.Trim();
            string tgt_ht = this.txtTarget.Text.Trim();
            if (point_name == "") {
                return;
            }
            bool missing_values = false;
            if (horiz == "") {
                missing_values = true;
            }
            if (zn == "") {
                missing_values = true;
            }
            if (dist == "") {
                missing_values = true;
            }
            if (tgt_ht == "") {
                missing_values = true;
            }

            SqlCeDataReader point_result = App.Data.PointList.CreateDataReader("IDX_PointName", point_name);
            if (App.Data.Read(point_result) == false) {
                return;
            }
            int point_id = App.Data.PointList.GetInt32(point_result, "ID"); 
            App.Data.CloseAndDispose(point_result);

            bool flag = false;
            SqlCeDataReader observation_result = App.Data.Observations.CreateDataReader("IDX_Setup_IDAndPoint_ID", setup_id, point_id);
            if (observation_result != null) {
                while (observation_result.Read()) {
                    if (App.Data.Observations.GetBoolean(observation_result, "Deleted") == false && App.Data.Observations.GetBoolean(observation_result, "Modified") == false) {
                        flag = true;
                        break;
                    }
                }
                App.Data.CloseAndDispose(observation_result);
            }
            if (flag) {
                this.RepetitionCheck(called_by_pointname, missing_values);
                return;
            }
            this.TraverseCheck(called_by_pointname, missing_values);
        }
        /// <summary>
        /// Checks run in order and the first failure is shown: an already-recorded page (unless
        /// modifying), a missing or deleted setup, an empty name, target or mode, then the fields
        /// the mode needs. Modes not listed, such as "V" or "HV" variants outside the switch, pass
        /// the field check.
        /// </summary>
        private bool IsPageSaveAllowed(string setup_id) {
            if ((LoadedReadingID != "") && (SaveInitiatedByPageModify == false)) {
                SetMessageBarText("Already Recorded");
                return false;
            }

            bool setup_deleted = false;
            SqlCeDataReader setup_result = App.Data.Setups.CreatePrimaryDataReader(setup_id);
            if (App.Data.Read(setup_result)) {
                setup_deleted = App.Data.Setups.GetBoolean(setup_result, "Deleted");
                App.Data.CloseAndDispose(setup_result);
            } else {
                SetMessageBarText("No Setup Record!");
                return false;
            }
            if (setup_deleted) {
                SetMessageBarText("No Setup Record!");
                return false;
            }

            string nm = txtPointName.Text.Trim();
            if (nm == "") {
                SetMessageBarText("No Point Name!");
                return false;
            }
            string tgt_ht = txtTarget.Text.Trim();
            if (tgt_ht == "") {
                SetMessageBarText("No target height");
                return false;
            }
            string mode = this.cboMode.Text;
            if (mode == "") {
                SetMessageBarText("No mode!");
                return false;
            }
            string horiz = this.txtHorizontal.Text.Trim();
            string vert_ang = this.txtZenith.Text.Trim();
            string dist = this.txtDistance.Text.Trim();
            string req_message = "";
            switch (mode) {
                case "H":
                    if (horiz == "") {
                        req_message = "Missing H";
                    }
                    break;
                case "HD":
                    if (horiz == "" || dist == "") {
                        req_message = "Missing H or D";
                    }
                    break;
                case "HV":
                    if (horiz == "" || vert_ang == "") {
                        req_message = "Missing H or V";
                    }
                    break;
                case "HVD":
                    if (horiz == "" || vert_ang == "" || dist == "") {
                        req_message = "Missing HVD";
                    }
                    break;
                case "VD":
                    if (vert_ang == "" || dist == "") {
                        req_message = "Missing V or D";
                    }
                    break;
                case "D":
                    if (dist == "") {
                        req_message = "Missing D";
                    }
                    break;
            }
            if (req_message != "") {
                SetMessageBarText(req_message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Compares the page with the stored point and reading. A header difference updates the
        /// point row in place. Any difference flags the old reading Modified so PageSave can insert
        /// its replacement. It returns false only when the point cannot be found; a missing reading
        /// returns true with both flags false.
        /// </summary>
        internal bool ModifyRecord(ref bool header_change, ref bool reading_change) {
            header_change = false;
            reading_change = false;

            //modify observation and point records if necessary
            if ((LoadedObservationID != "" && LoadedObservationID != "-1")) {
                bool success = false;
                SqlCeDataReader observation_result = App.Data.Observations.CreatePrimaryDataReader(LoadedObservationID);
                if (App.Data.Read(observation_result)) {
                    int point_id = App.Data.Observations.GetInt32(observation_result, "Point_ID");
                    SqlCeResultSet point_rs = App.Data.PointList.CreatePrimaryResultSet(point_id);
                    if (App.Data.Read(point_rs)) {
                        success = true;
                        // Every field is compared as text, Zone included, and all seven are
                        // rewritten together when any one differs.
                        if (txtPointName.Text != App.Data.PointList.GetString(point_rs, "PointName")) {
                            header_change = true;
                        }
                        if (this.cboGeometry.Text != App.Data.PointList.GetString(point_rs, "PointGeometry")) {
                            header_change = true;
                        }
                        if (this.cboAttribute.Text != App.Data.PointList.GetString(point_rs, "DTMAttribute")) {
                            header_change = true;
                        }
                        if (this.cboZone.Text != App.Data.PointList.GetString(point_rs, "Zone")) {
                            header_change = true;
                        }
                        if (this.txtFeature.Text != App.Data.PointList.GetString(point_rs, "FeatureCode")) {
                            header_change = true;
                        }
                        if (this.txtReference.Text != App.Data.PointList.GetString(point_rs, "PointRefName")) {
                            header_change = true;
                        }
                        if (this.ObservationComment != App.Data.PointList.GetString(point_rs, "Comment")) {
                            header_change = true;
                        }
                        if (header_change == true) {
                            App.Data.PointList.SetString(point_rs, "PointName", this.txtPointName.Text);
                            App.Data.PointList.SetString(point_rs, "PointGeometry", this.cboGeometry.Text);
                            App.Data.PointList.SetString(point_rs, "DTMAttribute", this.cboAttribute.Text);
                            App.Data.PointList.SetInteger(point_rs, "Zone", this.cboZone.Text);
                            App.Data.PointList.SetString(point_rs, "FeatureCode", this.txtFeature.Text);
                            App.Data.PointList.SetString(point_rs, "PointRefName", this.txtReference.Text);
                            App.Data.PointList.SetString(point_rs, "Comment", this.ObservationComment);
                            point_rs.Update();
                        }
                        App.Data.CloseAndDispose(point_rs);
                    }
                    App.Data.CloseAndDispose(observation_result);
                }
                if (success == false) {
                    string msg = "Unable to modify observation.  Could not find point: " + txtPointName.Text;
                    MessageBox.Show(msg);
                    return false;
                }
            }
            //modify observation reading record
            SqlCeResultSet reading_result = App.Data.ObservationReadings.CreatePrimaryResultSet(LoadedReadingID);
            if (App.Data.Read(reading_result)) {
                string degree = "";
                string minute = "";
                string second = "";
                string observation_mode = App.Data.ObservationReadings.GetString(reading_result, "Type");
                // The stored mode decides which parts are compared, and a mode change alone counts
                // as a reading change.
                if (this.cboMode.Text != observation_mode) {
                    reading_change = true;
                }
                if (observation_mode.IndexOf("H") > -1) {
                    degree = App.Data.ObservationReadings.GetString(reading_result, "HorizDeg");
                    minute = App.Data.ObservationReadings.GetString(reading_result, "HorizMin");
                    second = App.Data.ObservationReadings.GetString(reading_result, "HorizSec");
                    if (this.txtHorizontal.Text != this.App.FormatMethods.GetValidAngleDisplay(degree + " " + minute + " " + second)) {
                        reading_change = true;
                    }
                }
                if (observation_mode.IndexOf("V") > -1) {
                    degree = App.Data.ObservationReadings.GetString(reading_result, "VertDeg");
                    minute = App.Data.ObservationReadings.GetString(reading_result, "VertMin");
                    second = App.Data.ObservationReadings.GetString(reading_result, "VertSec");
                    if (this.txtZenith.Text != this.App.FormatMethods.GetValidAngleDisplay(degree + " " + minute + " " + second)) {
                        reading_change = true;
                    }
                }
                if (observation_mode.IndexOf("D") > -1) {
                    string dist = App.Data.ObservationReadings.GetString(reading_result, "Distance");
                    string suffix = App.Data.ObservationReadings.GetString(reading_result, "DistanceType");
                    // Uses the same formatting as PageLoad, so an untouched page compares equal to
                    // the stored values.
                    if (this.txtDistance.Text != this.App.FormatMethods.DisplayDistanceAndType(dist + suffix, 3, "S")) {
                        reading_change = true;
                    }
                }
                if ((int)this.updnPosition.Value != App.Data.ObservationReadings.GetInt32(reading_result, "PositionNo")) {
                    reading_change = true;
                }
                if (this.cboTelescopeFace.Text != App.Data.ObservationReadings.GetString(reading_result, "TelescopeOrient")) {
                    reading_change = true;
                }
                string s = App.Data.ObservationReadings.GetString(reading_result, "TargetHeight");
                if (this.txtTarget.Text != this.App.FormatMethods.DisplayDistanceAndType(s, 3)) {
                    reading_change = true;
                }
                string dToDisplay = App.Data.ObservationReadings.GetString(reading_result, "EccentricDistance");
                if (this.txtEccentricity.Text != this.App.FormatMethods.DisplayDistanceAndType(dToDisplay, 3)) {
                    reading_change = true;
                }
                // The Modified flag marks the superseded reading; PageDelete and the repetition
                // and traverse checks skip such rows.
                if (reading_change == true || header_change == true) {
                    App.Data.ObservationReadings.SetBoolean(reading_result, "Modified", true);
                    reading_result.Update();
                }
                App.Data.CloseAndDispose(reading_result);
            }
            return true;
        }
        /// <summary>
        /// Returns one column of the loaded reading as text, or "" when the reading is missing or
        /// any error occurs.
        /// </summary>
        internal string GetCurrentReadingValue(string column_name) {
            string result = "";
            try {
                SqlCeDataReader reading_result = App.Data.ObservationReadings.CreatePrimaryDataReader(LoadedReadingID);
                if (App.Data.Read(reading_result)) {

                    result = App.Data.ObservationReadings.GetString(reading_result, column_name);

                    App.Data.CloseAndDispose(reading_result);
                }
            } catch {
            }
            return result;
        }
    }
}
