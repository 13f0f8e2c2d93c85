/*
 * Runs the built EnvironmentReporter executable as a child process in a fresh temporary folder,
 * optionally after launching Python scripts from the stubs folder that play the lab server and the
 * sensor box. Start gives every child process the same working folder and environment. StartLab
 * and StartBox record their processes in standIns so that Dispose can kill them and delete the
 * folder; xUnit builds a new instance for each test, so each test gets its own folder and port.
 * Received kills the lab process, so it is called only after Run has returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace EnvironmentReporter
{
    /// <summary>
    ///     Runs the built program in a fresh folder against the stand-ins in stubs/.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Resolved six parent levels above the test output directory, so changing how deep the
        /// build output sits would point this at the wrong folder.
        /// </summary>
        private static readonly string Stubs =
            Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../../stubs"));

        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        private readonly List<Process> standIns = new List<Process>();
        /// <summary>
        /// Picked once per test and used twice: as the listening port argument for labdata.py and
        /// as the http_proxy address given to every child process.
        /// </summary>
        private readonly int labPort = FreePort();

        /// <summary>
        ///     Stops the stand-ins and removes the folder.
        /// </summary>
        public void Dispose()
        {
            standIns.ForEach(p => p.Kill());
            Directory.Delete(dir, true);
        }

        /// <summary>
        ///     The box's readings reach the lab server and the run ends in OK.
        /// </summary>
        [Fact]
        public void FullRunReportsReadings()
        {
            Process lab = StartLab();
            StartBox("COM7", "45.67", "-3.4", "1013");
            Run("-port", "COM7", "-room", "204 B");
            Assert.Equal("room=204 B data=h:45.67 t:-3.4 p:1013", Received(lab));
            // Log()[^1] is the last line of the log file, so this checks how the run ended.
            Assert.EndsWith("OK (from web)", Log()[^1]);
        }

        /// <summary>
        ///     No arguments print the usage and log it.
        /// </summary>
        [Fact]
        public void NoArgumentsPrintUsage()
        {
            Assert.Contains("Usage: EnvironmentReporter", Run());
            Assert.EndsWith("Missing parameters. Read program help.", Log()[^1]);
        }

        /// <summary>
        ///     A port with nothing behind it is logged and nothing is reported.
        /// </summary>
        [Fact]
        public void MissingPortIsLogged()
        {
            Process lab = StartLab();
            Run("-port", "COM9", "-room", "204");
            Assert.Contains("Error opening port:", Log()[^1]);
            Assert.Equal("", Received(lab));
        }

        /// <summary>
        ///     An unreachable lab server is logged as a web error.
        /// </summary>
        [Fact]
        public void UnreachableLabIsLogged()
        {
            StartBox("COM7", "45.67", "-3.4", "1013");
            Run("-port", "COM7", "-room", "204");
            Assert.Contains(Log(), line => line.Contains("Error while reporting to web:"));
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Binding to port 0 makes the OS choose a free port; the listener is stopped straight
            // after so the lab script can bind that port.
            int port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private Process Start(string file, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = dir,
                RedirectStandardOutput = true,
            };
            // The loader preloads this shared library into every process started here, including
            // the Python scripts and the program under test.
            info.Environment["LD_PRELOAD"] = Path.Combine(Stubs, "modemlines.so");
            info.Environment["http_proxy"] = "http://127.0.0.1:" + labPort;
            return Process.Start(info);
        }

        private Process StartLab()
        {
            Process lab = Start("python3", Path.Combine(Stubs, "labdata.py"), labPort.ToString());
            standIns.Add(lab);
            return lab;
        }

        private void StartBox(string name, params string[] values)
        {
            // values must hold at least three entries, passed in order as humidity, temperature
            // and pressure, matching FullRunReportsReadings.
            standIns.Add(Start("python3", Path.Combine(Stubs, "sensorbox.py"), name, values[0], values[1], values[2]));
            // Polls with no time limit until the box script has created a file named after the
            // port in the working folder, so Run never starts before it exists.
            while (!File.Exists(Path.Combine(dir, name)))
                Thread.Sleep(50);
        }

        private string Run(params string[] args)
        {
            Process program = Start(Path.Combine(AppContext.BaseDirectory, "EnvironmentReporter"), args);
            // Reading all output before WaitForExit keeps the child from stalling on a full output
            // pipe.
            string output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            return output;
        }

        private static string Received(Process lab)
        {
            // Killing the lab ends its output stream, so ReadToEnd returns; trimming gives "" when
            // nothing was printed, as MissingPortIsLogged expects.
            lab.Kill();
            return lab.StandardOutput.ReadToEnd().Trim();
        }

        private string[] Log()
        {
            // Takes the first file matching log_*_.txt and throws if the program wrote none.
            return File.ReadAllLines(Directory.GetFiles(dir, "log_*_.txt")[0]);
        }
    }
}
