/*
 * Builds a feature code string by walking a template from the settings XML. Constant characters
 * are appended, and at each '[...]' list or '<...>' text prompt a separate mobile control is
 * shown. Each prompt control appends its answer to final_string, puts temp_parameters back into
 * CurrentFeature.Parameters and calls ParseParameters again. When the template runs out,
 * Close(true) writes the result into the caller's text box, returns to the caller and resets the
 * shared fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls.FCB {
    internal class FeatureCodeBuilder {
		protected
			_Application App;
		/// <summary>
		/// A struct, so values taken from feature_codes are copies and changes to its Parameters
		/// never reach the list.
		/// </summary>
		internal FeatureCode CurrentFeature;
		internal string final_string = "";
		internal string CurrentControl = "";
		internal bool cancelled;
		/// <summary>
		/// Holds the template text after the last prompt's closing bracket until the prompt control
		/// hands it back.
		/// </summary>
		internal string temp_parameters = "";
		internal List<FeatureCode> feature_codes;
		internal MobileControl mobile_control;

		internal FeatureCodeBuilder(_Application app) {
			App = app;
			CurrentFeature = new FeatureCode();
			CurrentFeature.Name = "";
			CurrentFeature.Parameters = "";
	   }
		internal struct FeatureCode {
			internal string Name;
			internal string Alias;
			internal string Prompt;
			internal bool PromptRequired;
			internal string Parameters;
		}
		internal struct MobileControl {
			internal string Name;
			internal string GeometryType;
			internal string Feature;
			internal TextBox txtFeature;
			internal bool Dash;
		}
		internal void Load(string calling_control, string geometry_type, TextBox txtFeature, bool dash) {
			cancelled = false;
			mobile_control = new MobileControl();
			mobile_control.GeometryType = geometry_type;
			mobile_control.txtFeature = txtFeature;
			mobile_control.Feature = txtFeature.Text;
			mobile_control.Name = calling_control;
			mobile_control.Dash = dash;

			feature_codes = LoadFile();
			if (feature_codes != null && feature_codes.Count > 0) {
				if (mobile_control.Dash == false) {	
					App.MainForm.HHFCBStart.Display(this);
				} else {
					// Matched as FeatureCodeExists matches before the dash opens the builder: dashes
					// removed, trimmed, case ignored.
					string typed = txtFeature.Text.Replace("-", "").Trim().ToLower();
					// When nothing matches, Find returns a default FeatureCode with null fields,
					// and ParseParameters then ends in its catch and reports a syntax error.
					CurrentFeature = feature_codes.Find(delegate(FeatureCode fc) { return fc.Name.ToLower() == typed || fc.Alias.ToLower() == typed; });
					ParseParameters();
				}
			}
		}
		private void DisplayControl(string control_name) {
			CurrentControl = control_name;
			App.MainForm.ShowMobileControl(CurrentControl);
			App.MainForm.ActivateCurrentMobileControl(true);
		}
		/// <summary>
		/// Moves the built text into the calling control's comment and leaves "{See Comment}" in
		/// its place. For caller names outside the switch, the text is only replaced.
		/// </summary>
		private void SetObservationComment() {
			string temp = final_string;
			final_string = "{See Comment}";
			switch (mobile_control.Name) {
					  case "ControlPoint":
							App.MainForm.HHControlPointControl.ControlPointComment = temp;
							break;
					  case "Setup":
							App.MainForm.HHSetupControl.SetupComment = temp;
							break;
					  case "HVDObservation":
							App.MainForm.HHHVDObservationControl.ObservationComment = temp;
							break;
					  case "SORObservation":
							App.MainForm.HHSORObservationControl.ObservationComment = temp;
							break;
					  case "Chain":
							App.MainForm.HHChainControl.ChainComment = temp;
							break;
					  case "Taping":
							App.MainForm.HHTapingControl.TapeComment = temp;
							break;
			}
		}
		
		internal void Close() {
			Close(false);
		}
		/// <summary>
		/// With finished false the result is an empty string, which still overwrites the caller's
		/// text box unless cancelled is set.
		/// </summary>
		internal void Close(bool finished) {
			string f = "";
			if (finished) {
                string f_test = CurrentFeature.Name + "-" + final_string;
                // For example, "FENCE" with a 13-character string gives 5 + 1 + 13 = 19 > 18, so
                // the result becomes "FENCE-{See Comment}".
                if (f_test.Length > 18) {
                    SetObservationComment();
                }
                f = CurrentFeature.Name;
                // The dash is added only when something was built, so an empty build yields just
                // the name.
                if (final_string.Length != 0) { f += "-" + final_string; }
            }
            if (!cancelled) {
                mobile_control.txtFeature.Text = f;
                App.FC_AliasValue = CurrentFeature.Alias;
            }

            App.MainForm.ShowMobileControl(mobile_control.Name, false);
            App.MainForm.ActivateCurrentMobileControl(true);
           
            if (!cancelled) {
                switch (mobile_control.Name) {
                    case "ControlPoint":
                        App.MainForm.HHControlPointControl.CheckFCUpdatePrompt();
                        break;
                    case "Setup":
                        App.MainForm.HHSetupControl.CheckFCUpdatePrompt();
                        break;
                    case "HVDObservation":
                        App.MainForm.HHHVDObservationControl.CheckFCUpdatePrompt(true);
                        break;
                    case "SORObservation":
                        App.MainForm.HHSORObservationControl.CheckFCUpdatePrompt(true);
                        break;
                    case "Chain":
                        App.MainForm.HHChainControl.CheckFCUpdatePrompt();
                        break;
                    case "Taping":
                        App.MainForm.HHTapingControl.CheckFCUpdatePrompt();
                        break;
                }
		    }
		    // Runs last, so every earlier step still sees the finished values. It also clears
		    // cancelled for the next Load.
		    ClearFields();
	   }
		private void ClearFields() {
			final_string = "";
			CurrentControl = "";
			temp_parameters = "";
			CurrentFeature.Name = "";
			CurrentFeature.Parameters = "";
			cancelled = false;
		}
		/// <summary>
		/// Returns only codes whose fc_type matches the geometry type, ignoring case. A missing
		/// node or attribute throws, so the catch returns null and Load does nothing.
		/// </summary>
		private List<FeatureCode> LoadFile() {
			var codes = new List<FeatureCode>();
			try {
				XmlNode root = App.Settings_XML.SelectSingleNode("EFBMetaData/FeatureCodes");
				foreach (XmlNode node in root) {
					if (node.Attributes["fc_type"].Value.ToLower() == mobile_control.GeometryType.ToLower()) {
						FeatureCode fc = new FeatureCode();
						// An empty builder_template falls back to a single text prompt, with
						// PromptRequired false.
						if (node.Attributes["builder_template"].Value.Trim() != "") {
							fc.Parameters = node.Attributes["builder_template"].Value;
							fc.PromptRequired = true;
						} else {
							fc.Parameters = "<Enter Description>";
							fc.PromptRequired = false;
						}
						fc.Name = node.Attributes["feature"].Value;
						fc.Alias = node.Attributes["alias"].Value;
						fc.Prompt = node.Attributes["prompt"].Value;
						codes.Add(fc);
					}
				}
			} catch { return null; }
			return codes;
		}
		/// <summary>
		/// Scans a local copy of the template, appending constants and cutting
		/// CurrentFeature.Parameters to what follows each one. The first prompt hands the rest to a
		/// control and returns. Reaching the end, or an exception, leads to Close(true).
		/// </summary>
		internal void ParseParameters() {
			string paramz = CurrentFeature.Parameters;
			string step = "Start parsing.";
			try {
				for (int i = 0; i < paramz.Length; i++) {
					if (paramz[i] == '[') {  //List of options
						int endbracket;
						string options;
						string remaining_params;

						step = "Parsing options prompt '[]'.";
						endbracket = paramz.IndexOf(']', i + 1);
						// For "AB[X Y]C" with '[' at 2, endbracket is 6 and the length is 6 - 2 -
						// 1 = 3, giving options "X Y" and remainder "C".
						var expected_terminator = endbracket - i - 1;
						// A bracket found before index 2, or not found at all, is logged and
						// parsing goes on. With -1, the Substring below throws into the catch.
						if (endbracket < 2) {
							var rest_index = "Index=" + i.ToString() + " :: '" + paramz + "'";
							App.PollingLog_AddExceptionLog(rest_index, "Invalid FCB Syntax.", "FeatureCodeBuilder", "ParseParameters", "Get Option Terminator.");
						}
						options = paramz.Substring(i + 1, expected_terminator);
						remaining_params = paramz.Substring(endbracket + 1);
						temp_parameters = remaining_params;
						App.MainForm.HHFCBCase1.Display(this, options);
						return;
					} else if (paramz[i] == '<') { //Text Entry
						int endbracket;
						string options;
						string remaining_params;

						step = "Parsing text prompt '<>'.";
						endbracket = paramz.IndexOf('>', i + 1);
						// For "<Enter Description>", endbracket is 18, so Substring(1, 17) gives
						// "Enter Description" and the remainder is empty.
						var expected_terminator = endbracket - i;
						if (endbracket < 2) {
							var rest_index = "Index=" + i.ToString() + " :: '" + paramz + "'";
							App.PollingLog_AddExceptionLog(rest_index, "Invalid FCB Syntax.", "FeatureCodeBuilder", "ParseParameters", "Get Prompt Terminator.");
						}
						options = paramz.Substring(i + 1, expected_terminator - 1);
						remaining_params = paramz.Substring(endbracket + 1);
						temp_parameters = remaining_params;
						// A prompt ending in a tab goes to HHFCBCase3, any other to HHFCBCase2.
						if (options.EndsWith("\t")) {
							App.MainForm.HHFCBCase3.Display(this, options);
						} else {
							App.MainForm.HHFCBCase2.Display(this, options);
						}
						return;
					} else {
						step = "Appending constant value text.";
						final_string += paramz[i].ToString();
						CurrentFeature.Parameters = paramz.Substring(i + 1);
					}
				}//end for
			} catch (Exception ex) {
				App.PollingLog_AddExceptionLog(ex.StackTrace, ex.Message, "FeatureCodeBuilder", "ParseParameters", step);
				MessageBox.Show("FCB Syntax Error.  Check the exception log for details.");
			}
			Close(true);
		}
		/// <summary>
		/// The first node whose feature or alias equals the dash-free, trimmed input and whose
		/// fc_type matches decides the answer. It returns true only if that node has a non-empty
		/// builder_template.
		/// </summary>
		internal bool FeatureCodeExists(string feature, string fc_type) {
			feature = feature.Replace("-", "");
			feature = feature.Trim();
			XmlNode root =	App.Settings_XML.SelectSingleNode("EFBMetaData/FeatureCodes");
			foreach (XmlNode node in root) {
				if (node.Attributes["feature"].Value.ToLower() == feature.ToLower() ||
					 node.Attributes["alias"].Value.ToLower() == feature.ToLower()) {
					  if ((fc_type.ToLower() == node.Attributes["fc_type"].Value.ToLower())) {
							if (node.Attributes["builder_template"].Value.Trim() != "") {
								 return true;
							} else {
								 return false;
							}
					  }
				 }
			}
			return false;
	   }
    }
}
