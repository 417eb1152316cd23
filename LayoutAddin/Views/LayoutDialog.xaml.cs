/*
 * Code-behind for the LayoutDialog view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace LayoutAddinViews
{
    public partial class LayoutDialog : UserControl
    {
        public LayoutDialog()
        {
            InitializeComponent();
        }
    }
}
