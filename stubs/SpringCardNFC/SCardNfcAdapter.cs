// stand-in for the NFC adapter of the SpringCard NFC library, which no registry serves. The
// reader's NFC front end and the peer that receives are devices: here one peer comes in range
// at once, and takes the message into the file "<reader name>.ndef" in the current directory.
using System;
using System.IO;
using System.Threading;
using DorsaTor;

namespace SpringCardNFC
{
    /// <summary>
    /// Called when a peer comes in range, for the NDEF message to send.
    /// </summary>
    public delegate Ndef NdefCreateCallback();

    /// <summary>
    /// Called when the NDEF message has been sent.
    /// </summary>
    public delegate void NdefSentCallback();

    /// <summary>
    /// Called once on a fatal error, such as the reader removed.
    /// </summary>
    public delegate void AdapterErrorCallback();

    /// <summary>
    /// Sends NDEF messages to the peers of one PC/SC reader.
    /// </summary>
    public class SCardNfcAdapter
    {
        private string reader;
        private NdefCreateCallback create;
        private NdefSentCallback sent;
        private ManualResetEvent stopped = new ManualResetEvent(false);
        private Thread thread;

        /// <summary>
        /// Makes the adapter of the reader of that name.
        /// </summary>
        public SCardNfcAdapter(string reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Sends to each peer the message that create returns, then calls sent.
        /// </summary>
        public void EnableNdefSend(NdefCreateCallback create, NdefSentCallback sent)
        {
            this.create = create;
            this.sent = sent;
        }

        /// <summary>
        /// Starts the adapter on its own thread; error is called when the reader is gone.
        /// </summary>
        public void Start(AdapterErrorCallback error)
        {
            thread = new Thread(() => Run(error));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Stops the adapter.
        /// </summary>
        public void Stop()
        {
            stopped.Set();
            thread.Join();
        }

        private void Run(AdapterErrorCallback error)
        {
            if (create != null)
            {
                File.WriteAllBytes(reader + ".ndef", create().GetBytes());
                sent?.Invoke();
            }

            // about once a second, until Stop, look whether the reader is still there
            while (!stopped.WaitOne(1000))
            {
                string[] readers = SCARD.GetReaderList();
                if (readers == null || Array.IndexOf(readers, reader) < 0)
                {
                    error?.Invoke();
                    return;
                }
            }
        }
    }
}
