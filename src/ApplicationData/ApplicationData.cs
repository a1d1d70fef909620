using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

using _Common.Survey.Helpers;

namespace _Common.Survey.ApplicationData
{
    /// <summary>
    /// The project database (App.Data): one .sdf file open at a time, its 15 tables, the creation
    /// and checking of project files, bulk clears and relinks, and the polling log.
    /// </summary>
    internal class ApplicationData
    {
        #region Schema

        /// <summary>
        /// The tables of a project file. Every table has an identity ID; an index "IDX_Name" of a
        /// table T is created as "T_IDX_Name", and its columns give the key and order of the
        /// readers by that index.
        /// </summary>
        private const string Schema = @"
CREATE TABLE Segments (ID INTEGER PRIMARY KEY AUTOINCREMENT, ProjectName TEXT, TimeStamp DATETIME, Units TEXT, Version TEXT, Remarks TEXT);
CREATE TABLE Calibrations (ID INTEGER PRIMARY KEY AUTOINCREMENT, Segment_ID INTEGER, TimeStamp DATETIME, Temperature FLOAT, Pressure FLOAT, WeatherCode TEXT, OPR TEXT, REC TEXT, RD1 TEXT, RD2 TEXT, RD3 TEXT, Make TEXT, Model TEXT, SerialNo TEXT, EDMError INTEGER, EDMppm INTEGER, StadiaFactor INTEGER, Comment TEXT, Deleted BOOLEAN DEFAULT 0);
CREATE INDEX Calibrations_IDX_Segment_ID ON Calibrations (Segment_ID);
CREATE TABLE AxisTests (ID INTEGER PRIMARY KEY AUTOINCREMENT, Calibration_ID INTEGER, TimeStamp DATETIME, TelescopeOrient TEXT, HorizDeg INTEGER, HorizMin INTEGER, HorizSec FLOAT, VertDeg INTEGER, VertMin INTEGER, VertSec FLOAT, Deleted BOOLEAN DEFAULT 0);
CREATE INDEX AxisTests_IDX_Calibration_ID ON AxisTests (Calibration_ID);
CREATE TABLE LevelTests (ID INTEGER PRIMARY KEY AUTOINCREMENT, Calibration_ID INTEGER, TimeStamp DATETIME, Setup1RodA FLOAT, Setup1RodB FLOAT, Setup2RodA FLOAT, Setup2RodB FLOAT, Deleted BOOLEAN DEFAULT 0);
CREATE INDEX LevelTests_IDX_Calibration_ID ON LevelTests (Calibration_ID);
CREATE TABLE Setups (ID INTEGER PRIMARY KEY AUTOINCREMENT, Calibration_ID INTEGER, Point_ID INTEGER, TimeStamp DATETIME, InstrumentHeight FLOAT, Deleted BOOLEAN DEFAULT 0, Modified BOOLEAN DEFAULT 0);
CREATE INDEX Setups_IDX_Calibration_ID ON Setups (Calibration_ID);
CREATE INDEX Setups_IDX_Point_ID ON Setups (Point_ID);
CREATE TABLE Observations (ID INTEGER PRIMARY KEY AUTOINCREMENT, Setup_ID INTEGER, Point_ID INTEGER, RouteName TEXT, Deleted BOOLEAN DEFAULT 0, Modified BOOLEAN DEFAULT 0);
CREATE INDEX Observations_IDX_Setup_ID ON Observations (Setup_ID);
CREATE INDEX Observations_IDX_Setup_IDAndPoint_ID ON Observations (Setup_ID, Point_ID);
CREATE TABLE ObservationReadings (ID INTEGER PRIMARY KEY AUTOINCREMENT, Observation_ID INTEGER, Type TEXT, TimeStamp DATETIME, TargetHeight FLOAT, EccentricDistance FLOAT, EccentricOrientation TEXT, PositionNo INTEGER, TelescopeOrient TEXT, HorizDeg INTEGER, HorizMin INTEGER, HorizSec FLOAT, VertDeg INTEGER, VertMin INTEGER, VertSec FLOAT, Distance FLOAT, DistanceType TEXT, Station FLOAT, ""Offset"" FLOAT, UpperHair FLOAT, MiddleHair FLOAT, LowerHair FLOAT, Deleted BOOLEAN DEFAULT 0, Modified BOOLEAN DEFAULT 0);
CREATE INDEX ObservationReadings_IDX_Observation_ID ON ObservationReadings (Observation_ID);
CREATE TABLE PointList (ID INTEGER PRIMARY KEY AUTOINCREMENT, PointName TEXT, PointRefName TEXT, PointGeometry TEXT, DTMAttribute TEXT, Zone INTEGER, FeatureCode TEXT, Comment TEXT, Role TEXT, Count INTEGER, Prefix TEXT, Suffix INTEGER);
CREATE INDEX PointList_IDX_PointName ON PointList (PointName);
CREATE INDEX PointList_IDX_Prefix ON PointList (Prefix);
CREATE INDEX PointList_IDX_PrefixAndSuffix ON PointList (Prefix, Suffix);
CREATE TABLE PointNames (ID INTEGER PRIMARY KEY AUTOINCREMENT, Prefix TEXT, NextNumber INTEGER);
CREATE INDEX PointNames_IDX_Prefix ON PointNames (Prefix);
CREATE TABLE Chains (ID INTEGER PRIMARY KEY AUTOINCREMENT, Segment_ID INTEGER, Name TEXT, PointPrefix TEXT, Station FLOAT, Attribute TEXT, Zone INTEGER, FeatureCode TEXT, Comment TEXT, ShorthandList TEXT, ExpandedList TEXT, ActiveEdit BOOLEAN DEFAULT 0);
CREATE INDEX Chains_IDX_Segment_ID ON Chains (Segment_ID);
CREATE INDEX Chains_IDX_PointPrefix ON Chains (PointPrefix);
CREATE INDEX Chains_IDX_Name ON Chains (Name);
CREATE TABLE ChainNames (ID INTEGER PRIMARY KEY AUTOINCREMENT, Prefix TEXT, NextNumber INTEGER);
CREATE INDEX ChainNames_IDX_Prefix ON ChainNames (Prefix);
CREATE TABLE ControlPointFiles (ID INTEGER PRIMARY KEY AUTOINCREMENT, ProjectName TEXT, StatePlaneCode TEXT, NAD TEXT, Units TEXT, NGVD TEXT);
CREATE TABLE ControlPoints (ID INTEGER PRIMARY KEY AUTOINCREMENT, CTLFile_ID INTEGER, Point_ID INTEGER, X FLOAT, Y FLOAT, Z FLOAT, ErrX FLOAT, ErrY FLOAT, ErrZ FLOAT, TargetName TEXT, TargetRefName TEXT, HorizDeg INTEGER, HorizMin INTEGER, HorizSec FLOAT, ErrHorizSec FLOAT, AzimuthType TEXT, Units TEXT, ProjectName TEXT);
CREATE INDEX ControlPoints_IDX_CTLFile_ID ON ControlPoints (CTLFile_ID);
CREATE INDEX ControlPoints_IDX_Point_ID ON ControlPoints (Point_ID);
CREATE TABLE Remarks (ID INTEGER PRIMARY KEY AUTOINCREMENT, XRef_ID INTEGER, XRef_Parent_ID INTEGER, Ref_Table INTEGER, Ref_ID INTEGER, Ref_Parent_Table INTEGER, Ref_Parent_ID INTEGER, RecordStatus TEXT, OD99 BOOLEAN DEFAULT 0, TimeStamp DATETIME, Comment TEXT);
CREATE INDEX Remarks_IDX_XRef_ID ON Remarks (XRef_ID);
CREATE TABLE FeatureDefaultsList (ID INTEGER PRIMARY KEY AUTOINCREMENT, FeatureCode TEXT, FeatureType TEXT, Prefix TEXT, PointGeometry TEXT, DTMAttribute TEXT, Zone INTEGER, TimeStamp DATETIME);
CREATE INDEX FeatureDefaultsList_IDX_FeatureCodeAndType ON FeatureDefaultsList (FeatureCode, FeatureType);
CREATE INDEX FeatureDefaultsList_IDX_PrefixAndType ON FeatureDefaultsList (Prefix, FeatureType);
";

