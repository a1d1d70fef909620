/*
 * Provides a handheld taping page that records one tape setup: an occupied point, a backsight
 * point, and a measured foresight point with feature code, geometry, DTM attribute, zone, a
 * direction letter and a distance. Focus-loss handlers check each field against the point list and
 * feature code library, while message-bar keys drive the page commands. PageLoad fills the page
 * from a stored setup. SaveCurrentRecord either inserts a setup with two observations and their
 * readings or updates the stored ones. LoadedSetupID and PageModifyEnabled are shared by these
 * paths and decide whether a save creates new records or rewrites existing ones.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using _Common.Survey;
using System.Data.SqlServerCe;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
	/// <summary>
	/// Summary description for Taping.
	/// </summary>
	internal class Taping : _Common.Survey.MainForm.MobileControls._MobileControl
	{
		/// <summary>
		/// Hides the base member of the same name with the derived application type. It is assigned
		/// in the constructor before InitializeComponent, so every handler below sees it set.
		/// </summary>
		new protected _Application App;
		
		/// <summary>
		/// "-1" marks a cleared page and "" marks a page not yet saved; SaveCurrentRecord treats
		/// both as "insert a new setup". Any other value is the ID of the stored setup that a save
		/// will update.
		/// </summary>
		internal string LoadedSetupID = "-1";
		/// <summary>
		/// Becomes true after a successful save or load. PageModify, PageShift and
		/// PageShiftIncrement refuse to run while it is false, and shifting, incrementing or
		/// looking up a "NEW" point clear it again.
		/// </summary>
		private bool PageModifyEnabled = false;
		/// <summary>
		/// Set when the '-' key opens the feature code builder. The next focus loss of txtFeature
		/// clears it and skips CheckFCUpdatePrompt for that pass.
		/// </summary>
		private bool InFCB = false;
		internal string TapeComment="";
		/// <summary>
		/// Name of the last point whose lookup succeeded; GetPointAttributeValues skips the lookup
		/// while the typed name still equals it.
		/// </summary>
		private string CurrentPointName="";
		/// <summary>
		/// Point name as it was before the current edit. GetPointAttributeValues compares it with
		/// the new name to decide whether to replace the feature code.
		/// </summary>
		private string LastPointName="";
		/// <summary>
		/// Alias part of the feature text, captured when txtFeature gains focus or F is pressed. On
		/// focus loss it is compared with the new alias to detect a change; "" means nothing was
		/// captured.
		/// </summary>
		private string CurrentFC="";
        /// <summary>
        /// Alias code that default lookups use in place of the text box; RequirePrompts and
        /// UpdateFeatureDefaultValues read it, and it is cleared once defaults are applied or
        /// declined.
        /// </summary>
        private string AliasFC_Temp="";

		private System.ComponentModel.IContainer components;
		protected System.Windows.Forms.Button btnComment;
		protected System.Windows.Forms.TextBox txtBacksight;
		protected System.Windows.Forms.ComboBox cboAngle;
		protected System.Windows.Forms.TextBox txtDistance;
		protected System.Windows.Forms.ComboBox cboZone;
		protected System.Windows.Forms.ComboBox cboAttribute;
		protected System.Windows.Forms.ComboBox cboGeometry;
		protected System.Windows.Forms.TextBox txtPointName;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		protected System.Windows.Forms.TextBox txtFeature;
		private System.Windows.Forms.Label label13;
		protected System.Windows.Forms.TextBox txtOccupied;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label lblUnits;
		protected System.Windows.Forms.Button btnFeatureCodeBuilder;

		/// <summary>
		/// Point name boxes and the distance box are limited to 8 characters and the feature box to
		/// 18. SetStandardControlEvents runs after InitializeComponent, so the controls exist by
		/// then.
		/// </summary>
		internal Taping(_Application app) : base(app)
        {
			App = app;
            InitializeComponent();
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            txtPointName.MaxLength = 8;
            txtBacksight.MaxLength = 8;
            txtOccupied.MaxLength = 8;
            txtDistance.MaxLength = 8;
            txtFeature.MaxLength = 18;
			SetStandardControlEvents();
		}

		#region Other Methods

		internal override void InitializeControl()
		{
			// Fills the four combo boxes from comma-separated lists in the settings XML. For
			// example, the text "A,B" adds two items. Items are appended to whatever the lists
			// already hold.
			string[] tmpList = new string[0];
			
			//Load the Angle, Geometry, Attribute and Zone lists
			tmpList = App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/Taping/Angle").InnerText.Split(new char[]{','});
			foreach(string tmpItem in tmpList){cboAngle.Items.Add(tmpItem);}

			tmpList = App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/Taping/Geometry").InnerText.Split(new char[]{','});
			foreach(string tmpItem in tmpList){cboGeometry.Items.Add(tmpItem);}
			
			tmpList = App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/Taping/Attribute").InnerText.Split(new char[]{','});
			foreach(string tmpItem in tmpList){cboAttribute.Items.Add(tmpItem);}
			
			tmpList = App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/Taping/Zone").InnerText.Split(new char[]{','});
			foreach(string tmpItem in tmpList){cboZone.Items.Add(tmpItem);}

			// Angle gets no default selection, so IsPageSaveAllowed reports "No Direction!" until
			// the user picks one. The other lists start on their first item only when they have
			// items.
			if(cboGeometry.Items.Count > 0) cboGeometry.SelectedIndex = 0;
			if(cboAttribute.Items.Count > 0) cboAttribute.SelectedIndex = 0;
			if(cboZone.Items.Count > 0) cboZone.SelectedIndex = 0;
		}
		
		internal override void Activate(bool set_focus)
		{
			// The units label is refreshed on every activation, so a change to the project units
			// shows the next time the page is shown.
			base.Activate(set_focus);
			//Indicate the Distance teriminator units
			lblUnits.Text = App.Project_Units;
		}

		#endregion
		#region Control Events
		protected override void Control_GotFocus(object sender, System.EventArgs e)
		{
			// Remembers the name before editing so GetPointAttributeValues can compare the old
			// name with the new one.
			if(txtPointName.Focused){LastPointName = txtPointName.Text;}
			// CurrentFC is captured only when empty, so a value already taken by the F key is not
			// overwritten by this focus event.
			if(txtFeature.Focused && CurrentFC == "") 
			{
				//Check to see if the FC Needs to be parsed:
				string tmpFCNameAlias="";
                string tmpFCName="";
                // ParseFeatureDescription splits the text into an alias and a name; only the alias
                // is kept for change detection.
                App.FormatMethods.ParseFeatureDescription(txtFeature.Text, out tmpFCNameAlias, out tmpFCName);
                
                CurrentFC = tmpFCNameAlias;
			}

			//Allow the base class to call any overriden event
			base.Control_GotFocus(sender, e);
		}

		/// <summary>
		/// Dispatches on the control's Name. Senders that are not controls are ignored, and
		/// controls with no matching case do nothing.
		/// </summary>
		protected override void Control_LostFocus(object sender, System.EventArgs e)
		{
			//Make sure this event applies
			Control tmpCtrl = sender as Control;
			if(tmpCtrl == null){return;}

			//Apply the Control Specific LostFocus event
			switch(tmpCtrl.Name)
			{
				case "txtPointName":
					GetPointAttributeValues();
					break;
				
				case "txtOccupied":
					//Get the Descripition from the point table.
					if(!ValidatePointExists(txtOccupied.Text)){txtOccupied.Text = "";}
					break;
				
				case "txtBacksight":
					//Get the Descripition from the point table.
					if(!ValidatePointExists(txtBacksight.Text)){txtBacksight.Text = "";}
					break;
				
				case "txtFeature":
					//Check the Feature against the Feature Code Library
					string tmpFC = txtFeature.Text;
                    string tmpFCNameAlias="";
                    string tmpFCName="";
                    App.FormatMethods.ParseFeatureDescription(tmpFC, out tmpFCNameAlias, out tmpFCName);
                    
                    bool FC_Changed = false;
                    // A change is counted only when an alias was captured on focus and differs
                    // from the new one. An empty CurrentFC never counts as a change. CurrentFC is
                    // then reset so the next focus captures afresh.
                    if(CurrentFC != tmpFCNameAlias && CurrentFC != ""){FC_Changed = true;}
                    CurrentFC = "";
                    
                    // Holds the alias as typed, before ValidateFeatureCode has a chance to rewrite
                    // the text.
                    AliasFC_Temp = tmpFCNameAlias;
                    
					// ValidateFeatureCode gets the text by ref and may return a different form of
					// it, which is written back into the box.
					if(ValidateFeatureCode("P", ref tmpFC))
					{
                        App.FormatMethods.ParseFeatureDescription(tmpFC, out tmpFCNameAlias, out tmpFCName);
                        // When the validated text parses to the same alias that was typed,
                        // AliasFC_Temp is dropped so that defaults come from the text box. A
                        // different alias is kept for RequirePrompts and
                        // UpdateFeatureDefaultValues.
                        if(AliasFC_Temp == tmpFCNameAlias){AliasFC_Temp = "";}
						txtFeature.Text = tmpFC;
						if(FC_Changed){TapeComment="";}
						// InFCB means this focus loss follows a return from the builder, so the
						// flag is consumed and the default prompt is not run again.
						if(InFCB){InFCB = false;}
						else
						{
							//Enter the FCB and see if it is a Point Calc Feature Code
							if(txtFeature.Text != "") {CheckFCUpdatePrompt();}
						}
					}
					else
					{
						//Point Calc Attributes not allowed here!
						if(InFCB){InFCB=false;}
                        // A code that fails validation clears both the box and the pending alias.
                        AliasFC_Temp = "";
                        txtFeature.Text = "";
					}
					break;
				
					
				case "txtDistance":
					//Trim the Value
					txtDistance.Text = txtDistance.Text.Trim();

					//Get the Value
					string tmpVal = txtDistance.Text;
					// An empty distance is left alone; IsPageSaveAllowed stops the save later.
					if(tmpVal != "")
					{
						//Convert it to a double!
                        double dblVal = 0;
                        if (!App.FormatMethods.DoubleTryParse(tmpVal, out dblVal))
                        {
                            MessageBarErrorMessage = "INVALID VALUE!";
                            txtDistance.Text = "";
                            // Leaves the whole handler, so a bad value is not rounded.
                            return;
                        }
						// Rounds to two decimals. For example, 12.347 becomes 1234.7, then 1235,
						// then 12.35. The 10000 limit is checked after rounding.
						dblVal *= 100; dblVal = System.Math.Round(dblVal); dblVal /= 100;
						if(dblVal > 10000)
						{
						    MessageBarErrorMessage = "ERROR Too Large!"; 
						    txtDistance.Text = "";
						}
						else{txtDistance.Text = dblVal.ToString(System.Globalization.CultureInfo.InvariantCulture);}						 
					}
					break;
			}
		}

		private void GetPointAttributeValues()
		{
			// The name is trimmed before the comparison, so trailing spaces alone do not trigger a
			// new lookup.
			string meas_point_name = txtPointName.Text.Trim();
			string NotFoundMsg = "";
			if(meas_point_name != CurrentPointName)
			{
				// Cleared before the lookup so that a failed or empty name forces a fresh lookup
				// next time, even if the same text is typed again.
				CurrentPointName = "";
				if(meas_point_name != "")
				{
                    _Common.Survey._Application.PointAttributes point_attributes;
                    point_attributes = new _Common.Survey._Application.PointAttributes();
                    string msg = "";
					
					//Lookup Point Values from the plist.
					NotFoundMsg = App.GetValidPointNameAndAttributes(meas_point_name, out point_attributes, out msg);

					if(NotFoundMsg == "")
					{			
						txtPointName.Text      = point_attributes.point_name;
                        // The stored feature code replaces the box only when the box is empty, or
                        // when DoesPrefixMatch reports no match between the previous name and the
                        // resolved one. Otherwise the code the user typed is kept.
                        if ((txtFeature.Text == "") || (!App.DoesPrefixMatch(LastPointName, point_attributes.point_name)))
                        { txtFeature.Text = point_attributes.feature_code; }

						cboGeometry.Text       = point_attributes.point_geometry;
						// The attribute goes back to the first list item and is not taken from the
						// point.
						cboAttribute.SelectedIndex = 0;                        
						cboZone.Text           = point_attributes.zone.ToString();
						TapeComment            = point_attributes.comment;
						CurrentPointName       = txtPointName.Text;
						MessageBarErrorMessage = msg;
                        LastPointName = txtPointName.Text;

                        // Clears the distance when a saved page is being edited, so the stored
                        // distance of the old point is not saved against a different point.
                        if (PageModifyEnabled) { txtDistance.Text = ""; }
                        // A message starting with "NEW" in any case marks a point not yet stored.
                        // The page then leaves modify mode and blanks LoadedSetupID, so the next
                        // save inserts a new setup.
                        if (msg.ToUpper().StartsWith("NEW")) {PageModifyEnabled = false; LoadedSetupID = "";}
					}
					else
					{
						// On a failed lookup the name is blanked and the lookup's message is
						// shown; the other fields keep their values.
						txtPointName.Text      = "";
						MessageBarErrorMessage = NotFoundMsg;
					}
				}
			}
		}

		private bool RequirePrompts()
		{
			// Every default lookup on this page uses the point size "P".
			string tmp_size       = "P";
            bool result = false;
            
            string FC="";
            // The pending alias wins. Otherwise the code is the text before the first '-', for
            // example "CURB-TOP" becomes "CURB". A '-' in first position keeps the whole text,
            // because only an index above zero cuts it.
            if (AliasFC_Temp != ""){FC = AliasFC_Temp;}
            else
            {
                FC = txtFeature.Text;
                int feature_code_sep = FC.IndexOf("-");
                if (feature_code_sep > 0) { FC = FC.Substring(0, feature_code_sep); }
            }

            // FC_AliasValue is saved before the point_prefix lookup and written back after it, so
            // the value that follows matches the one from before that call.
            string Alias = App.FC_AliasValue;
            string obsPrefix = App.GetAttributeFromFeature("point_prefix", FC, tmp_size);
            App.FC_AliasValue = Alias;
            string obsGeom = App.GetAttributeFromFeature("geometry", FC, tmp_size);
            string obsAttb = App.GetAttributeFromFeature("dtm_attrib", FC, tmp_size);
            string obsZone = App.GetAttributeFromFeature("zone", FC, tmp_size);

            string tmpPfx = "";
            // The prefix is everything before the first digit of the point name. "MH12" gives
            // "MH", while "12A" and a name with no digits both give "".
            for (int i = 0; i < txtPointName.Text.Length; i++) { if (Char.IsDigit(txtPointName.Text, i)) { tmpPfx = txtPointName.Text.Substring(0, i);break; } }
			
            // Returns true when any non-empty library default differs, ignoring case, from the
            // page's prefix, geometry, attribute or zone. Empty defaults never force a prompt.
            if(obsPrefix.Length>0 && obsPrefix.ToUpper() != tmpPfx.ToUpper()) {result=true;}
            if(obsGeom.Length>0 && obsGeom.ToUpper() != cboGeometry.Text.ToUpper()) {result=true;}
            if(obsAttb.Length>0 && obsAttb.ToUpper() != cboAttribute.Text.ToUpper()) {result=true;}
            if(obsZone.Length>0 && obsZone.ToUpper() != cboZone.Text.ToUpper()) {result=true;}
            
			return result;
		}

		internal void CheckFCUpdatePrompt()
		{
            // A pending alias from the application is taken over so the default lookups below use
            // it.
            if (App.FC_AliasValue != "")
            {
                AliasFC_Temp = App.FC_AliasValue;
            }

			// When the page has no point name and all three lists are blank, both prefix and
			// attribute defaults are applied directly without asking.
			if(txtPointName.Text == "" && cboAttribute.Text == "" && cboGeometry.Text == "" && cboZone.Text == "")
            {
				UpdateFeatureDefaultValues("B");
			}
			else 
            {
				// In CEFB mode the user is prompted only when RequirePrompts finds a difference;
				// otherwise the pending alias is dropped.
				if (App.CEFB_Mode)
                {
                    if (RequirePrompts())
                    { App.MainForm.ShowFeatureAttribPrompt("Taping"); }
                    else { AliasFC_Temp = ""; }
				}
				else
				{
					// "K" matches neither branch of UpdateFeatureDefaultValues. The fields are
					// therefore written back unchanged, but the point lookup still runs and both
					// alias values are still cleared.
					UpdateFeatureDefaultValues("K");
				}
			}
		}
		
		internal void UpdateFeatureDefaultValues(string update_type)
		{
			// update_type is compared without case. "B" applies the prefix and the attribute
			// group, "P" only the prefix, "A" only geometry, attribute and zone, and any other
			// value applies none.
			string tmp_size = "P";
            string FC="";
            if (AliasFC_Temp != "") { FC = AliasFC_Temp; }
            else
            {
                FC = txtFeature.Text;
                int feature_code_sep = FC.IndexOf("-");
                if (feature_code_sep > 0) { FC = FC.Substring(0, feature_code_sep); }
            }
			// Current values are taken before any change. After the lookup below they are written
			// back, so they win over what GetPointAttributeValues loads.
			string pt_prefix = txtPointName.Text;
			string geometry  = cboGeometry.Text;
			string attribute = cboAttribute.Text;
			string zone      = cboZone.Text;
			string fc_name   = txtFeature.Text;
			string comment   = TapeComment;
			if(update_type.ToUpper() == "B" || update_type.ToUpper() == "P")
			{
                pt_prefix = App.GetAttributeFromFeature("point_prefix", FC, tmp_size);
                // On a page that was already saved, taking a new prefix also drops the old
                // comment.
                if (PageModifyEnabled) { comment = ""; }
			}
			
			if(update_type.ToUpper() == "B" || update_type.ToUpper() == "A")
			{
                geometry  = App.GetAttributeFromFeature("geometry", FC, tmp_size);
                // The attribute default is the literal "F" and is not read from the library.
                attribute = "F";
				zone      = App.GetAttributeFromFeature("zone", FC, tmp_size);
			}
            // LastPointName is set to the old name before the prefix goes in, so the lookup's
            // prefix test compares the old name against the new one.
            LastPointName = txtPointName.Text;
			txtPointName.Text   = pt_prefix;
            GetPointAttributeValues();
            cboGeometry.Text    = geometry;
			cboAttribute.Text   = attribute;
			cboZone.Text        = zone;
			txtFeature.Text     = fc_name;
			TapeComment         = comment;
            // Both alias values are consumed here, so a later default update falls back to the
            // text box.
            App.FC_AliasValue = "";
            AliasFC_Temp = "";
		}

		private bool ValidatePointExists(string point_name)
		{
			bool point_exists = false;
			// An empty or blank name returns false without touching the message bar.
			point_name = point_name.Trim();
			if(point_name == ""){return point_exists;}
			char[] point_name_chars = point_name.ToCharArray();
			// Only names ending in a digit are looked up. For example, "MH12" is checked against
			// the point list while "MH" is rejected with "Doesn't exist!".
			if(Char.IsDigit(point_name_chars[point_name_chars.Length-1]))
			{
                _Common.Survey._Application.PointAttributes point_attributes;
                point_attributes = new _Common.Survey._Application.PointAttributes();
                string msg = "";
				string notfound = App.GetValidPointNameAndAttributes(point_name, out point_attributes, out msg);
				if(notfound == "")
				{
					// On success the lookup's informational message is still shown.
					MessageBarErrorMessage = msg;
					point_exists = true;
				}
				else
				{					
					MessageBarErrorMessage = notfound;
				}
			}
			else{MessageBarErrorMessage = "Doesn't exist!";}
			return point_exists;
		}
		#endregion
		#region Key Events
		/// <summary>
		/// Returns true when the key is handled here. Enter returns to the switchboard, and letters
		/// or digits map to the page commands below.
		/// </summary>
		protected override bool MessageBar_KeyPress(string keychar)
		{
			//Make sure this event applies
			if(keychar == '\r'.ToString()){App.MainForm.ShowMobileControl("Switchboard", true);App.MainForm.LoadDesktopInterfaceItem("Switchboard");return true;}
			
			//Apply the Control Specific KeyPress event
			switch(keychar)
			{
				
				case "Q":
					//Show the Feature Code Diolog
					App.MainForm.ShowFeatureCodeBuilder("Taping", "P", txtFeature);
					return true;

				case "J":
					//Launch the valid chain id
					App.OBSChainBounceBack = "Taping";
					App.MainForm.LoadInterfaceItem("Chain:ChainID=" + App.GetChainIdFromPrefix(txtPointName.Text).Trim());
					App.MainForm.ActivateCurrentMobileControl(true);
					return true;

				case "1":
					//Back
					PageBack();
					return true;
				
				case "2":
					//Next
					PageForward();
					return true;
					
				case "6":
					//Save
					PageModify();
					return true;

				case "7":
					//Move N: to Ha: and Ha to Hf, clear Distance and N:
					PageShift();
					return true;

				case "8":
					//Incriment N:
					PageIncrement();
					return true;

				case "9":
					//Shift Incriment
					PageShiftIncrement();
					return true;
					
				case "0":
					//Start a New Setup
					PageSave();
					return true;

				case "C":
					//Open Comment
					App.MainForm.ShowComment("Taping", TapeComment);
					return true;
				
				case "F":
					//Check the Feature against the Feature Code Library
					string tmpFCNameAlias="";
                    string tmpFCName="";
                    // Captures the current alias so that the next focus loss can tell whether the
                    // feature code changed. It returns false so the key is still processed
                    // further.
                    App.FormatMethods.ParseFeatureDescription(txtFeature.Text, out tmpFCNameAlias, out tmpFCName);
					CurrentFC = tmpFCNameAlias;
					return false;

                case "-":
                    //If it is a Alias FC, then check name and force it to be "-"!
                    if (App.CEFB_Mode && App.MainForm.HHFCB.FeatureCodeExists(txtFeature.Text, "p"))
                    {
                        InFCB = true;
                        App.MainForm.ShowFeatureCodeBuilder("Taping", "P", txtFeature, true);
                    }
                    return true;


				default:
					return false;

			}

		}

		protected override void Control_KeyPress(System.Windows.Forms.KeyPressEventArgs e)
		{
			//Make sure it is not an [Enter] Key
			if(e.KeyChar == '\r'){return;}
		
			//Apply the Control Specific KeyPress event
			if(txtPointName.Focused) {TextBox_KeyPress_Filtered(txtPointName, e, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");}
			else if(txtBacksight.Focused) {TextBox_KeyPress_Filtered(txtBacksight, e, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");}
			else if(txtOccupied.Focused) {TextBox_KeyPress_Filtered(txtOccupied, e, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");}
			else if(txtFeature.Focused)
            {
				TextBox_KeyPress_FeatureCode(txtFeature, e);
                // The '-' key is filtered first. If it then opens the builder, Handled stops it
                // from being typed into the box.
                if (e.KeyChar == '-' && App.CEFB_Mode && App.MainForm.HHFCB.FeatureCodeExists(txtFeature.Text, "p"))
                {
                    InFCB = true;
                    App.MainForm.ShowFeatureCodeBuilder("Taping", "P", txtFeature, true);
                    e.Handled = true;
                }

            }
			else if(txtDistance.Focused) {TextBox_KeyPress_Filtered(txtDistance, e, "0123456789.");}
		}
		#endregion
		#region Text Change Events
		protected override void TextBox_TextChanged(object sender, System.EventArgs e)
		{
			
			// Re-applies the same character filters when text changes in the focused box, which
			// covers text not entered key by key.
			if(txtPointName.Focused){TextBox_TextChanged_Filtered(txtPointName, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");}
			else if(txtOccupied.Focused){TextBox_TextChanged_Filtered(txtOccupied, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");}
			else if(txtBacksight.Focused){TextBox_TextChanged_Filtered(txtBacksight, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");}
			else if(txtFeature.Focused){TextBox_TextChanged_FeatureCode(txtFeature);}
			else if(txtDistance.Focused){TextBox_TextChanged_Filtered(txtDistance, "0123456789.");}
		}
		#endregion
		#region Page Controls
		internal void PageLoad(string setup_id)
		{
			// Blanked first, so the page counts as a new setup unless the whole chain of reads
			// below succeeds.
			LoadedSetupID = "";
			SqlCeDataReader SetupReader = null;
			SqlCeDataReader ObsReader = null;
			SqlCeDataReader ObsReadingReader = null;
			SqlCeDataReader PointReader = null;
			bool LoadValues = false;
			try
			{
				SetupReader = App.Data.Setups.CreatePrimaryDataReader(setup_id);
				// Reads the setup, then its occupied point, then its observations. The first
				// observation is the backsight and the second the foresight. Next comes the
				// foresight's first reading, and finally the foresight point. Any missing row ends
				// the chain.
				if(App.Data.Read(SetupReader))
				{
					int ocupied_id = App.Data.Setups.GetInt32(SetupReader, "Point_ID");
					PointReader = App.Data.PointList.CreatePrimaryDataReader(ocupied_id);
					if(App.Data.Read(PointReader))
					{
						string occ_pt = App.Data.PointList.GetString(PointReader, "PointName");
						// Each reader is closed as soon as its values are read, because
						// PointReader is reused for the next point.
						App.Data.CloseAndDispose(PointReader);
						
						ObsReader = App.Data.Observations.CreateDataReader("IDX_Setup_ID", setup_id);
						if(App.Data.Read(ObsReader))
						{
							//BackSight Data
							int backsight_id = App.Data.Observations.GetInt32(ObsReader, "Point_ID");
							PointReader = App.Data.PointList.CreatePrimaryDataReader(backsight_id);
							if(App.Data.Read(PointReader))
							{
								string bksht_pt = App.Data.PointList.GetString(PointReader, "PointName");
								App.Data.CloseAndDispose(PointReader);
								
								if(App.Data.Read(ObsReader))
								{
									//ForeSight Data
									backsight_id = App.Data.Observations.GetInt32(ObsReader, "Point_ID");
									int fs_obs_id = App.Data.Observations.GetInt32(ObsReader, "ID");
									App.Data.CloseAndDispose(ObsReader);
									ObsReadingReader = App.Data.ObservationReadings.CreateDataReader("IDX_Observation_ID", fs_obs_id);
									if(App.Data.Read(ObsReadingReader))
									{
										int orient = App.Data.ObservationReadings.GetInt32(ObsReadingReader, "HorizDeg");
										double dist = App.Data.ObservationReadings.GetDouble(ObsReadingReader, "Distance");
										App.Data.CloseAndDispose(ObsReadingReader);

										PointReader = App.Data.PointList.CreatePrimaryDataReader(backsight_id);
										if(App.Data.Read(PointReader))
										{
											// Set only after every read has succeeded, so a
											// partial load leaves the page in new-setup state.
											LoadedSetupID = setup_id;
											txtPointName.Text = App.Data.PointList.GetString(PointReader, "PointName");
											txtOccupied.Text = occ_pt;
											txtBacksight.Text = bksht_pt;
											txtFeature.Text = App.Data.PointList.GetString(PointReader, "FeatureCode");
											cboGeometry.Text = App.Data.PointList.GetString(PointReader, "PointGeometry");
											cboAttribute.Text = App.Data.PointList.GetString(PointReader, "DTMAttribute");
											cboZone.Text = App.Data.PointList.GetString(PointReader, "Zone");
											TapeComment = App.Data.PointList.GetString(PointReader, "Comment");

											string tape_angle = "";
											// Maps HorizDeg back to a direction letter: 0 is F, 90
											// is R, 180 is B and 270 is L. Any other angle leaves
											// the direction blank.
											switch(orient)
											{
												case 0:
													tape_angle = "F";
													break;
												case 90:
													tape_angle = "R";
													break;
												case 180:
													tape_angle = "B";
													break;
												case 270:
													tape_angle = "L";
													break;
											}
											cboAngle.Text = tape_angle;
											txtDistance.Text = dist.ToString(System.Globalization.CultureInfo.InvariantCulture);
											CurrentPointName = txtPointName.Text;
											LoadValues = true;
										}
									}
								}
							}
						}
					}
				}
			}
            catch (Exception ex)
            {
                // The error is shown and execution falls through to the reader cleanup and the
                // field reset below.
                MessageBox.Show(ex.Message);
            }
			App.Data.CloseAndDispose(SetupReader);
			App.Data.CloseAndDispose(ObsReader);
			App.Data.CloseAndDispose(ObsReadingReader);
			App.Data.CloseAndDispose(PointReader);

			// On failure the point, list and distance fields are cleared. cboAngle, TapeComment
			// and PageModifyEnabled keep their previous values.
			if(!LoadValues)
			{
				txtPointName.Text = "";
				txtOccupied.Text = "";
				txtBacksight.Text = "";
				cboGeometry.SelectedIndex = -1;
				cboAttribute.SelectedIndex = -1;
				cboZone.SelectedIndex = -1;
				txtFeature.Text = "";
				txtDistance.Text = "";
			}
			else
			{
				PageModifyEnabled = true;
			}
		}
		#endregion
		#region Button and Bar Events
		internal override void PageSave()
		{
			// Key 0 saves and inserts a new setup when LoadedSetupID is "" or "-1", otherwise it
			// updates the loaded one.
			if(!IsPageSaveAllowed()){return;}
			if(SaveCurrentRecord()){PageModifyEnabled = true;}
		}

		internal override void PageModify()
		{
			// Key 6 works only after a save or load has put the page in modify mode.
			if(!PageModifyEnabled)
			{
				SetMessageBarText("Can't Modify N:");
				return;
			}
			if(!IsPageSaveAllowed()){return;}
			if(SaveCurrentRecord()){PageModifyEnabled = true;}
		}
		
		internal void PageShift()
		{
			// The shift needs a saved tape, so a just-measured point becomes the next occupied
			// point only after it is recorded.
			if(!PageModifyEnabled)
			{
				SetMessageBarText("Record Last Tape");
				return;
			}
			if(txtPointName.Text == ""){SetMessageBarText("No Point Name!"); return;}
			if(txtOccupied.Text == ""){SetMessageBarText("No Occupied Pnt!"); return;}
			// For example, with O=A1, B=A0 and N=A2, this gives B=A1, O=A2 and N empty. The next
			// save then inserts a new setup.
			txtBacksight.Text = txtOccupied.Text;
			txtOccupied.Text = txtPointName.Text;
			txtPointName.Text = "";
			txtDistance.Text = "";
			PageModifyEnabled = false;
			LoadedSetupID = "";
		}

		internal override void PageIncrement()
		{
			// An empty result from IncrementPointValue means the name could not be incremented,
			// and the page stays unchanged.
			string incVal = App.IncrementPointValue(txtPointName.Text);
			if(incVal == ""){SetMessageBarText("Invalid Point!");return;}
			// The new name is applied only in modify mode. Otherwise the name stays as typed while
			// the rest of the page is still reset.
			if(PageModifyEnabled){txtPointName.Text = incVal;}
			// CurrentPointName is set to the shown name so that the next focus loss does not
			// repeat the lookup.
			CurrentPointName = txtPointName.Text;
			txtDistance.Text = "";
			// Cuts the feature text at the first '-', so "CURB-TOP" becomes "CURB". A leading '-'
			// clears it.
			int cs1 = txtFeature.Text.IndexOf("-");
			if(cs1 > -1)
			{if(cs1 > 0){txtFeature.Text = txtFeature.Text.Substring(0, cs1);}else{txtFeature.Text = "";}}
			TapeComment = "";
			PageModifyEnabled = false;
			SetMessageBarText("Next Point Name!");
			LoadedSetupID = "";
		}
		
		internal void PageShiftIncrement()
		{
			// The increment is computed before any field moves, so an invalid name leaves the page
			// as it was.
			string incVal = txtPointName.Text;
			if(!PageModifyEnabled){SetMessageBarText("Record Last Tape"); return;}
			if(txtPointName.Text == ""){SetMessageBarText("No Point Name!"); return;}
			if(txtOccupied.Text == ""){SetMessageBarText("No Occupied Pnt!"); return;}
			incVal = App.IncrementPointValue(txtPointName.Text);
			if(incVal == ""){SetMessageBarText("Invalid Point!");return;}
			// Same move as PageShift, except that N receives the incremented old name instead of
			// being cleared.
			txtBacksight.Text = txtOccupied.Text;
			txtOccupied.Text = txtPointName.Text;
			txtPointName.Text = incVal;
			CurrentPointName = txtPointName.Text;
			txtDistance.Text = "";
			PageModifyEnabled = false; 
			LoadedSetupID = "";
			SetMessageBarText("Next Point Name!");
		}

		internal override void PageBack()
		{
			// Page movement is handled by App.TapingPageMove, with -1 for back and +1 for forward.
			App.TapingPageMove(-1);
		}

		internal override void PageForward()
		{
			App.TapingPageMove(1);
		}
		
		internal void ClearCurrentPage()
		{
			LastPointName = "";
			// "-1" marks a cleared page. PageModifyEnabled and TapeComment are not reset here.
			LoadedSetupID = "-1";
			txtPointName.Text="";
			CurrentPointName="";
			cboAngle.Text="";
			txtBacksight.Text="";
			txtDistance.Text="";
			txtFeature.Text="";
			txtOccupied.Text="";
			cboAttribute.Text="";
			cboGeometry.Text="";
			cboZone.Text="";
		}

		private bool IsPageSaveAllowed()
		{
			// Checks run in this order and stop at the first missing field. Geometry, attribute,
			// zone and feature code are not required.
			if(txtPointName.Text == "")
			{
				SetMessageBarText("Can't Modify N:");
				return false;
			}
			if(txtOccupied.Text == "")
			{
				SetMessageBarText("Occupied Point?");
				return false;
			}
			if(txtBacksight.Text == "")
			{
				SetMessageBarText("Backsight Point?");
				return false;
			}
			if(cboAngle.Text == "")
			{
				SetMessageBarText("No Direction!");
				return false;
			}
			if(txtDistance.Text == "")
			{
				SetMessageBarText("No Distance!");
				return false;
			}
			return true;
		}

        internal bool SaveCurrentRecord()
        {
            // tmpLogMsg is updated before each step, so the exception log names the step that
            // failed.
            string tmpLogMsg = "Save Initialize";
            try
            {
                bool LoadedValues = false;
                #region Get Observation Point Values
                SqlCeDataReader PointReader = null;

                tmpLogMsg = "Get Occupied Point ID";
                string Occ_PointID = "";
                // Occupied and backsight IDs are looked up by point name.
                PointReader = App.Data.PointList.CreateDataReader("IDX_PointName", txtOccupied.Text);
                if (App.Data.Read(PointReader)) { Occ_PointID = App.Data.PointList.GetString(PointReader, "ID"); }
                App.Data.CloseAndDispose(PointReader);
                tmpLogMsg = "Get Backsight Point ID";
                string Bksht_PointID = "";
                PointReader = App.Data.PointList.CreateDataReader("IDX_PointName", txtBacksight.Text);
                if (App.Data.Read(PointReader))
                {
                    Bksht_PointID = App.Data.PointList.GetString(PointReader, "ID");
                }
                tmpLogMsg = "Clean up Point Reader";
                if (PointReader != null) { App.Data.CloseAndDispose(PointReader); }
                #endregion

                // If either name is not in the point list, the save fails with no message and
                // before PageLoading is set.
                if (Occ_PointID == "" || Bksht_PointID == "") { return false; }

                SqlCeResultSet SetupRS = null;
                // If LoadedSetupID names a setup that cannot be read, LoadedValues stays false and
                // the save falls into the insert branch.
                if (LoadedSetupID == "" || LoadedSetupID == "-1")
                {
                    tmpLogMsg = "Create New TapeSetup Record.";
                    SetupRS = App.Data.Setups.CreatePrimaryResultSet();
                    LoadedValues = false;
                }
                else
                {
                    tmpLogMsg = "Get Existing TapeSetup Record.";
                    SetupRS = App.Data.Setups.CreatePrimaryResultSet(LoadedSetupID);
                    LoadedValues = App.Data.Read(SetupRS);
                }
                // Only a null result set is reported here; other failures end in the catch block.
                if (SetupRS == null) { SetMessageBarText("ERROR Not Saved!"); return false; }
                #region TapeSetup Updates
                tmpLogMsg = "Get Time Stamp";
                App.MainForm.PageLoading = true;
                // One local-time string is used for the setup and for every reading in this save.
                string TimeStamp = DateTime.Now.ToString();
                if (!LoadedValues)
                {
                    tmpLogMsg = "New TapeSetup Record";
                    SqlCeUpdatableRecord NewRec = SetupRS.CreateRecord();
                    #region Create Setup
                    tmpLogMsg = "Set New TapeSetup Record Values";
                    App.Data.Setups.SetInteger(NewRec, "Calibration_ID", App.TapingCalibrationID);
                    App.Data.Setups.SetInteger(NewRec, "Point_ID", Occ_PointID);
                    App.Data.Setups.SetDateTime(NewRec, "TimeStamp", TimeStamp);
                    App.Data.Setups.SetDouble(NewRec, "InstrumentHeight", 0.0);
                    tmpLogMsg = "Commit New TapeSetup Record";
                    // PositionOnInsertedRow leaves the result set on the inserted row,
                    // so the new setup ID can be read straight after the insert and used as
                    // Setup_ID for both observations.
                    SetupRS.Insert(NewRec, DbInsertOptions.PositionOnInsertedRow);
                    tmpLogMsg = "Get New TapeSetup Record ID";
                    // The new ID is kept in LoadedSetupID, so later saves of this page update this
                    // setup instead of inserting another.
                    LoadedSetupID = App.Data.Setups.GetString(SetupRS, "ID");
                    int nSetupID = 0;
                    App.FormatMethods.IntTryParse(LoadedSetupID, out nSetupID);
                    #endregion
                    #region Create Backsight
                    tmpLogMsg = "New Backsight Record";
                    // Observations are inserted backsight first, then foresight. PageLoad and the
                    // update branch depend on that row order.
                    SqlCeResultSet ObsRS = App.Data.Observations.CreatePrimaryResultSet();
                    if (ObsRS != null)
                    {
                        tmpLogMsg = "New Backsight Observation Record";
                        SqlCeUpdatableRecord urObs = ObsRS.CreateRecord();
                        tmpLogMsg = "Set New Backsight Record Values";
                        App.Data.Observations.SetInteger(urObs, "Setup_ID", LoadedSetupID);
                        App.Data.Observations.SetInteger(urObs, "Point_ID", Bksht_PointID);
                        tmpLogMsg = "Commit New Backsight Record";
                        ObsRS.Insert(urObs, DbInsertOptions.PositionOnInsertedRow);
                        tmpLogMsg = "Get New Backsight Record ID";
                        string bksht_obs_id = App.Data.Observations.GetString(ObsRS, "ID");
                        tmpLogMsg = "New Backsight Reading Record";
                        SqlCeResultSet RS = App.Data.ObservationReadings.CreatePrimaryResultSet();
                        SqlCeUpdatableRecord NewRec2 = RS.CreateRecord();
                        tmpLogMsg = "Set New Backsight Reading Record Values";
                        App.Data.ObservationReadings.SetInteger(NewRec2, "Observation_ID", bksht_obs_id);
                        // The backsight reading has type "H" with a zero angle and no distance.
                        App.Data.ObservationReadings.SetString(NewRec2, "Type", "H");
                        App.Data.ObservationReadings.SetDateTime(NewRec2, "TimeStamp", TimeStamp);
                        App.Data.ObservationReadings.SetInteger(NewRec2, "PositionNo", 1);
                        App.Data.ObservationReadings.SetString(NewRec2, "TelescopeOrient", "D");
                        App.Data.ObservationReadings.SetDouble(NewRec2, "TargetHeight", 0.0);
                        App.Data.ObservationReadings.SetInteger(NewRec2, "HorizDeg", 0);
                        App.Data.ObservationReadings.SetInteger(NewRec2, "HorizMin", 0);
                        App.Data.ObservationReadings.SetDouble(NewRec2, "HorizSec", 0.0);
                        tmpLogMsg = "Commit New Backsight Reading Record";
                        RS.Insert(NewRec2, DbInsertOptions.PositionOnInsertedRow);
                        tmpLogMsg = "Save Foresight Point Values";
                        _Common.Survey._Application.PointAttributes point_attributes;
                        point_attributes = new _Common.Survey._Application.PointAttributes();
                        point_attributes.point_name = txtPointName.Text;
                        point_attributes.point_geometry = cboGeometry.Text;
                        point_attributes.dtm_attrib = cboAttribute.Text;
                        point_attributes.ref_name = "";
                        int tmpZone = 0;
                        if (App.FormatMethods.IntTryParse(cboZone.Text, out tmpZone)) { point_attributes.zone = tmpZone; }
                        point_attributes.feature_code = txtFeature.Text;                        
                        point_attributes.comment = TapeComment;
                        point_attributes.role = "measured";
                        tmpLogMsg = "Add New Foresight Point Name";
                        // The foresight point is registered by name and then stored with its
                        // attributes; the returned ID links the foresight observation.
                        App.AddPointName(txtPointName.Text);
                        tmpLogMsg = "Get New Foresight Point ID";
                        int fs_point_id = App.AddPointListValue(point_attributes, false, true);
                        tmpLogMsg = "Create New Foresight Observation";
                        urObs = ObsRS.CreateRecord();
                        tmpLogMsg = "Set New Foresight Observation Values";
                        App.Data.Observations.SetInteger(urObs, "Setup_ID", LoadedSetupID);
                        App.Data.Observations.SetInteger(urObs, "Point_ID", fs_point_id);
                        tmpLogMsg = "Commit New Foresight Observation Record";
                        ObsRS.Insert(urObs, DbInsertOptions.PositionOnInsertedRow);
                        tmpLogMsg = "Get New Foresight Observation ID";
                        string fs_obs_id = App.Data.Observations.GetString(ObsRS, "ID");
                        int orient_deg = 0;
                        // Inverse of the mapping in PageLoad. A direction letter outside L, B, R
                        // and F saves as 0 degrees.
                        switch (cboAngle.Text)
                        {
                            case "L":
                                orient_deg = 270;
                                break;
                            case "B":
                                orient_deg = 180;
                                break;
                            case "R":
                                orient_deg = 90;
                                break;
                            case "F":
                                orient_deg = 0;
                                break;
                        }
                        tmpLogMsg = "Create New Foresight Reading";
                        NewRec2 = RS.CreateRecord();
                        tmpLogMsg = "Set New Foresight Reading Values";
                        App.Data.ObservationReadings.SetInteger(NewRec2, "Observation_ID", fs_obs_id);
                        // The foresight reading has type "HD" and carries the direction angle and
                        // the distance text from the page.
                        App.Data.ObservationReadings.SetString(NewRec2, "Type", "HD");
                        App.Data.ObservationReadings.SetDateTime(NewRec2, "TimeStamp", TimeStamp);
                        App.Data.ObservationReadings.SetInteger(NewRec2, "PositionNo", 1);
                        App.Data.ObservationReadings.SetString(NewRec2, "TelescopeOrient", "D");
                        App.Data.ObservationReadings.SetDouble(NewRec2, "TargetHeight", 0.0);
                        App.Data.ObservationReadings.SetInteger(NewRec2, "HorizDeg", orient_deg);
                        App.Data.ObservationReadings.SetInteger(NewRec2, "HorizMin", 0);
                        App.Data.ObservationReadings.SetDouble(NewRec2, "HorizSec", 0.0);
                        App.Data.ObservationReadings.SetDouble(NewRec2, "Distance", txtDistance.Text);
                        App.Data.ObservationReadings.SetString(NewRec2, "DistanceType", "H");
                        tmpLogMsg = "Commit New Foresight Reading Record";
                        RS.Insert(NewRec2, DbInsertOptions.PositionOnInsertedRow);
                        //Release the recordsets
                        tmpLogMsg = "Cleanup New Reading";
                        App.Data.CloseAndDispose(RS);
                        tmpLogMsg = "Clenaup New Observation";
                        App.Data.CloseAndDispose(ObsRS);
                    }
                    #endregion
                }
                else
                {
                    #region Update Setup Record
                    tmpLogMsg = "Update TapeSetup Record";
                    // An update rewrites the setup's occupied point and timestamp but keeps its
                    // calibration.
                    App.Data.Setups.SetInteger(SetupRS, "Point_ID", Occ_PointID);
                    App.Data.Setups.SetDateTime(SetupRS, "TimeStamp", TimeStamp);
                    tmpLogMsg = "Commit TapeSetup Record Updates";
                    SetupRS.Update();
                    tmpLogMsg = "Get Updated TapeSetup Record ID";
                    int nSetupID = 0;
                    App.FormatMethods.IntTryParse(LoadedSetupID, out nSetupID);
                    #endregion
                    #region Update Backsight
                    tmpLogMsg = "Update Backsight Observation";
                    SqlCeResultSet ObsRS = App.Data.Observations.CreateResultSet("IDX_Setup_ID", nSetupID);
                    if (ObsRS != null)
                    {
                        // The first observation row of the setup is taken as the backsight.
                        if (ObsRS.Read())
                        {
                            tmpLogMsg = "Update Backsight Observation Values";
                            App.Data.Observations.SetInteger(ObsRS, "Point_ID", Bksht_PointID);
                            tmpLogMsg = "Commit Update Backsight Observation Record";
                            ObsRS.Update();
                        }
                        #region Update Foresight
                        // The second row is taken as the foresight. Its point is rewritten from
                        // the page before its first reading is updated.
                        if (ObsRS.Read())
                        {
                            tmpLogMsg = "Update Foresight Point Values";
                            _Common.Survey._Application.PointAttributes point_attributes;
                            point_attributes = new _Common.Survey._Application.PointAttributes();
                            point_attributes.point_name = txtPointName.Text;
                            point_attributes.point_geometry = cboGeometry.Text;
                            point_attributes.ref_name = "";
                            point_attributes.dtm_attrib = cboAttribute.Text;
                            int tmpZone = 0;
                            if (App.FormatMethods.IntTryParse(cboZone.Text, out tmpZone)) { point_attributes.zone = tmpZone; }
                            point_attributes.feature_code = txtFeature.Text;
                            point_attributes.comment = TapeComment;
                            point_attributes.role = "measured";
                            tmpLogMsg = "Update Foresight Point Name";
                            App.AddPointName(txtPointName.Text);
                            tmpLogMsg = "Get Update Foresight Point ID";
                            int fs_point_id = App.AddPointListValue(point_attributes, false, false);
                            tmpLogMsg = "Set Update Foresight Observation Values";
                            App.Data.Observations.SetInteger(ObsRS, "Point_ID", fs_point_id);
                            tmpLogMsg = "Commit Update Foresight Observation Record";
                            ObsRS.Update();
                            tmpLogMsg = "Get Update Foresight Observation ID";
                            string fs_obs_id = App.Data.Observations.GetString(ObsRS, "ID");
                            int nObsID = 0;
                            App.FormatMethods.IntTryParse(fs_obs_id, out nObsID);
                            int orient_deg = 0;
                            switch (cboAngle.Text)
                            {
                                case "L":
                                    orient_deg = 270;
                                    break;
                                case "B":
                                    orient_deg = 180;
                                    break;
                                case "R":
                                    orient_deg = 90;
                                    break;
                                case "F":
                                    orient_deg = 0;
                                    break;
                            }
                            tmpLogMsg = "Get Update Foresight Reading Record";
                            // Only the first reading of the foresight is updated, with its
                            // timestamp, angle and distance.
                            SqlCeResultSet ObsReadingRS = App.Data.ObservationReadings.CreateResultSet("IDX_Observation_ID", nObsID);
                            if (App.Data.Read(ObsReadingRS))
                            {
                                tmpLogMsg = "Update Foresight Reading Values";
                                App.Data.ObservationReadings.SetDateTime(ObsReadingRS, "TimeStamp", TimeStamp);
                                App.Data.ObservationReadings.SetInteger(ObsReadingRS, "HorizDeg", orient_deg);
                                App.Data.ObservationReadings.SetDouble(ObsReadingRS, "Distance", txtDistance.Text);
                                tmpLogMsg = "Commit Update Foresight Reading Record";
                                ObsReadingRS.Update();
                            }
                            tmpLogMsg = "Cleanup Update Foresight Reading";
                            App.Data.CloseAndDispose(ObsReadingRS);
                        }
                        #endregion
                        tmpLogMsg = "Cleanup Update Observations";
                        App.Data.CloseAndDispose(ObsRS);
                    }
                    #endregion
                }

                tmpLogMsg = "Clean up TapeSetup";
                App.Data.CloseAndDispose(SetupRS);
                tmpLogMsg = "Add Taping Pages";
                string setupTapingPage = "Taping:SetupID=" + LoadedSetupID;
                // A page entry is added only for a new setup, so updating an existing setup does
                // not add a duplicate.
                if (!LoadedValues) { App.TapingPages.Add(setupTapingPage); }
                tmpLogMsg = "Update Interface";
                // The desktop interface is rebuilt and then positioned on this setup's page.
                App.MainForm.LoadDesktopInterface();
                App.MainForm.LoadDesktopInterfaceItem(setupTapingPage);
                #endregion

                SetMessageBarText("Saved");
                // PageLoading is reset here on success and in the catch on an exception.
                App.MainForm.PageLoading = false;
                return true;
            }
            catch (Exception e)
            {
                // PageLoading is reset before logging. Logging has its own try block, so a failure
                // while reporting shows a second message instead of escaping.
                App.MainForm.PageLoading = false;
                try
                {
                    App.PollingLog_AddExceptionLog(e.StackTrace, e.Message, "Taping", "SaveCurrentRecord", tmpLogMsg);
                    MessageBox.Show(e.Message);
                }
                catch (Exception e2) { MessageBox.Show("Exception in error handling: " + e2.Message); }
                return false;
            }
        }
		#endregion


		#region Windows Form Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			// Releases designer components only during an explicit dispose, then lets the base
			// class finish.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
        }
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnComment = new System.Windows.Forms.Button();
			this.txtBacksight = new System.Windows.Forms.TextBox();
			this.cboAngle = new System.Windows.Forms.ComboBox();
			this.txtDistance = new System.Windows.Forms.TextBox();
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
			this.txtOccupied = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.lblUnits = new System.Windows.Forms.Label();
			this.btnFeatureCodeBuilder = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnComment
			// 
			this.btnComment.Location = new System.Drawing.Point(180, 4);
			this.btnComment.Name = "btnComment";
			this.btnComment.Size = new System.Drawing.Size(56, 21);
			this.btnComment.TabIndex = 10;
			this.btnComment.Tag = "C, Enter Comment";
			this.btnComment.Text = "C";
			// 
			// txtBacksight
			// 
			this.txtBacksight.Location = new System.Drawing.Point(16, 73);
			this.txtBacksight.Name = "txtBacksight";
			this.txtBacksight.Size = new System.Drawing.Size(65, 21);
			this.txtBacksight.TabIndex = 5;
			this.txtBacksight.Tag = "B, Backsight Point?";
			// 
			// cboAngle
			// 
			this.cboAngle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboAngle.Location = new System.Drawing.Point(16, 119);
			this.cboAngle.Name = "cboAngle";
			this.cboAngle.Size = new System.Drawing.Size(32, 21);
			this.cboAngle.TabIndex = 8;
			this.cboAngle.Tag = "H, Orthogonal Angle?";
			// 
			// txtDistance
			// 
			this.txtDistance.Location = new System.Drawing.Point(67, 119);
			this.txtDistance.Name = "txtDistance";
			this.txtDistance.Size = new System.Drawing.Size(65, 21);
			this.txtDistance.TabIndex = 9;
			this.txtDistance.Tag = "D, Distance = ?";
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
			this.txtFeature.Location = new System.Drawing.Point(16, 96);
			this.txtFeature.Name = "txtFeature";
			this.txtFeature.Size = new System.Drawing.Size(168, 21);
			this.txtFeature.TabIndex = 6;
			this.txtFeature.Tag = "F, Feature Code = ?";
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(2, 98);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(20, 16);
			this.label13.Text = "F:";
			// 
			// txtOccupied
			// 
			this.txtOccupied.Location = new System.Drawing.Point(16, 50);
			this.txtOccupied.Name = "txtOccupied";
			this.txtOccupied.Size = new System.Drawing.Size(65, 21);
			this.txtOccupied.TabIndex = 4;
			this.txtOccupied.Tag = "O, Occupied Point?";
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(1, 52);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(20, 16);
			this.label14.Text = "O:";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(1, 75);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(20, 16);
			this.label5.Text = "B:";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(1, 121);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(20, 16);
			this.label6.Text = "H:";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(52, 121);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(20, 16);
			this.label7.Text = "D:";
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
			this.btnFeatureCodeBuilder.Location = new System.Drawing.Point(185, 95);
			this.btnFeatureCodeBuilder.Name = "btnFeatureCodeBuilder";
			this.btnFeatureCodeBuilder.Size = new System.Drawing.Size(50, 21);
			this.btnFeatureCodeBuilder.TabIndex = 7;
			this.btnFeatureCodeBuilder.Tag = "Q, Feature Code Builder";
			this.btnFeatureCodeBuilder.Text = "Q:FCB";
			// 
			// Taping
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.lblUnits);
			this.Controls.Add(this.txtOccupied);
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
			this.Controls.Add(this.txtDistance);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.cboAngle);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.txtBacksight);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.btnComment);
			this.Controls.Add(this.btnFeatureCodeBuilder);
			this.Name = "Taping";
			this.Size = new System.Drawing.Size(238, 188);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
