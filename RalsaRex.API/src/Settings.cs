/*
 * Holds the profile data sent to the service and the shared helpers for the registry, HTTP and
 * saved logins. Tools wraps WebClient so that each request starts on a pool thread. The calling
 * thread blocks on an AutoResetEvent until the completion handler or a start failure signals it,
 * and the request is cancelled when no progress arrives within the timeout. Publishing and
 * UserManager build "key=value" string arrays that PostUrl turns into a form POST. WebBase lets an
 * environment variable redirect every request to another host, and UserManager keeps the login in
 * the per-user registry key from GetRegistryKey.
 */
using Microsoft.Win32;
using RalsaRex.Networking;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RCF = RalsaRex.RCF;
using RalsaRex.RCF;
using static RalsaRex.RCF.Extensions;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Net.Security;

namespace RalsaRex.API
{
    /// <summary>
    /// Display strings for audio setups; OrbProfile.AudioType holds one of these, and Publish sends
    /// it escaped as the audiotype value.
    /// </summary>
    public static class AudioTypes
    {
        public static string UnrealMediaServer = "Unreal Media Server (Classic)";
        public static string UnrealMediaServerFlashPlayer = "Unreal Media Server (Flash Player)";
        public static string FlashMediaServer = "Flash Media Server";
        public static string IcecastShoutcast = "Icecast";
        public static string Disabled = "Disabled";
    }

    /// <summary>
    /// Every setting is a string, booleans included as "True"/"False" text, so Publish can escape
    /// and send each field as is. The defaults describe a sample station. ORBID starts at "0" and
    /// is overwritten with the server's ID by a successful Publish.
    /// </summary>
    public class OrbProfile
    {
        public string APIKey = "";
        public string ORBID = "0";

        public string Publish = "False";
        public string Name = "Sample Radio";
        public string City = "Salinas";
        public string State = "CA";
        public string Country = "United States";
        public string Description = "Welcome to my remote using a dummy radio with a fake antenna.";
        public string GridSquare = "CM96er";
        public string RadioName = "Dummy";
        public string Version = "0.9";

        public string ClubMode = "0";
        public string CanTX = "0";
        public string RequireLogin = "False";
        public string PrivacyFromGuests = "0";
        public string GuestsCantRead = "False";
        public string ReservedSlots = "True";
        public string Domain = "";
        public string RadioServerPort = "7000";
        public string UseVOIP = true.ToString();
        public string VOIPPort = "0";
        public string RcfUrl = "";
        public string ShortUrl = "";

        public string AudioType = AudioTypes.Disabled;
        public string AudioDomain = "";
        public string AudioPort = "5119";
        public string AudioAlias = "";
        public string AudioSkype = "";
        public string AudioUrl = "";
        public string AudioUrlTitle = "";

        public string UseUnicode = "False";
        public string UseProxy = false.ToString();
        public string ProxyHost = "proxy.example";
        public string ProxyPort = "9000";
    }


    public static class Tools
    {
        /// <summary>
        /// Joins the given file name onto the folder of the entry assembly, not the working
        /// directory; the name itself is not checked.
        /// </summary>
        public static string GetCurrentPath(string file)
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar + file;
        }

        /// <summary>
        /// Opens SOFTWARE\RalsaRex under HKEY_CURRENT_USER, creating it when absent, and returns
        /// null on any exception. Every caller must therefore check for null and close the key. A
        /// newly created key is writable whatever writable asked for.
        /// </summary>
        public static RegistryKey GetRegistryKey(bool writable = false)
        {
            RegistryKey rk;
            try
            {
                rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\" + @"RalsaRex", writable);
                if (rk == null)
                {
                    rk = Registry.CurrentUser.CreateSubKey("SOFTWARE\\" + @"RalsaRex");
                }
            }
            catch (Exception)
            {
                rk = null;
            }
            return rk;
        }

        /// <summary>
        /// Changes process-wide settings that affect every later WebClient request. With
        /// Expect100Continue false, POST bodies are sent without first waiting for a 100-Continue
        /// reply.
        /// </summary>
        public static void SetupSerivcePointManager()
        {
            ServicePointManager.SetTcpKeepAlive(false, 1000, 1000);
            ServicePointManager.DefaultConnectionLimit = 100;
            ServicePointManager.MaxServicePoints = 100;
            ServicePointManager.MaxServicePointIdleTime = 100000;
            ServicePointManager.Expect100Continue = false;
        }