        #endregion Schema

        #region Tables

        internal DataTableAccess Segments;
        internal DataTableAccess Calibrations;
        internal DataTableAccess AxisTests;
        internal DataTableAccess LevelTests;
        internal DataTableAccess Setups;
        internal DataTableAccess Observations;
        internal DataTableAccess ObservationReadings;
        internal DataTableAccess PointList;
        internal DataTableAccess PointNames;
        internal DataTableAccess Chains;
        internal DataTableAccess ChainNames;
        internal DataTableAccess ControlPointFiles;
        internal DataTableAccess ControlPoints;
        internal DataTableAccess Remarks;
        internal DataTableAccess FeatureDefaultsList;

        #endregion Tables

        private readonly _Application App;

        /// <summary>
        /// Opens no database: the first one is opened by File > Open or File > New.
        /// </summary>
        internal ApplicationData(_Application app)
        {
            App = app;

            // The table IDs of the remark owners are single digits; the others end in 0, which
            // no row ID starts with, so TableID + ID never means two rows.
            Segments = new DataTableAccess(this, "Segments", "1");
            Calibrations = new DataTableAccess(this, "Calibrations", "2");
            Setups = new DataTableAccess(this, "Setups", "3");
            Observations = new DataTableAccess(this, "Observations", "4");
            ObservationReadings = new DataTableAccess(this, "ObservationReadings", "5");
            Chains = new DataTableAccess(this, "Chains", "6");
            ControlPoints = new DataTableAccess(this, "ControlPoints", "7");
            AxisTests = new DataTableAccess(this, "AxisTests", "8");
            LevelTests = new DataTableAccess(this, "LevelTests", "9");
            PointList = new DataTableAccess(this, "PointList", "10");
            PointNames = new DataTableAccess(this, "PointNames", "20");
            ChainNames = new DataTableAccess(this, "ChainNames", "30");
            ControlPointFiles = new DataTableAccess(this, "ControlPointFiles", "40");
            Remarks = new DataTableAccess(this, "Remarks", "50");
            FeatureDefaultsList = new DataTableAccess(this, "FeatureDefaultsList", "60");
        }

