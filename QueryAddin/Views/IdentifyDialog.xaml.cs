/*
 * A user control for identify results whose constructor loads its XAML layout.
 */
using System.Windows.Controls;

namespace QueryAddinViews
{
    public partial class IdentifyDialog : UserControl
    {
        public IdentifyDialog()
        {
            InitializeComponent();
        }
    }
}
