/*
 * Runs the handheld page for entering an instrument calibration record: weather readings, crew
 * initials, instrument make, model and serial, EDM error, EDM ppm, stadia factor, and a test mode.
 * InitializeControl fills the test-mode and make lists from the settings XML. Picking a make
 * reloads the model list from that XML, and picking a model fills in the EDM and stadia defaults.
 * PageLoad shows a stored calibration and works out its test mode from non-deleted axis or level
 * test rows. PageSave inserts a new row under the active segment, publishes its ID to the
 * application, clears the dependent pages and, for axis or level mode, opens the matching test
 * page. Keys typed in the message bar drive navigation, and per-field character filters and
 * focus-loss validators limit what can be entered.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlServerCe;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
	/// <summary>
	/// The page plugs into the shared mobile-control base and overrides its focus, key, text and
	/// page hooks. It uses inherited helpers such as TextBox_KeyPress_Filtered, SetMessageBarText
	/// and txtMessageBar.
	/// </summary>
	internal class Calibration : _Common.Survey.MainForm.MobileControls._MobileControl
	{
    protected _Application App = null;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

		protected System.Windows.Forms.TextBox txtTimeStamp;
		protected System.Windows.Forms.ComboBox cboTestMode;
    protected System.Windows.Forms.ComboBox cboModel;
    protected System.Windows.Forms.ComboBox cboMake;
    protected System.Windows.Forms.TextBox txtEDMppm;
    protected System.Windows.Forms.TextBox txtSerialNo;
    protected System.Windows.Forms.TextBox txtStadia;
    protected System.Windows.Forms.TextBox txtEDMError;
    protected System.Windows.Forms.TextBox txtRodmen;
    protected System.Windows.Forms.TextBox txtNotekeeper;
    protected System.Windows.Forms.TextBox txtTemperature;
    protected System.Windows.Forms.TextBox txtPressure;
    protected System.Windows.Forms.TextBox txtWeatherCode;
    protected System.Windows.Forms.TextBox txtObserver;
    protected System.Windows.Forms.Button btnComment;

    /// <summary>
    /// PageLoad blanks these at its start and sets them only when the record is found. PageSave
    /// sets them after its insert, so an empty value means no calibration is loaded.
    /// </summary>
    internal string LoadedSegmentID = "";
    internal string LoadedCalibrationID = "";
    /// <summary>
    /// The comment text is kept apart from the controls. The "C" key shows it through ShowComment,
    /// PageSave writes it to the Comment column, and ClearComment or a failed PageLoad empties it.
    /// </summary>
    internal string CalibrationComment = "";

    private System.Windows.Forms.Label label14;
    private System.Windows.Forms.Label label13;
    private System.Windows.Forms.Label label12;
    private System.Windows.Forms.Label label11;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label2;
    private Label label9;

    internal Calibration(_Application app) : base(app)
    {
      this.App = app;

      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // DPI scaling is set after InitializeComponent, which replaces the Inherit mode the designer
      // code assigns.
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

      // These limits cap the characters typed per field. For example, 11 for rodmen fits three
      // 3-letter initials with single spaces between them: 3+1+3+1+3 = 11.
      this.txtTemperature.MaxLength = 3;
      this.txtPressure.MaxLength = 4;
      this.txtWeatherCode.MaxLength = 6;
      this.txtObserver.MaxLength = 3;
      this.txtNotekeeper.MaxLength = 3;
      this.txtRodmen.MaxLength = 11;
      this.txtEDMError.MaxLength = 2;
      this.txtEDMppm.MaxLength = 2;
      this.txtStadia.MaxLength = 3;
      this.txtSerialNo.MaxLength = 10;

      // The make handler resets and reloads the model list. That reload fires the model handler,
      // so the two events run as a chain.
      this.cboMake.SelectedIndexChanged += new System.EventHandler(this.cboMake_SelectedIndexChanged);
      this.cboModel.SelectedIndexChanged += new System.EventHandler(this.cboModel_SelectedIndexChanged);

      // this is needed for most objects on a page for keypress processing
      SetStandardControlEvents();
    }

    /// <summary>
    /// The TestMode node holds a comma-separated list, and its order fixes the item indices that
    /// the A and L keys step through. Items are appended to whatever the lists already hold.
    /// </summary>
    internal override void InitializeControl()
    {
			string[] row = new string[]{""};
			row = App.Settings_XML.SelectSingleNode("/EFBMetaData/HandheldForms/Calibration/TestMode").InnerText.Split(',');
			foreach (string s in row)
				this.cboTestMode.Items.Add(s);

			// Each Make element adds its name attribute to the list. Its Model children are read
			// later, in cboMake_SelectedIndexChanged.
			System.Xml.XmlNodeList nodes = App.Settings_XML.SelectNodes("/EFBMetaData/HandheldForms/Calibration/Make");
			foreach (System.Xml.XmlNode item in nodes)
				this.cboMake.Items.Add(item.Attributes["name"].Value);
    }

    internal override void ClearComment()
    {
      base.ClearComment ();
      CalibrationComment = "";
    }

    internal override void Activate(bool set_focus)
    {
      base.Activate(set_focus);
    }

    protected override void Control_GotFocus(object sender, System.EventArgs e)
    {
      base.Control_GotFocus(sender, e);
    }

    /// <summary>
    /// When focus leaves a numeric field, the matching Validate method runs on its text. Valid text
    /// is written back unchanged, and invalid text blanks the field.
    /// </summary>
    protected override void Control_LostFocus(object sender, System.EventArgs e)
    {
      Control control;
      string temperature;
      string pressure;
      string edmerror;
      string edmppm;
      string stadia;

      control = sender as Control;

      // Focus events from senders that are not controls are ignored.
      if(control == null)
        return;

      // The match is on the Name property set in InitializeComponent, so renaming a control there
      // drops its validation without any error.
      switch (control.Name)
      {
        case "txtTemperature":
          temperature = this.txtTemperature.Text;
          if(ValidateTemperature(temperature))
            this.txtTemperature.Text = temperature;
          else
            this.txtTemperature.Text = "";
          return;
        case "txtPressure":
          pressure = this.txtPressure.Text;
          if(ValidatePressure(pressure))
            this.txtPressure.Text = pressure;
          else
            this.txtPressure.Text = "";
          return;
        case "txtEDMError":
          edmerror = this.txtEDMError.Text;
          if(ValidateEDMError(edmerror))
            this.txtEDMError.Text = edmerror;
          else
            this.txtEDMError.Text = "";
          return;
        case "txtEDMppm":
          edmppm = this.txtEDMppm.Text;
          if(ValidateEDMppm(edmppm))
            this.txtEDMppm.Text = edmppm;
          else
            this.txtEDMppm.Text = "";
          return;
        case "txtStadia":
          stadia = this.txtStadia.Text;
          if(ValidateStadia(stadia))
            this.txtStadia.Text = stadia;
          else
            this.txtStadia.Text = "";
          return;
        default:
          return;
      }
    }

    /// <summary>
    /// Returns true when the key was handled here. ENTER shows the switchboard both as a mobile
    /// control and as a desktop item. Keys 1 and 2 move through page history, and 0 saves.
    /// </summary>
    protected override bool MessageBar_KeyPress(string keychar)
    {
      switch(keychar)
      {
        case "\r":    // ENTER returns to the switchboard
          App.MainForm.ShowMobileControl("Switchboard", true);
          App.MainForm.LoadDesktopInterfaceItem("Switchboard");
          return true;
        case "1":
          this.PageBack();
          return true;
        case "2":
          this.PageForward();
          return true;
        case "0":
          this.PageSave();
          return true;
        case "C":
          App.MainForm.ShowComment("Calibration", this.CalibrationComment);
          return true;
        // A changes the test mode only from index 0 to index 1. At any other index, including -1
        // for no selection, it returns false.
        case "A":
          if(cboTestMode.SelectedIndex == 0)
          {
            cboTestMode.SelectedIndex = 1;
            return true;
          }
          return false;
        // L cycles through the indices 0 to 2 to 1 to 0. For example, at index 2 one press gives 1
        // and a second press gives 0. Index -1 is not handled.
        case "L":
          if (cboTestMode.SelectedIndex == 0)
          {
            cboTestMode.SelectedIndex = 2;
            return true;
          }
          else if(cboTestMode.SelectedIndex == 2)
          {
            cboTestMode.SelectedIndex = 1;
            return true;
          }
          else if(cboTestMode.SelectedIndex == 1)
          {
            cboTestMode.SelectedIndex = 0;
            return true;
          }
          return false;
        default:
          return false;
      }
    }

    /// <summary>
    /// Only the text box that has focus is filtered, against its own allowed character set. If
    /// focus is elsewhere, such as on a combo box, nothing is filtered.
    /// </summary>
    protected override void Control_KeyPress(System.Windows.Forms.KeyPressEventArgs e)
    {
      // deny carriage returns from higher up
      if(e.KeyChar != '\r')    // ENTER
      {
        if(this.txtTemperature.Focused)
          this.TextBox_KeyPress_Filtered(txtTemperature, e, "1234567890");
        else if(this.txtPressure.Focused)
          this.TextBox_KeyPress_Filtered(txtPressure, e, FILTER_PRESSURE);
        else if(this.txtWeatherCode.Focused)
          this.TextBox_KeyPress_Filtered(txtWeatherCode, e, FILTER_WEATHER_CODE);
        else if(this.txtObserver.Focused)
          this.TextBox_KeyPress_Filtered(txtObserver, e, "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
        else if(this.txtNotekeeper.Focused)
					this.TextBox_KeyPress_Filtered(txtNotekeeper, e, "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
        else if(this.txtRodmen.Focused)
          this.TextBox_KeyPress_Filtered(txtRodmen, e, FILTER_RODMEN);
        else if(this.txtEDMError.Focused)
          this.TextBox_KeyPress_Filtered(txtEDMError, e, "1234567890");
        else if(this.txtEDMppm.Focused)
          this.TextBox_KeyPress_Filtered(txtEDMppm, e, "1234567890");
        else if(this.txtStadia.Focused)
          this.TextBox_KeyPress_Filtered(txtStadia, e, "1234567890");
        else if(this.txtSerialNo.Focused)
          this.TextBox_KeyPress_Filtered(txtSerialNo, e, FILTER_SERIAL_NUMBER);
      }
    }

    /// <summary>
    /// Applies the same character sets as Control_KeyPress when text changes by means other than a
    /// key press. Both chains must list matching sets, or the two paths filter the fields
    /// differently.
    /// </summary>
    protected override void TextBox_TextChanged(object sender, System.EventArgs e)
    {
      if(this.txtTemperature.Focused)
        this.TextBox_TextChanged_Filtered(txtTemperature, "1234567890");
      else if(this.txtPressure.Focused)
        this.TextBox_TextChanged_Filtered(txtPressure, FILTER_PRESSURE);
      else if(this.txtWeatherCode.Focused)
        this.TextBox_TextChanged_Filtered(txtWeatherCode, FILTER_WEATHER_CODE);
      else if(this.txtObserver.Focused)
        this.TextBox_TextChanged_Filtered(txtObserver, "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
      else if(this.txtNotekeeper.Focused)
        this.TextBox_TextChanged_Filtered(txtNotekeeper, "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
      else if(this.txtRodmen.Focused)
        this.TextBox_TextChanged_Filtered(txtRodmen, FILTER_RODMEN);
      else if(this.txtEDMError.Focused)
        this.TextBox_TextChanged_Filtered(txtEDMError, "1234567890");
      else if(this.txtEDMppm.Focused)
        this.TextBox_TextChanged_Filtered(txtEDMppm, "1234567890");
      else if(this.txtStadia.Focused)
        this.TextBox_TextChanged_Filtered(txtStadia, "1234567890");
      else if(this.txtSerialNo.Focused)
        this.TextBox_TextChanged_Filtered(txtSerialNo, FILTER_SERIAL_NUMBER);
    }

    /// <summary>
    /// Both loaded IDs are cleared first, so a missing record leaves them empty. Any exception is
    /// shown in a message box and then swallowed.
    /// </summary>
    internal void PageLoad(string calibration_id_string)
    {
      try
      {
        SqlCeDataReader reader = null;

        LoadedSegmentID = "";
        LoadedCalibrationID = "";

        reader = App.Data.Calibrations.CreatePrimaryDataReader(calibration_id_string);

        if(App.Data.Read(reader))
        {
          LoadedSegmentID = App.Data.Calibrations.GetString(reader, "Segment_ID");
          LoadedCalibrationID = calibration_id_string;

          txtTimeStamp.Text = App.Data.Calibrations.GetString(reader, "TimeStamp");
          txtTemperature.Text = App.FormatMethods.DisplayDistanceAndType(App.Data.Calibrations.GetString(reader, "Temperature"), 0);
          txtPressure.Text = App.FormatMethods.DisplayDistanceAndType(App.Data.Calibrations.GetString(reader, "Pressure"), 1);
          txtWeatherCode.Text = App.Data.Calibrations.GetString(reader, "WeatherCode");
          txtObserver.Text = App.Data.Calibrations.GetString(reader, "OPR");
          txtNotekeeper.Text = App.Data.Calibrations.GetString(reader, "REC");

          // The three rodmen columns are joined with a trailing space after each non-empty part.
          // For example, "AB", "CD" and "" give "AB CD ". PageSave splits this text on spaces back
          // into RD1 to RD3.
          string rd1 = App.Data.Calibrations.GetString(reader, "RD1");
          string rd2 = App.Data.Calibrations.GetString(reader, "RD2");
					string rd3 = App.Data.Calibrations.GetString(reader, "RD3");
          string rodmen = "";
					if(rd1.Length > 0)
            rodmen = rd1 + " ";
					if(rd2.Length > 0)
            rodmen = rodmen + rd2 + " ";
					if(rd3.Length > 0)
            rodmen = rodmen + rd3 + " ";
          txtRodmen.Text = rodmen;

          // The stored EDM and stadia values are written after make and model are set, so they
          // replace any defaults the combo handlers fill in.
          cboMake.Text = App.Data.Calibrations.GetString(reader, "Make");
          cboModel.Text = App.Data.Calibrations.GetString(reader, "Model");
          txtSerialNo.Text = App.Data.Calibrations.GetString(reader, "SerialNo");
          txtEDMError.Text = App.FormatMethods.DisplayDistanceAndType(App.Data.Calibrations.GetString(reader, "EDMError"), 0);
          txtEDMppm.Text = App.FormatMethods.DisplayDistanceAndType(App.Data.Calibrations.GetString(reader, "EDMppm"), 0);
          txtStadia.Text = App.FormatMethods.DisplayDistanceAndType(App.Data.Calibrations.GetString(reader, "StadiaFactor"), 0);
          CalibrationComment = App.Data.Calibrations.GetString(reader, "Comment");
          // The test mode is blanked here and then worked out from the child test tables below.
          cboTestMode.Text = "";
        }
        else
        {
          // When no row is found, only these fields and the comment are cleared. Make, model,
          // serial, EDM, stadia and test mode keep their previous contents.
          txtTimeStamp.Text = "";
          txtTemperature.Text = "";
          txtPressure.Text = "";
          txtWeatherCode.Text = "";
          txtObserver.Text = "";
          txtNotekeeper.Text = "";
          txtRodmen.Text = "";
          CalibrationComment = "";
          App.Data.CloseAndDispose(reader);
          return;
        }

        App.Data.CloseAndDispose(reader);

        // The first non-deleted axis test row for this calibration sets the mode to "Axis" and
        // ends the scan.
        reader = App.Data.AxisTests.CreateDataReader("IDX_Calibration_ID", calibration_id_string);
        if(reader != null)
        {
          while(reader.Read())
          {
            if(!App.Data.AxisTests.GetBoolean(reader, "Deleted"))
            {
              cboTestMode.Text = "Axis";
              break;
            }
          }

          App.Data.CloseAndDispose(reader);
        }

        // Level tests are checked only when no axis test was found, so Axis takes precedence when
        // both kinds exist.
        if(cboTestMode.Text == "")
        {
          reader = App.Data.LevelTests.CreateDataReader("IDX_Calibration_ID", calibration_id_string);
          if(reader != null)
          {
            while(reader.Read())
            {
              if(!App.Data.LevelTests.GetBoolean(reader, "Deleted"))
              {
                cboTestMode.Text = "Level";
                break;
              }
            }

            App.Data.CloseAndDispose(reader);
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }

    /// <summary>
    /// Always inserts a new calibration row for App.ActiveSegmentID and never updates the loaded
    /// one. It needs a non-blank make and an existing segment row; if either is missing, it posts
    /// an error to the message bar and returns.
    /// </summary>
    internal override void PageSave()
    {
      string segment_id = "";
      string calibration_id = "";
      SqlCeDataReader reader;
      SqlCeResultSet rs = null;

      segment_id = App.ActiveSegmentID;

      string make = this.cboMake.Text.Trim();
      if (make == "")
      {
        SetMessageBarText("ERROR No Brand!");
        return;
      }
      // The segment reader only confirms that the header exists. It is closed here when that check
      // fails, and otherwise at the end of the method.
      reader = App.Data.Segments.CreatePrimaryDataReader(segment_id);
      if(!App.Data.Read(reader))
      {
        App.Data.CloseAndDispose(reader);
        SetMessageBarText("ERROR No Header!");
        return;
      }

      // s names the current stage and is passed to the exception log, which shows the step where a
      // failure happened.
      string s = "Save Initialize";
      try
      {
        App.MainForm.PageLoading = true;

        // The same local-time string is written to the record and shown in txtTimeStamp.
        string timestamp = System.DateTime.Now.ToString();
        string rdmn1 = "";
        string rdmn2 = "";
				string rdmn3 = "";
        // Split keeps empty entries. "AB CD " gives ["AB","CD",""], so RD3 is empty, while "AB
        // CD" gives ["AB","","CD"], so RD2 is empty and RD3 is "CD". Any words after the third are
        // dropped.
        string[] words = txtRodmen.Text.Split(' ');
        if (words.Length > 0)
        {
          rdmn1 = words[0];
        }
				if(words.Length > 1)
				{
					rdmn2 = words[1];
				}
				if (words.Length > 2)
				{
					rdmn3 = words[2];
				}
				rs = App.Data.Calibrations.CreatePrimaryResultSet();
        SqlCeUpdatableRecord rec = rs.CreateRecord();

        s = "Set Values";
        // The setters receive the raw text of each field, and converting it to the column type is
        // left to them.
        App.Data.Calibrations.SetInteger(rec, "Segment_ID", segment_id);
        App.Data.Calibrations.SetDateTime(rec, "TimeStamp", timestamp);
        App.Data.Calibrations.SetDouble(rec, "Temperature", this.txtTemperature.Text);
        App.Data.Calibrations.SetDouble(rec, "Pressure", this.txtPressure.Text);
        App.Data.Calibrations.SetString(rec, "WeatherCode", this.txtWeatherCode.Text);

        App.Data.Calibrations.SetString(rec, "OPR", this.txtObserver.Text);
        App.Data.Calibrations.SetString(rec, "REC", this.txtNotekeeper.Text);
        App.Data.Calibrations.SetString(rec, "RD1", rdmn1);
        App.Data.Calibrations.SetString(rec, "RD2", rdmn2);
				App.Data.Calibrations.SetString(rec, "RD3", rdmn3);

        App.Data.Calibrations.SetString(rec, "Make", this.cboMake.Text);
        App.Data.Calibrations.SetString(rec, "Model", this.cboModel.Text);
        App.Data.Calibrations.SetString(rec, "SerialNo", this.txtSerialNo.Text);
        App.Data.Calibrations.SetInteger(rec, "EDMError", this.txtEDMError.Text);
        App.Data.Calibrations.SetInteger(rec, "EDMppm", this.txtEDMppm.Text);
        App.Data.Calibrations.SetInteger(rec, "StadiaFactor", this.txtStadia.Text);
        App.Data.Calibrations.SetString(rec, "Comment", this.CalibrationComment);

        s = "Commit Record";
        // The ID read back from the result set after the insert becomes the active calibration ID
        // for the rest of the save.
        rs.Insert(rec, DbInsertOptions.KeepCurrentPosition);
        calibration_id = App.Data.Calibrations.GetString(rs, "ID");
        App.Data.CloseAndDispose(rs);

        s = "Set App Vars";
        txtTimeStamp.Text = timestamp;
        LoadedSegmentID = segment_id;
        LoadedCalibrationID = calibration_id;

        // The new record is published as the active calibration, and remarks now refer to the
        // calibration table and this ID. The test mode is upper-cased so that the AXIS and LEVEL
        // checks below match.
        App.ActiveSegmentID = segment_id;
        App.ActiveCalibrationID = calibration_id;
        App.ActiveRemarkRefTable = App.Data.Calibrations.TableID;
        App.ActiveRemarkRefID = calibration_id;
        App.ActiveTestMode = cboTestMode.Text.ToUpper();
        App.ActiveTestModePending = App.ActiveTestMode;
        App.TS_Make = cboMake.Text;
        App.TS_Model = cboModel.Text;

        string idtag;
        idtag = "Calibration:CalibrationID=" + calibration_id;
        // The tag goes onto the page history, and the bookmark moves to the last entry, so
        // PageBack and PageForward step from this page.
        App.OBSPages.Add(idtag);
        App.OBSBookmark = App.OBSPages.Count - 1;

        s = "Clear Child Controls";
        // The setup, observation, axis and level pages are cleared because they belonged to the
        // previous calibration. Axis test results are cleared before the axis control itself.
        App.ActiveSetupID = "";
        App.MainForm.PreviousIdTag_Setup = "";
        App.MainForm.ClearMobileControl(App.MainForm.HHSetupControl);
        App.MainForm.ClearMobileControl(App.MainForm.HHHVDObservationControl);
        App.MainForm.ClearMobileControl(App.MainForm.HHSORObservationControl);
        App.MainForm.HHAxisTestControl.ClearTestResults();
        App.MainForm.ClearMobileControl(App.MainForm.HHAxisTestControl);
        App.MainForm.ClearMobileControl(App.MainForm.HHLevelTestControl);

        s = "Update Interface";
        // The desktop tree is rebuilt before the new item is selected in it. Focus then moves to
        // the message bar for the next key.
        App.MainForm.LoadDesktopInterface();
        App.MainForm.LoadDesktopInterfaceItem(idtag);
        base.txtMessageBar.Focus();
        SetMessageBarText("Saved");
        App.MainForm.PageLoading = false;

        // For AXIS or LEVEL, a test page is opened with test ID -1 added to the tag. Any other
        // mode leaves this page showing.
        if(App.ActiveTestMode == "AXIS")
        {
          idtag = idtag + ",AxisTestID=-1";
          App.MainForm.LoadInterfaceItem(idtag);
          App.MainForm.ActivateCurrentMobileControl(true);
        }
        else if(App.ActiveTestMode == "LEVEL")
        {
          idtag = idtag + ",LevelTestID=-1";
          App.MainForm.LoadInterfaceItem(idtag);
          App.MainForm.ActivateCurrentMobileControl(true);
        }
      }
      catch(Exception e)
      {
        // rs is still null when the failure came before the result set was created. PageLoading is
        // reset here as well as on the success path. A failure inside the logging is caught
        // separately, so a message is still shown.
        App.Data.CloseAndDispose(rs);
        App.MainForm.PageLoading = false;
        try
        {
          App.PollingLog_AddExceptionLog(e.StackTrace, e.Message, "Calibration", "PageSave", s);
          MessageBox.Show(e.Message);
        }
        catch(Exception ex)
        {
          MessageBox.Show("Exception in error handling: " + ex.Message);
        }
      }

      // The segment reader is closed on every path that gets past the header check, whether or not
      // the save succeeded.
      App.Data.CloseAndDispose(reader);
    }

    /// <summary>
    /// Uses the same application page history as the 1 key. PageForward does the same for the 2
    /// key.
    /// </summary>
    internal override void PageBack()
    {
      App.OBSPageBack();
    }

    internal override void PageForward()
    {
      App.OBSPageForward();
    }

    /// <summary>
    /// Clears the EDM and stadia values, empties the model list and refills it from the Model
    /// children of the chosen Make. Selecting the first model then fires
    /// cboModel_SelectedIndexChanged, which fills in the defaults. With no models, the fields stay
    /// blank.
    /// </summary>
    private void cboMake_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      //****************************
      //Clear Edm and Stadia Values*
      //****************************
      this.txtEDMError.Text = "";
      this.txtEDMppm.Text = "";
      this.txtStadia.Text = "";

      //*************************
      //Clear Model fields data*
      //*************************
      this.cboModel.SelectedIndex = -1;
      // Setting SelectedIndex to -1 can raise cboModel_SelectedIndexChanged, which reruns the
      // lookup with an empty model name before the list is rebuilt.
      this.cboModel.Text = "";
      this.cboModel.Items.Clear();

      //*************************
      //Load Model based on make*
      //*************************
      string xmlpath = "";
      // The make text goes inside single quotes in the XPath filter, so only a Make element whose
      // name attribute equals it matches.
      xmlpath = "/EFBMetaData/HandheldForms/Calibration/Make[@name='";
      xmlpath = xmlpath + this.cboMake.Text + "']/Model";

      System.Xml.XmlNodeList nodes = App.Settings_XML.SelectNodes(xmlpath);
      foreach(System.Xml.XmlNode item in nodes)
        this.cboModel.Items.Add(item.Attributes["name"].Value);

      if(cboModel.Items.Count > 0)
        cboModel.SelectedIndex = 0;
    }

    /// <summary>
    /// Builds the path to the chosen Make and Model element and reads its edm_err, edm_ppm and
    /// stadia_factor attributes into the three fields. It uses the same display formatting as
    /// PageLoad.
    /// </summary>
    private void cboModel_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      //*************************
      //Clear Edm and Stadia Values*
      //*************************
      this.txtEDMError.Text = "";
      this.txtEDMppm.Text = "";
      this.txtStadia.Text = "";

      //*************************
      //Load Edm and Stadia based on make and model*
      //*************************
      string xmlpath = "";
      xmlpath = "/EFBMetaData/HandheldForms/Calibration";
      xmlpath +=  "/Make[@name='" + this.cboMake.Text + "']";
      xmlpath +=  "/Model[@name='" + this.cboModel.Text + "']";

      this.txtEDMError.Text = App.FormatMethods.DisplayDistanceAndType(_Common.Survey.Helpers.XmlHelper.GetAttributeValue(App.Settings_XML,xmlpath, "edm_err"), 0);
      this.txtEDMppm.Text = App.FormatMethods.DisplayDistanceAndType(_Common.Survey.Helpers.XmlHelper.GetAttributeValue(App.Settings_XML,xmlpath, "edm_ppm"), 0);
      this.txtStadia.Text = App.FormatMethods.DisplayDistanceAndType(_Common.Survey.Helpers.XmlHelper.GetAttributeValue(App.Settings_XML,xmlpath, "stadia_factor"), 0);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // Designer components are disposed only on an explicit dispose, and the base class always
      // runs afterward.
      if ( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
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
            this.txtTimeStamp = new System.Windows.Forms.TextBox();
            this.cboTestMode = new System.Windows.Forms.ComboBox();
            this.cboModel = new System.Windows.Forms.ComboBox();
            this.cboMake = new System.Windows.Forms.ComboBox();
            this.btnComment = new System.Windows.Forms.Button();
            this.label14 = new System.Windows.Forms.Label();
            this.txtEDMppm = new System.Windows.Forms.TextBox();
            this.txtSerialNo = new System.Windows.Forms.TextBox();
            this.txtStadia = new System.Windows.Forms.TextBox();
            this.txtEDMError = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.txtRodmen = new System.Windows.Forms.TextBox();
            this.txtNotekeeper = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.txtTemperature = new System.Windows.Forms.TextBox();
            this.txtPressure = new System.Windows.Forms.TextBox();
            this.txtWeatherCode = new System.Windows.Forms.TextBox();
            this.txtObserver = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // txtTimeStamp
            // 
            this.txtTimeStamp.Location = new System.Drawing.Point(16, 2);
            this.txtTimeStamp.Name = "txtTimeStamp";
            this.txtTimeStamp.ReadOnly = true;
            this.txtTimeStamp.Size = new System.Drawing.Size(137, 21);
            this.txtTimeStamp.TabIndex = 58;
            this.txtTimeStamp.TabStop = false;
            // 
            // cboTestMode
            // 
            this.cboTestMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTestMode.Location = new System.Drawing.Point(162, 140);
            this.cboTestMode.Name = "cboTestMode";
            this.cboTestMode.Size = new System.Drawing.Size(74, 22);
            this.cboTestMode.TabIndex = 13;
            this.cboTestMode.Tag = "A,L, Select Test Mode";
            // 
            // cboModel
            // 
            this.cboModel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboModel.Location = new System.Drawing.Point(97, 71);
            this.cboModel.Name = "cboModel";
            this.cboModel.Size = new System.Drawing.Size(139, 22);
            this.cboModel.TabIndex = 7;
            this.cboModel.Tag = "M, Select Model";
            // 
            // cboMake
            // 
            this.cboMake.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboMake.Location = new System.Drawing.Point(97, 48);
            this.cboMake.Name = "cboMake";
            this.cboMake.Size = new System.Drawing.Size(139, 22);
            this.cboMake.TabIndex = 5;
            this.cboMake.Tag = "B, Select Make";
            // 
            // btnComment
            // 
            this.btnComment.Location = new System.Drawing.Point(180, 2);
            this.btnComment.Name = "btnComment";
            this.btnComment.Size = new System.Drawing.Size(56, 21);
            this.btnComment.TabIndex = 0;
            this.btnComment.Tag = "C, Enter Comments";
            this.btnComment.Text = "C";
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(136, 142);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(30, 16);
            this.label14.Text = "A/L:";
            // 
            // txtEDMppm
            // 
            this.txtEDMppm.Location = new System.Drawing.Point(97, 117);
            this.txtEDMppm.Name = "txtEDMppm";
            this.txtEDMppm.Size = new System.Drawing.Size(56, 21);
            this.txtEDMppm.TabIndex = 10;
            this.txtEDMppm.Tag = "D, EDM PPM Error = ?";
            // 
            // txtSerialNo
            // 
            this.txtSerialNo.Location = new System.Drawing.Point(16, 140);
            this.txtSerialNo.Name = "txtSerialNo";
            this.txtSerialNo.Size = new System.Drawing.Size(100, 21);
            this.txtSerialNo.TabIndex = 12;
            this.txtSerialNo.Tag = "I, Serial Number?";
            // 
            // txtStadia
            // 
            this.txtStadia.Location = new System.Drawing.Point(180, 117);
            this.txtStadia.Name = "txtStadia";
            this.txtStadia.Size = new System.Drawing.Size(56, 21);
            this.txtStadia.TabIndex = 11;
            this.txtStadia.Tag = "S, Stadia Factor = ?";
            // 
            // txtEDMError
            // 
            this.txtEDMError.Location = new System.Drawing.Point(16, 117);
            this.txtEDMError.Name = "txtEDMError";
            this.txtEDMError.Size = new System.Drawing.Size(56, 21);
            this.txtEDMError.TabIndex = 9;
            this.txtEDMError.Tag = "E, EDM Standard Error = ?";
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(2, 142);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(20, 16);
            this.label13.Text = "I:";
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(165, 119);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(20, 16);
            this.label12.Text = "S:";
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(81, 119);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(20, 16);
            this.label11.Text = "D:";
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(1, 119);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(20, 16);
            this.label10.Text = "E:";
            // 
            // txtRodmen
            // 
            this.txtRodmen.Location = new System.Drawing.Point(16, 94);
            this.txtRodmen.Name = "txtRodmen";
            this.txtRodmen.Size = new System.Drawing.Size(119, 21);
            this.txtRodmen.TabIndex = 8;
            this.txtRodmen.Tag = "R, Rodmen = ?";
            // 
            // txtNotekeeper
            // 
            this.txtNotekeeper.Location = new System.Drawing.Point(16, 71);
            this.txtNotekeeper.Name = "txtNotekeeper";
            this.txtNotekeeper.Size = new System.Drawing.Size(56, 21);
            this.txtNotekeeper.TabIndex = 6;
            this.txtNotekeeper.Tag = "N, Note Keeper = ?";
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(1, 95);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(20, 16);
            this.label9.Text = "R:";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(81, 73);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(20, 16);
            this.label8.Text = "M:";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(1, 73);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(20, 16);
            this.label7.Text = "N:";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(82, 50);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(20, 16);
            this.label6.Text = "B:";
            // 
            // txtTemperature
            // 
            this.txtTemperature.Location = new System.Drawing.Point(16, 25);
            this.txtTemperature.Name = "txtTemperature";
            this.txtTemperature.Size = new System.Drawing.Size(56, 21);
            this.txtTemperature.TabIndex = 1;
            this.txtTemperature.Tag = "T, Temperature = ?";
            // 
            // txtPressure
            // 
            this.txtPressure.Location = new System.Drawing.Point(97, 25);
            this.txtPressure.Name = "txtPressure";
            this.txtPressure.Size = new System.Drawing.Size(56, 21);
            this.txtPressure.TabIndex = 2;
            this.txtPressure.Tag = "P, Pressure = ?";
            // 
            // txtWeatherCode
            // 
            this.txtWeatherCode.Location = new System.Drawing.Point(180, 25);
            this.txtWeatherCode.MaxLength = 6;
            this.txtWeatherCode.Name = "txtWeatherCode";
            this.txtWeatherCode.Size = new System.Drawing.Size(56, 21);
            this.txtWeatherCode.TabIndex = 3;
            this.txtWeatherCode.Tag = "W, Weather Code = ?";
            // 
            // txtObserver
            // 
            this.txtObserver.Location = new System.Drawing.Point(16, 48);
            this.txtObserver.Name = "txtObserver";
            this.txtObserver.Size = new System.Drawing.Size(56, 21);
            this.txtObserver.TabIndex = 4;
            this.txtObserver.Tag = "O, Observer = ?";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(0, 50);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(20, 16);
            this.label5.Text = "O:";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(161, 27);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(20, 16);
            this.label4.Text = "W:";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(82, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(20, 16);
            this.label3.Text = "P:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(1, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 16);
            this.label2.Text = "T:";
            // 
            // Calibration
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.txtTimeStamp);
            this.Controls.Add(this.cboTestMode);
            this.Controls.Add(this.cboModel);
            this.Controls.Add(this.cboMake);
            this.Controls.Add(this.btnComment);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.txtEDMppm);
            this.Controls.Add(this.txtSerialNo);
            this.Controls.Add(this.txtStadia);
            this.Controls.Add(this.txtEDMError);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.txtRodmen);
            this.Controls.Add(this.txtNotekeeper);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtTemperature);
            this.Controls.Add(this.txtPressure);
            this.Controls.Add(this.txtWeatherCode);
            this.Controls.Add(this.txtObserver);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Name = "Calibration";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