        #region Connection

        /// <summary>
        /// The connection to the open project file; null until one is opened.
        /// </summary>
        internal SqlCeConnection Connection;

        /// <summary>
        /// Closes the open project file and opens the one at path; its data is not changed.
        /// Readers still open on the old file keep the rows they hold.
        /// </summary>
        internal void ChangeConnection(string path)
        {
            if (Connection != null)
            {
                Connection.Dispose();
            }
            Connection = OpenConnection(path);
        }

        /// <summary>
        /// True when the file at path is a project file: a database with every table of the
        /// schema. The open project is not touched.
        /// </summary>
        internal bool ValidateDatabase(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                using (SqlCeConnection test_connection = OpenConnection(path))
                using (SqlCeCommand command = new SqlCeCommand("SELECT name FROM sqlite_master WHERE type = 'table'", test_connection))
                {
                    SqlCeDataReader reader = command.ExecuteReader();
                    List<string> names = new List<string>();
                    while (Read(reader))
                    {
                        names.Add(reader.GetString(0));
                    }
                    return GetTables().All(t => names.Contains(t.TableName));
                }
            }
            catch (Exception)
            {
                // A file that is no database at all ("file is not a database").
                return false;
            }
        }

        /// <summary>
        /// Creates a project file at path (an existing file there is replaced) and makes it the
        /// open project, seeded the way File > Seed New Segment leaves a file: one "Untitled"
        /// segment, which becomes the active segment, the taping calibration, and one "Untitled"
        /// control point file.
        /// </summary>
        internal void CreateNewDatabase(string path)
        {
            new SqlCeEngine("Data Source=" + path).CreateDatabase();
            ChangeConnection(path);
            ExecuteNonQuery(Schema);

            SqlCeResultSet segment_resultset = Segments.CreatePrimaryResultSet();
            SqlCeUpdatableRecord segment_record = segment_resultset.CreateRecord();
            Segments.SetString(segment_record, "ProjectName", "Untitled");
            Segments.SetDateTime(segment_record, "TimeStamp", DateTime.Now);
            Segments.SetString(segment_record, "Units", "ENGLISH");
            Segments.SetString(segment_record, "Version", "3.1");
            Segments.SetString(segment_record, "Remarks", "");
            segment_resultset.Insert(segment_record, DbInsertOptions.PositionOnInsertedRow);
            App.ActiveSegmentID = Segments.GetString(segment_resultset, "ID");
            CloseAndDispose(segment_resultset);

            InitializeTapingCalibration(App.ActiveSegmentID);

            SqlCeResultSet ccc_resultset = ControlPointFiles.CreatePrimaryResultSet();
            SqlCeUpdatableRecord ccc_record = ccc_resultset.CreateRecord();
            ControlPointFiles.SetString(ccc_record, "ProjectName", "Untitled");
            ccc_resultset.Insert(ccc_record, DbInsertOptions.PositionOnInsertedRow);
            CloseAndDispose(ccc_resultset);
        }

