/*
 * Base user control for keyboard-driven data-entry screens, built around a read-only message bar
 * at the bottom that shows prompts and errors after a "MSG> " prefix. A derived screen calls
 * SetStandardControlEvents to hook the focus, click and text-change handlers onto every tagged
 * control. The host form passes its KeyPress and KeyDown events to MainForm_KeyPress and
 * MainForm_KeyDown. Keys typed in a field go to Control_KeyPress, and Enter sends focus back to
 * the message bar; keys typed in the message bar go first to MessageBar_KeyPress and then to the
 * hotkey search over control Tags. The key filters, text normalizers and Validate methods record
 * failures in MessageBarErrorMessage, and the next GotFocus handler shows that message once and
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace _Common.Survey.MainForm.MobileControls
{
    internal partial class _MobileControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Allowlists hold upper-case characters only; FilterKeyPress and the KeyPress and
        /// TextChanged filters upper-case the key or text before looking it up, so lower-case
        /// letters also pass wherever the upper-case letter is listed.
        /// </summary>
        protected const string FILTER_FILE_NAME = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ`~!@#$%^&()-_=+[{]};',. ";
        protected const string FILTER_SEGMENT_NAME = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ- ";
        protected const string FILTER_FEATURE_CODE = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        protected const string FILTER_TEMPERATURE = "1234567890";
        protected const string FILTER_PRESSURE = "1234567890.";
        protected const string FILTER_WEATHER_CODE = "012";
        protected const string FILTER_OBSERVER = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        protected const string FILTER_NOTEKEEPER = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        protected const string FILTER_RODMEN = "ABCDEFGHIJKLMNOPQRSTUVWXYZ ";
        protected const string FILTER_EDM_ERROR = "1234567890";
        protected const string FILTER_EDM_PPM = "1234567890";
        protected const string FILTER_STADIA = "1234567890";
        protected const string FILTER_SERIAL_NUMBER = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ-/";
        protected const string FILTER_POINT_NAME = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        protected const string FILTER_PREFIX = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        protected const string FILTER_REFERENCE_NAME = "";
        protected const string FILTER_INSTRUMENT_HEIGHT = "1234567890.-";
        protected const string FILTER_HORIZONTAL = "0123456789 ";
        protected const string FILTER_ZENITH = "0123456789 ";
        protected const string FILTER_DISTANCE = "0123456789. SH";
        protected const string FILTER_TARGET = "-0123456789.";
        protected const string FILTER_ECCENTRICITY = "0123456789. LRFB";
        protected const string FILTER_STATION = "0123456789.+";
        protected const string FILTER_OFFSET = "0123456789.- LR";
        protected const string FILTER_ROUTE = "";
        protected const string FILTER_UPPERWIRE = "0123456789. ";
        protected const string FILTER_CROSSHAIR = "0123456789. ";
        protected const string FILTER_LOWERWIRE = "0123456789. ";
        protected const string FILTER_ROD_READING = "0123456789.";
        protected const string FILTER_AXIS_TEST = "0123456789. ";
        protected const string FILTER_CHAIN_LIST = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ-,";
        protected const string FILTER_STATE_PLANE_CODE = "0123456789";
        protected const string FILTER_NGVD = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        protected const string FILTER_NAD = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        protected const string FILTER_CTL_PROJECT_NAME = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ- ";
        protected const string FILTER_CTL_COORD_VAL = "0123456789.";
        protected const string FILTER_CTL_COORD_ERR = "0123456789.";
        protected const string FILTER_TAPE_DISTANCE = "0123456789.";

        /// <summary>
        /// Application object; the shown code reaches MainForm, FormatMethods and Project_Units
        /// through it, so it must be set before any focus, progress-bar or Validate call.
        /// </summary>
        protected _Application j;
        protected bool EditEnabled;
        /// <summary>
        /// Pending message for the message bar; Control_GotFocus and MessageBar_GotFocus show it
        /// once and reset it to empty, and an empty value means the normal prompt is shown.
        /// </summary>
        internal string MessageBarErrorMessage = "";


        /// <summary>
        /// The designer sets AutoScaleMode to Inherit; the two lines after InitializeComponent
        /// change this to DPI scaling against a 96 DPI design base, so the order of these calls
        /// matters.
        /// </summary>
        internal _MobileControl(_Application app)
        {
            j = app;

            //This call is required by the Windows Form Designer.
            InitializeComponent();

            //Add any initialization after the InitializeComponent() call
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        }





        #region Course_Levels
        /// <summary>
        /// When set_focus is true, focus goes to the main form, then to this control, and ends on
        /// the message bar. The message bar text is reset whether or not focus moves.
        /// </summary>
        internal virtual void Activate(bool set_focus)
        {
            if (set_focus)
            {
                j.MainForm.Focus();
                Focus();
                txtMessageBar.Focus();
            }
            // Places the caret after the last character so that the prompt is not shown selected.
            this.txtMessageBar.Text = "MSG> Select Field";
            this.txtMessageBar.SelectionStart = txtMessageBar.Text.Length;
            this.txtMessageBar.SelectionLength = 0;
        }




        /// <summary>
        /// An empty message gives the default prompt; "Bad" gives "MSG&gt; Bad". The caret is
        /// placed at the end in the same way as in Activate.
        /// </summary>
        internal void SetMessageBarText(string message)
        {
            string text = "MSG> ";
            if (message == "")
                text += "Select Field";
            else
                text += message;

            txtMessageBar.Text = text;
            this.txtMessageBar.SelectionStart = txtMessageBar.Text.Length;
            this.txtMessageBar.SelectionLength = 0;
        }
        internal void SetMessageBarFocus()
        {
            txtMessageBar.Focus();
        }






        /// <summary>
        /// Sets e.Handled, which drops the typed character, when the upper-cased key is not in the
        /// filter. Every character missing from the filter is dropped, control characters included.
        /// An empty filter lets every key through. When 'a' is typed against "ABC" the key is
        /// allowed, but the character inserted stays lower-case.
        /// </summary>
        protected void FilterKeyPress(KeyPressEventArgs e, string filter)
        {
            string s = e.KeyChar.ToString().ToUpper();

            if (filter.Length > 0)
            {
                if (filter.IndexOf(s) < 0)
                    e.Handled = true;
            }
        }




        //--------
        //This method displays a progress bar at the level of the 
        //message bar.  It returns a reference to the newly created
        //and displayed progress bar such that the method that needs to 
        //update the progress may update the value by referencing a class
        //level progress bar.
        //
        internal ProgressBar ShowProgressBar()
        {
            // Puts the bar 25 pixels above the message bar, at the same left edge and size, over
            // the range 1 to 100. The main form is disabled until HideProgressBar runs, so each
            // call must be paired with HideProgressBar. The caller updates progress through the
            // returned reference or through PBar.
            Point pos = new Point(txtMessageBar.Left, txtMessageBar.Top - 25);

            PBar = new ProgressBar();
            PBar.Location = pos;
            PBar.Size = txtMessageBar.Size;
            PBar.Maximum = 100;
            PBar.Minimum = 1;
            PBar.Value = 1;
            PBar.Show();
            PBar.BringToFront();

            Controls.Add(PBar);
            PBar.BringToFront();

            j.MainForm.Enabled = false;

            return PBar;
        }




        //
        //This method hides the progress bar.
        //
        internal void HideProgressBar()
        {
            // Enables the main form again, then takes the bar out of Controls and disposes it.
            // PBar still refers to the disposed bar afterwards.
            j.MainForm.Enabled = true;
            Controls.Remove(PBar);
            if (PBar != null)
                PBar.Dispose();
        }




        /// <summary>
        /// Assigning Text moves the caret, so the selection start and length are saved first and
        /// restored afterwards.
        /// </summary>
        protected void TextBoxToUppercase(TextBox textbox)
        {
            int pos = textbox.SelectionStart;
            int len = textbox.SelectionLength;

            textbox.Text = textbox.Text.ToUpper();

            textbox.SelectionStart = pos;
            textbox.SelectionLength = len;
        }

        /// <summary>
        /// Keeps only digits, '+' and '.', so "12+34.5a" becomes "12+34.5". The old selection is
        /// then restored.
        /// </summary>
        protected void TextBoxToStation(TextBox textbox)
        {
            int pos = textbox.SelectionStart;
            int len = textbox.SelectionLength;

            int i = textbox.Text.Length;
            string s = textbox.Text;
            string newtext = "";
            foreach (char c in s)
            {
                if (CharIsStation(c))
                    newtext += c.ToString();
            }
            textbox.Text = newtext;

            textbox.SelectionStart = pos;
            textbox.SelectionLength = len;
        }

        /// <summary>
        /// Keeps digits only, so "-1.5" becomes "15".
        /// </summary>
        protected void TextBoxToInt(TextBox textbox)
        {
            int pos = textbox.SelectionStart;
            int len = textbox.SelectionLength;

            int i = textbox.Text.Length;
            string s = textbox.Text;
            string newtext = "";
            foreach (char c in s)
            {
                if (CharIsDigit(c))
                    newtext += c.ToString();
            }
            textbox.Text = newtext;

            textbox.SelectionStart = pos;
            textbox.SelectionLength = len;
        }

        /// <summary>
        /// 'temp' stays true only until the first character is kept, so a '-' counts only as a
        /// leading sign. Only the first '.' is kept. Trace for "a-1.2.3-": 'a' is dropped, '-' is
        /// kept, then 1, '.', 2, the second '.' is dropped, 3 is kept and the last '-' is dropped,
        /// giving "-1.23".
        /// </summary>
        protected void TextBoxToDouble(TextBox textbox)
        {
            int pos = textbox.SelectionStart;
            int len = textbox.SelectionLength;

            int i = textbox.Text.Length;
            string s = textbox.Text;
            string newtext = "";
            bool dec = false;
            bool temp = true;
            foreach (char c in s)
            {
                if (CharIsDigit(c))
                {
                    temp = false;
                    newtext += c.ToString();
                }
                else if ((c == '-') && (temp))
                {
                    temp = false;
                    newtext += c.ToString();
                }
                else if ((c == '.') && (!dec))
                {
                    temp = false;
                    dec = true;
                    newtext += c.ToString();
                }
            }

            textbox.Text = newtext;

            textbox.SelectionStart = pos;
            textbox.SelectionLength = len;
        }

        /// <summary>
        /// Same as TextBoxToDouble but with no sign allowed: "-1.2.3" becomes "1.23".
        /// </summary>
        protected void TextBoxToPositiveDouble(TextBox textbox)
        {
            int pos = textbox.SelectionStart;
            int len = textbox.SelectionLength;

            int i = textbox.Text.Length;
            string s = textbox.Text;
            string newtext = "";
            bool dec = false;
            foreach (char c in s)
            {
                if (CharIsDigit(c))
                    newtext += c.ToString();
                else if ((c == '.') && (!dec))
                {
                    newtext += c.ToString();
                    dec = true;
                }
            }

            textbox.Text = newtext;

            textbox.SelectionStart = pos;
            textbox.SelectionLength = len;
        }

        /// <summary>
        /// Keeps only the characters '0', '1' and '2', so "1a23" becomes "12".
        /// </summary>
        protected void TextBoxToWeatherCode(TextBox textbox)
        {
            int pos = textbox.SelectionStart;
            int len = textbox.SelectionLength;

            int i = textbox.Text.Length;
            string s = textbox.Text;
            string newtext = "";
            foreach (char c in s)
            {
                if (CharIsWeatherCode(c))
                    newtext += c.ToString();
            }
            textbox.Text = newtext;

            textbox.SelectionStart = pos;
            textbox.SelectionLength = len;
        }






        // --------
        //
        protected bool CharIsStation(char c)
        {
            // Accepts '+', '.' and the digits 0 to 9, using their character codes.
            int i = 0;
            try
            {
                i = (int)c;
                if (i == 43) return true; //+
                if (i == 46) return true; //.
                if ((i >= 48) && (i <= 57)) return true; //0-9
            }
            catch
            {
                ;
            }

            return false;
        }

        /// <summary>
        /// Accepts only '0', '1' and '2', the same set as FILTER_WEATHER_CODE.
        /// </summary>
        protected bool CharIsWeatherCode(char c)
        {
            int i = 0;
            try
            {
                i = (int)c;
                if ((i >= 48) && (i <= 50)) return true; //0-2
            }
            catch
            {
                ;
            }

            return false;
        }

        protected bool CharIsDigit(char c)
        {
            int i = 0;
            try
            {
                i = (int)c;
                if ((i >= 48) && (i <= 57)) return true; //0-9
            }
            catch
            {
                ;
            }

            return false;
        }



        /// <summary>
        /// Upper-cases only the text before the first dash: "ab-cd" becomes "AB-cd", and with no
        /// dash the whole text is upper-cased.
        /// </summary>
        protected void TextBoxToUppercaseBeforeDash(TextBox textbox)
        {
            int pos = textbox.SelectionStart;
            int len = textbox.SelectionLength;

            int i = textbox.Text.IndexOf("-");
            // With a dash at index 0 the method returns early, which leaves the text unchanged and
            // skips restoring the selection.
            if (i == 0)
            {
                return;
            }
            if (i < 0)
            {
                textbox.Text = textbox.Text.ToUpper();
            }
            else
            {
                // Substring(i) keeps the dash and everything after it exactly as typed.
                string sn;
                sn = textbox.Text.Substring(0, i);
                sn = sn.ToUpper();
                sn += textbox.Text.Substring(i);
                textbox.Text = sn;
            }

            textbox.SelectionStart = pos;
            textbox.SelectionLength = len;
        }



        //
        //This method loops control collections EXCEPT messagebar
        //
        protected void SetStandardControlEvents()
        {
            // Only direct children are visited, plus one level inside a TabControl: each page's
            // controls and then the page itself. SetControlEvent skips controls that have no Tag.
            // Calling this method twice subscribes every handler a second time.
            foreach (Control ctrl in this.Controls)
            {
                TabControl tabctrl = ctrl as TabControl;
                if (tabctrl != null)
                {
                    foreach (TabPage page in tabctrl.TabPages)
                    {
                        foreach (Control ctrl2 in page.Controls)
                            SetControlEvent(ctrl2);

                        SetControlEvent(page);
                    }
                }

                SetControlEvent(ctrl);
            }

            // The message bar is hooked separately. It gets the generic field handlers as well
            // only if it also carries a Tag.
            txtMessageBar.GotFocus += new EventHandler(this.MessageBar_GotFocus);
        }




        //
        //
        protected void SetControlEvent(Control control)
        {
            // Only controls with a Tag take part in focus prompts and hotkeys. Buttons and
            // TextBoxes also get their click or text-change hook, and derived classes override
            // those handlers.
            if (control.Tag == null)
                return;

            control.GotFocus += new EventHandler(this.Control_GotFocus);
            control.LostFocus += new EventHandler(this.Control_LostFocus);
            
            Button button = control as Button;
            if (button != null)
                button.Click += new EventHandler(this.Button_Click);
            
            TextBox textbox = control as TextBox;
            if (textbox != null)
                textbox.TextChanged += new EventHandler(this.TextBox_TextChanged);
        }




        /// <summary>
        /// No-op hooks for derived screens to override. Nothing in the shown code calls them.
        /// </summary>
        internal virtual void InitializeControl()
        {

        }



        internal virtual void UpdateInterface()
        {

        }
        internal virtual void ClearComment()
        { 
        
        }






        // --------
        //This method passes F1 to the message bar handler while the message bar is focused.
        internal void MainForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Only acts while the message bar has focus. F1 is sent as the two-character string
            // "F1", which cannot be confused with the one-character strings that MainForm_KeyPress
            // sends.
            if (txtMessageBar.Focused == false)
                return;

            if (e.KeyCode == Keys.F1)
                if (MessageBar_KeyPress("F1"))
                    e.Handled = true;
        }






        //
        //We need to find the control that was focused - find out if the control has a keystroke assignment
        //This assignment is the hotkey.  If the key press is one of the hotkeys then simulate the control
        //getting focused and process the hotkey.
        //
        //NOTE: we can fake out the control focus by setting the active control.  We are currently in the
        //msgbar so we need to destroy the hotkeychar so the msgbar does not double process hotkey.
        //
        internal void MainForm_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs  e)
        {
            // Keys are handled only when a direct child of this control has focus; a control
            // nested inside a TabPage does not count.
            bool focused_on_this_mobile_control = false;
            foreach (Control ctrl in this.Controls)
            {
                if (ctrl.Focused)
                {
                    focused_on_this_mobile_control = true;
                }
            }
            if (focused_on_this_mobile_control == false)
                return;

            // Drops control characters except Enter (13): codes 0 to 12 and 14 to 31 return at
            // once, so backspace and tab are never routed here.
            int ascii = e.KeyChar;
            if (ascii < 13)
                return;
            if (ascii > 13 && ascii < 32)
                return;

            // When a field has focus, the derived Control_KeyPress gets the key first. If it does
            // not handle it, Enter moves focus back to the message bar and every other key goes on
            // to the field.
            if (txtMessageBar.Focused == false)
            {
                Control_KeyPress(e);
                if (e.Handled)
                    return;

                if (e.KeyChar == 13)
                {
                    e.Handled = true;
                    txtMessageBar.Focus();
                }

                return;
            }

            //Message bar is focused.
            e.Handled = true;   //if control can be focused, stop stroke from continuing to MsgBar, thus its processing is controlled here
            // Hotkeys and filters are upper-case, so the key is upper-cased before it is compared.
            string s = e.KeyChar.ToString().ToUpper();

            // A derived MessageBar_KeyPress that returns true uses up the key, and the hotkey
            // search is skipped.
            if (MessageBar_KeyPress(s))
                return;

            //Look for hot key in any control on form that pertains to this mobile control
            foreach (Control ctrl in this.Controls)
            {
                // The search covers only direct children, in Controls order, and the first
                // matching hotkey wins. Tag format example: "N,+Name" has hotkey N, and its last
                // part "+Name" is the field prompt.
                if (ctrl.Tag != null)
                {
                    string tag = ctrl.Tag.ToString().Trim();

                    //Look for a hotkey in the tag. Hotkeys are delineated by commas.
                    string[] hotkeys = tag.Split(',');
                    if (hotkeys.Length > 0)
                    {
                        //This is the field prompt
                        string beforer_label = hotkeys[hotkeys.Length - 1].Trim();

                        // Every part, the prompt included, is trimmed and upper-cased, and any
                        // part that ends up exactly one character long acts as a hotkey.
                        foreach (string apart in hotkeys)
                        {
                            string hotkey = apart.Trim().ToUpper();
                            if (hotkey.Length == 1)
                            {
                                if (s == hotkey)
                                {
                                    //This is the hotkey that has been pressed
                                    e.Handled = true;

                                    // A button is not focused; the key is passed to
                                    // MessageBar_KeyPress again.
                                    Button button = ctrl as Button;
                                    if (button != null)
                                    {
                                        MessageBar_KeyPress(s);
                                        return;
                                    }
                                    ComboBox combo = ctrl as ComboBox;
                                    // A combo box with items is cycled in place and keeps no
                                    // focus. An empty combo box falls through and takes focus.
                                    if ((combo != null) && (combo.Items.Count > 0))
                                    {
                                        IncrementComboBoxSelection(combo);
                                        return;
                                    }
                                    // A NumericUpDown below its Maximum is stepped up; at the
                                    // Maximum it falls through and takes focus instead.
                                    NumericUpDown UpDn = ctrl as NumericUpDown;
                                    if ((UpDn != null) && (UpDn.Value < UpDn.Maximum))
                                    {
                                        IncrementNumericUpDown(UpDn);
                                        return;
                                    }
                                    RadioButton radiobtn = ctrl as RadioButton;
                                    if (radiobtn != null)
                                    {
                                        SelectRadioButton(radiobtn);
                                        return;
                                    }
                                    // A text box is cleared before it takes focus, unless its
                                    // prompt starts with '+', in which case the caret is put at
                                    // the end so that typing appends.
                                    TextBox textbox = ctrl as TextBox;
                                    if (textbox != null)
                                    {
                                        bool clear = true;
                                        if (beforer_label.StartsWith("+"))
                                            clear = false;
                                        if (clear)
                                        {
                                            textbox.Text = "";
                                        }
                                        else
                                        {
                                            textbox.SelectionStart = textbox.Text.Length;
                                            textbox.SelectionLength = 0;
                                        }
                                    }


                                    //Simulate control focus
                                    ctrl.Focus();
                                    // After the focus call, Control_GotFocus shows the field
                                    // prompt.
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }






        //
        //This checks whether the last character of the trimmed text is a digit.
        //
        protected bool TextEndsInNumber(string text)
        {
            // "A12 " gives true, "A12B" false, and "" or whitespace false. A null argument throws
            // inside the try, and the catch turns that into false.
            try
            {
                string t = text.Trim();
                if (t == "")
                    return false;

                char c = t[t.Length - 1];
                int i = c;
                if ((i >= 48) && (i <= 57)) return true; //0-9
            }
            catch
            {
                ;
            }

            return false;
        }



        //
        // --------
        //This method sets the combo text to the next one in the list.
        protected virtual void IncrementComboBoxSelection(ComboBox combo)
        {
            // Moves to the next item and wraps from the last back to index 0: with 3 items, index
            // 2 becomes 0, and index -1 (no selection) becomes 0.
            if(combo.Items.Count <= 0 )
            {
                combo.Focus();
                return;
            }
            if (combo.SelectedIndex >= combo.Items.Count-1)
                combo.SelectedIndex = 0;
            else
                combo.SelectedIndex++;

            SetMessageBarText("Select Field");
        }




        //This method sets the UpDn value to the next one in the list.
        protected virtual void IncrementNumericUpDown(NumericUpDown UpDn)
        {
            // Adds one Increment only while Value is below Maximum.
            if (UpDn.Value < UpDn.Maximum)
                UpDn.Value += UpDn.Increment;

            SetMessageBarText("Select Field");
        }




        //
        // --------
        //
        protected virtual void SelectRadioButton(RadioButton rdo)
        {
            // Checks the button and puts focus back on the message bar, so the next key is read as
            // a hotkey again.
            rdo.Checked = true;
            SetMessageBarFocus();
        }





        /// <summary>
        /// The first character of the Tag is used as the hotkey and is not upper-cased: a Tag of
        /// "S,Save" sends "S".
        /// </summary>
        protected virtual void Button_Click(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
                return;

            // The Tag is not null here, because SetControlEvent hooks Click only on tagged
            // controls.
            string tag = button.Tag.ToString().Trim();
            if (tag.Length > 0)
            {
                string hotkey = tag[0].ToString();
                MessageBar_KeyPress(hotkey);
            }
        }




        //
        //
        protected virtual bool MessageBar_KeyPress(string keychar)
        {
            // Default gives up every key; derived screens override it and return true for each key
            // they use.
            return false;
        }



        //
        // --------
        //
        protected void TextBox_KeyPress_Filtered(TextBox textbox, KeyPressEventArgs e, string filter)
        {
            // The same check as FilterKeyPress, kept as a separate method. The textbox argument is
            // not read.
            string s = e.KeyChar.ToString().ToUpper();

            if (filter.Length > 0)
            {
                if (filter.IndexOf(s) < 0)
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Keeps the part before the dash to at most 8 upper-case letters or digits and lets
        /// anything through after the dash.
        /// </summary>
        protected void TextBox_KeyPress_FeatureCode(TextBox textbox, KeyPressEventArgs e)
        {
            // With text selected, every key is allowed, because the key replaces the selection.
            if (textbox.SelectionLength > 0) //when we do power type, and the actual text is selected, any key should obliterate
                return;

            string text = textbox.Text;
            int pos = textbox.SelectionStart;
            int delim_pos = text.IndexOf('-');
            if (delim_pos < 0)
            {
                // With no dash and 8 or more characters, every key is suppressed, the dash
                // included.
                if (text.Length >= 8)  //we are on the left side and there is no delimeter & over max limit
                {
                    e.Handled = true;
                    return;
                }
            }

            string s = e.KeyChar.ToString().ToUpper();
            string filter = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            // If there is no dash, delim_pos is -1, so any position counts as the left side and is
            // checked against the limits below; only the dash itself is let through.
            if (delim_pos >= 0 ? pos > delim_pos : s == "-") //right side of delimiter
            {
                return;
            }

            // A dash past index 8 means the left part is already too long, so keys typed to the
            // left of it are blocked.
            if (delim_pos > 8)  //there is an issue, delim should not be beyond 8
            {
                e.Handled = true;
                return;
            }
            // A caret at index 8 or later on the left side would make the left part longer than 8,
            // so the key is blocked.
            if (pos >= 8)  //there is an issue, pos should not be beyond 8
            {
                e.Handled = true;
                return;
            }

            // Reached only for keys typed left of the dash. For example, with "ABC" and the key
            // 'x', "X" is found in the filter and the key is allowed.
            if (filter.IndexOf(s) < 0)
            {
                e.Handled = true;
            }
        }





        //
        // --------
        //
        protected virtual void TextBox_TextChanged(object sender, EventArgs e)
        {

        }





        /// <summary>
        /// The two-argument form always upper-cases the text.
        /// </summary>
        protected void TextBox_TextChanged_Filtered(TextBox textbox, string filter)
        {

            TextBox_TextChanged_Filtered(textbox, filter, true);
        }

        //
        // --------
        //
        protected void TextBox_TextChanged_Filtered(TextBox textbox, string filter, bool force_uppercase)
        {
            // Only SelectionStart is saved and restored, so any selection length is lost.
            string s = textbox.Text;
            int position = textbox.SelectionStart;

            if (force_uppercase)
                s = s.ToUpper();

            string sn = s;
            // An empty filter leaves every character in; only the optional upper-casing applies.
            if (filter != "")
            {
                sn = "";
                foreach (char c in s)
                {
                    if (filter.IndexOf(c) >= 0)
                        sn += c.ToString();
                }
            }

            textbox.Text = sn;
            textbox.SelectionStart = position;
        }



        /// <summary>
        /// Spaces become underscores, and the empty-filter call then only upper-cases: "ab c"
        /// becomes "AB_C".
        /// </summary>
        protected void TextBox_TextChanged_ReferenceName(TextBox textbox)
        {
            string s = textbox.Text;
            int position = textbox.SelectionStart;

            textbox.Text = s.Replace(" ", "_");
            textbox.SelectionStart = position;

            TextBox_TextChanged_Filtered(textbox, "");
        }

        /// <summary>
        /// Mirrors TextBox_KeyPress_FeatureCode for pasted or changed text. Before the dash,
        /// characters are upper-cased, anything outside the filter is dropped, and at most 8 are
        /// kept. From the dash on, the text is copied unchanged.
        /// </summary>
        protected void TextBox_TextChanged_FeatureCode(TextBox textbox)
        {
            string s = textbox.Text;
            int pos = textbox.SelectionStart;

            string filter = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string sn = "";
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                char c2 = char.ToUpper(c);
                // Trace for "ab!cdefghij-x y": '!' is dropped, A to H fill the 8 places, 'i' and
                // 'j' are skipped, and the rest from the dash is appended, giving "ABCDEFGH-x y".
                if (c == '-') //pass through and catch all the characters on the right side
                {
                    sn += s.Substring(i);
                    break;
                }  
                else if (sn.Length < 8) //keep pushing characters into the feature code until it is 8 or the delim is hit.
                {
                    if (filter.IndexOf(c2) >= 0)
                        sn += c2.ToString();
                }
            }

            textbox.Text = sn;
            textbox.SelectionStart = pos;
        }




        //
        // --------
        //
        protected bool ValidateFeatureCode(string feature_geometry, ref string feature_text)
        {
            // Blank input is accepted and left unchanged, which is the rule for every Validate
            // method here.
            if (feature_text.Trim() == "")
                return true;

            string new_text = "";
            string msg = "";
            // On success the normalized text replaces the input and the returned message is
            // stored. A message starting with "ERR-" still fails, after the text has been
            // replaced. Other messages are stored too and show on the next focus.
            if (j.FormatMethods.ValidateFeatureCode(feature_text, feature_geometry, j.Project_Units, out new_text, out msg))
            {
                feature_text = new_text;
                MessageBarErrorMessage = msg;
                if (msg.StartsWith("ERR-"))
                    return false;
                return true;
            }
            else
            {
                MessageBarErrorMessage = "Bad Feature Code";
                return false;
            }
        }




        /// <summary>
        /// Whole numbers from 0 to 120 inclusive pass. Values that do not parse or are out of range
        /// get the same message.
        /// </summary>
        protected bool ValidateTemperature(string temperature)
        {
            if (temperature.Trim() == "")
                return true;

            int iTemp = 0;
            if (j.FormatMethods.IntTryParse(temperature, out iTemp))
            {
                // The same parse-then-inclusive-range pattern is used by ValidatePressure (20 to
                // 34), ValidateEDMError (0 to 30), ValidateEDMppm (0 to 50), ValidateStadia (0 to
                // 500), ValidateInstrumentHeight (-12 to 15), ValidateTargetHeight (-30 to 100)
                // and ValidateLevelReading (0 to 30).
                if ((iTemp >= 0) && (iTemp <= 120))
                    return true;
            }

            MessageBarErrorMessage = "Range 0F to 120F";
            return false;
        }




        /// <summary>
        /// Accepts decimal values, so "29.92" passes and "35" fails.
        /// </summary>
        protected bool ValidatePressure(string pressure)
        {
            if (pressure.Trim() == "")
                return true;

            double dTemp = 0;
            if (j.FormatMethods.DoubleTryParse(pressure, out dTemp))
            {
                if ((dTemp >= 20) && (dTemp <= 34))
                    return true;
            }

            MessageBarErrorMessage = "Range 20 to 34";
            return false;
        }




        protected bool ValidateEDMError(string edm_error)
        {
            if (edm_error.Trim() == "")
                return true;

            int iTemp = 0;
            if (j.FormatMethods.IntTryParse(edm_error, out iTemp))
            {
                if ((iTemp >= 0) && (iTemp <= 30))
                    return true;
            }

            MessageBarErrorMessage = "Range 0 to 30mm!";
            return false;
        }




        protected bool ValidateEDMppm(string edm_ppm)
        {
            if (edm_ppm.Trim() == "")
                return true;

            int iTemp = 0;

            if (j.FormatMethods.IntTryParse(edm_ppm, out iTemp))
            {
                if ((iTemp >= 0) && (iTemp <= 50))
                    return true;
            }

            MessageBarErrorMessage = "Range 0 to 50ppm";
            return false;
        }




        /// <summary>
        /// IntTryParse is used here, so a decimal value such as "12.5" is rejected only if that
        /// parser rejects it.
        /// </summary>
        protected bool ValidateStadia(string stadia)
        {
            if(stadia.Trim() == "")
                return true;

            int iTemp = 0;

            if (j.FormatMethods.IntTryParse(stadia, out iTemp))
            {
                if ((iTemp >= 0) && (iTemp <= 500))
                    return true;
            }

            MessageBarErrorMessage = "Range 0 to 500!";
            return false;
        }




        protected bool ValidateInstrumentHeight(string instrument_height)
        {
            if (instrument_height.Trim() == "")
                return true;

            double dTemp = 0;

            if (j.FormatMethods.DoubleTryParse(instrument_height, out dTemp))
            {
                if ((dTemp >= -12.0) && (dTemp <= 15))
                    return true;
            }

            MessageBarErrorMessage = "Range -12,15 ft";
            return false;
        }




        /// <summary>
        /// This overload only range-checks. The ref overload below also trims extra decimals and
        /// rewrites the text as "0.00".
        /// </summary>
        protected bool ValidateTargetHeight(string target_height)
        {
            if (target_height.Trim() == "")
                return true;

            double dTemp = 0;

            if (j.FormatMethods.DoubleTryParse(target_height, out dTemp))
            {
                if ((dTemp >= -30.0) && (dTemp <= 100.0))
                    return true;
            }

            MessageBarErrorMessage = "Range -30 to 100";
            return false;
        }



        protected bool ValidateLevelReading(string level_reading)
        {
            if (level_reading.Trim() == "")
                return true;

            double dTemp = 0;

            if (j.FormatMethods.DoubleTryParse(level_reading, out dTemp))
            {
                if ((dTemp >= 0) && (dTemp <= 30))
                    return true;
            }

            MessageBarErrorMessage = "Range 0 to 30";
            return false;
        }




        //
        //
        protected bool ValidateHorizontalAngle(ref string horizontal)
        {
            // Trims the input and writes it back through the ref parameter, so the caller sees the
            // trimmed text even when the result is blank.
            horizontal = horizontal.Trim();
            if (horizontal == "")
                return true;

            int deg = 0, min = 0, sec = 0;
            // The angle is split into whole degrees, minutes and seconds. Only upper bounds are
            // checked, and only the first failing part is reported.
            j.FormatMethods.DisplayAngleToComponents(horizontal, out deg, out min, out sec, false);

            if (deg >= 360)
            {
                MessageBarErrorMessage = "ERROR Horz. Deg.";
                return false;
            }
            if (min >= 60)
            {
                MessageBarErrorMessage = "ERROR Horz. Min.";
                return false;
            }
            if (sec >= 60)
            {
                MessageBarErrorMessage = "ERROR Horz. Sec.";
                return false;
            }

            // Rewritten without padding: 12°5'7" becomes "12 5 7".
            horizontal = deg.ToString("0") + " " + min.ToString("0") + " " + sec.ToString("0");

            return true;
        }




        //
        //
        protected bool ValidateVerticalAngle(ref string vertical)
        {
            // Same rules as ValidateHorizontalAngle, including the 360-degree limit, with "Vert."
            // in the error messages.
            vertical = vertical.Trim();
            if (vertical == "")
                return true;

            int deg = 0, min = 0, sec = 0;
            j.FormatMethods.DisplayAngleToComponents(vertical, out deg, out min, out sec, false);

            if (deg >= 360)
            {
                MessageBarErrorMessage = "ERROR Vert. Deg.";
                return false;
            }
            if (min >= 60)
            {
                MessageBarErrorMessage = "ERROR Vert. Min.";
                return false;
            }
            if (sec >= 60)
            {
                MessageBarErrorMessage = "ERROR Vert. Sec.";
                return false;
            }

            vertical = deg.ToString("0") + " " + min.ToString("0") + " " + sec.ToString("0");

            return true;
        }



        //---
        //This method rounds the distance to 2 decimals and preserves
        //the slope or horizontal flag.
        protected bool ValidateDistance(ref string distance, string mode)
        {
            string range_error = "Distance Too Big";
            string distance_flag = "S";

            distance = distance.Trim();
            if (distance == "")
                return true;

            mode = mode.Trim();
            // A blank mode defaults to "HVD", which keeps the default flag "S".
            if (mode == "")
                mode = "HVD";

            // In modes "HD" and "D" the flag is forced to "H", and any upper-case 'S' in the input
            // is rejected.
            if ((mode == "HD") || (mode == "D"))
            {
                distance_flag = "H";
                if (distance.IndexOf("S") >= 0)
                {
                    MessageBarErrorMessage = "H distance only!";
                    return false;
                }
            }

            // The first format call must give "value flag" separated by a space; anything else
            // counts as too big.
            distance = j.FormatMethods.DisplayDistanceAndType(distance, 3, distance_flag);
            string[] distance_parts = distance.Split(' ');
            if (distance_parts.Length < 2)
            {
                MessageBarErrorMessage = range_error;
                return false;
            }


            double dTemp = 0;
            if (j.FormatMethods.DoubleTryParse(distance_parts[0], out dTemp) == false)
            {
                MessageBarErrorMessage = range_error;
                return false;
            }
            // Rounds to 2 decimals with Math.Round's default to-even rule: 12.3456 becomes
            // 1234.56, then 1235, then 12.35.
            dTemp *= 100;   //Preserve 2 decimals
            dTemp = Math.Round(dTemp, 0);
            dTemp /= 100;

            // Only an upper bound applies; negative values pass this check.
            if (dTemp > 999999.99) //999999.99
            {
                MessageBarErrorMessage = range_error;
                return false;
            }
            // The value and flag are joined and then formatted again at 2 decimals.
            distance = dTemp.ToString() + " " + distance_parts[1];

            distance = j.FormatMethods.DisplayDistanceAndType(distance, 2, distance_flag);

            return true;
        }




        //--------
        //
        protected bool ValidateTargetHeight(ref string target)
        {
            // Overload that normalizes the text through the ref parameter, unlike the string-only
            // version above.
            string range_error = "Range -30 to 100";

            target = target.Trim();
            if (target == "")
                return true;

            // Keeps the integer part and at most 3 decimals, and any text after a second '.' is
            // dropped: "5.12345" becomes "5.123", and "1.2.3" becomes "1.2".
            string[] values = target.Split('.');
            if (values.Length == 0)
            {
                MessageBarErrorMessage = range_error;
                return false;
            }
            string ss = values[0];
            string dd = "";
            if (values.Length > 1)
            {
                dd = values[1].Trim();
                if (dd.Length > 3)
                    dd = dd.Substring(0, 3);
            }

            target = ss;
            if (dd != "")
                target += "." + dd;

            double dTemp = 0;
            if (j.FormatMethods.DoubleTryParse(target, out dTemp) == false)
            {
                MessageBarErrorMessage = range_error;
                return false;
            }

            // Rounds to 2 decimals, so "5.123" becomes 5.12.
            dTemp *= 100;   //Preserve 2 decimals
            dTemp = Math.Round(dTemp, 0);
            dTemp /= 100;

            if ((dTemp < -30) || (dTemp > 100) ) 
            {
                MessageBarErrorMessage = range_error;
                return false;
            }
            // Always two decimals: "1.2" is written back as "1.20".
            target = dTemp.ToString("0.00");

            return true;
        }




        //--------
        //
        protected bool ValidateEccentricity(ref string eccentricity)
        {
            string range_error = "ERROR Too Large!";

            eccentricity = eccentricity.Trim();
            if (eccentricity == "")
                return true;

            // The default flag is "F". The steps follow ValidateDistance: format, split into value
            // and flag, round, then format at 2 decimals.
            eccentricity = j.FormatMethods.DisplayDistanceAndType(eccentricity, 3, "F");
            string[] eccentricity_parts = eccentricity.Split(' ');
            if (eccentricity_parts.Length < 2)
            {
                MessageBarErrorMessage = range_error;
                return false;
            }

            double dTemp = 0;
            if (j.FormatMethods.DoubleTryParse(eccentricity_parts[0], out dTemp) == false)
            {
                MessageBarErrorMessage = range_error;
                return false;
            }
            dTemp *= 100;   //Preserve 2 decimals
            dTemp = Math.Round(dTemp, 0);
            dTemp /= 100;

            // Only the upper bound of 30 is checked.
            if (dTemp > 30)
            {
                MessageBarErrorMessage = range_error;
                return false;
            }
            eccentricity = dTemp.ToString() + " " + eccentricity_parts[1];

            eccentricity = j.FormatMethods.DisplayDistanceAndType(eccentricity, 2, "F");

            return true;
        }




        //--------
        //
        protected bool ValidateStation(ref string station)
        {
            string range_error = "Sta. # too Big!!";
            string syntax_error = "Syntax Error!";

            station = station.Trim();
            if (station == "")
                return true;

            // Splits on '+'. Any text after a second '+' is dropped.
            string[] stas = station.Split('+');
            if (stas.Length == 0)
            {
                MessageBarErrorMessage = syntax_error;
                return false;
            }
            string ss = stas[0];
            string dd = "";
            if (stas.Length > 1)
            {
                dd = stas[1].Trim();
                int di = dd.IndexOf('.');
                // The part after '+' must contain a '.' at index 0, 1 or 2: "12+34.5" passes,
                // while "12+34" and "12+345.6" give a syntax error.
                if ((di < 0) || (di > 2))
                {
                    MessageBarErrorMessage = syntax_error;
                    return false;
                }
            }

            station = ss;
            if (dd != "")
                station += "+" + dd;

            // Converted to a number, rounded to 2 decimals, checked against 999999.99, and
            // converted back to station text.
            double dTemp = j.FormatMethods.ConvertStationTextToValue(station);

            dTemp *= 100;   //Preserve 2 decimals
            dTemp = Math.Round(dTemp, 0);
            dTemp /= 100;

            if (dTemp > 999999.99)
            {
                MessageBarErrorMessage = range_error;
                return false;
            }
            station = j.FormatMethods.ConvertStationValueToText(dTemp);

            return true;
        }




        //--------
        //
        protected bool ValidateOffset(ref string offset)
        {
            string range_error = "ERROR Too Large!";

            offset = offset.Trim();
            if (offset == "")
                return true;

            // A leading '-' makes "L" the default flag, otherwise "R".
            string default_flag = "R";
            if (offset.StartsWith("-"))
                default_flag = "L";

            offset = j.FormatMethods.DisplayDistanceAndType(offset, 3, default_flag);
            string[] offset_parts = offset.Split(' ');
            if (offset_parts.Length < 2)
            {
                MessageBarErrorMessage = range_error;
                return false;
            }

            double dTemp = 0;
            if (j.FormatMethods.DoubleTryParse(offset_parts[0], out dTemp) == false)
            {
                MessageBarErrorMessage = range_error;
                return false;
            }
            dTemp *= 100;   //Preserve 2 decimals
            dTemp = Math.Round(dTemp, 0);
            dTemp /= 100;

            // Limits are -1200 to 1200 inclusive, after rounding to 2 decimals.
            if ((dTemp < -1200) || (dTemp > 1200))
            {
                MessageBarErrorMessage = range_error;
                return false;
            }
            offset = dTemp.ToString() + " " + offset_parts[1];

            // The final text comes from GetValidOffsetDisplay rather than DisplayDistanceAndType.
            offset = j.FormatMethods.GetValidOffsetDisplay(offset, 2);

            return true;
        }




        /// <summary>
        /// Derived screens override this to act on keys typed in a field; setting e.Handled stops
        /// MainForm_KeyPress from going further.
        /// </summary>
        protected virtual void Control_KeyPress(System.Windows.Forms.KeyPressEventArgs e)
        {

        }

        /// <summary>
        /// Uses the last Tag part as the prompt when it is longer than one character, with a
        /// leading '+' removed: "E,+Elev" shows "MSG&gt; Elev". Any field message that
        /// SetFieldMessage put at the front does not change which part is last.
        /// </summary>
        protected virtual void Control_GotFocus(object sender, EventArgs e)
        {
            Control ctrl = sender as Control;
            if (ctrl == null)
                return;

            string before_label = "";
            if (ctrl.Tag != null)
            {
                string tag = ctrl.Tag.ToString().Trim();
                if (tag != "")
                {
                    string[] hotkeys = tag.Split(',');
                    if (hotkeys.Length > 0)
                    {
                        string before_label2 = hotkeys[hotkeys.Length - 1].Trim();
                        if (before_label2.Length > 1)
                        {
                            if (before_label2.StartsWith("+"))
                                before_label2 = before_label2.Substring(1);
                            before_label = before_label2;
                        }
                    }
                }
            }

            // A pending error takes priority over the prompt and is cleared once shown, so it
            // appears only once.
            if (this.MessageBarErrorMessage == "")
            {
                this.SetMessageBarText(before_label);
            }
            else
            {
                this.SetMessageBarText(this.MessageBarErrorMessage);
                this.MessageBarErrorMessage = "";
            }
        }



        /// <summary>
        /// No-op hook that derived screens can override for work on leaving a field.
        /// </summary>
        protected virtual void Control_LostFocus(object sender, EventArgs e)
        {

        }




        //
        //This method sets shows a message on a given control.
        protected void SetFieldMessage(Control control, string message)
        {
            // Untagged or empty-tagged controls are skipped, because they take no part in prompts.
            if (control.Tag == null)
                return;

            string tag = control.Tag.ToString();
            if (tag == "")
                return;

            //Remove any existing messages
            RemoveFieldMessage(control);

            //Set text to tag
            string new_tag = message + "," + tag;
            // The message goes in front of the existing tag. It must begin with '>' so that
            // GetFieldMessage and RemoveFieldMessage can find it: ">Bad" on "A,Name" gives
            // ">Bad,A,Name".
            control.Tag = new_tag;
        }




        //
        //This method gets the existing control message.
        protected string GetFieldMessage(Control control)
        {
            // Returns "" unless the Tag starts with '>' and is at least 2 characters long.
            if (control.Tag == null)
                return "";

            string tag = control.Tag.ToString();
            if (tag.Length < 2)
                return "";
            if (tag[0] != '>')
                return "";

            string message = "";
            // Text between the '>' and the first comma: ">Bad,A,Name" gives "Bad", and ">Bad"
            // gives "Bad".
            int pos = tag.IndexOf(",");
            if (pos < 0)
                message = tag.Substring(1);
            else
                message = tag.Substring(1, pos - 1);

            return message;
        }




        //
        protected void RemoveFieldMessage(Control control)
        {
            // Does nothing unless the Tag starts with '>'.
            if (control.Tag == null)
                return;
            string tag = control.Tag.ToString();
            if (tag == "")
                return;
            if (tag[0] != '>')
                return;

            string new_tag = "";
            // Keeps what follows the first comma: ">Bad,A,Name" becomes "A,Name". With no comma,
            // or nothing after it, the Tag becomes "".
            int pos = tag.IndexOf(",");
            if ((pos < 0) || (pos + 1 >= tag.Length))
                new_tag = "";
            else
                new_tag = tag.Substring(pos + 1);
            control.Tag = new_tag;
        }




        //
        //
        protected virtual void MessageBar_GotFocus(object sender, EventArgs e)
        {
            // Shows the pending error once and clears it, otherwise the default prompt, with the
            // caret placed at the end.
            string text = "MSG> ";
            if (MessageBarErrorMessage == "")
                text += "Select Field";
            else
            {
                text += MessageBarErrorMessage;
                MessageBarErrorMessage = "";
            }

            txtMessageBar.Text = text;
            this.txtMessageBar.SelectionStart = txtMessageBar.Text.Length;
            this.txtMessageBar.SelectionLength = 0;
        }
        #endregion




        #region Paging Functions
        /// <summary>
        /// No-op paging hooks that derived screens override; the base class does nothing for any of
        /// them.
        /// </summary>
        internal virtual void PageSave()
        {
            return;
        }

        internal virtual void PageDelete()
        {
            return;
        }

        internal virtual void PageBack()
        {
            return;
        }

        internal virtual void PageForward()
        {
            return;
        }

        internal virtual void PageModify()
        {
            return;
        }

        internal virtual void PageRollBack()
        {
            return;
        }

        internal virtual void PageRollForward()
        {
            return;
        }

        internal virtual void PageIncrement()
        {
            return;
        }

        internal virtual void PageReUse()
        {
            return;
        }

        internal virtual void PagePoll()
        {
            return;
        }
        #endregion
    }
}
