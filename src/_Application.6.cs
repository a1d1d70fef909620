/*
 * Exports the survey database to a LandXML 1.2 file, keeps per-prefix numbering tables for chain
 * and point names, and expands a prefix and range into a list of point names. OutputToLandXML
 * shows a progress bar and calls WriteLandXML. WriteLandXML reads the first segment row and writes
 * the units, project and application nodes. It then passes the segment ID and the control file ID
 * to the calibration, chain and control point writers. Calibrations descend to setups and setups
 * to observations, and at each level remarks are found by a key made of the table ID joined to the
 * row ID. Parent nodes are addressed by XPath strings built from the same attribute values each
 * level writes.
 */
namespace _Common.Survey
{
	using System;
	using System.Drawing;
  using System.Windows.Forms; 
  using System.Data.SqlServerCe;
  using System.Data;

  using _Common.Survey.ApplicationData;
  using _Common.Survey.MainForm;
  using _Common.Survey.Methods; // for LandXML12 class

  /// <summary>
  /// A class that encapsulates information
  /// about the application.
  /// </summary>
	internal partial class _Application // MAIN CLASS
	{
    ////////////////////////////////////////////////////////////
    // OutputToLandXML
    ////////////////////////////////////////////////////////////
    internal void OutputToLandXML(string file_path)
    {
      // Switches to the Switchboard control without moving focus, because the progress bar is
      // taken from whichever mobile control is current.
      this.MainForm.ShowMobileControl("Switchboard", set_focus:false);
      // PBar holds this bar for the whole export, while the writers below call PBar_Increment as
      // they add nodes; the finally block clears it again.
      this.PBar = this.MainForm.CurrentMobileControl.ShowProgressBar();
      try
      {
        // Any exception from the export still reaches the caller, but only after the finally block
        // has hidden the bar.
        this.WriteLandXML(file_path);
      }
      finally
      {
        // On failure too, so the form is enabled again before the caller shows the message.
        this.MainForm.CurrentMobileControl.HideProgressBar();
        this.PBar = null;
      }
    }

    /// <summary>
    /// Builds the document top down and calls Save only as its last step, so a failure part way
    /// through never reaches Save and this method writes nothing to file_path.
    /// </summary>
    private void WriteLandXML(string file_path)
    {
      // The document is given this application object, and every writer method below adds its
      // nodes to this one instance.
      LandXML12 LandXMLDoc = new LandXML12(this);

      /// This should be parsed from the original file, when providing
      /// download capabilities in the future. Here, we assume the
      /// file name equals the project name equals the chain filename,
      /// which are all true by default for files developed in the EFB
      /// before Version 3.00. If one renames the chain file or project
      /// after survey data has been uploaded to the office (as they
      /// did in at least one case), and then exports data from the
      /// office to the EFB, then this assumption fails.
      string project_name = System.IO.Path.GetFileNameWithoutExtension(file_path);

      // The root node comes first, and the units, project and application nodes follow in that
      // order.
      LandXMLDoc.CreateLandXMLNode();
      this.PBar_Increment();

      // Only the first row of this reader is used; its ID links the calibrations and chains
      // written below to this export.
      SqlCeDataReader reader_primary = this.Data.Segments.CreatePrimaryDataReader();
      if (this.Data.Read(reader_primary))
      {
        string segment_id =                      
          this.Data.Segments.GetString(    reader_primary, "ID");
        string chain_name =
          this.Data.Segments.GetString(    reader_primary, "ProjectName");
        DateTime datetime =
          this.Data.Segments.GetDateTime(  reader_primary, "TimeStamp");
        string units =
          this.Data.Segments.GetString(    reader_primary, "Units");
        string version =
          this.Data.Segments.GetString(    reader_primary, "Version");
        string remarks =
          this.Data.Segments.GetString(    reader_primary, "Remarks");

        // The stored version text is appended directly to the prefix, with no space between them.
        string application_name = "EFB Ver" + version;
        string manufacturer = "PELTELIN Survey Electronic Field Book Data";
        string manufacturer_url    = "Example State Roads Agency";
        string application_desc_url = "http://www.roads-agency.example/survey/";

        // ctl_id stays empty when no control point file row exists, which later keeps
        // ControlPointsToLandXML from running; ctl_used turns true only if that file has at least
        // one control point.
        string ctl_id = "";
        bool   ctl_used = false;
        // No ID is passed here, and only the first control point file row is read.
        SqlCeDataReader reader_primary_ctl = this.Data.ControlPointFiles.CreatePrimaryDataReader();
        if (this.Data.Read(reader_primary_ctl))
        {
          ctl_id = this.Data.ControlPointFiles.GetString(reader_primary_ctl, "ID");

          SqlCeDataReader reader_dependent_ctl = 
            this.Data.ControlPoints.CreateDataReader("IDX_CTLFile_ID", ctl_id);
          if (this.Data.Read(reader_dependent_ctl))
          {
            ctl_used = true;

            /// Default units to English if they are absent (EFB Versions 1.0-2.5).
            if (units.Length == 0)
            {
              units = "ENGLISH";
              // This runs only when the segment's units are empty, and the first control point's
              // unit letter decides them: "M" gives METRIC, while "F" or any other value, empty
              // included, gives ENGLISH.
              switch(this.Data.ControlPoints.GetString(reader_dependent_ctl, "Units"))
              {
                case "F": units = "ENGLISH"; break;
                case "M": units = "METRIC"; break;
                default: units = "ENGLISH"; break;
              }
            }

            // A segment still named "Untitled" takes its project name from the first control point
            // instead.
            if (chain_name == "Untitled")
              chain_name = this.Data.ControlPoints.GetString(reader_dependent_ctl, "ProjectName");

            // The control point reader is closed before the file reader that it was opened under.
            this.Data.CloseAndDispose(reader_dependent_ctl);
          }
          
          this.Data.CloseAndDispose(reader_primary_ctl);
        }

        // Only the unit system is passed, and the five empty strings leave the other unit fields
        // blank.
        LandXMLDoc.CreateUnitsNode(units, "", "", "", "", "");
        this.PBar_Increment();
        // The segment's remarks are written with the project node.
        LandXMLDoc.CreateProjectNode(chain_name, remarks);
        this.PBar_Increment();
        // The application node carries the segment row's timestamp, formatted as a LandXML
        // date-time.
        LandXMLDoc.CreateApplicationNode(
          application_name, 
          manufacturer, 
          manufacturer_url, 
          version,
          application_desc_url, 
          this.FormatMethods.DataTimeToLandXMLDateTime(datetime));
        // Each finished header node advances the bar by one step.
        this.PBar_Increment();

        SqlCeDataReader reader_dependent =
          this.Data.Calibrations.CreateDataReader("IDX_Segment_ID", segment_id);
        // The CgPoints node is written when the segment has at least one calibration or the
        // control file has at least one point. Read is evaluated before ctl_used, so the
        // calibration reader is opened in every case.
        if (this.Data.Read(reader_dependent) || ctl_used)
        {
          LandXMLDoc.CreateCgPointsNode(project_name);
          this.Data.CloseAndDispose(reader_dependent);
        }
        this.PBar_Increment();

        SqlCeDataReader reader_dependent2 =
          this.Data.Chains.CreateDataReader("IDX_Segment_ID", segment_id);
        // The PlanFeatures node is created only when at least one chain belongs to the segment;
        // ChainsToLandXML then adds one PlanFeature per chain.
        if (this.Data.Read(reader_dependent2))
        {
          LandXMLDoc.CreatePlanFeaturesNode(project_name);
          this.Data.CloseAndDispose(reader_dependent2);
        }
        this.PBar_Increment();

        // Calibrations, with their setups and observations, are written first, then chains, then
        // control points. All three writers receive the project name as the base file name.
        this.CalibrationToLandXML(LandXMLDoc, segment_id, project_name);
        this.ChainsToLandXML(LandXMLDoc, segment_id, project_name);

        if (ctl_id.Length > 0)
        {
          this.ControlPointsToLandXML(LandXMLDoc, ctl_id, project_name);
        }

      }
      // This runs whether or not a segment row was found. With no segment, the saved file holds
      // only the root node.
      this.Data.CloseAndDispose(reader_primary);
      this.PBar_Increment();            

      LandXMLDoc.Save(file_path);
    }


