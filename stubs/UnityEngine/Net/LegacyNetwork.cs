// Stand-in for Unity's legacy (RakNet) networking: Network, NetworkView, NetworkViewID, NetworkPlayer, NetworkMessageInfo, RPC, BitStream, MasterServer (plain, in one process: no other peer ever joins).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum RPCMode { Server = 0, Others = 1, AllBuffered = 6 }

    public enum NetworkStateSynchronization { Off = 0, ReliableDeltaCompressed = 1, Unreliable = 2 }

    public enum NetworkDisconnection { Disconnected = 19 }

    public enum NetworkConnectionError
    {
        NoError = 0,
        ConnectionFailed = 15,
        AlreadyConnectedToServer = 16,
        EmptyConnectTarget = -4,
    }

    public enum MasterServerEvent
    {
        RegistrationFailedNoServer = 2,
        RegistrationSucceeded = 3,
        HostListReceived = 4,
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RPC : Attribute
    {
    }

    /// <summary>A peer. Index 0 is this process (the server once InitializeServer ran); no other peer exists here.</summary>
    public struct NetworkPlayer : IEquatable<NetworkPlayer>
    {
        internal int index;

        internal NetworkPlayer(int index)
        {
            this.index = index;
        }

        public string ipAddress { get { return index == Network.s_LocalIndex ? "127.0.0.1" : ""; } }

        public bool Equals(NetworkPlayer other) { return index == other.index; }
        public override bool Equals(object other) { return other is NetworkPlayer && Equals((NetworkPlayer)other); }
        public override int GetHashCode() { return index.GetHashCode(); }
        public static bool operator ==(NetworkPlayer lhs, NetworkPlayer rhs) { return lhs.index == rhs.index; }
        public static bool operator !=(NetworkPlayer lhs, NetworkPlayer rhs) { return lhs.index != rhs.index; }
        public override string ToString() { return index.ToString(); }
    }

    /// <summary>Identifies a NetworkView: a = id number, b = owner's player index, c = level prefix when allocated.</summary>
    public struct NetworkViewID : IEquatable<NetworkViewID>
    {
        internal int a;
        internal int b;
        internal int c;

        internal NetworkViewID(int a, int b, int c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }

        public NetworkPlayer owner { get { return new NetworkPlayer(b); } }
        public bool isMine { get { return owner == Network.player; } }

        public bool Equals(NetworkViewID other) { return a == other.a && b == other.b && c == other.c; }
        public override bool Equals(object other) { return other is NetworkViewID && Equals((NetworkViewID)other); }
        public override int GetHashCode() { return a ^ (b << 16) ^ (c << 24); }
        public static bool operator ==(NetworkViewID lhs, NetworkViewID rhs) { return lhs.Equals(rhs); }
        public static bool operator !=(NetworkViewID lhs, NetworkViewID rhs) { return !lhs.Equals(rhs); }
        public override string ToString() { return a == 0 ? "Unassigned" : "AllocatedID: " + a; }
    }

    public struct NetworkMessageInfo
    {
        internal double m_TimeStamp;

        public double timestamp { get { return m_TimeStamp; } }
    }

    /// <summary>The values a NetworkView synchronises: written in order, read back in the same order.</summary>
    public sealed class BitStream
    {
        readonly List<object> m_Values;
        readonly bool m_Writing;
        int m_ReadPos;

        internal BitStream()
        {
            m_Values = new List<object>();
            m_Writing = true;
        }

        BitStream(List<object> values)
        {
            m_Values = values;
            m_Writing = false;
        }

        /// <summary>A reading stream over what this stream has written.</summary>
        internal BitStream ReadBack() { return new BitStream(m_Values); }

        public bool isWriting { get { return m_Writing; } }
        public bool isReading { get { return !m_Writing; } }

        void Serialize<T>(ref T value)
        {
            if (m_Writing)
            {
                m_Values.Add(value);
            }
            else if (m_ReadPos < m_Values.Count)
            {
                value = (T)m_Values[m_ReadPos++];
            }
            else
            {
                Debug.LogError("BitStream: reading past the end of the written values");
            }
        }

        public void Serialize(ref bool value) { Serialize<bool>(ref value); }
        public void Serialize(ref int value) { Serialize<int>(ref value); }
        public void Serialize(ref float value) { Serialize<float>(ref value); }
        public void Serialize(ref Vector3 value) { Serialize<Vector3>(ref value); }
        public void Serialize(ref Quaternion value) { Serialize<Quaternion>(ref value); }
    }

    public sealed partial class NetworkView : Behaviour
    {
        NetworkViewID m_ViewID;
        bool m_ViewIDSet;
        Component m_Observed;
        NetworkStateSynchronization m_StateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
        int m_Group;

        /// <summary>A view built with its scene gets a scene id owned by the server when first asked.</summary>
        public NetworkViewID viewID
        {
            get
            {
                if (!m_ViewIDSet)
                {
                    m_ViewID = Network.AllocateViewID();
                    m_ViewIDSet = true;
                }
                return m_ViewID;
            }
            set
            {
                m_ViewID = value;
                m_ViewIDSet = true;
            }
        }

        public Component observed { get { return m_Observed; } set { m_Observed = value; } }
        public NetworkStateSynchronization stateSynchronization { get { return m_StateSynchronization; } set { m_StateSynchronization = value; } }
        public int group { get { return m_Group; } set { m_Group = value; } }
        public NetworkPlayer owner { get { return viewID.owner; } }
        public bool isMine { get { return viewID.isMine; } }

        public static NetworkView Find(NetworkViewID viewID)
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed) continue;
                foreach (Component c in go.m_Components)
                {
                    NetworkView view = c as NetworkView;
                    if (view != null && !view.m_Destroyed && view.viewID == viewID) return view;
                }
            }
            return null;
        }

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            bool self;
            switch (mode)
            {
                case RPCMode.Server: self = Network.isServer; break;
                case RPCMode.Others: self = false; break;
                default: self = true; break;
            }
            Send(name, self, args);
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            Send(name, target == Network.player, args);
        }

        void Send(string name, bool toSelf, object[] args)
        {
            if (!Network.isServer && !Network.isClient)
            {
                Debug.LogError("Can't send RPC function since no connection was started.");
                return;
            }
            if (!toSelf) return; // every other peer the mode names: none exists in this process
            if (args == null) args = new object[0];
            var info = new NetworkMessageInfo { m_TimeStamp = Network.time };
            bool found = false;
            foreach (Component c in m_GameObject.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                MethodInfo m = FindRPC(mb.GetType(), name, args);
                if (m == null) continue;
                found = true;
                object[] call = Convert(m.GetParameters(), args, info);
                if (call == null)
                {
                    Debug.LogError("Sending RPC '" + name + "' failed because the number or type of parameters does not match the function.");
                    continue;
                }
                try
                {
                    m.Invoke(mb, call);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
            if (!found)
            {
                Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + m_GameObject.name + "'");
            }
        }

        static MethodInfo FindRPC(Type type, string name, object[] args)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || !m.IsDefined(typeof(RPC), true)) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    bool withInfo = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(NetworkMessageInfo);
                    if (ps.Length == args.Length || (withInfo && ps.Length == args.Length + 1)) return m;
                }
            }
            return null;
        }

        static object[] Convert(ParameterInfo[] ps, object[] args, NetworkMessageInfo info)
        {
            var call = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (i == args.Length)
                {
                    call[i] = info;
                    continue;
                }
                object v = args[i];
                if (v == null)
                {
                    if (pt.IsValueType) return null;
                    call[i] = null;
                }
                else if (pt.IsInstanceOfType(v))
                {
                    call[i] = v is Array ? ((Array)v).Clone() : v; // the receiver gets its own copy, as from the wire
                }
                else if (pt.IsEnum && v is IConvertible)
                {
                    call[i] = Enum.ToObject(pt, v);
                }
                else if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(pt))
                {
                    try { call[i] = System.Convert.ChangeType(v, pt); }
                    catch (Exception) { return null; }
                }
                else
                {
                    return null;
                }
            }
            return call;
        }
    }

    /// <summary>Legacy networking. This process is the only peer: it can be the server; no client ever connects to it
    /// and no connect attempt finds a server.</summary>
    public static class Network
    {
        internal const int s_LocalIndex = 0;
        static bool s_Server;
        static bool s_Client;
        static int s_LevelPrefix;
        internal static int s_ListenPort;
        internal static int s_MaxConnections;
        static int s_LastViewID;
        static float s_SendRate = 15f;

        public static bool isServer { get { return s_Server; } }
        public static bool isClient { get { return s_Client; } }
        public static NetworkPlayer player { get { return new NetworkPlayer(s_LocalIndex); } }
        public static NetworkPlayer[] connections { get { return new NetworkPlayer[0]; } }
        public static double time { get { return Time.realtimeSinceStartup; } }
        public static float sendRate { get { return s_SendRate; } set { s_SendRate = value; } }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (s_Server || s_Client)
            {
                Debug.LogError("Failed to initialize network interface: a server or client is already running.");
                return NetworkConnectionError.AlreadyConnectedToServer;
            }
            s_Server = true;
            s_ListenPort = listenPort;
            s_MaxConnections = connections;
            NetEvents.SendToAll("OnServerInitialized", null);
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(string IP, int remotePort)
        {
            return Connect(new[] { IP }, remotePort);
        }

        public static NetworkConnectionError Connect(string[] IPs, int remotePort)
        {
            if (s_Server || s_Client)
            {
                Debug.LogError("Failed to connect: a server or client is already running.");
                return NetworkConnectionError.AlreadyConnectedToServer;
            }
            if (IPs == null || IPs.Length == 0 || Array.TrueForAll(IPs, string.IsNullOrEmpty))
            {
                return NetworkConnectionError.EmptyConnectTarget;
            }
            // No server in this process answers: the attempt fails on the next frame.
            Debug.Log("Network.Connect: no server in this process answers " + string.Join(", ", IPs) + ":" + remotePort);
            NetEvents.SendToAllNextFrame("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect()
        {
            Disconnect(200);
        }

        public static void Disconnect(int timeout)
        {
            if (!s_Server && !s_Client) return;
            s_Server = false;
            s_Client = false;
            NetEvents.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
            // No peer is ever connected to this process.
        }

        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            if (!s_Server && !s_Client)
            {
                Debug.LogError("Failed Network.Instantiate because we are not connected.");
                return null;
            }
            Object clone = Object.Instantiate(prefab, position, rotation);
            GameObject go = clone as GameObject ?? (clone as Component)?.gameObject;
            if (go != null)
            {
                foreach (NetworkView view in go.GetComponentsInChildren<NetworkView>(true))
                {
                    view.viewID = AllocateViewID();
                    view.group = group;
                }
            }
            return clone;
        }

        public static void Destroy(GameObject gameObject)
        {
            if (gameObject) Object.Destroy(gameObject);
        }

        public static void Destroy(NetworkViewID viewID)
        {
            NetworkView view = NetworkView.Find(viewID);
            if (view) Object.Destroy(view.gameObject);
        }

        public static void DestroyPlayerObjects(NetworkPlayer playerID)
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed) continue;
                foreach (Component c in go.m_Components)
                {
                    NetworkView view = c as NetworkView;
                    if (view != null && !view.m_Destroyed && view.owner == playerID)
                    {
                        Object.Destroy(go);
                        break;
                    }
                }
            }
        }

        public static void RemoveRPCs(NetworkViewID viewID)
        {
            // Buffered RPCs are kept for peers that join later; none joins this process, so nothing is kept.
        }

        public static void RemoveRPCs(NetworkPlayer playerID)
        {
            // As above: no buffer exists.
        }

        public static void SetLevelPrefix(int prefix)
        {
            s_LevelPrefix = prefix;
        }

        public static void SetReceivingEnabled(NetworkPlayer player, int group, bool enabled)
        {
            // Only messages from other peers are affected; there are none.
        }

        public static NetworkViewID AllocateViewID()
        {
            return new NetworkViewID(++s_LastViewID, s_LocalIndex, s_LevelPrefix);
        }

        public static int GetLastPing(NetworkPlayer player)
        {
            return player == Network.player ? 0 : -1;
        }

        public static int GetAveragePing(NetworkPlayer player)
        {
            return player == Network.player ? 0 : -1;
        }

        internal static void Forget()
        {
            s_Server = false;
            s_Client = false;
            s_LevelPrefix = 0;
            s_NextSend = 0;
        }

        static double s_NextSend;

        /// <summary>Each send interval while connected, the script each enabled, synchronising view observes
        /// writes its state to a BitStream, and what it wrote is read back as a receiving peer reads it.</summary>
        internal static void SendState()
        {
            if ((!s_Server && !s_Client) || time + 1e-4 < s_NextSend) return; // 1e-4: the frame clock's float rounding
            s_NextSend = time + 1.0 / s_SendRate;
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    NetworkView view = c as NetworkView;
                    MonoBehaviour script = view != null && view.enabled && view.stateSynchronization != NetworkStateSynchronization.Off ? view.observed as MonoBehaviour : null;
                    if (script == null || script.m_Destroyed) continue;
                    MethodInfo serialize = Array.Find(Messages.Find(script.GetType(), "OnSerializeNetworkView"), m => m.GetParameters().Length == 2);
                    if (serialize == null) continue;
                    var info = new NetworkMessageInfo { m_TimeStamp = time };
                    var stream = new BitStream();
                    try
                    {
                        serialize.Invoke(script, new object[] { stream, info });
                        serialize.Invoke(script, new object[] { stream.ReadBack(), info });
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                }
            }
        }

        public static bool HavePublicAddress()
        {
            // This stand-in only uses the loopback address.
            return false;
        }
    }

    public sealed class HostData
    {
        public string gameType = "";
        public string gameName = "";
        public int connectedPlayers;
        public int playerLimit;
        public string[] ip = new string[0];
        public int port;
        public string comment = "";
    }

    /// <summary>The master server, kept in this process's memory.</summary>
    public static class MasterServer
    {
        static readonly List<HostData> s_Registered = new List<HostData>();
        static HostData s_Mine;
        static HostData[] s_Received = new HostData[0];

        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
            if (!Network.isServer)
            {
                Debug.LogError("It's not possible to register a host until it is running as a server.");
                return;
            }
            if (s_Mine != null) s_Registered.Remove(s_Mine);
            s_Mine = new HostData
            {
                gameType = gameTypeName ?? "",
                gameName = gameName ?? "",
                comment = comment ?? "",
                ip = new[] { Network.player.ipAddress },
                port = Network.s_ListenPort,
                playerLimit = Network.s_MaxConnections,
                connectedPlayers = Network.connections.Length + 1,
            };
            s_Registered.Add(s_Mine);
            NetEvents.SendToAllNextFrame("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded);
        }

        public static void UnregisterHost()
        {
            if (s_Mine != null) s_Registered.Remove(s_Mine);
            s_Mine = null;
        }

        public static void RequestHostList(string gameTypeName)
        {
            var list = s_Registered.FindAll(h => h.gameType == gameTypeName);
            NetEvents.NextFrame(() =>
            {
                s_Received = list.ToArray();
                NetEvents.SendToAll("OnMasterServerEvent", MasterServerEvent.HostListReceived);
            });
        }

        public static HostData[] PollHostList()
        {
            return (HostData[])s_Received.Clone();
        }

        public static void ClearHostList()
        {
            s_Received = new HostData[0];
        }
    }

    /// <summary>Delivers network messages to every script, now or at the start of the next frame.</summary>
    internal static class NetEvents
    {
        static readonly List<Action> s_Pending = new List<Action>();

        static NetEvents()
        {
            Engine.BeforeUpdate += Deliver;
            Engine.AfterFrame += Network.SendState;
            // A fresh start of the player is neither server nor client and has no messages on the way.
            Engine.Resetting += () => { s_Pending.Clear(); Network.Forget(); };
        }

        static void Deliver()
        {
            if (s_Pending.Count == 0) return;
            Action[] due = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (Action a in due) a();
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
