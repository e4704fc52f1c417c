using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Cef.MyRecorder.Pipe.Client;
using Cef.MyRecorder.Pipe.ComHelper;
using Xunit;

namespace Cef.MyRecorder.Tests
{
    [CollectionDefinition("pipenames", DisableParallelization = true)]
    public class PipenamesCollection
    {
    }

    [Collection("pipenames")]
    public class RecorderPipeClientTests : TempFolderTest
    {
        private static readonly string PipenamesFile = Path.Combine(Path.GetTempPath(), "pipenames");

        /// <summary>
        /// The recorder's end of the pipe: answers each request line with reply(line) until the
        /// client closes, and hands back the lines it read.
        /// </summary>
        private static Task<List<string>> Serve(string pipeName, Func<string, string> reply)
        {
            var server = new NamedPipeServerStream(pipeName);
            return Task.Run(async () =>
            {
                var lines = new List<string>();
                using (server)
                using (var cancel = new CancellationTokenSource(Timeout))
                {
                    await server.WaitForConnectionAsync(cancel.Token);
                    var reader = new StreamReader(server);
                    var writer = new StreamWriter(server) { AutoFlush = true };
                    for (string line; (line = await reader.ReadLineAsync(cancel.Token)) != null;)
                    {
                        lines.Add(line);
                        await writer.WriteLineAsync(reply(line));
                    }
                }
                return lines;
            });
        }

        /// <summary>
        /// Attaches a client to the running "recorder" (this process) named on the last line of
        /// pipenames.
        /// </summary>
        private RecorderPipeClient Attach(string pipeName)
        {
            Process self = Process.GetCurrentProcess();
            string appPath = Path.Combine(Folder, self.ProcessName);
            File.WriteAllText(appPath, string.Empty);
            File.WriteAllLines(PipenamesFile, new[] { "1,older", self.Id + "," + pipeName });

            var client = new RecorderPipeClient(appPath);
            Assert.True(client.Open(false, 5000), client.GetLastError());
            return client;
        }

        private static string NewPipeName()
        {
            return "cefrec-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        [Fact]
        public async Task DrivesAttachedRecorderOverThePipe()
        {
            string pipeName = NewPipeName();
            Task<List<string>> server = Serve(pipeName, line => line + (line.StartsWith("SearchImage") ? "|3|" : "|0|"));

            RecorderPipeClient client = Attach(pipeName);
            Assert.True(client.Echo("hello", timeout: 5000));
            Assert.True(client.SetVariable("user", "bob", timeout: 5000));
            Assert.True(client.Play("login.xkts", timeout: 5000));
            Assert.True(client.SearchImage("button.png", 0.5f, out int count, timeout: 5000));
            Assert.Equal(3, count);
            Assert.True(client.Close(timeout: 5000));

            Assert.Equal(new[] { "Open|", "Echo|hello", "SetVariable|user\x0001bob", "Play|login.xkts", "SearchImage|button.png\x0001" + 0.5f, "Close|" }, await server.WaitAsync(Timeout));
        }

        [Fact]
        public async Task ReportsErrorCodesWithoutApplicationAndOnNegativeReply()
        {
            File.Delete(PipenamesFile);
            var alone = new RecorderPipeClient(Path.Combine(Folder, "missing-recorder"));
            Assert.False(alone.Open(false, 1000));
            Assert.Equal(-20, alone.ErrorCode);
            Assert.False(alone.Open(true, 1000));
            Assert.Equal(-20, alone.ErrorCode);
            Assert.False(alone.Echo("hello"));
            Assert.Equal((-20, "No application found or created"), (alone.ErrorCode, alone.GetLastError()));

            // A recorder file that does not start is no application either
            string notStarting = Path.Combine(Folder, "not-starting");
            File.WriteAllText(notStarting, string.Empty);
            var failed = new RecorderPipeClient(notStarting);
            Assert.False(failed.Open(true, 1000));
            Assert.Equal(-20, failed.ErrorCode);

            string pipeName = NewPipeName();
            Task<List<string>> server = Serve(pipeName, line => line + (line.StartsWith("Play") ? "|-5|Script not found" : "|0|"));
            RecorderPipeClient client = Attach(pipeName);
            // The reply echoes the script, '|' and all
            Assert.False(client.Play("old|missing.xkts", timeout: 5000));
            Assert.Equal((-5, "Script not found"), (client.ErrorCode, client.GetLastError()));
            Assert.True(client.Close(timeout: 5000));
            await server.WaitAsync(Timeout);
        }

        [Fact]
        public void ReportsRecorderThatGoesAwayDuringPlay()
        {
            string pipeName = NewPipeName();
            Serve(pipeName, line => line.StartsWith("Play") ? throw new IOException("Recorder closed") : line + "|0|");
            RecorderPipeClient client = Attach(pipeName);
            Assert.False(client.Play("login.xkts", timeout: 5000));
            Assert.Equal((-221, "App closed by user"), (client.ErrorCode, client.GetLastError()));
        }
    }

    public class MyRecorderComHelperTests
    {
        [Fact]
        public void EveryCallGivesMinusOneBeforeOpen()
        {
            var helper = new MyRecorderComHelper();
            helper.setRecorderAppPath("/opt/recorder/Cef.MyRecorder.exe");

            Assert.Equal(new[] { -1, -1, -1, -1, -1 }, new[] { helper.close(), helper.setVariable("user", "bob"), helper.play("login.xkts"), helper.echo("hello"), helper.searchImage("button.png", 0.8f) });
            Assert.Equal("Application Path not defined", helper.getLastError());
        }
    }
}