        /// <summary>
        /// Values correspond to the first field of each line in the versions list, which this code
        /// matches by the prefixes "Clientv09" and "Server09".
        /// </summary>
        public enum ApplicationType : int
        {
            RCForbServerv09 = 0,
            RCForbClientv09,
            Unknown
        }

        static Version TrimVersion(Version ver)
        {
            string[] parts = ver.ToString().Split(new char[] { '.' });
            StringBuilder builder = new StringBuilder();
            if (parts.Length > 3)
            {
                // x.x.x
                for (int i = 0; i < 3; i++)
                {
                    builder.Append(parts[i] + ".");
                }
                ver = new Version(builder.ToString().TrimEnd(new char[] { '.' }));
            }
            return ver;
        }

        public static bool IsUpdateAvailable(ApplicationType type, Version ver, out string url, out Version availableVersion)
        {
            url = null;
            availableVersion = null;

            string lines;
            if (GetUrl("http://download.ralsarex.com/orb/versions.txt", out lines))
            {
                ApplicationType app = ApplicationType.Unknown;

                string url_tmp = null;
                var lineList = lines.Split(new char[] { '\n' });
                foreach (string line in lineList)
                {
                    var fields = line.Split(new char[] { ',' });
                    for (int i = 0; i < fields.Length; i++)
                    {
                        switch (i)
                        {
                            default:
                                break;
                            case 0:
                                if (fields[i].StartsWith("Clientv09"))
                                {
                                    app = ApplicationType.RCForbClientv09;
                                }
                                else if (fields[i].StartsWith("Server09"))
                                {
                                    app = ApplicationType.RCForbServerv09;
                                }
                                break;
                            case 1:
                                // Version 
                                if (app == type)
                                {
                                    availableVersion = TrimVersion(new Version(fields[i]));
                                }
                                break;
                            case 2:
                                // Url 
                                if (app == type)
                                {
                                    url_tmp = fields[i];
                                }
                                break;
                        }
                    }
                }
                if (availableVersion != null && ver.CompareTo(availableVersion) < 0)
                {
                    url = url_tmp;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Raised from the WebClient's progress events during DownloadUrl; subscribers receive the
        /// percentage as the sender object and the full event args second.
        /// </summary>
        public static event DownloadProgressChangedEventHandler DownloadProgress;

        /// <summary>
        /// Returns url unchanged when RALSAREX_WEB_BASE is unset or empty. Otherwise it keeps only
        /// the path and query of url and appends them to the variable's value with trailing slashes
        /// removed, e.g. base B/ and a url ending in /v2/login.php give B/v2/login.php. url must be
        /// absolute, or new Uri throws.
        /// </summary>
        static string WebBase(string url)
        {
            string b = Environment.GetEnvironmentVariable("RALSAREX_WEB_BASE");
            return string.IsNullOrEmpty(b) ? url : b.TrimEnd('/') + new Uri(url).PathAndQuery;
        }


        /// <summary>
        /// Blocks until the file download finishes or stalls, and returns true when no error was
        /// recorded. Cancellation is started from the loop, but the method returns only after the
        /// completion handler or the start failure sets waitEvent.
        /// </summary>
        public static bool DownloadUrl(string url, string file, int timeoutMS = 20000)
        {
            using (var client = new WebClient())
            {
                Exception err = null;

                DateTime lastProgress = DateTime.Now;
                var waitEvent = new AutoResetEvent(false);

                client.Proxy = null;
                client.UseDefaultCredentials = true;
                client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);


                client.DownloadProgressChanged += (s, e) =>
                {
                    lastProgress = DateTime.Now;
                    DownloadProgress?.Invoke(e.ProgressPercentage, e );
                };
                client.DownloadFileCompleted += (s, e) =>
                {
                    try
                    {
                        err = e.Error;
                    }
                    catch (Exception x)
                    {
                        err = x;
                    }
                    finally
                    {
                        waitEvent.Set();
                    }
                };

                // Starting the request on a pool thread lets a failure to start be captured in err
                // and still release the wait below, instead of throwing here.
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    try
                    {
                        client.DownloadFileAsync(new Uri(WebBase(url)), file);
                    }
                    catch (Exception x)
                    {
                        err = x;
                        waitEvent.Set();
                    }
                });

                bool loop = true;
                // Each wait lasts timeoutMS, and the operation is cancelled only when the wait
                // expires with no progress in the last timeoutMS. For example, with 20000 and
                // progress at 15 s, the check at 20 s sees 5 s of silence and waits again.
                while (loop)
                {
                    if (waitEvent.WaitOne(timeoutMS))
                    {
                        loop = false;
                    }
                    else if ((DateTime.Now - lastProgress).TotalMilliseconds > timeoutMS)
                    {
                        err = new Exception("The DOWNLOAD operation has timed out.");
                        try
                        {
                            client.CancelAsync();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return err == null;
            }
        }

        /// <summary>
        /// Fetches url as a string, with the same pool-thread start and stall timeout as
        /// DownloadUrl. Returns true with data set only when a result arrived; cancellation, a
        /// failed start or an error in the response leave data null and return false.
        /// </summary>
        public static bool GetUrl(string url, out string data, int timeoutMS =20000)
        {
            using (var client = new WebClient())
            {

                DateTime lastProgress = DateTime.Now;
                var waitEvent = new AutoResetEvent(false);
                string response = null;

                client.Proxy = null;
                client.UseDefaultCredentials = true;
                client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

                client.DownloadProgressChanged += (s, e) =>
                {
                    lastProgress = DateTime.Now;
                };

                client.DownloadStringCompleted += (s, e) =>
                {
                    try
                    {
                        // Reading Result after an error throws, and the catch turns that into a
                        // null response.
                        if (!e.Cancelled)
                        {
                            response = e.Result;
                        }
                    }
                    catch (Exception)
                    {
                        response = null;
                    }
                    finally
                    {
                        waitEvent.Set();
                    }

                };

                ThreadPool.QueueUserWorkItem((o) =>
                {
                    try
                    {
                        client.DownloadStringAsync(new Uri(WebBase(url)));
                    }
                    catch (Exception)
                    {
                        response = null;
                        waitEvent.Set();
                    }
                });

                bool loop = true;
                while (loop)
                {

                    if (waitEvent.WaitOne(timeoutMS))
                    {
                        loop = false;
                    }
                    else if ((DateTime.Now - lastProgress).TotalMilliseconds > timeoutMS)
                    {
                        try
                        {
                            client.CancelAsync();
                        }
                        catch (Exception)
                        {
                            data = null;
                        }
                    }
                }
                data = response;
                return data != null;
            }
        }

        private static event EventHandler PostProgress;

        /// <summary>
        /// Turns "key=value" strings into form pairs and posts them. Null entries and entries
        /// without '=' are skipped, and only the text between the first and second '=' becomes the
        /// value. An empty array returns false without sending anything. Returns true whenever
        /// bytes came back, even if decoding them failed and response is null; otherwise error
        /// carries the failure.
        /// </summary>
        public static bool PostUrl(string url, string[] data, out string response, out Exception error)
        {
            response = null;
            error = null;
            if (data.Length > 0)
            {
                string[] kvp = null;
                NameValueCollection pairs = new NameValueCollection(data.Length);

                foreach (var s in data)
                {
                    if (s == null)
                    {
                        continue;
                    }
                    kvp = s.Split(new char[] { '=' });
                    if (kvp.Length > 1)
                    {
                        pairs.Add(kvp[0], kvp[1]);
                    }
                }

                var responseData = PostUrl(url, pairs, out error);
                if (responseData != null)
                {
                    try
                    {
                        response = Encoding.UTF8.GetString(responseData);
                    }
                    catch (Exception)
                    {
                        response = null;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts pairs as a form and returns the reply body, or null when the request failed, was
        /// cancelled or never started. error receives the last exception recorded, including the
        /// timeout one. The current thread blocks in the same wait loop as DownloadUrl.
        /// </summary>
        public static byte[] PostUrl(string uri, NameValueCollection pairs, out Exception error,  int timeoutMS = 20000)
        {
            error = null;
            Exception err = null;
            byte[] response = null;


            DateTime lastProgress = DateTime.Now;
            var waitEvent = new AutoResetEvent(false);

            // Adds ValidateRemoteCertificate to the process-wide validation callback, so it takes
            // part in certificate checks for later HTTPS requests in the whole process.
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateRemoteCertificate);

            using (var client = new WebClient())
            {
                client.Proxy = null;
                client.UseDefaultCredentials = true;
                client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                client.Encoding = Encoding.UTF8;

                client.UploadProgressChanged += (s, e) =>
                {
                    lastProgress = DateTime.Now;
                    PostProgress?.Invoke(e.ProgressPercentage, e);
                };


                client.UploadValuesCompleted += (s, e) =>
                {
                    try
                    {
                        if (!e.Cancelled)
                        {
                            response = e.Result;
                        }
                        err = e.Error;
                    }
                    catch (Exception x)
                    {
                        // A wrapping exception, such as the one thrown by reading Result after a
                        // failure, is unwrapped so that error shows the inner cause.
                        if (x.InnerException != null )
                        {
                            err = x.InnerException;
                        } else
                        {
                            err = x;
                        }
                    }
                    finally
                    {
                        waitEvent.Set();
                    }
                };

                ThreadPool.QueueUserWorkItem((o) =>
                {
                    try
                    {
                        client.UploadValuesAsync(new Uri(WebBase(uri)), "POST", pairs);
                    }
                    catch (Exception e)
                    {
                        err = e;
                        response = null;
                        waitEvent.Set();
                    }
                });

                bool loop = true;
                while (loop)
                {

                    if (waitEvent.WaitOne(timeoutMS))
                    {
                        loop = false;
                    }
                    else if ((DateTime.Now - lastProgress).TotalMilliseconds > timeoutMS)
                    {
                        err = new Exception("The POST operation timed out.");
                        try
                        {
                            client.CancelAsync();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                error = err;
            }
            return response;

        }

        /// <summary>
        /// Accepts a server certificate only when there are no policy errors. Otherwise it writes
        /// the subject and the error flags to the console and rejects the certificate.
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            if (error == SslPolicyErrors.None)
            {
                Console.WriteLine("SSL Certificate Valid!");
                return true;
            }

            Console.WriteLine("X509Certificate [{0}] Policy Error: '{1}'",
                cert.Subject,
                error.ToString());
            return false;
        }

        /// <summary>
        /// Passes url to a WebBrowser control with newWindow true, so the page opens in a separate
        /// window; any exception returns false. The control is disposed as soon as Navigate
        /// returns.
        /// </summary>
        public static bool OpenUrlInIE(string url)
        {
            try
            {
                using (WebBrowser browser = new WebBrowser())
                {
                    browser.Navigate(url, true);
                }
                return true;
            }catch(Exception )
            {
                return false;
            }
        }

    }

    /// <summary>
    /// Stores, reads and checks the user's login. The registry values live under the key from
    /// Tools.GetRegistryKey, and each value name is passed through Base64Encode.
    /// </summary>
    public static class UserManager
    {

        static string SALT { get; } = Base64Encode("SALT_PLACEHOLDER");

        /// <summary>
        /// Writes empty strings instead of deleting the values, and ReadSavedLogin treats these as
        /// no saved login. Returns false when the key cannot be opened or a write fails; the key is
        /// closed in both cases.
        /// </summary>
        public static bool ClearSavedLogin()
        {
            RegistryKey rk = Tools.GetRegistryKey(true);
            if (rk != null)
            {
                try
                {
                    rk.SetValue(Base64Encode("ab"), "");
                    rk.SetValue(Base64Encode("cd"), "");
                    rk.Close();
                    return true;
                }
                catch (Exception)
                {
                    rk.Close();
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Each value is passed through Base64Encode and then through EncryptOrDecrypt with SALT.
        /// ReadSavedLogin applies these steps in reverse order, so both methods must change
        /// together.
        /// </summary>
        public static bool SaveLogin(string user, string pass)
        {
            RegistryKey rk = Tools.GetRegistryKey(true);
            if (rk != null)
            {
                try
                {
                    rk.SetValue(Base64Encode("ab"), EncryptOrDecrypt(Base64Encode(user), SALT));
                    rk.SetValue(Base64Encode("cd"), EncryptOrDecrypt(Base64Encode(pass), SALT));
                    rk.Close();
                    return true;
                }
                catch (Exception)
                {
                    rk.Close();
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when both values exist and are non-empty. A missing value makes
        /// GetValue return null and the ToString call throw; the catch then sets both outputs to
        /// null, so the result is false.
        /// </summary>
        public static bool ReadSavedLogin(out string user, out string pass)
        {
            RegistryKey rk = Tools.GetRegistryKey();
            if (rk != null)
            {
                try
                {
                    user = rk.GetValue(Base64Encode("ab")).ToString();
                    pass = rk.GetValue(Base64Encode("cd")).ToString();
                    if (user.Length > 0)
                    {
                        user = Base64Decode(EncryptOrDecrypt(user, SALT));
                    }
                    else
                    {
                        user = null;
                    }
                    if (pass.Length > 0)
                    {
                        pass = Base64Decode(EncryptOrDecrypt(pass, SALT));
                    }
                    else
                    {
                        pass = null;
                    }
                }
                catch (Exception)
                {
                    user = null;
                    pass = null;
                }
                rk.Close();
                return user != null && pass != null;
            }
            else
            {
                user = null;
                pass = null;
                return false;
            }
        }

        /// <summary>
        /// Sends the same request as CheckLogin with getApiKey set; whatever the server replies
        /// comes back in message.
        /// </summary>
        public static bool GetApiKey(string user, string pass, out string message, bool encrypted = false)
        {
            return CheckLogin(user, pass, out message, encrypted, true);
        }

        /// <summary>
        /// When encrypted is false, pass is first hashed with Encryption.GetMD5; when true, it is
        /// taken as already hashed. The form carries a second hash of that value, plus a check
        /// value hashing the escaped user name joined with that same second hash. The call succeeds
        /// only when the reply starts with "Valid". message always holds the reply, or the full
        /// exception text on a transport failure.
        /// </summary>
        public static bool CheckLogin(string user, string pass, out string message, bool encrypted = false, bool getApiKey = false)
        {
            string password = encrypted ? pass : Encryption.GetMD5(pass);
            string[] data = new string[getApiKey ? 4 : 3];
            string response;
            Exception exception;


            data[0] = "user=" + Uri.EscapeDataString(user);
            data[1] = "pass=" + Encryption.GetMD5(password);
            data[2] = "valid=" + Encryption.GetMD5(Uri.EscapeDataString(user) + Encryption.GetMD5(password));
            if (getApiKey)
            {
                data[3] = "getkey=true";
            }
            if (Tools.PostUrl("https://api.ralsarex.com/v2/login.php", data, out response, out exception) && response != null)
            {
                message = response;
                if (response.StartsWith("Valid"))
                {
                    return true;
                }
                return false;
            } else
            {
                if (exception != null)
                {
                    message = exception.ToString();
                }
                else
                {
                    message = "Unknown error";
                }
            }
            return false;
        }

      

        /// <summary>
        /// Posts the logonline flag, optionally with orbId, and returns true when the reply
        /// contains "Valid" anywhere, unlike CheckLogin's prefix test. pass is hashed once here,
        /// and there is no encrypted option. The check value escapes user and hash together,
        /// whereas CheckLogin escapes only the user name. On a transport failure, message is the
        /// response that PostUrl left null.
        /// </summary>
        public static bool TrackUserOnline(string user, string pass, out string message, string orbId = null)
        {
            message = "";
            string[] datax = new string[orbId != null ? 6 : 5];

            datax[0] = "user=" + Uri.EscapeDataString(user);
            datax[1] = "pass=" + Encryption.GetMD5(pass);
            datax[2] = "varMe=valYou";
            datax[3] = "logonline=true";
            datax[4] = "valid=" + Encryption.GetMD5(Uri.EscapeDataString(user + Encryption.GetMD5(pass)));

            if (orbId != null)
            {
                datax[5] = "orbid=" + orbId;
            }
            Exception exception;
            string response = "";

            if (Tools.PostUrl("https://api.ralsarex.com/v2/login.php", datax, out response, out exception))
            {
                if (response.Contains("Valid"))
                {
                    message = response;
                    return true;
                }
                else
                {
                    message = response;
                    return false;
                }
            }
            else
            {
                message = response;
                return false;
            }
        }
    }
}
