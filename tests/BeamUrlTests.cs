/*
 * Runs the BeamUrl program as a child process, waits for lines it prints, presses a key, then
 * checks the exit code, the output and the files left behind. The first run should send one NDEF
 * message per reader, each into a .ndef file named after the reader. The second run points
 * PCSCLITE_CSOCK_NAME at a socket that does not exist, so no reader is found.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    // needs the readers of stubs/reader.sh
    public class BeamUrlTests
    {
        // runs BeamUrl under a terminal in directory, presses a key once waitFor has been printed
        // count times, and gives the exit code and what it printed
        private static (int, string) RunBeamUrl(string directory, string csock, string waitFor, int count)
        {
            var program = Path.Combine(AppContext.BaseDirectory, "BeamUrl.dll");
            // In script, -q drops its own messages, -e passes on the program's exit code, and the
            // typescript goes to /dev/null.
            var start = new ProcessStartInfo("script", new[] { "-qec", "dotnet '" + program + "'", "/dev/null" });
            start.WorkingDirectory = directory;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            if (csock != null)
                start.Environment["PCSCLITE_CSOCK_NAME"] = csock;

            using var process = Process.Start(start);
            var output = new StringBuilder();
            // Lines arrive on another thread, so every access to the builder takes its lock.
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();

            var deadline = DateTime.Now.AddSeconds(30);
            // waitFor is a regular expression counted over all output so far; after 30 seconds the
            // key is pressed anyway, so the assertions fail rather than the test hanging.
            while (DateTime.Now < deadline && Regex.Matches(Read(output), waitFor).Count < count)
                Thread.Sleep(100);
            process.StandardInput.Write("x");
            process.StandardInput.Flush();
            if (!process.WaitForExit(10000))
                process.Kill(true);
            process.WaitForExit();
            return (process.ExitCode, Read(output));
        }

        private static string Read(StringBuilder output)
        {
            lock (output) return output.ToString();
        }

        [Fact]
        public void OffersTheImageThroughEachReaderUntilAKey()
        {
            var directory = Directory.CreateTempSubdirectory().FullName;
            // The 300 bytes wrap at 256, and the length 300 is written as 00 00 01 2C; 0x0A is the
            // length of "image/jpeg".
            var image = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(directory, "test-img.jpg"), image);

            var (code, output) = RunBeamUrl(directory, null, "The NDEF message has been sent", 2);
            Assert.Equal(0, code);
            Assert.Contains("Creating a NFC Sender (SNEP client) on SpringCard Virtual Contactless 00 00", output);
            Assert.Contains("Hit any key to exit", output);

            // a long record: MB, ME, TNF 2, then a 4-byte payload length
            var record = new byte[] { 0xC2, 0x0A, 0x00, 0x00, 0x01, 0x2C }.Concat(Encoding.ASCII.GetBytes("image/jpeg")).Concat(image);
            var files = Directory.GetFiles(directory, "*.ndef");
            Assert.Equal(2, files.Length);
            foreach (var file in files)
                Assert.Equal(record, File.ReadAllBytes(file));

            (code, output) = RunBeamUrl(directory, Path.Combine(directory, "missing.sock"), "Hit any key to exit", 1);
            Assert.Equal(0, code);
            Assert.Contains("No suitable reader found", output);
            Directory.Delete(directory, true);
        }
    }
}
