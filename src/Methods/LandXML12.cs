using System;

namespace _Common.Survey.Methods
{
    /// <summary>Placeholder declaration; its behaviour is the work of an open issue.</summary>
    internal class LandXML12
    {
        internal LandXML12(_Common.Survey._Application app) { }
        internal void ReadLandXML12(string filename, bool merge_into_existing) { throw new NotImplementedException(); }
        internal void Save(string file_path) { throw new NotImplementedException(); }
        internal void CreateLandXMLNode() { throw new NotImplementedException(); }
        internal void CreateUnitsNode(string units, string a2, string a3, string a4, string a5, string a6) { throw new NotImplementedException(); }
        internal void CreateProjectNode(string name, string remarks) { throw new NotImplementedException(); }
        internal void CreateApplicationNode(string application_name, string manufacturer, string manufacturer_url, string version, string application_desc_url, string timestamp) { throw new NotImplementedException(); }
        internal void CreateCgPointsNode(string project_name) { throw new NotImplementedException(); }
        internal void CreatePlanFeaturesNode(string project_name) { throw new NotImplementedException(); }
        internal void CreateSurveyNode(string date, string time) { throw new NotImplementedException(); }
        internal void CreateSurveyHeader(string survey_xpath, string type, string temperature, string pressure, string opr, string rec, string rd1, string rd2, string rd3, bool tape_used) { throw new NotImplementedException(); }
        internal void CreateEquipmentNode(string survey_xpath, string make, string model, string serial_no, string edm_error, string edm_ppm, string stadia_factor) { throw new NotImplementedException(); }
        internal void CreateControlChecksCommentNode(string survey_xpath, string a2, string alpha, string comment) { throw new NotImplementedException(); }
        internal void CreateControlChecksNode(string survey_xpath, bool deleted, string timestamp, string face, string h_angle, string v_angle, string setup_1_rod_a, string setup_1_rod_b, string setup_2_rod_a, string setup_2_rod_b) { throw new NotImplementedException(); }
        internal void CreateRemarksNode(string parent_xpath, string timestamp, string record_status, string table_name, bool od_99, string comment) { throw new NotImplementedException(); }
        internal string CreateSetupNode(string survey_xpath, string point_name, string height, string point_name2, string ref_name, string point_geom, string point_dtm_attribute, string feature_code, string code, string timestamp, string zone, string status, string point_role, string base_filename) { throw new NotImplementedException(); }
        internal void CreateSetupCommentNode(string setup_xpath, string comment) { throw new NotImplementedException(); }
        internal void CreateObservationNode(string setup_xpath, string manualentry, string point_name, string ref_name, string point_geom, string point_dtm_attribute, string zone, string code, string desc, string route_name, string timestamp, string height, string e_cent, string n_cent, string position_num, string dft, string hangle, string vangle, string slopedist, string horizdist, string station, string offset, string upperhair, string middlehair, string lowerhair, string status, string point_role, string base_filename) { throw new NotImplementedException(); }
        internal void CreateObservationCommentNode(string xpath, string comment, string a3, string a4) { throw new NotImplementedException(); }
        internal void CreatePlanFeatureNode(string chain_name, string chain_attribute, string desc, string code, string chain_station, string zone, string expanded_list, string base_filename) { throw new NotImplementedException(); }
        internal void CreateChainCommentNode(string chain_xpath, string comment, string a3, string a4) { throw new NotImplementedException(); }
        internal void CreateCTLNodes(string point_name, string zone, string ctl_role, string ref_name, string point_geom, string point_dtm_attribute, string code, string desc, string n, string e, string z, string n_err, string e_err, string z_err, string nad, string ngvd, string statepcode, string sysunit, string posunit, string base_filename) { throw new NotImplementedException(); }
    }
}
