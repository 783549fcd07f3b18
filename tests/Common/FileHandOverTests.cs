/*
 * Checks FileHandOver in two ways: which command-line argument it takes as the file to open, and
 * how it passes a file path to another process over a named pipe. Each test uses a fresh
 * GUID-based file or pipe name, so runs do not collide with each other or with a running program.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using PellaRa.BridaRa.View.UI.Common;
using Xunit;

namespace Program.Tests.Common
{
    public class FileHandOverTests
    {
        [Fact]
        public void TheFileIsTheFirstExistingArgumentAsAFullPath()
        {
            // The file is created in the current directory and only its bare name goes into args,
            // so GetFilePath must resolve it to a full path after skipping the empty and missing
            // entries before it.
            string file = Path.GetFullPath(Guid.NewGuid().ToString("N") + ".pcr");
            File.WriteAllText(file, "");
            try
            {
                string[] args = { "View.UI.exe", "", "no-such-file.pcr", Path.GetFileName(file) };

                Assert.Equal(Path.GetFullPath(file), FileHandOver.GetFilePath(args));
                // A one-element array gives null, so the first argument is treated as the
                // executable and never as a file.
                Assert.Null(FileHandOver.GetFilePath(new[] { file }));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ASecondStartHandsItsFileToTheListeningProgram()
        {
            string pipe = "FileHandOverTests." + Guid.NewGuid().ToString("N");
            var received = new BlockingCollection<string>();
            FileHandOver.Listen(pipe, received.Add);

            Assert.True(FileHandOver.Send(pipe, "C:\\data\\run 1.pcr", 5000));
            // A null path is sent as well, and the listener receives it as an empty string.
            Assert.True(FileHandOver.Send(pipe, null, 5000));

            string path;
            Assert.True(received.TryTake(out path, 5000));
            Assert.Equal("C:\\data\\run 1.pcr", path);
            Assert.True(received.TryTake(out path, 5000));
            Assert.Equal("", path);
        }

        [Fact]
        public void SendingFailsWhenNoProgramListens()
        {
            // No listener exists on a fresh pipe name, so Send returns false within the given
            // timeout.
            Assert.False(FileHandOver.Send("FileHandOverTests." + Guid.NewGuid().ToString("N"), "a.pcr", 200));
        }
    }
}
