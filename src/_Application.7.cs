/*
 * Keeps survey point and chain tables in a local SQL Server Compact database in step with point
 * names, and converts chain lists between a shorthand form and an expanded form. A name is split
 * at its first digit into a letter prefix and a numeric suffix, so "TR12" gives "TR" and "12".
 * AddPointListValue upserts the PointList row and bumps its Count, appends the point to every
 * actively edited chain with the same prefix, and records feature defaults; DeletePointListValue
 * only lowers that Count. Shorthand such as "A1-3,,7" is parsed item by item by ParseShorthandItem
 * and ParseShorthand, expanded through GetValidChainPoints, and compressed back into ranges by
 * GetShorthandChainList. Rod-reading checks and next-name generation from the PointNames and
 * ChainNames counters complete the set.
 */
using System;
using System.Text;
using System.Data.SqlServerCe;

namespace _Common.Survey
{
    partial class _Application
    {
        /// <summary>
        /// Upserts one FeatureDefaultsList row keyed by the feature code up to its first hyphen
        /// plus feature_type. The prefix is the part of name before its first digit. Example: name
        /// "TR12" and code "TREE-OAK" write Prefix "TR" under key "TREE". A name with no digit, or
        /// one that starts with a digit, leaves the prefix empty, and then nothing is written.
        /// </summary>
        internal void AddFeatureDefaultValues(string feature_code, string feature_type, string name, string point_geometry, string dtm_attrib, string zone)
        {
            string prefix = "";
            for (int i = 0; i < name.Length; ++i)
            {
                if (char.IsDigit(name, i))
                {
                    // A leading digit means the name has no prefix, so the loop stops with prefix
                    // still empty.
                    if (i <= 0)
                        break;

                    prefix = name.Substring(0, i);
                    break;
                }
            }

            string upper_left = "";
            // Only the text before the first hyphen becomes the key, so "TREE-OAK" and "TREE-ELM"
            // share one row per feature type.
            int pos = feature_code.IndexOf("-");
            if (pos >= 0)
                upper_left = feature_code.Substring(0, pos);
            else
                upper_left = feature_code;

            if (upper_left.Length > 0 &&
                prefix.Length > 0)
            {
                // The timestamp is the current local time in the current culture's string format,
                // and SetDateTime receives it as a string.
                string timestamp = DateTime.Now.ToString();

                SqlCeResultSet rs = null;
                // The result set is filtered on IDX_FeatureCodeAndType by code and type. A
                // successful Read means a row already exists.
                rs = Data.FeatureDefaultsList.CreateResultSet("IDX_FeatureCodeAndType", new object[] { upper_left, feature_type });
                if (rs != null)
                {
                    // An existing row is overwritten in place. Otherwise a new record is built,
                    // and it also carries the two key columns.
                    if (rs.Read())
                    {
                        Data.FeatureDefaultsList.SetString(rs, "Prefix", prefix);
                        Data.FeatureDefaultsList.SetString(rs, "PointGeometry", point_geometry);
                        Data.FeatureDefaultsList.SetString(rs, "DTMAttribute", dtm_attrib);
                        Data.FeatureDefaultsList.SetInteger(rs, "Zone", zone);
                        Data.FeatureDefaultsList.SetDateTime(rs, "TimeStamp", timestamp);

                        rs.Update();
                    }
                    else
                    {
                        SqlCeUpdatableRecord rec = rs.CreateRecord();
                        Data.FeatureDefaultsList.SetString(rec, "FeatureCode", upper_left);
                        Data.FeatureDefaultsList.SetString(rec, "FeatureType", feature_type);
                        Data.FeatureDefaultsList.SetString(rec, "Prefix", prefix);
                        Data.FeatureDefaultsList.SetString(rec, "PointGeometry", point_geometry);
                        Data.FeatureDefaultsList.SetString(rec, "DTMAttribute", dtm_attrib);
                        Data.FeatureDefaultsList.SetInteger(rec, "Zone", zone);
                        Data.FeatureDefaultsList.SetDateTime(rec, "TimeStamp", timestamp);

                        // PositionOnInsertedRow leaves the new row as the current row of the
                        // result set.
                        rs.Insert(rec, DbInsertOptions.PositionOnInsertedRow);
                    }

                    // Both the update and insert branches fall through to this close, so the
                    // result set is released once.
                    Data.CloseAndDispose(rs);
                }
            }
        }

