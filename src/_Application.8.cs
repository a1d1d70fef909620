/*
 * Turns typed point names into checked names with feature defaults. It also builds and walks the
 * lists of page id tags that drive the observation and taping screens, and writes polling log
 * records. Id tags have the form "Type:Key=Value,Key=Value". LoadOBSPages fills OBSPages and
 * TapingPages with them in database read order, and the page-move methods step bookmarks through
 * those lists and pass the chosen tag to MainForm. OBSPageMove filters pages by SearchType and
 * SearchName. Feature attributes come from the FeatureDefaultsList table first and from the
 * Settings_XML FeatureCodes nodes when no row matches.
 */
using System;
using System.Xml;
using _Common.Controls;
using _Common.Survey.ApplicationData;
using _Common.Survey.MainForm;

namespace _Common.Survey {
    internal partial class _Application {

        /// <summary>
        /// Role strings stored on points. Only measured, calculated and control point carry a rank;
        /// every other role ranks zero.
        /// </summary>
        internal static class PointRoles {
            internal const string Measured = "measured";
            internal const string ToStakeOut = "to stake out";
            internal const string StakedOut = "staked out";
            internal const string Calculated = "calculated";
            internal const string AssistancePoint = "assistance point";
            internal const string UserEnteredPoint = "user entered point";
            internal const string ControlPoint = "control point";

            /// <summary>
            /// Returns whichever role ranks higher, and role1 on a tie. For example, "to stake out"
            /// against "staked out" (both rank 0) returns the first argument, while "measured"
            /// against "control point" returns "control point".
            /// </summary>
            internal static string CompareRoles(string role1, string role2) {
                int value1 = RoleValue(role1);
                int value2 = RoleValue(role2);
                if (value1 >= value2) {
                    return role1;
                }
                return role2;
            }

            /// <summary>
            /// Ranks a role case-insensitively: measured 1, calculated 2, control point 3, anything
            /// else 0. A null role throws from ToLower.
            /// </summary>
            private static int RoleValue(string role) {
                int value = 0;
                if (role.ToLower() == Measured.ToLower()) {
                    value = 1;      // measured
                }
                if (role.ToLower() == Calculated.ToLower()) {
                    value = 2;      // calculated
                }
                if (role.ToLower() == ControlPoint.ToLower()) {
                    value = 3;      // control
                }
                return value;
            }
        }

        /// <summary>
        /// Values gathered for one point by GetValidPointNameAndAttributes. The fields are filled
        /// step by step, first from defaults, then feature settings, then any existing point.
        /// </summary>
        internal struct PointAttributes {
            internal string point_name;
            internal string ref_name;
            internal string point_geometry;
            internal string dtm_attrib;
            internal int zone;
            internal string feature_code;
            internal string comment;
            internal string role;
        }

