using System.Windows;
using System.Windows.Controls;
using Zenleren.BraraRio.Installer.Library.Support;

namespace Zenleren.BraraRio.Installer.Views
{
    /// <summary>
    /// Interaction logic for OfflineWindow.xaml
    /// </summary>
    public partial class OfflineWindow : UserControl
    {
        private Logger logger;

        public OfflineWindow()
        {
            InitializeComponent();
            // The logger is a shared instance fetched once here and reused by the close handler.
            logger = Logger.GetInstance();
        }

        /// <summary>
        /// Handler for the Close event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            logger.Info("OfflineWindow::Close");
            // Shutdown ends the whole application, not just this control, so closing the offline
            // screen exits the installer.
            Application.Current.Shutdown();
        }
    }
}
