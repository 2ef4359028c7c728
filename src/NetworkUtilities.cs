using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility
{
	/// <summary>
	/// Useful methods for network management.
	/// </summary>
	[Guid("CF3C7385-DEC5-42b4-BED1-672E04E554F7")]
	[ComVisible(true)]
	public class NetworkUtilities : INetworkAdapter
	{
		/// <summary>
		/// Get the id of the network adapter that is bound to the specified IP Address
		/// </summary>
		/// <param name="ipAddress">The IP Address for which to find the network adapter Id.</param>
		/// <returns>The network adapter Id or <code>null</code> if it is not found the IP Address.</returns>
		public string GetAdapterId(String ipAddress)
		{
			// Checks every interface, including ones that are down; the first one with a matching
			// unicast address wins.
			NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

			foreach (NetworkInterface nic in nics)
			{
				IPInterfaceProperties adapterProperties = nic.GetIPProperties();
			
				foreach (UnicastIPAddressInformation address in adapterProperties.UnicastAddresses)
				{
					// Compares strings exactly, so the address must be in the same text form as
					// IPAddress.ToString (for example no leading zeros).
					if (address.Address.ToString() == ipAddress)
					{
						return nic.Id;
					}
				}
			}

			return null;
		}

        /// <summary>
        /// Gets default IP addresses. The IP addresses of the first IP enabled adapter which has any.
        /// </summary>
        /// <returns>The IP addresses, or <code>null</code> if none is found.</returns>
        public static String[] GetDefaultIp()
        {
            // Uses WMI; the query can throw ManagementException if the WMI service is not
            // available.
            var networkAdapterConfiguration = new ManagementClass("Win32_NetworkAdapterConfiguration");
            var allNetworkAdapterConfigurations = networkAdapterConfiguration.GetInstances();

            //http://msdn.microsoft.com/en-us/library/aa392025(v=VS.85).aspx

            var ipByMac = (
                from managementObject in allNetworkAdapterConfigurations.Cast<ManagementObject>()
                where (bool)managementObject["ipEnabled"]
                select (string[])managementObject["IPAddress"]);

            // IPAddress is null on adapters with no address, so they are passed over;
            // FirstOrDefault gives null when no adapter matches.
            var result = ipByMac.FirstOrDefault(ipaddresses => ipaddresses != null && ipaddresses.Length > 0);
            allNetworkAdapterConfigurations.Dispose();
            networkAdapterConfiguration.Dispose();

            return result;

        }
	}
}
