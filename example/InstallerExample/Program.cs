/*
 * Runs the installer workflow from the command line, printing every event InstallerAPI raises.
 * Handlers are subscribed first; Main then calls CheckConfiguration,
 * DownloadAndInstallDependencies, StartInstallation and Finish in turn, blocking between steps on
 * one AutoResetEvent that the completion, error and cancel handlers set. After each wait, the
 * shared failed flag decides whether to exit with 1.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using Zenleren.BraraRio.Installer.Library;
using Zenleren.BraraRio.Installer.Library.Core;
using Zenleren.BraraRio.Installer.Library.Support;

namespace InstallerExample
{
    /// <summary>
    /// Drives InstallerAPI the way the program's InstallerAdapter does, printing each event:
    /// check configuration, download, install, finish. "InstallerExample cancel" cancels the
    /// download at its first progress event instead.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            bool cancel = args.Contains("cancel");
            bool failed = false;
            // Each WaitOne consumes one Set; the download reports from its own task, so Main
            // blocks here rather than polling.
            AutoResetEvent done = new AutoResetEvent(false);
            InstallerAPI installerApi = new InstallerAPI(new NameValueCollection(), InstallerConfigurationMode.EMBEDDED_CONFIGURATION);
            installerApi.onStepChangedEvent += step => Console.WriteLine("step: " + step);
            installerApi.onErrorEvent += error =>
            {
                Console.WriteLine("error: " + error.Error + " (" + (int)error.Error + ") at step " + error.Step);
                failed = true;
                done.Set();
            };
            installerApi.onDownloadCompletedEvent += () => { Console.WriteLine("download completed"); done.Set(); };
            installerApi.onInstallationCompletedEvent += () =>
            {
                Console.WriteLine("installation completed");
                string keeperPath = Path.Combine(RegistryHelper.GetInstance().GetPBInstallationPath(), "Application\\brarario.exe");
                if (File.Exists(keeperPath))
                {
                    Win32Utility.StartProcessAsUser(keeperPath, "--msie-settings-configure");
                }
                done.Set();
            };
            installerApi.onProgressChangedEvent += results =>
            {
                // For the second of four cabs at 50% this prints 37% (cab 2 of 4), from (1 * 100 +
                // 50) / 4 with integer division.
                Console.WriteLine("progress: " + results[0] + "% (cab " + results[1] + " of " + results[2] + ")");
                // Cancel only while the step is not yet Cancelled, so later progress events do not
                // cancel again.
                if (cancel && installerApi.GetCurrentStep() != WorkFlowStep.Cancelled)
                {
                    installerApi.Cancel();
                    Console.WriteLine("cancel: step is now " + installerApi.GetCurrentStep());
                    done.Set();
                }
            };

            installerApi.CheckConfiguration();
            if (failed)
            {
                return 1;
            }
            Console.WriteLine("cabs to download: " + string.Join(", ", installerApi.GetListOfCabsToDownload().Select(cab => cab.name)));

            installerApi.DownloadAndInstallDependencies(false);
            done.WaitOne();
            if (cancel)
            {
                // After a cancel, only an error or completion event sets done again; three seconds
                // without one count as a stopped download.
                bool more = done.WaitOne(3000);
                Console.WriteLine(more ? "the download went on after Cancel" : "the download stopped: no event in the 3 s after Cancel");
                return more ? 1 : 0;
            }
            if (failed)
            {
                return 1;
            }

            // Failures to stop a service are only logged, so installation starts regardless.
            InstallerUtils.StopWindowsService("BraraRio");
            InstallerUtils.StopWindowsService("IntelBCAsvc");
            installerApi.StartInstallation();
            done.WaitOne();
            if (failed)
            {
                return 1;
            }

            // Finish runs only when the dashboard executable exists and started; the exit code is
            // 0 either way.
            if (InstallerUtils.RunDashboard())
            {
                installerApi.Finish();
                Console.WriteLine("finished: dashboard started");
            }
            return 0;
        }
    }
}
