// Stand-in for the remote station server that the client connects to: serves the current UDP
// protocol (005 UdpServer) or the older TCP line protocol with its audio port (V7Server.cs), with
// the project's Dummy radio, rotator, relay and amp (007) as its devices, commands classified by
// 008's RadioServerProtocol, logins checked and the station published through 002.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using RalsaRex.API;
using RalsaRex.Networking;
using RalsaRex.RCF;
using RalsaRex.SCF;
using Act = RalsaRex.SCF.RadioServerProtocol.CommandAction;
using CmdType = RalsaRex.SCF.RadioServerProtocol.CommandType;

namespace RalsaRex.Stubs.Station
{
    /// <summary>
    /// One connected client; Send writes one command line to it, Drop disconnects it.
    /// </summary>
    public class User
    {
        public string Key;
        public string Uid;
        public string Name = "guest";
        public bool LoggedIn, Admin, Tx, Club, Started;
        public Action<string> Send;
        public System.Action Drop;
        public int AudioFrames;

        public string Raw
        {
            get { return (Admin ? "(A) " : Tx ? "(X) " : Club ? "(C) " : "") + Name; }
        }
    }

    public class Program
    {
        static Dictionary<string, string> _opt = new Dictionary<string, string>();
        static string _name;
        static RadioState _radioState = new RadioState();
        static Radio _radio = new Radio(null, _radioState);
        static RotatorState _rotatorState = new RotatorState();
        static Rotator _rotator = new Rotator(null, _rotatorState);
        static RelayState _relayState = new RelayState();
        static Relay _relay = new Relay(null, _relayState);
        static AmpState _ampState = new AmpState();
        static Amp _amp = new Amp(null, _ampState);
        static List<string> _memories = new List<string>();
        static Dictionary<string, User> _users = new Dictionary<string, User>();
        static List<string> _admins = new List<string>();
        static List<string> _banned = new List<string>();
        static object _lock = new object();
        static int _nextUid;
        static DateTime _started = DateTime.Now;
        static string _restrictedBy;
        static string _txBy;
        static UdpServer _udp;

        public static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
                _opt[args[i].TrimStart('-')] = args[i + 1];
            bool tcp = Opt("protocol", "udp") == "tcp";
            int port = int.Parse(Opt("port", tcp ? "4526" : "4525"));
            int voicePort = tcp ? int.Parse(Opt("voice-port", "4524")) : 0;
            _name = Opt("name", tcp ? "Stand-in Station (TCP)" : "Stand-in Station");
            _admins.AddRange(Opt("admins", Opt("user", "N0CALL")).ToLower().Split(','));
            string mem = Opt("memories", FindData(Path.Combine("stubs", "Station", "memories.txt")));
            if (File.Exists(mem))
                _memories.AddRange(File.ReadAllLines(mem));
            _memories.RemoveAll(m => m.Trim().Length == 0 || m.StartsWith("#"));

            SetupDevices();
            if (tcp)
                V7Server.Start(port, voicePort);
            else
                StartUdp(port);
            Console.WriteLine(_name + ": " + (tcp ? "TCP port " + port + ", voice port " + voicePort : "UDP port " + port));

            OrbProfile p = new OrbProfile();
            p.Name = _name;
            p.Publish = "True";
            p.Domain = Opt("domain", "127.0.0.1");
            p.RadioServerPort = port.ToString();
            p.VOIPPort = voicePort.ToString();
            p.RadioName = _radio.GetName();
            p.CanTX = "1";
            Publish(p, Opt("user", "N0CALL"), Opt("pass", "remote73"));
            return 0;
        }

        static string Opt(string name, string def)
        {
            return _opt.ContainsKey(name) ? _opt[name] : def;
        }

        static string FindData(string rel)
        {
            for (string d = AppDomain.CurrentDomain.BaseDirectory; d != null; d = Path.GetDirectoryName(d))
            {
                if (File.Exists(Path.Combine(d, rel)))
                    return Path.Combine(d, rel);
            }
            return rel;
        }

