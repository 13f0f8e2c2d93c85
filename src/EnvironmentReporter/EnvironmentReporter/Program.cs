/*
 * Reads framed sensor packets from a serial port until humidity, temperature and pressure are all
 * non-zero, then reports them once as an HTTP GET query and logs the reply. Main initializes
 * Logger first because every failure path writes to it, then takes the port and room from
 * ArgParser. Bytes go from the polling loop through ProcessByte, which buffers them between a 0x02
 * start byte and a 0x0D end byte and hands 14-byte frames to DataParser, whose static fields hold
 * the readings. The loop ends when DataReady holds, on a read error, or after five minutes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Threading;

namespace EnvironmentReporter
{
    /// <summary>
    ///     Program that reads environment sensor data from the box and
    ///     reports it to web.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Shared frame buffer that only ProcessByte touches; after a successful parse it keeps its
        /// bytes until the next 0x02 clears it.
        /// </summary>
        private static readonly List<byte> PacketData = new List<byte>();

        private static void Main(string[] args)
        {
            Logger.Initialize();

            // Parameter parsing
            if (!ArgParser.Parse(args))
            {
                Logger.Write("Missing parameters. Read program help.");
                ArgParser.PrintHelp();
                return;
            }

            // Create serial port
            SerialPort port = new SerialPort(ArgParser.Portname, 9600, Parity.None, 8, StopBits.One)
            {
                DtrEnable = true,
                ReadTimeout = 2000,
            };

            // Open serial port
            try
            {
                port.Open();
            }
            catch (Exception e)
            {
                Logger.Write("Error opening port: {0}", e.Message);
                return;
            }

            // Read data from port
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (true)
            {
                // Each pass drains every byte already buffered before checking readiness, so one
                // pass may complete several frames.
                Thread.Sleep(20);

                try
                {
                    while (port.BytesToRead > 0)
                    {
                        ProcessByte((byte) port.ReadByte());
                    }
                }
                catch (Exception e)
                {
                    Logger.Write("Error while reading from port: {0}", e.Message);
                    return;
                }

                if (DataParser.DataReady())
                    break; // Have all data

                // The stopwatch starts before the loop, so this limit covers the whole read, not
                // one pass.
                if (sw.Elapsed > TimeSpan.FromMinutes(5))
                {
                    Logger.Write("Serial port reading timed out (unable to determine data in 1 minute).");
                    return;
                }
            }

            if (DataParser.DataReady())
            {
                // Construct report
                string logdata = string.Format("h:{0:###.##} t:{1:###.##} p:{2:###.##}", DataParser.Humidity,
                    DataParser.Temperature, DataParser.Pressure);
                // The ###.## format drops trailing zeros, so 45.30 becomes "45.3"; the room and
                // data are escaped for the query string.
                string url = string.Format("http://labdata.example/raamistik/!labor.data?room={0}&data={1}",
                    Uri.EscapeUriString(ArgParser.Room), Uri.EscapeUriString(logdata));

                // Report
                string res = "";
                using (WebClient wc = new WebClient())
                {
                    wc.Headers.Add(HttpRequestHeader.UserAgent, "EnvironmentReporter");
                    try
                    {
                        res = wc.DownloadString(url);
                    }
                    catch (WebException e)
                    {
                        Logger.Write("Error while reporting to web: {0}", e.Message);
                    }
                }

                // If the download throws, res stays empty, so the unknown-reply line is logged
                // after the error line.
                Logger.Write(res.Contains("OK") ? "OK (from web)" : "Unknown message reply from web: " + res);
            }
        }

        private static void ProcessByte(byte data)
        {
            if (data == 0x02)
            {
                PacketData.Clear();
            }
            else if (data == 0x0D)
            {
                // The 14 matches the length that ParsePacket accepts; any other frame is
                // discarded.
                if (PacketData.Count == 14)
                {
                    DataParser.ParsePacket(PacketData);
                }
                else
                {
                    // Wrong size
                    PacketData.Clear();
                }
            }
            else
            {
                PacketData.Add(data);
            }
        }
    }
}
