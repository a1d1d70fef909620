using System;

namespace _Common.Survey.Methods
{
    /// <summary>Placeholder declaration; its behaviour is the work of an open issue.</summary>
    internal class FormatMethods
    {
        internal FormatMethods(_Common.Survey._Application app) { }
        internal bool IntTryParse(string text, out int value) { value = default(int); throw new NotImplementedException(); }
        internal bool DoubleTryParse(string text, out double value) { value = default(double); throw new NotImplementedException(); }
        internal bool BoolTryParse(string text, out bool value) { value = default(bool); throw new NotImplementedException(); }
        internal bool DateTimeTryParse(string text, out DateTime value) { value = default(DateTime); throw new NotImplementedException(); }
        internal string FixedLengthLeft(string text, string pad, int length) { throw new NotImplementedException(); }
        internal string FixedLengthLeft(string text, string pad, int length, bool flag) { throw new NotImplementedException(); }
        internal string FixedLengthRight(string text, string pad, int length) { throw new NotImplementedException(); }
        internal string RoundString(string number_text, int decimals) { throw new NotImplementedException(); }
        internal string DateTimeToOBSDate(DateTime value) { throw new NotImplementedException(); }
        internal string DateTimeToOBSTime(DateTime value) { throw new NotImplementedException(); }
        internal string DateTimeToLandXMLDate(DateTime value) { throw new NotImplementedException(); }
        internal string DataTimeToLandXMLDateTime(DateTime value) { throw new NotImplementedException(); }
        internal void DisplayAngleToComponents(string angle_display, out int deg, out int min, out double sec) { deg = default(int); min = default(int); sec = default(double); throw new NotImplementedException(); }
        internal void DisplayAngleToComponents(string angle_display, out int deg, out int min, out int sec, bool flag) { deg = default(int); min = default(int); sec = default(int); throw new NotImplementedException(); }
        internal string AngleComponentsToDisplay(string deg, string min, string sec) { throw new NotImplementedException(); }
        internal string HandHeldAngleDisplay(string deg, string min, string sec) { throw new NotImplementedException(); }
        internal string DisplayAngleFromSeconds(double seconds) { throw new NotImplementedException(); }
        internal string GetValidAngleDisplay(string angle_display) { throw new NotImplementedException(); }
        internal string GetTelescopeFaceFromAngle(string zenith_display) { throw new NotImplementedException(); }
        internal string DisplayDistanceAndType(string value, int decimals) { throw new NotImplementedException(); }
        internal string DisplayDistanceAndType(string value, int decimals, string default_type) { throw new NotImplementedException(); }
        internal void SplitDisplayToDistanceAndSuffix(string display, out double value, out string suffix) { value = default(double); suffix = default(string); throw new NotImplementedException(); }
        internal string GetValidOffsetDisplay(string offset_display, int decimals) { throw new NotImplementedException(); }
        internal double ConvertStationTextToValue(string station_text) { throw new NotImplementedException(); }
        internal string ConvertStationValueToText(double station_value) { throw new NotImplementedException(); }
        internal void ParseFeatureDescription(string feature_text, out string alias, out string description) { alias = default(string); description = default(string); throw new NotImplementedException(); }
        internal string ParseFeatureCode(string feature_code, string part) { throw new NotImplementedException(); }
        internal bool ValidateFeatureCode(string feature_text, string feature_geometry, string project_units, out string new_text, out string message) { new_text = default(string); message = default(string); throw new NotImplementedException(); }
        internal string PointGeomOBStoLandXML(string value) { throw new NotImplementedException(); }
        internal string DTMAttributeOSBtoLandXML(string value) { throw new NotImplementedException(); }
        internal string DirectFaceOBStoLandXML(string value) { throw new NotImplementedException(); }
    }
}
