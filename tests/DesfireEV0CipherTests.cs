/*
 * Checks DesfireEV0Cipher under one fixed two-key triple DES key: padding and chaining in Send,
 * the whole-block rule of Recv, and the known-answer self test.
 */
using System;
using DorsaTor;
using Xunit;

namespace Tests
{
    public class DesfireEV0CipherTests
    {
        private static DesfireEV0Cipher NewCipher()
        {
            // K1 is 0011223344556677 and K2 is 8899AABBCCDDEEFF, the key of a self-test vector.
            return new DesfireEV0Cipher(Convert.FromHexString("00112233445566778899AABBCCDDEEFF"));
        }

        [Fact]
        public void SendPadsAndChainsFromAZeroIV()
        {
            var cipher = NewCipher();
            var data = Convert.FromHexString("0102030405060708090A0B0C0D");
            // 13 bytes become 16, and the hand-padded buffer below gives the same result, so the
            // padding is 0x80 then zero bytes.
            Assert.True(cipher.Send(ref data, true));
            Assert.Equal("00E2B15307A7A330DC6D8A776158E727", Convert.ToHexString(data));

            // whole blocks keep their length, and the next Send starts again from a zero IV
            var whole = Convert.FromHexString("0102030405060708090A0B0C0D800000");
            Assert.True(cipher.Send(ref whole));
            Assert.Equal("00E2B15307A7A330DC6D8A776158E727", Convert.ToHexString(whole));
        }

        [Fact]
        public void RecvTakesWholeBlocksOnly()
        {
            var cipher = NewCipher();
            var data = Convert.FromHexString("00E2B15307A7A330DC6D8A776158E727");
            Assert.True(cipher.Recv(ref data));
            // This is not the plaintext given to Send.
            Assert.Equal("E6E8B2206A61DDFB92488BD10E4CCD5B", Convert.ToHexString(data));

            var partial = Convert.FromHexString("00E2B15307A7A330DC6D8A77");
            // 12 bytes is not a multiple of 8: false, and the buffer is left as it was.
            Assert.False(cipher.Recv(ref partial));
            Assert.Equal("00E2B15307A7A330DC6D8A77", Convert.ToHexString(partial));
        }

        [Fact]
        public void SelfTestPasses()
        {
            Assert.True(DesfireEV0Cipher.SelfTest());
        }
    }
}
