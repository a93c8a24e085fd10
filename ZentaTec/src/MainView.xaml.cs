/*
 * Code-behind for the main window: it loads the XAML, and the Exit click handler closes the
 * window.
 */
using System.Windows;

namespace ZentaTec
{
    /// <summary>
    /// Logique d'interaction pour MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
