/*
 * Runs the RalsaRex web calls, saved logins, update checks, downloads and zip helpers against real
 * local resources instead of mocks. WebStandIn starts an HttpListener on a free loopback port and
 * points RALSAREX_WEB_BASE at it, so the calls under test reach it in place of the public service.
 * Each request's path and decoded form fields are recorded for the test to inspect, and the answer
 * delegate picks the reply. Every test that uses it must dispose it, because the environment
 * variable is process-wide and Dispose puts back the earlier value. The compression test writes
 * into a unique temp folder and polls for results that are produced on another thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using RalsaRex.API;
using RalsaRex.Networking;
using Xunit;

namespace RalsaRex.Tests
{
    /// <summary>
    /// A web service on 127.0.0.1 that the code's web addresses point at through RALSAREX_WEB_BASE.
    /// </summary>
    internal sealed class WebStandIn : IDisposable
    {
        /// <summary>
        /// Saved when the field is initialised, before the constructor overwrites the variable, so
        /// Dispose can put the caller's value back, including null.
        /// </summary>
        readonly HttpListener _listener = new HttpListener();
        readonly string _oldBase = Environment.GetEnvironmentVariable("RALSAREX_WEB_BASE");
        /// <summary>
        /// Concurrent because the listener thread adds entries while the test thread reads them
        /// through Last.
        /// </summary>
        public readonly ConcurrentQueue<KeyValuePair<string, Dictionary<string, string>>> Requests =
            new ConcurrentQueue<KeyValuePair<string, Dictionary<string, string>>>();

        public WebStandIn(Func<string, Dictionary<string, string>, string> answer)
        {
            var port = NetworkingTests.FreeTcpPort();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Environment.SetEnvironmentVariable("RALSAREX_WEB_BASE", "http://127.0.0.1:" + port);
            // Serves one request at a time on a background thread, so the thread never keeps the
            // test process alive; closing the listener makes GetContext throw, which ends the
            // loop.
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); }
                    catch (Exception) { return; }
                    var form = new Dictionary<string, string>();
                    string body;
                    using (var r = new StreamReader(ctx.Request.InputStream)) body = r.ReadToEnd();
                    // Parses a URL-encoded form body: pairs without '=' are skipped, '+' becomes a
                    // space before unescaping, keys stay escaped, and a repeated key keeps its
                    // last value. A body of "a=1&b" gives only a -> "1".
                    foreach (var kv in body.Split('&').Where(x => x.Contains("=")))
                    {
                        var i = kv.IndexOf('=');
                        form[kv.Substring(0, i)] = Uri.UnescapeDataString(kv.Substring(i + 1).Replace('+', ' '));
                    }
                    // The path includes the query, so answer delegates and Last must match on the
                    // full path and query.
                    var path = ctx.Request.Url.PathAndQuery;
                    Requests.Enqueue(new KeyValuePair<string, Dictionary<string, string>>(path, form));
                    var text = answer(path, form);
                    // A null answer becomes a 404 carrying a short body, which is how the tests
                    // make the service look absent.
                    if (text == null) ctx.Response.StatusCode = 404;
                    var b = Encoding.UTF8.GetBytes(text ?? "not found");
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Returns the form of the newest request to that path, or null if none arrived, so a test
        /// sees only the latest call's fields.
        /// </summary>
        public Dictionary<string, string> Last(string path)
        {
            return Requests.Where(r => r.Key == path).Select(r => r.Value).LastOrDefault();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RALSAREX_WEB_BASE", _oldBase);
            _listener.Close();
        }
    }

    public class ApiTests
    {
        [Fact]
        public void Publish_PostsTheStationProfile_AndKeepsTheAssignedId()
        {
            // The first publish sends orbid "0" and gets "Added,ID:42"; Publish stores 42 in
            // ORBID, so the second call sends 42 and gets "Updated,ID:42".
            using (var web = new WebStandIn((p, f) => p == "/v2/publish.php" ? (f["orbid"] == "0" ? "Added,ID:42" : "Updated,ID:42") : null))
            {
                var profile = new OrbProfile { Name = "Test Station", APIKey = "key1", RadioServerPort = "4525", UseProxy = "True" };
                string message;
                Assert.True(Publishing.Publish(profile, out message));
                Assert.Equal("Added,ID:42", message);
                Assert.Equal("42", profile.ORBID);
                var form = web.Last("/v2/publish.php");
                Assert.Equal("Test%20Station", form["name"]);
                Assert.Equal("4525", form["radioport"]);
                // gridsquare and proxyport are never set on the profile, so these check what
                // Publish sends for them unset; UseProxy "True" is expected to arrive as "1".
                Assert.Equal("CM96er", form["gridsquare"]);
                Assert.Equal("1", form["useproxy"]);
                Assert.Equal("4520", form["proxyport"]);
                Assert.Equal(Encryption.GetMD5("Test Station" + "4525" + "key1"), form["valid"]);

                Assert.True(Publishing.Publish(profile, out message));
                Assert.Equal("Updated,ID:42", message);
            }
        }

        [Fact]
        public void Publish_Fails_OnRefusalOrWhenTheServiceIsAway()
        {
            string message;
            using (new WebStandIn((p, f) => "Invalid API key"))
            {
                Assert.False(Publishing.Publish(new OrbProfile(), out message));
                Assert.Equal("Invalid API key", message);
            }
            using (new WebStandIn((p, f) => null))
            {
                Assert.False(Publishing.Publish(new OrbProfile(), out message));
                Assert.False(string.IsNullOrEmpty(message));
            }
        }

        [Fact]
        public void CheckLogin_And_TrackUserOnline_PostHashedCredentials()
        {
            // A request carrying logonline is always accepted; otherwise the stored password is
            // MD5 of MD5 of the plain text, and getkey selects the reply that includes an API key.
            using (var web = new WebStandIn((p, f) =>
                f.ContainsKey("logonline") ? "Valid,online"
                : f["pass"] == Encryption.GetMD5(Encryption.GetMD5("secret")) ? (f.ContainsKey("getkey") ? "Valid,APIKEY1" : "Valid")
                : "Invalid"))
            {
                string message;
                Assert.True(UserManager.CheckLogin("K1 ABC", "secret", out message));
                Assert.Equal("Valid", message);
                var form = web.Last("/v2/login.php");
                Assert.Equal("K1%20ABC", form["user"]);
                Assert.Equal(Encryption.GetMD5("K1%20ABC" + Encryption.GetMD5(Encryption.GetMD5("secret"))), form["valid"]);

                // With the last argument true the password is taken as already hashed once, so
                // only one more hash is applied and it still matches.
                Assert.True(UserManager.CheckLogin("K1 ABC", Encryption.GetMD5("secret"), out message, true));
                Assert.False(UserManager.CheckLogin("K1 ABC", "wrong", out message));
                Assert.Equal("Invalid", message);
                Assert.True(UserManager.GetApiKey("K1 ABC", "secret", out message));
                Assert.Equal("Valid,APIKEY1", message);

                Assert.True(UserManager.TrackUserOnline("K1ABC", "secret", out message, "42"));
                form = web.Last("/v2/login.php");
                Assert.Equal("true", form["logonline"]);
                Assert.Equal("42", form["orbid"]);
                Assert.Equal(Encryption.GetMD5("secret"), form["pass"]);
            }
        }

        [Fact]
        public void SavedLogin_ReadsBackWhatWasSaved_UntilCleared()
        {
            string user, pass;
            try
            {
                Assert.True(UserManager.SaveLogin("K1ABC", "s3cret pw"));
                Assert.True(UserManager.ReadSavedLogin(out user, out pass));
                Assert.Equal("K1ABC", user);
                Assert.Equal("s3cret pw", pass);
            }
            finally
            {
                // Clearing in finally removes the saved login even when an assertion fails, so no
                // credentials remain for later runs.
                Assert.True(UserManager.ClearSavedLogin());
            }
            // After clearing, reading fails and sets the user to null.
            Assert.False(UserManager.ReadSavedLogin(out user, out pass));
            Assert.Null(user);
        }

        [Fact]
        public void IsUpdateAvailable_ComparesTheVersionsFileWithTheRunningVersion()
        {
            // The listed client version has four parts, yet the expected available version is
            // 1.2.3, so only three parts are kept and a running 1.2.3 counts as current with a
            // null url.
            using (new WebStandIn((p, f) => p == "/orb/versions.txt"
                ? "Clientv09,1.2.3.4,http://example.invalid/client.exe\nServer09,2.0.0,http://example.invalid/server.exe\n" : null))
            {
                string url;
                Version available;
                Assert.True(Tools.IsUpdateAvailable(Tools.ApplicationType.RCForbClientv09, new Version(1, 0, 0), out url, out available));
                Assert.Equal("http://example.invalid/client.exe", url);
                Assert.Equal(new Version(1, 2, 3), available);
                Assert.False(Tools.IsUpdateAvailable(Tools.ApplicationType.RCForbClientv09, new Version(1, 2, 3), out url, out available));
                Assert.Null(url);
                // The server line has no 'v' in its name; 1.9 is older than 2.0.0, so an update is
                // reported.
                Assert.True(Tools.IsUpdateAvailable(Tools.ApplicationType.RCForbServerv09, new Version(1, 9), out url, out available));
                Assert.Equal("http://example.invalid/server.exe", url);
            }
            // When the versions file answers 404 no update is reported rather than an error being
            // thrown.
            using (new WebStandIn((p, f) => null))
            {
                string url;
                Version available;
                Assert.False(Tools.IsUpdateAvailable(Tools.ApplicationType.RCForbClientv09, new Version(1, 0, 0), out url, out available));
            }
        }

        [Fact]
        public void GetUrl_And_DownloadUrl_FetchFromTheConfiguredBase()
        {
            var file = Path.Combine(Path.GetTempPath(), "rcforb-feed-" + Guid.NewGuid() + ".xml");
            try
            {
                using (var web = new WebStandIn((p, f) => p == "/xmlfeed.php" ? "<Servers></Servers>" : null))
                {
                    string data;
                    Assert.True(Tools.GetUrl("https://online.ralsarex.com/xmlfeed.php", out data));
                    Assert.Equal("<Servers></Servers>", data);
                    Assert.False(Tools.GetUrl("https://online.ralsarex.com/missing.php", out data));
                    Assert.Null(data);
                    Assert.True(Tools.DownloadUrl("https://online.ralsarex.com/xmlfeed.php", file, 5000));
                    Assert.Equal("<Servers></Servers>", File.ReadAllText(file));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Treats the zip as complete once its last 22 bytes begin with the
        /// end-of-central-directory signature from the zip format; sharing read, write and delete
        /// lets it peek while the writer still has the file open, and an IOException just means not
        /// yet.
        /// </summary>
        static bool ZipComplete(string path)
        {
            try
            {
                using (var f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    if (f.Length < 22) return false;
                    var tail = new byte[22];
                    f.Seek(-22, SeekOrigin.End);
                    f.Read(tail, 0, 22);
                    return BitConverter.ToUInt32(tail, 0) == 0x06054b50;
                }
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null while the file is missing or locked, letting WaitFor retry until the
        /// background extraction has written it.
        /// </summary>
        static string ReadOrNull(string path)
        {
            try { return File.ReadAllText(path); }
            catch (IOException) { return null; }
        }

        [Fact]
        public void Compression_RoundTripsADirectory()
        {
            var root = Path.Combine(Path.GetTempPath(), "rcforb-zip-" + Guid.NewGuid());
            var src = Path.Combine(root, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), new string('b', 5000));
            var zip = Path.Combine(root, "out.zip");
            var dst = Path.Combine(root, "dst");
            try
            {
                // Compression runs off the calling thread, so each result is polled for with
                // WaitFor rather than checked straight after the call.
                Compression.CompressDirectory(src, zip, null);
                Assert.True(NetworkingTests.WaitFor(() => ZipComplete(zip), 10000));
                Compression.DecompressToDirectory(zip, dst, null);
                Assert.True(NetworkingTests.WaitFor(() => ReadOrNull(Path.Combine(dst, "sub", "b.txt")) == new string('b', 5000), 10000));
                Assert.Equal("alpha", File.ReadAllText(Path.Combine(dst, "a.txt")));

                // A zip that already exists is reported, not thrown on a pool thread.
                string report = null;
                // out.zip already exists from the first step, which is what makes this call fail
                // and report.
                Compression.CompressDirectory(src, zip, m => report = m);
                Assert.True(NetworkingTests.WaitFor(() => report != null, 10000));
                Assert.StartsWith("Compression failed", report);

                var copy = Path.Combine(root, "copy");
                // With false only top-level files are copied, so sub is absent; copying again into
                // the same folder throws because a.txt already exists there.
                Compression.DirectoryCopy(src, copy, false);
                Assert.Equal("alpha", File.ReadAllText(Path.Combine(copy, "a.txt")));
                Assert.False(Directory.Exists(Path.Combine(copy, "sub")));
                Assert.Throws<IOException>(() => Compression.DirectoryCopy(src, copy, true));
                Assert.Throws<DirectoryNotFoundException>(() => Compression.DirectoryCopy(Path.Combine(root, "none"), copy, true));
            }
            finally
            {
                // Deleting the whole temp root removes the sources, zip and copies even when an
                // assertion fails.
                Directory.Delete(root, true);
            }
        }
    }
}
