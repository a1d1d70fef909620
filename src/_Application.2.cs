/*
 * Imports fixed-column survey text records into a SQL Server Compact database and then checks the
 * stored chain lists. Each handler reads a status character at column 1 and a two-character record
 * code at columns 2–3, then branches on that code. The handlers share "active" ID fields on the
 * instance, kept as strings with "" or "-1" meaning none. An observation 00 record creates a point
 * and an observation, and later reading and comment lines attach to it. A chain 00 record works
 * the same way for chain lines, and remarks attach to whichever table ActiveRemarkRefTable
 * currently names. CleanChainList walks all stored chains, compares each shorthand list with its
 * expanded list, logs mismatches to a file and writes a rebuilt expanded list back.
 */
namespace _Common.Survey
{
    using System;


    internal partial class _Application
    {
        /// <summary>
        /// Handles one observation-group line. Record 00 must come before 01–09 and 99, since those
        /// read ActiveObservationID or ActivePointListID, which only 00 sets here. The branches are
        /// separate if statements rather than else-if, but the codes are distinct, so at most one
        /// branch runs for a line. Any code outside 00–09 and 99 does nothing. Every Substring uses
        /// fixed offsets, so a line too short for a branch's columns makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void ProcessObservationRecord(string line)
        {
            // Column 1 is the record status. Only "D" and "M" matter below; they become the
            // Deleted and Modified flags on every inserted row, and any other value leaves both
            // false.
            string obsStatus = line.Substring(1, 1).Trim();
            // Columns 2–3 hold the record code that picks the branch.
            string obsRecord = line.Substring(2, 2).Trim();
            // Record 00 starts a new observation: it creates the point it targets, then the
            // observation row for the current setup.
            if(obsRecord == "00")
            {
                // Clears the active point first, so a 99 comment line arriving after a failed 00
                // finds no point rather than the previous one.
                this.ActivePointListID = "";
                // Both flags are per point. Every 00 resets them, and the first 99 comment line
                // for this point may turn appending off.
                this.OBSPointCommentCheck = true;
                this.OBSAppendCommentValue = true; // default action for adding comments is appending.
                // Point name is columns 5–12 and the reference name is columns 14–29. Each field
                // is trimmed, so padding spaces never reach the database.
                string point_name = line.Substring(5, 8).Trim();
                string ref_name = line.Substring(14, 16).Trim();
                string point_geometry = line.Substring(31, 1).Trim();
                string dtm_attrib = line.Substring(33, 1).Trim();
                string zone = line.Substring(34, 1).Trim();
                // The 18-character feature code field goes through OBSSeeCommentIn before it is
                // stored.
                string feature_code = this.OBSSeeCommentIn(line.Substring(36, 18).Trim());
                string route_name = line.Substring(61, 8).Trim();
                int iZone;
                _Application.PointAttributes attr = new _Application.PointAttributes();
                attr.point_name = point_name;
                attr.ref_name = ref_name;
                attr.point_geometry = point_geometry;
                attr.dtm_attrib = dtm_attrib;
                // If the zone column does not parse as an integer, attr.zone is never assigned and
                // keeps whatever default PointAttributes gives it.
                if(this.FormatMethods.IntTryParse(zone, out iZone))
                {
                    attr.zone = iZone;
                }
                attr.feature_code = feature_code;
                attr.comment = "";
                // Points created from observation lines are always tagged with the role
                // "measured".
                attr.role = "measured";
                this.AddPointName(point_name);
                // AddPointListValue returns the point's row ID. That ID is kept as a string
                // because the 99 branch reopens the point row by ID string.
                int point_id = this.AddPointListValue(attr, true);
                this.ActivePointListID = point_id.ToString();
                // A fresh result set is opened for each insert and closed right after, so no
                // result set stays open between lines.
                System.Data.SqlServerCe.SqlCeResultSet rsObservations = this.Data.Observations.CreatePrimaryResultSet();
                System.Data.SqlServerCe.SqlCeUpdatableRecord recObservations = rsObservations.CreateRecord();
                // Links the observation to the setup made active by an earlier setup record, and
                // to the point just added.
                this.Data.Observations.SetInteger(recObservations, "Setup_ID", this.ActiveSetupID);
                this.Data.Observations.SetInteger(recObservations, "Point_ID", point_id);
                this.Data.Observations.SetString(recObservations, "RouteName", route_name);
                this.Data.Observations.SetBoolean(recObservations, "Deleted", (obsStatus == "D"));
                this.Data.Observations.SetBoolean(recObservations, "Modified", (obsStatus == "M"));
                // Inserts the observation. The ID read next becomes ActiveObservationID, which
                // every reading record 01–09 uses as its Observation_ID.
                rsObservations.Insert(recObservations, System.Data.SqlServerCe.DbInsertOptions.KeepCurrentPosition);
                this.ActiveObservationID = this.Data.Observations.GetString(rsObservations, "ID");
                this.Data.CloseAndDispose(rsObservations);
            }
            // Record 01 holds horizontal angle, vertical angle and distance, and is stored with
            // Type "HVD". Records 02–06 reuse the same columns and store only a subset of these
            // field groups.
            if(obsRecord == "01")
            {
                //read
                string timestamp = line.Substring(5, 8).Trim();
                // Time is columns 5–12, target height 16–21 and eccentric distance 24–28. Angles
                // are split into degree, minute and second columns, for example horizontal degrees
                // at 37–39, minutes 41–42 and seconds 44–47.
                string height = line.Substring(16, 6).Trim();
                string eccent = line.Substring(24, 5).Trim();
                string eccent_orient = line.Substring(30, 1).Trim();
                string position = line.Substring(32, 2).Trim();
                string tscpt_orient = line.Substring(35, 1).Trim();
                string horiz_deg = line.Substring(37, 3).Trim();
                string horiz_min = line.Substring(41, 2).Trim();
                string horiz_sec = line.Substring(44, 4).Trim();
                string vert_deg = line.Substring(49, 3).Trim();
                string vert_min = line.Substring(53, 2).Trim();
                string vert_sec = line.Substring(56, 4).Trim();
                string dist = line.Substring(61, 9).Trim();
                string dist_type = line.Substring(71, 1).Trim();
                double dTemp = 0;
                // Seconds are parsed here, and the parsed double is what gets stored. Degrees,
                // minutes and the other numeric fields go to the Set methods as raw strings.
                this.FormatMethods.DoubleTryParse(horiz_sec, out dTemp);
                // Seconds above 59.9 are stored as zero. For example "60.0" becomes 0.0, while
                // "59.9" is kept as 59.9.
                if(dTemp > 59.9)
                {
                    dTemp = 0.0;
                }
                double dTemp2 = 0;
                this.FormatMethods.DoubleTryParse(vert_sec, out dTemp2);
                if(dTemp2 > 59.9)
                {
                    dTemp2 = 0.0;
                }
                // Reading times combine the calibration date string with this line's time field.
                // If that combined text does not parse, the current clock time is stored instead.
                DateTime dt = DateTime.Now;
                if(!this.FormatMethods.DateTimeTryParse(this.Calibration_Date_String + " " + timestamp, out dt))
                {
                    dt = DateTime.Now;
                }
                System.Data.SqlServerCe.SqlCeResultSet rsObservationReadings = this.Data.ObservationReadings.CreatePrimaryResultSet();
                System.Data.SqlServerCe.SqlCeUpdatableRecord recObservationReadings = rsObservationReadings.CreateRecord();
                // Every reading points at the observation from the most recent 00 line, so
                // readings that arrive before any 00 use whatever ActiveObservationID already
                // holds.
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "Observation_ID", this.ActiveObservationID);
                // The Type string records which group of fields this reading carries. Columns a
                // reading type does not use are simply never set on its record.
                this.Data.ObservationReadings.SetString(recObservationReadings, "Type", "HVD");
                this.Data.ObservationReadings.SetDateTime(recObservationReadings, "TimeStamp", dt);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "TargetHeight", height);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "EccentricDistance", eccent);
                this.Data.ObservationReadings.SetString(recObservationReadings, "EccentricOrientation", eccent_orient);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "PositionNo", position);
                this.Data.ObservationReadings.SetString(recObservationReadings, "TelescopeOrient", tscpt_orient);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "HorizDeg", horiz_deg);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "HorizMin", horiz_min);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "HorizSec", dTemp);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "VertDeg", vert_deg);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "VertMin", vert_min);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "VertSec", dTemp2);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "Distance", dist);
                this.Data.ObservationReadings.SetString(recObservationReadings, "DistanceType", dist_type);
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Deleted", (obsStatus == "D"));
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Modified", (obsStatus == "M"));
                rsObservationReadings.Insert(recObservationReadings, System.Data.SqlServerCe.DbInsertOptions.KeepCurrentPosition);
                // ActiveReadingID is remembered so ProcessRemarkRecord can attach remarks to this
                // reading.
                this.ActiveReadingID = this.Data.ObservationReadings.GetString(rsObservationReadings, "ID");
                this.Data.CloseAndDispose(rsObservationReadings);
            }
            // Record 02 matches 01 but has no vertical angle, and is stored with Type "HD".
            if(obsRecord == "02")
            {
                //read
                string timestamp = line.Substring(5, 8).Trim();
                string height = line.Substring(16, 6).Trim();
                string eccent = line.Substring(24, 5).Trim();
                string eccent_orient = line.Substring(30, 1).Trim();
                string position = line.Substring(32, 2).Trim();
                string tscpt_orient = line.Substring(35, 1).Trim();
                string horiz_deg = line.Substring(37, 3).Trim();
                string horiz_min = line.Substring(41, 2).Trim();
                string horiz_sec = line.Substring(44, 4).Trim();
                string dist = line.Substring(61, 9).Trim();
                string dist_type = line.Substring(71, 1).Trim();
                double dTemp = 0;
                this.FormatMethods.DoubleTryParse(horiz_sec, out dTemp);
                if(dTemp > 59.9)
                {
                    dTemp = 0.0;
                }
                DateTime dt = DateTime.Now;
                if(!this.FormatMethods.DateTimeTryParse(this.Calibration_Date_String + " " + timestamp, out dt))
                {
                    dt = DateTime.Now;
                }
                System.Data.SqlServerCe.SqlCeResultSet rsObservationReadings = this.Data.ObservationReadings.CreatePrimaryResultSet();
                System.Data.SqlServerCe.SqlCeUpdatableRecord recObservationReadings = rsObservationReadings.CreateRecord();
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "Observation_ID", this.ActiveObservationID);
                this.Data.ObservationReadings.SetString(recObservationReadings, "Type", "HD");
                this.Data.ObservationReadings.SetDateTime(recObservationReadings, "TimeStamp", dt);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "TargetHeight", height);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "EccentricDistance", eccent);
                this.Data.ObservationReadings.SetString(recObservationReadings, "EccentricOrientation", eccent_orient);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "PositionNo", position);
                this.Data.ObservationReadings.SetString(recObservationReadings, "TelescopeOrient", tscpt_orient);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "HorizDeg", horiz_deg);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "HorizMin", horiz_min);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "HorizSec", dTemp);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "Distance", dist);
                this.Data.ObservationReadings.SetString(recObservationReadings, "DistanceType", dist_type);
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Deleted", (obsStatus == "D"));
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Modified", (obsStatus == "M"));
                rsObservationReadings.Insert(recObservationReadings, System.Data.SqlServerCe.DbInsertOptions.KeepCurrentPosition);
                this.ActiveReadingID = this.Data.ObservationReadings.GetString(rsObservationReadings, "ID");
                this.Data.CloseAndDispose(rsObservationReadings);
            }
            // Record 03 stores horizontal and vertical angles without distance or eccentricity,
            // with Type "HV". It applies the same 59.9-second rule to both angles.
            if(obsRecord == "03")
            {
                //read
                string timestamp = line.Substring(5, 8).Trim();
                string height = line.Substring(16, 6).Trim();
                string position = line.Substring(32, 2).Trim();
                string tscpt_orient = line.Substring(35, 1).Trim();
                string horiz_deg = line.Substring(37, 3).Trim();
                string horiz_min = line.Substring(41, 2).Trim();
                string horiz_sec = line.Substring(44, 4).Trim();
                string vert_deg = line.Substring(49, 3).Trim();
                string vert_min = line.Substring(53, 2).Trim();
                string vert_sec = line.Substring(56, 4).Trim();
                double dTemp = 0;
                this.FormatMethods.DoubleTryParse(horiz_sec, out dTemp);
                if(dTemp > 59.9)
                {
                    dTemp = 0.0;
                }
                double dTemp2 = 0;
                this.FormatMethods.DoubleTryParse(vert_sec, out dTemp2);
                if(dTemp2 > 59.9)
                {
                    dTemp2 = 0.0;
                }
                DateTime dt = DateTime.Now;
                if(!this.FormatMethods.DateTimeTryParse(this.Calibration_Date_String + " " + timestamp, out dt))
                {
                    dt = DateTime.Now;
                }
                System.Data.SqlServerCe.SqlCeResultSet rsObservationReadings = this.Data.ObservationReadings.CreatePrimaryResultSet();
                System.Data.SqlServerCe.SqlCeUpdatableRecord recObservationReadings = rsObservationReadings.CreateRecord();
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "Observation_ID", this.ActiveObservationID);
                this.Data.ObservationReadings.SetString(recObservationReadings, "Type", "HV");
                this.Data.ObservationReadings.SetDateTime(recObservationReadings, "TimeStamp", dt);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "TargetHeight", height);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "PositionNo", position);
                this.Data.ObservationReadings.SetString(recObservationReadings, "TelescopeOrient", tscpt_orient);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "HorizDeg", horiz_deg);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "HorizMin", horiz_min);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "HorizSec", dTemp);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "VertDeg", vert_deg);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "VertMin", vert_min);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "VertSec", dTemp2);
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Deleted", (obsStatus == "D"));
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Modified", (obsStatus == "M"));
                rsObservationReadings.Insert(recObservationReadings, System.Data.SqlServerCe.DbInsertOptions.KeepCurrentPosition);
                this.ActiveReadingID = this.Data.ObservationReadings.GetString(rsObservationReadings, "ID");
                this.Data.CloseAndDispose(rsObservationReadings);
            }
            // Record 04 stores only the horizontal angle, with Type "H".
            if(obsRecord == "04")
            {
                //read
                string timestamp = line.Substring(5, 8).Trim();
                string height = line.Substring(16, 6).Trim();
                string position = line.Substring(32, 2).Trim();
                string tscpt_orient = line.Substring(35, 1).Trim();
                string horiz_deg = line.Substring(37, 3).Trim();
                string horiz_min = line.Substring(41, 2).Trim();
                string horiz_sec = line.Substring(44, 4).Trim();
                double dTemp = 0;
                this.FormatMethods.DoubleTryParse(horiz_sec, out dTemp);
                if(dTemp > 59.9)
                {
                    dTemp = 0.0;
                }
                DateTime dt = DateTime.Now;
                if(!this.FormatMethods.DateTimeTryParse(this.Calibration_Date_String + " " + timestamp, out dt))
                {
                    dt = DateTime.Now;
                }
                System.Data.SqlServerCe.SqlCeResultSet rsObservationReadings = this.Data.ObservationReadings.CreatePrimaryResultSet();
                System.Data.SqlServerCe.SqlCeUpdatableRecord recObservationReadings = rsObservationReadings.CreateRecord();
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "Observation_ID", this.ActiveObservationID);
                this.Data.ObservationReadings.SetString(recObservationReadings, "Type", "H");
                this.Data.ObservationReadings.SetDateTime(recObservationReadings, "TimeStamp", dt);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "TargetHeight", height);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "PositionNo", position);
                this.Data.ObservationReadings.SetString(recObservationReadings, "TelescopeOrient", tscpt_orient);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "HorizDeg", horiz_deg);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "HorizMin", horiz_min);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "HorizSec", dTemp);
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Deleted", (obsStatus == "D"));
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Modified", (obsStatus == "M"));
                rsObservationReadings.Insert(recObservationReadings, System.Data.SqlServerCe.DbInsertOptions.KeepCurrentPosition);
                this.ActiveReadingID = this.Data.ObservationReadings.GetString(rsObservationReadings, "ID");
                this.Data.CloseAndDispose(rsObservationReadings);
            }
            // Record 05 stores vertical angle and distance, with Type "VD". Here dTemp holds the
            // vertical seconds, not horizontal seconds as in the other branches.
            if(obsRecord == "05")
            {
                //read
                string timestamp = line.Substring(5, 8).Trim();
                string height = line.Substring(16, 6).Trim();
                string position = line.Substring(32, 2).Trim();
                string tscpt_orient = line.Substring(35, 1).Trim();
                string vert_deg = line.Substring(49, 3).Trim();
                string vert_min = line.Substring(53, 2).Trim();
                string vert_sec = line.Substring(56, 4).Trim();
                string dist = line.Substring(61, 9).Trim();
                string dist_type = line.Substring(71, 1).Trim();
                double dTemp = 0;
                this.FormatMethods.DoubleTryParse(vert_sec, out dTemp);
                if(dTemp > 59.9)
                {
                    dTemp = 0.0;
                }
                DateTime dt = DateTime.Now;
                if(!this.FormatMethods.DateTimeTryParse(this.Calibration_Date_String + " " + timestamp, out dt))
                {
                    dt = DateTime.Now;
                }
                System.Data.SqlServerCe.SqlCeResultSet rsObservationReadings = this.Data.ObservationReadings.CreatePrimaryResultSet();
                System.Data.SqlServerCe.SqlCeUpdatableRecord recObservationReadings = rsObservationReadings.CreateRecord();
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "Observation_ID", this.ActiveObservationID);
                this.Data.ObservationReadings.SetString(recObservationReadings, "Type", "VD");
                this.Data.ObservationReadings.SetDateTime(recObservationReadings, "TimeStamp", dt);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "TargetHeight", height);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "PositionNo", position);
                this.Data.ObservationReadings.SetString(recObservationReadings, "TelescopeOrient", tscpt_orient);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "VertDeg", vert_deg);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "VertMin", vert_min);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "VertSec", dTemp);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "Distance", dist);
                this.Data.ObservationReadings.SetString(recObservationReadings, "DistanceType", dist_type);
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Deleted", (obsStatus == "D"));
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Modified", (obsStatus == "M"));
                rsObservationReadings.Insert(recObservationReadings, System.Data.SqlServerCe.DbInsertOptions.KeepCurrentPosition);
                this.ActiveReadingID = this.Data.ObservationReadings.GetString(rsObservationReadings, "ID");
                this.Data.CloseAndDispose(rsObservationReadings);
            }
            // Record 06 stores distance only, with Type "D", so it has no seconds clamping.
            if(obsRecord == "06")
            {
                //read
                string timestamp = line.Substring(5, 8).Trim();
                string height = line.Substring(16, 6).Trim();
                string position = line.Substring(32, 2).Trim();
                string tscpt_orient = line.Substring(35, 1).Trim();
                string dist = line.Substring(61, 9).Trim();
                string dist_type = line.Substring(71, 1).Trim();
                DateTime dt = DateTime.Now;
                if(!this.FormatMethods.DateTimeTryParse(this.Calibration_Date_String + " " + timestamp, out dt))
                {
                    dt = DateTime.Now;
                }
                System.Data.SqlServerCe.SqlCeResultSet rsObservationReadings = this.Data.ObservationReadings.CreatePrimaryResultSet();
                System.Data.SqlServerCe.SqlCeUpdatableRecord recObservationReadings = rsObservationReadings.CreateRecord();
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "Observation_ID", this.ActiveObservationID);
                this.Data.ObservationReadings.SetString(recObservationReadings, "Type", "D");
                this.Data.ObservationReadings.SetDateTime(recObservationReadings, "TimeStamp", dt);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "TargetHeight", height);
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "PositionNo", position);
                this.Data.ObservationReadings.SetString(recObservationReadings, "TelescopeOrient", tscpt_orient);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "Distance", dist);
                this.Data.ObservationReadings.SetString(recObservationReadings, "DistanceType", dist_type);
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Deleted", (obsStatus == "D"));
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Modified", (obsStatus == "M"));
                rsObservationReadings.Insert(recObservationReadings, System.Data.SqlServerCe.DbInsertOptions.KeepCurrentPosition);
                this.ActiveReadingID = this.Data.ObservationReadings.GetString(rsObservationReadings, "ID");
                this.Data.CloseAndDispose(rsObservationReadings);
            }
            // Record 07 uses its own layout: station at columns 16–24, offset at 26–32, and three
            // hair readings of six characters at 59, 66 and 73. It is stored with Type "SOR".
            if(obsRecord == "07")
            {
                //read
                string timestamp = line.Substring(5, 8).Trim();
                string sor_station = line.Substring(16, 9).Trim();
                string sor_offset = line.Substring(26, 7).Trim();
                string sor_upper = line.Substring(59, 6).Trim();
                string sor_middle = line.Substring(66, 6).Trim();
                string sor_lower = line.Substring(73, 6).Trim();
                DateTime dt = DateTime.Now;
                if(!this.FormatMethods.DateTimeTryParse(this.Calibration_Date_String + " " + timestamp, out dt))
                {
                    dt = DateTime.Now;
                }
                System.Data.SqlServerCe.SqlCeResultSet rsObservationReadings = this.Data.ObservationReadings.CreatePrimaryResultSet();
                System.Data.SqlServerCe.SqlCeUpdatableRecord recObservationReadings = rsObservationReadings.CreateRecord();
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "Observation_ID", this.ActiveObservationID);
                this.Data.ObservationReadings.SetString(recObservationReadings, "Type", "SOR");
                this.Data.ObservationReadings.SetDateTime(recObservationReadings, "TimeStamp", dt);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "Station", sor_station);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "Offset", sor_offset);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "UpperHair", sor_upper);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "MiddleHair", sor_middle);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "LowerHair", sor_lower);
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Deleted", (obsStatus == "D"));
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Modified", (obsStatus == "M"));
                rsObservationReadings.Insert(recObservationReadings, System.Data.SqlServerCe.DbInsertOptions.KeepCurrentPosition);
                this.ActiveReadingID = this.Data.ObservationReadings.GetString(rsObservationReadings, "ID");
                this.Data.CloseAndDispose(rsObservationReadings);
            }
            // Record 08 keeps only the station and offset columns of the 07 layout, with Type
            // "SO".
            if(obsRecord == "08")
            {
                //read
                string timestamp = line.Substring(5, 8).Trim();
                string sot_station = line.Substring(16, 9).Trim();
                string sot_offset = line.Substring(26, 7).Trim();
                DateTime dt = DateTime.Now;
                if(!this.FormatMethods.DateTimeTryParse(this.Calibration_Date_String + " " + timestamp, out dt))
                {
                    dt = DateTime.Now;
                }
                System.Data.SqlServerCe.SqlCeResultSet rsObservationReadings = this.Data.ObservationReadings.CreatePrimaryResultSet();
                System.Data.SqlServerCe.SqlCeUpdatableRecord recObservationReadings = rsObservationReadings.CreateRecord();
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "Observation_ID", this.ActiveObservationID);
                this.Data.ObservationReadings.SetString(recObservationReadings, "Type", "SO");
                this.Data.ObservationReadings.SetDateTime(recObservationReadings, "TimeStamp", dt);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "Station", sot_station);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "Offset", sot_offset);
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Deleted", (obsStatus == "D"));
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Modified", (obsStatus == "M"));
                rsObservationReadings.Insert(recObservationReadings, System.Data.SqlServerCe.DbInsertOptions.KeepCurrentPosition);
                this.ActiveReadingID = this.Data.ObservationReadings.GetString(rsObservationReadings, "ID");
                this.Data.CloseAndDispose(rsObservationReadings);
            }
            // Record 09 keeps only the three hair readings of the 07 layout, with Type "R".
            if(obsRecord == "09")
            {
                //read
                string timestamp = line.Substring(5, 8).Trim();
                string sr_upper = line.Substring(59, 6).Trim();
                string sr_middle = line.Substring(66, 6).Trim();
                string sr_lower = line.Substring(73, 6).Trim();
                DateTime dt = DateTime.Now;
                if(!this.FormatMethods.DateTimeTryParse(this.Calibration_Date_String + " " + timestamp, out dt))
                {
                    dt = DateTime.Now;
                }
                System.Data.SqlServerCe.SqlCeResultSet rsObservationReadings = this.Data.ObservationReadings.CreatePrimaryResultSet();
                System.Data.SqlServerCe.SqlCeUpdatableRecord recObservationReadings = rsObservationReadings.CreateRecord();
                this.Data.ObservationReadings.SetInteger(recObservationReadings, "Observation_ID", this.ActiveObservationID);
                this.Data.ObservationReadings.SetString(recObservationReadings, "Type", "R");
                this.Data.ObservationReadings.SetDateTime(recObservationReadings, "TimeStamp", dt);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "UpperHair", sr_upper);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "MiddleHair", sr_middle);
                this.Data.ObservationReadings.SetDouble(recObservationReadings, "LowerHair", sr_lower);
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Deleted", (obsStatus == "D"));
                this.Data.ObservationReadings.SetBoolean(recObservationReadings, "Modified", (obsStatus == "M"));
                rsObservationReadings.Insert(recObservationReadings, System.Data.SqlServerCe.DbInsertOptions.KeepCurrentPosition);
                this.ActiveReadingID = this.Data.ObservationReadings.GetString(rsObservationReadings, "ID");
                this.Data.CloseAndDispose(rsObservationReadings);
            }
            // Record 99 adds comment text to the point of the current observation rather than
            // creating a row.
            if(obsRecord == "99")
            {
                // Returns if no point is active: either no 00 line has been seen, or the last 00
                // has not yet finished adding its point.
                if(this.ActivePointListID == "" || this.ActivePointListID == "-1")
                    return;
                // The comment is everything from column 5 to the end of the line. A blank comment
                // is ignored, so it never flips the first-comment check below.
                string ShortHand = line.Substring(5).Trim();
                if(ShortHand == "")
                    return;
                // Opens the single point-list row for the active point. If no such row is read,
                // nothing is changed.
                System.Data.SqlServerCe.SqlCeResultSet rsPoints = this.Data.PointList.CreatePrimaryResultSet(this.ActivePointListID);
                if(this.Data.Read(rsPoints))
                {
                    string strCurrComment = this.Data.PointList.GetString(rsPoints, "Comment");
                    // Runs only on the first non-blank comment line after a 00. If the point
                    // already had a comment then, appending is turned off for every later 99 line
                    // of this observation until the next 00.
                    if(this.OBSPointCommentCheck)
                    {
                        this.OBSPointCommentCheck = false;
                        if(strCurrComment != "")
                        {
                            this.OBSAppendCommentValue = false;
                        }
                    }
                    if(this.OBSAppendCommentValue)
                    {
                        if(strCurrComment != "")
                        {
                            // Example: the stored comment is "A" and the line has "B", so the new
                            // comment is "A B". With an empty stored comment it is just "B", with
                            // no leading space.
                            ShortHand = strCurrComment + " " + ShortHand;
                        }
                        this.Data.PointList.SetString(rsPoints, "Comment", ShortHand);
                        rsPoints.Update();
                    }
                    // The result set is closed only inside the successful read branch.
                    this.Data.CloseAndDispose(rsPoints);
                }
            }
        }

        /// <summary>
        /// Handles one chain-group line. Record 00 creates a chain row under the active segment and
        /// makes it the active chain. Records 01, 02 and 99 then extend that row's text columns, so
        /// they depend on a prior 00. They return early when ActiveChainID is "" or "-1".
        /// </summary>
        private void ProcessChainRecord(string line)
        {
            string obsStatus = line.Substring(1, 1).Trim();
            string obsRecord = line.Substring(2, 2).Trim();
            // Chain 00 layout: name at columns 5–12, station at 16–24, attribute at 33, zone at
            // 34, and feature code at 36–53.
            if(obsRecord == "00")
            {
                //read
                string chain_name = line.Substring(5, 8).Trim();
                string chain_station = line.Substring(16, 9).Trim();
                string chain_attrib = line.Substring(33, 1).Trim();
                string chain_zone = line.Substring(34, 1).Trim();
                string feature_code = this.OBSSeeCommentIn(line.Substring(36, 18).Trim());
                System.Data.SqlServerCe.SqlCeResultSet rsData = this.Data.Chains.CreatePrimaryResultSet();
                System.Data.SqlServerCe.SqlCeUpdatableRecord recData = rsData.CreateRecord();
                // The chain belongs to the segment made active by an earlier segment record.
                this.Data.Chains.SetInteger(recData, "Segment_ID", this.ActiveSegmentID);
                this.Data.Chains.SetString(recData, "Name", chain_name);
                this.Data.Chains.SetDouble(recData, "Station", chain_station);
                this.Data.Chains.SetString(recData, "Attribute", chain_attrib);
                this.Data.Chains.SetInteger(recData, "Zone", chain_zone);
                this.Data.Chains.SetString(recData, "FeatureCode", feature_code);
                rsData.Insert(recData, System.Data.SqlServerCe.DbInsertOptions.KeepCurrentPosition);
                // Saved so the following 01, 02 and 99 lines, and remarks aimed at the Chains
                // table, reach this row.
                this.ActiveChainID = this.Data.Chains.GetString(rsData, "ID");
                this.Data.CloseAndDispose(rsData);
                // Registers the name and feature defaults only after the row is inserted. They use
                // the raw attribute and zone strings with the kind marker "C" and an empty fourth
                // argument.
                this.AddChainName(chain_name);
                this.AddFeatureDefaultValues(feature_code, "C", chain_name, "", chain_attrib, chain_zone);
            }
            // Record 01 carries part of the chain's shorthand list. Long lists span several 01
            // lines, which are joined in order.
            if(obsRecord == "01")
            {
                if(this.ActiveChainID == "" || this.ActiveChainID == "-1")
                    return;
                string ShortHand = line.Substring(5).Trim();
                System.Data.SqlServerCe.SqlCeResultSet rsChains = this.Data.Chains.CreatePrimaryResultSet(this.ActiveChainID);
                if(this.Data.Read(rsChains))
                {
                    // Pieces are concatenated with no separator. For example "1-5," followed by
                    // "7" becomes "1-5,7", so any delimiter must already be in the line text.
                    ShortHand = this.Data.Chains.GetString(rsChains, "ShorthandList") + ShortHand;
                    this.Data.Chains.SetString(rsChains, "ShorthandList", ShortHand);
                    rsChains.Update();
                    this.Data.CloseAndDispose(rsChains);
                }
            }
            // Record 02 builds the ExpandedList column the same way 01 builds ShorthandList:
            // trimmed pieces joined directly.
            if(obsRecord == "02")
            {
                if(this.ActiveChainID == "" || this.ActiveChainID == "-1")
                    return;
                string ExpandedList = line.Substring(5).Trim();
                System.Data.SqlServerCe.SqlCeResultSet rsChains = this.Data.Chains.CreatePrimaryResultSet(this.ActiveChainID);
                if(this.Data.Read(rsChains))
                {
                    ExpandedList = this.Data.Chains.GetString(rsChains, "ExpandedList") + ExpandedList;
                    this.Data.Chains.SetString(rsChains, "ExpandedList", ExpandedList);
                    rsChains.Update();
                    this.Data.CloseAndDispose(rsChains);
                }
            }
            // Record 99 adds to the chain comment. The existing comment and a single space always
            // come before the new text, even when the existing comment is empty.
            if(obsRecord == "99")
            {
                if(this.ActiveChainID == "" || this.ActiveChainID == "-1")
                    return;
                string ShortHand = line.Substring(5).Trim();
                System.Data.SqlServerCe.SqlCeResultSet rsChains = this.Data.Chains.CreatePrimaryResultSet(this.ActiveChainID);
                if(this.Data.Read(rsChains))
                {
                    ShortHand = this.Data.Chains.GetString(rsChains, "Comment") + " " + ShortHand;
                    this.Data.Chains.SetString(rsChains, "Comment", ShortHand);
                    rsChains.Update();
                    this.Data.CloseAndDispose(rsChains);
                }
            }
        }

        /// <summary>
        /// Handles one remark line and attaches it to the entity named by ActiveRemarkRefTable,
        /// using the matching active ID for that entity. Records 00 and other codes create a new
        /// remark row. A 99 line normally extends the current remark, and section marker texts
        /// delete it. A line starting "OD99" is flagged as such and may be retargeted from readings
        /// to their observation.
        /// </summary>
        private void ProcessRemarkRecord(string line)
        {
            string obsStatus = line.Substring(1, 1).Trim();
            string obsRecord = line.Substring(2, 2).Trim();
            // These hold the reference values while an OD99 remark is temporarily retargeted, so
            // they can be restored afterwards.
            string oldParentTable = "";
            string oldParentID = "";
            string oldTable = "";
            string oldID = "";
            // A line whose code characters read "99" after "OD" gets the whole prefix as its
            // record code, so it skips the 99 append branch and always creates its own remark row.
            if(line.StartsWith("OD99"))
            {
                obsRecord = "OD99";
            }
            // Each branch copies the current active ID of the named table into ActiveRemarkRefID.
            // Only readings carry a parent, and the others use "" with "-1".
            if(this.ActiveRemarkRefTable == this.Data.Segments.TableID)
            {
                this.ActiveRemarkRefParentTable = "";
                this.ActiveRemarkRefParentID = "-1";
                this.ActiveRemarkRefID = this.ActiveSegmentID;
            }
            else if(this.ActiveRemarkRefTable == this.Data.Calibrations.TableID)
            {
                this.ActiveRemarkRefParentTable = "";
                this.ActiveRemarkRefParentID = "-1";
                this.ActiveRemarkRefID = this.ActiveCalibrationID;
            }
            else if(this.ActiveRemarkRefTable == this.Data.Setups.TableID)
            {
                this.ActiveRemarkRefParentTable = "";
                this.ActiveRemarkRefParentID = "-1";
                this.ActiveRemarkRefID = this.ActiveSetupID;
            }
            else if(this.ActiveRemarkRefTable == this.Data.ObservationReadings.TableID)
            {
                // Reading remarks record the observation as parent, because reading IDs are
                // meaningful only within their observation.
                this.ActiveRemarkRefParentTable = this.Data.Observations.TableID;
                this.ActiveRemarkRefParentID = this.ActiveObservationID;
                this.ActiveRemarkRefID = this.ActiveReadingID;
                // When no reading is active, an OD99 remark is attached to the observation itself:
                // the table becomes Observations and the parent is cleared. The previous four
                // reference values are saved first.
                if(obsRecord == "OD99" && this.ActiveReadingID == "-1")
                {
                    oldParentTable = this.ActiveRemarkRefParentTable;
                    oldParentID = this.ActiveRemarkRefParentID;
                    oldTable = this.ActiveRemarkRefTable;
                    oldID = this.ActiveRemarkRefID;
                    this.ActiveRemarkRefParentTable = "";
                    this.ActiveRemarkRefParentID = "-1";
                    this.ActiveRemarkRefTable = this.Data.Observations.TableID;
                    this.ActiveRemarkRefID = this.ActiveObservationID;
                }
            }
            else if(this.ActiveRemarkRefTable == this.Data.Chains.TableID)
            {
                this.ActiveRemarkRefParentTable = "";
                this.ActiveRemarkRefParentID = "-1";
                this.ActiveRemarkRefID = this.ActiveChainID;
            }
            if(obsRecord == "99")
            {
                if(this.ActiveRemarkID != "" || this.ActiveRemarkID != "-1")
                {
                    // tBool marks the six section marker texts. Those remove the remark being
                    // built instead of being appended to it.
                    bool tBool = false;
                    string strRemarkAppendText = line.Substring(5).Trim();
                    if(strRemarkAppendText == "CHAIN DATA STARTS HERE")
                        tBool = true;
                    if(strRemarkAppendText == "CHAIN DATA ENDS HERE")
                        tBool = true;
                    if(strRemarkAppendText == "PREFIX DATA STARTS HERE")
                        tBool = true;
                    if(strRemarkAppendText == "PREFIX DATA ENDS HERE")
                        tBool = true;
                    if(strRemarkAppendText == "TAPE OBSERVATION DATA STARTS HERE")
                    {
                        tBool = true;
                        // The tape-observation start marker also raises
                        // TapingCalibrationReadOBS_Ready for code outside this method.
                        this.TapingCalibrationReadOBS_Ready = true;
                    }
                    if(strRemarkAppendText == "TAPE OBSERVATION DATA ENDS HERE")
                        tBool = true;
                    // Reopens the remark that the last 00 or other remark line created.
                    System.Data.SqlServerCe.SqlCeResultSet rsRemark = this.Data.Remarks.CreatePrimaryResultSet(this.ActiveRemarkID);
                    if(this.Data.Read(rsRemark))
                    {
                        if(tBool)
                        {
                            // Deleting the row and setting ActiveRemarkID to "-1" means a
                            // following 99 line finds no row and falls through to create a new
                            // remark.
                            rsRemark.Delete();
                            this.ActiveRemarkID = "-1";
                        }
                        else
                        {
                            // Appended text is joined with one space, so "A" followed by "B" gives
                            // "A B".
                            strRemarkAppendText = this.Data.Remarks.GetString(rsRemark, "Comment") + " " + strRemarkAppendText;
                            this.Data.Remarks.SetString(rsRemark, "Comment", strRemarkAppendText);
                            rsRemark.Update();
                        }
                        this.Data.CloseAndDispose(rsRemark);
                        // Once the existing remark is updated or deleted, no new row is created
                        // for this line.
                        return;
                    }
                    else
                    {
                        // When the remark row cannot be read, a marker line is dropped. Plain text
                        // continues below and becomes a new remark row.
                        this.Data.CloseAndDispose(rsRemark);
                        if(tBool)
                        {
                            this.ActiveRemarkID = "-1";
                            return;
                        }
                    }
                }
            }
            // Only record 00 carries a date and time. Every other remark row is stamped with the
            // current time and has the line text as its comment.
            DateTime remarkDT = System.DateTime.Now;
            string remark = "";
            if(obsRecord == "00")
            {
                // Remark 00 layout: time at columns 5–12 and its own date at 14–21, unlike
                // readings, which use the calibration date. If the pair does not parse, the
                // current time is used and the comment stays empty.
                string strRemarkTime = line.Substring(5, 8).Trim();
                string strRemarkDate = line.Substring(14, 8).Trim();
                if(!this.FormatMethods.DateTimeTryParse(strRemarkDate + " " + strRemarkTime, out remarkDT))
                {
                    remarkDT = System.DateTime.Now;
                }
            }
            else
            {
                remark = line.Substring(5).Trim();
            }
            // With no reference table set, nothing is stored and ActiveRemarkID keeps its previous
            // value.
            if(this.ActiveRemarkRefTable.Length > 0)
            {
                System.Data.SqlServerCe.SqlCeResultSet rsRemark = this.Data.Remarks.CreatePrimaryResultSet();
                System.Data.SqlServerCe.SqlCeUpdatableRecord recRemark = rsRemark.CreateRecord();
                this.Data.Remarks.SetBoolean(recRemark, "OD99", (obsRecord == "OD99"));
                this.Data.Remarks.SetString(recRemark, "RecordStatus", obsStatus);
                // Cross references are the table ID string followed by the row ID. For a remark
                // with no parent this is "" followed by "-1", so it stores "-1".
                this.Data.Remarks.SetInteger(recRemark, "XRef_Parent_ID", this.ActiveRemarkRefParentTable + this.ActiveRemarkRefParentID);
                this.Data.Remarks.SetInteger(recRemark, "XRef_ID", this.ActiveRemarkRefTable + this.ActiveRemarkRefID);
                this.Data.Remarks.SetDateTime(recRemark, "TimeStamp", remarkDT);
                this.Data.Remarks.SetString(recRemark, "Comment", remark);
                rsRemark.Insert(recRemark, System.Data.SqlServerCe.DbInsertOptions.KeepCurrentPosition);
                // The new row becomes the active remark, so later 99 lines extend it.
                this.ActiveRemarkID = this.Data.Remarks.GetString(rsRemark, "ID");
                this.Data.CloseAndDispose(rsRemark);
            }
            // Copies the four saved values back into the reference fields when this combination
            // holds. The saved values are empty strings unless the OD99 swap above ran.
            if(obsRecord == "OD99" && this.ActiveRemarkRefTable == this.Data.ObservationReadings.TableID && this.ActiveReadingID == "-1")
            {
                this.ActiveRemarkRefParentTable = oldParentTable;
                this.ActiveRemarkRefParentID = oldParentID;
                this.ActiveRemarkRefTable = oldTable;
                this.ActiveRemarkRefID = oldID;
            }
        }

        /// <summary>
        /// Reconciles every stored chain's ExpandedList with its ShorthandList. Both lists are
        /// expanded through GetExpandedChainList and compared; each row is then written back with
        /// an expanded list. Returns true when at least one mismatch was logged to chain_log_path.
        /// </summary>
        private bool CleanChainList(string chain_log_path)
        {
            // banner records whether the log header has been written. It also serves as the return
            // value, telling the caller that mismatches were logged.
            bool banner = false;
            System.Data.SqlServerCe.SqlCeResultSet rsChain = null;
            try
            {
                rsChain = this.Data.Chains.CreatePrimaryResultSet();
                if(rsChain != null)
                {
                    // The result set is used as a DbDataReader to step through every chain row.
                    // Each row is updated in place while positioned on it.
                    while(((System.Data.Common.DbDataReader)rsChain).Read())
                    {
                        string chain_name = this.Data.Chains.GetString(rsChain, "Name");
                        string short_hand = this.Data.Chains.GetString(rsChain, "ShorthandList");
                        // The shorthand list is expanded here so it can be compared with the
                        // imported expanded list.
                        string calc_hand = GetExpandedChainList(short_hand);
                        string long_hand = this.Data.Chains.GetString(rsChain, "ExpandedList");
                        // Every literal "GAP" substring is removed before the imported list is
                        // expanded again. The comparison therefore ignores gap markers, and so
                        // does the value written back when the lists agree.
                        string clean_up = long_hand.Replace("GAP", "");
                        clean_up = GetExpandedChainList(clean_up);
                        // Compares as exact strings, so any difference in order, spacing or
                        // separators counts as a mismatch.
                        if(calc_hand != clean_up)
                        {
                            string message;
                            // Only the first mismatch writes the header, using SaveToFile to start
                            // the file. All later lines, including this header's date and rule
                            // lines, use AppendToFile. A file exists only when a mismatch occurs.
                            if(!banner)
                            {
                                message = "OBS Import Chain List Errors";
                                _Common.Survey.Helpers.StringHelper.SaveToFile(message, chain_log_path);
                                message = "\nDate/Time: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
                                _Common.Survey.Helpers.StringHelper.AppendToFile(message, chain_log_path);
                                message = "--------------------------------------------------------------";
                                _Common.Survey.Helpers.StringHelper.AppendToFile(message, chain_log_path);
                            }
                            // Each mismatch logs four lines: the raw shorthand, the raw expanded
                            // list, and both expanded forms, so the difference can be seen after
                            // import.
                            message = ">>>Chain: " + chain_name + " - Shorthand List and Expanded List Do Not Match.";
                            _Common.Survey.Helpers.StringHelper.AppendToFile(message, chain_log_path);
                            message =    "   -->SH: " + short_hand;
                            _Common.Survey.Helpers.StringHelper.AppendToFile(message, chain_log_path);
                            message =    "   -->LH: " + long_hand;
                            _Common.Survey.Helpers.StringHelper.AppendToFile(message, chain_log_path);
                            message =    "   -->EXP SH: " + calc_hand;
                            _Common.Survey.Helpers.StringHelper.AppendToFile(message, chain_log_path);
                            message =    "   -->EXP LH: " + clean_up;
                            _Common.Survey.Helpers.StringHelper.AppendToFile(message, chain_log_path);
                            banner = true;
                            // On a mismatch, the list expanded from the shorthand wins and
                            // replaces the imported expanded list.
                            clean_up = calc_hand;
                        }
                        //Replace the bad expanded list if they don't match
                        this.Data.Chains.SetString(rsChain, "ExpandedList", clean_up);
                        // Every row is rewritten, matched or not. Matching rows get the GAP-free
                        // re-expanded list rather than their original text.
                        rsChain.Update();
                    }
                    this.Data.CloseAndDispose(rsChain);
                }
            }
            catch(Exception ex)
            {
                // Any exception closes the result set and shows the message and stack trace in a
                // message box. Rows updated before the failure keep their changes, and banner
                // reports only the mismatches logged so far.
                this.Data.CloseAndDispose(rsChain);
                System.Windows.Forms.MessageBox.Show(ex.Message + " : \n\n" + ex.StackTrace);
            }
            return banner;
        }
    }
}