        /// <summary>
        /// Checks that in_value is letters (or '*') followed by digits and fills point_values.
        /// Returns an error text, or empty on success with success_message set. A letter after a
        /// digit, or a digit before any letter, gives "Invalid Point Name". Other characters such
        /// as spaces are skipped, so "AB 12" parses as prefix AB and suffix 12.
        /// </summary>
        internal string GetValidPointNameAndAttributes(string in_value, out PointAttributes point_values, out string success_message) {
            System.Data.SqlServerCe.SqlCeDataReader data_reader = null;

            string prefix = "";
            string suffix = "";

            string result = "";

            // Defaults used when neither the database nor the settings XML supply feature values:
            // geometry P, DTM attribute G, zone 1.
            point_values.point_name = "";
            point_values.ref_name = "";
            point_values.point_geometry = "P";
            point_values.dtm_attrib = "G";
            point_values.zone = 1;
            point_values.feature_code = "";
            point_values.comment = "";
            point_values.role = "";

            success_message = "";

            foreach (char in_char in in_value.ToCharArray()) {
                if (Char.IsLetter(in_char) || in_char == '*') {
                    if (suffix != "") {
                        return "Invalid Point Name";
                    }
                    prefix += in_char;
                } else if (Char.IsDigit(in_char)) {
                    if (prefix == "") {
                        return "Invalid Point Name";
                    }
                    suffix += in_char;
                }
            }

            // Input with no letters or digits returns an empty result with an empty point name.
            if (prefix == "") {
                if (suffix == "") {
                    return result;
                }
                return "Doesn't exist!";        // 2 patch 128
            }

            // Prefix is limited to 7 characters, leaving room for at least one digit within the
            // 8-character name limit checked below.
            if (prefix.Length > 7) {
                return "Prefix Too Long!";      // E1.0.0
            }

            // Feature defaults for point-type features with this prefix come from a database row
            // first, otherwise from the settings XML. Any exception here is swallowed, keeping
            // whatever values were copied so far.
            try {
                // Table lookup uses the prefix together with feature type "P".
                System.Data.SqlServerCe.SqlCeDataReader from_db = this.Data.FeatureDefaultsList.CreateDataReader("IDX_PrefixAndType", new object[] { prefix, "P" });
                if (this.Data.Read(from_db)) {
                    point_values.point_geometry = this.Data.FeatureDefaultsList.GetString(from_db, "PointGeometry");
                    point_values.dtm_attrib = this.Data.FeatureDefaultsList.GetString(from_db, "DTMAttribute");
                    point_values.zone = this.Data.FeatureDefaultsList.GetInt32(from_db, "Zone");
                    point_values.feature_code = this.Data.FeatureDefaultsList.GetString(from_db, "FeatureCode");
                    this.Data.CloseAndDispose(from_db);
                } else {
                    // Only the first XML node that matches is used; a missing attribute on that
                    // node ends the search with the values already copied.
                    XmlNode point_prefix_nodes = this.Settings_XML.SelectSingleNode("EFBMetaData/FeatureCodes");
                    foreach (XmlNode point_prefix_node in point_prefix_nodes) {
                        // The prefix match is case-sensitive, while fc_type is trimmed and
                        // upper-cased before comparing with "P".
                        if (((XmlNode)point_prefix_node.Attributes["point_prefix"]).Value == prefix && ((XmlNode)point_prefix_node.Attributes["fc_type"]).Value.ToUpper().Trim() == "P") {
                            try {
                                point_values.point_geometry = ((XmlNode)point_prefix_node.Attributes["geometry"]).Value;
                                point_values.dtm_attrib = ((XmlNode)point_prefix_node.Attributes["dtm_attrib"]).Value;
                                int zone_result = 1;
                                // A zone that doesn't parse leaves the zone at its default of 1.
                                if (this.FormatMethods.IntTryParse(((XmlNode)point_prefix_node.Attributes["zone"]).Value, out zone_result)) {
                                    point_values.zone = zone_result;
                                }
                                point_values.feature_code = ((XmlNode)point_prefix_node.Attributes["feature"]).Value;
                                break;
                            } catch {
                                break;
                            }
                        }
                    }
                }
            } catch {
            }

            // No digits means a new point: the name is the prefix plus one more than the stored
            // NextNumber, or 1 when the prefix has no PointNames row. For example, prefix TR with
            // NextNumber 41 gives TR42. The stored counter is not changed here.
            if (suffix == "") {     // new point

                int next = 1;

                data_reader = this.Data.PointNames.CreateDataReader("IDX_Prefix", new object[] { prefix });
                if (this.Data.Read(data_reader)) {
                    next = this.Data.PointNames.GetInt32(data_reader, "NextNumber");
                    next += 1;

                    this.Data.CloseAndDispose(data_reader);
                }

                point_values.point_name = prefix + next.ToString().Trim();

                success_message = "New Point name";

                return "";
            }

            // The name is rebuilt from the parsed integer rather than the typed digits, so the
            // length check and lookup below use that form.
            int suffixx = 0;
            if (!this.FormatMethods.IntTryParse(suffix, out suffixx)) {
                return "Invalid Point Suffix";
            }

            point_values.point_name = prefix + suffixx.ToString().Trim();

            // Eight characters is the longest name accepted; prefix ABCDEFG with suffix 12 gives 9
            // characters and fails.
            if (point_values.point_name.Length > 8) {
                return "Point Name Too Long!";      // E7.0.0
            }

            // An existing point copies its stored attributes over the feature defaults. A typed
            // suffix with no matching point clears the name and reports "Doesn't exist!". A null
            // reader leaves the defaults in place and the result empty.
            data_reader = this.Data.PointList.CreateDataReader("IDX_PointName", new object[] { point_values.point_name });
            if (data_reader != null) {
                if (data_reader.Read()) {
                    point_values.ref_name = this.Data.PointList.GetString(data_reader, "PointRefName");
                    point_values.point_geometry = this.Data.PointList.GetString(data_reader, "PointGeometry");
                    point_values.dtm_attrib = this.Data.PointList.GetString(data_reader, "DTMAttribute");
                    point_values.zone = this.Data.PointList.GetInt32(data_reader, "Zone");
                    point_values.feature_code = this.Data.PointList.GetString(data_reader, "FeatureCode");
                    point_values.comment = this.Data.PointList.GetString(data_reader, "Comment");
                    success_message = "Existing Name";
                } else {
                    if (suffix.Length > 0) {
                        point_values.point_name = "";
                        result = "Doesn't exist!";
                    }
                }
                this.Data.CloseAndDispose(data_reader);
            }

            return result;
        }

