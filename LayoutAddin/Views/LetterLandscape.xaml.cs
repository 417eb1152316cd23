/*
 * Code-behind for the LetterLandscape view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace LayoutAddinViews
{
    public partial class LetterLandscape : UserControl
    {
        public LetterLandscape()
        {
            InitializeComponent();
        }
    }
}
