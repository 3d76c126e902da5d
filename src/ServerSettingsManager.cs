using System.Collections;
using System.Collections.Generic;
using UnityEngine;
#if UNITY_5_3 || UNITY_5_4 || UNITY_5_5 || UNITY_5_6 || UNITY_2017_1_OR_NEWER
using UnityEngine.UI;
#endif
using GarlaTo.GameRule;

public class ServerSettingsManager : BSGUIBase
{
    [System.Serializable]
    public class GUIComponent
    {
        public Canvas CanvasObject;
        public Button StartServer;
        public Button ButtonResume;
        public Button ButtonDisconnect;
        public Button ButtonSwitchChar;
        public Button Multiplay;
        public GameObject PanelMultiplay;
        public Button OnlinePlay;
        public Button LANPlay;
        public Button DirectPlay;
		public Button Options;
        public Button BackToLobby;
        public Text GameModeDescription;
		public Button FFA;
		public Button TFFA;
		public Button TWave;
		public Button CTP;
		public Button SBG;
        public Button OKCreateServer;
        public Button CancelServer;
        public Button serverSettings;
        public GameObject PanelPlayMode;
        public Scrollbar scrollbarPlayMode;
        public RectTransform PanelHostSettingsLabel;
        public RectTransform PanelHostSettingsValue;
        public Text TextGameModeInfo;
        public InputField inputPort;
        public InputField inputMaxConn;
        public Toggle isPublicServer;
        public InputField inputGamename;
        public Text TextTeam;
        public Slider SliderTeam;
		public Toggle autoBalance;
        public Text TextAI;
        public Slider SliderAILevel;
        public InputField maxAI;
        public InputField inputTimerPerRound;
        public InputField inputTimerPreRound;
        public Button OKSettings;
        public GameObject PanelCharacter;
        public GameObject ScrollViewContentCharacter;
        public GameObject PanelSwitchChar;
        public GameObject PanelCharacterObserve;
		public Button ButtonBackToObserving;
		public Image ImageCharacter;
		public RawImage ImageCharacterRaw;
		public Image ImageCharacterSymbol;
		public Slider SliderCharWet;
		public Slider SliderCharSpeed;
		public Slider SliderCharStrength;
		public Slider SliderCharAccuracy;
		public Text TextCharDesc;
		public GameObject PanelTeamSelect;
        public GameObject PanelGameStatus;
        public GameObject BoxObserving;
        public GameObject BoxEventGUI;
        public GameObject BoxPlayerEventGUI;
        public Text TextEventGUI;
        public Text TextPlayerEventGUI;
        public GameObject BoxTimer;
        public Text TextTimer;
		public GameObject PanelScoreBoard;
        public Scrollbar ScrollScore;
    }

    protected class GUIForCharacter
    {
        public BSObjectBehaviour attachedCharacter= null;
        public Button observeButton = null;

        public GUIForCharacter(BSObjectBehaviour character, Button observingButton)
        {
            attachedCharacter = character;
            observeButton = observingButton;
        }
    }

    /// <summary>
    /// Prefabs that will be instantiated when start
    /// </summary>
    [Tooltip("Prefabs that will be instantiated when start")]
    public GameObject[] otherPrefabs = new GameObject[0];

    public NetStart netStart = null;
    public SettingsManager _optionCanvasPrefab;
    public BSGUIButtonWarper _ButtonPrefab;
    public BSGUIButtonWarper _ButtonImagePrefab;
    public TableScoreElement _TableScoreElementPrefab;

    //------------------------------
    public GUIComponent guiComponent;

    protected List<GUIForCharacter> listGUIForCharacter = new List<GUIForCharacter>();

    private NetStart.ServerSettings serverSettings;
    private Animator anim;
    private SettingsManager optionCanvas = null;

    private int animState = ANIMSTATE_SHOW_MENU;

