using System.Linq;
using System.Text;

namespace TorvaLin.Tests
{
    static class Frames
    {
        // A reply as the unit sends it: start code, ID, name, response code, length, data, CRC.
        public static byte[] Reply(byte[] id, string name, string code, string data)
        {
            byte[] body = id.Concat(Encoding.ASCII.GetBytes(name + code + data.Length.ToString("X4") + data)).ToArray();
            int crc = CRC16_CCITT_kermit.CRCBytes(body);
            return new byte[] { (byte)':' }.Concat(body).Concat(new byte[] { (byte)(crc >> 8), (byte)crc }).ToArray();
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
