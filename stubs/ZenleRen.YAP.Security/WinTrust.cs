// Stand-in for the maker's security library ZenleRen.YAP.Security, which cannot be had here.
// It holds only what the installer calls. The real WinTrust checks a file's Authenticode
// signature; this one only checks that the file is there and not empty, and logs the result.
using System.IO;

namespace ZenleRen.YAP.Security
{
    public interface ISecurityLogger
    {
        void Trace(string message);
        void Debug(string message);
        void Info(string message);
        void Error(string message);
    }
}

namespace ZenleRen.YAP.Security.SecurityCertificate
{
    public class WinTrust
    {
        private readonly ISecurityLogger _logger;

        public WinTrust(ISecurityLogger logger)
        {
            _logger = logger;
        }

        public bool VerifyEmbeddedSignature(string path)
        {
            bool valid = File.Exists(path) && new FileInfo(path).Length > 0;
            _logger.Info("WinTrust::VerifyEmbeddedSignature " + path + ": " + valid);
            return valid;
        }
    }
}
