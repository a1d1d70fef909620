namespace _Common.Survey.Methods
{
  using System;
  using System.Data.SqlServerCe;
  using System.Text.RegularExpressions;
  using System.Xml;

  using _Common.Survey.Helpers;

  /// <summary>
  /// A LandXML 1.2 document of one EFB project. The writer (_Application.OutputToLandXML) builds
  /// it node by node and saves it; ReadLandXML12 reads such a file back into the project tables.
  /// </summary>
  /// Layout: Units, Project, Application, CgPoints (control points), PlanFeatures (chains), one
  /// Survey per calibration holding SurveyHeader, Equipment, ControlChecks (calibration comment,
  /// axis and level tests) and InstrumentSetups with their RawObservations. Values LandXML has no
  /// attribute for are kept as Property elements of a Feature with code "EFB"; remarks are
  /// Features with code "Remark".
  internal class LandXML12
  {
    #region Fields

    private const string LandXMLNamespace = "http://www.landxml.org/schema/LandXML-1.2";

    private _Common.Survey._Application App;
    private XmlDocument LandXMLDoc = new XmlDocument();
    private XmlNamespaceManager NSManager;

    /// Numbers the InstrumentSetup ids of the whole document: "IS1", "IS2" and so on.
    private int SetupCount = 0;

    /// ReadLandXML12 keeps stored values when merging and replaces them otherwise.
    private bool Merge;

    #endregion Fields

    #region Constructor

    internal LandXML12(_Common.Survey._Application app)
    {
      this.App = app;
    }

    #endregion Constructor

    #region Writer

    internal void CreateLandXMLNode()
    {
      this.LandXMLDoc.AppendChild(this.LandXMLDoc.CreateXmlDeclaration("1.0", "utf-8", null));
      this.SetNamespace(LandXMLNamespace);

      XmlElement root = this.LandXMLDoc.CreateElement("LandXML", LandXMLNamespace);
      this.LandXMLDoc.AppendChild(root);
      // date, time and version are required by the schema; they tell when the file was made.
      DateTime now = DateTime.Now;
      root.SetAttribute("date", this.App.FormatMethods.DateTimeToLandXMLDate(now));
      root.SetAttribute("time", now.ToString("HH':'mm':'ss"));
      root.SetAttribute("version", "1.2");
    }

    /// <summary>
    /// units is "METRIC" for metric units, anything else is imperial. The five unit names replace
    /// the defaults of the system when they are given.
    /// </summary>
    internal void CreateUnitsNode(string units, string area_unit, string linear_unit, string volume_unit, string temperature_unit, string pressure_unit)
    {
      bool metric = (units == "METRIC");
      XmlElement system = this.AppendElement(this.AppendElement(this.LandXMLDoc.DocumentElement, "Units"), metric ? "Metric" : "Imperial");
      this.SetAttributes(system,
        "areaUnit",        Default(area_unit,        metric ? "squareMeter" : "squareFoot"),
        "linearUnit",      Default(linear_unit,      metric ? "meter" : "USSurveyFoot"),
        "volumeUnit",      Default(volume_unit,      metric ? "cubicMeter" : "cubicFeet"),
        "temperatureUnit", Default(temperature_unit, metric ? "celsius" : "fahrenheit"),
        "pressureUnit",    Default(pressure_unit,    metric ? "milliBars" : "inHG"),
        "angularUnit",     "decimal dd.mm.ss",
        "directionUnit",   "decimal dd.mm.ss");
    }

    internal void CreateProjectNode(string name, string remarks)
    {
      this.SetAttributes(this.AppendElement(this.LandXMLDoc.DocumentElement, "Project"),
        "name", name, "desc", remarks);
    }

    internal void CreateApplicationNode(string application_name, string manufacturer, string manufacturer_url, string version, string application_desc_url, string timestamp)
    {
      this.SetAttributes(this.AppendElement(this.LandXMLDoc.DocumentElement, "Application"),
        "name", application_name, "desc", application_desc_url, "manufacturer", manufacturer,
        "manufacturerURL", manufacturer_url, "version", version, "timeStamp", timestamp);
    }

    internal void CreateCgPointsNode(string project_name)
    {
      this.SetAttributes(this.AppendElement(this.LandXMLDoc.DocumentElement, "CgPoints"), "name", project_name);
    }

    internal void CreatePlanFeaturesNode(string project_name)
    {
      this.SetAttributes(this.AppendElement(this.LandXMLDoc.DocumentElement, "PlanFeatures"), "name", project_name);
    }

    /// <summary>
    /// The writer finds the survey again by exactly these two attributes.
    /// </summary>
    internal void CreateSurveyNode(string date, string time)
    {
      this.SetAttributes(this.AppendElement(this.LandXMLDoc.DocumentElement, "Survey"),
        "date", date, "startTime", time);
    }

    /// <summary>
    /// The operator, recorder and three rod persons become Personnel with the roles "operator",
    /// "recorder", "rod1", "rod2" and "rod3". tape_used marks the header of the taping calibration.
    /// </summary>
    internal void CreateSurveyHeader(string survey_xpath, string type, string temperature, string pressure, string opr, string rec, string rd1, string rd2, string rd3, bool tape_used)
    {
      XmlElement survey = this.SelectElement(survey_xpath);
      XmlElement header = this.AppendElement(survey, "SurveyHeader");
      this.SetAttributes(header, "name", type, "temperature", temperature, "pressure", pressure);

      string[] personnel = new string[] { "operator", opr, "recorder", rec, "rod1", rd1, "rod2", rd2, "rod3", rd3 };
      for (int i = 0; i < personnel.Length; i += 2)
      {
        if (personnel[i + 1].Length > 0)
          this.SetAttributes(this.AppendElement(header, "Personnel"), "name", personnel[i + 1], "role", personnel[i]);
      }

      if (tape_used)
        this.AppendProperties(header, "tapeUsed", "true");
    }

    internal void CreateEquipmentNode(string survey_xpath, string make, string model, string serial_no, string edm_error, string edm_ppm, string stadia_factor)
    {
      XmlElement equipment = this.AppendElement(this.SelectElement(survey_xpath), "Equipment");
      XmlElement instrument = this.AppendElement(equipment, "InstrumentDetails");
      this.SetAttributes(instrument,
        "id", "EQ" + this.LandXMLDoc.GetElementsByTagName("Equipment", LandXMLNamespace).Count.ToString(),
        "manufacturer", make, "model", model, "serialNumber", serial_no,
        "edmAccuracyConstant", edm_error, "edmAccuracyppm", edm_ppm);
      this.AppendProperties(equipment, "stadiaFactor", stadia_factor);
    }

    /// <summary>
    /// Starts the ControlChecks of the survey with the calibration comment as its field note. The
    /// axis and level tests are added to the same ControlChecks later.
    /// </summary>
    internal void CreateControlChecksCommentNode(string survey_xpath, string a2, string alpha, string comment)
    {
      XmlElement checks = this.AppendElement(this.SelectElement(survey_xpath), "ControlChecks");
      this.AppendFieldNote(checks, comment);
    }

    /// <summary>
    /// One check as a RawObservation: an axis test has face and angles, a level test the four rod
    /// readings.
    /// </summary>
    internal void CreateControlChecksNode(string survey_xpath, bool deleted, string timestamp, string face, string h_angle, string v_angle, string setup_1_rod_a, string setup_1_rod_b, string setup_2_rod_a, string setup_2_rod_b)
    {
      XmlElement check = this.AppendElement(this.SelectElement(survey_xpath + "/ControlChecks"), "RawObservation");
      this.SetAttributes(check, "timeStamp", timestamp, "directFace", face, "horizAngle", h_angle, "zenithAngle", v_angle);
      this.AppendProperties(check,
        "setup1RodA", setup_1_rod_a, "setup1RodB", setup_1_rod_b,
        "setup2RodA", setup_2_rod_a, "setup2RodB", setup_2_rod_b,
        "status", deleted ? "deleted" : "");
    }

    /// <summary>
    /// table_name tells the remarks of an observation ("Observations") from those of its reading
    /// ("ObservationReadings") when both hang on the same RawObservation.
    /// </summary>
    internal void CreateRemarksNode(string parent_xpath, string timestamp, string record_status, string table_name, bool od_99, string comment)
    {
      XmlElement remark = this.AppendProperties(this.SelectElement(parent_xpath),
        "timeStamp", timestamp, "recordStatus", record_status, "table", table_name,
        "od99", od_99 ? "true" : "", "comment", comment);
      remark.SetAttribute("code", "Remark");
    }

    /// <summary>
    /// Returns the id of the new InstrumentSetup, unique in the document.
    /// </summary>
    internal string CreateSetupNode(string survey_xpath, string point_name, string height, string point_name2, string ref_name, string point_geom, string point_dtm_attribute, string code, string desc, string timestamp, string zone, string status, string point_role, string base_filename)
    {
      this.SetupCount++;
      string setup_id = "IS" + this.SetupCount.ToString();

      XmlElement setup = this.AppendElement(this.SelectElement(survey_xpath), "InstrumentSetup");
      this.SetAttributes(setup, "id", setup_id, "stationName", point_name, "instrumentHeight", height);
      this.SetPointAttributes(this.AppendElement(setup, "InstrumentPoint"),
        point_name2, ref_name, point_geom, point_dtm_attribute, zone, code, desc, point_role, timestamp);
      this.AppendProperties(setup, "status", status);

      return setup_id;
    }

    internal void CreateSetupCommentNode(string setup_xpath, string comment)
    {
      this.AppendFieldNote(this.SelectElement(setup_xpath), comment);
    }

    /// <summary>
    /// One reading as a RawObservation with its TargetPoint. Empty values are left out.
    /// </summary>
    internal void CreateObservationNode(string setup_xpath, string manualentry, string point_name, string ref_name, string point_geom, string point_dtm_attribute, string zone, string code, string desc, string route_name, string timestamp, string height, string e_cent, string n_cent, string position_num, string dft, string hangle, string vangle, string slopedist, string horizdist, string station, string offset, string upperhair, string middlehair, string lowerhair, string status, string point_role, string base_filename)
    {
      XmlElement observation = this.AppendElement(this.SelectElement(setup_xpath), "RawObservation");
      this.SetAttributes(observation,
        "timeStamp", timestamp, "setID", position_num, "targetHeight", height, "directFace", dft,
        "horizAngle", hangle, "zenithAngle", vangle, "slopeDistance", slopedist, "horizDistance", horizdist,
        "manualEntry", manualentry);
      this.SetPointAttributes(this.AppendElement(observation, "TargetPoint"),
        point_name, ref_name, point_geom, point_dtm_attribute, zone, code, desc, point_role, "");
      this.AppendProperties(observation,
        "routeName", route_name, "eCent", e_cent, "nCent", n_cent,
        "station", station, "offset", offset,
        "upperHair", upperhair, "middleHair", middlehair, "lowerHair", lowerhair,
        "status", status);
    }

    internal void CreateObservationCommentNode(string xpath, string comment, string a3, string a4)
    {
      this.AppendFieldNote(this.SelectElement(xpath), comment);
    }

    internal void CreatePlanFeatureNode(string chain_name, string chain_attribute, string desc, string code, string chain_station, string zone, string expanded_list, string base_filename)
    {
      XmlElement chain = this.AppendElement(this.SelectElement("/LandXML/PlanFeatures"), "PlanFeature");
      this.SetAttributes(chain, "name", chain_name, "code", code, "desc", desc);
      this.AppendProperties(chain,
        "DTMAttribute", chain_attribute, "station", chain_station, "zone", zone, "expandedList", expanded_list);
    }

    internal void CreateChainCommentNode(string chain_xpath, string comment, string a3, string a4)
    {
      this.AppendFieldNote(this.SelectElement(chain_xpath), comment);
    }

    /// <summary>
    /// Adds a CgPoint ("n e z" as its text) and, for the first point, the CoordinateSystem that
    /// holds the settings shared by all control points.
    /// </summary>
    internal void CreateCTLNodes(string point_name, string zone, string ctl_role, string ref_name, string point_geom, string point_dtm_attribute, string code, string desc, string n, string e, string z, string n_err, string e_err, string z_err, string nad, string ngvd, string statepcode, string sysunit, string posunit, string base_filename)
    {
      if (this.SelectElement("/LandXML/CoordinateSystem") == null)
      {
        this.SetAttributes(this.AppendElement(this.LandXMLDoc.DocumentElement, "CoordinateSystem"),
          "horizontalCoordinateSystemName", statepcode, "horizontalDatum", nad, "verticalDatum", ngvd,
          "ellipsoidName", sysunit, "desc", posunit);
      }

      XmlElement point = this.AppendElement(this.SelectElement("/LandXML/CgPoints"), "CgPoint");
      this.SetPointAttributes(point, point_name, ref_name, point_geom, point_dtm_attribute, zone, code, desc, ctl_role, "");
      this.SetAttributes(point, "northingStdError", n_err, "eastingStdError", e_err, "elevationStdError", z_err);
      // Kept by position, so a missing value stays in its place: " e z" has no northing.
      point.InnerText = n + " " + e + " " + z;
    }

    /// <summary>
    /// Writes the document; nothing reaches the disk before this call.
    /// </summary>
    internal void Save(string file_path)
    {
      this.LandXMLDoc.Save(file_path);
    }

    #endregion Writer

    #region Reader

    /// <summary>
    /// Reads a file written by the LandXML export into the open project. Without merging, values
    /// of the segment, control point file and points are replaced (the caller has cleared the
    /// tables); with merging, stored values are kept and only empty ones are filled. Surveys,
    /// setups, readings, chains and remarks are always added.
    /// </summary>
    internal void ReadLandXML12(string filename, bool merge_into_existing)
    {
      this.Merge = merge_into_existing;
      this.LandXMLDoc.Load(filename);
      if (this.LandXMLDoc.DocumentElement.LocalName != "LandXML")
      {
        throw new XmlException("Not a LandXML file: the root element is " + this.LandXMLDoc.DocumentElement.Name + ".");
      }
      this.SetNamespace(this.LandXMLDoc.DocumentElement.NamespaceURI);
      XmlElement root = this.LandXMLDoc.DocumentElement;

      this.App.ClearActiveIDs();
      this.ReadSegment(root);

      foreach (XmlNode survey in this.Select(root, "Survey"))
      {
        this.ReadSurvey(survey);
      }
      foreach (XmlNode chain in this.Select(root, "PlanFeatures/PlanFeature"))
      {
        this.ReadChain(chain);
      }
      XmlNodeList points = this.Select(root, "CgPoints/CgPoint");
      if (points.Count > 0)
      {
        this.ReadControlPointFile(root);
        foreach (XmlNode point in points)
        {
          this.ReadControlPoint(point);
        }
      }
    }

    /// <summary>
    /// The first segment row takes the project, application and units; the taping calibration is
    /// made ready as the OBS header record does.
    /// </summary>
    private void ReadSegment(XmlElement root)
    {
      XmlNode project = this.SelectFirst(root, "Project");
      XmlNode application = this.SelectFirst(root, "Application");
      string units = (this.SelectFirst(root, "Units/Metric") != null) ? "METRIC" : "ENGLISH";

      SqlCeResultSet rs = this.FirstOrNewRow(this.App.Data.Segments.CreatePrimaryResultSet());
      this.App.ActiveSegmentID = this.App.Data.Segments.GetString(rs, "ID");
      if (this.TakesValue(this.App.Data.Segments.GetString(rs, "ProjectName")))
        this.App.Data.Segments.SetString(rs, "ProjectName", Attr(project, "name"));
      if (this.TakesValue(this.App.Data.Segments.GetString(rs, "TimeStamp")))
        this.App.Data.Segments.SetDateTime(rs, "TimeStamp", this.ToDateTime(Attr(application, "timeStamp")));
      if (this.TakesValue(this.App.Data.Segments.GetString(rs, "Units")))
        this.App.Data.Segments.SetString(rs, "Units", units);
      if (this.TakesValue(this.App.Data.Segments.GetString(rs, "Version")))
        this.App.Data.Segments.SetString(rs, "Version", Attr(application, "version"));
      if (this.TakesValue(this.App.Data.Segments.GetString(rs, "Remarks")))
        this.App.Data.Segments.SetString(rs, "Remarks", Attr(project, "desc"));
      rs.Update();
      this.App.Data.CloseAndDispose(rs);

      this.App.Data.InitializeTapingCalibration(this.App.ActiveSegmentID);
    }

    /// <summary>
    /// One calibration with its tests, remarks and setups. The taping survey goes into the
    /// project's taping calibration; every other survey adds a calibration.
    /// </summary>
    private void ReadSurvey(XmlNode survey)
    {
      this.App.PBar_Increment();
      XmlNode header = this.SelectFirst(survey, "SurveyHeader");
      XmlNode instrument = this.SelectFirst(survey, "Equipment/InstrumentDetails");

      SqlCeResultSet rs;
      if (Property(header, "tapeUsed") == "true")
        rs = this.FirstOrNewRow(this.App.Data.Calibrations.CreatePrimaryResultSet(this.App.TapingCalibrationID));
      else
        rs = this.NewRow(this.App.Data.Calibrations.CreatePrimaryResultSet());

      this.App.Data.Calibrations.SetInteger(rs, "Segment_ID", this.App.ActiveSegmentID);
      this.App.Data.Calibrations.SetDateTime(rs, "TimeStamp", this.ToDateTime(Attr(survey, "startTime")));
      this.App.Data.Calibrations.SetDouble(rs, "Temperature", Attr(header, "temperature"));
      this.App.Data.Calibrations.SetDouble(rs, "Pressure", Attr(header, "pressure"));
      this.App.Data.Calibrations.SetString(rs, "OPR", this.Personnel(header, "operator"));
      this.App.Data.Calibrations.SetString(rs, "REC", this.Personnel(header, "recorder"));
      this.App.Data.Calibrations.SetString(rs, "RD1", this.Personnel(header, "rod1"));
      this.App.Data.Calibrations.SetString(rs, "RD2", this.Personnel(header, "rod2"));
      this.App.Data.Calibrations.SetString(rs, "RD3", this.Personnel(header, "rod3"));
      this.App.Data.Calibrations.SetString(rs, "Make", Attr(instrument, "manufacturer"));
      this.App.Data.Calibrations.SetString(rs, "Model", Attr(instrument, "model"));
      this.App.Data.Calibrations.SetString(rs, "SerialNo", Attr(instrument, "serialNumber"));
      this.App.Data.Calibrations.SetInteger(rs, "EDMError", Attr(instrument, "edmAccuracyConstant"));
      this.App.Data.Calibrations.SetInteger(rs, "EDMppm", Attr(instrument, "edmAccuracyppm"));
      this.App.Data.Calibrations.SetInteger(rs, "StadiaFactor", Property(this.SelectFirst(survey, "Equipment"), "stadiaFactor"));
      this.App.Data.Calibrations.SetString(rs, "Comment", this.FieldNote(this.SelectFirst(survey, "ControlChecks")));
      rs.Update();
      this.App.ActiveCalibrationID = this.App.Data.Calibrations.GetString(rs, "ID");
      this.App.Data.CloseAndDispose(rs);

      foreach (XmlNode check in this.Select(survey, "ControlChecks/RawObservation"))
      {
        this.ReadControlCheck(check);
      }
      this.ReadRemarks(survey, "", this.App.Data.Calibrations.TableID, this.App.ActiveCalibrationID, "-1");
      foreach (XmlNode setup in this.Select(survey, "InstrumentSetup"))
      {
        this.ReadSetup(setup);
      }
    }

    /// <summary>
    /// A check with rod readings is a level test, any other an axis test.
    /// </summary>
    private void ReadControlCheck(XmlNode check)
    {
      DateTime timestamp = this.ToDateTime(Attr(check, "timeStamp"));
      bool deleted = (Property(check, "status") == "deleted");

      if ((Property(check, "setup1RodA") + Property(check, "setup1RodB") + Property(check, "setup2RodA") + Property(check, "setup2RodB")).Length > 0)
      {
        SqlCeResultSet rs = this.NewRow(this.App.Data.LevelTests.CreatePrimaryResultSet());
        this.App.Data.LevelTests.SetInteger(rs, "Calibration_ID", this.App.ActiveCalibrationID);
        this.App.Data.LevelTests.SetDateTime(rs, "TimeStamp", timestamp);
        this.App.Data.LevelTests.SetDouble(rs, "Setup1RodA", Property(check, "setup1RodA"));
        this.App.Data.LevelTests.SetDouble(rs, "Setup1RodB", Property(check, "setup1RodB"));
        this.App.Data.LevelTests.SetDouble(rs, "Setup2RodA", Property(check, "setup2RodA"));
        this.App.Data.LevelTests.SetDouble(rs, "Setup2RodB", Property(check, "setup2RodB"));
        this.App.Data.LevelTests.SetBoolean(rs, "Deleted", deleted);
        rs.Update();
        this.App.Data.CloseAndDispose(rs);
      }
      else
      {
        int deg, min;
        double sec;
        SqlCeResultSet rs = this.NewRow(this.App.Data.AxisTests.CreatePrimaryResultSet());
        this.App.Data.AxisTests.SetInteger(rs, "Calibration_ID", this.App.ActiveCalibrationID);
        this.App.Data.AxisTests.SetDateTime(rs, "TimeStamp", timestamp);
        this.App.Data.AxisTests.SetString(rs, "TelescopeOrient", this.FaceFromLandXML(Attr(check, "directFace")));
        this.AngleFromLandXML(Attr(check, "horizAngle"), out deg, out min, out sec);
        this.App.Data.AxisTests.SetInteger(rs, "HorizDeg", deg);
        this.App.Data.AxisTests.SetInteger(rs, "HorizMin", min);
        this.App.Data.AxisTests.SetDouble(rs, "HorizSec", sec);
        this.AngleFromLandXML(Attr(check, "zenithAngle"), out deg, out min, out sec);
        this.App.Data.AxisTests.SetInteger(rs, "VertDeg", deg);
        this.App.Data.AxisTests.SetInteger(rs, "VertMin", min);
        this.App.Data.AxisTests.SetDouble(rs, "VertSec", sec);
        this.App.Data.AxisTests.SetBoolean(rs, "Deleted", deleted);
        rs.Update();
        this.App.Data.CloseAndDispose(rs);
      }
    }

    /// <summary>
    /// A setup adds its station to the point list (as the OBS setup record does) and reads its
    /// remarks and observations.
    /// </summary>
    private void ReadSetup(XmlNode setup)
    {
      this.App.PBar_Increment();
      XmlNode point = this.SelectFirst(setup, "InstrumentPoint");
      string status = Property(setup, "status");

      int point_id = this.AddPoint(point, _Application.PointRoles.Measured, true, true);

      SqlCeResultSet rs = this.NewRow(this.App.Data.Setups.CreatePrimaryResultSet());
      this.App.Data.Setups.SetInteger(rs, "Calibration_ID", this.App.ActiveCalibrationID);
      this.App.Data.Setups.SetInteger(rs, "Point_ID", point_id);
      this.App.Data.Setups.SetDateTime(rs, "TimeStamp", this.ToDateTime(Attr(point, "timeStamp")));
      this.App.Data.Setups.SetDouble(rs, "InstrumentHeight", Attr(setup, "instrumentHeight"));
      this.App.Data.Setups.SetBoolean(rs, "Deleted", status == "deleted");
      this.App.Data.Setups.SetBoolean(rs, "Modified", status == "modified");
      rs.Update();
      this.App.ActiveSetupID = this.App.Data.Setups.GetString(rs, "ID");
      this.App.Data.CloseAndDispose(rs);

      this.ReadRemarks(setup, "", this.App.Data.Setups.TableID, this.App.ActiveSetupID, "-1");

      // The writer gives every reading its own RawObservation; the readings of one observation
      // follow each other with the same target point and route, and each repeats the remarks of
      // the observation, which are read only with its first reading.
      string observation_key = null;
      foreach (XmlNode observation in this.Select(setup, "RawObservation"))
      {
        XmlNode target = this.SelectFirst(observation, "TargetPoint");
        string key = Attr(target, "name") + "\t" + Property(observation, "routeName");
        if (key != observation_key)
        {
          observation_key = key;
          this.ReadObservation(observation, target);
        }
        this.ReadReading(observation);
      }
    }

    /// <summary>
    /// Adds the observation of a target point under the active setup, as the OBS "00" observation
    /// record does.
    /// </summary>
    private void ReadObservation(XmlNode observation, XmlNode target)
    {
      int point_id = this.AddPoint(target, _Application.PointRoles.Measured, true, true);

      SqlCeResultSet rs = this.NewRow(this.App.Data.Observations.CreatePrimaryResultSet());
      this.App.Data.Observations.SetInteger(rs, "Setup_ID", this.App.ActiveSetupID);
      this.App.Data.Observations.SetInteger(rs, "Point_ID", point_id);
      this.App.Data.Observations.SetString(rs, "RouteName", Property(observation, "routeName"));
      rs.Update();
      this.App.ActiveObservationID = this.App.Data.Observations.GetString(rs, "ID");
      this.App.Data.CloseAndDispose(rs);

      this.ReadRemarks(observation, "Observations", this.App.Data.Observations.TableID, this.App.ActiveObservationID, "-1");
    }

    /// <summary>
    /// One ObservationReadings row. Its Type (HVD, HD, HV, H, VD, D, SOR, SO or R) follows from
    /// the values present: angles and distance, station and offset, rod readings.
    /// </summary>
    private void ReadReading(XmlNode observation)
    {
      this.App.PBar_Increment();
      string h_angle = Attr(observation, "horizAngle");
      string v_angle = Attr(observation, "zenithAngle");
      string distance = Attr(observation, "slopeDistance");
      string distance_type = "S";
      if (distance == "")
      {
        distance = Attr(observation, "horizDistance");
        distance_type = (distance == "") ? "" : "H";
      }
      string station = Property(observation, "station");
      string offset = Property(observation, "offset");
      string upper = Property(observation, "upperHair");
      string middle = Property(observation, "middleHair");
      string lower = Property(observation, "lowerHair");
      string status = Property(observation, "status");

      // nCent is a left (-) or right (+) eccentricity, eCent a front (-) or back (+) one.
      string eccentric = Property(observation, "nCent");
      string orientation = "LR";
      if (eccentric == "")
      {
        eccentric = Property(observation, "eCent");
        orientation = "FB";
      }
      orientation = (eccentric == "") ? "" : orientation.Substring(eccentric.StartsWith("-") ? 0 : 1, 1);

      string type = "";
      if (h_angle != "") type += "H";
      if (v_angle != "") type += "V";
      if (distance != "") type += "D";
      if (station + offset != "") type += "SO";
      if (upper + middle + lower != "") type += "R";

      int deg, min;
      double sec;
      SqlCeResultSet rs = this.NewRow(this.App.Data.ObservationReadings.CreatePrimaryResultSet());
      this.App.Data.ObservationReadings.SetInteger(rs, "Observation_ID", this.App.ActiveObservationID);
      this.App.Data.ObservationReadings.SetString(rs, "Type", type);
      this.App.Data.ObservationReadings.SetDateTime(rs, "TimeStamp", this.ToDateTime(Attr(observation, "timeStamp")));
      this.App.Data.ObservationReadings.SetDouble(rs, "TargetHeight", Attr(observation, "targetHeight"));
      this.App.Data.ObservationReadings.SetDouble(rs, "EccentricDistance", eccentric.TrimStart('-'));
      this.App.Data.ObservationReadings.SetString(rs, "EccentricOrientation", orientation);
      this.App.Data.ObservationReadings.SetInteger(rs, "PositionNo", Attr(observation, "setID"));
      this.App.Data.ObservationReadings.SetString(rs, "TelescopeOrient", this.FaceFromLandXML(Attr(observation, "directFace")));
      if (h_angle != "")
      {
        this.AngleFromLandXML(h_angle, out deg, out min, out sec);
        this.App.Data.ObservationReadings.SetInteger(rs, "HorizDeg", deg);
        this.App.Data.ObservationReadings.SetInteger(rs, "HorizMin", min);
        this.App.Data.ObservationReadings.SetDouble(rs, "HorizSec", sec);
      }
      if (v_angle != "")
      {
        this.AngleFromLandXML(v_angle, out deg, out min, out sec);
        this.App.Data.ObservationReadings.SetInteger(rs, "VertDeg", deg);
        this.App.Data.ObservationReadings.SetInteger(rs, "VertMin", min);
        this.App.Data.ObservationReadings.SetDouble(rs, "VertSec", sec);
      }
      this.App.Data.ObservationReadings.SetDouble(rs, "Distance", distance);
      this.App.Data.ObservationReadings.SetString(rs, "DistanceType", distance_type);
      this.App.Data.ObservationReadings.SetDouble(rs, "Station", station);
      this.App.Data.ObservationReadings.SetDouble(rs, "Offset", offset);
      this.App.Data.ObservationReadings.SetDouble(rs, "UpperHair", upper);
      this.App.Data.ObservationReadings.SetDouble(rs, "MiddleHair", middle);
      this.App.Data.ObservationReadings.SetDouble(rs, "LowerHair", lower);
      this.App.Data.ObservationReadings.SetBoolean(rs, "Deleted", status == "deleted");
      this.App.Data.ObservationReadings.SetBoolean(rs, "Modified", status == "modified");
      rs.Update();
      this.App.ActiveReadingID = this.App.Data.ObservationReadings.GetString(rs, "ID");
      this.App.Data.CloseAndDispose(rs);

      this.ReadRemarks(observation, "ObservationReadings", this.App.Data.ObservationReadings.TableID, this.App.ActiveReadingID,
        this.App.Data.Observations.TableID + this.App.ActiveObservationID);
    }

    /// <summary>
    /// A chain of the active segment, as the OBS "F" records give it; the shorthand list is made
    /// again from the expanded list.
    /// </summary>
    private void ReadChain(XmlNode chain)
    {
      this.App.PBar_Increment();
      string chain_name = Attr(chain, "name");
      string attribute = this.FromLandXML(Property(chain, "DTMAttribute"), "Attribute", this.App.FormatMethods.DTMAttributeOSBtoLandXML);
      string zone = Property(chain, "zone");
      string feature_code = FeatureCode(Attr(chain, "code"), Attr(chain, "desc"));
      string expanded_list = Property(chain, "expandedList");

      SqlCeResultSet rs = this.NewRow(this.App.Data.Chains.CreatePrimaryResultSet());
      this.App.Data.Chains.SetInteger(rs, "Segment_ID", this.App.ActiveSegmentID);
      this.App.Data.Chains.SetString(rs, "Name", chain_name);
      this.App.Data.Chains.SetDouble(rs, "Station", Property(chain, "station"));
      this.App.Data.Chains.SetString(rs, "Attribute", attribute);
      this.App.Data.Chains.SetInteger(rs, "Zone", zone);
      this.App.Data.Chains.SetString(rs, "FeatureCode", feature_code);
      this.App.Data.Chains.SetString(rs, "Comment", this.FieldNote(chain));
      this.App.Data.Chains.SetString(rs, "ExpandedList", expanded_list);
      this.App.Data.Chains.SetString(rs, "ShorthandList", this.App.GetShorthandChainList(expanded_list));
      rs.Update();
      this.App.ActiveChainID = this.App.Data.Chains.GetString(rs, "ID");
      this.App.Data.CloseAndDispose(rs);

      this.App.AddChainName(chain_name);
      this.App.AddFeatureDefaultValues(feature_code, "C", chain_name, "", attribute, zone);
      this.ReadRemarks(chain, "", this.App.Data.Chains.TableID, this.App.ActiveChainID, "-1");
    }

    /// <summary>
    /// The first control point file takes the project name, the coordinate system and the units,
    /// as the CTL header and point records set them.
    /// </summary>
    private void ReadControlPointFile(XmlElement root)
    {
      XmlNode system = this.SelectFirst(root, "CoordinateSystem");
      string state_plane = Attr(system, "horizontalCoordinateSystemName");
      // The export spells out the zones 0901-0903; their code is read back from the name.
      Match zone = Regex.Match(state_plane, @"^NAD83 Florida State Plane Zone (\d{4}),");
      if (zone.Success) state_plane = zone.Groups[1].Value;

      SqlCeResultSet rs = this.FirstOrNewRow(this.App.Data.ControlPointFiles.CreatePrimaryResultSet());
      this.App.ActiveCTLFileID = this.App.Data.ControlPointFiles.GetString(rs, "ID");
      if (this.TakesValue(this.App.Data.ControlPointFiles.GetString(rs, "ProjectName")))
        this.App.Data.ControlPointFiles.SetString(rs, "ProjectName", Attr(this.SelectFirst(root, "Project"), "name"));
      if (this.TakesValue(this.App.Data.ControlPointFiles.GetString(rs, "StatePlaneCode")))
        this.App.Data.ControlPointFiles.SetString(rs, "StatePlaneCode", state_plane);
      if (this.TakesValue(this.App.Data.ControlPointFiles.GetString(rs, "NAD")))
        this.App.Data.ControlPointFiles.SetString(rs, "NAD", Attr(system, "horizontalDatum"));
      if (this.TakesValue(this.App.Data.ControlPointFiles.GetString(rs, "Units")))
        this.App.Data.ControlPointFiles.SetString(rs, "Units", (this.SelectFirst(root, "Units/Metric") != null) ? "M" : "F");
      if (this.TakesValue(this.App.Data.ControlPointFiles.GetString(rs, "NGVD")))
        this.App.Data.ControlPointFiles.SetString(rs, "NGVD", Attr(system, "verticalDatum"));
      rs.Update();
      this.App.Data.CloseAndDispose(rs);
    }

    /// <summary>
    /// One control point of the active control point file. When merging, a point already in the
    /// file keeps its stored coordinates and only empty ones are filled, as the CTL reader does.
    /// </summary>
    private void ReadControlPoint(XmlNode point)
    {
      this.App.PBar_Increment();
      int point_id = this.AddPoint(point, _Application.PointRoles.ControlPoint, this.Merge, false);

      string[] coordinates = point.InnerText.Split(' ');
      string[] values = new string[] {
        "X", coordinates[0], "Y", (coordinates.Length > 1) ? coordinates[1] : "", "Z", (coordinates.Length > 2) ? coordinates[2] : "",
        "ErrX", Attr(point, "northingStdError"), "ErrY", Attr(point, "eastingStdError"), "ErrZ", Attr(point, "elevationStdError") };

      SqlCeResultSet rs = this.App.Data.ControlPoints.CreateResultSet("IDX_Point_ID", point_id);
      if (!(rs.Read() && this.Merge))
        rs.Insert(rs.CreateRecord(), DbInsertOptions.PositionOnInsertedRow);
      if (this.App.Data.ControlPoints.GetString(rs, "CTLFile_ID") == "")
        this.App.Data.ControlPoints.SetInteger(rs, "CTLFile_ID", this.App.ActiveCTLFileID);
      if (this.App.Data.ControlPoints.GetString(rs, "Point_ID") == "")
        this.App.Data.ControlPoints.SetInteger(rs, "Point_ID", point_id);
      for (int i = 0; i < values.Length; i += 2)
      {
        if (this.App.Data.ControlPoints.GetString(rs, values[i]) == "")
          this.App.Data.ControlPoints.SetDouble(rs, values[i], values[i + 1]);
      }
      rs.Update();
      this.App.ActiveControlPointID = this.App.Data.ControlPoints.GetString(rs, "ID");
      this.App.Data.CloseAndDispose(rs);
    }

    /// <summary>
    /// Adds the remarks (Features with code "Remark") of one node for one table, referred to as
    /// table_id + row_id like the remarks of the OBS reader.
    /// </summary>
    private void ReadRemarks(XmlNode parent, string table_name, string table_id, string row_id, string parent_ref)
    {
      foreach (XmlNode remark in this.Select(parent, "Feature[@code='Remark']"))
      {
        if (Property(remark, "table", false) != table_name) continue;

        SqlCeResultSet rs = this.NewRow(this.App.Data.Remarks.CreatePrimaryResultSet());
        this.App.Data.Remarks.SetBoolean(rs, "OD99", Property(remark, "od99", false) == "true");
        this.App.Data.Remarks.SetString(rs, "RecordStatus", Property(remark, "recordStatus", false));
        this.App.Data.Remarks.SetInteger(rs, "XRef_Parent_ID", parent_ref);
        this.App.Data.Remarks.SetInteger(rs, "XRef_ID", table_id + row_id);
        this.App.Data.Remarks.SetDateTime(rs, "TimeStamp", this.ToDateTime(Property(remark, "timeStamp", false)));
        this.App.Data.Remarks.SetString(rs, "Comment", Property(remark, "comment", false));
        rs.Update();
        this.App.ActiveRemarkID = this.App.Data.Remarks.GetString(rs, "ID");
        this.App.Data.CloseAndDispose(rs);
      }
    }

    /// <summary>
    /// Adds a point node (InstrumentPoint, TargetPoint or CgPoint) to the point names and the
    /// point list and returns its PointList ID. The comment is the part of desc after the tab.
    /// Setup and target points are added as the OBS reader adds them (merged, and to chains being
    /// edited), control points as the CTL reader does.
    /// </summary>
    private int AddPoint(XmlNode point, string default_role, bool merge_into_existing, bool add_to_chains)
    {
      string[] desc = Attr(point, "desc").Split(new char[] { '\t' }, 2);
      int zone;

      _Application.PointAttributes pta = new _Application.PointAttributes();
      pta.point_name = Attr(point, "name");
      pta.ref_name = Attr(point, "pntRef");
      pta.point_geometry = this.FromLandXML(Attr(point, "pointGeometry"), "Geometry", this.App.FormatMethods.PointGeomOBStoLandXML);
      pta.dtm_attrib = this.FromLandXML(Attr(point, "DTMAttribute"), "Attribute", this.App.FormatMethods.DTMAttributeOSBtoLandXML);
      if (this.App.FormatMethods.IntTryParse(Attr(point, "zoneNumber"), out zone))
        pta.zone = zone;
      pta.feature_code = FeatureCode(Attr(point, "code"), desc[0]);
      pta.comment = (desc.Length > 1) ? desc[1] : "";
      pta.role = Default(Attr(point, "role"), default_role);

      this.App.AddPointName(pta.point_name);
      return this.App.AddPointListValue(pta, merge_into_existing, add_to_chains);
    }

    #endregion Reader

    #region Helpers

    private void SetNamespace(string namespace_uri)
    {
      this.NSManager = new XmlNamespaceManager(this.LandXMLDoc.NameTable);
      this.NSManager.AddNamespace("lx", namespace_uri);
    }

    /// <summary>
    /// The writer's paths name the LandXML elements without a namespace ("/LandXML/Survey[...]");
    /// each element name outside quotes gets the LandXML prefix.
    /// </summary>
    private string QualifyXPath(string xpath)
    {
      return Regex.Replace(xpath, @"'[^']*'|(?<=^|/)[A-Za-z]\w*",
        delegate(Match m) { return m.Value.StartsWith("'") ? m.Value : "lx:" + m.Value; });
    }

    private XmlElement SelectElement(string xpath)
    {
      return (XmlElement)this.LandXMLDoc.SelectSingleNode(this.QualifyXPath(xpath), this.NSManager);
    }

    private XmlNodeList Select(XmlNode context, string xpath)
    {
      return context.SelectNodes(this.QualifyXPath(xpath), this.NSManager);
    }

    private XmlNode SelectFirst(XmlNode context, string xpath)
    {
      return context.SelectSingleNode(this.QualifyXPath(xpath), this.NSManager);
    }

    private XmlElement AppendElement(XmlNode parent, string name)
    {
      return (XmlElement)parent.AppendChild(this.LandXMLDoc.CreateElement(name, this.NSManager.LookupNamespace("lx")));
    }

    /// <summary>
    /// Sets name/value pairs as attributes; empty values are left out.
    /// </summary>
    private void SetAttributes(XmlElement element, params string[] names_and_values)
    {
      for (int i = 0; i < names_and_values.Length; i += 2)
      {
        if (!String.IsNullOrEmpty(names_and_values[i + 1]))
          element.SetAttribute(names_and_values[i], names_and_values[i + 1]);
      }
    }

    /// <summary>
    /// Appends a Feature with code "EFB" holding a Property per non-empty label/value pair; with
    /// no value nothing is appended. Returns the Feature (or null).
    /// </summary>
    private XmlElement AppendProperties(XmlElement parent, params string[] labels_and_values)
    {
      XmlElement feature = null;
      for (int i = 0; i < labels_and_values.Length; i += 2)
      {
        if (String.IsNullOrEmpty(labels_and_values[i + 1])) continue;
        if (feature == null)
        {
          feature = this.AppendElement(parent, "Feature");
          feature.SetAttribute("code", "EFB");
        }
        this.SetAttributes(this.AppendElement(feature, "Property"), "label", labels_and_values[i], "value", labels_and_values[i + 1]);
      }
      return feature;
    }

    private void AppendFieldNote(XmlElement parent, string comment)
    {
      if (comment.Length > 0)
        this.AppendElement(parent, "FieldNote").InnerText = comment;
    }

    private void SetPointAttributes(XmlElement point, string point_name, string ref_name, string point_geom, string point_dtm_attribute, string zone, string code, string desc, string point_role, string timestamp)
    {
      this.SetAttributes(point, "name", point_name, "pntRef", ref_name, "code", code, "desc", desc,
        "pointGeometry", point_geom, "DTMAttribute", point_dtm_attribute, "zoneNumber", zone,
        "role", point_role, "timeStamp", timestamp);
    }

    private static string Attr(XmlNode node, string name)
    {
      return XmlHelper.GetAttributeValue(node, name);
    }

    private string Property(XmlNode node, string label)
    {
      return this.Property(node, label, true);
    }

    /// <summary>
    /// The value of an EFB property of node; remarks keep their values on the Feature itself.
    /// </summary>
    private string Property(XmlNode node, string label, bool efb_feature)
    {
      if (node == null) return "";
      string xpath = (efb_feature ? "Feature[@code='EFB']/" : "") + "Property[@label='" + label + "']";
      return Attr(this.SelectFirst(node, xpath), "value");
    }

    private string Personnel(XmlNode header, string role)
    {
      return (header == null) ? "" : Attr(this.SelectFirst(header, "Personnel[@role='" + role + "']"), "name");
    }

    private string FieldNote(XmlNode node)
    {
      XmlNode note = (node == null) ? null : this.SelectFirst(node, "FieldNote");
      return (note == null) ? "" : note.InnerText;
    }

    /// <summary>
    /// An unreadable time is taken as now, as the OBS reader does.
    /// </summary>
    private DateTime ToDateTime(string text)
    {
      DateTime value;
      if (!this.App.FormatMethods.DateTimeTryParse(text, out value))
        value = DateTime.Now;
      return value;
    }

    /// <summary>
    /// The OBS code whose LandXML form is landxml_value. The candidates are the codes the settings
    /// offer for the field (e.g. every HandheldForms .../Geometry list); a value none of them
    /// gives is kept as it is.
    /// </summary>
    private string FromLandXML(string landxml_value, string settings_field, Converter<string, string> to_landxml)
    {
      if (landxml_value == "") return "";
      foreach (XmlNode list in this.App.Settings_XML.SelectNodes("/EFBMetaData/HandheldForms/*/" + settings_field))
      {
        foreach (string code in list.InnerText.Split(','))
        {
          if (to_landxml(code) == landxml_value) return code;
        }
      }
      return landxml_value;
    }

    /// <summary>
    /// Splits an angle in the LandXML unit "decimal dd.mm.ss" (as AngleComponentsToDisplay writes
    /// it), for example "90.00105" gives 90, 0 and 10.5.
    /// </summary>
    private void AngleFromLandXML(string angle, out int deg, out int min, out double sec)
    {
      string[] parts = (angle + ".").Split('.');
      string fraction = parts[1].PadRight(5, '0');
      this.App.FormatMethods.DisplayAngleToComponents(
        parts[0] + " " + fraction.Substring(0, 2) + " " + fraction.Substring(2, 2) + "." + fraction.Substring(4),
        out deg, out min, out sec);
    }

    private string FaceFromLandXML(string direct_face)
    {
      return this.FromLandXML(direct_face, "TelescopeFace", this.App.FormatMethods.DirectFaceOBStoLandXML);
    }

    /// <summary>
    /// Joins code and description again as the feature code is stored: "TREE" and "OAK" give
    /// "TREE-OAK".
    /// </summary>
    private static string FeatureCode(string code, string desc)
    {
      return (desc == "") ? code : code + "-" + desc;
    }

    private static string Default(string value, string default_value)
    {
      return String.IsNullOrEmpty(value) ? default_value : value;
    }

    private bool TakesValue(string stored_value)
    {
      return !this.Merge || stored_value == "";
    }

    private SqlCeResultSet NewRow(SqlCeResultSet rs)
    {
      rs.Insert(rs.CreateRecord(), DbInsertOptions.PositionOnInsertedRow);
      return rs;
    }

    /// <summary>
    /// The result set on its first row, or on a new row when it has none.
    /// </summary>
    private SqlCeResultSet FirstOrNewRow(SqlCeResultSet rs)
    {
      return rs.Read() ? rs : this.NewRow(rs);
    }

    #endregion Helpers
  }
}
