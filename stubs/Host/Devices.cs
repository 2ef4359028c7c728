// Stand-ins for the devices the library drives: a Telnet power switch with four plugs (port 23: a banner with the
// status table, then "/On n,y", "/Off n,y", "/On *,y" and "/Off *,y" commands) and a UDP wake-up client (port 1024)
// that records the command bytes it receives. Both listen on the address they are given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Lornevia.Host.Stubs
{
  public class PowerSwitch : IDisposable
  {
    private readonly TcpListener listener;
    private readonly Thread thread;

    public PowerSwitch(IPAddress address)
    {
      listener = new TcpListener(address, 23);
      listener.Start();
      thread = new Thread(Serve) { IsBackground = true };
      thread.Start();
    }

    /// <summary>The state of plugs 1 to 4.</summary>
    public readonly bool[] Plugs = new bool[4];

    private string Banner()
    {
      var text = new StringBuilder("Internet Power Switch\r\n=====================\r\n\r\n")
        .Append(" Plug | Name   | Password | Status | Boot Delay | Default |\r\n")
        .Append("------+--------+----------+--------+------------+---------+\r\n\r\n");
      for (int i = 0; i < 4; i++)
        text.AppendFormat("  {0}   | Plug{0}  |          |  {1,-4}  |   0.5 s    |   ON    |\r\n", i + 1, Plugs[i] ? "ON" : "OFF");
      return text.Append("\r\n").ToString();
    }

    private void Serve()
    {
      try
      {
        while (true)
        {
          using (TcpClient client = listener.AcceptTcpClient())
          {
            NetworkStream stream = client.GetStream();
            byte[] banner = Encoding.ASCII.GetBytes(Banner());
            stream.Write(banner, 0, banner.Length);
            stream.ReadTimeout = 2000;
            var command = new StringBuilder();
            int b;
            try
            {
              while ((b = stream.ReadByte()) >= 0 && b != '\r')
                command.Append((char)b);
            }
            catch (System.IO.IOException)
            {
            }
            Apply(command.ToString());
          }
        }
      }
      catch (Exception)
      {
        // Stopped by Dispose.
      }
    }

    private void Apply(string command)
    {
      string[] parts = command.Split(' ', ',');
      if (parts.Length != 3 || parts[2] != "y" || (parts[0] != "/On" && parts[0] != "/Off"))
        return;
      bool on = parts[0] == "/On";
      lock (Plugs)
        for (int i = 0; i < 4; i++)
          if (parts[1] == "*" || parts[1] == (i + 1).ToString())
            Plugs[i] = on;
    }

    public void Dispose()
    {
      listener.Stop();
    }
  }

  public class WakeUpClient : IDisposable
  {
    private readonly UdpClient udp;
    private readonly List<byte> commands = new List<byte>();

    public WakeUpClient(IPAddress address)
    {
      udp = new UdpClient(new IPEndPoint(address, 1024));
      new Thread(Receive) { IsBackground = true }.Start();
    }

    /// <summary>Waits up to a few seconds until count command bytes have arrived and returns them.</summary>
    public byte[] Commands(int count)
    {
      for (int i = 0; i < 100 && commands.Count < count; i++)
        Thread.Sleep(50);
      lock (commands)
        return commands.ToArray();
    }

    private void Receive()
    {
      try
      {
        var from = new IPEndPoint(IPAddress.Any, 0);
        while (true)
        {
          byte[] data = udp.Receive(ref from);
          lock (commands)
            commands.AddRange(data);
        }
      }
      catch (Exception)
      {
        // Stopped by Dispose.
      }
    }

    public void Dispose()
    {
      udp.Close();
    }
  }
}
