/*
 * Classifies the text commands exchanged with a remote radio server and splits their
 * "::"-separated fields. GetType sorts a raw command into a permission class, and GetAction picks
 * the specific operation, both by testing fixed prefixes in order and returning on the first
 * match. GetKey and the two GetValue overloads pull the key and value fields out of a payload, and
 * the device clients in this namespace use them to decode button updates. All members are static
 * and keep no state.
 */
using System;
namespace RalsaRex.SCF
{
    public class RadioServerProtocol
    {
        /// <summary>
        /// Permission class that GetType assigns to a raw command string; read is what any command
        /// matching no listed prefix receives.
        /// </summary>
        public enum CommandType
        {
            read = 0,
            write = 1,
            admin = 2,

            // Commands that involve transmitting
            tx = 4,
            http = 5,
            allow = 6
        }
        /// <summary>
        /// Protocol modes; RCS matches the "set protocol rcs" string that
        /// ServerInfoClient.SetProtocolRCS sends and that GetAction maps to the protocol action.
        /// </summary>
        public enum ProtocolType
        {
            None,
            RCS
        }
        /// <summary>
        /// Operation that GetAction picks for a command, grouped by hundreds. The value unknown
        /// (-1) is returned when no prefix matches.
        /// </summary>
        public enum CommandAction
        {
            // Unknown
            unknown = -1,

            // Commands applicable to remote server.
            id = 0,
            version = 1,
            context = 2,
            radio = 3,
            frequency = 4,
            smeter = 5,
            buttons = 6,
            dropdowns = 7,
            sliders = 8,
            button = 9,
            dropdown = 10,
            slider = 11,
            list = 12,
            range = 13,

            // Commands to programs serving as network clients.
            // Request the server send all memories within the specified range.
            memories = 100,
            logs = 101,

            // Commands designed for local port connection to radio (i.e. not possible over a remote server connection)
            setlogin = 200,
            setfreq = 201,
            setfreqb = 202,
            setband = 203,
            setbutn = 204,
            setdpdw = 205,
            setsldr = 206,
            setmsg = 207,
            sendstringtoradio = 208,

            // Experimenting with a way to send custom commands to K3
            k3termcmd = 209,  // later changed to term  but key still k3termcmd
            k3remotecmd = 210,

            // KEY
            cwelement = 211,
            keyon = 212,
            keyoff = 213,

            setrotelevation = 240,
            setrotbearing = 241,
            setrotstart = 242,
            setrotstop = 243,
            setrotbutton = 244,

            setampbutton = 250,
            setampdropdown = 251,
            setampslider = 252,

            setswitchbutton = 260,

            settunerbutton = 270,
            settunerdropdown = 271,

            setmeterbutton = 280,
            setmeterdropdown = 281,

            help = 300,
            protocol = 301,
            exit = 302,

            cantune = 303,
            verifytune = 304,
            chat = 305,              // Used for general chat strings
            heartbeat = 306,
            http = 307,              // HTTP message
            ping = 308,              // Connectivity Ping

            requestTX = 309,
            requestCLUB = 310,
            requestAMP = 311,
            requestROTATOR = 312,
            requestSWITCH = 313,
            requestTUNER = 314,
            requestMETER = 315,

            auth = 400,
            k3termauth = 401, // PASS code required

            savemem = 500,
            clearmem = 501,
            clearchat = 502,
            disable = 503,
            enable = 504,
            approve_tx = 508,
            approve_club = 509,
            deny_tx = 510,
            deny_club = 511,
            ban_user = 512,
            unban_user = 513,
            disconnect_user = 514,
            restart_server = 515,
            poke_user = 516,
            setmem = 517,

            chat_to_admins = 590,
            chat_to_members = 591,
            chat_to_clubmembers = 592,
            chat_to_member = 593,

            tune = 600,
            free = 601,

            remoteopen = 680,

            activate_slot = 700,
            get_slots = 701,

            get_dxspots = 800

        }

