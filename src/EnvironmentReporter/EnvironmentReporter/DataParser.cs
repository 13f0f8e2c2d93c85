using System;
using System.Collections.Generic;
using System.Text;

namespace EnvironmentReporter
{
    /// <summary>
    ///     Parses environment sensor data ready to report to web.
    /// </summary>
    internal class DataParser
    {
        /// <summary>
        ///     Current humidity (%).
        /// </summary>
        public static decimal Humidity = 0.0M;

        /// <summary>
        ///     Current pressure (hPa).
        /// </summary>
        public static decimal Pressure = 0.0M;

        /// <summary>
        ///     Current temperature (°C).
        /// </summary>
        public static decimal Temperature = 0.0M;

        /// <summary>
        ///     Is the data ready to be reported (all sensors have measured).
        /// </summary>
        public static bool DataReady()
        {
            return Humidity != 0.0M && Temperature != 0.0M && Pressure != 0.0M;
        }

        /// <summary>
        ///     Handles converting incoming raw <paramref name="data" /> into meaningful values.
        /// </summary>
        public static void ParsePacket(List<byte> data)
        {
            // The payload is 14 ASCII characters with framing bytes already stripped: char 0 is
            // '4', char 1 is the kind, char 4 is the sign flag, char 5 is the decimal places, and
            // chars 6-13 are digits.
            string str = Encoding.ASCII.GetString(data.ToArray());

            if (str.Length != 14 || !str.StartsWith("4"))
                return;

            // Value
            decimal value;
            // For example, digits "00002153" with places '2' give 21.53, and a sign flag of '1'
            // makes that -21.53.
            if (!decimal.TryParse(str.Substring(6), out value))
                return;

            // Negative
            if (str[4] == '1')
                value *= -1;

            // Multiplier
            byte multiplier;
            if (!byte.TryParse(str.Substring(5, 1), out multiplier))
                return;

            if (multiplier > 0)
            {
                // The places are a single digit, 0-9, so the power of ten is exact.
                value /= (decimal) Math.Pow(10, multiplier);
            }

            // Which value
            switch (str[1])
            {
                // Other kind codes are ignored. A reading of exactly zero leaves DataReady false.
                case '1':
                    Humidity = value;
                    break;
                case '2':
                    Temperature = value;
                    break;
                case '3':
                    Pressure = value;
                    break;
            }
        }
    }
}
