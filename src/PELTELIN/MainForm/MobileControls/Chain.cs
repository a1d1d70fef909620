/*
 * Runs a handheld entry page for one row of the Chains table: a chain name, point prefix, feature
 * code, station, DTM attribute, zone, comment and a shorthand point list. The row is chosen by
 * LoadedChainID, and each field's focus loss validates that field and writes the whole page back
 * through SaveCurrentRecord. A chain name typed without a trailing number creates a new row under
 * the next free number, and a name ending in a number loads that chain. Message-bar shortcut keys
 * save, increment, delete and roll back or forward through chains whose ActiveEdit flag is set.
 * SuspendEvents is held while code fills the page, so the combo handlers don't save half-filled
 * values. App.FC_AliasValue and AliasFC_Temp carry an alias feature code between the feature code
 * builder, the prompt and UpdateFeatureDefaultValues.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Xml;
using System.Data.SqlServerCe;
using _Common.Controls;
using _Common.Survey.PELTELIN;
using _Common.Survey.MainForm.MobileControls;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
    /// <summary>
    /// The chain page on top of _MobileControl, which supplies the message bar, the key and text
    /// filters, the focus handlers overridden here and the validation helpers called below.
    /// </summary>
    class Chain : _MobileControl
    {
        /// <summary>
        /// The shared application object through which this page reaches the database tables, the
        /// settings XML, the main form and the alias value.
        /// </summary>
        protected _Application App;
        /// <summary>
        /// ID of the row the page is bound to. PageLoad empties it before reading and
        /// ClearCurrentPage sets "-1", so "" and "-1" both mean no row. The roll methods and combo
        /// handlers test only for "".
        /// </summary>
        internal string LoadedChainID = "";
        /// <summary>
        /// The chain's comment is held only in memory here, with no box on the page. It is written
        /// with every save and emptied when the feature code changes, on increment and by
        /// ClearComment.
        /// </summary>
        internal string ChainComment = "";

        /// <summary>
        /// The name that was in the name box when it took focus. The box is emptied on focus, and
        /// this value lets LostFocus put the name back if nothing new was typed.
        /// </summary>
        private string SavedChainName = "";
        /// <summary>
        /// While true, the combo box change handlers return without saving. It is set around code
        /// that fills several fields at once.
        /// </summary>
        private bool SuspendEvents = false;

        /// <summary>
        /// The point list as it stood when the list box took focus, restored by UpdatePointList if
        /// validation throws.
        /// </summary>
        private string TempList = "";
        /// <summary>
        /// The feature code captured when the feature box took focus or F was pressed. On focus
        /// loss it is compared with the new code to detect a change; "" means nothing was captured.
        /// </summary>
        private string CurrentFC = "";
        /// <summary>
        /// The feature code as typed before validation replaced it with another code. It is looked
        /// up for defaults in place of the box text, and it is emptied when validation kept the
        /// typed code.
        /// </summary>
        private string AliasFC_Temp = "";
        /// <summary>
        /// Set when the feature code builder is opened from a '-' key, so that the next feature box
        /// focus loss skips the default-value prompt.
        /// </summary>
        private bool InFCB = false;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The combo boxes are wired here but filled later by InitializeControl. The length limits
        /// cap what the filters allow each box to hold.
        /// </summary>
        internal Chain(_Application app) : base(app)
        {
            App = app;
            InitializeComponent();
            // Set after InitializeComponent so DPI scaling replaces the Inherit mode that method
            // assigns.
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            txtPoint.MaxLength = 8;
            // Eight characters matches GetNextChainName, which rejects any generated name longer
            // than eight.
            txtChainName.MaxLength = 8;
            txtFeature.MaxLength = 18;
            txtStation.MaxLength = 10;
            txtList.MaxLength = 75;

            // Both handlers save the record on a selection change unless SuspendEvents is set.
            cboAttribute.SelectedIndexChanged += new EventHandler(cboAttribute_SelectedIndexChanged);
            cboZone.SelectedIndexChanged += new EventHandler(cboZone_SelectedIndexChanged);

            SetStandardControlEvents();
        }

        /// <summary>
        /// Fills both combo boxes from comma-separated text in the settings XML, one item per
        /// piece. For example, "1,2,3" gives three zone items. Items are appended to whatever the
        /// lists already hold.
        /// </summary>
        internal override void InitializeControl()
        {
            //Initialize Attributes
            string[] att_list = { "" };
            // The Attribute and Zone elements must exist: SelectSingleNode returns null for a
            // missing path, and reading InnerText from null throws.
            att_list = App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/Chain/Attribute").InnerText.Split(',');
            foreach (string att in att_list)
            {
                this.cboAttribute.Items.Add(att);
            }

            //Initialize Zones
            att_list = App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/Chain/Zone").InnerText.Split(',');
            foreach (string zone in att_list)
            {
                this.cboZone.Items.Add(zone);
            }
        }

        /// <summary>
        /// ChainComment is emptied in addition to the base comment, because the base class has no
        /// knowledge of it.
        /// </summary>
        internal override void ClearComment()
        {
            base.ClearComment();
            ChainComment = "";
        }

        /// <summary>
        /// Adds nothing to the base activation.
        /// </summary>
        internal override void Activate(bool set_focus)
        {
            base.Activate(set_focus);
        }

        /// <summary>
        /// Until the name box has text, focus may rest only on the message bar, the name box, the
        /// feature box or the builder button. Any other control sends focus back to the message bar
        /// with an error. The three preparation steps below then run before the base handler.
        /// </summary>
        protected override void Control_GotFocus(object sender, EventArgs e)
        {
            /* Nothing can be done until there is a valid ChainName.  So, don't
             * allow shortcut keys at this time.  Throw error message, even if
             * the current control is the MessageBar, until ChainName is valid.
             */

            if (!(txtMessageBar.Focused ||
                  txtChainName.Focused  ||
                  txtFeature.Focused    ||
                  btnFeatureCodeBuilder.Focused)    &&
                  txtChainName.Text.Trim() == "")
            {
                MessageBarErrorMessage = "No Chain Name!";
                txtMessageBar.Focus();
                return;
            }

            // Emptying the box lets the user type a fresh name at once. The old name is kept in
            // SavedChainName for LostFocus to restore.
            if (txtChainName.Focused)
            {
                SavedChainName = txtChainName.Text;
                txtChainName.Text = "";
            }

            if (txtFeature.Focused)
            {
                // The code is captured only when none is held, so refocusing the box, for example
                // after the builder, keeps the code from before editing began.
                if (CurrentFC == "")
                {
                    string temp_feat_code = "";
                    string temp_feat_desc = "";
                    App.FormatMethods.ParseFeatureDescription(txtFeature.Text, out temp_feat_code, out temp_feat_desc);
                    CurrentFC = temp_feat_code;
                }
            }


            if (txtList.Focused)
            {
                // With a list present, a comma is appended and the caret placed at the end, so
                // typing continues the list. For example, "1-5" becomes "1-5,"; LostFocus strips
                // the comma if nothing follows it.
                this.TempList = txtList.Text;    //store previous value for if the list is declared invalid replace the list
                if (txtList.Text.Trim() != "")
                {
                    txtList.Text += ",";
                }
                txtList.SelectionStart = this.txtList.Text.Length;
                txtList.SelectionLength = 0;
            }

            base.Control_GotFocus(sender, e);
        }

        /// <summary>
        /// Dispatches on the control's Name. Most branches end in SaveCurrentRecord(false), so each
        /// edit is written to the database as soon as the user leaves the box.
        /// </summary>
        protected override void Control_LostFocus(object sender, EventArgs e)
        {
            Control this_control = sender as Control;
            if (this_control == null) return;

            switch (this_control.Name)
            {
                case "txtChainName":
                    // Runs with the box holding what the user typed: an existing chain is loaded,
                    // a new chain is created, or an empty box either keeps or clears the page.
                    EnteredNewChainName();

                    // EnteredNewChainName empties SavedChainName for a name entered, so the old name
                    // comes back only when the box was left empty. It is then emptied here, so a
                    // later empty name from PageIncrement or the defaults still clears the page.
                    if (this.SavedChainName != "")
                    {
                        this.txtChainName.Text = this.SavedChainName;
                        this.SavedChainName = "";
                    }
                    break;
                case "txtPoint":
                    // Saves and then reloads from the row, so the page shows what was stored. On a
                    // duplicate point prefix, SaveCurrentRecord empties the box and writes
                    // nothing, and the reload then shows the stored prefix again.
                    SaveCurrentRecord(false);
                    this.PageLoad(LoadedChainID);
                    break;

                case "txtFeature":
                    string str_CurrentFC = this.txtFeature.Text;

                    string temp_feat_code = "";
                    string temp_feat_desc = "";
                    // Only the first out value, the code part of the box text, is used in the
                    // comparison below.
                    App.FormatMethods.ParseFeatureDescription(str_CurrentFC, out temp_feat_code, out temp_feat_desc);

                    bool featureChanged = false;
                    // A change counts only when a code was captured at focus. For example,
                    // captured "CURB" and typed "DITCH" clears the comment after validation, but
                    // an empty capture never does.
                    if (CurrentFC != temp_feat_code && CurrentFC != "")
                    {
                        featureChanged = true;
                    }
                    // Reset so the next focus captures the code afresh.
                    CurrentFC = "";

                    this.AliasFC_Temp = temp_feat_code;

                    // Validation may rewrite str_CurrentFC through ref. A false result is handled
                    // as a cancel, emptying the box.
                    if (this.ValidateFeatureCode("C", ref str_CurrentFC))
                    {
                        //Reset the alias if validation kept the entered code
                        App.FormatMethods.ParseFeatureDescription(str_CurrentFC, out temp_feat_code, out temp_feat_desc);
                        // If the code after validation equals the typed code, no alias replacement
                        // happened, so the typed code is not used as an alias.
                        if (this.AliasFC_Temp == temp_feat_code)
                        {
                            this.AliasFC_Temp = "";
                        }

                        this.txtFeature.Text = str_CurrentFC;

                        if (featureChanged) { ChainComment = ""; }

                        // When the builder supplied the text, the prompt step is skipped and the
                        // flag cleared, so the next focus loss behaves normally.
                        if (InFCB)
                        {
                            InFCB = false;
                            break;
                        }

                        // An empty feature code has no defaults to look up.
                        if (this.txtFeature.Text == "")
                        {
                            break;
                        }
                        // Decides how the feature's default values reach the page. Every path that
                        // applies defaults ends in SaveCurrentRecord.
                        CheckFCUpdatePrompt();
                    }
                    else
                    {
                        // cancelled from FCB
                        if (InFCB)
                        {
                            // Whether or not the builder was open, the box is emptied and the
                            // empty feature code saved.
                            InFCB = false;
                        }
                        this.AliasFC_Temp = "";
                        this.txtFeature.Text = "";
                        SaveCurrentRecord(false);
                    }
                    break;

                case "txtStation":
                    // The station is trimmed first. An empty station skips validation and is saved
                    // empty; a value that fails validation is blanked rather than kept.
                    this.txtStation.Text = this.txtStation.Text.Trim();
                    string Temp_Station = this.txtStation.Text;
                    if (Temp_Station != "")
                    {
                        if (this.ValidateStation(ref Temp_Station))
                        {
                            this.txtStation.Text = Temp_Station;
                        }
                        else
                        {
                            this.txtStation.Text = "";
                        }
                    }
                    SaveCurrentRecord(false);
                    break;

                case "txtList":
                    // Removes the comma added on focus when nothing followed it. For example,
                    // "1-5," becomes "1-5", and a lone "," becomes "".
                    if (this.txtList.Text.EndsWith(","))
                    {
                        if (this.txtList.Text.Length > 1)
                        {
                            this.txtList.Text = this.txtList.Text.Substring(0, this.txtList.Text.Length - 1);
                        }
                        else
                        {
                            this.txtList.Text = "";
                        }
                    }

                    // The list is validated and rewritten before the save, so the stored list is
                    // the validated form.
                    UpdatePointList();
                    SaveCurrentRecord(false);
                    break;

                default:
                    break;
            }
        }


        /// <summary>
        /// Returns true when any default configured for the feature code, whether prefix, DTM
        /// attribute or zone, differs from the page, ignoring case. An empty default never forces a
        /// prompt.
        /// </summary>
        private bool RequirePrompts()
        {

            // rather than go through elaborate rules, when in doubt ask
           
            string entity = "C";
            bool prompt = false;

            // get FC
            string featurecode;
            // An alias takes precedence over the box text, so defaults come from the code the user
            // typed.
            if (this.AliasFC_Temp != "")
            {
                featurecode = this.AliasFC_Temp;
            }
            else
            {
                featurecode = this.txtFeature.Text;
                // Text from the first hyphen onward is dropped, so "CURB-NORTH" gives "CURB". A
                // hyphen in the first position leaves the text whole, because pos must be above
                // zero.
                int pos = featurecode.IndexOf("-");
                if (pos > 0)
                {
                    // strip out any description characters
                    featurecode = featurecode.Substring(0, pos);
                }
            }

            // save the AliasValue and return it back
            string SaveAlias = App.FC_AliasValue;

            // find settings for this FC
            string settings_prefix = App.GetAttributeFromFeature("point_prefix", featurecode, entity);

            // App.FC_AliasValue is put back to its value from before the prefix lookup, so the
            // later lookups and callers see the alias as it stood.
            App.FC_AliasValue = SaveAlias;

            string settings_attribute = App.GetAttributeFromFeature("dtm_attrib", featurecode, entity);
            string settings_zone = App.GetAttributeFromFeature("zone", featurecode, entity);

            // get current prefix by stripping off trailing numbers from chainname
            string prefix_entered = "";
            // The prefix is the text before the first digit, so "EP12" gives "EP". A name with no
            // digit leaves prefix_entered empty, so any non-empty default prefix then asks for a
            // prompt.
            for (int c = 0; c < this.txtChainName.Text.Length; c++)
            {
                if (Char.IsDigit(this.txtChainName.Text, c))
                {
                    // once we have a digit we have gone beyond any prefix
                    // if user entered numbers, what came before is the prefix
                    prefix_entered = this.txtChainName.Text.Substring(0, c);
                    break;
                }
            }

            // An empty setting is ignored. A setting that differs from the entered text only in
            // case does not count as a difference.
            if (settings_prefix.Length > 0 && settings_prefix.ToUpper() != prefix_entered.ToUpper())
            {
               prompt = true;
            }

            // check attribute and zone against the settings defaults
            if (settings_attribute.Length > 0 && settings_attribute.ToUpper() != this.cboAttribute.Text.ToUpper())
            {
                prompt = true;
            }
            if (settings_zone.Length > 0 && settings_zone.ToUpper() != this.cboZone.Text.ToUpper())
            {
                prompt = true;
            }
            return prompt;

        }

        /// <summary>
        /// Chooses how the feature's defaults are applied. A blank page takes all defaults ("B").
        /// Otherwise, in CEFB mode the user is prompted when RequirePrompts finds a difference, and
        /// in every other case the page's own values are kept ("K").
        /// </summary>
        internal void CheckFCUpdatePrompt()
        {
            // App.FC_AliasValue may be empty because of FCB changes
            if (App.FC_AliasValue != "")
            {
                // FC_AliasValue holds current alias if any, used for looking up
                //   the settings defaults later in UpdateFeatureDefaultValues ("B")
                // gets cleared after used in UpdateFeatureDefaultValues
                AliasFC_Temp = App.FC_AliasValue;
            }

            // The page counts as blank only when the name, attribute and zone text are all empty;
            // the point prefix and list are not checked.
            if (txtChainName.Text == "" &&
                cboAttribute.Text == "" &&
                cboZone.Text == "")
            {
                UpdateFeatureDefaultValues("B");
            }
            else   // has data
            {
                // prompting mode
                if (App.CEFB_Mode)
                {
                    // prompt them unless the settings show that all fields would be default
                   if (RequirePrompts() == true)
                    {
                        // On this path the main form shows the prompt, and this method applies no
                        // defaults itself.
                        this.App.MainForm.ShowFeatureAttribPrompt("Chain");  
                    }
                    else  // just go straight to "Keep" if the prompt was not required
                    {
                        // holds the comment
                        UpdateFeatureDefaultValues("K");
                    }
                }
                else  // normal EFB operation uses old "Keep"
                {
                    // holds the comment
                    UpdateFeatureDefaultValues("K");
                }
            }
        }

        /// <summary>
        /// Applies defaults by update_type, ignoring case. "B" applies prefix, attribute and zone,
        /// "P" only the prefix, "A" only attribute and zone, and any other value such as "K" keeps
        /// the page's values and just saves. The prefix step runs first, because it may switch the
        /// page to a new chain.
        /// </summary>
        internal void UpdateFeatureDefaultValues(string update_type)
        {
            string entity = "C";

            //*******************Feature Code Defaults***********************
            string FC_sysdef = "";
            // Same alias precedence and hyphen stripping as RequirePrompts.
            if (AliasFC_Temp != "")
            {
                FC_sysdef = AliasFC_Temp;
            }
            else
            {
                FC_sysdef = txtFeature.Text;
                int pos = FC_sysdef.IndexOf("-");
                if (pos > 0)
                {
                    FC_sysdef = FC_sysdef.Substring(0, pos);
                }
            }

            // Page values are snapshotted before EnteredNewChainName can reload or clear the page,
            // then written back afterwards. This lets the feature code and comment carry over to
            // the chain the prefix step opens.
            string sysdef_PointPrefix = this.txtChainName.Text;
            string sysdef_attribute = this.cboAttribute.Text;
            string sysdef_zone = this.cboZone.Text;
            string Samp_FeatureCode = this.txtFeature.Text;
            string Samp_Comment = this.ChainComment;


            if (update_type.ToUpper() == "B" || update_type.ToUpper() == "P")
            {
                sysdef_PointPrefix = App.GetAttributeFromFeature("point_prefix", FC_sysdef, entity);

                // A prefix needs room for at least one digit within the eight-character name
                // limit. For example, "ABCDEFG" (7) can become "ABCDEFG1" (8). Only
                // App.FC_AliasValue is cleared on this return.
                if (sysdef_PointPrefix.Length > 7)
                {
                    this.MessageBarErrorMessage = "Prefix too long!";
                    MessageBox.Show("Prefix too long!");
                    //Clear switch alias and exit function
                    this.App.FC_AliasValue = "";
                    return;
                }
                this.txtChainName.Text = sysdef_PointPrefix;

                string temp_FC = this.txtFeature.Text;
                Samp_Comment = this.ChainComment;
                // A comment belonging to an already loaded chain is not carried into the new one;
                // with nothing loaded, the existing comment is kept.
                if (this.LoadedChainID != "" && this.LoadedChainID != "-1")
                {
                    //had previously loaded a chain, blank out the comment for the new entry
                    Samp_Comment = "";
                }

                // With a prefix that ends in no digit, this creates a new chain whose feature code
                // may be filled from stored defaults. The line after it restores the code the user
                // entered.
                this.EnteredNewChainName();
                this.txtFeature.Text = temp_FC;
                this.ChainComment = Samp_Comment;


            }

            // After "B" or "P" this stops when creating the chain failed; for "A" and "K" it
            // requires a chain to be loaded already.
            if (this.LoadedChainID == "" ||
                this.LoadedChainID == "-1")
            {
                this.MessageBarErrorMessage = "No Chain Name!";
                MessageBox.Show("No Chain Name!");
                return;
            }

            if (update_type.ToUpper() == "B" || update_type.ToUpper() == "A")
            {
                sysdef_attribute = App.GetAttributeFromFeature("dtm_attrib", FC_sysdef, entity);
                sysdef_zone = App.GetAttributeFromFeature("zone", FC_sysdef, entity);
            }

            // For "K" and "P" these are the page's own values, so only the feature code, comment
            // and save have effect.
            this.cboAttribute.Text = sysdef_attribute;
            this.cboZone.Text = sysdef_zone;
            this.txtFeature.Text = Samp_FeatureCode;
            this.ChainComment = Samp_Comment;

            //Clear switch alias so "standard" prompting goes into effect
            this.App.FC_AliasValue = "";
            // Both alias holders are emptied, so the next feature entry starts with no alias.
            AliasFC_Temp = "";
            //--------------

            SaveCurrentRecord(false);
        }

        /// <summary>
        /// Handles shortcut keys entered in the message bar.
        /// </summary>
        /// <param name="keychar"></param>
        /// <returns>True if input keychar is handled by the method.</returns>
        protected override bool MessageBar_KeyPress(string keychar)
        {
            // Enter leaves for the switchboard and clears the bounce-back, so a later F1 or J does
            // not jump back to another screen.
            if (keychar == '\r'.ToString())
            {
                App.OBSChainBounceBack = "";
                this.App.MainForm.ShowMobileControl("Switchboard", true);
                this.App.MainForm.LoadDesktopInterfaceItem("Switchboard");
                return true;
            }

            string feat_code;
            string feat_desc;

            switch (keychar)
            {
                case "F1":
                case "J":
                    // F1 and J return to the screen recorded in App.OBSChainBounceBack; for
                    // example, "HVD" loads "Observation:ObservationID=HVD". Any other value
                    // consumes the key and does nothing.
                    if (App.OBSChainBounceBack == "HVD" || App.OBSChainBounceBack == "SOR")
                    {
                        // returning to observation screen for error code change
                        string savedHVD = App.OBSChainBounceBack;
                        App.OBSChainBounceBack = "";

                        // push back to observation screen
                        this.App.MainForm.LoadInterfaceItem("Observation:ObservationID=" + savedHVD);
                        this.App.MainForm.ActivateCurrentMobileControl(true);
                    }

                    // returning from setup screen
                    else if (App.OBSChainBounceBack == "Setup")
                    {
                        App.OBSChainBounceBack = "";
                        this.App.MainForm.LoadInterfaceItem("Setup:SetupID=-1");
                        this.App.MainForm.ActivateCurrentMobileControl(true);
                    }

                    else if (App.OBSChainBounceBack == "Taping")
                    {
                        App.OBSChainBounceBack = "";
                        this.App.MainForm.LoadInterfaceItem("Taping:SetupID=-1");
                        this.App.MainForm.ActivateCurrentMobileControl(true);
                    }
                    
                    return true;
                // Opens the feature code builder on the feature box.
                case "Q":
                    //Feature Code Builder
                    this.App.MainForm.ShowFeatureCodeBuilder("Chain", "C", this.txtFeature);
                    return true;
                // Digit shortcuts: 3 deletes, 4 rolls back, 5 rolls forward, 7 shows the chain
                // directory, 8 increments and 0 saves.
                case "3":
                    this.PageDelete();
                    return true;
                case "4":
                    this.PageRollBack();
                    return true;
                case "5":
                    this.PageRollForward();
                    return true;
                case "7":
                    this.App.MainForm.ShowChainDirectory();
                    return true;
                case "8":
                    this.PageIncrement();
                    return true;
                case "0":
                    PageSave();
                    return true;
                case "C":
                    this.App.MainForm.ShowComment("Chain", this.ChainComment);
                    return true;
                case "F":
                    feat_code = "";
                    feat_desc = "";
                    this.App.FormatMethods.ParseFeatureDescription
                        (this.txtFeature.Text, out feat_code, out feat_desc);
                    // Captures the code before the user edits the feature box. Returning false
                    // leaves the key to be handled further.
                    this.CurrentFC = feat_code;
                    return false;
                // From the message bar, '-' opens the builder in its description form only in CEFB
                // mode and only for a code known for type "c". The key is consumed in every case.
                case "-":
                    // if in FCB mode, open FCB for description
                    if (App.CEFB_Mode)
                    {
                        if (this.App.MainForm.HHFCB.FeatureCodeExists(this.txtFeature.Text, "c"))
                        {
                            InFCB = true;
                            this.App.MainForm.ShowFeatureCodeBuilder("Chain", "C", this.txtFeature, true);
                        }
                    }
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Applies a character filter to whichever box has focus: the chain name takes letters and
        /// digits, and the point prefix takes letters only. Enter in the name box commits the name
        /// at once.
        /// </summary>
        protected override void Control_KeyPress(KeyPressEventArgs e)
        {
            if (e.KeyChar != '\r')
            {
                if (this.txtChainName.Focused)
                {
                    this.TextBox_KeyPress_Filtered(this.txtChainName, e, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");
                }
                else if (this.txtPoint.Focused)
                {
                    this.TextBox_KeyPress_Filtered(this.txtPoint, e, "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
                }
                else if (this.txtFeature.Focused)
                {
                    TextBox_KeyPress_FeatureCode(this.txtFeature, e);
                    // In CEFB mode, a '-' typed after a known code opens the builder instead of
                    // being typed. Otherwise the hyphen goes through the feature filter like any
                    // other key.
                    if (e.KeyChar == '-' && App.CEFB_Mode)
                    {
                        // open up FCB so user can enter description
                        if (this.App.MainForm.HHFCB.FeatureCodeExists(this.txtFeature.Text, "c"))
                        {
                            InFCB = true;
                            this.App.MainForm.ShowFeatureCodeBuilder("Chain", "C", this.txtFeature, true);
                            e.Handled = true;
                        }
                    }
                }
                else if (this.txtStation.Focused)
                {
                    TextBox_KeyPress_Filtered(this.txtStation, e, FILTER_STATION);
                }
                else if (this.txtList.Focused)
                {
                    TextBox_KeyPress_Filtered(txtList, e, FILTER_CHAIN_LIST);
                }
            }
            else
            {
                if (this.txtChainName.Focused)
                {
                    // The name is processed here and again when the box later loses focus.
                    this.EnteredNewChainName();
                }
            }
        }

        /// <summary>
        /// Applies the same character sets as Control_KeyPress to any text change in the focused
        /// box, whatever its source.
        /// </summary>
        protected override void TextBox_TextChanged(object sender, EventArgs e)
        {
            if (this.txtChainName.Focused)
            {
                this.TextBox_TextChanged_Filtered(this.txtChainName, "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            }
            else if (this.txtPoint.Focused)
            {
                this.TextBox_TextChanged_Filtered(this.txtPoint, "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            }
            else if (this.txtFeature.Focused)
            {
                this.TextBox_TextChanged_FeatureCode(this.txtFeature);
            }
            else if (this.txtStation.Focused)
            {
                this.TextBox_TextChanged_Filtered(this.txtStation, FILTER_STATION);
            }
            else if (this.txtList.Focused)
            {
                TextBox_TextChanged_Filtered(txtList, FILTER_CHAIN_LIST);
            }
        }

        /// <summary>
        /// Binds the page to a row. LoadedChainID is emptied first and set only after a successful
        /// read, and fields are filled under SuspendEvents so the combo handlers don't save
        /// mid-load. The station is converted from its stored double, and the shorthand list is
        /// revalidated with its error flag ignored.
        /// </summary>
        internal void PageLoad(string chain_id)
        {
            SqlCeDataReader chainReader = null;
            try
            {
                this.LoadedChainID = "";
                chainReader = this.App.Data.Chains.CreatePrimaryDataReader(chain_id);
                if (this.App.Data.Read(chainReader) == false)
                {
                    // A missing row clears the page, leaving LoadedChainID at "-1".
                    this.App.Data.CloseAndDispose(chainReader);
                    this.ClearCurrentPage();
                    return;
                }
                this.LoadedChainID = chain_id;
                this.SuspendEvents = true;
                this.txtPoint.Text = this.App.Data.Chains.GetString(chainReader, "PointPrefix");
                this.txtChainName.Text = this.App.Data.Chains.GetString(chainReader, "Name");
                double station = this.App.Data.Chains.GetDouble(chainReader, "Station", 0);
                this.txtStation.Text = this.App.FormatMethods.ConvertStationValueToText(station);
                this.cboAttribute.Text = this.App.Data.Chains.GetString(chainReader, "Attribute");
                this.cboZone.Text = this.App.Data.Chains.GetString(chainReader, "Zone");
                this.txtFeature.Text = this.App.Data.Chains.GetString(chainReader, "FeatureCode");
                this.ChainComment = this.App.Data.Chains.GetString(chainReader, "Comment");
                bool toltest;
                string shortlist = this.App.Data.Chains.GetString(chainReader, "ShorthandList");
                this.txtList.Text = this.App.GetValidatedShorthandChainList(shortlist, out toltest);
                this.SuspendEvents = false;
                this.App.Data.CloseAndDispose(chainReader);
            }
            catch (Exception ex)
            {
                // SuspendEvents is reset so combo saving does not stay off after a failure.
                // LoadedChainID keeps whichever value it had reached.
                this.SuspendEvents = false;
                this.App.Data.CloseAndDispose(chainReader);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Checks, in order, the name, the point list, the feature code and the segment header row;
        /// the first failure shows a message and nothing is saved. It then saves with the chain
        /// marked finished and moves to the next active chain.
        /// </summary>
        internal override void PageSave()
        {
            // Names the step reached, so the log entry from the catch shows where the failure
            // happened.
            string ErrorLoc = "Save Initialize";
            try
            {
                string this_segmentID = this.App.ActiveSegmentID;
                string this_chainID = this.LoadedChainID;
                ErrorLoc = "Validation 1";

                string chainName = this.txtChainName.Text.Trim();
                if (chainName == "")
                {
                    this.SetMessageBarText("No Chain Name!");
                    return;
                }

                ErrorLoc = "Validation 2";
                string chain_list = this.txtList.Text.Trim();
                if (chain_list == "")
                {
                    this.SetMessageBarText("No Point List!");
                    return;
                }
                ErrorLoc = "Validation 3";
                string feature_code = this.txtFeature.Text.Trim();
                if (feature_code == "")
                {
                    this.SetMessageBarText("No Feature Code!");
                    return;
                }
                ErrorLoc = "Validation 4";
                // A save needs the active segment header row to exist.
                SqlCeDataReader segmentReader = this.App.Data.Segments.CreatePrimaryDataReader(this_segmentID);
                if (this.App.Data.Read(segmentReader) == false)
                {
                    this.App.Data.CloseAndDispose(segmentReader);
                    this.SetMessageBarText("ERROR No Header!");
                    return;
                }
                this.App.Data.CloseAndDispose(segmentReader);

                ErrorLoc = "Save Call";
                this.SaveCurrentRecord(true);
                this.SetMessageBarText("Saved");

                // SaveCurrentRecord(true) has just taken this chain out of the ActiveEdit set.
                // PageRollForward therefore loads another active chain if one exists; if
                // LoadedChainID is unchanged, none exists and the page is cleared.
                this_chainID = this.LoadedChainID;
                ErrorLoc = "Screen Reload";
                this.PageRollForward();
                if (this_chainID == this.LoadedChainID) this.ClearCurrentPage();

            }
            catch (Exception ex2)
            {
                try
                {
                    App.PollingLog_AddExceptionLog(ex2.StackTrace, ex2.Message,
                        "Chain", "PageSave", ErrorLoc);
                    MessageBox.Show(ex2.Message);
                }
                catch(Exception newex)
                {
                    MessageBox.Show("Exception in error handling: " + newex.Message);
                }
            }
        }

        /// <summary>
        /// Writes every page field into the row for LoadedChainID. That row must already exist, and
        /// the point prefix must not be held by another active chain. With clear_active_status, the
        /// chain is marked finished and its prefix emptied. Exceptions are logged and shown, not
        /// passed on.
        /// </summary>
        internal void SaveCurrentRecord(bool clear_active_status)
        {
            string ErrorLoc3 = "Record Save Initialize";
            try
            {
                //PointPrefix verification
                string new_chain_id = this.GetChainIdFromChainName(this.txtChainName.Text.Trim());//get new id
                ErrorLoc3 = "Duplicate Prefix Check";
                bool Verified = this.DuplicateChainPrefixes(new_chain_id);
                if (Verified == false)
                {
                    // On a duplicate prefix the box is emptied and nothing is written. The desktop
                    // reload at the end is skipped too.
                    this.txtPoint.Text = "";
                    this.MessageBarErrorMessage = "ERROR Duplicate Point Prefixes!";
                    return;
                }

                // Set during the write and reset after a successful update or a missing row.
                this.App.MainForm.PageLoading = true;
                DateTime currentdate = DateTime.Now;
                string curr_date = currentdate.ToString();
                bool foundboo;

                ErrorLoc3 = "Save Existing Chain";
                // With LoadedChainID "" or "-1" no row is found, so the page reports "ERROR Not
                // Saved!" and writes nothing.
                SqlCeResultSet chainSet = this.App.Data.Chains.CreatePrimaryResultSet(this.LoadedChainID);
                foundboo = this.App.Data.Read(chainSet);

                if (foundboo == false)
                {
                    this.App.Data.CloseAndDispose(chainSet);
                    this.App.MainForm.PageLoading = false;
                    this.SetMessageBarText("ERROR Not Saved!");
                    return;
                }

                ErrorLoc3 = "Set Values.";

                this.App.Data.Chains.SetInteger(chainSet, "Segment_ID", this.App.ActiveSegmentID);
                this.App.Data.Chains.SetString(chainSet, "PointPrefix", this.txtPoint.Text);
                this.App.Data.Chains.SetString(chainSet, "Name", this.txtChainName.Text);

                this.App.Data.Chains.SetDouble(chainSet, "Station",
                    this.App.FormatMethods.ConvertStationTextToValue(this.txtStation.Text));

                this.App.Data.Chains.SetString(chainSet, "Attribute", this.cboAttribute.Text);
                this.App.Data.Chains.SetInteger(chainSet, "Zone", this.cboZone.Text);
                this.App.Data.Chains.SetString(chainSet, "FeatureCode", this.txtFeature.Text);

                // control whether or not we've entered the point prefix explicitly
                if (this.txtPoint.Text.Trim().Length > 0)
                {
                    this.App.Data.Chains.SetBoolean(chainSet, "ActiveEdit", true);
                }
                else
                {
                    this.App.Data.Chains.SetBoolean(chainSet, "ActiveEdit", false);
                }

                ErrorLoc3 = "Save Chain Lists";
                // save the lists as entered when there is a prefix
                if (this.txtPoint.Text.Trim().Length > 0)
                {
                    // expand and save shorthand
                    this.App.Data.Chains.SetString(chainSet, "ShorthandList", this.txtList.Text);
                    this.App.Data.Chains.SetString(chainSet, "ExpandedList", 
                        this.App.GetExpandedChainList(this.txtList.Text));

                }
                else
                {
                    // trim off trailing commas or whitespace
                    char[] chars = {',',' '};
                    this.App.Data.Chains.SetString(chainSet, "ShorthandList", this.txtList.Text.Trim(chars));
                    this.App.Data.Chains.SetString(chainSet, "ExpandedList", 
                        this.App.GetExpandedChainList(this.txtList.Text.Trim(chars)));
                }

                ErrorLoc3 = "Save Comments";
                this.App.Data.Chains.SetString(chainSet, "Comment", this.ChainComment);

                // We can use this to force clear the edit status after
                // the user finishes the chain.
                if (clear_active_status)
                {
                    this.App.Data.Chains.SetBoolean(chainSet, "ActiveEdit", false);
                    // This will make sure that recalling the chain won't
                    // be labelled as the new point.
                    this.App.Data.Chains.SetString(chainSet, "PointPrefix", "");
                }


                ErrorLoc3 = "Commit Changes";
                // Update commits the edited row before the result set is closed.
                chainSet.Update();
                this.App.Data.CloseAndDispose(chainSet);

                ErrorLoc3 = "Add Chains Name";
                // PageLoading is reset here and on the not-found return above. An exception
                // leaves it set as it was.
                this.App.MainForm.PageLoading = false;
                this.App.AddChainName(this.txtChainName.Text);

                ErrorLoc3 = "Add to Feature Default List.";
                // Records this page's feature code, name, attribute and zone as default values
                // under type "C", with the fourth argument empty.
                this.App.AddFeatureDefaultValues(
                    this.txtFeature.Text,
                    "C",
                    this.txtChainName.Text,
                    "",
                    this.cboAttribute.Text,
                    this.cboZone.Text);
            }
            catch (Exception ex3)
            {
                try
                {
                    App.PollingLog_AddExceptionLog(ex3.StackTrace, ex3.Message,
                        "Chain", "SaveCurrentRecord", ErrorLoc3);
                    MessageBox.Show(ex3.Message);
                }
                catch (Exception newex)
                {
                    MessageBox.Show("Exception in error handling: " + newex.Message);
                }
            }
            // Runs after a completed save or a caught exception, but not after the
            // duplicate-prefix or missing-row returns.
            this.App.MainForm.ReloadDesktopInterfaceItem();
        }

        /// <summary>
        /// Needs a loaded row and a Yes answer. It rolls forward first, so the next chain is known
        /// before deleting. If the roll did not move, no other active chain exists: the page is
        /// cleared, the switchboard is shown and a blank chain page is loaded.
        /// </summary>
        internal override void PageDelete()
        {
            if (this.LoadedChainID == "" ||
                this.LoadedChainID == "-1")
            {
                this.SetMessageBarText("No Record Selected!");
                return;
            }

            // Only Yes proceeds; No, Cancel or closing the box leaves the record.
            if (MessageBox.Show("Do you want to delete this record?", "Delete?",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button1) != DialogResult.Yes)
            {
                return;
            }

            string chain_id = this.LoadedChainID;
            this.PageRollForward();
            bool exitflag = false;
            if (chain_id == this.LoadedChainID)
            {
                exitflag = true;
            }

            // The row is found again by the ID saved before the roll. If it is gone, nothing is
            // deleted and the page stays on the chain the roll loaded.
            SqlCeResultSet chainSet = this.App.Data.Chains.CreatePrimaryResultSet(chain_id);
            if (this.App.Data.Read(chainSet) == true)
            {
                chainSet.Delete();
                this.App.Data.CloseAndDispose(chainSet);
                this.App.MainForm.LoadInterface();

                if (exitflag == true)
                {
                    this.ClearCurrentPage();
                    this.App.MainForm.ShowMobileControl("Switchboard", true);
                    this.App.MainForm.LoadDesktopInterfaceItem("Switchboard");

                    this.App.MainForm.PreviousIdTag_Chain = "";
                    string tag_id = "Chain:ChainID=-1";
                    this.App.MainForm.LoadInterfaceItem(tag_id);
                    this.App.MainForm.ActivateCurrentMobileControl(true);
                }
                else
                {
                    string tag_id = "Chain:ChainID=" + this.LoadedChainID;
                    this.App.MainForm.LoadInterfaceItem(tag_id);
                    this.App.MainForm.ActivateCurrentMobileControl(true);
                }
            }
        }

        /// <summary>
        /// Validates like PageSave, saves the current chain as finished, then starts a new chain
        /// under the same letter prefix. The point prefix, attribute, zone and feature code (alias
        /// stripped) carry over, while the station, list and comment start empty.
        /// </summary>
        internal override void PageIncrement()
        {
            try
            {
                string chain_name_prefix = this.txtChainName.Text.Trim();

                if (chain_name_prefix == "")
                {
                    this.SetMessageBarText("No Chain Name!");
                    return;
                }

                string chain_list = this.txtList.Text.Trim();

                if (chain_list == "")
                {
                    this.SetMessageBarText("No Point List!");
                    return;
                }

                string feature_code = this.txtFeature.Text.Trim();
                if (feature_code == "")
                {
                    this.SetMessageBarText("No Feature Code!");
                    return;
                }
                SqlCeDataReader segmentReader = this.App.Data.Segments.CreatePrimaryDataReader(this.App.ActiveSegmentID);
                if (this.App.Data.Read(segmentReader) == false)
                {
                    this.App.Data.CloseAndDispose(segmentReader);
                    this.SetMessageBarText("ERROR No Header!");
                    return;
                }
                this.App.Data.CloseAndDispose(segmentReader);

                this.SaveCurrentRecord(true);
                this.SetMessageBarText("Saved");

                //Keep only the leading letters of the chain name
                string newPrefix = "";
                // Takes the letters before the first non-letter. For example, "EP12" gives "EP",
                // and if NextNumber for "EP" is 12, EnteredNewChainName then creates "EP13". A
                // name starting with a digit gives "".
                foreach (char ch in this.txtChainName.Text.ToCharArray())
                {
                    if (char.IsLetter(ch))
                    {
                        newPrefix = newPrefix + ch; //only take the letters
                    }
                    // stop if the first number comes
                    else
                    {
                        break;
                    }
                }

                // A prefix of eight letters leaves no room for a number, so the finished chain
                // stays on screen for the user.
                if (newPrefix.Length>7)
                {
                    // prefix too long, leave it to the user
                    return;
                }

                this.SuspendEvents = true;

                string point = this.txtPoint.Text;
                string attributes = this.cboAttribute.Text;
                string zone = this.cboZone.Text;
                string feature = this.txtFeature.Text;

                //Strip the alias
                int pos = feature.IndexOf("-");
                if (pos > -1)
                {
                    if (pos > 0)
                    {
                        feature = feature.Substring(0, pos);
                    }
                    else
                    {
                        feature = "";
                    }
                }
                this.ChainComment = "";

                this.txtChainName.Text = newPrefix;

                this.SuspendEvents = false;
                // Runs with events enabled; CreateNewRecord sets and clears SuspendEvents itself
                // while it builds the record.
                this.EnteredNewChainName();

                this.SuspendEvents = true;
                // The kept values overwrite the defaults CreateNewRecord filled in, and are saved
                // to the new chain.
                this.txtPoint.Text = point;
                this.cboAttribute.Text = attributes;
                this.cboZone.Text = zone;
                this.txtFeature.Text = feature;
                this.txtStation.Text = "";
                this.txtList.Text = "";
                this.SaveCurrentRecord(false);
                this.SuspendEvents = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the active chain before the loaded one, in reader order. With active chains A, B,
        /// C and B loaded, it loads A. With A loaded, nothing precedes it, so the loop runs on and
        /// lastroll ends at C, wrapping around. If the loaded chain is not active, the last active
        /// chain is loaded.
        /// </summary>
        internal override void PageRollBack()
        {
            string recordid = "";
            string lastroll = "";
            // Only "" stops here; "-1" passes, and the last active chain is loaded.
            if (this.LoadedChainID == "")
            {
                return;
            }
            SqlCeDataReader chainReader = this.App.Data.Chains.CreatePrimaryDataReader();
            if (chainReader == null)
            {
                return;
            }
            while (chainReader.Read())
            {
                if (this.App.Data.Chains.GetBoolean(chainReader, "ActiveEdit"))
                {
                    recordid = this.App.Data.Chains.GetString(chainReader, "ID");
                    if (recordid == this.LoadedChainID && lastroll != "")
                    {
                        break;
                    }
                    lastroll = recordid;
                }
            }
            this.App.Data.CloseAndDispose(chainReader);

            if (lastroll != "")
            {
                string tag_id = "Chain:ChainID=" + lastroll;
                this.App.MainForm.LoadInterfaceItem(tag_id);
                this.App.MainForm.ActivateCurrentMobileControl(true);
            }
        }

        /// <summary>
        /// Loads the active chain after the loaded one, wrapping to the first. With A, B, C active
        /// and C loaded, it loads A. If the loaded chain is not active, the first is loaded. With
        /// no active chain nothing loads, which is how PageSave and PageDelete detect that case.
        /// </summary>
        internal override void PageRollForward()
        {
            string recordid = "";
            string firstroll = "";
            string nextroll = "";
            if (this.LoadedChainID == "")
            {
                return;
            }

            SqlCeDataReader chainReader = this.App.Data.Chains.CreatePrimaryDataReader();
            if (chainReader == null)
            {
                return;
            }
            bool exitflag = false;
            while (chainReader.Read())
            {
                if (this.App.Data.Chains.GetBoolean(chainReader, "ActiveEdit"))
                {
                    recordid = this.App.Data.Chains.GetString(chainReader, "ID");
                    if (firstroll == "")
                    {
                        firstroll = recordid;
                    }
                    if (exitflag == true)
                    {
                        nextroll = recordid;
                        break;
                    }
                    if (recordid == this.LoadedChainID)
                    {
                        exitflag = true;
                    }
                }
            }
            this.App.Data.CloseAndDispose(chainReader);

            // No active chain followed the loaded one, so the first active chain is used.
            if (nextroll == "")
            {
                nextroll = firstroll;
            }
            if (nextroll != "")
            {
                string tag_id = "Chain:ChainID=" + nextroll;

                this.App.MainForm.LoadInterfaceItem(tag_id);
                this.App.MainForm.ActivateCurrentMobileControl(true);
            }
        }

        /// <summary>
        /// Empties every field and sets LoadedChainID to "-1". A SelectedIndex of -1 empties the
        /// combos, and SuspendEvents keeps their handlers from saving.
        /// </summary>
        private void ClearCurrentPage()
        {
            this.SuspendEvents = true;
            this.LoadedChainID = "-1";
            this.txtChainName.Text = "";
            this.txtPoint.Text = "";
            this.txtFeature.Text = "";
            this.txtStation.Text = "";
            this.txtList.Text = "";
            this.cboAttribute.SelectedIndex = -1;
            this.cboZone.SelectedIndex = -1;
            this.ChainComment = "";
            this.SuspendEvents = false;
        }

        /// <summary>
        /// Creates a Chains row named with the prefix plus the next number. Attribute, zone and
        /// feature code come from the first FeatureDefaultsList row for the prefix and type "C". If
        /// there is none, they come from the first matching FeatureCodes node in the settings XML.
        /// The new row is then loaded into the page.
        /// </summary>
        private void CreateNewRecord(string chain_name_prefix)
        {
            string new_chain_id = "";
            try
            {
                // The name is the prefix plus the next number. An empty result means it would be
                // longer than eight characters or the names table could not be read, so no record
                // is created.
                string chain_name = this.GetNextChainName(chain_name_prefix);
                if (chain_name == "")
                {
                    this.SetMessageBarText("Invalid Chain Name!");
                    return;
                }
                this.SuspendEvents = true;
                this.App.MainForm.PageLoading = true;

                //Set attributes basedon Feature Default List
                try
                {
                    SqlCeDataReader FDReader = this.App.Data.FeatureDefaultsList.CreateDataReader
                        ("IDX_PrefixAndType", new object[] { chain_name_prefix, "C" });
                    // Only the first matching defaults row is used.
                    if (this.App.Data.Read(FDReader))
                    {
                        this.cboAttribute.Text = this.App.Data.FeatureDefaultsList.GetString(FDReader, "DTMAttribute");
                        this.cboZone.Text = this.App.Data.FeatureDefaultsList.GetInt32(FDReader, "Zone").ToString().Trim();//specify designations
                        this.txtFeature.Text = this.App.Data.FeatureDefaultsList.GetString(FDReader, "FeatureCode");
                        this.App.Data.CloseAndDispose(FDReader);
                    }
                    else
                    {
                        this.App.Data.CloseAndDispose(FDReader);
                        //In the absence of a match, fill in the values from the XML
                        XmlNode FCNode = App.Settings_XML.SelectSingleNode("EFBMetaData/FeatureCodes");

                        // The prefix comparison is case-sensitive, while the type is compared
                        // upper-cased and trimmed. A node lacking point_prefix or fc_type throws
                        // here, and the outer empty catch ends the lookup with the values set so
                        // far.
                        foreach (XmlNode i in FCNode)
                        {
                            if (i.Attributes["point_prefix"].Value == chain_name_prefix &&
                                (i.Attributes["fc_type"].Value.ToUpper().Trim()) == "C")
                            {
                                // A matching node missing one of its attributes stops the search,
                                // keeping whatever was assigned before the failure.
                                try
                                {
                                    this.cboAttribute.Text = i.Attributes["dtm_attrib"].Value;
                                    this.cboZone.Text = i.Attributes["zone"].Value;
                                    this.txtFeature.Text = i.Attributes["feature"].Value;
                                    break;
                                }
                                catch
                                {
                                    break;
                                }
                            }
                        }
                    }

                }
                catch
                {
                    //Do nothing
                }
                SqlCeResultSet resultSet = this.App.Data.Chains.CreatePrimaryResultSet();
                SqlCeUpdatableRecord record = resultSet.CreateRecord();
                this.App.Data.Chains.SetString(record, "Name", chain_name);
                this.App.Data.Chains.SetInteger(record, "Segment_ID", this.App.ActiveSegmentID);
                // New chains start inactive, so they join the roll methods only once a save finds
                // a point prefix.
                this.App.Data.Chains.SetBoolean(record, "ActiveEdit", false);

                // When no item is selected, the first item is chosen, so the record gets a listed
                // value whenever the list has items.
                if (this.cboAttribute.SelectedIndex < 0 && this.cboAttribute.Items.Count > 0)
                {
                    this.cboAttribute.SelectedIndex = 0;
                }
                this.App.Data.Chains.SetString(record, "Attribute", this.cboAttribute.Text);

                if (this.cboZone.SelectedIndex < 0 && this.cboZone.Items.Count > 0)
                {
                    this.cboZone.SelectedIndex = 0;
                }
                this.App.Data.Chains.SetInteger(record, "Zone", this.cboZone.Text);
                this.App.Data.Chains.SetString(record, "FeatureCode", this.txtFeature.Text);
                // KeepCurrentPosition leaves the result set on the inserted row, so its generated
                // ID can be read on the next line.
                resultSet.Insert(record, DbInsertOptions.KeepCurrentPosition);
                new_chain_id = this.App.Data.Chains.GetString(resultSet, "ID");
                this.App.Data.CloseAndDispose(resultSet);
                this.App.AddChainName(chain_name);
            }
            catch (Exception ex)
            {
                // A failed create clears the page and is reported, not announced as a new chain.
                MessageBox.Show(ex.Message);
                this.ClearCurrentPage();
                this.App.MainForm.PageLoading = false;
                return;
            }

            // Reached only after a successful insert. The page is refilled from the stored row and
            // focus moves to the message bar.
            this.PageLoad(new_chain_id);

            this.App.MainForm.LoadDesktopInterface();
            this.App.MainForm.LoadDesktopInterfaceItem("Chain:ChainID=" + new_chain_id);
            this.MessageBarErrorMessage = "New Chain Name";
            this.txtMessageBar.Focus();

            this.App.MainForm.PageLoading = false;
            this.SuspendEvents = false;
        }

        /// <summary>
        /// Returns the prefix plus one more than the stored NextNumber, with 0 used when no row
        /// exists. For example, "EP" with NextNumber 12 gives "EP13". A result over eight
        /// characters gives "": "ABCDEFG" with NextNumber 99 gives "ABCDEFG100", which is ten
        /// characters and so rejected.
        /// </summary>
        private string GetNextChainName(string chain_prefix)
        {
            int last_number = 0;
            try
            {
                SqlCeResultSet chainSet = this.App.Data.ChainNames.CreateResultSet("IDX_Prefix", new object[] { chain_prefix });
                if (chainSet != null)
                {
                    // Only the first row for the prefix is read.
                    if (chainSet.Read())
                    {
                        last_number = this.App.Data.ChainNames.GetInt32(chainSet, "NextNumber");
                    }
                }
                this.App.Data.CloseAndDispose(chainSet);
            }
            catch (Exception ex)
            {
                // Without the last number no free name is known, so none is offered.
                MessageBox.Show(ex.Message);
                return "";
            }


            int this_number = last_number + 1;
            string temp_str = chain_prefix + this_number.ToString();

            if (temp_str.Length > 8)
            {
                temp_str = "";
            }

            return temp_str;
        }

        /// <summary>
        /// Upper-cases the name. A name ending in a number loads that chain, restoring it to
        /// active; any other non-empty name creates a new chain under it. For example, "ep12" looks
        /// up "EP12", and "ep" creates the next "EP" chain.
        /// </summary>
        private void EnteredNewChainName()
        {
            string chain_name = this.txtChainName.Text.Trim().ToUpper();
            // A name box left empty keeps SavedChainName, so LostFocus puts the loaded chain's
            // name back. Only an empty name with nothing saved clears the page.
            if (chain_name == "")
            {
                if (this.SavedChainName == "") this.ClearCurrentPage();
                return;
            }
            // The name is being processed, so LostFocus must not restore the old one.
            this.SavedChainName = "";
            bool is_number = this.TextEndsInNumber(chain_name);
            if (is_number == true)
            {
                string chain_id = this.GetChainIdFromChainName(chain_name);
                // An unknown name reloads the previous chain. When LoadedChainID was "" or "-1",
                // PageLoad finds no row and clears the page.
                if (chain_id == "-1")
                {
                    this.PageLoad(this.LoadedChainID);//reload previous loaded Chain
                    this.MessageBarErrorMessage = "Does not exist!";
                    return;
                }
                // This also puts a finished chain back into the roll methods and into duplicate
                // prefix checks.
                this.SetChainToActiveEdit(chain_id); // restores deleted chains
                this.PageLoad(chain_id);
            }
            else
            {
                // The message is set, but creation is still attempted. An eight-letter prefix
                // makes GetNextChainName return "", and CreateNewRecord then shows "Invalid Chain
                // Name!".
                if (chain_name.Length > 7)
                {
                    this.MessageBarErrorMessage = "Prefix too long!";
                }
                this.CreateNewRecord(chain_name);
            }
        }

        /// <summary>
        /// Sets ActiveEdit on the row; a missing row is left alone without error.
        /// </summary>
        private void SetChainToActiveEdit(string chain_id)
        {
            // this restores a chain that had been deleted.
            SqlCeResultSet chainSet = this.App.Data.Chains.CreatePrimaryResultSet(chain_id);
            if (this.App.Data.Read(chainSet) == false) return;
            this.App.Data.Chains.SetBoolean(chainSet, "ActiveEdit", true);
            chainSet.Update();
            this.App.Data.CloseAndDispose(chainSet);
        }

        /// <summary>
        /// Returns the ID of the first row the IDX_Name index finds for the trimmed name, or "-1"
        /// when there is none.
        /// </summary>
        private string GetChainIdFromChainName(string chain_name)
        {
            string chain_id = "-1";
            chain_name = chain_name.Trim();
            SqlCeDataReader chainReader = this.App.Data.Chains.CreateDataReader("IDX_Name", new object[] { chain_name });
            if (this.App.Data.Read(chainReader))
            {
                chain_id = this.App.Data.Chains.GetString(chainReader, "ID");
            }
            this.App.Data.CloseAndDispose(chainReader);
            return chain_id;
        }

        /// <summary>
        /// Returns false when another active row already uses the parsed point prefix. For example,
        /// with chains 5 and 9 both active under prefix "A", saving chain 5 fails. An empty ID or
        /// prefix, inactive rows and this chain's own row never count. Lookup failures are rethrown
        /// after the reader is closed.
        /// </summary>
        private bool DuplicateChainPrefixes(string chain_id)
        {
            SqlCeDataReader chainReader = null;
            try
            {
                string point_prefix;
                string attribute;
                // Only the prefix part parsed from the box is checked; the second out value is not
                // used.
                App.ParseShorthand(this.txtPoint.Text.Trim(), out point_prefix, out attribute);
                if (chain_id.Trim() == "") return true;
                if (point_prefix.Trim() == "") return true;

                chainReader = this.App.Data.Chains.CreateDataReader("IDX_PointPrefix", new object[] { point_prefix });
                if (chainReader != null)
                {
                    while (chainReader.Read())
                    {
                        if (this.App.Data.Chains.GetBoolean(chainReader, "ActiveEdit"))
                        {
                            if (this.App.Data.Chains.GetString(chainReader, "ID") != chain_id)
                            {
                                this.App.Data.CloseAndDispose(chainReader);
                                return false;
                            }
                        }
                    }
                    this.App.Data.CloseAndDispose(chainReader);
                }
            }
            catch
            {
                // A failed lookup proves nothing, so SaveCurrentRecord reports it and saves nothing.
                this.App.Data.CloseAndDispose(chainReader);
                throw;
            }

            return true;
        }
        /// <summary>
        /// Replaces the list box text with App.GetValidatedShorthandChainList's result. If that
        /// call throws, the list from focus time is restored. When points were dropped, the message
        /// quotes the list as the user typed it.
        /// </summary>
        private void UpdatePointList()
        {
            bool errorsfound = false;
            string list = this.txtList.Text;

            try
            {
                this.txtList.Text = this.App.GetValidatedShorthandChainList(list, out errorsfound); // expand prefixes, correct format
            }
            catch ( Exception ex )
            {
                MessageBox.Show( ex.Message );
                this.txtList.Text = this.TempList;
                return;
            }

            if ( errorsfound == true )
            {
                MessageBox.Show( "Not all the requested points exist:  " + list +  "\n\nThe undefined points have not been included." );
            }

        }
  
        /// <summary>
        /// Combo stepping is blocked until a chain name exists, matching the focus rule in
        /// Control_GotFocus.
        /// </summary>
        protected override void IncrementComboBoxSelection(ComboBox combo)
        {
            if (this.txtChainName.Text.Trim() == "")
            {
                SetMessageBarText("No Chain Name!");
                this.txtMessageBar.Focus();
                return;
            }
            base.IncrementComboBoxSelection(combo);
        }

        /// <summary>
        /// Saves on a user change of zone. LoadedChainID "-1" still reaches SaveCurrentRecord,
        /// which reports "ERROR Not Saved!".
        /// </summary>
        private void cboZone_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.SuspendEvents) return;
            if (this.LoadedChainID != "")
            {
                this.SaveCurrentRecord(false);
            }
        }

        /// <summary>
        /// Same rule as the zone handler, for the DTM attribute.
        /// </summary>
        private void cboAttribute_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.SuspendEvents) return;
            if (this.LoadedChainID != "")
            {
                this.SaveCurrentRecord(false);
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
            this.label2 = new System.Windows.Forms.Label();
            this.txtPoint = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtChainName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtFeature = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtStation = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtList = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.btnComments = new System.Windows.Forms.Button();
            this.cboAttribute = new System.Windows.Forms.ComboBox();
            this.cboZone = new System.Windows.Forms.ComboBox();
            this.btnFeatureCodeBuilder = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(1, 4);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 16);
            this.label2.Text = "P:";
            // 
            // txtPoint
            // 
            this.txtPoint.Location = new System.Drawing.Point(16, 2);
            this.txtPoint.Name = "txtPoint";
            this.txtPoint.Size = new System.Drawing.Size(160, 21);
            this.txtPoint.TabIndex = 8;
            this.txtPoint.Tag = "P, Point Prefix = ?";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(1, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(20, 16);
            this.label3.Text = "N:";
            // 
            // txtChainName
            // 
            this.txtChainName.Location = new System.Drawing.Point(16, 25);
            this.txtChainName.Name = "txtChainName";
            this.txtChainName.Size = new System.Drawing.Size(100, 21);
            this.txtChainName.TabIndex = 1;
            this.txtChainName.Tag = "N, Chain Name = ?";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(1, 50);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(20, 16);
            this.label4.Text = "F:";
            // 
            // txtFeature
            // 
            this.txtFeature.Location = new System.Drawing.Point(16, 48);
            this.txtFeature.Name = "txtFeature";
            this.txtFeature.Size = new System.Drawing.Size(168, 21);
            this.txtFeature.TabIndex = 4;
            this.txtFeature.Tag = "F, Feature Code = ?";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(1, 73);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(20, 16);
            this.label5.Text = "S:";
            // 
            // txtStation
            // 
            this.txtStation.Location = new System.Drawing.Point(16, 71);
            this.txtStation.Name = "txtStation";
            this.txtStation.Size = new System.Drawing.Size(220, 21);
            this.txtStation.TabIndex = 6;
            this.txtStation.Tag = "S, Station?";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(1, 96);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(20, 16);
            this.label6.Text = "L:";
            // 
            // txtList
            // 
            this.txtList.Location = new System.Drawing.Point(16, 94);
            this.txtList.Multiline = true;
            this.txtList.Name = "txtList";
            this.txtList.Size = new System.Drawing.Size(220, 67);
            this.txtList.TabIndex = 7;
            this.txtList.Tag = "L, +Chain List = ?";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(125, 27);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(20, 16);
            this.label7.Text = "A:";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(185, 27);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(20, 16);
            this.label8.Text = "Z:";
            // 
            // btnComments
            // 
            this.btnComments.Location = new System.Drawing.Point(180, 2);
            this.btnComments.Name = "btnComments";
            this.btnComments.Size = new System.Drawing.Size(56, 21);
            this.btnComments.TabIndex = 9;
            this.btnComments.Tag = "C, Enter Comments";
            this.btnComments.Text = "C:";
            // 
            // cboAttribute
            // 
            this.cboAttribute.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboAttribute.Location = new System.Drawing.Point(140, 25);
            this.cboAttribute.Name = "cboAttribute";
            this.cboAttribute.Size = new System.Drawing.Size(36, 22);
            this.cboAttribute.TabIndex = 2;
            this.cboAttribute.Tag = "A, DTM Attribute";
            // 
            // cboZone
            // 
            this.cboZone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboZone.Location = new System.Drawing.Point(200, 25);
            this.cboZone.Name = "cboZone";
            this.cboZone.Size = new System.Drawing.Size(36, 22);
            this.cboZone.TabIndex = 3;
            this.cboZone.Tag = "Z, Zone # (1-9) = ?";
            // 
            // btnFeatureCodeBuilder
            // 
            this.btnFeatureCodeBuilder.Location = new System.Drawing.Point(185, 48);
            this.btnFeatureCodeBuilder.Name = "btnFeatureCodeBuilder";
            this.btnFeatureCodeBuilder.Size = new System.Drawing.Size(51, 21);
            this.btnFeatureCodeBuilder.TabIndex = 5;
            this.btnFeatureCodeBuilder.Tag = "Q, Feature Code Builder";
            this.btnFeatureCodeBuilder.Text = "Q:FCB";
            // 
            // Chain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.cboZone);
            this.Controls.Add(this.cboAttribute);
            this.Controls.Add(this.btnComments);
            this.Controls.Add(this.txtList);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtStation);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtFeature);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtChainName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtPoint);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnFeatureCodeBuilder);
            this.Name = "Chain";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Created in InitializeComponent. The input boxes, combos and buttons are protected so
        /// derived pages can reach them, while the labels are private.
        /// </summary>
        private Label label2;
        protected TextBox txtPoint;
        private Label label3;
        protected TextBox txtChainName;
        private Label label4;
        protected TextBox txtFeature;
        private Label label5;
        protected TextBox txtStation;
        private Label label6;
        protected TextBox txtList;
        private Label label7;
        private Label label8;
        protected Button btnComments;
        protected ComboBox cboAttribute;
        protected ComboBox cboZone;
        protected Button btnFeatureCodeBuilder;
    }
}
