using System.Windows.Controls;

namespace InstallerLogic
{
    /// <summary>
    /// Busy indicator shown while something loads.
    /// </summary>
    public class Throbber : UserControl
    {
        public Throbber()
        {
            Content = new ProgressBar { IsIndeterminate = true, Width = 120, Height = 10 };
        }
    }
}
