/*
 * Decides once, when the window is built, between the offline view and the installer page hosted
 * in the browser.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using Zenleren.BraraRio.Installer.Core;
using Zenleren.BraraRio.Installer.Views;

namespace Zenleren.BraraRio.Installer
{
    /// <summary>
    /// Shows the installer page, or OfflineWindow when there is no network.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                Root.Children.Clear();
                Root.Children.Add(new OfflineWindow());
                return;
            }
            // The helper is attached before navigation starts, and the page is loaded from the
            // Views folder next to the executable.
            WebBrowserHelper.GetInstance().Attach(Browser);
            Browser.Navigate(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Views", "installer.html")));
        }
    }
}
