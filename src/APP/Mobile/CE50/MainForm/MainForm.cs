/*
 * Builds the main window of the mobile application on top of a shared base form. The constructor
 * registers the form with the application, creates the menu through designer code and wires its
 * click handlers. It then positions the window according to screen width and adds a full-size
 * panel inside panMain. Load calls Initialize, and the first Activated event activates the current
 * mobile control. RefreshInterface and SetMenuStartupStatus enable the project-dependent menu
 * items only when an EFB path is set. GetFileOpen and GetFileSaveAs set up the file dialogs from
 * an extension and return the chosen path, or an empty string.
 */
namespace APP.Mobile.CE50.MainForm
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;
	using _Common.Survey.PELTELIN.MainForm;

	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	internal class MainForm : _MainForm
	{
	    internal MainForm(APP.Mobile.CE50.Application app) : base(app)
		{
			// App is set before anything else so that later steps in this constructor, such as the
			// screen size checks, can read it; giving the application a reference back to this
			// form lets it reach the form.
			this.App = app; 
			this.App.MainForm = this;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must follow InitializeComponent, because the menu item fields stay null until the
			// designer code creates them.
			SetMenuEvents();
			this.BackColor = SystemColors.Control;
			this.Location = new System.Drawing.Point(0,0); 
			
			// Added Panel for HandHeldView control.
			int x=0;
			int y=0;
			// The width and height are captured from panMain's designer size (238 by 188) before
			// either branch runs, so the new panel starts at that size in both cases.
			int w=this.panMain.Width;
			int h=this.panMain.Height;
			// On narrow screens the window is centred horizontally. For example, a ScreenWidth of
			// 640 and a ScreenScale of 2 give (640 - 480) / 2 = 80 as the left edge.
			if(this.App.ScreenWidth <= 640)
			{
				int x_1 = (int)((this.App.ScreenWidth - 240d * this.App.ScreenScale) / 2d);
				this.Location = new System.Drawing.Point(x_1,0); // Display mobile application at center.
			}
			else
			{
				// On wider screens panMain moves up to the top edge, and the client area is fixed
				// at panMain's size with a border that cannot be resized.
				this.panMain.Location = new System.Drawing.Point(0,0); 
				this.ClientSize = new System.Drawing.Size(238,188);
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			}
			// The panel fills panMain from its origin, and its four-sided anchor makes it follow
			// any later resizing of panMain.
			this.panHandHeldView = new System.Windows.Forms.Panel();
			this.panHandHeldView.Name="panHandHeldView";
			this.panHandHeldView.Location=new System.Drawing.Point(x, y);
			this.panHandHeldView.Size = new System.Drawing.Size(w, h);
			this.panHandHeldView.Anchor=AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right;
			this.panMain.Controls.Add(panHandHeldView);

			
			this.Load += new System.EventHandler(this.MainForm_Load);
			
			// The FormActivate event is added in order to set the correct form size.
			this.Activated += new System.EventHandler(this.MainForm_Activated);

			// This is some code to set whether or not the Menu will be enabled at startup.  
			SetMenuStartupStatus(false);
		}
        private void MainForm_Load(object sender, System.EventArgs e)
        {
        	Initialize();
        }

		/// <summary>
		/// Guards the activation, so only the first Activated event activates the current control;
		/// later reactivations, such as returning from a dialog, skip it.
		/// </summary>
		private bool FormInitialized = false;
		private void MainForm_Activated(object sender, System.EventArgs e)
		{ 
			if (!FormInitialized) 
			{
				FormInitialized = true;
				CurrentMobileControl.Activate(true);
			}
		}

		/// <summary>
		/// This has been changed from public to internal 
		/// </summary>
		internal override void LoadInterface()
		{ 
			base.LoadInterface();
			// The Switchboard item is loaded after the base interface, and the control that is
			// then current is activated.
			LoadInterfaceItem("Switchboard");
			CurrentMobileControl.Activate(true);
		}

		/// <summary>
		/// This has been changed from public to internal 
		/// </summary>
		internal override void RefreshInterface() 
		{ 
			// Refresh the form title bar
			string title = this.Text;
			// Strips every trailing asterisk, so "EFB**" becomes "EFB"; asterisks elsewhere in the
			// title are kept.
			title = title.TrimEnd(new char[]{'*'});
			this.Text = title;
			// Enable or disable the import and save as menu options depending 
			// on if there is an open project.  If no EFB file is open, this 
			// is at startup, so return false.
			SetMenuStartupStatus(EFB_Filepath != "");
			// Runs after the title and menu states are set, so any change the base makes to them
			// takes effect over these.
			base.RefreshInterface();
		}

		/// <summary>
		/// This has been changed from public to internal 
		/// </summary>
		internal override void ShowAboutDialog()
		{
			// The format arguments are swapped on purpose: "EFB Mobile" goes on the first line and
			// the version on the second.
			string info = string.Format("{1}\n{0}", App.EFB_Version_String, "EFB Mobile");
			System.Windows.Forms.MessageBox.Show(info, "EFB");
		}

		protected override string GetFileOpen(string existing_filepath, string file_extension)
		{
			string file_dir = "";
			string file_name = "";
			// An empty existing path leaves the starting directory empty.
			if (existing_filepath != "")
			{
				file_dir = System.IO.Path.GetDirectoryName(existing_filepath);
			}
			if (existing_filepath != "")
			{
				file_name = System.IO.Path.GetFileNameWithoutExtension(existing_filepath);
			}

			// Replace is case-sensitive, so the upper-case and lower-case placeholders are filled
			// separately. An extension of "obs" gives "OBS Files (*.obs)|*.obs|All Files
			// (*.*)|*.*".
			string Filter = "XXX Files (*.xxx)|*.xxx|All Files (*.*)|*.*";
			Filter = Filter.Replace("XXX", file_extension.ToUpper());
			Filter = Filter.Replace("xxx", file_extension.ToLower());
			string Title = "Open XXX File";
			Title = Title.Replace("XXX", file_extension.ToUpper());

			// Clearing the name means no file from a previous call is preselected in the dialog.
			this.openFileDialog1.FileName = "";
			this.openFileDialog1.Filter = Filter;
			this.openFileDialog1.FilterIndex = 0;
			this.openFileDialog1.InitialDirectory = file_dir;
			this.openFileDialog1.ShowDialog();
			// The dialog result is not checked here; the caller gets whatever FileName holds once
			// the dialog closes.
			string filepath = this.openFileDialog1.FileName;
			return filepath;
		}

		protected override string GetFileSaveAs(string existing_filepath, string file_extension)
		{
			string file_dir = "";
			if (existing_filepath != "")
			{
				file_dir = System.IO.Path.GetDirectoryName(existing_filepath);
			}

			// With no existing file, the dialog suggests "EFB" as the name.
			string file_name = "EFB";
			if (existing_filepath != "")
			{
				file_name = System.IO.Path.GetFileNameWithoutExtension(existing_filepath);
			}

			string Filter = "XXX Files (*.xxx)|*.xxx|All Files (*.*)|*.*";
			Filter = Filter.Replace("XXX", file_extension.ToUpper());
			Filter = Filter.Replace("xxx", file_extension.ToLower());
			string Title = "Save As XXX...";
			Title = Title.Replace("XXX", file_extension.ToUpper());

			this.saveFileDialog1.FileName = file_name;
			this.saveFileDialog1.Filter = Filter;
			this.saveFileDialog1.FilterIndex = 0;
			this.saveFileDialog1.InitialDirectory = file_dir;
			System.Windows.Forms.DialogResult result = this.saveFileDialog1.ShowDialog();
			// A cancelled dialog returns an empty string, which callers receive in place of a
			// path.
			if (result == System.Windows.Forms.DialogResult.Cancel)
			{
				return "";
			}
			else
			{
				string filepath = this.saveFileDialog1.FileName;
				// Picking the file already open also returns an empty string; the comparison
				// ignores case, so "\My\a.efb" matches "\my\A.EFB". When existing_filepath is
				// empty, any non-empty choice is returned.
				if (filepath.ToLower() == existing_filepath.ToLower()) return "";
				return filepath;
			}
		}

		//***********************************************************
		// This section handles events that start with MNU and deal with menu items.
		//***********************************************************
		protected override void SetMenuEvents()
		{
			// The base wiring runs first, then this form's own menu handlers are attached.
			base.SetMenuEvents(); 
			this.MNU_FILE_NEW.Click += new System.EventHandler(this.MNU_FILE_NEW_Click);
			this.MNU_FILE_OPEN.Click += new System.EventHandler(this.MNU_FILE_OPEN_Click);
			this.MNU_FILE_SAVEAS.Click += new System.EventHandler(this.MNU_FILE_SAVEAS_Click);

			this.MNU_OPEN_OBS.Click += new System.EventHandler(this.MNU_OPEN_OBS_Click);
			this.MNU_OPEN_CTL.Click += new System.EventHandler(this.MNU_OPEN_CTL_Click);
			this.MNU_OPEN_XYZ.Click += new System.EventHandler(this.MNU_OPEN_XYZ_Click);
			this.MNU_OPEN_LANDXML.Click += new System.EventHandler(this.MNU_OPEN_LANDXML_Click);
			
			this.MNU_IMPORT_OBS.Click += new System.EventHandler(this.MNU_IMPORT_OBS_Click);
			this.MNU_IMPORT_CTL.Click += new System.EventHandler(this.MNU_IMPORT_CTL_Click);
			this.MNU_IMPORT_XYZ.Click += new System.EventHandler(this.MNU_IMPORT_XYZ_Click);
			this.MNU_IMPORT_LANDXML.Click += new System.EventHandler(this.MNU_IMPORT_LANDXML_Click);

			this.MNU_SAVEAS_OBS.Click += new System.EventHandler(this.MNU_SAVEAS_OBS_Click);
			this.MNU_SAVEAS_CTL.Click += new System.EventHandler(this.MNU_SAVEAS_CTL_Click);
			this.MNU_SAVEAS_XYZ.Click += new System.EventHandler(this.MNU_SAVEAS_XYZ_Click);
			this.MNU_SAVEAS_LANDXML.Click += new System.EventHandler(this.MNU_SAVEAS_LANDXML_Click);

			this.MNU_FILE_SEED.Click += new System.EventHandler(this.MNU_FILE_SEED_Click);	
			this.MNU_FILE_CEFBMODE.Click += new System.EventHandler(this.MNU_FILE_CEFBMode_Click);
			this.MNU_FILE_POLLINGLOG.Click += new System.EventHandler(this.MNU_FILE_POLLINGLOG_Click);
			this.MNU_FILE_EXIT.Click += new System.EventHandler(this.MNU_FILE_EXIT_Click);
			this.MNU_HELP_ABOUT.Click += new System.EventHandler(this.MNU_HELP_ABOUT_Click);
			
			this.MNU_CTL_SETTINGS.Click += new System.EventHandler(this.MNU_CTL_SETTINGS_Click);
			this.MNU_CTL_ADD.Click += new System.EventHandler(this.MNU_CTL_ADD_Click);
			this.MNU_CTL_REMOVE.Click += new System.EventHandler(this.MNU_CTL_REMOVE_Click);

			// Check marks are refreshed each time the File menu opens, so they reflect the current
			// application flags.
			this.MNU_FILE.Popup += new System.EventHandler(this.MNU_FILE_Popup);

		}

		protected void MNU_FILE_Popup(object sender, System.EventArgs e)
		{
			this.MNU_FILE_POLLINGLOG.Checked = App.Activate_Polling_Log;
			this.MNU_FILE_CEFBMODE.Checked = App.CEFB_Mode;
		}

		/// <summary>
		/// Toggles only the items that need an open project; New, Open, Exit and Help are never
		/// changed here. The constructor calls it with false, and RefreshInterface enables the
		/// items once a file path exists.
		/// </summary>
		protected void SetMenuStartupStatus(bool menu_enabled)
		{
			this.MNU_FILE_SAVEAS.Enabled = menu_enabled;
			this.MNU_FILE_IMPORT.Enabled = menu_enabled;
			this.MNU_FILE_MERGE.Enabled = menu_enabled;
			this.MNU_FILE_EXPORT.Enabled = menu_enabled;
			this.MNU_FILE_SEED.Enabled = menu_enabled;
			this.MNU_FILE_CEFBMODE.Enabled = menu_enabled;
			this.MNU_FILE_POLLINGLOG.Enabled = menu_enabled;
			this.MNU_CTL.Enabled = menu_enabled;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on explicit disposal; the base disposal runs in
			// every case.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{ 
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.MNU_FILE = new System.Windows.Forms.MenuItem();
			this.MNU_FILE_NEW = new System.Windows.Forms.MenuItem();
			this.MNU_FILE_OPEN = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.MNU_FILE_SAVEAS = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.MNU_FILE_IMPORT = new System.Windows.Forms.MenuItem();
			this.MNU_OPEN_OBS = new System.Windows.Forms.MenuItem();
			this.MNU_OPEN_CTL = new System.Windows.Forms.MenuItem();
			this.MNU_OPEN_XYZ = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.MNU_OPEN_LANDXML = new System.Windows.Forms.MenuItem();
			this.MNU_FILE_MERGE = new System.Windows.Forms.MenuItem();
			this.MNU_IMPORT_OBS = new System.Windows.Forms.MenuItem();
			this.MNU_IMPORT_CTL = new System.Windows.Forms.MenuItem();
			this.MNU_IMPORT_XYZ = new System.Windows.Forms.MenuItem();
			this.MNU_IMPORT_LANDXML = new System.Windows.Forms.MenuItem();
			this.MNU_FILE_EXPORT = new System.Windows.Forms.MenuItem();
			this.MNU_SAVEAS_OBS = new System.Windows.Forms.MenuItem();
			this.MNU_SAVEAS_CTL = new System.Windows.Forms.MenuItem();
			this.MNU_SAVEAS_XYZ = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.MNU_SAVEAS_LANDXML = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.MNU_FILE_SEED = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.MNU_FILE_EXIT = new System.Windows.Forms.MenuItem();
			this.MNU_HELP = new System.Windows.Forms.MenuItem();
			this.MNU_HELP_ABOUT = new System.Windows.Forms.MenuItem();
			this.panMain = new System.Windows.Forms.Panel();
			this.MNU_FILE_CEFBMODE = new System.Windows.Forms.MenuItem();
			this.MNU_FILE_POLLINGLOG = new System.Windows.Forms.MenuItem();
			this.MNU_CTL = new System.Windows.Forms.MenuItem();
			this.MNU_CTL_SETTINGS = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.MNU_CTL_ADD = new System.Windows.Forms.MenuItem();
			this.MNU_CTL_REMOVE = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.MNU_FILE);
			this.mainMenu1.MenuItems.Add(this.MNU_CTL);
			this.mainMenu1.MenuItems.Add(this.MNU_HELP);
			// 
			// MNU_FILE
			// 
			this.MNU_FILE.MenuItems.Add(this.MNU_FILE_NEW);
			this.MNU_FILE.MenuItems.Add(this.MNU_FILE_OPEN);
			this.MNU_FILE.MenuItems.Add(this.menuItem9);
			this.MNU_FILE.MenuItems.Add(this.MNU_FILE_SAVEAS);
			this.MNU_FILE.MenuItems.Add(this.menuItem3);
			this.MNU_FILE.MenuItems.Add(this.MNU_FILE_IMPORT);
			this.MNU_FILE.MenuItems.Add(this.MNU_FILE_MERGE);
			this.MNU_FILE.MenuItems.Add(this.MNU_FILE_EXPORT);
			this.MNU_FILE.MenuItems.Add(this.menuItem8);
			this.MNU_FILE.MenuItems.Add(this.MNU_FILE_SEED);
			this.MNU_FILE.MenuItems.Add(this.MNU_FILE_CEFBMODE);
			this.MNU_FILE.MenuItems.Add(this.MNU_FILE_POLLINGLOG);
			this.MNU_FILE.MenuItems.Add(this.menuItem6);
			this.MNU_FILE.MenuItems.Add(this.MNU_FILE_EXIT);
			this.MNU_FILE.Text = "&File";
			// 
			// MNU_FILE_NEW
			// 
			this.MNU_FILE_NEW.Text = "&New";
			// 
			// MNU_FILE_OPEN
			// 
			this.MNU_FILE_OPEN.Text = "&Open";
			// 
			// menuItem9
			// 
			this.menuItem9.Text = "-";
			// 
			// MNU_FILE_SAVEAS
			// 
			this.MNU_FILE_SAVEAS.Text = "Save &As...";
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "-";
			// 
			// MNU_FILE_IMPORT
			// 
			this.MNU_FILE_IMPORT.MenuItems.Add(this.MNU_OPEN_OBS);
			this.MNU_FILE_IMPORT.MenuItems.Add(this.MNU_OPEN_CTL);
			this.MNU_FILE_IMPORT.MenuItems.Add(this.MNU_OPEN_XYZ);
			this.MNU_FILE_IMPORT.MenuItems.Add(this.menuItem1);
			this.MNU_FILE_IMPORT.MenuItems.Add(this.MNU_OPEN_LANDXML);
			this.MNU_FILE_IMPORT.Text = "&Import";
			// 
			// MNU_OPEN_OBS
			// 
			this.MNU_OPEN_OBS.Text = "&OBS - Observations && Chains";
			// 
			// MNU_OPEN_CTL
			// 
			this.MNU_OPEN_CTL.Text = "&CTL - Control Points";
			// 
			// MNU_OPEN_XYZ
			// 
			this.MNU_OPEN_XYZ.Text = "&XYZ - Points";
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "-";
			// 
			// MNU_OPEN_LANDXML
			// 
			this.MNU_OPEN_LANDXML.Text = "&LandXML";
			// 
			// MNU_FILE_MERGE
			// 
			this.MNU_FILE_MERGE.MenuItems.Add(this.MNU_IMPORT_OBS);
			this.MNU_FILE_MERGE.MenuItems.Add(this.MNU_IMPORT_CTL);
			this.MNU_FILE_MERGE.MenuItems.Add(this.MNU_IMPORT_XYZ);
			this.MNU_FILE_MERGE.MenuItems.Add(this.MNU_IMPORT_LANDXML);
			this.MNU_FILE_MERGE.Text = "&Merge";
			// 
			// MNU_IMPORT_OBS
			// 
			this.MNU_IMPORT_OBS.Text = "&OBS - Observations && Chains";
			// 
			// MNU_IMPORT_CTL
			// 
			this.MNU_IMPORT_CTL.Text = "&CTL - Control Points";
			// 
			// MNU_IMPORT_XYZ
			// 
			this.MNU_IMPORT_XYZ.Text = "&XYZ - Points";
			// 
			// MNU_IMPORT_LANDXML
			// 
			this.MNU_IMPORT_LANDXML.Text = "&LandXML";
			// 
			// MNU_FILE_EXPORT
			// 
			this.MNU_FILE_EXPORT.MenuItems.Add(this.MNU_SAVEAS_OBS);
			this.MNU_FILE_EXPORT.MenuItems.Add(this.MNU_SAVEAS_CTL);
			this.MNU_FILE_EXPORT.MenuItems.Add(this.MNU_SAVEAS_XYZ);
			this.MNU_FILE_EXPORT.MenuItems.Add(this.menuItem2);
			this.MNU_FILE_EXPORT.MenuItems.Add(this.MNU_SAVEAS_LANDXML);
			this.MNU_FILE_EXPORT.Text = "&Export";
			// 
			// MNU_SAVEAS_OBS
			// 
			this.MNU_SAVEAS_OBS.Text = "Observations && Chains As &OBS...";
			// 
			// MNU_SAVEAS_CTL
			// 
			this.MNU_SAVEAS_CTL.Text = "Control Points As &CTL...";
			// 
			// MNU_SAVEAS_XYZ
			// 
			this.MNU_SAVEAS_XYZ.Text = "Points As &XYZ...";
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "-";
			// 
			// MNU_SAVEAS_LANDXML
			// 
			this.MNU_SAVEAS_LANDXML.Text = "&LandXML...";
			// 
			// menuItem8
			// 
			this.menuItem8.Text = "-";
			// 
			// MNU_FILE_SEED
			// 
			this.MNU_FILE_SEED.Text = "Seed New Se&gment";
			// 
			// menuItem6
			// 
			this.menuItem6.Text = "-";
			// 
			// MNU_FILE_EXIT
			// 
			this.MNU_FILE_EXIT.Text = "E&xit";
			// 
			// MNU_HELP
			// 
			this.MNU_HELP.MenuItems.Add(this.MNU_HELP_ABOUT);
			this.MNU_HELP.Text = "&Help";
			// 
			// MNU_HELP_ABOUT
			// 
			this.MNU_HELP_ABOUT.Text = "&About EFB Mobile";
			// 
			// panMain
			// 
			this.panMain.Location = new System.Drawing.Point(0, 27);
			this.panMain.Name = "panMain";
			this.panMain.Size = new System.Drawing.Size(238, 188);
			// 
			// MNU_FILE_CEFBMODE
			// 
			this.MNU_FILE_CEFBMODE.Text = "Use &CEFB Input Mode";
			// 
			// MNU_FILE_POLLINGLOG
			// 
			this.MNU_FILE_POLLINGLOG.Text = "Generate &Polling Log";
			// 
			// MNU_CTL
			// 
			this.MNU_CTL.MenuItems.Add(this.MNU_CTL_SETTINGS);
			this.MNU_CTL.MenuItems.Add(this.menuItem4);
			this.MNU_CTL.MenuItems.Add(this.MNU_CTL_ADD);
			this.MNU_CTL.MenuItems.Add(this.MNU_CTL_REMOVE);
			this.MNU_CTL.Text = "&Ctrl_Pnts";
			// 
			// MNU_CTL_SETTINGS
			// 
			this.MNU_CTL_SETTINGS.Text = "Ctrl Pnt &Settings";
			// 
			// menuItem4
			// 
			this.menuItem4.Text = "-";
			// 
			// MNU_CTL_ADD
			// 
			this.MNU_CTL_ADD.Text = "&Add Point";
			// 
			// MNU_CTL_REMOVE
			// 
			this.MNU_CTL_REMOVE.Text = "&Remove Point";
			// 
			// MainForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(238, 215);
			this.Controls.Add(this.panMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "MainForm";
			this.Text = "EFB 3.2";
			this.ResumeLayout(false);
		}
		#region Designer Declarations
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem MNU_FILE;
		private System.Windows.Forms.MenuItem MNU_FILE_EXIT;
		private System.Windows.Forms.MenuItem MNU_FILE_NEW;
		private System.Windows.Forms.MenuItem MNU_FILE_IMPORT;
		private System.Windows.Forms.MenuItem MNU_FILE_MERGE;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem MNU_FILE_EXPORT;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem MNU_OPEN_OBS;
		private System.Windows.Forms.MenuItem MNU_OPEN_CTL;
		private System.Windows.Forms.MenuItem MNU_OPEN_XYZ;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem MNU_OPEN_LANDXML;
		private System.Windows.Forms.MenuItem MNU_IMPORT_OBS;
		private System.Windows.Forms.MenuItem MNU_IMPORT_CTL;
		private System.Windows.Forms.MenuItem MNU_IMPORT_XYZ;
		private System.Windows.Forms.MenuItem MNU_IMPORT_LANDXML;
		private System.Windows.Forms.MenuItem MNU_SAVEAS_OBS;
		private System.Windows.Forms.MenuItem MNU_SAVEAS_CTL;
		private System.Windows.Forms.MenuItem MNU_SAVEAS_XYZ;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem MNU_SAVEAS_LANDXML;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem MNU_HELP;
		private System.Windows.Forms.MenuItem MNU_HELP_ABOUT;
		/// <summary>
		/// Designer-sized container that hosts the panel added in the constructor.
		/// </summary>
		private System.Windows.Forms.Panel panMain;
		private System.Windows.Forms.MenuItem MNU_FILE_OPEN;
		private System.Windows.Forms.MenuItem MNU_FILE_SAVEAS;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem MNU_FILE_SEED;
		private System.Windows.Forms.MenuItem MNU_FILE_CEFBMODE;
		private System.Windows.Forms.MenuItem MNU_FILE_POLLINGLOG;
		private System.Windows.Forms.MenuItem MNU_CTL;
		private System.Windows.Forms.MenuItem MNU_CTL_SETTINGS;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem MNU_CTL_ADD;
		private System.Windows.Forms.MenuItem MNU_CTL_REMOVE;
		/// <summary>
		/// Assigned in the constructor and read for screen metrics, the version string and the menu
		/// check states.
		/// </summary>
		protected APP.Mobile.CE50.Application App;
		#endregion Designer Declarations
	}
}