        /// <summary>
        /// Splits at ':' into a type and a key list. Anything other than exactly one colon makes
        /// the whole tag the type with an empty list, so "Segment" gives type Segment and list "".
        /// </summary>
        internal void GetIdTagTypeAndList(string id_tag, out string id_tag_type, out string id_tag_list) {
            id_tag_type = "";
            id_tag_list = "";

            string[] id_parts = id_tag.Split(':');
            if (id_parts.Length != 2) {
                id_tag_type = id_tag;
                return;
            }
            id_tag_type = id_parts[0];
            id_tag_list = id_parts[1];
        }

        /// <summary>
        /// Returns -1 when the value is missing or not an integer, because the empty string
        /// returned for a missing key makes int.Parse throw.
        /// </summary>
        internal int GetIdTagValueAsInt(string id_tag, string id_name) {
            int value = 0;

            try {
                value = int.Parse(this.GetIdTagValue(id_tag, id_name));
            } catch {
                value = -1;
            }

            return value;
        }

        /// <summary>
        /// Scans the comma-separated Key=Value pairs and returns the first trimmed value whose
        /// trimmed key equals id_name, or empty. Pairs without exactly one '=' are skipped. For
        /// example, "Setup:SetupID=5,RemarkID=2" with SetupID gives "5".
        /// </summary>
        internal string GetIdTagValue(string id_tag, string id_name) {
            try {
                string id_tag_type = "";
                string id_tag_list = "";
                this.GetIdTagTypeAndList(id_tag, out id_tag_type, out id_tag_list);

                string[] keyValuePairs = id_tag_list.Split(',');
                foreach (string keyValuePair in keyValuePairs) {
                    string[] keyValue = keyValuePair.Split('=');
                    if (keyValue.Length == 2) {
                        string key = keyValue[0].Trim();
                        string value = keyValue[1].Trim();

                        if (key == id_name) {
                            return value;
                        }
                    }
                }
            } catch {
            }

            return "";
        }

