/*
 * A user control for text whose constructor loads its XAML layout.
 */
using System.Windows.Controls;

namespace QueryAddinViews
{
    public partial class TextDialog : UserControl
    {
        public TextDialog()
        {
            InitializeComponent();
        }
    }
}
