using System;
using System.Globalization;
using System.Xml;

namespace _Common.Survey.Methods
{
    /// <summary>
    /// Parsing and formatting shared by every screen and file job: numbers, dates and times of
    /// the OBS file, fixed-width fields, angles as "deg min sec", distances with their flag,
    /// stations, feature codes and the LandXML value forms. Numbers always use '.' decimals and
    /// dates the OBS forms, whatever the culture of the machine.
    /// </summary>
    internal class FormatMethods
    {
        private _Application App;

        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        internal FormatMethods(_Application app)
        {
            App = app;
        }

        #region Parsing

        internal bool IntTryParse(string text, out int value)
        {
            return int.TryParse((text ?? "").Trim(), NumberStyles.Integer, Invariant, out value);
        }

        internal bool DoubleTryParse(string text, out double value)
        {
            return double.TryParse((text ?? "").Trim(), NumberStyles.Float, Invariant, out value);
        }

        /// <summary>
        /// Accepts "true"/"false" in any case, and "1"/"0" as a database may hand them back.
        /// </summary>
        internal bool BoolTryParse(string text, out bool value)
        {
            text = (text ?? "").Trim();
            if (text == "1" || text == "0")
            {
                value = (text == "1");
                return true;
            }
            return bool.TryParse(text, out value);
        }

