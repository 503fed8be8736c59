/*
 * Exception type carrying only a message, so installation errors can be caught by type.
 */
using System;

namespace Zenleren.BraraRio.Installer.Library.Sentry
{
	public class MTKInstallationError : Exception
	{
		public MTKInstallationError(string strMessage) : base(strMessage)
		{

		}
	}
}