        /// <summary>
        /// Same as the full overload with merging off and chain updating on.
        /// </summary>
        internal int AddPointListValue(PointAttributes point_attributes)
        {
            return AddPointListValue(point_attributes, false, true);
        }
        /// <summary>
        /// Same as the full overload with chain updating on.
        /// </summary>
        internal int AddPointListValue(PointAttributes point_attributes, bool merge_into_existing)
        {
            return AddPointListValue(point_attributes, merge_into_existing, true);
        }
        /// <summary>
        /// Adds or updates the PointList row for a point name and returns the row's ID. It returns
        /// -1 when the name has no letter prefix, when FormatMethods.IntTryParse rejects the digit
        /// part, or when no result set is created. Count records how many times the name has been
        /// added, and DeletePointListValue lowers it again. The chain and feature-default updates
        /// at the end run even when no PointList row was written.
        /// </summary>
        internal int AddPointListValue(PointAttributes point_attributes, bool merge_into_existing, bool add_to_chains)
        {
            string prefix = "";
            string suffix = "";
            string proposed_roleset = "";
            int number = 0;
            int new_pk = -1;
            int point_count = 0;

            // Splits at the first digit, so "AB12" gives prefix "AB" and suffix "12". A name with
            // no digit leaves both empty, and a leading digit leaves the prefix empty.
            for (int i = 0; i < point_attributes.point_name.Length; ++i)
            {
                if (char.IsDigit(point_attributes.point_name, i))
                {
                    prefix = point_attributes.point_name.Substring(0, i);
                    suffix = point_attributes.point_name.Substring(i);
                    break;
                }
            }

            // A row is written only when there is a letter prefix and the whole suffix parses as
            // an integer through FormatMethods.IntTryParse.
            if ((prefix.Length > 0) &&
                FormatMethods.IntTryParse(suffix, out number))
            {
                // Looks the point up by its full name. A row found means an existing point;
                // otherwise a new record is prepared.
                SqlCeResultSet rs = Data.PointList.CreateResultSet("IDX_PointName", new object[] { point_attributes.point_name });
                SqlCeUpdatableRecord rec = null;
                bool existing_point = false;
                if (rs != null)
                {
                    if (rs.Read())
                    {
                        point_count = Data.PointList.GetInt32(rs, "Count");
                        existing_point = true;
                    }
                    else
                    {
                        // A non-null rec marks the insert path for the write step further down.
                        rec = rs.CreateRecord();
                    }
                }
                // Count becomes the stored count plus one, or 1 for a new point. For example, a
                // stored Count of 2 becomes 3.
                ++point_count;

                // In merge mode, incoming values only fill columns that are blank: an empty
                // string, or a Zone of 0. Values already stored win.
                if (merge_into_existing &&
                    existing_point != false)
                {
                    if (Data.PointList.GetString(rs, "PointName") == "")
                        Data.PointList.SetString(rs, "PointName", point_attributes.point_name);
                    if (Data.PointList.GetString(rs, "PointRefName") == "")
                        Data.PointList.SetString(rs, "PointRefName", point_attributes.ref_name);
                    if (Data.PointList.GetString(rs, "PointGeometry") == "")
                        Data.PointList.SetString(rs, "PointGeometry", point_attributes.point_geometry);
                    if (Data.PointList.GetString(rs, "DTMAttribute") == "")
                        Data.PointList.SetString(rs, "DTMAttribute", point_attributes.dtm_attrib);
                    if (Data.PointList.GetInt32(rs, "Zone") == 0)
                        Data.PointList.SetInteger(rs, "Zone", point_attributes.zone);
                    if (Data.PointList.GetString(rs, "FeatureCode") == "")
                        Data.PointList.SetString(rs, "FeatureCode", point_attributes.feature_code);
                    if (Data.PointList.GetString(rs, "Comment") == "")
                        Data.PointList.SetString(rs, "Comment", point_attributes.comment);
                    if (Data.PointList.GetString(rs, "Role") == "")
                        Data.PointList.SetString(rs, "Role", point_attributes.role);

                    // The stored role and the incoming role are combined through
                    // PointRoles.CompareRoles. If Role was blank it has just been set to the
                    // incoming role, so both arguments are then the same role.
                    proposed_roleset = Data.PointList.GetString(rs, "Role");
                    proposed_roleset = PointRoles.CompareRoles(proposed_roleset, point_attributes.role);
                    Data.PointList.SetString(rs, "Role", proposed_roleset);
                    
                    Data.PointList.SetInteger(rs, "Count", point_count);
                    Data.PointList.SetString(rs, "Prefix", prefix);
                    Data.PointList.SetInteger(rs, "Suffix", number);
                }
                else
                {
                    // New point: every column is written into the fresh record.
                    if (rec != null)
                    {
                        Data.PointList.SetString(rec, "PointName", point_attributes.point_name);
                        Data.PointList.SetString(rec, "PointRefName", point_attributes.ref_name);
                        Data.PointList.SetString(rec, "PointGeometry", point_attributes.point_geometry);
                        Data.PointList.SetString(rec, "DTMAttribute", point_attributes.dtm_attrib);
                        Data.PointList.SetInteger(rec, "Zone", point_attributes.zone);
                        Data.PointList.SetString(rec, "FeatureCode", point_attributes.feature_code);
                        Data.PointList.SetString(rec, "Comment", point_attributes.comment);
                        Data.PointList.SetString(rec, "Role", point_attributes.role);
                        Data.PointList.SetInteger(rec, "Count", point_count);
                        Data.PointList.SetString(rec, "Prefix", prefix);
                        Data.PointList.SetInteger(rec, "Suffix", number);
                    }
                    else
                    {
                        // Existing point with merging off: each column is overwritten with the
                        // incoming value, except Role, which is combined with the stored role
                        // below.
                        Data.PointList.SetString(rs, "PointName", point_attributes.point_name);
                        Data.PointList.SetString(rs, "PointRefName", point_attributes.ref_name);
                        Data.PointList.SetString(rs, "PointGeometry", point_attributes.point_geometry);
                        Data.PointList.SetString(rs, "DTMAttribute", point_attributes.dtm_attrib);
                        Data.PointList.SetInteger(rs, "Zone", point_attributes.zone);
                        Data.PointList.SetString(rs, "FeatureCode", point_attributes.feature_code);
                        Data.PointList.SetString(rs, "Comment", point_attributes.comment);

                        // The incoming role is used as is unless a stored role exists to combine
                        // it with.
                        proposed_roleset = point_attributes.role;
                        if (existing_point)
                        {
                            proposed_roleset = Data.PointList.GetString(rs, "Role");
                            proposed_roleset = PointRoles.CompareRoles(proposed_roleset, point_attributes.role);
                        }

                        Data.PointList.SetString(rs, "Role", proposed_roleset);
                        Data.PointList.SetInteger(rs, "Count", point_count);
                        Data.PointList.SetString(rs, "Prefix", prefix);
                        Data.PointList.SetInteger(rs, "Suffix", number);
                    }
                }

                // The row is written once, after all the columns are filled: Insert for a new
                // record, Update for the current row.
                if (rs != null)
                {
                    if (rec != null)
                        rs.Insert(rec, DbInsertOptions.PositionOnInsertedRow);
                    else
                        rs.Update();

                    // The ID comes from the current row, which after an insert is the new row
                    // because of PositionOnInsertedRow.
                    new_pk = Data.PointList.GetInt32(rs, "ID");

                    Data.CloseAndDispose(rs);
                }
            }
            
            // The chain list is updated even when the name could not be split and no PointList row
            // was written.
            if (add_to_chains)
                AddPointToChainList(point_attributes.point_name);

            // Point feature defaults use the type code "P". Zone is passed as text because
            // AddFeatureDefaultValues takes it as a string.
            AddFeatureDefaultValues(point_attributes.feature_code, "P", point_attributes.point_name, point_attributes.point_geometry, point_attributes.dtm_attrib, point_attributes.zone.ToString());

            return new_pk;
        }