        /// <summary>
        /// Tests prefixes top to bottom and returns on the first match, so a broader prefix placed
        /// above a narrower one would take its commands. Matching is case-sensitive except for the
        /// monitor-TX dropdown and the GET request tests. The input is not trimmed, and a null
        /// command throws on the first StartsWith call.
        /// </summary>
        public static CommandType GetType(string command)
        {
            // TX
            if (command.StartsWith("str::"))
            {
                return CommandType.tx;
            }
            if (command.StartsWith("k3term::"))
            {
                return CommandType.write;
            }

            // TX KEY
            if (command.StartsWith("keyon::"))
            {
                return CommandType.tx;
            }
            if (command.StartsWith("keyoff::"))
            {
                return CommandType.tx;
            }
            if (command.StartsWith("cw::"))
            {
                return CommandType.tx;
            }
            // These device prefixes have no "::" after them, so any string starting with those
            // letters counts as transmitting. For example "tuner::button::Tune::1" and "amplifier"
            // both return tx.
            if (command.StartsWith("amp"))
            {
                return CommandType.tx;
            }
            if (command.StartsWith("rotator"))
            {
                return CommandType.tx;
            }
            if (command.StartsWith("switch"))
            {
                return CommandType.tx;
            }
            if (command.StartsWith("relay"))
            {
                return CommandType.tx;
            }
            if (command.StartsWith("tuner"))
            {
                return CommandType.tx;
            }

            // WRITE
            if (command.StartsWith("radio::frequency"))
            {
                return CommandType.write;
            }
            if (command.StartsWith("radio::band::"))
            {
                return CommandType.write;
            }
            if (command.StartsWith("radio::button::"))
            {
                return CommandType.write;
            }
            // Lowercasing the whole command matches "Radio::Dropdown::Monitor TX::On" as well.
            // This test has to stay above the generic dropdown test, or such a command would be
            // classed as write instead of admin.
            if (command.ToLower().StartsWith("radio::dropdown::monitor tx::"))
            {
                return CommandType.admin;
            }
            if (command.StartsWith("radio::dropdown::"))
            {
                return CommandType.write;
            }
            if (command.StartsWith("radio::slider::"))
            {
                return CommandType.write;
            }
            if (command.StartsWith("radio::message::"))
            {
                return CommandType.write;
            }
            if (command.StartsWith("radio::memory::"))
            {
                return CommandType.write;
            }

            // ADMIN        
            if (command.StartsWith("post::chat::/savemem "))
            {
                return CommandType.admin;
            }
            if (command.StartsWith("post::chat::/clearmem"))
            {
                return CommandType.admin;
            }
            if (command.StartsWith("post::chat::/clear"))
            {
                return CommandType.admin;
            }
            if (command.StartsWith("post::chat::/disable"))
            {
                return CommandType.admin;
            }
            if (command.StartsWith("post::chat::/enable"))
            {
                return CommandType.admin;
            }

            // Entering and leaving tune mode are classed as transmitting, not as admin commands.
            if (command.StartsWith("post::chat::/tune")) // Enter tune mode
            {
                return CommandType.tx;
            }
            if (command.StartsWith("post::chat::/free")) // Exit tune mode
            {
                return CommandType.tx;
            }

            if (command.StartsWith("post::chat::/approvetx"))
            {
                return CommandType.admin;
            }
            if (command.StartsWith("post::chat::/denytx "))
            {
                return CommandType.admin;
            }
            if (command.StartsWith("post::chat::/approveclub"))
            {
                return CommandType.admin;
            }
            if (command.StartsWith("post::chat::/denyclub"))
            {
                return CommandType.admin;
            }
            if (command.StartsWith("post::chat::/banuser"))
            {
                return CommandType.admin;
            }
            if (command.StartsWith("post::chat::/unbanuser"))
            {
                return CommandType.admin;
            }
            if (command.StartsWith("post::chat::/dcuser"))
            {
                return CommandType.admin;
            }
            if (command.StartsWith("post::chat::/restart"))
            {
                return CommandType.admin;
            }
            if (command.StartsWith("post::chat::/poke "))
            {
                return CommandType.admin;
            }

            // ENABLE / ALLOW
            if (command.StartsWith("login "))
            {
                return CommandType.allow;
            }
            if (command.StartsWith("set protocol "))
            {
                return CommandType.allow;
            }

            // Heartbeats and tune checks are allowed through, while the verify step is classed as
            // write.
            if (command.StartsWith("post::heartbeat::"))
            {
                return CommandType.allow;
            }
            if (command.StartsWith("post::check::cantune"))
            {
                return CommandType.allow;
            }
            if (command.StartsWith("post::verify::cantune"))
            {
                return CommandType.write;
            }
            // Uppercasing makes the GET test case-insensitive. "GET / HTTP/1.1" returns http. "get
            // version" returns allow. "Get version", which lacks " HTTP/1.1" and is not all
            // lowercase, falls through to read.
            if (command.ToUpper().StartsWith("GET "))
            {
                if (command.ToUpper().Contains(" HTTP/1.1")) return CommandType.http;
                if (command.StartsWith("get ")) return CommandType.allow;
            }

            // Fallback for anything unmatched, including an empty string, because StartsWith on an
            // empty string is false for every non-empty prefix here.
            return CommandType.read;
        }