    ////////////////////////////////////////////////////////////
    // CalibrationToLandXML
    ////////////////////////////////////////////////////////////
    private void CalibrationToLandXML(LandXML12 LandXMLDoc, string segment_id, string base_filename)
    {
      // Each calibration row of the segment becomes its own Survey node, along with its header,
      // equipment, setups, checks and remarks.
      SqlCeDataReader reader = this.Data.Calibrations.CreateDataReader("IDX_Segment_ID", segment_id);
      // A null reader means there is nothing to write, so the method returns without touching the
      // document.
      if (reader == null) return;

      int cal_num = 0;
      while(reader.Read())
      {
        // cal_num counts from 1 in reader order, so the first calibration gets type "S1", the
        // second "S2", and so on.
        cal_num++;
        this.PBar_Increment();

        bool   tape_used = false;

        string calibration_id = this.Data.Calibrations.GetString(reader, "ID");
        DateTime datetime =
          this.Data.Calibrations.GetDateTime( reader, "TimeStamp");
        // The date and the full date-time both come from the same calibration timestamp; they are
        // used for the survey's date and start time.
        string date = this.FormatMethods.DateTimeToLandXMLDate(datetime);
        string time = this.FormatMethods.DataTimeToLandXMLDateTime(datetime);
        string type = "S" + cal_num.ToString();

        string temperature  = this.Data.Calibrations.GetString(reader, "Temperature");
        string pressure     = this.Data.Calibrations.GetString(reader, "Pressure");
        string opr          = this.Data.Calibrations.GetString(reader, "OPR");
        string rec          = this.Data.Calibrations.GetString(reader, "REC");
        string rd1          = this.Data.Calibrations.GetString(reader, "RD1");
        string rd2          = this.Data.Calibrations.GetString(reader, "RD2");
        string rd3          = this.Data.Calibrations.GetString(reader, "RD3");

        // tape_used is set only for the calibration whose ID equals TapingCalibrationID.
        if (calibration_id == this.TapingCalibrationID)
          tape_used = true;

        // The XPath selects the Survey by the same date and time strings passed to
        // CreateSurveyNode next, so two calibrations with identical timestamps produce the same
        // XPath.
        string survey_xpath = "/LandXML/Survey[@date='";
        survey_xpath += date;
        survey_xpath += "'][@startTime='";
        survey_xpath += time;
        survey_xpath += "']";

        LandXMLDoc.CreateSurveyNode(date, time);
        LandXMLDoc.CreateSurveyHeader(
          survey_xpath, type, temperature, pressure,
          opr, rec, rd1, rd2, rd3, tape_used);
        this.PBar_Increment();

        // The instrument details come from the same calibration row and are written under the same
        // Survey XPath.
        string make      = this.Data.Calibrations.GetString(reader, "Make");
        string model     = this.Data.Calibrations.GetString(reader, "Model");
        string serial_no = this.Data.Calibrations.GetString(reader, "SerialNo");
        string edm_error = this.Data.Calibrations.GetString(reader, "EDMError");
        string edm_ppm   = this.Data.Calibrations.GetString(reader, "EDMppm");
        string SF        = this.Data.Calibrations.GetString(reader, "StadiaFactor");
        LandXMLDoc.CreateEquipmentNode(
          survey_xpath, make, model, 
          serial_no, edm_error, edm_ppm, SF);
        this.PBar_Increment();

        /// Comment node
        string comment = this.Data.Calibrations.GetString(reader, "Comment");
        // alpha is always empty here, as is the second argument.
        string alpha = "";
        LandXMLDoc.CreateControlChecksCommentNode(survey_xpath, "", alpha, comment);
        this.PBar_Increment();

        /// The setup node(s) will be included as children of the 'Survey'
        /// node, along with their child 'InstrumentSetup's, their child
        /// 'ControlChecks's, and so on. It is important that the setup
        /// children be included with their observations, because this
        /// is how the import module determines what style EFB data is
        /// being input by the user (future programmers beware).
        /// 
        /// For this sole reason, the normal course of action would seem to be
        /// to instantiate child objects from within their own separate
        /// method. But instead, they are included within the loop for
        /// a given calibration. If it is decided that child methods will
        /// be used in the future, then the import module will need to
        /// be modified to allow non-volatile input patterns -- perhaps
        /// a simple flag.
        this.SetupToLandXML(LandXMLDoc, survey_xpath, calibration_id, base_filename);

        // Axis tests and level tests share CreateControlChecksNode. Axis tests fill the face and
        // the two angles and leave the four rod readings empty, while level tests fill only the
        // rod readings.
        SqlCeDataReader axistests =
          this.Data.AxisTests.CreateDataReader("IDX_Calibration_ID", calibration_id);
        if (axistests != null)
        {
          while(axistests.Read())
          {
            // datetime is reused for each test row; the calibration's own date and time strings
            // were already built above.
            datetime = this.Data.AxisTests.GetDateTime(axistests, "TimeStamp");
            string tele_orient = this.Data.AxisTests.GetString(axistests, "TelescopeOrient");
            string h_deg = this.Data.AxisTests.GetString(axistests, "HorizDeg");
            string h_min = this.Data.AxisTests.GetString(axistests, "HorizMin");
            string h_sec = this.Data.AxisTests.GetString(axistests, "HorizSec");
            string v_deg = this.Data.AxisTests.GetString(axistests, "VertDeg");
            string v_min = this.Data.AxisTests.GetString(axistests, "VertMin");
            string v_sec = this.Data.AxisTests.GetString(axistests, "VertSec");
            bool deleted = this.Data.AxisTests.GetBoolean(axistests, "Deleted");

            // The separate degree, minute and second strings are joined into one angle text by
            // AngleComponentsToDisplay.
            string h_angle = 
              this.FormatMethods.AngleComponentsToDisplay(h_deg, h_min, h_sec);
            string v_angle = 
              this.FormatMethods.AngleComponentsToDisplay(v_deg, v_min, v_sec);

            LandXMLDoc.CreateControlChecksNode(
              survey_xpath, deleted, 
              this.FormatMethods.DataTimeToLandXMLDateTime(datetime),
              this.FormatMethods.DirectFaceOBStoLandXML(tele_orient),
              h_angle, v_angle,
              "", "", "", "");
            this.PBar_Increment();
          }
          this.Data.CloseAndDispose(axistests);
        }

        SqlCeDataReader levtests =
          this.Data.LevelTests.CreateDataReader("IDX_Calibration_ID", calibration_id);
        if (levtests != null)
        {
          while(levtests.Read())
          {
            datetime = this.Data.LevelTests.GetDateTime(levtests, "TimeStamp");
            string setup_1_rod_a = this.Data.LevelTests.GetString(levtests, "Setup1RodA");
            string setup_1_rod_b = this.Data.LevelTests.GetString(levtests, "Setup1RodB");
            string setup_2_rod_a = this.Data.LevelTests.GetString(levtests, "Setup2RodA");
            string setup_2_rod_b = this.Data.LevelTests.GetString(levtests, "Setup2RodB");
            bool deleted = this.Data.LevelTests.GetBoolean(levtests, "Deleted");

            LandXMLDoc.CreateControlChecksNode(
              survey_xpath, deleted, 
              this.FormatMethods.DataTimeToLandXMLDateTime(datetime),
              "", "", "",
              setup_1_rod_a, setup_1_rod_b,
              setup_2_rod_a, setup_2_rod_b);
            this.PBar_Increment();
          }
          this.Data.CloseAndDispose(levtests);
        }

        // The remark key is the Calibrations table ID concatenated with the calibration ID.
        // Setups, observations, readings and chains build their keys the same way.
        SqlCeDataReader remarks =
          this.Data.Remarks.CreateDataReader("IDX_XRef_ID", 
            this.Data.Calibrations.TableID + calibration_id);
        if (remarks != null)
        {
          while(remarks.Read())
          {
            datetime = this.Data.Remarks.GetDateTime(remarks, "TimeStamp");
            string dt = this.FormatMethods.DataTimeToLandXMLDateTime(datetime);
            string comm = this.Data.Remarks.GetString(remarks, "Comment");
            string rec_sta = this.Data.Remarks.GetString(remarks, "RecordStatus");
            bool od_99 = this.Data.Remarks.GetBoolean(remarks, "OD99");
            // Calibration remarks are placed under the Survey node with an empty table-name
            // argument.
            LandXMLDoc.CreateRemarksNode(survey_xpath, dt, rec_sta, "", od_99, comm);
            this.PBar_Increment();
          }
          this.Data.CloseAndDispose(remarks);
        }
      }
      this.Data.CloseAndDispose(reader);

    } /// /CalibrationToLandXML ////////////////////////////////////////////////////////////




