/*
 * Checks an online XML settings file for the newest app version and records whether this build is
 * current, should update, or must update, along with a store link. CheckForUpdates runs
 * _CheckVersion as a coroutine on the shared runtime behaviour. That coroutine fetches the URL
 * from the BuildProfile, passes the text to ParseVersionInfo, and then calls one of the two
 * callbacks. ParseVersionInfo writes the static status and store URL that latestUpdateStatus and
 * OpenStorePage read. Versions are compared as integers built by ConvertToNumericVersion.
 */
using System;
using System.Collections;
using System.Xml.Linq;
using LordaRel;
using CX.Internal;
using UnityEngine;

namespace LORDAVIO.AppUpdates.API
{
    /// <summary>
    /// Check for app updates and redirect to the app store, or go to a store
    /// page directly. Minimum version settings are configured in the BuildProfile
    /// for online configuration.
    /// </summary>
    public static class cxAppUpdates
    {
        /// <summary>
        /// Only a matching version entry changes this value, so it reads Unknown while a request is
        /// pending or when no entry matched.
        /// </summary>
        static UpdateStatus _latestUpdateStatus;
        /// <summary>
        /// Local clock time when the latest check began, whether or not that check succeeded.
        /// </summary>
        static DateTime _lastCheck;
        /// <summary>
        /// Stays null until a check finds a matching entry, and keeps its value when later checks
        /// match nothing.
        /// </summary>
        static string _storeURL;

        public static UpdateStatus latestUpdateStatus { get { return _latestUpdateStatus; } }
        public static DateTime lastCheck { get { return _lastCheck; } }

        /// <summary>
        /// Check for updates by querying the online configuration file specified in the BuildProfile
        /// </summary>
        /// <param name="checkCompleted">Callback when check is completed with the latest status</param>
        /// <param name="checkFailed">Callback when check has failed</param>
        public static void CheckForUpdates(Action<UpdateStatus> checkCompleted, Action<string> checkFailed)
        {
            // Wrapping both callbacks lets either one be null, because the coroutine calls them
            // without checking.
            InternalUtil.GetRuntimeBehaviour().StartCoroutine(_CheckVersion((ok) => { if (checkCompleted != null) checkCompleted(ok); }, (fail) => { if (checkFailed != null) checkFailed(fail); }));
        }

        /// <summary>
        /// Open the app store page for this version of the game.
        /// Requires the proper settings configured in the BuildProfile
        /// </summary>
        public static void OpenStorePage()
        {
            // Nothing happens until some check has stored a store_url.
            if (string.IsNullOrEmpty(_storeURL)) return;
            Application.OpenURL(_storeURL);
        }

        /// <summary>
        /// Internal IEM for checking versions and parsing the online settings
        /// </summary>
        static IEnumerator _CheckVersion(Action<UpdateStatus> checkCompleted, Action<string> checkFailed)
        {
            // This is set before any exit path, so a failed or unmatched check never leaves an
            // earlier status in place.
            _latestUpdateStatus = UpdateStatus.Unknown;
            _lastCheck = DateTime.Now;

            var bp = CxApi.Settings.BuildProfile;
            var completed = false;
            if(bp != null && bp.onlineSettings)
            {
                var url = bp.onlineSettingsURL;
                if (!string.IsNullOrEmpty(url))
                {
                    // Each @@rnd@@ token becomes a random non-negative integer, so repeated
                    // requests use different URLs.
                    url = url.Replace("@@rnd@@", "" + UnityEngine.Random.Range(0, int.MaxValue));
                    WWW www = new WWW(url);

                    // This loop polls once a second, so a result can arrive up to a second after
                    // the download ends.
                    while (!www.isDone)
                    {
                        yield return new WaitForSeconds(1f);
                    }

                    if (!string.IsNullOrEmpty(www.error))
                    {
                        www.Dispose();
                    }
                    else
                    {
                        ParseVersionInfo(www.text);
                        // This is true even when the text is not valid settings XML or no entry
                        // matches, and in that case checkCompleted receives Unknown instead of
                        // checkFailed being called.
                        completed = true;
                        www.Dispose();
                    }
                }
            }

            if (completed)
            {
                checkCompleted(_latestUpdateStatus);
            }
            else if(bp == null || !bp.onlineSettings || string.IsNullOrEmpty(bp.onlineSettingsURL))
            {
                // A missing configuration gets its own message; a download error falls through to
                // the generic one below.
                checkFailed("Version checking requires valid online settings configured in the BuildProfile");
            }
            else
            {
                checkFailed("Failed to load online version info");
            }
        }


