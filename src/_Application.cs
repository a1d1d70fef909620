/*
 * Holds the application-wide state for a survey data collector and imports OBS text files into a
 * SQL Server Compact database. The constructor wires up the format and conversion helpers and the
 * data layer, subscribes to device power notifications and picks a screen scale. ReadOBS reads the
 * file line by line and sends each line by its first character to a record processor; the
 * processors parse fixed columns and insert or update rows. They share the Active*ID fields as a
 * cursor, so a setup, observation or remark line attaches to whichever header, calibration or
 * setup came before it. New_OBS_Setup marks a setup still waiting for its 01 line, and
 * AddOrphanedSetupRecords fills that gap when a different record arrives first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using _Common.Controls;


namespace _Common.Survey
{
    internal partial class _Application
    {
        #region Application Objects and Classes
        /// <summary>
        /// Never assigned in this class, so it must be set before ClearActiveIDs or ReadOBS runs;
        /// both use it without a null check.
        /// </summary>
        internal MainForm._MainForm MainForm;

        /// <summary>
        /// Taken from the primary screen's working area, which excludes the taskbar, once in the
        /// constructor; ScreenScale is derived from the width.
        /// </summary>
        internal int ScreenWidth ;
        internal int ScreenHeight;
        
        internal ApplicationData.ApplicationData Data;
        internal Methods.FormatMethods FormatMethods;
        internal Methods.ConversionMethods ConversionMethods;
        internal XmlDocument Settings_XML;
        internal XmlDocument Polling_Log_XML;

        internal List<string> ActiveChains;
        internal List<string> OBSPages ;
        internal List<string> OBSRollPages;
        internal List<string> TapingPages ;
        
        /// <summary>
        /// Progress bar for the running import. ReadOBS sets it and clears it on both success and
        /// failure, and while it is null both PBar_Increment overloads return at once.
        /// </summary>
        internal ProgressBar PBar;

        #endregion  Application Objects and Classes

        #region Application Level Variables

        /// <summary>
        /// Cursor IDs are kept as strings, and "-1" means nothing is active. The guards below also
        /// treat "" as nothing active, because ClearActiveIDs resets ActivePointListID to ""
        /// instead of "-1".
        /// </summary>
        internal string ActiveSegmentID = "-1";
        internal string ActiveCalibrationID = "-1";
        internal string ActiveSetupID = "-1";
        internal string ActiveSetupNameDisplay = "";
        internal string ActiveObservationID = "-1";
        internal string ActiveReadingID = "-1";
        internal string ActivePointListID = "-1";
        internal string ActiveRemarkID = "-1";
        internal string ActiveChainID = "-1";
        internal string ActiveRemarkRefParentTable = "";
        internal string ActiveRemarkRefParentID = "-1";
        internal string ActiveRemarkRefTable = "";
        internal string ActiveRemarkRefID = "-1";
        internal string ActiveCTLFileID = "-1";
        internal string ActiveControlPointID = "-1";
        internal string ActiveTestMode = "";
        internal string ActiveTestModePending = "";

        /// <summary>
        /// ReadOBS compares ActiveCalibrationID with this value after the last line to detect a
        /// taping calibration that was never closed by an OD99 line.
        /// </summary>
        internal string TapingCalibrationID = "";
        internal string SDMSCalibrationID = "";
        internal string SDMSTask = "";

        /// <summary>
        /// Set to 2.0 in the constructor when the working-area width is 640 or 480; otherwise it
        /// stays 1.0.
        /// </summary>
        internal double ScreenScale = 1.0;

        /// <summary>
        /// Date text from the most recent calibration 00 line. Axis-test (03) and level-test (13)
        /// lines carry only a time, so their timestamps are built from this date plus their own
        /// time.
        /// </summary>
        internal string Calibration_Date_String = "";

        internal string Polling_Log_Path = "";
                
        internal string AssemblyLocation = "";
        internal string AssemblyFolderPath = "";
        internal string AssemblyName = "";
        internal string CodeBase = "";

        internal string OSPlatform = "";
        internal string OSVersionString = "";
        internal string OSVersionBuild = "";
        internal string DotNetVersion = "";
        
        internal string ProgramRootFolder = "";
        internal string DocumentsRootFolder = "";

        internal string SQLCE_Fullname = "";
        internal string SQLCE_Location = "";

        internal int OBSBookmark = -1;
        internal int OBSRollBookmark = -1;
        internal int TapingBookmark = -1;

        /// <summary>
        /// Reset to false at the start of each ReadOBS. While it is true, a calibration 00 line
        /// reuses the record at TapingCalibrationID, and calibration 01, 03, 13 and 99 lines are
        /// ignored.
        /// </summary>
        internal bool TapingCalibrationReadOBS_Ready;

        internal bool Activate_Polling_Log;

        internal string OBSChainBounceBack = "";

        internal string SearchType = "A";
        internal string SearchName = "";

        internal bool CEFB_Mode;

        internal string PollingMode = "";

        internal string TS_Model = "";
        internal string TS_Make = "";

        internal double Stadia_Factor = 100.0;

        internal string Project_Units = "E";

        internal string Feature_Prompt = "";

        /// <summary>
        /// Set to true by OnPowerNotify on a suspend transition or a resume. Nothing in this class
        /// sets it back to false.
        /// </summary>
        internal bool SleepModeDetected;

        internal string SavedFieldValue = "";

        internal int Position_Set = 1;
        internal string FC_AliasValue = "";

        /// <summary>
        /// Per-setup switches for setup 99 remarks. Setup 00 sets both to true, and the first 99
        /// remark may turn OBSAppendCommentValue off for the rest of that setup.
        /// </summary>
        internal bool OBSPointCommentCheck = true;
        internal bool OBSAppendCommentValue = true;

        internal string EFB_Version_String = "";

        /// <summary>
        /// True from a setup 00 line until its 01 line arrives or AddOrphanedSetupRecords runs.
        /// </summary>
        private bool New_OBS_Setup;

        private PowerManager pwrMngr;

        #endregion Application Level Variables

        #region Initialization


        #endregion Initialization

        #region Application Methods 2003_0728

        /// <summary>
        /// Example: a working area 640 or 480 pixels wide gives ScreenScale 2.0, while 240 or 320
        /// leaves it at 1.0. MainForm and PBar are not set here and must be assigned by the caller.
        /// </summary>
        internal _Application()
        {
            FormatMethods = new _Common.Survey.Methods.FormatMethods(this);
            ConversionMethods = new _Common.Survey.Methods.ConversionMethods(this);

            Data = new ApplicationData.ApplicationData(this);

            InitializePowerManager();
            
            ScreenWidth = Screen.PrimaryScreen.WorkingArea.Width;
            ScreenHeight = Screen.PrimaryScreen.WorkingArea.Height;

            if (this.ScreenWidth == 640 || this.ScreenWidth == 480)
            {
                ScreenScale = 2.0;
            }

        }
        #region PowerManager
        /// <summary>
        /// The handler is attached before notifications are enabled, so the first notification
        /// already has a listener.
        /// </summary>
        private void InitializePowerManager()
        {

            pwrMngr = new PowerManager();

            // Register the listener for the sleep mode
            pwrMngr.PowerNotify += new EventHandler(OnPowerNotify);
            pwrMngr.EnableNotifications();

        }

        /// <summary>
        /// After this call pwrMngr is null. A later CreatePowerManagerLogEntries then fails inside
        /// its try block and goes to its exception path.
        /// </summary>
        internal void DisposePowerManager()
        {
            pwrMngr.Dispose();
            pwrMngr = null;
        }

        /// <summary>
        /// Each notification reads one queued PowerInfo and tests its message bits separately, so
        /// one notification can match both checks. A suspend transition and a resume both raise the
        /// same flag, which means the flag records that a sleep happened, not the current power
        /// state.
        /// </summary>
        private void OnPowerNotify(object sender, EventArgs e)
        {
            // Retrieve the next power info
            PowerManager.PowerInfo pwrOutInfo = pwrMngr.GetNextPowerInfo();

            // Transition to/from power states
            if ((pwrOutInfo.Message & PowerManager.MessageTypes.Transition) ==
                PowerManager.MessageTypes.Transition)
            {

                // If device is changed to sleep mode
                if ((pwrOutInfo.Flags & PowerManager.SystemPowerStates.Suspend) ==
                    PowerManager.SystemPowerStates.Suspend)
                {
                    SleepModeDetected = true;
                }

            }

            // Power resumed
            if ((pwrOutInfo.Message & PowerManager.MessageTypes.Resume) ==
                PowerManager.MessageTypes.Resume)
            {

                SleepModeDetected = true;

            }

        }

        /// <summary>
        /// Writes three log records through Data.AddLogEntriesRecord: the call's return code, the
        /// power state name and the set flag names. If any step throws, the exception goes to the
        /// polling log; if that also fails, a message box is shown so the error is not lost
        /// silently.
        /// </summary>
        internal void CreatePowerManagerLogEntries(string log_type, string log_location)
        {
            string log_entry = "";
            try
            {
                // Buffer with an initial capacity of 20 characters that GetSystemPowerState fills
                // with the state name.
                System.Text.StringBuilder pwrMngrStateName = new System.Text.StringBuilder(20);
                PowerManager.SystemPowerStates pwrMngrStateFlags;

                int pwrMngrStateCode = pwrMngr.GetSystemPowerState(pwrMngrStateName, out pwrMngrStateFlags);

                log_entry = "systemStateErrorCode = " + pwrMngrStateCode.ToString();
                this.Data.AddLogEntriesRecord(log_type, log_location, log_entry);

                log_entry = "systemStateName = " + pwrMngrStateName.ToString();
                this.Data.AddLogEntriesRecord(log_type, log_location, log_entry);

                // Each set flag adds its name and a comma. Example: flags On and Idle give
                // "On,Idle," before trimming.
                string sys_flags = "";
                if ((pwrMngrStateFlags & PowerManager.SystemPowerStates.On) == PowerManager.SystemPowerStates.On)
                {
                    sys_flags += "On,";

                }
                if ((pwrMngrStateFlags & PowerManager.SystemPowerStates.Off) == PowerManager.SystemPowerStates.Off)
                {
                    sys_flags += "Off,";

                }
                if ((pwrMngrStateFlags & PowerManager.SystemPowerStates.Critical) == PowerManager.SystemPowerStates.Critical)
                {
                    sys_flags += "Critical,";

                }
                if ((pwrMngrStateFlags & PowerManager.SystemPowerStates.Boot) == PowerManager.SystemPowerStates.Boot)
                {
                    sys_flags += "Boot,";

                }
                if ((pwrMngrStateFlags & PowerManager.SystemPowerStates.Idle) == PowerManager.SystemPowerStates.Idle)
                {
                    sys_flags += "Idle,";

                }
                if ((pwrMngrStateFlags & PowerManager.SystemPowerStates.Suspend) == PowerManager.SystemPowerStates.Suspend)
                {
                    sys_flags += "Suspend,";
                }
                if ((pwrMngrStateFlags & PowerManager.SystemPowerStates.Reset) == PowerManager.SystemPowerStates.Reset)
                {
                    sys_flags += "Reset,";
                }
                // Removes the trailing comma, so "On,Idle," becomes "On,Idle". When no flag is set
                // the entry ends with an empty value.
                sys_flags = sys_flags.Trim(new char[] { ',' });

                log_entry = "systemStateFlags = " + sys_flags;
                this.Data.AddLogEntriesRecord(log_type, log_location, log_entry);

            }
            catch (Exception err)
            {
                try
                {
                    this.PollingLog_AddExceptionLog(err.StackTrace, err.Message,
                        "_Application", "CreatePowerManagerLogEntries", "GetSystemPowerStateException");
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Unable to log Exception: CreatePowerManagerLogEntries | " + err.Message);
                }
            }
        }

        #endregion PowerManager

        /// <summary>
        /// Resets every cursor ID except ActiveSegmentID and ActiveTestModePending, then clears the
        /// form's remembered previous ID tags. ReadOBS calls this first so records from a new file
        /// do not attach to rows from an earlier session.
        /// </summary>
        internal void ClearActiveIDs()
        {
            this.ActiveCalibrationID = "-1";
            this.ActiveSetupID = "-1";
            this.ActiveSetupNameDisplay = "";
            this.ActiveObservationID = "-1";
            this.ActiveReadingID = "-1";
            this.ActivePointListID = "";
            this.ActiveRemarkID = "-1";
            this.ActiveChainID = "-1";
            this.ActiveRemarkRefParentTable = "";
            this.ActiveRemarkRefParentID = "-1";
            this.ActiveRemarkRefTable = "";
            this.ActiveRemarkRefID = "-1";
            this.ActiveCTLFileID = "-1";
            this.ActiveControlPointID = "-1";
            this.ActiveTestMode = "";

            this.MainForm.PreviousIdTag_Calibration = "";
            this.MainForm.PreviousIdTag_Chain = "";
            this.MainForm.PreviousIdTag_HVD = "";
            this.MainForm.PreviousIdTag_Reading = "";
            this.MainForm.PreviousIdTag_Setup = "";
            this.MainForm.PreviousIdTag_SOR = "";

        }

        #region PBar Increment process
        /// <summary>
        /// Turns a byte position into a percentage. Example: pos 250 of length 1000 gives 25.0,
        /// which is stored as 25. A result below 1, such as 0.4, is shown as 1. A length below 1
        /// returns at once, so an empty file never divides by zero.
        /// </summary>
        internal void PBar_Increment(long pos, long length)
        {

            if (PBar == null) { return; }

            if (length < 1) { return; }

            double dblPercent = ((double)pos / (double)length) * 100;
            // Convert.ToInt32 rounds to the nearest integer, and halves go to the even neighbour,
            // so 2.5 becomes 2 and 3.5 becomes 4.
            int intPercent = Convert.ToInt32(dblPercent);

            if (intPercent < 1)
            {
                PBar.Value = 1;
            }
            else
            {
                PBar.Value = intPercent;
            }

            PBar.Refresh();
            // DoEvents lets the form repaint the bar and handle input while a long import runs on
            // the UI thread.
            System.Windows.Forms.Application.DoEvents();


        }

        /// <summary>
        /// Indeterminate progress: the bar steps by one and wraps from 100 back to 1, so it keeps
        /// moving when the total length is unknown.
        /// </summary>
        internal void PBar_Increment()
        {

            if (PBar == null) { return; }

            if (PBar.Value < 100)
            {
                PBar.Value = PBar.Value + 1;
            }
            else
            {
                PBar.Value = 1;
            }

            PBar.Refresh();
            System.Windows.Forms.Application.DoEvents();

        }
        #endregion PBar Increment

        internal void SaveDataSet()
        {
        }

        /// <summary>
        /// Gives -1 for an empty, non-numeric or negative ID and the number otherwise. Examples: ""
        /// gives -1, "abc" gives -1, "-5" gives -1, "0" gives 0 and "42" gives 42.
        /// </summary>
        internal int GetValidRowID(string row_id)
        {

            if (row_id == "") { return -1; }

            int id = -1;
            if (!FormatMethods.IntTryParse(row_id, out id)) { return -1; }
            if (id < 0) { return -1; }
            return id;

        }

        #region ReadOBS

        /// <summary>
        /// Imports an OBS file in one pass. The cursor IDs are cleared, a progress bar is shown,
        /// and each line is padded and dispatched. The chain list is then cleaned and any chain
        /// errors are reported. Any exception ends the import and shows the message with the count
        /// of lines read so far. Rows inserted before the failing line are not rolled back here.
        /// With merge_into_existing set, an existing segment header only has its empty fields
        /// filled in.
        /// </summary>
        internal void ReadOBS(string obs_filepath, bool merge_into_existing)
        {

            int LineCnt = 0;
            this.ClearActiveIDs();

            this.New_OBS_Setup = false;
            this.TapingCalibrationReadOBS_Ready = false;

            this.MainForm.ShowMobileControl("Switchboard", false);
            this.PBar = this.MainForm.CurrentMobileControl.ShowProgressBar();

            try
            {

                long file_length = 0;
                long line_length = 0;

                using (System.IO.StreamReader sr = new System.IO.StreamReader(obs_filepath))
                {

                    // Total length in bytes, used as the denominator for the progress percentage.
                    file_length = sr.BaseStream.Length;

                    string line;

                    while ((line = sr.ReadLine()) != null)
                    {

                        // BaseStream.Position counts the bytes the StreamReader has buffered, not
                        // the bytes of lines already returned, so the bar moves in buffer-sized
                        // jumps and can show a block ahead of the line being parsed.
                        line_length = sr.BaseStream.Position;
                        this.PBar_Increment(line_length, file_length);

                        // Counts lines read, including the one being processed, so the error
                        // message points at the line that failed.
                        LineCnt++;

                        // The record parsers take substrings at fixed columns up to column 80, for
                        // example the version field at 76 with length 4. The line is passed
                        // through FixedLengthLeft with width 80 before parsing.
                        line = this.FormatMethods.FixedLengthLeft(line, " ", 80, false);
                        this.ProcessOBSLine(line, merge_into_existing);
                    }

                    if (this.ActiveCalibrationID == this.TapingCalibrationID)
                    {
                        //Reading ended without a OD99, so we reset the ActiveCalibrationID
                        //so it doesn't get assigned to any future calibration records !
                        this.ActiveCalibrationID = "-1";
                    }


                } // end of using


                // The error log is written to the same folder as the EFB file. The warning below
                // appears only when CleanChainList returns true.
                string errors_logfile = System.IO.Path.GetDirectoryName(this.MainForm.EFB_Filepath) + "\\OBS_Chain_Import_Errors.log";
                bool chain_errors = this.CleanChainList(errors_logfile);

                // The bar is hidden and PBar cleared before any message box, so no later
                // PBar_Increment call touches a hidden control.
                this.MainForm.CurrentMobileControl.HideProgressBar();
                this.PBar = null;

                if (chain_errors)
                {
                    string msg = "Errors in the chain list were encountered.  Review the OBS_Chain_Import_Errors.log file for a list of effected chains.";
                    System.Windows.Forms.MessageBox.Show(msg, "OBS Chain List Errors", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
            }
            catch (Exception err)
            {
                this.MainForm.CurrentMobileControl.HideProgressBar();
                this.PBar = null;

                MessageBox.Show(err.Message + " : \n\nError in input file at line: " + LineCnt.ToString());
                return;

            }

        }

        /// <summary>
        /// Dispatches one 80-column line by its first character: H segment, C calibration, S setup,
        /// O observation, F chain, R remark. Each branch except R sets ActiveRemarkRefTable, so a
        /// following remark line knows which table its parent row belongs to. Any other first
        /// character clears the remark target and the point cursor.
        /// </summary>
        private void ProcessOBSLine(string line, bool merge_into_existing)
        {
            string rec_type = line.Substring(0, 1);

            // Check to see that if line startswith OD99 it is actually a remark
            if (line.StartsWith("OD99")) { rec_type = "R"; }

            // Any non-S line that follows a setup 00 without its 01 line triggers the default
            // setup height and marker remark. S lines are left out because ProcessSetupRecord
            // handles its own 00 and 01 cases.
            if (rec_type != "S" && New_OBS_Setup)
            {
                AddOrphanedSetupRecords();
            }

            switch (rec_type)
            {
                case "H" :
                    this.ActivePointListID = "-1";
                    this.ActiveRemarkRefTable = Data.Segments.TableID;
                    this.ProcessSegmentHeaderRecord(line, merge_into_existing);
                    break;

                case "C":
                    this.ActivePointListID = "-1";
                    this.ActiveRemarkRefTable = Data.Calibrations.TableID;
                    this.ProcessCalibrationRecord(line);
                    break;

                case "S":
                    this.ActiveRemarkRefTable = Data.Setups.TableID;
                    this.ProcessSetupRecord(line);
                    break;

                case "O":
                    // Each new observation line starts without an active reading, so a later
                    // reading cannot attach to the previous observation's reading.
                    this.ActiveReadingID = "-1";
                    this.ActiveRemarkRefTable = Data.ObservationReadings.TableID;
                    this.ProcessObservationRecord(line);
                    break;

                case "F":
                    this.ActivePointListID = "-1";
                    this.ActiveRemarkRefTable = Data.Chains.TableID;
                    this.ProcessChainRecord(line);
                    break;

                case "R":
                    this.ProcessRemarkRecord(line);
                    break;
                default:
                    this.ActiveRemarkRefTable = "";
                    this.ActivePointListID = "-1";
                    break;
            }


        }

        /// <summary>
        /// Handles segment header subtypes 00 (project, timestamp, units, version) and 99 (remark).
        /// Column 1 holds the detail code and columns 2-3 hold the subtype. There is a single
        /// segment row: it is read with the parameterless CreatePrimaryResultSet and either updated
        /// or created.
        /// </summary>
        private void ProcessSegmentHeaderRecord(string line, bool merge_into_existing)
        {
            // 0 = Type
            // 1 = Detail_E
            string sub_type = line.Substring(1, 1).Trim();

            // 2 = Type_I
            string rec_type = line.Substring(2, 2).Trim();

            if (rec_type == "00")
            {
                // 5 = ProjectName
                string projectname = line.Substring(5, 16).Trim();

                // 29 = Time
                string Time = line.Substring(29, 8).Trim();

                // 38 = Date
                string Date = line.Substring(38, 8).Trim();

                // 66 = Units
                string units = line.Substring(66, 7).Trim();

                // 76 = Version
                string version = line.Substring(76, 4).Trim();


                // Date and time are joined as "date time" for parsing. If parsing fails, the
                // import time is used, so the row always gets a timestamp.
                DateTime timestamp = DateTime.Now;
                if (!FormatMethods.DateTimeTryParse((Date + " " + Time), out timestamp))
                {
                    timestamp = DateTime.Now;
                }

                // Only "METRIC", in any case and with surrounding spaces removed, is kept as
                // metric. Example: "metric" gives METRIC, while "FEET" or a blank field gives
                // ENGLISH.
                if (units.ToUpper().Trim() == "METRIC")
                {
                    units = "METRIC";
                }
                else
                {
                    units = "ENGLISH";
                }


                SqlCeResultSet r = this.Data.Segments.CreatePrimaryResultSet();
                if (r != null)
                {
                    if (r.Read())
                    {
                        // Merge fills in only the fields that are empty, so an existing project
                        // name, timestamp, units or version takes priority over the file's values.
                        if (merge_into_existing)
                        {
                            //append values to segment record - use original project name

                            this.ActiveSegmentID = this.Data.Segments.GetString(r, "ID");

                            if (this.Data.Segments.GetString(r, "ProjectName") == "") { this.Data.Segments.SetString(r, "ProjectName", projectname); }
                            if (this.Data.Segments.GetString(r, "TimeStamp") == "") { this.Data.Segments.SetDateTime(r, "TimeStamp", timestamp); }
                            if (this.Data.Segments.GetString(r, "Units") == "") { this.Data.Segments.SetString(r, "Units", units); }
                            if (this.Data.Segments.GetString(r, "Version") == "") { this.Data.Segments.SetString(r, "Version", version); }
                            r.Update();
                        }
                        else
                        {
                            //overwrite values in existing segment record

                            this.ActiveSegmentID = this.Data.Segments.GetString(r, "ID");

                            this.Data.Segments.SetString(r, "ProjectName", projectname);
                            this.Data.Segments.SetDateTime(r, "TimeStamp", timestamp);
                            this.Data.Segments.SetString(r, "Units", units);
                            this.Data.Segments.SetString(r, "Version", version);

                            r.Update();

                        }

                    }
                    else
                    {
                        //Segment record doesn't exist, create and set properties
                        SqlCeUpdatableRecord segmentRecord = r.CreateRecord();

                        this.Data.Segments.SetString(segmentRecord, "ProjectName", projectname);
                        this.Data.Segments.SetDateTime(segmentRecord, "TimeStamp", timestamp);
                        this.Data.Segments.SetString(segmentRecord, "Units", units);
                        this.Data.Segments.SetString(segmentRecord, "Version", version);

                        // ActiveSegmentID is read from the result set right after this insert, and
                        // later calibration rows use it as their Segment_ID.
                        r.Insert(segmentRecord, DbInsertOptions.KeepCurrentPosition);

                        this.ActiveSegmentID = this.Data.Segments.GetString(r, "ID");

                    }
                    this.Data.CloseAndDispose(r);

                }

                // Runs after every segment 00 line, whether the segment row was updated or
                // created, using the segment ID found or created above.
                this.Data.InitializeTapingCalibration(ActiveSegmentID);
                
            }

            // A segment remark replaces the Remarks column rather than adding to it, so when a
            // file has several segment 99 lines the last one is kept.
            if (rec_type == "99")
            {

                if (this.ActiveSegmentID == "" || this.ActiveSegmentID == "-1")
                {
                    // should not happen
                    return;
                }

                // 5 = Remarks
                string remark = line.Substring(5).Trim();

                SqlCeResultSet r = this.Data.Segments.CreatePrimaryResultSet(this.ActiveSegmentID);
                if (this.Data.Read(r))
                {

                    this.Data.Segments.SetString(r, "Remarks", remark);
                    r.Update();
                    this.Data.CloseAndDispose(r);
                }

            }

        }
        /// <summary>
        /// Handles calibration subtypes 00 (create or reuse), 01 (instrument), 03 (axis test), 13
        /// (level test) and 99 (remark). Subtypes 01 to 99 write to the row at ActiveCalibrationID
        /// or use it as the parent, so they depend on a 00 line coming first.
        /// </summary>
        private void ProcessCalibrationRecord(string line)
        {
            // 0 = Type
            // 1 = Detail_E
            string sub_type = line.Substring(1, 1).Trim();

            // 2 = Type_I
            string rec_type = line.Substring(2, 2).Trim();

            if (rec_type == "00")
            {

                // 5 = Time
                string Time = line.Substring(5, 8).Trim();

                // 14 = Date
                string Date = line.Substring(14, 8).Trim();

                // 23 = HiT_F
                string temperature = line.Substring(23, 3).Trim();

                // 27 = Press_P
                string pressure = line.Substring(27, 4).Trim();

                // 32 = CmtCode
                string weathercode = line.Substring(32, 6).Trim();

                // 39 = Opr
                string operatorid = line.Substring(39, 3).Trim();

                // 43 = DR_Inst
                string recorderid = line.Substring(43, 3).Trim();

                // 47 = DR_Rod1
                string rodid1 = line.Substring(47, 3).Trim();

                // 51 = DR_Rod2
                string rodid2 = line.Substring(51, 3).Trim();

                // 55 = DR_Rod3
                string rodid3 = line.Substring(55, 3).Trim();


                // Stored before the timestamp is parsed, so the axis and level tests that follow
                // use this calibration's date even if this line's date does not parse.
                this.Calibration_Date_String = Date;

                DateTime timestamp = DateTime.Now;
                if (!FormatMethods.DateTimeTryParse((Date + " " + Time), out timestamp))
                {
                    timestamp = DateTime.Now;
                }

                bool create_new_calibration_record = true;

                SqlCeResultSet cr = null;
                // When a taping calibration is ready and its row exists, only its timestamp is
                // updated and it becomes the active calibration; no new row is inserted. If the
                // row cannot be read, the code falls through and creates a new calibration.
                if (this.TapingCalibrationReadOBS_Ready)
                {
                    cr = this.Data.Calibrations.CreatePrimaryResultSet(this.TapingCalibrationID);
                    if (this.Data.Read(cr))
                    {

                        this.Data.Calibrations.SetDateTime(cr, "TimeStamp", timestamp);
                        cr.Update();
                        this.ActiveCalibrationID = this.TapingCalibrationID;
                        create_new_calibration_record = false;


                    }
                }
                
                if (create_new_calibration_record)
                {

                    // A new result set replaces cr here. In the taping branch above, a cr whose
                    // Read failed is not closed before this assignment.
                    cr = this.Data.Calibrations.CreatePrimaryResultSet();

                    SqlCeUpdatableRecord calibrationRecord = cr.CreateRecord();

                    this.Data.Calibrations.SetInteger(calibrationRecord, "Segment_ID", this.ActiveSegmentID);
                    this.Data.Calibrations.SetDateTime(calibrationRecord, "TimeStamp", timestamp);
                    this.Data.Calibrations.SetDouble(calibrationRecord, "Temperature", temperature);
                    this.Data.Calibrations.SetDouble(calibrationRecord, "Pressure", pressure);
                    this.Data.Calibrations.SetString(calibrationRecord, "WeatherCode", weathercode);
                    this.Data.Calibrations.SetString(calibrationRecord, "OPR", operatorid);
                    this.Data.Calibrations.SetString(calibrationRecord, "REC", recorderid);
                    this.Data.Calibrations.SetString(calibrationRecord, "RD1", rodid1);
                    this.Data.Calibrations.SetString(calibrationRecord, "RD2", rodid2);
                    this.Data.Calibrations.SetString(calibrationRecord, "RD3", rodid3);
                    // The detail code D in column 1 marks the imported row as deleted; this
                    // pattern repeats for axis and level tests and setups.
                    this.Data.Calibrations.SetBoolean(calibrationRecord, "Deleted", (sub_type == "D"));

                    cr.Insert(calibrationRecord, DbInsertOptions.KeepCurrentPosition);

                    this.ActiveCalibrationID = this.Data.Calibrations.GetString(cr, "ID");
                }
                
                this.Data.CloseAndDispose(cr);
            }

            if (rec_type == "01")
            {
                // For a taping calibration the instrument line is skipped, so the make, model and
                // serial number already on that record stay as they are.
                if (this.TapingCalibrationReadOBS_Ready) { return; }

                // 5 = Make
                string make = line.Substring(5, 10).Trim();

                // 16 = Model
                string model = line.Substring(16, 10).Trim();

                // 27 = SerialNo
                string serialnumber = line.Substring(27, 10).Trim();

                // 38 = EDMCHK
                string edmerror = line.Substring(38, 2).Trim();

                // 41 = MPPM_CL
                string EDMppm = line.Substring(41, 2).Trim();

                // 44 = Stadia factor
                string STfactor = line.Substring(44, 3).Trim();

                SqlCeResultSet r = this.Data.Calibrations.CreatePrimaryResultSet(this.ActiveCalibrationID);
                if (this.Data.Read(r))
                {


                    this.Data.Calibrations.SetString(r, "Make", make);
                    this.Data.Calibrations.SetString(r, "Model", model);
                    this.Data.Calibrations.SetString(r, "SerialNo", serialnumber);
                    // EDM error, ppm and stadia factor are passed to SetInteger as raw trimmed
                    // text.
                    this.Data.Calibrations.SetInteger(r, "EDMError", edmerror);
                    this.Data.Calibrations.SetInteger(r, "EDMppm", EDMppm);
                    this.Data.Calibrations.SetInteger(r, "StadiaFactor", STfactor);
                    r.Update();
                    this.Data.CloseAndDispose(r);
                }
            }

            //Axis Test
            if (rec_type == "03")
            {

                if (this.TapingCalibrationReadOBS_Ready) { return; }

                // 5 = Time
                string Time = line.Substring(5, 8).Trim();

                // 35 = TL_ObsFace1
                string TL_ObsFace1 = line.Substring(35, 1).Trim();

                // 37 = TL_HzDeg
                string TL_HzDeg = line.Substring(37, 3).Trim();

                // 41 = TL_HzMin
                string TL_HzMin = line.Substring(41, 2).Trim();

                // 44 = TL_HzSec
                string TL_HzSec = line.Substring(44, 4).Trim();

                // 49 = TL_VDeg
                string TL_VDeg = line.Substring(49, 3).Trim();

                // 53 = TL_VMin
                string TL_VMin = line.Substring(53, 2).Trim();

                // 56 = TL_VSec
                string TL_VSec = line.Substring(56, 4).Trim();


                double TL_HzSec_Double = 0.0;

                FormatMethods.DoubleTryParse(TL_HzSec, out TL_HzSec_Double);

                // A seconds value above 59.9 is stored as 0.0. Example: "60.0" is stored as 0.0,
                // while "59.9" and "12.5" are kept.
                if (TL_HzSec_Double > 59.9) { TL_HzSec_Double = 0.0; }

                double TL_VSec_Double = 0.0;

                FormatMethods.DoubleTryParse(TL_VSec, out TL_VSec_Double);

                if (TL_VSec_Double > 59.9) { TL_VSec_Double = 0.0; }


                DateTime timestamp = DateTime.Now;
                // Uses the date saved from the last calibration 00 line with this line's time.
                // Example: date "03/15/04" and time "09:12:30" are parsed as "03/15/04 09:12:30";
                // if that fails, the current time is used.
                if (!FormatMethods.DateTimeTryParse((this.Calibration_Date_String + " " + Time), out timestamp))
                {
                    timestamp = DateTime.Now;
                }

                // Each 03 line inserts a new axis-test row under the active calibration; earlier
                // rows are never updated.
                SqlCeResultSet r = this.Data.AxisTests.CreatePrimaryResultSet();
                SqlCeUpdatableRecord axisRecord = r.CreateRecord();
                this.Data.AxisTests.SetInteger(axisRecord, "Calibration_ID", this.ActiveCalibrationID);
                this.Data.AxisTests.SetDateTime(axisRecord, "TimeStamp", timestamp);
                this.Data.AxisTests.SetString(axisRecord, "TelescopeOrient", TL_ObsFace1);
                this.Data.AxisTests.SetInteger(axisRecord, "HorizDeg", TL_HzDeg);
                this.Data.AxisTests.SetInteger(axisRecord, "HorizMin", TL_HzMin);
                this.Data.AxisTests.SetDouble(axisRecord, "HorizSec", TL_HzSec_Double);
                this.Data.AxisTests.SetInteger(axisRecord, "VertDeg", TL_VDeg);
                this.Data.AxisTests.SetInteger(axisRecord, "VertMin", TL_VMin);
                this.Data.AxisTests.SetDouble(axisRecord, "VertSec", TL_VSec_Double);
                this.Data.AxisTests.SetBoolean(axisRecord, "Deleted", (sub_type == "D"));

                r.Insert(axisRecord, DbInsertOptions.KeepCurrentPosition);

                this.Data.CloseAndDispose(r);
            }

            // level test
            if (rec_type == "13")
            {

                if (this.TapingCalibrationReadOBS_Ready) { return; }

                // 5 = Time
                string Time = line.Substring(5, 8).Trim();

                // 14 = FL_RodA1
                string FL_RodA1 = line.Substring(14, 5).Trim();

                // 20 = FL_RodA2
                string FL_RodA2 = line.Substring(20, 5).Trim();

                // 26 = FL_RodB1
                string FL_RodB1 = line.Substring(26, 5).Trim();

                // 32 = FL_RodB2
                string FL_RodB2 = line.Substring(32, 5).Trim();


                DateTime timestamp = DateTime.Now;
                if (!FormatMethods.DateTimeTryParse((this.Calibration_Date_String + " " + Time), out timestamp))
                {
                    timestamp = DateTime.Now;
                }

                SqlCeResultSet r = this.Data.LevelTests.CreatePrimaryResultSet();
                SqlCeUpdatableRecord levelRecord = r.CreateRecord();
                this.Data.LevelTests.SetInteger(levelRecord, "Calibration_ID", this.ActiveCalibrationID);
                this.Data.LevelTests.SetDateTime(levelRecord, "TimeStamp", timestamp);
                // Columns 14 and 20 become setup 1 rods A and B, and columns 26 and 32 become
                // setup 2 rods A and B.
                this.Data.LevelTests.SetDouble(levelRecord, "Setup1RodA", FL_RodA1);
                this.Data.LevelTests.SetDouble(levelRecord, "Setup1RodB", FL_RodA2);
                this.Data.LevelTests.SetDouble(levelRecord, "Setup2RodA", FL_RodB1);
                this.Data.LevelTests.SetDouble(levelRecord, "Setup2RodB", FL_RodB2);

                this.Data.LevelTests.SetBoolean(levelRecord, "Deleted", (sub_type == "D"));

                r.Insert(levelRecord, DbInsertOptions.KeepCurrentPosition);

                this.Data.CloseAndDispose(r);
            }

            if (rec_type == "99")
            {

                if (this.TapingCalibrationReadOBS_Ready) { return; }

                if (this.ActiveCalibrationID == "" || this.ActiveCalibrationID == "-1")
                {
                    // should not happen
                    return;
                }

                // 5 = Remarks
                string remark = line.Substring(5).Trim();

                // Calibration remarks add to the existing Comment with a space between them.
                // Example: "WINDY" followed by "HOT" gives "WINDY HOT". The first remark on an
                // empty comment starts with a space.
                SqlCeResultSet r = this.Data.Calibrations.CreatePrimaryResultSet(this.ActiveCalibrationID);
                if (this.Data.Read(r))
                {

                    remark = this.Data.Calibrations.GetString(r, "Comment") + " " + remark;

                    this.Data.Calibrations.SetString(r, "Comment", remark);
                    r.Update();
                    this.Data.CloseAndDispose(r);
                }
                
            }
            
        }

        /// <summary>
        /// Handles setup subtypes 00 (new station), 01 (time, date and instrument height) and 99
        /// (point remark). A 00 line creates a point-list entry and a setup row, and makes both the
        /// active point and setup. The 01 and 99 lines then update those rows through ActiveSetupID
        /// and ActivePointListID.
        /// </summary>
        private void ProcessSetupRecord(string line)
        {
            // 0 = Type
            // 1 = Detail_E
            string sub_type = line.Substring(1, 1).Trim();

            // 2 = Type_I
            string rec_type = line.Substring(2, 2).Trim();

            if (rec_type == "00")
            {
                ActivePointListID = "";
                OBSPointCommentCheck = true;
                OBSAppendCommentValue = true;

                // A new setup can follow one that never received its 01 line; the previous setup
                // is completed here before the cursors move to the new station.
                if (New_OBS_Setup)
                {
                    AddOrphanedSetupRecords();
                }
                                                
                // 5 = StaName
                string station_name = line.Substring(5, 8).Trim();

                // 14 = RefPnt
                string reference_name = line.Substring(14, 16).Trim();

                // 31 = STShotClass
                string station_shot_class = line.Substring(31, 1).Trim();

                // 33 = TL_DTM_Atr
                string tl_dtm_atr = line.Substring(33, 1).Trim();

                // 34 = Zone
                string zone = line.Substring(34, 1).Trim();

                // 36 = SDesc
                string feature_code = this.OBSSeeCommentIn(line.Substring(36, 18).Trim());


                int zone_int;

                // Zone is set only when column 34 parses as an integer; otherwise PointAttributes
                // keeps its default zone.
                PointAttributes pta = new PointAttributes();

                pta.point_name = station_name;
                pta.ref_name = reference_name;
                pta.point_geometry = station_shot_class;
                pta.dtm_attrib = tl_dtm_atr;
                if (FormatMethods.IntTryParse(zone, out zone_int))
                {
                    pta.zone = zone_int;
                }
                pta.feature_code = feature_code;
                pta.comment = "";
                pta.role = "measured";

                this.AddPointName(station_name);
                // The returned point ID is stored both as the active point for later 99 remarks
                // and as the setup's Point_ID.
                int point_id = this.AddPointListValue(pta, true);

                this.ActivePointListID = point_id.ToString();

                SqlCeResultSet sr = this.Data.Setups.CreatePrimaryResultSet();
                SqlCeUpdatableRecord setupRecord = sr.CreateRecord();

                this.Data.Setups.SetInteger(setupRecord, "Calibration_ID", this.ActiveCalibrationID);
                this.Data.Setups.SetInteger(setupRecord, "Point_ID", point_id);
                this.Data.Setups.SetBoolean(setupRecord, "Deleted", (sub_type == "D"));
                this.Data.Setups.SetBoolean(setupRecord, "Modified", (sub_type == "M"));

                sr.Insert(setupRecord, DbInsertOptions.KeepCurrentPosition);

                this.ActiveSetupID = this.Data.Setups.GetString(sr, "ID");
                this.Data.CloseAndDispose(sr);

                this.ActiveSetupNameDisplay = station_name;

                // Raised only after the setup row exists, so AddOrphanedSetupRecords always has a
                // valid ActiveSetupID to update.
                this.New_OBS_Setup = true;
            }

            // set by station setup
            if (rec_type == "01")
            {
                if (ActiveSetupID == "" || ActiveSetupID == "-1")
                {
                    // should not happen
                    return;
                }

                // The 01 line is the one AddOrphanedSetupRecords would otherwise supply, so the
                // pending flag is cleared first, even if the row update below fails to read.
                this.New_OBS_Setup = false;

                // 5 = Time
                string Time = line.Substring(5, 8).Trim();

                // 14 = Date
                string Date = line.Substring(14, 8).Trim();

                // 23 = HI
                string HI = line.Substring(23, 6).Trim();

                DateTime timestamp = DateTime.Now;
                if (!FormatMethods.DateTimeTryParse((Date + " " + Time), out timestamp))
                {
                    timestamp = DateTime.Now;
                }

                SqlCeResultSet r = this.Data.Setups.CreatePrimaryResultSet(ActiveSetupID);

                if (this.Data.Read(r))
                {

                    this.Data.Setups.SetDateTime(r, "TimeStamp", timestamp);
                    this.Data.Setups.SetDouble(r, "InstrumentHeight", HI);
                    r.Update();
                    this.Data.CloseAndDispose(r);
                }
            }

            if (rec_type == "99")
            {
                if (this.ActivePointListID == "" || this.ActivePointListID == "-1")
                {
                    // should not happen
                    return;
                }

                // 5 = Remark
                string remark = line.Substring(5).Trim();

                // Blank remarks return here before the first-remark check, so they do not decide
                // whether later remarks are appended.
                if (remark == "") { return; }

                SqlCeResultSet r = this.Data.PointList.CreatePrimaryResultSet(ActivePointListID);

                if (this.Data.Read(r))
                {

                    string existing_comment = this.Data.PointList.GetString(r, "Comment");

                    // Only the first non-blank remark after a setup 00 line checks the point's
                    // comment. If the point already had one, every remark for this setup is
                    // dropped. Example: empty comment with remarks "A" then "B" gives "A" then "A
                    // B". An existing comment "OLD" stays "OLD".
                    if (this.OBSPointCommentCheck)
                    {
                        this.OBSPointCommentCheck = false;
                        if (existing_comment != "") { this.OBSAppendCommentValue = false; }
                    }

                    if (this.OBSAppendCommentValue)
                    {
                        if (existing_comment != "")
                        {
                            remark = existing_comment + " " + remark;
                        }

                        this.Data.PointList.SetString(r, "Comment", remark);
                        r.Update();
                    }

                    this.Data.CloseAndDispose(r);
                }

            }
        }

        /// <summary>
        /// Supplies the data a setup 01 line would have given when the file moves on without one.
        /// The setup gets the current time and an instrument height of 0.00, and a marker remark is
        /// attached to the setup. The new remark becomes ActiveRemarkID.
        /// </summary>
        private void AddOrphanedSetupRecords()
        {
            //  This subroutine addes the two most likely records that may be missing from an OBS prior to OBS Importing.
            //  1.)  It adds the OBS setup's instrument height to the setup record.
            //  2.)  It adds a remark that lets the end user know that event was detected.
            if (this.ActiveSetupID == "" || this.ActiveSetupID == "-1") { return; } // should not happen.
            // Cleared first, so the default height and marker remark are added only once per
            // setup.
            this.New_OBS_Setup = false;

            // 1.) Add instrument height val of 0.00 = Default
            DateTime timestamp = System.DateTime.Now;

            SqlCeResultSet setupresultset = this.Data.Setups.CreatePrimaryResultSet(ActiveSetupID);

            if (this.Data.Read(setupresultset))
            {
                this.Data.Setups.SetDateTime(setupresultset, "TimeStamp", timestamp);
                this.Data.Setups.SetDouble(setupresultset, "InstrumentHeight", 0.00);
                setupresultset.Update();
                this.Data.CloseAndDispose(setupresultset);
            }

            // 2.)  Create new Remark record
            string remark = "ABOVE SD01 RECORD WAS ADDED FOR EFB 3 EXPORTING PURPOSES";
            SqlCeResultSet remarkresultset = this.Data.Remarks.CreatePrimaryResultSet();
            SqlCeUpdatableRecord remarkrecord = remarkresultset.CreateRecord();

            // The marker remark points at the setup through XRef_ID (table ID and setup ID
            // joined). It has no parent, so XRef_Parent_ID is -1.
            this.Data.Remarks.SetString(remarkrecord, "RecordStatus", "D");
            this.Data.Remarks.SetBoolean(remarkrecord, "OD99", false);
            this.Data.Remarks.SetInteger(remarkrecord, "XRef_Parent_ID", -1);
            this.Data.Remarks.SetInteger(remarkrecord, "XRef_ID", this.Data.Setups.TableID + this.ActiveSetupID);
            this.Data.Remarks.SetDateTime(remarkrecord, "TimeStamp", timestamp);
            this.Data.Remarks.SetString(remarkrecord, "Comment", remark);

            remarkresultset.Insert(remarkrecord, DbInsertOptions.KeepCurrentPosition);
            this.ActiveRemarkID = this.Data.Remarks.GetString(remarkresultset, "ID");
            this.Data.CloseAndDispose(remarkresultset);
        }
        #endregion ReadOBS
    }
    #endregion  Application Methods
}
