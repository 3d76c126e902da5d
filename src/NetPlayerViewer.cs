/*
 * Tracks each player's network identity, team, ping, win-loss record and respawn countdown. It
 * also links each player to the character object they control. Each instance registers itself in
 * Awake into three static lookups: one keyed by owning NetworkPlayer, one keyed by character, and
 * one global list. OnDestroy removes it from the NetworkPlayer lists and the global list. The name
 * travels by buffered RPC. Team, AI flag and ping travel through OnSerializeNetworkView. The
 * character link spreads through the UpdatePlayerObject RPC, which calls the PlayerMainGameObject
 * setter on each receiving peer. Hit and takedown events from WaterBalloon update the record, and
 * the server broadcasts it as a space-separated string.
 */
using UnityEngine;
using System.Collections.Generic;
using Cinemachine;
using System;

using GarlaTo;
using GarlaTo.GameRule;
using GarlaTo.Common;

/// <summary>
/// 用来显示玩家网络状态的组件,这是一个MonoBehaviour
/// </summary>
[RequireComponent(typeof(NetworkView))]
public class NetPlayerViewer : BSObjectBehaviour
{
    /// <summary>
    /// 注入新的玩家名字
    /// </summary>
    [SerializeField]
    protected string playerName = "Player";

    /// <summary>
    /// 所在的队伍
    /// </summary>
    [SerializeField]
    protected int team = 0;

    /// <summary>
    /// Serialized with the other state in SerializeData; an AI viewer created locally never becomes
    /// LocalViewer in CreatePlayerID.
    /// </summary>
    public bool isAI = false;

    /// <summary>
    ///  玩家的胜负场景记录
    /// </summary>
    public PlayerRecord playerRecord = new PlayerRecord();

    /// <summary>
    /// 本地的玩家Viewer
    /// </summary>
    protected static NetPlayerViewer myViewer = null;

    /// <summary>
    /// 所有玩家的查询列表
    /// </summary>
    protected static Dictionary<NetworkPlayer, List<NetPlayerViewer>> dictViewer = new Dictionary<NetworkPlayer, List<NetPlayerViewer>>();

    /// <summary>
    /// Reverse lookup from a character to its viewer. Entries are added or replaced by the
    /// PlayerMainGameObject setter and read by GetViewer(BasicCharacterBase).
    /// </summary>
    protected static Dictionary<BasicCharacterBase, NetPlayerViewer> dictClassViewer = new Dictionary<BasicCharacterBase, NetPlayerViewer>();

    /// <summary>
    /// 所有玩家Viewer的列表
    /// </summary>
    protected static List<NetPlayerViewer> listAllViewers = new List<NetPlayerViewer>();

    /// <summary>
    /// 本地玩家的Viewer
    /// </summary>
    public static NetPlayerViewer LocalViewer
    {
        get
        {
            return myViewer;
        }

        protected set
        {
            myViewer = value;
        }
    }

    /// <summary>
    /// NetPlayerViewer的预制
    /// </summary>
    protected static NetPlayerViewer npvPrototype
    {
        get
        {
            // Unity's bool conversion treats a missing or destroyed settings object as false, so
            // this yields null, which CreatePlayerID reports as a fatal error.
            if (GameSettings.Instance)
                return GameSettings.Instance.NetPlayerViewerPrototype;
            return null;
        }

    }

    /// <summary>
    /// Creates the player's list on first lookup, so even a query registers the key. An existing
    /// list is pruned before it is returned.
    /// </summary>
    protected static List<NetPlayerViewer> GetListViewers(NetworkPlayer player)
    {
        List<NetPlayerViewer> retList = null;
        dictViewer.TryGetValue(player, out retList);


        if (retList == null)
        {
            retList = new List<NetPlayerViewer>();
            dictViewer[player] = retList;
        }
        else
        {
            // Unity's overloaded == makes destroyed objects compare equal to null, so this drops
            // viewers whose GameObjects are already gone.
            retList.RemoveAll((item) => {
                return item == null;
            });
        }


        return retList;
    }

    /// <summary>
    /// 获取所有关联的Viewer
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    public static NetPlayerViewer[] GetViewers(NetworkPlayer player)
    {
        // Returns a copy, so callers cannot alter the registry's internal list.
        return GetListViewers(player).ToArray();
    }

    public static NetPlayerViewer[] GetViewers(NetworkPlayer player,Predicate<NetPlayerViewer> condition)
    {
        return GetListViewers(player).FindAll(condition).ToArray();
    }

