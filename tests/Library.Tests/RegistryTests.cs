using System.Collections.Specialized;
using Xunit;

namespace Zenleren.BraraRio.Installer.Library.Tests
{
    [Collection("StandIns")]
    public class RegistryTests
    {
        [Fact]
        public void WrittenParamsAreReadBack()
        {
            StandIns.SeedMachine();
            RegistryHelper.WriteConfigurationParamsIntoTheRegistry(new NameValueCollection { { "affiliate_id", "77" }, { "distinct_id", "INST:1" } });
            Assert.Equal("77", RegistryHelper.GetInstance().GetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "AffId"));
            Assert.Equal("INST:1", RegistryHelper.GetInstance().GetInstallId());
            Assert.EndsWith("McInst", RegistryHelper.GetInstance().GetZenleRenInstallationPath());
        }
    }
}