        /// <summary>
        /// Convert a string version back into a number
        /// </summary>
        /// <param name="v">Version info</param>
        /// <returns>Version as integer</returns>
        static int ConvertToNumericVersion(string v)
        {
            // Reads right to left. Digits add at rising powers of ten within a part, and each dot
            // moves to the next factor of 1000, so parts are weighted 1, 1000, 1000000 and so on.
            // For "1.2.3", 3 gives 3, 2 gives 2000 and 1 gives 1000000, for a total of 1002003.
            // Characters other than digits and dots are skipped, and an empty string gives 0.
            int version = 0;
            int scale = 1;
            int digitWeight = 1;
            for (int i = v.Length - 1; i >= 0; --i)
            {
                char c = v[i];
                if (IsNumeric(c))
                {
                    version += (int.Parse("" + c) * (digitWeight * scale));
                    digitWeight *= 10;
                }
                else if (c == '.')
                {
                    scale *= 1000;
                    digitWeight = 1;
                }
            }
            return version;
        }


        /// <summary>
        /// Accepts only the ASCII characters 0 through 9.
        /// </summary>
        static bool IsNumeric(char c)
        {
            if (c == '0') return true;
            if (c == '1') return true;
            if (c == '2') return true;
            if (c == '3') return true;
            if (c == '4') return true;
            if (c == '5') return true;
            if (c == '6') return true;
            if (c == '7') return true;
            if (c == '8') return true;
            if (c == '9') return true;
            return false;
        }

        static void ParseVersionInfo(string config)
        {
            XDocument doc = null;
            // Empty text, unparsable XML, or a root other than settings leaves doc null, so the
            // method changes nothing.
            if (!string.IsNullOrEmpty(config))
            {
                bool isValid = false;
                try
                {
                    doc = XDocument.Parse(config);
                    isValid = (doc.Root.Name.ToString().Equals("settings"));
                }
                catch (Exception) { isValid = false; }

                if (!isValid)
                {
                    Debug.LogWarning("[lordarel] online settings file was invalid!");
                    doc = null;
                }
            }
            
            if (doc != null)
            {
                XElement p;
                XElement root = doc.Root;
                p = root.Element("versions");
                if (p != null)
                {
                    // Every version element is visited with no early exit, so when several entries
                    // pass the filters, the last one in document order sets the status and store
                    // URL.
                    var enm = p.Elements("version");
                    if (enm != null)
                    {
                        foreach (XElement k in enm)
                        {
                            if (k.Attributes() != null)
                            {
                                XAttribute prof, platform, storeURL, version, minVersion;
                                storeURL = k.Attribute("store_url");
                                version = k.Attribute("version");
                                minVersion = k.Attribute("min_version");
                                platform = k.Attribute("platform");
                                prof = k.Attribute("profile");


                                // Entries without both store_url and version are skipped.
                                if (storeURL != null && version != null)
                                {
                                    string ps = platform != null ? platform.Value : string.Empty;
                                    string prfs = prof != null ? prof.Value : string.Empty;
                                    bool ok = true;

                                    // An absent or empty profile matches any build. A present
                                    // profile must equal the BuildProfile name, ignoring case.
                                    if (!string.IsNullOrEmpty(prfs) && prfs.ToLower() != CxApi.Settings.BuildProfile.name.ToLower())
                                    {
                                        ok = false;
                                    }

                                    // The platform attribute is lowercased and compared with
                                    // CxApi.GetPlatformString() exactly as that call returns it.
                                    if (ok && !string.IsNullOrEmpty(ps) && ps.ToLower() != CxApi.GetPlatformString())
                                    {
                                        ok = false;
                                    }

                                    if (ok)
                                    {
                                        // v1 is the listed version and v2 is this app's version.
                                        int v1 = ConvertToNumericVersion(version.Value);
                                        int v2 = ConvertToNumericVersion(CxApi.Settings.GetAppVersion());
                                        if (v2 < v1)
                                        {
                                            // Example: the app is 1.0.0 (1000000), the listed
                                            // version is 1.2.0 (1002000) and min_version is 1.1.0
                                            // (1001000). The app is below both, so the result is
                                            // UpdateRequired; with min_version 0.9.0 it would be
                                            // UpdateAvailable. An app at or above the listed
                                            // version is LatestVersion, whatever min_version says.
                                            if (minVersion != null && v2 < ConvertToNumericVersion(minVersion.Value))
                                            {
                                                _latestUpdateStatus = UpdateStatus.UpdateRequired;
                                            }
                                            else
                                            {
                                                _latestUpdateStatus = UpdateStatus.UpdateAvailable;
                                            }
                                        }
                                        else
                                        {
                                            _latestUpdateStatus = UpdateStatus.LatestVersion;
                                        }
                                        _storeURL = storeURL.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    } // end AppUpdates class
}
