/*
 * Runs a multiplayer session on Unity's legacy networking API: hosting, joining, finding hosts
 * through the master server or LAN discovery, syncing the game rule and level, chat, voice, and
 * relaying hit and take-down events to clients. One persistent instance survives scene loads, and
 * its Awake points the static serverSettings at its own inspector settings so static and instance
 * code share one object. On the server, StartServer leads to OnServerInitialized. Each
 * OnPlayerConnected then stops receiving from that player on groups 0 and 2 and sends
 * SyncGameRuleType, then ChangeLevel. The client loads the level and answers through
 * ClientLoadComplete with ServerLevelHandler and RequestSync, which restore the blocked groups and
 * push state. OnGUI draws the legacy menu, character picker, scoreboard and chat, while Update
 * handles the cursor, voice capture and the chat mode toggle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;
using GarlaTo.GameRule;
using GarlaTo.Common;
using GarlaTo.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;


/// <summary>
/// class NetStart
/// Bridge to control network operations
/// This class control the following operations:
/// 
/// 1. Control NetworkViewer
/// 2. Control Run-time Level changes
/// 3. Control server connection
/// 4. Control Master server connection
/// 5. Control Basic Play Environment
/// </summary>
[RequireComponent(typeof(NetworkView))]

public class NetStart : BSObjectBehaviour {
	/// <summary>
	/// Host parameters in one serializable object. Awake assigns the inspector-edited
	/// localServerSettings instance to the static serverSettings, so both names refer to the same
	/// object and an edit through either is seen by all static and instance code.
	/// </summary>
	[Serializable]
    public class ServerSettings
    {
        public bool isPublicServer = false;
		/// <summary>
		/// The starting port. StartServer increments this field in place while socket creation
		/// fails, so after a retry it holds the port actually bound, which is also what the LAN
		/// broadcast and the "Port:" message report.
		/// </summary>
		public int _port = 2133;
		/// <summary>
		/// Passed to Network.InitializeServer as the connection limit and advertised as
		/// playerLimit. The advanced settings panel parses a text field into it and applies
		/// Mathf.Abs, so "-8" becomes 8, and unparsable text leaves TryParse's 0.
		/// </summary>
		public int _MaxConnection = 32;
		/// <summary>
		/// Forms the master server game type when joined with GetVersion(). Registration and host
		/// list requests both use this combined string, so a client only lists servers whose name
		/// and both version numbers match its own.
		/// </summary>
		public string _NameTypeHost = "GarlaTo!";
		public int _ServerVersion = 1;
		public int _ServerSubVersion = 1;
		public string _NameGame = "New game";
        private float roundTimeCount = 0.0f;

        /// <summary>
        /// Falls back to PREPARATION when no rule is playing, so TakeDownEval changes team scores
        /// only while the current rule reports IN_ROUND.
        /// </summary>
        public GarlaTo.GameRule.GameState _GameState
        {
            get
            {
                if (GameRuleBase.CurrentPlayingGameRule != null)
                    return GameRuleBase.CurrentPlayingGameRule.CurrentGameState;
                return GameState.PREPARATION;

            }
        }

        public float RoundTimeCount
        {
            get
            {
                return roundTimeCount;
            }
            set
            {
                roundTimeCount = value;
            }
        }

        public string GetVersion()
        {
            return GetVersion(string.Empty);
        }
        /// <summary>
        /// Joins the prefix with the major and minor version through Utils.StringConCat. The
        /// parameterless overload passes an empty prefix, which is how the master server type
        /// string is built.
        /// </summary>
        public string GetVersion(string prefix)
        {
            return Utils.StringConCat(prefix, _ServerVersion, _ServerSubVersion);
        }
    }
    #region Constant
    /// <summary>
    /// Chat mode labels. They are compared against chatMode in SendVoice and in the chat send
    /// handlers, and shown to the player in the "Chat mode:" label.
    /// </summary>
    const string CHAT_TOALL = "[To All]";
    const string CHAT_ALLY = "[To Ally]";
    const string CHAT_TOSB = "[To Somebody]";
    #endregion

    /// <summary>
    /// Static copy of the instance's clientOnly flag, written by the Instance setter whenever a new
    /// instance registers.
    /// </summary>
    public static bool ClientOnly = true;
    /// <summary>
    /// Number of AI characters reported through onCharCreated. ClearAllAI and ClearNetworkStage
    /// reset it to 0, and OnGUI shows "Clear all AI" on the server only while it is positive.
    /// </summary>
    protected int spawnedBot = 0;
    public int SpawnedBot { get { return spawnedBot; } }
    public bool clientOnly = false;
    public NetDiscoveryBase netDiscovery = null;
    
	public BSGUIBase _ServerManagerPrefab = null;
	public NetPlayerViewer playerViewerPrefab = null;
	[SerializeField] private GameObject[] _PlayerPrefab;

    /// <summary>
    /// While a game rule is playing, the rule's own prefab list wins. Otherwise the inspector array
    /// is returned.
    /// </summary>
    public GameObject[] PlayerPrefabs
    {
        get
        {
            if (GameRuleManager.Instance.IsPlaying)
                return GameRuleManager.Instance.ActiveGameRule.playerPrefabs;
                
            return _PlayerPrefab;
        }
    }

    //Offline/Online
	public static ServerSettings serverSettings = new ServerSettings();
    public ServerSettings localServerSettings = new ServerSettings();


	private static NetStart instance = null;
	/// <summary>
	/// Registration point for the single instance. A null or destroyed value is ignored. When a
	/// different instance is already registered, that instance's GameObject is destroyed, so a
	/// NetStart placed in a newly loaded scene replaces the one kept alive by DontDestroyOnLoad.
	/// The new value's clientOnly is copied to the static ClientOnly.
	/// </summary>
	public static NetStart Instance
	{
		get{ return instance; }
		set{
            if (!value)
                return;
			if (instance != null && instance != value)
			{
                UnityEngine.Object.Destroy (instance.gameObject);
				Debug.LogWarning("Replacing map settings...");
			}
			instance = value;
            ClientOnly = value.clientOnly;
		}
	}

    /// <summary>
    /// True once the local side is on the session's level. StartServer and ClientLoadComplete set
    /// it, and connecting or clearing the stage resets it.
    /// </summary>
    private static bool levelChanged = false;
    public static bool LevelChanged { get { return levelChanged; } }

    /// <summary>
    /// Legacy GUI layout in pixels: locX/locY is the origin, w/h the button size, and deltaW/deltaH
    /// the gaps. For example, the fourth menu row sits at y = 10 + 3 * (40 + 10) = 160.
    /// </summary>
    protected int locX = 10;
    protected int locY = 10;
    protected int w = 150;
    protected int h = 40;
    protected int deltaH = 10;
    protected int deltaW = 10;
	protected string strSpawnedBot = "3";

    private static EventSystem currentEventSystem;
    /// <summary>
    /// Lazily caches EventSystem.current whenever the cached one is missing or destroyed. The
    /// setter ignores null, so the cache can only be replaced, never cleared.
    /// </summary>
    public static EventSystem CurrentEventSystem {
        get{
            if (!currentEventSystem)
                currentEventSystem = EventSystem.current;
            return currentEventSystem;
        }
        set{
            if (value == null)
                return;
            currentEventSystem = value;
        }
    }

    /// <summary>
    /// Hosts shown in the join table. Master server results replace the list wholesale, LAN
    /// discovery appends to it, and it is cleared on connecting or starting a server. HostsData
    /// hands out an array copy, so callers cannot change the list.
    /// </summary>
    protected static List<HostData> hostDatas = new List<HostData>();
    public static HostData[] HostsData
    {
        get
        {
            if(hostDatas == null)
            {
                hostDatas = new List<HostData>();
            }

            return hostDatas.ToArray();
        }
    }

    public int myTeam = -1;

    protected List<GameObject> listScore = new List<GameObject>();
    /// <summary>
    /// Raw LAN discovery payloads already accepted. A host that answers repeatedly sends the same
    /// payload, and this list keeps it from being added to hostDatas twice.
    /// </summary>
    protected static List<object> rawHostData = new List<object>();
    protected static bool isRefreshHosts = false;
    public static bool IsRefreshHosts { get { return isRefreshHosts; } }
    protected static bool isConnecting = false;
    public static bool IsConnecting { get { return isConnecting; } }
    protected static bool isPlaying = false;
    public static bool IsPlaying {
        get
        {
            return isPlaying;
        }
        private set
        {
            isPlaying = value;
        }
    }
    /// <summary>
    /// True only while the voice AudioSource exists and is playing. During capture that source also
    /// plays the microphone clip.
    /// </summary>
    public bool IsTalking
    {
        get
        {
            if(!voice)
            {
                return false;
            }
            return voice.isPlaying;
        }
    }
    
	/// <summary>
	/// Target address for "Direct Join", edited through a text field capped at 15 characters.
	/// </summary>
	public string _ServerIp = "server.example";

    //Chat:
    protected string chatMode = CHAT_TOALL;
    protected string messageString = string.Empty;
    protected string tempMessString = string.Empty;
    protected bool suspressButton = false;
    protected bool suspressEnter = false;
    protected bool advancedSetting = false;

	protected bool toggleChat = false;
    /// <summary>
    /// Seconds the chat log stays visible after a message arrives. chatBoxTimeCount is reset to
    /// this value and counts down in Update while chat input is closed.
    /// </summary>
    public float chatBoxTime = 5.0f;
    protected float chatBoxTimeCount = 0.0f;

    protected Vector2 chatScrolls = Vector2.zero;
    protected Vector2 hostsScrolls = Vector2.zero;
    protected Vector2 advSettScrolls = Vector2.zero;

    /// <summary>
    /// Added in Awake. It plays incoming voice clips and also holds the looping microphone clip
    /// while the player is talking.
    /// </summary>
    protected AudioSource voice = null;
    protected float voiceUpdateTime = 0.0f;

    public GameObject hitText = null;
    public GameObject hitIndicator = null;
    public GameObject localEvent = null;

    /// <summary>
    /// Set when the locally owned human character is created. Update derives IsPlaying from it
    /// every frame.
    /// </summary>
    public BasicCharacterBase myCharacter = null;

    public NetPlayerViewer myNetPlayerViewer = null;

    public GUISkin _GUISkin = null;
    public bool disableLegacyGUI = false;
    private NetworkView networkView;
    protected BSGUIBase serverManagerGUI;

    /// <summary>
    /// Caches the required NetworkView on first use, so later RPC calls skip GetComponent.
    /// </summary>
    public NetworkView NetworkViewComponent {
        get
        {
            if(!networkView)
            {
                networkView = GetComponent<NetworkView>();
            }
            return networkView;
        }
    }


    /// <summary>
    /// Keeps the local team and the player viewer's team in step. It needs myNetPlayerViewer, which
    /// ClientLoadComplete or OnServerInitialized create.
    /// </summary>
    public void SetTeam(int team)
    {
        myTeam = team;
        myNetPlayerViewer.Team = team;
    }
    /// <summary>
    /// Builds a clip from the raw samples and plays it once. Because &amp;&amp; binds tighter than
    /// ||, a team of -1 plays for everyone, while any other team plays only when the local viewer's
    /// team is nonzero and equal to it. Volume comes from GameSettings when present, otherwise from
    /// the "MicVol" preference.
    /// </summary>
    [RPC]
	protected virtual void VoiceChat(string name, int team, int channel, int frequency, float[] data)
	{
		if (team <= -1 || myNetPlayerViewer.Team != 0 && myNetPlayerViewer.Team == team)
		{
				AudioClip clip = AudioClip.Create(name, data.Length, channel, frequency, false);
				clip.SetData(data, 0);
            voice.volume = GameSettings.Instance ? GameSettings.Instance.audioSettings.voiceVolume : PlayerPrefs.GetFloat("MicVol");
            voice.PlayOneShot(clip);
		}
    }
	
	/// <summary>
	/// CHAT_TOALL sends team -1 so every receiver plays the clip, and CHAT_ALLY sends myTeam so
	/// receivers filter by team. Any other mode sends nothing. RPCMode.Others means the sender
	/// never hears its own voice back.
	/// </summary>
	public void SendVoice(int channel, int frequency, float[] data)
	{
        switch (chatMode)
        {
            case CHAT_TOALL:
                NetworkViewComponent.RPC(
                    "VoiceChat",
                    RPCMode.Others,
                    PlayerPrefs.GetString("PlayerName"),
                    -1,
                    channel,
                    frequency,
                    data);
                break;
            case CHAT_ALLY:
                NetworkViewComponent.RPC(
                    "VoiceChat",
                    RPCMode.Others,
                    PlayerPrefs.GetString("PlayerName"),
                    myTeam,
                    channel,
                    frequency,
                    data);
                break;
        }
	}
	
	/// <summary>
	/// Runs on the server when a client forwards a chat line. Calling PutDialogMessage with the
	/// original sender lets the server display the line and route it as if it were its own.
	/// </summary>
	[RPC]
	void SendMyMess(NetworkPlayer me,string mess,int mode)
	{
		Debug.Log("Recieved dialog message from: " + me);
		PutDialogMessage(me,mess,mode);
	}
	
	/// <summary>
	/// These numeric values travel over RPC as plain ints and are matched against the int
	/// overload's switch.
	/// </summary>
	public enum DIALOG_MESSAGE
	{
        ALL = 1,
        ALLY = 2,
        SOMEONE = 3
	}
	
	public void PutDialogMessage(string message, int mode,params NetworkPlayer[] listSb)
	{
		PutDialogMessage(Network.player, message, mode, listSb);
	}
	
	public void PutDialogMessage(string message, DIALOG_MESSAGE mode,params NetworkPlayer[] listSb)
	{
		PutDialogMessage(Network.player, message, (int)mode, listSb);
	}
	
	public void PutDialogMessage(NetworkPlayer me,string message,DIALOG_MESSAGE mode,params NetworkPlayer[] listSb)
	{
		PutDialogMessage(me, message, (int)mode, listSb);
	}
	
	/// <summary>
	/// On the server the line is shown locally, then routed by mode. ALL goes to every other peer.
	/// ALLY finds the sender's human viewer and sends to every human viewer on that team except the
	/// server itself, which has already shown it. SOMEONE sends to each listed player. A client
	/// only forwards the line through SendMyMess and does not show it locally, so it appears when
	/// the server routes it back, for example through the ALL broadcast.
	/// </summary>
	public void PutDialogMessage(NetworkPlayer me,string message,int mode,params NetworkPlayer[] listSb)
	{
		if (Network.isServer)
		{
			DisplayMessage(message);
			
			switch (mode)
			{
			case (int)DIALOG_MESSAGE.ALL:
                if (NetworkViewComponent)
                {
                    NetworkViewComponent.RPC("DisplayMessage", RPCMode.Others, message);
                }
                break;
			case (int)DIALOG_MESSAGE.ALLY:
			    // The predicate skips AI viewers, so the lookup finds the connection owner's human
			    // player rather than a bot owned by the same peer.
			    NetPlayerViewer sender = NetPlayerViewer.GetViewer(me, item => !item.isAI);
			    NetPlayerViewer[] allies = NetPlayerViewer.GetViewers(item => !item.isAI && item.Team == sender.Team);
                foreach (NetPlayerViewer ally in allies)
			    {
				    if (ally.Owner != Network.player && Network.isServer)
				    {
					    NetworkViewComponent.RPC("DisplayMessage", ally.Owner, message);
				    }
			    }   
                break;
			case (int)DIALOG_MESSAGE.SOMEONE:
                foreach (NetworkPlayer item in listSb)
				{
                    NetworkViewComponent.RPC("DisplayMessage", item, message);
                }
                break;
			}
		}
		
		if (Network.isClient)
		{
			NetworkViewComponent.RPC("SendMyMess", RPCMode.Server, Network.player, message, mode);
		}
	}
	
	/// <summary>
	/// Appends the line to the chat log. An infinite scroll position is clamped by GUILayout to the
	/// bottom, so the newest line stays in view, and the visibility timer restarts.
	/// </summary>
	[RPC]
	void DisplayMessage(string message)
	{
		messageString = messageString + message + "\n";
		chatScrolls.y = Mathf.Infinity;
		chatBoxTimeCount = chatBoxTime;
	}

    /// <summary>
    /// Network level prefix. The server increments it in StartServer and sends it in ChangeLevel,
    /// and clients apply it in ClientLoadComplete, so Unity drops network messages tagged with an
    /// older level's prefix.
    /// </summary>
    [SerializeField] protected int lastLevelPrefix = 0;

	/// <summary>
	/// Also re-run by ClearNetworkStage after a disconnect, to rebind serverSettings and
	/// re-register the instance. The AudioSource is set for plain voice playback with effects,
	/// listener effects and reverb zones bypassed. DontDestroyOnLoad keeps this object alive
	/// through level loads started by ChangeLevel.
	/// </summary>
	void Awake () {
        CurrentEventSystem = EventSystem.current;
		serverSettings = localServerSettings;
        Instance = this;
        voice = gameObject.AddComponent<AudioSource>();
        voice.bypassEffects = true;
        voice.bypassListenerEffects = true;
        voice.bypassReverbZones = true;
        voice.loop = false;
        voice.dopplerLevel = 1.0f;
        voice.priority = 128;
        voice.rolloffMode = AudioRolloffMode.Linear;

        Debug.Log("Initialized network interface");
        DontDestroyOnLoad(gameObject);
	}


    /// <summary>
    /// Stores the broadcast payload, which StartServer sets to an XML HostData, then runs the
    /// shared discovery setup.
    /// </summary>
    private void SetupBroadcast(object data)
    {
        if (netDiscovery)
        {
            netDiscovery.message = data;
            SetupBroadcast();
        }
    }
    /// <summary>
    /// Gives discovery the version pair so mismatched hosts can be told apart, then subscribes
    /// OnLANHostFound. Each call adds the handler again until StopRefreshingHost removes one, and
    /// rawHostData keeps any repeats out of the list.
    /// </summary>
    private void SetupBroadcast()
    {
        if (netDiscovery)
        {
            netDiscovery.version = serverSettings._ServerVersion;
            netDiscovery.subversion = serverSettings._ServerSubVersion;
            netDiscovery.Init();
            netDiscovery.onReceived += OnLANHostFound;
        }
    }

    /// <summary>
    /// Creates the discovery component when none is assigned, then hides the map's spawn markers
    /// and turns their colliders into triggers. Only regular spawn points get a BoxCollider when
    /// they have none.
    /// </summary>
    void Start()
    {
        if (!netDiscovery)
        {
            netDiscovery = this.AcquireComponent<NetDiscoveryBase>();
        }
        // Group 1 is left open by OnPlayerConnected, which blocks groups 0 and 2. This keeps this
        // view's handshake RPCs (ServerLevelHandler and RequestSync) reaching the server while the
        // new player is held back.
        NetworkViewComponent.group = 1;
        
        if(MapSettings.Instance)
        {
                
            foreach (var item in MapSettings.Instance.spawnPos)
	        {
                if (item)
                {
                    if(item.GetComponent<Renderer>())
                    {
                        item.GetComponent<Renderer>().enabled = false;
                    }
                    if(item.GetComponent<Collider>())
                    {
                        item.GetComponent<Collider>().isTrigger = true;
                    }
                    else
                    {
                        item.AddComponent<BoxCollider>().isTrigger = true;
                    }
                    
                }
                    
	        }
            if(MapSettings.Instance.specialSpawnPos.Length > 0)
            {
                foreach (var item in MapSettings.Instance.specialSpawnPos)
                {
                    if (item)
                    {
                        if (item.GetComponent<Renderer>())
                        {
                            item.GetComponent<Renderer>().enabled = false;
                        }
                        if (item.GetComponent<Collider>())
                        {
                            item.GetComponent<Collider>().isTrigger = true;
                        }

                    }
                        
                }
            }
        }

        // A NetStart that starts while already connected as a client, such as the one in a level
        // loaded after ChangeLevel, reports the load as complete to the server.
        if (Network.isClient)
        {
            ClientLoadComplete();
        }

       

        // One network send per physics step. For example, a fixedDeltaTime of 0.02 gives 50 sends
        // per second.
        Network.sendRate = 1.0f / Time.fixedDeltaTime;

        // With the legacy GUI off, the server manager UI prefab is spawned only when no loading is
        // in progress and the active scene's name contains GameSettings.PREFIX_SCENE, ignoring
        // case. With it on, any existing manager UI is destroyed.
        if (disableLegacyGUI)
        {
            if (!serverManagerGUI && !SceneLoader.IsLoading)
            {
                Scene scene = SceneManager.GetActiveScene();
                if (scene.name.ToLower().Contains(GameSettings.PREFIX_SCENE.ToLower()))
                {
                    if (_ServerManagerPrefab)
                    {
                        serverManagerGUI = Instantiate(_ServerManagerPrefab.gameObject).GetComponent<BSGUIBase>();
                    }
                }
            }
        }
        else
        {
            if (serverManagerGUI)
                Destroy(serverManagerGUI.gameObject);
        }
        // These static event subscriptions are removed in OnDestroy, so a replaced instance stops
        // receiving them.
        BasicCharacterBase.onCharCreated += OnPlayerGameObjectCreated;
        WaterBalloon.onHitEvent += OnHitEvent;
        WaterBalloon.onTakeDownEvent += OnTakeDownEvent;
    }
    /// <summary>
    /// Skipped when the console suppresses OnGUI or there is no main camera. The chat rectangle
    /// starts halfway down the screen at 2/5 of the width and 1/4 of the height, so 1920x1080 gives
    /// (0, 540, 768, 270).
    /// </summary>
    void OnGUI()
    {
        if (GameConsole.NoOnGUI || !Camera.main)
            return;
            
        Rect chatRect = new Rect(0, Camera.main.pixelHeight/2, Camera.main.pixelWidth * 2/5, Camera.main.pixelHeight/4);

        // The label font size is saved here and written back at the end of OnGUI, because the
        // custom skin replaces GUI.skin.
        int fontSize = GUI.skin.label.fontSize;

        if (_GUISkin)
        {
            GUI.skin = _GUISkin;
            fontSize = GUI.skin.label.fontSize;
        }

        // The settings panel spans the middle half of the observing camera's width. Game options
        // appear only while disconnected, because they feed StartServer.
        if (advancedSetting)
		{
			GUILayout.BeginArea(new Rect(CameraObserve.ObservingCamera.pixelWidth / 4, 0,
				CameraObserve.ObservingCamera.pixelWidth / 2, CameraObserve.ObservingCamera.pixelHeight - h), GUI.skin.box);
			
			advSettScrolls = GUILayout.BeginScrollView(advSettScrolls);
			GUILayout.Box("Level:\n<b>" + Application.loadedLevelName + "</b>");
			
			if(!Network.isClient && !Network.isServer)
            {
				GUILayout.Box("<b>Game Options:</b>");

                GUILayout.BeginHorizontal();
                {
                    GUILayout.Label("Player name: ");
				    // Newlines are stripped from the player name, which is embedded in chat lines
				    // and in character names.
				    PlayerPrefs.SetString("PlayerName",GUILayout.TextField(PlayerPrefs.GetString("PlayerName")).Replace("\n",string.Empty));
                }
				GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                    GUILayout.Label("Game name: ");

                    serverSettings._NameGame = GUILayout.TextField(serverSettings._NameGame);
                    PlayerPrefs.SetString("GameName", serverSettings._NameGame);
				    GUILayout.Label("Max connection: ");
				    // TryParse writes 0 on failure, and Abs turns negative input positive before
				    // the value reaches InitializeServer.
				    int.TryParse(GUILayout.TextField(serverSettings._MaxConnection.ToString()), out serverSettings._MaxConnection);
				    serverSettings._MaxConnection = Mathf.Abs(serverSettings._MaxConnection);
				GUILayout.EndHorizontal();
				
                GUILayout.BeginHorizontal();
				GUILayout.Label("Team count: ");
				GUILayout.Label("AI Level: ");
				GUILayout.EndHorizontal();
				
				GUILayout.FlexibleSpace();
				
			}

			//Test quality
			GUILayout.Box("<b>Quality Options:</b>");
			GUILayout.Label("Quality: " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
			
			// Quality buttons are laid out two per row: even indices open a row and odd indices
			// close it. With five levels the rows are (0,1), (2,3), (4), and the check after the
			// loop closes the unpaired last row.
			for (int i = 0; i < QualitySettings.names.Length; i++)
			{
				if (i%2 == 0)
				{
					GUILayout.BeginHorizontal();
				}
				if (GUILayout.Button(QualitySettings.names[i]))
				{
					QualitySettings.SetQualityLevel(i);
				}
				if (i%2 != 0)
				{
					GUILayout.EndHorizontal();
				}
			}
			if (QualitySettings.names.Length%2 != 0)
			{
				GUILayout.EndHorizontal();
			}
			
			GUILayout.FlexibleSpace();
			
			GUILayout.Box("<b>Music, Sounds and Voices:</b>");
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Music Volume: ");
			PlayerPrefs.SetFloat("MVol", GUILayout.HorizontalSlider(PlayerPrefs.GetFloat("MVol"), 0, 1));
			GUILayout.EndHorizontal();
            
            GUILayout.BeginHorizontal();
			GUILayout.Label("Sound Volume: ");
			PlayerPrefs.SetFloat("SVol", GUILayout.HorizontalSlider(PlayerPrefs.GetFloat("SVol"), 0, 1));
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Voice Volume: ");
			PlayerPrefs.SetFloat("MicVol", GUILayout.HorizontalSlider(PlayerPrefs.GetFloat("MicVol"), 0, 1));
			GUILayout.EndHorizontal();
			
			GUILayout.Label("Recording device: <b>" + PlayerPrefs.GetString("Microphone") + "</b>");
			foreach (string item in Microphone.devices)
			{
				if (GUILayout.Button(item))
				{
					// The running recording on the previously stored device is ended before the
					// preference switches to the new device.
					Microphone.End(PlayerPrefs.GetString("Microphone"));
					PlayerPrefs.SetString("Microphone", item);
				}
			}
			
			GUILayout.FlexibleSpace();
			
			GUILayout.EndScrollView();
			GUILayout.EndArea();
			
			//end
		}
		
		
        #region MAIN MENU
        // No connection means the main menu. The cursor is shown, the team is reset to "none"
        // (-1), and any open chat input is discarded.
        if (!Network.isClient && !Network.isServer)//Main Menu
		{
            Cursor.visible = true;
            myTeam = -1;
            toggleChat = false;
			tempMessString = string.Empty;

            if (!disableLegacyGUI)
            {
                if (GUI.Button(new Rect(locX, locY, w, h), "Start Server"))
                {
                    Debug.Log("Start server");
                    advancedSetting = false;
                    StartServer();
                }
                if (GUI.Button(new Rect(locX + w + deltaW, locY, w, h), "Advanced settings"))
                {
                    advancedSetting = !advancedSetting;
                }
                if (GUI.Button(new Rect(locX, locY + h + deltaH, w, h), "Online Play"))
                {
                    OnlinePlay();
                }
                if (GUI.Button(new Rect(locX, (locY + (2 * (h + deltaH))), w, h), "LAN Play"))
                {
                    LANPlay();
                }
                if (GUI.Button(new Rect(locX, (locY + (3 * (h + deltaH))), w, h), "Direct Join:"))
                {
                    Debug.Log("Connecting to server");
                    DisplayMessage("<b><color=lime>*********Connecting to server*********</color></b>");
                    // Direct join combines the typed address with the current serverSettings port.
                    ConnectToHost(new HostData() { ip = new string[] { _ServerIp }, port = serverSettings._port });
                }
                _ServerIp = GUI.TextField(new Rect(locX + w + deltaW, (locY + (3* (h + deltaH))), w, h), _ServerIp, 15);

                // The host table shows while a refresh is running or results exist, and is hidden
                // while the settings panel is open.
                if ((isRefreshHosts || hostDatas.Count > 0) && !advancedSetting)
                {
                    GUILayout.BeginArea(new Rect(CameraObserve.ObservingCamera.pixelWidth / 5, CameraObserve.ObservingCamera.pixelHeight / 5, CameraObserve.ObservingCamera.pixelWidth * 3 / 5, CameraObserve.ObservingCamera.pixelHeight * 3 / 5), _GUISkin.box);
                    hostsScrolls = GUILayout.BeginScrollView(hostsScrolls, false, false);

                    GUILayout.BeginHorizontal(); GUILayout.Label("Game Name:", _GUISkin.button);
                    GUILayout.Label("IP address:", _GUISkin.button);
                    GUILayout.Label("Port:", _GUISkin.button);
                    GUILayout.Label("Player Limit:", _GUISkin.button);
                    GUILayout.Label("Comments:", _GUISkin.button);
                    GUILayout.Label("Command:", _GUISkin.button); GUILayout.EndHorizontal();
                    if(hostDatas != null)
                    {
                        foreach (HostData item in hostDatas)
                        {
                            GUILayout.BeginHorizontal();
                            GUILayout.Label(item.gameName, _GUISkin.button);
                            string ips = string.Empty;
                            // A host with several addresses lists them one per line. Otherwise
                            // only the first address is shown.
                            if(item.ip.Length > 1)
                            {
                                foreach (string ip in item.ip)
                                {
                                    ips += ip + "\n";
                                }
                            }
                            else
                            {
                                ips = item.ip[0];
                            }
                            GUILayout.Label(ips, _GUISkin.button);
                            GUILayout.Label(item.port.ToString(), _GUISkin.button);
                            GUILayout.Label(item.connectedPlayers + "/" + item.playerLimit, _GUISkin.button);
                            GUILayout.Label(item.comment, _GUISkin.button);

                            // Clearing the refresh flag first removes the host table once the
                            // connection attempt starts.
                            if (GUILayout.Button("Join"))
                            {
                                isRefreshHosts = false;
                                ConnectToHost(item);
                                DisplayMessage("<color=yellow>Connecting to " + item.gameName + "</color>");
                            }
                            GUILayout.EndHorizontal();
                        }
                    }

                    // Escape only clears the refresh flag, so the table stays up while hostDatas
                    // still has entries.
                    if (Input.GetKey(KeyCode.Escape))
                    {
                        isRefreshHosts = false;
                    }

                    GUILayout.EndScrollView();

                    GUILayout.FlexibleSpace();
                    GUILayout.EndArea();
                }
                if (GUI.Button(new Rect(locX, locY + (h + deltaH) * 4, w, h), "Back to lobby"))
                {
                    SceneLoader.LoadNextLevel(string.Empty);
                }
            }
            
		//*****************************MAIN MENU*********************************
		}
        #endregion
        #region GAMEPLAY
        else
		{
            // Not playing means there is no local character, or it is immobilized, so the
            // character picker and observer buttons are offered.
            if (!IsPlaying)
            {
                if (Cursor.visible && !disableLegacyGUI)
                {
                    for (int i = 0; i < _PlayerPrefab.Length; i++)
                    {
                        if (GUI.Button(new Rect(locX, locY + (i * (h + deltaH)), w + 20, h), new GUIContent("Character:\n" + _PlayerPrefab[i].name, _PlayerPrefab[i].name)))
                        {
                            Debug.Log("Player " + i);
                            // Mathf.Max turns the unchosen team -1 into 0 for creation. In that
                            // case myTeam also becomes 0, so the name gets the suffix " 0", for
                            // example "P1 - Prefab 0".
                            myCharacter = GameRuleManager.Instance.ActiveGameRule.CreatePlayer(i, Mathf.Max(myTeam, 0));
                            
                            if (myTeam >= 0)
                            {
                                myCharacter.team = myTeam;
                            }
                            else
                            {
                                myTeam = 0;
                            }
                            myCharacter.name = Utils.StringConCat(PlayerPrefs.GetString("PlayerName"), " - ", myCharacter.name);
                            myCharacter.name += " " + myTeam;

                            Cursor.visible = false;
                        }
                        //Display where listen cursor
                        if (GUI.tooltip.Equals(_PlayerPrefab[i].name))
                        {
                            BasicTrianga item = _PlayerPrefab[i].GetComponent<BasicTrianga>();
                            Texture tex = item.characterData.previewLarge as Texture;
                            if (tex)
                            {
                                GUI.DrawTexture(new Rect(0, 0, CameraObserve.ObservingCamera.pixelWidth, CameraObserve.ObservingCamera.pixelHeight), tex, ScaleMode.ScaleToFit);
                            }

                            GUI.Label(new Rect(CameraObserve.ObservingCamera.pixelWidth / 4, locY + h, CameraObserve.ObservingCamera.pixelWidth / 4, h / 2), "<b>Wet Resistance:</b>");
                            // Each bar is pixelWidth / 8 scaled by the stat over a fixed divisor
                            // (wetMax / 2000, v / 100, weightResistant / 50, accuracyAid / 20).
                            // For example, a 1600-pixel-wide camera and a wetMax of 1000 give 200
                            // * 0.5 = 100 pixels.
                            GUI.Box(new Rect(CameraObserve.ObservingCamera.pixelWidth / 4 + CameraObserve.ObservingCamera.pixelWidth / 8, locY + h, CameraObserve.ObservingCamera.pixelWidth / 8 * item.wetMax / 2000.0f, CameraObserve.ObservingCamera.pixelHeight / 16), string.Empty);
                            GUI.Label(new Rect(CameraObserve.ObservingCamera.pixelWidth / 4, locY + h + CameraObserve.ObservingCamera.pixelHeight / 16.0f, CameraObserve.ObservingCamera.pixelWidth / 4, h / 2), "<b>Speed:</b>");
                            GUI.Box(new Rect(CameraObserve.ObservingCamera.pixelWidth / 4 + CameraObserve.ObservingCamera.pixelWidth / 8, locY + h + CameraObserve.ObservingCamera.pixelHeight / 16.0f, CameraObserve.ObservingCamera.pixelWidth / 8 * item.v / 100.0f, CameraObserve.ObservingCamera.pixelHeight / 16), string.Empty);

                            GUI.Label(new Rect(CameraObserve.ObservingCamera.pixelWidth / 4, locY + h + CameraObserve.ObservingCamera.pixelHeight / 16.0f * 2.0f, CameraObserve.ObservingCamera.pixelWidth / 4, h / 2), "<b>Strength:</b>");
                            GUI.Box(new Rect(CameraObserve.ObservingCamera.pixelWidth / 4 + CameraObserve.ObservingCamera.pixelWidth / 8, locY + h + CameraObserve.ObservingCamera.pixelHeight / 16.0f * 2.0f, CameraObserve.ObservingCamera.pixelWidth / 8 * item.weightResistant / 50, CameraObserve.ObservingCamera.pixelHeight / 16), string.Empty);

                            GUI.Label(new Rect(CameraObserve.ObservingCamera.pixelWidth / 4, locY + h + CameraObserve.ObservingCamera.pixelHeight / 16.0f * 3.0f, CameraObserve.ObservingCamera.pixelWidth / 4, h / 2), "<b>Accuracy:</b>");
                            GUI.Box(new Rect(CameraObserve.ObservingCamera.pixelWidth / 4 + CameraObserve.ObservingCamera.pixelWidth / 8, locY + h + CameraObserve.ObservingCamera.pixelHeight / 16.0f * 3.0f, CameraObserve.ObservingCamera.pixelWidth / 8 * item.accuracyAid / 20.0f, CameraObserve.ObservingCamera.pixelHeight / 16), string.Empty);
                            
                            GUIStyle style = new GUIStyle(GUI.skin.box);
                            style.alignment = TextAnchor.MiddleCenter;
                            GUI.Box(new Rect(CameraObserve.ObservingCamera.pixelWidth / 4, CameraObserve.ObservingCamera.pixelHeight / 2, CameraObserve.ObservingCamera.pixelWidth / 2, CameraObserve.ObservingCamera.pixelHeight / 3), new GUIContent(string.Empty, _PlayerPrefab[i].GetComponent<BasicTrianga>().characterData.symbol), style);
                            GUI.Box(new Rect(CameraObserve.ObservingCamera.pixelWidth / 4, CameraObserve.ObservingCamera.pixelHeight / 2, CameraObserve.ObservingCamera.pixelWidth / 2, CameraObserve.ObservingCamera.pixelHeight / 3), new GUIContent("<color=blue><b>" + _PlayerPrefab[i].name + "</b>\n\n" + _PlayerPrefab[i].GetComponent<BasicTrianga>().characterSummary + "</color>"), GUI.skin.GetStyle("box"));
                        }
                    }

                    if (GUI.Button(new Rect(CameraObserve.ObservingCamera.pixelWidth / 2 - w / 2, CameraObserve.ObservingCamera.pixelHeight - h, w, h), "Advanced settings"))
                    {
                        advancedSetting = !advancedSetting;
                    }
				}
                else if(!disableLegacyGUI)
                {
                    advancedSetting = false;
                }

              

                //Observe
                if (CameraObserve.Instance.observed == null)
                    Cursor.visible = true;

                if (!disableLegacyGUI)
                {
                    // One observe button per active character, stacked down the right edge. Null
                    // slots leave a gap rather than shifting later buttons up.
                    for (int i = 0; i < BasicTrianga.ActiveCharacterCount; i++)
                    {
                        if (BasicTrianga.AllCharacters[i])
                        {
                            if (GUI.Button(new Rect(CameraObserve.ObservingCamera.pixelWidth - w - 20 - deltaW, locY + (i * (h + deltaH)), w + 20, h), "Observe:\n" + BasicTrianga.AllCharacters[i].name))
                            {
                                SwitchObserve(BasicTrianga.AllCharacters[i].gameObject);
                                Cursor.visible = false;
                            }
                        }
                    }
                }
            }
            else if (Cursor.visible && !disableLegacyGUI)
            {
                if (GUI.Button(new Rect(CameraObserve.ObservingCamera.pixelWidth / 2 - w / 2, locY + h + deltaH, w, h), "<b>Resume (F1/Esc)</b>"))
                {
                    Cursor.visible = false;
                    advancedSetting = false;
                }

                if (GUI.Button(new Rect(locX, locY, w, h), "Switch Character"))
                {
                    // Destroys the current character. Update then clears IsPlaying, which brings
                    // the character picker back.
                    DestroyMyPlayer();
                }
                if (GUI.Button(new Rect(CameraObserve.ObservingCamera.pixelWidth / 2 - w / 2, CameraObserve.ObservingCamera.pixelHeight - h, w, h), "Advanced settings"))
                {
                    advancedSetting = !advancedSetting;
                }
            }

            if (Cursor.visible && !disableLegacyGUI)
            {
                if (GUI.Button(new Rect(CameraObserve.ObservingCamera.pixelWidth / 2 - w / 2, locY, w, h), "Halt the Game"))
                {
                    ShutDownGame();
                }
                if (Network.isServer && spawnedBot > 0)
                {
                    // Placed one row below the last character button, using the inspector prefab
                    // count.
                    if (GUI.Button(new Rect(locX, locY + (h + deltaH) * _PlayerPrefab.Length, w + 20, h), "Clear all AI"))
                    {
                        ClearAllAI();
                    }
                }
            }
			
			
			
            // The scoreboard shows only while the "Score" button is held. It lists entries in
            // order and stops at the first null.
            if (Input.GetButton("Score") && !disableLegacyGUI)
            {
				GUILayout.BeginArea(new Rect(CameraObserve.ObservingCamera.pixelWidth / 4, locY + h, CameraObserve.ObservingCamera.pixelWidth / 2, CameraObserve.ObservingCamera.pixelHeight - h), GUI.skin.box);
                advSettScrolls = GUILayout.BeginScrollView(advSettScrolls);
                GUILayout.BeginHorizontal();
                GUILayout.Label("<b>Score Board</b>", GUILayout.MaxWidth(CameraObserve.ObservingCamera.pixelWidth / 4));
                GUILayout.Label("<b>Scored</b>");
                GUILayout.Label("<b>Defeated</b>");
                GUILayout.EndHorizontal();
				for (int i = 0; i < listScore.Count; i++)
				{
                    GUILayout.BeginHorizontal();
					if (listScore[i] != null)
					{
                        BasicTrianga scoreObject = listScore[i].GetComponent<BasicTrianga>();
                        if (scoreObject)
                        {
                            GUILayout.FlexibleSpace();
                            GUILayout.Label(string.Concat("Team: ", scoreObject.team, ", ", scoreObject.name), GUILayout.MaxWidth(CameraObserve.ObservingCamera.pixelWidth / 4));

                            if (scoreObject.getRecord() != null)
                            {
                                GUILayout.Label(scoreObject.getRecord().getTakeDown().ToString(), GUILayout.MaxWidth(CameraObserve.ObservingCamera.pixelWidth / 16));
                                GUILayout.Label(scoreObject.getRecord().getDefeated().ToString(), GUILayout.MaxWidth(CameraObserve.ObservingCamera.pixelWidth / 16));
                            }
                        }
					}
					else
					{
                        break;
					}
                    GUILayout.EndHorizontal();
				}
                GUILayout.FlexibleSpace();
                GUILayout.EndScrollView();
                GUILayout.EndArea();
            }

            //Enter chat mode
            if (Event.current.keyCode == KeyCode.Return && Event.current.type == EventType.KeyDown)
            {
                if (toggleChat)
                {
                    toggleChat = false;
                    if (tempMessString.Length > 0)
                    {
                        if (chatMode == CHAT_TOALL)
                        {
                            PutDialogMessage("<b><color=blue>" + PlayerPrefs.GetString("PlayerName") + ":</color></b> " + tempMessString, DIALOG_MESSAGE.ALL);
                        }
                        else
                        {
                            PutDialogMessage("<color=yellow><b>[Ally]" + PlayerPrefs.GetString("PlayerName") + ":</b> " + tempMessString + "</color>", DIALOG_MESSAGE.ALLY);
                        }
                        tempMessString = string.Empty;
                    }
                }
                suspressEnter = true;
                Event.current.Use();
            }
            else if (Event.current.character == '\n')
            {
                suspressEnter = false;
            }
            // ResetInputAxes clears the axis and button state for this frame, so the key that
            // opened chat does not also drive gameplay input.
            if (Input.GetButtonUp("Chat"))
            {
                Debug.Log("Pressed chat");
                toggleChat = !toggleChat;
                Input.ResetInputAxes();
                suspressEnter = true;

            }





            // The chat input area sits at three quarters of the screen height, below the log
            // rectangle.
            GUILayout.BeginArea(new Rect(0,CameraObserve.ObservingCamera.pixelHeight*3/4,chatRect.width,chatRect.height));
            if (!Cursor.visible)
            {
                GUILayout.Label(Utils.StringConCat("<b><color=blue><size=20>Chat mode: ", chatMode, "</size></color></b>"));
            }
            if (toggleChat)
            {
                chatBoxTimeCount = chatBoxTime;
                // The field is named and focused again every frame while chat is open, so typing
                // always goes to it.
                GUI.SetNextControlName("ChatMess");
                tempMessString = GUILayout.TextField(tempMessString);
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("---Send---"))
                {
                    if (tempMessString.Length > 0)
                    {
                        if (chatMode == CHAT_TOALL)
                        {
                            PutDialogMessage("<b><color=blue>" + PlayerPrefs.GetString("PlayerName") + ":</color></b> " + tempMessString, DIALOG_MESSAGE.ALL);
                        }
                        else
                        {
                            PutDialogMessage("<color=yellow><b>[Ally]" + PlayerPrefs.GetString("PlayerName") + ":</b> " + tempMessString + "</color>", DIALOG_MESSAGE.ALLY);
                        }
                        tempMessString = string.Empty;
                        toggleChat = !toggleChat;
                    }
                }
                GUILayout.EndHorizontal();
                GUI.FocusControl("ChatMess");
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndArea();
        }
        #endregion

        // The log shows while its timer runs, and always in the main menu.
        if (chatBoxTimeCount > 0.0f || !Network.isClient && !Network.isServer)
        {
            GUILayout.BeginArea(chatRect);
            GUIStyle chatBGStyle = new GUIStyle(GUI.skin.box);
            GUIStyle originalVertStyle = new GUIStyle(GUI.skin.verticalScrollbar);
            GUIStyle originalVertThumbStyle = new GUIStyle(GUI.skin.verticalScrollbarThumb);
            try
            {
                // With input closed, the log's box and scrollbar backgrounds are cleared so text
                // floats over the scene. The thumb is changed on the shared skin itself, so the
                // copy taken above is written back after drawing.
                if (!toggleChat)
                {
                    chatBGStyle.normal.background = null;
                    originalVertStyle.normal.background = null;
                    GUI.skin.verticalScrollbarThumb.normal.background = null;
                }
                chatScrolls = GUILayout.BeginScrollView(chatScrolls, false, toggleChat,
                    GUI.skin.horizontalScrollbar, originalVertStyle, chatBGStyle);
                GUILayout.Label(messageString);
                GUILayout.EndScrollView();
            }
            catch (Exception)
            {
            }
            // Runs whether or not drawing threw, because the exception is swallowed above, so the
            // shared skin's thumb style is restored and the area is closed every frame.
            GUI.skin.verticalScrollbarThumb = originalVertThumbStyle;
            GUILayout.EndArea();
        }

        GUI.skin.label.fontSize = fontSize;
    }

    #region Network Logic
    /// <summary>
    /// Starts a connection and marks it in progress. OnConnectedToServer or OnFailedToConnect clear
    /// the flag later. Clearing levelChanged here means only a completed level handshake sets it
    /// again. Needs a registered Instance for the message.
    /// </summary>
    public static void ConnectToHost(string hostName, int port)
    {
        Debug.Log("Connect to host name: " + hostName + ", my ip:" + Network.player.ipAddress);
        Instance.DisplayMessage("Connecting to host name: " + hostName + ", my ip:" + Network.player.ipAddress);
        levelChanged = false;
        Network.Connect(hostName, port);
        isConnecting = true;
        
    }
    /// <summary>
    /// A null host ends with a chat message and no attempt. Otherwise the whole address array goes
    /// to Network.Connect, while only the first address is logged.
    /// </summary>
    public static void ConnectToHost(HostData hd)
    {
        if(hd == null)
        {
            Instance.DisplayMessage("<color=red>Server has shutted down, abort connection...</color>");
            return;
        }
        Debug.Log("Connect to host name: " + hd.ip[0] + ", my ip:" + Network.player.ipAddress);
        Instance.DisplayMessage("Connecting to host name: " + hd.ip[0] + ", my ip:" + Network.player.ipAddress);
        levelChanged = false;
        Network.Connect(hd.ip, hd.port);
        isConnecting = true;
    }

    /// <summary>
    /// Runs on the server. If the client's scene path differs from the server's, the client is told
    /// and then disconnected with notification. If it matches, the groups 0 and 2 that
    /// OnPlayerConnected blocked are opened again.
    /// </summary>
    [RPC]
    void ServerLevelHandler(NetworkPlayer nPlayer, string levelPath)
    {
        if (SceneManager.GetActiveScene().path != levelPath)
        {
            PutDialogMessage("<color=red>Level load failed. Disconnecting...</color>", DIALOG_MESSAGE.SOMEONE, nPlayer);
            Network.CloseConnection(nPlayer, true);
        }
        else
        {
            Network.SetReceivingEnabled(nPlayer, 0, true);
            Network.SetReceivingEnabled(nPlayer, 2, true);
        }
    }

    /// <summary>
    /// Runs on the client. The prefix is stored first so ClientLoadComplete can apply it after
    /// loading. If a different scene is needed, SceneLoader loads it, and a refused load
    /// disconnects with a 200 ms timeout. If the client is already in the right scene, it completes
    /// at once.
    /// </summary>
    [RPC]
    protected void ChangeLevel (string levelPath,string bundle, int levelPrefix)
    {
        lastLevelPrefix = levelPrefix;
		if (levelPath != SceneLoader.currentScene)
		{
            if (!SceneLoader.LoadNextLevel(levelPath, bundle))
            {
                DisplayMessage("<color=red>Incompatible Version. The connection will now shutdown...</color>");
                Network.Disconnect(200);
            }
		}
		else
		{
			ClientLoadComplete();
		}
	}

    /// <summary>
    /// The prefix is set before the handshake RPCs are sent. ServerLevelHandler unblocks this
    /// player, RequestSync asks for the rule state, and then the local player viewer is created.
    /// </summary>
    void ClientLoadComplete()
    {
        levelChanged = true;
        Network.SetLevelPrefix(lastLevelPrefix);
        NetworkViewComponent.RPC("ServerLevelHandler", RPCMode.Server, Network.player, SceneManager.GetActiveScene().path);
        NetworkViewComponent.RPC("RequestSync", RPCMode.Server, Network.player);
        myNetPlayerViewer = NetPlayerViewer.CreatePlayerID(PlayerPrefs.GetString("PlayerName"));
    }

	/// <summary>
	/// Returns to a bare menu state after disconnecting. It destroys characters, items (removing
	/// their buffered RPCs), objects tagged Player or MaskMan, and all viewers, resets the bot
	/// count, then re-runs Awake to rebind settings and the instance.
	/// </summary>
	private void ClearNetworkStage() {
        levelChanged = false;
		foreach (BasicTrianga item in BasicTrianga.AllCharacters)
		{
			if (item)
			{
				Destroy(item.gameObject);
			}
		}
		foreach (Item itemObject in Item.AllItem())
		{
            if (itemObject)
            {
                if (itemObject.NetworkViewComponent)
                {
                    Network.RemoveRPCs(itemObject.NetworkViewComponent.viewID);
                }
                Destroy(itemObject.gameObject);
            }
		}
		GameObject[] objects = GameObject.FindGameObjectsWithTag("Player");
		foreach (GameObject item in objects)
		{
			Destroy(item);
		}
	

		objects = GameObject.FindGameObjectsWithTag("MaskMan");
		foreach (GameObject item in objects)
		{
			Destroy(item);
		}
		NetPlayerViewer[] viewers = NetPlayerViewer.AllNetPlayerViewers;
		foreach (NetPlayerViewer item in viewers)
		{
			if (item)
			{
				Destroy(item.gameObject);
			}
		}

		spawnedBot = 0;
		
		
		Awake();
        System.GC.Collect();
	}
	
	//Master Server
	private void RefreshHostsMaster()
	{
		// Results arrive later through OnMasterServerEvent with HostListReceived, which replaces
		// this list. The request string must match the type string that StartServer registers.
		hostDatas = new List<HostData>();
		MasterServer.ClearHostList();
		MasterServer.RequestHostList(serverSettings._NameTypeHost + serverSettings.GetVersion());
		isRefreshHosts = true;
	}

	private void RefreshHostsLAN()
	{
        // Without a discovery component, the lists are still emptied but no lookup starts.
        // Otherwise the lookup ends after 10 seconds through StopRefreshLAN.
        hostDatas.Clear();
        rawHostData.Clear();
        if (!netDiscovery)
        {
            return;
        }
        SetupBroadcast();
		netDiscovery.HostLookup();
        isRefreshHosts = true;
        StartCoroutine(StopRefreshLAN(10.0f));
	}

    IEnumerator StopRefreshLAN(float timedOut)
    {
        yield return new WaitForSeconds(timedOut);
        StopRefreshingHost();
    }
    /// <summary>
    /// Ends both master server and LAN refreshing. It also unsubscribes the LAN handler that
    /// SetupBroadcast added.
    /// </summary>
    public void StopRefreshingHost()
    {
        isRefreshHosts = false;
        MasterServer.ClearHostList();
        if (netDiscovery)
        {
            netDiscovery.StopBroadcasting();
            netDiscovery.onReceived -= OnLANHostFound;
        }
    }

    /// <summary>
    /// Accepts a serialized HostData message. If parsing fails it builds an entry from the sender
    /// address and the local port setting. Duplicate raw messages are ignored.
    /// </summary>
    [Obsolete("Obsoleted: Should not be used anymore.")]
    public void LANHostFound(string ip,string message)
    {
        if (hostDatas != null)
        {
            HostData hd = new HostData();
            try
            {
                hd = (HostData)Utils.XMLStringToObject(message, hd.GetType());
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                hd.gameType = serverSettings._NameTypeHost;
                hd.ip = new string[] { ip };
                hd.comment = "Local LAN Server";
                hd.port = serverSettings._port;
            }
            
            if (!rawHostData.Contains(message))
            {
                hostDatas.Add(hd);
                rawHostData.Add(message);
            }
        }
        isRefreshHosts = false;
    }
    /// <summary>
    /// Payloads are XML HostData strings, as produced in StartServer. A payload that fails to
    /// parse, including one that is not a string, becomes a "Local LAN Server" entry with the
    /// sender's address and this side's configured port.
    /// </summary>
    private void OnLANHostFound(string ip, int port, object message)
    {
        if (hostDatas != null)
        {
            HostData hd = new HostData();
            try
            {
                string strMessage = (string)message;
                hd = (HostData)Utils.XMLStringToObject(strMessage, typeof(HostData));
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString(), this);
                hd.gameType = serverSettings._NameTypeHost;
                hd.ip = new string[] { ip };
                hd.comment = "Local LAN Server";
                hd.port = serverSettings._port;
            }

            // Duplicates are checked against the raw payload, not the parsed entry, so two
            // different payloads describing the same host are both listed.
            if (!rawHostData.Contains(message))
            {
                hostDatas.Add(hd);
                rawHostData.Add(message);
            }
        }
    }
    private void NoLANServerFound()
    {
        isRefreshHosts = false;
        DisplayMessage("<b><color=red>No LAN Server found</color></b>");
    }
    
    /// <summary>
    /// Does nothing while already connected. Ports are tried upward from _port until one opens: if
    /// 2133 fails socket creation, 2134 is tried next, and an exception also moves on to the next
    /// port. A public server asks for NAT only when it has no public address.
    /// </summary>
    public void StartServer()
    {
        if (Network.isServer || Network.isClient)
            return;
        try
        {
            
            bool retry = true;
            NetworkConnectionError error = NetworkConnectionError.NoError;
            while(retry)
            {
                try
                {
                    bool useNAT = false;
                    if (serverSettings.isPublicServer)
                    {
                        useNAT = !Network.HavePublicAddress();
                    }
                    error = Network.InitializeServer(serverSettings._MaxConnection, serverSettings._port, useNAT);
                    // A port in use is a socket that cannot be created: the next port is tried.
                    retry = error == NetworkConnectionError.CreateSocketOrThreadFailure;
                    if (retry)
                        serverSettings._port++;
                }
                catch(Exception)
                {
                    serverSettings._port++;
                }
                
            }
            // Any failure other than a busy socket ends the loop, and the exception carries the
            // error name to the catch below, which shows it in chat.
            if (error != NetworkConnectionError.NoError)
                throw new Exception(error.ToString());
            DisplayMessage("<b><color=lime>*********Server started!*********</color></b>");

            DisplayMessage("<b><color=lime>Host name: "+ serverSettings._NameGame +"</color></b>");
			DisplayMessage("<b><color=lime>IP:" + Network.player.ipAddress + "</color></b>");
            DisplayMessage("<b><color=lime>Port:" + serverSettings._port + "</color></b>");
            DisplayMessage("<b><color=lime>Waiting for players...</color></b>");
            // The game name is overwritten from the active rule parameters after the startup
            // messages are shown. The overwritten name is what the master server and LAN broadcast
            // advertise.
            if(GameRuleManager.Instance && GameRuleManager.Instance.ActiveParameters != null)
                serverSettings._NameGame = GameRuleManager.Instance.ActiveParameters.gameName;
            if (serverSettings.isPublicServer)
            {
                MasterServer.RegisterHost(serverSettings._NameTypeHost +serverSettings.GetVersion(), serverSettings._NameGame, Application.loadedLevelName);
                DisplayMessage("<b><color=yellow>Registering Online Services</color></b>");
            }
            
            //Local: LAN
            HostData data = new HostData() { ip = new string[] { Network.player.ipAddress }, gameName = serverSettings._NameGame, gameType = serverSettings._NameTypeHost, port = serverSettings._port , playerLimit = serverSettings._MaxConnection };
            if (netDiscovery)
            {
                SetupBroadcast(Utils.ObjectToXMLString(data));
                netDiscovery.BroadcastHost();
            }
           
            // The server is on its own level by definition. The prefix is bumped so messages from
            // an earlier session's level are ignored.
            levelChanged = true;
            lastLevelPrefix++;
            Network.SetLevelPrefix(lastLevelPrefix);
        }
        catch (Exception e)
        {
            DisplayMessage("<color=red><b>Cannot start server:</b>" + e.Message + "</color>");
            Debug.LogError(e.Message + "\n" + e.StackTrace);
        }
    }

    /// <summary>
    /// A server saves its settings under the "NetStart" entry and leaves the master server list.
    /// Both sides stop LAN broadcasting and disconnect.
    /// </summary>
    public void ShutDownGame()
    {
        Debug.Log("Stop Playing");

        isRefreshHosts = false;
        DisplayMessage("<b><color=lime>*********Server shutdown*********</color></b>");

        if (Network.isServer)
        {
            GameSettingsManager.PushEntry("NetStart", serverSettings);
            GameSettingsManager.SaveToFile();
            MasterServer.UnregisterHost();
        }

        if (netDiscovery)
        {
            netDiscovery.StopBroadcasting();
        }

        Network.Disconnect();
    }


    public void OnlinePlay()
    {
        Debug.Log("Refresh Host");
        DisplayMessage("<b><color=yellow>Getting hosts list</color></b>");

        DisplayMessage("<b><color=yellow>Host game: " + serverSettings._NameTypeHost + "</color></b>");
        RefreshHostsMaster();
    }

    public void LANPlay()
    {
        Debug.Log("LAN Play");
        DisplayMessage("<b><color=yellow>Getting LAN hosts list</color></b>");
        RefreshHostsLAN();
    }
    //*****************SPAWN PLAYER*****************

    public void DestroyMyPlayer()
    {
        // Resetting to -1 makes the next character pick start from team 0. The record is copied to
        // the viewer first so stats survive a character switch. The view ID is read before
        // Network.Destroy so its buffered RPCs can still be removed afterwards.
        myTeam = -1;

        if (myCharacter)
        {
            myNetPlayerViewer.playerRecord = myCharacter.getRecord();
            if (myCharacter.NetworkViewComponent)
            {
                NetworkViewID viewID = myCharacter.NetworkViewComponent.viewID;
                Network.Destroy(myCharacter.gameObject);
                Network.RemoveRPCs(viewID); 
            }
            else
            {
                UnityEngine.Object.Destroy(myCharacter.gameObject);
            }


            myNetPlayerViewer.Team = 0;
        }
    }

    /// <summary>
    /// Server only. Only characters that are AI-controlled, have AILevel above 0 and whose exact
    /// type is BasicTrianga are destroyed, so subclasses stay. All AI viewers are then destroyed by
    /// view ID.
    /// </summary>
    public void ClearAllAI()
    {
        if (!Network.isServer)
            return;
        BasicTrianga[] findSB = BasicTrianga.AllCharacters;
        for (int i = 0; i < findSB.Length; i++)
        {
            if (findSB[i] == null)
                continue;
            if (findSB[i].controlledByAI && findSB[i].GetType() == typeof(BasicTrianga) && findSB[i].AILevel > 0)
            {
                Network.Destroy(findSB[i].gameObject);
            }
        }

        NetPlayerViewer[] viewers = NetPlayerViewer.GetViewers(item => item.isAI);
        for (int j = 0; j < viewers.Length; j++)
        {
            if (viewers[j])
            {
                Network.Destroy(viewers[j].NetworkViewComponent.viewID);
            }
        }
			
        spawnedBot = 0;
    }

    #endregion
    /// <summary>
    /// Ignores a missing object. Otherwise it hands the object to the camera and hides the cursor
    /// for gameplay.
    /// </summary>
    public void SwitchObserve(GameObject newObserveObj)
    {
        if (!newObserveObj)
            return;
        CameraObserve.Instance.SwitchObserve(newObserveObj);
        Cursor.visible = false;
    }

    #region Callbacks

    /// <summary>
    /// The host list is no longer needed once connected, and clearing rawHostData lets the same
    /// hosts be found again on a later search.
    /// </summary>
    private void OnConnectedToServer()
    {
        isConnecting = false;
        hostDatas.Clear();
        rawHostData.Clear();
        Debug.Log("Connected to server");
        DisplayMessage("<color=lime>Connected to server</color>");
    }
    private void OnFailedToConnect(NetworkConnectionError error)
    {
        isConnecting = false;
        Debug.Log("Could not connect to server: " + error);
        DisplayMessage("<color=red><b>Failed to connect to server:\n"+error+"</b></color>");
    }

    /// <summary>
    /// Any master server event ends the refreshing state. A successful registration only reports.
    /// While LAN discovery is running, other events are ignored so LAN results stay. A received
    /// list replaces hostDatas, and remaining events are reported as failures.
    /// </summary>
    private void OnMasterServerEvent(MasterServerEvent evt)
    {
        isRefreshHosts = false;
        if (evt == MasterServerEvent.RegistrationSucceeded)
        {
            DisplayMessage("<b><color=lime>*********Online Service started*********</color></b>");
            return;
        }
        else if (NetDiscovery.Instance && NetDiscovery.Instance.running)
        {
            return;
        }
        else if (evt == MasterServerEvent.HostListReceived)
        {
            hostDatas = new List<HostData>(MasterServer.PollHostList());
            if (hostDatas.Count != 0)
            {
                DisplayMessage("<b><color=lime>Retrieved host list</color></b>");
            }
            else
            {
                DisplayMessage("<b><color=red>No host found</color></b>");
            }
        }
        else
        {
            DisplayMessage("<b><color=red>Failed to start online service:</color></b>\n<color=red>" + evt.ToString() + "\nThe server will now run in LAN.</color>");
        }

        if (evt == MasterServerEvent.RegistrationFailedNoServer)
        {

            DisplayMessage("<b><color=red>Failed to start online service:</color></b>\n<color=red>" + evt.ToString() + "\nThe server will now run in LAN.</color>");
        }
    }

    /// <summary>
    /// The host's own player viewer is created here, then the game rule starts on the server.
    /// </summary>
    private void OnServerInitialized()
    {
        hostDatas.Clear();
        Debug.Log("Server initialized and ready");
        DisplayMessage("<color=lime>Server initialized and ready</color>");

        myNetPlayerViewer = NetPlayerViewer.CreatePlayerID(PlayerPrefs.GetString("PlayerName"));
        
        if (GameRuleManager.Instance)
        {
            GameRuleManager.Instance.PlayGame();
        }
    }

    /// <summary>
    /// Every AI character adds one to the bot count. Only a human character whose NetworkView is
    /// owned here becomes myCharacter; characters without a view count as not owned. A BasicTrianga
    /// is given the observing camera as its reference transform, then the camera switches to it.
    /// </summary>
    void OnPlayerGameObjectCreated(BasicCharacterBase createdPlayer)
    {
        if (!createdPlayer)
            return;
        if (createdPlayer.controlledByAI)
            spawnedBot++;
        if ((createdPlayer.NetworkViewComponent ?
            createdPlayer.NetworkViewComponent.isMine : false) && !createdPlayer.controlledByAI)
        {
            if (Application.isEditor)
            {
                Debug.Log("Net player viewer is null? " + (myNetPlayerViewer == null), this);
                if (myNetPlayerViewer == null)
                {
                    Debug.Log("Me (NetStarter) is null? " + (this != null), this);
                }
            }

            if (myNetPlayerViewer != null)
            {
                myNetPlayerViewer.PlayerMainGameObject = createdPlayer;
            }
            myCharacter = createdPlayer;
            if (typeof(BasicTrianga).IsAssignableFrom(createdPlayer.GetType()))
            {
                ((BasicTrianga)createdPlayer).basedOn = CameraObserve.ObservingCamera.transform;
            }
            SwitchObserve(createdPlayer);
        }
	}
    
    /// <summary>
    /// On the server, a new player's messages on groups 0 and 2 are ignored until
    /// ServerLevelHandler confirms its level. The rule type and its XML parameters are sent before
    /// ChangeLevel, so the client has the rule before it loads.
    /// </summary>
    void OnPlayerConnected (NetworkPlayer player) {
        Debug.Log(player.ToString() + " Connected!");
        DisplayMessage("<b><color=lime>*********Player connected*********</color></b>");
		if (Network.isServer)
        {
            if (NetworkViewComponent)
            {
                Network.SetReceivingEnabled(player, 0, false);
                Network.SetReceivingEnabled(player, 2, false);

                if (GameRuleManager.Instance)
                {
                    string assemblyQualifiedNameRule = GameRuleManager.Instance.ActiveGameRule.GetType().AssemblyQualifiedName;
                    string assemblyQualifiedNameRuleParam = GameRuleManager.Instance.ActiveParameters.GetType().AssemblyQualifiedName;
                    string ruleParamContent = Utils.ObjectToXMLString(GameRuleManager.Instance.ActiveParameters);
                    NetworkViewComponent.RPC("SyncGameRuleType", player, assemblyQualifiedNameRule, assemblyQualifiedNameRuleParam, ruleParamContent);
                }
            }
            NetworkViewComponent.RPC("ChangeLevel",player, SceneLoader.currentScene,SceneLoader.currentBundlePath, lastLevelPrefix);
        }
    }

	/// <summary>
	/// The leave notice is shown only when the player had a viewer. The player's buffered RPCs and
	/// network objects are then removed from the session.
	/// </summary>
	void OnPlayerDisconnected (NetworkPlayer player) {
		
		NetPlayerViewer viewer = NetPlayerViewer.GetViewer(player);
		if (viewer)
		{
			PutDialogMessage(Utils.RichTextColorWrapper( "Player diconnected: "+viewer.PlayerName, Color.yellow),DIALOG_MESSAGE.ALL);
		}
		
		Debug.Log("Clean up after player " + player);
	    Network.RemoveRPCs(player);
		Network.DestroyPlayerObjects(player);
	}
	
	/// <summary>
	/// The rule stops before the stage is cleared.
	/// </summary>
	void OnDisconnectedFromServer(NetworkDisconnection info)
	{
		DisplayMessage("<b><color=lime>*********Disconnected*********</color></b>");
		Debug.Log("Disconnected");
        if (GameRuleManager.Instance)
        {
            GameRuleManager.Instance.StopPlaying();
        }
		ClearNetworkStage();
	}

    /// <summary>
    /// Both types are resolved by assembly-qualified name, and if either is missing nothing
    /// happens. The parameters are deserialized into the resolved type and installed before
    /// PlayGame starts the rule.
    /// </summary>
    [RPC]
    void SyncGameRuleType(string ruleAssemblyName, string ruleParamAssemblyName, string ruleParamContent)
    {
        if (GameRuleManager.Instance)
        {
            Type ruleType = Type.GetType(ruleAssemblyName);
            Type ruleParamType = Type.GetType(ruleParamAssemblyName);
            if (ruleType != null && ruleParamType != null)
            {
                object obj = Utils.XMLStringToObject(ruleParamContent, ruleParamType);
                GameRuleManager.Instance.ActiveParameters = (RuleParametersBase)obj;
                if (!GameRuleManager.Instance.PlayGame(ruleType))
                {
                    Debug.LogError("Game Rule not found!");
                }
                else
                {
                    Debug.LogWarning("Game found: " + GameRuleBase.CurrentPlayingGameRule.ruleName);
                }
            }
        }
    }

    /// <summary>
    /// Server side of the handshake: the current rule pushes its state to the player who just
    /// finished loading.
    /// </summary>
    [RPC]
    void RequestSync(NetworkPlayer player)
    {
        if (Network.isServer)
        {
            GameRuleBase.CurrentPlayingGameRule.SyncCurrentState(player);
        }
    }

    #endregion
    #region Game Evaluation

    /// <summary>
    /// A character stays in while its wetness fraction is below 1: 0.75 remains and 1.0 is out.
    /// Null slots are skipped.
    /// </summary>
    public GameObject[] GetPlayersLeft()
    {
        List<GameObject> players = new List<GameObject>();
        GameObject c;
        BasicTrianga[] chars = BasicTrianga.AllCharacters;
        for (int i = 0; i < chars.Length; i++)
        {
            c = chars[i];

            if (c && c.GetComponent<BasicTrianga>().getWet01() < 1.0f)
            {
                players.Add(c);
            }
        }

        return players.ToArray();

    }
    /// <summary>
    /// Distinct nonzero teams among the remaining characters, so team 0 never counts. For example,
    /// teams 1, 1, 0 and 2 give [1, 2].
    /// </summary>
    public int[] GetTeamsLeft()
    {
        GameObject[] players = GetPlayersLeft();
        List<int> teams = new List<int>();

        foreach (GameObject item in players)
        {
            BasicTrianga a = item.GetComponent<BasicTrianga>();
            if (!teams.Contains(a.team) && a.team != 0)
            {
                teams.Add(a.team);
            }
        }

        return teams.ToArray();
    }

    /// <summary>
    /// Records go to p1's viewer: a same-team take-down counts as wrong, and otherwise p2's object
    /// is logged as a take-down. A character taking itself down changes no record. On the server
    /// during IN_ROUND, p1's team loses 10 points for a same-team take-down and gains 10 otherwise,
    /// when the team exists.
    /// </summary>
    public void TakeDownEval(BasicCharacterBase p1, BasicCharacterBase p2)
    {
        if (!p1.Equals(p2))
        {
            NetPlayerViewer p1p = NetPlayerViewer.GetViewer(p1);
            if (p1.IsSameTeam(p2))
            {

                if (p1p)
                {
                    p1p.playerRecord.WrongTakeDown();
                }
            }
            else
            {

                if (p1p)
                {
                    p1p.playerRecord.TakeDown(p2.gameObject);
                }
            }
        }

        if (Network.isServer && serverSettings._GameState == GameState.IN_ROUND)
        {
            TeamData p1Team = GameRuleBase.CurrentPlayingGameRule.teamManager.GetTeam(p1.team);
            if (p1.IsSameTeam(p2))
            {
                if(p1Team != null)
                    p1Team.teamScore -= 10;
            }
            else
            {
                if (p1Team != null)
                    p1Team.teamScore += 10;
            }
        }
    }

    #endregion

    /// <summary>
    /// Shown only when the hit object is the one being observed. The indicator is parented to the
    /// observing camera and aimed from the hit position.
    /// </summary>
    public void WetIndicator(GameObject me, Vector3 pos)
    {
        if (hitIndicator && CameraObserve.Instance)
        {
            GameObject obs = CameraObserve.Instance.observed;
			
            if (hitIndicator.GetComponent<HitIndicator>() && obs == me)
            {
                GameObject effect = GameObject.Instantiate(hitIndicator);
                effect.transform.parent = CameraObserve.ObservingCamera.transform;
                effect.GetComponent<HitIndicator>().setFromPosition(pos);
                effect.SetActive(true);
            }
        }

    }

    /// <summary>
    /// The local indicator runs on every peer. Only the server relays, sending view IDs instead of
    /// objects. A character without a view is sent as a default ID.
    /// </summary>
    void OnHitEvent(BasicCharacterBase source, BasicCharacterBase dest, float wetValue, Vector3 position)
    {
        if (dest)
        {
            WetIndicator(dest.gameObject, position);
        }
        if (Network.isServer)
        {
            NetworkViewID sourceID = (source.NetworkViewComponent) ?
                source.NetworkViewComponent.viewID : new NetworkViewID();
            NetworkViewID destID = (dest.NetworkViewComponent) ?
                dest.NetworkViewComponent.viewID : new NetworkViewID();
            NetworkViewComponent.RPC("RemotedOnHitEvent", RPCMode.Others, sourceID, destID, wetValue, position);
        }
    }
    /// <summary>
    /// The IDs are resolved back to characters, with null where no view is found, and the event is
    /// raised again locally. On a client this reaches OnHitEvent, whose relay is server-only, so
    /// the event is not sent back.
    /// </summary>
    [RPC]
    void RemotedOnHitEvent(NetworkViewID source, NetworkViewID dest, float wetValue, Vector3 position)
    {
        NetworkView sourceView = NetworkView.Find(source),
            destView = NetworkView.Find(dest);
        BasicCharacterBase scharbase = (sourceView)?sourceView.gameObject.GetComponent<BasicCharacterBase>():null,
            dcharbase = (destView) ? destView.gameObject.GetComponent<BasicCharacterBase>() : null;
        WaterBalloon.InvokeHitEvent(scharbase, dcharbase, wetValue, position);
    }

    /// <summary>
    /// Server-only relay of take-downs. The weapon tag travels as an int and is cast back on
    /// receipt.
    /// </summary>
    void OnTakeDownEvent(BasicCharacterBase source, BasicCharacterBase dest, GarlaToTag weapon)
    {
        if (Network.isServer)
        {
            NetworkViewID sourceID = (source.NetworkViewComponent) ?
                source.NetworkViewComponent.viewID : new NetworkViewID();
            NetworkViewID destID = (dest.NetworkViewComponent) ?
                dest.NetworkViewComponent.viewID : new NetworkViewID();
            NetworkViewComponent.RPC("RemotedOnTakeDownEvent", RPCMode.Others, sourceID, destID, (int)weapon);
        }
    }

    /// <summary>
    /// Resolves the IDs the same way as RemotedOnHitEvent and raises the take-down locally, without
    /// sending it on again.
    /// </summary>
    [RPC]
    void RemotedOnTakeDownEvent(NetworkViewID source, NetworkViewID dest, int weapon)
    {
        NetworkView sourceView = NetworkView.Find(source),
            destView = NetworkView.Find(dest);
        BasicCharacterBase scharbase = (sourceView) ? sourceView.gameObject.GetComponent<BasicCharacterBase>() : null,
            dcharbase = (destView) ? destView.gameObject.GetComponent<BasicCharacterBase>() : null;
        WaterBalloon.InvokeTakeDownEvent(scharbase, dcharbase, (GarlaToTag)weapon);
    }

    /// <summary>
    /// The chat timer pauses while input is open, and the console closes chat. Escape or F1 toggle
    /// the cursor, and the lock state follows its visibility. IsPlaying means a live character that
    /// is not immobilized, and while connected the camera is held on that character.
    /// </summary>
    void Update ()
    {
        if (!toggleChat && chatBoxTimeCount > 0.0f)
        {
            chatBoxTimeCount -= Time.deltaTime;
        }

        if (GameConsole.ToggleConsole)
        {
            toggleChat = false;
        }

        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.F1))
        {
            Cursor.visible = !Cursor.visible;
        }

        if (Cursor.visible)
        {
            Cursor.lockState = CursorLockMode.None;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
        }

        IsPlaying = myCharacter;

        if (IsPlaying)
            IsPlaying = !myCharacter.IsImmobilized;

        if (Network.isServer || Network.isClient)
        {
            if (IsPlaying)
            {
                if (CameraObserve.Instance && myCharacter ? CameraObserve.Instance.ObservedClass != myCharacter : false)
                {
                    SwitchObserve(myCharacter.gameObject);
                }
            }

            //Talkin
            if (!string.IsNullOrEmpty(GameSettings.Instance.audioSettings.microphoneDevice))
            {
                if (Input.GetButton("VoiceChat"))
                {
                    //Transmit audio
                    if (!Microphone.IsRecording(GameSettings.Instance.audioSettings.microphoneDevice))
                    {
                        //Start recording so we can send voice if needed
                        voice.clip = Microphone.Start(GameSettings.Instance.audioSettings.microphoneDevice, true, 1, 5512);
                        voice.Play();
                        voiceUpdateTime = Time.time;
                    }
                    else
                    {
                        if (Time.time - voiceUpdateTime >= 0.9f)
                        {
                            //If all of our below semiconditions are met then send voice
                            if (Network.isClient || Network.isServer)
                            {
                                float[] data = new float[voice.clip.samples * voice.clip.channels];
                                voice.clip.GetData(data, 0);
                                SendVoice(voice.clip.channels, voice.clip.frequency, data);
                                voiceUpdateTime = Time.time;
                            }
                        }

                        //Just to make sure we're still playing
                        if (!voice.isPlaying)
                        {
                            voice.Play();
                            voice.volume = 0;
                        }
                    }
                }
                else if (Microphone.IsRecording(GameSettings.Instance.audioSettings.microphoneDevice) && !voice.isPlaying)
                {
                    if (voice.clip != null)
                    {
                        if (Network.isClient || Network.isServer)
                        {
                            float[] data = new float[voice.clip.samples * voice.clip.channels];
                            voice.clip.GetData(data, 0);
                            SendVoice(voice.clip.channels, voice.clip.frequency, data);
                        }
                    }
                    //Make sure we stop listening when we're done
                    voice.Stop();
                    voice.clip = null;
                    Microphone.End(GameSettings.Instance.audioSettings.microphoneDevice);
                }

            }


            // A BasicTrianga character's talking flag mirrors the voice button every frame while
            // connected.
            BasicCharacterBase objectChar = myCharacter;
            if (objectChar)
            {
                if (typeof(BasicTrianga).IsAssignableFrom(objectChar.GetType()))
                {
                    BasicTrianga objectBasic = (BasicTrianga)objectChar;
                    if (objectBasic)
                        objectBasic.isTalking = Input.GetButton("VoiceChat");
                }
            }
        }

        // Toggles between the two modes, and any mode other than ally switches to ally.
        if (Input.GetButtonDown("SwitchChat"))
        {
            if (chatMode.Equals(CHAT_ALLY))
            {
                Debug.Log("Chatting with all");
                chatMode = CHAT_TOALL;
            }
            else
            {
                Debug.Log("Chatting with ally");
                chatMode = CHAT_ALLY;
            }
        }
    }

    /// <summary>
    /// Removes the static event handlers so the destroyed instance is no longer called. Removing a
    /// handler that is absent has no effect.
    /// </summary>
    private void OnDestroy()
    {
        Debug.Log("Unregistering event...");
        BasicCharacterBase.onCharCreated -= OnPlayerGameObjectCreated;
        WaterBalloon.onHitEvent -= OnHitEvent;
        WaterBalloon.onTakeDownEvent -= OnTakeDownEvent;
    }
    /// <summary>
    /// Handlers are removed before the session shuts down, so the disconnect does not call back
    /// into game events.
    /// </summary>
    private void OnApplicationQuit()
    {
        OnDestroy();
        ShutDownGame();
    }
}
