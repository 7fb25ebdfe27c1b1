using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace DorsaTor
{
    public partial class DesfireEV0Cipher
    {
        /// <summary>
        /// Single DES on one 8-byte block, in place; the parity bits of the key are ignored and no
        /// key is refused as weak.
        /// </summary>
        private class DES_CORE
        {
            private DesEngine encryptor = new DesEngine();
            private DesEngine decryptor = new DesEngine();

            public DES_CORE(byte[] key)
            {
                encryptor.Init(true, new KeyParameter(key, 0, 8));
                decryptor.Init(false, new KeyParameter(key, 0, 8));
            }

            public void Encrypt(ref byte[] data)
            {
                encryptor.ProcessBlock(data, 0, data, 0);
            }

            public void Decrypt(ref byte[] data)
            {
                decryptor.ProcessBlock(data, 0, data, 0);
            }
        }

        /// <summary>
        /// Two-key triple DES (encrypt-decrypt-encrypt) on one 8-byte block, in place, with
        /// K1 = key[0..8] and K2 = key[8..16].
        /// </summary>
        private class TDES_CORE
        {
            private DES_CORE K1;
            private DES_CORE K2;

            public TDES_CORE(byte[] key)
            {
                K1 = new DES_CORE(key[0..8]);
                K2 = new DES_CORE(key[8..16]);
            }

            public void Encrypt(ref byte[] data)
            {
                K1.Encrypt(ref data);
                K2.Decrypt(ref data);
                K1.Encrypt(ref data);
            }

            public void Decrypt(ref byte[] data)
            {
                K1.Decrypt(ref data);
                K2.Encrypt(ref data);
                K1.Decrypt(ref data);
            }
        }

        /// <summary>
        /// Runs the known-answer vectors of single and triple DES; false at the first one that
        /// fails.
        /// </summary>
        public static bool SelfTest()
        {
            return do_des_test("0000000000000000", "0000000000000000", "8CA64DE9C1B123A7")
                && do_des_test("0123456789ABCDEF", "4E6F772069732074", "3FA40E8A984D4815")
                && do_des_test("133457799BBCDFF1", "0123456789ABCDEF", "85E813540F0AB405")
                && do_tdes_test("00112233445566778899AABBCCDDEEFF", "0123456789ABCDEF", "4CD648347C7C41F1")
                && do_tdes_test("00000000000000000000000000000000", "0000000000000000", "8CA64DE9C1B123A7");
        }
    }
}
