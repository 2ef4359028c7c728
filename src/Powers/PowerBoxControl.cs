using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Lornevia.CommonAndInterfaces.Utility.Powers;
using System.Threading;

namespace Lornevia.CommonAndInterfaces.Utility.Powers
{
    /// <summary>
    /// Each command opens a fresh Telnet connection on port 23 and closes it again. No connection
    /// is held between calls.
    /// </summary>
    public class PowerBoxControl
    {
        private readonly IPAddress _ipAddress;
        private TcpClient _tcpClient;

        public PowerBoxControl(IPAddress ipAddress)
        {
            _ipAddress = ipAddress;
        }

        /// <summary>
        /// Turn on all ports of the power box
        /// </summary>
        /// <returns>true if successfull</returns>
        public bool On()
        {
            return Send("/On *,y");
        }

        /// <summary>
        /// Sends a command to the power-box
        /// </summary>
        /// <param name="command"></param>
        /// <returns>true if succesfull</returns>
        private bool Send(string command)
        {
            _tcpClient = new TcpClient();

            bool retVal = false;

            try
            {
                _tcpClient.Connect(_ipAddress, 23);

                _tcpClient.Client.SendTimeout = 1000;

                _tcpClient.Client.Send(Encoding.ASCII.GetBytes(command + "\r"));

                // The power box does not reply untill the power is on, so no reply is read here.

                Thread.Sleep(500); 

                retVal = true;
            }
            catch (Exception)
            {
                retVal = false;
            }
            finally
            {
                // Closes the client and its socket, connected or not.
                _tcpClient.Close();
            }
            
            return retVal;
        }

        /// <summary>
        /// Turns on the port
        /// </summary>
        /// <param name="ipsPlugName">The plug to turn on</param>
        /// <returns>true if successfull</returns>
        public bool On(IpsPlugName ipsPlugName)
        {
            // The enum is zero-based and the device numbers outlets from 1. For example, enum
            // value 0 is sent as "/On 1,y".
            int nPlugNumber = ((int) ipsPlugName) + 1;

            return Send("/On " + nPlugNumber + ",y");
        }

        /// <summary>
        /// Turn off all ports of the power box.
        /// </summary>
        /// <returns>true if successfull</returns>
        public bool Off()
        {
            return Send("/Off *,y");
        }

        public bool Off(IpsPlugName ipsPlugName)
        {
            int plugNumber = ((int)ipsPlugName) + 1;

            return Send("/Off " + plugNumber + ",y");
        }

        /// <summary>
        /// Unlike Send, this method throws on failure. If the banner is not seen within three
        /// reads, the dictionary is returned empty.
        /// </summary>
        public Dictionary<IpsPlugName, PlugStatus> PortsOn()
        {
            Dictionary<IpsPlugName, PlugStatus> retVal = new Dictionary<IpsPlugName, PlugStatus>(4);

            _tcpClient = new TcpClient();

            try
            {
                _tcpClient.Connect(_ipAddress, 23);

                byte[] bytes = new byte[2048];
                _tcpClient.Client.ReceiveTimeout = 1000;

                for (int i = 0; i < 3; i++)
                {
                    // Receice and discard first, as this is what the device send when power is turned on...
                    int received = _tcpClient.Client.Receive(bytes); // Blocking, but must wait until all is ready
                    // Only the bytes of this read are decoded.
                    string reply = Encoding.ASCII.GetString(bytes, 0, received);

                    if (reply.Contains("Internet Power Switch"))
                    {
                        string[] lines = reply.Split('\n');
                        for (int j = 0; j < 4; j++)
                        {
                            // Assumes the status table starts on line 7 of the banner, with one
                            // line per outlet and the state in the fourth '|' column. Any other
                            // layout throws.
                            string status = lines[6 + j].Split('|')[3].Trim();
                            IpsPlugName plugName = (IpsPlugName) j;

                            // Any text other than "OFF" counts as on.
                            retVal.Add(plugName, new PlugStatus(plugName, status != "OFF")); 
                        }
                        break;
                    }
                }                
            }
            catch (Exception inner)
            {
                throw new Exception("PortsOn failed: ", inner);
            }
            finally
            {
                // Closes the client and its socket, connected or not.
                _tcpClient.Close();
            }
            return retVal;
        }

        public bool IsPortOn(IpsPlugName ipsPlugName)
        {
            // Throws KeyNotFoundException when PortsOn returned without finding the banner.
            return (PortsOn())[ipsPlugName].IsOn;
        }
    }
}
