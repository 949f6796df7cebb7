/*
 * Talks to the debug unit over TCP port 8000 and checks its replies. A caller connects with
 * ConnectToDebugUnitOrFalse, reads one reply into a fixed buffer with ReceiveResponseInTCP, and
 * checks it with IsCRCMatched, IsResponsePositive and IsCommandIDMatched. It then closes with
 * CloseSocketInTCP. Replies are read by index: 0 is the start byte, 1–2 the command ID, 5–6 the
 * response code, 7–10 the data length as four ASCII hex digits, then the data and a two-byte CRC.
 * The command-ID check reads GlobalVar.MachineInfo.commandID, so that must be set before it is
 * called.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace TorvaLin
{
    /// <summary>
    /// デバッグユニットとの通信と、その応答の検査を助ける
    /// </summary>
    public static class Helper
    {
        //	デバッグユニットのTCPポート番号
        private const int TCP_PORT = 8000;
        //	応答を待つ時間（ミリ秒）
        private const int RECEIVE_TIMEOUT = 5000;

        /// <summary>
        /// このPCのIPv4のデフォルトゲートウェイ（デバッグユニット）のアドレス。なければ""
        /// </summary>
        public static string GetDefaultGatewayIPAddress()
        {
            // Interfaces are walked in the order the OS lists them and the first match wins, so
            // with several active adapters the result depends on that order.
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == OperationalStatus.Down)
                    continue;
                foreach (GatewayIPAddressInformation gateway in ni.GetIPProperties().GatewayAddresses)
                {
                    if (gateway.Address.AddressFamily == AddressFamily.InterNetwork && !gateway.Address.Equals(IPAddress.Any))
                        return gateway.Address.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// このPCのIPv4アドレス。ループバック以外がなければ127.0.0.1
        /// </summary>
        public static string getIPAddressV4()
        {
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only interfaces that are not down and not loopback count, and the first IPv4
                // unicast address found is returned.
                if (ni.OperationalStatus == OperationalStatus.Down || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation unicast in ni.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(unicast.Address))
                        return unicast.Address.ToString();
                }
            }
            return IPAddress.Loopback.ToString();
        }

        /// <summary>
        /// デバッグユニットのTCPポートに接続する。接続できなければfalse
        /// </summary>
        public static bool ConnectToDebugUnitOrFalse(ref TcpClient client, ref NetworkStream ns, string ip)
        {
            try
            {
                // A new client replaces whatever the caller's reference held, and that earlier
                // client is not closed here.
                client = new TcpClient();
                // Connect blocks until the connection is made or throws SocketException. Other
                // exception types are not caught here.
                client.Connect(ip, TCP_PORT);
                ns = client.GetStream();
                return true;
            }
            catch (SocketException ex)
            {
                Console.WriteLine("デバッグユニットに接続できませんでした({0}/{1})", ex.Message, ex.ErrorCode);
                // On failure the client is closed and nulled so the caller holds no half-made
                // client. ns is left as it was.
                client.Close();
                client = null;
                return false;
            }
        }

        /// <summary>
        /// 応答をrcvBytesに受信する。フレームがそろうか、相手が閉じるか、時間切れになるまで読む
        /// </summary>
        public static void ReceiveResponseInTCP(ref NetworkStream ns, ref byte[] rcvBytes)
        {
            // received is both the count of bytes already in rcvBytes and the offset where the
            // next read writes.
            int received = 0;
            try
            {
                // A read that waits longer than 5 s throws IOException, which is caught below, so
                // a silent unit ends the call after the timeout instead of hanging.
                ns.ReadTimeout = RECEIVE_TIMEOUT;
                // Reading stops when the buffer is full or the frame is complete. Example: with a
                // 256-byte buffer and length digits "0003", FrameLength gives 11+3+2 = 16, so the
                // loop ends once 16 bytes are in. A longer frame is cut off at the buffer's size.
                while (received < rcvBytes.Length && received < FrameLength(rcvBytes, received))
                {
                    int n = ns.Read(rcvBytes, received, rcvBytes.Length - received);
                    // Read returns 0 only when the peer has closed the connection, so nothing more
                    // can come.
                    if (n == 0)
                        break;
                    received += n;
                }
            }
            catch (IOException ex)
            {
                // Bytes read before the error stay in the buffer, and the rest keeps its earlier
                // contents (zeros for a new buffer).
                Console.WriteLine("受信エラー({0})", ex.Message);
            }
            Console.WriteLine("{0}バイト受信しました。", received);
        }

        // 開始コードからCRCまでの長さ。データ長（7～10バイト目）が読めるまではint.MaxValue
        private static int FrameLength(byte[] bytes, int received)
        {
            int dataLength;
            // Until 11 bytes are in, the four length digits at indices 7–10 are not all there, so
            // the frame's end is not known yet.
            if (received < 11)
                return int.MaxValue;
            // If the length field is not hex, returning received makes the loop condition false,
            // so reading stops at once.
            if (!Int32.TryParse(Encoding.ASCII.GetString(bytes, 7, 4), NumberStyles.AllowHexSpecifier, null, out dataLength))
                return received;
            // Start byte, ID, name, code and length take 11 bytes, and the CRC takes 2. Example:
            // "0021" is hex 33, giving 11+33+2 = 46.
            return 11 + dataLength + 2;
        }

        public static void CloseSocketInTCP(ref TcpClient client, ref NetworkStream ns)
        {
            // The null checks let this run after a failed connect, where client is null. The
            // caller's references are not cleared.
            if (ns != null)
                ns.Close();
            if (client != null)
                client.Close();
        }

        /// <summary>
        /// 1バイト目から最後まで（CRC込み）のCRCが0なら一致
        /// </summary>
        public static bool IsCRCMatched(ref byte[] rcvBytes)
        {
            // Index 0, the start byte, is left out. Everything from index 1 to the array's end
            // goes in, including the CRC bytes and any padding after the frame, and the array must
            // hold at least one byte.
            byte[] checkedBytes = new byte[rcvBytes.Length - 1];
            Array.Copy(rcvBytes, 1, checkedBytes, 0, checkedBytes.Length);
            // HelperTests shows that a reply padded with zeros to 256 bytes still gives 0 here.
            return CRC16_CCITT_kermit.CRCBytes(checkedBytes) == 0;
        }

        /// <summary>
        /// 応答コード（5～6バイト目）。"00"なら0、16進数でなければ-1
        /// </summary>
        public static int IsResponsePositive(ref byte[] rcvBytes)
        {
            int code;
            // "00" gives 0 and "01" gives 1. The NUL bytes of a buffer that received nothing are
            // not hex, so they give -1.
            if (!Int32.TryParse(Encoding.ASCII.GetString(rcvBytes, 5, 2), NumberStyles.AllowHexSpecifier, null, out code))
                return -1;
            return code;
        }

        /// <summary>
        /// 1～2バイト目が自分のコマンドIDか
        /// </summary>
        public static bool IsCommandIDMatched(ref byte[] rcvBytes)
        {
            // The array must hold at least three bytes, and MachineInfo.commandID must already be
            // set.
            return rcvBytes[1] == GlobalVar.MachineInfo.commandID[0] && rcvBytes[2] == GlobalVar.MachineInfo.commandID[1];
        }

        /// <summary>
        /// バージョン（メジャー.マイナー.リビジョン）。Window_AboutThisSoftwareと同じ部分
        /// </summary>
        public static string GetVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.Major + "." + version.Minor + "." + version.Revision;
        }

        public delegate bool EnumWindowsDelegate(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowsDelegate lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        /// <summary>
        /// ウィンドウのタイトルをコンソールに書いて、列挙を続ける
        /// </summary>
        public static bool EnumWindowCallBack(IntPtr hWnd, IntPtr lParam)
        {
            // GetWindowTextLength leaves out the terminating NUL, so one more character of room is
            // made. GetWindowText's nMaxCount counts that NUL.
            StringBuilder title = new StringBuilder(GetWindowTextLength(hWnd) + 1);
            GetWindowText(hWnd, title, title.Capacity);
            Console.WriteLine(title.ToString());
            // Returning true tells EnumWindows to go on to the next window; false would stop the
            // enumeration.
            return true;
        }
    }
}
