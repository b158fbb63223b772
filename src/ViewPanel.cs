using System.Windows.Controls;

namespace InstallerLogic
{
    /// <summary>
    /// Родительский UserControl
    /// </summary>
    public class ViewPanel : UserControl
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ViewPanel() : base()
        {
        }
    }
}