        /// <summary>
        /// Rebuilds the page lists from the first segment row. Pages are walked in read order:
        /// segment, its remarks, then each calibration with its remarks, setups, setup remarks, and
        /// the readings of each observation with their remarks. Observations get no page of their
        /// own; only their readings do. OBSRollPages is emptied as well. Remarks flagged OD99 are
        /// left out.
        /// </summary>
        internal void LoadOBSPages() {

            bool page_deleted = false;
            bool page_modified = false;

            this.OBSPages.Clear();
            this.OBSRollPages.Clear();
            this.TapingPages.Clear();

            System.Data.SqlServerCe.SqlCeDataReader data_reader = null;

            string remark_id = "", remark_id_tag = "";
            string index = "", columnData = "";

            // With no segment row, all three lists stay empty and ActiveSegmentID keeps its
            // previous value.
            System.Data.SqlServerCe.SqlCeDataReader segment_data_reader = this.Data.Segments.CreatePrimaryDataReader();
            if (!this.Data.Read(segment_data_reader)) {
                this.Data.CloseAndDispose(segment_data_reader);
                return;
            }
            this.ActiveSegmentID = this.Data.Segments.GetString(segment_data_reader, "ID");
            // The segment tag is the first page and the parent key for segment remark tags.
            string segment_id_tag = "Segment:SegmentID=" + this.ActiveSegmentID;
            this.OBSPages.Add(segment_id_tag);

            // A segment without units falls back to ENGLISH.
            string unit_type = this.Data.Segments.GetString(segment_data_reader, "Units");        // E4.1.0
            if (unit_type == "") {
                this.Project_Units = "ENGLISH";      // E2.0.0
            } else {
                this.Project_Units = unit_type;
            }
            this.Data.CloseAndDispose(segment_data_reader);

            // Remarks are found by the parent's TableID joined to its ID, here the segment's.
            columnData = this.Data.Segments.TableID + this.ActiveSegmentID;
            data_reader = this.Data.Remarks.CreateDataReader("IDX_XRef_ID", columnData);
            while (this.Data.Read(data_reader)) {
                if (!this.Data.Remarks.GetBoolean(data_reader, "OD99")) {      // E0.4.0
                    remark_id = this.Data.Remarks.GetString(data_reader, "ID");
                    remark_id_tag = segment_id_tag + ",RemarkID=" + remark_id;
                    this.OBSPages.Add(remark_id_tag);
                }
            }
            this.Data.CloseAndDispose(data_reader);

            index = "IDX_Segment_ID";
            columnData = this.ActiveSegmentID;
            System.Data.SqlServerCe.SqlCeDataReader calibration_data_reader = this.Data.Calibrations.CreateDataReader(index, columnData);
            while (this.Data.Read(calibration_data_reader)) {
                string calibration_id = this.Data.Calibrations.GetString(calibration_data_reader, "ID");
                string calibration_id_tag = "Calibration:CalibrationID=" + calibration_id;

                // The calibration matching TapingCalibrationID feeds only TapingPages. Its setups
                // become Taping tags, with no remark pages and no deleted or modified filter.
                if (calibration_id == this.TapingCalibrationID) {
                    System.Data.SqlServerCe.SqlCeDataReader taping_setup_data_reader = this.Data.Setups.CreateDataReader("IDX_Calibration_ID", calibration_id);
                    while (this.Data.Read(taping_setup_data_reader)) {
                        this.TapingPages.Add("Taping:SetupID=" + this.Data.Setups.GetString(taping_setup_data_reader, "ID"));
                    }
                    this.Data.CloseAndDispose(taping_setup_data_reader);

                } else {
                    this.OBSPages.Add(calibration_id_tag);

                    columnData = this.Data.Calibrations.TableID + calibration_id;
                    data_reader = this.Data.Remarks.CreateDataReader("IDX_XRef_ID", columnData);
                    while (this.Data.Read(data_reader)) {
                        if (!this.Data.Remarks.GetBoolean(data_reader, "OD99")) {      // E0.4.0
                            remark_id = this.Data.Remarks.GetString(data_reader, "ID");
                            remark_id_tag = calibration_id_tag + ",RemarkID=" + remark_id;
                            this.OBSPages.Add(remark_id_tag);
                        }
                    }
                    this.Data.CloseAndDispose(data_reader);

                    index = "IDX_Calibration_ID";
                    columnData = calibration_id;

                    System.Data.SqlServerCe.SqlCeDataReader setup_data_reader = this.Data.Setups.CreateDataReader(index, columnData);
                    while (this.Data.Read(setup_data_reader)) {
                        string setup_id = this.Data.Setups.GetString(setup_data_reader, "ID");
                        string setup_id_tag = "Setup:SetupID=" + setup_id;

                        page_deleted = this.Data.Setups.GetBoolean(setup_data_reader, "Deleted");
                        page_modified = this.Data.Setups.GetBoolean(setup_data_reader, "Modified");
                        // Deleted or modified setups are dropped together with their remarks and
                        // observations.
                        if (!page_deleted && !page_modified)
                        {
                            this.OBSPages.Add(setup_id_tag);

                            columnData = this.Data.Setups.TableID + setup_id;
                            data_reader = this.Data.Remarks.CreateDataReader("IDX_XRef_ID", columnData);
                            while (this.Data.Read(data_reader)) {
                                if (!this.Data.Remarks.GetBoolean(data_reader, "OD99")) {      // E0.4.0
                                    remark_id = this.Data.Remarks.GetString(data_reader, "ID");
                                    remark_id_tag = setup_id_tag + ",RemarkID=" + remark_id;
                                    this.OBSPages.Add(remark_id_tag);
                                }
                            }
                            this.Data.CloseAndDispose(data_reader);

                            index = "IDX_Setup_ID";
                            columnData = setup_id;
                            System.Data.SqlServerCe.SqlCeDataReader observation_data_reader = this.Data.Observations.CreateDataReader(index, columnData);
                            while (this.Data.Read(observation_data_reader)) {
                                string observation_id = this.Data.Observations.GetString(observation_data_reader, "ID");
                                string observation_id_tag = "Observation:ObservationID=" + observation_id;

                                index = "IDX_Observation_ID";
                                columnData = observation_id;

                                System.Data.SqlServerCe.SqlCeDataReader reading_data_reader = this.Data.ObservationReadings.CreateDataReader("IDX_Observation_ID", observation_id);
                                while (this.Data.Read(reading_data_reader)) {
                                    string reading_id = this.Data.ObservationReadings.GetString(reading_data_reader, "ID");
                                    string reading_id_tag = observation_id_tag + ",ReadingID=" + reading_id;

                                    page_deleted = this.Data.ObservationReadings.GetBoolean(reading_data_reader, "Deleted");
                                    page_modified = this.Data.ObservationReadings.GetBoolean(reading_data_reader, "Modified");
                                    // Deleted or modified readings are dropped along with their
                                    // remarks.
                                    if (!page_deleted && !page_modified)
                                    {
                                        this.OBSPages.Add(reading_id_tag);

                                        columnData = this.Data.ObservationReadings.TableID + reading_id;
                                        data_reader = this.Data.Remarks.CreateDataReader("IDX_XRef_ID", columnData);
                                        while (this.Data.Read(data_reader)) {
                                            if (!this.Data.Remarks.GetBoolean(data_reader, "OD99")) {      // E0.4.0
                                                remark_id = this.Data.Remarks.GetString(data_reader, "ID");
                                                // Reading remarks are tagged under the observation
                                                // id, not the reading id.
                                                remark_id_tag = observation_id_tag + ",RemarkID=" + remark_id;
                                                this.OBSPages.Add(remark_id_tag);
                                            }
                                        }
                                        this.Data.CloseAndDispose(data_reader);
                                    }
                                }
                                this.Data.CloseAndDispose(reading_data_reader);
                            }
                            this.Data.CloseAndDispose(observation_data_reader);
                        }
                    }
                    this.Data.CloseAndDispose(setup_data_reader);
                }
            }
            this.Data.CloseAndDispose(calibration_data_reader);
        }

