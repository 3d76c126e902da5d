/*
 * Runs the settings menu. Start hides every panel and fills the controls from the screen,
 * PlayerPrefs and gameSettings. The Show methods only set animState, and each frame Update passes
 * it to the canvas animator's "State" integer, which moves the panels. Update also locks the
 * player-name field during a network session and closes the menu when Escape is pressed or the
 * cursor is hidden. Closing destroys the object, and OnDestroy then calls onQuit and saves the
 * settings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GarlaTo.UI;

public class SettingsManager : MonoBehaviour {
    [System.Serializable]
    public class CanvasObjects
    {
        public Canvas canvas;
        public Animator canvasAnimator;

        public Dropdown VideoResolution;
        public Toggle FullScreenToggle;
        public Transform AVideoText;
        public Transform AVideoValue;

        public GameObject PanelVideo;
        public GameObject PanelAudio;
        public GameObject PanelMultiplayer;

        public Transform RecordingDevices;
        public Transform AAudioText;
        public Transform AAudioValue;

        public InputField PlayerName;

        public Transform AGPlayText;
        public Transform AGPlayValue;
        public CanvasObjects(Canvas canvas)
        {
            // Relies on Unity's object truth test, so a missing or destroyed canvas leaves both
            // canvas and canvasAnimator unset.
            if(canvas)
            {
                this.canvas = canvas;
                canvasAnimator = this.canvas.GetComponent<Animator>();
            }
        }
    }
    public delegate void OnQuit();
    public OnQuit onQuit;

    public GameSettings gameSettings;

    /// <summary>
    /// Of these prefabs, InitGUI uses _dropDownPrefab or _buttonPrefab to build the microphone
    /// list.
    /// </summary>
    public BSGUIButtonWarper _buttonPrefab;
    public Text _textPrefab;
    public InputField _inputFieldPrefab;
    public Slider _sliderPrefab;
    public Dropdown _dropDownPrefab;
    public Toggle _togglePrefab;

    public CanvasObjects guiComponent;

    #region Animation Handle
    /// <summary>
    /// These values are written to the animator's "State" integer, so they must match the
    /// animator's transitions.
    /// </summary>
    private const int ANIMSTATE_HIDEALL = 0;
    private const int ANIMSTATE_SHOW_VIDEO = 1;
    private const int ANIMSTATE_SHOW_AUDIO = 2;
    private const int ANIMSTATE_SHOW_MULTIPLAYER = 3;
    private int animState = ANIMSTATE_HIDEALL;
	#endregion

	#region GUI Animation

	public void HideAllGUI()
    {
        animState = ANIMSTATE_HIDEALL;
    }

	public void ShowVideoOption()
	{
        HideAllGUI();
        animState = ANIMSTATE_SHOW_VIDEO;
	}

	public void ShowAudioOption()
	{
        HideAllGUI();
        animState = ANIMSTATE_SHOW_AUDIO;
	}

	public void ShowMultiplayerOption()
	{
        HideAllGUI();
        animState = ANIMSTATE_SHOW_MULTIPLAYER;
	}

    /// <summary>
    /// Stores the typed name under the "PlayerName" key, which InitGUI reads back to fill the
    /// field.
    /// </summary>
    public void SetPlayerName()
    {
        PlayerPrefs.SetString("PlayerName", guiComponent.PlayerName.text);
    }

	#endregion

    #region Drop down change handle
    public void OnResolutionClick(Button sender)
    {
        foreach (Resolution res in Screen.resolutions)
        {
            // The button's second child label is compared with the same "width x height, rateHz"
            // text that InitGUI builds, for example "1920 x 1080, 60Hz". The current full-screen
            // state is kept.
            if (sender.transform.GetChild(1).GetComponent<Text>().text.Equals(res.width + " x " + res.height + ", " + res.refreshRate + "Hz"))
            {
                Screen.SetResolution(res.width, res.height, Screen.fullScreen);
            }
        }
    }

    /// <summary>
    /// The index is a position in Screen.resolutions, matching the order in which InitGUI filled
    /// the dropdown, and the current full-screen state is kept.
    /// </summary>
    public void OnResolutionChange(int resolutionIndex)
    {
        if (resolutionIndex < 0 || resolutionIndex > Screen.resolutions.Length) { return; }

        Resolution res = Screen.resolutions[resolutionIndex];

        Screen.SetResolution(res.width, res.height, Screen.fullScreen);
    }

    public void OnToggerFullScreen()
    {
        Screen.fullScreen = guiComponent.FullScreenToggle.isOn;
    }

    public void OnToggerFacialAnimation(GameSettings.GameplaySettings.MorphAnimationQuality value)
    {
        gameSettings.gameplaySettings.facialExpression = value;
    }

    public void OnQualityClick(Button sender)
    {
        for (int i =0; i < sender.transform.parent.childCount; i++)
        {
            int index = 0;
            for (int j = 0; j < QualitySettings.names.Length; j++)
            {
                string name = QualitySettings.names[j];

                // Looks for the quality level whose name matches the button's label; if none
                // matches, index stays 0 and the first quality level is used.
                if (name == sender.transform.GetChild(1).GetComponent<Text>().text)
                {
                    index = j;
                    break;
                }
            }

            QualitySettings.SetQualityLevel(index);
        }
    }
    #endregion

    #region Audio Settings Handle
    public void OnCharacterCustomizationClick()
    {
        if(gameSettings)
        {
            // Random.Range with int arguments excludes the maximum, so the scene is picked from
            // index 0 to Count - 1 of dressingRoomList.
            string sceneName = gameSettings.dressingRoomList[UnityEngine.Random.Range(0, gameSettings.dressingRoomList.Count)];
            SceneLoader.LoadNextLevel(sceneName);
        }

    }

    public void OnDeviceSelect(int index)
    {
        // With no devices, or an index outside the device list, nothing is saved.
        if (Microphone.devices.Length <= 0) { return; }

        for (int i = 0; i < Microphone.devices.Length; i++)
        {
            if(i == index)
            {
                // The assignment both updates gameSettings and gives the device name that is
                // stored under the "Microphone" key.
                PlayerPrefs.SetString("Microphone", gameSettings.audioSettings.microphoneDevice = Microphone.devices[i]);
                break;
            }
        }
    }
    public void OnDeviceClick(Button sender)
    {
        for (int i = 0; i < sender.transform.parent.childCount; i++)
        {
            int index = 0;
            for (int j = 0; j < Microphone.devices.Length; j++)
            {
                string name = Microphone.devices[j];
                // Matches the button's label against the device names; if none matches, index
                // stays 0 and the first device is saved.
                if (name == sender.transform.GetChild(1).GetComponent<Text>().text)
                {
                    index = j;
                    break;
                }
            }

            PlayerPrefs.SetString("Microphone", gameSettings.audioSettings.microphoneDevice = Microphone.devices[index]);
        }
    }
    #endregion

    public void OnCloseClick()
    {
        // Destroying the object triggers OnDestroy, which runs onQuit and the save.
        Destroy(gameObject);
    }

    #region Game Settings Handle

    private void InitGUI()
    {
        // GetString returns an empty string when no name has been saved yet.
        guiComponent.PlayerName.text = PlayerPrefs.GetString("PlayerName");

        guiComponent.FullScreenToggle.isOn = Screen.fullScreen;

        if(guiComponent.VideoResolution)
        {
            // Clearing the options and listeners first keeps reopening the menu from stacking
            // duplicates, and it means setting value below does not call OnResolutionChange.
            guiComponent.VideoResolution.ClearOptions();
            guiComponent.VideoResolution.onValueChanged.RemoveAllListeners();
            for (int i = 0; i < Screen.resolutions.Length; i++)
            {
                Resolution res = Screen.resolutions[i];

                guiComponent.VideoResolution.options.Add(new Dropdown.OptionData(res.width + " x " + res.height + ", " + res.refreshRate + "Hz"));

                // Index 0 is selected first as a fallback. Any later entry whose size matches the
                // current screen replaces it, so the last match wins.
                if((Screen.width == res.width && Screen.height == res.height) || i == 0)
                {
                    guiComponent.VideoResolution.value = i;
                }
            }

            // The listener is added only after the current value is set, so the initial selection
            // does not change the resolution.
            guiComponent.VideoResolution.onValueChanged.AddListener((int choice) => { OnResolutionChange(choice); });
        }

        if(guiComponent.RecordingDevices)
        {
            // A dropdown is built when its prefab is set; otherwise one button per device is made
            // from the button prefab, whose second child holds the label that OnDeviceClick reads.
            if (_dropDownPrefab)
            {
                Dropdown dropDown = Instantiate(_dropDownPrefab);
                dropDown.transform.SetParent(guiComponent.RecordingDevices, false);
                dropDown.options.Clear();
                for (int i = 0; i < Microphone.devices.Length; i++)
                {
                    string device = Microphone.devices[i];
                    dropDown.options.Add(new Dropdown.OptionData(device));

                    if(gameSettings.audioSettings.microphoneDevice.Equals(device))
					{
                        dropDown.value = i;
                        dropDown.captionText.text = device;
					}
                }

                // The listener is added only after the saved device is selected, so filling the
                // list does not write to PlayerPrefs.
                dropDown.onValueChanged.AddListener((int choice) => { OnDeviceSelect(choice); });
            }
            else if (_buttonPrefab)
            {
                for (int i = 0; i < Microphone.devices.Length; i++)
                {
                    string device = Microphone.devices[i];

                    GameObject deviceGUI = Instantiate(_buttonPrefab.gameObject);
                    deviceGUI.transform.SetParent(guiComponent.RecordingDevices, false);
                    Button deviceButton = deviceGUI.GetComponent<Button>();
                    deviceButton.transform.GetChild(1).GetComponent<Text>().text = device;
                    deviceButton.onClick.AddListener(() => { OnDeviceClick(deviceButton); });
                }
            }
        }

        // Each settings group is handed to Utils.GenerateGUI with its label and value containers
        // and a callback that takes the settings object, the value, the label and the control.
        Utils.GenerateGUI(gameSettings.videoSettings, guiComponent.AVideoText, guiComponent.AVideoValue, ValidateVideoSettings);
        Utils.GenerateGUI(gameSettings.audioSettings, guiComponent.AAudioText, guiComponent.AAudioValue, ValidateAudioSettings);
        Utils.GenerateGUI(gameSettings.gameplaySettings, guiComponent.AGPlayText, guiComponent.AGPlayValue, ValidateGameplaySettings);
	}

	private void ValidateVideoSettings(object videoSettings, object value, Text fieldLabel, UnityEngine.Object control)
	{
        // Does nothing for null input or for objects that are not VideoSettings, and otherwise
        // applies the video settings.
        if (videoSettings == null) { return; }
        if (!typeof(GameSettings.VideoSettings).IsAssignableFrom(videoSettings.GetType())) { return; }
        GameSettings.VideoSettings tempVideoSettings = (GameSettings.VideoSettings)videoSettings;

        tempVideoSettings.ApplySettings();
    }

	private void ValidateAudioSettings(object audioSettings, object value, Text fieldLabel, UnityEngine.Object control)
	{
        if (audioSettings == null) { return; }
        if (!audioSettings.GetType().IsAssignableFrom(typeof(GameSettings.VideoSettings))) { return; }
    }

	private void ValidateGameplaySettings(object gameplaySettings, object value, Text fieldLabel, UnityEngine.Object control)
	{
        if (gameplaySettings == null) { return; }
        // Applies the gameplay settings only after a null check and a type check against
        // GameplaySettings.
        if (!gameplaySettings.GetType().IsAssignableFrom(typeof(GameSettings.GameplaySettings))) { return; }
        GameSettings.GameplaySettings tempGameplaySettings = (GameSettings.GameplaySettings)gameplaySettings;

        tempGameplaySettings.ApplySettings();
    }

    #endregion

	// Use this for initialization
	void Start () {
        // State 0 hides every panel until one of the Show methods picks one.
        HideAllGUI();
        InitGUI();
    }

	private void OnDestroy()
	{
        // onQuit runs before saving; gameSettings.SaveData is then followed by
        // GameSettingsManager.SaveToFile.
        if (onQuit != null) { onQuit.Invoke(); }
        if (gameSettings)
        {
            gameSettings.SaveData();
            GameSettingsManager.SaveToFile();
        }
    }

	// Update is called once per frame
	void Update () {
        guiComponent.canvasAnimator.SetInteger("State", animState);

        // The name field can be edited only when this instance is neither server nor client in
        // Unity's legacy Network API.
        guiComponent.PlayerName.interactable = !Network.isServer && !Network.isClient;

        // Returning right after OnCloseClick skips the rest of the frame's work; Unity destroys
        // the object at the end of the frame.
        if (Cursor.visible == false || Input.GetKeyDown(KeyCode.Escape)) { OnCloseClick(); return; }
    }
}
