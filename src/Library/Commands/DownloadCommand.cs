/*
 * Downloads every cab in list order on a background task, retrying failed ones, then extracts the
 * cabs not in the partner list. Any failure stops the run with ErrorOnDownload; success ends with
 * a DownloadCompleted step. Cancel sets a flag read by the retry loop and aborts the WebClient of
 * the attempt in progress, and a cancelled run stops without an error event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Zenleren.BraraRio.Installer.Library.Core;
using Zenleren.BraraRio.Installer.Library.Support.XMLCabHelpers;

namespace Zenleren.BraraRio.Installer.Library.Commands
{
    /// <summary>
    /// Downloads the cabs into the working directory and extracts all but the partner cabs,
    /// which InstallCommand extracts. Progress goes out as Download steps carrying
    /// { overall percent, cab number, cab count }.
    /// </summary>
    internal class DownloadCommand : AbstractCommand
    {
        private readonly IList<CabComponent> cabList;
        private readonly IList<CabComponent> partnerCabList;
        /// <summary>
        /// Written by Cancel on the caller's thread and read on the download task.
        /// </summary>
        private volatile bool cancelled;
        /// <summary>
        /// The current attempt's client, replaced per attempt, so Cancel can abort the transfer.
        /// </summary>
        private WebClient client;

        public DownloadCommand(InstallerConfiguration installerConfiguration, IList<CabComponent> cabList, IList<CabComponent> partnerCabList)
            : base(installerConfiguration)
        {
            this.cabList = cabList;
            this.partnerCabList = partnerCabList;
        }

        public override bool Execute()
        {
            logger.Info("DownloadCommand::Execute");
            // Returns at once; the outcome arrives only through events.
            asyncTask = Task.Factory.StartNew(StartDownload);
            return true;
        }

        private void StartDownload()
        {
            Directory.CreateDirectory(configuration.WorkingDirectory);
            for (int i = 0; i < cabList.Count; i++)
            {
                if (!DownloadCab(cabList[i], i))
                {
                    // A cancelled download ends silently, with neither error nor completion.
                    if (!cancelled)
                    {
                        OnErrorHandler(new InstallerErrorEventArgs(InstallerError.ErrorOnDownload));
                    }
                    return;
                }
            }
            // Except compares CabComponent by its equality, and InstallerManager passes the same
            // objects in both lists.
            foreach (CabComponent cab in cabList.Except(partnerCabList))
            {
                if (!ExtractCabHelper.ExtractCab(cab, configuration.WorkingDirectory))
                {
                    OnErrorHandler(new InstallerErrorEventArgs(InstallerError.ErrorOnDownload));
                    return;
                }
            }
            OnStepChangedHandler(new WorkFlowStepEventArgs(WorkFlowStep.DownloadCompleted, null));
        }

        /// <summary>
        /// Tries the cab once and then up to DownloadRetries more times, raising DownloadRetry
        /// before each retry. False when every try failed or the download was cancelled.
        /// </summary>
        private bool DownloadCab(CabComponent cab, int index)
        {
            // With DownloadRetries set to 2, attempts 0, 1 and 2 run: three tries and two
            // DownloadRetry steps before giving up.
            for (int attempt = 0; !cancelled; attempt++)
            {
                try
                {
                    using (client = new WebClient())
                    {
                        // Overall percent gives each cab an equal share: cab index 2 of 5 at 40%
                        // gives (200 + 40) / 5 = 48.
                        client.DownloadProgressChanged += (sender, e) => OnStepChangedHandler(new WorkFlowStepEventArgs(WorkFlowStep.Download,
                            new long[] { (index * 100L + e.ProgressPercentage) / cabList.Count, index + 1, cabList.Count }));
                        // Wait blocks the task; a failed or cancelled transfer surfaces as an
                        // exception here.
                        client.DownloadFileTaskAsync(cab.url, ExtractCabHelper.GetCabPath(cab, configuration.WorkingDirectory)).Wait();
                    }
                    logger.Info("DownloadCommand::Downloaded " + cab.url);
                    return true;
                }
                catch (Exception ex)
                {
                    logger.Error("DownloadCommand::Error downloading " + cab.url + ": " + ex.GetBaseException().Message);
                    if (cancelled || attempt >= Properties.Settings.Default.DownloadRetries)
                    {
                        return false;
                    }
                    OnStepChangedHandler(new WorkFlowStepEventArgs(WorkFlowStep.DownloadRetry, null));
                }
            }
            return false;
        }

        public override void Cancel()
        {
            cancelled = true;
            // Read once into a local so the null check and the call see the same client.
            WebClient current = client;
            if (current != null)
            {
                current.CancelAsync();
            }
        }
    }
}
