/*
 * Offers the options of one '[...]' step of the feature code builder as a list and hands the
 * choice back to that builder. Display must come first, because it stores the builder that every
 * handler uses. Enter on the list or the S command appends the item and resumes parsing, while C
 * cancels the whole build.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls.FCB {
    internal class Case1 : _Common.Survey.MainForm.MobileControls._MobileControl {

		private IContainer components = null;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Button btnSelect;
		private System.Windows.Forms.Button btnCancel;
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.btnSelect = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listBox1
			// 
			this.listBox1.Location = new System.Drawing.Point(3, 3);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(232, 114);
			this.listBox1.Tag = "L, Choose List Item";
			this.listBox1.TabIndex = 0;
			// 
			// btnSelect
			// 
			this.btnSelect.Location = new System.Drawing.Point(3, 117);
			this.btnSelect.Name = "btnSelect";
			this.btnSelect.Size = new System.Drawing.Size(75, 21);
			this.btnSelect.TabIndex = 1;
			this.btnSelect.Text = "&Select";
			this.btnSelect.Tag = "S, Select Item";
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(163, 117);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 21);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.Tag = "C, Cancel Process";
			// 
			// Case1
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnSelect);
			this.Controls.Add(this.listBox1);
			this.Name = "Case1";
			this.Size = new System.Drawing.Size(238, 188);
			this.ResumeLayout(false);

		}
		protected _Application App;
		private FeatureCodeBuilder FCB;
		internal Case1(_Application app) : base(app) {
			App = app;

			//This method is required by the Windows Form Designer.
			InitializeComponent();

			//Add any initialization after the InitializeComponent() call.
			AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.txtMessageBar.Multiline = true;
			// AutoScaleDimensions was just set to 96, so the factor is 96/96 = 1 and the message
			// bar gets height 42 and top 144, below the buttons that end at 117 + 21 = 138.
			this.txtMessageBar.Height = (int)(42 * AutoScaleDimensions.Height / 96);
			this.txtMessageBar.Top = (int)(144 * AutoScaleDimensions.Height / 96);
			SetStandardControlEvents();
		}
		internal void Display(FeatureCodeBuilder fcb, string parameters) {
			this.FCB = fcb;
			// Any exception here closes the builder without setting cancelled.
			try {
				App.MainForm.ShowMobileControl("FCBCase1");
				App.MainForm.ActivateCurrentMobileControl(true);

				txtMessageBar.Text = this.FCB.final_string;
				PopulateListbox(parameters);
			} catch { this.FCB.Close(); }

		}
		private void PopulateListbox(string parameters) {
			listBox1.Items.Clear();
			// Splitting on single spaces means "a  b" yields an empty item between a and b. Split
			// always returns at least one element, so Items[0] exists even for an empty string.
			string[] tokens = parameters.Split(new char[] { ' ' });
			foreach (string s in tokens) {
				listBox1.Items.Add(s);
			}
			listBox1.SelectedItem = listBox1.Items[0];
			listBox1.Focus();
		}
		private void CallBack() {
			// The remainder saved by ParseParameters is restored, so the next parse continues
			// right after the closing ']'.
			FCB.CurrentFeature.Parameters = FCB.temp_parameters;
			FCB.final_string = FCB.final_string + listBox1.SelectedItem.ToString();
			Hide();
			this.Activate(false);
			FCB.ParseParameters();
		}
		protected override void Control_KeyPress(KeyPressEventArgs e) {
			if (e.KeyChar == '\r' && listBox1.Focused) {
				CallBack();
				e.Handled = true;
			}
		}

		protected override bool MessageBar_KeyPress(string keychar) {
			switch (keychar) {
			case "C":
				// Setting cancelled before Close leaves the caller's feature text and alias
				// unchanged and skips its update prompt.
				FCB.cancelled = true;
				FCB.Close();
				return true;
			case "S":
				CallBack();
				return true;
			default:
				return false;
			}
		}
		protected override void Control_GotFocus(object sender, System.EventArgs e) {
			if (listBox1.Focused) {

				string tag_hint = "";
				string[] tokens = listBox1.Tag.ToString().Split(new char[] { ',' });
				if (tokens.Length > 0) {
					// "L, Choose List Item" gives "Choose List Item", and the message then reads,
					// for example, "AB{Choose List Item}".
					tag_hint = tokens[tokens.Length - 1].Trim(); //Get last portion.
					if (tag_hint.Length > 1 && tag_hint.StartsWith("+")) {
						tag_hint = tag_hint.Substring(1);
					}
				}
				MessageBarErrorMessage = FCB.final_string + "{" + tag_hint + "}";
			}
			base.Control_GotFocus(sender, e);
		}
	}
}