    /// <summary>
    /// 获取第一个viewer，这常用在一个player只有一个viewer的情形下
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    public static NetPlayerViewer GetViewer(NetworkPlayer player)
    {
        NetPlayerViewer[] viewerList = GetViewers(player);
        // The first entry is the earliest registered viewer still alive for that player.
        if (viewerList.Length > 0)
        {
            return viewerList[0];
        }
        return null;
    }

    public static NetPlayerViewer GetViewer(BasicCharacterBase player)
    {
        NetPlayerViewer retViewer = null;

        // The bool test also rejects a destroyed character, which would otherwise be looked up as
        // a stale key.
        if (!player)
            return null;

        dictClassViewer.TryGetValue(player, out retViewer);

        return retViewer;
    }


    /// <summary>
    /// 查找特定的Viewer，以第一个为准
    /// </summary>
    /// <param name="player"></param>
    /// <param name="condition"></param>
    /// <returns></returns>
    public static NetPlayerViewer GetViewer(NetworkPlayer player, Predicate<NetPlayerViewer> condition)
    {
        NetPlayerViewer[] list = GetViewers(player, condition);
        if (list.Length > 0)
        {
            return list[0];
        }
        return null;
    }

    /// <summary>
    /// 筛选当前所有已注册的viewer
    /// </summary>
    /// <param name="condition"></param>
    /// <returns></returns>
    public static NetPlayerViewer GetViewer(Predicate<NetPlayerViewer> condition)
    {
        // Returns the first match in registration order, or null when none match.
        return listAllViewers.Find(condition);
    }

    /// <summary>
    /// 筛选当前所有已经注册的viewer
    /// </summary>
    /// <param name="condition"></param>
    /// <returns></returns>
    public static NetPlayerViewer[] GetViewers(Predicate<NetPlayerViewer> condition)
    {
        listAllViewers.RemoveAll((item) => {
            return item == null;
        });

        return listAllViewers.FindAll(condition).ToArray();
    }

    public static NetPlayerViewer[] AllNetPlayerViewers
    {
        get {

            listAllViewers.RemoveAll((item) => {
                return item == null;
            });

            return listAllViewers.ToArray();
        }
    }

    /// <summary>
    /// 所有玩家
    /// </summary>
    public static NetworkPlayer[] AllNetworkPlayer
    {
        get
        {
            // The keys include players whose lists were created empty by a lookup, so a player can
            // appear here without any viewer.
            NetworkPlayer[] players = new NetworkPlayer[dictViewer.Keys.Count];
            dictViewer.Keys.CopyTo(players, 0);
            return players;
        }
    }

    /// <summary>
    /// 内部使用，用来注册Viewer
    /// </summary>
    /// <param name="viewer"></param>
    protected static void RegisterViewer(NetPlayerViewer viewer)
    {
        if (viewer)
        {
            // Owner comes from the required NetworkView, so the viewer is filed under whichever
            // peer owns that view.
            List<NetPlayerViewer> viewerList = GetListViewers(viewer.Owner);

            //防止重复注册
            if (!viewerList.Contains(viewer))
                viewerList.Add(viewer);

            // Keeps the viewer alive across scene loads, so registration lasts until the object is
            // actually destroyed.
            UnityEngine.Object.DontDestroyOnLoad(viewer.gameObject);


            //防止重复注册全局列表
            if (!listAllViewers.Contains(viewer))
                listAllViewers.Add(viewer);

        }
    }

    /// <summary>
    /// 取消注册，一般玩家离开之后发生
    /// </summary>
    /// <param name="viewer"></param>
    protected static void UnRegisterViewer(NetPlayerViewer viewer)
    {
        if (viewer)
        {
            List<NetPlayerViewer> viewerList = GetListViewers(viewer.Owner);
            // Removing a viewer that is absent has no effect. The player's key stays in dictViewer
            // even when its list becomes empty.
            viewerList.Remove(viewer);
            listAllViewers.Remove(viewer);
        }

    }

    /// <summary>
    /// 比较分数
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    static public int CompareScore(NetPlayerViewer a, NetPlayerViewer b)
    {
        if (a == null || b == null)
            return 0;

        PlayerRecord aRecord = a.playerRecord;
        PlayerRecord bRecord = b.playerRecord;

        // More takedowns sort first, then fewer defeats, then the higher instance ID. Example: a
        // has 5 takedowns and b has 3, so 3 - 5 = -2 and a sorts before b. With equal takedowns, a
        // with 1 defeat against b with 2 gives 1 - 2 = -1, so a again comes first.
        if (aRecord.getTakeDown() != bRecord.getTakeDown())
            return bRecord.getTakeDown() - aRecord.getTakeDown();
        else if (aRecord.getDefeated() != bRecord.getDefeated())
            return aRecord.getDefeated() - bRecord.getDefeated();

        return b.GetInstanceID() - a.GetInstanceID();
    }
    