        /// <summary>
        /// Looks the point up by name, because no open result set is passed.
        /// </summary>
        internal void DeletePointListValue(string point_name)
        {
            DeletePointListValue(null, point_name);
        }
        /// <summary>
        /// Takes the name from the current row of the given result set, which the callee then
        /// closes.
        /// </summary>
        internal void DeletePointListValue(SqlCeResultSet rs)
        {
            if (rs == null)
                return;

            DeletePointListValue(rs, Data.PointList.GetString(rs, "PointName"));
        }
        /// <summary>
        /// Lowers the stored Count of a point by one instead of removing the row, and never stores
        /// a value below 0. The result set passed in is closed on every path, so the caller must
        /// not use it afterwards.
        /// </summary>
        internal void DeletePointListValue(SqlCeResultSet rs, string point_name)
        {
            if (point_name == "")
            {
                Data.CloseAndDispose(rs);
                return;
            }

            string prefix = "";
            string suffix = "";

            int i;
            for (i = 0; i < point_name.Length; ++i)
            {
                if (char.IsDigit(point_name, i))
                {
                    prefix = point_name.Substring(0, i);
                    suffix = point_name.Substring(i);
                    break;
                }
            }

            // Names without a letter prefix or without digits are ignored, since AddPointListValue
            // never creates rows for them.
            if (prefix == "" || suffix == "")
            {
                Data.CloseAndDispose(rs);
                return;
            }

            SqlCeResultSet point_rs = null;
            if (rs == null)
            {
                point_rs = Data.PointList.CreateResultSet("IDX_PointName", new object[] { point_name });
                // A name with no matching row means there is nothing to decrement.
                if (!Data.Read(point_rs))
                {
                    Data.CloseAndDispose(point_rs);
                    return;
                }
            }
            else
            {
                point_rs = rs;
            }

            // Example: Count 1 is saved as 0. Count 0 would become -1, so no update is made and
            // the row stays at 0.
            int point_count = Data.PointList.GetInt32(point_rs, "Count");
            --point_count;
            if (point_count >= 0)
            {
                Data.PointList.SetInteger(point_rs, "Count", point_count);
                point_rs.Update();
            }

            Data.CloseAndDispose(point_rs);
        }

        /// <summary>
        /// Moves the PointList row found by the old name's prefix and suffix onto the new name's
        /// prefix and suffix. If no row matches, it inserts one that holds only those two columns.
        /// Both names must split into a non-empty prefix and suffix, and the old suffix must also
        /// parse as an integer; otherwise nothing changes.
        /// </summary>
        internal void UpdatePointListValue(string old_name, string new_name)
        {
            string old_prefix = "";
            string old_suffix = "";
            string new_prefix = "";
            string new_suffix = "";
            int old_number = 0;

            int i;
            for (i = 0; i < new_name.Length; ++i)
            {
                if (char.IsDigit(new_name, i))
                {
                    new_prefix = new_name.Substring(0, i);
                    new_suffix = new_name.Substring(i);
                    break;
                }
            }
            if (new_prefix.Length < 1)
                return;
            if (new_suffix.Length < 1)
                return;

            for (i = 0; i < old_name.Length; ++i)
            {
                if (char.IsDigit(old_name, i))
                {
                    old_prefix = old_name.Substring(0, i);
                    old_suffix = old_name.Substring(i);
                    break;
                }
            }

            // Only the old suffix has to be numeric. The new suffix only needs to be non-empty.
            if (!FormatMethods.IntTryParse(old_suffix, out old_number))
                return;

            if (old_prefix.Length < 1)
                return;

            // The lookup on IDX_PrefixAndSuffix uses the suffix text exactly as it appears in the
            // old name.
            SqlCeResultSet point_rs = Data.PointList.CreateResultSet("IDX_PrefixAndSuffix", new object[] { old_prefix, old_suffix });
            if (point_rs != null)
            {
                if (point_rs.Read())
                {
                    Data.PointList.SetString(point_rs, "Prefix", new_prefix);
                    Data.PointList.SetString(point_rs, "Suffix", new_suffix);

                    point_rs.Update();
                }
                else
                {
                    SqlCeUpdatableRecord rec = point_rs.CreateRecord();
                    Data.PointList.SetString(rec, "Prefix", new_prefix);
                    Data.PointList.SetString(rec, "Suffix", new_suffix);
                    point_rs.Insert(rec, DbInsertOptions.PositionOnInsertedRow);
                }

                Data.CloseAndDispose(point_rs);
            }
        }

