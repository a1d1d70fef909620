/*
 * Shows the rows of the local Chains table in a read-only grid and turns Enter into a switch back
 * to the "Chain" mobile control. PageLoad must run to fill the grid, and if loading fails the grid
 * keeps what it showed before. Enter can arrive as a command key while the grid has focus, as a
 * key press, or from the message bar. Each path ends in the same ShowMobileControl and
 * ActivateCurrentMobileControl pair.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlServerCe;

namespace _Common.Survey.PELTELIN.MainForm.MobileControls
{
	internal class ChainDirectory : _Common.Survey.MainForm.MobileControls._MobileControl {
		
		#region Component Designer generated code
		private IContainer components = null;
		private System.Windows.Forms.DataGrid dataGrid1;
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
            this.dataGrid1 = new System.Windows.Forms.DataGrid();
            this.SuspendLayout();
            // 
            // dataGrid1
            // 
            this.dataGrid1.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.dataGrid1.Location = new System.Drawing.Point(1, 1);
            this.dataGrid1.Name = "dataGrid1";
            this.dataGrid1.Size = new System.Drawing.Size(236, 160);
            this.dataGrid1.TabIndex = 0;
            // 
            // ChainDirectory
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.dataGrid1);
            this.Name = "ChainDirectory";
            this.Size = new System.Drawing.Size(238, 188);
            this.ResumeLayout(false);

		}
		#endregion
		protected _Application App;
		/// <summary>
		/// Switching to Dpi scaling against a 96 DPI base after InitializeComponent lets the
		/// designer's pixel sizes grow with the screen's DPI.
		/// </summary>
		internal ChainDirectory(_Application app) : base(app) {
            App = app;

			//This method is required by the Windows Form Designer.
			InitializeComponent();

			//Add any initialization after the InitializeComponent() call.
			AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			SetStandardControlEvents();
		}
		/// <summary>
		/// The base is always told not to set focus. Focus is set here instead, passing from the
		/// main form to this control and then to the grid, and any exception along the way is
		/// dropped.
		/// </summary>
		internal override void Activate(bool set_focus) {
			base.Activate(false);
			if (set_focus) {
				try {
					  App.MainForm.Focus();
					  Focus();
					  dataGrid1.Focus();
					  // Row 0 is made current and highlighted only when the grid shows at least
					  // one row.
					  if (dataGrid1.VisibleRowCount > 0) {
							dataGrid1.CurrentRowIndex = 0;
							dataGrid1.Select(0);
					  }
				 } catch {}
			}
	   }
       protected override void Control_GotFocus(object sender, System.EventArgs e) {
		    base.Control_GotFocus(sender, e);
		}
		protected override void Control_LostFocus(object sender, System.EventArgs e) {
		    base.Control_LostFocus(sender, e);
		}
	
		/// <summary>
		/// Returns true only for Enter, telling the caller the key was handled.
		/// </summary>
		protected override bool MessageBar_KeyPress(string keychar) {
			if (keychar == "\r") { //enter
				App.MainForm.ShowMobileControl("Chain", false);
				App.MainForm.ActivateCurrentMobileControl(true);
				return true;
			}
			return false;
		}

		protected override void Control_KeyPress(KeyPressEventArgs e) {
			if (e.KeyChar != '\r') {//enter;
				return;
			}
			App.MainForm.ShowMobileControl("Chain", false);
			App.MainForm.ActivateCurrentMobileControl(true);
			e.Handled = true;
		}
		// The grid takes Enter as a dialog key (next row), so no key press reaches Control_KeyPress;
		// it is caught here first, as a command key.
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			// The message bar handler's result is returned, so Enter counts as processed and the
			// base never sees it.
			if (keyData == Keys.Enter) {
				return MessageBar_KeyPress("\r");
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
		/// <summary>
		/// Builds a fresh DataSet on each call and wraps the table in a DataView with editing,
		/// adding and deleting turned off. It binds the view through a table style that shows six
		/// named columns, and any failure is swallowed.
		/// </summary>
		internal void PageLoad() {
			try {
				DataSet ds = new DataSet();
				SqlCeDataAdapter da = new SqlCeDataAdapter("SELECT * FROM Chains", App.Data.Connection);
				da.Fill(ds, "Chains");
				da.Dispose();
				DataTable dt = ds.Tables[0];

				DataView dv = new DataView(dt);
				dv.AllowEdit = false;
				dv.AllowNew = false;
				dv.AllowDelete = false;

				System.Windows.Forms.DataGridTableStyle dts = new System.Windows.Forms.DataGridTableStyle();
				// The style only applies if its mapping name equals the bound table's name, here
				// "Chains" as given to Fill.
				dts.MappingName = dt.TableName;

				System.Windows.Forms.DataGridTextBoxColumn tbc_chain_name = new System.Windows.Forms.DataGridTextBoxColumn();
				tbc_chain_name.MappingName = "Name";
				tbc_chain_name.HeaderText = "Chain Name";
				// Widths are base pixels times ScreenScale, so a scale of 1.5 makes this column
				// (int)(50 * 1.5) = 75 wide. A NullText of "" shows DBNull cells as blank.
				tbc_chain_name.Width = (int)(50 * App.ScreenScale);
				tbc_chain_name.NullText = "";
				dts.GridColumnStyles.Add(tbc_chain_name);

				System.Windows.Forms.DataGridTextBoxColumn tbc_prefix = new System.Windows.Forms.DataGridTextBoxColumn();
				tbc_prefix.MappingName = "PointPrefix";
				tbc_prefix.HeaderText = "Prefix";
				tbc_prefix.Width = (int)(38 * App.ScreenScale);
				tbc_prefix.NullText = "";
				dts.GridColumnStyles.Add(tbc_prefix);

				System.Windows.Forms.DataGridTextBoxColumn tbc_attr = new System.Windows.Forms.DataGridTextBoxColumn();
				tbc_attr.MappingName = "Attribute";
				tbc_attr.HeaderText = "A";
				tbc_attr.Width = (int)(12 * App.ScreenScale);
				tbc_attr.NullText = "";
				dts.GridColumnStyles.Add(tbc_attr);

				System.Windows.Forms.DataGridTextBoxColumn tbc_zone = new System.Windows.Forms.DataGridTextBoxColumn();
				tbc_zone.MappingName = "Zone";
				tbc_zone.HeaderText = "Z";
				tbc_zone.Width = (int)(12 * App.ScreenScale);
				tbc_zone.NullText = "";
				dts.GridColumnStyles.Add(tbc_zone);

				System.Windows.Forms.DataGridTextBoxColumn tbc_feature_code = new System.Windows.Forms.DataGridTextBoxColumn();
				tbc_feature_code.MappingName = "FeatureCode";
				tbc_feature_code.HeaderText = "Feature";
				tbc_feature_code.Width = (int)(75 * App.ScreenScale);
				tbc_feature_code.NullText = "";
				dts.GridColumnStyles.Add(tbc_feature_code);

				System.Windows.Forms.DataGridTextBoxColumn tbc_active_edit = new System.Windows.Forms.DataGridTextBoxColumn();
				tbc_active_edit.MappingName = "ActiveEdit";
				tbc_active_edit.HeaderText = "Active";
				tbc_active_edit.Width = (int)(41 * App.ScreenScale);
				tbc_active_edit.NullText = "";
				dts.GridColumnStyles.Add(tbc_active_edit);

				// Clearing first keeps repeated PageLoad calls from holding two styles with the
				// same mapping name.
				dataGrid1.TableStyles.Clear();
				dataGrid1.TableStyles.Add(dts);
				dataGrid1.Refresh();

				// The style is in place before the data source is set, so the grid binds with
				// these columns from the start.
				dataGrid1.DataSource = dv;
				dataGrid1.Focus();
			} catch {
			}
		}
	}
}
