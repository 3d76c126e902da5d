// Stand-in for Unity's legacy (RakNet) networking: Network, NetworkView, NetworkViewID, NetworkPlayer, NetworkMessageInfo, RPC, BitStream, MasterServer (between the processes of this machine: TCP on the loopback address, see LegacyNetworkWire.cs).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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
        CreateSocketOrThreadFailure = -2,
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

    /// <summary>A peer, by its player number: the server is 0, each client the number the server gave it.</summary>
    public struct NetworkPlayer : IEquatable<NetworkPlayer>
    {
        internal int index;

        internal NetworkPlayer(int index)
        {
            this.index = index;
        }

        /// <summary>This peer's own address is the loopback address; a connected peer's is the address its connection comes from.</summary>
        public string ipAddress { get { return index == Network.s_Player ? "127.0.0.1" : Wire.AddressOf(index); } }

        public bool Equals(NetworkPlayer other) { return index == other.index; }
        public override bool Equals(object other) { return other is NetworkPlayer && Equals((NetworkPlayer)other); }
        public override int GetHashCode() { return index.GetHashCode(); }
        public static bool operator ==(NetworkPlayer lhs, NetworkPlayer rhs) { return lhs.index == rhs.index; }
        public static bool operator !=(NetworkPlayer lhs, NetworkPlayer rhs) { return lhs.index != rhs.index; }
        public override string ToString() { return index.ToString(); }
    }

    /// <summary>Identifies a NetworkView: a = id number (below 0 for a scene view), b = owner's player number, c = level prefix when allocated.</summary>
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
        public override string ToString() { return a == 0 ? "Unassigned" : a < 0 ? "SceneID: " + (a & int.MaxValue) : "AllocatedID: " + a; }
    }

    public struct NetworkMessageInfo
    {
        internal double m_TimeStamp;

        public double timestamp { get { return m_TimeStamp; } }
    }

    /// <summary>The values a NetworkView synchronises: written in order, read back in the same order on the other peers.</summary>
    public sealed class BitStream
    {
        internal readonly List<object> m_Values;
        readonly bool m_Writing;
        int m_ReadPos;

        internal BitStream()
        {
            m_Values = new List<object>();
            m_Writing = true;
        }

        /// <summary>A reading stream over the values another peer wrote.</summary>
        internal BitStream(List<object> values)
        {
            m_Values = values;
            m_Writing = false;
        }

        public bool isWriting { get { return m_Writing; } }
        public bool isReading { get { return !m_Writing; } }

        void Serialize<T>(ref T value)
        {
            if (m_Writing)
            {
                m_Values.Add(value);
            }
            else if (m_ReadPos < m_Values.Count && m_Values[m_ReadPos] is T)
            {
                value = (T)m_Values[m_ReadPos++];
            }
            else
            {
                Debug.LogError("BitStream: reading past the end of the written values, or a value of another type");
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
        internal NetworkViewID m_ViewID;
        bool m_ViewIDSet;
        Component m_Observed;
        NetworkStateSynchronization m_StateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
        int m_Group;

        /// <summary>A view built with its scene is known by its object's place in the scene, the same in every process
        /// that builds the scene, and belongs to the server. Network.Instantiate sets the id of the views it makes.</summary>
        public NetworkViewID viewID
        {
            get
            {
                if (!m_ViewIDSet)
                {
                    string path = "";
                    for (Transform t = transform; t != null; t = t.parent) path = "/" + t.name + path;
                    int hash = unchecked((int)2166136261);
                    foreach (char ch in path) hash = unchecked((hash ^ ch) * 16777619);
                    viewID = new NetworkViewID(hash | int.MinValue, 0, 0);
                }
                return m_ViewID;
            }
            set
            {
                m_ViewID = value;
                m_ViewIDSet = true;
                Network.s_Views[value] = this;
            }
        }

        public Component observed { get { return m_Observed; } set { m_Observed = value; } }
        public NetworkStateSynchronization stateSynchronization { get { return m_StateSynchronization; } set { m_StateSynchronization = value; } }
        public int group { get { return m_Group; } set { m_Group = value; } }
        public NetworkPlayer owner { get { return viewID.owner; } }
        public bool isMine { get { return viewID.isMine; } }

        public static NetworkView Find(NetworkViewID viewID)
        {
            NetworkView view;
            if (Network.s_Views.TryGetValue(viewID, out view) && view && view.m_ViewID == viewID) return view;
            // A scene view whose id nobody asked yet.
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                {
                    view = c as NetworkView;
                    if (view != null && !view.m_Destroyed && view.viewID == viewID) return view;
                }
            }
            return null;
        }

        /// <summary>Runs the RPC here when the mode includes this peer, and sends it to the other peers the mode names
        /// (a client's call goes to the server, which passes it on).</summary>
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            if (!Connected()) return;
            if (args == null) args = new object[0];
            if (mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer)) Call(name, args);
            if (mode == RPCMode.Server && Network.isServer) return;
            Wire.SendRPC(viewID, name, mode == RPCMode.Server ? 0 : mode == RPCMode.Others ? Wire.k_Others : Wire.k_AllBuffered, args);
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            if (!Connected()) return;
            if (args == null) args = new object[0];
            if (target == Network.player) Call(name, args);
            else Wire.SendRPC(viewID, name, target.index, args);
        }

        static bool Connected()
        {
            if (Network.isServer || Network.isClient) return true;
            Debug.LogError("Can't send RPC function since no connection was started.");
            return false;
        }

        /// <summary>Calls the [RPC] method of that name on each script of this view's object.</summary>
        internal void Call(string name, object[] args)
        {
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

    /// <summary>Legacy networking between the processes of this machine: the server listens on the loopback address,
    /// clients connect to it over TCP (LegacyNetworkWire.cs). Every message is handled in the frame loop.</summary>
    public static class Network
    {
        static bool s_Server;
        internal static int s_Player;
        static int s_LevelPrefix;
        internal static int s_ListenPort;
        internal static int s_MaxConnections;
        static int s_LastViewID;
        static float s_SendRate = 15f;
        /// <summary>The views that have an id, by id.</summary>
        internal static readonly Dictionary<NetworkViewID, NetworkView> s_Views = new Dictionary<NetworkViewID, NetworkView>();

        public static bool isServer { get { return s_Server; } }
        public static bool isClient { get { return Wire.s_Server != null && Wire.s_Server.joined; } }
        public static NetworkPlayer player { get { return new NetworkPlayer(s_Player); } }
        public static NetworkPlayer[] connections { get { return Wire.Connections(); } }
        public static double time { get { return Time.realtimeSinceStartup; } }
        public static float sendRate { get { return s_SendRate; } set { s_SendRate = value; } }

        /// <summary>Listens on 127.0.0.1 at the port; this process is player 0. A port in use returns
        /// CreateSocketOrThreadFailure, as Unity does.</summary>
        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (s_Server || Wire.s_Server != null)
            {
                Debug.LogError("Failed to initialize network interface: a server or client is already running.");
                return NetworkConnectionError.AlreadyConnectedToServer;
            }
            try
            {
                Wire.Listen(listenPort);
            }
            catch (System.Net.Sockets.SocketException)
            {
                Debug.LogError("Failed to initialize network interface. Is the listen port already in use?");
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            s_Server = true;
            s_Player = 0;
            s_ListenPort = listenPort;
            s_MaxConnections = connections;
            NetEvents.SendToAll("OnServerInitialized", null);
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(string IP, int remotePort)
        {
            return Connect(new[] { IP }, remotePort);
        }

        /// <summary>Connects to the first address that answers (localhost or a loopback address: this stand-in reaches no
        /// other machine). OnConnectedToServer follows when the server has given this peer its number, OnFailedToConnect
        /// when no address answers.</summary>
        public static NetworkConnectionError Connect(string[] IPs, int remotePort)
        {
            if (s_Server || Wire.s_Server != null)
            {
                Debug.LogError("Failed to connect: a server or client is already running.");
                return NetworkConnectionError.AlreadyConnectedToServer;
            }
            if (IPs == null || IPs.Length == 0 || Array.TrueForAll(IPs, string.IsNullOrEmpty))
            {
                return NetworkConnectionError.EmptyConnectTarget;
            }
            if (!Wire.Connect(IPs, remotePort))
            {
                Debug.Log("Network.Connect: nothing on this machine answers " + string.Join(", ", IPs) + ":" + remotePort);
                NetEvents.SendToAllNextFrame("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
            }
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect()
        {
            Disconnect(200);
        }

        /// <summary>Closes every connection; a server also leaves the master server's list.</summary>
        public static void Disconnect(int timeout)
        {
            if (!s_Server && Wire.s_Server == null) return;
            bool connected = s_Server || isClient;
            if (s_Server) MasterServer.UnregisterHost();
            Wire.Close();
            s_Server = false;
            s_Player = 0;
            if (connected) NetEvents.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
            if (s_Server) Wire.CloseConnection(target.index);
            else if (target.index == 0) Disconnect();
        }

        /// <summary>Makes the object here and on every other peer, its views with the same ids, owned by this peer.</summary>
        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            if (!s_Server && !isClient)
            {
                Debug.LogError("Failed Network.Instantiate because we are not connected.");
                return null;
            }
            GameObject template = prefab as GameObject ?? ((Component)prefab).gameObject;
            var ids = new NetworkViewID[template.GetComponentsInChildren<NetworkView>(true).Length];
            for (int i = 0; i < ids.Length; i++) ids[i] = AllocateViewID();
            Wire.SendInstantiate(template.name, position, rotation, group, ids); // before the copy's scripts can send calls to it
            GameObject go = Spawn(template, position, rotation, group, ids);
            return prefab is Component ? go.GetComponent(prefab.GetType()) : (Object)go;
        }

        /// <summary>A copy of the prefab whose views carry the ids before any of its scripts wakes.</summary>
        internal static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, int group, NetworkViewID[] ids)
        {
            bool active = prefab.m_ActiveSelf;
            prefab.m_ActiveSelf = false; // the copy starts inactive; the prefab is out of play, nothing of it wakes or sleeps
            GameObject go = (GameObject)Object.Instantiate(prefab, position, rotation);
            prefab.m_ActiveSelf = active;
            NetworkView[] views = go.GetComponentsInChildren<NetworkView>(true);
            for (int i = 0; i < views.Length && i < ids.Length; i++)
            {
                views[i].viewID = ids[i];
                views[i].group = group;
            }
            go.SetActive(active);
            return go;
        }

        /// <summary>Another peer's Network.Instantiate. The prefab is found by name among the prefabs the host keeps out of
        /// play (objects under an inactive root kept across scene loads): both processes build the same ones.</summary>
        internal static void Spawn(string prefabName, Vector3 position, Quaternion rotation, int group, NetworkViewID[] ids)
        {
            foreach (GameObject go in GameObject.s_All)
            {
                GameObject root = go.transform.root.gameObject;
                if (go.name != prefabName || root == go || root.m_ActiveSelf || !root.m_DontDestroyOnLoad) continue;
                Spawn(go, position, rotation, group, ids);
                return;
            }
            Debug.LogError("Network.Instantiate: no prefab named " + prefabName + " in this process");
        }

        public static void Destroy(GameObject gameObject)
        {
            if (!gameObject) return;
            NetworkView view = gameObject.GetComponent<NetworkView>();
            if (view) Destroy(view.viewID);
            else Object.Destroy(gameObject);
        }

        /// <summary>Destroys the view's object here and on the other peers; the server keeps nothing of it for later peers.</summary>
        public static void Destroy(NetworkViewID viewID)
        {
            NetworkView view = NetworkView.Find(viewID);
            if (view) Object.Destroy(view.gameObject);
            Wire.SendDestroy(viewID);
        }

        public static void DestroyPlayerObjects(NetworkPlayer playerID)
        {
            foreach (NetworkView view in new List<NetworkView>(s_Views.Values))
                if (view && view.owner == playerID) Destroy(view.viewID);
        }

        /// <summary>The server drops the buffered calls (and the Network.Instantiate) of the view.</summary>
        public static void RemoveRPCs(NetworkViewID viewID)
        {
            Wire.Unbuffer(b => Array.IndexOf(b.views, viewID) >= 0);
        }

        /// <summary>The server drops what the player buffered.</summary>
        public static void RemoveRPCs(NetworkPlayer playerID)
        {
            Wire.Unbuffer(b => b.sender == playerID.index);
        }

        /// <summary>The prefix goes into the view ids allocated from now on.</summary>
        public static void SetLevelPrefix(int prefix)
        {
            s_LevelPrefix = prefix;
        }

        /// <summary>Nothing is held or dropped: a server reads each player's messages in the order sent, and a joining
        /// player sends nothing in the groups NetStart disables (0 and 2) before its ServerLevelHandler call enables them.
        /// Messages reaching a client that loads a level wait for the next frame (Wire.Poll).</summary>
        public static void SetReceivingEnabled(NetworkPlayer player, int group, bool enabled)
        {
        }

        public static NetworkViewID AllocateViewID()
        {
            return new NetworkViewID(++s_LastViewID, s_Player, s_LevelPrefix);
        }

        /// <summary>Loopback: no delay to this peer or a connected one.</summary>
        public static int GetLastPing(NetworkPlayer player)
        {
            return player == Network.player || Array.IndexOf(connections, player) >= 0 ? 0 : -1;
        }

        public static int GetAveragePing(NetworkPlayer player)
        {
            return GetLastPing(player);
        }

        internal static void Forget()
        {
            Wire.Close();
            MasterServer.UnregisterHost();
            s_Server = false;
            s_Player = 0;
            s_LevelPrefix = 0;
            s_NextSend = 0;
            s_Views.Clear();
        }

        static double s_NextSend;

        /// <summary>Each send interval while other peers are connected, the script each enabled, synchronising view this
        /// peer owns observes writes its state to a BitStream, which goes to the other peers.</summary>
        internal static void SendState()
        {
            if (Wire.Connections().Length == 0 || time + 1e-4 < s_NextSend) return; // 1e-4: the frame clock's float rounding
            s_NextSend = time + 1.0 / s_SendRate;
            foreach (KeyValuePair<NetworkViewID, NetworkView> pair in new List<KeyValuePair<NetworkViewID, NetworkView>>(s_Views))
            {
                NetworkView view = pair.Value;
                if (!view || view.m_ViewID != pair.Key)
                {
                    s_Views.Remove(pair.Key);
                    continue;
                }
                if (!view.isMine || !view.enabled || !view.gameObject.activeInHierarchy || view.stateSynchronization == NetworkStateSynchronization.Off) continue;
                var stream = new BitStream();
                if (Serialize(view, stream)) Wire.SendState(pair.Key, stream.m_Values);
            }
        }

        /// <summary>Another peer's state of a view: its observed script reads it.</summary>
        internal static void ReadState(NetworkViewID viewID, List<object> values)
        {
            NetworkView view = NetworkView.Find(viewID);
            if (view) Serialize(view, new BitStream(values));
        }

        static bool Serialize(NetworkView view, BitStream stream)
        {
            MonoBehaviour script = view.observed as MonoBehaviour;
            if (script == null || script.m_Destroyed) return false;
            MethodInfo serialize = Array.Find(Messages.Find(script.GetType(), "OnSerializeNetworkView"), m => m.GetParameters().Length == 2);
            if (serialize == null) return false;
            try
            {
                serialize.Invoke(script, new object[] { stream, new NetworkMessageInfo { m_TimeStamp = time } });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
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

    /// <summary>The master server, shared by the processes of this machine: a folder under the temp dir holding one file
    /// a registered host, named by its process id; the files of processes that ended are left out (and removed).</summary>
    public static class MasterServer
    {
        static HostData[] s_Received = new HostData[0];
        static string[] s_Registered;

        static string Folder
        {
            get
            {
                string folder = Path.Combine(Path.GetTempPath(), "unity-master-server");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        static string Mine { get { return Path.Combine(Folder, Environment.ProcessId + ".host"); } }

        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
            if (!Network.isServer)
            {
                Debug.LogError("It's not possible to register a host until it is running as a server.");
                return;
            }
            s_Registered = new[] { gameTypeName ?? "", gameName ?? "", comment ?? "", Network.s_ListenPort.ToString(), Network.s_MaxConnections.ToString() };
            CountPlayers();
            NetEvents.SendToAllNextFrame("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded);
        }

        /// <summary>A registered host's entry follows its players: the host itself and its connected clients.</summary>
        internal static void CountPlayers()
        {
            if (s_Registered == null) return;
            // Written beside, then moved in place, so that a reader never sees half an entry.
            File.WriteAllLines(Mine + ".new", new List<string>(s_Registered) { (1 + Network.connections.Length).ToString() });
            File.Move(Mine + ".new", Mine, true);
        }

        public static void UnregisterHost()
        {
            s_Registered = null;
            File.Delete(Mine);
        }

        public static void RequestHostList(string gameTypeName)
        {
            var list = new List<HostData>();
            foreach (string file in Directory.GetFiles(Folder, "*.host"))
            {
                if (!Running(int.Parse(Path.GetFileNameWithoutExtension(file))))
                {
                    File.Delete(file);
                    continue;
                }
                string[] lines = File.ReadAllLines(file);
                if (lines.Length < 6 || lines[0] != gameTypeName) continue;
                list.Add(new HostData
                {
                    gameType = lines[0],
                    gameName = lines[1],
                    comment = lines[2],
                    ip = new[] { "127.0.0.1" },
                    port = int.Parse(lines[3]),
                    playerLimit = int.Parse(lines[4]),
                    connectedPlayers = int.Parse(lines[5]),
                });
            }
            NetEvents.NextFrame(() =>
            {
                s_Received = list.ToArray();
                NetEvents.SendToAll("OnMasterServerEvent", MasterServerEvent.HostListReceived);
            });
        }

        static bool Running(int pid)
        {
            try
            {
                using (Process p = Process.GetProcessById(pid)) return !p.HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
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
}