    public static NetPlayerViewer CreatePlayerID(string pName,int playerTeam,bool isAI)
    {
        if (!npvPrototype)
        {
            Debug.LogError("Fatal Error! Could not found prototype Prefab!");
            return null;
        }

        // Network.Instantiate in group 1 spawns the prefab on every peer with this peer as owner.
        // Awake has already registered the new viewer by the time the properties below are set.
        NetPlayerViewer retViewer = ((GameObject)Network.Instantiate(npvPrototype.gameObject, Vector3.zero, Quaternion.identity, 1)).GetComponent<NetPlayerViewer>();

        if (retViewer)
        {
            // Both setters act here because the caller owns the view. An empty name is skipped by
            // the setter, leaving the serialized default name.
            retViewer.PlayerName = pName;
            retViewer.Team = playerTeam;
            retViewer.isAI = isAI;
        }

        // Only a non-AI viewer owned by this peer becomes LocalViewer, so spawning AI viewers
        // locally never replaces it.
        if (retViewer.NetworkViewComponent.owner == Network.player && !retViewer.isAI)
        {
            LocalViewer = retViewer;
        }

        return retViewer;
    }

    public static NetPlayerViewer CreatePlayerID()
    {
        return CreatePlayerID(string.Empty, 0,false);
    }

    public static NetPlayerViewer CreatePlayerID(string name)
    {
        return CreatePlayerID(name, 0,false);
    }

    public static NetPlayerViewer CreatePlayerID(string pName,int playerTeam)
    {

        NetPlayerViewer retViewer = CreatePlayerID(pName, playerTeam,false);

        return retViewer;
    }


    public static NetPlayerViewer CreatePlayerID(string pName, bool isAI)
    {
        return CreatePlayerID(pName, 0, isAI);
    }

    public static NetPlayerViewer CreatePlayerID(int playerTeam, bool isAI)
    {
        return CreatePlayerID(string.Empty,playerTeam,isAI);
    }

    public int Team
    {
        set
        {
            // The owner applies the team directly and later serializes it to others. The server
            // asks the owner to apply it. Any other peer ignores the assignment.
            if (NetworkViewComponent.isMine)
            {
                SetTeam(value);
            }
            else if (Network.isServer)
            {
                // The owner runs ServerChangeTeam, and the changed team then reaches everyone
                // through the owner's serialization.
                NetworkViewComponent.RPC("ServerChangeTeam",Owner,value);
            }
        }


        get {
            return team;        
        }
        
    }


    /// <summary>
    /// 当前玩家，这一点在服务器和客户端的值是确定的
    /// </summary>
    public NetworkPlayer Owner
    {
        get
        {
            return NetworkViewComponent.owner;
        }
    }

    protected void SetTeam(int newTeam)
    {
        team = newTeam;

        // Keeps the controlled character's team field equal to the viewer's team.
        if (PlayerMainClass&&PlayerMainClass.team!=newTeam)
        {
            PlayerMainClass.team = team;
        }
    }

    public string PlayerName{
        set
        {
            // Only the owning peer may rename; on other peers the assignment is silently dropped.
            if (!NetworkViewComponent.isMine)
            {
                return;
            }
            if(!string.IsNullOrEmpty(value)&&playerName!=value)
                NetworkViewComponent.RPC("SyncName", RPCMode.AllBuffered, value);
        }

        get {
            return playerName;
        }
    }

    /// <summary>
    /// 对应的UnityGameObject
    /// </summary>
    private GameObject playerMainGameObject;

    /// <summary>
    /// 对应的角色类
    /// </summary>

    [SerializeField]
    private BasicCharacterBase playerMainClass = null;

