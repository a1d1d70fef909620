/*
 * Provides a Windows CE data-entry page for one control point: point name, geometry, DTM attribute
 * and zone combos, feature code, reference name, three coordinates with their error values, and a
 * comment kept in a field. PageLoad reads one ControlPoints row, its file row and its PointList
 * row into the controls. SaveCurrentRecord writes the PointList attributes through
 * App.AddPointListValue and then the coordinates into the ControlPoints row; the delete and roll
 * methods walk the ControlPoints table in reader order. Leaving the point name runs
 * GetPointAttributeValues, which either loads an existing control point with that name or fills
 * defaults for a new one. Leaving the feature field validates it and may call CheckFCUpdatePrompt,
 * which applies per-feature defaults through UpdateFeatureDefaultValues or asks the main form for
 * a prompt. The Loaded* IDs, the alias and builder flags, and App.FC_AliasValue are the state
 * these steps share.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;
using System.Drawing;
using System.Windows.Forms;
using _Common.Survey;
using _Common.Survey.MainForm;
using _Common.Survey.MainForm.MobileControls;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
    /// <summary>
    /// Derives from _MobileControl and overrides its focus, key, text-changed and page hooks; the
    /// text boxes and combos are created in InitializeComponent, so nothing may touch them before
    /// the constructor has called it.
    /// </summary>
    internal class ControlPoint : _MobileControl
    {
        /// <summary>
        /// Application object from the constructor; all data access, settings and main form calls
        /// go through it.
        /// </summary>
        protected _Application App;

        #region Internal Variables
        /// <summary>
        /// ID of the ControlPoints row being edited, as text. ClearCurrentPage sets "-1" for an
        /// unsaved page and PageLoad sets "" before reading; SaveCurrentRecord and PageDelete treat
        /// both as no record, while PageRollBack and PageRollForward return early only on "".
        /// </summary>
        internal string LoadedControlPointID = "-1";
        /// <summary>
        /// CTLFile_ID of the loaded row. IsPageSaveAllowed reads the file settings by this ID, and
        /// when PageLoad finds no record it is taken from App.ActiveCTLFileID so a new point still
        /// has a file to check.
        /// </summary>
        internal string LoadedControlPointFileID = "";
		/// <summary>
		/// PointList ID of the loaded row; set by PageLoad and reset to "-1" by ClearCurrentPage.
		/// </summary>
		internal string LoadedControlPointPointID = "";
        /// <summary>
        /// The comment has no control on this page: it is loaded from PointList, shown with key C,
        /// saved as point_attributes.comment, and emptied by ClearComment or when the feature's
        /// first part changes.
        /// </summary>
        internal string ControlPointComment = "";
        #endregion

        #region Private
        private System.ComponentModel.IContainer components; // this allows us to use clean up

        /// <summary>
        /// Name for which GetPointAttributeValues last filled defaults; while the trimmed
        /// txtPointName still equals it, later lost-focus calls do nothing.
        /// </summary>
        private string CurrentPointName = ""; // should be the last point name typed or GPS read
        /// <summary>
        /// Name held before the current edit, captured on focus and reset by loads and clears;
        /// GetPointAttributeValues passes it to App.DoesPrefixMatch to decide whether the feature
        /// code is replaced.
        /// </summary>
        private string LastPointName = ""; // this is the last point name - used to test against FC point prefix
        /// <summary>
        /// First part of the feature text, parsed when txtFeature gains focus or key F is pressed;
        /// empty means nothing was captured. Control_LostFocus compares it with the edited value to
        /// detect a change and then empties it.
        /// </summary>
        private string CurrentFC = ""; // this is the current Feature Code as text - used for partials with "-" on N5600's
		/// <summary>
		/// Set when key "-" opens the feature code builder from this page. The next successful lost
		/// focus on txtFeature consumes it instead of running CheckFCUpdatePrompt, and a failed
		/// validation clears it too.
		/// </summary>
		private bool InFCB = false;
		/// <summary>
		/// First part of the feature text as typed, kept only when validation changed it, or copied
		/// from App.FC_AliasValue. RequirePrompts and UpdateFeatureDefaultValues look up defaults
		/// under it instead of txtFeature; it is emptied once defaults are applied or declined.
		/// </summary>
		private string AliasFC_Temp = "";
        #endregion

        #region Constructor / Initialize

        /// <summary>
        /// Builds the controls, sets scaling and input limits, then has the base class wire its
        /// shared events; InitializeControl must still run before the combo boxes hold any items.
        /// </summary>
        internal ControlPoint(_Application app) : base(app)
        {
            // Required for Windows.Forms Class Composition Designer support
            InitializeComponent();

            // Scaling required for multiple resolutions & versions of Windows CE
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            // Runs after InitializeComponent, so Dpi replaces the Inherit mode the designer code
            // assigns.
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            // we want to be able to use these variables in other methods - globally
            App = app;

            // Caps keyed input per field: up to 8 characters for a name such as "CP1234", 15 for
            // each coordinate or error value, 18 for the feature text and 16 for the reference.
            txtPointName.MaxLength = 8;
            txtNorthing.MaxLength = 15;
            txtEasting.MaxLength = 15;
            txtElevation.MaxLength = 15;
            txtErrY.MaxLength = 15;
            txtErrX.MaxLength = 15;
            txtErrZ.MaxLength = 15;
			txtFeature.MaxLength = 18;
            txtReference.MaxLength = 16;

            // Set those controls which need special events
            SetStandardControlEvents();
        }

        // The following is called from the main form when the interface is loaded
        internal override void InitializeControl()
        {
            // Each combo gets one item per comma-separated value of its XML node. All three nodes
            // must exist, since SelectSingleNode returns null for a missing path and reading
            // InnerText would then throw. An empty node still yields one empty item, because
            // splitting an empty string returns one element.
            string[] varray = new string[0];

            // get the options for Geometry from the XML file and load the combo box
            varray = App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/ControlPoint/Geometry").InnerText.Split(',');
            foreach (string varray_item in varray)
            {
                // Values are added as split, without trimming, so "P, L" gives the items "P" and "
                // L".
                cboGeometry.Items.Add(varray_item);
            }

            // get the options for DTM Attribute from the XML file and load the combo box
            varray = App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/ControlPoint/Attribute").InnerText.Split(',');
            foreach (string varray_item in varray)
            {
                cboAttribute.Items.Add(varray_item);
            }

            // get the options for Zone from the XML file and load the combo box
            varray = App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/ControlPoint/Zone").InnerText.Split(',');
            foreach (string varray_item in varray)
            {
                cboZone.Items.Add(varray_item);
            }

            // show the user some of the default values in the combo boxes
            if (cboGeometry.Items.Count > 0) cboGeometry.SelectedIndex = 0;
            // Index 0 is chosen only when the list has items, so an empty list is left without a
            // selection instead of throwing.
            if (cboAttribute.Items.Count > 0) cboAttribute.SelectedIndex = 0;
            if (cboZone.Items.Count > 0) cboZone.SelectedIndex = 0;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Clears the base comment state, then also empties ControlPointComment, which is held in
        /// this class.
        /// </summary>
        internal override void ClearComment()
        {
            base.ClearComment();
            this.ControlPointComment = "";
        }

        /// <summary>
        /// Adds nothing to the base behaviour; set_focus is passed straight through.
        /// </summary>
        internal override void Activate(Boolean set_focus)
        {
            base.Activate(set_focus);
        }
        #endregion

        #region Overide Controls Events

        // the folowing just get the previous value stored when/if the field receives focus
        protected override void Control_GotFocus(object sender, EventArgs e)
        {
            // Records the name before editing so GetPointAttributeValues has the earlier name to
            // compare prefixes against.
            if (txtPointName.Focused)
                LastPointName = txtPointName.Text;

			// this is used with N5600/PPC - when Feature Code is edited using "-" inst of the screen buttons
			if (txtFeature.Focused && CurrentFC == "")
			{
				string pf, att;
			
				// Only the first out value is kept. CurrentFC is filled only while empty, so
				// repeated focus changes keep the value captured before the first edit.
				App.FormatMethods.ParseFeatureDescription(txtFeature.Text, out pf, out att);
				CurrentFC = pf;
			}

			// The base handler runs last, after the earlier values are recorded.
			base.Control_GotFocus(sender, e);
		}

		// the folowing saves the current value stored, no need for the database set
		protected override void Control_LostFocus(object sender, EventArgs e)
		{
			// Only events from controls are handled, and the control's Name picks the branch, so a
			// designer rename of txtPointName or txtFeature would stop these branches from
			// running.
			Control ctrl = sender as Control;
			if (ctrl == null) return;

			switch (ctrl.Name)
			{
				case "txtPointName":
					// Leaving the name field either loads an existing control point with that name
					// or fills defaults for a new one.
					GetPointAttributeValues();
                    
					break;
				case "txtFeature":
					string FC = txtFeature.Text;
					string pf, att;
					Boolean update_ctrls = false;
				
					App.FormatMethods.ParseFeatureDescription(FC, out pf, out att);
					// A change is flagged only when a first part was captured on focus and differs
					// from the new one; with nothing captured no change is assumed. CurrentFC is
					// then emptied so the next focus captures afresh.
					if (CurrentFC != pf && CurrentFC != "") update_ctrls = true;
					CurrentFC = "";
					// Holds the first part as typed before validation; if validation leaves that
					// part unchanged it is cleared below, so it survives only when the typed code
					// was replaced by another.
					AliasFC_Temp = pf;
    
					// this serves two purposes, get valid FC, store FC
					if (ValidateFeatureCode("P", ref FC))
					{
                        // the textbox stores FC an all its attributes
                        App.FormatMethods.ParseFeatureDescription(FC, out pf, out att);

                        // but we want to know if they have introduced an alias this time
                        if (AliasFC_Temp == pf) AliasFC_Temp = "";

						// ValidateFeatureCode can rewrite FC through ref, so the box shows the
						// validated text rather than what was typed.
						txtFeature.Text = FC;
						
						// if feature is changed we don't want the comment to carry over
						if (update_ctrls)
                        {
							// The comment is dropped only when the first part really changed, not
							// when the same code is re-entered with other attributes.
							ControlPointComment = "";
                        }
						
						// this was needed for handhelds (FBC-5) for which we didn't want the prompt to be enabled. 
						// by checking InFCB and setting to false we get the prompt to be enabled the next change
						// to the field and lost focus.
						if (InFCB)
						{
							// Consumes the flag from the builder opened by key "-", skipping the
							// prompt once so the next edit and lost focus prompt again.
							InFCB = false;
						}
						else if (this.txtFeature.Text != "")
						{
							// Defaults are checked only when the validated text is not empty.
							CheckFCUpdatePrompt();
						}
					}
					else
					{
						// we have to turn this flag off so if they return to the field it's not already set
						if (InFCB) InFCB = false;

                        // On failed validation both the alias and the field text are cleared, so
                        // no rejected code stays in the box.
                        AliasFC_Temp = "";

						this.txtFeature.Text = ""; // reset to blank
					}
					break;
			}
		}

        /// <summary>
        /// Returns true when any default defined for the current feature differs,
        /// case-insensitively, from what the page shows; an empty default never forces a prompt.
        /// Defaults are looked up under AliasFC_Temp when set, otherwise under the text before the
        /// first "-" in txtFeature.
        /// </summary>
        private bool RequirePrompts()
        {
            string SurveyGroup = "P"; // this could be a variable
            bool force_prompts = false;
            
            // get the default values
            string FC = "";
            if (AliasFC_Temp != "")
            {
                FC = AliasFC_Temp;
            }
            else
            {
                FC = txtFeature.Text;
                int index = FC.IndexOf("-");
                // index > 0 means a leading "-" does not cut the text: "MH-2" gives "MH", while
                // "-2" stays "-2".
                if (index > 0) FC = FC.Substring(0, index);
            }
            // App.FC_AliasValue is saved before and restored after the point_prefix lookup, so
            // whatever that lookup leaves there does not replace the value CheckFCUpdatePrompt
            // already read.
            string tmp_alias = App.FC_AliasValue;
            // the following returns the alias
            string prefix_default = App.GetAttributeFromFeature("point_prefix", FC, SurveyGroup);
            App.FC_AliasValue = tmp_alias;

            string geometry_default = App.GetAttributeFromFeature("geometry", FC, SurveyGroup);
            string attribute_default = App.GetAttributeFromFeature("dtm_attrib", FC, SurveyGroup);
            string zone_default = App.GetAttributeFromFeature("zone", FC, SurveyGroup);

            // get prefix from PointName
            string txt_prefix = "";
            // The prefix is every character before the first digit: "CP12" gives "CP", while "12A"
            // and a name with no digit such as "ABC" both give an empty prefix.
            for (int i = 0; i < txtPointName.Text.Length; i++)
            {
                if (Char.IsDigit(txtPointName.Text, i))
                {
                    txt_prefix = txtPointName.Text.Substring(0, i);
                    break;
                }
            }

            // comparison against current value
            if (prefix_default.Length > 0)
                if (prefix_default.ToUpper() != txt_prefix.ToUpper())
                    force_prompts = true;
            // Each check uses the combo's displayed Text, so an empty box differs from any
            // non-empty default and forces the prompt.
            if (geometry_default.Length > 0)
                if (geometry_default.ToUpper() != cboGeometry.Text.ToUpper())
                    force_prompts = true;
            if (attribute_default.Length > 0)
                if (attribute_default.ToUpper() != cboAttribute.Text.ToUpper())
                    force_prompts = true;
            if (zone_default.Length > 0)
                if (zone_default.ToUpper() != cboZone.Text.ToUpper())
                    force_prompts = true;

            return force_prompts;
        }

        /// <summary>
        /// Decides how feature defaults are applied after the feature field validates. A page with
        /// empty name and combos gets both the name prefix and attributes without asking.
        /// Otherwise, in CEFB mode, the main form shows a prompt only when RequirePrompts finds a
        /// mismatch; outside CEFB mode the values are rewritten with update type "K".
        /// </summary>
        internal void CheckFCUpdatePrompt()
        {
			// this is needed to pickup the AliasValue if one was found
			if (App.FC_AliasValue != "")
			{
				// Copies the alias that App left after validation so the default lookups below use
				// it; UpdateFeatureDefaultValues empties App.FC_AliasValue later.
				AliasFC_Temp = App.FC_AliasValue;
			}

            if (txtPointName.Text == "" && cboAttribute.Text == "" && 
                cboGeometry.Text == "" && cboZone.Text == "")
                UpdateFeatureDefaultValues("B");
            else
            {
                if (App.CEFB_Mode)
                {
                    // When the prompt is shown, AliasFC_Temp stays set for the follow-up call;
                    // when no prompt is needed it is cleared at once.
                    if (RequirePrompts())
                        App.MainForm.ShowFeatureAttribPrompt("ControlPoint");
					else
					{
						AliasFC_Temp = "";
					}
				}
                else
                {
                    // With "K" neither branch of UpdateFeatureDefaultValues replaces a value; the
                    // call still reruns GetPointAttributeValues and resets the alias state.
                    UpdateFeatureDefaultValues("K");
                }
            }
        }

        /// <summary>
        /// update_type picks what to overwrite, compared after ToUpper: "B" replaces the point name
        /// with the prefix default and also geometry, attribute and zone; "P" replaces only the
        /// name; "A" only the three combos; anything else, such as "K", writes the current values
        /// back unchanged.
        /// </summary>
        internal void UpdateFeatureDefaultValues(string update_type)
        {
            string SurveyGroup = "P"; // this could be a variable
            
            // first get the FC default values
            string FC = "";
            if (AliasFC_Temp != "")
            {
                FC = AliasFC_Temp;
            }
            else
            {
                FC = txtFeature.Text;
                int index = FC.IndexOf("-");
                if (index > 0) FC = FC.Substring(0, index);
            }

            // only set values before assigning new values
            string point_name = txtPointName.Text;
            string geometry = cboGeometry.Text;
            string attribute = cboAttribute.Text;
            string zone = cboZone.Text;
            string feature = txtFeature.Text;
            // Current values are copied first, so fields that update_type does not select are
            // written back as they were.
            string comment = ControlPointComment;
            
            string update = update_type.ToUpper(); // 'B'oth, 'K'eyboard, 'P'oint name, 'A'ttribute
            if (update == "B" || update == "P")
            {
                // The name becomes the point_prefix default for FC itself, and only then does
                // GetPointAttributeValues see it below.
                point_name = App.GetAttributeFromFeature("point_prefix", FC, SurveyGroup);
                // need to clear comments if already exists
                if (LoadedControlPointID != "" && LoadedControlPointID != "-1")
                    comment = "";   // Clear the comment only if control point is already saved
            }
            if (update == "B" || update == "A")
            {
                geometry = App.GetAttributeFromFeature("geometry", FC, SurveyGroup);
                attribute = App.GetAttributeFromFeature("dtm_attrib", FC, SurveyGroup);
                zone = App.GetAttributeFromFeature("zone", FC, SurveyGroup);
            }

            // now load the text box and combo controls
            LastPointName = txtPointName.Text;
            txtPointName.Text = point_name;
            // GetPointAttributeValues runs between setting the name and setting the combos, so
            // whatever it loads or defaults for the name is then overwritten by the geometry,
            // attribute, zone, feature and comment values chosen above.
            GetPointAttributeValues();
            cboGeometry.Text = geometry;
            cboAttribute.Text = attribute;
            cboZone.Text = zone;
            txtFeature.Text = feature;
			ControlPointComment = comment;
            // Both alias holders are emptied so a later call does not reuse this alias.
            App.FC_AliasValue = "";  // we reset it
			AliasFC_Temp = "";
        }

        /// <summary>
        /// Handles command keys from the message bar. Returning true consumes the key and false
        /// lets it pass on; "F" also returns false after recording the feature's first part.
        /// </summary>
        protected override Boolean MessageBar_KeyPress(string keychar)
        {
            String pf = "";
            String att = "";

            switch (keychar)
            {
                // Enter moves to the switchboard without calling PageSave.
                case "\r":
                    // note in this case we proceed to the next window vs. the normal procedure
                    this.App.MainForm.ShowMobileControl("Switchboard", true);
                    this.App.MainForm.LoadDesktopInterfaceItem("Switchboard");
                    return true;
                case "Q": // feature code builder
                    App.MainForm.ShowFeatureCodeBuilder("ControlPoint", "P", txtFeature);
                    return true;
                case "3":  //Delete
                    PageDelete();
                    return true;
                case "4":  //Roll Back w/o saving
                    PageRollBack();
                    return true;
                case "5":  //Roll Forward w/o saving
                    PageRollForward();
                    return true;
                // Key 0 saves and stays on this record, since SaveCurrentRecord reloads the
                // interface on it.
                case "0":  //Save & Exit
                    PageSave();
                    return true;
                case "C": // Comment screen
                    App.MainForm.ShowComment("ControlPoint", this.ControlPointComment);
                    return true;
				// Key F records the feature's first part the same way focusing txtFeature does, so
				// a later lost focus can detect a changed code.
				case "F":
					pf = "";
					att = "";

					App.FormatMethods.ParseFeatureDescription(txtFeature.Text, out pf, out att);
					CurrentFC = pf;
					break;
                // Key "-" opens the builder in its extra mode only in CEFB mode and only when
                // HHFCB reports that the current text exists for "p"; the key is consumed either
                // way.
                case "-":	// BAD code only for handheld FCB versions >= FBC-5
					if (App.CEFB_Mode)
					{
						// ugly but it needs the FCEXIST test
						if (App.MainForm.HHFCB.FeatureCodeExists(txtFeature.Text, "p")) 
						{
							InFCB = true;
							App.MainForm.ShowFeatureCodeBuilder("ControlPoint", "P", txtFeature, true);
						}
					}
					return true;
                default: // if it's any other text leave
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Filters keystrokes for the focused box: the name accepts only digits and upper-case
        /// letters, the six coordinate and error boxes only digits and ".", and the feature box its
        /// own rule. Enter returns before any filter.
        /// </summary>
        protected override void Control_KeyPress(KeyPressEventArgs e)
        {
            // This should be present in this order at the top of all "control_keypress" methods
            if (e.KeyChar == '\r')
                return;
            
            if (txtPointName.Focused)
                TextBox_KeyPress_Filtered(txtPointName, e, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            else if (txtFeature.Focused)
            {
                // After the normal feature filtering, a "-" typed in CEFB mode for an existing
                // code opens the builder and is marked handled, so it is not added to the text.
                TextBox_KeyPress_FeatureCode(txtFeature, e);
				// added 1.6.3 due to N5600 enabling "-" to bypass int, this is BAD code as now the TextBox_KeyPress_FeatureCode should be handling
				// the N5600 and PPC cases uniformly
				if (e.KeyChar == '-' && App.CEFB_Mode && App.MainForm.HHFCB.FeatureCodeExists(txtFeature.Text, "p"))
				{
					InFCB = true; // we don't want to get the IsPendingEvent prompt until they come back and tap elsewhere
					App.MainForm.ShowFeatureCodeBuilder("ControlPoint", "P", txtFeature, true);
					e.Handled = true;
				}
            }
            else if (txtNorthing.Focused)
                TextBox_KeyPress_Filtered(txtNorthing, e, "0123456789.");
            else if (txtErrX.Focused)
                TextBox_KeyPress_Filtered(txtErrX, e, "0123456789.");
            else if (txtEasting.Focused)
                TextBox_KeyPress_Filtered(txtEasting, e, "0123456789.");
            else if (txtErrY.Focused)
                TextBox_KeyPress_Filtered(txtErrY, e, "0123456789.");
            else if (txtElevation.Focused)
                TextBox_KeyPress_Filtered(txtElevation, e, "0123456789.");
            else if (txtErrZ.Focused)
                TextBox_KeyPress_Filtered(txtErrZ, e, "0123456789.");
        }

        /// <summary>
        /// Re-checks the focused box whenever its text changes, using the same character sets as
        /// the key handler; the reference box is checked here but has no key filter.
        /// </summary>
        protected  override void TextBox_TextChanged(object sender, EventArgs e)
        {
            if (txtPointName.Focused)
                TextBox_TextChanged_Filtered(txtPointName, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            else if (txtFeature.Focused)
                TextBox_TextChanged_FeatureCode(txtFeature);
            else if (txtReference.Focused)
                TextBox_TextChanged_ReferenceName(txtReference);
            else if (txtEasting.Focused)
                TextBox_TextChanged_Filtered(txtEasting, "0123456789.");
            else if (txtErrX.Focused)
                TextBox_TextChanged_Filtered(txtErrX, "0123456789.");
            else if (txtNorthing.Focused)
                TextBox_TextChanged_Filtered(txtNorthing, "0123456789.");
            else if (txtErrY.Focused)
                TextBox_TextChanged_Filtered(txtErrY, "0123456789.");
            else if (txtElevation.Focused)
                TextBox_TextChanged_Filtered(txtElevation, "0123456789.");
            else if (txtErrZ.Focused)
                TextBox_TextChanged_Filtered(txtErrZ, "0123456789.");
        }
	
        #endregion
        
        #region Page Row Methods

        /// <summary>
        /// Loads a control point only when all three rows exist: the ControlPoints row by ID, its
        /// ControlPointFiles row by CTLFile_ID and its PointList row by Point_ID. If any is missing
        /// the readers are closed, the page is cleared and LoadedControlPointFileID falls back to
        /// App.ActiveCTLFileID. Errors are shown in a message box rather than thrown.
        /// </summary>
        internal void PageLoad(string ctlpoint_id_string)
        {
            try
            {
                SqlCeDataReader DR_CTLPoint = null;
                SqlCeDataReader DR_CTLFile = null;
                SqlCeDataReader DR_Point = null;

                string file_id_string = "";
                string point_id_string = "";
                // IDs are blanked before reading, so a failed lookup ends with "-1" from
                // ClearCurrentPage, and an exception before the IDs are set leaves them "".
                LoadedControlPointFileID = "";
                LoadedControlPointID = "";
				LoadedControlPointPointID = "";

                Boolean records_found = false;
                DR_CTLPoint = App.Data.ControlPoints.CreatePrimaryDataReader(ctlpoint_id_string);
                if (DR_CTLPoint != null)
                {
                    if (DR_CTLPoint.Read())
                    {
                        file_id_string = App.Data.ControlPoints.GetString(DR_CTLPoint, "CTLFile_ID");
                        DR_CTLFile = App.Data.ControlPointFiles.CreatePrimaryDataReader(file_id_string);
                        if (DR_CTLFile != null)
                        {
                            if (DR_CTLFile.Read())
                            {
                                // Point_ID comes from the control point reader; the file row only
                                // has to exist.
                                point_id_string = App.Data.ControlPoints.GetString(DR_CTLPoint, "Point_ID");
                                DR_Point = App.Data.PointList.CreatePrimaryDataReader(point_id_string);
                                if (DR_Point != null) if (DR_Point.Read()) records_found = true;
                            }
                        }
                    }
                }

                if (records_found == false)
                {
                    App.Data.CloseAndDispose(DR_CTLPoint);
                    App.Data.CloseAndDispose(DR_CTLFile);
                    App.Data.CloseAndDispose(DR_Point);

                    LoadedControlPointFileID = App.ActiveCTLFileID;
                    ClearCurrentPage();

                    return;
                }

                // get the ID's so we know which record to update
                LoadedControlPointID = ctlpoint_id_string;
                LoadedControlPointPointID = point_id_string;
                LoadedControlPointFileID = file_id_string;
                // Loading a point also makes its file the active one, so points saved afterwards
                // go into the same file.
                App.ActiveCTLFileID = file_id_string;

                txtPointName.Text = App.Data.PointList.GetString(DR_Point, "PointName");
                LastPointName = txtPointName.Text;
                // The combos are set through SelectedItem, so the stored strings must match items
                // loaded by InitializeControl.
                cboGeometry.SelectedItem = App.Data.PointList.GetString(DR_Point, "PointGeometry");
                cboZone.SelectedItem = App.Data.PointList.GetString(DR_Point, "Zone");
                cboAttribute.SelectedItem = App.Data.PointList.GetString(DR_Point, "DTMAttribute");
                txtFeature.Text = App.Data.PointList.GetString(DR_Point, "FeatureCode");
                txtReference.Text = App.Data.PointList.GetString(DR_Point, "PointRefName");
                ControlPointComment = App.Data.PointList.GetString(DR_Point, "Comment");

                // Y goes to the Northing box and X to the Easting box, each with its matching
                // error value.
                txtNorthing.Text = App.Data.ControlPoints.GetString(DR_CTLPoint, "Y");
                txtErrY.Text = App.Data.ControlPoints.GetString(DR_CTLPoint, "ErrY");
                txtEasting.Text = App.Data.ControlPoints.GetString(DR_CTLPoint, "X");
                txtErrX.Text = App.Data.ControlPoints.GetString(DR_CTLPoint, "ErrX");
                txtElevation.Text = App.Data.ControlPoints.GetString(DR_CTLPoint, "Z");
                txtErrZ.Text = App.Data.ControlPoints.GetString(DR_CTLPoint, "ErrZ");
                App.Data.CloseAndDispose(DR_CTLPoint);
                App.Data.CloseAndDispose(DR_CTLFile);
                App.Data.CloseAndDispose(DR_Point);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Saves only when IsPageSaveAllowed finds the file's settings filled. "Saved" appears only
        /// on success, because every failure sets its own message.
        /// </summary>
        internal override void PageSave()
        {
            try
            {
				if(!IsPageSaveAllowed()) return;

                Boolean saved = SaveCurrentRecord();
                if (saved) SetMessageBarText("Saved");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes the page in two steps: the PointList attributes through App.AddPointListValue,
        /// whose returned ID goes into Point_ID, then the six coordinate values into the
        /// ControlPoints row, after which the interface is reloaded on that record. ErrorPosition
        /// names the current step so an exception logged by PollingLog_AddExceptionLog shows where
        /// it happened. Returns false on a duplicate name, a missing result set or an exception.
        /// </summary>
        internal Boolean SaveCurrentRecord()
        {
            string ErrorPosition = "Save Initialize";
            SqlCeResultSet Rs = null;
            try
            {
				// The name is checked against the other control points in the loaded record's
				// file; for an unsaved page the lookup by its ID finds no record, so no duplicate
				// is reported.
				if (DuplicatePointExists(txtPointName.Text.Trim(), LoadedControlPointID) == true)
                {
                    SetMessageBarText("ERROR Duplicate found!");
                    return false;
                }

                Boolean existing = false;
                if (LoadedControlPointID == "" || LoadedControlPointID == "-1")
                {
                    ErrorPosition = "Get New Control Point";
                    Rs = App.Data.ControlPoints.CreatePrimaryResultSet();
                    existing = false;
                }
                else
                {
                    ErrorPosition = "Retrieve Existing Control Point";
                    Rs = App.Data.ControlPoints.CreatePrimaryResultSet(LoadedControlPointID);
                    // An ID whose row cannot be read is treated as new, and a fresh row is
                    // inserted below.
                    if (Rs != null) existing = Rs.Read();
                }
                ErrorPosition = "Validate Control Point";
                if (Rs == null)
                {
                    App.Data.CloseAndDispose(Rs);
                    SetMessageBarText("ERROR Not Saved!");
                    return false;
                }

                if (existing == false)
                {
                    ErrorPosition = "Create New Control Point Record";
                    // A new row starts with only CTLFile_ID from App.ActiveCTLFileID.
                    // PositionOnInsertedRow keeps Rs on that row, so its generated ID can be read
                    // and the later SetDouble calls and Update apply to it.
                    SqlCeUpdatableRecord NewControlPointRecord = Rs.CreateRecord();
                    App.Data.ControlPoints.SetInteger(NewControlPointRecord, "CTLFile_ID", App.ActiveCTLFileID);
                    Rs.Insert(NewControlPointRecord, DbInsertOptions.PositionOnInsertedRow);
                    LoadedControlPointID = App.Data.ControlPoints.GetString(Rs, "ID");
                    App.ActiveControlPointID = LoadedControlPointID;
                }

                // PageLoading is raised for the writes and the interface reload and lowered on
                // both the success and exception paths; the early false returns above happen
                // before it is raised.
                App.MainForm.PageLoading = true;
                int z = 0;
                
                // Save PointList Data
                ErrorPosition = "Update Point Attribute Info";
                _Application.PointAttributes point_attributes = new _Application.PointAttributes();
				point_attributes.point_name = txtPointName.Text;
                point_attributes.ref_name = txtReference.Text;
				point_attributes.point_geometry = cboGeometry.Text;
				point_attributes.dtm_attrib = cboAttribute.Text;
                // A zone that does not parse as an integer leaves point_attributes.zone at its
                // default instead of failing the save.
                if (App.FormatMethods.IntTryParse(cboZone.Text, out z)) point_attributes.zone = z;
                point_attributes.feature_code = txtFeature.Text;
                point_attributes.comment = ControlPointComment;
                point_attributes.role = "control point";
                App.AddPointName(txtPointName.Text);

                // The returned int is the PointList row ID written into Point_ID below.
                int point_id_string = App.AddPointListValue(point_attributes, false, false);

                ErrorPosition = "Set Control Point Values";
                App.Data.ControlPoints.SetInteger(Rs, "Point_ID", point_id_string);
                // Coordinates are passed as text for SetDouble to convert, for example "1234.5"
                // from txtEasting into X.
                App.Data.ControlPoints.SetDouble(Rs, "X", txtEasting.Text);
                App.Data.ControlPoints.SetDouble(Rs, "Y", txtNorthing.Text);
                App.Data.ControlPoints.SetDouble(Rs, "Z", txtElevation.Text);
                App.Data.ControlPoints.SetDouble(Rs, "ErrX", txtErrX.Text);
                App.Data.ControlPoints.SetDouble(Rs, "ErrY", txtErrY.Text);
                App.Data.ControlPoints.SetDouble(Rs, "ErrZ", txtErrZ.Text);
                ErrorPosition = "Update Control Point Record";
                Rs.Update();
                ErrorPosition = "Set App Vars";
                // IDs are read back from the updated row before Rs is disposed, then become the
                // App's active control point, file and remark reference.
                LoadedControlPointID = App.Data.ControlPoints.GetString(Rs, "ID");
                LoadedControlPointFileID = App.Data.ControlPoints.GetString(Rs, "CTLFile_ID");
                App.Data.CloseAndDispose(Rs); 

                App.ActiveControlPointID = LoadedControlPointID;
                App.ActiveCTLFileID = LoadedControlPointFileID;
                App.ActiveRemarkRefTable = App.Data.ControlPoints.TableID;
                App.ActiveRemarkRefID = LoadedControlPointID;
                
                ErrorPosition = "Reload Interface";
                // The link text "ControlPoint:ControlPointID=<id>" is the same form the roll and
                // delete methods use to reopen a record.
                string LinkText = "ControlPoint:ControlPointID=" + LoadedControlPointID;
                App.MainForm.LoadDesktopInterface();
                App.MainForm.LoadDesktopInterfaceItem(LinkText);
                App.MainForm.PageLoading = false;
                return true;
            }
            catch (Exception ex)
            {
                // The result set is closed and PageLoading lowered before logging; logging and the
                // message are wrapped again so a failure there still ends in a message and a false
                // return.
                App.Data.CloseAndDispose(Rs);
                App.MainForm.PageLoading = false;
                try
                {
           	        App.PollingLog_AddExceptionLog(ex.StackTrace, ex.Message, "ControlPoint", "SaveCurrentRecord", ErrorPosition);
           	        MessageBox.Show(ex.Message);
                }
                catch (Exception iex)
                {
                    MessageBox.Show("Exception in error handling: " + iex.Message);
                }
                return false;
            }
        }

		/// <summary>
		/// Reads the record by ctlpoint_id_string to learn its Point_ID and CTLFile_ID, then scans
		/// every control point with that CTLFile_ID, skipping the record's own point, and compares
		/// each PointList name with find_point_name exactly, case included. Returns false when the
		/// record cannot be read.
		/// </summary>
		private bool DuplicatePointExists(string find_point_name, string ctlpoint_id_string)
		{
			SqlCeDataReader DR_CP = App.Data.ControlPoints.CreatePrimaryDataReader(ctlpoint_id_string);
			if (App.Data.Read(DR_CP) == false)
			{
				App.Data.CloseAndDispose(DR_CP);
				return false;
			}

			SqlCeDataReader DR_PL = null;
			int point_id = App.Data.ControlPoints.GetInt32(DR_CP, "Point_ID");
			int find_point_id = 0;
			string point_name = "";

			bool found = false;
			int find_file_id = App.Data.ControlPoints.GetInt32(DR_CP, "CTLFile_ID");
			// The reader is closed and reused for every control point in the same file. The
			// record's own point ID is skipped so it does not match itself.
			App.Data.CloseAndDispose(DR_CP);
			DR_CP = App.Data.ControlPoints.CreateDataReader("IDX_CTLFile_ID", find_file_id);
			if (DR_CP != null)
			{
				while (DR_CP.Read())
				{
					find_point_id = App.Data.ControlPoints.GetInt32(DR_CP, "Point_ID");
					// the find_point_id should never be the point_id unless a fail occured
					if (find_point_id != point_id)
					{
						// A point whose PointList row is missing is skipped; each PointList reader
						// is closed before the next one opens.
						DR_PL = App.Data.PointList.CreatePrimaryDataReader(find_point_id);
						if (App.Data.Read(DR_PL))
						{
							point_name = App.Data.PointList.GetString(DR_PL, "PointName");
							App.Data.CloseAndDispose(DR_PL);

							if (point_name == find_point_name)
							{
								found = true;
								// Stops at the first match.
								break;
							}
						}
						else App.Data.CloseAndDispose(DR_PL);
					}
				}
				App.Data.CloseAndDispose(DR_CP);
			}
			return found;
		}

		/// <summary>
		/// Deletes the loaded record's ControlPoints row after a Yes answer; the PointList row is
		/// read only to show its name and is not deleted here. It rolls forward before deleting so
		/// the page can show the next record afterwards.
		/// </summary>
		internal override void PageDelete()
        {
            if (LoadedControlPointID == "" || LoadedControlPointID == "-1")
            {
                SetMessageBarText("No Record Selected!");
                return;
            }

            string point_name = "";

            // first we need to check for dependencies before deleting
            try
            {
                SqlCeDataReader DR_CP = null;
                SqlCeDataReader DR_PL = null;
                string find_point_id = "";
                Boolean records_found = false;

                DR_CP = App.Data.ControlPoints.CreatePrimaryDataReader(LoadedControlPointID);
                if (DR_CP != null)
                {
                    if (DR_CP.Read())
                    {
                        find_point_id = App.Data.ControlPoints.GetString(DR_CP, "Point_ID");
                        DR_PL = App.Data.PointList.CreatePrimaryDataReader(find_point_id);
                        if (DR_PL != null)
                            if (DR_PL.Read()) records_found = true;
                    }
                }
                if (records_found == false)
                {
                    App.Data.CloseAndDispose(DR_CP);
                    App.Data.CloseAndDispose(DR_PL);
                    return;
                }

                point_name = App.Data.PointList.GetString(DR_PL, "PointName");
                App.Data.CloseAndDispose(DR_CP);
                App.Data.CloseAndDispose(DR_PL);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // YesNoCancel with Yes as the default button; No and Cancel both abort.
            DialogResult result2 = MessageBox.Show("Do you want to delete the Control Point: " + point_name + "?",
                "Delete?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button1);
            if (result2 != DialogResult.Yes) return;

            // Figure out what to Roll Forward too
            string id_string_current = LoadedControlPointID;
            PageRollForward();
            // this avoids calling PageLoad unnecessarily
            Boolean last_record = false;
            // PageRollForward wraps to the first record after the last, so with one record it
            // comes back to the same ID; LoadedControlPointID still equal to the old ID is taken
            // to mean no other record remains.
            if (id_string_current == LoadedControlPointID) last_record = true;
            
			// delete everything related to this Control Point
			// but just the Control Point - not the others!
			SqlCeResultSet Rs = App.Data.ControlPoints.CreatePrimaryResultSet(id_string_current);
			// If the row cannot be read the method returns after the roll forward, leaving the
			// next record shown.
			if (App.Data.Read(Rs) == false) return;

            Rs.Delete();
            App.Data.CloseAndDispose(Rs);

            App.MainForm.LoadInterface();

            // With no other record the page is cleared and the switchboard shown; otherwise the
            // record reached by the roll forward is reopened after LoadInterface.
            if (last_record)
            {
                ClearCurrentPage();
                this.App.MainForm.ShowMobileControl("Switchboard", true);
                this.App.MainForm.LoadDesktopInterfaceItem("Switchboard");
            }
            else
            {
                string LinkText = "ControlPoint:ControlPointID=" + LoadedControlPointID;
                App.MainForm.LoadInterfaceItem(LinkText);
                App.MainForm.ActivateCurrentMobileControl(true);
            }
        }

        /// <summary>
        /// Finds the ID read just before the loaded one, in the order CreatePrimaryDataReader
        /// returns rows. With rows A, B, C: from B it stops at B with new_id A; from A it never
        /// stops, since new_id is still empty at A, and ends on C, wrapping to the last; an ID not
        /// in the table, such as "-1", also ends on the last.
        /// </summary>
        internal override void PageRollBack()
        {
            string fetch_id = "";
            string new_id = "";

            if (LoadedControlPointID == "") return;

            SqlCeDataReader DR_CP = App.Data.ControlPoints.CreatePrimaryDataReader();
            if (DR_CP == null) return;

            while (DR_CP.Read())
            {
                fetch_id = App.Data.ControlPoints.GetString(DR_CP, "ID");
                if (fetch_id == LoadedControlPointID && new_id != "") break;
                new_id = fetch_id;
            }
            App.Data.CloseAndDispose(DR_CP);

            // An empty table leaves new_id empty, so nothing is loaded.
            if (new_id != "")
            {
                string LinkText = "ControlPoint:ControlPointID=" + new_id;
                App.MainForm.LoadInterfaceItem(LinkText);
                App.MainForm.ActivateCurrentMobileControl(true);
            }
        }

        /// <summary>
        /// Returns the ID read right after the loaded one, wrapping to the first row when the
        /// loaded row is last or not found: with A, B, C, B gives C and C gives A; with one row the
        /// same ID comes back.
        /// </summary>
        internal override void PageRollForward()
        {
            string fetch_id = "";
            string first_id = "";
            string new_id = "";

            if (LoadedControlPointID == "") return;

            SqlCeDataReader DR_CP = App.Data.ControlPoints.CreatePrimaryDataReader();
            if (DR_CP == null) return;

            Boolean turn_on = false;
            while (DR_CP.Read())
            {
                fetch_id = App.Data.ControlPoints.GetString(DR_CP, "ID");
                if (first_id == "") first_id = fetch_id;

                if (turn_on)
                {
                    new_id = fetch_id; // this is the next possible id
                    break;
                }
                if (fetch_id == LoadedControlPointID) turn_on = true;
            }
            App.Data.CloseAndDispose(DR_CP);

            if (new_id == "") new_id = first_id; // if the record was last in db (see the first while sract)

            if (new_id != "")
            {
                string LinkText = "ControlPoint:ControlPointID=" + new_id;
                App.MainForm.LoadInterfaceItem(LinkText);
                App.MainForm.ActivateCurrentMobileControl(true);
            }
        }
        
        /// <summary>
        /// Resets name tracking, marks the page unsaved with ID "-1" and empties every box and
        /// combo; LoadedControlPointFileID and ControlPointComment are not changed here.
        /// </summary>
        internal void ClearCurrentPage()
        {
            LastPointName = "";
            CurrentPointName = "";
            LoadedControlPointID = "-1";
			LoadedControlPointPointID = "-1";
            txtPointName.Text = "";
            txtNorthing.Text = "";
            txtErrY.Text = "";
            txtEasting.Text = "";
            txtErrX.Text = "";
            txtElevation.Text = "";
            txtErrZ.Text = "";
            txtFeature.Text = "";
            txtReference.Text = "";

            // With name and combo text empty, CheckFCUpdatePrompt treats the page as fresh and
            // applies all defaults without prompting.
            cboAttribute.Text = "";
            cboGeometry.Text = "";
            cboZone.Text = "";
        }

        #endregion

        #region Support Methods

        /// <summary>
        /// Acts only when the trimmed name differs from CurrentPointName. An existing control point
        /// with that name is loaded and shown instead. Otherwise the page is cleared, the typed
        /// name put back, and App.GetValidPointNameAndAttributes picks one of three outcomes: an
        /// empty error fills the attributes and blanks the coordinates, "Doesn't exist!" keeps the
        /// typed name as a new point, and any other error empties the name.
        /// </summary>
        private void GetPointAttributeValues()
        {
            string error_msg = "";
            string current_pointname = txtPointName.Text.Trim();

            if (current_pointname != CurrentPointName)
            {
                // If the point name exists, load it and return
                string find_ctlpoint_id = GetControlPointIdFromPointName(current_pointname);
                if (find_ctlpoint_id != "-1")
                {
                    PageLoad(find_ctlpoint_id);
                    if (find_ctlpoint_id != "")
                    {
                        string LinkText = "ControlPoint:ControlPointID=" + find_ctlpoint_id;
                        App.MainForm.LoadInterfaceItem(LinkText);
                        App.MainForm.ActivateCurrentMobileControl(false);
                    }
                    return;
                }

                // reset control values to blank
                App.ActiveControlPointID = "-1";
                ClearCurrentPage();
                txtPointName.Text = current_pointname;
                // CurrentPointName is emptied because the page was cleared; only the success path
                // sets it again.
                CurrentPointName = "";

                // update with new resulting values
                if (current_pointname != "")
                {
                    _Application.PointAttributes point_attributes = new _Application.PointAttributes();
                    string point_name = "";
                    error_msg = App.GetValidPointNameAndAttributes(current_pointname,
                        out point_attributes, out point_name);
                    if (error_msg == "")
                    {
                        txtPointName.Text = point_attributes.point_name;
						// The feature code is replaced when the box is empty or when
						// App.DoesPrefixMatch reports that the earlier name and the new name do
						// not match.
						if (txtFeature.Text == "" || App.DoesPrefixMatch(LastPointName, point_attributes.point_name) == false)
						{
							txtFeature.Text = point_attributes.feature_code;
						}
						txtReference.Text = point_attributes.ref_name;
						cboGeometry.Text = point_attributes.point_geometry;
						cboAttribute.Text = point_attributes.dtm_attrib;
						// Zone is held as a number and shown through ToString, so 3 becomes "3".
						cboZone.Text = point_attributes.zone.ToString();
						ControlPointComment = point_attributes.comment;

                        CurrentPointName = txtPointName.Text; // set this here so we don't watch Control_LostFocus
                        // The out name text is stored in MessageBarErrorMessage and shown on the
                        // message bar, even though it is not an error.
                        MessageBarErrorMessage = point_name;

                        txtNorthing.Text = "";
                        txtEasting.Text = "";
                        txtElevation.Text = "";
                        txtErrX.Text = "";
                        txtErrY.Text = "";
                        txtErrZ.Text = "";

                        LastPointName = txtPointName.Text;
                        SetMessageBarText(MessageBarErrorMessage);
                    }
                    else if (error_msg == "Doesn't exist!")
                    {
                        LastPointName = txtPointName.Text;
                        
                        point_name = "New Point name";
                        MessageBarErrorMessage = point_name;
                        SetMessageBarText(point_name);
                    }
                    else
                    {
                        // Any other error empties the name and keeps the message in
                        // MessageBarErrorMessage without calling SetMessageBarText.
                        txtPointName.Text = "";
                        MessageBarErrorMessage = error_msg;
                    }
                }
            }
        }

		/// <summary>
		/// Requires the file row for LoadedControlPointFileID and non-empty Units, StatePlaneCode,
		/// NAD and NGVD, checked in that order. Only the first empty one is reported, so with Units
		/// and NAD both empty the bar shows "Units Not Set!".
		/// </summary>
		private Boolean IsPageSaveAllowed()
		{
			SqlCeDataReader DR_CPF = App.Data.ControlPointFiles.CreatePrimaryDataReader(LoadedControlPointFileID);
			if (App.Data.Read(DR_CPF) == false)
			{
				App.Data.CloseAndDispose(DR_CPF);
				SetMessageBarText("No Control Point Settings!");
				return false;
			}
			string error_msg = "";
			if (App.Data.ControlPointFiles.GetString(DR_CPF, "Units") == "")
				error_msg = "Units Not Set!";
			else if (App.Data.ControlPointFiles.GetString(DR_CPF, "StatePlaneCode") == "")
				error_msg = "State Plane Not Set!";
			else if (App.Data.ControlPointFiles.GetString(DR_CPF, "NAD") == "")
				error_msg = "NAD Not Set!";
			else if (App.Data.ControlPointFiles.GetString(DR_CPF, "NGVD") == "")
				error_msg = "NGVD Not Set!";
			// The reader is closed before either result is returned.
			App.Data.CloseAndDispose(DR_CPF);
			if (error_msg != "")
			{
				SetMessageBarText(error_msg);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Maps a name to a control point ID in two index lookups: IDX_PointName on PointList for
		/// the point ID, then IDX_Point_ID on ControlPoints. Only the first row of each is used.
		/// Returns "-1" when the name or its control point is not found, or when any exception
		/// occurs, because the catch swallows it.
		/// </summary>
		private string GetControlPointIdFromPointName(string point_name)
        {
            // point_name should always have a value and be valid name when this is run
            SqlCeDataReader DR = null;
			int point_id = -1;
			string ctlpoint_id = "-1";

			try
			{
                point_name = point_name.Trim();

				// We need to get the point_id and then the ctlpoint_id
				DR = App.Data.PointList.CreateDataReader("IDX_PointName", new object[] { point_name });
				if (DR != null)
				{
					if (DR.Read())
						point_id = App.Data.PointList.GetInt32(DR, "ID");
					App.Data.CloseAndDispose(DR);
				}
				// Any PointList ID of zero or more counts as found; -1 stays as the not-found
				// marker.
				if (point_id > -1)
				{
					DR = App.Data.ControlPoints.CreateDataReader("IDX_Point_ID", new object[] { point_id });
					if (DR != null)
					{
						if (App.Data.Read(DR))
							ctlpoint_id = App.Data.ControlPoints.GetString(DR, "ID");
						App.Data.CloseAndDispose(DR);
					}
				}
			}
			catch
			{
			}
			return ctlpoint_id;
        }
        #endregion

        #region UI Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when it exists and only on an explicit Dispose, not from
            // a finalizer.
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
            this.txtEasting = new System.Windows.Forms.TextBox();
            this.txtNorthing = new System.Windows.Forms.TextBox();
            this.txtElevation = new System.Windows.Forms.TextBox();
            this.txtErrX = new System.Windows.Forms.TextBox();
            this.txtErrY = new System.Windows.Forms.TextBox();
            this.txtErrZ = new System.Windows.Forms.TextBox();
            this.cboZone = new System.Windows.Forms.ComboBox();
            this.cboAttribute = new System.Windows.Forms.ComboBox();
            this.cboGeometry = new System.Windows.Forms.ComboBox();
            this.txtPointName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.txtFeature = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.txtReference = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.btnFeatureCodeBuilder = new System.Windows.Forms.Button();
            this.btnComment = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // txtEasting
            //
            this.txtEasting.Location = new System.Drawing.Point(16, 96);
            this.txtEasting.Name = "txtEasting";
            this.txtEasting.Size = new System.Drawing.Size(107, 21);
            this.txtEasting.TabIndex = 7;
            this.txtEasting.Tag = "X, Easting (X) = ?";
            //
            // txtNorthing
            //
            this.txtNorthing.Location = new System.Drawing.Point(16, 119);
            this.txtNorthing.Name = "txtNorthing";
            this.txtNorthing.Size = new System.Drawing.Size(107, 21);
            this.txtNorthing.TabIndex = 9;
            this.txtNorthing.Tag = "Y, Northing (Y) = ?";
            //
            // txtElevation
            //
            this.txtElevation.Location = new System.Drawing.Point(16, 142);
            this.txtElevation.Name = "txtElevation";
            this.txtElevation.Size = new System.Drawing.Size(107, 21);
            this.txtElevation.TabIndex = 11;
            this.txtElevation.Tag = "E, Elevation (Z) = ?";
            //
            // txtErrX
            //
            this.txtErrX.Location = new System.Drawing.Point(129, 96);
            this.txtErrX.Name = "txtErrX";
            this.txtErrX.Size = new System.Drawing.Size(107, 21);
            this.txtErrX.TabIndex = 8;
            this.txtErrX.Tag = ", Err (X) = ?";
            //
            // txtErrY
            //
            this.txtErrY.Location = new System.Drawing.Point(129, 119);
            this.txtErrY.Name = "txtErrY";
            this.txtErrY.Size = new System.Drawing.Size(107, 21);
            this.txtErrY.TabIndex = 10;
            this.txtErrY.Tag = ", Err (Y) = ?";
            //
            // txtErrZ
            //
            this.txtErrZ.Location = new System.Drawing.Point(129, 142);
            this.txtErrZ.Name = "txtErrZ";
            this.txtErrZ.Size = new System.Drawing.Size(107, 21);
            this.txtErrZ.TabIndex = 12;
            this.txtErrZ.Tag = ", Err (Z) = ?";
            //
            // cboZone
            //
            this.cboZone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboZone.Location = new System.Drawing.Point(199, 26);
            this.cboZone.Name = "cboZone";
            this.cboZone.Size = new System.Drawing.Size(36, 22);
            this.cboZone.TabIndex = 3;
            this.cboZone.Tag = "Z, Zone # (1-9) = ?";
            //
            // cboAttribute
            //
            this.cboAttribute.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboAttribute.Location = new System.Drawing.Point(148, 26);
            this.cboAttribute.Name = "cboAttribute";
            this.cboAttribute.Size = new System.Drawing.Size(36, 22);
            this.cboAttribute.TabIndex = 2;
            this.cboAttribute.Tag = "A, DTM Attribute";
            //
            // cboGeometry
            //
            this.cboGeometry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboGeometry.Location = new System.Drawing.Point(96, 26);
            this.cboGeometry.Name = "cboGeometry";
            this.cboGeometry.Size = new System.Drawing.Size(36, 22);
            this.cboGeometry.TabIndex = 1;
            this.cboGeometry.Tag = "G, Point Geometry";
            //
            // txtPointName
            //
            this.txtPointName.Location = new System.Drawing.Point(16, 27);
            this.txtPointName.Name = "txtPointName";
            this.txtPointName.Size = new System.Drawing.Size(65, 21);
            this.txtPointName.TabIndex = 0;
            this.txtPointName.Tag = "N, Point Name = ?";
            //
            // label3
            //
            this.label3.Location = new System.Drawing.Point(0, 29);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(20, 16);
            this.label3.Text = "N:";
            //
            // label1
            //
            this.label1.Location = new System.Drawing.Point(81, 28);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(20, 16);
            this.label1.Text = "G:";
            //
            // label11
            //
            this.label11.Location = new System.Drawing.Point(133, 28);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(20, 16);
            this.label11.Text = "A:";
            //
            // label12
            //
            this.label12.Location = new System.Drawing.Point(184, 28);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(20, 16);
            this.label12.Text = "Z:";
            //
            // txtFeature
            //
            this.txtFeature.Location = new System.Drawing.Point(16, 50);
            this.txtFeature.Name = "txtFeature";
            this.txtFeature.Size = new System.Drawing.Size(168, 21);
            this.txtFeature.TabIndex = 4;
            this.txtFeature.Tag = "F, Feature Code = ?";
            //
            // label13
            //
            this.label13.Location = new System.Drawing.Point(2, 52);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(20, 16);
            this.label13.Text = "F:";
            //
            // txtReference
            //
            this.txtReference.Location = new System.Drawing.Point(16, 73);
            this.txtReference.Name = "txtReference";
            this.txtReference.Size = new System.Drawing.Size(220, 21);
            this.txtReference.TabIndex = 6;
            this.txtReference.Tag = "B, Reference Name?";
            //
            // label14
            //
            this.label14.Location = new System.Drawing.Point(1, 75);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(20, 16);
            this.label14.Text = "B:";
            //
            // label5
            //
            this.label5.Location = new System.Drawing.Point(1, 98);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(20, 16);
            this.label5.Text = "X:";
            //
            // label6
            //
            this.label6.Location = new System.Drawing.Point(1, 121);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(20, 16);
            this.label6.Text = "Y:";
            //
            // label7
            //
            this.label7.Location = new System.Drawing.Point(1, 144);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(20, 16);
            this.label7.Text = "E:";
            //
            // btnFeatureCodeBuilder
            //
            this.btnFeatureCodeBuilder.Location = new System.Drawing.Point(185, 50);
            this.btnFeatureCodeBuilder.Name = "btnFeatureCodeBuilder";
            this.btnFeatureCodeBuilder.Size = new System.Drawing.Size(50, 21);
            this.btnFeatureCodeBuilder.TabIndex = 5;
            this.btnFeatureCodeBuilder.Tag = "Q, Feature Code Builder";
            this.btnFeatureCodeBuilder.Text = "Q:FCB";
            //
            // btnComment
            //
            this.btnComment.Location = new System.Drawing.Point(185, 2);
            this.btnComment.Name = "btnComment";
            this.btnComment.Size = new System.Drawing.Size(50, 21);
            this.btnComment.TabIndex = 13;
            this.btnComment.Tag = "C, Enter Comment";
            this.btnComment.Text = "C:";
            //
            // ControlPoint
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.txtReference);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.txtFeature);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.cboZone);
            this.Controls.Add(this.cboAttribute);
            this.Controls.Add(this.cboGeometry);
            this.Controls.Add(this.txtPointName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.txtErrZ);
            this.Controls.Add(this.txtElevation);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtErrY);
            this.Controls.Add(this.txtNorthing);
            this.Controls.Add(this.txtErrX);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtEasting);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.btnFeatureCodeBuilder);
            this.Controls.Add(this.btnComment);
            this.Name = "ControlPoint";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Entry controls and buttons are protected so derived pages can reach them; the labels are
        /// private.
        /// </summary>
        protected TextBox txtEasting;
        protected TextBox txtNorthing;
        protected TextBox txtElevation;
        protected TextBox txtErrX;
        protected TextBox txtErrY;
        protected TextBox txtErrZ;
        protected ComboBox cboZone;
        protected ComboBox cboAttribute;
        protected ComboBox cboGeometry;
        protected TextBox txtPointName;
        private Label label3;
        private Label label1;
        private Label label11;
        private Label label12;
        protected TextBox txtFeature;
        private Label label13;
        protected TextBox txtReference;
        private Label label14;
        private Label label5;
        private Label label6;
        private Label label7;
        protected Button btnFeatureCodeBuilder;
        protected Button btnComment;
        #endregion
    }
}