    ////////////////////////////////////////////////////////////
    // SetupToLandXML
    ////////////////////////////////////////////////////////////
    private void SetupToLandXML(LandXML12 LandXMLDoc, string survey_xpath, string calibration_id, string base_filename)
    {
      // Each setup of the calibration becomes an InstrumentSetup under the calibration's Survey
      // node, followed by its comment, its remarks and its observations.
      SqlCeDataReader setups = this.Data.Setups.CreateDataReader("IDX_Calibration_ID", calibration_id);
      if (setups == null) return;

      while(setups.Read())
      {
        string setup_id = this.Data.Setups.GetString(setups, "ID");
        string point_id = this.Data.Setups.GetString(setups, "Point_ID");
        // The setup's point is looked up in PointList. A setup whose point is not found is skipped
        // whole, including its remarks and observations.
        SqlCeDataReader pointlist = this.Data.PointList.CreatePrimaryDataReader(point_id);
        if (this.Data.Read(pointlist))
        {
          DateTime datetime          = this.Data.Setups.GetDateTime(setups, "TimeStamp");
          string point_name          = this.Data.PointList.GetString(pointlist, "PointName");
          string ref_name            = this.Data.PointList.GetString(pointlist, "PointRefName");
          string  point_geom         = this.Data.PointList.GetString(pointlist, "PointGeometry");
          string point_dtm_attribute = this.Data.PointList.GetString(pointlist, "DTMAttribute");
          string zone                = this.Data.PointList.GetString(pointlist, "Zone");
          string feature_code        = this.Data.PointList.GetString(pointlist, "FeatureCode");
          string height              = this.Data.Setups.GetString(setups, "InstrumentHeight");
          // An empty instrument height is written as "0.0".
          if (height == "") height = "0.0";
          string comment             = this.Data.PointList.GetString(pointlist, "Comment");
          string point_role          = this.Data.PointList.GetString(pointlist, "Role");
          bool   modified            = this.Data.Setups.GetBoolean(setups, "Modified");
          bool   deleted             = this.Data.Setups.GetBoolean(setups, "Deleted");

          // The point reader is closed as soon as its fields are read, before the remark and
          // observation readers for this setup are opened.
          this.Data.CloseAndDispose(pointlist);

          // Deleted overrides modified: a row flagged both gets "deleted", and a row flagged
          // neither gets an empty status.
          string status = "";
          if (modified) status = "modified";
          if (deleted) status = "deleted";

          string dt = this.FormatMethods.DataTimeToLandXMLDateTime(datetime);
          // The description is the desc part of the feature code, with the point comment appended
          // after a tab. For example, desc "EDGE" with comment "near curb" becomes "EDGE", a tab,
          // then "near curb".
          string code = this.FormatMethods.ParseFeatureCode(feature_code, "desc");
          if (comment != "") code += "\t" + comment;

          // CreateSetupNode returns an id that goes into the InstrumentSetup XPath below.
          // point_name is passed in two argument positions, and the code part of the feature code
          // is passed separately from the combined description.
          string setup_xpath = LandXMLDoc.CreateSetupNode(
            survey_xpath,
            point_name, height, point_name, ref_name, 
            this.FormatMethods.PointGeomOBStoLandXML(point_geom),
            this.FormatMethods.DTMAttributeOSBtoLandXML(point_dtm_attribute),
            this.FormatMethods.ParseFeatureCode(feature_code, "code"),
            code, dt, zone, status, point_role,
            base_filename);
          this.PBar_Increment();

          string setup_xpath2 = survey_xpath + "/InstrumentSetup[@id='"+setup_xpath+"']";

          // The setup comment is written both inside the description text above and as its own
          // comment node.
          if (comment != "")
          {
            LandXMLDoc.CreateSetupCommentNode(setup_xpath2, comment);
            this.PBar_Increment();
          }

		      // Setup remarks are keyed by the Setups table ID plus the setup ID and are placed
		      // under the InstrumentSetup node.
		      SqlCeDataReader remarks =
            this.Data.Remarks.CreateDataReader("IDX_XRef_ID", 
              this.Data.Setups.TableID + setup_id);
		      if (remarks != null)
		      {
			      while(remarks.Read())
			      {
              datetime = this.Data.Remarks.GetDateTime(remarks, "TimeStamp");
              dt = this.FormatMethods.DataTimeToLandXMLDateTime(datetime);
              string comm = this.Data.Remarks.GetString(remarks, "Comment");
              string rec_sta = this.Data.Remarks.GetString(remarks, "RecordStatus");
              bool od_99 = this.Data.Remarks.GetBoolean(remarks, "OD99");
              LandXMLDoc.CreateRemarksNode(
				        setup_xpath2, dt, rec_sta, "", od_99, comm);
                this.PBar_Increment();
			      }
            this.Data.CloseAndDispose(remarks);
		      }

          // The observations go under this setup's InstrumentSetup XPath, so they stay nested with
          // the setup they belong to.
          this.ObservationsToLandXML(LandXMLDoc, setup_xpath2, setup_id, base_filename);
        }
      }

      this.Data.CloseAndDispose(setups);

    } /// /SetupToLandXML ////////////////////////////////////////////////////////////




