/*
 * Checks, through a real form, how SettingTab lays out its editors, loads each kind from the INI
 * file, filters keys and writes every change back, and how NativeMethods handles missing or bad
 * values. xUnit creates a new instance for each test, so each test gets a fresh form, tab and
 * temporary file, which Dispose removes along with any culture change. Editors are added before
 * Show writes the file and shows the form. Each later edit is checked by reading Lines straight
 * away.
 */
namespace CompactHelper.Forms.Tests
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// Each test binds a SettingTab on a real form to its own temporary INI file, raises Shown
    /// by showing the form, acts on the editors as a user would and reads the file back.
    /// </summary>
    public sealed class SettingTabTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can undo the switch to de-DE; otherwise later tests would read and write
        /// numbers with a comma.
        /// </summary>
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        /// <summary>
        /// GetTempFileName creates the file empty, so it exists before any test writes to it.
        /// </summary>
        private readonly string _fileName = Path.GetTempFileName();
        private readonly Form _form = new Form();
        private readonly SettingTab _tab;

        public SettingTabTests()
        {
            // The layout test depends on the 3: after the third row, the next label moves to a new
            // column.
            _tab = new SettingTab("Test", _form, _fileName, 3);
            var tabControl = new TabControl();
            tabControl.TabPages.Add(_tab);
            _form.Controls.Add(tabControl);
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
            _form.Dispose();
            File.Delete(_fileName);
        }

        private string[] Lines => File.ReadAllLines(_fileName);

        private void Show(params string[] lines)
        {
            File.WriteAllLines(_fileName, lines);
            _form.Show();
            // Shown comes through a queued message, so pending messages are processed here to let
            // the editors load before any assertion.
            Application.DoEvents();
        }

        /// <summary>Raises KeyPress through the control's own OnKeyPress; true when the key is blocked.</summary>
        private static bool Press(Control control, char keyChar)
        {
            var e = new KeyPressEventArgs(keyChar);
            // OnKeyPress is protected, so reflection calls it to run the KeyPress handlers without
            // a real key.
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
            return e.Handled;
        }

        /// <summary>
        /// The track bar's value box is the control added right after it in the tab.
        /// </summary>
        private TextBox ValueBox(TrackBar trackBar) => (TextBox)_tab.Controls[_tab.Controls.IndexOf(trackBar) + 1];

        [Fact]
        public void EditorsFollowEachOtherOnARowAndWrapIntoTheNextColumn()
        {
            Label label = _tab.AddLabel("Name");
            TextBox textBox = _tab.AddTextBox("S", "Name", typeof(string));
            // Controls on a row are placed 2 pixels apart.
            Assert.Equal(label.Right + 2, textBox.Left);

            _tab.NewLine();
            TrackBar trackBar = _tab.AddTrackBar("S", "Bar", 0, 10, 1);
            Label after = _tab.AddLabel("After");
            Assert.Equal(ValueBox(trackBar).Right + 2, after.Left);

            _tab.NewLine();
            // The warning on the third row starts at x 0, at y 55.
            Assert.Equal(new Point(0, 55), _tab.AddWarning("Careful").Location);

            _tab.NewLine();
            // The third NewLine fills the three rows, so the next label starts a column at x 280,
            // back at the top row's y of 7.
            Assert.Equal(new Point(280, 7), _tab.AddLabel("Next").Location);
        }

        [Fact]
        public void CheckBoxLoadsAndStoresItsKey()
        {
            CheckBox checkBox = _tab.AddCheckBox("Enabled", "Main", "Enabled", "Turns it on");
            Show("[Main]", "Enabled=True");
            Assert.True(checkBox.Checked);

            checkBox.Checked = false;
            // Unchecking writes at once, and the file keeps only its two lines.
            Assert.Equal(new[] { "[Main]", "Enabled=False" }, Lines);
        }

        [Fact]
        public void TextBoxesLoadStoredTextAndStoreWhatIsTyped()
        {
            TextBox intBox = _tab.AddTextBox("T", "Int", typeof(int));
            TextBox floatBox = _tab.AddTextBox("T", "Float", typeof(float));
            TextBox byteBox = _tab.AddTextBox("T", "Byte", typeof(byte));
            TextBox stringBox = _tab.AddTextBox("T", "Text", typeof(string));
            Show("[T]", "Int=42", "Float=1.5", "Byte=7", "Text=hello");
            Assert.Equal(new[] { "42", "1.5", "7", "hello" }, new[] { intBox.Text, floatBox.Text, byteBox.Text, stringBox.Text });

            intBox.Text = "123";
            floatBox.Text = "2.25";
            byteBox.Text = "255";
            stringBox.Text = "world";
            Assert.Equal(new[] { "[T]", "Int=123", "Float=2.25", "Byte=255", "Text=world" }, Lines);

            intBox.Text = string.Empty;
            floatBox.Text = string.Empty;
            byteBox.Text = "256";
            // Text that does not convert stores 0: empty int and float boxes, and 256, which
            // overflows a byte. The string key is left alone.
            Assert.Equal(new[] { "[T]", "Int=0", "Float=0", "Byte=0", "Text=world" }, Lines);

            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            floatBox.Text = "2.25";
            // The stored text uses the current culture's comma, while the typed point is still
            // read as the decimal point.
            Assert.Equal("Float=2,25", Lines[2]);
        }

        [Fact]
        public void KeyboardFilterLetsThroughDigitsBackspaceAndOneDecimalPoint()
        {
            TextBox intBox = _tab.AddTextBox("T", "Int", typeof(int));
            TextBox floatBox = _tab.AddTextBox("T", "Float", typeof(float));
            TextBox byteBox = _tab.AddTextBox("T", "Byte", typeof(byte));
            TrackBar trackBar = _tab.AddTrackBar("T", "Bar", 0, 10, 0.5F);

            Assert.False(Press(intBox, '5'));
            // (char)8 is backspace, which must pass so the user can delete.
            Assert.False(Press(intBox, (char)8));
            Assert.True(Press(intBox, '.'));
            Assert.True(Press(byteBox, 'a'));
            Assert.False(Press(floatBox, '.'));
            // A minus sign is blocked even for a float.
            Assert.True(Press(floatBox, '-'));
            floatBox.Text = "1.5";
            // Once the text holds a point, a second one is blocked.
            Assert.True(Press(floatBox, '.'));
            // A track bar with a 0.5 step lets a decimal point through in its value box.
            Assert.False(Press(ValueBox(trackBar), '.'));
            Assert.True(Press(ValueBox(trackBar), 'x'));
        }

        [Fact]
        public void ComboBoxStoresTheOptionAtTheChosenIndex()
        {
            ComboBox comboBox = _tab.AddComboBox(new[] { "lo", "mid", "hi" }, new[] { "Low", "Medium", "High" }, "C", "Level");
            Show("[C]", "Level=hi");
            Assert.Equal("High", comboBox.Text);

            comboBox.SelectedIndex = 0;
            Assert.Equal(new[] { "[C]", "Level=lo" }, Lines);
        }

        [Fact]
        public void ComboBoxKeepsItsSelectionWhenTheStoredValueMatchesNoOption()
        {
            ComboBox comboBox = _tab.AddComboBox(new[] { "lo", "mid", "hi" }, new[] { "Low", "Medium", "High" }, "C", "Level");
            comboBox.SelectedIndex = 1;
            Show("[C]", "Level=unknown");
            // Level=unknown matches no option, so the earlier choice of index 1 stays.
            Assert.Equal(1, comboBox.SelectedIndex);
        }

        [Fact]
        public void TrackBarStoresItsValueInWholeStepsOrHundredths()
        {
            TrackBar whole = _tab.AddTrackBar("B", "Whole", 0, 20, 1);
            TrackBar hundredths = _tab.AddTrackBar("B", "Half", 0, 10, 0.5F);
            Show("[B]", "Whole=5", "Half=1.5");
            // A step of 1 keeps raw values, while the 0.5-step bar reads 1.5 as 150 hundredths.
            Assert.Equal(new[] { 5, 150 }, new[] { whole.Value, hundredths.Value });

            whole.Value = 12;
            hundredths.Value = 250;
            // The value 250 is written back as 2.5 and shown as 2.5 in the value box.
            Assert.Equal(new[] { "[B]", "Whole=12", "Half=2.5" }, Lines);
            Assert.Equal("2.5", ValueBox(hundredths).Text);

            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            ValueBox(hundredths).Text = "1.5";
            // Even under de-DE, a typed "1.5" becomes 150.
            Assert.Equal(150, hundredths.Value);
        }

        [Fact]
        public void TrackBarClampsTypedAndStoredValuesToItsRange()
        {
            TrackBar whole = _tab.AddTrackBar("B", "Whole", 0, 20, 1);
            TrackBar hundredths = _tab.AddTrackBar("B", "Half", 0, 10, 0.5F);
            Show("[B]", "Whole=99", "Half=-3");
            // 99 is clamped to the maximum of 20, and -3 to the minimum of 0.
            Assert.Equal(new[] { 20, 0 }, new[] { whole.Value, hundredths.Value });

            ValueBox(whole).Text = "-5";
            ValueBox(hundredths).Text = "12";
            // Typed 12 is clamped to the maximum of 10, which is 1000 in hundredths.
            Assert.Equal(new[] { 0, 1000 }, new[] { whole.Value, hundredths.Value });
            Assert.Equal(new[] { "0", "10" }, new[] { ValueBox(whole).Text, ValueBox(hundredths).Text });
            Assert.Equal(new[] { "[B]", "Whole=0", "Half=10" }, Lines);
        }

        [Fact]
        public void StoringAKeyReplacesItsLineOrAddsItToItsSection()
        {
            CheckBox first = _tab.AddCheckBox("A", "A", "Flag");
            CheckBox third = _tab.AddCheckBox("C", "C", "Flag");
            // Flag=True sits under [B], so it is not read for [A].
            Show("[A]", "Other=1", string.Empty, "[B]", "Flag=True");
            Assert.False(first.Checked);

            first.Checked = true;
            first.Checked = false;
            third.Checked = true;
            // [A] has no Flag, so it goes after Other=1, its last non-blank line, ahead of the
            // blank line. The second change then replaces that line. [C] is missing, so its header
            // and key are added at the end.
            Assert.Equal(new[] { "[A]", "Other=1", "Flag=False", string.Empty, "[B]", "Flag=True", "[C]", "Flag=True" }, Lines);
        }

        [Fact]
        public void MissingOrUnconvertibleSettingsGiveTheDefault()
        {
            File.Delete(_fileName);
            // With no file, the default comes back.
            Assert.Equal(1.5F, (float)NativeMethods.GetSetting("A", "Size", _fileName, typeof(float), 1.5F));

            File.WriteAllLines(_fileName, new[] { "[A]", "Size=abc", "Flag=True" });
            // "abc" does not convert to float, so the default is returned.
            Assert.Equal(1.5F, (float)NativeMethods.GetSetting("A", "Size", _fileName, typeof(float), 1.5F));
            Assert.Equal(1.5F, (float)NativeMethods.GetSetting("A", "Missing", _fileName, typeof(float), 1.5F));
            // Section [B] is absent, so the default false comes back.
            Assert.False((bool)NativeMethods.GetSetting("B", "Flag", _fileName, typeof(bool), false));
            Assert.True((bool)NativeMethods.GetSetting("A", "Flag", _fileName, typeof(bool), false));
        }
    }
}
