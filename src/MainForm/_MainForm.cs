/*
 * Provides a base Windows Forms window that hosts one current mobile control and declares
 * overridable hooks for loading, refreshing, showing controls and picking files; in this class
 * most of those hooks are empty. The constructor links the form and the application object both
 * ways, builds the designer components, and then turns on key preview so key events can be passed
 * on to the current mobile control. Closing the form asks the user to confirm. Only a Yes answer
 * lets the form close, and in that case the application's power manager is disposed. The fields
 * hold state for derived forms: file paths, paired name and tag lists, previous id tags per record
 * category, and flags for event handling.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

using MobileControls                = _Common.Survey.MainForm.MobileControls;


#endregion


namespace _Common.Survey.MainForm
{
    /// <summary>
    /// Derived forms are expected to override the empty virtual hooks; the base versions either do
    /// nothing or return empty strings.
    /// </summary>
    class _MainForm :
        Form
    {



        // Application variable

        protected _Application              h;

        internal bool                       PageLoading                             = false;
        internal bool                       EFB_Untitled                            = false;
        /// <summary>
        /// All file paths start as empty strings rather than null.
        /// </summary>
        internal string                     EFB_Filepath                            = "";
        internal string                     OBS_Filepath                            = "";
        internal string                     CTL_Filepath                            = "";
        internal string                     XML_Filepath                            = "";

        /// <summary>
        /// These lists come in name/tag pairs and have no initializer, so each stays null until
        /// something assigns it.
        /// </summary>
        protected List<string>              CalibrationNames;
        protected List<string>              CalibrationTags;
        protected List<string>              SetupNames;
        protected List<string>              SetupTags;
        protected List<string>              ObservationNames;
        protected List<string>              ObservationTags;
        protected List<string>              ControlPointNames;
        protected List<string>              ControlPointTags;
        protected List<string>              ChainNames;
        protected List<string>              ChainTags;

        /// <summary>
        /// By default, selection events are on and event handling is not suspended.
        /// </summary>
        protected bool                      SelectionEventsOn                       = true;
        protected bool                      SuspendEventHandling                    = false;
        protected string                    CurrentIdTag                            = "";
        protected string                    CurrentToolstrip                        = "";

        /// <summary>
        /// Each record category keeps its own previous id tag, and each starts empty.
        /// </summary>
        internal string                     PreviousIdTag_Calibration               = "";
        internal string                     PreviousIdTag_Setup                     = "";
        internal string                     PreviousIdTag_HVD                       = "";
        internal string                     PreviousIdTag_SOR                       = "";
        internal string                     PreviousIdTag_Reading                   = "";
        internal string                     PreviousIdTag_Chain                     = "";

        internal string                     PreviousRemarkRefTable                  = "";
        internal string                     PreviousRemarkRefID                     = "";
        internal string                     PreviousRemarkID                        = "";

        internal int                        FontSize                                = 8;


        //     PocketPC ////////////////////////////////////////////////////////////

        private System.ComponentModel.IContainer components;

        internal System.Windows.Forms.Panel panHandHeldView;
        /// <summary>
        /// Holds null until a control is assigned, and every member here that uses it first checks
        /// for null.
        /// </summary>
        internal MobileControls._MobileControl CurrentMobileControl;

        protected System.Windows.Forms.OpenFileDialog openFileDialog1;
        protected System.Windows.Forms.SaveFileDialog saveFileDialog1;

        internal string                     CurrentMobileControlName                = "";


        //_MainForm Construtor/////////////////////////////////////////////////

        internal _MainForm(_Application app)
        {

            // The application gets its back-reference to this form before InitializeComponent
            // runs.
            h                              = app;
            h.MainForm                     = this;

            InitializeComponent();

            // With key preview on, the form receives key events before the focused child control
            // does, which lets the handlers below forward them.
            this.KeyPreview = true;

            this.KeyPress                 +=new KeyPressEventHandler(this._MainForm_KeyPress);
            this.KeyDown                  +=new KeyEventHandler(this._MainForm_KeyDown);

        }

        /// <summary>
        /// This is an empty hook, and the constructor does not call it.
        /// </summary>
        protected virtual void Initialize()
        {

        }


        
        internal void ActivateCurrentMobileControl(bool set_focus)
        {
            if(CurrentMobileControl != null)
                CurrentMobileControl.Activate(set_focus);
        }
        internal virtual void HideCurrentMobileControl()
        {
		    if(CurrentMobileControl != null)
                CurrentMobileControl.Hide();
        }
        internal void ClearCurrentMobileControl()
        {
            // If no control is current, null is passed along and ClearMobileControl returns at
            // once.
            ClearMobileControl(CurrentMobileControl);
        }

        internal virtual void ClearAllMobileControls()
        {

        }

        internal void ClearMobileControl(MobileControls._MobileControl mobile_control)
        {
            if(mobile_control == null) return;

		    // Only direct children are cleared, so text boxes or combo boxes inside nested panels
		    // keep their values.
		    foreach(Control c in mobile_control.Controls)
            {
                TextBox t = c as TextBox;

                if(t != null)
                {
                    t.Text = "";
                }
                else
                {
                    ComboBox cb = c as ComboBox;

                    if(cb != null)
                    {
                        // The selection is removed first and then the text is blanked, so the
                        // combo box ends with no item chosen and no visible text.
                        cb.SelectedIndex = -1;
                        cb.Text = "";
                    }
                }
            }
        
            // The comment is cleared even when the control has no text boxes or combo boxes.
            mobile_control.ClearComment();
        }
        

        //    Treeview //////////////////////////////////////////////////////////

        internal virtual void SetSelectedTreeNode(string tnode_name)
	    {

        }


        internal virtual void ShowAboutDialog()
        {

        }


           //     File Menu ///////////////////////////////////////////////////
           
        protected virtual string GetFileOpen(
                string                  initial_directory,
                string                  file_extension)
        {
		    // The base version returns an empty string, which means no file was chosen.
		    return "";
        }
        protected virtual string GetFileSaveAs(
                string                  initial_directory, 
                string                  file_extension)
        {
		    // Like GetFileOpen, the base version returns an empty string, meaning no save path was
		    // chosen.
		    return "";
        }


        private void _MainForm_KeyPress(
                object sender, 
                KeyPressEventArgs e)
        {
            // Forwarding only happens when a control is current; otherwise key presses reach only
            // the focused control.
            if(CurrentMobileControl != null)
                CurrentMobileControl.MainForm_KeyPress(sender, e);
        }


        private void _MainForm_KeyDown(
                object sender, 
                KeyEventArgs e)
        {
            if(CurrentMobileControl != null)
                CurrentMobileControl.MainForm_KeyDown(sender, e);
        }


        private void _MainForm_Closing(
                object                  sender, 
                CancelEventArgs         e)
        {
            
                string              message = "Are you sure you want to exit EFB?";

                // Button2 (No) is the default, so pressing Enter cancels the exit.
                DialogResult        msg_result = MessageBox.Show(
                                        message, 
                                        "Exit?", 
                                        MessageBoxButtons.YesNo, 
                                        MessageBoxIcon.Question, 
                                        MessageBoxDefaultButton.Button2);

                if (msg_result != DialogResult.Yes)
                {
                    // Cancelling keeps the form open and also skips disposing the power manager,
                    // which only happens after a Yes answer.
                    e.Cancel                = true;
                    return;
                }

                    // Dispose power manager
                    h.DisposePowerManager();
        }

        internal virtual void SetFieldViewTitle(string title)
        {
            // The base RefreshInterface is empty, so unless a derived form overrides it, only the
            // caption changes.
            this.Text = title;

            this.RefreshInterface();
        }




        internal void LaunchHelp(string filepath)
        {
            try
            {
                // A null filepath throws at Trim, and the catch below shows that error in a
                // message box instead of letting it escape.
                string htm_file = filepath.Trim();

                if(htm_file == "") return;
                // A blank or missing file is ignored with no message.
                if(!File.Exists(htm_file)) return;

                Process p = new Process();
                p.EnableRaisingEvents = false;
                // The help file itself is given as the program to start, so it is launched as a
                // document rather than passed as an argument to a named program.
                p.StartInfo.FileName = htm_file;
                p.Start();
                // Dispose only releases this Process object; the launched program keeps running.
                p.Dispose();
            }
            catch(Exception e)
            {
                // Any failure to start is reported to the user and not rethrown.
                MessageBox.Show(e.Message);
            }
        }


        //////////////////// New Stuff

        internal virtual void LoadInterface()
        {

        }

        internal virtual void RefreshInterface()
        {

        }

        internal virtual void LoadDesktopInterface()
        {
        }

        protected virtual void LoadMobileControls()
        {

        }

        internal virtual void ShowMobileControl(string control_name)
        {
            // Both shorter overloads call the three-argument form, with set_focus and clear_fields
            // defaulting to false.
            ShowMobileControl(control_name, false, false);
        }

        internal virtual void ShowMobileControl(string control_name, bool set_focus)
        {
            ShowMobileControl(control_name, set_focus, false);
        }

        internal virtual void ShowMobileControl(string control_name, bool set_focus, bool clear_fields)
        {

        }

        internal virtual void ReloadDesktopInterfaceItem()
        {
        }

        internal virtual void LoadDesktopInterfaceItem(string item_tag)
        {

        }

        internal virtual void LoadInterfaceItem(string id_tag)
        {
            // Without force_reload, the call defaults to not forcing a reload; what that means is
            // up to the overriding form.
            LoadInterfaceItem(id_tag, false);
        }

        internal virtual void LoadInterfaceItem(string id_tag, bool force_reload)
        {

        }

        protected virtual void SetMenuEvents()
        {
        }




        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // _MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 200);
            this.Name = "_MainForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this._MainForm_Closing);
            this.ResumeLayout(false);

        }
        #endregion


    }

}
