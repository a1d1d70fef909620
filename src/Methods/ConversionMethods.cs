using System;

namespace _Common.Survey.Methods
{
    /// <summary>Placeholder declaration; its behaviour is the work of an open issue.</summary>
    internal class ConversionMethods
    {
        internal ConversionMethods(_Common.Survey._Application app) { }
        internal double DisplayAngleToSeconds(string angle_display) { throw new NotImplementedException(); }
        internal void AngleComponentsFromDouble(double degrees, out int deg, out int min, out double sec) { deg = default(int); min = default(int); sec = default(double); throw new NotImplementedException(); }
        internal double Calc_HorizDistance(int zenith_deg, int zenith_min, double zenith_sec, double slope_distance) { throw new NotImplementedException(); }
        internal double Calc_VertDistance(int zenith_deg, int zenith_min, double zenith_sec, double slope_distance) { throw new NotImplementedException(); }
        internal double Calc_VertDistanceFromHorz(int zenith_deg, int zenith_min, double zenith_sec, double horiz_distance) { throw new NotImplementedException(); }
    }
}