    ////////////////////////////////////////////////////////////
    // ObservationsToLandXML
    ////////////////////////////////////////////////////////////
    private void ObservationsToLandXML(LandXML12 LandXMLDoc, string setup_xpath, string setup_id, string base_filename)
    {
      // Each observation of the setup is paired with its PointList row and then with each of its
      // readings; every reading becomes one RawObservation.
      SqlCeDataReader observations = this.Data.Observations.CreateDataReader("IDX_Setup_ID", setup_id);
      if (observations == null) return;

      while(observations.Read())
      {
        // Point_ID is read as an int here, while setups and control points read it as a string.
        int point_id = this.Data.Observations.GetInt32(observations, "Point_ID");
        SqlCeDataReader pointlist = this.Data.PointList.CreatePrimaryDataReader(point_id);
        // An observation whose point is not found in PointList is skipped with all its readings.
        if (this.Data.Read(pointlist))
        {
          string observation_id      = this.Data.Observations.GetString(observations, "ID");
          string point_name          = this.Data.PointList.GetString(pointlist, "PointName");
          string ref_name            = this.Data.PointList.GetString(pointlist, "PointRefName");
          string  point_geom         = this.Data.PointList.GetString(pointlist, "PointGeometry");
          string point_dtm_attribute = this.Data.PointList.GetString(pointlist, "DTMAttribute");
          string zone                = this.Data.PointList.GetString(pointlist, "Zone");
          string feature_code        = this.Data.PointList.GetString(pointlist, "FeatureCode");
          string route_name          = this.Data.Observations.GetString(observations, "RouteName");   
          // Unlike the setup comment, this comment is trimmed, so a comment of only spaces counts
          // as empty in the checks below.
          string comment             = this.Data.PointList.GetString(pointlist, "Comment").Trim();
          string point_role          = this.Data.PointList.GetString(pointlist, "Role");
          this.Data.CloseAndDispose(pointlist);

          SqlCeDataReader readings = 
            this.Data.ObservationReadings.CreateDataReader("IDX_Observation_ID", observation_id);
          // continue moves on to the next observation; the point reader has already been closed.
          if (readings == null) continue;

          while(readings.Read())
          {
            string observation_reading_id  = this.Data.ObservationReadings.GetString(readings, "ID");
            string            type         = this.Data.ObservationReadings.GetString(readings, "Type");
            DateTime          datetime     = this.Data.ObservationReadings.GetDateTime(readings, "TimeStamp");
            string            height       = this.Data.ObservationReadings.GetString(readings, "TargetHeight");
            string            ecc_dist     = this.Data.ObservationReadings.GetString(readings, "EccentricDistance");
            string            ecc_orient   = this.Data.ObservationReadings.GetString(readings, "EccentricOrientation");
            string            position_num = this.Data.ObservationReadings.GetString(readings, "PositionNo");
            string            tele_orient  = this.Data.ObservationReadings.GetString(readings, "TelescopeOrient");

            string            h_deg        = "";
            // The 999 and 999.9 arguments are defaults that are compared right after the read.
            // When the value read equals the default, the component string stays empty; any other
            // value, such as 45, becomes "45".
            int               dbl          = this.Data.ObservationReadings.GetInt32(readings, "HorizDeg", 999);
            if (dbl != 999) h_deg = dbl.ToString().Trim();

            string            h_min        = "";
            dbl = this.Data.ObservationReadings.GetInt32(readings, "HorizMin", 999);
            if (dbl != 999) h_min = dbl.ToString().Trim();

            string            h_sec        = "";
            // Seconds are read as a double and compared exactly against the same literal passed as
            // the default.
            double            dbl2          = this.Data.ObservationReadings.GetDouble(readings, "HorizSec", 999.9);
            if (dbl2 != 999.9) h_sec = dbl2.ToString().Trim();

            string            v_deg        = "";
            dbl = this.Data.ObservationReadings.GetInt32(readings, "VertDeg", 999);
            if (dbl != 999) v_deg = dbl.ToString().Trim();

            string            v_min        = "";
            dbl = this.Data.ObservationReadings.GetInt32(readings, "VertMin", 999);
            if (dbl != 999) v_min = dbl.ToString().Trim();

            string            v_sec        = "";
            dbl2 = this.Data.ObservationReadings.GetDouble(readings, "VertSec", 999.9);
            if (dbl2 != 999.9) v_sec = dbl2.ToString().Trim();

            // The distance stays as text. Below, any value that parses to less than 0.001, such as
            // "0" or "-0.2", is raised to "0.001", while text that does not parse passes through
            // unchanged.
            string            distance     = this.Data.ObservationReadings.GetString(readings, "Distance");
            string            distance_type= this.Data.ObservationReadings.GetString(readings, "DistanceType");

            /// TDS error prevention
            if (distance.Length > 0)
              if ((this.FormatMethods.DoubleTryParse(distance, out dbl2)) && (dbl2 < 0.001))
                distance = "0.001";

            string            station      = "";
            // Station uses -1 as its default, offset uses 9.9999999e6 and the three stadia hairs
            // use -9999.9; each string is left empty when the default comes back.
            dbl2         = this.Data.ObservationReadings.GetDouble(readings, "Station", -1);
            if (dbl2 != -1) station = dbl2.ToString().Trim();

            string            offset       = "";
            dbl2         = this.Data.ObservationReadings.GetDouble(readings, "Offset", 9.9999999e6);
            if (dbl2 != 9.9999999e6) offset = dbl2.ToString().Trim();

            string            upperhair    = "";
            dbl2         = this.Data.ObservationReadings.GetDouble(readings, "UpperHair", -9999.9);
            if (dbl2 != -9999.9) upperhair = dbl2.ToString().Trim();

            string            middlehair   = "";
            dbl2         = this.Data.ObservationReadings.GetDouble(readings, "MiddleHair", -9999.9);
            if (dbl2 != -9999.9) middlehair = dbl2.ToString().Trim();

            string            lowerhair    = "";
            dbl2         = this.Data.ObservationReadings.GetDouble(readings, "LowerHair", -9999.9);
            if (dbl2 != -9999.9) lowerhair = dbl2.ToString().Trim();

            string            manualentry  = "";
            string status        = "";
            // Deleted is checked after modified, so it wins, and only a deleted reading sets
            // manualentry.
            if (this.Data.ObservationReadings.GetBoolean(readings, "Modified")) status = "modified";
            if (this.Data.ObservationReadings.GetBoolean(readings, "Deleted"))
            {
              status = "deleted";
              manualentry = "true"; /// avoid validation schema problem
            }

            // The telescope orientation letter is converted to the LandXML direct or face value.
            string dft = this.FormatMethods.DirectFaceOBStoLandXML(tele_orient);
            string code = this.FormatMethods.ParseFeatureCode(feature_code, "code");
            string desc = this.FormatMethods.ParseFeatureCode(feature_code, "desc");

            string dt = this.FormatMethods.DataTimeToLandXMLDateTime(datetime);

            // Both eccentric offsets stay empty unless an eccentric distance exists.
            string e_cent = "";
            string n_cent = "";
            if (comment != "") desc += "\t" + comment; /// append

            if (ecc_dist.Length > 0)
            {
              // F makes e_cent negative and B makes it positive; L makes n_cent negative and R
              // makes it positive. For example, " 0.25" with orientation "L" gives n_cent "-0.25",
              // and any other letter leaves both empty.
              if (ecc_orient == "F") e_cent = "-" + ecc_dist.Trim();
              if (ecc_orient == "B") e_cent = ecc_dist.Trim();
              if (ecc_orient == "L") n_cent = "-" + ecc_dist.Trim();
              if (ecc_orient == "R") n_cent = ecc_dist.Trim();
            }

            string hangle = "";
            // The angles are taken only when the reading type text contains the letter, so a type
            // without "H" writes no horizontal angle even when degrees were read.
            if (type.IndexOf('H') > -1) /// has horiz, omit for Direct Elevation
              hangle = this.FormatMethods.AngleComponentsToDisplay(h_deg, h_min, h_sec);

            string vangle = "";
            if (type.IndexOf('V') > -1) /// has vert, omit for ArTan readings
              vangle = this.FormatMethods.AngleComponentsToDisplay(v_deg, v_min, v_sec);

            // The distance goes to the slope field for type "S" or the horizontal field for type
            // "H"; any other distance type drops it.
            string slopedist = "";
            if (distance_type == "S") slopedist = distance;

            string horizdist = "";
            if (distance_type == "H") horizdist = distance;

            LandXMLDoc.CreateObservationNode(
              setup_xpath, 
					    manualentry, point_name, ref_name, 
              this.FormatMethods.PointGeomOBStoLandXML(point_geom),
              this.FormatMethods.DTMAttributeOSBtoLandXML(point_dtm_attribute),
              zone, 
              code, 
              desc, 
              route_name,
              dt, 
              height, e_cent, n_cent, position_num, dft, hangle, vangle,
              slopedist, horizdist, station, offset, 
              upperhair, middlehair, lowerhair,
              status, point_role, base_filename);
            this.PBar_Increment();

            // The RawObservation is addressed by its formatted timestamp, so two readings in one
            // setup with the same dt text share one XPath.
            string setup_xpath2 = setup_xpath + "/RawObservation[@timeStamp='" + dt + "']";

            // The trimmed point comment goes both into desc and into its own comment node.
            if (comment.Length > 0)
            {
              LandXMLDoc.CreateObservationCommentNode(setup_xpath2, comment, "", "");
              this.PBar_Increment();
            }

            /// Point Remarks 
            string id0 = this.Data.Observations.TableID + observation_id;
            // Observation-level remarks are read inside the reading loop, so they are written
            // under every reading of that observation, with "Observations" as the table-name
            // argument.
            SqlCeDataReader remarks0 = this.Data.Remarks.CreateDataReader("IDX_XRef_ID", id0);
            if (remarks0 != null)
            {
              while(remarks0.Read())
              {
                datetime = this.Data.Remarks.GetDateTime(remarks0, "TimeStamp");
                dt = this.FormatMethods.DataTimeToLandXMLDateTime(datetime);
                string comm = this.Data.Remarks.GetString(remarks0, "Comment");
                string rec_sta = this.Data.Remarks.GetString(remarks0, "RecordStatus");
                bool   od_99 = this.Data.Remarks.GetBoolean(remarks0, "OD99");
                LandXMLDoc.CreateRemarksNode(setup_xpath2, dt, rec_sta, "Observations", od_99, comm);
                this.PBar_Increment();
              }
              this.Data.CloseAndDispose(remarks0);
            }

            /// Observation Reading Remarks
            string id1 = this.Data.ObservationReadings.TableID + observation_reading_id;

            // Reading-level remarks are keyed by the reading's own ID and tagged
            // "ObservationReadings".
            SqlCeDataReader remarks1 = this.Data.Remarks.CreateDataReader("IDX_XRef_ID", id1);
            if (remarks1 != null)
            {
              while(remarks1.Read())
              {
                datetime = this.Data.Remarks.GetDateTime(remarks1, "TimeStamp");
                dt = this.FormatMethods.DataTimeToLandXMLDateTime(datetime);
                string comm = this.Data.Remarks.GetString(remarks1, "Comment");
                string rec_sta = this.Data.Remarks.GetString(remarks1, "RecordStatus");
                bool   od_99 = this.Data.Remarks.GetBoolean(remarks1, "OD99");
                LandXMLDoc.CreateRemarksNode(setup_xpath2, dt, rec_sta, "ObservationReadings", od_99, comm);
                this.PBar_Increment();
              }
              this.Data.CloseAndDispose(remarks1);
            }
          }
          // The readings reader is closed once all readings of this observation are done; the next
          // observation opens a new one.
          this.Data.CloseAndDispose(readings);
        }
      }

      this.Data.CloseAndDispose(observations);

    } /// /ObservationsToLandXML ////////////////////////////////////////////////////////////




