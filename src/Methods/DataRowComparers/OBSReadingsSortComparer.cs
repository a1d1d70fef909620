/*
 * Orders rows of an OBSReadings DataTable for sorting, using the application's FormatMethods to
 * parse each column from its string form. Rows are ranked first by PositionNo, then by the
 * Modified flag, then (when not modified) by the Deleted flag, and finally by TimeStamp. A value
 * that fails to parse counts as "missing" and gets a fixed place in each step.
 */
namespace _Common.Survey.Methods.DataRowComparers {
    using System;
    using System.Collections.Generic;
    using System.Data;


    /// <summary>
    /// IComparer for rows in an OBSReadings table
    /// </summary>
    /// Used by:
    /// Application.HorizontalGeometryHelpers.ShowHideOnPointPrismList
    /// Application.HorizontalGeometryHelpers.ShowHideOnPointSingleTargetTRAV
    /// Application.HorizontalGeometryHelpers.ShowHideOnPointTRAVList
    /// Application.HorizontalGeometryHelpers.ShowHideOnScreenObsList
    internal class OBSReadingsSortComparer : IComparer<DataRow> {
        /// <summary>
        /// Supplies FormatMethods, which does all the parsing in Compare.
        /// </summary>
        private _Common.Survey._Application App;

        internal OBSReadingsSortComparer(_Common.Survey._Application app) {
            this.App = app;
        }

        public int Compare(DataRow x, DataRow y) {
            int parsed;   //used in tryParse
            // An unparsable PositionNo stays -1, so it sorts before any parsed non-negative
            // position, e.g. -1 vs 3 returns -1.
            int ix = -1; int iy = -1;
            if (App.FormatMethods.IntTryParse(x["PositionNo"].ToString(), out parsed)) { ix = parsed; }
            if (App.FormatMethods.IntTryParse(y["PositionNo"].ToString(), out parsed)) { iy = parsed; }

            if (ix < iy) { return -1; } else if (ix > iy) { return 1; }

            bool bgx, bgy, bx = false, by = false, mx = false, my = false;
            if (App.FormatMethods.BoolTryParse(x["Modified"].ToString(), out bgx)) { bx = bgx; } else { mx = true; }
            if (App.FormatMethods.BoolTryParse(y["Modified"].ToString(), out bgy)) { by = bgy; } else { my = true; }
            // A row whose Modified value cannot be parsed comes first; among parsed rows, false
            // comes before true.
            if (mx && !my) { return -1; } else if (!mx && my) { return 1; }
            if (!mx && !my) { if (!bx && by) { return -1; } if (bx && !by) { return 1; } }
            // Execution only reaches here with both flags equal, so this branch runs when both
            // rows are unmodified or both are unparsable.
            if (!bx) {
                bool dx = false;
                bool dy = false; bool ddx = false; bool ddy = false;
                if (App.FormatMethods.BoolTryParse(x["Deleted"].ToString(), out bgx)) { ddx = bgx; } else { dx = true; }
                if (App.FormatMethods.BoolTryParse(y["Deleted"].ToString(), out bgy)) { ddy = bgy; } else { dy = true; }
                if (dx && !dy) { return -1; } else if (!dx && dy) { return 1; }
                if (!dx && !dy) { if (!ddx && ddy) { return -1; } if (ddx && !ddy) { return 1; } }
            }
            DateTime dtx = DateTime.Now; bool tx = false; DateTime dtxx = DateTime.Now;
            DateTime dty = DateTime.Now; bool ty = false; DateTime dtyy = DateTime.Now;
            if (App.FormatMethods.DateTimeTryParse(x["TimeStamp"].ToString(), out dtx)) { dtxx = dtx; } else { tx = true; }
            if (App.FormatMethods.DateTimeTryParse(y["TimeStamp"].ToString(), out dty)) { dtyy = dty; } else { ty = true; }
            // Unparsable timestamps sort after parsed ones, and two unparsable ones are treated as
            // equal.
            if (tx && !ty) { return 1; } else if (!tx && ty) { return -1; }
            if (tx && ty) { return 0; }
            int retval = dtxx.CompareTo(dtyy);
            // The result is reduced to -1, 0 or 1, so earlier times sort first.
            if (retval < 0) { return -1; } else if (retval > 0) { return 1; }
            return 0;
        }
    }
}
