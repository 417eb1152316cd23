/*
 * Code-behind for the main window; it loads the window's XAML markup and hands the window's
 * closing to its model's "Close" command.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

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

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ((DataContext as MainWindowModel)?.Command as ICommand)?.Execute("Close");
        }
    }
}