        /// <summary>
        /// Steps the taping bookmark by page_delta and loads that page on the mobile and desktop
        /// interfaces. Out-of-range values jump to the opposite end rather than taking a modulus,
        /// so a delta of -3 from index 1 in a list of 5 lands on 4.
        /// </summary>
        internal void TapingPageMove(int page_delta) {
            if (this.TapingPages.Count <= 0) {
                return;
            }

            this.TapingBookmark += page_delta;
            if (this.TapingBookmark < 0) {
                this.TapingBookmark = this.TapingPages.Count - 1;
            }
            if (this.TapingBookmark >= this.TapingPages.Count) {
                this.TapingBookmark = 0;
            }

            string id_tag = this.TapingPages[this.TapingBookmark];

            this.MainForm.LoadInterfaceItem(id_tag, true);
            this.MainForm.ActivateCurrentMobileControl(true);
            this.MainForm.LoadDesktopInterfaceItem(id_tag);
        }

        /// <summary>
        /// Returns -1 when the tag isn't listed.
        /// </summary>
        internal int OBSPageFind(string id_tag) {
            return this.OBSPages.IndexOf(id_tag);
        }

        internal int TapingPageFind(string id_tag) {
            return this.TapingPages.IndexOf(id_tag);
        }

        /// <summary>
        /// Moves the bookmark by page_delta until a page passes OBSPageSearchCriteriaMatch,
        /// wrapping past an end once. On a second overflow it stops at the first or last page
        /// whatever the filter says. The chosen page is loaded and the message bar shows the search
        /// mode.
        /// </summary>
        internal void OBSPageMove(int page_delta) {
            if (this.OBSPages.Count <= 0) {
                return;
            }
            // Pulls a negative bookmark up to 0, and one greater than Count down to the last
            // index, before stepping.
            if (this.OBSBookmark < 0) {
                this.OBSBookmark = 0;
            }
            if (this.OBSBookmark > this.OBSPages.Count) {
                this.OBSBookmark = this.OBSPages.Count - 1;
            }

            string id_tag = "";
            bool loop_around_done = false;
            // Example with 4 pages, bookmark 3 and delta 1: index 4 wraps to 0 and sets
            // loop_around_done. If no page matches, the next step past index 3 stops there.
            do {
                this.OBSBookmark += page_delta;
                if (this.OBSBookmark < 0) {
                    if (loop_around_done) {
                        this.OBSBookmark = 0;
                        id_tag = this.OBSPages[this.OBSBookmark].ToString();
                        break;
                    }
                    this.OBSBookmark = this.OBSPages.Count - 1;
                    loop_around_done = true;
                }
                if (this.OBSBookmark > this.OBSPages.Count - 1) {
                    if (loop_around_done) {
                        this.OBSBookmark = this.OBSPages.Count - 1;
                        id_tag = this.OBSPages[this.OBSBookmark].ToString();
                        break;
                    }
                    this.OBSBookmark = 0;
                    loop_around_done = true;
                }
                id_tag = this.OBSPages[this.OBSBookmark].ToString();
            } while (!this.OBSPageSearchCriteriaMatch(id_tag));

            this.MainForm.LoadInterfaceItem(id_tag, true);
            this.MainForm.ActivateCurrentMobileControl(true);

            string message = "";
            // Message text follows SearchType; an unlisted type sets an empty message.
            switch (this.SearchType) {
                case "A":
                    message = "Match All";
                    break;
                case "S":
                    message = "Match Setup";
                    break;
                case "R":
                    message = "Match Ref.";
                    break;
                case "P":
                    message = "Match Prefix";
                    break;
                case "N":
                    message = "Match Point";
                    break;
            }
            this.MainForm.CurrentMobileControl.SetMessageBarText(message);
        }
        internal void OBSPageBack() {
            this.OBSPageMove(-1);
        }
        internal void OBSPageForward() {
            this.OBSPageMove(1);
        }

