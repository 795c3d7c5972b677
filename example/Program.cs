/*
 * Builds one settings window: a form holding a TabControl whose single SettingTab gets its editors
 * row by row, with NewLine closing each row. Each editor is bound to a section and key of the INI
 * file. Application.Run then shows the form and runs its message loop.
 */
namespace CompactHelper.Example
{
    using System;
    using System.Windows.Forms;
    using CompactHelper.Forms;

    internal static class Program
    {
        /// <summary>
        /// Opens one form with a SettingTab bound to the file named by the first argument
        /// (settings.ini in the current folder when none is given).
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            var form = new Form { Text = "Settings", Width = 820, Height = 240 };
            var tab = new SettingTab("General", form, (args.Length > 0) ? args[0] : "settings.ini", 6);
            var tabControl = new TabControl { Dock = DockStyle.Fill };
            tabControl.TabPages.Add(tab);
            form.Controls.Add(tabControl);

            tab.AddLabel("Retries", "How often to try again");
            tab.AddTextBox("Numbers", "Retries", typeof(int));
            tab.NewLine();
            tab.AddLabel("Scale");
            tab.AddTextBox("Numbers", "Scale", typeof(float));
            tab.NewLine();
            tab.AddLabel("Opacity");
            tab.AddTextBox("Numbers", "Opacity", typeof(byte));
            tab.NewLine();
            tab.AddCheckBox("Start minimized", "Window", "StartMinimized", "Open the window minimized");
            tab.NewLine();
            tab.AddLabel("Quality");
            // The first array holds the values written to the file and the second the texts shown
            // in the list, matched by index. Choosing "Balanced" stores Quality=medium.
            tab.AddComboBox(new[] { "low", "medium", "high" }, new[] { "Fast", "Balanced", "Best" }, "Window", "Quality");
            tab.NewLine();
            tab.AddLabel("Volume");
            tab.AddTrackBar("Sound", "Volume", 0, 100, 5);
            tab.NewLine();
            tab.AddLabel("Speed");
            // With a 0.5 step, the tests show the TrackBar counting in hundredths. This 0 to 10
            // range becomes track values 0 to 1000, and a value of 150 is stored as 1.5.
            tab.AddTrackBar("Sound", "Speed", 0, 10, 0.5F);
            tab.NewLine();
            tab.AddLabel("User name");
            tab.AddTextBox("User", "Name", typeof(string));
            tab.NewLine();
            tab.AddWarning("Every change is saved at once.");

            // Showing the form raises Shown, which is when the tests expect stored values to reach
            // the editors.
            Application.Run(form);
        }
    }
}
