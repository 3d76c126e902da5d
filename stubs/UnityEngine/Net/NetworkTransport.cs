// Stand-in for Unity's UnityEngine.Networking transport: NetworkTransport broadcast discovery (real UDP datagrams on 127.0.0.1 only), HostTopology, ConnectionConfig, NetworkDiscovery.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public enum QosType { Reliable = 0, Unreliable = 1 }

    public enum NetworkEventType { DataEvent = 0, ConnectEvent = 1, DisconnectEvent = 2, Nothing = 3, BroadcastEvent = 4 }

    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        NoResources = 4,
        MessageToLong = 7,
        WrongOperation = 8,
    }

    public class ConnectionConfig
    {
        readonly List<QosType> m_Channels = new List<QosType>();

        public byte AddChannel(QosType value)
        {
            m_Channels.Add(value);
            return (byte)(m_Channels.Count - 1);
        }
    }

    public class HostTopology
    {
        readonly ConnectionConfig m_DefaultConfig;
        /// <summary>
        /// The config and connection limit are stored but never read, so no channel setup or
        /// maximum number of connections is enforced, unlike Unity's HostTopology.
        /// </summary>
        readonly int m_MaxDefaultConnections;

        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            m_DefaultConfig = defaultConfig;
            m_MaxDefaultConnections = maxDefaultConnections;
        }
    }

    /// <summary>Hosts are UDP sockets bound to 127.0.0.1. A broadcast is a datagram sent every interval to
    /// 127.0.0.1:broadcastPort (several listeners may share the port: SO_REUSEADDR), so another process on this
    /// machine that listens on that port with the same credentials receives it. No other address is ever used.</summary>
    public static class NetworkTransport
    {
        const int k_HeaderSize = 16;
        static readonly byte[] k_Magic = { (byte)'U', (byte)'N', (byte)'B', (byte)'D' };

        sealed class Host
        {
            public Socket socket;
            public bool hasCredentials;
            public int key, version, subversion;
            public string lastAddress;
            public int lastPort;
            public byte[] lastMessage;
        }

        static readonly Dictionary<int, Host> s_Hosts = new Dictionary<int, Host>();
        static int s_NextHostId;
        static Timer s_BroadcastTimer;
        static readonly byte[] s_ReceiveBuffer = new byte[65536];

        static NetworkTransport()
        {
            // A fresh start of the player has no hosts and sends no broadcast.
            Engine.Resetting += () =>
            {
                StopBroadcastDiscovery();
                lock (s_Hosts)
                {
                    foreach (Host host in s_Hosts.Values) host.socket.Close();
                    s_Hosts.Clear();
                }
            };
        }

        public static void Init()
        {
            // Sockets need no global set-up here.
        }

        public static int AddHost(HostTopology topology)
        {
            return AddHost(topology, 0);
        }

        public static int AddHost(HostTopology topology, int port)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
                socket.Blocking = false;
            }
            catch (SocketException e)
            {
                socket.Close();
                Debug.LogError("NetworkTransport.AddHost: cannot bind 127.0.0.1:" + port + ": " + e.Message);
                return -1;
            }
            lock (s_Hosts)
            {
                int id = s_NextHostId++;
                s_Hosts[id] = new Host { socket = socket };
                return id;
            }
        }

        static Host GetHost(int hostId)
        {
            lock (s_Hosts)
            {
                Host h;
                return s_Hosts.TryGetValue(hostId, out h) ? h : null;
            }
        }

        public static bool StartBroadcastDiscovery(int hostId, int broadcastPort, int key, int version, int subversion, byte[] buffer, int size, int timeout, out byte error)
        {
            Host host = GetHost(hostId);
            if (host == null)
            {
                error = (byte)NetworkError.WrongHost;
                return false;
            }
            if (s_BroadcastTimer != null)
            {
                Debug.LogError("Broadcast discovery has been already started");
                error = (byte)NetworkError.WrongOperation;
                return false;
            }
            if (size < 0 || size > s_ReceiveBuffer.Length - k_HeaderSize || (size > 0 && (buffer == null || buffer.Length < size)))
            {
                error = (byte)NetworkError.MessageToLong;
                return false;
            }
            byte[] datagram = new byte[k_HeaderSize + size];
            Array.Copy(k_Magic, datagram, 4);
            BitConverter.TryWriteBytes(new Span<byte>(datagram, 4, 4), key);
            BitConverter.TryWriteBytes(new Span<byte>(datagram, 8, 4), version);
            BitConverter.TryWriteBytes(new Span<byte>(datagram, 12, 4), subversion);
            if (size > 0) Array.Copy(buffer, 0, datagram, k_HeaderSize, size);
            var target = new IPEndPoint(IPAddress.Loopback, broadcastPort);
            Socket socket = host.socket;
            TimerCallback send = _ =>
            {
                try
                {
                    socket.SendTo(datagram, target);
                }
                catch (Exception)
                {
                    // nobody listening or the socket closed: a broadcast is fire-and-forget
                }
            };
            // The first broadcast goes out at once, the next ones each interval.
            send(null);
            s_BroadcastTimer = new Timer(send, null, Math.Max(timeout, 1), Math.Max(timeout, 1));
            error = (byte)NetworkError.Ok;
            return true;
        }

        public static void StopBroadcastDiscovery()
        {
            if (s_BroadcastTimer == null) return;
            s_BroadcastTimer.Dispose();
            s_BroadcastTimer = null;
        }

        public static void SetBroadcastCredentials(int hostId, int key, int version, int subversion, out byte error)
        {
            Host host = GetHost(hostId);
            if (host == null)
            {
                error = (byte)NetworkError.WrongHost;
                return;
            }
            host.hasCredentials = true;
            host.key = key;
            host.version = version;
            host.subversion = subversion;
            error = (byte)NetworkError.Ok;
        }

        /// <summary>Polls every host without blocking. Broadcasts matching a host's credentials come back as
        /// BroadcastEvent; their sender and message are then read with GetBroadcastConnectionInfo/Message.</summary>
        public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            connectionId = 0;
            channelId = 0;
            receivedSize = 0;
            error = (byte)NetworkError.Ok;
            KeyValuePair<int, Host>[] hosts;
            lock (s_Hosts)
            {
                hosts = new KeyValuePair<int, Host>[s_Hosts.Count];
                ((ICollection<KeyValuePair<int, Host>>)s_Hosts).CopyTo(hosts, 0);
            }
            // Only credential-matching broadcasts produce an event; connect, data and disconnect
            // events never arise, unlike Unity's Receive. Datagrams that reach a host before
            // SetBroadcastCredentials are read and dropped.
            foreach (var pair in hosts)
            {
                Host host = pair.Value;
                while (host.socket.Available > 0)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int n;
                    try
                    {
                        n = host.socket.ReceiveFrom(s_ReceiveBuffer, ref from);
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    if (!host.hasCredentials || n < k_HeaderSize) continue;
                    if (s_ReceiveBuffer[0] != k_Magic[0] || s_ReceiveBuffer[1] != k_Magic[1] || s_ReceiveBuffer[2] != k_Magic[2] || s_ReceiveBuffer[3] != k_Magic[3]) continue;
                    int key = BitConverter.ToInt32(s_ReceiveBuffer, 4);
                    int version = BitConverter.ToInt32(s_ReceiveBuffer, 8);
                    int subversion = BitConverter.ToInt32(s_ReceiveBuffer, 12);
                    if (key != host.key || version != host.version || subversion != host.subversion) continue;
                    var ep = (IPEndPoint)from;
                    host.lastAddress = ep.Address.ToString();
                    host.lastPort = ep.Port;
                    host.lastMessage = new byte[n - k_HeaderSize];
                    Array.Copy(s_ReceiveBuffer, k_HeaderSize, host.lastMessage, 0, host.lastMessage.Length);
                    hostId = pair.Key;
                    return NetworkEventType.BroadcastEvent;
                }
            }
            hostId = -1;
            return NetworkEventType.Nothing;
        }

        /// <summary>The host holding the last broadcast received, or null with the error saying why.</summary>
        static Host LastBroadcast(int hostId, out byte error)
        {
            Host host = GetHost(hostId);
            error = (byte)(host == null ? NetworkError.WrongHost : host.lastMessage == null ? NetworkError.WrongOperation : NetworkError.Ok);
            return error == (byte)NetworkError.Ok ? host : null;
        }

        public static void GetBroadcastConnectionInfo(int hostId, out string address, out int port, out byte error)
        {
            Host host = LastBroadcast(hostId, out error);
            address = host != null ? host.lastAddress : null;
            port = host != null ? host.lastPort : 0;
        }

        public static void GetBroadcastConnectionMessage(int hostId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            Host host = LastBroadcast(hostId, out error);
            receivedSize = host != null ? host.lastMessage.Length : 0;
            if (host == null) return;
            if (buffer == null || bufferSize < receivedSize || buffer.Length < receivedSize)
            {
                error = (byte)NetworkError.MessageToLong;
                return;
            }
            Array.Copy(host.lastMessage, buffer, receivedSize);
        }
    }

    /// <summary>Unity's high-level LAN discovery component. Only Initialize is used here; it never starts
    /// broadcasting or listening by itself, so it stays neither running nor a client.</summary>
    public class NetworkDiscovery : MonoBehaviour
    {
        bool m_Running;
        bool m_IsClient;

        public bool running { get { return m_Running; } }
        public bool isClient { get { return m_IsClient; } }

        public bool Initialize()
        {
            // This always returns true, whereas Unity's NetworkDiscovery.Initialize rejects
            // broadcast data that is too long and returns false.
            NetworkTransport.Init();
            return true;
        }

        public virtual void OnReceivedBroadcast(string fromAddress, string data)
        {
        }
    }
}