        /// <summary>
        /// Decides whether a page tag fits the current search. Mode A accepts every page, segment
        /// pages always match, and mode S accepts setup pages only. For R, N and P, the point of
        /// the setup or observation is read from PointList. R needs a non-empty reference name, N
        /// an exact name equal to SearchName, and P a prefix from ParseShorthand equal to
        /// SearchName. Calibration tags fall through with empty point fields.
        /// </summary>
        private bool OBSPageSearchCriteriaMatch(string id_tag) {
            if (this.SearchType == "A") {
                return true;
            }

            string id_tag_type = "";
            string id_tag_list = "";
            this.GetIdTagTypeAndList(id_tag, out id_tag_type, out id_tag_list);

            int point_id = -1;
            string point_ref = "", point_name = "";

            System.Data.SqlServerCe.SqlCeDataReader data_reader = null;

            switch (id_tag_type) {
                case "Segment":
                    return true;

                case "Setup": {
                        if (this.SearchType == "S") {
                            return true;
                        }
                        // A SetupID that is missing or not numeric gives -1 and no match.
                        int setup_id = this.GetIdTagValueAsInt(id_tag, "SetupID");
                        if (setup_id < 0) {
                            return false;
                        }

                        data_reader = this.Data.Setups.CreatePrimaryDataReader(setup_id);
                        if (!this.Data.Read(data_reader)) {
                            this.Data.CloseAndDispose(data_reader);
                            return false;
                        }
                        point_id = this.Data.Setups.GetInt32(data_reader, "Point_ID");
                        this.Data.CloseAndDispose(data_reader);

                        data_reader = this.Data.PointList.CreatePrimaryDataReader(point_id);
                        if (!this.Data.Read(data_reader)) {
                            this.Data.CloseAndDispose(data_reader);
                            return false;
                        }
                        point_ref = this.Data.PointList.GetString(data_reader, "PointRefName");
                        point_name = this.Data.PointList.GetString(data_reader, "PointName");
                        this.Data.CloseAndDispose(data_reader);

                        break;
                    }
                case "Observation": {
                        if (this.SearchType == "S") {
                            return false;
                        }
                        int observation_id = this.GetIdTagValueAsInt(id_tag, "ObservationID");

                        // Each branch reads the owning row for its Point_ID, then that point's
                        // reference and name; a missing row means no match.
                        data_reader = this.Data.Observations.CreatePrimaryDataReader(observation_id);
                        if (!this.Data.Read(data_reader)) {
                            this.Data.CloseAndDispose(data_reader);
                            return false;
                        }
                        point_id = this.Data.Observations.GetInt32(data_reader, "Point_ID");
                        this.Data.CloseAndDispose(data_reader);

                        data_reader = this.Data.PointList.CreatePrimaryDataReader(point_id);
                        if (!this.Data.Read(data_reader)) {
                            this.Data.CloseAndDispose(data_reader);
                            return false;
                        }
                        point_ref = this.Data.PointList.GetString(data_reader, "PointRefName");
                        point_name = this.Data.PointList.GetString(data_reader, "PointName");
                        this.Data.CloseAndDispose(data_reader);

                        break;
                    }
            }

            if (this.SearchType == "R") {
                if (point_ref != "") {
                    return true;
                }
                return false;
            }

            if (this.SearchType == "N") {
                if (point_name == this.SearchName) {
                    return true;
                }
                return false;
            }

            if (this.SearchType == "P") {
                string prefix = "", suffix = "";
                try {
                    this.ParseShorthand(point_name, out prefix, out suffix);
                } catch {
                    return false;
                }

                if (prefix == this.SearchName) {
                    return true;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Removes the current page from OBSPages and shows the one before it, wrapping to the last
        /// page when the first one was removed. Nothing is loaded once the list becomes empty.
        /// </summary>
        internal void OBSPageDelete() {
            if (this.OBSPages.Count <= 0) {
                return;
            }

            this.OBSPages.RemoveAt(this.OBSBookmark);
            this.OBSBookmark--;
            if (this.OBSBookmark < 0) {
                this.OBSBookmark = this.OBSPages.Count - 1;
            }
            if (this.OBSPages.Count <= 0) {
                return;
            }
            string id_tag = this.OBSPages[this.OBSBookmark].ToString();
            this.MainForm.LoadInterfaceItem(id_tag, true);
            this.MainForm.ActivateCurrentMobileControl(true);
        }

        /// <summary>
        /// Keeps the latest attributes typed for each point prefix as one tab-separated entry:
        /// prefix, suffix, g, a, z, reference, fc, comment. An existing entry for the prefix is
        /// replaced unless its stored suffix is higher. For example, stored TR 12 stays when TR5
        /// arrives but is replaced by TR12 or TR15. Names lacking a prefix or suffix, or rejected
        /// by ParseShorthand, are ignored.
        /// </summary>
        internal void UpdateOBSRollPages(string point_name, string g, string a, string z, string reference, string fc, string comment) {
            point_name = point_name.Trim().ToUpper();

            string prefix = "", suffix = "";

            try {
                this.ParseShorthand(point_name, out prefix, out suffix);
            } catch {
                return;
            }

            if (prefix == "") {
                return;
            }
            if (suffix == "") {
                return;
            }

            int my_min = 0;
            int my_max = 0;

            string page_entry = prefix + "\t" + suffix + "\t" + g + "\t" + a + "\t" + z + "\t" + reference + "\t" + fc + "\t" + comment;

            for (int i = 0; i < this.OBSRollPages.Count; i++) {
                // Entries with fewer than two fields or another prefix are skipped, as are entries
                // whose suffixes don't parse as integers.
                string[] temp = this.OBSRollPages[i].ToString().Split('\t');
                if (temp.Length < 2) {
                    continue;
                }
                if (temp[0] != prefix) {
                    continue;
                }

                try {
                    my_max = int.Parse(temp[1]);
                    my_min = int.Parse(suffix);
                    if (my_min < my_max) {
                        return;
                    }
                } catch {
                    continue;
                }

                this.OBSRollPages[i] = page_entry;
                return;
            }

            this.OBSRollPages.Add(page_entry);
        }

        /// <summary>
        /// Steps the roll bookmark back, wrapping to the last entry, and returns that entry;
        /// returns empty when there are none.
        /// </summary>
        internal string OBSPageRollBack() {
            if (this.OBSRollPages.Count <= 0) {
                return "";
            }

            this.OBSRollBookmark--;
            if (this.OBSRollBookmark < 0) {
                this.OBSRollBookmark = this.OBSRollPages.Count - 1;
            }

            return this.OBSRollPages[this.OBSRollBookmark].ToString();
        }

        /// <summary>
        /// Forward counterpart of OBSPageRollBack, wrapping past the last entry to the first.
        /// </summary>
        internal string OBSPageRollForward() {
            if (this.OBSRollPages.Count <= 0) {
                return "";
            }

            this.OBSRollBookmark++;
            if (this.OBSRollBookmark > this.OBSRollPages.Count - 1) {
                this.OBSRollBookmark = 0;
            }

            return this.OBSRollPages[this.OBSRollBookmark].ToString();
        }

        /// <summary>
        /// Exception records are written whatever Activate_Polling_Log says; the other polling
        /// helpers return early when it is off.
        /// </summary>
        internal void PollingLog_AddExceptionLog(string stack_trace, string err_msg, string driver_name, string function_name, string breakpoint) {
            string extra = "";
            extra += "Function=[" + function_name + "], ";
            extra += "Breakpoint=[" + breakpoint + "], ";
            extra += "Driver=[" + driver_name + "]";
            this.Data.AddExceptionRecord(extra, err_msg, stack_trace);
        }
        /// <summary>
        /// Extra text has the form Function=[f], Breakpoint=[b], Driver=[d] and is logged under the
        /// Polling category.
        /// </summary>
        internal void PollingLog_AddReceiveLog(string driver_name, string function_name, string breakpoint, string received_data) {
            if (!this.Activate_Polling_Log) {
                return;
            }

            string extra = "";
            extra += "Function=[" + function_name + "], ";
            extra += "Breakpoint=[" + breakpoint + "], ";
            extra += "Driver=[" + driver_name + "]";
            this.Data.AddLogEntriesRecord("Polling", extra, "Received=" + received_data);

        }
        internal void PollingLog_AddSendCommandLog(string driver_name, string function_name, string breakpoint, string sent_data) {
            if (!this.Activate_Polling_Log) {
                return;
            }

            string extra = "";
            extra += "Function=[" + function_name + "], ";
            extra += "Breakpoint=[" + breakpoint + "], ";
            extra += "Driver=[" + driver_name + "]";
            this.Data.AddLogEntriesRecord("Polling", extra, "Sent=" + sent_data);
        }
        /// <summary>
        /// Waypoint entries carry no breakpoint field.
        /// </summary>
        internal void PollingLog_ProcessingWaypoint(string driver_name, string function_name, string waypoint) {
            if (!this.Activate_Polling_Log) {
                return;
            }

            string extra = "";
            extra += "Function=[" + function_name + "], ";
            extra += "Driver=[" + driver_name + "]";
            this.Data.AddLogEntriesRecord("Polling", extra, "Waypoint=" + waypoint);
        }

        /// <summary>
        /// Maps XML attribute names to FeatureDefaultsList column names for the table lookup, then
        /// restores the XML name for the settings fallback. Names without a mapping are used
        /// unchanged in both places.
        /// </summary>
        internal string GetAttributeFromFeature(string attribute_name, string feature_code, string feature_type) {
            string org_attribute_name = attribute_name;

            switch (attribute_name) {
                case "point_prefix":
                    attribute_name = "Prefix";
                    // A pending FC_AliasValue replaces feature_code for one prefix lookup and is
                    // then cleared, so the next call uses the code passed in.
                    if (this.FC_AliasValue != "") {
                        feature_code = this.FC_AliasValue;
                        this.FC_AliasValue = "";
                    }
                    break;
                case "geometry":
                    attribute_name = "PointGeometry";
                    break;
                case "dtm_attrib":
                    attribute_name = "DTMAttribute";
                    break;
                case "zone":
                    attribute_name = "Zone";
                    break;
            }

            System.Data.SqlServerCe.SqlCeDataReader data_reader = this.Data.FeatureDefaultsList.CreateDataReader("IDX_FeatureCodeAndType", new object[] { feature_code, feature_type });
            if (this.Data.Read(data_reader)) {
                string result = this.Data.FeatureDefaultsList.GetString(data_reader, attribute_name);       // E1.9.0
                this.Data.CloseAndDispose(data_reader);
                return result;
            }
            attribute_name = org_attribute_name;

            XmlNode feature_codes = this.Settings_XML.SelectSingleNode("EFBMetaData/FeatureCodes");
            // Each XML node is checked by alias before feature. The first node that matches either
            // way and has the attribute wins; a match missing the attribute continues the scan.
            foreach (XmlNode aFeatureCode in feature_codes) {
                if (((XmlNode)aFeatureCode.Attributes["alias"]).Value == feature_code) {
                    try {
                        // get from alias
                        return ((XmlNode)aFeatureCode.Attributes[attribute_name]).Value;
                    } catch {
                    }
                }
                if (((XmlNode)aFeatureCode.Attributes["feature"]).Value == feature_code) {
                    try {
                        // get from feature
                        return ((XmlNode)aFeatureCode.Attributes[attribute_name]).Value;
                    } catch {
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the ID of the first chain for the name's prefix that is flagged ActiveEdit.
        /// Returns "-1" when the prefix is empty, no chain is active, or anything throws.
        /// </summary>
        internal string GetChainIdFromPrefix(string point_name) {
            try {
                string prefix, suffix;
                this.ParseShorthand(point_name.ToUpper(), out prefix, out suffix);
                if (prefix.Trim() == "") {
                    return "-1";
                }

                System.Data.SqlServerCe.SqlCeDataReader data_reader = this.Data.Chains.CreateDataReader("IDX_PointPrefix", new object[] { prefix });
                if (data_reader != null) {
                    while (data_reader.Read()) {
                        if (this.Data.Chains.GetBoolean(data_reader, "ActiveEdit")) {
                            string chain_id = this.Data.Chains.GetString(data_reader, "ID");
                            this.Data.CloseAndDispose(data_reader);
                            return chain_id;
                        }
                    }
                    this.Data.CloseAndDispose(data_reader);
                }
            } catch {
            }

            return "-1";
        }

        /// <summary>
        /// Replaces every '*' with {See Comment} only when the trimmed feature ends with "-*", so
        /// "FENCE-*" becomes "FENCE-{See Comment}". OBSSeeCommentOut reverses this for features
        /// ending with "-{See Comment}".
        /// </summary>
        private string OBSSeeCommentIn(string feature) {
            string new_feature = feature;
            if (feature.Trim().EndsWith("-*")) {
                new_feature = feature.Replace("*", "{See Comment}");
            }
            return new_feature;
        }
        private string OBSSeeCommentOut(string feature) {
            string new_feature = feature;
            if (feature.Trim().EndsWith("-{See Comment}")) {
                new_feature = feature.Replace("{See Comment}", "*");
            }
            return new_feature;
        }
    }
}