        /// <summary>
        /// Appends a point to the ExpandedList of every Chains row with the same prefix whose
        /// ActiveEdit flag is set, then rebuilds that row's ShorthandList. Example: ExpandedList
        /// "A1,A2" plus point "A3" gives "A1,A2,A3", and the shorthand is rebuilt from it by
        /// GetValidatedShorthandChainList.
        /// </summary>
        internal void AddPointToChainList(string point_name)
        {
            string prefix = "";
            string suffix = "";
            int i;
            for (i = 0; i < point_name.Length; ++i)
            {
                if (char.IsDigit(point_name, i))
                {
                    prefix = point_name.Substring(0, i);
                    suffix = point_name.Substring(i);
                    break;
                }
            }

            if (prefix.Length < 1)
                return;

            if (suffix.Length < 1)
                return;

            SqlCeResultSet Chains = Data.Chains.CreateResultSet("IDX_PointPrefix", new object[] { prefix });
            if (Chains == null)
                return;

            bool active = false;
            // Every matching chain is visited, so several active chains with the same prefix all
            // receive the point.
            while (Chains.Read())
            {
                active = Data.Chains.GetBoolean(Chains, "ActiveEdit");
                if (active)
                {
                    string expanded_list = Data.Chains.GetString(Chains, "ExpandedList");
                    if (expanded_list != "")
                    {
                        string[] point_names = expanded_list.Split(',');
                        if (point_names.Length > 0)
                        {
                            // Skips the point only when it is already the last entry, which stops
                            // repeated adds in a row. Earlier occurrences of the name are not
                            // checked.
                            if (point_names[point_names.Length - 1] != point_name)
                                expanded_list += "," + point_name;
                        }
                    }
                    else
                    {
                        expanded_list = point_name;
                    }

                    bool missing_points = false;
                    // The missing-points result is not used here. Only the canonical shorthand is
                    // stored.
                    string new_switch = GetValidatedShorthandChainList(expanded_list, out missing_points);
                    Data.Chains.SetString(Chains, "ShorthandList", new_switch);
                    Data.Chains.SetString(Chains, "ExpandedList", expanded_list);
                    Chains.Update();
                }
            }
            Data.CloseAndDispose(Chains);
        }

        /// <summary>
        /// Expands shorthand such as "a1-3,,5" into a comma list of point names, with "GAP" for
        /// each empty item. An item without letters reuses the previous prefix, so "5" above means
        /// "A5". The points produced for each item come from GetValidChainPoints. It throws when
        /// the first non-empty item has no prefix, and when ParseShorthandItem rejects an item.
        /// </summary>
        internal string GetExpandedChainList(string shorthand_chainlist)
        {
            string last_prefix = "";
            string expanded_list = "";
            string switch_string = RemoveAllWhitespace(shorthand_chainlist);
            switch_string = switch_string.ToUpper();
            // Only one trailing comma is removed, so "A1,," keeps an empty last item, which
            // becomes a trailing GAP.
            if (switch_string.EndsWith(","))
                switch_string = switch_string.Substring(0, switch_string.Length - 1);

            // These are the values left when the input is nothing but up to three commas, and they
            // produce an empty list.
            if (((switch_string == "") ||
                (switch_string == ",")) ||
                (switch_string == ",,"))
                return "";
            
            string[] temp_switches = switch_string.Split(',');
            foreach (string temp_switch in temp_switches)
            {
                // An empty item becomes GAP. A literal "GAP" item is not recognised here: it goes
                // through ParseShorthandItem like any other item, unlike in
                // GetValidatedShorthandChainList.
                if (temp_switch == "")
                {
                    if (expanded_list != "")
                        expanded_list += ",";
                    expanded_list += "GAP";
                }
                else
                {
                    string prefix = "";
                    string range = "";
                    ParseShorthandItem(temp_switch, out prefix, out range);
                    if (prefix == "")
                    {
                        if (last_prefix == "")
                            throw (new Exception("No prefix defined"));

                        prefix = last_prefix;
                    }
                    else
                    {
                        last_prefix = prefix;
                    }

                    // An empty result for an item adds nothing, so no empty entries appear between
                    // commas.
                    string switch_chain = GetValidChainPoints(prefix, range);

                    if (switch_chain != "")
                    {
                        if (expanded_list != "")
                            expanded_list += ",";

                        expanded_list += switch_chain;
                    }
                }
            }
            return expanded_list;
        }

        /// <summary>
        /// Removes only spaces and tabs (character 9). Other whitespace, such as line breaks, is
        /// kept and later fails parsing.
        /// </summary>
        internal string RemoveAllWhitespace(string shorthand_chainlist)
        {
            string new_string = "";
            char c;
            foreach (char t in shorthand_chainlist)
            {
                c = t;
                if (c != ' ' &&
                    c != 9)
                {
                    new_string += c;
                }
            }
            return new_string;
        }