    public const int ANIMSTATE_HIDE_ALL = 0;
    public const int ANIMSTATE_SHOW_MENU = 1;
    public const int ANIMSTATE_SHOW_PLAYMODE = 11;
    public const int ANIMSTATE_SHOW_SERVERSETTING = 12;
    public const int ANIMSTATE_SHOW_OBSERVING = 2;
    public const int ANIMSTATE_SHOW_CHARSELECT = 3;
    public const int ANIMSTATE_SHOW_CHARSELECT_CHAR = 31;
    public const int ANIMSTATE_SHOW_CHARSELECT_TEAM = 32;
    public const int ANIMSTATE_SHOW_SCOREBOARD = 4;
    public const int ANIMSTATE_SHOW_MULTIPLAYER = 5;
    public const int ANIMSTATE_SHOW_MULTIPLAYER_DIRECTJOIN = 51;
    public const int ANIMSTATE_SHOW_MULTIPLAYER_HOSTDATA = 52;

    private int selectedCharacterIndex = -1;

    // Use this for initialization
    void Awake()
    {
        anim = GetComponent<Animator>();
    }

    public void OnAnyButtonClick()
    {
        animState = ANIMSTATE_HIDE_ALL;
    }

    public void OnStartServerClick()
    {
        OnAnyButtonClick();
        Debug.Log("Start server click");
        animState = ANIMSTATE_SHOW_PLAYMODE;
    }

    

	public void OnOKCreateServerClick()
    {
        OnAnyButtonClick();
        guiComponent.OKCreateServer.interactable = false;
        if (NetStart.ClientOnly)
        {
            return;
        }
        OnOKServerSettingsClick();
        if (Network.isClient || Network.isServer)
        {
            return;
        }
        netStart.StartServer();
        animState = ANIMSTATE_SHOW_OBSERVING;
    }

    public void OnButtonResumeClick()
    {
        Cursor.visible = false;
        Debug.Log("Resume...");
    }

    public void OnButtonDisconnectClick()
    {
        netStart.ShutDownGame();

		Transform[] childs = guiComponent.PanelTeamSelect.transform.GetComponentsInChildren<Transform>();
		for(int i = 0; i < childs.Length; ++i)
		{
			if(childs[i] != guiComponent.PanelTeamSelect.transform)
				Destroy(childs[i].gameObject);
		}
		Utils.DeleteAllChild(guiComponent.PanelCharacterObserve.transform);
    }

    public void OnSwitchCharacterClick()
    {
        netStart.DestroyMyPlayer();
        OnBackToCharSelectClick();
    }

	public void OnSwitchTeamClick()
	{
	}

    public void OnOptionsClick()
    {
        if(optionCanvas)
        {
            return;
        }

		OnAnyButtonClick();
        if (_optionCanvasPrefab)
		{
			animState = ANIMSTATE_HIDE_ALL;

			optionCanvas = Instantiate(_optionCanvasPrefab.gameObject).GetComponent<SettingsManager>();
			optionCanvas.onQuit = OnCloseOption;
		}
    }



    public void OnBackToLobbyClick()
    {
        OnButtonDisconnectClick();
        SceneLoader.LoadNextLevel(string.Empty);
    }

    public void OnServerSettingsClick()
    {
        if (Network.isServer || Network.isClient)
        {
            return;
        }
        OnAnyButtonClick();
        animState = ANIMSTATE_SHOW_SERVERSETTING;
    }

    public void OnOKServerSettingsClick()
    {
        OnAnyButtonClick();
        if (NetStart.ClientOnly)
        {
            return;
        }
        animState = ANIMSTATE_SHOW_PLAYMODE;

        PlayerPrefs.SetFloat("AILevel", guiComponent.SliderAILevel.value);
    }

    public void OnPlayModeButtonClick(Button button)
    {
        ObjectDescriptions descriptions = button.GetComponent<ObjectDescriptions>();
        if (descriptions)
        {
            guiComponent.GameModeDescription.text = "<b><i><size=40><color=cyan>Game mode: " + descriptions.descriptions[0] + "</color></size></i></b>\n\n" + descriptions.descriptions[1];
            guiComponent.TextGameModeInfo.text = descriptions.descriptions[0];
        }

        for (int i = 0; i < button.transform.parent.childCount; ++i)
        {
            if (button.transform.parent.GetChild(i) == button.transform)
            {
                guiComponent.scrollbarPlayMode.value = i / (button.transform.parent.childCount - 1.0f);
                break;
            }
        }
    }