    ////////////////////////////////////////////////////////////
    // ChainsToLandXML
    ////////////////////////////////////////////////////////////
    private void ChainsToLandXML
      (LandXML12 LandXMLDoc, string segment_id, string base_filename)
    {
      // Each chain of the segment becomes one PlanFeature under PlanFeatures, followed by its
      // comment and remarks.
      SqlCeDataReader chains = 
        this.Data.Chains.CreateDataReader("IDX_Segment_ID", segment_id);
      if (chains == null) return;

      while(chains.Read())
      {
        string chain_id        = this.Data.Chains.GetString(chains, "ID");
        string chain_name      = this.Data.Chains.GetString(chains, "Name");
        string chain_station   = this.Data.Chains.GetString(chains, "Station");
        // The stored attribute code is converted to its LandXML DTM attribute value before it is
        // written.
        string chain_attribute = this.FormatMethods.DTMAttributeOSBtoLandXML(this.Data.Chains.GetString(chains, "Attribute"));
        string zone            = this.Data.Chains.GetString(chains, "Zone");
        string chain_comment   = this.Data.Chains.GetString(chains, "Comment");
        string feature_code    = this.Data.Chains.GetString(chains, "FeatureCode");
        string expanded_list   = this.Data.Chains.GetString(chains, "ExpandedList");

        // The feature code is split into its code and desc parts. Unlike for points, the chain
        // comment is not appended to desc but is written as its own node.
        string code = this.FormatMethods.ParseFeatureCode(feature_code, "code");
        string desc = this.FormatMethods.ParseFeatureCode(feature_code, "desc");

        LandXMLDoc.CreatePlanFeatureNode(
          chain_name, chain_attribute, desc, code, 
          chain_station, zone, expanded_list, 
          base_filename);
        this.PBar_Increment();

        // The XPath selects the PlanFeature by name, so chains with the same name resolve to the
        // same XPath.
        string chain_xpath = "/LandXML/PlanFeatures/PlanFeature[@name='" + chain_name + "']";

        if (chain_comment.Length > 0)
        {
          LandXMLDoc.CreateChainCommentNode(chain_xpath, chain_comment, "", "");
          this.PBar_Increment();
        }

        // Chain remarks use the Chains table ID plus the chain ID as their key and hang under the
        // PlanFeature.
        SqlCeDataReader remarks = this.Data.Remarks.CreateDataReader
          ("IDX_XRef_ID", this.Data.Chains.TableID + chain_id);
        if (remarks != null)
        {
          while(remarks.Read())
          {
            DateTime datetime = this.Data.Remarks.GetDateTime(remarks, "TimeStamp");
            string dt = this.FormatMethods.DataTimeToLandXMLDateTime(datetime);
            string comm = this.Data.Remarks.GetString(remarks, "Comment");
            string rec_sta = this.Data.Remarks.GetString(remarks, "RecordStatus");
            bool od_99 = this.Data.Remarks.GetBoolean(remarks, "OD99");
            LandXMLDoc.CreateRemarksNode(chain_xpath, dt, rec_sta, "", od_99, comm);
            this.PBar_Increment();
          }
          this.Data.CloseAndDispose(remarks);
        }
      }
      this.Data.CloseAndDispose(chains);

    } /// /ChainsToLandXML ////////////////////////////////////////////////////////////




