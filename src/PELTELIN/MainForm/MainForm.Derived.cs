/*
 * Specializes the survey main form. It builds the stack of hand-held pages, writes system details
 * into a startup log, and reads menu defaults from the settings XML. It also implements the open,
 * import, new, seed and save-as commands for database, OBS, CTL, XYZ and LandXML files. Commands
 * work through the shared application object i, whose Data layer and active IDs are reset or
 * re-read by most of them, while the EFB, OBS, CTL and XML path properties record where each
 * format was last read or written. Navigation runs on id tags: LoadInterfaceItem splits a tag into
 * a type, a helper picks and loads the page, ShowMobileControl swaps the visible page, and
 * LoadDesktopInterfaceItem receives the same tag. Initialize must run LoadMobileControls before
 * LoadInterface, because the Show and Clear methods dereference the page fields it fills.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;
using _Common.Survey.PELTELIN.MainForm.MobileControls;
using _Common.Survey.MainForm;
using _Common.Survey.Helpers;

namespace _Common.Survey.PELTELIN.MainForm
{
    /// <summary>
    /// Derived form that fills in the base form's hooks (Initialize, LoadMobileControls,
    /// ShowMobileControl, ClearAllMobileControls, LoadInterfaceItem) with the pages and file
    /// commands of this survey application.
    /// </summary>
    class _MainForm : _Common.Survey.MainForm._MainForm
    {
        // ===================================================================
        // DECLARATIONS
        // ===================================================================

        protected _Application i;

        /// <summary>
        /// Hand-held pages, one per kind of record or tool. All stay null until LoadMobileControls
        /// runs. After that each one is docked to fill panHandHeldView and starts hidden, so only
        /// the page chosen by ShowMobileControl is visible.
        /// </summary>
        internal MobileControls.Switchboard HHSwitchboardControl;
        internal MobileControls.SegmentHeader HHSegmentHeaderControl;
        internal MobileControls.Remark HHRemarkControl;
        internal MobileControls.Calibration HHCalibrationControl;
        internal MobileControls.AxisTest HHAxisTestControl;
        internal MobileControls.LevelTest HHLevelTestControl;
        internal MobileControls.Setup HHSetupControl;
        internal MobileControls.HVDObservation HHHVDObservationControl;
        internal MobileControls.SORObservation HHSORObservationControl;
        internal MobileControls.Chain HHChainControl;
        internal MobileControls.Comment HHCommentControl;
        internal MobileControls.ControlPoint HHControlPointControl;
        internal MobileControls.ControlPointSettings HHControlPointSettingsControl;
        internal MobileControls.ChainDirectory HHChainDirectory;
        internal MobileControls.Taping HHTapingControl;
        internal MobileControls.Search HHSearchControl;
        internal MobileControls.FeatureAttribPrompt HHFeatureAttribPrompt;
        
        /// <summary>
        /// The feature code builder is constructed in LoadMobileControls but is not added to the
        /// panel. The Start and Case1 to Case3 fields below are the panel pages that
        /// ShowMobileControl can display under the names FCBStart and FCBCase1 to FCBCase3.
        /// </summary>
        internal MobileControls.FCB.FeatureCodeBuilder HHFCB;
        internal MobileControls.FCB.Start HHFCBStart;
        internal MobileControls.FCB.Case1 HHFCBCase1;
        internal MobileControls.FCB.Case2 HHFCBCase2;
        internal MobileControls.FCB.Case3 HHFCBCase3;

        // ===================================================================
        // INTERFACE
        // ===================================================================

        internal _MainForm(_Application app) : base(app)
        {
            // Keep a typed reference to the application object, then register this derived
            // instance as its MainForm. Code elsewhere in this file reaches the pages through
            // i.MainForm, for example i.MainForm.HHSegmentHeaderControl.PageLoad().
            i = app;
            i.MainForm = this;
        }

        /// <summary>
        /// Fills the comment page with the given control name and text before the page is shown, so
        /// it appears already populated; it is then activated with focus.
        /// </summary>
        internal void ShowComment(string control_name, string comment)
        {
            HHCommentControl.Initialize(control_name, comment);
            ShowMobileControl("Comment");
            i.MainForm.ActivateCurrentMobileControl(true);
        }

        /// <summary>
        /// Reloads the chain directory's contents before swapping it in and activating it with
        /// focus; ShowMobileControl sets the window text for this page instead of the field view
        /// title.
        /// </summary>
        internal void ShowChainDirectory()
        {
            HHChainDirectory.PageLoad();
            ShowMobileControl("ChainDirectory");
            i.MainForm.ActivateCurrentMobileControl(true);
        }

        /// <summary>
        /// Same order as ShowComment: initialize the prompt for the named control, show it, then
        /// activate it with focus.
        /// </summary>
        internal void ShowFeatureAttribPrompt(string control_name)
        {
            HHFeatureAttribPrompt.Initialize(control_name);
            ShowMobileControl("FeatureAttribPrompt");
            i.MainForm.ActivateCurrentMobileControl(true);
        }

        /// <summary>
        /// Hands the target text box and geometry to the feature code builder, which does its own
        /// loading; no page is shown by this method itself.
        /// </summary>
        internal void ShowFeatureCodeBuilder(string control_name, string geometry, TextBox txtFeature, bool dash)
        {
            HHFCB.Load(control_name, geometry, txtFeature, dash);
        }

        /// <summary>
        /// Convenience overload that passes false for the dash flag.
        /// </summary>
        internal void ShowFeatureCodeBuilder(string control_name, string geometry, TextBox txtFeature)
        {
            ShowFeatureCodeBuilder(control_name, geometry, txtFeature, false);
        }

        // ===================================================================
        // INITIALIZATION
        // ===================================================================
        protected override void Initialize()
        {
            // Any exception escaping this block, such as a missing settings file or a failure to
            // delete the old log, is shown with its stack trace and then closes the form.
            try
            {
                //------------------------------------------------------------
                // Create polling log
                //------------------------------------------------------------
                AssemblyHelper ah = new AssemblyHelper();
                // Location of the first module of the assembly returned by AssemblyHelper. The
                // folder of this path later decides where the settings file is looked up.
                System.Reflection.Module[] modules = ah.GetAssembly().GetModules();
                i.AssemblyLocation = modules[0].FullyQualifiedName;

                // Same technique applied to the SQL Server Compact engine assembly, so the log
                // records which copy of SqlCe was loaded.
                modules = typeof(SqlCeEngine).Assembly.GetModules();
                i.SQLCE_Location = modules[0].FullyQualifiedName;
                

                // Name and code base come from the assembly that defines the runtime type of this
                // form.
                Assembly a = this.GetType().Assembly;
                AssemblyName an = a.GetName();

                i.AssemblyName = an.Name;
                i.CodeBase = an.CodeBase;

                i.OSPlatform = Environment.OSVersion.Platform.ToString();
                i.OSVersionString = Environment.OSVersion.ToString();

                // Builds Major.Minor.Revision followed by the build number in brackets. For a
                // version with Major 5, Minor 2, Build 21234 and Revision 0 the result is "5.2.0
                // (Build 21234)".
                string OSVersionBuild = Environment.OSVersion.Version.Major.ToString() + ".";
                OSVersionBuild = OSVersionBuild + Environment.OSVersion.Version.Minor.ToString() + ".";
                OSVersionBuild = OSVersionBuild + Environment.OSVersion.Version.Revision.ToString();
                OSVersionBuild = OSVersionBuild + " (Build " + Environment.OSVersion.Version.Build.ToString() + ")";
                i.OSVersionBuild = OSVersionBuild;
                

                // Same format for the runtime version: a Version of 3.5.7283.0 becomes "3.5.0
                // (Build 7283)".
                string DotNetVersion = Environment.Version.Major.ToString() + ".";
                DotNetVersion = DotNetVersion + Environment.Version.Minor.ToString() + ".";
                DotNetVersion = DotNetVersion + Environment.Version.Revision.ToString();
                DotNetVersion = DotNetVersion + " (Build " + Environment.Version.Build.ToString() + ")";
                i.DotNetVersion = DotNetVersion;

                
                // The settings file is expected beside the application's main module, so its
                // folder is taken from AssemblyLocation.
                FileInfo fi = new FileInfo(i.AssemblyLocation);
                i.AssemblyFolderPath = fi.DirectoryName;

                i.SQLCE_Fullname = typeof(SqlCeEngine).Assembly.GetName().FullName;

                // The settings file is required: without it the throw below reaches the outer
                // catch, and the form shows the message and closes.
                string settings_filename = "EFB_Settings.xml";
                string settings_path = i.AssemblyFolderPath + "\\" + settings_filename;
                if (File.Exists(settings_path))
                {
                    i.Settings_XML = new XmlDocument();
                    i.Settings_XML.Load(i.AssemblyFolderPath + "\\" + settings_filename);
                }
                else
                {
                    throw new Exception("Settings file not found:\n\n" + settings_path);
                }

                // The log folder is an EFB subfolder of the user's Personal folder; the trailing
                // separator lets file names be appended directly.
                string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar;
                path = path + "EFB" + Path.DirectorySeparatorChar;
                
                try
                {
                    // CreateDirectory does nothing when the folder already exists. Any failure is
                    // ignored here; a later save into the folder then fails inside the log block
                    // and is only reported there.
                    Directory.CreateDirectory(path);
                }
                catch{}
                
                
                i.Polling_Log_Path = path + "Startup_Log.xml";

                try
                {
                    // The previous startup log is deleted so each run starts a fresh file. Failure
                    // to delete is rethrown as a new exception, which makes Initialize show the
                    // error and close the form.
                    if (File.Exists(i.Polling_Log_Path))
                    {
                        File.Delete(i.Polling_Log_Path);
                    }
                }
                catch
                {
                    throw new Exception("Error Deleting Polling Log:\n\n" + i.Polling_Log_Path);
                }


                // The log document starts as an empty PollingLog root that the block below fills
                // in.
                i.Polling_Log_XML = new XmlDocument();
                i.Polling_Log_XML.LoadXml("<PollingLog></PollingLog>");

                // Errors while building or saving the log are only reported in a message box.
                // Startup continues to the settings and page loading.
                try
                {
                    XmlNode logroot_node = i.Polling_Log_XML.SelectSingleNode("/PollingLog");
                    // Resulting layout: PollingLog contains SystemInfo with EFB, OS, SqlCE and
                    // Hardware/Ports children, followed by an empty LogEntries element.
                    XmlNode syscfg_node = XmlHelper.CreateChildNode(logroot_node, "SystemInfo");
                    XmlNode app_node = XmlHelper.CreateChildNode(syscfg_node, "EFB");
                    XmlHelper.AppendAttribute(app_node, "name", i.AssemblyName);
                    XmlHelper.AppendAttribute(app_node, "location", i.CodeBase);
                    XmlNode os_node = XmlHelper.CreateChildNode(syscfg_node, "OS");
                    XmlHelper.AppendAttribute(os_node, "platform", i.OSPlatform);
                    XmlHelper.AppendAttribute(os_node, "os_version_string", i.OSVersionString);
                    XmlHelper.AppendAttribute(os_node, "os_version", i.OSVersionBuild);
                    XmlHelper.AppendAttribute(os_node, "dot_net_version", i.DotNetVersion);
                    XmlNode sqlce_node = XmlHelper.CreateChildNode(syscfg_node, "SqlCE");
                    XmlHelper.AppendAttribute(sqlce_node, "sqlce_version", i.SQLCE_Fullname);
                    XmlHelper.AppendAttribute(sqlce_node, "sqlce_location", i.SQLCE_Location);
                    XmlNode hw_node = XmlHelper.CreateChildNode(syscfg_node, "Hardware");
                    XmlNode port_node = XmlHelper.CreateChildNode(hw_node, "Ports");

                    // One Port element per serial port name the system reports; with no ports the
                    // Ports element stays empty.
                    string[] ports = System.IO.Ports.SerialPort.GetPortNames();
                    foreach (string port_string in ports)
                    {
                        XmlNode new_node = XmlHelper.CreateChildNode(port_node, "Port");
                        XmlHelper.AppendAttribute(new_node, "name", port_string);
                    }

                    XmlHelper.CreateChildNode(logroot_node, "LogEntries");

                    // The log is written to disk now, so it exists even if a later step of
                    // Initialize fails.
                    i.Polling_Log_XML.Save(i.Polling_Log_Path);
                }
                catch (Exception ex)
                {
                    string caption = "PELTELIN EFB";
                    MessageBox.Show ("Unable to create the startup log during initialization.\n\n" + ex.Message, caption);
                }

                //------------------------------------------------------------
                // Load Settings
                //------------------------------------------------------------
                {
                    // Separate scope for the settings reads.
                    XmlNode tmp_node;
                    bool is_checked;

                    // The two reads share one try. If the first throws, the second is skipped and
                    // both flags keep their current values; the exception is swallowed.
                    try
                    {
                        // The CEFB mode flag comes from the is_checked attribute of the
                        // FileCEFBMode node. True is passed as the last argument here and false
                        // for the polling log below.
                        tmp_node = i.Settings_XML.SelectSingleNode("/EFBMetaData/MainMenuDefaults/FileCEFBMode");
                        is_checked = XmlHelper.GetAttributeBoolValue(tmp_node, "is_checked", true);
                        i.CEFB_Mode = is_checked;

                        tmp_node = i.Settings_XML.SelectSingleNode("/EFBMetaData/MainMenuDefaults/FilePollingLog");
                        is_checked = XmlHelper.GetAttributeBoolValue(tmp_node, "is_checked", false);
                        i.Activate_Polling_Log = is_checked;
                    }
                    catch{}
                }

                // Pages must be built before LoadInterface, because the interface code shows and
                // activates them through these fields.
                LoadMobileControls();

                LoadInterface();
                
            } 
            catch (Exception ex)
            {
                // Final handler for Initialize: reports message and stack trace, then closes the
                // form instead of running with partial state.
                MessageBox.Show("Exception during initialize:\n\n" + ex.Message + "\n\n" + ex.StackTrace);
                this.Close();
            }
        }


        // ===================================================================
        // INPUT/OUTPUT METHODS
        // ===================================================================

        internal virtual void OpenEFB()
        {
            // GetFileOpen returns an empty string when the user cancels. In that case focus goes
            // back to the current page's message bar and nothing changes.
            string newpath = GetFileOpen(EFB_Filepath, "SDF");
            if (newpath == "")
            {
                CurrentMobileControl.SetMessageBarFocus();
                return;
            }

            // The database is validated before anything is cleared. An invalid file throws with
            // all state untouched, and the menu handler shows the message.
            if (i.Data.ValidateDatabase(newpath) == false)
            {
                throw new Exception("Selected file is not a valid EFB database.");
            }            

            // Pages are cleared and all four paths reset before the connection moves, so nothing
            // from the previous file stays visible or linked.
            ClearAllMobileControls();            

            EFB_Filepath = "";
            OBS_Filepath = "";
            CTL_Filepath = "";
            XML_Filepath = "";

            i.ClearActiveIDs();
            // "-1" is the active segment when the new database has no segment row.
            i.ActiveSegmentID = "-1";

            // From here on every Data call uses the newly selected database; EFB_Filepath is set
            // only after the switch.
            i.Data.ChangeConnection(newpath);

            EFB_Filepath = newpath;

            // Only the first segment row is read; its ID becomes the active segment. Segments,
            // calibrations and control point files below follow the same first-row rule.
            SqlCeDataReader segment_reader = i.Data.Segments.CreatePrimaryDataReader();
            if (i.Data.Read(segment_reader))
            {
                i.ActiveSegmentID = i.Data.Segments.GetString(segment_reader, "ID");
                i.Data.CloseAndDispose(segment_reader);
            }

            SqlCeDataReader calibration_reader = i.Data.Calibrations.CreatePrimaryDataReader();
            if (i.Data.Read(calibration_reader))
            {
                // The first calibration row of the database is treated as the taping standard. The
                // LoadInterfaceItem helpers compare calibration IDs against this value to decide
                // when to show the taping page.
                i.TapingCalibrationID = i.Data.Calibrations.GetString(calibration_reader, "ID");
                i.Data.CloseAndDispose(calibration_reader);
            }

            // Remarks are pointed at the segment header record until another record is selected.
            i.ActiveRemarkRefTable = i.Data.Segments.TableID;
            i.ActiveRemarkRefID = i.ActiveSegmentID;

            // The header and observation pages are reloaded against the new connection before the
            // interface is rebuilt.
            i.MainForm.HHSegmentHeaderControl.PageLoad();
            i.LoadOBSPages();

            SqlCeDataReader ccc_reader = i.Data.ControlPointFiles.CreatePrimaryDataReader();
            if (i.Data.Read(ccc_reader))
            {
                i.ActiveCTLFileID = i.Data.ControlPointFiles.GetString(ccc_reader, "ID");
                i.Data.CloseAndDispose(ccc_reader);
            }

            // After rebuilding the interface, the desktop view is sent the Switchboard tag.
            LoadInterface();
            LoadDesktopInterfaceItem("Switchboard");
            
        }

        /// <summary>
        /// merge_into_existing false replaces the observation data, true appends to it (the Import
        /// menu). Only the replace path clears active IDs, OBS tables and the setup display name.
        /// </summary>
        internal virtual void OpenOBS(bool merge_into_existing)
        {
            string newpath = "";
            try
            {
                newpath = GetFileOpen(OBS_Filepath, "OBS");
                // Cancelling returns from inside the try, so the page reloads at the end of the
                // method are skipped too.
                if (newpath == "") { return; }

                ClearAllMobileControls();

                if (!merge_into_existing)
                {
                    i.ClearActiveIDs();
                    i.Data.ClearOBSTables();
                    i.ActiveSetupNameDisplay = "";
                    OBS_Filepath = "";
                }

                // The OBS file is read into the database only after any clearing. OBS_Filepath
                // records the path only once the read has succeeded.
                i.ReadOBS(newpath, merge_into_existing);

                //------------------------------------------------------------
                // Update the output file locations
                //------------------------------------------------------------
                OBS_Filepath = newpath;

                // When the current data came from a LandXML file and this is a replace, the XML
                // link is dropped. The control point tables are emptied and get a single
                // placeholder file row named "Untitled", so the control side no longer mixes with
                // the XML data.
                if (XML_Filepath != "" && !merge_into_existing)
                {
                    XML_Filepath = "";

                    i.Data.ClearCTLTables();

                    SqlCeResultSet ccc_resultset = i.Data.ControlPointFiles.CreatePrimaryResultSet();
                    SqlCeUpdatableRecord tmp_record = ccc_resultset.CreateRecord();
                    i.Data.ControlPointFiles.SetString(tmp_record, "ProjectName", "Untitled");
                    ccc_resultset.Insert(tmp_record, DbInsertOptions.PositionOnInsertedRow);
                    // The result set is closed once the placeholder row is inserted.
                    i.Data.CloseAndDispose(ccc_resultset);                    

                    CTL_Filepath = "";
                }
            }
            catch (Exception e)
            {
                // Errors are shown with their stack trace, then execution falls through to the
                // reloads below, so the pages reflect whatever was read before the failure.
                System.Windows.Forms.MessageBox.Show(e.Message + " : \n\n" + e.StackTrace);
            }
            
            // Reloads the header and observation pages and rebuilds the interface.
            i.MainForm.HHSegmentHeaderControl.PageLoad();
            i.LoadOBSPages();
            LoadInterface();
        }


        
        /// <summary>
        /// Control point counterpart of OpenOBS. A replace empties the control point tables; a
        /// merge reads into them as they are.
        /// </summary>
        internal virtual void OpenCTL(bool merge_into_existing)
        {
            string newpath = "";
            try
            {
                newpath = GetFileOpen(CTL_Filepath, "CTL");
                if (newpath == "") { return; }

                ClearAllMobileControls();

                if (!merge_into_existing)
                {
                    i.Data.ClearCTLTables();
                    CTL_Filepath = "";
                }

                // CTL_Filepath records the path only once the read has succeeded.
                i.ReadCTL(newpath, merge_into_existing);
                CTL_Filepath = newpath;


                // Mirror of the LandXML case in OpenOBS: on a replace after a LandXML open, the
                // observation tables are emptied and get one placeholder segment row named
                // "Untitled" with the current time.
                if (XML_Filepath != "" && !merge_into_existing)
                {
                    XML_Filepath = "";
                    i.Data.ClearOBSTables();

                    SqlCeResultSet seg_resultset = i.Data.Segments.CreatePrimaryResultSet();
                    SqlCeUpdatableRecord tmp_record = seg_resultset.CreateRecord();
                    i.Data.Segments.SetString(tmp_record, "ProjectName", "Untitled");
                    // The timestamp is passed in as a string from DateTime.Now.ToString().
                    i.Data.Segments.SetDateTime(tmp_record, "TimeStamp", DateTime.Now.ToString());
                    seg_resultset.Insert(tmp_record, DbInsertOptions.PositionOnInsertedRow);
                    i.Data.CloseAndDispose(seg_resultset);

                    OBS_Filepath = "";
                }
            }
            catch (Exception e)
            {
                // Unlike OpenOBS, only the message is shown, and only LoadInterface runs
                // afterwards; the header and observation pages are not reloaded.
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            LoadInterface();
        }

        /// <summary>
        /// Same flow as OpenCTL with an XYZ filter. ReadCTL reads the file and the path is stored
        /// in CTL_Filepath, so the CTL and XYZ commands share one remembered location.
        /// </summary>
        internal virtual void OpenXYZ(bool merge_into_existing)
        {
            string newpath = "";
            try
            {
                newpath = GetFileOpen(CTL_Filepath, "XYZ");
                if (newpath == "") { return; }

                ClearAllMobileControls();

                if (!merge_into_existing)
                {
                    i.Data.ClearCTLTables();
                    CTL_Filepath = "";
                }

                i.ReadCTL(newpath, merge_into_existing);
                CTL_Filepath = newpath;


                // Same LandXML reset as OpenCTL: on a replace, the observation tables are emptied
                // and get one "Untitled" segment row with the current time.
                if (XML_Filepath != "" && !merge_into_existing)
                {
                    XML_Filepath = "";
                    i.Data.ClearOBSTables();

                    SqlCeResultSet seg_resultset = i.Data.Segments.CreatePrimaryResultSet();
                    SqlCeUpdatableRecord tmp_record = seg_resultset.CreateRecord();
                    i.Data.Segments.SetString(tmp_record, "ProjectName", "Untitled");
                    i.Data.Segments.SetDateTime(tmp_record, "TimeStamp", DateTime.Now.ToString());
                    seg_resultset.Insert(tmp_record, DbInsertOptions.PositionOnInsertedRow);
                    i.Data.CloseAndDispose(seg_resultset);
                    
                    OBS_Filepath = "";
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            LoadInterface();
        }

        /// <summary>
        /// A LandXML file carries both observations and control points. A replace therefore clears
        /// both table groups and all three exchange paths.
        /// </summary>
        internal virtual void OpenLandXml(bool merge_into_existing)
        {
            string newpath = "";
            try
            {
                newpath = GetFileOpen(XML_Filepath, "XML");
                if (newpath == "") { return; }

                ClearAllMobileControls();

                if (!merge_into_existing)
                {
                    i.ClearActiveIDs();
                    i.Data.ClearOBSTables();
                    i.Data.ClearCTLTables();

                    OBS_Filepath = "";
                    CTL_Filepath = "";
                    XML_Filepath = "";

                    // The interface is refreshed after the clear and before the read starts.
                    RefreshInterface();
                }

                // XML_Filepath is set only after OpenLandXML12 returns without error.
                i.OpenLandXML12(newpath, merge_into_existing);
                XML_Filepath = newpath;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            // Reloads the header and observation pages and rebuilds the interface.
            i.MainForm.HHSegmentHeaderControl.PageLoad();
            i.LoadOBSPages();
            LoadInterface();
        }

        internal virtual void OpenUntitled()
        {
            try
            {
                // Chooses where a new empty database will be created; cancel returns focus to the
                // message bar.
                string newpath = GetFileSaveAs(EFB_Filepath, "SDF");
                if (newpath == "")
                {
                    CurrentMobileControl.SetMessageBarFocus();
                    return;
                }

                // Normalizes the extension. "Job.SDF" becomes "Job.sdf", and "Job" becomes
                // "Job.sdf". "Job.Sdf" is left as is, because Replace is case-sensitive but the
                // ToUpper check still finds the extension.
                newpath = newpath.Replace(".SDF", ".sdf");
                if (newpath.ToUpper().EndsWith(".SDF") == false)
                {
                    newpath += ".sdf";
                }

                // The prompt defaults to its second button, No. Any answer other than Yes,
                // including Cancel, leaves the existing file alone.
                if (System.IO.File.Exists(newpath))
                {
                    string message = "Do you want to overwrite existing file: " + newpath;
                    DialogResult dr;
                    dr = MessageBox.Show(message, 
                                        "File Exists!",
                                        System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                                        System.Windows.Forms.MessageBoxIcon.Exclamation,
                                        System.Windows.Forms.MessageBoxDefaultButton.Button2);
                    if (dr != DialogResult.Yes)
                    {
                        return;
                    }

                    try
                    {
                        // The old file is deleted before CreateNewDatabase runs. If the delete
                        // fails, the user is told and nothing else changes.
                        File.Delete(newpath);
                    }
                    catch (Exception ex)
                    {
                        message = "Unable to overwrite existing file: " + newpath + "\n\n" + ex.Message;
                        MessageBox.Show(message, "EFB");
                        return;
                    }
                }

                // The new database is created at newpath before the pages and active IDs are
                // cleared.
                i.Data.CreateNewDatabase(newpath);
                
                ClearAllMobileControls();

                i.ClearActiveIDs();
                // The remark reference uses the segment table and whatever ActiveSegmentID holds
                // after ClearActiveIDs.
                i.ActiveRemarkRefTable = i.Data.Segments.TableID;
                i.ActiveRemarkRefID = i.ActiveSegmentID;

                // The new database is flagged untitled; the OBS, CTL and XML links are dropped
                // because none of them belongs to it.
                EFB_Untitled = true;
                EFB_Filepath = newpath;
                OBS_Filepath = "";
                CTL_Filepath = "";
                XML_Filepath = "";

                i.MainForm.HHSegmentHeaderControl.PageLoad();
                i.LoadOBSPages();
                LoadInterface();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "EFB");
            }
        }

        internal virtual void SaveAsEFB()
        {
            try 
            {
                // Save-as for the database: the current file is copied to the new path and the
                // connection moves to the copy, so later edits go to the new file and the old one
                // stays as it was.
                string newfilepath = GetFileSaveAs(EFB_Filepath, "SDF");
                if (newfilepath == "") 
                {
                    CurrentMobileControl.SetMessageBarFocus();
                    return; 
                }

                // Same extension normalization as OpenUntitled.
                newfilepath = newfilepath.Replace(".SDF", ".sdf");
                if (newfilepath.ToUpper().EndsWith(".SDF") == false)
                {
                    newfilepath += ".sdf";
                }


                if (System.IO.File.Exists(newfilepath))
                {
                    string message = "Do you want to overwrite existing file: " + newfilepath;
                    DialogResult dr;
                    dr = MessageBox.Show(message, 
                                        "File Exists!",
                                        System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                                        System.Windows.Forms.MessageBoxIcon.Exclamation,
                                        System.Windows.Forms.MessageBoxDefaultButton.Button2);
                    // Only Yes continues; the copy below then overwrites, because the user has
                    // already confirmed.
                    if (dr != DialogResult.Yes)
                    {
                        return;
                    }
                }

                // The copy happens before ChangeConnection, so the copy is taken from the file the
                // form was working on.
                System.IO.File.Copy(EFB_Filepath, newfilepath, true);


                i.Data.ChangeConnection(newfilepath);

                EFB_Filepath = newfilepath;

                // The untitled flag is cleared, then set again when the new path, lower-cased, is
                // exactly "untitled" or starts with "untitled (".
                EFB_Untitled = false;

                if (EFB_Filepath.ToLower() == "untitled")
                {
                    EFB_Untitled = true;
                }

                if (EFB_Filepath.ToLower().StartsWith("untitled ("))
                {
                    EFB_Untitled = true;
                }

                // The field view title becomes the new file name, via GetFilenameDisplayString.
                SetFieldViewTitle(GetFilenameDisplayString());
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "EFB");
            }
            // Runs after success or error; a cancel returns earlier from inside the try and skips
            // it.
            RefreshInterface();
        }

        internal virtual void SaveAsOBS()
        {
            try 
            {
                // The dialog starts from the database path. ".obs" is added only when the name
                // does not already end in .OBS in any case, so "survey" becomes "survey.obs" and
                // "survey.OBS" is kept.
                string newfilepath = GetFileSaveAs(EFB_Filepath, "OBS");
                if (newfilepath == "") 
                {   
                    return; 
                }

                if (newfilepath.ToUpper().EndsWith(".OBS") == false)
                {
                    newfilepath += ".obs";
                }

                // OBS_Filepath is updated only after WriteOBS succeeds.
                i.WriteOBS(newfilepath);
                OBS_Filepath = newfilepath;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            RefreshInterface();
        }

        internal virtual void SaveAsCTL()
        {
            try 
            {
                string newfilepath = GetFileSaveAs(EFB_Filepath, "CTL");
                if (newfilepath == "") 
                {
                    return; 
                }

                // Same extension rule as SaveAsOBS, with ".ctl".
                if (newfilepath.ToUpper().EndsWith(".CTL") == false)
                {
                    newfilepath += ".ctl";
                }

                i.WriteCTL(newfilepath);
                CTL_Filepath = newfilepath;

                string cccfilename = "";
                // Writes a twin copy with a .ccc extension. The path always ends in a
                // four-character ".ctl" at this point, so Substring removes exactly that:
                // "C:\d\pts.ctl" gives "C:\d\pts.ccc". The copy overwrites an existing .ccc file.
                cccfilename = newfilepath.Substring(0, newfilepath.Length-4) + ".ccc";
                System.IO.File.Copy(newfilepath, cccfilename, true);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            RefreshInterface();
        }

        internal virtual void SaveAsXYZ()
        {
            try 
            {
                string newfilepath = GetFileSaveAs(EFB_Filepath, "XYZ");
                if (newfilepath == "") 
                {
                    return; 
                }

                if (newfilepath.ToUpper().EndsWith(".XYZ") == false)
                {
                    newfilepath += ".xyz";
                }

                // XYZ output is produced by WriteCTL, and its path is stored in CTL_Filepath like
                // a CTL file.
                i.WriteCTL(newfilepath);
                CTL_Filepath = newfilepath;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            RefreshInterface();
        }

        internal virtual void SaveAsLandXml()
        {
            try 
            {
                string newfilepath = GetFileSaveAs(EFB_Filepath, "XML");
                if (newfilepath == "") 
                {
                    return; 
                }

                if (newfilepath.ToUpper().EndsWith(".XML") == false)
                {
                    newfilepath += ".xml";
                }

                // After a LandXML export the XML file is the recorded source, so the OBS and CTL
                // links are cleared.
                i.OutputToLandXML(newfilepath);
                XML_Filepath = newfilepath;
                OBS_Filepath = "";
                CTL_Filepath = "";
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            RefreshInterface();
        }

        /// <summary>
        /// Starts a new database from a copy of the current one. After the copy,
        /// ClearTablesForSegmentSeed runs, and a single fresh segment header, taping calibration
        /// and "Untitled" control point file are built.
        /// </summary>
        internal virtual void SeedNewSegment()
        {
            try
            {
                string newfilepath = GetFileSaveAs(EFB_Filepath, "SDF");
                if (newfilepath == "")
                {
                    return;
                }

                // The extension is only appended when missing; ".SDF" is not lowered here.
                if (newfilepath.ToUpper().EndsWith(".SDF") == false)
                {
                    newfilepath += ".sdf";
                }


                if (System.IO.File.Exists(newfilepath))
                {
                    string message = "Do you want to overwrite existing file: " + newfilepath;
                    DialogResult dr;
                    dr = MessageBox.Show(message, 
                                        "File Exists!",
                                        System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                                        System.Windows.Forms.MessageBoxIcon.Exclamation,
                                        System.Windows.Forms.MessageBoxDefaultButton.Button2);
                    // Only Yes continues; Copy below is told to overwrite.
                    if (dr != DialogResult.Yes)
                    {
                        return;
                    }
                }



                // Copies the current database, then connects to the copy; all clearing and inserts
                // below act on the new file.
                System.IO.File.Copy(EFB_Filepath, newfilepath, true);

                i.Data.ChangeConnection(newfilepath);

                // The active segment ID is kept before ClearActiveIDs wipes it, so the old header
                // row can be found again in the copy.
                string try_segment_id = i.ActiveSegmentID;
                i.ClearActiveIDs();

                i.Data.ClearTablesForSegmentSeed();
                ClearAllMobileControls();

                // "ENGLISH" is the unit system used when no segment row with the old ID remains.
                string units = "ENGLISH";

                SqlCeResultSet segment_resultset = i.Data.Segments.CreatePrimaryResultSet(try_segment_id);
                // If the old segment row is still in the copy, it is reused and keeps its Units.
                // Otherwise a blank row is inserted and the result set is positioned on it.
                if (i.Data.Read(segment_resultset))
                {
                    units = i.Data.Segments.GetString(segment_resultset, "Units");
                }
                else
                {
                    segment_resultset = i.Data.Segments.CreatePrimaryResultSet();
                    SqlCeUpdatableRecord segment_record = segment_resultset.CreateRecord();
                    segment_resultset.Insert(segment_record, DbInsertOptions.PositionOnInsertedRow);
                }

                // Both branches leave the result set on the row to update, so ID and the new field
                // values refer to that one row.
                i.ActiveSegmentID = i.Data.Segments.GetString(segment_resultset, "ID");
                i.Data.Segments.SetString(segment_resultset, "ProjectName", "Untitled");
                i.Data.Segments.SetDateTime(segment_resultset, "TimeStamp", DateTime.Now);
                i.Data.Segments.SetString(segment_resultset, "Units", units);
                // The header is reset to an untitled project at the current time, with the kept
                // units, version "3.1" and no remarks.
                i.Data.Segments.SetString(segment_resultset, "Version", "3.1");
                i.Data.Segments.SetString(segment_resultset, "Remarks", "");


                // Update commits the field changes on the current row before the result set is
                // closed.
                segment_resultset.Update();
                i.Data.CloseAndDispose(segment_resultset);

                // Project_Units follows the units just written to the header.
                i.Project_Units = units;

                i.ActiveSetupNameDisplay = "";
                i.ActiveRemarkRefTable = i.Data.Segments.TableID;
                i.ActiveRemarkRefID = i.ActiveSegmentID;

                // A taping calibration is created for the seeded segment.
                i.Data.InitializeTapingCalibration(i.ActiveSegmentID);

                // A new "Untitled" control point file row is inserted, and its ID becomes the
                // active control point file.
                SqlCeResultSet ccc_resultset = i.Data.ControlPointFiles.CreatePrimaryResultSet();
                SqlCeUpdatableRecord tmp_record = ccc_resultset.CreateRecord();
                i.Data.ControlPointFiles.SetString(tmp_record, "ProjectName", "Untitled");
                ccc_resultset.Insert(tmp_record, DbInsertOptions.PositionOnInsertedRow);
                i.ActiveCTLFileID = i.Data.Segments.GetString(ccc_resultset, "ID");
                i.Data.CloseAndDispose(ccc_resultset);

                // EFB_Filepath moves to the new file only when all steps above have succeeded.
                EFB_Filepath = newfilepath;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }

            // The pages are rebuilt after success or error, ending on the switchboard reloaded
            // with force_reload true.
            i.MainForm.HHSegmentHeaderControl.PageLoad();
            i.LoadOBSPages();
            LoadInterface();
            LoadInterfaceItem("Switchboard", true);
        }

        internal virtual void ControlPointSettings()
        {            
            // Tags have the form Type:Key=Value. With ActiveCTLFileID "7" this gives
            // "ControlPointFile:ControlPointFileID=7", which LoadInterfaceItem routes to
            // LoadInterfaceItem_ControlPointFile.
            string input_string = "ControlPointFile:ControlPointFileID=" + i.ActiveCTLFileID;
            ShowMobileControl("ControlPointFile", true);
            LoadInterfaceItem(input_string);
        }

        internal virtual void AddControlPoint()
        {
            // "-1" marks a new point. The page is cleared before it is shown, and
            // LoadInterfaceItem_ControlPoint swaps the "-1" for the page's LoadedControlPointID
            // after this clear.
            string id_tag = "ControlPoint:ControlPointID=-1";
            i.ActiveControlPointID = "-1";
            HHControlPointControl.ClearCurrentPage();
            ShowMobileControl("ControlPoint", true);
            LoadInterfaceItem(id_tag);
        }

        internal virtual void RemoveControlPoint()
        {
            // Deleting the point is left to the control point page, which acts on the record it
            // has loaded.
            HHControlPointControl.PageDelete();
        }

        // ===================================================================
        // EVENT HANDLERS
        // ===================================================================

        protected void MNU_FILE_NEW_Click(object sender, EventArgs e)
        {
            // OpenUntitled catches its own errors; this wrapper catches anything else that
            // escapes.
            try
            {
                OpenUntitled();
            } catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        protected void MNU_FILE_OPEN_Click(object sender, EventArgs e)
        {
            // OpenEFB throws on an invalid database, so this wrapper is where that message is
            // shown.
            try { OpenEFB(); } catch (Exception ex) { System.Windows.Forms.MessageBox.Show(ex.Message); }
        }

        protected void MNU_FILE_SAVEAS_Click(object sender, EventArgs e)
        {
            try { SaveAsEFB(); } catch (Exception ex) { System.Windows.Forms.MessageBox.Show(ex.Message); }
        }



        protected void MNU_OPEN_OBS_Click(object sender, EventArgs e)
        {
            // The Open menu items replace existing data (merge false). The Import items below call
            // the same methods with merge true.
            OpenOBS(false);
        }

        protected void MNU_OPEN_CTL_Click(object sender, EventArgs e)
        {
            OpenCTL(false);
        }

        protected void MNU_OPEN_XYZ_Click(object sender, EventArgs e)
        {
            OpenXYZ(false);
        }

        protected void MNU_OPEN_LANDXML_Click(object sender, EventArgs e)
        {
            OpenLandXml(false);
        }



        protected void MNU_IMPORT_OBS_Click(object sender, EventArgs e)
        {
            OpenOBS(true);
        }

        protected void MNU_IMPORT_CTL_Click(object sender, EventArgs e)
        {
            OpenCTL(true);
        }

        protected void MNU_IMPORT_XYZ_Click(object sender, EventArgs e)
        {
            OpenXYZ(true);
        }

        protected void MNU_IMPORT_LANDXML_Click(object sender, EventArgs e)
        {
            OpenLandXml(true);
        }



        protected void MNU_SAVEAS_OBS_Click(object sender, EventArgs e)
        {
            SaveAsOBS();
        }

        protected void MNU_SAVEAS_CTL_Click(object sender, EventArgs e)
        {
            SaveAsCTL();
        }

        protected void MNU_SAVEAS_XYZ_Click(object sender, EventArgs e)
        {
            SaveAsXYZ();
        }

        protected void MNU_SAVEAS_LANDXML_Click(object sender, EventArgs e)
        {
            SaveAsLandXml();
        }






        protected void MNU_FILE_CEFBMode_Click(object sender, EventArgs e)
        {
            // Toggles the flag loaded from FileCEFBMode in Initialize; the change is not written
            // back to the settings file here.
            i.CEFB_Mode = !i.CEFB_Mode;
        }

        protected void MNU_FILE_POLLINGLOG_Click(object sender, EventArgs e)
        {
            // Toggles the flag loaded from FilePollingLog in Initialize.
            i.Activate_Polling_Log = !i.Activate_Polling_Log;
        }

        protected void MNU_FILE_SEED_Click(object sender, EventArgs e)
        {
            // i.MainForm is this same instance, set in the constructor.
            i.MainForm.SeedNewSegment();
        }
        
        protected void MNU_FILE_EXIT_Click(object sender, EventArgs e)
        {
            // Closing the form is the exit path.
            this.Close();
        }

        protected void MNU_CTL_SETTINGS_Click(object sender, EventArgs e)
        {
            ControlPointSettings();
        }

        protected void MNU_CTL_ADD_Click(object sender, EventArgs e)
        {
            AddControlPoint();
        }

        protected void MNU_CTL_REMOVE_Click(object sender, EventArgs e)
        {
            RemoveControlPoint();
        }

        protected void MNU_HELP_ABOUT_Click(object sender, EventArgs e)
        {
            ShowAboutDialog();
        }


        // ===================================================================
        // USER INTERFACE CONTROLS
        // ===================================================================

        internal override void LoadInterfaceItem(string id_tag, bool force_reload)
        {
            try
            {
                // SuspendEventHandling is raised for the whole load. It is lowered on both the
                // success path and the error path.
                SuspendEventHandling = true;
                //-----------------------------------------------------------------
                // Handle the id tag and make sure everything is valid.
                //-----------------------------------------------------------------
                string type;
                string id_list;

                // Splits the tag into its type (the part before the colon) and the rest; the type
                // alone picks the helper below.
                i.GetIdTagTypeAndList(id_tag, out type, out id_list);

                //--------------------------------------------------------
                // Switchboard
                //--------------------------------------------------------
                if (type == "Switchboard")
                {
                    LoadInterfaceItem_Switchboard();
                }

                //--------------------------------------------------------
                // Segments
                //--------------------------------------------------------
                if (type == "Segment")
                {
                    LoadInterfaceItem_Segment(id_tag, force_reload);
                }

                //--------------------------------------------------------
                // Calibrations
                //--------------------------------------------------------
                if (type == "Calibration")
                {
                    LoadInterfaceItem_Calibration(id_tag, force_reload);
                }

                //--------------------------------------------------------
                // Setups
                //--------------------------------------------------------
                if (type == "Setup")
                {
                    LoadInterfaceItem_Setup(id_tag, force_reload);
                }

                //--------------------------------------------------------
                // Observations
                //--------------------------------------------------------
                if (type == "Observation")
                {
                    LoadInterfaceItem_Observation(id_tag, force_reload);
                }

                //--------------------------------------------------------
                // Chain
                //--------------------------------------------------------
                if (type == "Chain")
                {
                    // Chain, ControlPointFile, ControlPoint and Taping are always loaded with
                    // true, whatever force_reload the caller passed.
                    LoadInterfaceItem_Chain(id_tag, true);
                }

                //--------------------------------------------------------
                // Control Point Settings
                //--------------------------------------------------------
                if (type == "ControlPointFile")
                {
                    LoadInterfaceItem_ControlPointFile(id_tag, true);
                }

                //--------------------------------------------------------
                // Control Point a.k.a. Coordinate
                //--------------------------------------------------------
                if (type == "ControlPoint")
                {
                    LoadInterfaceItem_ControlPoint(id_tag, true);
                }

                //--------------------------------------------------------
                // Taping CRF
                //--------------------------------------------------------
                if (type == "Taping")
                {
                    LoadInterfaceItem_Taping(id_tag, true);
                }
            }
            catch (Exception e)
            {
                // On failure the flag is lowered first, then the error is shown and the whole
                // interface is rebuilt to return to a known state.
                SuspendEventHandling = false; 
                MessageBox.Show(e.Message, "EFB");
                LoadInterface(); 
                return;
            }
            SuspendEventHandling = false;
        }


        // ===================================================================
        // HELPER FUNCTIONS FOR LoadInterfaceItem
        // ===================================================================

        private void LoadInterfaceItem_Switchboard()
        {
            // The switchboard is shown and the desktop view receives the plain "Switchboard" tag.
            ShowMobileControl("Switchboard");
            LoadDesktopInterfaceItem("Switchboard");
        }

        private void LoadInterfaceItem_Segment(string id_tag, bool force_reload)
        {
            i.GetIdTagValue(id_tag, "SegmentID");
            // A RemarkID in the tag takes priority: the remark page is shown, otherwise the
            // segment header page.
            string remark = i.GetIdTagValue(id_tag, "RemarkID");
            if (remark != "")
            {
                //------------------------------------------------
                // if it is a remark: load the remark
                //------------------------------------------------
                if (force_reload) { HHRemarkControl.PageLoad(remark); }
                ShowMobileControl("Remark");
            }
            else
            {
                //------------------------------------------------
                // if it isn't a remark: load the segment
                //------------------------------------------------
                if (force_reload) { HHSegmentHeaderControl.PageLoad(); }
                ShowMobileControl("SegmentHeader");
            }

            LoadDesktopInterfaceItem(id_tag);
        }

        private void LoadInterfaceItem_Calibration(string id_tag, bool force_reload)
        {
            // Priority order for calibration tags: remark, then level test, then axis test, then
            // the taping standard, then an ordinary calibration. Each earlier match returns after
            // updating the desktop view.
            string calibration = i.GetIdTagValue(id_tag, "CalibrationID");
            string axistest = i.GetIdTagValue(id_tag, "AxisTestID");
            string leveltest = i.GetIdTagValue(id_tag, "LevelTestID");
            string remark = i.GetIdTagValue(id_tag, "RemarkID");
            if (remark != "")
            {
                //----------------------------------------
                // if remark: load remark
                //----------------------------------------
                if (force_reload) { HHRemarkControl.PageLoad(remark); }
                ShowMobileControl("Remark");
                LoadDesktopInterfaceItem(id_tag);
                return;
            }

            if (leveltest != "")
            {
                //----------------------------------------
                // if it is a test: load the test
                //----------------------------------------
                if (force_reload) { HHLevelTestControl.PageLoad(leveltest); }
                ShowMobileControl("LevelTest");
                LoadDesktopInterfaceItem(id_tag);
                return;
            }

            if (axistest != "")
            {
                //----------------------------------------
                // if it is a test: load the test
                //----------------------------------------
                if (force_reload) { HHAxisTestControl.PageLoad(axistest); }
                ShowMobileControl("AxisTest");
                LoadDesktopInterfaceItem(id_tag);
                return;
            }

            //----------------------------------------
            // If it is the taping standard, taping is the form
            //----------------------------------------
            else if (calibration == i.TapingCalibrationID)
            {
                // The taping standard always opens the taping page with setup "-1", even when
                // force_reload is false.
                HHTapingControl.PageLoad("-1");
                ShowMobileControl("Taping");
            }
            //----------------------------------------
            // if it's not the taping standard, it is a calibration
            //----------------------------------------
            else
            {
                // An ordinary calibration is reloaded only when force_reload is set; otherwise the
                // page keeps its current contents.
                if (force_reload) { HHCalibrationControl.PageLoad(calibration); }
                ShowMobileControl("Calibration");
            }
            LoadDesktopInterfaceItem(id_tag);
        }

        private void LoadInterfaceItem_Setup(string id_tag, bool force_reload)
        {
            // A remark wins first. Otherwise the setup's calibration decides between the taping
            // page and the normal setup page.
            string setup_id = i.GetIdTagValue(id_tag, "SetupID");
            string remark = i.GetIdTagValue(id_tag, "RemarkID");
            if (remark != "")
            {
                //----------------------------------------
                // if remark: load remark
                //----------------------------------------
                if (force_reload) { HHRemarkControl.PageLoad(remark); }
                ShowMobileControl("Remark");
                LoadDesktopInterfaceItem(id_tag);
                return;
            }

            //----------------------------------------
            // in all other cases: load the setup
            //----------------------------------------
            string calibration_id = "-1";
            SqlCeDataReader setup_reader = i.Data.Setups.CreatePrimaryDataReader(setup_id);
            if (i.Data.Read(setup_reader))
            {
                calibration_id = i.Data.Setups.GetString(setup_reader, "Calibration_ID");
                i.Data.CloseAndDispose(setup_reader);
            }

            // A setup whose calibration is the taping standard opens the taping page for that
            // setup; any other opens the setup page.
            if (calibration_id == i.TapingCalibrationID)
            {
                if (force_reload) { HHTapingControl.PageLoad(setup_id); }
                ShowMobileControl("Taping");
            }
            else
            {
                if (force_reload) { HHSetupControl.PageLoad(setup_id); }
                ShowMobileControl("Setup");
            }
            LoadDesktopInterfaceItem(id_tag);
        }
        
        private void LoadInterfaceItem_Observation(string id_tag, bool force_reload)
        {
            // A remark wins. After that, ObservationID values "HVD" and "SOR" just show those
            // pages without loading a record. Any other value is resolved through its reading,
            // observation and setup rows.
            string obs_id = i.GetIdTagValue(id_tag, "ObservationID");
            string reading_id = i.GetIdTagValue(id_tag, "ReadingID");
            string remark = i.GetIdTagValue(id_tag, "RemarkID");

            if (remark != "")
            {
                //----------------------------------------
                // if remark: load remark
                //----------------------------------------
                if (force_reload) { HHRemarkControl.PageLoad(remark); }
                ShowMobileControl("Remark");
                LoadDesktopInterfaceItem(id_tag);
                return;
            }

            if (obs_id == "HVD")
            {
                ShowMobileControl("HVDObservation");
                LoadDesktopInterfaceItem(id_tag);
                return;
            }

            if (obs_id == "SOR")
            {
                ShowMobileControl("SORObservation");
                LoadDesktopInterfaceItem(id_tag);
                return;
            }


            SqlCeDataReader obs_reader = i.Data.ObservationReadings.CreatePrimaryDataReader(reading_id);
            // When no reading matches, the empty name falls into ShowMobileControl's default case
            // and the switchboard is shown.
            if (!i.Data.Read(obs_reader))
            {
                LoadDesktopInterfaceItem(id_tag);
                ShowMobileControl("");
                return;
            }

            // The reading's Type string selects the page below.
            string type = i.Data.ObservationReadings.GetString(obs_reader, "Type");
            i.Data.CloseAndDispose(obs_reader);

            string calibration_id = "-1";
            string setup_id = "-1";
            // Observation, then setup, then Calibration_ID. Either lookup failing leaves "-1" for
            // the missing IDs.
            SqlCeDataReader obs_record_reader = i.Data.Observations.CreatePrimaryDataReader(obs_id);
            if (i.Data.Read(obs_record_reader))
            {
                setup_id = i.Data.Observations.GetString(obs_record_reader, "Setup_ID");
                i.Data.CloseAndDispose(obs_record_reader);
                SqlCeDataReader setup_reader = i.Data.Setups.CreatePrimaryDataReader(setup_id);
                if (i.Data.Read(setup_reader))
                {
                    calibration_id = i.Data.Setups.GetString(setup_reader, "Calibration_ID");
                    i.Data.CloseAndDispose(setup_reader);
                }
            }

            string obs_type = "HVD";
            // Any S, O or R character in the reading type selects the SOR page. For example "HV"
            // stays HVD, while "HVS" becomes SOR.
            if (type.IndexOf('S') >= 0 || type.IndexOf('O') >= 0 || type.IndexOf('R') >= 0)
            {
                obs_type = "SOR";
            }


            //----------------------------------------
            // If it is the taping standard, taping is the form
            //----------------------------------------
            if (calibration_id == i.TapingCalibrationID)
            {
                if (force_reload) { HHTapingControl.PageLoad(setup_id); }
                ShowMobileControl("Taping");
            }
            else if (obs_type == "HVD")
            {
                if (force_reload) { HHHVDObservationControl.PageLoad(reading_id); }
                ShowMobileControl("HVDObservation");
            }
            else
            {
                if (force_reload) { HHSORObservationControl.PageLoad(reading_id); }
                ShowMobileControl("SORObservation");
            }
            LoadDesktopInterfaceItem(id_tag);
        }
        
        private void LoadInterfaceItem_Chain(string id_tag, bool force_reload)
        {
            string chain = i.GetIdTagValue(id_tag, "ChainID");
            // "-1" means keep the chain already loaded on the page. If the page has none, "-1" is
            // used again. The tag is rebuilt so the desktop view gets the real ID.
            if (chain == "-1")
            {
                chain = HHChainControl.LoadedChainID;

                if (chain == "") { chain = "-1"; }

                id_tag = "Chain:ChainID=" + chain;
            }

            HHChainControl.PageLoad(chain);
            ShowMobileControl("Chain");
            LoadDesktopInterfaceItem(id_tag);
        }

        private void LoadInterfaceItem_ControlPointFile(string id_tag, bool force_reload)
        {
            string pcf = i.GetIdTagValue(id_tag, "ControlPointFileID");
            // A "-1" or empty ID falls back to the file the page already holds.
            if (pcf == "-1" || pcf == "")
            { 
                pcf = HHControlPointSettingsControl.LoadedControlPointFileID; 
            }

            HHControlPointSettingsControl.PageLoad(pcf);
            ShowMobileControl("ControlPointFile");
            // The ID is read back from the page after PageLoad, so the desktop tag matches what
            // the page actually loaded.
            pcf = HHControlPointSettingsControl.LoadedControlPointFileID;
            id_tag = "ControlPointFile:ControlPointFileID=" + pcf;
            LoadDesktopInterfaceItem(id_tag);
        }

        private void LoadInterfaceItem_ControlPoint(string id_tag, bool force_reload)
        {
            string pr = i.GetIdTagValue(id_tag, "ControlPointID");
            // Same fallback and read-back as the control point file helper. This is how
            // AddControlPoint's "-1" resolves to the page's own ID.
            if (pr == "-1" || pr == "")
            {
                pr = HHControlPointControl.LoadedControlPointID;
            }

            HHControlPointControl.PageLoad(pr);
            ShowMobileControl("ControlPoint");
            pr = HHControlPointControl.LoadedControlPointID;
            id_tag = "ControlPoint:ControlPointID=" + pr;
            LoadDesktopInterfaceItem(id_tag);
        }

        private void LoadInterfaceItem_Taping(string id_tag, bool force_reload)
        { 
            string setup = i.GetIdTagValue(id_tag, "SetupID");
            // Same pattern for taping, keyed by setup ID.
            if (setup == "-1" || setup == "")
            {
                setup = HHTapingControl.LoadedSetupID;
            }

            HHTapingControl.PageLoad(setup);
            ShowMobileControl("Taping");
            setup = HHTapingControl.LoadedSetupID;
            id_tag = "Taping:SetupID=" + setup;
            LoadDesktopInterfaceItem(id_tag);
        }


        // ===================================================================
        // PROCEDURES
        // ===================================================================

        protected override void LoadMobileControls()
        {
            // The panel is emptied first, so calling this again replaces the pages instead of
            // stacking duplicates.
            panHandHeldView.Controls.Clear();

            // Every page is built the same way: constructed with the application object,
            // initialized, docked to fill, hidden and added to the panel. ShowMobileControl later
            // makes one visible at a time.
            HHSwitchboardControl = new MobileControls.Switchboard(i);
            HHSwitchboardControl.InitializeControl();
            HHSwitchboardControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHSwitchboardControl.TabStop = true;
            HHSwitchboardControl.Visible = false;
            panHandHeldView.Controls.Add(HHSwitchboardControl);

            HHSegmentHeaderControl = new MobileControls.SegmentHeader(i);
            HHSegmentHeaderControl.InitializeControl();
            HHSegmentHeaderControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHSegmentHeaderControl.TabStop = true;
            HHSegmentHeaderControl.Visible = false;
            panHandHeldView.Controls.Add(HHSegmentHeaderControl);

            HHCalibrationControl = new MobileControls.Calibration(i);
            HHCalibrationControl.InitializeControl();
            HHCalibrationControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHCalibrationControl.TabStop = true;
            HHCalibrationControl.Visible = false;
            panHandHeldView.Controls.Add(HHCalibrationControl);

            HHSetupControl = new MobileControls.Setup(i);
            HHSetupControl.InitializeControl();
            HHSetupControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHSetupControl.TabStop = true;
            HHSetupControl.Visible = false;
            panHandHeldView.Controls.Add(HHSetupControl);

            HHAxisTestControl = new MobileControls.AxisTest(i);
            HHAxisTestControl.InitializeControl();
            HHAxisTestControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHAxisTestControl.TabStop = true;
            HHAxisTestControl.Visible = false;
            panHandHeldView.Controls.Add(HHAxisTestControl);

            HHLevelTestControl = new MobileControls.LevelTest(i);
            HHLevelTestControl.InitializeControl();
            HHLevelTestControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHLevelTestControl.TabStop = true;
            HHLevelTestControl.Visible = false;
            panHandHeldView.Controls.Add(HHLevelTestControl);

            HHHVDObservationControl = new MobileControls.HVDObservation(i);
            HHHVDObservationControl.InitializeControl();
            HHHVDObservationControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHHVDObservationControl.TabStop = true;
            HHHVDObservationControl.Visible = false;
            panHandHeldView.Controls.Add(HHHVDObservationControl);

            HHSORObservationControl = new MobileControls.SORObservation(i);
            HHSORObservationControl.InitializeControl();
            HHSORObservationControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHSORObservationControl.TabStop = true;
            HHSORObservationControl.Visible = false;
            panHandHeldView.Controls.Add(HHSORObservationControl);

            HHChainControl = new MobileControls.Chain(i);
            HHChainControl.InitializeControl();
            HHChainControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHChainControl.TabStop = true;
            HHChainControl.Visible = false;
            panHandHeldView.Controls.Add(HHChainControl);

            HHChainDirectory = new MobileControls.ChainDirectory(i);
            HHChainDirectory.InitializeControl();
            HHChainDirectory.Dock = System.Windows.Forms.DockStyle.Fill;
            HHChainDirectory.TabStop = true;
            HHChainDirectory.Visible = false;
            panHandHeldView.Controls.Add(HHChainDirectory);

            HHControlPointControl = new MobileControls.ControlPoint(i);
            HHControlPointControl.InitializeControl();
            HHControlPointControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHControlPointControl.TabStop = true;
            HHControlPointControl.Visible = false;
            panHandHeldView.Controls.Add(HHControlPointControl);

            HHControlPointSettingsControl = new MobileControls.ControlPointSettings(i);
            HHControlPointSettingsControl.InitializeControl();
            HHControlPointSettingsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHControlPointSettingsControl.TabStop = true;
            HHControlPointSettingsControl.Visible = false;
            panHandHeldView.Controls.Add(HHControlPointSettingsControl);

            HHRemarkControl = new MobileControls.Remark(i);
            HHRemarkControl.InitializeControl();
            HHRemarkControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHRemarkControl.TabStop = true;
            HHRemarkControl.Visible = false;
            panHandHeldView.Controls.Add(HHRemarkControl);


            HHCommentControl = new MobileControls.Comment(i);
            HHCommentControl.InitializeControl();
            HHCommentControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHCommentControl.TabStop = true;
            HHCommentControl.Visible = false;
            panHandHeldView.Controls.Add(HHCommentControl);


            HHTapingControl = new MobileControls.Taping(i);
            HHTapingControl.InitializeControl();
            HHTapingControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHTapingControl.TabStop = true;
            HHTapingControl.Visible = false;
            panHandHeldView.Controls.Add(HHTapingControl);

            HHSearchControl = new MobileControls.Search(i);
            HHSearchControl.InitializeControl();
            HHSearchControl.Dock = System.Windows.Forms.DockStyle.Fill;
            HHSearchControl.TabStop = true;
            HHSearchControl.Visible = false;
            panHandHeldView.Controls.Add(HHSearchControl);

            HHFeatureAttribPrompt = new MobileControls.FeatureAttribPrompt(i);
            HHFeatureAttribPrompt.InitializeControl();
            HHFeatureAttribPrompt.Dock = System.Windows.Forms.DockStyle.Fill;
            HHFeatureAttribPrompt.TabStop = true;
            HHFeatureAttribPrompt.Visible = false;
            panHandHeldView.Controls.Add(HHFeatureAttribPrompt);

            HHFCBStart = new MobileControls.FCB.Start(i);
            HHFCBStart.InitializeControl();
            HHFCBStart.Dock = System.Windows.Forms.DockStyle.Fill;
            HHFCBStart.TabStop = true;
            HHFCBStart.Visible = false;
            panHandHeldView.Controls.Add(HHFCBStart);

            HHFCBCase1 = new MobileControls.FCB.Case1(i);
            HHFCBCase1.InitializeControl();
            HHFCBCase1.Dock = System.Windows.Forms.DockStyle.Fill;
            HHFCBCase1.TabStop = true;
            HHFCBCase1.Visible = false;
            panHandHeldView.Controls.Add(HHFCBCase1);

            HHFCBCase2 = new MobileControls.FCB.Case2(i);
            HHFCBCase2.InitializeControl();
            HHFCBCase2.Dock = System.Windows.Forms.DockStyle.Fill;
            HHFCBCase2.TabStop = true;
            HHFCBCase2.Visible = false;
            panHandHeldView.Controls.Add(HHFCBCase2);

            HHFCBCase3 = new MobileControls.FCB.Case3(i);
            HHFCBCase3.InitializeControl();
            HHFCBCase3.Dock = System.Windows.Forms.DockStyle.Fill;
            HHFCBCase3.TabStop = true;
            HHFCBCase3.Visible = false;
            panHandHeldView.Controls.Add(HHFCBCase3);

            // The builder object is created last and is never placed on the panel; the FCB pages
            // above are the ones displayed.
            HHFCB = new MobileControls.FCB.FeatureCodeBuilder(i);


        }

        /// <summary>
        /// Switches the visible hand-held page by name and sets the title for it.
        /// </summary>
        internal override void ShowMobileControl(string control_name, bool set_focus, bool clear_fields)
        {
            //-----------------------------------------------------------------
            // hide the active control
            //-----------------------------------------------------------------
            if (this.CurrentMobileControlName != control_name)
            {
                // The old page is hidden only when the name changes. Asking for the page already
                // shown just shows and activates it again.
                if (this.CurrentMobileControl != null) { this.CurrentMobileControl.Hide(); }
            }

            //-----------------------------------------------------------------
            // look up and validate the requested control name.
            // adjust control name and show control
            //-----------------------------------------------------------------
            switch (control_name)
            {
                // Each case sets the title, the current page and the stored name.
                case "SegmentHeader":
                    SetFieldViewTitle("Header");
                    CurrentMobileControl = HHSegmentHeaderControl;
                    CurrentMobileControlName = "SegmentHeader";
                    break;

                case "Remark":
                    SetFieldViewTitle("Remarks");
                    CurrentMobileControl = HHRemarkControl;
                    CurrentMobileControlName = "Remark";
                    break;

                case "Calibration":
                    SetFieldViewTitle("Calibration");
                    CurrentMobileControl = HHCalibrationControl;
                    CurrentMobileControlName = "Calibration";
                    break;

                case "Setup":
                    SetFieldViewTitle("Setup");
                    CurrentMobileControl = HHSetupControl;
                    CurrentMobileControlName = "Setup";
                    break;

                case "AxisTest":
                    SetFieldViewTitle("Axis Test");
                    CurrentMobileControl = HHAxisTestControl;
                    CurrentMobileControlName = "AxisTest";
                    break;

                case "LevelTest":
                    SetFieldViewTitle("Level Test");
                    CurrentMobileControl = HHLevelTestControl;
                    CurrentMobileControlName = "LevelTest";
                    break;

                case "HVDObservation":
                    SetFieldViewTitle("HVD Obs");
                    CurrentMobileControl = HHHVDObservationControl;
                    CurrentMobileControlName = "HVDObservation";
                    break;

                case "SORObservation":
                    SetFieldViewTitle("SOR Obs");
                    CurrentMobileControl = HHSORObservationControl;
                    CurrentMobileControlName = "SORObservation";
                    break;

                case "Chain":
                    SetFieldViewTitle("Chain");
                    CurrentMobileControl = HHChainControl;
                    CurrentMobileControlName = "Chain";
                    break;

                case "ChainDirectory":
                    // The chain directory sets the window text instead of the field view title.
                    this.Text = "Chain Directory";
                    CurrentMobileControl = HHChainDirectory;
                    CurrentMobileControlName = "ChainDirectory";
                    break;

                case "ControlPointFile":
                    SetFieldViewTitle("Control Point Settings"); 
                    CurrentMobileControl = HHControlPointSettingsControl;
                    CurrentMobileControlName = "ControlPointFile";
                    break;

                case "ControlPoint":
                    SetFieldViewTitle("Control Point");
                    CurrentMobileControl = HHControlPointControl;
                    CurrentMobileControlName = "ControlPoint";
                    break;

                case "Taping":
                    SetFieldViewTitle("Taping");
                    CurrentMobileControl = HHTapingControl;
                    CurrentMobileControlName = "Taping";
                    break;

                case "Comment":
                    SetFieldViewTitle("Comment");
                    CurrentMobileControl = HHCommentControl;
                    CurrentMobileControlName = "Comment";
                    break;

                case "Search":
                    SetFieldViewTitle("Search");
                    CurrentMobileControl = HHSearchControl;
                    CurrentMobileControlName = "Search";
                    break;

                case "FeatureAttribPrompt":
                    SetFieldViewTitle("Attribute Update Prompt");
                    CurrentMobileControl = HHFeatureAttribPrompt;
                    CurrentMobileControlName = "FeatureAttribPrompt";
                    break;

                case "FCBStart":
                    SetFieldViewTitle("Feature Code Builder");
                    CurrentMobileControl = HHFCBStart;
                    CurrentMobileControlName = "FCBStart";
                    break;
                case "FCBCase1":
                    SetFieldViewTitle("Feature Code Builder");
                    CurrentMobileControl = HHFCBCase1;
                    CurrentMobileControlName = "FCBCase1";
                    break;
                case "FCBCase2":
                    SetFieldViewTitle("Feature Code Builder");
                    CurrentMobileControl = HHFCBCase2;
                    CurrentMobileControlName = "FCBCase2";
                    break;
                case "FCBCase3":
                    SetFieldViewTitle("Feature Code Builder");
                    CurrentMobileControl = HHFCBCase3;
                    CurrentMobileControlName = "FCBCase3";
                    break;

                default:
                    // Any unknown name, including "", shows the switchboard titled with the
                    // database file name.
                    SetFieldViewTitle(GetFilenameDisplayString());
                    CurrentMobileControl = HHSwitchboardControl;
                    CurrentMobileControlName = "Switchboard";
                    break;

            }

            //-----------------------------------------------------
            // Show the current control
            //-----------------------------------------------------
            if (CurrentMobileControlName != "")
            {
                // The chosen page is shown, then activated; set_focus decides whether it takes
                // focus.
                CurrentMobileControl.Show();
                ActivateCurrentMobileControl(set_focus);
            }
        }

        internal override void ClearAllMobileControls()
        {
            // Clears twelve pages. The open, import, new and seed commands call this before
            // changing data, so these pages keep no values from the previous data.
            ClearMobileControl(HHAxisTestControl);
            ClearMobileControl(HHCalibrationControl);
            ClearMobileControl(HHChainControl);
            ClearMobileControl(HHCommentControl);
            ClearMobileControl(HHHVDObservationControl);
            ClearMobileControl(HHLevelTestControl);
            ClearMobileControl(HHRemarkControl);
            ClearMobileControl(HHSegmentHeaderControl);
            ClearMobileControl(HHSetupControl);
            ClearMobileControl(HHSORObservationControl);
            ClearMobileControl(HHControlPointControl);
            ClearMobileControl(HHControlPointSettingsControl);
            
        }

        internal override void RefreshInterface()
        {
            // Adds nothing beyond the base refresh.
            base.RefreshInterface();
        }


        // ===================================================================
        // OTHER PROCEDURES
        // ===================================================================

        internal string GetFilenameDisplayString()
        {
            string title = "";

            // Returns just the file name of the database, or "" when no database path is set; for
            // example "C:\data\job1.sdf" gives "job1.sdf".
            if (i.MainForm.EFB_Filepath != "")
            {
                title = Path.GetFileName(i.MainForm.EFB_Filepath);
            }

            string s = "";
            s += title;
            return s;
        }
    }
}
