/*
 * Builds a settings tab page whose editors (check boxes, labels, text boxes, combo boxes and
 * slider/value pairs) each bind one section and key of a settings file through
 * NativeMethods.SetSetting and GetSetting. Controls are laid out on a grid: a column is 280 pixels
 * wide and a row is 24 pixels high, and controls on the same row sit 2 pixels to the right of the
 * previous one. Callers alternate Add calls with NewLine to advance rows, and rows wrap into a new
 * column after MaxRows. Each editor writes its setting when its value changes and reloads it when
 * the linked form's Shown event fires.
 */
namespace CompactHelper.Forms
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Keeps the placement cursor (CurrentRow, CurrentColumn, LastControl) that every Add method
    /// reads to position its control and then updates.
    /// </summary>
    public class SettingTab : TabPage
    {
        /// <summary>
        /// The Add methods lock on this so that reading the cursor, creating the control and
        /// setting LastControl happen as one step per call.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// The tab's Name gets a "TabSettings_" prefix and Text shows the plain name; the cursor
        /// starts at row 0, column 0, with no previous control.
        /// </summary>
        public SettingTab(string name, Form linkedForm, string fileName, int maxRows = 10)
        {
            Name = $"TabSettings_{name}";
            Text = name;
            FileName = fileName;
            MaxRows = maxRows;
            CurrentRow = 0;
            CurrentColumn = 0;
            LinkedForm = linkedForm;
            LastControl = null;
        }

        public string FileName { get; }

        public int CurrentRow { get; set; }

        public int CurrentColumn { get; set; }

        public int MaxRows { get; }

        public Form LinkedForm { get; }

        public Control LastControl { get; set; }

        /// <summary>
        /// With no previous control on the row, x is the column origin; otherwise x is 2 pixels
        /// past the last control's right edge; for example, column 1, row 3 gives (280, 80), and a
        /// previous control ending at 150 gives x 152.
        /// </summary>
        public Point GetCurrentLocation => new Point((LastControl == null) ? CurrentColumn * 280 : LastControl.Right + 2, (CurrentRow * 24) + 8);

        /// <summary>
        /// Ends the current row so that the next control starts at its column's left edge; with
        /// MaxRows 10, a call on row 9 moves to row 0 of the next column.
        /// </summary>
        public void NewLine()
        {
            // Row MaxRows - 1 is the last usable row, so the cursor wraps to the top of the next
            // column instead of going further down.
            if (CurrentRow >= MaxRows - 1)
            {
                CurrentRow = 0;
                CurrentColumn++;
                LastControl = null;
                return;
            }

            LastControl = null;
            CurrentRow++;
        }

        /// <summary>
        /// The check box stores its Checked state as a bool under section/key and shows the
        /// description as a tooltip.
        /// </summary>
        public CheckBox AddCheckBox(string text, string section, string key, string description = "")
        {
            lock (_syncRoot)
            {
                // The 16-by-4 offset indents the box from the grid point, and TabIndex numbers
                // controls column by column (row + column × MaxRows).
                var checkBox = new CheckBox
                {
                    Text = text,
                    Location = GetCurrentLocation + new Size(16, 4),
                    AutoSize = true,
                    Font = new Font(new FontFamily("Verdana"), 8.25F, FontStyle.Regular),
                    TabStop = true,
                    TabIndex = CurrentRow + (CurrentColumn * MaxRows),
                };
                // Every toggle is written at once, including the one caused by loading the stored
                // value when the form is shown.
                checkBox.CheckedChanged += delegate
                {
                    NativeMethods.SetSetting(section, key, checkBox.Checked, FileName);
                };
                // The stored value is loaded only when the linked form is shown, defaulting to
                // false, so a check box starts unchecked until then.
                LinkedForm.Shown += delegate
                {
                    checkBox.Checked = NativeMethods.GetSetting(section, key, FileName, typeof(bool), false);
                };
                ExtControl.AddTooltip(checkBox, text, description);
                // Setting LastControl makes the next Add on this row sit to the right of this box.
                LastControl = checkBox;
                Controls.Add(checkBox);
                return checkBox;
            }
        }

        /// <summary>
        /// Adds a fixed-size 120-by-20 caption, right-aligned so that its text ends next to the
        /// editor that follows it on the row.
        /// </summary>
        public Label AddLabel(string text, string description = "")
        {
            lock (_syncRoot)
            {
                var label = new Label
                {
                    Text = text,
                    Location = GetCurrentLocation + new Size(0, -1),
                    AutoSize = false,
                    Size = new Size(120, 20),
                    Font = new Font(new FontFamily("Verdana"), 8.25F, FontStyle.Regular),
                    TextAlign = ContentAlignment.MiddleRight,
                };
                ExtControl.AddTooltip(label, text, description);
                LastControl = label;
                Controls.Add(label);
                return label;
            }
        }

        /// <summary>
        /// Adds a bold red caption 510 pixels wide, centered; unlike the other Add methods it binds
        /// no setting and sets no tooltip.
        /// </summary>
        public Label AddWarning(string text)
        {
            lock (_syncRoot)
            {
                var label = new Label
                {
                    Text = text,
                    Location = GetCurrentLocation + new Size(0, -1),
                    AutoSize = false,
                    Size = new Size(510, 20),
                    Font = new Font(new FontFamily("Verdana"), 8.25F, FontStyle.Bold),
                    TextAlign = ContentAlignment.MiddleCenter,
                    ForeColor = Color.Red,
                };
                LastControl = label;
                Controls.Add(label);
                return label;
            }
        }

        /// <summary>
        /// dataType is compared against typeof(int), typeof(float) and typeof(byte); any other
        /// value makes a free-text box of up to 256 characters.
        /// </summary>
        public TextBox AddTextBox(string section, string key, dynamic dataType)
        {
            lock (_syncRoot)
            {
                // The stored text is read once at creation and again when the form is shown.
                var textBox = new TextBox
                {
                    Text = NativeMethods.GetSetting(section, key, FileName, typeof(string), string.Empty),
                    Location = GetCurrentLocation + new Size(0, 0),
                    AutoSize = true,
                    Font = new Font(new FontFamily("Verdana"), 8.25F, FontStyle.Regular),
                    TabStop = true,
                    TabIndex = CurrentRow + (CurrentColumn * MaxRows),
                };
                // MaxLength caps the digits that can be typed: 9 for int, 7 for float and 3 for
                // byte; the three numeric boxes are 75 pixels wide and centered.
                if (dataType == typeof(int))
                {
                    textBox.MaxLength = 9;
                    textBox.TextAlign = HorizontalAlignment.Center;
                    textBox.Width = 75;
                }
                else if (dataType == typeof(float))
                {
                    textBox.MaxLength = 7;
                    textBox.TextAlign = HorizontalAlignment.Center;
                    textBox.Width = 75;
                }
                else if (dataType == typeof(byte))
                {
                    textBox.MaxLength = 3;
                    textBox.TextAlign = HorizontalAlignment.Center;
                    textBox.Width = 75;
                }
                else
                {
                    textBox.MaxLength = 256;
                    textBox.Width = 200;
                }
                // Text that fails to parse, including empty text, is stored as zero for the
                // numeric types. A typed '.' is read as the culture's decimal separator.
                textBox.TextChanged += delegate
                {
                    if (dataType == typeof(int))
                    {
                        NativeMethods.SetSetting(section, key, int.TryParse(textBox.Text, out var intValue) ? intValue : 0, FileName);
                    }
                    else if (dataType == typeof(float))
                    {
                        NativeMethods.SetSetting(section, key, float.TryParse(textBox.Text.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out var floatValue) ? floatValue : 0.0F, FileName);
                    }
                    else if (dataType == typeof(byte))
                    {
                        NativeMethods.SetSetting(section, key, byte.TryParse(textBox.Text, out var byteValue) ? byteValue : 0.0F, FileName);
                    }
                    else
                    {
                        NativeMethods.SetSetting(section, key, textBox.Text, FileName);
                    }
                };
                // The key filter lets digits and backspace (char 8) through, plus a single '.' for
                // float; every other key is swallowed by setting Handled.
                textBox.KeyPress += delegate (object sender, KeyPressEventArgs e)
                {
                    if (dataType == typeof(int))
                    {
                        if (!int.TryParse(e.KeyChar.ToString(), out var _) || !char.IsDigit(e.KeyChar))
                        {
                            if (e.KeyChar != (char)8)
                            {
                                e.Handled = true;
                            }
                        }
                    }
                    else if (dataType == typeof(float))
                    {
                        if (!float.TryParse(e.KeyChar.ToString(), out var _) || !char.IsDigit(e.KeyChar))
                        {
                            if (e.KeyChar != '.' && e.KeyChar != (char)8)
                            {
                                e.Handled = true;
                            }
                        }

                        // A second '.' is rejected when the text already has one, so a float box
                        // holds at most one decimal point.
                        if (e.KeyChar == '.' && textBox.Text.Contains("."))
                        {
                            e.Handled = true;
                        }
                    }
                    else if (dataType == typeof(byte))
                    {
                        if (!int.TryParse(e.KeyChar.ToString(), out var _) || !char.IsDigit(e.KeyChar))
                        {
                            if (e.KeyChar != (char)8)
                            {
                                e.Handled = true;
                            }
                        }
                    }
                };
                // Setting Text here raises TextChanged, so the loaded value is written straight
                // back through the same parsing as typed input.
                LinkedForm.Shown += delegate
                {
                    textBox.Text = NativeMethods.GetSetting(section, key, FileName, typeof(string), string.Empty);
                };
                LastControl = textBox;
                Controls.Add(textBox);
                return textBox;
            }
        }

        /// <summary>
        /// options holds the values stored in the file and displayOptions the matching texts shown
        /// to the user; the two arrays are matched by index.
        /// </summary>
        public ComboBox AddComboBox(string[] options, string[] displayOptions, string section, string key)
        {
            lock (_syncRoot)
            {
                // Width is the longest display text's length × 11 − 2 pixels, so a longest entry
                // of 5 characters gives 53; the appended 0 keeps Max from throwing on an empty
                // array.
                var comboBox = new ComboBox
                {
                    Location = GetCurrentLocation + new Size(0, 0),
                    AutoSize = false,
                    Size = new Size((displayOptions.Select(displayOption => displayOption.Length).Concat(new[] { 0 })).Max() * 11 - 2, 20),
                    Font = new Font(new FontFamily("Verdana"), 8.25F, FontStyle.Regular),
                    TabStop = true,
                    TabIndex = CurrentRow + (CurrentColumn * MaxRows),
                    DropDownStyle = ComboBoxStyle.DropDownList,
                };
                comboBox.Items.AddRange(displayOptions);
                comboBox.SelectedIndexChanged += delegate
                {
                    // SelectedIndex maps back to options, so the stored value is the option at the
                    // selected row and not its display text.
                    NativeMethods.SetSetting(section, key, options[comboBox.SelectedIndex], FileName);
                };
                LinkedForm.Shown += delegate
                {
                    // When no option matches the stored value, the selection is left as it is.
                    string storedOption = NativeMethods.GetSetting(section, key, FileName, typeof(string), "default");
                    for (int index = 0; index < options.Length; index++)
                    {
                        if (storedOption == options[index])
                        {
                            comboBox.SelectedIndex = index;
                            return;
                        }
                    }
                };
                LastControl = comboBox;
                Controls.Add(comboBox);
                return comboBox;
            }
        }

        /// <summary>
        /// Adds a slider and a linked value box that stay in sync; fractional ranges are scaled by
        /// 100 because a TrackBar holds only integers.
        /// </summary>
        public TrackBar AddTrackBar(string section, string key, float minimum, float maximum, float tickFrequency, int barWidth = 0)
        {
            lock (_syncRoot)
            {
                // Any fractional minimum, maximum or step switches to hundredths; for example, 0
                // to 2.5 in steps of 0.1 gives Minimum 0, Maximum 250 and TickFrequency 10.
                bool isFloat = !MathHelper.FloatEqual(minimum % 1, 0) || !MathHelper.FloatEqual(maximum % 1, 0) || !MathHelper.FloatEqual(tickFrequency % 1, 0);
                // A barWidth of 0 or less selects the default width of 88 pixels; the −7 offset
                // shifts the bar left to line up with the column edge.
                var trackBar = new TrackBar
                {
                    AutoSize = false,
                    Location = GetCurrentLocation + new Size(-7, 0),
                    Size = new Size((barWidth > 0) ? barWidth : 88, 24),
                    TickFrequency = isFloat ? Convert.ToInt32(tickFrequency * 100) : Convert.ToInt32(tickFrequency),
                    Minimum = isFloat ? Convert.ToInt32(minimum * 100) : Convert.ToInt32(minimum),
                    Maximum = isFloat ? Convert.ToInt32(maximum * 100) : Convert.ToInt32(maximum),
                    LargeChange = isFloat ? Convert.ToInt32(tickFrequency * 100) : Convert.ToInt32(tickFrequency),
                    TabStop = true,
                    TabIndex = CurrentRow + (CurrentColumn * MaxRows),
                    TickStyle = TickStyle.None,
                };
                // The value box is placed at the bar's right edge, one pixel higher, and shares
                // the bar's TabIndex.
                var textBox = new TextBox
                {
                    Text = string.Empty,
                    Location = new Point(trackBar.Right, trackBar.Location.Y - 1),
                    AutoSize = true,
                    Font = new Font(new FontFamily("Verdana"), 8.25F, FontStyle.Regular),
                    TabStop = true,
                    TabIndex = CurrentRow + (CurrentColumn * MaxRows),
                };
                if (isFloat)
                {
                    textBox.MaxLength = 7;
                    textBox.TextAlign = HorizontalAlignment.Center;
                    textBox.Width = 75;
                }
                else
                {
                    textBox.MaxLength = 9;
                    textBox.TextAlign = HorizontalAlignment.Center;
                    textBox.Width = 75;
                }
                // The slider writes its value (divided by 100 when scaled, e.g. 137 becomes 1.37)
                // and then refreshes the box from the stored string, so the box shows what was
                // saved.
                trackBar.ValueChanged += delegate
                {
                    if (isFloat)
                    {
                        NativeMethods.SetSetting(section, key, trackBar.Value / 100F, FileName);
                    }
                    else
                    {
                        NativeMethods.SetSetting(section, key, trackBar.Value, FileName);
                    }
                    textBox.Text = NativeMethods.GetSetting(section, key, FileName, typeof(string), string.Empty);
                };
                // Typed text moves the slider, which in turn saves the value; assigning the same
                // Value again raises no ValueChanged, so the round trip stops once the two agree.
                textBox.TextChanged += delegate
                {
                    if (isFloat)
                    {
                        // The key filter only lets '.' through as the decimal point, so it is read
                        // as the culture's separator. If parsing fails, the value is 0 and is then
                        // clamped to the range like any other number.
                        float.TryParse(textBox.Text.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out var floatValue);
                        // An out-of-range entry snaps both controls to the bound, and the caret is
                        // put at the end of the rewritten text so typing can continue.
                        if (Convert.ToInt32(floatValue * 100) > trackBar.Maximum)
                        {
                            trackBar.Value = trackBar.Maximum;
                            textBox.Text = Convert.ToString(trackBar.Maximum / 100F, System.Globalization.CultureInfo.CurrentCulture);
                            textBox.Focus();
                            textBox.Select(textBox.Text.Length, 0);
                        }
                        else if (Convert.ToInt32(floatValue * 100) < trackBar.Minimum)
                        {
                            trackBar.Value = trackBar.Minimum;
                            textBox.Text = Convert.ToString(trackBar.Minimum / 100F, System.Globalization.CultureInfo.CurrentCulture);
                            textBox.Focus();
                            textBox.Select(textBox.Text.Length, 0);
                        }
                        else
                        {
                            trackBar.Value = Convert.ToInt32(floatValue * 100);
                        }
                    }
                    else
                    {
                        // Text that fails to parse gives 0, which is then clamped like any other
                        // number.
                        int.TryParse(textBox.Text, out var intValue);
                        if (intValue > trackBar.Maximum)
                        {
                            trackBar.Value = trackBar.Maximum;
                            textBox.Text = Convert.ToString(trackBar.Maximum);
                            textBox.Focus();
                            textBox.Select(textBox.Text.Length, 0);
                        }
                        else if (intValue < trackBar.Minimum)
                        {
                            trackBar.Value = trackBar.Minimum;
                            textBox.Text = Convert.ToString(trackBar.Minimum);
                            textBox.Focus();
                            textBox.Select(textBox.Text.Length, 0);
                        }
                        else
                        {
                            trackBar.Value = intValue;
                        }
                    }
                };
                // Uses the same key filter as AddTextBox: digits, backspace and, in scaled mode, a
                // single '.'.
                textBox.KeyPress += delegate (object sender, KeyPressEventArgs e)
                {
                    if (isFloat)
                    {
                        if (!float.TryParse(e.KeyChar.ToString(), out var _) || !char.IsDigit(e.KeyChar))
                        {
                            if (e.KeyChar != '.' && e.KeyChar != (char)8)
                            {
                                e.Handled = true;
                            }
                        }

                        if (e.KeyChar == '.' && textBox.Text.Contains("."))
                        {
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        if (!int.TryParse(e.KeyChar.ToString(), out var _) || !char.IsDigit(e.KeyChar))
                        {
                            if (e.KeyChar != (char)8)
                            {
                                e.Handled = true;
                            }
                        }
                    }
                };
                // The setting is always read as a float, scaled by 100 in fractional mode, and
                // clamped before being assigned, because a Value outside Minimum..Maximum makes a
                // TrackBar throw.
                LinkedForm.Shown += delegate
                {
                    float floatValue = NativeMethods.GetSetting(section, key, FileName, typeof(float), 0F);
                    if (isFloat)
                    {
                        floatValue *= 100F;
                    }
                    // For example, a stored 3.0 with a maximum of 2.5 becomes 300, which is
                    // clamped to 250, and the box then shows 2.5 in the current culture's format.
                    if (Convert.ToInt32(floatValue) > trackBar.Maximum)
                    {
                        floatValue = trackBar.Maximum;
                    }
                    else if (Convert.ToInt32(floatValue) < trackBar.Minimum)
                    {
                        floatValue = trackBar.Minimum;
                    }
                    trackBar.Value = Convert.ToInt32(floatValue);
                    textBox.Text = Convert.ToString(isFloat ? (floatValue / 100F) : floatValue, System.Globalization.CultureInfo.CurrentCulture);
                };
                // The value box is the last control on this row, so the next editor follows it.
                LastControl = textBox;
                // Both controls are added to the tab, but only the slider is returned to the
                // caller.
                Controls.Add(trackBar);
                Controls.Add(textBox);
                return trackBar;
            }
        }
    }
}
