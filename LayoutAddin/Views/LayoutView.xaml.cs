/*
 * Code-behind for the LayoutView view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace LayoutAddinViews
{
    public partial class LayoutView : UserControl
    {
        public LayoutView()
        {
            InitializeComponent();
        }
    }
}
