/*
 * xUnit tests for the static AdvancedDebug class. The constructor points FileName at a fresh temp
 * file and enables logging, and Dispose deletes that file. Queued output is checked through
 * WaitFor, which polls the file. Console output is checked through Printed, which captures
 * Console.Out. Together the tests cover line format and order, timestamps, restarts, direct UTF-8
 * appends, console messages, the hex dump layout and disabled mode.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Advanced.Debug.Tests
{
    // One class: AdvancedDebug is static, so its tests run one after another.
    public class AdvancedDebugTests : IDisposable
    {
        /// <summary>
        /// A new Guid for each test instance gives every test its own log file.
        /// </summary>
        private readonly String file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        /// <summary>
        /// Expected in each line, because the calling assembly is this test assembly.
        /// </summary>
        private readonly String name = typeof(AdvancedDebugTests).Assembly.FullName;

        public AdvancedDebugTests()
        {
            AdvancedDebug.FileName = file;
            AdvancedDebug.Enabled = true;
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        // Stop does not wait for the writer thread: poll the file for a bounded time.
        private String WaitFor(String text)
        {
            var watch = Stopwatch.StartNew();
            // The loop ends once the text appears or after 5000 ms. The read below runs either
            // way, so a file that was never created throws, and missing text fails the caller's
            // assertion.
            while (!(File.Exists(file) && File.ReadAllText(file).Contains(text)) && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            return File.ReadAllText(file);
        }

        private static String Printed(Action action)
        {
            var output = new StringWriter();
            var old = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restoring in finally keeps a throwing action from leaving the console redirected
                // for later tests.
                Console.SetOut(old);
            }
            return output.ToString();
        }

        [Fact]
        public void AddWritesQueuedLinesInOrderOnceStarted()
        {
            AdvancedDebug.Start();
            AdvancedDebug.Add("first");
            AdvancedDebug.Add("second");
            AdvancedDebug.Stop();

            // Each line is a number, " - ", the assembly name, " Message: ", the text, a trailing
            // space and CRLF; the anchors mean the file holds nothing else.
            String line = @"\d+ - " + Regex.Escape(name) + " Message: ";
            Assert.Matches("^" + line + "first \r\n" + line + "second \r\n$", WaitFor("second"));
        }

        [Fact]
        public void StartStartsTheStopWatchForTimestamps()
        {
            AdvancedDebug.Start();
            AdvancedDebug.Add("early");
            Thread.Sleep(20);
            AdvancedDebug.Add("late");
            AdvancedDebug.Stop();

            String[] lines = WaitFor("late").Split("\r\n");
            // The first space-separated field is the timestamp, and the 20 ms sleep should make
            // the second one larger.
            Assert.True(long.Parse(lines[1].Split(' ')[0]) > long.Parse(lines[0].Split(' ')[0]));
        }

        [Fact]
        public void RestartDoesNotWriteFlushedLinesAgain()
        {
            // These lines are added before Start, so they wait in the queue until the first run
            // writes them.
            for (int i = 0; i < 200; i++)
            {
                AdvancedDebug.Add("line " + i);
            }
            AdvancedDebug.Start();
            AdvancedDebug.Stop();
            // Waiting for the last queued line keeps the second run from overlapping the first.
            WaitFor("Message: line 199 ");
            AdvancedDebug.Start();
            AdvancedDebug.Add("marker");
            AdvancedDebug.Stop();

            String[] lines = WaitFor("marker").Split("\r\n");
            for (int i = 0; i < 200; i++)
            {
                Assert.Single(lines, l => l.EndsWith("Message: line " + i + " "));
            }
        }

        [Fact]
        public void ToFileAppendsUtf8()
        {
            // Called without Start: both strings are expected to land in the file. Comparing
            // against GetBytes, which emits no preamble, also means no BOM is expected.
            AdvancedDebug.ToFile("Gr\u00fc\u00dfe ");
            AdvancedDebug.ToFile("again");

            Assert.Equal(Encoding.UTF8.GetBytes("Gr\u00fc\u00dfe again"), File.ReadAllBytes(file));
        }

        [Fact]
        public void MessagePrintsCallingAssembly()
        {
            Assert.Equal("Assembly: " + name + " Message: hello" + Environment.NewLine, Printed(() => AdvancedDebug.Message("hello")));
        }

        [Fact]
        public void PrettyBreaksAfterSixteenBytes()
        {
            var stream = new MemoryStream();
            for (byte b = 0; b < 17; b++)
            {
                stream.WriteByte(b);
            }

            // 17 bytes give a leading CRLF, then 16 uppercase pairs with no space before the next
            // CRLF, then the 17th byte followed by a trailing space.
            Assert.Equal("\r\n00 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F\r\n10 ", AdvancedDebug.Pretty(stream));
        }

        [Fact]
        public void DisabledDoesNothing()
        {
            AdvancedDebug.Enabled = false;
            String output = Printed(() =>
            {
                AdvancedDebug.Start();
                AdvancedDebug.Add("queued");
                AdvancedDebug.ToFile("written");
                AdvancedDebug.Message("printed");
                AdvancedDebug.Stop();
            });

            Assert.False(File.Exists(file));
            Assert.Equal("", output);
            // Even when disabled, Pretty returns the leading CRLF but no hex.
            Assert.Equal("\r\n", AdvancedDebug.Pretty(new MemoryStream(new byte[] { 1 })));
        }
    }
}
