using System.Text;

namespace QUAVINIA.Protocols
{
    /// <summary>
    /// Commands exchanged with the match server: each is three ASCII characters.
    /// </summary>
    public static class ControlProtocol
    {
        public static readonly byte[] NME_COMMAND = Encoding.ASCII.GetBytes("NME");
        public const string OK_COMMAND = "OK ";
        public const string GO_COMMAND = "GO ";
        public const string ERR_COMMAND = "ERR";
        public const string STOP_COMMAND = "STP";
    }
}
