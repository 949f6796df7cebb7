/*
 * Checks that DebugUnit.SetWiFiInfo keeps its default settings when given malformed "20" replies.
 * It also checks the Kermit CRC helper against a known value, and checks that DigitalSignature
 * keys and signatures work with the standard RSA provider.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace TorvaLin.Tests
{
    public class DebugUnitTests
    {
        // A reply to 20 as the unit sends it, in a 256-byte buffer.
        static byte[] Reply(string data)
        {
            // The reply carries command ID 0x31 0x07 and code "00", and is zero-padded to 256
            // bytes like a real receive buffer.
            return Frames.Buffered(Frames.Reply(new byte[] { 0x31, 0x07 }, "20", "00", data));
        }

        [Fact]
        public void SetWiFiInfoLeavesTheSettingsForAMalformedReply()
        {
            DebugUnit unit = new DebugUnit();
            // This data has three comma-separated fields where the well-formed form has five. The
            // asserts below expect neither call to change the defaults.
            unit.SetWiFiInfo(Reply("unit_1,password1,6"));
            byte[] overlong = Reply("unit_1,password1,6,2,192.168.0.20");
            // Indices 7–10 are the length field. "0FFF" declares 4095 data bytes, far more than
            // the 256-byte buffer holds.
            Encoding.ASCII.GetBytes("0FFF").CopyTo(overlong, 7);
            unit.SetWiFiInfo(overlong);
            Assert.Equal("", unit.SSID);
            Assert.Equal(DebugUnit.ChannelType.CH1, unit.Channel);
        }
    }

    public class CRCAndSignatureTests
    {
        [Fact]
        public void CRCGivesTheKermitCheckValueByteSwapped()
        {
            // Kermit's check value for "123456789" is 0x2189; CRCBytes returns it swapped.
            Assert.Equal(0x8921, CRC16_CCITT_kermit.CRC("123456789"));
            // An empty array gives 0, the same value IsCRCMatched takes as a match.
            Assert.Equal(0, CRC16_CCITT_kermit.CRCBytes(new byte[0]));
        }

        [Fact]
        public void ASignatureVerifiesOnlyForItsMessage()
        {
            string publicKey, privateKey;
            DigitalSignature.CreateKeys(out publicKey, out privateKey);
            string signature = DigitalSignature.CreateDigitalSignature("デバッグユニット", privateKey);
            Assert.True(DigitalSignature.VerifyDigitalSignature("デバッグユニット", signature, publicKey));
            // Adding one character to the message must make the same signature fail.
            Assert.False(DigitalSignature.VerifyDigitalSignature("デバッグユニット!", signature, publicKey));

            // A 2048-bit key, and a SHA-256 signature as any RSA verifier reads it.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            // FromXmlString only parses keys in .NET's XML format, so this also checks the format
            // CreateKeys returns.
            rsa.FromXmlString(publicKey);
            Assert.Equal(2048, rsa.KeySize);
            Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes("デバッグユニット"), "SHA256", Convert.FromBase64String(signature)));
        }
    }
}
