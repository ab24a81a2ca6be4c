// Stand-in for the web directory and login service (api/online/download/www hosts) that the client,
// the API and the station reach over HTTP: login, station publishing, the lobby XML feed, the
// versions file and the news page, on 127.0.0.1 (HttpListener).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace RalsaRex.Stubs.Directory
{
    public class Program
    {
        // A station stays in the feed this long after its last publish (the lobby shows "Online"
        // for 10 minutes after each sync).
        const int OnlineMinutes = 10;

        static string _dataPath;
        static Dictionary<string, string> _users = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static List<Station> _stations = new List<Station>();
        static object _lock = new object();

        class Station
        {
            public int Id;
            public string Owner;
            public DateTime LastPublish;
            public NameValueCollection Fields;
        }

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            _dataPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "stubs", "Directory");
            ReadUsers(Path.Combine(_dataPath, "users.txt"));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Directory listening on http://127.0.0.1:" + port + "/ (" + _users.Count + " users)");

            while (listener.IsListening)
            {
                HttpListenerContext ctx = listener.GetContext();
                System.Threading.ThreadPool.QueueUserWorkItem(o => Handle(ctx));
            }
            return 0;
        }

        static void ReadUsers(string file)
        {
            foreach (string line in File.ReadAllLines(file))
            {
                string l = line.Trim();
                int i = l.IndexOf(':');
                if (l.Length == 0 || l.StartsWith("#") || i < 1)
                    continue;
                _users[l.Substring(0, i)] = l.Substring(i + 1);
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            string body = "";
            byte[] file = null;
            string type = "text/plain";
            int status = 200;
            try
            {
                NameValueCollection form = ReadForm(ctx.Request);
                if (path.EndsWith("/login.php"))
                {
                    body = Login(form);
                }
                else if (path.EndsWith("/publish.php"))
                {
                    body = Publish(form, ctx.Request.RemoteEndPoint.Address.ToString());
                }
                else if (path == "/xmlfeed.php")
                {
                    body = Feed();
                    type = "text/xml";
                }
                else
                {
                    string name = Path.GetFullPath(Path.Combine(_dataPath, "www", path.TrimStart('/')));
                    if (name.StartsWith(Path.GetFullPath(Path.Combine(_dataPath, "www"))) && File.Exists(name))
                    {
                        file = File.ReadAllBytes(name);
                        body = name;
                        type = name.EndsWith(".html") ? "text/html" : name.EndsWith(".txt") ? "text/plain" : "application/octet-stream";
                    }
                    else
                    {
                        status = 404;
                        body = "Not found";
                    }
                }
            }
            catch (Exception ex)
            {
                status = 500;
                body = ex.Message;
            }
            Console.WriteLine(ctx.Request.HttpMethod + " " + path + " -> " + status + " " + (body.Length > 60 ? body.Substring(0, 60) + "..." : body).Replace("\n", " "));

            byte[] data = file ?? Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// The API escapes each value before the form encoding adds its own, so values are
        /// unescaped twice.
        /// </summary>
        static NameValueCollection ReadForm(HttpListenerRequest req)
        {
            NameValueCollection form = new NameValueCollection();
            string text = req.Url.Query.TrimStart('?');
            if (req.HasEntityBody)
            {
                using (StreamReader r = new StreamReader(req.InputStream, Encoding.UTF8))
                    text = r.ReadToEnd();
            }
            foreach (string pair in text.Split('&'))
            {
                int i = pair.IndexOf('=');
                if (i > 0)
                    form[Unescape(pair.Substring(0, i))] = Uri.UnescapeDataString(Unescape(pair.Substring(i + 1)));
            }
            return form;
        }

        static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        static string MD5(string s)
        {
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(s)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        static string ApiKey(string user)
        {
            return MD5("apikey:" + user.ToLower() + ":" + _users[user]);
        }

        /// <summary>
        /// The password arrives as MD5 of the MD5 password (login) or MD5 of what the caller holds
        /// (online tracking, which may hold the plain or the MD5 password).
        /// </summary>
        static string Login(NameValueCollection form)
        {
            string user = form["user"] ?? "";
            string pass = form["pass"] ?? "";
            if (!_users.ContainsKey(user) || (pass != MD5(MD5(_users[user])) && pass != MD5(_users[user])))
                return "Failed: wrong user name or password";

            if (form["logonline"] == "true")
                Console.WriteLine("online: " + user + (form["orbid"] != null ? " at station " + form["orbid"] : ""));
            if (form["getkey"] == "true")
                return "Valid," + ApiKey(user);
            return "Valid";
        }

        static string Publish(NameValueCollection form, string remoteAddress)
        {
            string owner = null;
            foreach (string u in _users.Keys)
            {
                if (ApiKey(u) == form["apikey"])
                    owner = u;
            }
            if (owner == null)
                return "Failed: unknown API key";
            if (form["valid"] != MD5((form["name"] ?? "") + form["radioport"] + form["apikey"]))
                return "Failed: invalid request";
            if ((form["domain"] ?? "") == "")
                form["domain"] = remoteAddress;

            lock (_lock)
            {
                Station st = _stations.Find(s => s.Id.ToString() == form["orbid"]);
                if (st == null)
                    st = _stations.Find(s => s.Fields["domain"] == form["domain"] && s.Fields["radioport"] == form["radioport"]);
                bool added = st == null;
                if (added)
                {
                    st = new Station() { Id = _stations.Count + 1 };
                    _stations.Add(st);
                }
                st.Owner = owner;
                st.Fields = form;
                st.LastPublish = DateTime.Now;
                return (added ? "Added" : "Updated") + ",ID:" + st.Id;
            }
        }

        /// <summary>
        /// Lists the published stations seen within OnlineMinutes, with the columns the lobby
        /// reads. The lobby stamps LastOnline itself when it syncs, so the feed leaves it out.
        /// </summary>
        static string Feed()
        {
            MemoryStream ms = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(ms, new XmlWriterSettings() { Indent = true, Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("RalsaRexList");
                lock (_lock)
                {
                    foreach (Station st in _stations)
                    {
                        NameValueCollection f = st.Fields;
                        if (f["publish"] != "True" || (DateTime.Now - st.LastPublish).TotalMinutes > OnlineMinutes)
                            continue;
                        w.WriteStartElement("Radio");
                        w.WriteElementString("OrbId", st.Id.ToString());
                        w.WriteElementString("Online", "true");
                        w.WriteElementString("Version", f["version"]);
                        w.WriteElementString("ServerName", f["name"]);
                        w.WriteElementString("RadioName", f["radio"]);
                        w.WriteElementString("City", f["city"]);
                        w.WriteElementString("State", f["state"]);
                        w.WriteElementString("Country", f["country"]);
                        w.WriteElementString("Grid", f["gridsquare"]);
                        w.WriteElementString("Message", f["description"]);
                        w.WriteElementString("Security", f["requirelogin"] == "True" ? "member" : "public");
                        w.WriteElementString("CanListen", f["noguests"] == "true" ? "member" : "public");
                        w.WriteElementString("CanTransmit", f["txenabled"] == "1" || f["txenabled"] == "True" ? "1" : "0");
                        w.WriteElementString("ClubMode", f["clubmode"] == "1" || f["clubmode"] == "True" ? "1" : "0");
                        w.WriteElementString("Domain", f["domain"]);
                        w.WriteElementString("Port", f["radioport"]);
                        w.WriteElementString("VoipPort", f["voip"] == "True" ? f["voipport"] : "0");
                        w.WriteEndElement();
                    }
                }
                w.WriteEndElement();
            }
            return Encoding.UTF8.GetString(ms.ToArray());
        }
    }
}
