/*
 * Code-behind for the TOC view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace NavAddinViews
{
    public partial class TOC : UserControl
    {
        public TOC()
        {
            InitializeComponent();
        }
    }
}
