/*
 * Plays the console's side of the named pipe against NamedPipeClient. A server task sends the
 * handshake naming a process id, in the framing the version file selects, and returns the first
 * message it reads back. The test checks that the client connects only when that id matches the
 * one it expects, and how its message arrives.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using ModuleComponents.NamedPipe;
using Xunit;

namespace Tests.ModuleComponentsTests
{
    public class NamedPipeClientTests
    {
        private const int Pid = 4321;

        // The console's file version picks the framing: 2.2 and later send text lines, older ones
        // length-prefixed UTF-16 frames. log4net 2.0.12 stands for an old console, Newtonsoft.Json 13 for a new one.
        [Theory]
        [InlineData("Newtonsoft.Json.dll", false, Pid, true)]
        [InlineData("log4net.dll", true, Pid, true)]
        [InlineData("Newtonsoft.Json.dll", false, 999, false)]
        public async Task ConnectsOnlyWhenTheHandshakeNamesThePidAndThenSends(string versionFile, bool legacy, int serverPid, bool connects)
        {
            var version = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, versionFile));
            // A fresh pipe name per run keeps rows apart.
            var name = "i9-" + Guid.NewGuid().ToString("N");
            using (var server = new NamedPipeServerStream(name, PipeDirection.InOut, 1))
            {
                var serverSide = Task.Run(() =>
                {
                    server.WaitForConnection();
                    var handshake = "SDKExerciser:" + serverPid;
                    if (legacy)
                    {
                        var frames = new StreamString(server);
                        frames.WriteString(handshake);
                        return frames.ReadString();
                    }
                    var writer = new StreamWriter(server);
                    writer.WriteLine(handshake);
                    writer.Flush();
                    // ReadLine gives null when the client closes without sending, which is the
                    // result expected when the handshake fails.
                    return new StreamReader(server).ReadLine();
                });

                var client = new NamedPipeClient();
                // The last row names pid 999 rather than 4321, so the client must refuse and send
                // nothing.
                Assert.Equal(connects, client.TryCreateAndConnectNamedPipe(name, Pid, version));
                if (connects)
                    client.SendMsg("Cancel\nnow");
                // Closing before awaiting lets the server's pending read end.
                client.Close();

                // Only the line protocol turns line breaks into spaces; a closed pipe reads as nothing.
                var received = await serverSide.TimeoutAfter();
                Assert.Equal(!connects ? null : legacy ? "Cancel\nnow" : "Cancel now", received);
            }
        }
    }

    internal static class TaskTimeout
    {
        public static async Task<T> TimeoutAfter<T>(this Task<T> task)
        {
            // Whichever finishes first wins; if the 30-second delay does, the still-running task
            // is abandoned and a TimeoutException is thrown.
            if (await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(30))) != task)
                throw new TimeoutException();
            return await task;
        }
    }
}
