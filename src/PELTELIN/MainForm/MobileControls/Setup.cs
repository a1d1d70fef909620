/*
 * Runs the survey setup page of a handheld form: it collects a point name, geometry, attribute and
 * zone choices, a feature code, a reference name and an instrument height, and stores them as a
 * setup row linked to a point-list row and a calibration. The constructor and InitializeControl
 * build the controls and fill the combo lists from the settings XML, and PageLoad fills the fields
 * from an existing setup. Focus, key and text handlers filter input and resolve point names; a
 * changed feature code reaches CheckFCUpdatePrompt, which either applies the feature's defaults
 * through UpdateFeatureDefaultValues at once or first opens the main form's attribute prompt.
 * PageSave always inserts a new setup row. PageModify sends the same save through a modify path
 * that flags the old row and moves its observations and remarks to the new one.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlServerCe;
using _Common.Survey;
using _Common.Survey.MainForm.MobileControls;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
    /// <summary>
    /// A mobile page that overrides the _MobileControl hooks for focus, key presses, text changes
    /// and the Page* commands that the message bar keys trigger.
    /// </summary>
    internal class Setup : _MobileControl
    {
        IContainer components;

        /// <summary>
        /// Each control's Tag begins with the same one-letter key shown on its label, and several
        /// of those letters (C, Q, F) are also handled as message-bar keys in MessageBar_KeyPress.
        /// </summary>
        protected Button btnComment;
        protected Button btnFeatureCodeBuilder;
        protected ComboBox cboAttribute;
        protected ComboBox cboGeometry;
        protected ComboBox cboZone;
        Label label2;
        Label label3;
        Label label4;
        Label label5;
        Label label6;
        Label label7;
        Label label8;
        Label lblUnits;
        protected TextBox txtFeature;
        protected TextBox txtInstrument;
        protected TextBox txtPointName;
        protected TextBox txtReference;
        protected _Application App;
        /// <summary>
        /// Set only by PageModify around its call to PageSave. It makes PageSave reuse
        /// LoadedCalibrationID, ask for confirmation, flag the old row as Modified, and move
        /// observations to the new row.
        /// </summary>
        bool SaveInitiatedByPageModify;
        /// <summary>
        /// True after a setup is loaded or saved; false after an empty load, reuse, increment, or a
        /// point whose note starts with "NEW". It gates PageModify and decides whether the
        /// instrument height and comment are cleared when the point changes.
        /// </summary>
        bool PageModifyEnabled;
        /// <summary>
        /// Set when '-' opens the feature code builder in modify mode. The next lost focus on
        /// txtFeature clears it and skips the default-value prompt for that edit.
        /// </summary>
        bool InFCB;
        /// <summary>
        /// Read from the Modified column in PageLoad so that PageModify refuses to modify the same
        /// record a second time.
        /// </summary>
        bool LoadedSetupIsModified;
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and positions the child controls between SuspendLayout and ResumeLayout. The
        /// Inherit scale mode set here is replaced by Dpi in the constructor.
        /// </summary>
        void InitializeComponent()
        {
            this.btnComment = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.txtPointName = new System.Windows.Forms.TextBox();
            this.txtFeature = new System.Windows.Forms.TextBox();
            this.txtReference = new System.Windows.Forms.TextBox();
            this.txtInstrument = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.cboAttribute = new System.Windows.Forms.ComboBox();
            this.cboGeometry = new System.Windows.Forms.ComboBox();
            this.cboZone = new System.Windows.Forms.ComboBox();
            this.lblUnits = new System.Windows.Forms.Label();
            this.btnFeatureCodeBuilder = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnComment
            // 
            this.btnComment.Location = new System.Drawing.Point(180, 25);
            this.btnComment.Name = "btnComment";
            this.btnComment.Size = new System.Drawing.Size(56, 21);
            this.btnComment.TabIndex = 1;
            this.btnComment.Tag = "C, Enter Comment";
            this.btnComment.Text = "C";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(1, 50);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 16);
            this.label2.Text = "G:";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(1, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(20, 16);
            this.label3.Text = "N:";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(1, 73);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(20, 16);
            this.label4.Text = "F:";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(1, 96);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(20, 16);
            this.label5.Text = "B:";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(2, 119);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(20, 16);
            this.label6.Text = "I:";
            // 
            // txtPointName
            // 
            this.txtPointName.Location = new System.Drawing.Point(16, 25);
            this.txtPointName.Name = "txtPointName";
            this.txtPointName.Size = new System.Drawing.Size(160, 21);
            this.txtPointName.TabIndex = 0;
            this.txtPointName.Tag = "N, Point Name = ?";
            // 
            // txtFeature
            // 
            this.txtFeature.Location = new System.Drawing.Point(16, 71);
            this.txtFeature.Name = "txtFeature";
            this.txtFeature.Size = new System.Drawing.Size(168, 21);
            this.txtFeature.TabIndex = 5;
            this.txtFeature.Tag = "F, Feature Code = ?";
            // 
            // txtReference
            // 
            this.txtReference.Location = new System.Drawing.Point(16, 94);
            this.txtReference.Name = "txtReference";
            this.txtReference.Size = new System.Drawing.Size(220, 21);
            this.txtReference.TabIndex = 7;
            this.txtReference.Tag = "B, Reference Name?";
            // 
            // txtInstrument
            // 
            this.txtInstrument.Location = new System.Drawing.Point(16, 117);
            this.txtInstrument.Name = "txtInstrument";
            this.txtInstrument.Size = new System.Drawing.Size(77, 21);
            this.txtInstrument.TabIndex = 8;
            this.txtInstrument.Tag = "I, Instrument Height = ?";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(61, 50);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(20, 16);
            this.label7.Text = "A:";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(121, 50);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(20, 16);
            this.label8.Text = "Z:";
            // 
            // cboAttribute
            // 
            this.cboAttribute.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboAttribute.Location = new System.Drawing.Point(76, 48);
            this.cboAttribute.Name = "cboAttribute";
            this.cboAttribute.Size = new System.Drawing.Size(40, 22);
            this.cboAttribute.TabIndex = 3;
            this.cboAttribute.Tag = "A, DTM Attribute";
            // 
            // cboGeometry
            // 
            this.cboGeometry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboGeometry.Location = new System.Drawing.Point(16, 48);
            this.cboGeometry.Name = "cboGeometry";
            this.cboGeometry.Size = new System.Drawing.Size(40, 22);
            this.cboGeometry.TabIndex = 2;
            this.cboGeometry.Tag = "G, Point Geometry";
            // 
            // cboZone
            // 
            this.cboZone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboZone.Location = new System.Drawing.Point(136, 48);
            this.cboZone.Name = "cboZone";
            this.cboZone.Size = new System.Drawing.Size(40, 22);
            this.cboZone.TabIndex = 4;
            this.cboZone.Tag = "Z, Zone # (1-9) = ?";
            // 
            // lblUnits
            // 
            this.lblUnits.Location = new System.Drawing.Point(16, 5);
            this.lblUnits.Name = "lblUnits";
            this.lblUnits.Size = new System.Drawing.Size(117, 15);
            this.lblUnits.Text = "Units";
            // 
            // btnFeatureCodeBuilder
            // 
            this.btnFeatureCodeBuilder.Location = new System.Drawing.Point(185, 71);
            this.btnFeatureCodeBuilder.Name = "btnFeatureCodeBuilder";
            this.btnFeatureCodeBuilder.Size = new System.Drawing.Size(51, 21);
            this.btnFeatureCodeBuilder.TabIndex = 6;
            this.btnFeatureCodeBuilder.Text = "Q:FCB";
            this.btnFeatureCodeBuilder.Tag = "Q, Feature Code Builder";
            // 
            // Setup
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.lblUnits);
            this.Controls.Add(this.cboZone);
            this.Controls.Add(this.cboGeometry);
            this.Controls.Add(this.cboAttribute);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtInstrument);
            this.Controls.Add(this.txtReference);
            this.Controls.Add(this.txtFeature);
            this.Controls.Add(this.txtPointName);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnComment);
            this.Controls.Add(this.btnFeatureCodeBuilder);
            this.Name = "Setup";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Both IDs stay empty while no setup is loaded. PageLoad and PageSave set them, and
        /// PageSave reads LoadedSetupID as the row that a modify replaces.
        /// </summary>
        internal string LoadedCalibrationID = "";
        internal string LoadedSetupID = "";
        internal string SetupComment = "";
        /// <summary>
        /// The trimmed point name that GetPointAttributeValues last resolved. A repeated lost focus
        /// with the same name does nothing.
        /// </summary>
        string CurrentPointName = "";
        /// <summary>
        /// The point name before the current edit. GetPointAttributeValues compares its prefix with
        /// the new name to decide whether to keep the feature code.
        /// </summary>
        string LastPointName = "";
        /// <summary>
        /// The alias of the feature code when the user started editing it. The txtFeature
        /// lost-focus case compares it with the new alias to detect a change, then resets it to
        /// empty.
        /// </summary>
        string CurrentFC = "";
        /// <summary>
        /// The alias used as the prefix for default lookups in RequirePrompts and
        /// UpdateFeatureDefaultValues. When it is empty, both fall back to the feature text before
        /// its first '-'.
        /// </summary>
        string AliasFC_Temp = "";

        /// <summary>
        /// Order matters here: controls must exist before MaxLength is set, and
        /// SetStandardControlEvents runs last so it wires handlers onto finished controls. The 96
        /// DPI base makes layout scale with the device's DPI.
        /// </summary>
        internal Setup(_Application app)
            : base(app)
        {
            App = app;
            InitializeComponent();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            // Input limits are 8 characters for the point name, 18 for the feature code, 16 for
            // the reference and 6 for the instrument height.
            txtPointName.MaxLength = 8;
            txtFeature.MaxLength = 18;
            txtReference.MaxLength = 16;
            txtInstrument.MaxLength = 6;
            SetStandardControlEvents();

        }

        /// <summary>
        /// Each settings node holds a comma-separated list, and every piece becomes one combo item.
        /// For example, "P,L" gives two items, and empty text gives a single empty item because
        /// Split returns at least one element.
        /// </summary>
        internal override void InitializeControl()
        {
            // Populate control variables from preferences.
            string[] itemArray = new string[] { "" };
            itemArray = App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/Setup/Geometry").InnerText.Split(',');
            foreach (string itemString in itemArray) { cboGeometry.Items.Add(itemString); }
            itemArray = App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/Setup/Attribute").InnerText.Split(',');
            foreach (string itemString in itemArray) { cboAttribute.Items.Add(itemString); }
            itemArray = App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/Setup/Zone").InnerText.Split(',');
            foreach (string itemString in itemArray) { cboZone.Items.Add(itemString); }

            // Selects the first entry so each combo starts with a value rather than blank.
            if (cboGeometry.Items.Count > 0) { cboGeometry.SelectedIndex = 0; }
            if (cboAttribute.Items.Count > 0) { cboAttribute.SelectedIndex = 0; }
            if (cboZone.Items.Count > 0) { cboZone.SelectedIndex = 0; }
        }

        /// <summary>
        /// The comment lives in SetupComment rather than in a control, so it has to be emptied here
        /// alongside the base clearing.
        /// </summary>
        internal override void ClearComment()
        {
            base.ClearComment();
            SetupComment = "";
        }

        internal override void Activate(bool set_focus)
        {
            base.Activate(set_focus);
            // Refreshed on every activation because PageLoad blanks this label when no setup is
            // found.
            lblUnits.Text = App.Project_Units;
        }

        protected override void Control_GotFocus(object sender, EventArgs e)
        {
            // Paradigm: Capture pre-edit state of fields that are related to FC dependencies, 
            // so that updates are only done if it is needed.
            if (txtPointName.Focused) { LastPointName = txtPointName.Text; }

            // CurrentFC is captured only when it is empty, so the alias from the first focus
            // survives repeated focus changes until lost focus resets it.
            if (txtFeature.Focused && CurrentFC == "")
            {
                string alias = "", descr = "";
                App.FormatMethods.ParseFeatureDescription(txtFeature.Text, out alias, out descr);
                CurrentFC = alias;
            }

            base.Control_GotFocus(sender, e);
        }

        protected override void Control_LostFocus(object sender, EventArgs e)
        {
            // Dispatches on the control's Name. Controls other than the three named cases are
            // ignored.
            Control textBox = sender as Control;
            if (textBox == null) { return; }

            switch (textBox.Name)
            {
                case "txtPointName":
                    GetPointAttributeValues();
                    return;

                case "txtFeature":
                    // Paradigm: SetupComment value and other control defaults may only be populated from run-time defaults
                    //    if the Feature Code is replaced with a new one. The comment can be pre-populated with a comment
                    //        that is from the saved setup if for no other reason.
                    // Requirement: It must be possible to re-save feature codes where properties are not lost.
                    // Paradigm: Not all control defaults are subject to losing the pre-population of defaults. For example,
                    //      if a "-1" suffix is used with the feature code; the reference name should then default to "-1".
                    
                    string szFC = txtFeature.Text;

                    // Validate and translate the feature code.
                    string szFC_Resulting_Alias = "", szFC_Description = "";
                    // Example: if CurrentFC is "TREE" and the new text parses to alias "POLE",
                    // fc_has_changed becomes true and the comment is cleared once validation
                    // succeeds. If CurrentFC was never captured (empty), no change is counted.
                    App.FormatMethods.ParseFeatureDescription(szFC, out szFC_Resulting_Alias, out szFC_Description);
                    bool fc_has_changed = false;
                    if (CurrentFC != szFC_Resulting_Alias && CurrentFC != "") { fc_has_changed = true; }
                    CurrentFC = "";

                    // Paradgm:  Postprocessing after validating the feature code, is where modified distance or reference values
                    //     allows additional information to be embedded in the feature code.
                    AliasFC_Temp = szFC_Resulting_Alias;

                    // ValidateFeatureCode may rewrite szFC through ref, so the code is parsed
                    // again. If the alias is unchanged by validation, AliasFC_Temp is cleared and
                    // later lookups use the text prefix.
                    if (ValidateFeatureCode("P", ref szFC))
                    {
                        // If the alias is keeping it's original, then it doesn't matter.
                        App.FormatMethods.ParseFeatureDescription(szFC, out szFC_Resulting_Alias, out szFC_Description);
                        if (AliasFC_Temp == szFC_Resulting_Alias) { AliasFC_Temp = ""; }

                        
                        txtFeature.Text = szFC; if (fc_has_changed) { SetupComment = ""; }
                        // When the builder was opened with '-', the edit is accepted without
                        // re-applying defaults. The flag is consumed here.
                        if (InFCB) 
                        { 
                            InFCB = false;
                            return;
                        }
                        // An empty feature code has no defaults to apply, so no prompt is shown.
                        if (txtFeature.Text == "") { return; }
                        CheckFCUpdatePrompt();
                        
                    }
                    else
                    {
                        // A rejected code clears both the field and the pending alias, so no stale
                        // alias reaches a later default update.
                        if (InFCB) { InFCB = false; }
                        AliasFC_Temp = "";
                        txtFeature.Text = "";
                    }
                    return;

                case "txtInstrument":
                    // The height is trimmed, rounded to 2 places by RoundString and validated. A
                    // value that fails validation is cleared rather than kept.
                    txtInstrument.Text = txtInstrument.Text.Trim();
                    if (txtInstrument.Text != "")
                    {
                        string sz_DefDist = App.FormatMethods.RoundString(txtInstrument.Text, 2);
                        if (ValidateInstrumentHeight(sz_DefDist)) { txtInstrument.Text = sz_DefDist; } else { txtInstrument.Text = ""; }
                    }
                    return;
            }
        }

        /// <summary>
        /// Resolves the typed point name through App and fills the page from the returned
        /// attributes. It runs only when the trimmed name differs from CurrentPointName.
        /// </summary>
        void GetPointAttributeValues()
        {
            string sz_Error = "";

            // Put point data into controls.
            string point_name = txtPointName.Text.Trim();
            if (point_name != CurrentPointName)
            {
                // Cleared first so that a failed lookup leaves it empty and the next lost focus
                // tries again.
                CurrentPointName = "";

                if (point_name != "")
                {
                    _Application.PointAttributes point;
                    point = new _Application.PointAttributes();
                    string point_note = "";
                    sz_Error = App.GetValidPointNameAndAttributes(point_name, out point, out point_note);

                    if (sz_Error == "")
                    {
                        txtPointName.Text = point.point_name;

                        // Paragigm: Clear the Feature code if the prefix is changed.
                        // REQUIREMEENT: Users should be able to advance the point name, jump back to re-use the last-used
                        // feature code .. push save repeatedly to continue measuring.
                        //  As long as the point prefix "matches" a previous prefix used in a point, don't literally
                        //     change the feature.
                        if (txtFeature.Text == "" || !App.DoesPrefixMatch(LastPointName, point.point_name))
                        {
                            txtFeature.Text = point.feature_code;
                        }

                        txtReference.Text = point.ref_name;
                        cboGeometry.Text = point.point_geometry;
                        cboAttribute.Text = point.dtm_attrib;
                        cboZone.Text = point.zone.ToString();
                        SetupComment = point.comment;
                        CurrentPointName = txtPointName.Text;
                        MessageBarErrorMessage = point_note;

                        LastPointName = txtPointName.Text;
                        // Moving off a loaded record to another point drops its instrument height,
                        // so that height is not saved against the new point.
                        if (PageModifyEnabled) { txtInstrument.Text = ""; }

                        if (point_note.ToUpper().StartsWith("NEW")) { PageModifyEnabled = false; }
                        // 1. Point names for which 'New' is the point note are known to be new points.
                        // 2. Points that are new points cannot be modified.
                        // 3. In order for a pointname to qualify as "new" it will have to be a new prefix.
                    }
                    else
                    {
                        // An unresolvable name is blanked and App's error text is shown in the
                        // message bar.
                        txtPointName.Text = "";
                        MessageBarErrorMessage = sz_Error;
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether applying the feature's defaults would change anything visible. Example:
        /// with text "TREE-1" and no alias, the prefix is "TREE". If the feature has no value for
        /// an attribute, that attribute is never counted as a mismatch.
        /// </summary>
        bool RequirePrompts()
        {
            // Requirement is that if the feature fully conforms with the results of examining any existing points 
            // with the same prefix as well as its contents, then it is not necessary to prompt the user to confirm an 
            // update; but if there are any discrepancies then it is needed.

            string feature_type = "P";
            bool result = false;
            string s_prefix = "";

            if (AliasFC_Temp != "") { s_prefix = AliasFC_Temp; }
            else
            {
                s_prefix = txtFeature.Text; int index;
                index = s_prefix.IndexOf("-");
                // An index of 0 (text starting with '-') keeps the whole text as the prefix.
                if (index > 0) { s_prefix = s_prefix.Substring(0, index); }
            }

            // App.FC_AliasValue is saved before the point_prefix lookup and restored right after
            // it, so whatever that lookup leaves there does not reach CheckFCUpdatePrompt.
            string curr_alias = App.FC_AliasValue;

            string s_pointprefix = App.GetAttributeFromFeature("point_prefix", s_prefix, feature_type);

            App.FC_AliasValue = curr_alias;
            string s_geometry = App.GetAttributeFromFeature("geometry", s_prefix, feature_type);
            string s_attrib = App.GetAttributeFromFeature("dtm_attrib", s_prefix, feature_type);
            string s_zone = App.GetAttributeFromFeature("zone", s_prefix, feature_type);

            string current_ph_prefix = "";
            // The name prefix is everything before the first digit. For example, "TR12" gives
            // "TR", while "12" or a name with no digit at all gives "".
            for (int i = 0; i < txtPointName.Text.Length; i++) { if (Char.IsDigit(txtPointName.Text, i)) { current_ph_prefix = txtPointName.Text.Substring(0, i); break; } }

            // All four comparisons ignore case. Any single mismatch makes the method return true.
            if (s_pointprefix.Length > 0 && s_pointprefix.ToUpper() != current_ph_prefix.ToUpper()) { result = true; }
            if (s_geometry.Length > 0 && s_geometry.ToUpper() != cboGeometry.Text.ToUpper()) { result = true; }
            if (s_attrib.Length > 0 && s_attrib.ToUpper() != cboAttribute.Text.ToUpper()) { result = true; }
            if (s_zone.Length > 0 && s_zone.ToUpper() != cboZone.Text.ToUpper()) { result = true; }

            return result;
        }

        /// <summary>
        /// Routes a feature-code change. With all four fields empty it applies both point and
        /// attribute defaults silently. In CEFB mode it prompts only when RequirePrompts finds a
        /// mismatch, and otherwise just drops the alias. Outside CEFB mode it calls the update with
        /// "K", which matches neither branch, so the current values are kept and only the point
        /// lookup and alias clearing run.
        /// </summary>
        internal void CheckFCUpdatePrompt()
        {
            // First determine if any changes need to be performed.
            // This prompt sequence would not be desirable if a feature code with no default
            // values was entered.

            if (App.FC_AliasValue != "") { AliasFC_Temp = App.FC_AliasValue; }

            // Basically, if the feature has any default values embedded in the code, the update
            // process is intended to eliminate all control values; otherwise nothing will be called.
            if (txtPointName.Text == "" && cboAttribute.Text == "" && cboGeometry.Text == "" && cboZone.Text == "")
            {
                UpdateFeatureDefaultValues("B");
            }
            else
            {
                // Try to remove ambiguity by asking for permission.


                if (App.CEFB_Mode)
                {
                    if (RequirePrompts())
                    {
                        App.MainForm.ShowFeatureAttribPrompt("Setup");
                    }
                    else { AliasFC_Temp = ""; }
                }
                else
                {
                    UpdateFeatureDefaultValues("K");
                }
            }
        }

        /// <summary>
        /// update_type is case-insensitive. "B" applies both groups, "P" only the point-name
        /// prefix, "A" only geometry, attribute and zone, and any other letter keeps the current
        /// values.
        /// </summary>
        internal void UpdateFeatureDefaultValues(string update_type)
        {
            string feature_type = "P";

            // Get the alias from the screen?
            string s_prefix = "";
            if (AliasFC_Temp != "") { s_prefix = AliasFC_Temp; }
            else
            {
                s_prefix = txtFeature.Text; int index;
                index = s_prefix.IndexOf("-");
                if (index > 0) { s_prefix = s_prefix.Substring(0, index); }
            }

            string point_name = txtPointName.Text;
            string geometry = cboGeometry.Text;
            string attribute = cboAttribute.Text;
            string zone = cboZone.Text;
            string feature_code = txtFeature.Text;
            string comment = SetupComment;

            if (update_type.ToUpper() == "B" || update_type.ToUpper() == "P")
            {
                point_name = App.GetAttributeFromFeature("point_prefix", s_prefix, feature_type);
                // When a loaded record's point name is replaced, its comment no longer applies.
                if (PageModifyEnabled) { comment = ""; }
            }
            if (update_type.ToUpper() == "B" || update_type.ToUpper() == "A")
            {
                geometry = App.GetAttributeFromFeature("geometry", s_prefix, feature_type);
                attribute = App.GetAttributeFromFeature("dtm_attrib", s_prefix, feature_type);
                zone = App.GetAttributeFromFeature("zone", s_prefix, feature_type);
            }

            // Assign the values to the controls.
            LastPointName = txtPointName.Text;
            txtPointName.Text = point_name;
            GetPointAttributeValues();
            cboGeometry.Text = geometry;
            cboAttribute.Text = attribute;
            cboZone.Text = zone;
            txtFeature.Text = feature_code;
            SetupComment = comment;
            // Both aliases are cleared so the next feature edit starts without a pending alias.
            App.FC_AliasValue = "";
            AliasFC_Temp = "";
        }

        /// <summary>
        /// Returns true when the key is handled here. For Enter, the page switches to the
        /// switchboard on both the mobile and desktop side.
        /// </summary>
        protected override bool MessageBar_KeyPress(string keychar)
        {
            if (keychar == '\r'.ToString())
            {
                App.MainForm.ShowMobileControl("Switchboard", true);
                App.MainForm.LoadDesktopInterfaceItem("Switchboard");
                return true;
            }

            string alias_value, feature_description;
            switch (keychar)
            {
                case "F1":
                case "J": // Jump to Chain
                    // The bounce-back option is set before the chain page loads so that the chain
                    // returns to this page. The chain is chosen from the point name's prefix.
                    App.OBSChainBounceBack = "Setup"; // Set the option that the next chain is going to "Setup"
                    App.MainForm.LoadInterfaceItem("Chain:ChainID=" + App.GetChainIdFromPrefix(txtPointName.Text).Trim());
                    App.MainForm.ActivateCurrentMobileControl(true);
                    return true;
                case "Q":
                    App.MainForm.ShowFeatureCodeBuilder("Setup", "P", txtFeature);
                    return true;
                case "1":
                    PageBack(); return true;
                case "2":
                    PageForward(); return true;
                case "6":
                    PageModify(); return true;
                case "7":
                    PageReUse(); return true;
                case "8":
                    PageIncrement(); return true;
                case "0":
                    PageSave(); return true;
                case "C":
                    App.MainForm.ShowComment("Setup", SetupComment); return true;
                // Records the alias like GotFocus does, then returns false, leaving the key to the
                // caller.
                case "F":
                    alias_value = ""; feature_description = "";
                    App.FormatMethods.ParseFeatureDescription(txtFeature.Text, out alias_value, out feature_description);
                    CurrentFC = alias_value;
                    break;
                case "-":
                    // Opens the builder in modify mode only in CEFB mode and when the code exists
                    // for type "p". The key is consumed either way.
                    if (App.CEFB_Mode && App.MainForm.HHFCB.FeatureCodeExists(txtFeature.Text, "p")) // Modifiable pt name exists
                    {
                        InFCB = true;
                        App.MainForm.ShowFeatureCodeBuilder("Setup", "P", txtFeature, true);
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Enter passes through unfiltered. Point names accept only digits and A–Z, and the
        /// reference field passes an empty filter string.
        /// </summary>
        protected override void Control_KeyPress(System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar != '\r')
            {
                if (txtPointName.Focused) { TextBox_KeyPress_Filtered(txtPointName, e, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ"); return; }
                if (txtFeature.Focused)
                {
                    TextBox_KeyPress_FeatureCode(txtFeature, e);
                    // A typed '-' on an existing code opens the builder instead of inserting the
                    // character, and sets InFCB so the following lost focus skips prompts.
                    if (e.KeyChar == '-' && App.CEFB_Mode && App.MainForm.HHFCB.FeatureCodeExists(txtFeature.Text, "p")) // Modifiable pt name exists
                    { InFCB = true; App.MainForm.ShowFeatureCodeBuilder("Setup", "P", txtFeature, true); e.Handled = true; }
                    return;
                }
                if (txtReference.Focused) { TextBox_KeyPress_Filtered(txtReference, e, ""); }
                if (txtInstrument.Focused) { TextBox_KeyPress_Filtered(txtInstrument, e, FILTER_INSTRUMENT_HEIGHT); }
            }
        }

        /// <summary>
        /// Applies the same per-field filters as the key handler, but on text changes, for
        /// whichever field has focus.
        /// </summary>
        protected override void TextBox_TextChanged(object sender, EventArgs e)
        {
            if (txtPointName.Focused) { TextBox_TextChanged_Filtered(txtPointName, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ"); return; }
            if (txtFeature.Focused) { TextBox_TextChanged_FeatureCode(txtFeature); return; }
            if (txtReference.Focused) { TextBox_TextChanged_ReferenceName(txtReference); return; }
            if (txtInstrument.Focused) { TextBox_TextChanged_Filtered(txtInstrument, FILTER_INSTRUMENT_HEIGHT); }
        }

        /// <summary>
        /// Resets the IDs and modify flag first so a missing or failed load leaves no stale record.
        /// If no setup row exists, every field and the units label are blanked and modify is
        /// disabled.
        /// </summary>
        internal void PageLoad(string setup_id_string)
        {
            // Populate control variables from database.
            try
            {
                LoadedCalibrationID = "";
                LoadedSetupID = "";
                LoadedSetupIsModified = false;

                SqlCeDataReader Reader = App.Data.Setups.CreatePrimaryDataReader(setup_id_string);

                if (!App.Data.Read(Reader))
                {
                    App.Data.CloseAndDispose(Reader);
                    PageModifyEnabled = false;
                    LastPointName = "";
                    txtPointName.Text = "";
                    cboGeometry.SelectedIndex = -1;
                    cboAttribute.SelectedIndex = -1;
                    cboZone.SelectedIndex = -1;
                    txtFeature.Text = "";
                    txtReference.Text = "";
                    txtInstrument.Text = "";
                    lblUnits.Text = "";
                    SetupComment = "";
                }
                else
                {
                    LoadedCalibrationID = App.Data.Setups.GetString(Reader, "Calibration_ID");
                    LoadedSetupID = setup_id_string;
                    LoadedSetupIsModified = App.Data.Setups.GetBoolean(Reader, "Modified");
                    PageModifyEnabled = true;

                    // The setup row only references its point, so the displayed fields come from a
                    // second read of the point-list row.
                    int Point_ID = App.Data.Setups.GetInt32(Reader, "Point_ID");
                    SqlCeDataReader PointReader = App.Data.PointList.CreatePrimaryDataReader(Point_ID);
                    if (PointReader != null)
                    {
                        if (PointReader.Read())
                        {
                            txtPointName.Text = App.Data.PointList.GetString(PointReader, "PointName");
                            LastPointName = txtPointName.Text;
                            txtFeature.Text = App.Data.PointList.GetString(PointReader, "FeatureCode");
                            txtReference.Text = App.Data.PointList.GetString(PointReader, "PointRefName");
                            cboGeometry.Text = App.Data.PointList.GetString(PointReader, "PointGeometry");
                            cboAttribute.Text = App.Data.PointList.GetString(PointReader, "DTMAttribute");
                            cboZone.Text = App.Data.PointList.GetString(PointReader, "Zone");
                            SetupComment = App.Data.PointList.GetString(PointReader, "Comment");
                        }
                    }
                    // The stored height is formatted with 3 as the precision argument, while lost
                    // focus rounds typed values to 2.
                    txtInstrument.Text = App.FormatMethods.DisplayDistanceAndType(App.Data.Setups.GetString(Reader, "InstrumentHeight"), 3);

                    App.Data.CloseAndDispose(Reader);
                    App.Data.CloseAndDispose(PointReader);
                }
            }
            catch (Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Reads one column of the row for LoadedSetupID. It returns "" when the row is absent or
        /// any exception occurs.
        /// </summary>
        string GetCurrentSetupValue(string column_name)
        {
            string value = "";
            try
            {
                SqlCeDataReader Reader = App.Data.Setups.CreatePrimaryDataReader(LoadedSetupID);

                if (App.Data.Read(Reader))
                {
                    value = App.Data.Setups.GetString(Reader, column_name);
                    App.Data.CloseAndDispose(Reader);
                }
            }
            catch { }
            return value;
        }

        /// <summary>
        /// log_string1 names the current step and addtl_info gathers context, and both go to the
        /// exception log if a step throws. Every save, modify or not, inserts a new setup row.
        /// </summary>
        internal override void PageSave()
        {
            string log_string1 = "Save Initialize";
            string addtl_info = "";
            try
            {
                string segment_id = App.ActiveSegmentID;
                // NECESSARY. ON PAGE MODIFY, ALWAYS USE THE LOADED MODIFY VALUE.
                addtl_info = "segment_id=" + segment_id;
                string calibration_id = App.ActiveCalibrationID;

                // A modify keeps the replaced row's calibration rather than the active one, so the
                // new row stays in the same calibration.
                if (SaveInitiatedByPageModify) { calibration_id = LoadedCalibrationID; }
                addtl_info += " calibration_id=" + calibration_id;

                log_string1 = "Page Save Allowed Check";
                // Validation runs before the modify prompt, so a missing height or calibration is
                // reported without asking.
                if (!IsPageSaveAllowed(segment_id, calibration_id)) { return; }

                // DEFAULTS
                log_string1 = "Set defaults";

                SqlCeResultSet Result = null;
                string Old_SetupID = LoadedSetupID;
                addtl_info += " old_setup_id=" + Old_SetupID;

                bool InvokedInConjunctionWithObservations = false;
                if (SaveInitiatedByPageModify)
                {
                    DialogResult ModifyPrompt = MessageBox.Show("Do you want to modify this record?", "Modify?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    // Anything but Yes abandons the save; PageModify then clears
                    // SaveInitiatedByPageModify, so the next plain PageSave is no modify.
                    if (ModifyPrompt != DialogResult.Yes) { return; }

                    log_string1 = "Flag Modified Record";
                    // The old row is kept but marked Modified, which blocks another modify once it
                    // is loaded.
                    Result = App.Data.Setups.CreatePrimaryResultSet(LoadedSetupID);
                    if (App.Data.Read(Result))
                    {
                        App.Data.Setups.SetBoolean(Result, "Modified", true);
                        Result.Update();
                        App.Data.CloseAndDispose(Result);
                    }
                    SaveInitiatedByPageModify = false;
                    InvokedInConjunctionWithObservations = true;
                }

                log_string1 = "Initialize Time Stamp";
                // PageLoading is raised for the duration of the save and lowered once the
                // interface has reloaded.
                App.MainForm.PageLoading = true;
                string time_stamp = System.DateTime.Now.ToString();

                int Point_ID = 0;

                log_string1 = "Save Point Info 1";
                _Application.PointAttributes point;
                point = new _Application.PointAttributes();
                point.point_name = txtPointName.Text;
                point.ref_name = txtReference.Text;
                point.point_geometry = cboGeometry.Text;
                point.dtm_attrib = cboAttribute.Text;
                // Point_ID serves here as a temporary for parsing the zone. If parsing fails,
                // point.zone keeps its default, and Point_ID is overwritten two steps later.
                if (App.FormatMethods.IntTryParse(cboZone.Text, out Point_ID)) { point.zone = Point_ID; }
                point.feature_code = txtFeature.Text;
                point.comment = SetupComment;
                point.role = "measured";

                log_string1 = "Save Point Info 2";
                App.AddPointName(txtPointName.Text);

                log_string1 = "Save Point Info 3";
                // The returned point-list ID becomes the new setup's Point_ID and the active
                // point-list ID.
                Point_ID = App.AddPointListValue(point);
                App.ActivePointListID = Point_ID.ToString();
                addtl_info += " point_id=" + Point_ID;
                addtl_info += " time_stamp=" + time_stamp;

                // Insert new record.
                log_string1 = "Save Setup Info";
                Result = App.Data.Setups.CreatePrimaryResultSet();
                SqlCeUpdatableRecord record = Result.CreateRecord();
                App.Data.Setups.SetInteger(record, "Calibration_ID", calibration_id);
                App.Data.Setups.SetInteger(record, "Point_ID", Point_ID);
                App.Data.Setups.SetDateTime(record, "TimeStamp", time_stamp);
                App.Data.Setups.SetDouble(record, "InstrumentHeight", txtInstrument.Text);
                // Positioning on the inserted row lets the generated ID be read straight back from
                // the result set.
                Result.Insert(record, DbInsertOptions.PositionOnInsertedRow);
                LoadedSetupID = (App.Data.Setups.GetString(Result, "ID"));
                LoadedCalibrationID = calibration_id;
                addtl_info += " LoadedSetupID=" + LoadedSetupID;

                App.Data.CloseAndDispose(Result);

                string goto_display_item = "";
                if (InvokedInConjunctionWithObservations)
                {
                    // Update OBSPages references to observations for both setups.
                    log_string1 = "Page Modify OBSPages Updates";
                    App.ActiveSetupID = LoadedSetupID;
                    goto_display_item = "Setup:SetupID=" + LoadedSetupID;
                    // A modify replaces the old setup's own page in place so page browsing lands
                    // on the new setup, while a new save appends an entry and moves the bookmark
                    // to it.
                    App.OBSPages[App.OBSPages.IndexOf("Setup:SetupID=" + Old_SetupID)] = goto_display_item;

                    // Update any other observations/remarks for both setups.
                    log_string1 = "Page Modify Observations ID Updates";
                    // Observations and remarks that belonged to the old setup ID are re-pointed to
                    // the new one, so the modified record keeps its data.
                    App.Data.UpdateSetupObservations(Old_SetupID, LoadedSetupID);
                    log_string1 = "Page Modify Remark ID Updates";
                    App.Data.UpdateSetupRemarks(Old_SetupID, LoadedSetupID);
                }
                else
                {
                    // Update OBSPages references to observations for both setups.
                    log_string1 = "Page Save OBSPages Updates";
                    App.ActiveSetupID = LoadedSetupID;
                    goto_display_item = "Setup:SetupID=" + App.ActiveSetupID;
                    App.OBSPages.Add(goto_display_item);
                    // The bookmark moves to the entry just added. For example, with 3 pages, the
                    // add makes 4 and the bookmark becomes 3.
                    App.OBSBookmark = App.OBSPages.Count - 1;

                    App.ActiveSetupNameDisplay = txtPointName.Text;
                    App.ActiveRemarkRefTable = App.Data.Setups.TableID;
                    App.ActiveRemarkRefID = App.ActiveSetupID;
                    App.Position_Set = 1;

                    log_string1 = "Clear Child Controls.";
                    // A new setup starts with empty observation pages.
                    App.MainForm.ClearMobileControl(App.MainForm.HHHVDObservationControl);
                    App.MainForm.ClearMobileControl(App.MainForm.HHSORObservationControl);
                }

                // After a save, the saved record counts as loaded and can be modified.
                PageModifyEnabled = true;

                log_string1 = "Reload Interface";
                App.MainForm.LoadDesktopInterface();
                App.MainForm.LoadDesktopInterfaceItem(goto_display_item);

                SetMessageBarText("Saved");
                txtMessageBar.Focus();
                App.MainForm.PageLoading = false;
            }
            catch (Exception exc)
            {
                // The inner try ensures a failure while building the log entry still shows a
                // message instead of escaping.
                try
                {

                    addtl_info += " N=" + txtPointName.Text;
                    addtl_info += " G=" + cboGeometry.Text;
                    addtl_info += " A=" + cboAttribute.Text;
                    addtl_info += " Z=" + cboZone.Text;
                    addtl_info += " F=" + txtFeature.Text;
                    addtl_info += " B=" + txtReference.Text;
                    addtl_info += " I=" + txtInstrument.Text;
                    addtl_info += " C=" + SetupComment + " || ";
                    addtl_info += exc.StackTrace;

                    App.PollingLog_AddExceptionLog(addtl_info, exc.Message, "Setup", "PageSave", log_string1);
                    System.Windows.Forms.MessageBox.Show(exc.Message);
                }
                catch (Exception Ex) { System.Windows.Forms.MessageBox.Show("Exception in error handling: " + Ex.Message); }
            }
        }

        /// <summary>
        /// Refuses when no record is loaded or the record is already modified. The flag is cleared
        /// after PageSave whether or not the save went through.
        /// </summary>
        internal override void PageModify()
        {
            if (!PageModifyEnabled) { SetMessageBarText("No record!"); return; }
            if (LoadedSetupIsModified) { System.Windows.Forms.MessageBox.Show("Setup is already modified!"); return; }
            SaveInitiatedByPageModify = true;
            PageSave();
            SaveInitiatedByPageModify = false;
            SetMessageBarFocus();
        }

        /// <summary>
        /// Keeps every field except the instrument height and disables modify, so the next save
        /// creates a new setup for the same point.
        /// </summary>
        internal override void PageReUse()
        {
            txtInstrument.Text = "";
            PageModifyEnabled = false;
            SetMessageBarText("Reuse Setup");
        }

        /// <summary>
        /// Example of the feature trimming: "TREE-1" becomes "TREE", "-1" becomes "", and a code
        /// with no '-' is unchanged. CurrentPointName is set so the next lost focus does not look
        /// up the incremented name again.
        /// </summary>
        internal override void PageIncrement()
        {
            string point_name = App.IncrementPointValue(txtPointName.Text);
            // An empty result from IncrementPointValue means the name could not be advanced.
            if (point_name == "") { SetMessageBarText("Invalid Point!"); return; }
            // The return above blocks an invalid increment.
            txtPointName.Text = point_name;
            txtReference.Text = "";
            txtInstrument.Text = "";

            int mod = txtFeature.Text.IndexOf("-");
            if (mod > -1)
            {
                if (mod > 0) { txtFeature.Text = txtFeature.Text.Substring(0, mod); }
                else { txtFeature.Text = ""; }
            }

            SetupComment = "";

            CurrentPointName = txtPointName.Text;
            PageModifyEnabled = false;
            SetMessageBarText("Next Setup Name");
        }

        internal override void PageBack()
        {
            App.OBSPageBack();
        }

        internal override void PageForward()
        {
            App.OBSPageForward();
        }

        /// <summary>
        /// Checks run in order and the first failure shows its message. For either ID, empty and
        /// "-1" both count as missing.
        /// </summary>
        bool IsPageSaveAllowed(string segment_id, string calibration_id)
        {
            if (App.ActiveTestModePending == "AXIS") { SetMessageBarText("Do Axis Test!"); return false; }
            if (App.ActiveTestModePending == "LEVEL") { SetMessageBarText("Do Peg Test!"); return false; }
            if (calibration_id == "" || calibration_id == "-1") { SetMessageBarText("No Calibration!"); return false; }
            if (segment_id == "" || segment_id == "-1") { SetMessageBarText("ERROR No Header!"); return false; }
            string name = txtPointName.Text.Trim();
            if (name == "") { SetMessageBarText("ERROR No Name!"); return false; }
            string instr = txtInstrument.Text.Trim();
            if (instr == "") { SetMessageBarText("ERR No I: value!"); return false; }
            return true;
        }
    }
}
