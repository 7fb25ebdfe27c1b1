// stand-in for the NDEF messages of the SpringCard NFC library, which no registry serves:
// a message of one record, encoded as NDEF.
using System.IO;
using System.Text;

namespace SpringCardNFC
{
    /// <summary>
    /// An NDEF message of one record.
    /// </summary>
    public class Ndef
    {
        private byte tnf;
        private byte[] type;
        private byte[] payload;

        /// <summary>
        /// Makes the record from its type name format, type and payload.
        /// </summary>
        protected Ndef(byte tnf, string type, byte[] payload)
        {
            this.tnf = tnf;
            this.type = Encoding.ASCII.GetBytes(type);
            this.payload = payload;
        }

        /// <summary>
        /// The message as NDEF bytes: header (MB and ME set, SR for a payload under 256 bytes),
        /// type length, payload length (1 byte when SR, else 4 bytes big-endian), type, payload.
        /// </summary>
        public byte[] GetBytes()
        {
            bool sr = payload.Length < 256;
            var message = new MemoryStream();
            message.WriteByte((byte)(0xC0 | (sr ? 0x10 : 0) | tnf));
            message.WriteByte((byte)type.Length);
            for (int shift = sr ? 0 : 24; shift >= 0; shift -= 8)
                message.WriteByte((byte)(payload.Length >> shift));
            message.Write(type);
            message.Write(payload);
            return message.ToArray();
        }
    }

    /// <summary>
    /// An NDEF record with a type.
    /// </summary>
    public class Rtd : Ndef
    {
        /// <summary>
        /// Makes the record from its type name format, type and payload.
        /// </summary>
        protected Rtd(byte tnf, string type, byte[] payload) : base(tnf, type, payload)
        {
        }
    }

    /// <summary>
    /// A media record: the type is a MIME type, such as "image/jpeg".
    /// </summary>
    public class RtdMedia : Rtd
    {
        /// <summary>
        /// Makes a media record (TNF 2) of the MIME type and payload.
        /// </summary>
        public RtdMedia(string type, byte[] payload) : base(2, type, payload)
        {
        }
    }
}
