/*
 * Turns survey observation rows and chain rows into fixed-width text lines, each brought to 80
 * columns and written to a StreamWriter the caller supplies. Each observation writer takes one
 * DataRow and starts its line with a five-character tag. The tag holds a two-digit record code
 * from 01 to 09 and an optional M or D flag. The writer then appends the time and the fields its
 * record type carries, leaving blank runs where other types put fields, so shared fields stay in
 * the same columns. WriteChainRecords instead reads a segment's chains from a SqlCe reader,
 * brackets them with R lines, and writes F lines plus remarks for each chain. Numeric fields other
 * than the timestamp are parsed first and left blank when parsing fails.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows.Forms;


namespace _Common.Survey
{
  internal partial class _Application
  {
    /// <summary>
    /// Writes the code 01 line, the fullest observation layout; nothing is written for a null row.
    /// If each FixedLength call returns exactly its width, the fields fall at these columns: tag
    /// 0-4, time 5-12, target height 16-21, eccentric distance 24-28, orientation 30, position
    /// 32-33, telescope 35, horizontal angle 37-47, vertical angle 49-59, distance 61-69, distance
    /// type 71. The other observation writers keep these columns for whichever fields they share.
    /// </summary>
    private void WriteHVDRecord(DataRow drObservationReading, StreamWriter sw)
    {
      double dDistance;
      double dE;
      bool bDeleted = false, bModified = false;

      string sOutputString = "";

      if (drObservationReading != null)
      {
        // TimeStamp must hold text Convert.ToDateTime can parse. An empty or DBNull value turns
        // into an empty string here, and the conversion throws before any text is written.
        DateTime dTime = Convert.ToDateTime(drObservationReading["TimeStamp"].ToString());

        // The tag is always five characters: record letter, flag slot, two-digit code and a space.
        // That keeps the time field at column 5 whichever flag is set.
        sOutputString = "O 01 ";

        // Modified puts M in the flag slot; a value BoolTryParse rejects leaves the tag as it was.
        if (FormatMethods.BoolTryParse(drObservationReading["Modified"].ToString(), out bModified))
          if (bModified)
            sOutputString = "OM01 ";

        // Deleted is checked after Modified, so a row flagged both ways is tagged OD01, not OM01.
        if (FormatMethods.BoolTryParse(drObservationReading["Deleted"].ToString(), out bDeleted))
          if (bDeleted)
            sOutputString = "OD01 ";

        sOutputString += FormatMethods.FixedLengthLeft((FormatMethods.DateTimeToOBSTime(dTime)), " ", 8);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 3);

        // Target height gets three decimals, right-aligned in six columns, e.g. 1.5 becomes 1.500.
        // An empty or unparseable value leaves six blanks, so later fields keep their columns.
        if (FormatMethods.DoubleTryParse(drObservationReading["TargetHeight"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.000"), " ", 6);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 6);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 2);

        // Eccentric distance gets two decimals in five columns, e.g. 0.25 stays 0.25 and 3 becomes
        // 3.00.
        if (FormatMethods.DoubleTryParse(drObservationReading["EccentricDistance"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.00"), " ", 5);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 5);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        // EccentricOrientation, PositionNo and TelescopeOrient are copied as their stored text
        // without parsing, so widths of 1, 2 and 1 are all the room they get.
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["EccentricOrientation"].ToString(), " ", 1);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["PositionNo"].ToString(), " ", 2);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthLeft(drObservationReading["TelescopeOrient"].ToString(), " ", 1);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        // Degrees and minutes are copied as stored text; only seconds are parsed, to one decimal
        // in four columns, e.g. 12.34 becomes 12.3.
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["HorizDeg"].ToString(), " ", 3);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["HorizMin"].ToString(), " ", 2);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);

        if (FormatMethods.DoubleTryParse(drObservationReading["HorizSec"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.0"), " ", 4);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 4);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        // The vertical angle repeats the horizontal pattern: degrees 3, minutes 2, seconds 4 with
        // one decimal, each separated by a blank.
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["VertDeg"].ToString(), " ", 3);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["VertMin"].ToString(), " ", 2);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);

        if (FormatMethods.DoubleTryParse(drObservationReading["VertSec"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.0"), " ", 4);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 4);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);

        // A distance below 0.001, including zero or a negative value, is raised to 0.001. So 0 and
        // -3.2 both print as 0.001, while 245.6789 prints as 245.679.
        if (FormatMethods.DoubleTryParse(drObservationReading["Distance"].ToString(), out dDistance))
        {
          if (dDistance < .001)
            dDistance = .001;

          sOutputString += FormatMethods.FixedLengthRight(dDistance.ToString("#0.000"), " ", 9);
        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 9);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        // DistanceType is copied as text and left-aligned in one column.
        sOutputString += FormatMethods.FixedLengthLeft(drObservationReading["DistanceType"].ToString(), " ", 1);


        // Short layouts are filled out with trailing blanks to the common 80-column line width.
        sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
        sw.WriteLine(sOutputString);

      }
    }

    /// <summary>
    /// Writes the code 02 line: the code 01 layout without the vertical angle. Fields up to
    /// horizontal seconds, and from distance on, fall at the same columns as in code 01.
    /// </summary>
    private void WriteHDRecord(DataRow drObservationReading, StreamWriter sw)
    {
      double dDistance;
      double dE;
      bool bDeleted = false, bModified = false;

      string sOutputString = "";

      if (drObservationReading != null)
      {
        DateTime dTime = Convert.ToDateTime(drObservationReading["TimeStamp"].ToString());

        // Same tag rules as code 01: Deleted overrides Modified, giving OD02 over OM02.
        sOutputString = "O 02 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Modified"].ToString(), out bModified))
          if (bModified)
            sOutputString = "OM02 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Deleted"].ToString(), out bDeleted))
          if (bDeleted)
            sOutputString = "OD02 ";

        sOutputString += FormatMethods.FixedLengthLeft((FormatMethods.DateTimeToOBSTime(dTime)), " ", 8);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 3);

        if (FormatMethods.DoubleTryParse(drObservationReading["TargetHeight"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.000"), " ", 6);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 6);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 2);

        if (FormatMethods.DoubleTryParse(drObservationReading["EccentricDistance"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.00"), " ", 5);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 5);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["EccentricOrientation"].ToString(), " ", 1);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["PositionNo"].ToString(), " ", 2);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthLeft(drObservationReading["TelescopeOrient"].ToString(), " ", 1);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["HorizDeg"].ToString(), " ", 3);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["HorizMin"].ToString(), " ", 2);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);

        if (FormatMethods.DoubleTryParse(drObservationReading["HorizSec"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.0"), " ", 4);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 4);

        // Thirteen blanks stand in for the code 01 vertical block and the blanks around it (1 + 3
        // + 1 + 2 + 1 + 4 + 1). That keeps distance starting at column 61.
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 13);

        if (FormatMethods.DoubleTryParse(drObservationReading["Distance"].ToString(), out dDistance))
        {
          // Same 0.001 floor as the other records that carry a distance.
          if (dDistance < .001)
            dDistance = .001;

          sOutputString += FormatMethods.FixedLengthRight(dDistance.ToString("#0.000"), " ", 9);
        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 9);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthLeft(drObservationReading["DistanceType"].ToString(), " ", 1);


        sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
        sw.WriteLine(sOutputString);

      }
    }

    /// <summary>
    /// Writes the code 03 line: target height, position, telescope and both angles, with no
    /// eccentric fields and no distance.
    /// </summary>
    private void WriteHVRecord(DataRow drObservationReading, StreamWriter sw)
    {
      double dE;
      bool bDeleted = false, bModified = false;

      string sOutputString = "";

      if (drObservationReading != null)
      {
        DateTime dTime = Convert.ToDateTime(drObservationReading["TimeStamp"].ToString());

        sOutputString = "O 03 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Modified"].ToString(), out bModified))
          if (bModified)
            sOutputString = "OM03 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Deleted"].ToString(), out bDeleted))
          if (bDeleted)
            sOutputString = "OD03 ";

        sOutputString += FormatMethods.FixedLengthLeft((FormatMethods.DateTimeToOBSTime(dTime)), " ", 8);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 3);

        if (FormatMethods.DoubleTryParse(drObservationReading["TargetHeight"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.000"), " ", 6);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 6);

        // Ten blanks replace the code 01 span from the two-blank gap through eccentric orientation
        // (2 + 5 + 1 + 1 + 1). PositionNo therefore starts at column 32, as it does there.
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 10);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["PositionNo"].ToString(), " ", 2);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthLeft(drObservationReading["TelescopeOrient"].ToString(), " ", 1);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["HorizDeg"].ToString(), " ", 3);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["HorizMin"].ToString(), " ", 2);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);

        if (FormatMethods.DoubleTryParse(drObservationReading["HorizSec"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.0"), " ", 4);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 4);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["VertDeg"].ToString(), " ", 3);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["VertMin"].ToString(), " ", 2);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);

        if (FormatMethods.DoubleTryParse(drObservationReading["VertSec"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.0"), " ", 4);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 4);

        // Vertical seconds end at column 59; padding fills the rest of the line.
        sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
        sw.WriteLine(sOutputString);

      }
    }

    /// <summary>
    /// Writes the code 04 line: target height, position, telescope and the horizontal angle only.
    /// </summary>
    private void WriteHRecord(DataRow drObservationReading, StreamWriter sw)
    {
      double dE;
      bool bDeleted = false, bModified = false;

      string sOutputString = "";

      if (drObservationReading != null)
      {
        DateTime dTime = Convert.ToDateTime(drObservationReading["TimeStamp"].ToString());

        sOutputString = "O 04 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Modified"].ToString(), out bModified))
          if (bModified)
            sOutputString = "OM04 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Deleted"].ToString(), out bDeleted))
          if (bDeleted)
            sOutputString = "OD04 ";

        sOutputString += FormatMethods.FixedLengthLeft((FormatMethods.DateTimeToOBSTime(dTime)), " ", 8);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 3);

        if (FormatMethods.DoubleTryParse(drObservationReading["TargetHeight"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.000"), " ", 6);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 6);

        // The same ten-blank gap as code 03 keeps PositionNo at column 32.
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 10);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["PositionNo"].ToString(), " ", 2);


        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthLeft(drObservationReading["TelescopeOrient"].ToString(), " ", 1);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["HorizDeg"].ToString(), " ", 3);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["HorizMin"].ToString(), " ", 2);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);

        if (FormatMethods.DoubleTryParse(drObservationReading["HorizSec"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.0"), " ", 4);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 4);

        // The line ends after horizontal seconds at column 47, so padding supplies the last 32
        // columns.
        sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
        sw.WriteLine(sOutputString);

      }
    }

    /// <summary>
    /// Writes the code 05 line: the vertical angle and distance without the horizontal angle.
    /// </summary>
    private void WriteVDRecord(DataRow drObservationReading, StreamWriter sw)
    {
      double dDistance;
      double dE;
      bool bDeleted = false, bModified = false;
      string sOutputString = "";

      if (drObservationReading != null)
      {
        DateTime dTime = Convert.ToDateTime(drObservationReading["TimeStamp"].ToString());
        sOutputString = "O 05 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Modified"].ToString(), out bModified))
          if (bModified)
            sOutputString = "OM05 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Deleted"].ToString(), out bDeleted))
          if (bDeleted)
            sOutputString = "OD05 ";

        sOutputString += FormatMethods.FixedLengthLeft((FormatMethods.DateTimeToOBSTime(dTime)), " ", 8);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 3);

        if (FormatMethods.DoubleTryParse(drObservationReading["TargetHeight"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.000"), " ", 6);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 6);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 10);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["PositionNo"].ToString(), " ", 2);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthLeft(drObservationReading["TelescopeOrient"].ToString(), " ", 1);
        // These thirteen blanks cover the blank before the horizontal block, the block itself and
        // the blank after it. So VertDeg follows with no separating blank and lands at column 49,
        // as in code 01.
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 13);

        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["VertDeg"].ToString(), " ", 3);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["VertMin"].ToString(), " ", 2);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);

        if (FormatMethods.DoubleTryParse(drObservationReading["VertSec"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.0"), " ", 4);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 4);

        // This blank, at column 60, separates vertical seconds from the distance field at 61.
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);

        if (FormatMethods.DoubleTryParse(drObservationReading["Distance"].ToString(), out dDistance))
        {
          if (dDistance < .001)
            dDistance = .001;
          sOutputString += FormatMethods.FixedLengthRight(dDistance.ToString("#0.000"), " ", 9);
        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 9);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthLeft(drObservationReading["DistanceType"].ToString(), " ", 1);


        sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
        sw.WriteLine(sOutputString);

      }
    }

    /// <summary>
    /// Writes the code 06 line: target height, position, telescope, distance and distance type,
    /// with no angles.
    /// </summary>
    private void WriteDRecord(DataRow drObservationReading, StreamWriter sw)
    {
      double dDistance;
      double dE;
      bool bDeleted = false, bModified = false;
      string sOutputString = "";

      if (drObservationReading != null)
      {
        DateTime dTime = Convert.ToDateTime(drObservationReading["TimeStamp"].ToString());

        sOutputString = "O 06 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Modified"].ToString(), out bModified))
          if (bModified)
            sOutputString = "OM06 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Deleted"].ToString(), out bDeleted))
          if (bDeleted)
            sOutputString = "OD06 ";

        sOutputString += FormatMethods.FixedLengthLeft((FormatMethods.DateTimeToOBSTime(dTime)), " ", 8);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 3);

        if (FormatMethods.DoubleTryParse(drObservationReading["TargetHeight"].ToString(), out dE))
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.000"), " ", 6);
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 6);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 10);
        sOutputString += FormatMethods.FixedLengthRight(drObservationReading["PositionNo"].ToString(), " ", 2);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthLeft(drObservationReading["TelescopeOrient"].ToString(), " ", 1);
        // Twenty-five blanks span columns 36-60, the whole angle area of code 01 including its
        // surrounding blanks, so distance starts at column 61.
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 25);

        // Distance gets the same 0.001 floor as in codes 01, 02 and 05.
        if (FormatMethods.DoubleTryParse(drObservationReading["Distance"].ToString(), out dDistance))
        {
          if (dDistance < .001)
            dDistance = .001;
          sOutputString += FormatMethods.FixedLengthRight(dDistance.ToString("#0.000"), " ", 9);
        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 9);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        sOutputString += FormatMethods.FixedLengthLeft(drObservationReading["DistanceType"].ToString(), " ", 1);


        sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
        sw.WriteLine(sOutputString);

      }
    }

    /// <summary>
    /// Writes the code 07 line: station, offset and three hair readings. segment_units chooses the
    /// decimals, and only the exact, case-sensitive string METRIC gives three; any other value,
    /// null included, gives two.
    /// </summary>
    private void WriteSORRecord(DataRow drObservationReading, string segment_units, StreamWriter sw)
    {
      double dDistance;
      double dE;
      bool bDeleted = false, bModified = false;

      string sOutputString = "";

      if (drObservationReading != null)
      {
        DateTime dTime = Convert.ToDateTime(drObservationReading["TimeStamp"].ToString());

        sOutputString = "O 07 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Modified"].ToString(), out bModified))
          if (bModified)
            sOutputString = "OM07 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Deleted"].ToString(), out bDeleted))
          if (bDeleted)
            sOutputString = "OD07 ";

        sOutputString += FormatMethods.FixedLengthLeft((FormatMethods.DateTimeToOBSTime(dTime)), " ", 8);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 3);

        // The format pads the integer part to three digits. For example, 12.5 becomes 012.500 with
        // METRIC and 012.50 otherwise, and 1234.5 becomes 1234.500, still inside nine columns.
        if (FormatMethods.DoubleTryParse(drObservationReading["Station"].ToString(), out dE))
        {
          if (segment_units == "METRIC")
            sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#000.000"), " ", 9);
          else
            sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#000.00"), " ", 9);
        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 9);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);


        // Offset keeps its sign, e.g. -3.25 becomes -3.250 with METRIC or -3.25 otherwise,
        // right-aligned in seven columns.
        if (FormatMethods.DoubleTryParse(drObservationReading["Offset"].ToString(), out dE))
        {
          if (segment_units == "METRIC")
            sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.000"), " ", 7);
          else
            sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.00"), " ", 7);
        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 7);

        // Station fills columns 16-24, a blank follows, and offset fills 26-32. These 26 blanks
        // then move UpperHair to column 59.
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 26);

        // Hair readings get three decimals in six columns and, unlike distances, have no floor.
        // dDistance is only reused as scratch here.
        if (FormatMethods.DoubleTryParse(drObservationReading["UpperHair"].ToString(), out dDistance))
        {
          sOutputString += FormatMethods.FixedLengthRight(dDistance.ToString("#0.000"), " ", 6);
        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 6);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        if (FormatMethods.DoubleTryParse(drObservationReading["MiddleHair"].ToString(), out dDistance))
        {
          sOutputString += FormatMethods.FixedLengthRight(dDistance.ToString("#0.000"), " ", 6);
        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 6);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        // LowerHair ends at column 78, leaving one padding column before 80.
        if (FormatMethods.DoubleTryParse(drObservationReading["LowerHair"].ToString(), out dDistance))
        {
          sOutputString += FormatMethods.FixedLengthRight(dDistance.ToString("#0.000"), " ", 6);
        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 6);

        sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
        sw.WriteLine(sOutputString);

      }
    }

    /// <summary>
    /// Writes the code 08 line: station and offset only, with the same formats and unit rule as
    /// code 07.
    /// </summary>
    private void WriteSORecord(DataRow drObservationReading, string segment_units, StreamWriter sw)
    {
      double dE;
      bool bDeleted = false, bModified = false;

      string sOutputString = "";

      if (drObservationReading != null)
      {
        DateTime dTime = Convert.ToDateTime(drObservationReading["TimeStamp"].ToString());

        sOutputString = "O 08 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Modified"].ToString(), out bModified))
          if (bModified)
            sOutputString = "OM08 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Deleted"].ToString(), out bDeleted))
          if (bDeleted)
            sOutputString = "OD08 ";

        sOutputString += FormatMethods.FixedLengthLeft((FormatMethods.DateTimeToOBSTime(dTime)), " ", 8);
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 3);


        if (FormatMethods.DoubleTryParse(drObservationReading["Station"].ToString(), out dE))
        {
          if (segment_units == "METRIC")
            sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#000.000"), " ", 9);
          else
            sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#000.00"), " ", 9);
        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 9);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);


        if (FormatMethods.DoubleTryParse(drObservationReading["Offset"].ToString(), out dE))
        {
          if (segment_units == "METRIC")
            sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.000"), " ", 7);
          else
            sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.00"), " ", 7);
        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 7);

        // Offset ends at column 32; padding fills the rest.
        sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
        sw.WriteLine(sOutputString);
      }
    }

    /// <summary>
    /// Writes the code 09 line: only the three hair readings, with no target height or station.
    /// </summary>
    private void WriteRRecord(DataRow drObservationReading, StreamWriter sw)
    {

      double dE;
      bool bDeleted = false, bModified = false;

      string sOutputString = "";

      if (drObservationReading != null)
      {
        DateTime dTime = Convert.ToDateTime(drObservationReading["TimeStamp"].ToString());

        sOutputString = "O 09 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Modified"].ToString(), out bModified))
          if (bModified)
            sOutputString = "OM09 ";

        if (FormatMethods.BoolTryParse(drObservationReading["Deleted"].ToString(), out bDeleted))
          if (bDeleted)
            sOutputString = "OD09 ";

        sOutputString += FormatMethods.FixedLengthLeft((FormatMethods.DateTimeToOBSTime(dTime)), " ", 8);
        // Forty-six blanks after the time field put UpperHair at column 59 (13 + 46), the column
        // code 07 uses. The hair readings therefore line up across both record types.
        sOutputString += FormatMethods.FixedLengthLeft("", " ", 46);

        if (FormatMethods.DoubleTryParse(drObservationReading["UpperHair"].ToString(), out dE))
        {
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.000"), " ", 6);
        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 6);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        if (FormatMethods.DoubleTryParse(drObservationReading["MiddleHair"].ToString(), out dE))
        {
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.000"), " ", 6);

        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 6);

        sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
        if (FormatMethods.DoubleTryParse(drObservationReading["LowerHair"].ToString(), out dE))
        {
          sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.000"), " ", 6);

        }
        else
          sOutputString += FormatMethods.FixedLengthRight("", " ", 6);

        sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
        sw.WriteLine(sOutputString);

      }
    }

    /// <summary>
    /// Writes the chains of one segment as F lines, each followed by its remarks, with a fixed R 00
    /// and R 99 pair before the first chain and after the last. If the reader is null or yields no
    /// rows, nothing is written, not even the bracket lines.
    /// </summary>
    private void WriteChainRecords(string segment_id, string segment_units, StreamWriter sw)
    {
      double dE;

      // Set by the first row, so the header pair is written once and the trailer pair is written
      // only when a header was.
      bool bRecordWritten = false;
      string sOutputString = "";
      string[] sStringArray;
      string sTemp;
      string sFC;

      // A null reader skips everything below, including the reader disposal.
      SqlCeDataReader dr = Data.Chains.CreateDataReader("IDX_Segment_ID", segment_id);

      if (dr != null)
      {
        while (dr.Read())
        {

          if (bRecordWritten == false)
          {
            sOutputString = "R 00 00:00:00 12/31/99";
            sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
            sw.WriteLine(sOutputString);
            sOutputString = "R 99 CHAIN DATA STARTS HERE";
            sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
            sw.WriteLine(sOutputString);
            bRecordWritten = true;
          }

          sOutputString = "";

          // The chain's ID is kept for WriteRemarksRecords, which runs after this chain's F lines.
          sFC = Data.Chains.GetString(dr, "ID");

          int i = 0;

          // The F 00 line holds name at columns 5-12, station at 16-24, attribute at 33, zone at
          // 34 and feature code at 36-53.
          sOutputString = "F 00 ";
          sOutputString += FormatMethods.FixedLengthLeft(Data.Chains.GetString(dr, "Name"), " ", 8);
          sOutputString += FormatMethods.FixedLengthLeft("", " ", 3);

          // GetDouble returns -1 for a missing station, which leaves nine blanks; a stored station
          // of exactly -1 is blanked the same way. Unlike codes 07 and 08, there is no three-digit
          // padding, so 12.5 becomes 12.500 or 12.50.
          if ((dE = Data.Chains.GetDouble(dr, "Station", -1d)) != -1d)
          {
            if (segment_units == "METRIC")
              sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.000"), " ", 9);
            else
              sOutputString += FormatMethods.FixedLengthRight(dE.ToString("#0.00"), " ", 9);
          }
          else
            sOutputString += FormatMethods.FixedLengthRight("", " ", 9);

          sOutputString += FormatMethods.FixedLengthLeft("", " ", 8);
          sOutputString += FormatMethods.FixedLengthLeft(Data.Chains.GetString(dr, "Attribute"), " ", 1);
          sOutputString += FormatMethods.FixedLengthLeft(Data.Chains.GetString(dr, "Zone"), " ", 1);
          sOutputString += FormatMethods.FixedLengthLeft("", " ", 1);
          sOutputString += FormatMethods.FixedLengthLeft(OBSSeeCommentOut(Data.Chains.GetString(dr, "FeatureCode")), " ", 18);
          sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
          sw.WriteLine(sOutputString);
          sw.Flush();
          string comment = Data.Chains.GetString(dr, "Comment");

          // A blank or all-space comment writes no F 99 line. Otherwise the whole remaining tail,
          // starting at 0, 75, 150 and so on, goes to the 75-column helper. So a 160-character
          // comment gives three F 99 lines, with the last holding 10 characters.
          if (comment.Trim().Length > 0)
          {
            i = 0;

            do
            {
              sOutputString = "F 99 " + FormatMethods.FixedLengthLeft(comment.Substring(i), " ", 75);
              sw.WriteLine(sOutputString);
              i += 75;
            }
            while (i < comment.Length);
          }

          // Commas and spaces are trimmed from both ends before splitting on commas, and each
          // entry is trimmed again as it is used.
          string fc_list = Data.Chains.GetString(dr, "ShorthandList");
          char[] charToTrim = { ',', ' ' };
          fc_list = fc_list.Trim(charToTrim);
          string sep = ",";
          char[] seps = sep.ToCharArray();
          sStringArray = fc_list.Split(seps);

          sTemp = "F 01 ";
          i = 0;
          sOutputString = "";

          // i tracks the current line's length, counting each entry and its comma. An entry that
          // keeps i below 75 is appended, and the last entry writes the line out. Reaching 75
          // writes the line so far, still ending in its comma, and starts a new line with that
          // entry. Example: AB and CD give i = 2, then 3 after the comma, then 5, and one line F
          // 01 AB,CD.
          for (int ctr = 0; ctr < sStringArray.Length; ctr++)
          {
            i += sStringArray[ctr].Trim().Length;

            if (i < 75)
            {
              sOutputString += sStringArray[ctr].Trim();
              if (ctr < sStringArray.Length - 1)
              {
                sOutputString += ",";
                i++;
              }
              else
              {
                // An empty ShorthandList splits into one empty entry and lands here, so it still
                // writes an F 01 line with no data; the F 02 loop guards against that.
                sOutputString = sTemp + FormatMethods.FixedLengthLeft(sOutputString, " ", 75);
                sw.WriteLine(sOutputString);
                i = 0;
                sOutputString = "";
              }
            }
            else
            {
              sOutputString = sTemp + FormatMethods.FixedLengthLeft(sOutputString, " ", 75);
              sw.WriteLine(sOutputString);
              // The entry opens the new line, so the count restarts at its own length, plus one if
              // a comma follows.
              i = sStringArray[ctr].Trim().Length;
              sOutputString = sStringArray[ctr].Trim();
              if (ctr < sStringArray.Length - 1)
              {
                sOutputString += ",";
                i++;
              }
            }
          }

          // Only the overflow branch can leave text here: a final entry that overflowed sits alone
          // in sOutputString and is written now.
          if (sOutputString.Length > 0)
          {
            sOutputString = sTemp + FormatMethods.FixedLengthLeft(sOutputString, " ", 75);
            sw.WriteLine(sOutputString);
          }

          string gap_fc_list = Data.Chains.GetString(dr, "ExpandedList");
          // Trailing GAP entries, commas and spaces are removed, so they produce no F 02 data. A
          // point name that only ends in G, A or P is kept whole.
          charToTrim = new char[] { ',', ' ' };
          // Only the end is trimmed, so unlike the F 01 list, leading commas or spaces stay and
          // yield an empty first entry.
          gap_fc_list = gap_fc_list.TrimEnd(charToTrim);
          // For example, A,B,GAP,GAP trims to A,B,GAP and then to A,B. A list that is only GAP
          // becomes empty, and the loop stops.
          while (gap_fc_list == "GAP" || gap_fc_list.EndsWith(",GAP"))
            gap_fc_list = gap_fc_list.Substring(0, gap_fc_list.Length - 3).TrimEnd(charToTrim);
          // Reuses the comma separator built for the F 01 list.
          sStringArray = gap_fc_list.Split(seps);

          sTemp = "F 02 ";
          i = 0;
          sOutputString = "";

          // Packs entries into F 02 lines by the same 75-column rule as F 01, with extra checks
          // that skip lines holding no data.
          for (int ctr = 0; ctr < sStringArray.Length; ctr++)
          {
            i += sStringArray[ctr].Trim().Length;

            if (i < 75)
            {
              sOutputString += sStringArray[ctr].Trim();
              if (ctr < sStringArray.Length - 1)
              {
                sOutputString += ",";
                i++;
              }
              else
              {
                // Skips an all-empty line, so an ExpandedList left empty after trimming writes no
                // F 02 line.
                if (sOutputString.Trim().Length > 0)
                {
                  sOutputString = sTemp + FormatMethods.FixedLengthLeft(sOutputString, " ", 75);
                  sw.WriteLine(sOutputString);
                }
                i = 0;
                sOutputString = "";
              }
            }
            else
            {
              sOutputString = sTemp + FormatMethods.FixedLengthLeft(sOutputString, " ", 75);
              sw.WriteLine(sOutputString);
              i = sStringArray[ctr].Trim().Length;
              sOutputString = sStringArray[ctr].Trim();
              if (ctr < sStringArray.Length - 1)
              {
                sOutputString += ",";
                i++;
              }
            }
          }

          // A leftover final entry is trimmed before padding, unlike the F 01 leftover.
          if (sOutputString.Trim().Length > 0)
          {
            sOutputString = sTemp + FormatMethods.FixedLengthLeft(sOutputString.Trim(), " ", 75);
            sw.WriteLine(sOutputString);
          }

          // Remarks for this chain follow its F lines, keyed by the chains table ID and the chain
          // ID read above.
          WriteRemarksRecords(Data.Chains.TableID, sFC, sw);
        }

        // The reader is closed after the last row and before the trailer lines are written.
        Data.CloseAndDispose(dr);

        // The trailer pair mirrors the header: it is written only if at least one chain produced
        // output.
        if (bRecordWritten)
        {
          sOutputString = "R 00 00:00:00 12/31/99";
          sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
          sw.WriteLine(sOutputString);
          sOutputString = "R 99 CHAIN DATA ENDS HERE";
          sOutputString = FormatMethods.FixedLengthLeft(sOutputString, " ", 80);
          sw.WriteLine(sOutputString);
        }
      }
    }
  }
}
