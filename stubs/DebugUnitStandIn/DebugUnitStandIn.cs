// A plain stand-in for the wireless debug unit, a device these machines lack. It listens on
// 127.0.0.1 (TCP 8000, UDP 10020), answers the frames that src/SendCommand.cs builds, computes
// every reply from what it was sent, and sends its 23 and 29 packets to port 10011.
// Start it with: mono DebugUnitStandIn.exe [registered IDs] [disconnected IDs], IDs comma-separated.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TorvaLin
{
    public class DebugUnitStandIn
    {
        private const int TCP_PORT = 8000;
        private const int UDP_PORT = 10020;
        private const int CLIENT_UDP_PORT = 10011;

        private readonly object lock_ = new object();
        private readonly bool[] registered_ = new bool[512];
        private readonly bool[] disconnected_ = new bool[512];
        private readonly bool[] forced_ = new bool[512];
        private readonly HashSet<IPAddress> clients_ = new HashSet<IPAddress>();
        private byte[] parentID_ = new byte[2];
        private int joiners_;
        private string settings_ = "debugunit,password1,1,2,192.168.251.1";
        private bool inIOMonitor_;
        private bool inIDMonitor_;
        private TcpListener listener_;
        private UdpClient udp_;
        private Timer packetTimer_;
        private Thread tcpThread_;
        private Thread udpThread_;

        public DebugUnitStandIn(IEnumerable<int> registeredIDs, IEnumerable<int> disconnectedIDs)
        {
            foreach (int id in registeredIDs)
                registered_[id] = true;
            foreach (int id in disconnectedIDs)
                disconnected_[id] = true;
        }

        public static void Main(string[] args)
        {
            DebugUnitStandIn unit = new DebugUnitStandIn(IDs(args, 0), IDs(args, 1));
            unit.Start();
            Console.WriteLine("Debug unit stand-in on 127.0.0.1: TCP {0}, UDP {1}. Enter stops it.", TCP_PORT, UDP_PORT);
            Console.ReadLine();
            unit.Stop();
        }

        private static IEnumerable<int> IDs(string[] args, int index)
        {
            return args.Length > index ? args[index].Split(',').Select(int.Parse) : new int[0];
        }

        public void Start()
        {
            listener_ = new TcpListener(IPAddress.Loopback, TCP_PORT);
            listener_.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener_.Start();
            udp_ = new UdpClient(new IPEndPoint(IPAddress.Loopback, UDP_PORT));
            tcpThread_ = new Thread(ServeTCP);
            tcpThread_.Start();
            udpThread_ = new Thread(ServeUDP);
            udpThread_.Start();
            packetTimer_ = new Timer(SendPackets, null, 0, 1000);
        }

        public void Stop()
        {
            packetTimer_.Dispose();
            listener_.Stop();
            udp_.Close();
            tcpThread_.Join();
            udpThread_.Join();
        }

        /// <summary>
        /// A frame: start code, ID, name, response code (or return port), length, data, CRC.
        /// </summary>
        public static byte[] Frame(byte[] id, string name, string code, byte[] data)
        {
            byte[] body = id.Concat(Encoding.ASCII.GetBytes(name + code + data.Length.ToString("X4"))).Concat(data).ToArray();
            int crc = CRC16_CCITT_kermit.CRCBytes(body);
            return new byte[] { 0x3A }.Concat(body).Concat(new byte[] { (byte)(crc >> 8), (byte)crc }).ToArray();
        }

        private void ServeTCP()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener_.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                using (client)
                {
                    NetworkStream ns = client.GetStream();
                    byte[] request = new byte[256];
                    Helper.ReceiveResponseInTCP(ref ns, ref request);
                    byte[] reply = Answer(request, ((IPEndPoint)client.Client.RemoteEndPoint).Address);
                    try
                    {
                        ns.Write(reply, 0, reply.Length);
                    }
                    catch (IOException)
                    {
                        Console.WriteLine("The client left before the reply.");
                    }
                }
            }
        }

        private byte[] Answer(byte[] request, IPAddress from)
        {
            byte[] id = request.Skip(1).Take(2).ToArray();
            string name = Encoding.ASCII.GetString(request, 3, 2);
            if (!Helper.IsCRCMatched(ref request))
                return Frame(id, name, "01", new byte[0]);
            lock (lock_)
            {
                switch (name)
                {
                    case "25":
                        clients_.Add(from);
                        if (++joiners_ == 1)
                            parentID_ = id;
                        return Frame(id, name, "00", new byte[] { (byte)(joiners_ == 1 ? '0' : joiners_ == 2 ? '1' : '2') });
                    case "22":
                        inIOMonitor_ = true;
                        break;
                    case "28":
                        inIDMonitor_ = true;
                        break;
                    case "20":
                        return Frame(parentID_, name, "00", Encoding.ASCII.GetBytes(settings_));
                    case "21":
                        settings_ = Encoding.ASCII.GetString(request, 11, int.Parse(Encoding.ASCII.GetString(request, 7, 4), NumberStyles.AllowHexSpecifier));
                        break;
                    default:
                        return Frame(id, name, "02", new byte[0]);
                }
                clients_.Add(from);
                return Frame(parentID_, name, "00", new byte[0]);
            }
        }

        private void ServeUDP()
        {
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] request;
                try
                {
                    request = udp_.Receive(ref from);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    return;
                }
                if (request.Length < 13 || !Helper.IsCRCMatched(ref request))
                    continue;
                string name = Encoding.ASCII.GetString(request, 3, 2);
                lock (lock_)
                {
                    switch (name)
                    {
                        case "26":
                            int baseAddress = int.Parse(Encoding.ASCII.GetString(request, 11, 4), NumberStyles.AllowHexSpecifier);
                            for (int point = 0; point < forced_.Length; point++)
                            {
                                int bit = point - baseAddress;
                                forced_[point] = bit >= 0 && bit < 32 && (request[15 + bit / 8] & (1 << (bit % 8))) != 0;
                            }
                            break;
                        case "27":
                            Array.Clear(forced_, 0, forced_.Length);
                            break;
                        case "24":
                        case "2A":
                            if (name == "24")
                                inIOMonitor_ = false;
                            else
                                inIDMonitor_ = false;
                            byte[] reply = Frame(request.Skip(1).Take(2).ToArray(), name, "00", new byte[0]);
                            udp_.Send(reply, reply.Length, new IPEndPoint(from.Address, CLIENT_UDP_PORT));
                            break;
                    }
                }
            }
        }

        // Each second: a 23 packet while the I/O monitor runs, a 29 packet while the ID monitor runs.
        private void SendPackets(object state)
        {
            lock (lock_)
            {
                List<byte[]> packets = new List<byte[]>();
                if (inIOMonitor_)
                    packets.Add(Frame(parentID_, "23", "00", Bits(forced_, 8)));
                if (inIDMonitor_)
                    packets.Add(Frame(parentID_, "29", "00", Bits(registered_, 4).Concat(Bits(disconnected_, 4)).ToArray()));
                foreach (byte[] packet in packets)
                {
                    foreach (IPAddress client in clients_)
                    {
                        try
                        {
                            udp_.Send(packet, packet.Length, new IPEndPoint(client, CLIENT_UDP_PORT));
                        }
                        catch (ObjectDisposedException)
                        {
                            return;
                        }
                    }
                }
            }
        }

        // Bit j of byte k is point perByte*k+j.
        private static byte[] Bits(bool[] points, int perByte)
        {
            byte[] bytes = new byte[points.Length / perByte];
            for (int point = 0; point < points.Length; point++)
            {
                if (points[point])
                    bytes[point / perByte] |= (byte)(1 << (point % perByte));
            }
            return bytes;
        }
    }
}