    public void OnCloseOption()
    {
        animState = ANIMSTATE_SHOW_MENU;
    }

    public void OnSelectGameRule(GameRuleBase gameRule)
    {
        if(GameRuleManager.Instance)
        {
            if (guiComponent.PanelHostSettingsLabel)
            {
                Utils.DeleteAllChild(guiComponent.PanelHostSettingsLabel);
            }
            if (guiComponent.PanelHostSettingsValue)
            {
                Utils.DeleteAllChild(guiComponent.PanelHostSettingsValue);
            }

            GameRuleManager.Instance.ActiveGameRule = gameRule;
            
            Utils.GenerateGUI(GameRuleManager.Instance.ActiveParameters, guiComponent.PanelHostSettingsLabel, guiComponent.PanelHostSettingsValue, OnServerSettingsParamValueChange);
            OnServerSettingsClick();

            guiComponent.TextGameModeInfo.text = gameRule.ruleName;
        }
    }

    void OnServerSettingsParamValueChange(object obj, object value, Text fieldLabel, UnityEngine.Object control)
    {
        if (control != null && typeof(Component).IsAssignableFrom(control.GetType()))
        {
            BSGUIContentElement contentElement = ((Component)control).GetComponent<BSGUIContentElement>();
            if (contentElement && value != null)
            {
                contentElement.textObjectContent = value.ToString();
            }
        }
    }

    #region CameraObserve
    IEnumerator DelayedAnimationState(int animState, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        this.animState = animState;
    }

    public void OnCharacterSelectClick(int instanceID)
    {
        for (int i = 0; i < netStart.PlayerPrefabs.Length; ++i)
        {
            GameObject playerObject = netStart.PlayerPrefabs[i];
            if(playerObject.GetInstanceID() == instanceID)
            {
                OnCharacterSelectClick(playerObject.GetComponent<BasicCharacterBase>());
                selectedCharacterIndex = i;
                break;
            }
        }

    }

    void OnCharacterSelectClick(BasicCharacterBase character)
    {
        if (!character)
        {
            return;
        }

        if (typeof(BasicTrianga).IsAssignableFrom(character.GetType()))
        {
            BasicTrianga tri = (BasicTrianga)character;
            guiComponent.SliderCharWet.maxValue = 2000.0f;
            guiComponent.SliderCharWet.minValue = 1000.0f;
            guiComponent.SliderCharSpeed.maxValue = 100.0f;
            guiComponent.SliderCharSpeed.minValue = 50.0f;
            guiComponent.SliderCharStrength.maxValue = 100.0f;
            guiComponent.SliderCharAccuracy.maxValue = 20.0f;
            guiComponent.SliderCharAccuracy.minValue = 10.0f;
            guiComponent.SliderCharWet.value = tri.wetMax;
            guiComponent.SliderCharSpeed.value = tri.v;
            guiComponent.SliderCharStrength.value = tri.weightResistant;
            guiComponent.SliderCharAccuracy.value = tri.accuracyAid;
        }
		if (guiComponent.ImageCharacter && character.characterData.previewLarge)
		{
			guiComponent.ImageCharacter.sprite = Sprite.Create(character.characterData.previewLarge, new Rect(0, 0, character.characterData.previewLarge.width, character.characterData.previewLarge.height), new Vector2(0.5f, 0.5f));
			guiComponent.ImageCharacter.type = Image.Type.Simple;
			guiComponent.ImageCharacter.preserveAspect = true;
        }
        
        //video character preview
        if (guiComponent.ImageCharacterRaw)
        {
            if(guiComponent.ImageCharacterRaw.texture && guiComponent.ImageCharacterRaw.texture.GetType().IsAssignableFrom(typeof(MovieTexture)))
            {
                MovieTexture mov = (MovieTexture)(guiComponent.ImageCharacterRaw.texture);
                mov.Stop();
            }
            if (character.characterData != null && character.characterData.charPreview)
            {
                guiComponent.ImageCharacterRaw.texture = character.characterData.charPreview;
                character.characterData.charPreview.loop = false;
                character.characterData.charPreview.Play();
            }
        }
        
        if(character.characterData != null)
        {
            if (character.characterData.symbol)
            {
                guiComponent.ImageCharacterSymbol.sprite = Sprite.Create(character.characterData.symbol, new Rect(0, 0, character.characterData.symbol.width, character.characterData.symbol.height), new Vector2(0.5f, 0.5f));
                guiComponent.ImageCharacterSymbol.type = Image.Type.Simple;
                guiComponent.ImageCharacterSymbol.preserveAspect = true;
            }
            guiComponent.TextCharDesc.text = "<b>" + character.characterData.name + "</b>\n\n" + character.characterData.charDescription;

        }

        animState = ANIMSTATE_SHOW_CHARSELECT;
        StartCoroutine(DelayedAnimationState(ANIMSTATE_SHOW_CHARSELECT_CHAR, 0.01f));
    }

