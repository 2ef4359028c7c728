using System;
using System.Globalization;
using System.Linq;

namespace Lornevia.CommonAndInterfaces.Utility
{
    /// <summary>
    /// An IPv4 address as the validating type of IpAddressUserControl's masked box (mask "099.099.099.099").
    /// </summary>
    public class IPv5
    {
        private readonly byte[] octets;

        private IPv5(byte[] octets)
        {
            this.octets = octets;
        }

        /// <summary>The placeholder for an empty or invalid address.</summary>
        public static readonly IPv5 InvalidIPv5 = new IPv5(null);

        /// <summary>
        /// Parses four dot-separated numbers 0..255; each part may be padded with spaces, as the masked box gives
        /// them. Throws ArgumentException when the text is not such an address.
        /// </summary>
        public static IPv5 Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            string[] parts = text.Split('.');
            byte value;
            if (parts.Length != 4 || parts.Any(part => !byte.TryParse(part.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out value)))
                throw new ArgumentException("Not an IP address: " + text, "text");
            return new IPv5(parts.Select(part => byte.Parse(part.Trim(), CultureInfo.InvariantCulture)).ToArray());
        }

        /// <summary>Three digits an octet, as the mask shows them ("192.168.001.010").</summary>
        public string ToStringFixed()
        {
            if (octets == null)
                return "   .   .   .   ";
            return string.Join(".", octets.Select(octet => octet.ToString("000", CultureInfo.InvariantCulture)));
        }

        /// <summary>The dotted quad ("192.168.1.10"), or "" for the invalid placeholder.</summary>
        public override string ToString()
        {
            return octets == null ? string.Empty : string.Join(".", octets);
        }
    }
}
