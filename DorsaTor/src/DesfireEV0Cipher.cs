/*
 * Provides 8-byte block chaining over a triple-DES core for card data, plus self-tests for the
 * single and triple DES cores. The constructor builds the core from the key and a zeroed chaining
 * block. Send pads the data, restarts the chaining block at zero and chains each block with the
 * previous output. Recv chains each core output with the previous input block. The IV field is
 * shared, but Recv rebuilds it from the data rather than reading what Send left in it.
 */
using System;
using System.Text;

namespace DorsaTor
{
    /// <summary>
    /// An implementation of the TDES cryptographic building block,
    /// compatible with MIFARE DESFIRE EV0
    /// </summary>
    public partial class DesfireEV0Cipher
    {
        /// <summary>
        /// Built once in the constructor from the key and used by both Send and Recv.
        /// </summary>
        private TDES_CORE core;
        /// <summary>
        /// Eight-byte chaining block, overwritten block by block; after Send it holds the last
        /// output block.
        /// </summary>
        private byte[] IV;

        /// <summary>
        /// Runs one known-answer check: the first 8 plaintext bytes are encrypted and must equal
        /// the first 8 cipher bytes, then decrypted back to the plaintext. It returns false at the
        /// first mismatching byte and prints each step.
        /// </summary>
        private static bool do_des_test(string key, string plain, string cipher)
        {
            DesfireEV0Cipher.DES_CORE core;

            Console.WriteLine(key + "," + plain + "," + cipher);

            var key_buffer = new CardBuffer(key).GetBytes();
            var plain_buffer = new CardBuffer(plain).GetBytes();
            var cipher_buffer = new CardBuffer(cipher).GetBytes();

            core = new DesfireEV0Cipher.DES_CORE(key_buffer);

            var data = new byte[8];
            for (int i = 0; i < 8; i++) data[i] = plain_buffer[i];
            core.Encrypt(ref data);

            Console.WriteLine(new CardBuffer(data).AsString());
            Console.WriteLine(new CardBuffer(cipher_buffer).AsString());

            for (int i = 0; i < 8; i++)
            {
                if (data[i] != cipher_buffer[i])
                {
                    return false;
                }
            }

            core.Decrypt(ref data);

            Console.WriteLine(new CardBuffer(data).AsString());
            Console.WriteLine(new CardBuffer(plain_buffer).AsString());

            for (int i = 0; i < 8; i++)
            {
                if (data[i] != plain_buffer[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same check as do_des_test, but with the triple-DES core.
        /// </summary>
        private static bool do_tdes_test(string key, string plain, string cipher)
        {
            DesfireEV0Cipher.TDES_CORE t_core;

            Console.WriteLine(key + "," + plain + "," + cipher);

            var key_buffer = new CardBuffer(key).GetBytes();
            var plain_buffer = new CardBuffer(plain).GetBytes();
            var cipher_buffer = new CardBuffer(cipher).GetBytes();

            t_core = new DesfireEV0Cipher.TDES_CORE(key_buffer);

            var data = new byte[8];
            for (int i = 0; i < 8; i++) data[i] = plain_buffer[i];
            t_core.Encrypt(ref data);

            Console.WriteLine(new CardBuffer(data).AsString());
            Console.WriteLine(new CardBuffer(cipher_buffer).AsString());

            for (int i = 0; i < 8; i++)
            {
                if (data[i] != cipher_buffer[i])
                {
                    return false;
                }
            }

            t_core.Decrypt(ref data);

            Console.WriteLine(new CardBuffer(data).AsString());
            Console.WriteLine(new CardBuffer(plain_buffer).AsString());

            for (int i = 0; i < 8; i++)
            {
                if (data[i] != plain_buffer[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// IV starts at all zeros.
        /// </summary>
        public DesfireEV0Cipher(byte[] key)
        {
            core = new TDES_CORE(key);
            IV = new byte[8];
        }

        public bool Recv(ref byte[] data)
        {
            int i, j;

            // Rejects a partial block and leaves data untouched; empty input passes with nothing
            // changed.
            if (data.Length % 8 != 0)
                return false;

            int nbBlocks = data.Length / 8;

            var O1 = new byte[8];
            for (i = 0; i < nbBlocks; i++)
            {
                // O1 still holds the previous input block, or zeros for the first block, so that
                // becomes the chaining value.
                for (j = 0; j < 8; j++)
                    IV[j] = O1[j];

                for (j = 0; j < 8; j++)
                    O1[j] = data[8 * i + j];

                var O2 = new byte[8];
                for (j = 0; j < 8; j++)
                    O2[j] = data[8 * i + j];
                // The block is run through the core's Encrypt, then XORed with the previous input
                // block.
                core.Encrypt(ref O2);

                for (j = 0; j < 8; j++)
                    data[8 * i + j] = (byte)(O2[j] ^ IV[j]);
            }
            return true;
        }

        public bool Send(ref byte[] data)
        {
            return Send(ref data, false);
        }

        /// <summary>
        /// Each output block is XOR-chained with the previous one from a zero IV. If the input must
        /// grow, the ref argument is replaced by a new array and the caller's original array stays
        /// as it was.
        /// </summary>
        public bool Send(ref byte[] data, bool padd80)
        {
            int nbBlocks;
            int i, j;
            int dataLength;

            dataLength = data.Length;

            // Reserves one byte for the 0x80 marker. For example, 5 bytes become 6, so there is 1
            // block with bytes 6 and 7 left zero. 8 bytes become 9, giving 2 blocks with 0x80 at
            // index 8.
            if (padd80)
                dataLength++;

            nbBlocks = dataLength / 8;
            if ((dataLength % 8) != 0)
                nbBlocks++;

            // The new buffer is zero-filled, so any bytes after the data or marker are zero.
            if (data.Length < 8 * nbBlocks)
            {
                var newDataBuffer = new byte[8 * nbBlocks];

                for (i = 0; i < data.Length; i++)
                    newDataBuffer[i] = data[i];

                data = newDataBuffer;
            }

            if (padd80)
                data[dataLength - 1] = 0x80;

            // Each Send starts chaining from zero, independent of earlier calls.
            for (i = 0; i < 8; i++)
                IV[i] = 0;

            for (i = 0; i < nbBlocks; i++)
            {
                var tmp = new byte[8];
                for (j = 0; j < 8; j++)
                    tmp[j] = (byte)(data[8 * i + j] ^ IV[j]);

                core.Encrypt(ref tmp);

                for (j = 0; j < 8; j++)
                {
                    IV[j] = tmp[j];
                    data[8 * i + j] = tmp[j];
                }
            }
            return true;
        }


    }
}
