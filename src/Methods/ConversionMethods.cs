using System;

namespace _Common.Survey.Methods
{
    /// <summary>
    /// Numeric survey conversions: angles between their display, seconds and decimal degrees,
    /// and the horizontal and vertical parts of a shot from its zenith angle.
    /// </summary>
    internal class ConversionMethods
    {
        private _Application App;

        internal ConversionMethods(_Application app)
        {
            App = app;
        }

        #region Angles

        /// <summary>
        /// The angle of a "deg min sec" display in seconds, for example "90 0 10" gives 324010.
        /// </summary>
        internal double DisplayAngleToSeconds(string angle_display)
        {
            int deg, min;
            double sec;
            App.FormatMethods.DisplayAngleToComponents(angle_display, out deg, out min, out sec);
            return deg * 3600.0 + min * 60.0 + sec;
        }

        /// <summary>
        /// Decimal degrees to degrees, minutes and seconds, for example 90.5 gives 90, 30, 0.
        /// </summary>
        internal void AngleComponentsFromDouble(double degrees, out int deg, out int min, out double sec)
        {
            double seconds = degrees * 3600;
            deg = (int)Math.Floor(seconds / 3600);
            min = (int)Math.Floor((seconds - deg * 3600.0) / 60);
            sec = seconds - deg * 3600.0 - min * 60.0;
        }

        private static double ZenithRadians(int zenith_deg, int zenith_min, double zenith_sec)
        {
            double zenith = zenith_deg + zenith_min / 60.0 + zenith_sec / 3600.0;
            // A reverse-face zenith (over 180 degrees) stands for 360 - z.
            if (zenith > 180.0) { zenith = 360.0 - zenith; }
            return zenith * Math.PI / 180.0;
        }

        #endregion Angles

        #region Distances

        /// <summary>
        /// Horizontal distance of a slope distance: slope * sin(zenith).
        /// </summary>
        internal double Calc_HorizDistance(int zenith_deg, int zenith_min, double zenith_sec, double slope_distance)
        {
            return slope_distance * Math.Sin(ZenithRadians(zenith_deg, zenith_min, zenith_sec));
        }

        /// <summary>
        /// Height difference of a slope distance: slope * cos(zenith), positive above the
        /// horizon.
        /// </summary>
        internal double Calc_VertDistance(int zenith_deg, int zenith_min, double zenith_sec, double slope_distance)
        {
            return slope_distance * Math.Cos(ZenithRadians(zenith_deg, zenith_min, zenith_sec));
        }

        /// <summary>
        /// Height difference of a horizontal distance: horizontal / tan(zenith).
        /// </summary>
        internal double Calc_VertDistanceFromHorz(int zenith_deg, int zenith_min, double zenith_sec, double horiz_distance)
        {
            return horiz_distance / Math.Tan(ZenithRadians(zenith_deg, zenith_min, zenith_sec));
        }

        #endregion Distances
    }
}