        /// <summary>
        /// Maps a command to a CommandAction by ordered prefix tests, first match winning. Chat and
        /// admin slash commands come first, then HTTP, keying, and device commands, then the radio
        /// and request commands. A command with no known prefix yields unknown.
        /// </summary>
        public static CommandAction GetAction(string command)
        {
            // Strips carriage returns, newlines and tabs from both ends, so a leading control
            // character left over from the transport does not defeat the prefix tests.
            char [] B = { '\r', '\n', '\t' };
            command = command.Trim(B);

            if (command.StartsWith("post::chat::/savemem "))
            {
                return CommandAction.savemem;
            }
            // "/clearmem" must be tested before "/clear", because "post::chat::/clearmem" also
            // starts with "post::chat::/clear" and would otherwise become clearchat.
            if (command.StartsWith("post::chat::/clearmem"))
            {
                return CommandAction.clearmem;
            }
            if (command.StartsWith("post::chat::/clear"))
            {
                return CommandAction.clearchat;
            }
            if (command.StartsWith("post::chat::/disable"))
            {
                return CommandAction.disable;
            }
            if (command.StartsWith("post::chat::/enable"))
            {
                return CommandAction.enable;
            }

            if (command.StartsWith("post::chat::/tune")) // Enter tune mode
            {
                return CommandAction.tune;
            }
            if (command.StartsWith("post::chat::/free")) // Exit tune mode
            {
                return CommandAction.free;
            }
            // GetType has no prefix for "/open", so it classifies such a command as read.
            if (command.StartsWith("post::chat::/open")) // remote open
            {
                return CommandAction.remoteopen;
            }

            if (command.StartsWith("post::chat::/approvetx "))
            {
                return CommandAction.approve_tx;
            }
            if (command.StartsWith("post::chat::/denytx "))
            {
                return CommandAction.deny_tx;
            }
            if (command.StartsWith("post::chat::/approveclub "))
            {
                return CommandAction.approve_club;
            }
            if (command.StartsWith("post::chat::/denyclub "))
            {
                return CommandAction.deny_club;
            }
            if (command.StartsWith("post::chat::/banuser "))
            {
                return CommandAction.ban_user;
            }
            if (command.StartsWith("post::chat::/unbanuser "))
            {
                return CommandAction.unban_user;
            }
            if (command.StartsWith("post::chat::/dcuser "))
            {
                return CommandAction.disconnect_user;
            }
            if (command.StartsWith("post::chat::/restart"))
            {
                return CommandAction.restart_server;
            }
            if (command.StartsWith("post::chat::/poke "))
            {
                return CommandAction.poke_user;
            }

            //Special chat
            if (command.StartsWith("post::chat::/pm "))
            {
                return CommandAction.chat_to_member;
            }
            if (command.StartsWith("post::chat::/a "))
            {
                return CommandAction.chat_to_admins;
            }
            if (command.StartsWith("post::chat::/m "))
            {
                return CommandAction.chat_to_members;
            }
            if (command.StartsWith("post::chat::/c "))
            {
                return CommandAction.chat_to_clubmembers;
            }
            if (command.StartsWith("post::chat::"))
            {
                return CommandAction.chat;
            }

            // Both parts are compared in uppercase, so "get /x http/1.1" also counts as an HTTP
            // request.
            if (command.ToUpper().Contains(" HTTP/1.1") && (command.ToUpper().StartsWith("GET ")))
            {
                return CommandAction.http;
            }

            // KEY
            if (command.StartsWith("keyon::"))
            {
                return CommandAction.keyon;
            }
            if (command.StartsWith("keyoff::"))
            {
                return CommandAction.keyoff;
            }
            if (command.StartsWith("cw::"))
            {
                return CommandAction.cwelement;
            }
            if (command.StartsWith("str::"))
            {
                return CommandAction.sendstringtoradio;
            }

            if (command.StartsWith("k3term::"))
            {
                return CommandAction.k3termcmd;
            }

            // Inside each device branch the markers are checked in order. A device-prefixed
            // command carrying none of them, such as "rotator::elevation::30", leaves the branch
            // and continues to the later tests, where it usually ends as unknown.
            if (command.StartsWith("rotator"))
            {
                if (command.Contains("::bearing::")) return CommandAction.setrotbearing;
                if (command.Contains("::start")) return CommandAction.setrotstart;
                if (command.Contains("::stop")) return CommandAction.setrotstop;
                if (command.Contains("::button::")) return CommandAction.setrotbutton;
            }
            else if (command.StartsWith("tuner"))
            {
                if (command.Contains("::button::")) return CommandAction.settunerbutton;
                if (command.Contains("::dropdown::")) return CommandAction.settunerdropdown;
            }
            else if (command.StartsWith("amp"))
            {
                if (command.Contains("::button::")) return CommandAction.setampbutton;
                if (command.Contains("::dropdown::")) return CommandAction.setampdropdown;
                if (command.Contains("::slider::")) return CommandAction.setampslider;
            }

            else if (command.StartsWith("meter"))
            {
                if (command.Contains("::button::")) return CommandAction.setmeterbutton;
                if (command.Contains("::dropdown::")) return CommandAction.setmeterdropdown;
            }

            else if (command.StartsWith("relay"))
            {
                // Relay and switch commands share one action, matching the "switch::button::" form
                // that RelayClient.SetButton sends.
                if (command.Contains("::button::")) return CommandAction.setswitchbutton;
            }

            else if (command.StartsWith("switch"))
            {
                if (command.Contains("::button::")) return CommandAction.setswitchbutton;
            }

            if (command.StartsWith("post::activate::slot"))
            {
                return CommandAction.activate_slot;
            }
            if (command.StartsWith("post::get::slots"))
            {
                return CommandAction.get_slots;
            }
            if (command.StartsWith("get id"))
            {
                return CommandAction.id;
            }
            if (command.StartsWith("get version"))
            {
                return CommandAction.version;
            }
            if (command.StartsWith("get help"))
            {
                return CommandAction.help;
            }
            if (command.StartsWith("exit"))
            {
                return CommandAction.exit;
            }
            if (command.StartsWith("login "))
            {
                return CommandAction.setlogin;
            }
            if (command.StartsWith("set protocol "))
            {
                return CommandAction.protocol;
            }
            if (command.StartsWith("post::heartbeat::"))
            {
                return CommandAction.heartbeat;
            }
            if (command.StartsWith("post::check::cantune"))
            {
                return CommandAction.cantune;
            }
            if (command.StartsWith("post::verify::cantune"))
            {
                return CommandAction.verifytune;
            }
            // Because this prefix ends in "::", "radio::frequencyb::7000" does not match it and
            // reaches the setfreqb test below.
            if (command.StartsWith("radio::frequency::"))
            {
                return CommandAction.setfreq;
            }
            if (command.StartsWith("radio::frequencyb::"))
            {
                return CommandAction.setfreqb;
            }
            if (command.StartsWith("radio::band::"))
            {
                return CommandAction.setband;
            }
            if (command.StartsWith("radio::button::"))
            {
                return CommandAction.setbutn;
            }
            if (command.StartsWith("radio::dropdown::"))
            {
                return CommandAction.setdpdw;
            }
            if (command.StartsWith("radio::slider::"))
            {
                return CommandAction.setsldr;
            }
            if (command.StartsWith("radio::message::"))
            {
                return CommandAction.setmsg;
            }
            if (command.StartsWith("radio::memory::"))
            {
                return CommandAction.setmem;
            }
            if (command.StartsWith("post::request-tx"))
            {
                return CommandAction.requestTX;
            }
            if (command.StartsWith("post::request-club"))
            {
                return CommandAction.requestCLUB;
            }
            if (command.StartsWith("post::request-amp"))
            {
                return CommandAction.requestAMP;
            }
            if (command.StartsWith("post::request-rotator"))
            {
                return CommandAction.requestROTATOR;
            }
            if (command.StartsWith("post::request-switch"))
            {
                return CommandAction.requestSWITCH;
            }
            if (command.StartsWith("post::request-tuner"))
            {
                return CommandAction.requestTUNER;
            }
            if (command.StartsWith("get memories"))
            {
                return CommandAction.memories;
            }
            if (command.StartsWith("get logs"))
            {
                return CommandAction.logs;
            }
            if (command.StartsWith("get dxspots"))
            {
                return CommandAction.get_dxspots;
            }
            if (command.StartsWith("ping"))
            {
                return CommandAction.ping;
            }
            // Returned for any command no prefix above recognised, including an empty or
            // all-whitespace one after trimming.
            return CommandAction.unknown;
        }

        /// <summary>
        /// Returns the text before the first "::". For example, "Power::1" gives "Power". Text
        /// without a separator, including an empty string, comes back unchanged.
        /// </summary>
        public static String GetKey(string data)
        {
            if (data.Contains("::"))
            {
                var i = data.IndexOf("::");
                return data.Substring(0, i);
            }
            return data;
        }

        /// <summary>
        /// Returns an empty string when there is no "::" at all. Otherwise it returns field 1 of
        /// the split, which is the field right after the key.
        /// </summary>
        public static String GetValue(string data)
        {
            if (data.Contains("::"))
            {
                return GetValue(1, data);
            }
            return "";
        }

        /// <summary>
        /// Splits data on "::" with RalsaRex.RCF.Extensions.Split and returns the field at the
        /// given index. An index at or past the number of fields yields an empty string.
        /// </summary>
        public static String GetValue(int key, string data)
        {
            string[] S = RalsaRex.RCF.Extensions.Split(data, "::");
            if (key < S.Length) return S[key];
            return "";
        }
    }
}
