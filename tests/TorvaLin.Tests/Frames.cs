using System.Net.Sockets;
using System.Text;

namespace TorvaLin.Tests
{
    delegate void Send(ref NetworkStream ns);

    static class Frames
    {
        // A reply as the unit sends it, with text data.
        public static byte[] Reply(byte[] id, string name, string code, string data)
        {
            return DebugUnitStandIn.Frame(id, name, code, Encoding.ASCII.GetBytes(data));
        }

        // The reply in a 256-byte buffer, as the callers read it.
        public static byte[] Buffered(byte[] reply)
        {
            byte[] buffer = new byte[256];
            reply.CopyTo(buffer, 0);
            return buffer;
        }
    }
}