        /// <summary>
        /// Publishes the station to the directory now and again every minute, so that it stays
        /// listed; the API key comes from the owner's login.
        /// </summary>
        static void Publish(OrbProfile p, string user, string pass)
        {
            while (true)
            {
                string msg = "";
                if (p.APIKey == "" && UserManager.GetApiKey(user, pass, out msg) && msg.Contains(","))
                    p.APIKey = msg.Substring(msg.IndexOf(',') + 1).Trim();
                bool ok = p.APIKey != "" && Publishing.Publish(p, out msg);
                Console.WriteLine("publish: " + msg.Split('\n')[0]);
                Thread.Sleep(ok ? 60000 : 5000);
            }
        }

        static void SetupDevices()
        {
            Exception ex;
            _radioState.FrequencyAChanged += (s, e) => Broadcast("radio::frequency::" + s);
            _radioState.FrequencyBChanged += (s, e) => Broadcast("radio::frequencyB::" + s);
            _radioState.MeterChanged += (s, e) => Broadcast("radio::meter::" + Pair(s));
            _radioState.ButtonChanged += (s, e) => Broadcast("radio::button::" + Pair(s));
            _radioState.ListChanged += (s, e) => Broadcast("radio::list::" + Pair(s));
            _radioState.DropdownChanged += (s, e) => Broadcast("radio::dropdown::" + Pair(s));
            _radioState.SliderChanged += (s, e) => Broadcast("radio::slider::" + Pair(s));
            _radioState.RangeChanged += (s, e) => Broadcast("radio::range::" + Pair(s));
            _radioState.StatusChanged += (s, e) => Broadcast("radio::status::" + Pair(s));
            _radioState.MessageChanged += (s, e) => Broadcast("radio::message::" + Pair(s));
            _radio.LoadDriver(Radio.Drivers.Dummy);
            _radio.Connect("", 0, out ex);

            _rotatorState.BearingChanged += (s, e) => Broadcast("rotator::bearing::" + s);
            _rotatorState.ElevationChanged += (s, e) => Broadcast("rotator::elevation::" + s);
            _rotatorState.Started += (s, e) => Broadcast("rotator::started");
            _rotatorState.Stopped += (s, e) => Broadcast("rotator::stopped");
            _rotatorState.ButtonChanged += (s, e) => Broadcast("rotator::button::" + Pair(s));
            _rotator.LoadDriver(Rotator.Drivers.Dummy);
            _rotatorState.SetName(Opt("rotator", "Tower Rotator"));
            _rotator.Connect("", 0, out ex);

            _relayState.ButtonChanged += (s, e) => Broadcast("switch::button::" + Pair(s));
            _relay.LoadDriver(Relay.Drivers.Dummy);
            _relayState.SetName(Opt("switch", "Antenna Switch"));
            _relay.Connect("", 0, out ex);

            _ampState.ButtonChanged += (s, e) => Broadcast("amp::button::" + Pair(s));
            _ampState.ListChanged += (s, e) => Broadcast("amp::list::" + Pair(s));
            _ampState.DropdownChanged += (s, e) => Broadcast("amp::dropdown::" + Pair(s));
            _ampState.SliderChanged += (s, e) => Broadcast("amp::slider::" + Pair(s));
            _ampState.MeterChanged += (s, e) => Broadcast("amp::meter::" + Pair(s));
            _ampState.StatusChanged += (s, e) => Broadcast("amp::status::" + Pair(s));
            _amp.LoadDriver(Amp.Drivers.Dummy);
            _ampState.SetName(Opt("amp", "Amplifier"));
            _amp.Connect("", 0, out ex);
        }

        static string Pair(object kv)
        {
            KeyValuePair<string, string> p = (KeyValuePair<string, string>)kv;
            return p.Key + "::" + p.Value;
        }

