/*
 * Computes a 16-bit table-driven CRC with the reflected polynomial 0x8408 and a zero preset, then
 * swaps the two result bytes. SendCommand uses CRCBytes to checksum every outgoing frame. The
 * static constructor fills the 256-entry table before any member can run.
 */
using System.Text;

namespace TorvaLin
{
    //使い方:CRC16_CCITT_kermit.CRC("123")、CRC16_CCITT_kermit.CRCBytes(bytes)
    public static class CRC16_CCITT_kermit
    {
        public static int CRC(string str)
        {
            // Encoding.ASCII turns any character above 0x7F into '?', so such strings are
            // checksummed as if they held that byte.
            return CRCBytes(Encoding.ASCII.GetBytes(str));
        }
        public static int CRCBytes(byte[] bytes)
        {
            int result = PreSet_;
            for (int i = 0; i < bytes.Length; ++i)
                result = UpdateCRC(result, bytes[i]);
            // Empty input returns the preset, 0. Swab exchanges the two low bytes, so 0x1234
            // becomes 0x3412.
            return Swab(result);
        }
        private static int UpdateCRC(int crc, byte data)
        {
            int _data = 0xff & data;
            int index = crc ^ _data;
            // crc never exceeds 0xFFFF, so index stays in range without masking.
            crc = (crc >> 8) ^ table_[index & 0xff];
            return crc;
        }
        private static int InitializeTable(byte n)
        {
            int crc = 0;
            for (int i = 0; i < 8; i++)
            {
                // Processes n least significant bit first, matching the right-shifting update in
                // UpdateCRC.
                if (((crc ^ n) & 0x0001) == 0x0001)
                    crc = (crc >> 1) ^ Polynomial_;
                else
                    crc >>= 1;
                n >>= 1;
            }
            return crc;
        }
        private static int Swab(int crc)
        {
            return ((crc & 0xFF00) >> 8) + ((crc & 0x00FF) << 8);
        }

        private static int Polynomial_;     //多項式
        private static int PreSet_;         //初期化
        private static int[] table_;        //テーブル
        static CRC16_CCITT_kermit()
        {
            Polynomial_ = 0x8408;
            PreSet_ = 0x0000;
            table_ = new int[256];
            for (int i = 0; i < 256; ++i)
                table_[i] = InitializeTable((byte)i);
        }
    }
}