    public GameObject PlayerMainGameObject {

        get {
            return playerMainGameObject;
        }


        // A null value clears the GameObject but keeps the previous playerMainClass. A non-null
        // object sets playerMainClass to its BasicCharacterBase, and a missing component sets it
        // to null. When a character is present, it is linked back to this viewer, indexed, and its
        // view ID is pushed: the owner sends it to others, and the server sends it to the owner.
        set
        {
            playerMainGameObject = value;
            if (playerMainGameObject)
            {
                playerMainClass = value.GetComponent<BasicCharacterBase>();
            }

            if (PlayerMainClass)
            {
                PlayerMainClass.NetViewer = this;

                //如果之前已经索引过，那么将其更新为新的
                if (PlayerMainClass)
                {
                    if (!dictClassViewer.ContainsKey(PlayerMainClass))
                        dictClassViewer.Add(PlayerMainClass, this);
                    else
                        dictClassViewer[PlayerMainClass] = this;
                }


                if (PlayerMainClass.NetworkViewComponent)
                {
                    if (NetworkViewComponent.isMine)
                    {
                        NetworkViewComponent.RPC("UpdatePlayerObject", RPCMode.Others, PlayerMainClass.NetworkViewComponent.viewID);
                    }
                    else if (Network.isServer)
                    {
                        NetworkViewComponent.RPC("UpdatePlayerObject", NetworkViewComponent.owner, PlayerMainClass.NetworkViewComponent.viewID);
                    }
                }

            }
        }
    }


    public BasicCharacterBase PlayerMainClass
    {
        get
        {
            return playerMainClass;
        }



    }


    /// <summary>
    /// 复活时间，用一个float来表示一个玩家是否正在复活
    /// </summary>
    private float respawnTime = 0;

    public float RespawnTime
    {
        get {
            return respawnTime;
        }
    }

    /// <summary>
    /// 私有的，最后一次查询的Ping值
    /// </summary>
    [SerializeField]
    private int lastPingToServer = 0;

    /// <summary>
    /// 私有的，平均最近的Ping值
    /// </summary>
    private int averagePing = 0;

    public int LastPingToServer
    {
        get
        {
            return lastPingToServer;
        }
    }

    public int AveragePing
    {
        get
        {
            return averagePing;
        }
    }

    /// <summary>
    /// 同步名字
    /// </summary>
    /// <param name="newName"></param>
    [RPC]
    protected void SyncName(string newName)
    {
        playerName = newName;
        // Renames the GameObject for inspection, for example "---->Red (Owner)" on the owning peer
        // and "---->Red" elsewhere.
        name = "---->" + newName+(NetworkViewComponent.isMine?" (Owner)":string.Empty);
    }

    [RPC]
    protected void ServerChangeTeam(int team)
    {
            SetTeam(team);
    }




    [RPC]
    protected virtual void netUpdateRecord(string recordStr)
    {
        if (string.IsNullOrEmpty(recordStr))
            return;

        string[] statusStr = recordStr.Split(' ');

        if (statusStr.Length < 3)
            return;

        int take = 0;
        int defeated = 0;
        int last = 0;

        int.TryParse(statusStr[0], out take);
        int.TryParse(statusStr[1], out defeated);
        int.TryParse(statusStr[2], out last);

        if (playerRecord == null)
            playerRecord = new PlayerRecord();

        playerRecord.SetRecordNumber(take, last, defeated);
    }


    #region 事件回调
    /// <summary>
    /// The hit event is static, so every viewer sees every hit. Only hits on this viewer's own
    /// character are recorded.
    /// </summary>
    private void OnHitEvent(BasicCharacterBase source,BasicCharacterBase dest,float wetValue,Vector3 position)
    {
        if (dest == PlayerMainClass && dest && source)
        {
            playerRecord.HitedBy(source);
        }
    }

    /// <summary>
    /// Credits a takedown when the own character is the source and a defeat when it is the target.
    /// The server then broadcasts this viewer's record even if its character was not involved.
    /// </summary>
    private void OnTakeDownEvent(BasicCharacterBase source,BasicCharacterBase dest,GarlaToTag weapon)
    {
        if (source == PlayerMainClass && PlayerMainClass)
        {
            playerRecord.SetTakenDown(source);
        }

        if (dest == PlayerMainClass && PlayerMainClass)
        {
            playerRecord.DefeatedBy(source);
        }

        if (Network.isServer)
        {
            NetworkViewComponent.RPC("netUpdateRecord", RPCMode.Others, playerRecord.ToStringNet());
        }


    }
    #endregion

    void Awake() {
        // Registering in Awake means the viewer is indexed before CreatePlayerID assigns its name
        // and team.
        RegisterViewer(this);

        // These are static events, so the handlers must be removed in OnDestroy. Otherwise the
        // event keeps calling into a destroyed viewer.
        WaterBalloon.onHitEvent += OnHitEvent;
        WaterBalloon.onTakeDownEvent += OnTakeDownEvent;
    }

    void Start () {
    }