    public void ClearPlayerSelectMenu()
    {
        if(guiComponent.ScrollViewContentCharacter)
        {
            Utils.DeleteAllChild(guiComponent.ScrollViewContentCharacter.transform);
        }        
    }

    public void CreatePlayerSelectMenu()
    {
        if(guiComponent.ScrollViewContentCharacter)
        {
            for (int i = 0; i < GameRuleBase.CurrentPlayingGameRule.playerPrefabs.Length; ++i)
            {
                GameObject playerObject = GameRuleBase.CurrentPlayingGameRule.playerPrefabs[i];

                if (_ButtonPrefab)
                {
                    BSGUIButtonWarper newB = Instantiate(_ButtonPrefab.gameObject).GetComponent<BSGUIButtonWarper>();
                    newB.text = playerObject.name;
                    newB.transform.SetParent(guiComponent.ScrollViewContentCharacter.transform, false);

                    newB.onClick.AddListener(() => OnCharacterSelectClick(playerObject.GetInstanceID()));
                }
            }
        }
    }

    public void OnTeamSelectClick(int team)
    {
        if (selectedCharacterIndex >= 0)
        {
            //HACK:destroy movie player
            if(guiComponent.ImageCharacterRaw && guiComponent.ImageCharacterRaw.texture && guiComponent.ImageCharacterRaw.texture.GetType().IsAssignableFrom(typeof(MovieTexture)))
            {
                MovieTexture mov = (MovieTexture)(guiComponent.ImageCharacterRaw.texture);
                mov.Stop();
            }
            netStart.SetTeam(team);
            BasicCharacterBase charObj = GameRuleManager.Instance.ActiveGameRule.CreatePlayer(selectedCharacterIndex, team);
			Cursor.visible = false;
            selectedCharacterIndex = -1;
        }
    }

    public void OnBackToMainClick()
    {
        OnAnyButtonClick();
        animState = ANIMSTATE_SHOW_MENU;
        selectedCharacterIndex = -1;
    }
    #endregion

    #region CameraObserve
    public void OnCharacterObserveClick(BasicTrianga character)
    {
        if (character)
        {
            netStart.SwitchObserve(character.gameObject);
        }
        Utils.DeleteAllChild(guiComponent.PanelCharacterObserve.transform);
    }

    public void OnBackToCharSelectClick()
    {
        OnAnyButtonClick();
        animState = ANIMSTATE_SHOW_CHARSELECT;
    }
	#endregion

	#region Multiplayer
    public void OnButtonDirectConnectClick(InputField fieldHostName)
    {
        OnAnyButtonClick();
        animState = ANIMSTATE_HIDE_ALL;
        string ip = fieldHostName.text;
        int port = NetStart.serverSettings._port;
        NetStart.ConnectToHost(ip, port);
    }

