/*
 * A user control for attachments whose constructor loads its XAML layout.
 */
using System.Windows.Controls;

namespace QueryAddinViews
{
    public partial class AttachmentDialog : UserControl
    {
        public AttachmentDialog()
        {
            InitializeComponent();
        }
    }
}
