/*
 * Runs the built program under Mono with a fresh HOME per test instance, optionally serving
 * StandIn's bytes over HTTP on a loopback port, then checks its combined output and the files it
 * leaves in HOME. Each fact prepares HOME first, calls Run once, and then inspects TvFile and
 * Shortcut.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SupportSyreRa_fr.Tests;

// Runs the built program under Mono as its users start it, with a new HOME and the download served on 127.0.0.1.
public class ModuleFRTests
    {
        private const string STAND_IN_LINE = "TeamViewer QuickSupport stand-in started";
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        private static readonly string Program = Path.Combine(Root, "src/bin/Debug/net48/SupportSyreRa_fr.exe");
        private static readonly byte[] StandIn = File.ReadAllBytes(Path.Combine(Root, "stubs/TeamViewerQS_fr/bin/Debug/net48/TeamViewerQS_fr.exe"));
        /// <summary>
        /// Each test instance gets its own temporary directory, so files written by one test never
        /// reach another.
        /// </summary>
        private readonly string home = Directory.CreateTempSubdirectory().FullName;
        private string TvFile => Path.Combine(home, "SyreRa_TeamViewer.exe");
        private string Shortcut => Path.Combine(home, "Desktop", "Support SyreRa.url");

        public ModuleFRTests()
        {
            Directory.CreateDirectory(Path.Combine(home, "Desktop"));
        }

        private string Run(bool serve)
        {
            // Binding to port 0 makes the OS choose a free port, which is read and then released
            // for the HTTP listener and the URL.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using HttpListener server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            // When serve is false the listener is never started, so any download attempt fails to
            // connect.
            if (serve)
            {
                server.Start();
                // Answers every request with StandIn's bytes whatever the path, until the listener
                // is disposed at the end of Run.
                Task.Run(async () => {
                    while (true)
                    {
                        HttpListenerContext context = await server.GetContextAsync();
                        context.Response.OutputStream.Write(StandIn);
                        context.Response.Close();
                    }
                });
            }
            ProcessStartInfo start = new ProcessStartInfo("mono", Program) { RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["HOME"] = home;
            start.Environment["MONO_IOMAP"] = "all";
            // The program gets its download address from this variable, so it targets the local
            // listener.
            start.Environment["URL_TEAMVIEWER"] = $"http://127.0.0.1:{port}/TeamViewerQS_fr.exe";
            start.Environment.Remove("DISPLAY");
            using Process program = Process.Start(start)!;
            string output = program.StandardOutput.ReadToEnd() + program.StandardError.ReadToEnd();
            program.WaitForExit();
            return output;
        }

        [Fact]
        public void EndsTeamViewerDownloadsAndStartsItAndWritesTheShortcut()
        {
            // A copy of sleep named TeamViewer stands for a running TeamViewer; the assertion
            // expects it to end within 10 seconds.
            string sleep = Path.Combine(home, "TeamViewer");
            File.Copy("/bin/sleep", sleep);
            using Process teamViewer = Process.Start(sleep, "300");
            string output = Run(true);
            Assert.True(teamViewer.WaitForExit(10000));
            Assert.Contains("Téléchargement de TeamViewer", output);
            Assert.Contains(STAND_IN_LINE, output);
            Assert.Equal(StandIn, File.ReadAllBytes(TvFile));
            Assert.Contains("URL=file:///" + Program, File.ReadAllText(Shortcut));
        }

        [Fact]
        public void KeepsAFileOfTheExpectedSizeAndAShortcutAlreadyThere()
        {
            // Pads StandIn with zeros to 3979792 bytes; the program must run this file as is,
            // without downloading.
            byte[] padded = StandIn.Concat(new byte[3979792 - StandIn.Length]).ToArray();
            File.WriteAllBytes(TvFile, padded);
            File.WriteAllText(Shortcut, "old");
            Assert.Contains(STAND_IN_LINE, Run(false));
            Assert.Equal(padded, File.ReadAllBytes(TvFile));
            Assert.Equal("old", File.ReadAllText(Shortcut));
        }

        [Fact]
        public void DownloadsAgainOverAFileOfAnotherSize()
        {
            // A three-byte file differs in size from the padded one, so the program is expected to
            // replace it.
            File.WriteAllText(TvFile, "old");
            Run(true);
            Assert.Equal(StandIn, File.ReadAllBytes(TvFile));
        }

        [Fact]
        public void AFailedDownloadReachesTheMessageBox()
        {
            Assert.Contains("Interaction.MsgBox", Run(false));
            Assert.False(File.Exists(TvFile));
        }
    }
