/*
 * Code-behind for the GPSDialog view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace NavAddinViews
{
    public partial class GPSDialog : UserControl
    {
        public GPSDialog()
        {
            InitializeComponent();
        }
    }
}