        static void StartUdp(int port)
        {
            _udp = new UdpServer();
            _udp.UserIn += (s, e) =>
            {
                EndPoint ep = ((IServerClient)s).GetIpEndPoint();
                UserIn(ep.ToString(), line => _udp.SendCommandStringTo(ep, line), () =>
                {
                    _udp.SendTo(ep, Protocol.USEROUT, 1);
                    _udp.DropClient(ep);
                });
            };
            _udp.UserOut += (s, e) => UserOut(((IServerClient)s).GetIpEndPoint().ToString());
            _udp.CommandStringReceived += (s, e) =>
                Command(Find(((IServerClient)s).GetIpEndPoint().ToString()), ((IServerClientDataAvailableEventArgs)e).BufferToString(false));
            _udp.CommandReceived += (s, e) =>
            {
                byte b = ((IServerClientDataAvailableEventArgs)e).Buffer[0];
                if (b == Protocol._PTT || b == Protocol._PTT_OFF)
                    Command(Find(((IServerClient)s).GetIpEndPoint().ToString()), "radio::button::TX::" + (b == Protocol._PTT ? "1" : "0"));
            };
            _udp.DataReceived += (s, e) =>
            {
                IServerClientDataAvailableEventArgs a = (IServerClientDataAvailableEventArgs)e;
                Audio(Find(a.Client.GetIpEndPoint().ToString()));
                a.Client.Send(a.Buffer, a.Length);
            };
            if (_udp.Start(port) == null)
                throw new Exception("UDP port " + port + " is not free");
        }

        public static User UserIn(string key, Action<string> send, System.Action drop)
        {
            User u = new User() { Key = key, Send = send, Drop = drop };
            lock (_lock)
            {
                u.Uid = (++_nextUid).ToString();
                _users[key] = u;
            }
            Console.WriteLine("user in: " + key);
            // A client that never starts a session here (it was connected to this station's
            // previous run) is dropped, so that it reconnects.
            System.Threading.Tasks.Task.Delay(10000).ContinueWith(t =>
            {
                if (!u.Started && Find(key) == u)
                    u.Drop();
            });
            foreach (User o in Users())
            {
                if (o != u)
                    o.Send("server::user_in::" + u.Raw + "::" + u.Uid);
            }
            return u;
        }

        public static void UserOut(string key)
        {
            User u = Find(key);
            if (u == null)
                return;
            lock (_lock)
                _users.Remove(key);
            Console.WriteLine("user out: " + key + " (" + u.Name + ", " + u.AudioFrames + " audio frames received)");
            Broadcast("server::user_out::" + u.Raw + "::" + u.Uid);
            if (_txBy == u.Key && _radioState.GetButton("TX") == "1")
                _radio.SetButton("TX", "0");
        }

        public static User Find(string key)
        {
            lock (_lock)
                return _users.ContainsKey(key) ? _users[key] : null;
        }

        public static List<User> Users()
        {
            lock (_lock)
                return new List<User>(_users.Values);
        }

        public static void Broadcast(string line)
        {
            foreach (User u in Users())
                u.Send(line);
        }

        public static void Audio(User u)
        {
            if (u != null && u.AudioFrames++ % 250 == 0)
                Console.WriteLine("audio from " + u.Name + " (" + u.Key + "): " + u.AudioFrames + " frames, echoed back");
        }

        static void Chat(User to, string from, string msg)
        {
            string line = "chat::" + from + "::" + DateTime.Now.ToString("HH:mm") + "::" + Uri.EscapeDataString(msg);
            if (to != null)
                to.Send(line);
            else
                Broadcast(line);
        }

