using System;
using System.Diagnostics;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace VoiceAssistant.Server.Tests
{
    /// <summary>
    /// Runs the built program as a user does and talks to it on its fixed port, so these tests run
    /// one after another.
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public async Task CommandsBecomeTheGrammarAndAHeardPhraseIsLoggedThenSent()
        {
            using (var program = new RunningProgram())
            {
                var client = await program.Connect();
                // Among the commands is a braced choice list, and the test later expects one of
                // its choices, "blue", to be heard on its own.
                await Send(client, SetCommands("lights", "open door", "open window", "{color:red|blue}"));

                // A heard phrase reaches the client as a CommandRecognizedMessage carrying the
                // phrase as heard.
                Assert.Equal(Recognized("open door"), await program.HeardBy(Receive(client), "open door"));
                program.WaitForOutput("[Listener] open door");

                // Lines said again by HeardBy are heard before these, so the log shows the heard
                // ones right after the last "open door".
                program.Hear("door");
                program.Hear("blue");
                program.Hear("lights");
                // The expected log has no line for "door", which is only the tail of "open door",
                // while "blue" and "lights" follow in the order written.
                program.WaitForOutput(string.Join(Environment.NewLine, "[Listener] open door", "[Listener] blue", "[Listener] lights"));
            }
        }

        [Fact]
        public async Task OnlyTheFirstClientGetsPhrasesUntilItLeaves()
        {
            using (var program = new RunningProgram())
            {
                var first = await program.Connect();
                var second = await program.Connect();
                await Send(second, SetCommands("music"));
                // The second client's receive is started now, while the first is served, and is
                // awaited only after the first client leaves.
                var secondGets = Receive(second);

                Assert.Equal(Recognized("music"), await program.HeardBy(Receive(first), "music"));
                // Once the first client has closed, the same phrase must reach the second client,
                // whose receive is already waiting.
                await first.CloseAsync(WebSocketCloseStatus.NormalClosure, null, Timeout());

                Assert.Equal(Recognized("music"), await program.HeardBy(secondGets, "music"));
            }
        }

        [Fact]
        public async Task OnlyTheLatestCommandsAreHeardAndAPhraseWithNoClientIsDroppedAndEnterQuits()
        {
            using (var program = new RunningProgram())
            {
                var client = await program.Connect();
                await Send(client, SetCommands("lights"));
                await Send(client, SetCommands("music"));
                // Next come a message with an unknown name, one with no name, one with a
                // non-string name and text that is not JSON; the program must survive them all, as
                // the exit code 0 at the end shows.
                await Send(client, "{\"Name\":\"UnknownMessage\",\"Commands\":[\"darkness\"]}");
                await Send(client, "{\"Commands\":[\"darkness\"]}");
                await Send(client, "{\"Name\":5}");
                await Send(client, "darkness");
                // The server answers the close after the messages before it, so they are handled.
                await client.CloseAsync(WebSocketCloseStatus.NormalClosure, null, Timeout());

                program.Hear("music");
                program.Hear("lights");
                program.Hear("darkness");
                program.Hear("music");
                // Only the two "music" lines may appear back to back: "lights" was replaced by the
                // later commands, and "darkness" came only in the ignored messages.
                program.WaitForOutput("[Listener] music" + Environment.NewLine + "[Listener] music");

                // Time for a failed send to bring the program down before Enter is pressed.
                Thread.Sleep(500);
                // A phrase was heard with no client connected, yet Enter must still end the
                // program with exit code 0.
                Assert.Equal(0, program.Quit());
            }
        }

        private static string SetCommands(params string[] commands)
        {
            // Builds the JSON by placing each command between quotes as it stands and joining them
            // into one array.
            return "{\"Name\":\"SetCommandsMessage\",\"Commands\":[\"" + string.Join("\",\"", commands) + "\"]}";
        }

        private static string Recognized(string command)
        {
            return "{\"Name\":\"CommandRecognizedMessage\",\"Command\":\"" + command + "\"}";
        }

        private static CancellationToken Timeout()
        {
            // Every call gives a fresh token that cancels 20 seconds later, so each connect, send
            // or receive has its own limit.
            return new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token;
        }

        private static Task Send(ClientWebSocket client, string json)
        {
            return client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(json)), WebSocketMessageType.Text, true, Timeout());
        }

        private static async Task<string> Receive(ClientWebSocket client)
        {
            var buffer = new byte[4096];
            var received = await client.ReceiveAsync(new ArraySegment<byte>(buffer), Timeout());
            // Decodes what a single receive returned, at most 4096 bytes.
            return Encoding.UTF8.GetString(buffer, 0, received.Count);
        }

        private sealed class RunningProgram : IDisposable
        {
            /// <summary>
            /// GetTempFileName creates an empty file with a unique name, which Dispose deletes.
            /// </summary>
            private readonly string heardFile = Path.GetTempFileName();
            private readonly StringBuilder output = new StringBuilder();
            private readonly Process process;

            public RunningProgram()
            {
                // Runs the server DLL from the test output folder through dotnet, with standard
                // input redirected for Quit and standard output for the log checks.
                var start = new ProcessStartInfo("dotnet", "VoiceAssistant.Server.dll")
                {
                    WorkingDirectory = AppContext.BaseDirectory,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                // The server's speech stub reads this file as its default audio device.
                start.Environment["SPEECH_INPUT"] = heardFile;
                process = Process.Start(start);
                // Output lines arrive on another thread, so the buffer is locked here and in
                // Output; AppendLine ends each line with Environment.NewLine, which the multi-line
                // texts given to WaitForOutput rely on.
                process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
            }

            /// <summary>
            /// Connects once the program listens, and checks that the client is asked for its
            /// commands.
            /// </summary>
            public async Task<ClientWebSocket> Connect()
            {
                // Retries every 100 ms while the program is still starting; at the 101st failure
                // (tries == 100) the WebSocketException is no longer caught and fails the test.
                for (var tries = 0; ; tries++)
                {
                    var client = new ClientWebSocket();
                    try
                    {
                        await client.ConnectAsync(new Uri("ws://127.0.0.1:4275/"), Timeout());
                        // The first message a new client gets must be CommandsNeededMessage.
                        Assert.Equal("{\"Name\":\"CommandsNeededMessage\"}", await Receive(client));
                        return client;
                    }
                    catch (WebSocketException) when (tries < 100)
                    {
                        await Task.Delay(100);
                    }
                }
            }

            public void Hear(string line)
            {
                // The stub splits on '\n' and reads only text written after recognition starts, so
                // each call is one utterance.
                File.AppendAllText(heardFile, line + "\n");
            }

            /// <summary>
            /// A client's commands can't be acknowledged, so the line is said again until the
            /// message comes.
            /// </summary>
            public async Task<string> HeardBy(Task<string> message, string line)
            {
                // The line is repeated for at most 40 rounds of 250 ms, about 10 seconds; after
                // that the message is awaited anyway, and the 20-second token in Receive ends the
                // wait.
                for (var tries = 0; tries < 40 && !message.IsCompleted; tries++)
                {
                    Hear(line);
                    await Task.WhenAny(message, Task.Delay(250));
                }

                return await message;
            }

            public void WaitForOutput(string text)
            {
                var waited = Stopwatch.StartNew();
                // Polls every 50 ms and fails after 10 seconds, printing all the output so far.
                while (!Output().Contains(text))
                {
                    Assert.True(waited.Elapsed < TimeSpan.FromSeconds(10), $"no \"{text}\" in:\n{Output()}");
                    Thread.Sleep(50);
                }
            }

            public int Quit()
            {
                // An empty line on standard input is the Enter that Quit expects to end the
                // program.
                process.StandardInput.WriteLine();
                Assert.True(process.WaitForExit(10000), "Enter did not end the program");
                return process.ExitCode;
            }

            private string Output()
            {
                lock (output)
                {
                    return output.ToString();
                }
            }

            public void Dispose()
            {
                // Only a program still running is killed; WaitForExit then ensures the process is
                // gone before the temp file is deleted.
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit();
                File.Delete(heardFile);
            }
        }
    }
}