        private static SqlCeConnection OpenConnection(string path)
        {
            SqlCeConnection new_connection = new SqlCeConnection("Data Source=" + path);
            new_connection.Open();
            return new_connection;
        }

        private DataTableAccess[] GetTables()
        {
            return new DataTableAccess[] { Segments, Calibrations, AxisTests, LevelTests, Setups, Observations,
                ObservationReadings, PointList, PointNames, Chains, ChainNames, ControlPointFiles, ControlPoints,
                Remarks, FeatureDefaultsList };
        }

        #endregion Connection

        #region Readers

        /// <summary>
        /// Moves the reader or result set to its next row; false at the end and for null.
        /// </summary>
        internal bool Read(SqlCeDataReader reader)
        {
            return reader != null && reader.Read();
        }

        /// <summary>
        /// Closes a reader or result set; null and an already closed one are ignored.
        /// </summary>
        internal void CloseAndDispose(SqlCeDataReader reader)
        {
            if (reader != null)
            {
                reader.Dispose();
            }
        }

        /// <summary>
        /// Runs a query of the given table with one parameter, named without its "@". Example:
        /// (AxisTests, "SELECT * FROM AxisTests WHERE Calibration_ID=@Calibration_ID", "Calibration_ID", 12).
        /// </summary>
        internal SqlCeDataReader CreateDataReader(DataTableAccess table, string select_sql, string parameter_name, int parameter_value)
        {
            using (SqlCeCommand command = new SqlCeCommand(select_sql, Connection))
            {
                command.Parameters.Add(new SqlCeParameter("@" + parameter_name, parameter_value));
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// A command on the open project with the values bound to @p0, @p1, ...
        /// </summary>
        internal SqlCeCommand CreateCommand(string sql, object[] values)
        {
            SqlCeCommand command = new SqlCeCommand(sql, Connection);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.Add(new SqlCeParameter("@p" + i.ToString(CultureInfo.InvariantCulture), values[i]));
            }
            return command;
        }

        private void ExecuteNonQuery(string sql, params object[] values)
        {
            using (SqlCeCommand command = CreateCommand(sql, values))
            {
                command.ExecuteNonQuery();
            }
        }

        #endregion Readers

        #region Clear Tables

        /// <summary>
        /// Empties the observation side: segment, calibrations and tests, setups, observations,
        /// readings, chains and all remarks, and the points that no control point uses. Control
        /// point files, control points, point names and feature defaults stay.
        /// </summary>
        internal void ClearOBSTables()
        {
            DeleteAll(Segments, Calibrations, AxisTests, LevelTests, Setups, Observations, ObservationReadings,
                Chains, ChainNames, Remarks);
            ExecuteNonQuery("DELETE FROM PointList WHERE ID NOT IN (SELECT Point_ID FROM ControlPoints WHERE Point_ID IS NOT NULL)");
            // ClearActiveIDs keeps it; the next taping calibration sets it again.
            App.TapingCalibrationID = "";
        }

        /// <summary>
        /// Empties the control point side: control point files, control points, and the points
        /// that only control points use.
        /// </summary>
        internal void ClearCTLTables()
        {
            ExecuteNonQuery("DELETE FROM PointList WHERE ID IN (SELECT Point_ID FROM ControlPoints)"
                + " AND ID NOT IN (SELECT Point_ID FROM Setups WHERE Point_ID IS NOT NULL)"
                + " AND ID NOT IN (SELECT Point_ID FROM Observations WHERE Point_ID IS NOT NULL)");
            DeleteAll(ControlPointFiles, ControlPoints);
        }

        /// <summary>
        /// Strips a copied project down to its segment row: everything is emptied except Segments,
        /// PointNames, ChainNames and FeatureDefaultsList.
        /// </summary>
        internal void ClearTablesForSegmentSeed()
        {
            DeleteAll(Calibrations, AxisTests, LevelTests, Setups, Observations, ObservationReadings, PointList,
                Chains, ControlPointFiles, ControlPoints, Remarks);
        }

        private void DeleteAll(params DataTableAccess[] tables)
        {
            foreach (DataTableAccess table in tables)
            {
                ExecuteNonQuery("DELETE FROM " + table.TableName);
            }
        }

        /// <summary>
        /// The taping calibration is the first calibration row: it is inserted for the segment
        /// when there is none, and its ID becomes App.TapingCalibrationID.
        /// </summary>
        internal void InitializeTapingCalibration(string segment_id)
        {
            SqlCeResultSet resultset = Calibrations.CreatePrimaryResultSet();
            if (!Read(resultset))
            {
                SqlCeUpdatableRecord record = resultset.CreateRecord();
                Calibrations.SetInteger(record, "Segment_ID", segment_id);
                Calibrations.SetDateTime(record, "TimeStamp", DateTime.Now);
                Calibrations.SetBoolean(record, "Deleted", false);
                resultset.Insert(record, DbInsertOptions.PositionOnInsertedRow);
            }
            App.TapingCalibrationID = Calibrations.GetString(resultset, "ID");
            CloseAndDispose(resultset);
        }

        #endregion Clear Tables

        #region Relink After Modify

        // A modified setup, observation or reading is replaced by a new row; these move the rows
        // and remarks of the old ID to the new one.

        internal void UpdateSetupObservations(string old_setup_id, string new_setup_id)
        {
            Relink(Observations, "Setup_ID", "", old_setup_id, new_setup_id);
        }

        internal void UpdateSetupRemarks(string old_setup_id, string new_setup_id)
        {
            Relink(Remarks, "XRef_ID", Setups.TableID, old_setup_id, new_setup_id);
        }

        internal void UpdateObservationReadings(string old_observation_id, string new_observation_id)
        {
            Relink(ObservationReadings, "Observation_ID", "", old_observation_id, new_observation_id);
        }

        /// <summary>
        /// Moves the observation's own remarks and makes it the parent of its readings' remarks.
        /// </summary>
        internal void UpdateObservationRemarks(string old_observation_id, string new_observation_id)
        {
            Relink(Remarks, "XRef_ID", Observations.TableID, old_observation_id, new_observation_id);
            Relink(Remarks, "XRef_Parent_ID", Observations.TableID, old_observation_id, new_observation_id);
        }

        internal void UpdateReadingRemarks(string old_reading_id, string new_reading_id)
        {
            Relink(Remarks, "XRef_ID", ObservationReadings.TableID, old_reading_id, new_reading_id);
        }

        /// <summary>
        /// Sets column from table_id + old_id to table_id + new_id; nothing when the IDs are equal
        /// or old_id names no row ("" or "-1").
        /// </summary>
        private void Relink(DataTableAccess table, string column, string table_id, string old_id, string new_id)
        {
            if (old_id == new_id || old_id == "" || old_id == "-1")
            {
                return;
            }
            ExecuteNonQuery("UPDATE " + table.TableName + " SET " + column + " = @p0 WHERE " + column + " = @p1",
                table_id + new_id, table_id + old_id);
        }

        #endregion Relink After Modify

        #region Polling Log

        /// <summary>
        /// Appends an entry to LogEntries of the polling log and saves the log; no project needs
        /// to be open.
        /// </summary>
        internal void AddLogEntriesRecord(string log_type, string log_location, string log_entry)
        {
            XmlNode entry_node = XmlHelper.CreateChildNode(App.Polling_Log_XML.SelectSingleNode("/PollingLog/LogEntries"), "LogEntry");
            XmlHelper.AppendAttribute(entry_node, "type", log_type);
            XmlHelper.AppendAttribute(entry_node, "location", log_location);
            XmlHelper.AppendAttribute(entry_node, "time", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            entry_node.InnerText = log_entry;
            App.Polling_Log_XML.Save(App.Polling_Log_Path);
        }

        /// <summary>
        /// Appends an "Exception" entry with the message and stack trace to the polling log.
        /// </summary>
        internal void AddExceptionRecord(string extra, string err_msg, string stack_trace)
        {
            AddLogEntriesRecord("Exception", extra, err_msg + Environment.NewLine + stack_trace);
        }

        #endregion Polling Log
    }
}
