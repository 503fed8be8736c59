/*
 * Tests how InstallerAPI gets its configuration: the cab lists read from the locally served
 * catalog, the error on an unknown product, params read from an ini file and a new id written back
 * to it, analytics events in the log, and creation of the working folder.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;
using Zenleren.BraraRio.Installer.Library.Core;
using Zenleren.BraraRio.Installer.Library.Properties;

namespace Zenleren.BraraRio.Installer.Library.Tests
{
    [Collection("StandIns")]
    public class ConfigurationTests
    {
        [Fact]
        public void CheckConfigurationFillsTheCabListsFromTheCatalog()
        {
            StandIns.UseServer();
            InstallerAPI installerApi = StandIns.NewInstaller();
            RaisedEvents raised = new RaisedEvents(installerApi);

            installerApi.CheckConfiguration();

            // A successful check raises no event at all.
            Assert.Empty(raised.Seen);
            Assert.Equal(new[] { "collectives" }, installerApi.GetSharedCabsList().Select(cab => cab.name));
            Assert.Equal(new[] { "mtk" }, installerApi.GetCoreCabsList().Select(cab => cab.name));
            Assert.Equal("vs2013redist.inf", installerApi.GetPartnerCabsList().Single().inf_name);
            // Three cabs in all, one from each of the shared, core and partner sections.
            Assert.Equal(3, installerApi.GetListOfCabsToDownload().Count);
        }

        [Fact]
        public void AnUnknownProductRaisesTheConfigurationError()
        {
            StandIns.UseServer();
            // Settings.Default is shared by every test in the collection, so the product code is
            // put back in finally.
            Settings.Default["ProductCode"] = "UNKNOWN";
            try
            {
                InstallerAPI installerApi = StandIns.NewInstaller();
                RaisedEvents raised = new RaisedEvents(installerApi);

                installerApi.CheckConfiguration();

                Assert.Equal(new[] { "error " + InstallerError.ErrorOnConfiguration }, raised.Seen);
                // A failed check leaves the download list empty.
                Assert.Empty(installerApi.GetListOfCabsToDownload());
            }
            finally
            {
                Settings.Default["ProductCode"] = "BRR";
            }
        }

        [Fact]
        public void TheConfigFileModeTakesTheParamsFromTheFileAndWritesBackANewDistinctId()
        {
            string configFile = Path.Combine(StandIns.Run, "params.ini");
            // The [params] keys become analytics properties. campaign_id is read from the [HnC]
            // section without the section name becoming a key, and the two _inst_flag entries end
            // up in the registry.
            File.WriteAllLines(configFile, new[] { "[params]", "affiliate_id=123", "p=client_x", "[HnC]", "campaign_id=spring", "_inst_flag_no_app=1", "_inst_flag_redirect_browser=https://example.test/welcome" });

            InstallerAPI installerApi = new InstallerAPI(new NameValueCollection(), InstallerConfigurationMode.CONFIGURATION_FILE, configFile);

            var properties = installerApi.GetMixPanelConfiguration().GetMixPanelProperties();
            Assert.Equal("123", properties["affiliate_id"]);
            Assert.Equal("client_x", properties["p"]);
            Assert.Equal("spring", properties["campaign_id"]);
            Assert.False(properties.ContainsKey("HnC"));
            Assert.StartsWith("INST:", (string)properties["distinct_id"]);
            // The generated distinct_id, which starts with INST:, is written back into the same
            // ini file.
            Assert.Contains("distinct_id=" + properties["distinct_id"], File.ReadAllLines(configFile));
            Assert.Equal(1, RegistryHelper.GetInstance().GetRegValue(@"SOFTWARE\ZenleRen\BraraRio", "NoAppMode"));
            Assert.Equal("https://example.test/welcome", RegistryHelper.GetInstance().GetRegValue(@"SOFTWARE\ZenleRen\BraraRio", "RedirectBrowser"));
        }

        [Fact]
        public void TheManagersAnalyticsEventsAreLoggedAsJson()
        {
            // Building the installer is enough to log the started event together with the given
            // properties.
            StandIns.NewInstaller(new NameValueCollection { { "affiliate_id", "4242" }, { "campaign_id", "~~~~~" } });

            string log = File.ReadAllText(Path.Combine(Path.GetTempPath(), "BraraRioInstaller.log"));
            Assert.Contains("\"affiliate_id\":\"4242\"", log);
            Assert.Contains(",\"event\": \"Started installer executable\"}", log);
            // The query's data, decoded as a server decodes a query, is the JSON again.
            string data = log.Split('\n').Last(line => line.Contains("NotSignedCloudGet requestUri:")).Split(new[] { "?data=" }, StringSplitOptions.None)[1].Trim();
            // The data is URL-decoded, then Base64-decoded, then read as ASCII to get the JSON
            // back.
            Assert.Contains("\"campaign_id\":\"~~~~~\"", Encoding.ASCII.GetString(Convert.FromBase64String(WebUtility.UrlDecode(data))));
        }

        [Fact]
        public void SetWorkingDirectoryCreatesTheFolder()
        {
            InstallerAPI installerApi = StandIns.NewInstaller();
            string folder = Path.Combine(StandIns.Run, "new", "work");

            // Creates both nested folders, although neither exists yet.
            installerApi.SetWorkingDirectory(folder);

            Assert.True(Directory.Exists(folder));
            // The getter returns the path exactly as it was given.
            Assert.Equal(folder, installerApi.GetWorkingDirectory());
        }
    }
}
