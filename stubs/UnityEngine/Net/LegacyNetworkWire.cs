// Stand-in for the connections under Unity's legacy networking (RakNet): TCP on the loopback address between the processes of this machine, with the server passing clients' messages on and keeping the buffered ones for later peers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The server listens on 127.0.0.1; each client holds one connection to it. A message is a length, then a kind
    /// byte and its fields. A background thread per connection only queues what arrives; the frame loop handles it
    /// (Poll, at the start of each frame). Clients talk to the server only: the server runs what is meant for it and
    /// passes the rest on to the other clients.
    /// </summary>
    internal static class Wire
    {
        const byte k_Welcome = 1, k_RPC = 2, k_Instantiate = 3, k_Destroy = 4, k_State = 5;
        /// <summary>RPC targets other than one player number.</summary>
        internal const int k_Others = -1, k_AllBuffered = -2;

        internal sealed class Peer
        {
            internal int index;
            internal TcpClient tcp;
            internal string address;
            /// <summary>A client's connection to its server: the server has given this peer its player number.</summary>
            internal bool joined;

            internal void Send(byte[] message)
            {
                try
                {
                    NetworkStream stream = tcp.GetStream();
                    stream.Write(BitConverter.GetBytes(message.Length), 0, 4);
                    stream.Write(message, 0, message.Length);
                }
                catch (Exception)
                {
                    // the connection is closing: its reader reports it
                }
            }
        }

        /// <summary>What the server sends each peer that joins later: Network.Instantiate and AllBuffered calls.</summary>
        internal sealed class Buffered
        {
            internal int sender;
            internal NetworkViewID[] views;
            internal byte[] message;
        }

        static TcpListener s_Listener;
        static readonly List<Peer> s_Clients = new List<Peer>();
        /// <summary>A client's connection to its server.</summary>
        internal static Peer s_Server;
        static int s_LastPlayer;
        static readonly List<Buffered> s_Buffer = new List<Buffered>();
        static readonly Queue<KeyValuePair<Peer, byte[]>> s_Inbox = new Queue<KeyValuePair<Peer, byte[]>>();
        static bool s_LevelLoaded;

        internal static void Listen(int port)
        {
            // The listener binds only the loopback address, so only processes on this machine can
            // join, unlike Unity's legacy server, which accepts clients from other machines.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            s_Listener = listener;
        }

        internal static bool Connect(string[] hosts, int port)
        {
            foreach (string host in hosts)
            {
                IPAddress address;
                if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)) address = IPAddress.Loopback;
                else if (!IPAddress.TryParse(host ?? "", out address) || !IPAddress.IsLoopback(address)) continue;
                var tcp = new TcpClient(address.AddressFamily);
                try
                {
                    // The TCP connect blocks the calling frame until it succeeds or fails, while
                    // Unity's legacy Network.Connect returns at once and reports the outcome later
                    // through OnConnectedToServer or OnFailedToConnect.
                    tcp.Connect(address, port);
                }
                catch (SocketException)
                {
                    tcp.Close();
                    continue;
                }
                s_Server = Open(tcp, 0);
                return true;
            }
            return false;
        }

        static Peer Open(TcpClient tcp, int index)
        {
            // Every message, state updates included, travels over this one ordered TCP stream, so
            // nothing is dropped or reordered, unlike Unity's RakNet over UDP, where unreliable
            // state sync can lose packets.
            tcp.NoDelay = true;
            var peer = new Peer { tcp = tcp, index = index, address = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString() };
            new Thread(() => Read(peer)) { IsBackground = true, Name = "Network peer " + index }.Start();
            return peer;
        }

        /// <summary>The background thread of a connection: queues each message, then null when the connection ends.</summary>
        static void Read(Peer peer)
        {
            try
            {
                var reader = new BinaryReader(peer.tcp.GetStream());
                while (true)
                {
                    int length = reader.ReadInt32();
                    byte[] message = reader.ReadBytes(length);
                    if (message.Length < length) break;
                    lock (s_Inbox) s_Inbox.Enqueue(new KeyValuePair<Peer, byte[]>(peer, message));
                }
            }
            catch (Exception)
            {
                // closed here or by the other end
            }
            lock (s_Inbox) s_Inbox.Enqueue(new KeyValuePair<Peer, byte[]>(peer, null));
        }

        internal static void Close()
        {
            if (s_Listener != null) s_Listener.Stop();
            s_Listener = null;
            foreach (Peer peer in s_Clients) peer.tcp.Close();
            s_Clients.Clear();
            if (s_Server != null) s_Server.tcp.Close();
            s_Server = null;
            s_Buffer.Clear();
            s_LastPlayer = 0;
            lock (s_Inbox) s_Inbox.Clear();
        }

        internal static void CloseConnection(int index)
        {
            Peer peer = s_Clients.Find(p => p.index == index);
            if (peer != null) Closed(peer);
        }

        internal static NetworkPlayer[] Connections()
        {
            if (s_Server != null) return s_Server.joined ? new[] { new NetworkPlayer(0) } : new NetworkPlayer[0];
            return s_Clients.ConvertAll(p => new NetworkPlayer(p.index)).ToArray();
        }

        internal static string AddressOf(int index)
        {
            Peer peer = s_Server != null ? (index == 0 ? s_Server : null) : s_Clients.Find(p => p.index == index);
            return peer != null ? peer.address : "";
        }

        /// <summary>A level loaded while messages were handled: the rest wait for the next frame, when its objects are
        /// awake and the objects of the level before are gone.</summary>
        internal static void LevelLoaded()
        {
            s_LevelLoaded = true;
        }

        /// <summary>At the start of each frame: accepts new clients, then handles what arrived, in order.</summary>
        internal static void Poll()
        {
            s_LevelLoaded = false;
            while (s_Listener != null && s_Listener.Pending()) Accept(s_Listener.AcceptTcpClient());
            while (!s_LevelLoaded)
            {
                KeyValuePair<Peer, byte[]> item;
                lock (s_Inbox)
                {
                    if (s_Inbox.Count == 0) return;
                    item = s_Inbox.Dequeue();
                }
                if (item.Key != s_Server && !s_Clients.Contains(item.Key)) continue; // closed here already
                if (item.Value == null) Closed(item.Key);
                else Handle(item.Key, item.Value);
            }
        }

        /// <summary>The new client gets its number, then what was buffered; then the scripts hear of it.</summary>
        static void Accept(TcpClient tcp)
        {
            Peer peer = Open(tcp, ++s_LastPlayer);
            s_Clients.Add(peer);
            peer.Send(Message(k_Welcome, w => w.Write(peer.index)));
            foreach (Buffered b in s_Buffer) peer.Send(b.message);
            MasterServer.CountPlayers();
            NetEvents.SendToAll("OnPlayerConnected", new NetworkPlayer(peer.index));
        }

        static void Closed(Peer peer)
        {
            peer.tcp.Close();
            if (peer == s_Server)
            {
                s_Server = null;
                Network.s_Player = 0;
                if (peer.joined) NetEvents.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
                else NetEvents.SendToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
                return;
            }
            s_Clients.Remove(peer);
            MasterServer.CountPlayers();
            NetEvents.SendToAll("OnPlayerDisconnected", new NetworkPlayer(peer.index));
        }

        static void Handle(Peer from, byte[] message)
        {
            var r = new BinaryReader(new MemoryStream(message));
            bool server = Network.isServer;
            switch (r.ReadByte())
            {
                case k_Welcome:
                    Network.s_Player = r.ReadInt32();
                    from.joined = true;
                    NetEvents.SendToAll("OnConnectedToServer", null);
                    break;
                case k_RPC:
                {
                    NetworkViewID id = ReadID(r);
                    string name = r.ReadString();
                    int target = r.ReadInt32();
                    var args = new object[r.ReadInt32()];
                    for (int i = 0; i < args.Length; i++) args[i] = Read(r);
                    if (server) Pass(message, from.index, target, target == k_AllBuffered ? new[] { id } : null);
                    if (server && target > 0) break;
                    NetworkView view = NetworkView.Find(id);
                    if (view) view.Call(name, args);
                    else Debug.LogWarning("Could not run RPC " + name + ": no view " + id + " here");
                    break;
                }
                case k_Instantiate:
                {
                    string prefab = r.ReadString();
                    Vector3 position = ReadVector(r);
                    Quaternion rotation = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    int group = r.ReadInt32();
                    var ids = new NetworkViewID[r.ReadInt32()];
                    for (int i = 0; i < ids.Length; i++) ids[i] = ReadID(r);
                    if (server) Pass(message, from.index, k_Others, ids);
                    Network.Spawn(prefab, position, rotation, group, ids);
                    break;
                }
                case k_Destroy:
                {
                    NetworkViewID id = ReadID(r);
                    if (server) Pass(message, from.index, k_Others, null);
                    Unbuffer(b => Array.IndexOf(b.views, id) >= 0);
                    NetworkView view = NetworkView.Find(id);
                    if (view) Object.Destroy(view.gameObject);
                    break;
                }
                case k_State:
                {
                    NetworkViewID id = ReadID(r);
                    var values = new List<object>();
                    for (int i = r.ReadInt32(); i > 0; i--) values.Add(Read(r));
                    if (server) Pass(message, from.index, k_Others, null);
                    Network.ReadState(id, values);
                    break;
                }
            }
        }

        /// <summary>Sends a message on: a client's to its server; the server's to each client the target names (a player
        /// number, or every one below 0) but the one it came from. The server keeps it for later peers when given views.</summary>
        static void Pass(byte[] message, int from, int target, NetworkViewID[] buffered)
        {
            if (s_Server != null)
            {
                s_Server.Send(message);
                return;
            }
            foreach (Peer peer in s_Clients)
                if (peer.index != from && (target < 0 || peer.index == target)) peer.Send(message);
            if (buffered != null) s_Buffer.Add(new Buffered { sender = from, views = buffered, message = message });
        }

        internal static void Unbuffer(Predicate<Buffered> match)
        {
            s_Buffer.RemoveAll(match);
        }

        internal static void SendRPC(NetworkViewID id, string name, int target, object[] args)
        {
            Pass(Message(k_RPC, w =>
            {
                Write(w, id);
                w.Write(name);
                w.Write(target);
                w.Write(args.Length);
                foreach (object arg in args) Write(w, arg);
            }), Network.s_Player, target, target == k_AllBuffered ? new[] { id } : null);
        }

        internal static void SendInstantiate(string prefab, Vector3 position, Quaternion rotation, int group, NetworkViewID[] ids)
        {
            Pass(Message(k_Instantiate, w =>
            {
                w.Write(prefab);
                Write(w, position);
                w.Write(rotation.x); w.Write(rotation.y); w.Write(rotation.z); w.Write(rotation.w);
                w.Write(group);
                w.Write(ids.Length);
                foreach (NetworkViewID id in ids) Write(w, id);
            }), Network.s_Player, k_Others, ids);
        }

        internal static void SendDestroy(NetworkViewID id)
        {
            Unbuffer(b => Array.IndexOf(b.views, id) >= 0);
            if (Network.isServer || Network.isClient) Pass(Message(k_Destroy, w => Write(w, id)), Network.s_Player, k_Others, null);
        }

        internal static void SendState(NetworkViewID id, List<object> values)
        {
            Pass(Message(k_State, w =>
            {
                Write(w, id);
                w.Write(values.Count);
                foreach (object v in values) Write(w, v);
            }), Network.s_Player, k_Others, null);
        }

        static byte[] Message(byte kind, Action<BinaryWriter> fields)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(kind);
            fields(w);
            w.Flush();
            return stream.ToArray();
        }

        // ---- values: the types the game's RPCs and BitStreams carry ----

        static void Write(BinaryWriter w, NetworkViewID id)
        {
            w.Write(id.a); w.Write(id.b); w.Write(id.c);
        }

        static NetworkViewID ReadID(BinaryReader r)
        {
            return new NetworkViewID(r.ReadInt32(), r.ReadInt32(), r.ReadInt32());
        }

        static void Write(BinaryWriter w, Vector3 v)
        {
            w.Write(v.x); w.Write(v.y); w.Write(v.z);
        }

        static Vector3 ReadVector(BinaryReader r)
        {
            return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        }

        static void Write(BinaryWriter w, object value)
        {
            switch (value)
            {
                case null: w.Write((byte)0); break;
                case string s: w.Write((byte)1); w.Write(s); break;
                case int i: w.Write((byte)2); w.Write(i); break;
                case float f: w.Write((byte)3); w.Write(f); break;
                case bool b: w.Write((byte)4); w.Write(b); break;
                case Vector3 v: w.Write((byte)5); Write(w, v); break;
                case Quaternion q: w.Write((byte)6); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); break;
                case NetworkViewID id: w.Write((byte)7); Write(w, id); break;
                case NetworkPlayer p: w.Write((byte)8); w.Write(p.index); break;
                case byte[] bytes: w.Write((byte)9); w.Write(bytes.Length); w.Write(bytes); break;
                case float[] floats: w.Write((byte)10); w.Write(floats.Length); foreach (float f in floats) w.Write(f); break;
                case Vector3[] vectors: w.Write((byte)11); w.Write(vectors.Length); foreach (Vector3 v in vectors) Write(w, v); break;
                default: throw new ArgumentException("The network sends no value of type " + value.GetType());
            }
        }

        static object Read(BinaryReader r)
        {
            switch (r.ReadByte())
            {
                case 1: return r.ReadString();
                case 2: return r.ReadInt32();
                case 3: return r.ReadSingle();
                case 4: return r.ReadBoolean();
                case 5: return ReadVector(r);
                case 6: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 7: return ReadID(r);
                case 8: return new NetworkPlayer(r.ReadInt32());
                case 9: return r.ReadBytes(r.ReadInt32());
                case 10:
                {
                    var floats = new float[r.ReadInt32()];
                    for (int i = 0; i < floats.Length; i++) floats[i] = r.ReadSingle();
                    return floats;
                }
                case 11:
                {
                    var vectors = new Vector3[r.ReadInt32()];
                    for (int i = 0; i < vectors.Length; i++) vectors[i] = ReadVector(r);
                    return vectors;
                }
                default: return null;
            }
        }
    }

    /// <summary>Delivers network messages to every script, now or at the start of the next frame.</summary>
    internal static class NetEvents
    {
        static readonly List<Action> s_Pending = new List<Action>();

        // Runs when the engine assembly loads.
#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void HookFrameLoop()
        {
            Engine.BeforeUpdate += Deliver;
            Engine.AfterFrame += Network.SendState;
            SceneManager.sceneLoaded += (scene, mode) => Wire.LevelLoaded();
            // A fresh start of the player has no connection and no messages on the way.
            Engine.Resetting += () => { s_Pending.Clear(); Network.Forget(); };
        }
#pragma warning restore CA2255

        static void Deliver()
        {
            Action[] due = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (Action a in due) a();
            Wire.Poll();
        }

        internal static void NextFrame(Action action)
        {
            s_Pending.Add(action);
        }

        internal static void SendToAllNextFrame(string message, object value)
        {
            NextFrame(() => SendToAll(message, value));
        }

        internal static void SendToAll(string message, object value)
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                Messages.Send(go, message, value);
            }
        }
    }
}
