/*
 * Holds one set of Wi-Fi settings (SSID, password, channel, security and a four-part IP address)
 * that start at fixed defaults. The settings are replaced either from a raw response frame or from
 * explicit values. Both SetWiFiInfo overloads funnel into the same private setters, which map text
 * to the two enums and split the address. The frame parser checks the header, the length and the
 * field count before calling any setter, so a rejected frame leaves the previous settings intact.
 */
using System;

namespace TorvaLin
{
    class DebugUnit
    {
        //コンストラクタ
        public DebugUnit()
        {
            ssid_ = "";
            password_ = "";
            channel_ = ChannelType.CH1;
            security_ = SecurityType.NONE;
            ipAddress_[0] = "192";
            ipAddress_[1] = "168";
            ipAddress_[2] = "251";
            ipAddress_[3] = "1";
            
        }
        // アクセスメソッド
        public string SSID { get { return ssid_; } }
        public string Password { get { return password_; } }
        public ChannelType Channel { get { return channel_; } }
        public SecurityType Security { get { return security_; } }
        /// <summary>
        /// Returns the internal array itself, so writing to an element changes the stored address.
        /// </summary>
        public string[] IPAddress { get { return ipAddress_; } }

        // SSID, Password, Channel, Securityをsetする
        public void SetWiFiInfo(byte[] resBytes)
        {
            // Bytes 7 to 10 hold the payload length and the payload starts at index 11, so a
            // shorter buffer has no usable header.
            if (resBytes == null || resBytes.Length < 11)
                return;

            string dataLength = Convert.ToChar(resBytes[7]).ToString() +
                                Convert.ToChar(resBytes[8]).ToString() +
                                Convert.ToChar(resBytes[9]).ToString() +
                                Convert.ToChar(resBytes[10]).ToString();
            int dataByte;
            // The four bytes are read as hex text; for example "001A" parses to 26 payload bytes.
            if (!Int32.TryParse(dataLength, System.Globalization.NumberStyles.AllowHexSpecifier, null, out dataByte))
                return;
            // Rejects a length that would run past the end of the buffer; any bytes after the
            // stated length are ignored.
            if (dataByte < 0 || dataByte > resBytes.Length - 11)
                return;

            string tempStr = "";
            for (int i = 11; i < 11 + dataByte; i++)
            {
                // Convert.ToChar maps each byte to the char with the same code.
                tempStr += Convert.ToChar(resBytes[i]);
            }

            // Same comma layout that SendCommand.UpdateWiFiSetting sends: SSID, password, channel,
            // security, IP. Fields after the fifth are ignored, and a comma inside a value shifts
            // every later field.
            string[] fields = tempStr.Split(',');
            if (fields.Length < 5)
                return;

            string tempSSID = fields[0];
            string tempPASS = fields[1];
            string tempCHANNEL = fields[2];
            string tempSECURITY = fields[3];
            string tempIP = fields[4];
            // SetIPAddress reads exactly four dot-separated parts, so fewer are rejected here;
            // parts after the fourth are dropped.
            if (tempIP.Split('.').Length < 4)
                return;
            Console.WriteLine("SSID:" + tempSSID);
            Console.WriteLine("PASS:" + new string('*', tempPASS.Length));
            Console.WriteLine("CHANNEL:" + tempCHANNEL);
            Console.WriteLine("SECURITY:" + tempSECURITY);
            Console.WriteLine("IP:" + tempIP);

            SetSSID(tempSSID);
            SetPassword(tempPASS);
            SetChannel(tempCHANNEL);
            SetSecurity(tempSECURITY);
            SetIPAddress(tempIP);
        }
        /// <summary>
        /// Numbers are turned into text so they pass through the same string switches; unrecognised
        /// values leave the previous channel or security unchanged.
        /// </summary>
        public void SetWiFiInfo(string ssid, string pass, int channel, int security, string ipAddr)
        {
            SetSSID(ssid);
            SetPassword(pass);
            SetChannel(channel.ToString());
            SetSecurity(security.ToString());
            SetIPAddress(ipAddr);
        }
        private void SetSSID(string ssid)
        {
            ssid_ = ssid;
        }
        private void SetPassword(string pass)
        {
            password_ = pass;
        }
        private void SetChannel(string ch)
        {
            // Only the exact strings "1" to "13" match; anything else, such as "14" or " 1", keeps
            // channel_. Each enum value is the channel number minus one, so CH1 is 0.
            switch (ch)
            {
                case "1": channel_ = ChannelType.CH1; break;
                case "2": channel_ = ChannelType.CH2; break;
                case "3": channel_ = ChannelType.CH3; break;
                case "4": channel_ = ChannelType.CH4; break;
                case "5": channel_ = ChannelType.CH5; break;
                case "6": channel_ = ChannelType.CH6; break;
                case "7": channel_ = ChannelType.CH7; break;
                case "8": channel_ = ChannelType.CH8; break;
                case "9": channel_ = ChannelType.CH9; break;
                case "10": channel_ = ChannelType.CH10; break;
                case "11": channel_ = ChannelType.CH11; break;
                case "12": channel_ = ChannelType.CH12; break;
                case "13": channel_ = ChannelType.CH13; break;
            }
        }
        private void SetSecurity(string scrty)
        {
            // Only "0" to "3" match; any other text keeps security_.
            switch (scrty)
            {
                case "0": security_ = SecurityType.NONE; break;
                case "1": security_ = SecurityType.WPA_PSK; break;
                case "2": security_ = SecurityType.WPA2_PSK; break;
                case "3": security_ = SecurityType.WPA_WPA2_PSK; break;
            }
        }
        /// <summary>
        /// Callers must supply at least four dot-separated parts; the byte-array overload verifies
        /// this before calling.
        /// </summary>
        private void SetIPAddress(string ip)
        {
            ipAddress_[0] = ip.Split('.')[0];
            ipAddress_[1] = ip.Split('.')[1];
            ipAddress_[2] = ip.Split('.')[2];
            ipAddress_[3] = ip.Split('.')[3];
        }

        // ネットワーク情報
        // SSID
        private string ssid_;
        // 暗号化キー
        private string password_;
        // チャンネル
        private ChannelType channel_;
        // 暗号化方式
        private SecurityType security_;
        // IPアドレス
        private string[] ipAddress_ = new string[4];
        // チャンネル
        public enum ChannelType
        {
            CH1 = 0x00,
            CH2 = 0x01,
            CH3 = 0x02,
            CH4 = 0x03,
            CH5 = 0x04,
            CH6 = 0x05,
            CH7 = 0x06,
            CH8 = 0x07,
            CH9 = 0x08,
            CH10 = 0x09,
            CH11 = 0x0a,
            CH12 = 0x0b,
            CH13 = 0x0c
        };
        // 暗号化方式
        public enum SecurityType
        {
            NONE = 0x00,
            WPA_PSK = 0x01,
            WPA2_PSK = 0x02,
            WPA_WPA2_PSK = 0x03
        }
    }
}
