using System;
using System.Data.SqlServerCe;

namespace _Common.Survey.ApplicationData
{
    /// <summary>Placeholder declaration; its behaviour is the work of an open issue.</summary>
    internal class ApplicationData
    {
        internal ApplicationData(_Common.Survey._Application app) { }
        internal DataTableAccess AxisTests;
        internal DataTableAccess Calibrations;
        internal DataTableAccess ChainNames;
        internal DataTableAccess Chains;
        internal DataTableAccess ControlPointFiles;
        internal DataTableAccess ControlPoints;
        internal DataTableAccess FeatureDefaultsList;
        internal DataTableAccess LevelTests;
        internal DataTableAccess ObservationReadings;
        internal DataTableAccess Observations;
        internal DataTableAccess PointList;
        internal DataTableAccess PointNames;
        internal DataTableAccess Remarks;
        internal DataTableAccess Segments;
        internal DataTableAccess Setups;
        internal SqlCeConnection Connection;
        internal bool ValidateDatabase(string sdf_path) { throw new NotImplementedException(); }
        internal void CreateNewDatabase(string sdf_path) { throw new NotImplementedException(); }
        internal void ChangeConnection(string sdf_path) { throw new NotImplementedException(); }
        internal void ClearOBSTables() { throw new NotImplementedException(); }
        internal void ClearCTLTables() { throw new NotImplementedException(); }
        internal void ClearTablesForSegmentSeed() { throw new NotImplementedException(); }
        internal void InitializeTapingCalibration(string segment_id) { throw new NotImplementedException(); }
        internal bool Read(SqlCeDataReader reader) { throw new NotImplementedException(); }
        internal void CloseAndDispose(SqlCeDataReader reader) { throw new NotImplementedException(); }
        internal SqlCeDataReader CreateDataReader(DataTableAccess table, string select_sql, string parameter_name, int parameter_value) { throw new NotImplementedException(); }
        internal void UpdateObservationReadings(string old_observation_id, string new_observation_id) { throw new NotImplementedException(); }
        internal void UpdateObservationRemarks(string old_observation_id, string new_observation_id) { throw new NotImplementedException(); }
        internal void UpdateReadingRemarks(string old_reading_id, string new_reading_id) { throw new NotImplementedException(); }
        internal void UpdateSetupObservations(string old_setup_id, string new_setup_id) { throw new NotImplementedException(); }
        internal void UpdateSetupRemarks(string old_setup_id, string new_setup_id) { throw new NotImplementedException(); }
        internal void AddLogEntriesRecord(string log_type, string log_location, string log_entry) { throw new NotImplementedException(); }
        internal void AddExceptionRecord(string extra, string err_msg, string stack_trace) { throw new NotImplementedException(); }
    }
}
