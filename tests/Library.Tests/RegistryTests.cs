/*
 * Checks RegistryHelper against the file-backed registry under REGISTRY_STUB_ROOT: params are
 * written and read back, and an expandable string is read without its trailing NUL.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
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
            // affiliate_id is stored under the name AffId in the Params key.
            Assert.Equal("77", RegistryHelper.GetInstance().GetRegValue(@"SOFTWARE\ZenleRen\BraraRio\Params", "AffId"));
            Assert.Equal("INST:1", RegistryHelper.GetInstance().GetInstallId());
            Assert.EndsWith("McInst", RegistryHelper.GetInstance().GetZenleRenInstallationPath());
        }

        [Fact]
        public void AnExpandableStringIsReadWithoutItsTerminator()
        {
            // RegistryHelper writes no REG_EXPAND_SZ, so the value is put in the stand-in's store as a machine would hold it.
            string key = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("REGISTRY_STUB_ROOT"), "hkey_local_machine", "software", "zenleren", "expand")).FullName;
            // The file holds the value kind as a four-byte int (2 is the registry's REG_EXPAND_SZ
            // code), followed by the UTF-16 text and its NUL. The folders are lower-case, while
            // the read below uses mixed case.
            File.WriteAllBytes(Path.Combine(key, "path.val"), BitConverter.GetBytes(2).Concat(Encoding.Unicode.GetBytes("C:\\BraraRio\0")).ToArray());

            Assert.Equal("C:\\BraraRio", (string)RegistryHelper.GetInstance().GetRegValue(@"SOFTWARE\ZenleRen\Expand", "Path"));
        }
    }
}