        /// <summary>
        /// Tries the OBS form "MM/dd/yy HH:mm:ss" first, then the machine's own form (as
        /// DateTime.ToString writes it) and the invariant one. Text without a date, such as a time
        /// alone, fails.
        /// </summary>
        internal bool DateTimeTryParse(string text, out DateTime value)
        {
            text = (text ?? "").Trim();
            if (DateTime.TryParseExact(text, "M/d/yy H:mm:ss", Invariant, DateTimeStyles.AllowWhiteSpaces, out value))
                return true;
            if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out value)
                || DateTime.TryParse(text, Invariant, DateTimeStyles.NoCurrentDateDefault, out value))
            {
                if (value.Date != DateTime.MinValue.Date)
                    return true;
            }
            value = DateTime.MinValue;
            return false;
        }

        #endregion Parsing

        #region Fixed Width Fields and Dates

        /// <summary>
        /// Left-aligned field: the trimmed text padded on the right with pad, or cut to length.
        /// </summary>
        internal string FixedLengthLeft(string text, string pad, int length)
        {
            return FixedLengthLeft(text, pad, length, true);
        }

        /// <summary>
        /// As the 3-argument form; with trim false the text keeps its leading and trailing spaces,
        /// so a whole file line keeps its columns.
        /// </summary>
        internal string FixedLengthLeft(string text, string pad, int length, bool trim)
        {
            text = text ?? "";
            if (trim)
                text = text.Trim();
            if (text.Length > length)
                return text.Substring(0, length);
            return text.PadRight(length, PadChar(pad));
        }

        /// <summary>
        /// Right-aligned field: the trimmed text padded on the left with pad, or cut to length.
        /// </summary>
        internal string FixedLengthRight(string text, string pad, int length)
        {
            text = (text ?? "").Trim();
            if (text.Length > length)
                return text.Substring(0, length);
            return text.PadLeft(length, PadChar(pad));
        }

        private static char PadChar(string pad)
        {
            return string.IsNullOrEmpty(pad) ? ' ' : pad[0];
        }

        /// <summary>
        /// The number rounded to decimals, for example "5.256" with 2 gives "5.26". Text that is
        /// not a number comes back as it is.
        /// </summary>
        internal string RoundString(string number_text, int decimals)
        {
            double value;
            if (!DoubleTryParse(number_text, out value))
                return number_text;
            return value.ToString("F" + decimals, Invariant);
        }

        /// <summary>
        /// OBS date, "MM/dd/yy".
        /// </summary>
        internal string DateTimeToOBSDate(DateTime value)
        {
            return value.ToString("MM/dd/yy", Invariant);
        }

        /// <summary>
        /// OBS time, "HH:mm:ss".
        /// </summary>
        internal string DateTimeToOBSTime(DateTime value)
        {
            return value.ToString("HH:mm:ss", Invariant);
        }

        /// <summary>
        /// LandXML date, "yyyy-MM-dd".
        /// </summary>
        internal string DateTimeToLandXMLDate(DateTime value)
        {
            return value.ToString("yyyy-MM-dd", Invariant);
        }

        /// <summary>
        /// LandXML date and time, "yyyy-MM-ddTHH:mm:ss".
        /// </summary>
        internal string DataTimeToLandXMLDateTime(DateTime value)
        {
            return value.ToString("yyyy-MM-dd'T'HH:mm:ss", Invariant);
        }

        #endregion Fixed Width Fields and Dates

        #region Angles

        /// <summary>
        /// Splits "deg min sec" (space separated; missing parts are 0) without any carry, so that
        /// "10 60 0" gives minutes 60. Parts that are not numbers count as 0.
        /// </summary>
        internal void DisplayAngleToComponents(string angle_display, out int deg, out int min, out double sec)
        {
            double[] parts = SplitAngle(angle_display);
            deg = (int)parts[0];
            min = (int)parts[1];
            sec = parts[2];
        }

        /// <summary>
        /// As the other form with whole seconds: round_seconds true rounds them, false cuts the
        /// fraction.
        /// </summary>
        internal void DisplayAngleToComponents(string angle_display, out int deg, out int min, out int sec, bool round_seconds)
        {
            double dsec;
            DisplayAngleToComponents(angle_display, out deg, out min, out dsec);
            sec = (int)(round_seconds ? Math.Round(dsec) : Math.Floor(dsec));
        }

        private double[] SplitAngle(string angle_display)
        {
            double[] parts = new double[3];
            string[] texts = (angle_display ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < texts.Length && i < 3; i++)
            {
                double value;
                if (DoubleTryParse(texts[i], out value))
                    parts[i] = (i < 2) ? Math.Floor(value) : value;
            }
            return parts;
        }

        /// <summary>
        /// The normalised display of an angle: seconds rounded to 0.1, carried into minutes and
        /// degrees, degrees kept in 0-359, for example "10 60 0" gives "11 0 0" and "5 7 9.25"
        /// gives "5 7 9.3".
        /// </summary>
        internal string GetValidAngleDisplay(string angle_display)
        {
            double[] parts = SplitAngle(angle_display);
            return DisplayAngleFromSeconds(parts[0] * 3600 + parts[1] * 60 + parts[2]);
        }

        /// <summary>
        /// The display of an angle the instrument returned in parts, in the same form as typed
        /// angles.
        /// </summary>
        internal string HandHeldAngleDisplay(string deg, string min, string sec)
        {
            return GetValidAngleDisplay(deg + " " + min + " " + sec);
        }

        /// <summary>
        /// "deg min sec" of an angle in seconds, for example 324010 gives "90 0 10".
        /// </summary>
        internal string DisplayAngleFromSeconds(double seconds)
        {
            int deg, min, tenths;
            TenthsToComponents(seconds, out deg, out min, out tenths);
            return deg.ToString(Invariant) + " " + min.ToString(Invariant) + " " + (tenths / 10.0).ToString("0.#", Invariant);
        }

        /// <summary>
        /// LandXML angle in the "decimal dd.mm.ss" unit: degrees, '.', two digits of minutes, two
        /// of seconds and one of tenths, for example "90", "0", "10.5" gives "90.00105".
        /// </summary>
        internal string AngleComponentsToDisplay(string deg, string min, string sec)
        {
            double[] parts = SplitAngle(deg + " " + min + " " + sec);
            int d, m, tenths;
            TenthsToComponents(parts[0] * 3600 + parts[1] * 60 + parts[2], out d, out m, out tenths);
            return d.ToString(Invariant) + "." + m.ToString("00", Invariant) + tenths.ToString("000", Invariant);
        }

        private static void TenthsToComponents(double seconds, out int deg, out int min, out int tenths)
        {
            long full_circle = 360L * 3600 * 10;
            long total = (long)Math.Round(seconds * 10, MidpointRounding.AwayFromZero);
            total = ((total % full_circle) + full_circle) % full_circle;
            deg = (int)(total / 36000);
            min = (int)(total % 36000 / 600);
            tenths = (int)(total % 600);
        }

        /// <summary>
        /// "D" (direct) for a zenith angle below 180 degrees, "R" (reverse) from 180 on. An empty
        /// zenith counts as 0, so it gives "D".
        /// </summary>
        internal string GetTelescopeFaceFromAngle(string zenith_display)
        {
            int deg, min;
            double sec;
            DisplayAngleToComponents(zenith_display, out deg, out min, out sec);
            return (deg % 360 < 180) ? "D" : "R";
        }

        #endregion Angles

        #region Distances and Stations

        /// <summary>
        /// The number rounded to decimals and, when the text carries a letter flag, the flag after
        /// one space: "412.3456S" with 3 gives "412.346 S", "72" with 0 gives "72". Empty or
        /// non-numeric text gives "".
        /// </summary>
        internal string DisplayDistanceAndType(string value, int decimals)
        {
            return DisplayDistanceAndType(value, decimals, "");
        }

        /// <summary>
        /// As the 2-argument form; default_type is the flag used when the text carries none, for
        /// example "100" with "H" gives "100.000 H".
        /// </summary>
        internal string DisplayDistanceAndType(string value, int decimals, string default_type)
        {
            double number;
            string flag;
            if (!SplitNumberAndFlag(value, out number, out flag))
                return "";
            if (flag == "")
                flag = (default_type ?? "").Trim();
            string display = number.ToString("F" + decimals, Invariant);
            if (flag != "")
                display += " " + flag;
            return display;
        }

        /// <summary>
        /// Splits "412.345 S" into 412.345 and "S"; a missing number gives 0, a missing flag "".
        /// </summary>
        internal void SplitDisplayToDistanceAndSuffix(string display, out double value, out string suffix)
        {
            SplitNumberAndFlag(display, out value, out suffix);
        }

        /// <summary>
        /// Offset display: the size of the offset rounded to decimals and its side, "L" or "R".
        /// Without a typed side a negative value is "L", for example "-12.3" gives "12.30 L". A
        /// saved offset is therefore negative for "L".
        /// </summary>
        internal string GetValidOffsetDisplay(string offset_display, int decimals)
        {
            double number;
            string flag;
            if (!SplitNumberAndFlag(offset_display, out number, out flag))
                return "";
            if (flag == "")
                flag = (number < 0) ? "L" : "R";
            return Math.Abs(number).ToString("F" + decimals, Invariant) + " " + flag;
        }

        /// <summary>
        /// Digits, signs and '.' make the number, the first letter (upper-cased) the flag, spaces
        /// are skipped. False when the number does not parse.
        /// </summary>
        private bool SplitNumberAndFlag(string text, out double number, out string flag)
        {
            string digits = "";
            flag = "";
            foreach (char c in (text ?? ""))
            {
                if (char.IsDigit(c) || c == '.' || c == '-' || c == '+')
                    digits += c;
                else if (char.IsLetter(c) && flag == "")
                    flag = char.ToUpper(c, Invariant).ToString();
            }
            if (DoubleTryParse(digits, out number))
                return true;
            number = 0;
            return false;
        }

        /// <summary>
        /// "12+34.56" gives 1234.56 (hundreds before the '+'); text without '+' is the plain
        /// number. Text that does not parse gives 0.
        /// </summary>
        internal double ConvertStationTextToValue(string station_text)
        {
            string[] parts = (station_text ?? "").Split('+');
            double hundreds = 0, rest = 0;
            if (parts.Length == 1)
            {
                DoubleTryParse(parts[0], out rest);
                return rest;
            }
            if (!DoubleTryParse(parts[0], out hundreds) || !DoubleTryParse(parts[1], out rest))
                return 0;
            return hundreds * 100 + rest;
        }

        /// <summary>
        /// 1234.56 gives "12+34.56", 5.5 gives "0+05.50".
        /// </summary>
        internal string ConvertStationValueToText(double station_value)
        {
            long cents = (long)Math.Round(station_value * 100);
            return (cents / 10000).ToString(Invariant) + "+" + ((cents % 10000) / 100.0).ToString("00.00", Invariant);
        }

        #endregion Distances and Stations

        #region Feature Codes

        /// <summary>
        /// Splits "CODE-description" at the first '-': "TREE-OAK" gives "TREE" and "OAK"; text
        /// without '-' is all code.
        /// </summary>
        internal void ParseFeatureDescription(string feature_text, out string alias, out string description)
        {
            feature_text = feature_text ?? "";
            int dash = feature_text.IndexOf('-');
            if (dash < 0)
            {
                alias = feature_text.Trim();
                description = "";
                return;
            }
            alias = feature_text.Substring(0, dash).Trim();
            description = feature_text.Substring(dash + 1);
        }

        /// <summary>
        /// The "code" or the "desc" part of a feature code, as ParseFeatureDescription splits it.
        /// </summary>
        internal string ParseFeatureCode(string feature_code, string part)
        {
            string code, desc;
            ParseFeatureDescription(feature_code, out code, out desc);
            return (part == "desc") ? desc : code;
        }

        /// <summary>
        /// The code before '-' must be 1 to 8 letters or digits (upper-cased here), otherwise the
        /// result is false. An alias of a settings feature code of this geometry type ("P" or
        /// "C") is replaced by its feature, for example "CM-IRON" gives "MON-IRON"; other codes
        /// are kept. The description is kept as typed. project_units is not needed by these rules.
        /// </summary>
        internal bool ValidateFeatureCode(string feature_text, string feature_geometry, string project_units, out string new_text, out string message)
        {
            new_text = feature_text;
            message = "";

            string code, desc;
            ParseFeatureDescription(feature_text, out code, out desc);
            code = code.ToUpper(Invariant);
            if (code.Length < 1 || code.Length > 8)
                return false;
            foreach (char c in code)
            {
                if ("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".IndexOf(c) < 0)
                    return false;
            }

            XmlNode feature_codes = (App.Settings_XML == null) ? null : App.Settings_XML.SelectSingleNode("EFBMetaData/FeatureCodes");
            if (feature_codes != null)
            {
                foreach (XmlNode node in feature_codes)
                {
                    XmlElement element = node as XmlElement;
                    if (element == null || string.Compare(element.GetAttribute("fc_type").Trim(), (feature_geometry ?? "").Trim(), true, Invariant) != 0)
                        continue;
                    if (element.GetAttribute("feature") == code)
                        break;
                    if (element.GetAttribute("alias") == code)
                    {
                        code = element.GetAttribute("feature");
                        break;
                    }
                }
            }

            new_text = code;
            if (feature_text.IndexOf('-') >= 0)
                new_text += "-" + desc;
            return true;
        }

        #endregion Feature Codes

        #region LandXML Values

        /// <summary>
        /// OBS point geometry to LandXML pointGeometry: "P" gives "point"; other values pass.
        /// </summary>
        internal string PointGeomOBStoLandXML(string value)
        {
            return (value == "P") ? "point" : (value ?? "");
        }

        /// <summary>
        /// OBS DTM attribute to LandXML DTMAttribute: "G" (ground) gives "random", "F" (feature,
        /// not ground) gives "exclude"; other values pass.
        /// </summary>
        internal string DTMAttributeOSBtoLandXML(string value)
        {
            if (value == "G")
                return "random";
            if (value == "F")
                return "exclude";
            return value ?? "";
        }

        /// <summary>
        /// OBS telescope face to LandXML directFace: "D" gives "true", "R" "false", else "".
        /// </summary>
        internal string DirectFaceOBStoLandXML(string value)
        {
            if (value == "D")
                return "true";
            if (value == "R")
                return "false";
            return "";
        }

        #endregion LandXML Values
    }
}
