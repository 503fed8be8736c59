/*
 * Installs a product on a background task by running external installer executables in a fixed
 * order. The collectives listed in the product's install ini go first, then the dependency cabs
 * given to the constructor, then the product itself, then a verifier run and a two-step snapshot
 * by the update executable. Each step returns a bool, and RunInstallation stops at the first
 * false; it reverts the installed infs only when the product step succeeded but verification or
 * the snapshot failed. Listeners get progress through OnStepChangedHandler and OnErrorHandler, and
 * failures are also posted through configuration.MixPanel. ExecuteMcInstCommand launches processes
 * and reports its own failures, while RunExternalCommand only waits and hands back the exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using Zenleren.BraraRio.Installer.Library.Core;
using Zenleren.BraraRio.Installer.Library.Support;
using System.Security.Permissions;

using System.Runtime.ExceptionServices;
using System.Security;
using Zenleren.BraraRio.Installer.Library.Support.XMLCabHelpers;

namespace Zenleren.BraraRio.Installer.Library.Commands
{
    /// <summary>
    /// Execute returns at once. The outcome comes later, from the worker task, as a PostInstall
    /// step change on success or an ErrorOnInstallation error otherwise.
    /// </summary>
    internal class InstallCommand : AbstractCommand
    {
        //600.000 miliseconds = 10 minutes
        private const int TIMEOUT = 10*60*1000;
        //1200.000 miliseconds = 20 minutes
        private const int MAXTIMEOUT = 20 * 60 * 1000;

        /// <summary>
        /// This is the settings value with ".exe" added. Callers pass a directory and this name is
        /// joined to it. With the bundled default, the command becomes
        /// WorkingDirectory\CollectivePath\DefaultInstallCommand\DefaultInstallCommand.exe, because
        /// the default directory itself ends in the settings name without the extension.
        /// </summary>
        private static readonly String DEFAULT_COMMAND_NAME = Properties.Settings.Default.DefaultInstallCommand + ".exe";
        /// <summary>
        /// Joined to the update manager installation path from RegistryHelper in CreateSnapshot,
        /// for both snapshot runs.
        /// </summary>
        private static readonly String DEFAULT_UPDATE_COMMAND_NAME = Properties.Settings.Default.DefaultUpdateCommand + ".exe";
        /// <summary>
        /// Used exactly as the setting gives it, with no extension added. VerifyInstallation joins
        /// it to the installation path read from RegistryHelper.
        /// </summary>
        private static readonly string VERIFY_INSTALLER_COMMAND_NAME = Properties.Settings.Default.VerifyInstallerExe;
        
        /// <summary>
        /// Static, so all instances share it. Each constructor call replaces it, and
        /// InstallingDependencies in any instance iterates whichever list was stored last. A null
        /// list throws inside InstallingDependencies' try block, which reports it as a dependency
        /// failure.
        /// </summary>
        static IList<CabComponent> cabDependencyList;

        public InstallCommand(InstallerConfiguration installerConfiguration, IList<CabComponent> cabList)
            : base(installerConfiguration)
        {
            // Stored statically rather than per instance, so a later construction changes what an
            // earlier instance installs if it has not reached the dependency step yet.
            InstallCommand.cabDependencyList = cabList;

        }

        /// <summary>
        /// The return value does not reflect the installation result, which is known only when the
        /// task finishes.
        /// </summary>
        public override bool Execute()
        {
            logger.Info("InstallCommand::Execute");
            // The task is kept in base.asyncTask. All later steps, events and process waits run on
            // that thread pool task, not on the caller's thread.
            base.asyncTask = Task.Factory.StartNew(StartInstallation);
            return true;
        }

        private void StartInstallation()
        {
           
            // The analytics completion post is sent before the PostInstall step change, so a
            // listener reacting to that step sees the event already posted.
            if (RunInstallation())
            {
                base.configuration.MixPanel.PostCompletedInstallationSuccessfully();
                OnStepChangedHandler(new WorkFlowStepEventArgs(WorkFlowStep.PostInstall, null));
            }
            else
            {
                
                // Every failure inside RunInstallation maps to the same ErrorOnInstallation code.
                // The specific cause is only in the log and in the interruption events each step
                // has already posted.
                OnErrorHandler(new InstallerErrorEventArgs(InstallerError.ErrorOnInstallation));
            }
     
        }

        /// <summary>
        /// The steps are nested so each runs only if all earlier ones succeeded. The product ini it
        /// reads is WorkingDirectory\AppsPath\ProductCode\InstallIniFileName, and both the
        /// collectives step and the product step read from it.
        /// </summary>
        private bool RunInstallation()
        {
            bool status = false;

            // start install 
            ConfigFileHelper inifile = new ConfigFileHelper(Path.Combine(configuration.WorkingDirectory, Properties.Settings.Default.AppsPath, configuration.ProductCode, Properties.Settings.Default.InstallIniFileName));
            // Collectives come first because the dependency and product steps run the install
            // command from the path RegistryHelper reports, which a collective run may have set
            // up.
            if (InstallingCollectivesEx(inifile))
            {
                if (InstallingDependencies())
                {
                    if (InstallingProduct(inifile))
                    {
                        // Filled by VerifyInstallation: -1 when the verifier is missing, -2 when
                        // it did not finish, otherwise its exit code. For example, a verifier
                        // exiting with 3 leaves 3 here and the posted event carries "3".
                        int verificationFailureExitCode = 0;
                        bool verificationSucceeded = VerifyInstallation(ref verificationFailureExitCode);
                        if (verificationSucceeded)
                        {
                            // The snapshot is taken only after verification passes, so a failed
                            // verification never produces a snapshot.
                            if (CreateSnapshot())
                            {
                                status = true;
                            }
                            else
                            {
                                logger.Error("RunInstallation::Error on Creating Snapshot");
                            }
                        }
                        else {

                            // Verifier exit codes are logged here because VerifyInstallation posts
                            // nothing to analytics itself.
                            logger.Error("RunInstallation::Installer verification failed with error code : " + verificationFailureExitCode);


                        }
                        // Reached only after the product step succeeded, so status is false here
                        // exactly when verification or snapshot creation failed. Failures in
                        // earlier steps never trigger RevertInstallation.
                        if (!status)
                        {
                            // The revert runs before the verification event is posted. Its per-inf
                            // results are only logged and do not change the returned status.
                            RevertInstallation();
                            // Snapshot failures are not posted here because CreateSnapshot posts
                            // its own error_snapshot_creation event. Only verification failures
                            // need reporting at this level.
                            if (!verificationSucceeded)
                            {
                                StringBuilder messageBuilder = new StringBuilder();
                                messageBuilder.Append("There was a problem verifying the installation");
                                // The same text is sent as both the short and the detailed
                                // message. The exit code slot carries -1, -2 or the verifier's
                                // code as described at the declaration.
                                base.configuration.MixPanel.PostInstallationInterrupted("error_verification_failed", "stub_installation_progress", verificationFailureExitCode.ToString(), messageBuilder.ToString(), messageBuilder.ToString(), "verifier", "", "", "");
                            }
                        }
                    }
                    else
                    {
                        logger.Error("RunInstallation::Error Installing the Product");
                    }
                }
                else
                {
                    logger.Error("RunInstallation::Error Installing Dependencies");
                }
            }
            else
            {
                logger.Error("RunInstallation::Error Installing Collectives");
            }

            // end install
            return (status);
        }

       
        //new collectives ini method
        private bool InstallingCollectivesEx(ConfigFileHelper iniFile)
        {
            // Installs each collective listed under the collective key of the product ini, in list
            // order. A collective is run only when its ini version compares as newer than the
            // matching installed version, and the method returns false on the first missing ini or
            // failed run.
            logger.Info("InstallCommand::Start Collectives Installation");
            OnStepChangedHandler(new WorkFlowStepEventArgs(WorkFlowStep.CollectivesInstallation, null));
            bool status = true;
            string componentExistance = string.Empty;
            string mixPanelComponentVersion = string.Empty;
            // Stays "NA" when the registry has no Version under the McInst InstallSettings key. It
            // is the installed version compared against the Mcinst collective.
            String collectiveExistingVersion = "NA";
            // Stays "NA" when the registry has no Version under the UPDMGR InstallSettings key.
            // Every collective other than Mcinst is compared against this value.
            String mcInstallationVersion = "NA";
            string collectiveVersion = string.Empty;
            bool IsMcInst = false;
            bool isFileExists = true;
            try
            {
                // Empty entries are dropped, so "Mcinst,,Update_Manager," yields two collectives,
                // processed in that order.
                string[] collectives = iniFile.GetValue(Properties.Settings.Default.IniGeneralSection, Properties.Settings.Default.IniCollectiveKey).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // This is a directory, not the executable. ExecuteMcInstCommand appends
                // DEFAULT_COMMAND_NAME to it.
                string installCommandDefaultPath = Path.Combine(configuration.WorkingDirectory, Properties.Settings.Default.CollectivePath, Properties.Settings.Default.DefaultInstallCommand);
                //Get exisitng Mcinst version
                if (RegistryHelper.GetInstance().GetRegValue("SOFTWARE\\ZenleRen\\McInst\\InstallSettings", "Version", false) != null)
                {
                    // The registry is read twice, once for the null test and once for the value. A
                    // non-string value turns into null through "as", which later makes the version
                    // comparison return -1 and forces the install.
                    collectiveExistingVersion = RegistryHelper.GetInstance().GetRegValue("SOFTWARE\\ZenleRen\\McInst\\InstallSettings", "Version", false) as String;
                }
                //Get exisitng UPD version
                if (RegistryHelper.GetInstance().GetRegValue("SOFTWARE\\ZenleRen\\UPDMGR\\InstallSettings", "Version", false) != null)
                {
                    mcInstallationVersion = RegistryHelper.GetInstance().GetRegValue("SOFTWARE\\ZenleRen\\UPDMGR\\InstallSettings", "Version", false) as String;

                }
                // Most per-collective values are reset at the top of each pass, so an interruption
                // event raised in the catch block reports the collective being processed when the
                // exception occurred.
                foreach (string collective in collectives)
                {
                    // The match ignores case, so "MCINST" and "mcinst" both take the Mcinst path.
                    IsMcInst = collective.Equals("Mcinst", StringComparison.OrdinalIgnoreCase);
                    componentExistance = "Collectives";
                    componentExistance = componentExistance + " - " + collective;
                    mixPanelComponentVersion = "[unknown]";
                    collectiveVersion = "[unknown]";
                    // 1. Lowercase the collective directory
                    string collectiveDirectory = collective.ToLower();
                    // 2. Create a collective path with the lowercase collective
                    string collectivePath = Path.Combine(configuration.WorkingDirectory, Properties.Settings.Default.CollectivePath, collectiveDirectory);
                    // 3. Concat the install ini file name
                    string collectiveIniPath = Path.Combine(collectivePath, Properties.Settings.Default.InstallIniFileName);
                    // 4. Get the short path names
                    string safeCollectiveIniPath = InstallerUtils.GetShortPath(collectiveIniPath);
                    // Short paths are taken before the file check, so the existence test and the
                    // ini read both use the short form of the ini path.
                    string safeCollectivePath = InstallerUtils.GetShortPath(collectivePath);
                    //Check if the file exists - 
                    isFileExists = File.Exists(safeCollectiveIniPath);
                    // The ini is opened even when it does not exist. For Mcinst, an empty install
                    // parameter then triggers the fallback arguments instead of a failure.
                    ConfigFileHelper collectiveIniFile = new ConfigFileHelper(safeCollectiveIniPath);
                    string arguments = collectiveIniFile.GetValue(Properties.Settings.Default.IniGeneralSection, Properties.Settings.Default.IniInstallParamKey);
                    // A leading "=" in the stored value is removed, so "=/silent" becomes
                    // "/silent". Only the first character is checked.
                    if (arguments.StartsWith("="))
                    {
                        arguments = arguments.Substring(1, arguments.Length - 1);
                    }

                    // The arguments are determined by RSA/ePO - we just need to append a working dir param to TruKey
                    collectiveVersion = collectiveIniFile.GetValue(Properties.Settings.Default.IniGeneralSection, "version");                
                    // Mcinst is compared against the Mcinst version, and its arguments are never
                    // given the working directory hint.
                    if (IsMcInst)
                    {
                        mixPanelComponentVersion = collectiveExistingVersion;
                        // An empty parameter is reported as an interruption, yet installation
                        // continues with "/install_myself". The method's result is unaffected
                        // unless that run fails.
                        if("" == arguments)
                        {
                            logger.Error("InstallCommand::InstallingCollectives::Error - Collective Not Exists: " + collective);
                            StringBuilder messageBuilder = new StringBuilder();
                            messageBuilder.Append("Problem Installing Collectives - Collective Install.ini File does not exist - ");
                            messageBuilder.Append(collective);
                            messageBuilder.Append(" - Path: " + collectiveIniPath);
                            base.configuration.MixPanel.PostInstallationInterrupted("error_install_collectives", "stub_installation_progress", string.Empty, messageBuilder.ToString(), messageBuilder.ToString(), componentExistance, collectiveVersion, mixPanelComponentVersion, "");
                            arguments = "/install_myself";
                        }
                    }
                    else
                    {
                        // Any collective other than Mcinst gets the working directory hint. For
                        // example, "/install" becomes "/install " + WorkingDirArgument + the short
                        // collective path.
                        mixPanelComponentVersion = mcInstallationVersion;
                        // Append the working directory hint to pass onto the collective
                        arguments = arguments + " " + Properties.Settings.Default.WorkingDirArgument + safeCollectivePath;
                    }
                    //Throw error if file does not exists                    
                    if (!IsMcInst && !isFileExists)
                    {
                        // A missing ini is fatal only for collectives other than Mcinst. The
                        // method returns at once, so the remaining collectives are not attempted
                        // and no completion event is sent for this one.
                        status = false;
                        logger.Error("InstallCommand::InstallingCollectives::Error - Collective Not Exists: " + collective);
                        StringBuilder messageBuilder = new StringBuilder();
                        messageBuilder.Append("Problem Installing Collectives - Collective Install.ini File does not exist - ");
                        messageBuilder.Append(collective);
                        messageBuilder.Append(" - Path: " + collectiveIniPath);
                        base.configuration.MixPanel.PostInstallationInterrupted("error_install_collectives", "stub_installation_progress", string.Empty, messageBuilder.ToString(), messageBuilder.ToString(), componentExistance, collectiveVersion, mixPanelComponentVersion, "");
                        return status;
                    }
                    //--Compare version of file and exisiting instllation - Mcinst/UPD versions
                    if (CompareMcInstFileVersions(mixPanelComponentVersion, collectiveVersion) < 0)
                    {
                        // The install runs only when CompareMcInstFileVersions returns a negative
                        // value, and that method also returns -1 whenever either version is empty
                        // or the comparison throws. A collective that is not installed this way is
                        // still reported as completed below.
                        string installCommandPath = installCommandDefaultPath;
                        if (!IsMcInst)
                        {
                            // Collectives other than Mcinst run the install command from the
                            // installation path RegistryHelper reports. The bundled default
                            // directory is used only if that path contains characters that
                            // Path.GetInvalidPathChars lists.
                            string installedMcInstPath = RegistryHelper.GetInstance().GetZenleRenInstallationPath();
                            //Check for invalid characters in file path - 
                            installCommandPath = ((installedMcInstPath.IndexOfAny(Path.GetInvalidPathChars()) == -1) ? installedMcInstPath : installCommandDefaultPath);
                        }
                        logger.Info("InstallCommand::InstallingCollectives::Start - Installing Collective: " + collective);
                        base.configuration.MixPanel.PostComponentInstallationStarted(componentExistance);
                        logger.Debug("collectivePath:" + collectivePath + " - Install.Ini FileName:" + Properties.Settings.Default.InstallIniFileName + "-collectiveIniPath:" + collectiveIniPath);
                        // Run McInst on the collective
                        if (!ExecuteMcInstCommand(installCommandPath, configuration.WorkingDirectory, arguments, InstallCommand.TIMEOUT, componentExistance, collectiveVersion, mixPanelComponentVersion))
                        {
                            // The loop breaks on the first failed run, so later collectives are
                            // skipped. ExecuteMcInstCommand has already posted the interruption
                            // event.
                            status = false;
                            logger.Error("InstallCommand::InstallingCollectives::Error - Installing Collective: " + collective);
                            break;
                        }
                        logger.Debug("InstallCommand::InstallingCollectives::Finish - Installing Collective: " + collective);
                    }
                    // 5. Run each Collective
                    if (status)
                    {
                        // The completion event is also sent for collectives that were skipped by
                        // the version check, since status is still true for them.
                        logger.Debug("InstallCommand::Finish Collectives Installation-" + collective);
                        base.configuration.MixPanel.PostComponentInstallationCompleted(componentExistance);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from registry access or ini parsing, ends the whole
                // step. The event carries the component name and versions from the last pass that
                // set them.
                status = false;
                base.configuration.MixPanel.PostInstallationInterrupted("error_install_collectives", "stub_installation_progress", string.Empty, ex.Message, ex.StackTrace, componentExistance, collectiveVersion, mixPanelComponentVersion, "");
            }
            return status;
        }

        private bool InstallingCollectives(ConfigFileHelper iniFile)
        {
            // Installs every listed collective, with no version comparison; the versions are used
            // only for analytics. The command directory switches to
            // configuration.ZenlerenInstallationPath once an existing install command is detected
            // there.
            logger.Info("InstallCommand::Start Collectives Installation");
            OnStepChangedHandler(new WorkFlowStepEventArgs(WorkFlowStep.CollectivesInstallation, null));
            bool status = true;
            string componentExistance = string.Empty;
            string mixPanelComponentVersion = string.Empty;
            String collectiveExistingVersion = "NA";
            String mcInstallationVersion = "NA";
            string collectiveVersion = string.Empty;
            try
            {
                string[] collectives = iniFile.GetValue(Properties.Settings.Default.IniGeneralSection, Properties.Settings.Default.IniCollectiveKey).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                string installCommandPath = Path.Combine(configuration.WorkingDirectory, Properties.Settings.Default.CollectivePath, Properties.Settings.Default.DefaultInstallCommand);
                // Latch: once true, IsMcinstAlreadyInstalledOnSystem is no longer called, and
                // every remaining collective uses the configured installation path.
                bool mcinstInstalled = false;
                //Get exisitng Mcinst version
                if (RegistryHelper.GetInstance().GetRegValue("SOFTWARE\\ZenleRen\\McInst\\InstallSettings", "Version", false) != null)
                {
                    collectiveExistingVersion = RegistryHelper.GetInstance().GetRegValue("SOFTWARE\\ZenleRen\\McInst\\InstallSettings", "Version", false) as String;
                }
                //Get exisitng UPD version
                if (RegistryHelper.GetInstance().GetRegValue("SOFTWARE\\ZenleRen\\UPDMGR\\InstallSettings", "Version", false) != null)
                {
                    mcInstallationVersion = RegistryHelper.GetInstance().GetRegValue("SOFTWARE\\ZenleRen\\UPDMGR\\InstallSettings", "Version", false) as String;
                    
                }
                foreach (string collective in collectives)
                {
                    componentExistance = "Collectives";
                    componentExistance = componentExistance + " - " + collective;
                    mixPanelComponentVersion = "[unknown]";
                    collectiveVersion = "[unknown]";
                    ///--Get the compared versions for mixpanel ------ START
                    if (collective.Equals("UPDATE_MANAGER", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the two named collectives get an installed version for reporting.
                        // Others keep "[unknown]".
                        mixPanelComponentVersion = mcInstallationVersion;
                    }
                    else if (collective.Equals("Mcinst", StringComparison.OrdinalIgnoreCase))
                    {
                        mixPanelComponentVersion = collectiveExistingVersion;
                    }
                    ///--Get the compared versions for mixpanel ------ END

                    base.configuration.MixPanel.PostComponentInstallationStarted(componentExistance);
                    string installCommand;
                    // Until the latch is set, the system is checked again for each collective. An
                    // earlier collective installing the command can therefore switch later ones to
                    // the configured path.
                    if (!mcinstInstalled && !IsMcinstAlreadyInstalledOnSystem(configuration.ZenlerenInstallationPath))
                    {
                        installCommand = installCommandPath;
                    }
                    else {
                        mcinstInstalled = true;
                        installCommand = configuration.ZenlerenInstallationPath;
                    }        
                    // 1. Lowercase the collective directory
                    string collectiveDirectory = collective.ToLower();
                    // 2. Create a collective path with the lowercase collective
                    string collectivePath = Path.Combine(configuration.WorkingDirectory, Properties.Settings.Default.CollectivePath, collectiveDirectory);
                    // 3. Concat the install ini file name
                    string collectiveIniPath = Path.Combine(collectivePath, Properties.Settings.Default.InstallIniFileName);
                    // 4. Get the short path names
                    string safeCollectiveIniPath = InstallerUtils.GetShortPath(collectiveIniPath);
                    string safeCollectivePath = InstallerUtils.GetShortPath(collectivePath);
                    logger.Debug("collectivePath:" + collectivePath + "-InstallIniFileName:" + Properties.Settings.Default.InstallIniFileName + "-collectiveIniPath:" + collectiveIniPath);
                    // Existence is tested on the short ini path, while the ini is opened below
                    // through the long path.
                    if (File.Exists(safeCollectiveIniPath))
                    {
                        
                        // Arguments and version come from this file, with the leading "=" stripped
                        // just as in InstallingCollectivesEx.
                        ConfigFileHelper collectiveIniFile = new ConfigFileHelper(collectiveIniPath);
                        string arguments = collectiveIniFile.GetValue(Properties.Settings.Default.IniGeneralSection, Properties.Settings.Default.IniInstallParamKey);
                        if (arguments.StartsWith("="))
                        {
                            arguments = arguments.Substring(1, arguments.Length - 1);
                        }

                        // The arguments are determined by RSA/ePO - we just need to append a working dir param to TruKey
                        collectiveVersion = collectiveIniFile.GetValue(Properties.Settings.Default.IniGeneralSection, "version");                       
                        // Every collective except Mcinst gets the working directory hint appended.
                        if (!collective.Equals("Mcinst", StringComparison.OrdinalIgnoreCase))
                        {
                          arguments = arguments + " " + Properties.Settings.Default.WorkingDirArgument + safeCollectivePath;
                        }

                        logger.Info("InstallCommand::InstallingCollectives::Start - Installing Collective: " + collective);
                        // Run MCInst on the collective
                        if (!ExecuteMcInstCommand(installCommand, configuration.WorkingDirectory, arguments, InstallCommand.TIMEOUT, componentExistance, collectiveVersion, mixPanelComponentVersion))
                        {
                            status = false;
                            logger.Error("InstallCommand::InstallingCollectives::Error - Installing Collective: " + collective);
                            break;
                        }
                        logger.Debug("InstallCommand::InstallingCollectives::Finish - Installing Collective: " + collective);
                    }
                    else if (collective.Equals("McInst", StringComparison.OrdinalIgnoreCase)) 
                    {
                        // Mcinst without an ini is reported as an interruption, but it still gets
                        // a run with "/install_myself". Only a failure of that run fails the step.
                        logger.Error("InstallCommand::InstallingCollectives::Error - Collective Not Exists: " + collective);
                        StringBuilder messageBuilder = new StringBuilder();
                        messageBuilder.Append("Problem Installing Collectives - Collective Install.ini File does not exist - ");
                        messageBuilder.Append(collective);
                        messageBuilder.Append(" - Path: " + collectiveIniPath);
                        base.configuration.MixPanel.PostInstallationInterrupted("error_install_collectives", "stub_installation_progress", string.Empty, messageBuilder.ToString(), messageBuilder.ToString(), componentExistance, collectiveVersion, mixPanelComponentVersion, "");

                        logger.Info("InstallCommand::InstallingCollectives::Start - Installing Collective: " + collective);

                        // These fallback arguments carry no working directory hint and no ini
                        // parameters.
                        string arguments = "/install_myself";
                        if (!ExecuteMcInstCommand(installCommand, configuration.WorkingDirectory, arguments, InstallCommand.TIMEOUT, componentExistance, collectiveVersion, mixPanelComponentVersion))
                        {
                            status = false;
                            logger.Error("InstallCommand::InstallingCollectives::Error - Installing Collective: " + collective);
                            break;
                        }
                        logger.Debug("InstallCommand::InstallingCollectives::Finish - Installing Collective: " + collective);
                    }
                    else
                    {
                        // A missing ini for any other collective stops the loop with false, and no
                        // completion event is sent for it.
                        status = false;
                        logger.Error("InstallCommand::InstallingCollectives::Error - Collective Not Exists: " + collective);
                        StringBuilder messageBuilder = new StringBuilder();
                        messageBuilder.Append("Problem Installing Collectives - Collective Install.ini File does not exist - ");
                        messageBuilder.Append(collective);
                        messageBuilder.Append(" - Path: " + collectiveIniPath);
                        base.configuration.MixPanel.PostInstallationInterrupted("error_install_collectives", "stub_installation_progress", string.Empty, messageBuilder.ToString(), messageBuilder.ToString(), componentExistance, collectiveVersion, mixPanelComponentVersion, "");
                        break;
                       
                    }
                    // 5. Run each Collective
                    if (status)
                    {
                        logger.Debug("InstallCommand::Finish Collectives Installation-" + collective);
                        base.configuration.MixPanel.PostComponentInstallationCompleted(componentExistance);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                status = false;
                base.configuration.MixPanel.PostInstallationInterrupted("error_install_collectives", "stub_installation_progress", string.Empty, ex.Message, ex.StackTrace, componentExistance, collectiveVersion, mixPanelComponentVersion, "");
            }
            return status;
        }

        


        private bool InstallingDependencies()
        {
            // Extracts each dependency cab into the working directory and runs the install command
            // on its inf, stopping at the first extraction or run failure. An empty list leaves
            // status true.
            logger.Info("InstallCommand::Start Dependencies Installation");
            OnStepChangedHandler(new WorkFlowStepEventArgs(WorkFlowStep.DependenciesInstallation, null));

            bool status = true;

            try
            {
                string arguments;
                // Every dependency shares this suffix. For example, it is " " + WorkingDirArgument
                // + WorkingDirectory\AppsPath\ProductCode, which points the install command at the
                // product's apps folder.
                string commandArgument = " " + Properties.Settings.Default.WorkingDirArgument + Path.Combine(configuration.WorkingDirectory, Properties.Settings.Default.AppsPath, configuration.ProductCode);
                string installCommandPath = string.Empty;

                string installCommandDefaultPath = Path.Combine(configuration.WorkingDirectory, Properties.Settings.Default.CollectivePath, Properties.Settings.Default.DefaultInstallCommand);
                // Resolved once for all cabs. The path-character check on the next line falls back
                // to the bundled default directory for the whole loop.
                string mcAfeEinstallationPath = RegistryHelper.GetInstance().GetZenleRenInstallationPath();
                //Check for invalid characters in file path - 
                installCommandPath = ((mcAfeEinstallationPath.IndexOfAny(Path.GetInvalidPathChars()) == -1) ? mcAfeEinstallationPath : installCommandDefaultPath);
                                
                // Order follows the list passed to the constructor. A failure leaves the
                // dependencies already installed in place.
                foreach (CabComponent cab in cabDependencyList)
                {
                    configuration.MixPanel.PostComponentInstallationStarted("Dependencies - " + cab.name);

                    // Extraction must succeed before the install command can see cab.inf_name
                    // under the working directory.
                    if (ExtractCabHelper.ExtractCab(cab, configuration.WorkingDirectory))
                    {
                        // For example, with DefaultInstallArgument "/install" and inf_name
                        // "net45.inf", this is "/install net45.inf" followed by the shared working
                        // directory suffix.
                        arguments = Properties.Settings.Default.DefaultInstallArgument + " " + cab.inf_name;
                        arguments += commandArgument;

                        logger.Info("InstallCommand::InstallingDependencies::Start - Installing Dependency: " + cab.name);
                        // Dependencies get the 20-minute limit. The component name "Dependencies"
                        // makes ExecuteMcInstCommand report failures as
                        // error_install_dependencies.
                        if (!ExecuteMcInstCommand(installCommandPath, configuration.WorkingDirectory, arguments, InstallCommand.MAXTIMEOUT, "Dependencies"))
                        {
                            status = false;
                            logger.Error("InstallCommand::InstallingDependencies::Error - Installing Dependency: " + cab.name);
                            break;
                        }
                        logger.Debug("InstallCommand::InstallingDependencies::Finish - Installing Dependency: " + cab.name);
                        configuration.MixPanel.PostComponentInstallationCompleted("Dependencies - " + cab.name);
                    }
                    else
                    {
                        // A failed extraction is handled like a failed install: the loop stops and
                        // the step returns false.
                        status = false;
                        logger.Error("InstallCommand::InstallingDependencies::Error - Dependency Not Exists: " + cab.name);
                        StringBuilder messageBuilder = new StringBuilder();
                        messageBuilder.Append("There was a problem extracting the cab - Cab or Directory path could not be found ");
                        messageBuilder.Append("Name:" + cab.name);

                        base.configuration.MixPanel.PostInstallationInterrupted("error_install_dependencies", "stub_installation_progress", string.Empty, messageBuilder.ToString(), messageBuilder.ToString(), "Dependencies", "", "", "");
                        break;
                    }
                }

                if (status)
                {
                    logger.Debug("InstallCommand::Finish Dependencies Installation");
                }

            }
            catch (Exception ex)
            {
                // The exception path posts error_install_dependencies directly and does not log
                // the exception text.
                status = false;
                StringBuilder messageBuilder = new StringBuilder();
                messageBuilder.Append("error_install_dependencies");
                base.configuration.MixPanel.PostInstallationInterrupted(messageBuilder.ToString(), "stub_installation_progress", string.Empty, ex.Message, ex.StackTrace, "Dependencies", "", "", "");
            }

            return status;
        }

        private bool InstallingProduct(ConfigFileHelper iniFile)
        {
            // The install command receives the product ini's install parameter, with its inf name
            // rewritten for the install model. Detailed install command logging is switched on
            // around the run and restored afterwards.
            logger.Info("InstallCommand::Start Product Installation");
            base.configuration.MixPanel.PostComponentInstallationStarted("MTK");
            OnStepChangedHandler(new WorkFlowStepEventArgs(WorkFlowStep.ProductInstallation, null));
            bool status = true;
            // DEFAULT is passed to the cleanup if enabling throws early, so the finally block
            // always has a status to work from.
            McInstLogsRegistryStatus mcInstLogStatus = McInstLogsRegistryStatus.DEFAULT;
            try
            {
                // The helper records through the ref argument what it changed, so
                // RemoveMcInstLogsRegKey can undo exactly that.
                InstallerUtils.EnableMcInstLogs(ref mcInstLogStatus);
                string arguments = iniFile.GetValue(Properties.Settings.Default.IniGeneralSection, Properties.Settings.Default.IniInstallParamKey);
                string installCommandPath = String.Empty;

                string installCommandDefaultPath = Path.Combine(configuration.WorkingDirectory, Properties.Settings.Default.CollectivePath, Properties.Settings.Default.DefaultInstallCommand);
                String mcAfeEinstallationPath = RegistryHelper.GetInstance().GetZenleRenInstallationPath();
                //Check for invalid characters in file path - 
                installCommandPath = ((mcAfeEinstallationPath.IndexOfAny(Path.GetInvalidPathChars()) == -1) ? mcAfeEinstallationPath : installCommandDefaultPath);
                //--Get the agnosticinfname and append in all the cases
                String agnosticInfName = "_" + configuration.InstallModel.ToString().ToLower() + ".inf";
                 // Every ".inf" in the arguments is replaced. With InstallModel Full, "/install
                 // mtk.inf" becomes "/install mtk_full.inf".
                 arguments = arguments.Replace(".inf", agnosticInfName);
                // The working directory hint is appended after the inf rewrite, so directory names
                // containing ".inf" are not altered by the replace.
                arguments = arguments + " " + Properties.Settings.Default.WorkingDirArgument + Path.Combine(configuration.WorkingDirectory, Properties.Settings.Default.AppsPath, configuration.ProductCode);

                // The product gets the 20-minute limit. The name "MTK" selects error_install_mtk
                // and makes ExecuteMcInstCommand attach the current inf name to failure reports.
                if (ExecuteMcInstCommand(installCommandPath, configuration.WorkingDirectory, arguments, InstallCommand.MAXTIMEOUT, "MTK"))
                {
                    logger.Debug("InstallCommand::Finish Product Installation");
                    base.configuration.MixPanel.PostComponentInstallationCompleted("MTK");
                }
                else
                {
                    status = false;
                    logger.Error("InstallCommand::InstallingProduct");
                }
            }
            catch (Exception ex)
            {
                status = false;
                StringBuilder messageBuilder = new StringBuilder();
                messageBuilder.Append("error_install_mtk");
                base.configuration.MixPanel.PostInstallationInterrupted(messageBuilder.ToString(), "stub_installation_progress", string.Empty, ex.Message, ex.StackTrace, "MTK", "", "", "");
            }
            finally
            {
                // Runs on success, failure and exception alike, so the logging change made above
                // never outlives this step.
                InstallerUtils.RemoveMcInstLogsRegKey(mcInstLogStatus);
            }

            return status;
        }

        /// <summary>
        /// Requires both the install executable under filePath and a non-empty installation path
        /// from RegistryHelper. Any exception is logged and treated as not installed.
        /// </summary>
        private bool IsMcinstAlreadyInstalledOnSystem(string filePath)
        {
            bool status = false;
            try
            {
                if (File.Exists(Path.Combine(filePath, InstallCommand.DEFAULT_COMMAND_NAME)) && !String.IsNullOrEmpty(RegistryHelper.GetInstance().GetZenleRenInstallationPath())){
                    status = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("InstallCommand::IsMcinstAlreadyInstalledOnSystem::Exception Details: " + ex.Message);
            }
            return status;
        }

        /// <summary>
        /// filePath is a directory, and DEFAULT_COMMAND_NAME is appended to it. The method launches
        /// the command hidden, waits up to timeOut milliseconds, and treats the exit codes accepted
        /// by IsMctoolSucessful as success. Every failure path posts an interruption event, so
        /// callers only log.
        /// </summary>
        private bool ExecuteMcInstCommand(String filePath, String workingPath, String arguments, int timeOut = InstallCommand.TIMEOUT, String componentName = "", String componentVersion = "", string componentExistingVersion = "")
        {
            bool status = false;
            
            //variables for mixpanel data
            String interruptionReason = string.Empty;
            // An empty component name leaves the reason empty. For example, "Collectives - Mcinst"
            // gives error_install_collectives and "Dependencies" gives error_install_dependencies.
            if (!String.IsNullOrEmpty(componentName))
            {
                interruptionReason = GetInstallerInterruptionReason(componentName);
            }
            string processPath = string.Empty;
            try
            {
                // The executable path keeps its long form; only the working directory is shortened
                // below.
                String commandPath = Path.Combine(filePath, DEFAULT_COMMAND_NAME);
                processPath = InstallerUtils.GetShortPath(workingPath);
                logger.Info("InstallCommand::ExecuteMcInstCommand Starting - Arguments: " + arguments);
                // A missing executable is reported and returns false without launching anything.
                if (File.Exists(commandPath))
                {
                    ProcessStartInfo pi = new ProcessStartInfo(commandPath, arguments);
                    pi.UseShellExecute = false;
                    pi.WorkingDirectory = processPath;
                    pi.CreateNoWindow = true;
                    pi.WindowStyle = ProcessWindowStyle.Hidden;
 
                    int finalExitCode = 0;
                    using (Process process = Process.Start(pi))
                    {
                        // The method waits at most timeOut milliseconds. If the process has not
                        // exited by then, the wait ends and the method returns false.
                        bool responseReceived = process.WaitForExit(timeOut);
                        if (responseReceived)
                        {
                            finalExitCode = process.ExitCode;
                            // Exit codes 0, 1 and 15 count as success. For example, an exit code
                            // of 2 is logged and reported as a failure.
                            status = IsMctoolSucessful(finalExitCode);
                            logger.Debug("InstallCommand::ExecuteMcInstCommand - ExitCode: " + process.ExitCode + " Result: " + status);
                        }
                        else
                        {
                            logger.Debug("InstallCommand::ExecuteMcInstCommand - No response from McInst");
                        }
                        // On a timeout, finalExitCode is still 0, so the event reports exit code
                        // "0", with ", no response from mcinst" added to the detailed message.
                        if (!status)
                        {
                            StringBuilder messageBuilder1 = new StringBuilder();
                            messageBuilder1.Append("There was a problem installing ");
                            messageBuilder1.Append(componentName);
                            //Check if the payload Toolname exists - 
                            string toolName = string.Empty;
                            // Only the product run attaches the inf name from RegistryHelper.
                            // Other components send an empty tool name, so PostDataToSentry reads
                            // no file for them.
                            if (!String.IsNullOrEmpty(componentName) && componentName.Equals("MTK") && RegistryHelper.GetInstance() != null)
                            {
                                toolName = RegistryHelper.GetInstance().GetCurrentINFName();
                            }
                            StringBuilder detailedMessage = new StringBuilder();
                            detailedMessage.Append(messageBuilder1);
                            if (!responseReceived)
                            {
                                detailedMessage.Append(", no response from mcinst");
                            }
                            // The short message names only the component, while the detailed
                            // message may also say no response came back.
                            base.configuration.MixPanel.PostInstallationInterrupted(interruptionReason, "stub_installation_progress", finalExitCode.ToString(),messageBuilder1.ToString(), detailedMessage.ToString(), componentName, componentVersion, componentExistingVersion, toolName);
                            // Sent after the analytics event. PostDataToSentry catches its own
                            // exceptions, so a reporting failure cannot change this method's
                            // result.
                            PostDataToSentry(toolName);
                        }
                    }                                      
                }
                else
                {
                    logger.Error("InstallCommand::Installation File Path Doesn´t Exist: " + commandPath);
                    // Backslashes become underscores in the reported name, so C:\A\b.exe is sent
                    // as C:_A_b.exe.
                    string commandName = commandPath.Replace("\\", "_");
                    StringBuilder messageBuilder = new StringBuilder();
                    messageBuilder.Append("Installation File Path Does not Exist - ");
                    messageBuilder.Append(commandName);
                    base.configuration.MixPanel.PostInstallationInterrupted(interruptionReason, "stub_installation_progress", string.Empty, messageBuilder.ToString(), messageBuilder.ToString(), componentName, componentVersion, componentExistingVersion, "");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from path handling or Process.Start end up here and return false,
                // after being reported with the component details.
                logger.Error("InstallCommand::ExecuteMcInstCommand::Exception Details: " + ex.Message);
                base.configuration.MixPanel.PostInstallationInterrupted(interruptionReason, "stub_installation_progress", string.Empty, ex.Message, ex.StackTrace, componentName, componentVersion, componentExistingVersion, "");
            }
            return status;
        }

        /// <summary>
        /// Runs the update executable twice with the same snapshot arguments: first with
        /// /snapshotonly, then with that switch replaced by a snapshot name. Both runs must succeed
        /// for the step to succeed.
        /// </summary>
        private bool CreateSnapshot()
        {
            logger.Info("InstallCommand::Start CreateSnapshot");
            configuration.MixPanel.PostComponentInstallationStarted("Snapshot_Creation");
            OnStepChangedHandler(new WorkFlowStepEventArgs(WorkFlowStep.CreateSnapshot, null));
            bool status = false;
      
            try
            {
                // The update executable is resolved from the update manager installation path in
                // RegistryHelper, not from the working directory.
                string commandPath = Path.Combine(RegistryHelper.GetInstance().GetUPDMGRInstallationPath(), DEFAULT_UPDATE_COMMAND_NAME);
                // The package is given as PackageClass:AppId, and the working directory serves as
                // the snapshot root.
                string arguments = string.Format("/generatecdinstallsnapshot /affid:{0} /relname:{1} /pkg:{2}:{3} /root:{4} /snapshotonly", configuration.AffID, configuration.RelName, configuration.PackageClass, configuration.AppId, configuration.WorkingDirectory);

                logger.Info("InstallCommand::CreateSnapshot - About to create UPDMGR snapshot");
                logger.Info("InstallCommand::CreateSnapshot - First command to run: " + commandPath + " " + arguments);
                
                if (File.Exists(commandPath))
                {
                    int exitCode = 0;
                    // Records which run failed, 1 or 2, for the error message. It only moves to 2
                    // once the first run succeeded.
                    int stepFailed = 1;
                    if (RunExternalCommand(
                        commandPath, 
                        arguments, 
                        configuration.WorkingDirectory, 
                        InstallCommand.TIMEOUT,
                        ref exitCode))
                    {
                        // The snapshot runs use the same accepted exit codes as the install
                        // command, so an exit code of 15 passes here too.
                        status = IsMctoolSucessful(exitCode);
                        logger.Info("InstallCommand::CreateSnapshot - command exit code was: " + exitCode);
                    }
                    else
                    {
                        logger.Error("InstallCommand::CreateSnapshot - failed to start/get exit code from update manager ");
                    }

                    if (status)
                    {
                        // The second run differs only in this switch. It runs only when the first
                        // succeeded, because status is still false otherwise.
                        arguments = arguments.Replace("/snapshotonly", "/name:installsnapshot.cpy");
                        logger.Info("InstallCommand::CreateSnapshot - Second command to run: " + commandPath + " " + arguments);                        
                        stepFailed = 2;
                        // Reset so a timed-out second run reports 0 rather than the first run's
                        // code.
                        exitCode = 0;
                        if (RunExternalCommand(
                            commandPath, 
                            arguments, 
                            configuration.WorkingDirectory, 
                            InstallCommand.TIMEOUT,
                            ref exitCode))
                        {
                            status = IsMctoolSucessful(exitCode);
                            logger.Info("InstallCommand::CreateSnapshot(2) - command exit code was: " + exitCode);
                        }
                        else
                        {
                            status = false;
                            logger.Error("InstallCommand::CreateSnapshot(2) - failed to start/get exit code from update manager ");
                        }
                    }

                    // One event covers both runs. The step number and the last exit code tell
                    // which run failed.
                    if (!status)
                    {
                        StringBuilder messageBuilder = new StringBuilder();
                        messageBuilder.Append("There was a problem executing the UPDMGR process during Snapshot Creation(step=" + stepFailed + ")");
                        configuration.MixPanel.PostInstallationInterrupted("error_snapshot_creation", "stub_installation_progress", exitCode.ToString(), messageBuilder.ToString(), messageBuilder.ToString(), "Snapshot_Creation", "", "", "");
                    }
                }
                else
                {
                    logger.Error("InstallCommand::Installation File Path Doesn´t Exist: " + commandPath);
                    string commandName = commandPath.Replace("\\", "_");
                    StringBuilder messageBuilder = new StringBuilder();
                    messageBuilder.Append("Installation File Path Does not Exist - ");
                    messageBuilder.Append(commandName);
                    configuration.MixPanel.PostInstallationInterrupted("error_snapshot_creation", "stub_installation_progress", string.Empty, messageBuilder.ToString(), messageBuilder.ToString(), "Snapshot_Creation", "", "", "");
                }
            }
            catch (Exception ex)
            {
                logger.Error("InstallCommand::CreateSnapshot::Exception Details: " + ex.Message);
                configuration.MixPanel.PostInstallationInterrupted("error_snapshot_creation", "stub_installation_progress", string.Empty, ex.Message, ex.StackTrace, "Snapshot_Creation", "", "", "");
            }
  
            // The completion event is sent only when both runs succeeded, including after an
            // exception is caught, since status then stays false.
            if (status)
            {
                logger.Debug("InstallCommand::Finish CreateSnapshot");
                configuration.MixPanel.PostComponentInstallationCompleted("Snapshot_Creation");
            }
            return status;
        }

        /// <summary>
        /// Virtual, so a subclass can change the accepted codes. Exit codes 0, 1 and 15 count as
        /// success here, unlike the verifier, which accepts only 0.
        /// </summary>
        protected virtual bool IsMctoolSucessful(int exitCode)
        {
            return ((exitCode == 0) || (exitCode == 1) || (exitCode == 15));
        }

        /// <summary>
        /// Does nothing. A task started by Execute runs through all its steps regardless.
        /// </summary>
        public override void Cancel()
        {
            
        }

        /// <summary>
        /// Turns a component name into the analytics reason code. Collectives match by substring,
        /// because their names look like "Collectives - Mcinst", while Dependencies and MTK need an
        /// exact match. Any other name returns an empty string.
        /// </summary>
        private String GetInstallerInterruptionReason(String componentName)
        {
            String interruptionReason = String.Empty;
            if (componentName.Contains("Collectives"))
            {
                interruptionReason = "error_install_collectives";
            }
            else if(componentName.Equals("Dependencies"))
            {
                interruptionReason = "error_install_dependencies";
            }
            else if (componentName.Equals("MTK"))
            {
                interruptionReason = "error_install_mtk";
            }

            return interruptionReason;
        }


        /// <summary>
        /// failureCode tells the failure apart: -1 means the verifier executable was not found, -2
        /// means it did not start or did not finish within the timeout, and any other value is the
        /// verifier's own exit code.
        /// </summary>
        private bool VerifyInstallation(ref int failureCode)
        {
          
            // The verifier is looked up, and also run, in the installation path from
            // RegistryHelper, which differs from the path used for the install command.
            string installationPath = RegistryHelper.GetInstance().GetInstallationPath();

           
            bool retVal = false;
            string defaultVerificationCommandPath = Path.Combine(installationPath, VERIFY_INSTALLER_COMMAND_NAME);
            // Set before each stage so that, if the method returns early or throws, the code tells
            // how far it got.
            failureCode = -1;
            logger.Info("InstallCommand::VerifyInstallation - Verifying installation.");
            try
            {
                if (File.Exists(defaultVerificationCommandPath))
                {
                    // From here on the file exists, so -2 remains only if the run times out or
                    // RunExternalCommand throws.
                    failureCode = -2;
                    int exitCode = 0;
                    string executableArguments = "verifyinstall";
                    if (RunExternalCommand(defaultVerificationCommandPath, executableArguments, installationPath, InstallCommand.TIMEOUT, ref exitCode))
                    {
                        // Only exit code 0 passes here. For example, an exit code of 1 fails
                        // verification and is passed back to the caller.
                        retVal = (exitCode == 0);
                        failureCode = exitCode;
                        logger.Info("InstallCommand::VerifyInstallation - Verified with code =" + failureCode);
                    }
                    else
                    {
                        logger.Error("InstallCommand::VerifyInstallation - run external cmd failed, exit code=" + failureCode);
                    }
                }
                else
                {
                    logger.Error("InstallCommand::VerifyInstallation - Command file not found " + VERIFY_INSTALLER_COMMAND_NAME + ".");
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged. failureCode keeps -1 or -2, depending on whether
                // the file check had passed.
                logger.Error("InstallCommand::VerifyInstallation::Exception Details: " + ex.Message);
            }
            
            return retVal;
        }

        /// <summary>
        /// Uninstalls a fixed list of infs through the install command found at the installation
        /// path in RegistryHelper. Each inf is attempted in turn whatever the previous result was,
        /// and results are only logged.
        /// </summary>
        private void RevertInstallation()
        {
            String installCommandPath = RegistryHelper.GetInstance().GetZenleRenInstallationPath();            
            // The order matters only for logging, since every entry is attempted.
            List<string> collectivesIniFilesToRevert = new List<string>()
            {
                 "vs2013redist.inf",
                 "net45.inf",
                 "sgx.inf",
               "vs2013redist_mmi.inf",
            "net45_mmi.inf",
            "sgx_mmi.inf",

                "mtkli.inf"
            };

            // The registry path may or may not already include the executable name, and the name
            // is appended only when it is missing.
            if (!installCommandPath.EndsWith(DEFAULT_COMMAND_NAME))
            {
                installCommandPath = Path.Combine(installCommandPath, DEFAULT_COMMAND_NAME);
            }

            logger.Debug("InstallCmd::RevertInstallation GetZenleRenInstallationPath: " + installCommandPath);
        
            
            string installPath = RegistryHelper.GetInstance().GetInstallationPath();
            logger.Debug("InstallCmd::RevertInstallation GetInstallationPath : " + installPath);
            
            // Each run appends one inf name after the trailing space. For example, with
            // installPath C:\P the arguments are /uninstall /WorkingDir="C:\P\Uninstall\INF"
            // net45.inf.
            string arguments = "/uninstall /WorkingDir=\"" + Path.Combine(installPath,"Uninstall\\INF") + "\" ";
            logger.Debug("InstallCmd::RevertInstallation arguments." + arguments);
          
            // Without the executable, nothing is uninstalled and nothing is reported beyond the
            // debug lines above.
            if (File.Exists(installCommandPath))
            {
                foreach (string prodName in collectivesIniFilesToRevert)
                {
                    int exitCode = 0;
                    logger.Debug("InstallCmd::RevertInstallation Uninstalling " + prodName);
                    // An empty working directory is passed, so RunExternalCommand leaves the
                    // process working directory unset.
                    if (RunExternalCommand(installCommandPath, arguments + prodName, "", InstallCommand.TIMEOUT, ref exitCode))
                    {
                        logger.Debug("InstallCmd::RevertInstallation Uninstall completed.");
                    }
                    else
                    {
                        logger.Debug("InstallCmd::RevertInstallation Uninstall failed.");
                    }
                }                
            }          
           
        }

        /// <summary>
        /// Starts a hidden process and waits up to timeout milliseconds. It returns true only if
        /// the process exited in that time, and writes exitCode only then. Exceptions from
        /// Process.Start are not caught here, so the caller's handler applies.
        /// </summary>
        private bool RunExternalCommand(
            String externalCmd, 
            String arguments,
            String workingDir,
            Int32 timeout,
            ref Int32 exitCode)
        {
            ProcessStartInfo pi = new ProcessStartInfo(externalCmd, arguments);
            pi.UseShellExecute = false;
            pi.CreateNoWindow = true;
            // A null or empty workingDir leaves ProcessStartInfo.WorkingDirectory unset.
            if (!string.IsNullOrEmpty(workingDir))
            {
                pi.WorkingDirectory = workingDir;
            }
            pi.WindowStyle = ProcessWindowStyle.Hidden;
            using (Process process = Process.Start(pi))
            {
                // On timeout, exitCode keeps the caller's value, which every caller sets to 0
                // beforehand.
                bool responseReceived = process.WaitForExit(timeout);
                if (responseReceived)
                {
                    exitCode = process.ExitCode;
                }
                return responseReceived;
            }
        }

        /// <summary>
        /// Returns -1 when either version is null or empty, or when the comparison throws.
        /// Otherwise it returns the value from InstallerUtils.CompareAssemblyVersions. The caller
        /// installs the collective whenever the result is negative.
        /// </summary>
        private int CompareMcInstFileVersions(string strInstalledMcinstVer, string strTobeInstalledMcInstVer)
        {
        int compVal = -1;
            try
            {
                if (!string.IsNullOrEmpty(strInstalledMcinstVer) && !string.IsNullOrEmpty(strTobeInstalledMcInstVer))
                {
                    compVal = InstallerUtils.CompareAssemblyVersions(strInstalledMcinstVer, strTobeInstalledMcInstVer);
                }
            }
            catch (System.Exception)
            {
            compVal = -1;
            }
        return compVal;
        }

        /// <summary>
        /// Sends the current analytics properties and, for the product step, the text of the inf
        /// file to Sentry. Any exception is logged and not rethrown.
        /// </summary>
        private void PostDataToSentry(String infName = "")
        {
            String data = String.Empty;
            String extension = ".inf";
            try
            {
                // New keys are added to this dictionary. If it already holds "inf_filename", Add
                // throws and the post is skipped through the catch.
                Dictionary<String, object> props = base.configuration.MixPanel.GetMixPanelProperties();
                if (!String.IsNullOrEmpty(infName))
                {
                    props.Add("inf_filename", infName);
                    // ".inf" is appended to the name the registry returned before the file is
                    // read. When the name is empty, data stays empty and no file is read.
                    infName = infName + extension;
                    data = InstallerUtils.ReadLinesFromFile(infName);
                }
                
                Library.Sentry.SentryLogger sentry = new Sentry.SentryLogger();
                // The post still goes out without inf data when no name was supplied.
                sentry.LogInfoToSentry(props, "McInst Installer Error", data, "McInst Installer Returned Failure");
            }
            catch (Exception ex)
            {
                logger.Error("There was a problem posting to Sentry - " + ex.Message);
            }
        }
        
    }
}