    /// <summary>
    /// 临时的，就是将部分属性传递给Player类对象
    /// </summary>
    public void Update () {

        // Only the owning peer measures ping. The values reach the other peers through
        // SerializeData.
        if (NetworkViewComponent.isMine)
        {
            if (Network.isClient)
            {
                // On a client, the server is the only connection, so index 0 is the server.
                lastPingToServer = Network.GetLastPing(Network.connections[0]);
                averagePing = Network.GetAveragePing(Network.connections[0]);
            }
            else
            {
                lastPingToServer = 0;
                averagePing = 0;
            }
           
        }
        

        // Example: a countdown of 3 loses Time.deltaTime each frame while the character stays at
        // or above full wetness. When it reaches 0 or below, the server resets the character. A
        // missing character counts as still wet.
        if (respawnTime > 0)
        {
            bool respawnCancelled = false;
                     
            //多一打开检测，如果满足条件则的确需要复活操作
            if (PlayerMainClass ? PlayerMainClass.getWet01() >= 1.0f : true)
            {
                respawnTime -= Time.deltaTime;
            }
            else
            {
                // The character dried below full wetness, so the countdown is dropped without a
                // reset.
                respawnTime = 0.0f;
                respawnCancelled = true;
            }

            // respawnCancelled marks a countdown that was cancelled, so reaching zero that way never
            // triggers ResetCharacter.
            if (respawnTime <= 0 && !respawnCancelled)
            {
                // On clients, reaching zero does not reset anything. The next frame's else branch
                // zeroes the timer and may restart the countdown if the character is still wet.
                if (Network.isServer)
                {
                    if (PlayerMainClass && GameRuleBase.CurrentPlayingGameRule)
                    {
                        GameRuleBase.CurrentPlayingGameRule.ResetCharacter(PlayerMainClass);
                        NetworkViewComponent.RPC("netUpdateRecord", RPCMode.Others, playerRecord.ToStringNet());
                    }

                    respawnTime = 0.0f;
                }
            }
            
        }
        else
        {
            respawnTime = 0.0f;
            //大于100%并且正在打开状态，那么复活计时开始
            if ((PlayerMainClass ? PlayerMainClass.getWet01() >= 1.0 : false) && GameRuleBase.CurrentPlayingGameRule)
            {
                // The duration comes from the current rule; a value of 0 or less starts no
                // countdown.
                respawnTime = GameRuleBase.CurrentPlayingGameRule.RuleParameter.respawnTime;
            }

        }

        //检查Team是否一致
        if (PlayerMainClass && Team != PlayerMainClass.team)
        {
            PlayerMainClass.team = Team;
        }
    }

    #region 网络层

    /// <summary>
    /// BitStream.Serialize writes when sending and reads when receiving, so both sides must use
    /// exactly this field order.
    /// </summary>
    private void SerializeData(BitStream stream)
    {
        //Serialize要保证序列是相同的

        stream.Serialize(ref isAI);
        stream.Serialize(ref  team);
        stream.Serialize(ref  lastPingToServer);
        stream.Serialize(ref averagePing);
    }

    /// <summary>
    /// 在SerializeData基础上加上了队伍的自动处理
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="info"></param>
    protected virtual void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        SerializeData(stream);

        // After reading, SetTeam copies the received team onto the linked character.
        if (stream.isReading)
        {
            SetTeam(team);
        }

    }

    /// <summary>
    /// Sends a newly connected player the existing character link. It uses the character's
    /// NetworkView, or falls back to one on the GameObject.
    /// </summary>
    protected virtual void OnPlayerConnected(NetworkPlayer player)
    {
        if (Network.isServer)
        {
            if (!PlayerMainGameObject)
                return;

            NetworkView playerObj = PlayerMainClass ? PlayerMainClass.NetworkViewComponent : PlayerMainGameObject.GetComponent<NetworkView>();
            if(playerObj)
                NetworkViewComponent.RPC("UpdatePlayerObject", player, playerObj.viewID);
        }
    }



    [RPC]
    private void UpdatePlayerObject(NetworkViewID viewID)
    {
        // An ID that does not resolve to a view leaves the current link unchanged.
        NetworkView netPlayerView = NetworkView.Find(viewID);

        if (netPlayerView)
            PlayerMainGameObject = netPlayerView.gameObject;
    }

    #endregion


    private void OnDestroy()
    {
        WaterBalloon.onHitEvent -= OnHitEvent;
        WaterBalloon.onTakeDownEvent -= OnTakeDownEvent;

        UnRegisterViewer(this);
    }
}
