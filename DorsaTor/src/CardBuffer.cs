using System;

namespace DorsaTor
{
    /// <summary>
    /// A buffer of bytes exchanged with a card, made from and shown as a hex string.
    /// </summary>
    public class CardBuffer
    {
        private byte[] bytes;

        /// <summary>
        /// Makes the buffer from a hex string, such as "0123456789ABCDEF".
        /// </summary>
        public CardBuffer(string hex)
        {
            bytes = Convert.FromHexString(hex);
        }

        /// <summary>
        /// Makes the buffer from bytes.
        /// </summary>
        public CardBuffer(byte[] bytes)
        {
            this.bytes = bytes;
        }

        /// <summary>
        /// The bytes of the buffer.
        /// </summary>
        public byte[] GetBytes()
        {
            return bytes;
        }

        /// <summary>
        /// The bytes of the buffer as a hex string.
        /// </summary>
        public string AsString()
        {
            return Convert.ToHexString(bytes);
        }
    }
}