        /// <summary>
        /// Splits one shorthand item into a prefix and a range. "A12" gives ("A", "12"). "-A" gives
        /// ("-A", ""). "A1-5", "A1-A5" and "A1-5" all give ("A", "1-5"), and "1-5" gives ("",
        /// "1-5"). Mismatched prefixes, as in "A1-B5", throw. Callers pass only non-empty items.
        /// </summary>
        internal void ParseShorthandItem(string shorthand_entry, out string prefix, out string range)
        {
            prefix = "";
            range = "";

            // The search starts at index 1 so that a leading hyphen is not taken as a range
            // separator. On an empty string that start index is past the end, and IndexOf throws.
            int hyphen_pos = shorthand_entry.IndexOf('-', 1);
            if (hyphen_pos < 0)
            {
                string short_entry = "";
                string pfix = "";
                string num = "";
                // A leading hyphen marks a prefix-only entry. It must be letters or '*' only, so
                // "-" and "-A5" throw.
                if (shorthand_entry.StartsWith("-"))
                {
                    if (shorthand_entry == "-")
                        throw (new Exception("Bad shorthand entry: " + shorthand_entry));
                    
                    short_entry = shorthand_entry.Substring(1);
                    ParseShorthand(short_entry, out pfix, out num);
                    if (pfix == "")
                        throw (new Exception("Bad shorthand entry: " + shorthand_entry));
                    
                    if (num != "")
                        throw (new Exception("Bad shorthand entry: " + shorthand_entry));

                    prefix = "-" + pfix;
                    range = "";
                    return;
                }
                // With no hyphen the item is a plain prefix, number or both: "A" gives ("A", ""),
                // and "12" gives ("", "12").
                ParseShorthand(shorthand_entry, out pfix, out num);
                prefix = pfix;
                range = num;
                return;
            }
            string prefix1 = "";
            string num1 = "";
            string prefix2 = "";
            string num2 = "";
            // Splitting on every hyphen means "A1-5-7", "-A1-5" and "A1-" all fail the checks
            // below and throw.
            string[] range_params = shorthand_entry.Split('-');
            if (range_params.Length != 2)
                throw (new Exception("Bad shorthand entry: " + shorthand_entry));
            if (range_params[0] == "")
                throw (new Exception("Bad shorthand entry: " + shorthand_entry));
            if (range_params[1] == "")
                throw (new Exception("Bad shorthand entry: " + shorthand_entry));

            ParseShorthand(range_params[0], out prefix1, out num1);
            ParseShorthand(range_params[1], out prefix2, out num2);

            // One side may omit the prefix, and the other side's prefix is then used. Two
            // different non-empty prefixes are rejected.
            if (prefix1 == prefix2)
            {
                prefix = prefix1;
            }
            else if (prefix1 != "" && prefix2 != "")
            {
                throw (new Exception("Bad shorthand entry: " + shorthand_entry));
            }
            else
            {
                prefix = prefix1 != "" ? prefix1 : prefix2;
            }

            // The range keeps only the digit parts. For example, "A10-A3" gives "10-3", and the
            // order is left to callers.
            range = num1 + "-" + num2;
        }

        /// <summary>
        /// Splits a token into letters-or-'*' and then digits. "AB12" gives ("AB", "12"). A letter
        /// after a digit, as in "1A", throws, as does any other character, such as '.' or '-'.
        /// char.IsNumber also accepts non-ASCII numeric characters.
        /// </summary>
        internal void ParseShorthand(string shorthand, out string point_prefix, out string point_number)
        {
            point_number = "";
            point_prefix = "";

            char c;
            foreach (char t in shorthand)
            {
                c = t;
                if (char.IsLetter(c) || c == '*')
                {
                    if (point_number != "")
                        throw (new Exception("Bad shorthand entry: " + shorthand));
                    
                    point_prefix += c;
                }
                else if (char.IsNumber(c))
                {
                    point_number += c;
                }
                else
                {
                    throw (new Exception("Bad shorthand entry: " + shorthand));
                }
            }
            point_prefix = point_prefix.Trim();
            point_number = point_number.Trim();
        }

        /// <summary>
        /// Returns false only when an expanded list looks complete. With just point_high set, the
        /// list must be a single point with that number. With neither end set, the numbers must
        /// step by one and include 1. With both ends set, the numbers must step by one and contain
        /// both ends. An empty list returns true, and a list that contains an empty entry returns
        /// false.
        /// </summary>
        internal bool IsMissingPoints(string expanded_entry, int point_high, int point_low)
        {
            if (expanded_entry == "")
                return true;

            bool temp_low_point = false;
            // Despite its name, this flag means "contiguous so far": it stays true only while each
            // number differs from the previous one by exactly one.
            bool missing_points = true;
            bool found_high = false;
            bool found_low = false;
            int last_point = -1;
            string prefix = "";
            string range = "";
            int num = -1;

            // Single-number range: the whole entry is parsed as one item. For example, "A5" with
            // point_high 5 returns false, and int.Parse throws if the item has no number.
            if (point_high != -1 &&
                point_low == -1)
            {
                ParseShorthandItem(expanded_entry, out prefix, out range);
                if (int.Parse(range) == point_high)
                {
                    return false;
                }

                return true;
            }

            string[] expanded_entries = expanded_entry.Split(',');
            foreach (string ex_entry in expanded_entries)
            {
                // An empty entry ends the check at once and reports nothing missing.
                if (ex_entry == "")
                {
                    return false;
                }
                else
                {
                    ParseShorthandItem(ex_entry, out prefix, out range);
                    num = int.Parse(range);

                    // Number 1 is tracked for the case where no range was given.
                    if (num == 1)
                        temp_low_point = true;
                    if (num == point_high)
                        found_high = true;
                    if (num == point_low)
                        found_low = true;

                    if (last_point == -1)
                    {
                        last_point = num;
                    }
                    else
                    {
                        if (missing_points)
                        {
                            // The direction may change between pairs: "A1,A2,A1" still counts as
                            // contiguous. Once a pair breaks the chain, the flag stays false.
                            missing_points = num == last_point + 1 || num == last_point - 1 ? true : false;
                        }
                        last_point = num;
                    }
                }
            }
            // No range given: a contiguous list containing point 1 returns false. Example:
            // "A1,A2,A3" returns false, and "A2,A3" returns true.
            if (point_high == -1 &&
                point_low == -1)
            {
                if (missing_points)
                    return !temp_low_point;

                return true;
            }
            // Both ends given: "A1,A2,A3" with high 3 and low 1 returns false, and "A1,A3" returns
            // true because the numbers are not contiguous.
            if (missing_points)
            {
                if (found_high)
                    return !found_low;
            }

            return true;
        }