    ////////////////////////////////////////////////////////////
    // ControlPointsToLandXML
    ////////////////////////////////////////////////////////////
    private void ControlPointsToLandXML
      (LandXML12 LandXMLDoc, string ctl_id, string base_filename)
    {
      // An ID of "" or "-1" returns before any reader is opened.
      if (ctl_id == "" || ctl_id == "-1") return;

      // The control file row is read once; its state plane code, NAD, units and NGVD fields are
      // read again for every control point.
      SqlCeDataReader ctlfiles = this.Data.ControlPointFiles.CreatePrimaryDataReader(ctl_id);
      if (!this.Data.Read(ctlfiles))
        return;

      SqlCeDataReader ctls = this.Data.ControlPoints.CreateDataReader("IDX_CTLFile_ID", ctl_id);
      if (ctls != null)
      {
        while(ctls.Read())
        {
          string point_id = this.Data.ControlPoints.GetString(ctls, "Point_ID");
          // A control point whose PointList row is not found is skipped.
          SqlCeDataReader pointlist = this.Data.PointList.CreatePrimaryDataReader(point_id);
          if (this.Data.Read(pointlist))
          {
            string ctl_point_id = this.Data.ControlPoints.GetString(ctls, "ID");
            string point_name = this.Data.PointList.GetString(pointlist, "PointName");
            string ref_name = this.Data.PointList.GetString(pointlist, "PointRefName");
            string point_geom = this.FormatMethods.PointGeomOBStoLandXML(this.Data.PointList.GetString(pointlist, "PointGeometry"));
            string point_dtm_attribute = this.FormatMethods.DTMAttributeOSBtoLandXML(this.Data.PointList.GetString(pointlist, "DTMAttribute"));
            string zone = this.Data.PointList.GetString(pointlist, "Zone");
            string feature_code = this.Data.PointList.GetString(pointlist, "FeatureCode");
            string code = this.FormatMethods.ParseFeatureCode(feature_code, "code");
            string desc = this.FormatMethods.ParseFeatureCode(feature_code, "desc");

            string statepcode = this.Data.ControlPointFiles.GetString(ctlfiles, "StatePlaneCode");
            string nad = this.Data.ControlPointFiles.GetString(ctlfiles, "NAD");
            string units = this.Data.ControlPointFiles.GetString(ctlfiles, "Units");
            string ngvd = this.Data.ControlPointFiles.GetString(ctlfiles, "NGVD");

            // The X column is passed in the n position and Y in the e position, and their error
            // columns follow the same pairing.
            string n = this.Data.ControlPoints.GetString(ctls, "X");
            string e = this.Data.ControlPoints.GetString(ctls, "Y");
            string z = this.Data.ControlPoints.GetString(ctls, "Z");
            string n_err = this.Data.ControlPoints.GetString(ctls, "ErrX");
            string e_err = this.Data.ControlPoints.GetString(ctls, "ErrY");
            string z_err = this.Data.ControlPoints.GetString(ctls, "ErrZ");

            string sysunit = "";
            // posunit is fixed at "LL" for every point.
            string posunit = "LL"; /// for WGS84 (not provided by schema yed), use "DD"

            string ctl_role = this.Data.PointList.GetString(pointlist, "Role");
            // An empty role becomes "control point".
            if (ctl_role == "") ctl_role = "control point";

            string citem_short_comment = this.Data.PointList.GetString(pointlist, "Comment");
            // The point's comment is appended to desc after a tab, as for setups and observations.
            if (citem_short_comment != "") desc += "\t" + citem_short_comment;

            // Only these three zone codes are replaced with full descriptions; any other code
            // passes through unchanged.
            switch(statepcode)
            {
              case "0901": statepcode = "NAD83 Florida State Plane Zone 0901, US Survey Foot"; break;
              case "0902": statepcode = "NAD83 Florida State Plane Zone 0902, US Survey Foot"; break;
              case "0903": statepcode = "NAD83 Florida State Plane Zone 0903, US Survey Foot"; break;
            }

            /// 'Coord' could manifest as 'Grid', 'Local', or 'Geographic' types
            /// 'Datum' is the 'ellipsoid name'
            if (nad == "NAD27") sysunit = "Clarke 1866";
            else sysunit = "GRS80";

            // By this point sysunit holds the ellipsoid name: Clarke 1866 only for NAD27, and
            // GRS80 for every other NAD value, empty included.
            LandXMLDoc.CreateCTLNodes(
              point_name,
              zone,
              ctl_role,
              ref_name,
              point_geom,
              point_dtm_attribute,
              code,
              desc,
              n, e, z, n_err, e_err, z_err,
              nad, ngvd,
              statepcode, sysunit, posunit, 
              base_filename);
            this.PBar_Increment();

            this.Data.CloseAndDispose(pointlist);
          }
        }
        this.Data.CloseAndDispose(ctls);
      }
      this.Data.CloseAndDispose(ctlfiles);

    } /// /ControlPointsToLandXML ////////////////////////////////////////////////////////////




