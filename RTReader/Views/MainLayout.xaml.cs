using System.Windows.Controls;

namespace MainViews
{
    /// <summary>
    /// The main layout: toolbar, status bar, child items and the map. It binds MainLayoutModel.
    /// </summary>
    public partial class MainLayout : UserControl
    {
        public MainLayout()
        {
            InitializeComponent();
        }
    }
}