        /// <summary>
        /// Parses and expands a shorthand list the same way as GetExpandedChainList, but also
        /// accepts literal "GAP" items. It then compresses the result with GetShorthandChainList,
        /// so the value returned is canonical shorthand: "A3,A1-2" can come back as "A3-1".
        /// missing_points is set from the first item that IsMissingPoints reports as incomplete.
        /// Bad items throw.
        /// </summary>
        internal string GetValidatedShorthandChainList(string input_chainlist, out bool missing_points)
        {
            string valid_switchstring = "";
            missing_points = false;

            string last_prefix = "";
            string expanded_list = "";
            string switch_string = RemoveAllWhitespace(input_chainlist);
            switch_string = switch_string.ToUpper();
            if (switch_string.EndsWith(","))
                switch_string = switch_string.Substring(0, switch_string.Length - 1);

            if (((switch_string == "") ||
                (switch_string == ",")) ||
                (switch_string == ",,"))
                return "";

            string[] temp_switches = switch_string.Split(',');
            foreach (string temp_switch in temp_switches)
            {
                if ((temp_switch == "") ||
                    (temp_switch == "GAP"))
                {
                    if (expanded_list != "")
                        expanded_list += ",";
                    expanded_list += "GAP";
                }
                else
                {
                    string prefix = "";
                    string range = "";
                    ParseShorthandItem(temp_switch, out prefix, out range);
                    if (prefix == "")
                    {
                        if (last_prefix == "")
                            throw (new Exception("No prefix defined"));

                        prefix = last_prefix;
                    }
                    else
                    {
                        last_prefix = prefix;
                    }

                    string switch_chain = GetValidChainPoints(prefix, range);

                    // Once an item is found incomplete, later items are not checked.
                    if (missing_points == false)
                    {
                        if (range == "")
                        {
                            missing_points = IsMissingPoints(switch_chain, -1, -1);
                        }
                        else
                        {
                            // "1-5" gives first 1 and last 5, while "7" gives first 7 and last -1.
                            // A side that fails to parse stays at -1.
                            string[] high_and_low = range.Split('-');
                            int first = -1;
                            int last = -1;
                            try
                            {
                                if (high_and_low.Length >= 1)
                                    first = int.Parse(high_and_low[0]);
                            }
                            catch { }
                            try
                            {
                                if (high_and_low.Length >= 2)
                                    last = int.Parse(high_and_low[1]);
                            }
                            catch { }

                            // The larger number is always passed as point_high. Both "5-1" and
                            // "1-5" call IsMissingPoints(chain, 5, 1), and "7" calls it with (7,
                            // -1), which selects the single-number branch.
                            if (first > last)
                            {
                                missing_points = IsMissingPoints(switch_chain, first, last);
                            }
                            else
                            {
                                missing_points = IsMissingPoints(switch_chain, last, first);
                            }
                        }
                    }

                    if (switch_chain != "")
                    {
                        if (expanded_list != "")
                            expanded_list += ",";

                        expanded_list += switch_chain;
                    }
                }
            }

            valid_switchstring = GetShorthandChainList(expanded_list);
            return valid_switchstring;
        }