        static void SendState(User u)
        {
            List<string> l = new List<string>();
            l.Add("post::id::" + _name);
            l.Add("post::version::" + new OrbProfile().Version);
            l.Add("radio::radio::" + _radioState.GetName());
            l.Add("radio::driver::" + _radioState.GetFullName() + " (" + _radioState.GetVersion() + ")");
            l.Add("radio::frequency::" + _radioState.GetFrequencyA());
            l.Add("radio::frequencyB::" + _radioState.GetFrequencyB());
            foreach (string n in Names(_radioState.GetMeters()))
                l.Add("radio::meter::" + n + "::" + _radioState.GetMeter(n));
            foreach (string n in Names(_radioState.GetButtons()))
                l.Add("radio::button::" + n + "::" + _radioState.GetButton(n));
            foreach (string n in Names(_radioState.GetDropdowns()))
            {
                if (_radioState.GetList(n) != null)
                    l.Add("radio::list::" + n + "::" + _radioState.GetList(n));
                l.Add("radio::dropdown::" + n + "::" + _radioState.GetDropdown(n));
            }
            foreach (string n in Names(_radioState.GetSliders()))
            {
                if (_radioState.GetRange(n) != null)
                    l.Add("radio::range::" + n + "::" + _radioState.GetRange(n));
                l.Add("radio::slider::" + n + "::" + _radioState.GetSlider(n));
            }
            foreach (string n in Names(_radioState.GetStatuses()))
                l.Add("radio::status::" + n + "::" + _radioState.GetStatus(n));
            foreach (string n in Names(_radioState.GetMessages()))
                l.Add("radio::message::" + n + "::" + _radioState.GetMessage(n));

            l.Add("rotator::enabled");
            l.Add("rotator::name::" + _rotatorState.GetName());
            l.Add("rotator::bearing::" + _rotatorState.GetBearing());
            l.Add("rotator::elevation::" + _rotatorState.GetElevation());
            foreach (string n in Names(_rotatorState.GetButtons()))
                l.Add("rotator::button::" + n + "::" + _rotatorState.GetButton(n));
            l.Add("switch::enabled");
            l.Add("switch::name::" + _relayState.GetName());
            l.Add("switch::buttons::" + _relayState.GetButtons());
            foreach (string n in Names(_relayState.GetButtons()))
                l.Add("switch::button::" + n + "::" + _relayState.GetButton(n));
            l.Add("amp::enabled");
            l.Add("amp::name::" + _ampState.GetName());
            l.Add("amp::buttons::" + _ampState.GetButtons());
            foreach (string n in Names(_ampState.GetButtons()))
                l.Add("amp::button::" + n + "::" + _ampState.GetButton(n));
            l.Add("amp::dropdowns::" + _ampState.GetDropdowns());
            foreach (string n in Names(_ampState.GetDropdowns()))
            {
                if (_ampState.GetDropdownList(n) != null)
                    l.Add("amp::list::" + n + "::" + _ampState.GetDropdownList(n));
                l.Add("amp::dropdown::" + n + "::" + _ampState.GetDropdown(n));
            }
            l.Add("amp::meters::" + _ampState.GetMeters());
            foreach (string n in Names(_ampState.GetMeters()))
                l.Add("amp::meter::" + n + "::" + _ampState.GetMeter(n));
            l.Add("radio::state-posted");
            foreach (User o in Users())
                l.Add("server::user_in::" + o.Raw + "::" + o.Uid);
            foreach (string line in l)
                u.Send(line);
            Chat(u, _name, "Welcome to " + _name + ". Sign in to tune; TX users may transmit.");
        }

        static string[] Names(string csv)
        {
            return csv == "" ? new string[0] : csv.Split(',');
        }

        /// <summary>
        /// Applies one command line from a client, after the permission its class needs: write
        /// needs a signed-in user, tx a TX user or admin, admin an admin; while the remote is
        /// restricted (/tune) write needs a TX user too.
        /// </summary>
        public static void Command(User u, string cmd)
        {
            if (u == null || cmd == null || cmd.Length == 0)
                return;
            try
            {
                Apply(u, cmd);
            }
            catch (Exception ex)
            {
                Console.WriteLine("command " + cmd + ": " + ex.Message);
            }
        }

