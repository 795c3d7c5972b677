namespace CompactHelper
{
    using System.Windows.Forms;

    public static class ExtControl
    {
        /// <summary>
        /// Shows description, headed by title, when the pointer rests on control. An empty
        /// description shows no tip.
        /// </summary>
        public static void AddTooltip(Control control, string title, string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return;
            }

            var toolTip = new ToolTip { ToolTipTitle = title };
            toolTip.SetToolTip(control, description);
        }
    }
}
