/*
 * A user control for measuring whose constructor loads its XAML layout.
 */
using System.Windows.Controls;

namespace QueryAddinViews
{
    public partial class MeasureDialog : UserControl
    {
        public MeasureDialog()
        {
            InitializeComponent();
        }
    }
}
