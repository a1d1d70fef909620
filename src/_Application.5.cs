/*
 * Reads and writes fixed-column, 80-character survey text records against the SQL Server Compact
 * tables reached through Data, and starts a LandXML 1.2 import. ReadCTL passes each line of a
 * control file to ProcessCTLLine, which acts on G records by their two-character sublabel. State
 * carries between lines in ActiveCTLFileID, ActiveControlPointID, ActivePointListID and the two
 * OBS comment flags, so a 01 line must come before the 02, 03 and 99 lines that belong to it.
 * WriteCTL goes the other way through WriteControlPointHeader and WriteControlPointRecords, using
 * the columns the reader expects. WritePrefixRecords and WriteRemarksRecords append P and R
 * records to a writer the caller supplies. ReadCTL, WriteCTL and OpenLandXML12 each show the
 * progress bar held in PBar, which PBar_Increment advances, and clear it when they finish.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlServerCe;
using _Common.Survey;
using _Common.Survey.ApplicationData;
using _Common.Survey.Methods;

namespace _Common.Survey
{
	internal partial class _Application
	{
		/// <summary>
		/// Writes the prefix block: two opening R records, a P 00 record, P 01 lines packing point
		/// prefixes with their next numbers, P 02 lines doing the same for chains, and two closing
		/// R records. Nothing is written when both tables are empty, and rows whose NextNumber is
		/// empty are left out.
		/// </summary>
		private void WritePrefixRecords(StreamWriter sw)
		{
			int n;
			string s, t;

			// Both readers are opened before the emptiness check, and each is disposed after its
			// own loop below.
			SqlCeDataReader rdr_pn = Data.PointNames.CreatePrimaryDataReader();
			SqlCeDataReader rdr_cn = Data.ChainNames.CreatePrimaryDataReader();

			// Both readers are disposed on this early return, since neither loop below runs to
			// close them.
			if (!rdr_pn.HasRows && !rdr_cn.HasRows)
			{
				Data.CloseAndDispose(rdr_pn);
				Data.CloseAndDispose(rdr_cn);
				return;
			}

			s = "R 00 00:00:00 12/31/99";
			// Every record here is brought to 80 columns, the same width ReadCTL gives each line
			// it reads.
			s = FormatMethods.FixedLengthLeft(s, " ", 80);
			sw.WriteLine(s);

			s = "R 99 PREFIX DATA STARTS HERE";
			s = FormatMethods.FixedLengthLeft(s, " ", 80);
			sw.WriteLine(s);

			s = "P 00 ";
			s = FormatMethods.FixedLengthLeft(s, " ", 80);
			sw.WriteLine(s);

			// n counts the characters packed into s so far. Each pair's length is added before the
			// test, and a separating comma adds one more after it. Example: prefix "A" with next
			// number "100" gives s "A100" and n 4; then "BX" with "25" makes n 8, below 75, so s
			// becomes "A100,BX25" and n 9.
			n = 0;
			s = "";
			t = "P 01 ";
			if (rdr_pn != null)
			{
				while (rdr_pn.Read())
				{
					if (Data.PointNames.GetString(rdr_pn,"NextNumber").Length >= 1)
					{
						n += Data.PointNames.GetString(rdr_pn,"Prefix").Length;
						n += Data.PointNames.GetString(rdr_pn,"NextNumber").Length;
						if (n < 75)
						{
							if (s.Length > 0)
							{
								s += ",";
								n += 1;
							}
							s += Data.PointNames.GetString(rdr_pn,"Prefix");
							s += Data.PointNames.GetString(rdr_pn,"NextNumber");
						}
						else
						{
							// Once a pair would bring n to 75, the packed text is written as one
							// line behind "P 01 ". The pair then starts a new s, and n is set to
							// the pair's length alone, because a new line has no leading comma.
							s = t + FormatMethods.FixedLengthLeft(s, " ", 75);
							sw.WriteLine(s);
							n = Data.PointNames.GetString(rdr_pn,"Prefix").Length;
							n += Data.PointNames.GetString(rdr_pn,"NextNumber").Length;
							s = Data.PointNames.GetString(rdr_pn,"Prefix");
							s += Data.PointNames.GetString(rdr_pn,"NextNumber");
						}
					}
				}
				Data.CloseAndDispose(rdr_pn);
			}

			// Flushes the last partly filled line. An empty s means no point row had a next
			// number, so no P 01 line is written.
			if (s.Trim().Length > 0)
			{
				s = t + FormatMethods.FixedLengthLeft(s.Trim(), " ", 75);
				sw.WriteLine(s);
			}

			// Packs chain names the same way as the point names above, but writes them as P 02
			// lines.
			n = 0;
			s = "";
			t = "P 02 ";
			if (rdr_cn != null)
			{
				while (rdr_cn.Read())
				{
					if (Data.ChainNames.GetString(rdr_cn,"NextNumber").Length >= 1)
					{
						n += Data.ChainNames.GetString(rdr_cn,"Prefix").Length;
						n += Data.ChainNames.GetString(rdr_cn,"NextNumber").Length;
						if (n < 75)
						{
							if (s.Length > 0)
							{
								s += ",";
								n += 1;
							}
							s += Data.ChainNames.GetString(rdr_cn,"Prefix");
							s += Data.ChainNames.GetString(rdr_cn,"NextNumber");
						}
						else
						{
							s = t + FormatMethods.FixedLengthLeft(s, " ", 75);
							sw.WriteLine(s);
							n = Data.ChainNames.GetString(rdr_cn,"Prefix").Length;
							n += Data.ChainNames.GetString(rdr_cn,"NextNumber").Length;

							s = Data.ChainNames.GetString(rdr_cn,"Prefix");
							s += Data.ChainNames.GetString(rdr_cn,"NextNumber");
						}
					}
				}
				Data.CloseAndDispose(rdr_cn);
			}

			if (s.Trim().Length > 0)
			{
				s = t + FormatMethods.FixedLengthLeft(s.Trim(), " ", 75);
				sw.WriteLine(s);
			}

			s = "R 00 00:00:00 12/31/99";
			s = FormatMethods.FixedLengthLeft(s, " ", 80);
			sw.WriteLine(s);

			s = "R 99 PREFIX DATA ENDS HERE";
			s = FormatMethods.FixedLengthLeft(s, " ", 80);
			sw.WriteLine(s);
		}

		/// <summary>
		/// Writes the remarks whose XRef key is ref_table followed by ref_id; for example, "PT" and
		/// "12" look up "PT12". A remark flagged OD99 is written only as OD99 text lines. Any other
		/// remark first gets an R record with its status, time and date, followed by R…99 text
		/// lines.
		/// </summary>
		private void WriteRemarksRecords(string ref_table, string ref_id, StreamWriter sw)
		{
			int n;
			string s, t;
			bool b;
			DateTime dt;
			string x_ref = ref_table + ref_id;

			SqlCeDataReader rdr = Data.Remarks.CreateDataReader("IDX_XRef_ID", x_ref);
			// Without a reader there is nothing to write, so the method returns before writing any
			// record.
			if (rdr == null) return;

			b = false; //line flag

			while (rdr.Read())
			{
				// The flag is read for each row, so each remark chooses its own record type.
				b = Data.Remarks.GetBoolean(rdr,"OD99");

				s = "";
				t = Data.Remarks.GetString(rdr,"RecordStatus").Trim();
				dt = Data.Remarks.GetDateTime(rdr,"TimeStamp");
				if (!b)
				{
					// The record status takes exactly one column after the R, so status "A" gives
					// "RA00 " followed by the time, a blank and the date.
					s = "R" + FormatMethods.FixedLengthLeft(t, " ", 1) + "00 ";
					s += FormatMethods.FixedLengthLeft(FormatMethods.DateTimeToOBSTime(dt), " ", 8);
					s += FormatMethods.FixedLengthLeft("", " ", 1);
					s += FormatMethods.FixedLengthLeft(FormatMethods.DateTimeToOBSDate(dt), " ", 8);
					s = FormatMethods.FixedLengthLeft(s, " ", 80);
					sw.WriteLine(s);

					PBar_Increment();
				}


				string comment = Data.Remarks.GetString(rdr,"Comment");
				// The comment is written in 75-character slices, each behind a five-character
				// prefix, so each line is 80 wide. The do-while always writes at least one line,
				// even for an empty comment. A 160-character comment gives slices starting at 0,
				// 75 and 150, which makes three lines.
				n = 0;
				do
				{
					if (b)
					{
						s = "OD99 ";
					}
					else
					{
						s = "R" + FormatMethods.FixedLengthLeft(t, " ", 1) + "99 ";
					}
					s += FormatMethods.FixedLengthLeft(comment.Substring(n), " ", 75);
					sw.WriteLine(s);

					PBar_Increment();

					n += 75;
				} while (n < comment.Length);
			}

			Data.CloseAndDispose(rdr);

		}

		//=====================
		// OPEN CTL

		internal void ReadCTL(string ctl_filepath, bool merge_into_existing)
		{
			// Imports a control file line by line, passing merge_into_existing to every line so
			// that existing database values are kept rather than replaced. Any exception stops the
			// import at the line that raised it; lines before that one have already been
			// processed.
			string line;
			// count is the 1-based number of the line being processed, so the error message names
			// the line that failed.
			int count = 0;

			//---------------
			ClearActiveIDs();
			// The progress bar is taken from CurrentMobileControl, so the switchboard is shown
			// first to make it the control that hosts the bar.
			this.MainForm.ShowMobileControl("Switchboard", false);
			PBar = this.MainForm.CurrentMobileControl.ShowProgressBar();
			//---------------

			try
			{
				using (StreamReader sr = new StreamReader(ctl_filepath))
				{
					while ((line = sr.ReadLine()) != null)
					{
						PBar_Increment();

						count += 1;
						// Short lines are brought to 80 columns so that the fixed-position
						// Substring calls in ProcessCTLLine, which reach column 70, do not run
						// past the end.
						line = FormatMethods.FixedLengthLeft(line, " ", 80, false);
						ProcessCTLLine(line, merge_into_existing, ctl_filepath);

					}
				}
				this.MainForm.CurrentMobileControl.HideProgressBar();
				PBar = null;

			} // StreamReader
			catch (Exception e)
			{
				MainForm.CurrentMobileControl.HideProgressBar();
				PBar = null;
				MessageBox.Show(e.Message + " : " + "\n\nError in input file at line: " + count.ToString());
			}

		}

		/// <summary>
		/// Handles one 80-column record. Column 0 holds the tag and columns 2-3 the sublabel; only
		/// G records are used, and each sublabel fills the database fields that match its columns.
		/// Lines with any other tag, including the P and R records written above, are skipped.
		/// </summary>
		private void ProcessCTLLine(string line, bool merge_into_existing, string ctl_filepath)
		{
			// Blank lines are skipped before any Substring call is made.
			if (line.Trim().Length < 1)
				return;

			int n;
			double d;
			string tag = line.Substring(0, 1).Trim();
			string lab = line.Substring(1, 1).Trim();
			string sublab = line.Substring(2, 2).Trim();

			if (tag != "G")
				return;

			string projectname;
			PointAttributes pa;
			string file_ext;
			SqlCeResultSet rs_cpf, rs;
			SqlCeUpdatableRecord rec;

			// G 00 holds the project name from column 5 to the end of the line. The first
			// ControlPointFiles row becomes the active file. A merge fills the name only if it is
			// empty, a plain import overwrites it, and an empty table gets a new row.
			if (sublab == "00")
			{
				// A header clears the active point list entry, so 99 lines that follow are not
				// attached to a point from before it.
				ActivePointListID = "";
				OBSPointCommentCheck = true;
				OBSAppendCommentValue = true;

				projectname = line.Substring(5).Trim();

				rs_cpf = Data.ControlPointFiles.CreatePrimaryResultSet();
				if (rs_cpf != null)
				{
					if (rs_cpf.Read())
					{
						ActiveCTLFileID = Data.ControlPointFiles.GetString(rs_cpf,"ID");
						if (merge_into_existing)
						{
							if (Data.ControlPointFiles.GetString(rs_cpf,"ProjectName") == "")
								Data.ControlPointFiles.SetString(rs_cpf, "ProjectName", projectname);

							rs_cpf.Update();
						}
						else
						{
							Data.ControlPointFiles.SetString(rs_cpf, "ProjectName", projectname);
							rs_cpf.Update();
						}

					}
					else
					{
						rec = rs_cpf.CreateRecord();
						Data.ControlPointFiles.SetString(rec, "ProjectName", projectname);

						rs_cpf.Insert(rec, DbInsertOptions.PositionOnInsertedRow);
						ActiveCTLFileID = Data.ControlPointFiles.GetString(rs_cpf,"ID");
					}

					Data.CloseAndDispose(rs_cpf);
				}
			}

			// This check runs for every G line, so a file without a G 00 record still gets a file
			// row before any point needs ActiveCTLFileID. That row is named "Untitled" under the
			// same merge rule as above.
			if (ActiveCTLFileID == "" || ActiveCTLFileID == "-1")
			{
				//need to get an active ctlfileid so header info can be written

				rs_cpf = Data.ControlPointFiles.CreatePrimaryResultSet();
				if (rs_cpf != null)
				{
					if (rs_cpf.Read())
					{
						ActiveCTLFileID = Data.ControlPointFiles.GetString(rs_cpf,"ID");
						if (merge_into_existing)
						{
							if (Data.ControlPointFiles.GetString(rs_cpf,"ProjectName") == "")
								Data.ControlPointFiles.SetString(rs_cpf, "ProjectName", "Untitled");

							rs_cpf.Update();
						}
						else
						{
							Data.ControlPointFiles.SetString(rs_cpf, "ProjectName", "Untitled");
							rs_cpf.Update();
						}
					}
					else
					{
						rec = rs_cpf.CreateRecord();
						Data.ControlPointFiles.SetString(rec, "ProjectName", "Untitled");
						rs_cpf.Insert(rec, DbInsertOptions.PositionOnInsertedRow);
						ActiveCTLFileID = Data.ControlPointFiles.GetString(rs_cpf,"ID");
					}

					Data.CloseAndDispose(rs_cpf);
				}
			}

			// G 01 starts a point. Its columns match those written by WriteControlPointRecords:
			// name 5-12, reference name 14-29, geometry 31, DTM 33, zone 34, feature code 36-53,
			// state plane code 61-64, NAD 66-67, column 68 stored as Units, and NGVD 69-70.
			if (sublab == "01")
			{
				ActivePointListID = "";
				// Resetting the comment flags makes the first 99 line after this point check the
				// point's stored comment again.
				OBSPointCommentCheck = true;
				OBSAppendCommentValue = true;

				String point_name = line.Substring(5, 8).Trim();
				string ref_name = line.Substring(14, 16).Trim();
				string geom = line.Substring(31, 1).Trim();
				string dtm = line.Substring(33, 1).Trim();
				string zone = line.Substring(34, 1).Trim();
				string feature_code = OBSSeeCommentIn(line.Substring(36, 18).Trim());
				string sp_code = line.Substring(61, 4).Trim();
				string nad = line.Substring(66, 2).Trim();
				string order = line.Substring(68, 1).Trim();
				string ngvd = line.Substring(69, 2).Trim();

				// Two-digit codes are stored as full datum names, so "83" becomes "NAD83"; any
				// other value is stored empty. WriteControlPointRecords takes characters 3-4 back
				// out of the stored name.
				switch (nad)
				{
					case "27":
						nad = "NAD27";
						break;
					case "83":
						nad = "NAD83";
						break;
					default:
						nad = "";
						break;
				}

				// "88" becomes "NAVD88" and "29" becomes "NGVD29". Both keep their digits at
				// positions 4-5, which is where the writer reads them back.
				switch (ngvd)
				{
					case "29":
						ngvd = "NGVD29";
						break;
					case "88":
						ngvd = "NAVD88";
						break;
					default:
						ngvd = "";
						break;
				}

				pa = new PointAttributes();

				pa.point_name = point_name;
				pa.ref_name = ref_name;
				pa.point_geometry = geom;
				pa.dtm_attrib = dtm;
				// A zone that does not parse as an integer leaves pa.zone at its default value.
				if (FormatMethods.IntTryParse(zone, out n))
					pa.zone = n;

				pa.feature_code = feature_code;
				pa.comment = "";

				file_ext = Path.GetExtension(ctl_filepath);
				// The role follows the file extension without regard to case; any other extension
				// leaves the role unset.
				switch (file_ext.ToLower())
				{
					case ".xyz":
						pa.role = "calculated";
						break;
					case ".ctl":
						pa.role = "control point";
						break;
				}

				AddPointName(point_name);

				// The returned number is the point list row ID. It becomes the target for later 99
				// lines and the Point_ID link below.
				n = AddPointListValue(pa,merge_into_existing, false);

				ActivePointListID = n.ToString();

				rs = Data.ControlPoints.CreateResultSet("IDX_Point_ID", n);
				if (rs != null)
				{
					// An existing control point is reused only when merging. Without a merge,
					// control falls to the insert branch, so each import adds a new control point
					// row for the point.
					if (rs.Read() && merge_into_existing)
					{
						ActiveControlPointID = Data.ControlPoints.GetString(rs,"ID");
						if (merge_into_existing)
						{
							// Links are filled only when they are empty, so a merge never moves an
							// existing control point to another file or point.
							if (Data.ControlPoints.GetString(rs,"CTLFile_ID") == "")
								Data.ControlPoints.SetString(rs, "CTLFile_ID", ActiveCTLFileID);

							if (Data.ControlPoints.GetString(rs,"Point_ID") == "")
								Data.ControlPoints.SetString(rs, "Point_ID", n.ToString());

							rs.Update();

							//---
							SqlCeResultSet rscpf = Data.ControlPointFiles.CreatePrimaryResultSet(ActiveCTLFileID);
							// Settings from this line go into the active file row only where that
							// row's fields are still empty.
							if (Data.Read(rscpf))
							{
								if (Data.ControlPointFiles.GetString(rscpf,"StatePlaneCode") == "")
									Data.ControlPointFiles.SetString(rscpf, "StatePlaneCode", sp_code);

								if (Data.ControlPointFiles.GetString(rscpf,"NAD") == "")
									Data.ControlPointFiles.SetString(rscpf, "NAD", nad);

								if (Data.ControlPointFiles.GetString(rscpf,"Units") == "")
									Data.ControlPointFiles.SetString(rscpf, "Units", order);

								if (Data.ControlPointFiles.GetString(rscpf,"NGVD") == "")
									Data.ControlPointFiles.SetString(rscpf, "NGVD", ngvd);

								rscpf.Update();

								Data.CloseAndDispose(rscpf);
							}
							//---
						}
					}
					else
					{
						// The new row links the active file and the point list entry. Being
						// positioned on the inserted row lets its ID be read back on the next
						// line.
						rec = rs.CreateRecord();
						Data.ControlPoints.SetInteger(rec, "CTLFile_ID", ActiveCTLFileID);
						Data.ControlPoints.SetInteger(rec, "Point_ID", n);
						rs.Insert(rec, DbInsertOptions.PositionOnInsertedRow);

						ActiveControlPointID = Data.ControlPoints.GetString(rs,"ID");

						//---
						SqlCeResultSet rscpf = Data.ControlPointFiles.CreatePrimaryResultSet(ActiveCTLFileID);
						if (Data.Read(rscpf))
						{
							// A merge fills only empty settings here too, as for an existing point.
							if (!merge_into_existing || Data.ControlPointFiles.GetString(rscpf,"StatePlaneCode") == "")
								Data.ControlPointFiles.SetString(rscpf, "StatePlaneCode", sp_code);
							if (!merge_into_existing || Data.ControlPointFiles.GetString(rscpf,"NAD") == "")
								Data.ControlPointFiles.SetString(rscpf, "NAD", nad);
							if (!merge_into_existing || Data.ControlPointFiles.GetString(rscpf,"Units") == "")
								Data.ControlPointFiles.SetString(rscpf, "Units", order);
							if (!merge_into_existing || Data.ControlPointFiles.GetString(rscpf,"NGVD") == "")
								Data.ControlPointFiles.SetString(rscpf, "NGVD", ngvd);

							rscpf.Update();
							Data.CloseAndDispose(rscpf);
						}
						//---
					}

					Data.CloseAndDispose(rs);
				}
			}

			// G 02 holds coordinates and their errors in columns 5-17, 18-30, 31-41, 42-50, 51-59
			// and 60-68. These go into X, Y, Z, ErrX, ErrY and ErrZ of the active control point.
			if (sublab == "02")
			{
				string part = line.Substring(5, 13).Trim();
				string east = line.Substring(18, 13).Trim();
				string elev = line.Substring(31, 11).Trim();
				string errh = line.Substring(42, 9).Trim();
				string errv = line.Substring(51, 9).Trim();
				string errz = line.Substring(60, 9).Trim();

				// With no active control point, as for a 02 line that comes before any 01, the
				// line is ignored.
				if (ActiveControlPointID == "" || ActiveControlPointID == "-1")
					return;

				rs = Data.ControlPoints.CreatePrimaryResultSet(ActiveControlPointID);
				if (Data.Read(rs))
				{
					// Each value is stored only when its field is empty, so a merge keeps
					// coordinates already in the database.
					if (Data.ControlPoints.GetString(rs,"X") == "")
						Data.ControlPoints.SetDouble(rs, "X", part);

					if (Data.ControlPoints.GetString(rs,"Y") == "")
						Data.ControlPoints.SetDouble(rs, "Y", east);

					if (Data.ControlPoints.GetString(rs,"Z") == "")
						Data.ControlPoints.SetDouble(rs, "Z", elev);

					if (Data.ControlPoints.GetString(rs,"ErrX") == "")
						Data.ControlPoints.SetDouble(rs, "ErrX", errh);

					if (Data.ControlPoints.GetString(rs,"ErrY") == "")
						Data.ControlPoints.SetDouble(rs, "ErrY", errv);

					if (Data.ControlPoints.GetString(rs,"ErrZ") == "")
						Data.ControlPoints.SetDouble(rs, "ErrZ", errz);

					rs.Update();
					Data.CloseAndDispose(rs);
				}
			}

			// G 03 holds the target name (5-12), target reference name (14-29), horizontal degrees
			// (31-33), minutes (35-36), seconds (38-41), seconds error (43-50) and azimuth type
			// (52). As with 02, only empty fields of the active control point are filled.
			if (sublab == "03")
			{
				string target = line.Substring(5, 8).Trim();
				string ref_target = line.Substring(14, 16).Trim();
				string hrz_d = line.Substring(31, 3).Trim();
				string hrz_m = line.Substring(35, 2).Trim();
				string hrz_s = line.Substring(38, 4).Trim();
				string errhrz = line.Substring(43, 8).Trim();
				string att = line.Substring(52, 1).Trim();

				if (ActiveControlPointID == "" || ActiveControlPointID == "-1")
					return;

				rs = Data.ControlPoints.CreatePrimaryResultSet(ActiveControlPointID);
				if (Data.Read(rs))
				{
					if (Data.ControlPointFiles.GetString(rs,"TargetName") == "")
						Data.ControlPointFiles.SetString(rs, "TargetName", target);

					if (Data.ControlPointFiles.GetString(rs,"TargetRefName") == "")
						Data.ControlPointFiles.SetString(rs, "TargetRefName", ref_target);

					if (Data.ControlPoints.GetString(rs,"HorizDeg") == "")
						Data.ControlPoints.SetInteger(rs, "HorizDeg", hrz_d);

					if (Data.ControlPoints.GetString(rs,"HorizMin") == "")
						Data.ControlPoints.SetInteger(rs, "HorizMin", hrz_m);

					if (Data.ControlPoints.GetString(rs,"HorizSec") == "")
						if (FormatMethods.DoubleTryParse(hrz_s, out d))
						{
							// Seconds above 59.9 are stored as zero, so "60.0" becomes 0.0 while
							// "59.9" is kept. A value that does not parse is not stored at all.
							if (d > 59.9) { d = 0.0; }
							Data.ControlPoints.SetDouble(rs, "HorizSec", d);
						}

					if (Data.ControlPoints.GetString(rs,"ErrHorizSec") == "")
						if (FormatMethods.DoubleTryParse(errhrz, out d)) 
							Data.ControlPoints.SetDouble(rs, "ErrHorizSec", d);

					if (Data.ControlPointFiles.GetString(rs,"AzimuthType") == "")
						Data.ControlPointFiles.SetString(rs, "AzimuthType", att);

					rs.Update();
					Data.CloseAndDispose(rs);
				}
			}

			// G 99 adds comment text, taken from column 5, to the point list entry of the last 01
			// line. With no such entry, or with blank text, nothing happens.
			if (sublab == "99")
			{
				if (ActivePointListID == "" || ActivePointListID == "-1")
					return;

				string appendstring = line.Substring(5).Trim(); // for '99' line
				if (appendstring == "")
					return;

				rs = Data.PointList.CreatePrimaryResultSet(ActivePointListID);
				if (!Data.Read(rs))
					return;

				string xstr = Data.PointList.GetString(rs,"Comment");

				// Only the first 99 line after a 01 or 00 checks the stored comment. If that
				// comment already has text, appending stays off for the rest of this point, so the
				// existing comment is kept unchanged. The check has already run by the next line,
				// so the text the first line writes does not switch appending off.
				if (OBSPointCommentCheck)
				{
					OBSPointCommentCheck = false;
					if (xstr != "")
						OBSAppendCommentValue = false;
				}

				if (OBSAppendCommentValue)
				{
					// Lines are joined with a single space, so "FOUND IRON" followed by "PIN"
					// gives "FOUND IRON PIN".
					if (xstr != "")
						appendstring = xstr + " " + appendstring;

					Data.PointList.SetString(rs, "Comment", appendstring);
					rs.Update();
				}

				Data.CloseAndDispose(rs);
			}

		}


		//===========================
		// WRITE CTL 

		internal void WriteCTL(string ctl_filepath)
		{
			//---------------
			this.MainForm.ShowMobileControl("Switchboard", false);
			// Writes the file header and its control points to ctl_filepath, replacing any file
			// already there. On error, the bar is hidden and the exception message is shown.
			PBar = this.MainForm.CurrentMobileControl.ShowProgressBar();
			//---------------

			try
			{
				using (StreamWriter sw = new StreamWriter(ctl_filepath))
				{
					PBar_Increment();

					WriteControlPointHeader(sw);
				}
				this.MainForm.CurrentMobileControl.HideProgressBar();
				PBar = null;

			} // StreamWriter
			catch (Exception e)
			{
				MainForm.CurrentMobileControl.HideProgressBar();
				PBar = null;
				MessageBox.Show(e.Message);
			}

		}

		private void WriteControlPointHeader(StreamWriter sw)
		{
			string s = "";

			// As in ReadCTL, only the first ControlPointFiles row is used.
			SqlCeDataReader rdr = Data.ControlPointFiles.CreatePrimaryDataReader();
			if (Data.Read(rdr))
			{
				//get the project name & write it
				s = "G 00 " + FormatMethods.FixedLengthLeft(Data.ControlPointFiles.GetString(rdr,"ProjectName"), " ", 23);
				// The project name takes 23 columns after "G 00 "; the record is then brought to
				// 80 columns.
				s = FormatMethods.FixedLengthLeft(s, " ", 80);
				sw.WriteLine(s);

				PBar_Increment();

				//if okay, loop thru control points
				string ctlfile_id = Data.Segments.GetString(rdr,"ID");

				// The row's ID selects which control points are written next.
				WriteControlPointRecords(ctlfile_id, sw);
			}
			Data.CloseAndDispose(rdr);
		}

		/// <summary>
		/// For each control point of the given file whose point list row is found, writes a G 01
		/// record, the point comment as G 99 lines, a G 02 record and, when there is target data, a
		/// G 03 record. Control points without a point list row are skipped. Writing the 99 lines
		/// right after the 01 line is where ReadCTL attaches them to that point.
		/// </summary>
		private void WriteControlPointRecords(string CTLfile_id, StreamWriter sw)
		{
			double d;
			string s;

			SqlCeDataReader rdr_cpf = Data.ControlPointFiles.CreatePrimaryDataReader(CTLfile_id);

			// An unknown file ID writes nothing.
			if (!Data.Read(rdr_cpf)) return;

			SqlCeDataReader rdr_cp = Data.ControlPoints.CreateDataReader("IDX_CTLFile_ID", CTLfile_id);
			if (rdr_cp != null)
			{
				//loop thru ctlfile control points list
				while (rdr_cp.Read())
				{
					string cp_id = Data.ControlPoints.GetString(rdr_cp,"ID");
					int pl_id = Data.ControlPoints.GetInt32(rdr_cp,"Point_ID");

					SqlCeDataReader rdr_pl = Data.PointList.CreatePrimaryDataReader(pl_id);

					if (Data.Read(rdr_pl))
					{
						string zone = "";
						string zone2 = Data.PointList.GetString(rdr_pl,"Zone").Trim();
						// A zone of "0" is written as a blank column, which ReadCTL leaves unset.
						if (zone2 == "0") { zone = ""; } else { zone = zone2; };

						//correct nad & ngvd 
						string nad = Data.ControlPointFiles.GetString(rdr_cpf,"NAD");
						string ngvd = Data.ControlPointFiles.GetString(rdr_cpf,"NGVD");

						// Takes the digits back out of the stored names: "NAD83" yields "83", and
						// "NGVD29" and "NAVD88" yield "29" and "88". Shorter values are written
						// blank.
						if (nad.Trim().Length > 4)
							nad = nad.Substring(3, 2);
						else
							nad = "";

						if (ngvd.Trim().Length > 5)
							ngvd = ngvd.Substring(4, 2);
						else
							ngvd = "";

						// Field widths and spacers put each value in the columns ProcessCTLLine
						// reads for G 01, including seven blanks at columns 54-60 before the state
						// plane code.
						s = "G 01 ";
						s += FormatMethods.FixedLengthLeft(Data.PointList.GetString(rdr_pl,"PointName"), " ", 8);
						s += FormatMethods.FixedLengthLeft("", " ", 1);
						s += FormatMethods.FixedLengthLeft(Data.PointList.GetString(rdr_pl,"PointRefName"), " ", 16);
						s += FormatMethods.FixedLengthLeft("", " ", 1);
						s += FormatMethods.FixedLengthLeft(Data.PointList.GetString(rdr_pl,"PointGeometry"), " ", 1);
						s += FormatMethods.FixedLengthLeft("", " ", 1);
						s += FormatMethods.FixedLengthLeft(Data.PointList.GetString(rdr_pl,"DTMAttribute"), " ", 1);
						s += FormatMethods.FixedLengthLeft(zone, " ", 1);
						s += FormatMethods.FixedLengthLeft("", " ", 1);
						s += FormatMethods.FixedLengthLeft(OBSSeeCommentOut(Data.PointList.GetString(rdr_pl,"FeatureCode")), " ", 18);
						s += FormatMethods.FixedLengthLeft("", " ", 7);
						s += FormatMethods.FixedLengthLeft(Data.ControlPointFiles.GetString(rdr_cpf,"StatePlaneCode"), " ", 4);
						s += FormatMethods.FixedLengthLeft("", " ", 1);
						s += FormatMethods.FixedLengthLeft(nad, " ", 2);
						s += FormatMethods.FixedLengthLeft(Data.ControlPointFiles.GetString(rdr_cpf,"Units"), " ", 1);
						s += FormatMethods.FixedLengthLeft(ngvd, " ", 2);
						s = FormatMethods.FixedLengthLeft(s, " ", 80);
						sw.WriteLine(s);

						PBar_Increment();

						string xcomment = Data.PointList.GetString(rdr_pl,"Comment");

						// The point list reader is closed once its last field has been read; the
						// comment is kept in xcomment for the lines below.
						Data.CloseAndDispose(rdr_pl);

						//write comment
						if (xcomment.Trim().Length > 0)
						{
							// The comment is split into 75-character slices behind "G 99 ", as in
							// the remarks writer. Because of the check above, an empty comment
							// writes no line here.
							int n = 0;
							do
							{
								s = "G 99 " + FormatMethods.FixedLengthLeft(xcomment.Substring(n), " ", 75);
								sw.WriteLine(s);

								PBar_Increment();

								n += 75;
							} while (n < xcomment.Length);
						}

						// Each value is parsed and written right-aligned with four decimals; for
						// example, 1234.5 becomes "1234.5000" in 13 columns. A field that does not
						// parse leaves its columns blank.
						s = "G 02 ";
						if (FormatMethods.DoubleTryParse(Data.ControlPoints.GetString(rdr_cp,"X"), out d))
							s += FormatMethods.FixedLengthRight(d.ToString("#0.0000"), " ", 13);
						else
							s += FormatMethods.FixedLengthRight("", " ", 13);

						if (FormatMethods.DoubleTryParse(Data.ControlPoints.GetString(rdr_cp,"Y"), out d))
							s += FormatMethods.FixedLengthRight(d.ToString("#0.0000"), " ", 13);
						else
							s += FormatMethods.FixedLengthRight("", " ", 13);

						if (FormatMethods.DoubleTryParse(Data.ControlPoints.GetString(rdr_cp,"Z"), out d))
							s += FormatMethods.FixedLengthRight(d.ToString("#0.0000"), " ", 11);
						else
							s += FormatMethods.FixedLengthRight("", " ", 11);

						if (FormatMethods.DoubleTryParse(Data.ControlPoints.GetString(rdr_cp,"ErrX"), out d))
							s += FormatMethods.FixedLengthRight(d.ToString("#0.0000"), " ", 9);
						else
							s += FormatMethods.FixedLengthRight("", " ", 9);

						if (FormatMethods.DoubleTryParse(Data.ControlPoints.GetString(rdr_cp,"ErrY"), out d))
							s += FormatMethods.FixedLengthRight(d.ToString("#0.0000"), " ", 9);
						else
							s += FormatMethods.FixedLengthRight("", " ", 9);

						if (FormatMethods.DoubleTryParse(Data.ControlPoints.GetString(rdr_cp,"ErrZ"), out d))
							s += FormatMethods.FixedLengthRight(d.ToString("#0.0000"), " ", 9);
						else
							s += FormatMethods.FixedLengthRight("", " ", 9);

						s = FormatMethods.FixedLengthLeft(s, " ", 80);
						sw.WriteLine(s);

						PBar_Increment();


						//----------------------------
						string target = Data.ControlPoints.GetString(rdr_cp,"TargetName").Trim();
						string ref_target = Data.ControlPoints.GetString(rdr_cp,"TargetRefName").Trim();
						string hrz_d = Data.ControlPoints.GetString(rdr_cp,"HorizDeg").Trim();
						string hrz_m = Data.ControlPoints.GetString(rdr_cp,"HorizMin").Trim();
						string hrz_s = Data.ControlPoints.GetString(rdr_cp,"HorizSec").Trim();

						// CCC is the total length of the target and angle fields. A G 03 record is
						// written only when at least one of them has text, so ErrHorizSec and
						// AzimuthType alone do not produce one.
						int CCC = target.Length;
						CCC += ref_target.Length;
						CCC += hrz_d.Length;
						CCC += hrz_m.Length;
						CCC += hrz_s.Length;

						if (CCC > 0)
						{
							s = "G 03 ";
							s += FormatMethods.FixedLengthLeft(target, " ", 8);
							s += FormatMethods.FixedLengthLeft("", " ", 1);
							s += FormatMethods.FixedLengthRight(ref_target, " ", 16);
							s += FormatMethods.FixedLengthLeft("", " ", 1);
							s += FormatMethods.FixedLengthRight(hrz_d, " ", 3);
							s += FormatMethods.FixedLengthLeft("", " ", 1);
							s += FormatMethods.FixedLengthRight(hrz_m, " ", 2);
							s += FormatMethods.FixedLengthLeft("", " ", 1);

							// Seconds get one decimal in 4 columns, so 7 becomes "7.0". The
							// seconds error gets three decimals in 8 columns, both right-aligned.
							if (FormatMethods.DoubleTryParse(hrz_s, out d))
								s += FormatMethods.FixedLengthRight(d.ToString("#0.0"), " ", 4);
							else
								s += FormatMethods.FixedLengthRight("", " ", 4);

							s += FormatMethods.FixedLengthLeft("", " ", 1);

							if (FormatMethods.DoubleTryParse(Data.ControlPoints.GetString(rdr_cp,"ErrHorizSec"), out d))
								s += FormatMethods.FixedLengthRight(d.ToString("#0.000"), " ", 8);
							else
								s += FormatMethods.FixedLengthRight("", " ", 8);

							s += FormatMethods.FixedLengthLeft("", " ", 1);
							s += FormatMethods.FixedLengthLeft(Data.ControlPoints.GetString(rdr_cp,"AzimuthType"), " ", 1);
							s = FormatMethods.FixedLengthLeft(s, " ", 80);
							sw.WriteLine(s);

							PBar_Increment();

						}
						//------------------------------

					} // if rdr point

				} // while rdr ctlfile_id

				Data.CloseAndDispose(rdr_cp);
			}

			Data.CloseAndDispose(rdr_cpf);
		}


		//======================
		// OPEN LandXML 1.2
		//======================

		internal void OpenLandXML12(string filename, bool merge_into_existing)
		{
			// Shows the progress bar, then passes this application, the file name and the merge
			// flag to a new LandXML12 reader for the import.
			this.MainForm.ShowMobileControl("Switchboard", false);
			PBar = this.MainForm.CurrentMobileControl.ShowProgressBar();
			try
			{
				LandXML12 lxml = new LandXML12(this);
				lxml.ReadLandXML12(filename, merge_into_existing);
			}
			finally
			{
				// On failure too, so the form is enabled again before the caller shows the message.
				this.MainForm.CurrentMobileControl.HideProgressBar();
				PBar = null;
			}
		}


	} // class
} // namespace
