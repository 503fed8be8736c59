/*
 * Builds the installer's parameter collection from an INI-style config file, filling in defaults
 * where values are missing, and copies two HnC flags into the registry. Read takes fixed keys from
 * the params and HnC sections. It then walks up to 256 HnC keys into a nested collection, which
 * ToURIEscapedQueryString flattens into one escaped string stored under the HnC parameter. A
 * missing distinct_id is generated and written back to the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Microsoft.Win32;

namespace Zenleren.BraraRio.Installer.Library.Support
{
    internal class ConfigFileParamsReader
    {
        static Logger logger = Logger.GetInstance();

		/// <summary>
		/// Each pair becomes key=value and the pairs are joined with &amp;, but the = and &amp; are
		/// escaped too, so the whole result is one data-escaped string: a=1 and b=2 give
		/// a%3D1%26b%3D2. A key with several values yields one pair per value. Any exception makes
		/// it return the empty string.
		/// </summary>
		private static string ToURIEscapedQueryString(NameValueCollection nvc)
        {
            string escapedQueryString = String.Empty;
			try
			{
				string[] queryParams = nvc.AllKeys
					.SelectMany(key => nvc.GetValues(key), (key, value) => String.Format("{0}{1}{2}", Uri.EscapeDataString(key), Uri.EscapeDataString("="), Uri.EscapeDataString(value)))
					.ToArray();
				escapedQueryString = String.Join(Uri.EscapeDataString("&"), queryParams);
			}
			catch (Exception ) { }

            return escapedQueryString;
        }

        /// <summary>
        /// The returned collection always has affiliate_id, distinct_id and p; branding_id,
        /// campaign_id and HnC are added only when found. A call also writes distinct_id to the
        /// file when it is absent, and sets two registry values each time.
        /// </summary>
        public static NameValueCollection Read(string filename)
        {
            NameValueCollection parameters = new NameValueCollection();
            ConfigFileHelper configFile = new ConfigFileHelper(filename);
            string affid = configFile.GetValue("params", "affiliate_id");
            // Blank or whitespace-only values count as missing and fall back to the settings
            // default.
            if (!(String.IsNullOrWhiteSpace(affid)))
            {
                parameters.Add("affiliate_id", affid);
                logger.Info("ConfigFileParamsReader::Read - Affid value found in config file: " + affid);
            }
            else
            {
                parameters.Add("affiliate_id", Properties.Settings.Default.DefaultAffId);
                logger.Info("ConfigFileParamsReader::Read - AffID value not found in config file, using the default one: " + Properties.Settings.Default.DefaultAffId);
            }
			// Unlike the other fixed keys, branding_id has no default and is simply left out when
			// blank.
			var brandingid = configFile.GetValue("params", "branding_id");
			if (!(String.IsNullOrWhiteSpace(brandingid)))
			{
				parameters.Add("branding_id", brandingid);
				logger.Info("ConfigFileParamsReader::Read - BrandingID value found in config file: " + brandingid);
			}
			string distinctid = configFile.GetValue("HnC", "distinct_id");
            if (!(String.IsNullOrWhiteSpace(distinctid)))
            {
                parameters.Add("distinct_id", distinctid);
                logger.Info("ConfigFileParamsReader::Read - DistinctID value found in config file: " + distinctid);
            }
            else
            {
                // The new id carries the INST: prefix and is saved in the HnC section before that
                // section is listed below.
                Guid myguid = Guid.NewGuid();
                parameters.Add("distinct_id", "INST:" + myguid.ToString());
                configFile.IniWriteValue("HnC", "distinct_id", "INST:" + myguid.ToString());
                logger.Info("ConfigFileParamsReader::Read - DistinctID value not found in config file: INST:" + myguid.ToString());
            }
            string clientid = configFile.GetValue("params", "p");
            if (!(String.IsNullOrWhiteSpace(clientid)))
            {
                parameters.Add("p", clientid);
                logger.Info("ConfigFileParamsReader::Read - ClientID value found in config file: " + clientid);
            }
            else
            {
                parameters.Add("p", "tk_desktop_silent");
                logger.Info("ConfigFileParamsReader::Read - ClientID value not found in config file: tk_desktop_silent");
            }
            //read hC section
            List<string> hckeys = configFile.GetSectionKeys("HnC");
            if (hckeys.Count > 0)
            {
                NameValueCollection hCParams = new NameValueCollection();
                logger.Info("ConfigFileParamsReader::Read - About to read keys in the HnC section");
                // Only the first 256 keys are read; any further keys are ignored.
                for (int i = 0; ( (i < hckeys.Count) && (i < 256) ); i++ )
                {
                    string key = hckeys[i];
                    string value = configFile.GetValue("HnC", key);
                    if (!(String.IsNullOrWhiteSpace(value)))
                    {
                        hCParams.Add(key, value);
                        // campaign_id is matched ignoring case and copied to the top level, while
                        // also staying inside the HnC string.
                        if (key.Equals("campaign_id", StringComparison.OrdinalIgnoreCase))
                        {
                            parameters.Add("campaign_id", value);
                        }
                        logger.Info("ConfigFileParamsReader::Read - The following key" + key + " in HnC sections contains a valid value: " + value);
                    }
                    else
                    {
                        logger.Info("ConfigFileParamsReader::Read - The following key in HnC sections contains an invalid value" + key);
                    }
                }
                // If escaping throws, HnC is still added, with an empty value.
                string escapedHcData = ToURIEscapedQueryString(hCParams);
                parameters.Add("HnC", escapedHcData);
            }
            else
            {
                logger.Info("ConfigFileParamsReader::Read - There were no keys on the HnC section");
            }
			//We are going to read this value every time, and reset this on every initialization for the app. affiliate service regardless
			RegistryHelper registryHelper = RegistryHelper.GetInstance();
			var subKey = @"SOFTWARE\ZenleRen\BraraRio";
			//To set the No App Mode flag based on config value to affiliate service
			var val = configFile.GetValue("HnC", "_inst_flag_no_app");
			// The key is created before the two values are set on it.
			registryHelper.CreateRegKey(subKey, false);
			// Any value other than empty or 0 gives 1: so 1 or true set 1, while 0 or an empty
			// entry set 0.
			registryHelper.SetRegValue(subKey, "NoAppMode", val != String.Empty && val != "0" ? 1 : 0, RegistryValueKind.DWord, false);

			//to redirect browser post install
			var val2 = configFile.GetValue("HnC", "_inst_flag_redirect_browser");
			// The value is stored as given, and it is empty when the flag is absent.
			registryHelper.SetRegValue(subKey, "RedirectBrowser", val2, RegistryValueKind.String, false);

			return parameters;
        }
    }
}
