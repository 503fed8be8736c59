/*
 * Builds telemetry events for an installer run and sends each one as an HTTP GET whose query
 * string carries the event as base64 JSON. The constructor fills one shared MixPanelInfo with base
 * properties (token, ids, OS data, stub version), then overlays every incoming parameter except
 * HnC and product_key, so a caller value replaces a default under the same key. Post overloads
 * write the event name and extra properties into that shared object, so those properties go out
 * again with every later event; PostNotAppend overloads work on a copy and leave it unchanged.
 * PostStartedExecutable sets the start time that every time_elapsed_since_start_event subtracts,
 * so it must run before them. Send and serialization failures are logged, never thrown.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using Zenleren.BraraRio.Installer.Library.Properties;
using Zenleren.BraraRio.Installer.Library.Support;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Net;
using System.IO;
using System.Text;



namespace Zenleren.BraraRio.Installer.Library.MixPanel
{
    public class MixPanelHelper
    {
        /// <summary>
        /// Endpoint prefix; PostTelemetry appends the escaped base64 payload directly after data=.
        /// </summary>
        const string mixPanel_url = "https://telemetry.example/track/?data=";
        /// <summary>
        /// Shared event state: base properties plus everything AddProperties and the Post overloads
        /// have merged in; each Post overwrites its Event.
        /// </summary>
        private MixPanelInfo mMixPanelInfo;
        /// <summary>
        /// Offset from getUTCTimeBase at the moment PostStartedExecutable ran; it stays zero until
        /// then.
        /// </summary>
        private TimeSpan startTime;
        /// <summary>
        /// Refreshed from the registry by PostCompletedInstallationSuccessfully and
        /// PostBraraRiolaunched.
        /// </summary>
        private string sAppVersion = string.Empty;
        Logger logger;
        /// <summary>
        /// Used only for the Properties dictionary; Serialize writes the envelope around it by
        /// hand.
        /// </summary>
        JavaScriptSerializer json = new JavaScriptSerializer();
        /// <summary>
        /// Client id: the "p" parameter, or Settings.Default.DefaultClientID when that is missing
        /// or empty.
        /// </summary>
        private string sP;
        /// <summary>
        /// One id sent under three keys: distinct_id, d_id and installation_id.
        /// </summary>
        private string sDistinct_id;
        private NameValueCollection paramsCollection;

        /// <summary>
        /// Order matters: ParamsCollection, sP and sDistinct_id must be set before
        /// GetDefaultMixPanelInfo, which reads all three.
        /// </summary>
        public MixPanelHelper(NameValueCollection ParamsCollection)
        {
            this.logger = Logger.GetInstance();
            
            this.mMixPanelInfo = new MixPanelInfo(); 
            this.ParamsCollection = ParamsCollection;
            if (string.IsNullOrEmpty(ParamsCollection["p"]))
                sP = Settings.Default.DefaultClientID;
            else
                sP = ParamsCollection["p"];

            if (string.IsNullOrEmpty(ParamsCollection["distinct_id"]))
            {
                // A new id is made for each instance, e.g. "INST:" followed by a 36-character
                // hyphenated GUID, so two helpers in one run report different ids.
                Guid g = Guid.NewGuid();
                sDistinct_id = "INST:" + g.ToString();
            }
            else
                sDistinct_id = ParamsCollection["distinct_id"];
            this.GetDefaultMixPanelInfo(ref this.mMixPanelInfo);
            // Runs after the defaults, so a parameter such as campaign_id or token replaces the
            // default value stored under that key.
            this.SetInjectedParams(ref this.mMixPanelInfo, ParamsCollection);
        }


        public NameValueCollection ParamsCollection
        {
            get
            {
                return this.paramsCollection;
            }
            set
            {
                this.paramsCollection = value;
            }
        }

        /// <summary>
        /// Merges into the shared object, so these properties also go out with later events,
        /// including the copies made by PostNotAppend; a null collection is ignored.
        /// </summary>
        public void AddProperties(NameValueCollection properties)
        {
            if (properties != null && mMixPanelInfo != null)
            {
                foreach (string key in properties.AllKeys)
                    setPropertyInDictionary(mMixPanelInfo.Properties, key, properties[key]);
            }
        }

        /// <summary>
        /// Persists the raw parameters, not the merged telemetry properties.
        /// </summary>
        public void WriteParamsInRegistry()
        {
            RegistryHelper.WriteConfigurationParamsIntoTheRegistry(ParamsCollection);
        }

        public void WritePreInstallInRegistry()
        {
            RegistryHelper.WriteConfigurationPreInstallIntoTheRegistry(ParamsCollection);
        }

        /// <summary>
        /// Returns the live shared dictionary, not a copy, so a caller's changes appear in later
        /// events; a new empty dictionary is returned only when there is no shared one.
        /// </summary>
        public Dictionary<string, object> GetMixPanelProperties()
        {
            var disctMixPanelProperties = new Dictionary<string, object>();
            if (mMixPanelInfo != null && mMixPanelInfo.Properties != null)
            {
                disctMixPanelProperties = mMixPanelInfo.Properties;
            }
            return disctMixPanelProperties;
        }

        /// <summary>
        /// Keeps HnC and product_key out of the properties and adds or replaces every other key;
        /// the result is true in every case.
        /// </summary>
        private bool SetInjectedParams(ref MixPanelInfo defaultMPI, NameValueCollection ParamsCollection)
        {
            bool ret = true;
            
            foreach (string ParamKey in ParamsCollection.AllKeys)
            {
                if (ParamKey != "HnC" && ParamKey != "product_key")
                {
                    setPropertyInDictionary(defaultMPI.Properties, ParamKey, ParamsCollection[ParamKey]);
                }
            }
            return ret;
        }

        /// <summary>
        /// Reuses the shared object, so properties merged by earlier Post calls are sent again.
        /// </summary>
        public void Post(string EventName)
        {
            mMixPanelInfo.Event = EventName;
            PostTelemetry(mMixPanelInfo);
        }
        /// <summary>
        /// Upsert: replaces the value of an existing key or adds the key. A failure, such as a null
        /// key, is logged and the dictionary is left unchanged.
        /// </summary>
        private void setPropertyInDictionary(Dictionary<string, object> dict, string newProperty, object newPropertyValue)
        {
            try
            {
                if (dict.ContainsKey(newProperty))
                {
                    dict[newProperty] = newPropertyValue;
                }
                else
                    dict.Add(newProperty, newPropertyValue);

            }
            catch (Exception ex)
            {
                logger.Error("setPropertyInDictionary - newProperty:" + newProperty + " - value:" + newPropertyValue + " -Except:" + ex.Message);
            }
        }

        
        /// <summary>
        /// Upserts each source pair into the target, with the source value winning on duplicates.
        /// If an exception occurs, for example because the source is null, it is logged, and any
        /// pairs already copied stay in the target.
        /// </summary>
        private void setDictInDictionary(Dictionary<string, object> dictTarget, Dictionary<string, object> dictSource)
        {

            try
            {
                foreach (var pair in dictSource)
                {
                    if (dictTarget.ContainsKey(pair.Key))
                    {
                        dictTarget[pair.Key] = pair.Value;
                    }
                    else
                        dictTarget.Add(pair.Key, pair.Value);
                }


            }
            catch (Exception ex)
            {
                logger.Error("setDictInDictionary - Except:" + ex.Message);
            }
        }



        /// <summary>
        /// One-off event: the copy gets the event name and the property, and the shared object
        /// keeps neither.
        /// </summary>
        public void PostNotAppend(string EventName, string newProperty, object newPropertyValue)
        {
            MixPanelInfo mixPanelInfo = new MixPanelInfo(mMixPanelInfo);
            mixPanelInfo.Event = EventName;
            setPropertyInDictionary(mixPanelInfo.Properties, newProperty, newPropertyValue);
            PostTelemetry(mixPanelInfo);
        }

        /// <summary>
        /// Same as the single-property overload, with every dictionary pair upserted into the copy.
        /// </summary>
        public void PostNotAppend(string EventName, Dictionary<string, object> PropertiesDictionary)
        {
            MixPanelInfo mixPanelInfo = new MixPanelInfo(mMixPanelInfo);
            mixPanelInfo.Event = EventName;
            setDictInDictionary(mixPanelInfo.Properties, PropertiesDictionary);
            PostTelemetry(mixPanelInfo);
        }


        /// <summary>
        /// Unlike PostNotAppend, the property stays in the shared object and goes out with every
        /// later event until it is replaced.
        /// </summary>
        public void Post(string EventName, string newProperty, object newPropertyValue)
        {
            mMixPanelInfo.Event = EventName;
            setPropertyInDictionary(mMixPanelInfo.Properties, newProperty, newPropertyValue);
            PostTelemetry(mMixPanelInfo);
        }

        public void Post(string EventName, Dictionary<string, object> PropertiesDictionary)
        {
            mMixPanelInfo.Event = EventName;
            setDictInDictionary(mMixPanelInfo.Properties, PropertiesDictionary);
            PostTelemetry(mMixPanelInfo);

        }

        /// <summary>
        /// Only Properties goes through the serializer, and the event name is placed between quotes
        /// as it stands. For example, properties {"p":"x"} and the event Installer launched give
        /// {"properties":{"p":"x"},"event": "Installer launched"}. On a serializer error it logs
        /// the error and returns the text built before it.
        /// </summary>
        string Serialize(MixPanelInfo mixPanelInfo)
        {
           string json_s =  string.Empty;
            try
            {
                json_s = "{\"properties\":";
                json_s += json.Serialize(mixPanelInfo.Properties);
                json_s += ",\"event\": \"" + mixPanelInfo.Event + "\"}";
            }
            catch (Exception ex)
            {
                logger.Error("MixPanel Serialization Exception:" + ex.Message);
            }
            return json_s;

        }
        /// <summary>
        /// Serializes the event, logs the JSON at debug level and sends it; any exception is logged
        /// and the caller carries on.
        /// </summary>
        private void PostTelemetry(MixPanelInfo mixPanelInfo)
        {
            try
            {
                
                string json_s = Serialize(mixPanelInfo);
                logger.Debug("MixPanel PostTelemetry json:" + json_s);
                // The JSON travels base64-encoded, then escaped, in the query string. Encoding.ASCII
                // turns any non-ASCII character into '?' before encoding.
                string base64 = Uri.EscapeDataString(Convert.ToBase64String(Encoding.ASCII.GetBytes(json_s)));
                // Escaping keeps the base64 characters '+', '/' and '=' intact in the query string
                // as %2B, %2F and %3D.
                NotSignedCloudGet(mixPanel_url + base64);
            }
            catch (Exception ex)
            {
                logger.Error("MixPanel PostTelemetry Exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Sends a GET using the current user's default credentials. The response and the reader
        /// are closed in finally whether or not the call threw, and errors are only logged.
        /// </summary>
        private bool NotSignedCloudGet(string requestUri)
        {
        bool ret = false;
        HttpWebResponse response = null;
        StreamReader readStream = null;

            logger.Debug("MixPanel NotSignedCloudGet requestUri:" + requestUri);
            try
            {
            HttpWebRequest request = WebRequest.Create(requestUri) as HttpWebRequest;
            // Set some reasonable limits on resources used by this request
            request.MaximumAutomaticRedirections = 4;
            // This limit is in kilobytes, so response headers over 4 KB make GetResponse throw,
            // and the exception is logged below.
            request.MaximumResponseHeadersLength = 4;
            // Set credentials to use for this request.
            request.Credentials = CredentialCache.DefaultCredentials;
            // A non-success status also surfaces as an exception here and ends up in the catch.
            response = request.GetResponse() as HttpWebResponse;
            //extracting response string
            readStream = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            }

            catch (Exception ex)
            {
                logger.Error("MixPanel NotSignedCloudGet:" + ex.Message);
            }
        finally
        {
            if (response != null)
            {
                response.Close();
            }

            if (readStream != null)
            {
                readStream.Close();
            }

        }

        return ret;
        }
        private bool getDataFromFileName(ref string sP, ref string sDistintId)
        {

            bool ret = false;
           
            
            return ret;

        }

        /// <summary>
        /// Picks the token by the full path of the running executable. When "_DEV." occurs past
        /// index 0, as in C:\tmp\setup_DEV.exe, the DEV token is used.
        /// </summary>
        private string getToken()
        {
            string sToken = "<MIXPANEL_TOKEN>";
            string sFileName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

            
            if (sFileName.IndexOf("_DEV.") > 0)
            {
                
                sToken = "<MIXPANEL_DEV_TOKEN>";
                logger.Debug("current fileName:" + sFileName + " is DEV, so use the DEV token");
            }

            return sToken;
        }
        /// <summary>
        /// Empty when no registry helper instance exists; otherwise whatever GetBraraRioVersion
        /// returns.
        /// </summary>
        private string GetAppVersion()
        {
            string sAppVersion = string.Empty;
            if (RegistryHelper.GetInstance() != null)
                sAppVersion = RegistryHelper.GetInstance().GetBraraRioVersion();
            return sAppVersion;
        }

        private string GetAssemblyFileversion()
        {
            string sAssenblyFileVersion = string.Empty;
            sAssenblyFileVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            return sAssenblyFileVersion;
        }

        /// <summary>
        /// Reads sP, sDistinct_id and ParamsCollection, so the constructor sets them first; it
        /// returns false every time, and the constructor ignores the result.
        /// </summary>
        private bool GetDefaultMixPanelInfo(ref MixPanelInfo defaultMPI)
        {
            bool ret = false;
            setPropertyInDictionary(defaultMPI.Properties, "context", "installer");
            string sToken = getToken();
            setPropertyInDictionary(defaultMPI.Properties, "token", sToken);
            setPropertyInDictionary(defaultMPI.Properties, "distinct_id", sDistinct_id);
            setPropertyInDictionary(defaultMPI.Properties, "d_id", sDistinct_id);

            setPropertyInDictionary(defaultMPI.Properties, "p", sP);
            
            setPropertyInDictionary(defaultMPI.Properties, "installation_id", sDistinct_id);
            setPropertyInDictionary(defaultMPI.Properties, "device_form_factor", "desktop");
            setPropertyInDictionary(defaultMPI.Properties, "os_name", "Windows");
            // A missing affiliate_id is stored as a null value, whereas a missing or empty
            // campaign_id is stored as an empty string.
            setPropertyInDictionary(defaultMPI.Properties, "affiliate_id", ParamsCollection["affiliate_id"]);
            if (!string.IsNullOrEmpty(ParamsCollection["campaign_id"]))
                setPropertyInDictionary(defaultMPI.Properties, "campaign_id", ParamsCollection["campaign_id"]);
            else
                setPropertyInDictionary(defaultMPI.Properties, "campaign_id", "");
            
            string sbuildID = RegistryHelper.GetInstance().GetCurrentWindowsBuild();
            setPropertyInDictionary(defaultMPI.Properties, "windows_build_number", sbuildID);
            // Four-part OS version string, e.g. 10.0.19045.0.
            setPropertyInDictionary(defaultMPI.Properties, "os_version", System.Environment.OSVersion.Version.ToString());
            
            // Bitness is sent as the string "64" or "32", not as a number.
            if(System.Environment.Is64BitOperatingSystem == true)
                setPropertyInDictionary(defaultMPI.Properties, "os_bitness", "64");
            else
                setPropertyInDictionary(defaultMPI.Properties, "os_bitness", "32");
            
            string sAsseblyFileVersion = GetAssemblyFileversion();
            setPropertyInDictionary(defaultMPI.Properties, "stub_installer_version", sAsseblyFileVersion);

            return ret;
        }

        /// <summary>
        /// Milliseconds between now and a point given as an offset from getUTCTimeBase. Both
        /// offsets share that base, so it cancels: with a start offset of 100 s and a current
        /// offset of 102.5 s the result is 2500. The cast drops fractions, so 2500.9 becomes 2500.
        /// </summary>
        private int getDeltaT(TimeSpan startTSTime)
        {
            TimeSpan localTTime = (DateTime.UtcNow - getUTCTimeBase());
            TimeSpan deltaT = localTTime - startTSTime;
            int ms = (int) deltaT.TotalMilliseconds;
            return ms;
        }

        /// <summary>
        /// Before PostStartedExecutable, startTime is zero, so this counts from the time base
        /// itself.
        /// </summary>
        private int getMsFromStart()
        {
            return getDeltaT(this.startTime);
        }

        /// <summary>
        /// Unix-epoch seconds sent as a string; Convert.ToInt64 rounds to the nearest second rather
        /// than truncating.
        /// </summary>
        private string getEpochTime()
        {
            DateTime localTime = DateTime.UtcNow;
            DateTime epoch_start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return Convert.ToInt64((localTime - epoch_start).TotalSeconds).ToString();
        }

        /// <summary>
        /// Sets startTime for every later time_elapsed_since_start_event. Both events go through
        /// Post, so installer_time_of_start_event and client_timestamp stay in the shared
        /// properties: the first is resent with every later event, and the second is overwritten by
        /// each event that sets it.
        /// </summary>
        public void PostStartedExecutable()
        {
            this.startTime = (DateTime.UtcNow - getUTCTimeBase());
            
            // Whole seconds since getUTCTimeBase, truncated by the cast.
            int starttime_s = (int)startTime.TotalSeconds;
            Post("Started installer executable",
                "installer_time_of_start_event", starttime_s);
            Post("Installer launched",
                "client_timestamp", getEpochTime());
        }

        /// <summary>
        /// Post, not PostNotAppend, so client_timestamp is also updated in the shared properties.
        /// </summary>
        public void PostStartedInstallation()
        {
            Post("Downloader started installation",
                    "client_timestamp", getEpochTime());
        }

        public void PostViewedInstallationScreen()
        {
            Post("Viewed installation screen",
                    "client_timestamp", getEpochTime()); 
        }

        /// <summary>
        /// Goes through PostNotAppend so installation_state and the elapsed time don't carry into
        /// later events; with the default argument installation_state is sent as an empty string.
        /// </summary>
        public void PostCancelledInstallation(string installationState = "")
        {
            Dictionary<string, object> PropertiesDictionary = new Dictionary<string, object>();
            PropertiesDictionary.Add("installation_state", installationState);
            PropertiesDictionary.Add("time_elapsed_since_start_event", getMsFromStart());
            PropertiesDictionary.Add("client_timestamp", getEpochTime());
            
            PostNotAppend("Cancelled installation", PropertiesDictionary);
        }

        /// <summary>
        /// A call with only a reason binds here, not to the longer overload, because C# prefers the
        /// candidate that needs no default arguments; this is the one that includes the elapsed
        /// time.
        /// </summary>
        public void PostInstallationInterrupted(string interruptionreason) 
        {
            Dictionary<string, object> PropertiesDictionary = new Dictionary<string, object>();
            PropertiesDictionary.Add("installer_interruption_reason", interruptionreason);
            PropertiesDictionary.Add("time_elapsed_since_start_event", getMsFromStart());
            PropertiesDictionary.Add("client_timestamp", getEpochTime());
            
            PostNotAppend("Installation interrupted", PropertiesDictionary);
        }

        /// <summary>
        /// installation_state is always sent, even when empty, while each other optional field is
        /// added only when non-empty; unlike the one-argument overload, no elapsed time is
        /// included.
        /// </summary>
        public void PostInstallationInterrupted(string interruptionreason, string installationState = "", string errorCode = "", string errorMessage = "", string errorDescription = "", string installerComponent = "", string componentVersion = "", string componentExistingVersion = "", string infName = "")
        {
            Dictionary<string, object> PropertiesDictionary = new Dictionary<string, object>();
            PropertiesDictionary.Add("installer_interruption_reason", interruptionreason);
            PropertiesDictionary.Add("installation_state", installationState);

            if (!string.IsNullOrEmpty(errorCode)) PropertiesDictionary.Add("error_code", errorCode);
            if (!string.IsNullOrEmpty(errorMessage)) PropertiesDictionary.Add("error_message", errorMessage);
            if (!string.IsNullOrEmpty(errorDescription)) PropertiesDictionary.Add("error_description", errorDescription);
            
            if (!string.IsNullOrEmpty(installerComponent)) PropertiesDictionary.Add("installer_component", installerComponent);
            if (!string.IsNullOrEmpty(componentVersion)) PropertiesDictionary.Add("component_version", componentVersion);
            if (!string.IsNullOrEmpty(componentExistingVersion)) PropertiesDictionary.Add("component_existing_version", componentExistingVersion);
            if (!string.IsNullOrEmpty(infName)) PropertiesDictionary.Add("inf_filename", infName);

            PropertiesDictionary.Add("client_timestamp", getEpochTime());

            PostNotAppend("Installation interrupted", PropertiesDictionary);
        }


        public void PostStartedDownload()
        {
            Post("Downloader started download",
                "client_timestamp", getEpochTime());
               
        }

        /// <summary>
        /// Elapsed time is measured from PostStartedExecutable.
        /// </summary>
        public void PostCompletedDownload()
        {
            Dictionary<string, object> PropertiesDictionary = new Dictionary<string, object>();
            PropertiesDictionary.Add("time_elapsed_since_start_event", getMsFromStart());
            PropertiesDictionary.Add("client_timestamp", getEpochTime());
            
            PostNotAppend("Downloader completed download", PropertiesDictionary);
        }

        /// <summary>
        /// app_version is included only when the registry yields a non-empty version; the value is
        /// also kept in sAppVersion.
        /// </summary>
        public void PostCompletedInstallationSuccessfully()
        {
            Dictionary<string, object> PropertiesDictionary = new Dictionary<string, object>();
            sAppVersion = GetAppVersion();
            if (!string.IsNullOrEmpty(sAppVersion))
            {
                PropertiesDictionary.Add("app_version", sAppVersion);
            }
            PropertiesDictionary.Add("time_elapsed_since_start_event", getMsFromStart());
            PropertiesDictionary.Add("client_timestamp", getEpochTime());
            
            PostNotAppend("Downloader completed installation", PropertiesDictionary);
        }

        /// <summary>
        /// message and error_description are sent even when empty, error_code only when non-empty,
        /// and no elapsed time is included.
        /// </summary>
        public void PostInstallerFailure(string message, string description, string errorCode = "")
        {
            Dictionary<string, object> PropertiesDictionary = new Dictionary<string, object>();
            PropertiesDictionary.Add("message", message);
            PropertiesDictionary.Add("error_description", description);
            if (!string.IsNullOrEmpty(errorCode)) PropertiesDictionary.Add("error_code", errorCode.ToString());
            
            PropertiesDictionary.Add("client_timestamp", getEpochTime());
            PostNotAppend("Debug:BraraRio Installation Errors", PropertiesDictionary);
        }

        /// <summary>
        /// Carries the same keys as PostComponentInstallationCompleted; only the event name
        /// differs.
        /// </summary>
        public void PostComponentInstallationStarted(string installerComponent)
        {
            Dictionary<string, object> PropertiesDictionary = new Dictionary<string, object>();

			PropertiesDictionary.Add("installer_component", installerComponent);
            PropertiesDictionary.Add("time_elapsed_since_start_event", getMsFromStart());
            PropertiesDictionary.Add("client_timestamp", getEpochTime());
            PostNotAppend("Component installation started", PropertiesDictionary);
            
        }

        public void PostComponentInstallationCompleted(string installerComponent)
        {
            Dictionary<string, object> PropertiesDictionary = new Dictionary<string, object>();
            PropertiesDictionary.Add("installer_component", installerComponent);
            PropertiesDictionary.Add("time_elapsed_since_start_event", getMsFromStart());
            PropertiesDictionary.Add("client_timestamp", getEpochTime());
            PostNotAppend("Component installation completed", PropertiesDictionary);

        }

        /// <summary>
        /// Base for startTime and getDeltaT. The DateTime has Unspecified kind, so ToUniversalTime
        /// treats it as local time and shifts it by the local UTC offset; at UTC+2 it becomes 22:00
        /// on the previous day. getDeltaT subtracts two offsets from this same base, so the shift
        /// cancels there, but installer_time_of_start_event includes it.
        /// </summary>
        private DateTime getUTCTimeBase()
        {
            DateTime dtutcbase = new DateTime(1970, 1, 1).ToUniversalTime();
            
            return dtutcbase;
        }

        /// <summary>
        /// Uses Post, so app_version and client_timestamp stay in the shared properties. When no
        /// version is found, both are left out and the event carries only what the shared object
        /// already holds.
        /// </summary>
        public void PostBraraRiolaunched()
        {
            Dictionary<string, object> PropertiesDictionary = new Dictionary<string, object>();
            sAppVersion = GetAppVersion();
            if (!string.IsNullOrEmpty(sAppVersion))
            {
                PropertiesDictionary.Add("app_version", sAppVersion);
                PropertiesDictionary.Add("client_timestamp", getEpochTime());
            }
            Post("Installer launched BraraRio application", PropertiesDictionary);

        }
    }

    /// <summary>
    /// Event payload: an event name plus a property bag that the JSON serializer writes as an
    /// object.
    /// </summary>
    public class MixPanelInfo
    {
        /// <summary>
        /// Makes a new dictionary holding the same keys and value references, so adding or
        /// replacing keys on the copy leaves the source untouched; the source and its Properties
        /// must not be null.
        /// </summary>
        public MixPanelInfo(MixPanelInfo mMixPanelInfo)
        {
            this.Properties = new Dictionary<string, object>();
            foreach (var item in mMixPanelInfo.Properties)
            {
                this.Properties.Add(item.Key, item.Value);
            } 
            this.Event = mMixPanelInfo.Event;
        }
        public MixPanelInfo()
        {
            this.Properties = new Dictionary<string, object>();
        }
        public string Event { get; set; }
        public Dictionary<string, object> Properties { get; set; }
    }


}
