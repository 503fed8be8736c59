/*
 * Checks the embedded signature of a file through a WinTrust instance that logs through this
 * installer's logger. The result is written to the debug log and returned.
 */
using ZenleRen.YAP.Security.SecurityCertificate;
using Zenleren.BraraRio.Installer.Library.Support;
using Zenleren.BraraRio.Installer.Support;

namespace Zenleren.BraraRio.Installer.Library.Security
{
    internal class SignatureVerifier
    {
        private readonly Logger _logger;
        private readonly WinTrust _verifier;

        public SignatureVerifier()
        {
            _logger = Logger.GetInstance();
            _verifier = new WinTrust(_logger.ToSecurityLogger());
        }

        /// <summary>
        /// Returns the verifier's result unchanged; a false result is only logged here, and the
        /// caller acts on it.
        /// </summary>
        public bool VerifySingnature(string cabPath)
        {
            var fIsValid = _verifier.VerifyEmbeddedSignature(cabPath);
            _logger.Debug($"Integrity check of file {cabPath} returned {fIsValid}");
            return fIsValid;
        }

    }
}
