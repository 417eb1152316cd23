/*
 * Code-behind for the main window; it only loads the window's XAML markup.
 */
using System.Windows;

namespace RTReader
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
