/*
 * Presents a keyboard-driven switchboard with three tab pages: Data (index 0), Control points
 * (index 1) and File (index 2). Each key typed into the message bar is handled by
 * MessageBar_KeyPress, and the key only acts when its own page is selected. A data action builds
 * an interface item string such as "Chain:ChainID=-1" and passes it to
 * App.MainForm.LoadInterfaceItem, then calls ActivateCurrentMobileControl. An empty
 * App.MainForm.EFB_Filepath means no project is open. In that state Activate disables the project
 * buttons and most keys do nothing.
 */
#region Imported Types

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace _Common.Survey.PELTELIN.MainForm.MobileControls {
    internal class Switchboard : _Common.Survey.MainForm.MobileControls._MobileControl {

        #region Class Member Declarations

        /// <summary>
        /// Kept as _Application so this control can reach MainForm and the active segment,
        /// calibration and test state that the key handling reads.
        /// </summary>
        protected _Application App;

        #endregion

        #region Control Declarations

        private System.ComponentModel.IContainer components;
        protected System.Windows.Forms.TabControl tabControlSB;
        protected System.Windows.Forms.TabPage tabPageData;
        protected Button btnChains;
        protected Button btnSearch;
        protected Button btnTest;
        protected Button btnTaping;
        protected Button btnHVD;
        protected Button btnRemarks;
        protected Button btnSetup;
        protected Button btnSOR;
        protected Button btnCalib;
        protected Button btnHeader;
        protected System.Windows.Forms.TabPage tabPageControl;
        protected Button btnAddCTL;
        protected Button btnCTLHeader;
        protected System.Windows.Forms.TabPage tabPageFile;
        protected Button btnSaveAs;
        protected Button btnFileOpen;
        protected Button btnFileNew;
        private Button btnCTLPntScreen;

        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent must run first because it creates tabControlSB and attaches its
        /// SelectedIndexChanged handler. Setting the index to 2 afterwards fires that handler, and
        /// on the File page it shows no warning. The Dpi auto-scale set here replaces the Inherit
        /// mode that InitializeComponent assigns.
        /// </summary>
        internal Switchboard(_Application app) : base(app) {

            App = app;

            InitializeComponent();

            tabControlSB.SelectedIndex = 2;

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            SetStandardControlEvents();

		}

        #endregion

        #region Standard Member Methods

        /// <summary>
        /// Enables the project buttons only while a project path is set. File New and Open are
        /// never touched, so they stay usable for starting or opening a project.
        /// </summary>
        internal override void Activate(bool set_focus) {

            if (App.MainForm.EFB_Filepath != "") {
                SetStartupControlState(true);
			} else {
                SetStartupControlState(false);
			}

            base.Activate(set_focus);

		}
        
        /// <summary>
        /// Only warns; the selection is not reverted, so the user can still view the Data or CTL
        /// page without a project. Focus then goes back to the message bar so the next key reaches
        /// MessageBar_KeyPress.
        /// </summary>
        private void tabControlSB_SelectedIndexChanged(object sender, System.EventArgs e) {

            if ((App.MainForm.EFB_Filepath == "") && (tabControlSB.SelectedIndex != 2)) {
                MessageBox.Show("Create or Open a project.");
            }

            SetMessageBarFocus();

		}

        /// <summary>
        /// Only the tab control and its three pages send focus back to the message bar. A control
        /// with any other name, or a sender that is not a Control, is ignored.
        /// </summary>
        protected override void Control_LostFocus(object sender, System.EventArgs e) {

            Control ctrl = sender as Control;

            if (ctrl == null) {
				return;
			}

            switch (ctrl.Name) {

	            // TAB CONTROL LOSE FOCUS
	            case "tabControlSB":
                    SetMessageBarFocus();
                    break;

                // TAB CONTROL PAGES LOSE FOCUS
                case "tabPageData":
                    SetMessageBarFocus();
                    break;
	            case "tabPageControl":
                    SetMessageBarFocus();
                    break;
	            case "tabPageFile":
                    SetMessageBarFocus();
                    break;

            }

		}

        /// <summary>
        /// Returns true when the key is consumed, even when nothing happens because the wrong page
        /// is selected. It returns false only in the default case. Matching is exact and
        /// case-sensitive, so "d" falls to the default while "D" switches pages.
        /// </summary>
        protected override bool MessageBar_KeyPress(string keychar) {

            string item_view_string = "";

            // Runs before the switch, so when a project is open but the active segment has no
            // valid row, every key is swallowed, including D, C, F and unknown keys. The control
            // is re-activated to refresh the button states. With no project open this check is
            // skipped.
            if (App.GetValidRowID(App.ActiveSegmentID) < 0 && App.MainForm.EFB_Filepath != "") {
                MessageBox.Show("Segment not loaded.");
                Activate(true);
                return true;
            }

            switch (keychar) {

                // OPEN SEGMENT - NEW SEGMENT
			    case("1"):
                    // This guard repeats in every project action: with no project the key is
                    // consumed silently. Keys pressed on a page other than Data also fall through
                    // to break and still return true.
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 0) {
                        // For example, an ActiveSegmentID of "12" gives "Segment:SegmentID=12",
                        // which opens the header of the current segment.
                        item_view_string = "Segment:SegmentID=" + App.ActiveSegmentID;
                        App.MainForm.LoadInterfaceItem(item_view_string);
                        App.MainForm.ActivateCurrentMobileControl(true);
                    }
                    break;

                // CALIBRATION
                case("2"):
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 0) {
                        item_view_string = "Calibration:CalibrationID=-1";
                        App.MainForm.LoadInterfaceItem(item_view_string);
                        App.MainForm.ActivateCurrentMobileControl(true);
                    }
                    break;

                // CURRENT CALIB TEST
                case("3"):
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 0) {
                        // Both an empty string and "-1" count as no calibration. The problem is
                        // reported in the message bar text rather than in a dialog.
                        if (App.ActiveCalibrationID == "" || App.ActiveCalibrationID == "-1") {
                            this.SetMessageBarText("No Calibration!");
                            return true;
			            }
                        // The mode must be exactly "AXIS" or "LEVEL". For example, a calibration
                        // of "5" in AXIS mode gives "Calibration:CalibrationID=5,AxisTestID=-1".
                        // Any other mode reports "No Test!".
                        if (App.ActiveTestMode == "AXIS") {
                            item_view_string = "Calibration:CalibrationID=" + App.ActiveCalibrationID;
                            item_view_string = item_view_string + ",AxisTestID=-1";
                            App.MainForm.LoadInterfaceItem(item_view_string);
                            App.MainForm.ActivateCurrentMobileControl(true);
                        } else if (App.ActiveTestMode == "LEVEL") {
                            item_view_string = "Calibration:CalibrationID=" + App.ActiveCalibrationID;
                            item_view_string = item_view_string + ",LevelTestID=-1";
                            App.MainForm.LoadInterfaceItem(item_view_string);
                            App.MainForm.ActivateCurrentMobileControl(true);
                        } else {
                            this.SetMessageBarText("No Test!");
                            return true;
                        }
                    }
                    break;

                // SETUP
                case("4"):
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 0) {
                        item_view_string = "Setup:SetupID=-1";
                        App.MainForm.LoadInterfaceItem(item_view_string);
                        App.MainForm.ActivateCurrentMobileControl(true);
                    }
                    break;

                // CURRENT HVD
			    case("5"):
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 0) {
                        item_view_string = "Observation:ObservationID=HVD";
                        App.MainForm.LoadInterfaceItem(item_view_string);
                        App.MainForm.ActivateCurrentMobileControl(true);
                    }
                    break;

                // CURRENT SOR
			    case("6"):
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 0) {
                        item_view_string = "Observation:ObservationID=SOR";
                        App.MainForm.LoadInterfaceItem(item_view_string);
                        App.MainForm.ActivateCurrentMobileControl(true);
                    }
                    break;

                // REMARKS
			    case("7"):
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 0) {
                        // Unlike the other data keys, Remarks shows its mobile control by name and
                        // loads the item through LoadDesktopInterfaceItem.
                        App.MainForm.ShowMobileControl("Remark");
                        App.MainForm.LoadDesktopInterfaceItem("Remark:RemarkID=-1");
                        App.MainForm.ActivateCurrentMobileControl(true);
                    }
                    break;

                // CHAINS
			    case("8"):
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 0) {
                        item_view_string = "Chain:ChainID=-1";
                        App.MainForm.LoadInterfaceItem(item_view_string);
                        App.MainForm.ActivateCurrentMobileControl(true);
                    }
                    break;

                // TAPING
			    case("9"):
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 0) {
                        item_view_string = "Taping:SetupID=-1";
                        App.MainForm.LoadInterfaceItem(item_view_string);
                        App.MainForm.ActivateCurrentMobileControl(true);
                    }
                    break;

                // SEARCH
			    case("0"):
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 0) {
                        // Search is shown and loaded without the ActivateCurrentMobileControl call
                        // that the other data keys make.
                        App.MainForm.ShowMobileControl("Search", true);
                        App.MainForm.LoadDesktopInterfaceItem("Search");
                    }
                    break;

                // CONTROL HEADER
                case "H":
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 1) {
                        App.MainForm.ControlPointSettings();
                    }
                    break;

                // CONTROL POINT SCREEN
                case "P":
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 1) {
                        item_view_string = "ControlPoint:ControlPointID=-1";
                        App.MainForm.LoadInterfaceItem(item_view_string);
                        App.MainForm.ActivateCurrentMobileControl(true);
                    }
                    break;

                // NEW CONTROL POINT
                case "A":
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 1) {
                        App.MainForm.AddControlPoint();
                    }
                    break;
                
                // New and Open skip the project guard because they are the way a project gets
                // created or opened. They act only on the File page, and any exception is shown in
                // a dialog instead of leaving this handler.
                case "N":
                    if (tabControlSB.SelectedIndex == 2) {
                        try {
                            App.MainForm.OpenUntitled();
                        } catch (Exception ex) {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    break;

                case "O":
                    if (tabControlSB.SelectedIndex == 2) {
                        try {
                            App.MainForm.OpenEFB();
                        } catch (Exception ex) {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    break;

                // SAVE AS
                case "S":
                    // Save As needs an open project, like the Data and CTL actions, but it acts on
                    // the File page.
                    if (App.MainForm.EFB_Filepath == "") {
                        return true;
                    }
                    if (tabControlSB.SelectedIndex == 2) {
                        try {
                            App.MainForm.SaveAsEFB();
                        } catch (Exception ex) {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    break;

                // DATA PAGE
                case "D":
                    // Setting SelectedIndex fires tabControlSB_SelectedIndexChanged. Moving to
                    // Data or CTL with no project therefore shows the "Create or Open a project."
                    // dialog.
                    tabControlSB.SelectedIndex = 0;
                    break;

                // CTRL PAGE
                case "C":
                    tabControlSB.SelectedIndex = 1;
                    break;

                // FILE MENU PAGE
                case "F":
                    tabControlSB.SelectedIndex = 2;
                    break;

                default:
                    return false;

            }
	        return true;

		}

        /// <summary>
        /// Toggles every button on the Data and CTL pages plus Save As. File New and Open are left
        /// as they are.
        /// </summary>
        private void SetStartupControlState(bool control_state) {

            btnHeader.Enabled = control_state;
            btnCalib.Enabled = control_state;
            btnTest.Enabled = control_state;
            btnSetup.Enabled = control_state;
            btnHVD.Enabled = control_state;
            btnSOR.Enabled = control_state;
            btnChains.Enabled = control_state;
            btnRemarks.Enabled = control_state;
            btnTaping.Enabled = control_state;
            btnSearch.Enabled = control_state;

            btnCTLHeader.Enabled = control_state;
            btnCTLPntScreen.Enabled = control_state;
            btnAddCTL.Enabled = control_state;

            btnSaveAs.Enabled = control_state;

		}

        #endregion

        #region Clean Up

        /// <summary>
        /// Disposes the designer container when one exists, then lets the base control release the
        /// child controls it owns.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) { 
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        
        /// <summary>
        /// Builds the three pages and their buttons. Each button's Tag and Text start with the key
        /// that MessageBar_KeyPress handles for it, for example Tag "8, Chains" for key "8". The
        /// SelectedIndex of 0 set here is replaced by the constructor.
        /// </summary>
        private void InitializeComponent() {
            this.tabControlSB = new System.Windows.Forms.TabControl();
            this.tabPageData = new System.Windows.Forms.TabPage();
            this.btnChains = new System.Windows.Forms.Button();
            this.btnSearch = new System.Windows.Forms.Button();
            this.btnTest = new System.Windows.Forms.Button();
            this.btnTaping = new System.Windows.Forms.Button();
            this.btnHVD = new System.Windows.Forms.Button();
            this.btnRemarks = new System.Windows.Forms.Button();
            this.btnSetup = new System.Windows.Forms.Button();
            this.btnSOR = new System.Windows.Forms.Button();
            this.btnCalib = new System.Windows.Forms.Button();
            this.btnHeader = new System.Windows.Forms.Button();
            this.tabPageControl = new System.Windows.Forms.TabPage();
            this.btnAddCTL = new System.Windows.Forms.Button();
            this.btnCTLHeader = new System.Windows.Forms.Button();
            this.tabPageFile = new System.Windows.Forms.TabPage();
            this.btnSaveAs = new System.Windows.Forms.Button();
            this.btnFileOpen = new System.Windows.Forms.Button();
            this.btnFileNew = new System.Windows.Forms.Button();
            this.btnCTLPntScreen = new System.Windows.Forms.Button();
            this.tabControlSB.SuspendLayout();
            this.tabPageData.SuspendLayout();
            this.tabPageControl.SuspendLayout();
            this.tabPageFile.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControlSB
            // 
            this.tabControlSB.Controls.Add(this.tabPageData);
            this.tabControlSB.Controls.Add(this.tabPageControl);
            this.tabControlSB.Controls.Add(this.tabPageFile);
            this.tabControlSB.Location = new System.Drawing.Point(0, 0);
            this.tabControlSB.Name = "tabControlSB";
            this.tabControlSB.SelectedIndex = 0;
            this.tabControlSB.Size = new System.Drawing.Size(238, 145);
            this.tabControlSB.TabIndex = 16;
            this.tabControlSB.SelectedIndexChanged += new System.EventHandler(this.tabControlSB_SelectedIndexChanged);
            this.tabControlSB.Tag = @"~, Tab Control";
            
            // 
            // tabPageData
            // 
            this.tabPageData.Controls.Add(this.btnChains);
            this.tabPageData.Controls.Add(this.btnSearch);
            this.tabPageData.Controls.Add(this.btnTest);
            this.tabPageData.Controls.Add(this.btnTaping);
            this.tabPageData.Controls.Add(this.btnHVD);
            this.tabPageData.Controls.Add(this.btnRemarks);
            this.tabPageData.Controls.Add(this.btnSetup);
            this.tabPageData.Controls.Add(this.btnSOR);
            this.tabPageData.Controls.Add(this.btnCalib);
            this.tabPageData.Controls.Add(this.btnHeader);
            this.tabPageData.Location = new System.Drawing.Point(4, 22);
            this.tabPageData.Name = "tabPageData";
            this.tabPageData.Size = new System.Drawing.Size(230, 119);
            this.tabPageData.TabIndex = 0;
            this.tabPageData.Tag = @"D, Data Collection.";
            this.tabPageData.Text = "(D) Data";
            // 
            // btnChains
            // 
            this.btnChains.Location = new System.Drawing.Point(119, 49);
            this.btnChains.Name = "btnChains";
            this.btnChains.Size = new System.Drawing.Size(110, 22);
            this.btnChains.TabIndex = 17;
            this.btnChains.Tag = @"8, Chains";
            this.btnChains.Text = "(8) Chains";
            // 
            // btnSearch
            // 
            this.btnSearch.Location = new System.Drawing.Point(119, 97);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(110, 22);
            this.btnSearch.TabIndex = 19;
            this.btnSearch.Tag = @"0, Search";
            this.btnSearch.Text = "(0) Search";
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(4, 49);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(110, 22);
            this.btnTest.TabIndex = 12;
            this.btnTest.Tag = @"3, Axis/Level Test";
            this.btnTest.Text = "(3) Test";
            // 
            // btnTaping
            // 
            this.btnTaping.Location = new System.Drawing.Point(119, 73);
            this.btnTaping.Name = "btnTaping";
            this.btnTaping.Size = new System.Drawing.Size(110, 22);
            this.btnTaping.TabIndex = 18;
            this.btnTaping.Tag = @"9, Taping";
            this.btnTaping.Text = "(9) Taping";
            // 
            // btnHVD
            // 
            this.btnHVD.Location = new System.Drawing.Point(4, 97);
            this.btnHVD.Name = "btnHVD";
            this.btnHVD.Size = new System.Drawing.Size(110, 22);
            this.btnHVD.TabIndex = 14;
            this.btnHVD.Tag = @"5, HVD Observation";
            this.btnHVD.Text = "(5) HVD-Obs";
            // 
            // btnRemarks
            // 
            this.btnRemarks.Location = new System.Drawing.Point(119, 25);
            this.btnRemarks.Name = "btnRemarks";
            this.btnRemarks.Size = new System.Drawing.Size(110, 22);
            this.btnRemarks.TabIndex = 16;
            this.btnRemarks.Tag = @"7, Remarks";
            this.btnRemarks.Text = "(7) Remarks";
            // 
            // btnSetup
            // 
            this.btnSetup.Location = new System.Drawing.Point(4, 73);
            this.btnSetup.Name = "btnSetup";
            this.btnSetup.Size = new System.Drawing.Size(110, 22);
            this.btnSetup.TabIndex = 13;
            this.btnSetup.Tag = @"4, Setup";
            this.btnSetup.Text = "(4) Setup";
            // 
            // btnSOR
            // 
            this.btnSOR.Location = new System.Drawing.Point(119, 1);
            this.btnSOR.Name = "btnSOR";
            this.btnSOR.Size = new System.Drawing.Size(110, 22);
            this.btnSOR.TabIndex = 15;
            this.btnSOR.Tag = @"6, SOR Observation";
            this.btnSOR.Text = "(6) SOR-Obs";
            // 
            // btnCalib
            // 
            this.btnCalib.Location = new System.Drawing.Point(4, 25);
            this.btnCalib.Name = "btnCalib";
            this.btnCalib.Size = new System.Drawing.Size(110, 22);
            this.btnCalib.TabIndex = 11;
            this.btnCalib.Tag = @"2, Calibration";
            this.btnCalib.Text = "(2) Calibration";
            // 
            // btnHeader
            // 
            this.btnHeader.Location = new System.Drawing.Point(4, 1);
            this.btnHeader.Name = "btnHeader";
            this.btnHeader.Size = new System.Drawing.Size(110, 22);
            this.btnHeader.TabIndex = 10;
            this.btnHeader.Tag = @"1, Header";
            this.btnHeader.Text = "(1) Header";
            // 
            // tabPageControl
            // 
            this.tabPageControl.Controls.Add(this.btnCTLPntScreen);
            this.tabPageControl.Controls.Add(this.btnAddCTL);
            this.tabPageControl.Controls.Add(this.btnCTLHeader);
            this.tabPageControl.Location = new System.Drawing.Point(4, 22);
            this.tabPageControl.Name = "tabPageControl";
            this.tabPageControl.Size = new System.Drawing.Size(230, 119);
            this.tabPageControl.TabIndex = 1;
            this.tabPageControl.Tag = @"C, Control Points.";
            this.tabPageControl.Text = "(C) CTL";
            // 
            // btnAddCTL
            // 
            this.btnAddCTL.Location = new System.Drawing.Point(4, 51);
            this.btnAddCTL.Name = "btnAddCTL";
            this.btnAddCTL.Size = new System.Drawing.Size(221, 22);
            this.btnAddCTL.TabIndex = 14;
            this.btnAddCTL.Tag = @"A, Ctrl Pnts>Add";
            this.btnAddCTL.Text = "(A) &Add New Control Point";
            // 
            // btnCTLHeader
            // 
            this.btnCTLHeader.Location = new System.Drawing.Point(4, 3);
            this.btnCTLHeader.Name = "btnCTLHeader";
            this.btnCTLHeader.Size = new System.Drawing.Size(221, 22);
            this.btnCTLHeader.TabIndex = 13;
            this.btnCTLHeader.Tag = @"H, Ctrl Pnts>Settings";
            this.btnCTLHeader.Text = "(H) Control File &Header";
            // 
            // tabPageFile
            // 
            this.tabPageFile.Controls.Add(this.btnSaveAs);
            this.tabPageFile.Controls.Add(this.btnFileOpen);
            this.tabPageFile.Controls.Add(this.btnFileNew);
            this.tabPageFile.Location = new System.Drawing.Point(4, 22);
            this.tabPageFile.Name = "tabPageFile";
            this.tabPageFile.Size = new System.Drawing.Size(230, 119);
            this.tabPageFile.TabIndex = 2;
            this.tabPageFile.Tag = @"F, File Commands.";
            this.tabPageFile.Text = "(F) File";
            // 
            // btnSaveAs
            // 
            this.btnSaveAs.Location = new System.Drawing.Point(3, 51);
            this.btnSaveAs.Name = "btnSaveAs";
            this.btnSaveAs.Size = new System.Drawing.Size(224, 22);
            this.btnSaveAs.TabIndex = 18;
            this.btnSaveAs.Tag = @"S, File>Save As";
            this.btnSaveAs.Text = "(S) &Save As";
            // 
            // btnFileOpen
            // 
            this.btnFileOpen.Location = new System.Drawing.Point(3, 27);
            this.btnFileOpen.Name = "btnFileOpen";
            this.btnFileOpen.Size = new System.Drawing.Size(224, 22);
            this.btnFileOpen.TabIndex = 17;
            this.btnFileOpen.Tag = @"O, File>Open";
            this.btnFileOpen.Text = "(O) Open";
            // 
            // btnFileNew
            // 
            this.btnFileNew.Location = new System.Drawing.Point(3, 3);
            this.btnFileNew.Name = "btnFileNew";
            this.btnFileNew.Size = new System.Drawing.Size(224, 22);
            this.btnFileNew.TabIndex = 16;
            this.btnFileNew.Tag = @"N, File>New";
            this.btnFileNew.Text = "(N) File &New";
            // 
            // btnCTLPntScreen
            // 
            this.btnCTLPntScreen.Location = new System.Drawing.Point(4, 27);
            this.btnCTLPntScreen.Name = "btnCTLPntScreen";
            this.btnCTLPntScreen.Size = new System.Drawing.Size(221, 22);
            this.btnCTLPntScreen.TabIndex = 16;
            this.btnCTLPntScreen.Tag = @"P, Control Point Screen";
            this.btnCTLPntScreen.Text = "(P) Control &Points";
            // 
            // Switchboard
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.tabControlSB);
            this.Name = "Switchboard";
            this.Size = new System.Drawing.Size(238, 188);
            this.tabControlSB.ResumeLayout(false);
            this.tabPageData.ResumeLayout(false);
            this.tabPageControl.ResumeLayout(false);
            this.tabPageFile.ResumeLayout(false);
            this.ResumeLayout(false);

        }

    }

}
