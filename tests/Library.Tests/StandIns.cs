/*
 * Sets up what every test shares: one temp folder per run, environment variables that point
 * RegistryHelper's store and the host programs' record file into it, local servers started once
 * per argument string, and seeded machine folders. Tests call UseServer, SeedMachine and
 * NewInstaller. RaisedEvents collects what an installer raises and lets a test block until a step
 * ends, and the collection fixture kills the servers after the last test.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using Zenleren.BraraRio.Installer.Library.Core;
using Zenleren.BraraRio.Installer.Library.Properties;

namespace Zenleren.BraraRio.Installer.Library.Tests
{
    /// <summary>
    /// Test helper: a fresh registry stand-in, the host stand-ins on PATH, the local server, and a
    /// seeded machine, all under one temp folder per run.
    /// </summary>
    internal static class StandIns
    {
        /// <summary>
        /// The repository root, found by walking up from the test binaries to the folder that holds
        /// Installer.sln.
        /// </summary>
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        public static readonly string Run = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "installer-tests-" + Guid.NewGuid().ToString("N"))).FullName;
        public static readonly string Record = Path.Combine(Run, "record.txt");
        public static readonly string Reports = Path.Combine(Run, "reports");
        private static readonly Dictionary<string, string> servers = new Dictionary<string, string>();
        private static readonly List<Process> serverProcesses = new List<Process>();

        static StandIns()
        {
            // The static constructor runs before any member of StandIns is used, so these
            // variables are set before a test builds its first installer. The hosts folder goes
            // first on PATH, so its programs are found before programs of the same name elsewhere.
            Environment.SetEnvironmentVariable("REGISTRY_STUB_ROOT", Path.Combine(Run, "registry"));
            Environment.SetEnvironmentVariable("STUB_RECORD", Record);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "hosts") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>Points the settings' URLs at the local server started with these arguments.</summary>
        public static void UseServer(string arguments = "")
        {
            // One server per distinct argument string, kept for the rest of the run.
            if (!servers.ContainsKey(arguments))
            {
                // With --port 0 the server picks a free port itself.
                Process server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Root, "stubs", "server", "server.py") + "\" --port 0 --reports \"" + Reports + "\" " + arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                });
                serverProcesses.Add(server);
                // ReadLine blocks until the server prints its first line, and the third
                // space-separated word of that line is taken as the port.
                servers[arguments] = "http://127.0.0.1:" + server.StandardOutput.ReadLine().Split(' ')[2];
            }
            // The URLs are set on every call, so a test gets the server for its own arguments even
            // after an earlier test used a different one.
            Settings.Default["ConfigurationServiceUrl"] = servers[arguments] + "/catalog";
            Settings.Default["ErrorReportUrl"] = servers[arguments] + "/api/store/";
        }

        /// <summary>Where the server will keep the next error report it receives.</summary>
        public static string NextReportPath()
        {
            // Reports are named by count: with two files present the next one is 2.json, so this
            // path must be taken before the report is sent.
            return Path.Combine(Reports, (Directory.Exists(Reports) ? Directory.GetFiles(Reports).Length : 0) + ".json");
        }

        public static void StopServers()
        {
            serverProcesses.ForEach(server => server.Kill());
        }

        /// <summary>Seeds the registry with installed engine, update manager and product folders.</summary>
        public static string SeedMachine(bool withVerifier = true)
        {
            // A fresh folder on each call, so the installs seeded for one test do not carry over
            // to another.
            string machine = Directory.CreateDirectory(Path.Combine(Run, "machine-" + Guid.NewGuid().ToString("N"))).FullName;
            Install("mcinst.exe", Path.Combine(machine, "McInst"));
            Install("updmgr.exe", Path.Combine(machine, "UPDMGR"));
            // Without the verifier, the product folder gets Dashboard.exe instead.
            Install(withVerifier ? "verifyinstall.exe" : "Dashboard.exe", Path.Combine(machine, "BraraRio"));
            Seed(@"SOFTWARE\ZenleRen\McInst\InstallSettings", "Install Dir", Path.Combine(machine, "McInst", "mcinst.exe"));
            Seed(@"SOFTWARE\ZenleRen\McInst\InstallSettings", "Version", "1.0.0.0");
            Seed(@"SOFTWARE\ZenleRen\UPDMGR\InstallSettings", "Install Dir", Path.Combine(machine, "UPDMGR"));
            Seed(@"SOFTWARE\ZenleRen\BraraRio\InstallInfo", "InstallDir", Path.Combine(machine, "BraraRio"));
            Seed(@"SOFTWARE\ZenleRen\BraraRio\InstallInfo", "InstalledVersion", "3.1.0.0");
            // Empties the record file, so a test sees only the lines the host programs write after
            // seeding.
            File.WriteAllText(Record, "");
            return machine;
        }

        public static InstallerAPI NewInstaller(NameValueCollection properties = null)
        {
            InstallerAPI installerApi = new InstallerAPI(properties ?? new NameValueCollection(), InstallerConfigurationMode.EMBEDDED_CONFIGURATION);
            // Each installer gets its own working folder under the run folder.
            installerApi.SetWorkingDirectory(Path.Combine(Run, "work-" + Guid.NewGuid().ToString("N")));
            return installerApi;
        }

        private static void Seed(string key, string name, string value)
        {
            RegistryHelper.GetInstance().CreateRegKey(key);
            RegistryHelper.GetInstance().SetRegValue(key, name, value, RegistryValueKind.String);
        }

        private static void Install(string hostStandIn, string folder)
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(Root, "stubs", "hosts", hostStandIn), Path.Combine(folder, hostStandIn));
        }

        private static string FindRoot(string folder)
        {
            // Trimming the trailing separator makes GetDirectoryName return the parent rather than
            // the same folder. If no Installer.sln is found up to the drive root, GetDirectoryName
            // returns null and Path.Combine throws.
            return File.Exists(Path.Combine(folder, "Installer.sln")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar)));
        }
    }

    /// <summary>All test classes share the stand-ins, so they run one at a time, and the servers stop after them.</summary>
    [CollectionDefinition("StandIns")]
    public class StandInsCollection : ICollectionFixture<StandInsCollection.Servers>
    {
        /// <summary>
        /// xUnit creates one Servers for the whole collection and disposes it after the
        /// collection's last test.
        /// </summary>
        public class Servers : IDisposable
        {
            public void Dispose()
            {
                StandIns.StopServers();
            }
        }
    }

    /// <summary>Test helper: what an InstallerAPI raised, and a wait for the end of a step.</summary>
    internal class RaisedEvents
    {
        public readonly List<string> Seen = new List<string>();
        /// <summary>
        /// Stays signalled after an ending event until one Wait consumes it, so an event that
        /// arrives before Wait is not lost; a second ending event before that Wait does not queue a
        /// second release.
        /// </summary>
        private readonly AutoResetEvent done = new AutoResetEvent(false);

        public RaisedEvents(InstallerAPI installerApi)
        {
            installerApi.onStepChangedEvent += step => Add("step " + step, false);
            installerApi.onProgressChangedEvent += results => Add("progress " + results[0], false);
            // Errors and the two completion events end a step; step changes and progress updates
            // do not.
            installerApi.onErrorEvent += error => Add("error " + error.Error, true);
            installerApi.onDownloadCompletedEvent += () => Add("download completed", true);
            installerApi.onInstallationCompletedEvent += () => Add("installation completed", true);
        }

        public bool Wait(int milliseconds = 60000)
        {
            return done.WaitOne(milliseconds);
        }

        private void Add(string raised, bool ends)
        {
            // Handlers may run on other threads, so additions to the list are locked.
            lock (Seen)
            {
                Seen.Add(raised);
            }
            if (ends)
            {
                done.Set();
            }
        }
    }
}
