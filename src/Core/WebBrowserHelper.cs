/*
 * Bridges the hosted web page and the installer: the page calls the public methods through
 * window.external and they forward to InstallerAdapter, while the event methods queue calls to the
 * page's script functions. Attach must run before the event methods, which go through the attached
 * browser.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace Zenleren.BraraRio.Installer.Core
{
    /// <summary>
    /// The page's window.external: forwards the page's calls to InstallerAdapter, and calls the
    /// page's script functions for the installer's events on the UI thread.
    /// </summary>
    [ComVisible(true)]
    public class WebBrowserHelper
    {
        private static readonly WebBrowserHelper Instance = new WebBrowserHelper();

        private WebBrowser browser;

        private WebBrowserHelper()
        {
        }

        public static WebBrowserHelper GetInstance()
        {
            return Instance;
        }

        public void Attach(WebBrowser webBrowser)
        {
            browser = webBrowser;
            // WebBrowser requires a COM-visible object here, hence the class attribute.
            browser.ObjectForScripting = this;
        }

        public void CheckConfiguration()
        {
            InstallerAdapter.CheckConfiguration();
        }

        public void DownloadAndInstallDependencies()
        {
            InstallerAdapter.DownloadAndInstallDependencies();
        }

        public void StartInstallation()
        {
            InstallerAdapter.StartInstallation();
        }

        public void Cancel()
        {
            InstallerAdapter.Cancel();
        }

        public void Finish()
        {
            InstallerAdapter.Finish();
        }

        public void Reboot()
        {
            InstallerAdapter.Reboot();
        }

        public void DownloadRetry()
        {
            InvokeScript("DownloadRetry");
        }

        /// <summary>
        /// Only the overall percent reaches the page; cab number and count are dropped.
        /// </summary>
        public void ShowDownloadProgress(long[] results)
        {
            // JScript takes no 64-bit integers.
            InvokeScript("ShowDownloadProgress", (int)results[0]);
        }

        public void ProcessError(int error)
        {
            InvokeScript("ProcessError", error);
        }

        public void DownloadCompleted()
        {
            InvokeScript("DownloadCompleted");
        }

        public void InstallationCompleted()
        {
            InvokeScript("InstallationCompleted");
        }

        private void InvokeScript(string function, params object[] args)
        {
            // BeginInvoke queues the call on the browser's UI thread without waiting, since the
            // installer raises events from worker tasks.
            browser.Dispatcher.BeginInvoke(new Action(() => browser.InvokeScript(function, args)));
        }
    }
}