    public void OnButtonDirectConnectClick(InputField fieldHostName, InputField fieldHostPort)
    {
        OnAnyButtonClick();
        animState = ANIMSTATE_HIDE_ALL;
        string ip = fieldHostName.text;
        int port = NetStart.serverSettings._port;
        int.TryParse(fieldHostPort.text, out port);
        if(port == 0)
        {
            port = NetStart.serverSettings._port;
        }
        NetStart.ConnectToHost(ip, port);
    }

    public void OnMultiplayerClick()
    {
        if (NetStart.IsRefreshHosts)
        {
            return;
        }
        OnAnyButtonClick();
        animState = ANIMSTATE_SHOW_MULTIPLAYER;
    }

    public void OnLANPlayClick()
    {
        if (NetStart.IsRefreshHosts)
        {
            return;
        }
        NetStart.Instance.StopRefreshingHost();
        OnAnyButtonClick();
        animState = ANIMSTATE_SHOW_MULTIPLAYER_HOSTDATA;
        netStart.LANPlay();
    }

    public void OnOnlinePlayClick()
    {
        if (NetStart.IsRefreshHosts)
        {
            return;
        }
        NetStart.Instance.StopRefreshingHost();
        OnAnyButtonClick();
        animState = ANIMSTATE_SHOW_MULTIPLAYER_HOSTDATA;
        netStart.OnlinePlay();
    }

    public void OnButtonDirectJoinClick()
    {
        if (NetStart.IsRefreshHosts)
        {
            return;
        }
        NetStart.Instance.StopRefreshingHost();
        OnAnyButtonClick();
        animState = ANIMSTATE_SHOW_MULTIPLAYER_DIRECTJOIN;
    }
	#endregion

    private void OnStartGameRule(GameRuleBase rule)
    {
        ClearPlayerSelectMenu();
        CreatePlayerSelectMenu();

        Utils.DeleteAllChild(guiComponent.PanelTeamSelect.transform);
        Utils.DeleteAllChild(guiComponent.PanelScoreBoard.transform);

        int numTeams = GameRuleBase.CurrentPlayingGameRule.RuleParameter.teamCount;

        if (numTeams == 0)
        {
            if (_ButtonPrefab)
            {
                BSGUIButtonWarper newB = Instantiate(_ButtonPrefab.gameObject).GetComponent<BSGUIButtonWarper>();
                newB.text = "Go!";
                newB.transform.SetParent(guiComponent.PanelTeamSelect.transform, false);

                newB.onClick.AddListener(() => OnTeamSelectClick(0));
            }
            if (guiComponent.PanelScoreBoard.transform.childCount == 0)
            {
                TableScoreElement scoreElement = Instantiate(_TableScoreElementPrefab.gameObject).GetComponent<TableScoreElement>();
                scoreElement.transform.SetParent(guiComponent.PanelScoreBoard.transform, false);
                scoreElement.ObservedTeamData = new TeamData(0);
            }

        }
        else if(numTeams > 0)
        {
            //HACK:here we just want to avoid NPE
            if (_ButtonPrefab)
            {
                for (int team = 1; team <= numTeams; ++team)
                {
                    BSGUIButtonWarper newB = Instantiate(_ButtonPrefab.gameObject).GetComponent<BSGUIButtonWarper>();
                    newB.text = "Join Team  " + team;
                    newB.transform.SetParent(guiComponent.PanelTeamSelect.transform, false);

                    int teamNumber = team;
                    newB.onClick.AddListener(() => OnTeamSelectClick(teamNumber));
                }
            }

            for (int i = 0; i < GameRuleBase.CurrentPlayingGameRule.teamManager.TeamCount; ++i)
            {
                TableScoreElement scoreElement = Instantiate(_TableScoreElementPrefab.gameObject).GetComponent<TableScoreElement>();
                scoreElement.transform.SetParent(guiComponent.PanelScoreBoard.transform, false);
                scoreElement.ObservedTeamData = GameRuleBase.CurrentPlayingGameRule.teamManager.GetTeam(i + 1);
            }            
        }

    }

    private void OnEndGameRule()
    {
        ClearPlayerSelectMenu();
    }
    #region UNITY
    void OnServerInitialized()
    {
        animState = ANIMSTATE_SHOW_CHARSELECT;
    }

