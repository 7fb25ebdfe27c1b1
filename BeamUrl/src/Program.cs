using System;
using System.Collections.Generic;
using System.IO;
using SpringCardNFC;
using DorsaTor;

namespace BeamUrl
{
    /// <summary>
    /// Finds every SpringCard contactless reader and offers the same JPEG image over NFC through
    /// each one until a key is pressed.
    /// </summary>
    class Program
    {
        // this is the NDEF creation callback provided to the NFC adapter for "Beam".
        // this callback is called when the other device comes in the range (no matter if it is a "target", "SNEP server", or "HandoverSelector"),
        // in order to create the NDEF message that will be sent.
        public static Ndef CreateNdef()
        {
            // we wish to share a jpeg image
            byte[] Image = File.ReadAllBytes("test-img.jpg");

            // Reaching this line means test-img.jpg, taken relative to the current directory, was
            // read again on this call, so a changed file is picked up by the next peer.
            Console.WriteLine("Ready to send a JPEG image");

            // create an 'image/jpeg' media NDEF record
            Rtd rtd = new RtdMedia("image/jpeg", Image);

            // give the ready-to-send NDEF message to the lower-layer
            return rtd;
        }

        // this is the callback being fired whenever a NDEF message has been sent
        public static void NdefSent()
        {
            Console.WriteLine("The NDEF message has been sent");
        }

        // this is the callback being fired whenever a fatal error occured
        public static void AdapterError()
        {
            Console.WriteLine("Fatal error (reader removed?)");
            // Exits with code 1 straight from the callback, so Stop in Main is never reached on
            // this path.
            Environment.Exit(1);
        }

        // program entry point.
        static public void Main(string[] args)
        {
            // find the PC/SC readers
            string[] readers = SCARD.GetReaderList();
            SCardNfcAdapter nfc_adapter = null;
            List<SCardNfcAdapter> nfc_adapters = new List<SCardNfcAdapter>();

            // A null list is treated like an empty one: no adapter is made and the tool only waits
            // for a key.
            if (readers != null)
            {
                // for each PC/SC reader
                for (int i = 0; i < readers.Length; i++)
                {

                    // is it a SpringCard NFC reader ?
                    if (readers[i].Contains("SpringCard"))
                    {
                        // is it a contactless reader ?
                        if (readers[i].Contains("NFC") || readers[i].Contains("Contactless"))
                        {
                            // sets up the NFC Beam hooks for this reader
                            Console.WriteLine("Creating a NFC Sender (SNEP client) on " + readers[i]);
                            // Each matching reader gets its own adapter, and each one is kept to
                            // be stopped at exit.
                            nfc_adapter = new SCardNfcAdapter(readers[i]);
                            nfc_adapter.EnableNdefSend(CreateNdef, NdefSent);

                            // Let's go: the NFC adapter will hook into the PC/SC reader, check that a SNEP service is available,
                            // and call the NdefCreateCallback when data is to be sent.
                            nfc_adapter.Start(AdapterError);
                            nfc_adapters.Add(nfc_adapter);
                        }
                    }
                }
            }

            // No NFC Beam "SNEP client" has been created ?
            if (nfc_adapter == null) Console.WriteLine("No suitable reader found");
            
            // wait a key to exit
            Console.WriteLine("Hit any key to exit");
            // The true argument keeps the pressed key from being echoed to the console.
            Console.ReadKey(true);
            
            // stop the NFC adapters
            foreach (SCardNfcAdapter adapter in nfc_adapters) adapter.Stop();
        }
    }
}
