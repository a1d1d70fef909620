/*
 * Provides a comment editor that another survey screen opens to edit its comment text. The caller
 * first passes its own name and the current comment to Initialize. When the text box loses focus,
 * the text is written back to the comment property of the screen matching that name. Pressing
 * Enter, either in the text box or through the message bar, shows the calling screen again and
 * activates it with focus.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
	internal class Comment : _Common.Survey.MainForm.MobileControls._MobileControl
	{
		#region Private Members
		protected _Application App;
        /// <summary>
        /// Name of the screen that opened this editor. It picks both the write-back target and the
        /// screen to return to, and stays empty until Initialize sets it.
        /// </summary>
        private String CallingControl = "";
        #endregion
        #region Designer Members
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label2;
        internal System.Windows.Forms.TextBox txtComment;
        #endregion
        #region Methods
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.txtComment = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(1, 4);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 16);
            this.label2.Text = "C:";
            // 
            // txtComment
            // 
            this.txtComment.Location = new System.Drawing.Point(16, 2);
            this.txtComment.Multiline = true;
            this.txtComment.Name = "txtComment";
            this.txtComment.Size = new System.Drawing.Size(220, 159);
            this.txtComment.TabIndex = 0;
            this.txtComment.Tag = "C, Enter Comment";
            // 
            // Comment
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.txtComment);
            this.Controls.Add(this.label2);
            this.Name = "Comment";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);

        }

        #endregion
        #region Constructors
        internal Comment(_Application app)
            : base(app)
		{
            this.App = app;

            this.InitializeComponent();

            this.AutoScaleDimensions = new SizeF(96F, 96F);	// Added to ease CE Resizing (see CERESIZING.DOC)
            this.AutoScaleMode = AutoScaleMode.Dpi;			// Added to ease CE Resizing (see CERESIZING.DOC)

            // Comments are capped at 160 characters.
            this.txtComment.MaxLength = 160;

			this.SetStandardControlEvents();
		}
		#endregion
		#region ActivatePage
		/// <summary>
		/// With focus requested, focus moves from the main form to this control and then to the
		/// text box. The caret is placed after any existing text so the user can append. Without
		/// focus, base activation is used.
		/// </summary>
		internal override void Activate(bool set_focus)
		{
			if (set_focus)
			{
				this.App.MainForm.Focus();
				Focus();

                this.txtComment.Focus();
                this.txtComment.SelectionStart = this.txtComment.Text.Length;
                this.txtComment.SelectionLength = 0;
            }
			else
			{
				base.Activate(false);
			}
		}
        /// <summary>
        /// Copies the edited text into the caller's comment property each time the text box loses
        /// focus. A caller name that no case matches is not written back anywhere.
        /// </summary>
        protected override void Control_LostFocus(object sender, EventArgs e)
        {
            Control c = sender as Control;
            if (c == null)
                return;
            // Shared standard control events can fire for other children, so only the text box
            // triggers a write-back.
            if (c.Name != "txtComment")
                return;
            string comment = this.txtComment.Text;
            switch (this.CallingControl)
            {
                case "Calibration":
                    this.App.MainForm.HHCalibrationControl.CalibrationComment = comment;
                    break;
                case "Setup":
                    this.App.MainForm.HHSetupControl.SetupComment = comment;
                    break;
                case "ControlPoint":
                    this.App.MainForm.HHControlPointControl.ControlPointComment = comment;
                    break;
                case "HVDObservation":
                    this.App.MainForm.HHHVDObservationControl.ObservationComment = comment;
                    break;
                case "SORObservation":
                    this.App.MainForm.HHSORObservationControl.ObservationComment = comment;
                    break;
                case "Chain":
                    this.App.MainForm.HHChainControl.ChainComment = comment;
                    // Unlike the other callers, the chain screen saves its current record as soon
                    // as the comment is stored.
                    this.App.MainForm.HHChainControl.SaveCurrentRecord(false);
                    break;
                case "Taping":
                    this.App.MainForm.HHTapingControl.TapeComment = comment;
                    break;
            }
        }
        protected override void Control_KeyPress(KeyPressEventArgs e)
        {
            // Only Enter is handled. Other keys reach the text box unchanged.
            if (e.KeyChar != '\r')
                return;
            if (!this.txtComment.Focused) return;
            this.App.MainForm.ShowMobileControl(this.CallingControl, false);
            this.App.MainForm.ActivateCurrentMobileControl(true);
            // Marks Enter as handled so it is not added to the multiline text as a newline.
            e.Handled = true;
        }
        /// <summary>
        /// Returns true only for Enter, signalling that the message bar key was handled here.
        /// </summary>
        protected override bool MessageBar_KeyPress(string keychar)
        {
            if (keychar == "\r")
            {
                this.App.MainForm.ShowMobileControl(this.CallingControl, false);
                this.App.MainForm.ActivateCurrentMobileControl(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Call this before showing the editor. It places the caret at the end of the text so
        /// typing appends to the existing comment.
        /// </summary>
        internal void Initialize(String calling_control, string comment)
        {
            this.CallingControl = calling_control;
            this.txtComment.Text = comment;
            this.txtComment.SelectionStart = this.txtComment.Text.Length;
            this.txtComment.SelectionLength = 0;
            this.txtComment.Focus();
        }

		#endregion

		#endregion
	}
}
