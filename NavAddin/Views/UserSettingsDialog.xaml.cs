/*
 * Code-behind for the UserSettingsDialog view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace NavAddinViews
{
    public partial class UserSettingsDialog : UserControl
    {
        public UserSettingsDialog()
        {
            InitializeComponent();
        }
    }
}
