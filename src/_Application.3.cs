/*
 * Exports the survey database to a text file of fixed-width records, each marked by a short code
 * such as "H 00", "C 01" or "O 99". WriteOBS opens the file and calls WriteSegmentHeader, which
 * starts a chain of nested writers: calibrations, then setups under each calibration, then
 * observations under each setup, then readings under each observation. Each level opens its own
 * reader keyed by its parent's ID and closes it when done, so records come out parent first with
 * children right after. The shared PBar progress bar is advanced after most records are written,
 * and it must exist before the chain starts.
 */
using System;
using System.Data.SqlServerCe;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace _Common.Survey
{
	internal partial class _Application
	{
		#region Methods
		#region Outfile

		/// <summary>
		/// Switches the form to the "Switchboard" control and takes a progress bar from whichever
		/// control is then current. The using block disposes the writer before the bar is hidden.
		/// On an exception the writer is still disposed by the using block, the bar is hidden and
		/// PBar cleared, and the message goes to a dialog, so whatever was already written stays in
		/// the file.
		/// </summary>
		internal void WriteOBS(string obs_filepath)
        {
            MainForm.ShowMobileControl("Switchboard", false);
            PBar = MainForm.CurrentMobileControl.ShowProgressBar();
            try
            {
                using (StreamWriter obs_file = new StreamWriter(obs_filepath))
                {
                    // The first bar step happens before any record is written.
                    PBar_Increment();
                    WriteSegmentHeader(obs_file);
                }
                MainForm.CurrentMobileControl.HideProgressBar();
                PBar = null;
            }
            catch (Exception ex)
            {
                MainForm.CurrentMobileControl.HideProgressBar();
                PBar = null;
                MessageBox.Show(ex.Message);
            }
        }

		/// <summary>
		/// Builds the "H 00" and "H 99" header lines from one Segments row, then calls the child
		/// writers in a fixed order: segment remarks, calibrations (with the taping block at their
		/// end), chains, and prefixes.
		/// </summary>
		private void WriteSegmentHeader(StreamWriter sw)
		{
			string rec = "";
			string units = "";
			string segment_id = "";

			// Retrieve Segment data... all segments
			SqlCeDataReader Segments = Data.Segments.CreatePrimaryDataReader();
			// This is an if, not a loop, so only the first segment row is exported. With no row,
			// nothing is written, but the reader is still closed below.
			if (Data.Read(Segments))
			{
				DateTime temp = Data.Segments.GetDateTime(Segments, "TimeStamp");

				// 1st Survey Data record

				rec = "H 00 " + FormatMethods.FixedLengthLeft(Data.Segments.GetString(Segments, "ProjectName"), " ", 16);
				// The widths in this record add up to 80: a 5-character tag, then 16, 8, 8, 1, 8,
				// 20, 7, 3 and 4. The final call at the end of the record then forces the line to
				// 80.
				rec += FormatMethods.FixedLengthLeft("", " ", 8);
				rec += FormatMethods.FixedLengthLeft(FormatMethods.DateTimeToOBSTime(temp), " ", 8);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthLeft(FormatMethods.DateTimeToOBSDate(temp), " ", 8);
				rec += FormatMethods.FixedLengthLeft("", " ", 20);
				rec += FormatMethods.FixedLengthLeft(Data.Segments.GetString(Segments, "Units"), " ", 7);
				rec += FormatMethods.FixedLengthLeft("", " ", 3);
				rec += FormatMethods.FixedLengthLeft(Data.Segments.GetString(Segments, "Version"), " ", 4);
				rec = FormatMethods.FixedLengthLeft(rec, " ", 80);

				sw.WriteLine(rec);
				PBar_Increment();

				// The remarks get a width of 75, so with the 5-character tag the line is 80.
				rec = "H 99 " + FormatMethods.FixedLengthLeft(Data.Segments.GetString(Segments, "Remarks"), " ", 75);
				sw.WriteLine(rec);
				PBar_Increment();

				// Units are read once here and passed down to calibrations, setups and the offset
				// readings, which take them as segment_units.
				units = Data.Segments.GetString(Segments, "Units");
				segment_id = Data.Segments.GetString(Segments, "ID");
				// Segment-level remarks are looked up under the Segments table ID together with the
				// segment ID.
				WriteRemarksRecords(Data.Segments.TableID, segment_id, sw);
				WriteCalibrationRecords(segment_id, units, sw);
				WriteChainRecords(segment_id, units, sw);
				WritePrefixRecords(sw);
			}
			Data.CloseAndDispose(Segments);
		}

		/// <summary>
		/// Writes one block per calibration of the segment. The calibration whose ID equals
		/// TapingCalibrationID is skipped in the loop and written last by WriteTapingRecords.
		/// </summary>
		private void WriteCalibrationRecords(string segment_id, string segment_units, StreamWriter sw)
		{
			// Retrieve Calibration data... one segment
			SqlCeDataReader Calibrations = Data.Calibrations.CreateDataReader("IDX_Segment_ID", segment_id);
			double tmp;
			string rec;

			while (Data.Read(Calibrations))
			{
				rec = "";
				string calibration_id = Data.Calibrations.GetString(Calibrations, "ID");

				// Skipping the taping calibration here keeps it from being written twice, because
				// WriteTapingRecords always writes it after this loop ends.
				if (calibration_id != TapingCalibrationID)
				{
					DateTime temp = Data.Calibrations.GetDateTime(Calibrations, "TimeStamp");

					// 1st Calibration Data Record

					rec = "C 00 ";

					// A deleted calibration is still exported, but its tag becomes "CD00" so the
					// record is kept and marked rather than dropped.
					if (Data.Calibrations.GetBoolean(Calibrations, "Deleted"))
					{
						rec = "CD00 ";
					}

					rec += FormatMethods.FixedLengthLeft(FormatMethods.DateTimeToOBSTime(temp), " ", 8);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(FormatMethods.DateTimeToOBSDate(temp), " ", 8);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthRight(Data.Calibrations.GetString(Calibrations, "Temperature"), " ", 3);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					// -1 is the default handed to GetDouble, and the code treats that value as "no
					// pressure" and writes a blank field of width 4. With "#.0" the leading zero
					// is dropped, so 0.5 becomes ".5".
					tmp = Data.Calibrations.GetDouble(Calibrations, "Pressure", -1);
					if (tmp != -1)
					{
						rec += FormatMethods.FixedLengthRight(tmp.ToString("#.0"), " ", 4);
					}
					else
					{
						rec += FormatMethods.FixedLengthRight("", " ", 4);
					}
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "WeatherCode"), " ", 6);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "OPR"), " ", 3);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "REC"), " ", 3);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "RD1"), " ", 3);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "RD2"), " ", 3);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "RD3"), " ", 3);
					rec = FormatMethods.FixedLengthLeft(rec, " ", 80);

					sw.WriteLine(rec);
					PBar_Increment();

					// 2nd Calibration Data Record
					string cal_comment = Data.Calibrations.GetString(Calibrations, "Comment");
					// Comments that are empty or only whitespace write no line. Any other comment
					// writes at least one line, because the loop below is a do-while.
					if (cal_comment.Trim().Length > 0)
					{
						string header = "C 99 ";
						if (Data.Calibrations.GetBoolean(Calibrations, "Deleted"))
						{
							header = "CD99 ";
						}
						// Each pass hands the rest of the comment from i onward with width 75. For
						// a 160-character comment, i takes the values 0, 75 and 150, giving three
						// lines with the same header.
						int i = 0;
						do
						{
							rec = header + FormatMethods.FixedLengthLeft(cal_comment.Substring(i), " ", 75);
							sw.WriteLine(rec);
							PBar_Increment();
							i += 75;
						} while (i < cal_comment.Length);
					}

					// The "C 01" tag has no deleted form, so this line stays unmarked even when
					// the calibration is deleted.
					rec = "C 01 ";
					rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "Make"), " ", 10);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "Model"), " ", 10);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "SerialNo"), " ", 10);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthRight(Data.Calibrations.GetString(Calibrations, "EDMError"), " ", 2);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthRight(Data.Calibrations.GetString(Calibrations, "EDMppm"), " ", 2);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthRight(Data.Calibrations.GetString(Calibrations, "StadiaFactor"), " ", 3);
					rec = FormatMethods.FixedLengthLeft(rec, " ", 80);

					sw.WriteLine(rec);
					PBar_Increment();

					// Axis Data Record
					SqlCeDataReader AxisTests = Data.AxisTests.CreateDataReader("IDX_Calibration_ID", calibration_id);
					while (Data.Read(AxisTests))
					{
						temp = Data.AxisTests.GetDateTime(AxisTests, "TimeStamp");
						rec = "C 03 ";

						if (Data.AxisTests.GetBoolean(AxisTests, "Deleted"))
						{
							rec = "CD03 ";
						}

						rec += FormatMethods.FixedLengthLeft(FormatMethods.DateTimeToOBSTime(temp), " ", 8);
						rec += FormatMethods.FixedLengthLeft("", " ", 22);
						rec += FormatMethods.FixedLengthLeft(Data.AxisTests.GetString(AxisTests, "TelescopeOrient"), " ", 1);
						rec += FormatMethods.FixedLengthLeft("", " ", 1);

						rec += FormatMethods.FixedLengthRight(Data.AxisTests.GetString(AxisTests, "HorizDeg"), " ", 3);
						rec += FormatMethods.FixedLengthLeft("", " ", 1);
						rec += FormatMethods.FixedLengthRight(Data.AxisTests.GetString(AxisTests, "HorizMin"), " ", 2);
						rec += FormatMethods.FixedLengthLeft("", " ", 1);
						// Seconds use "#0.0", which keeps the leading zero: 7 becomes "7.0". A
						// value of -1 again means blank.
						tmp = Data.AxisTests.GetDouble(AxisTests, "HorizSec", -1);
						if (tmp != -1)
						{
							rec += FormatMethods.FixedLengthRight(tmp.ToString("#0.0"), " ", 4);
						}
						else
						{
							rec += FormatMethods.FixedLengthRight("", " ", 4);
						}

						rec += FormatMethods.FixedLengthLeft("", " ", 1);

						rec += FormatMethods.FixedLengthRight(Data.AxisTests.GetString(AxisTests, "VertDeg"), " ", 3);
						rec += FormatMethods.FixedLengthLeft("", " ", 1);
						rec += FormatMethods.FixedLengthRight(Data.AxisTests.GetString(AxisTests, "VertMin"), " ", 2);
						rec += FormatMethods.FixedLengthLeft("", " ", 1);
						tmp = Data.AxisTests.GetDouble(AxisTests, "VertSec", -1);
						if (tmp != -1)
						{
							rec += FormatMethods.FixedLengthRight(tmp.ToString("#0.0"), " ", 4);
						}
						else
						{
							rec += FormatMethods.FixedLengthRight("", " ", 4);
						}
						rec = FormatMethods.FixedLengthLeft(rec, " ", 80);
						sw.WriteLine(rec);
						PBar_Increment();
					}
					Data.CloseAndDispose(AxisTests);

					// Level Data Record
					SqlCeDataReader LevelTests = Data.LevelTests.CreateDataReader("IDX_Calibration_ID", calibration_id);
					while (Data.Read(LevelTests))
					{
						temp = Data.LevelTests.GetDateTime(LevelTests, "TimeStamp");
						rec = "C 13 ";
						if (Data.LevelTests.GetBoolean(LevelTests, "Deleted"))
						{
							rec = "CD13 ";
						}

						rec += FormatMethods.FixedLengthLeft(FormatMethods.DateTimeToOBSTime(temp), " ", 8);
						rec += FormatMethods.FixedLengthLeft("", " ", 1);

						tmp = Data.LevelTests.GetDouble(LevelTests, "Setup1RodA", -1);
						if (tmp != -1)
						{
							rec += FormatMethods.FixedLengthRight(tmp.ToString("#0.00"), " ", 5);
						}
						else
						{
							rec += FormatMethods.FixedLengthLeft("", " ", 5);
						}

						rec += FormatMethods.FixedLengthLeft("", " ", 1);
						tmp = Data.LevelTests.GetDouble(LevelTests, "Setup1RodB", -1);
						if (tmp != -1)
						{
							rec += FormatMethods.FixedLengthRight(tmp.ToString("#0.00"), " ", 5);
						}
						else
						{
							rec += FormatMethods.FixedLengthLeft("", " ", 5);
						}
						rec += FormatMethods.FixedLengthLeft("", " ", 1);

						tmp = Data.LevelTests.GetDouble(LevelTests, "Setup2RodA", -1);
						if (tmp != -1)
						{
							rec += FormatMethods.FixedLengthRight(tmp.ToString("#0.00"), " ", 5);
						}
						else
						{
							rec += FormatMethods.FixedLengthLeft("", " ", 5);
						}

						rec += FormatMethods.FixedLengthLeft("", " ", 1);
						tmp = Data.LevelTests.GetDouble(LevelTests, "Setup2RodB", -1);
						if (tmp != -1)
						{
							rec += FormatMethods.FixedLengthRight(tmp.ToString("#0.00"), " ", 5);
						}
						else
						{
							rec += FormatMethods.FixedLengthLeft("", " ", 5);
						}
						rec = FormatMethods.FixedLengthLeft(rec, " ", 80);

						sw.WriteLine(rec);
						PBar_Increment();
					}
					Data.CloseAndDispose(LevelTests);
					// Calibration remarks and then its setups come after all of its test lines, so
					// each setup block sits inside the calibration it belongs to.
					WriteRemarksRecords(Data.Calibrations.TableID, calibration_id, sw);
					WriteSetupRecords(calibration_id, segment_units, sw);
				}
			}
			Data.CloseAndDispose(Calibrations);
			// Called after the calibration reader is closed, so the taping block always ends the
			// calibration section.
			WriteTapingRecords(segment_units, sw);
		}

		/// <summary>
		/// Writes the taping calibration, but only when at least one setup refers to it. The block
		/// is framed by fixed "R 00" and "R 99" start and end lines, and unlike a normal
		/// calibration it has no level-test lines.
		/// </summary>
		private void WriteTapingRecords(string segment_units, StreamWriter sw)
		{
			// Retrieve Taping Calibration
			SqlCeDataReader Setups;

			// This is a probe for setups under the taping calibration: with none, the method
			// returns before writing anything. If the probe throws, the exception is swallowed and
			// the method goes on to look up the calibration anyway.
			try
			{
				Setups = Data.Setups.CreateDataReader("IDX_Calibration_ID", TapingCalibrationID);
				if (!Data.Read(Setups))
				{
					Data.CloseAndDispose(Setups);
					return;
				}
				Data.CloseAndDispose(Setups);
			}
			catch { }
			SqlCeDataReader Calibrations = Data.Calibrations.CreatePrimaryDataReader(TapingCalibrationID);
			if (Data.Read(Calibrations))
			{
				string rec;
				double tmp;

				// The framing lines have fixed text and do not advance the progress bar.
				rec = "R 00 00:00:00 12/31/99";
				rec = FormatMethods.FixedLengthLeft(rec, " ", 80);
				sw.WriteLine(rec);
				rec = "R 99 TAPE OBSERVATION DATA STARTS HERE";
				rec = FormatMethods.FixedLengthLeft(rec, " ", 80);
				sw.WriteLine(rec);

				rec = "";
				string calibration_id = Data.Calibrations.GetString(Calibrations, "ID");
				DateTime temp = Data.Calibrations.GetDateTime(Calibrations, "TimeStamp");

				// 1st Calibration Data Record

				rec = "C 00 ";

				if (Data.Calibrations.GetBoolean(Calibrations, "Deleted"))
				{
					rec = "CD00 ";
				}

				rec += FormatMethods.FixedLengthLeft(FormatMethods.DateTimeToOBSTime(temp), " ", 8);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthLeft(FormatMethods.DateTimeToOBSDate(temp), " ", 8);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthRight(Data.Calibrations.GetString(Calibrations, "Temperature"), " ", 3);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				tmp = Data.Calibrations.GetDouble(Calibrations, "Pressure", -1);
				if (tmp != -1)
				{
					rec += FormatMethods.FixedLengthRight(tmp.ToString("#.0"), " ", 4);
				}
				else
				{
					rec += FormatMethods.FixedLengthRight("", " ", 4);
				}
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "WeatherCode"), " ", 6);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "OPR"), " ", 3);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "REC"), " ", 3);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "RD1"), " ", 3);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "RD2"), " ", 3);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "RD3"), " ", 3);
				rec = FormatMethods.FixedLengthLeft(rec, " ", 80);

				sw.WriteLine(rec);
				PBar_Increment();

				// 2nd Calibration Data Record
				string cal_comment = Data.Calibrations.GetString(Calibrations, "Comment");
				// This uses the same 75-character split as the other comment loops, with "CD99"
				// when the calibration is marked deleted.
				if (cal_comment.Trim().Length > 0)
				{
					string header = "C 99 ";
					if (Data.Calibrations.GetBoolean(Calibrations, "Deleted"))
					{
						header = "CD99 ";
					}
					int i = 0;
					do
					{
						rec = header + FormatMethods.FixedLengthLeft(cal_comment.Substring(i), " ", 75);
						sw.WriteLine(rec);
						PBar_Increment();
						i += 75;
					} while (i < cal_comment.Length);
				}

				rec = "C 01 ";
				rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "Make"), " ", 10);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "Model"), " ", 10);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthLeft(Data.Calibrations.GetString(Calibrations, "SerialNo"), " ", 10);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthRight(Data.Calibrations.GetString(Calibrations, "EDMError"), " ", 2);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthRight(Data.Calibrations.GetString(Calibrations, "EDMppm"), " ", 2);
				rec += FormatMethods.FixedLengthLeft("", " ", 1);
				rec += FormatMethods.FixedLengthRight(Data.Calibrations.GetString(Calibrations, "StadiaFactor"), " ", 3);
				rec = FormatMethods.FixedLengthLeft(rec, " ", 80);

				sw.WriteLine(rec);
				PBar_Increment();

				// Axis Data Record
				SqlCeDataReader AxisTests = Data.AxisTests.CreateDataReader("IDX_Calibration_ID", calibration_id);
				while (Data.Read(AxisTests))
				{
					temp = Data.AxisTests.GetDateTime(AxisTests, "TimeStamp");
					rec = "C 03 ";

					if (Data.AxisTests.GetBoolean(AxisTests, "Deleted"))
					{
						rec = "CD03 ";
					}

					rec += FormatMethods.FixedLengthLeft(FormatMethods.DateTimeToOBSTime(temp), " ", 8);
					rec += FormatMethods.FixedLengthLeft("", " ", 22);
					rec += FormatMethods.FixedLengthLeft(Data.AxisTests.GetString(AxisTests, "TelescopeOrient"), " ", 1);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);

					rec += FormatMethods.FixedLengthRight(Data.AxisTests.GetString(AxisTests, "HorizDeg"), " ", 3);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthRight(Data.AxisTests.GetString(AxisTests, "HorizMin"), " ", 2);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					tmp = Data.AxisTests.GetDouble(AxisTests, "HorizSec", -1);
					if (tmp != -1)
					{
						rec += FormatMethods.FixedLengthRight(tmp.ToString("#0.0"), " ", 4);
					}
					else
					{
						rec += FormatMethods.FixedLengthRight("", " ", 4);
					}

					rec += FormatMethods.FixedLengthLeft("", " ", 1);

					rec += FormatMethods.FixedLengthRight(Data.AxisTests.GetString(AxisTests, "VertDeg"), " ", 3);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthRight(Data.AxisTests.GetString(AxisTests, "VertMin"), " ", 2);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					tmp = Data.AxisTests.GetDouble(AxisTests, "VertSec", -1);
					if (tmp != -1)
					{
						rec += FormatMethods.FixedLengthRight(tmp.ToString("#0.0"), " ", 4);
					}
					else
					{
						rec += FormatMethods.FixedLengthRight("", " ", 4);
					}
					rec = FormatMethods.FixedLengthLeft(rec, " ", 80);
					sw.WriteLine(rec);
					PBar_Increment();
				}
				Data.CloseAndDispose(AxisTests);

				// Remarks and setups follow the axis lines, so the setups of the taping
				// calibration fall between the start and end frames.
				WriteRemarksRecords(Data.Calibrations.TableID, calibration_id, sw);
				WriteSetupRecords(calibration_id, segment_units, sw);
				rec = "R 00 00:00:00 12/31/99";
				rec = FormatMethods.FixedLengthLeft(rec, " ", 80);
				sw.WriteLine(rec);
				rec = "R 99 TAPE OBSERVATION DATA ENDS HERE";
				rec = FormatMethods.FixedLengthLeft(rec, " ", 80);
				sw.WriteLine(rec);
			}
			Data.CloseAndDispose(Calibrations);
		}

		/// <summary>
		/// Writes one block per setup of a calibration. A setup whose point cannot be found in
		/// PointList is skipped entirely, including its observations and remarks.
		/// </summary>
		private void WriteSetupRecords(string calibration_id, string segment_units, StreamWriter sw)
		{
			// Retrieve Setup data... one calibration
			SqlCeDataReader Setups = Data.Setups.CreateDataReader("IDX_Calibration_ID", calibration_id);
			double tmp;

			while (Data.Read(Setups))
			{
				string setup_id = Data.Setups.GetString(Setups, "ID");
				// The setup refers to its station point by an integer ID. Name, reference name,
				// geometry, DTM attribute, zone and feature code all come from that PointList row.
				int pointlist_id = Data.Setups.GetInt32(Setups, "Point_ID");
				SqlCeDataReader PointList = Data.PointList.CreatePrimaryDataReader(pointlist_id);
				if (Data.Read(PointList))
				{
					string rec = "S 00 ";

					if (Data.Setups.GetBoolean(Setups, "Modified"))
					{
						rec = "SM00 ";
					}

					// Deleted is checked after Modified, so a row that is both gets "SD00".
					if (Data.Setups.GetBoolean(Setups, "Deleted"))
					{
						rec = "SD00 ";
					}

					// 2nd survey Data Rec
					rec += FormatMethods.FixedLengthLeft(Data.PointList.GetString(PointList, "PointName"), " ", 8);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.PointList.GetString(PointList, "PointRefName"), " ", 16);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.PointList.GetString(PointList, "PointGeometry"), " ", 1);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.PointList.GetString(PointList, "DTMAttribute"), " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.PointList.GetString(PointList, "Zone"), " ", 1);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					// The feature code goes through OBSSeeCommentOut before it is placed in its
					// 18-wide field.
					rec += FormatMethods.FixedLengthLeft(OBSSeeCommentOut(Data.PointList.GetString(PointList, "FeatureCode")), " ", 18);
					rec = FormatMethods.FixedLengthLeft(rec, " ", 80);

					sw.WriteLine(rec);
					PBar_Increment();
					// 3rd survey Data Rec
					string point_comment = Data.PointList.GetString(PointList, "Comment");

					// The point reader is closed as soon as its comment has been copied, so it is
					// not held open while the comments, remarks and observations are written.
					Data.CloseAndDispose(PointList);
					if (point_comment.Trim().Length > 0)
					{
						int i = 0;
						do
						{
							rec = "S 99 ";
							if (Data.Setups.GetBoolean(Setups, "Deleted"))
							{
								rec = "SD99 ";
							}
							rec += FormatMethods.FixedLengthLeft(point_comment.Substring(i), " ", 75);
							sw.WriteLine(rec);
							PBar_Increment();
							i += 75;
						} while (i < point_comment.Length);
					}

					// 4th survey Data Rec
					DateTime temp = Data.Setups.GetDateTime(Setups, "TimeStamp");
					rec = "S 01 ";

					if (Data.Setups.GetBoolean(Setups, "Modified"))
					{
						rec = "SM01 ";
					}

					if (Data.Setups.GetBoolean(Setups, "Deleted"))
					{
						rec = "SD01 ";
					}

					rec += FormatMethods.FixedLengthLeft(FormatMethods.DateTimeToOBSTime(temp), " ", 8);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(FormatMethods.DateTimeToOBSDate(temp), " ", 8);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					// An instrument height of -1 appends nothing, and the final call below brings
					// the line to 80. Otherwise "#0.000" is used; for example, 1.5 becomes "
					// 1.500" in width 6.
					tmp = Data.Setups.GetDouble(Setups, "InstrumentHeight", -1);
					if (tmp != -1)
					{
						rec += FormatMethods.FixedLengthRight(tmp.ToString("#0.000"), " ", 6);
					}
					rec = FormatMethods.FixedLengthLeft(rec, " ", 80);

					sw.WriteLine(rec);
					PBar_Increment();

					// Setup remarks come before its observations, so each observation block
					// follows the setup line it belongs to.
					WriteRemarksRecords(Data.Setups.TableID, setup_id, sw);
					WriteObservationRecords(setup_id, segment_units, sw);
				}
				else
				{
					Data.CloseAndDispose(PointList);
				}
			}
			Data.CloseAndDispose(Setups);
		}

		/// <summary>
		/// Writes one block per observation of a setup, followed by its readings. An observation
		/// whose point is missing from PointList writes nothing.
		/// </summary>
		private void WriteObservationRecords(string setup_id, string segment_units, StreamWriter sw)
		{
			// Retrieve Observation data... one setup
			SqlCeDataReader Observations = Data.Observations.CreateDataReader("IDX_Setup_ID", setup_id);

			while (Data.Read(Observations))
			{
				string observation_id = Data.Observations.GetString(Observations, "ID");
				int pointlist_id = Data.Observations.GetInt32(Observations, "Point_ID");
				SqlCeDataReader PointList = Data.PointList.CreatePrimaryDataReader(pointlist_id);
				if (Data.Read(PointList))
				{
					string rec = "O 00 ";

					if (Data.Observations.GetBoolean(Observations, "Modified"))
					{
						rec = "OM00 ";
					}

					if (Data.Observations.GetBoolean(Observations, "Deleted"))
					{
						rec = "OD00 ";
					}

					// 1st Observation Record
					rec += FormatMethods.FixedLengthLeft(Data.PointList.GetString(PointList, "PointName"), " ", 8);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.PointList.GetString(PointList, "PointRefName"), " ", 16);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.PointList.GetString(PointList, "PointGeometry"), " ", 1);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.PointList.GetString(PointList, "DTMAttribute"), " ", 1);
					rec += FormatMethods.FixedLengthLeft(Data.PointList.GetString(PointList, "Zone"), " ", 1);
					rec += FormatMethods.FixedLengthLeft("", " ", 1);
					// After the 18-wide feature code, 7 blank columns come before the 8-wide route
					// name taken from the observation row.
					rec += FormatMethods.FixedLengthLeft(OBSSeeCommentOut(Data.PointList.GetString(PointList, "FeatureCode")), " ", 18);
					rec += FormatMethods.FixedLengthLeft("", " ", 7);
					rec += FormatMethods.FixedLengthLeft(Data.Observations.GetString(Observations, "RouteName"), " ", 8);
					rec = FormatMethods.FixedLengthLeft(rec, " ", 80);

					sw.WriteLine(rec);
					PBar_Increment();

					// Observation comment

					string obs_comment = Data.PointList.GetString(PointList, "Comment");
					Data.CloseAndDispose(PointList);

					// Here the remarks are written before the "O 99" comment lines. In setups and
					// calibrations the comment comes first.
					WriteRemarksRecords(Data.Observations.TableID, observation_id, sw);

					// 2nd Observation Record
					if (obs_comment.Trim().Length > 0)
					{
						int i = 0;
						do
						{
							rec = "O 99 ";

							if (Data.Observations.GetBoolean(Observations, "Deleted"))
							{
								rec = "OD99 ";
							}

							rec += FormatMethods.FixedLengthLeft(obs_comment.Substring(i), " ", 75);
							sw.WriteLine(rec);
							PBar_Increment();
							i += 75;
						} while (i < obs_comment.Length);
					}
					// Now use native ordering to preserve original database ordering.
                    string sql = "SELECT * FROM ObservationReadings WHERE Observation_ID = @Observation_ID";
					// The readings are loaded into a DataSet through an adapter on the shared
					// connection. The adapter is disposed right after Fill, since only the filled
					// table is used after that.
					SqlCeDataAdapter SqlAdapter = new SqlCeDataAdapter(sql, Data.Connection);
					SqlAdapter.SelectCommand.Parameters.Add(new SqlCeParameter("@Observation_ID", observation_id));
					DataSet obsdata = new DataSet();
                    SqlAdapter.Fill(obsdata, "ObservationReadings");
					DataTable tbl = obsdata.Tables[0];
					SqlAdapter.Dispose();
                    // Select with no filter returns every row as an array, so the sort below
                    // reorders the array without changing the table.
                    DataRow[] dr = tbl.Select();
					// Now, reorganizing native sort for HD and D records to based on Sequence number.
					Survey.Methods.DataRowComparers.OBSReadingsSortComparer c = new Survey.Methods.DataRowComparers.OBSReadingsSortComparer(this);
					// The comparer receives this object, so its ordering can depend on the state
					// of this object.
					Array.Sort<DataRow>(dr, c);
					for (int i = 0; i < dr.Length; i++)
					{
						string reading_id = dr[i]["ID"].ToString();
						string reading_type = dr[i]["Type"].ToString();

						// The Type column picks the writer. The offset types "SO" and "SOR" also
						// receive the segment units. An unknown type writes no reading line, but
						// its remarks are still written and the bar still advances.
						switch (reading_type)
						{
							// SLOPE INTERCEPT and REVERSE SLOPE INTERCEPT
							case "HVD":
								WriteHVDRecord(dr[i], sw);
								break;
							case "HD":
								WriteHDRecord(dr[i], sw);
								break;
							case "HV":
								WriteHVRecord(dr[i], sw);
								break;
							case "H":
								WriteHRecord(dr[i], sw);
								break;
							// VERTICAL DIFFERENCE
							case "VD":
								WriteVDRecord(dr[i], sw);
								break;
							case "D":
								WriteDRecord(dr[i], sw);
								break;
							// STRAIGHT OFFSET and REVERSED STRAIGHT OFFSET
							case "SOR":
								WriteSORRecord(dr[i], segment_units, sw);
								break;
							case "SO":
								WriteSORecord(dr[i], segment_units, sw);
								break;
							// ROD Height meassured to topo point
							case "R":
								WriteRRecord(dr[i], sw);
								break;
							default:
								break;
						}

						// Remarks for each reading follow it right away, keyed by the readings
						// table ID and the reading's ID.
						WriteRemarksRecords(Data.ObservationReadings.TableID, reading_id, sw);

						// The bar advances once per reading here, whatever the reading type.
						PBar_Increment();
					}
				}
				else
				{
					Data.CloseAndDispose(PointList);
				}
			}
			// The observation reader is closed only after every observation and all its readings
			// have been written.
			Data.CloseAndDispose(Observations);
		}

		#endregion
		#endregion
	}
}
