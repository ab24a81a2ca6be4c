/*
 * Runs a chat panel with DevExpress controls: a read-only rich edit holds the HTML chat history, a
 * list box shows connected users, and a bottom bar has an input box and Send, ASK and Help
 * buttons. InitControl subscribes to the client's CommandStringReceived and to the control's own
 * SendChat. Incoming command strings are dispatched by prefix into chat lines or user join, leave
 * and rename updates, and outgoing text is raised through SendChat, whose handler sends a
 * "post::chat::" command. Updates that arrive before the window handle exists are buffered in the
 * pending fields under pendingLock and flushed once in HandleCreated. A right-click menu on the
 * user list sends moderation commands tagged with the clicked user's name.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraRichEdit.API.Native;
using RalsaRex.Networking;
using RalsaRex.RCF;
using RalsaRex.SCF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace RalsaRex.Controls
{
    // THREADING: InitControl/DisableControl never touch UI directly.
    // All UI mutations go through Extensions.InvokeIfRequired().
    public class ChatControl : XtraUserControl
    {
        /// <summary>
        /// Set by InitControl and cleared by DisableControl; while null, every send path does
        /// nothing.
        /// </summary>
        private IClient _client;
        /// <summary>
        /// Guards the three pending fields below, which are written from network and thread-pool
        /// threads and read in ChatControl_HandleCreated on the UI thread.
        /// </summary>
        private object pendingLock = new object(); // protects pending state
        private List<object> pendingUsers = new List<object>();
        /// <summary>
        /// Each buffered chat line is concatenated here and appended after any news during the
        /// flush.
        /// </summary>
        private string pendingChatHtml = "";  // accumulated chat HTML
        /// <summary>
        /// Only the latest news survives; a second GetNews before the handle exists overwrites the
        /// first.
        /// </summary>
        private string pendingNewsHtml = "";

        private IContainer components;
        private PanelControl panelControl1;
        private PanelControl panelControl2;
        private DevExpress.XtraRichEdit.RichEditControl richEditControl1;
        private TextEdit textEdit1;
        private SimpleButton simpleButton2;
        private SimpleButton simpleButton1;
        private ListBoxControl listBoxControl1;
        private SplitterControl splitterControl1;
        private SimpleButton simpleButton3;

        /// <summary>
        /// Parses one raw user entry into a display name and id; the raw text keeps the rights
        /// markers.
        /// </summary>
        public class User
        {
            /// <summary>
            /// Drops everything up to and including the first space, e.g. "(A) ABC" gives Username
            /// "ABC"; "ABC" with no space and "ABC " with nothing after the space are kept
            /// unchanged. Uid is taken as given.
            /// </summary>
            public User(string user, string uid)
            {
                RawUsername = user;
                var i = user.IndexOf(' ');
                if (i >= 0 && user.Length > i + 1)
                    user = user.Substring(i + 1);
                Username = user;
                Uid = uid;
            }

            public string Username { get; private set; }
            public string RawUsername { get; private set; }
            public string Uid { get; private set; }

            /// <summary>
            /// Rights come from markers in the raw text and nest: admin implies TX and club, TX
            /// implies club.
            /// </summary>
            public bool IsAdmin => RawUsername.Contains("(A)");
            public bool IsTxUser => IsAdmin || RawUsername.Contains("(X)");
            public bool IsClubUser => IsAdmin || IsTxUser || RawUsername.Contains("(C)");
            /// <summary>
            /// The list box shows items through ToString, so entries appear with their markers.
            /// </summary>
            public override string ToString() => RawUsername;
        }

        /// <summary>
        /// Forwards to the most recently constructed instance; does nothing if none has been
        /// constructed.
        /// </summary>
        public static void Init(IClient client, string username)
        {
            if (_chatcontrol != null)
                _chatcontrol.InitControl(client, username);
        }

        public static void Disable()
        {
            if (_chatcontrol != null)
                _chatcontrol.DisableControl();
        }
        /// <summary>
        /// Compared against each incoming User.Username in AppendUser to recognise the local user's
        /// own entry.
        /// </summary>
        public string LocalUsername { get; set; }
        /// <summary>
        /// These three flags are refreshed from the local user's list entry and decide which
        /// context-menu items appear.
        /// </summary>
        public bool IsAdmin { get; set; }
        public bool IsTxUser { get; set; }
        public bool IsClubUser { get; set; }
        /// <summary>
        /// Case-insensitive pattern that CreateHyperlinks passes to Document.FindAll to find link
        /// text in the chat.
        /// </summary>
        private static Regex urlRegex = new Regex(@"((?:[a-z][\w-]+:(?:/{1,3}|[a-z0-9%])|www\d{0,3}[.]|ftp[.]|[a-z0-9.\-]+[.][a-z]{2,4}/)(?:[^\s()<>]+|\(([^\s()<>]+|(\([^\s()<>]+\)))*\))+(?:\(([^\s()<>]+|(\([^\s()<>]+\)))*\)|[^\s`!()\[\]{};:'"".,<>?«»“”‘’]))", RegexOptions.IgnoreCase);
        /// <summary>
        /// Set in the constructor, so each new ChatControl replaces the one reached by the static
        /// Init and Disable.
        /// </summary>
        private static ChatControl _chatcontrol = null;
        /// <summary>
        /// Raised with the message text as sender, not the control; ChatControl_SendChat relies on
        /// this.
        /// </summary>
        public event EventHandler SendChat;

        /// <summary>
        /// Rights flags are reset to false here and re-derived only when the local user's entry
        /// arrives. Pair each call with DisableControl: a second call adds both handlers again, so
        /// every message would be processed twice.
        /// </summary>
        public void InitControl(IClient client, string username)
        {
            // Do NOT touch any controls directly — everything goes through
            // Enabled/InvokeIfRequired.
            LocalUsername = username;
            IsAdmin = false;
            IsTxUser = false;
            IsClubUser = false;
            _client = client;
            // With a null client nothing is subscribed, yet the control is still enabled below.
            if (_client != null)
            {
                _client.CommandStringReceived += Client_CommandStringReceived;
                SendChat += ChatControl_SendChat;
            }

            // Enable the control on the UI thread via the generic extension
            this.InvokeIfRequired(() =>
            {
                Enabled = true;
            });
        }

        /// <summary>
        /// Returns to the guest state, detaches from the client, then clears history and the user
        /// list on the UI thread.
        /// </summary>
        public void DisableControl()
        {
            LocalUsername = "Guest";
            IsAdmin = false;
            IsTxUser = false;
            IsClubUser = false;
            // Just clean up the network link and disable the control.
            try
            {
                // Both handlers are removed together; if removal throws, the catch still drops the
                // client reference.
                if (_client != null)
                {
                    _client.CommandStringReceived -= Client_CommandStringReceived;
                    SendChat -= ChatControl_SendChat;
                    _client = null;
                }
            }
            catch
            {
                _client = null;
            }

            // UI mutations go through InvokeIfRequired
            this.InvokeIfRequired(() =>
            {
                richEditControl1.Document.HtmlText = "";
                listBoxControl1.Items.Clear();
                Enabled = false;
            });
        }

        /// <summary>
        /// Sender carries the typed text, so "hello" becomes "post::chat::hello". Nothing is sent
        /// when disconnected or when the text fails the IsEmpty(false) check.
        /// </summary>
        private void ChatControl_SendChat(object sender, EventArgs e)
        {
            if (_client != null && _client.IsConnected() && !sender.IsEmpty(false))
                _client.SendCommandString($"post::chat::{sender}", null);
        }

        // ------------------------------------------------------------------
        // CONSTRUCTOR
        public ChatControl()
        {
            // Registers this instance for the static Init and Disable before any child is created.
            _chatcontrol = this;
            LocalUsername = "Guest";
            IsAdmin = false;
            IsTxUser = false;
            IsClubUser = false;
            InitializeComponent();
            // The handler flushes data buffered while IsHandleCreated was false.
            HandleCreated += ChatControl_HandleCreated;
            // Each child is made visible and CreateControl is called on it, then on the control
            // itself, requesting window handles now; once the control's handle exists, later
            // updates go straight to the UI instead of the pending buffers.
            panelControl1.Visible = true;
            panelControl1.CreateControl();
            panelControl2.Visible = true;
            panelControl2.CreateControl();
            splitterControl1.Visible = true;
            splitterControl1.CreateControl();
            richEditControl1.Visible = true;
            richEditControl1.CreateControl();
            listBoxControl1.Visible = true;
            listBoxControl1.CreateControl();
            textEdit1.Visible = true;
            textEdit1.CreateControl();
            simpleButton1.Visible = true;
            simpleButton1.CreateControl();
            simpleButton2.Visible = true;
            simpleButton2.CreateControl();
            simpleButton2.Visible = true;
            simpleButton2.CreateControl();
            Visible = true;
            CreateControl();
        }

        // ------------------------------------------------------------------
        // INITIALIZE
        private void ChatControl_HandleCreated(object sender, EventArgs e)
        {
            // Unsubscribes first so the flush runs only once, even if the handle is recreated
            // later.
            HandleCreated -= ChatControl_HandleCreated;

            richEditControl1.Document.HtmlText = "";

            // Now flush any data that arrived before we had a handle
            lock (pendingLock)
            {
                // News is set first because setting HtmlText replaces the whole document; buffered
                // chat is then appended below it.
                if (pendingNewsHtml.Length > 0)
                {
                    richEditControl1.Document.HtmlText = pendingNewsHtml;
                    pendingNewsHtml = "";
                    ScrollToBottom();
                }
                if (pendingChatHtml.Length > 0)
                {
                    richEditControl1.Document.AppendHtmlText(pendingChatHtml);
                    pendingChatHtml = "";
                    ScrollToBottom();
                }
                if (pendingUsers.Count > 0)
                {
                    // Users are added in arrival order, after any RemoveUser calls have already
                    // pruned the buffer.
                    listBoxControl1.Items.AddRange(pendingUsers.ToArray());
                    pendingUsers.Clear();
                }
            }
        }

        // ------------------------------------------------------------------
        // EVENT HANDLER
        private void Client_CommandStringReceived(object sender, EventArgs e)
        {
            // Runs on whichever thread raises the event; only IClientDataAvailableEventArgs
            // carries a buffer, so other arguments are ignored.
            IClientDataAvailableEventArgs argv = e as IClientDataAvailableEventArgs;
            if (argv != null)
            {
                if (argv.BufferToString(false).StartsWith("chat::"))
                {
                    // chat::user::time::(message)
                    var b = argv.BufferToString(false);
                    var user = RadioServerProtocol.GetValue(1, b);
                    var time = RadioServerProtocol.GetValue(2, b);
                    // The message is URI-unescaped and then all fields are HTML-encoded, so markup
                    // typed by a user shows as text, e.g. "a%3Cb%3E" becomes "a<b>" and then
                    // "a&lt;b&gt;".
                    var msg = Uri.UnescapeDataString(RadioServerProtocol.GetValue(3, b));
                    AppendChat(System.Net.WebUtility.HtmlEncode(user),
                               System.Net.WebUtility.HtmlEncode(time),
                               System.Net.WebUtility.HtmlEncode(msg));
                }
                else if (argv.BufferToString(false).StartsWith("server::user_in::") ||
                         argv.BufferToString(false).StartsWith("post::user_in::") ||
                         argv.BufferToString(false).StartsWith("radio::user_in::"))
                {
                    // For the server:: form the id is the fourth "::" field, e.g.
                    // "server::user_in::name::42" splits into four parts and gives Uid "42". For
                    // post:: and radio:: the Uid is the same raw name.
                    var username = RadioServerProtocol.GetValue(2, argv.BufferToString(false));
                    var actualUsername = username;
                    if (argv.BufferToString(false).StartsWith("server::user_in::"))
                    {
                        var parts = argv.BufferToString(false).Split("::");
                        if (parts.Length > 3)
                        {
                            actualUsername = parts[3];
                        }
                    }
                    var u = new User(username, actualUsername);
                    AppendUser(u);
                }
                else if (argv.BufferToString(false).StartsWith("server::user_out::") ||
                         argv.BufferToString(false).StartsWith("post::user_out::") ||
                         argv.BufferToString(false).StartsWith("radio::user_out::"))
                {
                    // Removal matches on Uid alone, so a leave message must carry the same id as
                    // the matching join.
                    var username = RadioServerProtocol.GetValue(2, argv.BufferToString(false));
                    var actualUsername = username;
                    if (argv.BufferToString(false).StartsWith("server::user_out::"))
                    {
                        var parts = argv.BufferToString(false).Split("::");
                        if (parts.Length > 3)
                        {
                            actualUsername = parts[3];
                        }
                    }
                    var u = new User(username, actualUsername);
                    RemoveUser(u);
                }
                else if (argv.BufferToString(false).StartsWith("server::user_login::"))
                {
                    // Only the server:: form is handled; the rename removes every entry with this
                    // Uid and re-adds it, so the entry moves to the end of the list.
                    var username = RadioServerProtocol.GetValue(2, argv.BufferToString(false));
                    var actualUsername = username;
                    var parts = argv.BufferToString(false).Split("::");
                    if (parts.Length > 3)
                    {
                        actualUsername = parts[3];
                    }
                    var u = new User(username, actualUsername);
                    UpdateUsername(u);
                }
            }
        }

        /// <summary>
        /// The download runs on a thread-pool thread; 20000 is passed through to GetUrl. When
        /// GetUrl returns false nothing changes.
        /// </summary>
        public void GetNews()
        {
            // fetch news can happen in the background
            ThreadPool.QueueUserWorkItem(o =>
            {
                var news = "";
                if (RalsaRex.API.Tools.GetUrl("http://www.ralsarex.com/orbnews.html", out news, 20000))
                {
                    if (IsHandleCreated)
                    {
                        this.InvokeIfRequired(() =>
                        {
                            // Setting HtmlText replaces the whole document, discarding chat lines
                            // already shown.
                            richEditControl1.Document.HtmlText = news;
                        });
                    }
                    else
                    {
                        lock (pendingLock)
                            pendingNewsHtml = news;
                    }
                }
            });
        }

        /// <summary>
        /// Scans the whole document on every call. Matches are processed from last to first, so
        /// position shifts caused by creating a hyperlink only affect ranges already handled. The
        /// link target is the matched text itself.
        /// </summary>
        private void CreateHyperlinks()
        {
            DevExpress.XtraRichEdit.API.Native.Document d = richEditControl1.Document;

            d.BeginUpdate();
            DevExpress.XtraRichEdit.API.Native.DocumentRange[] docRanges = richEditControl1.Document.FindAll(urlRegex);
            for (int i = docRanges.Length - 1; i >= 0; i--)
            {
                if (!RangeHasHyperlink(docRanges[i]))
                {
                    Hyperlink hyp = d.Hyperlinks.Create(docRanges[i]);
                    hyp.NavigateUri = d.GetText(hyp.Range);
                }
            }
            d.EndUpdate();
        }

        /// <summary>
        /// True if any existing hyperlink starts inside the range; this keeps text linked on an
        /// earlier pass from being linked again. Each call scans every hyperlink in the document.
        /// </summary>
        private bool RangeHasHyperlink(DevExpress.XtraRichEdit.API.Native.DocumentRange documentRange)
        {
            foreach (var hlink in richEditControl1.Document.Hyperlinks)
            {
                if (documentRange.Contains(hlink.Range.Start))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The name comparison is exact and case-sensitive against the stripped Username. Entries
        /// are not de-duplicated: a second join with the same Uid adds a second row, and RemoveUser
        /// later removes both.
        /// </summary>
        public void AppendUser(User user)
        {
            if (user.Username == LocalUsername)
            {
                IsAdmin = user.IsAdmin;
                IsTxUser = user.IsTxUser;
                IsClubUser = user.IsClubUser;
            }

            if (IsHandleCreated)
            {
                this.InvokeIfRequired(delegate ()
                {
                    // List box changes are marshalled to the UI thread because this method is
                    // called from the network thread.
                    listBoxControl1.Items.Add(user);
                });
            }
            else
            {
                lock (pendingLock)
                    pendingUsers.Add(user);
            }
        }

        /// <summary>
        /// Removes every entry whose Uid matches, from the list box or from the pending buffer
        /// depending on whether the handle exists.
        /// </summary>
        public void RemoveUser(User user)
        {
            if (IsHandleCreated)
            {
                this.InvokeIfRequired(delegate ()
                {
                    // Iterating backwards keeps indices valid after RemoveAt; non-User items are
                    // skipped by the as-cast.
                    for (var i = listBoxControl1.Items.Count - 1; i > -1; i--)
                    {
                        // loop through the users list and find the one id to delete
                        var u = listBoxControl1.Items[i] as User;
                        if (u != null && u.Uid == user.Uid)
                            listBoxControl1.Items.RemoveAt(i);
                    }
                });
            }
            else
            {
                lock (pendingLock)
                {
                    for (var i = pendingUsers.Count - 1; i > -1; i--)
                    {
                        var u = pendingUsers[i] as User;
                        if (u != null && u.Uid == user.Uid)
                            pendingUsers.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: removing first keeps one row per Uid. Adding afterwards refreshes the
        /// local rights flags if the new name is the local user's.
        /// </summary>
        public void UpdateUsername(User user)
        {
            RemoveUser(user);
            AppendUser(user);
        }

        /// <summary>
        /// Callers must encode the arguments themselves, because they are inserted into markup
        /// as-is. For example, "ABC", "12:00", "hi" gives "&lt;i&gt;[ABC |
        /// 12:00]&lt;/i&gt;&lt;br&gt;  &lt;b&gt;hi&lt;/b&gt;&lt;br&gt;".
        /// </summary>
        public void AppendChat(string user, string timestamp, string message)
        {
            // Build HTML once; accumulate if no handle yet.
            string html =
                $"<i>[{user} | {timestamp}]</i><br>  <b>{message}</b><br>";

            if (IsHandleCreated)
            {
                this.BeginInvokeIfRequired(() =>
                {
                    // The line is appended, then URLs are linked, then the view scrolls;
                    // CreateHyperlinks rescans the entire document.
                    richEditControl1.Document.AppendHtmlText(html);
                    CreateHyperlinks();
                    ScrollToBottom();
                });
            }
            else
            {
                lock (pendingLock)
                    pendingChatHtml += html;
            }
        }

        /// <summary>
        /// Moves the caret to the document end and scrolls it into view; call it only on the UI
        /// thread.
        /// </summary>
        public void ScrollToBottom()
        {
            // scroll to bottom
            richEditControl1.Document.CaretPosition = richEditControl1.Document.Range.End;
            richEditControl1.ScrollToCaret();
        }

        /// <summary>
        /// The input is cleared only when SendChat has at least one subscriber, so the text stays
        /// when nothing is listening.
        /// </summary>
        private void simpleButton2_Click(object sender, EventArgs e)
        {
            if (SendChat != null)
            {
                SendChat(textEdit1.Text, EventArgs.Empty);
                textEdit1.Text = "";
            }
        }

        private void simpleButton1_Click(object sender, EventArgs e)
        {
            // Sends a fixed request through the same path as typed chat.
            SendChat?.Invoke("May I tune the remote?", EventArgs.Empty);
        }

        /// <summary>
        /// Handled and SuppressKeyPress keep the Enter keystroke from reaching the editor after the
        /// text is sent.
        /// </summary>
        private void textEdit1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return) // Lets use enter
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (SendChat != null)
                {
                    SendChat(textEdit1.Text, EventArgs.Empty);
                    textEdit1.Text = "";
                }
            }
        }

        /// <summary>
        /// Shown only locally through AppendChat; nothing is sent to the server.
        /// </summary>
        private void simpleButton3_Click(object sender, EventArgs e)
        {
            var chatHelp = new StringBuilder();
            chatHelp.Append("<b><u>Global Comands:</u></b> <br>");
            chatHelp.Append("<b>/a message</b> (chat to admins only)<br>");
            chatHelp.Append("<b>/m message</b> (chat to members only)<br>");
            chatHelp.Append("<b>/pm user message</b> (chat to specified user)<br>");
            chatHelp.Append("<br><b><u>TX User Comands:</u></b> <br>");
            chatHelp.Append("<b>/tune</b> (Restrict remote to Admins and TX users only)<br>");
            chatHelp.Append("<b>/free</b> (Free remote from restrictions)<br>");
            chatHelp.Append("<b>/open</b> (Remote 'Remote Open' to users)<br>");
            chatHelp.Append("<br><b><u>Admin Comands:</u></b> <br>");
            chatHelp.Append("<b>/clearmem</b> (clears the memory for current frequency)<br>");
            chatHelp.Append("<b>/clear</b> (clears the chat history from database)<br>");
            chatHelp.Append("<b>/disable n.n</b> (disable the remote for 'n.n' (1.5) hours.)<br>");
            chatHelp.Append("<b>/enable</b> (enable a disabled remote)<br>");
            chatHelp.Append("<b>/poke user message</b> (send pop up message to specified user)<br>");
            chatHelp.Append("<b>/dcuser user</b> (disconnect specified user)<br>");
            chatHelp.Append("<b>/approvetx user</b> (approve specified user TX permission)<br>");
            chatHelp.Append("<b>/denytx user</b> (remove specified user TX permission)<br>");
            chatHelp.Append("<b>/approveclub user</b> (approve specified user for CLUB permission)<br>");
            chatHelp.Append("<b>/denyclub user</b> (remove specified user CLUB permission)<br>");
            chatHelp.Append("<b>/banuser user</b> (ban specified user from remote)<br>");
            chatHelp.Append("<b>/unbanuser user</b> (remove ban from specified)<br>");
            chatHelp.Append("<b>/restartPC</b> (send the restart command to PC)<br>");
            chatHelp.Append("<b>/shutdownPC</b> (send the shutdown command to PC)<br>");
            // The help markup is wrapped in "</b>" and "<b>" to close and reopen the bold tag that
            // AppendChat puts around the message. It is not encoded, so its tags render.
            AppendChat("Chats", "Command Help", $"</b>{chatHelp.ToString()}<b>");
        }

        /// <summary>
        /// Only a right-click on a User item opens the menu. Admin and TX items depend on the local
        /// user's rights, not the clicked user's.
        /// </summary>
        private void listBoxControl1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                var point = new Point(e.X, e.Y);
                var itemIndex = listBoxControl1.IndexFromPoint(point);
                var user = listBoxControl1.GetItem(itemIndex) as User;
                if (user != null)
                {
                    var menu = new ContextMenu();
                    menu.MenuItems.Add(new MenuItem($"Options for {user.Username}") {Enabled = false});
                    menu.MenuItems.Add(new MenuItem("-"));
                    if (IsAdmin)
                        menu.MenuItems.Add(new MenuItem("Lookup License", OnMenuVerifyLicense));
                    menu.MenuItems.Add(new MenuItem("Lookup on QRZ", OnMenuQrzLookup));
                    if (IsTxUser)
                    {
                        menu.MenuItems.Add(new MenuItem("-"));
                        menu.MenuItems.Add(new MenuItem("Clear Control OP Status", OnMenuRemoteOpen));
                        menu.MenuItems.Add(new MenuItem("-"));
                        menu.MenuItems.Add(new MenuItem("Restrict Remote", OnMenuLimitTXUsers));
                        menu.MenuItems.Add(new MenuItem("Free Remote", OnMenuFreeRemote));
                    }
                    if (IsAdmin)
                    {
                        menu.MenuItems.Add(new MenuItem("-"));
                        menu.MenuItems.Add(new MenuItem("Approve TX", OnMenuApproveTXClick));
                        menu.MenuItems.Add(new MenuItem("Deny TX", OnMenuDenyTXClick));
                        menu.MenuItems.Add(new MenuItem("-"));
                        menu.MenuItems.Add(new MenuItem("Approve Club", OnMenuApproveClubClick));
                        menu.MenuItems.Add(new MenuItem("Deny Club", OnMenuDenyClubClick));
                        menu.MenuItems.Add(new MenuItem("-"));
                        menu.MenuItems.Add(new MenuItem("Ban User", OnMenuBanClick));
                        menu.MenuItems.Add(new MenuItem("Unban User", OnMenuUnbanClick));
                        menu.MenuItems.Add(new MenuItem("-"));
                        menu.MenuItems.Add(new MenuItem("Disconnect User", OnMenuDCUserClick));
                    }
                    // Every item, including the header and separators, carries the clicked user's
                    // stripped name; the handlers read it back from Tag.
                    foreach (var mnu in menu.MenuItems)
                    {
                        ((MenuItem)mnu).Tag = user.Username;
                    }
                    menu.Show(listBoxControl1, point);
                }
            }
        }

        /// <summary>
        /// Each moderation handler sends the same slash command a user could type, e.g. Ban on
        /// "ABC" sends "post::chat::/banuser ABC". Nothing is sent while disconnected.
        /// </summary>
        private void OnMenuDCUserClick(object sender, EventArgs e)
        {
            if (_client != null && _client.IsConnected())
            {
                var menu = sender as MenuItem;
                if (menu != null)
                {
                    _client.SendCommandString($"post::chat::/dcuser {menu.Tag}", null);
                }
            }
        }

        private void OnMenuUnbanClick(object sender, EventArgs e)
        {
            if (_client != null && _client.IsConnected())
            {
                var menu = sender as MenuItem;
                if (menu != null)
                {
                    _client.SendCommandString($"post::chat::/unbanuser {menu.Tag}", null);
                }
            }
        }

        private void OnMenuBanClick(object sender, EventArgs e)
        {
            if (_client != null && _client.IsConnected())
            {
                var menu = sender as MenuItem;
                if (menu != null)
                {
                    _client.SendCommandString($"post::chat::/banuser {menu.Tag}", null);
                }
            }
        }

        private void OnMenuDenyClubClick(object sender, EventArgs e)
        {
            if (_client != null && _client.IsConnected())
            {
                var menu = sender as MenuItem;
                if (menu != null)
                {
                    _client.SendCommandString($"post::chat::/denyclub {menu.Tag}", null);
                }
            }
        }

        private void OnMenuApproveClubClick(object sender, EventArgs e)
        {
            if (_client != null && _client.IsConnected())
            {
                var menu = sender as MenuItem;
                if (menu != null)
                {
                    _client.SendCommandString($"post::chat::/approveclub {menu.Tag}", null);
                }
            }
        }

        private void OnMenuDenyTXClick(object sender, EventArgs e)
        {
            if (_client != null && _client.IsConnected())
            {
                var menu = sender as MenuItem;
                if (menu != null)
                {
                    _client.SendCommandString($"post::chat::/denytx {menu.Tag}", null);
                }
            }
        }

        private void OnMenuApproveTXClick(object sender, EventArgs e)
        {
            if (_client != null && _client.IsConnected())
            {
                var menu = sender as MenuItem;
                if (menu != null)
                {
                    _client.SendCommandString($"post::chat::/approvetx {menu.Tag}", null);
                }
            }
        }


        /// <summary>
        /// These three commands take no user argument, so the Tag is ignored.
        /// </summary>
        private void OnMenuFreeRemote(object sender, EventArgs e)
        {
            if (_client != null && _client.IsConnected() && sender is MenuItem)
            {
                _client.SendCommandString("post::chat::/free", null);
            }
        }

        private void OnMenuLimitTXUsers(object sender, EventArgs e)
        {
            if (_client != null && _client.IsConnected() && sender is MenuItem)
            {
                _client.SendCommandString("post::chat::/tune", null);
            }
        }

        private void OnMenuRemoteOpen(object sender, EventArgs e)
        {
            if (_client != null && _client.IsConnected() && sender is MenuItem)
            {
                _client.SendCommandString("post::chat::/open", null);
            }
        }

        /// <summary>
        /// Opens a web page for the tagged name with the default handler through Process.Start; no
        /// server connection is needed.
        /// </summary>
        private void OnMenuVerifyLicense(object sender, EventArgs e)
        {
            var menu = sender as MenuItem;
            if (menu != null)
                System.Diagnostics.Process.Start($"https://www.ralsarex.com/verify.html?id={menu.Tag}");
        }

        private void OnMenuQrzLookup(object sender, EventArgs e)
        {
            var menu = sender as MenuItem;
            if (menu != null)
                System.Diagnostics.Process.Start($"http://www.qrz.com/db/{menu.Tag}");
        }

        /// <summary>
        /// Pre-fills the input with "/pm:" plus the name, e.g. "/pm:ABC ", and puts the caret at
        /// the end so the message can be typed straight away.
        /// </summary>
        private void OnMenuPMClick(object sender, EventArgs e)
        {
            if (_client != null && _client.IsConnected())
            {
                var menu = sender as MenuItem;
                if (menu != null)
                {
                    textEdit1.Text = $"/pm:{menu.Tag} ";
                    textEdit1.SelectionStart = textEdit1.Text.Length;
                    textEdit1.SelectionLength = 0;
                    textEdit1.Focus();
                }
            }
        }

        /// <summary>
        /// The designer container is disposed here; child controls are disposed by the base class
        /// through the Controls collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The bottom panel holds the input box docked to the top and three buttons docked right.
        /// The user list sits on the right with a splitter beside it, and the read-only rich edit
        /// fills the rest with most document features hidden. WinForms docks the last-added control
        /// outermost, so the bottom panel is added last to span the full width, and the rich edit,
        /// added first, fills what remains.
        /// </summary>
        private void InitializeComponent()
        {
            panelControl1 = new PanelControl();
            textEdit1 = new TextEdit();
            simpleButton2 = new SimpleButton();
            simpleButton1 = new SimpleButton();
            simpleButton3 = new SimpleButton();
            panelControl2 = new PanelControl();
            listBoxControl1 = new ListBoxControl();
            richEditControl1 = new DevExpress.XtraRichEdit.RichEditControl();
            splitterControl1 = new SplitterControl();
            ((ISupportInitialize)panelControl1).BeginInit();
            panelControl1.SuspendLayout();
            ((ISupportInitialize)textEdit1.Properties).BeginInit();
            ((ISupportInitialize)panelControl2).BeginInit();
            panelControl2.SuspendLayout();
            ((ISupportInitialize)listBoxControl1).BeginInit();
            SuspendLayout();
            //
            // panelControl1
            //
            panelControl1.AutoSize = true;
            panelControl1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panelControl1.BorderStyle = BorderStyles.NoBorder;
            panelControl1.Controls.Add(textEdit1);
            panelControl1.Controls.Add(simpleButton2);
            panelControl1.Controls.Add(simpleButton1);
            panelControl1.Controls.Add(simpleButton3);
            panelControl1.Dock = DockStyle.Bottom;
            panelControl1.Location = new Point(0, 184);
            panelControl1.MinimumSize = new Size(0, 24);
            panelControl1.Name = "panelControl1";
            panelControl1.Padding = new Padding(0, 3, 0, 0);
            panelControl1.Size = new Size(380, 24);
            panelControl1.TabIndex = 0;
            //
            // textEdit1
            //
            textEdit1.Dock = DockStyle.Top;
            textEdit1.Location = new Point(0, 3);
            textEdit1.Name = "textEdit1";
            textEdit1.Size = new Size(289, 20);
            textEdit1.TabIndex = 2;
            textEdit1.KeyDown += new KeyEventHandler(textEdit1_KeyDown);
            //
            // simpleButton2
            //
            simpleButton2.AutoSize = true;
            simpleButton2.Dock = DockStyle.Right;
            simpleButton2.Location = new Point(289, 3);
            simpleButton2.Name = "simpleButton2";
            simpleButton2.Size = new Size(33, 21);
            simpleButton2.TabIndex = 1;
            simpleButton2.Text = "Send";
            simpleButton2.Click += new EventHandler(simpleButton2_Click);
            //
            // simpleButton1
            //
            simpleButton1.AutoSize = true;
            simpleButton1.Dock = DockStyle.Right;
            simpleButton1.Location = new Point(322, 3);
            simpleButton1.Name = "simpleButton1";
            simpleButton1.Size = new Size(28, 21);
            simpleButton1.TabIndex = 0;
            simpleButton1.Text = "ASK";
            simpleButton1.Click += new EventHandler(simpleButton1_Click);
            //
            // simpleButton3
            //
            simpleButton3.AutoSize = true;
            simpleButton3.Dock = DockStyle.Right;
            simpleButton3.Location = new Point(350, 3);
            simpleButton3.Name = "simpleButton3";
            simpleButton3.Size = new Size(30, 21);
            simpleButton3.TabIndex = 3;
            simpleButton3.Text = "Help";
            simpleButton3.Click += new EventHandler(simpleButton3_Click);
            //
            // panelControl2
            //
            panelControl2.BorderStyle = BorderStyles.NoBorder;
            panelControl2.Controls.Add(listBoxControl1);
            panelControl2.Dock = DockStyle.Right;
            panelControl2.Location = new Point(290, 0);
            panelControl2.MinimumSize = new Size(60, 0);
            panelControl2.Name = "panelControl2";
            panelControl2.Size = new Size(90, 184);
            panelControl2.TabIndex = 1;
            //
            // listBoxControl1
            //
            listBoxControl1.Appearance.FontSizeDelta = 1;
            listBoxControl1.Appearance.Options.UseFont = true;
            listBoxControl1.Cursor = Cursors.Default;
            listBoxControl1.Dock = DockStyle.Fill;
            listBoxControl1.Location = new Point(0, 0);
            listBoxControl1.Name = "listBoxControl1";
            listBoxControl1.Size = new Size(90, 184);
            listBoxControl1.TabIndex = 0;
            listBoxControl1.MouseClick += new MouseEventHandler(listBoxControl1_MouseClick);
            //
            // richEditControl1
            //
            richEditControl1.ActiveViewType = DevExpress.XtraRichEdit.RichEditViewType.Simple;
            richEditControl1.Dock = DockStyle.Fill;
            richEditControl1.LayoutUnit = DevExpress.XtraRichEdit.DocumentLayoutUnit.Document;
            richEditControl1.Location = new Point(0, 0);
            richEditControl1.Name = "richEditControl1";
            richEditControl1.Options.Behavior.Copy = DevExpress.XtraRichEdit.DocumentCapability.Enabled;
            richEditControl1.Options.Behavior.CreateNew = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.Behavior.Cut = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.Behavior.Drag = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.Behavior.Drop = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.Behavior.MinZoomFactor = 0.1f;
            richEditControl1.Options.Behavior.Open = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.Behavior.Paste = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.Behavior.Printing = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.Behavior.Save = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.Behavior.SaveAs = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.Behavior.ShowPopupMenu = DevExpress.XtraRichEdit.DocumentCapability.Enabled;
            richEditControl1.Options.Behavior.Touch = DevExpress.XtraRichEdit.DocumentCapability.Enabled;
            richEditControl1.Options.Behavior.Zooming = DevExpress.XtraRichEdit.DocumentCapability.Enabled;
            richEditControl1.Options.Comments.Visibility = DevExpress.XtraRichEdit.RichEditCommentVisibility.Hidden;
            richEditControl1.Options.DocumentCapabilities.Bookmarks = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.CharacterStyle = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.Comments = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.EndNotes = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.Fields = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.FloatingObjects = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.FootNotes = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.HeadersFooters = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.InlinePictures = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.Numbering.Bulleted = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.Numbering.MultiLevel = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.Numbering.Simple = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.ParagraphFormatting = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.ParagraphFrames = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.Paragraphs = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.ParagraphStyle = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.ParagraphTabs = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.Sections = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.Tables = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.TableStyle = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.TabSymbol = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.Options.DocumentCapabilities.Undo = DevExpress.XtraRichEdit.DocumentCapability.Hidden;
            richEditControl1.ReadOnly = true;
            richEditControl1.Size = new Size(285, 184);
            richEditControl1.TabIndex = 2;
            richEditControl1.Text = "RalsaRex.com ";
            richEditControl1.Views.SimpleView.AdjustColorsToSkins = true;
            richEditControl1.Views.SimpleView.BackColor = Color.WhiteSmoke;
            //
            // splitterControl1
            //
            splitterControl1.Dock = DockStyle.Right;
            splitterControl1.Location = new Point(285, 0);
            splitterControl1.Name = "splitterControl1";
            splitterControl1.Size = new Size(5, 184);
            splitterControl1.TabIndex = 3;
            splitterControl1.TabStop = false;
            //
            // ChatControl
            //
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(richEditControl1);
            Controls.Add(splitterControl1);
            Controls.Add(panelControl2);
            Controls.Add(panelControl1);
            Name = "ChatControl";
            Size = new Size(380, 208);
            ((ISupportInitialize)panelControl1).EndInit();
            panelControl1.ResumeLayout(false);
            panelControl1.PerformLayout();
            ((ISupportInitialize)textEdit1.Properties).EndInit();
            ((ISupportInitialize)panelControl2).EndInit();
            panelControl2.ResumeLayout(false);
            ((ISupportInitialize)listBoxControl1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

    }

}