        static void Apply(User u, string cmd)
        {
            cmd = cmd.Trim('\r', '\n', '\t');
            if (cmd.StartsWith("post::") && RadioServerProtocol.GetAction(cmd) == Act.unknown)
                cmd = "radio::" + cmd.Substring("post::".Length);
            CmdType type = RadioServerProtocol.GetType(cmd);
            Act action = cmd == "radio::request-state" ? Act.protocol : RadioServerProtocol.GetAction(cmd);
            if (action != Act.heartbeat && action != Act.cantune)
                Console.WriteLine(u.Name + ": " + cmd);
            string[] f = cmd.Split("::");
            string arg = cmd.Contains(" ") ? cmd.Substring(cmd.IndexOf(' ') + 1).Trim() : "";
            string a2 = f.Length > 2 ? f[2] : "", a3 = f.Length > 3 ? f[3] : "";

            bool tx = u.Admin || u.Tx;
            if ((type == CmdType.write && (!u.LoggedIn || (_restrictedBy != null && !tx))) || (type == CmdType.tx && !tx) || (type == CmdType.admin && !u.Admin))
            {
                Chat(u, _name, "Not allowed: " + cmd + (u.LoggedIn ? "" : " (sign in first)"));
                return;
            }

            switch (action)
            {
                case Act.protocol:
                    u.Started = true;
                    SendState(u);
                    break;
                case Act.setlogin:
                    string[] lp = cmd.Split(' ');
                    ThreadPool.QueueUserWorkItem(o => Login(u, lp[1], lp.Length > 2 ? lp[2] : ""));
                    break;
                case Act.id:
                    u.Send("post::id::" + _name);
                    break;
                case Act.version:
                    u.Send("post::version::" + new OrbProfile().Version);
                    break;
                case Act.heartbeat:
                    u.Send("post::heartbeat::" + (int)(DateTime.Now - _started).TotalSeconds);
                    break;
                case Act.cantune:
                    u.Send(_restrictedBy == null ? "post::radio-open::" + _name : "post::radio-in-use::" + _restrictedBy);
                    break;
                case Act.setfreq:
                    _radio.SetFrequencyA(a2);
                    break;
                case Act.setfreqb:
                    _radio.SetFrequencyB(a2);
                    break;
                case Act.setband:
                    _radio.SetBand(a2);
                    break;
                case Act.setbutn:
                    if (a2 == _radioState.GetTXButton() && !tx)
                    {
                        Chat(u, _name, "Not allowed: transmitting needs TX permission");
                        break;
                    }
                    if (a2 == _radioState.GetTXButton() || a2 == "TX")
                        _txBy = u.Key;
                    _radio.SetButton(a2, a3);
                    break;
                case Act.setdpdw:
                    _radio.SetDropdown(a2, a3);
                    break;
                case Act.setsldr:
                    _radio.SetSlider(a2, a3);
                    break;
                case Act.setmsg:
                    _radio.SetMessage(a2, a3);
                    break;
                case Act.setmem:
                    RadioState.Memory m = new RadioState.Memory();
                    string[] mf = new string[] { "", "", "", "", "", "", "", "", "", "", "", "" };
                    Array.Copy(f, mf, Math.Min(f.Length, 12));
                    m.freq = mf[2]; m.freqb = mf[3]; m.mode = mf[4]; m.filter = mf[5]; m.ten = mf[6];
                    m.tsql = mf[7]; m.den = mf[8]; m.dcs = mf[9]; m.shift = mf[10]; m.offset = mf[11];
                    _radio.SetMemory(m);
                    break;
                case Act.k3termcmd:
                    _radio.SendRaw(cmd.Substring("k3term::".Length));
                    break;
                case Act.cwelement:
                    _radio.SendRawCW(cmd.Substring("cw::".Length));
                    break;
                case Act.keyon:
                case Act.keyoff:
                    _radio.SendRawKEY(action == Act.keyon, f[1].ToDouble());
                    break;
                case Act.memories:
                    string[] r = arg.Split(' ');
                    int from = r.Length > 1 ? r[1].ToInt() : 0, to = r.Length > 2 ? r[2].ToInt() : _memories.Count;
                    for (int i = from; i < to && i < _memories.Count; i++)
                        u.Send("mem::" + _memories[i]);
                    break;
                case Act.setrotbearing:
                    _rotator.SetBearing(a2);
                    break;
                case Act.setrotstart:
                    _rotator.SetButton("Start", "1");
                    break;
                case Act.setrotstop:
                    _rotator.SetButton("Stop", "1");
                    break;
                case Act.setampbutton:
                    _amp.SetButton(a2, a3);
                    break;
                case Act.setampdropdown:
                    _amp.SetDropdown(a2, a3);
                    break;
                case Act.setampslider:
                    _amp.SetSlider(a2, a3);
                    break;
                case Act.setswitchbutton:
                    _relay.SetButton(a2, a3);
                    break;
                case Act.chat:
                    Chat(null, u.Name, cmd.Substring("post::chat::".Length));
                    break;
                case Act.chat_to_member:
                    string[] pm = arg.Split(new char[] { ' ' }, 2);
                    foreach (User o in Users())
                    {
                        if (o.Name.ToLower() == pm[0].ToLower() || o == u)
                            Chat(o, u.Name + " (private)", pm.Length > 1 ? pm[1] : "");
                    }
                    break;
                case Act.chat_to_admins:
                case Act.chat_to_members:
                case Act.chat_to_clubmembers:
                    foreach (User o in Users())
                    {
                        if (o == u || o.Admin || (action == Act.chat_to_members && o.LoggedIn) || (action == Act.chat_to_clubmembers && (o.Club || o.Tx)))
                            Chat(o, u.Name, arg);
                    }
                    break;
                case Act.tune:
                    _restrictedBy = u.Name;
                    Broadcast("post::lasttuner::" + u.Name);
                    Chat(null, _name, "The remote is restricted to admins and TX users by " + u.Name);
                    break;
                case Act.free:
                case Act.remoteopen:
                    _restrictedBy = null;
                    Broadcast("post::radio-open::" + _name);
                    Chat(null, _name, "The remote is open (" + u.Name + ")");
                    break;
                case Act.approve_tx:
                case Act.deny_tx:
                case Act.approve_club:
                case Act.deny_club:
                case Act.ban_user:
                case Act.unban_user:
                case Act.disconnect_user:
                    Moderate(u, action, arg);
                    break;
                case Act.unknown:
                    if (cmd.StartsWith("rotator::elevation::"))
                        _rotator.SetElevation(a2);
                    else if (cmd.StartsWith("rotator::") && tx)
                    {
                        foreach (string n in Names(_rotatorState.GetButtons()))
                        {
                            if (n.ToLower() == f[1])
                                _rotator.SetButton(n, _rotatorState.GetButton(n).ToBool() ? "0" : "1");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// "login user md5password": checked against the directory; the station's owners
        /// (--admins) become admins, every other signed-in user may transmit.
        /// </summary>
        static void Login(User u, string user, string pass)
        {
            string msg = "";
            if (_banned.Contains(user.ToLower()))
            {
                Chat(u, _name, user + " is banned from this remote");
                u.Drop();
                return;
            }
            if (user.ToLower() == "guest" || !UserManager.CheckLogin(user, pass, out msg, true))
            {
                if (user.ToLower() != "guest")
                    Chat(u, _name, "Login failed for " + user + ": " + msg);
                return;
            }
            u.Name = user;
            u.LoggedIn = true;
            u.Admin = _admins.Contains(user.ToLower());
            u.Tx = true;
            Console.WriteLine("login: " + user + " (" + u.Key + ")");
            Broadcast("server::user_login::" + u.Raw + "::" + u.Uid);
            Chat(null, _name, user + " signed in");
        }

        static void Moderate(User by, Act action, string target)
        {
            if (action == Act.unban_user)
                _banned.Remove(target.ToLower());
            foreach (User o in Users())
            {
                if (o.Name.ToLower() != target.ToLower())
                    continue;
                if (action == Act.approve_tx || action == Act.deny_tx)
                    o.Tx = action == Act.approve_tx;
                if (action == Act.approve_club || action == Act.deny_club)
                    o.Club = action == Act.approve_club;
                Broadcast("server::user_login::" + o.Raw + "::" + o.Uid);
                if (action == Act.ban_user || action == Act.disconnect_user)
                    o.Drop();
            }
            if (action == Act.ban_user)
                _banned.Add(target.ToLower());
            Chat(null, _name, by.Name + ": " + action.ToString().Replace("_", " ") + " " + target);
        }
    }
}
