using System;
using System.Net;
using System.Net.Sockets;

namespace Lornevia.CommonAndInterfaces.Utility.Powers
{
    public class PowerControl
    {
        private readonly IPAddress _ipAddress;
        private UdpClient _udpClient;

        private const byte CMD_POWER_ON = 1;
        private const byte CMD_POWER_OFF = 2;

        public PowerControl(IPAddress ipAddress)
        {
            _ipAddress = ipAddress;
        }

        public bool On()
        {
            return Send(CMD_POWER_ON);
        }

        /// <summary>
        /// Sends a cmmand (not a UDP message) to the DMP wake up client
        /// </summary>
        private bool Send(byte command)
        {
            _udpClient = new UdpClient();

            bool retVal;

            try
            {
                // Connect on UDP only sets the default destination, so failures here are local.
                // Success does not mean the client received the command.
                _udpClient.Connect(_ipAddress, 1024);

                // The payload is a single byte holding the command code.
                byte[] bytes = { command };

                _udpClient.Send(bytes, bytes.Length);

                retVal = true;
            }
            catch (Exception)
            {
                retVal = false;
            }
            finally
            {
                _udpClient.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Not supported by the client currently
        /// </summary>
        /// <returns>true if the command was sent</returns>
        public bool Off()
        {
            return Send(CMD_POWER_OFF);
        }
    }
}