    ////////////////////////////////////////////////////////////
    // AddChainName
    ////////////////////////////////////////////////////////////
    internal void AddChainName(string chain_name)
    {
      /// separate the prefix from the number
      int    chain_number;
      // The loop stops at the first numeric character, leaving start on its index. For example,
      // "CH12" gives prefix "CH" and start 2.
      int    start = 0;
      string prefix = "";
      for(int i = 0; i < chain_name.Length; i++)
      {
        start = i;
        if (Char.IsNumber(chain_name, i)) break;
        prefix += chain_name.Substring(i,1);
      }
      // The method returns when the text from start onward does not parse. A name with no digit,
      // such as "CH", leaves start on its last character and tries "H"; an empty name tries "".
      if(!this.FormatMethods.IntTryParse(chain_name.Substring(start), out chain_number))
        return; 
      // A name that begins with a digit, such as "12", has no prefix and is not recorded.
      if (prefix.Length == 0) return;

      /// update the table to preset the prefix and next chain number
      SqlCeResultSet rs =
        this.Data.ChainNames.CreateResultSet("IDX_Prefix", new object[]{prefix});
      // The result set is opened on the IDX_Prefix index, so it holds at most the row or rows
      // matching this prefix.
      if (rs == null) return;

      if(rs.Read())
      {
        /// update the existing row 
        int saved_number = this.Data.ChainNames.GetInt32(rs, "NextNumber");
        // NextNumber only ever rises, and it stores the number seen. For example, with 15 saved,
        // "CH12" leaves 15, while "CH20" writes 20.
        if (chain_number > saved_number)
        {
          this.Data.ChainNames.SetInteger(rs, "NextNumber", chain_number);
          rs.Update();
        }
      }
      else
      {
        /// add a new one
        SqlCeUpdatableRecord r = rs.CreateRecord();
        // A prefix seen for the first time gets a new row starting at the number just parsed.
        this.Data.ChainNames.SetString(r, "Prefix", prefix);
        this.Data.ChainNames.SetInteger(r, "NextNumber", chain_number);
        // The result set is closed below whichever branch ran.
        rs.Insert(r, DbInsertOptions.KeepCurrentPosition);
      }

      this.Data.CloseAndDispose(rs);

    } /// /AddChainName ////////////////////////////////////////////////////////////