    void OnConnectedToServer()
    {
        animState = ANIMSTATE_SHOW_CHARSELECT;
    }

    void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        animState = ANIMSTATE_SHOW_MENU;
    }

    void OnEnable()
    {
        GameRuleBase.onStartGameRule += OnStartGameRule;
        GameRuleBase.onEndGameRule += OnEndGameRule;
    }

    void Start()
    {
        netStart = NetStart.Instance;

        if (GameRuleBase.CurrentPlayingGameRule)
        {
            OnStartGameRule(GameRuleBase.CurrentPlayingGameRule);
        }
		if(Network.connections.Length > 0)
		{
			animState = ANIMSTATE_SHOW_CHARSELECT;
		}

        netStart = NetStart.Instance;

        if (guiComponent.PanelPlayMode && GameRuleManager.Instance && _ButtonImagePrefab)
        {
            ScrollRect scroll = guiComponent.PanelPlayMode.GetComponent<ScrollRect>();
            if (scroll && scroll.content)
            {

                Utils.DeleteAllChild(scroll.content);
                GameRuleBase[] allRules = GameRuleManager.Instance.AllSupportedGameRules;
                foreach (GameRuleBase gameRule in allRules)
                {
                    BSGUIButtonWarper newB = Instantiate(_ButtonImagePrefab.gameObject).GetComponent<BSGUIButtonWarper>();

                    newB.contentSprite = gameRule.preview;

                    newB.text = gameRule.ruleName;
                    newB.transform.SetParent(scroll.content, true);
                    newB.transform.localScale = Vector3.one;

                    newB.onClick.AddListener(() => OnSelectGameRule(gameRule));
                }
            }
        }
        for (int i = 0; i < otherPrefabs.Length; ++i)
        {
            if (otherPrefabs[i])
            {
                Instantiate(otherPrefabs[i]);
            }
        }
        try
        {
			if(Network.connections.Length > 0)
			{
				Utils.DeleteAllChild(guiComponent.PanelCharacterObserve.transform);
				if (BasicTrianga.ActiveCharacterCount > 0)
				{
					BasicTrianga[] chars = BasicTrianga.AllCharacters;
					foreach (BasicTrianga tri in chars)
					{
						BSGUIButtonWarper newB = Instantiate(_ButtonPrefab.gameObject).GetComponent<BSGUIButtonWarper>();
						newB.text = tri ? tri.PlayerName : tri.name;
						newB.transform.SetParent(guiComponent.PanelCharacterObserve.transform, false);

						newB.onClick.AddListener(() => OnCharacterObserveClick(tri));
					}
				}
			}
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex.Message + "\n" + ex.StackTrace);
        }

    }

    void Update()
    {

        if (!netStart)
        {
            netStart = NetStart.Instance;
            animState = ANIMSTATE_HIDE_ALL;
            return;
        }

        if (guiComponent.PanelGameStatus.activeInHierarchy != !NetStart.IsPlaying)
        {
            guiComponent.PanelGameStatus.SetActive(!NetStart.IsPlaying);
        }

        bool timerOn = GameRuleManager.Instance.ActiveGameRule ? GameRuleManager.Instance.ActiveGameRule.RoundTimer > 0.0f : false;
        if (guiComponent.BoxTimer.activeInHierarchy != timerOn)
        {
            guiComponent.BoxTimer.SetActive(timerOn);
        }
        guiComponent.OKCreateServer.interactable = (!Network.isServer && !Network.isClient);

        //--------------OBSERVING----------

        bool shouldShowObserving = (CameraObserve.ObserveIndex > -1) ? true : false;
        shouldShowObserving |= !NetStart.IsPlaying;
        shouldShowObserving &= Network.isClient || Network.isServer; //at least some of us are connecting

        if(shouldShowObserving != guiComponent.BoxObserving.activeInHierarchy)
        {
            guiComponent.BoxObserving.SetActive(shouldShowObserving);
        }
        //--------------OBSERVING END----------

        if (!Cursor.visible)
		{
			animState = ANIMSTATE_HIDE_ALL;
			if (Input.GetButton("Score"))
			{
				animState = ANIMSTATE_SHOW_SCOREBOARD;
				if (guiComponent.ScrollScore)
				{
					guiComponent.ScrollScore.value = Mathf.Clamp01(guiComponent.ScrollScore.value + Input.mouseScrollDelta.y);
				}
			}
		}
		else
		{
			if (animState == ANIMSTATE_HIDE_ALL && !optionCanvas)
			{
				animState = ANIMSTATE_SHOW_MENU;
			}

            if (netStart.myCharacter)
            {
                if (guiComponent.PanelCharacter.activeInHierarchy)
                {
                    guiComponent.PanelCharacter.SetActive(false);
                }
                if (!guiComponent.PanelSwitchChar.activeInHierarchy)
                {
                    guiComponent.PanelSwitchChar.SetActive(true);
                }
            }
            else
            {
                if (!guiComponent.PanelCharacter.activeInHierarchy)
                {
                    guiComponent.PanelCharacter.SetActive(true);
                }
                if (guiComponent.PanelSwitchChar.activeInHierarchy)
                {
                    guiComponent.PanelSwitchChar.SetActive(false);
                }
            }
            if (animState == ANIMSTATE_SHOW_MENU || animState == ANIMSTATE_SHOW_OBSERVING)
            {
                if(!netStart.myCharacter)
                {
                    if (Network.isClient || Network.isServer)
                    {
                        animState = ANIMSTATE_SHOW_OBSERVING;
                    }
                    else
                    {
                        animState = ANIMSTATE_SHOW_MENU;
                    }
                }
            }
		}

        try
        {
            if (guiComponent.PanelCharacterObserve.transform.childCount != BasicTrianga.AllCharacters.Length)
            {
                if (_ButtonPrefab && NetStart.LevelChanged)
                {
                    Utils.DeleteAllChild(guiComponent.PanelCharacterObserve.transform);

                    if (BasicTrianga.ActiveCharacterCount > 0)
                    {
                        BasicTrianga[] chars = BasicTrianga.AllCharacters;
                        foreach (BasicTrianga tri in chars)
                        {
                            BSGUIButtonWarper newB = Instantiate(_ButtonPrefab.gameObject).GetComponent<BSGUIButtonWarper>();
                            newB.text = tri ? tri.PlayerName : tri.name;
                            newB.transform.SetParent(guiComponent.PanelCharacterObserve.transform, false);

                            newB.onClick.AddListener(() => OnCharacterObserveClick(tri));
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex.Message + "\n" + ex.StackTrace);
        }

        if (!Network.isClient && !Network.isServer)
        {
            if (!guiComponent.StartServer.gameObject.activeInHierarchy)
            {
                guiComponent.StartServer.gameObject.SetActive(true);
            }
            if (guiComponent.StartServer.interactable != !NetStart.IsConnecting)
            {
                guiComponent.StartServer.interactable = !NetStart.IsConnecting;
            }

            guiComponent.StartServer.gameObject.SetActive(!NetStart.ClientOnly);

            if (guiComponent.ButtonResume.gameObject.activeInHierarchy)
            {
                guiComponent.ButtonResume.gameObject.SetActive(false);
            }

            if (guiComponent.ButtonSwitchChar.gameObject.activeInHierarchy)
            {
                guiComponent.ButtonSwitchChar.gameObject.SetActive(false);
            }

            if (guiComponent.ButtonDisconnect.gameObject.activeInHierarchy)
            {
                guiComponent.ButtonDisconnect.gameObject.SetActive(false);
            }

			if (!guiComponent.Multiplay.gameObject.activeInHierarchy)
            {
                guiComponent.Multiplay.gameObject.SetActive(true);
            }
            if (guiComponent.Multiplay.interactable != !NetStart.IsConnecting)
            {
                guiComponent.Multiplay.interactable = !NetStart.IsConnecting;
            }

            if (guiComponent.BoxEventGUI.activeInHierarchy)
            {
                guiComponent.BoxEventGUI.SetActive(false);
            }

            if (guiComponent.BoxPlayerEventGUI.activeInHierarchy)
            {
                guiComponent.BoxPlayerEventGUI.SetActive(false);
            }

            if (guiComponent.BackToLobby.interactable != !NetStart.IsConnecting)
            {
                guiComponent.BackToLobby.interactable = !NetStart.IsConnecting;
            }

            if (guiComponent.PanelTeamSelect.transform.childCount > 0)
            {
                Utils.DeleteAllChild(guiComponent.PanelTeamSelect.transform);
            }
            if (guiComponent.PanelScoreBoard.transform.childCount > 0)
            {
                Utils.DeleteAllChild(guiComponent.PanelScoreBoard.transform);
            }

            if (!NetStart.IsRefreshHosts && animState == ANIMSTATE_SHOW_MULTIPLAYER_HOSTDATA)
            {
                if (NetStart.HostsData.Length <= 0)
                {
                    animState = ANIMSTATE_SHOW_MULTIPLAYER;
                }
            }
        }
        else
        {
            if (guiComponent.StartServer.gameObject.activeInHierarchy)
            {
                guiComponent.StartServer.gameObject.SetActive(false);
            }
            if (!guiComponent.ButtonResume.gameObject.activeInHierarchy)
            {
                guiComponent.ButtonResume.gameObject.SetActive(true);
            }

            if (netStart.myCharacter)
            {
                if (!guiComponent.ButtonSwitchChar.gameObject.activeInHierarchy)
                {
                    guiComponent.ButtonSwitchChar.gameObject.SetActive(true);
                }
            }
            else
            {
                if (guiComponent.ButtonSwitchChar.gameObject.activeInHierarchy)
                {
                    guiComponent.ButtonSwitchChar.gameObject.SetActive(false);
                }
            }

            if (!guiComponent.ButtonDisconnect.gameObject.activeInHierarchy)
            {
                guiComponent.ButtonDisconnect.gameObject.SetActive(true);
            }

            if (guiComponent.Multiplay.gameObject.activeInHierarchy)
            {
                guiComponent.Multiplay.gameObject.SetActive(false);
            }


            if (anim.GetInteger("State") == ANIMSTATE_SHOW_PLAYMODE)
            {
                animState = ANIMSTATE_SHOW_OBSERVING;
            }

            //UPDATE NOTIFIERS

            if (GameRuleBase.CurrentPlayingGameRule)
            {
                System.TimeSpan t = System.TimeSpan.FromSeconds(GameRuleBase.CurrentPlayingGameRule.RoundTimer);
                string timerStr = t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00");
                if (!guiComponent.TextTimer.text.Equals(timerStr))
                {
                    guiComponent.TextTimer.text = timerStr;
                }

                bool notificationActive = false;

                notificationActive = !string.IsNullOrEmpty(GameRuleBase.CurrentPlayingGameRule.RuleEventMessage);
                if (guiComponent.BoxEventGUI.activeInHierarchy != notificationActive)
                {
                    guiComponent.BoxEventGUI.SetActive(notificationActive);
                }
                guiComponent.TextEventGUI.text = GameRuleBase.CurrentPlayingGameRule.RuleEventMessage;

                if (CameraObserve.Instance)
                {
                    string playerNotification = GameRuleBase.CurrentPlayingGameRule.GetCharacterNotification(CameraObserve.Instance.ObservedClass);
                    bool playerNotiActive = !string.IsNullOrEmpty(playerNotification);
                    if (guiComponent.BoxPlayerEventGUI.activeInHierarchy != playerNotiActive)
                    {
                        guiComponent.BoxPlayerEventGUI.SetActive(playerNotiActive);
                    }
                    guiComponent.TextPlayerEventGUI.text = playerNotification;
                }

            }

        }

        anim.SetInteger("State", animState);
        anim.SetBool("HideAll", NetStart.LevelChanged == false && Network.connections.Length > 0);
    }

    void OnDisable()
    {
        GameRuleBase.onStartGameRule -= OnStartGameRule;
        GameRuleBase.onEndGameRule -= OnEndGameRule;

    }
    #endregion

}
