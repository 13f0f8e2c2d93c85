using System.Collections.Generic;
using System.Text;
using Xunit;

namespace EnvironmentReporter
{
    /// <summary>
    ///     Tests of the argument and packet parsing.
    /// </summary>
    public class ParserTests
    {
        /// <summary>
        ///     Valid arguments in either order are trimmed and the port upper-cased.
        /// </summary>
        [Theory]
        [InlineData("-port", " com7 ", "-room", " 204 ")]
        [InlineData("-room", "204", "-port", "COM7")]
        public void ParseAcceptsPortAndRoom(params string[] args)
        {
            // ArgParser keeps static state, so values from an earlier test could otherwise satisfy
            // the asserts.
            ArgParser.Portname = ArgParser.Room = "";
            Assert.True(ArgParser.Parse(args));
            Assert.Equal("COM7", ArgParser.Portname);
            Assert.Equal("204", ArgParser.Room);
        }

        /// <summary>
        ///     No arguments, an odd count or a missing port or room are refused.
        /// </summary>
        [Theory]
        [InlineData]
        [InlineData("-port", "COM7", "-room")]
        [InlineData("-port", "COM7", "-x", "204")]
        [InlineData("-room", "204", "-port", " ")]
        public void ParseRefusesIncompleteArguments(params string[] args)
        {
            ArgParser.Portname = ArgParser.Room = "";
            Assert.False(ArgParser.Parse(args));
        }

        /// <summary>
        ///     Each display sets its value with sign and decimal places; DataReady waits for all three.
        /// </summary>
        [Fact]
        public void ParsePacketSetsValues()
        {
            // Clears values from earlier tests so DataReady is false until all three packets
            // arrive.
            DataParser.Humidity = DataParser.Temperature = DataParser.Pressure = 0.0M;
            // Each packet below must give the reading asserted for its display, e.g. 41…4567 gives
            // humidity 45.67.
            Parse("41040200004567");
            Parse("42011100000034");
            Assert.False(DataParser.DataReady());
            Parse("43050000001013");
            Assert.True(DataParser.DataReady());
            Assert.Equal(45.67M, DataParser.Humidity);
            Assert.Equal(-3.4M, DataParser.Temperature);
            Assert.Equal(1013M, DataParser.Pressure);
        }

        /// <summary>
        ///     A packet of the wrong length, not starting with 4 or with a non-digit reading changes nothing.
        /// </summary>
        [Theory]
        [InlineData("4104020004567")]
        [InlineData("51040200004567")]
        [InlineData("4104020000456x")]
        public void ParsePacketIgnoresBadPackets(string packet)
        {
            // The non-zero marker shows whether a bad packet overwrote humidity.
            DataParser.Humidity = 1.0M;
            Parse(packet);
            Assert.Equal(1.0M, DataParser.Humidity);
        }

        private static void Parse(string packet)
        {
            // Packets are ASCII digits passed as bytes.
            DataParser.ParsePacket(new List<byte>(Encoding.ASCII.GetBytes(packet)));
        }
    }
}