    ////////////////////////////////////////////////////////////
    // AddPointName
    ////////////////////////////////////////////////////////////
    internal void AddPointName(string point_name)
    {
      /// separate the prefix from the number
      int    point_number;
      // Uses the same prefix and number split as AddChainName, applied to point names and the
      // PointNames table.
      string prefix = "";
      int    start = 0;
      for(int i = 0; i < point_name.Length; i++)
      {
        start = i;
        if (Char.IsNumber(point_name, i)) break;
        prefix += point_name.Substring(i,1);
      }
      // A name with no digit, or whose digits are followed by other characters that fail to parse,
      // returns here.
      if(!this.FormatMethods.IntTryParse(point_name.Substring(start), out point_number))
        return; 
      if (prefix.Length == 0) return;

      /// update the table to preset the prefix and next point number
      SqlCeResultSet rs =
        this.Data.PointNames.CreateResultSet("IDX_Prefix", new object[]{prefix});
      if (rs == null) return;

      if(rs.Read())
      {
        /// update the existing row 
        int saved_number = this.Data.PointNames.GetInt32(rs, "NextNumber");
        // A lower or equal number leaves the saved row untouched, so NextNumber keeps the highest
        // number seen.
        if (point_number > saved_number)
        {
          this.Data.PointNames.SetInteger(rs, "NextNumber", point_number);
          rs.Update();
        }
      }
      else
      {
        /// add a new one
        SqlCeUpdatableRecord r = rs.CreateRecord();
        this.Data.PointNames.SetString(r, "Prefix", prefix);
        this.Data.PointNames.SetInteger(r, "NextNumber", point_number);
        rs.Insert(r, DbInsertOptions.KeepCurrentPosition);
      }

      this.Data.CloseAndDispose(rs);

    } /// /AddPointName ////////////////////////////////////////////////////////////




    ////////////////////////////////////////////////////////////
    // GetValidChainPoints
    ////////////////////////////////////////////////////////////
    internal string GetValidChainPoints(string prefix, string range)
    {
      bool direction = true; /// transverse, instead of the more normal longitudinal
      if (prefix.StartsWith("-"))
      {
        // The leading hyphen is stripped, so "-P" becomes "P" and the list is built in reverse.
        prefix = prefix.Substring(prefix.IndexOf("-") + 1, prefix.Length - 1);
        direction = false;
      }

      string start = "";
      string stop = "";
      try
      {
        // "5-10" gives start "5" and stop "10", while "7" gives only start. A null range throws
        // inside the try, which leaves both empty.
        string[] limits = range.Split('-'); /// assuming prefix has no hypens
        if (limits.Length >= 1) start = limits[0];
        if (limits.Length >= 2) stop  = limits[1];
      }
      catch{}

      /// discover superfluous characters and avoid them
      int _start = 0;
      int _stop = 0;
      // A part that does not parse as an int is blanked, so "a-10" acts as stop 10 alone.
      if(!this.FormatMethods.IntTryParse(start, out _start)) start = "";
      if(!this.FormatMethods.IntTryParse(stop,  out _stop))  stop = "";

      bool singular  = false;
      bool only_one  = false;
      bool range_set = false;
      int  int_start = 0;
      int  int_stop  = 0;

      /// if no range, shuffle through all, even inactive points, since
      /// the field book could have added a point
      if (start == "" && stop == "")
      {
        // With no usable bound, every point with this prefix is read.
        singular = true;
      }
      else if (start != "" && stop != "")
      {        
        range_set = true;
        // A descending range such as "10-5" is swapped to 5 to 10 and reversed. A hyphen prefix
        // combined with a descending range still gives reverse order, because direction is only
        // ever set to false.
        if (_start <= _stop)
        {
          int_start = _start;
          int_stop = _stop;
        }
        else
        {
          int_start = _stop;
          int_stop = _start;
          direction = false;
        }
      }
      else
      {
        // With a single bound, both ends take it. "7" sets start, while "-7" splits into "" and
        // "7" and sets stop.
        only_one = true;
        if (start != "")
        {
          int_start = _start;
          int_stop = _start;
        }
        else
        {
          int_start = _stop;
          int_stop = _stop;
        }
      }

      SqlCeDataReader rs = null;

      // Exactly one flag is true, so exactly one query runs. The range query is bounded by prefix
      // plus numeric suffix on both ends.
      if (singular)     rs = this.Data.PointList.CreateDataReader("IDX_Prefix", new object[]{prefix});
      if (only_one)     rs = this.Data.PointList.CreateDataReader("IDX_PrefixAndSuffix", new object[]{prefix, int_start});
      if (range_set)    rs = this.Data.PointList.CreateDataReader("IDX_PrefixAndSuffix", new object[]{prefix, int_start}, new object[]{prefix, int_stop});
      if (rs == null) return "";

      string list = "";
      while (rs.Read()) 
      {
        // Rows whose Count is not above zero, or whose PointName is empty, are left out of the
        // list.
        if (this.Data.PointList.GetInt32(rs, "Count") > 0)
        {

	        string point_name = this.Data.PointList.GetString(rs, "PointName");
	        if (point_name != "")
	        {
            // Forward order appends ",name" and reverse order prepends "name,". For example,
            // reading P5, P6 and P7 in reverse builds "P7,P6,P5," before the trim.
            if (direction)
              list += "," + point_name;
            else
              list = point_name + "," + list;
		      }
        }
      }
      this.Data.CloseAndDispose(rs);

      // The trim removes the leading comma left by forward order and the trailing comma left by
      // reverse order; when no point matches, "" is returned.
      list = list.Trim(new char[]{','});
      return list;

    } /// /GetValidChainPoints ////////////////////////////////////////////////////////////

  } /// /_Application
} /// /_Common.Survey