        /// <summary>
        /// Compresses an expanded list into runs. Neighbouring numbers with the same prefix that
        /// step by +1 or -1 become "first-last", and the direction is fixed by the first step. Each
        /// GAP becomes an empty item, and a prefix is written only when it changes. Example:
        /// "A1,A2,A3,GAP,A7,B2,B1" becomes "A1-3,,7,B2-1". Items without letters or without digits
        /// throw, and any character that is neither letter, '*' nor digit is skipped.
        /// </summary>
        internal string GetShorthandChainList(string expanded_chainlist)
        {
            if (expanded_chainlist == "")
                return "";

            string prefix = "";
            string last_prefix = "";
            int num = -1;
            int first_num = -1;
            int last_num = -1;
            int sign = 0;
            string output_switches = "";
            bool valid_num_in_switch = false;
            expanded_chainlist = expanded_chainlist.ToUpper();
            string[] switches = expanded_chainlist.Split(',');
            foreach (string temp_switch in switches)
            {
                // A GAP flushes any pending run and then adds a comma, which leaves an empty item
                // in the output. The prefix is kept, so the next item may omit it if it is
                // unchanged.
                if (temp_switch == "GAP")
                {
                    if (valid_num_in_switch)
                        AppendToShorthandChainlist(ref output_switches, ref last_prefix, prefix, first_num, last_num);

                    output_switches += ",";
                    first_num = -1;
                    last_num = -1;
                    sign = 0;
                    valid_num_in_switch = false;
                    continue;
                }

                string prf = "";
                string num_string = "";
                foreach (char c in temp_switch)
                {
                    // Letters must come before digits. "1A" throws here, and "A1" followed by a
                    // digit-first token throws below.
                    if (char.IsLetter(c) ||
                        c == '*')
                    {
                        if (num_string != "")
                            throw new Exception("Invalid entry: " + temp_switch);

                        prf += c;
                    }
                    else if (char.IsDigit(c))
                    {
                        if (prf == "")
                            throw new Exception("Invalid entry: " + temp_switch);

                        num_string += c;
                    }

                }
                if ((prf == "") ||
                    (num_string == ""))
                    throw new Exception("Invalid entry: " + temp_switch);

                // An integer overflow is reported as the same invalid-entry error.
                try
                {
                    num = int.Parse(num_string);
                }
                catch
                {
                    throw new Exception("Invalid entry: " + temp_switch);
                }

                // The first item sets the current prefix.
                if (prefix == "")
                    prefix = prf;

                // A prefix change flushes the pending run. The new number starts a single-number
                // run with no direction yet.
                if (prf != prefix)
                {
                    if (valid_num_in_switch)
                        AppendToShorthandChainlist(ref output_switches, ref last_prefix, prefix, first_num, last_num);

                    prefix = prf;
                    first_num = num;
                    last_num = -1;
                    sign = 0;
                    valid_num_in_switch = true;
                    continue;
                }

                // There is no open run only at the start or right after a GAP.
                if (first_num == -1)
                {
                    first_num = num;
                    valid_num_in_switch = true;
                    continue;
                }

                // The second number decides the direction: +1 ascending, -1 descending. Any other
                // number flushes the single number and starts a new run.
                if (last_num == -1)
                {
                    if (num == first_num + 1)
                    {
                        sign = 1;
                        last_num = num;
                        valid_num_in_switch = true;
                        continue;
                    }
                    if (num == first_num - 1)
                    {
                        sign = -1;
                        last_num = num;
                        valid_num_in_switch = true;
                        continue;
                    }
                    if (valid_num_in_switch)
                        AppendToShorthandChainlist(ref output_switches, ref last_prefix, prefix, first_num, last_num);

                    first_num = num;
                    valid_num_in_switch = true;
                    continue;
                }

                // A run continues in its own direction only. "A5,A4,A3" gives "A5-3", while
                // "A1,A2,A1" splits into "A1-2,1".
                if (num == last_num + sign)
                {
                    last_num = num;
                    valid_num_in_switch = true;
                    continue;
                }

                if (valid_num_in_switch)
                    AppendToShorthandChainlist(ref output_switches, ref last_prefix, prefix, first_num, last_num);

                first_num = num;
                last_num = -1;
                sign = 0;
                valid_num_in_switch = true;
            }

            // The final run is written without a trailing comma. A list that ends in GAP still
            // ends with the comma added for it.
            if (valid_num_in_switch)
            {
                AppendToShorthandChainlist(ref output_switches, ref last_prefix, prefix, first_num, last_num, false);
            }

            return output_switches;
        }

        /// <summary>
        /// Same as the full overload, always appending a trailing comma.
        /// </summary>
        internal void AppendToShorthandChainlist(ref string shorthand_chainlist, ref string last_prefix_appended, string current_prefix, int first_in_range, int last_in_range)
        {
            AppendToShorthandChainlist(ref shorthand_chainlist, ref last_prefix_appended, current_prefix, first_in_range, last_in_range, true);
        }
        /// <summary>
        /// Appends one run to the shorthand and updates last_prefix_appended through ref, so the
        /// prefix is repeated only when it changes. Example: with last prefix "A", ("A", 7, -1)
        /// appends "7,", and ("B", 2, 1) appends "B2-1,". A first number of -1 omits the number,
        /// and a last number of -1 omits "-last".
        /// </summary>
        internal void AppendToShorthandChainlist(ref string shorthand_chainlist, ref string last_prefix_appended, string current_prefix, int first_in_range, int last_in_range, bool append_comma)
        {
            if (current_prefix != last_prefix_appended)
            {
                shorthand_chainlist += current_prefix;
                last_prefix_appended = current_prefix;
            }
            if (first_in_range != -1)
            {
                shorthand_chainlist += first_in_range.ToString();
            }
            if (last_in_range != -1)
            {
                shorthand_chainlist += "-";
                shorthand_chainlist += last_in_range.ToString();
            }
            if (append_comma)
            {
                shorthand_chainlist += ",";
            }
        }

        /// <summary>
        /// Checks the reading named by field ("U", "X" or "L", in any case) and returns an error
        /// message, or "" when it passes, when it is blank, or when field is something else. Values
        /// must lie within 0 to 30, with upper above middle above lower. Each comparison uses only
        /// the other readings that are present and numeric. Example: field "x" with readings "2.5",
        /// "3.0", "1.2" gives "Error: X &gt;= U". double.Parse follows the current culture.
        /// </summary>
        internal string ValidateRodReadings(string field, string upper_reading, string middle_reading, string lower_reading)
        {
            double upper = -1;
            double middle = -1;
            double lower = -1;
            string fld = field.ToUpper();
            try
            {
                if (upper_reading != "")
                    upper = double.Parse(upper_reading);
            }
            catch
            {
                // A bad number is an error only for the field being checked. For the other fields
                // the reading is blanked so the comparisons skip it.
                if (fld == "U")
                    return "Error: Not a Number!";

                upper_reading = "";
            }

            try
            {
                if (middle_reading != "")
                    middle = double.Parse(middle_reading);
            }
            catch
            {
                if (fld == "X")
                    return "Error: Not a Number!";

                middle_reading = "";
            }

            try
            {
                if (lower_reading != "")
                    lower = double.Parse(lower_reading);
            }
            catch
            {
                if (fld == "L")
                    return "Error: Not a Number!";

                lower_reading = "";
            }

            if (fld == "U")
            {
                if (upper_reading == "")
                    return "";
                // The bounds are inclusive: 0 and 30 are both accepted.
                if (upper > 30)
                    return "Error: Too Large!";
                if (upper < 0)
                    return "Error: Too Small!";

                // Equal readings are rejected as well, so U must be strictly greater than X and L.
                if (upper <= middle && middle_reading != "")
                    return "Error: U <= X";
                if (upper <= lower && lower_reading != "")
                    return "Error: U <= L";
            }
            if (fld == "X")
            {
                if (middle_reading == "")
                    return "";
                if (middle > 30)
                    return "Error: Too Large!";
                if (middle < 0)
                    return "Error: Too Small!";

                if (middle >= upper && upper_reading != "")
                    return "Error: X >= U";
                if (middle <= lower && lower_reading != "")
                    return "Error: X <= L";
            }
            if (fld == "L")
            {
                if (lower_reading == "")
                    return "";
                if (lower > 30)
                    return "Error: Too Large!";
                if (lower < 0)
                    return "Error: Too Small!";

                if (lower >= middle && middle_reading != "")
                    return "Error: L >= X";
                if (lower >= upper && upper_reading != "")
                    return "Error: L >= U";
            }
            return "";
        }

