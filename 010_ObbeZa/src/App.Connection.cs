namespace ObbeZa
{
    public partial class App
    {
        /// <summary>App.connType as transport: the LAN socket for 1 and 3, the relay web socket for 2 and 4.</summary>
        public enum LANWANCONNTYPE
        {
            LANTUNNELSOCKET = 1,
            WANNINJAWEBSOCKET = 2,
            WANTUNNELSOCKET = 3,
            LANNINJAWEBSOCKET = 4
        }
    }
}
