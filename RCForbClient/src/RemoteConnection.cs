namespace RCForbClient
{
    /// <summary>
    /// One station to connect to, as picked in the lobby, typed in the New Connection dialog or
    /// given as an rcforb:// link. A VoipPort above 0 means the older TCP server with Speex audio.
    /// </summary>
    public class RemoteConnection
    {
        public string OrbId;
        public string Domain;
        public string RemoteName;
        public string Username;
        public string Password;
        public string GridSquare;
        public int Port = 4525;
        public int VoipPort;
        public ConnectionManager.ServerType Type = ConnectionManager.ServerType.V10_Opus;
    }
}