        /// <summary>
        /// Proposes the next point name for the prefix of in_point: the prefix plus the NextNumber
        /// stored for it in PointNames, plus one, or prefix + "1" when no row exists. The input's
        /// own number must be valid but is not used. Example: "TR5" with NextNumber 12 gives
        /// "TR13". It returns "" for a malformed input or for a result longer than 8 characters.
        /// </summary>
        internal string IncrementPointValue(string in_point)
        {
            string prefix = "";
            string number = "";
            foreach (char c in in_point.ToCharArray())
            {
                if (char.IsLetter(c) ||
                    c == '*')
                {
                    // A letter after a digit, or a digit with no letter before it, makes the input
                    // invalid.
                    if (number != "")
                        return "";

                    prefix += c;
                }
                else if (char.IsDigit(c))
                {
                    if (prefix == "")
                        return "";

                    number += c;
                }
            }
            if (prefix == "" ||
                number == "")
            {
                return "";
            }

            int num = 0;
            // The number only has to parse, and its value is not used afterwards.
            if (!FormatMethods.IntTryParse(number, out num))
                return "";

            int next_num = 1;

            SqlCeDataReader point_prefix_rs = Data.PointNames.CreateDataReader("IDX_Prefix", new object[]{prefix});
            if (Data.Read(point_prefix_rs))
            {
                next_num = Data.PointNames.GetInt32(point_prefix_rs, "NextNumber");
                ++next_num;
            }
            Data.CloseAndDispose(point_prefix_rs);

            string return_point = prefix + next_num.ToString().Trim();
            // Names are limited to 8 characters. For example, prefix "ABCDEFG" with 10 would give
            // 9 characters, so "" is returned.
            if (return_point.Length > 8)
                return_point = "";

            return return_point;
        }

        /// <summary>
        /// Same as IncrementPointValue, but reads NextNumber from ChainNames. Example: "C2" with
        /// NextNumber 4 gives "C5". It returns "" for a malformed input or a result longer than 8
        /// characters.
        /// </summary>
        internal string IncrementChainValue(string in_chain)
        {
            string prefix = "";
            string number = "";
            foreach (char c in in_chain.ToCharArray())
            {
                if (char.IsLetter(c) ||
                    c == '*')
                {
                    if (number != "")
                        return "";

                    prefix += c;
                }
                else if (char.IsDigit(c))
                {
                    if (prefix == "")
                        return "";

                    number += c;
                }
            }
            if (prefix == "" ||
                number == "")
            {
                return "";
            }

            int num = 0;
            if (!FormatMethods.IntTryParse(number, out num))
                return "";

            int next_num = 1;

            SqlCeDataReader chain_prefix_rs = Data.ChainNames.CreateDataReader("IDX_Prefix", new object[] { prefix });
            if (Data.Read(chain_prefix_rs))
            {
                next_num = Data.ChainNames.GetInt32(chain_prefix_rs, "NextNumber");
                ++next_num;
            }
            Data.CloseAndDispose(chain_prefix_rs);

            string return_chain = prefix + next_num.ToString().Trim();
            if (return_chain.Length > 8)
                return_chain = "";

            return return_chain;
        }

        /// <summary>
        /// Compares the leading letter-and-'*' prefixes of two names, up to the first digit and
        /// ignoring case. Other characters are skipped without ending the prefix, so "A-B1" has
        /// prefix "AB". Example: "ab12" against "AB7" is true, and "A1" against "AB1" is false. Two
        /// names with no letters both give "" and match.
        /// </summary>
        internal bool DoesPrefixMatch(string old_name, string new_name)
        {
            bool ret_value = false;
            string old_pf = "";
            string new_pf = "";

            foreach (char c in old_name.ToCharArray())
            {
                if (char.IsLetter(c) || 
                    c == '*' )
                {
                    old_pf += c;
                }
                else if (char.IsDigit(c))
                {
                    break;
                }
            }
            old_pf = old_pf.ToUpper();

            foreach (char c in new_name.ToCharArray())
            {
                if (char.IsLetter(c) || 
                    c == '*' )
                {
                    new_pf += c;
                }
                else if (char.IsDigit(c))
                {
                    break;
                }
            }
            new_pf = new_pf.ToUpper();

            if (old_pf == new_pf)
                ret_value = true;

            return ret_value;
        }
    }
}
