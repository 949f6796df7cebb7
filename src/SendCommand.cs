/*
 * Builds the binary command frames exchanged with a device over a TCP stream. Each frame is a 0x3A
 * start byte, a two-byte ID, a two-byte command code, two return-port bytes, four ASCII hex
 * characters giving the payload length, any payload, and a two-byte checksum from
 * CRC16_CCITT_kermit.CRCBytes over the bytes between the start byte and the checksum. Participate
 * picks a fresh random non-zero ID; every other builder copies GlobalVar.MachineInfo.commandID,
 * which must be set before they run. Participate, the two Start methods, RequestWiFiSetting and
 * UpdateWiFiSetting write straight to the stream, while the End methods and the force-output pair
 * return the bytes for the caller to send.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;

namespace TorvaLin
{
    public static class SendCommand
    {
        /// <summary>
        /// The generated ID lives only in this frame; this method does not write it to
        /// GlobalVar.MachineInfo.commandID.
        /// </summary>
        public static void Participate(ref NetworkStream ns)
        {
            //	通信開始コード
            byte[] startCode = new byte[1] { 0x3A };
            //	IDコード
            byte[] commandID = new byte[2] { 0x00, 0x00 };
            //	送信コマンド名称
            byte[] sendCommand = new byte[2] { 0x32, 0x35 };
            //	応答受信先通知ポート番号
            byte[] returnPort = new byte[2] { 0x46, 0x46 };
            // The payload is the address text returned by Helper.getIPAddressV4.
            byte[] returnIP = Encoding.ASCII.GetBytes(Helper.getIPAddressV4());
            //	データ長(文字列, 4文字)：
            byte[] dataLength = Encoding.ASCII.GetBytes("000" + returnIP.Length.ToString("X1"));
            //	IDコード提供機能
            int tick = Environment.TickCount;
            // Each pass seeds a new Random from the incremented tick count, so a retry draws from
            // a different sequence. Next(0, 255) excludes 255, so each byte is 0 to 254, and the
            // loop repeats only while both are zero, so ID 0x0000 is never sent.
            do
            {
                Random rnd = new Random(tick++);
                commandID[0] = (byte)rnd.Next(0, 255);
                commandID[1] = (byte)rnd.Next(0, 255);

                // Prints the two ID bytes in decimal.
                Console.WriteLine("id[0]:{0}", commandID[0]);
                Console.WriteLine("id[1]:{0}", commandID[1]);

            } while (commandID[0] == 0x00 && commandID[1] == 0x00);

            //	データの整合性を検証するためのチェックサム
            byte[] data = new byte[commandID.Length + sendCommand.Length + returnPort.Length +
                dataLength.Length + returnIP.Length];
            // The checksum input is the frame without its start byte and checksum, in frame order,
            // so a receiver can recompute it over the same bytes.
            commandID.CopyTo(data, 0);
            sendCommand.CopyTo(data, commandID.Length);
            returnPort.CopyTo(data, commandID.Length + sendCommand.Length);
            dataLength.CopyTo(data, commandID.Length + sendCommand.Length + returnPort.Length);
            returnIP.CopyTo(data, commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length);
            int checkSum = CRC16_CCITT_kermit.CRCBytes(data);
            // CRCBytes returns at most 0xFFFF, so "X4" always gives exactly four hex digits, split
            // into high then low byte; 0x1A2B becomes {0x1A, 0x2B}.
            string checkHex = checkSum.ToString("X4");
            byte[] checked2Bytes = new byte[2] { Convert.ToByte(checkHex.Substring(0, 2), 16), Convert.ToByte(checkHex.Substring(2, 2), 16) };

            //	コマンド全結合
            byte[] sendCmdBytes = new byte[startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length +
                dataLength.Length + returnIP.Length + checked2Bytes.Length];
            // Every offset is the running sum of the preceding field lengths, so adding a field
            // means changing both this chain and the size computed above; the frame is 13 bytes
            // plus the address length.
            startCode.CopyTo(sendCmdBytes, 0);
            commandID.CopyTo(sendCmdBytes, startCode.Length);
            sendCommand.CopyTo(sendCmdBytes, startCode.Length + commandID.Length);
            returnPort.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length);
            dataLength.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length);
            returnIP.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length);
            checked2Bytes.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + returnIP.Length);

            // Sends the whole frame in one call; a stream failure surfaces as an exception to the
            // caller.
            ns.Write(sendCmdBytes, 0, sendCmdBytes.Length);

            Console.WriteLine("A Participate-Command was Sended.");
        }

        /// <summary>
        /// Sends a command with no payload: the length field is the ASCII text "0000" and the frame
        /// is 13 bytes (1+2+2+2+4+2).
        /// </summary>
        public static void StartIOMonitor(ref NetworkStream ns)
        {
            //	通信開始コード
            byte[] startCode = new byte[1] { 0x3A };
            //	IDコード
            byte[] commandID = new byte[2];
            // CopyTo copies the whole source array, so the stored ID should hold two bytes: a
            // longer one throws, and a shorter one leaves the remaining ID bytes zero.
            GlobalVar.MachineInfo.commandID.CopyTo(commandID, 0);
            //	送信コマンド名称
            byte[] sendCommand = new byte[2] { 0x32, 0x32 };
            //	応答受信先通知ポート番号
            byte[] returnPort = new byte[2] { 0x46, 0x46 };
            //	データ長(文字列, 4文字)：
            byte[] dataLength = new byte[4] { 0x30, 0x30, 0x30, 0x30 };
            //	データの整合性を検証するためのチェックサム
            byte[] data = new byte[commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length];
            commandID.CopyTo(data, 0);
            sendCommand.CopyTo(data, commandID.Length);
            returnPort.CopyTo(data, commandID.Length + sendCommand.Length);
            dataLength.CopyTo(data, commandID.Length + sendCommand.Length + returnPort.Length);
            // With no payload the CRC covers only the 10 header bytes.
            int checkSum = CRC16_CCITT_kermit.CRCBytes(data);
            string checkHex = checkSum.ToString("X4");
            byte[] checked2Bytes = new byte[2] { Convert.ToByte(checkHex.Substring(0, 2), 16), Convert.ToByte(checkHex.Substring(2, 2), 16) };

            //	コマンド全結合
            byte[] sendCmdBytes = new byte[startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length +
                dataLength.Length + checked2Bytes.Length];
            startCode.CopyTo(sendCmdBytes, 0);
            commandID.CopyTo(sendCmdBytes, startCode.Length);
            sendCommand.CopyTo(sendCmdBytes, startCode.Length + commandID.Length);
            returnPort.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length);
            dataLength.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length);
            checked2Bytes.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length);

            ns.Write(sendCmdBytes, 0, sendCmdBytes.Length);

            Console.WriteLine("A StartMonitor-Command was Sended.");
        }

        /// <summary>
        /// Builds but does not send the frame; the caller writes the returned bytes.
        /// </summary>
        static public byte[] EndIOMonitor()
        {
            //	通信開始コード
            byte[] startCode = new byte[1] { 0x3A };
            //	IDコード
            byte[] commandID = new byte[2];
            GlobalVar.MachineInfo.commandID.CopyTo(commandID, 0);
            //	送信コマンド名称
            byte[] sendCommand = new byte[2] { 0x32, 0x34 };
            //	応答受信先通知ポート番号
            byte[] returnPort = new byte[2] { 0x46, 0x46 };
            //	データ長
            byte[] dataLength = new byte[4] { 0x30, 0x30, 0x30, 0x30 };
            // This byte is placed after the checksum and is not part of data, so the CRC does not
            // cover it; the returned frame is 14 bytes.
            byte[] sendData = new byte[1] { 0x00 };
            //	データの整合性を検証するためのチェックサム
            byte[] data = new byte[commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length];
            commandID.CopyTo(data, 0);
            sendCommand.CopyTo(data, commandID.Length);
            returnPort.CopyTo(data, commandID.Length + sendCommand.Length);
            dataLength.CopyTo(data, commandID.Length + sendCommand.Length + returnPort.Length);
            int checkSum = CRC16_CCITT_kermit.CRCBytes(data);
            string checkHex = checkSum.ToString("X4");
            byte[] checked2Bytes = new byte[2] { Convert.ToByte(checkHex.Substring(0, 2), 16), Convert.ToByte(checkHex.Substring(2, 2), 16) };

            //	コマンド全結合
            byte[] sendCmdBytes = new byte[startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + checked2Bytes.Length + sendData.Length];
            startCode.CopyTo(sendCmdBytes, 0);
            commandID.CopyTo(sendCmdBytes, startCode.Length);
            sendCommand.CopyTo(sendCmdBytes, startCode.Length + commandID.Length);
            returnPort.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length);
            dataLength.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length);
            checked2Bytes.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length);
            sendData.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + checked2Bytes.Length);

            Console.WriteLine("A EndIOMonitor-Command was Sended.");

            return sendCmdBytes;
        }

        /// <summary>
        /// Same 13-byte, header-only layout as StartIOMonitor; only the command code bytes differ.
        /// </summary>
        public static void StartIDMonitor(ref NetworkStream ns)
        {
            //コードの説明はStartIOMonitor()を見てください
            byte[] startCode = new byte[1] { 0x3A };
            byte[] commandID = new byte[2];
            GlobalVar.MachineInfo.commandID.CopyTo(commandID, 0);
            byte[] sendCommand = new byte[2] { 0x32, 0x38 };
            byte[] returnPort = new byte[2] { 0x46, 0x46 };
            byte[] dataLength = new byte[4] { 0x30, 0x30, 0x30, 0x30 };
            byte[] data = new byte[commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length];
            commandID.CopyTo(data, 0);
            sendCommand.CopyTo(data, commandID.Length);
            returnPort.CopyTo(data, commandID.Length + sendCommand.Length);
            dataLength.CopyTo(data, commandID.Length + sendCommand.Length + returnPort.Length);
            int checkSum = CRC16_CCITT_kermit.CRCBytes(data);
            string checkHex = checkSum.ToString("X4");
            byte[] checked2Bytes = new byte[2] { Convert.ToByte(checkHex.Substring(0, 2), 16), Convert.ToByte(checkHex.Substring(2, 2), 16) };
            byte[] sendCmdBytes = new byte[startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length +
                dataLength.Length + checked2Bytes.Length];
            startCode.CopyTo(sendCmdBytes, 0);
            commandID.CopyTo(sendCmdBytes, startCode.Length);
            sendCommand.CopyTo(sendCmdBytes, startCode.Length + commandID.Length);
            returnPort.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length);
            dataLength.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length);
            checked2Bytes.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length);

            ns.Write(sendCmdBytes, 0, sendCmdBytes.Length);

            Console.WriteLine("A StartIDMonitor-Command was Sended.");
        }

        /// <summary>
        /// Another 13-byte header-only frame written directly to the stream, differing from
        /// StartIOMonitor only in its command code.
        /// </summary>
        public static void RequestWiFiSetting(ref NetworkStream ns)
        {
            //コードの説明はStartIOMonitor()を見てください
            byte[] startCode = new byte[1] { 0x3A };
            byte[] commandID = new byte[2];
            GlobalVar.MachineInfo.commandID.CopyTo(commandID, 0);
            byte[] sendCommand = new byte[2] { 0x32, 0x30 };
            byte[] returnPort = new byte[2] { 0x46, 0x46 };
            byte[] dataLength = new byte[4] { 0x30, 0x30, 0x30, 0x30 };
            byte[] data = new byte[commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length];
            commandID.CopyTo(data, 0);
            sendCommand.CopyTo(data, commandID.Length);
            returnPort.CopyTo(data, commandID.Length + sendCommand.Length);
            dataLength.CopyTo(data, commandID.Length + sendCommand.Length + returnPort.Length);
            int checkSum = CRC16_CCITT_kermit.CRCBytes(data);
            string checkHex = checkSum.ToString("X4");
            byte[] checked2Bytes = new byte[2] { Convert.ToByte(checkHex.Substring(0, 2), 16), Convert.ToByte(checkHex.Substring(2, 2), 16) };
            byte[] sendCmdBytes = new byte[startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length +
                dataLength.Length + checked2Bytes.Length];
            startCode.CopyTo(sendCmdBytes, 0);
            commandID.CopyTo(sendCmdBytes, startCode.Length);
            sendCommand.CopyTo(sendCmdBytes, startCode.Length + commandID.Length);
            returnPort.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length);
            dataLength.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length);
            checked2Bytes.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length);

            ns.Write(sendCmdBytes, 0, sendCmdBytes.Length);

            Console.WriteLine("A RequestWiFiSetting-Command was Sended.");
        }

        /// <summary>
        /// The only builder that writes a text payload to the stream; unlike the header-only
        /// commands, the payload is included in the checksum.
        /// </summary>
        public static void UpdateWiFiSetting(ref NetworkStream ns, string ssid, string pass, int ch, int security, string ip)
        {
            //コードの説明はStartIOMonitor()を見てください
            byte[] startCode = new byte[1] { 0x3A };
            byte[] commandID = new byte[2];
            GlobalVar.MachineInfo.commandID.CopyTo(commandID, 0);
            byte[] sendCommand = new byte[2] { 0x32, 0x31 };
            byte[] returnPort = new byte[2] { 0x46, 0x46 };
            byte[] dataLength = new byte[4];
            // Encoding.ASCII turns characters above 0x7F into '?', so such SSIDs or passwords
            // arrive altered. A comma inside a value adds fields for any reader that splits on
            // commas, as DebugUnit.SetWiFiInfo does.
            byte[] sendData = Encoding.ASCII.GetBytes(ssid + "," + pass + "," + ch.ToString() + "," + security.ToString() + "," + ip);
            // Payload length as four uppercase hex characters: "ab,cd,1,2," followed by an
            // 11-character address is 21 bytes, giving "0015".
            char[] chars = sendData.Length.ToString("X4").ToCharArray();
            dataLength[0] = (byte)chars[0];
            dataLength[1] = (byte)chars[1];
            dataLength[2] = (byte)chars[2];
            dataLength[3] = (byte)chars[3];
            // Here data includes the payload, so the checksum covers the header and the
            // comma-separated text.
            byte[] data = new byte[commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + sendData.Length];
            commandID.CopyTo(data, 0);
            sendCommand.CopyTo(data, commandID.Length);
            returnPort.CopyTo(data, commandID.Length + sendCommand.Length);
            dataLength.CopyTo(data, commandID.Length + sendCommand.Length + returnPort.Length);
            sendData.CopyTo(data, commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length);
            int checkSum = CRC16_CCITT_kermit.CRCBytes(data);
            string checkHex = checkSum.ToString("X4");
            byte[] checked2Bytes = new byte[2] { Convert.ToByte(checkHex.Substring(0, 2), 16), Convert.ToByte(checkHex.Substring(2, 2), 16) };
            byte[] sendCmdBytes = new byte[startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length +
                dataLength.Length + sendData.Length + checked2Bytes.Length];
            startCode.CopyTo(sendCmdBytes, 0);
            commandID.CopyTo(sendCmdBytes, startCode.Length);
            sendCommand.CopyTo(sendCmdBytes, startCode.Length + commandID.Length);
            returnPort.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length);
            dataLength.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length);
            sendData.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length);
            checked2Bytes.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + sendData.Length);

            // Dumps the frame one character per line; every payload byte is printed as '*' so the
            // password never reaches the console, while header and checksum bytes are printed as
            // characters.
            int dataStart = startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length;
            for (int i = 0; i < sendCmdBytes.Length; i++) {
                if (i >= dataStart && i < dataStart + sendData.Length)
                    Console.WriteLine('*');
                else
                    Console.WriteLine((char)sendCmdBytes[i]);
            }

            ns.Write(sendCmdBytes, 0, sendCmdBytes.Length);

            Console.WriteLine("A UpdateWiFiSetting-Command was Sended.");
        }

        /// <summary>
        /// Returns a 14-byte frame with the same layout as EndIOMonitor, differing only in its
        /// command code.
        /// </summary>
        static public byte[] EndIDMonitor()
        {
            //コードの説明はEndIOMonitor()を見てください
            byte[] startCode = new byte[1] { 0x3A };
            byte[] commandID = new byte[2];
            GlobalVar.MachineInfo.commandID.CopyTo(commandID, 0);
            byte[] sendCommand = new byte[2] { 0x32, 0x41 };
            byte[] returnPort = new byte[2] { 0x46, 0x46 };
            byte[] dataLength = new byte[4] { 0x30, 0x30, 0x30, 0x30 };
            byte[] sendData = new byte[1] { 0x00 };
            byte[] data = new byte[commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length];
            commandID.CopyTo(data, 0);
            sendCommand.CopyTo(data, commandID.Length);
            returnPort.CopyTo(data, commandID.Length + sendCommand.Length);
            dataLength.CopyTo(data, commandID.Length + sendCommand.Length + returnPort.Length);
            int checkSum = CRC16_CCITT_kermit.CRCBytes(data);
            string checkHex = checkSum.ToString("X4");
            byte[] checked2Bytes = new byte[2] { Convert.ToByte(checkHex.Substring(0, 2), 16), Convert.ToByte(checkHex.Substring(2, 2), 16) };
            byte[] sendCmdBytes = new byte[startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + checked2Bytes.Length + sendData.Length];
            startCode.CopyTo(sendCmdBytes, 0);
            commandID.CopyTo(sendCmdBytes, startCode.Length);
            sendCommand.CopyTo(sendCmdBytes, startCode.Length + commandID.Length);
            returnPort.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length);
            dataLength.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length);
            checked2Bytes.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length);
            sendData.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + checked2Bytes.Length);

            Console.WriteLine("A EndIDMonitor-Command was Sended.");

            return sendCmdBytes;
        }

        //強制出力有効化命令
        static public byte[] ForceOutData(int baseAddr, byte[] fData)
        {
            // The payload is the base address as hex text followed by fData unchanged; both go
            // into the checksum, and a trailing 0x00 follows the checksum.
            byte[] startCode = new byte[1] { 0x3A };
            byte[] commandID = new byte[2];
            GlobalVar.MachineInfo.commandID.CopyTo(commandID, 0);
            byte[] sendCommand = new byte[2] { 0x32, 0x36 };
            byte[] returnPort = new byte[2] { 0x46, 0x46 };
            byte[] dataLength = new byte[4] { 0x30, 0x30, 0x30, 0x38 };
            byte[] baseAddress = new byte[4];

            byte[] sendData;
            byte[] data;

            sendData = new byte[1] { 0x00 };

            // "X4" gives at least four uppercase digits, so 16 becomes "0010"; a value above
            // 0xFFFF gives more digits, and every offset below uses baseAddress.Length, so the
            // layout follows.
            baseAddress = Encoding.ASCII.GetBytes(baseAddr.ToString("X4"));
            // fData must not be null; an empty array is accepted and simply adds no bytes.
            data = new byte[commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + baseAddress.Length + fData.Length];
            commandID.CopyTo(data, 0);
            sendCommand.CopyTo(data, commandID.Length);
            returnPort.CopyTo(data, commandID.Length + sendCommand.Length);
            dataLength.CopyTo(data, commandID.Length + sendCommand.Length + returnPort.Length);
            baseAddress.CopyTo(data, commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length);
            fData.CopyTo(data, commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + baseAddress.Length);

            int checkSum = CRC16_CCITT_kermit.CRCBytes(data);
            // Convert.ToString with base 16 gives lowercase digits without padding, so the loop
            // left-pads to four; 0xAB becomes "ab", then "00ab", then {0x00, 0xAB}, the same bytes
            // "X4" produces elsewhere.
            string checkHex = Convert.ToString(checkSum, 16);

            while (checkHex.Length < 4)
                checkHex = "0" + checkHex;

            byte[] checked2Bytes = new byte[2] { Convert.ToByte(checkHex.Substring(0, 2), 16), Convert.ToByte(checkHex.Substring(2, 2), 16) };

            // With a four-character base address the frame is 18 bytes plus fData.Length.
            byte[] sendCmdBytes = new byte[startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + baseAddress.Length + fData.Length + checked2Bytes.Length + sendData.Length];
            startCode.CopyTo(sendCmdBytes, 0);
            commandID.CopyTo(sendCmdBytes, startCode.Length);
            sendCommand.CopyTo(sendCmdBytes, startCode.Length + commandID.Length);
            returnPort.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length);
            dataLength.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length);
            baseAddress.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length);
            fData.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + baseAddress.Length);
            checked2Bytes.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + baseAddress.Length + fData.Length);
            sendData.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + baseAddress.Length + fData.Length + checked2Bytes.Length);

            // Returned without a console message; the caller sends it.
            return sendCmdBytes;
        }

        //強制出力無効化命令
        static public byte[] ReleaseForceOutData()
        {
            // Header-only frame plus the trailing 0x00 after the checksum, 14 bytes in all,
            // returned for the caller to send.
            byte[] startCode = new byte[1] { 0x3A };
            byte[] commandID = new byte[2];
            GlobalVar.MachineInfo.commandID.CopyTo(commandID, 0);
            byte[] sendCommand = new byte[2] { 0x32, 0x37 };
            byte[] returnPort = new byte[2] { 0x46, 0x46 };
            byte[] dataLength = new byte[4] { 0x30, 0x30, 0x30, 0x30 };
            byte[] sendData = new byte[1] { 0x00 };
            byte[] data = new byte[commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length];
            commandID.CopyTo(data, 0);
            sendCommand.CopyTo(data, commandID.Length);
            returnPort.CopyTo(data, commandID.Length + sendCommand.Length);
            dataLength.CopyTo(data, commandID.Length + sendCommand.Length + returnPort.Length);
            int checkSum = CRC16_CCITT_kermit.CRCBytes(data);
            string checkHex = checkSum.ToString("X4");
            byte[] checked2Bytes = new byte[2] { Convert.ToByte(checkHex.Substring(0, 2), 16), Convert.ToByte(checkHex.Substring(2, 2), 16) };
            byte[] sendCmdBytes = new byte[startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + checked2Bytes.Length + sendData.Length];
            startCode.CopyTo(sendCmdBytes, 0);
            commandID.CopyTo(sendCmdBytes, startCode.Length);
            sendCommand.CopyTo(sendCmdBytes, startCode.Length + commandID.Length);
            returnPort.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length);
            dataLength.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length);
            checked2Bytes.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length);
            sendData.CopyTo(sendCmdBytes, startCode.Length + commandID.Length + sendCommand.Length + returnPort.Length + dataLength.Length + checked2Bytes.Length);

            Console.WriteLine("A ReleaseForceOutData-Command was Sended.");

            return sendCmdBytes;
        }
    }
}
