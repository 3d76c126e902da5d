/*
 * Runs the game's lobby menu. It keeps the current screen in an integer mode that Update passes to
 * an Animator on the child canvas. It builds one button per level once mod loading is done and
 * loads the chosen scene. Start waits for GameModManager, merges the base and mod level lists, and
 * wires each button to OnLevelClick with its list index. OnGUI draws a loading box and plays
 * full-screen videos started by PlayVideo, blanking the main camera until the video stops. Update
 * keeps the mode in step with the option canvas and shifts the camera with the mouse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using GarlaTo.Common;

namespace GarlaTo.Lobby
{
    /// <summary>
    /// Awake, Update and OnGUI also run in the editor, so the Application.isPlaying checks keep
    /// button building and camera drift to play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class LobbyManager : BSGUIBase
    {
        public List<Sprite> listTitles = new List<Sprite>();
        /// <summary>
        /// Titles not yet shown in the current cycle. RandomizeTitle refills it from listTitles
        /// when it is empty, so with three titles the first three calls show each one once and the
        /// fourth call starts over.
        /// </summary>
        private List<Sprite> listTitlesLeft = new List<Sprite>();

        public Texture backGroundImage;
        public GameSettings gameSettingsObject;
        public GUISkin _GUISkin;
        public Camera overrideCamera;
        public Canvas childCanvas;
        public BSGUIButtonWarper _buttonPrefab;
        public GameObject OptionCanvas;
        public Transform LevelPanel;
        public Text TextLevelName;
        public Text TextLevelDecs;
        public Image ImageLevel;
        public Image TitleImage;
        public Button ButtonLoad;
        public Transform CreditPanel;
        public Transform HowToPlayPanel;
        public Transform ItemWikiPanel;
        public Transform VideoExtra;

        /// <summary>
        /// Base levels followed by mod levels; an index into this list is what buttons, levelIndex
        /// and GetSelectedLevelName share.
        /// </summary>
        private List<LevelInfo> graphicalLevelList = new List<LevelInfo>();
        private Vector2 buttonPosition = new Vector2();
        private Vector2 buttonSize = new Vector2(300, 30);
        private Vector2 buttonSpace = new Vector3(10, 10, 0);
        /// <summary>
        /// Countdown run by OnGUI while loading. Once it drops below zero it is set to 0, and the
        /// nonzero check then stops any further countdown.
        /// </summary>
        private float loadingTime = 2f;
        private bool nowLoading = false;
        /// <summary>
        /// -1 means no level is chosen, and OnLoadGame does nothing until OnLevelClick sets a real
        /// index.
        /// </summary>
        private int levelIndex = -1;
        private HostData[] hostData;

        /// <summary>
        /// Update sends this value unchanged to the Animator's "State" parameter, so the Animator's
        /// transitions must use these same constant numbers.
        /// </summary>
        public int menuMode = MENU_MAIN;
        public const int MENU_HIDE_ALL = 0;
        public const int MENU_MAIN = 1;
        public const int MENU_PLAY = 2;
        public const int MENU_PLAY_LOBBY = 21;
        public const int MENU_OPTION = 3;
        public const int MENU_OPTION_RESOLUTION = 31;
        public const int MENU_OPTION_QUALITY = 32;
        public const int MENU_OPTION_SOUND = 33;
        public const int MENU_OPTION_MULTIPLAYER = 34;
        public const int MENU_CREDITS = 4;

        public const string FULL_SCREEN_MODE = "Full screen";
        public const string WINDOW_MODE = "Window";

        private string eventMessage = string.Empty;

        private Vector2 mPlayScroll = new Vector2();
        private Vector2 hostsScrolls = new Vector2();

        private Animator childCanvasAnim = null;
        private GameObject optionCanvas = null;
        private Vector3 cameraDefaultPos = new Vector3();

        /// <summary>
        /// Mask saved before a video blanks the main camera; OnGUI restores it when the video
        /// stops.
        /// </summary>
        private LayerMask camCullingMask;
        private AudioSource audioPlayer;
        private MovieTexture playingVideo;

        void Awake()
        {
            if (childCanvas)
            {
                childCanvasAnim = childCanvas.GetComponent<Animator>();
            }

            eventMessage = "Ready";
            // Writes the default host name only when none is stored, so a name saved earlier is
            // kept.
            if (!PlayerPrefs.HasKey("NameTypeHost"))
            {
                PlayerPrefs.SetString("NameTypeHost", "Project Splash!");
            }
            
            // Reuses an existing AudioSource or adds one, so later code that plays a video's
            // soundtrack has a source to use.
            audioPlayer = gameObject.GetComponent<AudioSource>();
            if(!audioPlayer)
            {
                audioPlayer = gameObject.AddComponent<AudioSource>();
            }
            
            audioPlayer.bypassEffects = true;
            audioPlayer.bypassListenerEffects = true;
            audioPlayer.bypassReverbZones = true;
            audioPlayer.rolloffMode = AudioRolloffMode.Linear;
            audioPlayer.loop = true;
            // Camera.main is null when no camera is tagged MainCamera, so the mask is read only
            // when one exists.
            if(Camera.main)
            {
                camCullingMask = Camera.main.cullingMask;
            }
        }

        IEnumerator Start()
        {
            listTitlesLeft.Clear();
            // listTitlesLeft has just been cleared, so this refills it and picks the first title.
            RandomizeTitle();

            if (!overrideCamera)
            {
                overrideCamera = Camera.main;
            }
            // The drift anchor is taken before the first yield, so it is read before Update has
            // moved the camera.
            cameraDefaultPos = overrideCamera.transform.position;

            
            // Mod levels are listed once the mods started by GameModManager have loaded.
            while (GameModManager.status != GameModManager.STATUS.Done) yield return null;
            if (gameSettingsObject)
            {
                graphicalLevelList.AddRange(gameSettingsObject.graphicalLevelList);
                graphicalLevelList.AddRange(gameSettingsObject.graphicalModLevelList);
            }

            if (Application.isPlaying)
            {
                // Removes the panel's old children so it holds exactly one button per level after
                // the loop.
                Utils.DeleteAllChild(LevelPanel);

                for (int i = 0; i < graphicalLevelList.Count; i++)
                {
                    var tempButtonWarper = Instantiate(_buttonPrefab.gameObject).GetComponent<BSGUIButtonWarper>();
                    // A copy per pass is needed because the lambda would otherwise capture the
                    // shared loop variable, and every button would pass graphicalLevelList.Count,
                    // an index that is out of range.
                    var index = i;
                    tempButtonWarper.transform.SetParent(LevelPanel, false);
                    // Levels marked unavailable still get a button, but it cannot be clicked.
                    tempButtonWarper.interactable = graphicalLevelList[i].isAvailable;
                    tempButtonWarper.onClick.AddListener(() =>
                        {
                            OnLevelClick(index);
                        });
                    var sceneName = graphicalLevelList[i].name.GetSceneShortPath().Replace(GameSettings.PREFIX_SCENE, string.Empty);
                    tempButtonWarper.text = sceneName;
                }

                if (ButtonLoad)
                {
                    // Load stays disabled until OnLevelClick picks a level.
                    ButtonLoad.interactable = false;
                }
            }
        }

        public void RandomizeTitle()
        {
            if (listTitlesLeft.Count <= 0)
            {
                listTitlesLeft.AddRange(listTitles.ToArray());
            }

            // If TitleImage is missing, nothing is taken from the remaining titles.
            if (TitleImage && listTitlesLeft.Count > 0)
            {
                var index = UnityEngine.Random.Range(0, listTitlesLeft.Count);
                TitleImage.sprite = listTitlesLeft[index];
                listTitlesLeft.RemoveAt(index);
            }
        }

        public void ShowMainMenu()
        {
            RandomizeTitle();
            menuMode = MENU_MAIN;
        }

        public void ShowPlayMenu()
        {
            menuMode = MENU_PLAY;
        }

        public void ShowOptionMenu()
        {
            menuMode = MENU_OPTION;
            // The option canvas is created only once. While it exists, Update keeps the mode at
            // MENU_OPTION, and after it is destroyed Update falls back to MENU_MAIN.
            if (!optionCanvas)
            {
                if (OptionCanvas)
                {
                    optionCanvas = Instantiate(OptionCanvas);
                    RandomizeTitle();
                }
            }
        }

        public void ShowCreditMenu()
        {
            menuMode = MENU_CREDITS;
            
            //Deactivate All
            CreditPanel.gameObject.SetActive(false);
            // All four panels are switched off so that each Show method that follows leaves
            // exactly one panel visible.
            HowToPlayPanel.gameObject.SetActive(false);
            ItemWikiPanel.gameObject.SetActive(false);
            VideoExtra.gameObject.SetActive(false);
        }

        public void ShowCredit()
        {
            ShowCreditMenu();
            CreditPanel.gameObject.SetActive(true);
        }

        public void ShowHowToPlay()
        {
            ShowCreditMenu();
            HowToPlayPanel.gameObject.SetActive(true);
        }

        public void ShowItemWiki()
        {
            ShowCreditMenu();
            ItemWikiPanel.gameObject.SetActive(true);
        }

        public void ShowVideoExtra()
        {
            ShowCreditMenu();
            VideoExtra.gameObject.SetActive(true);
        }

        public void PlayVideo(MovieTexture video)
        {
            if (video)
            {
                playingVideo = video;
                // With looping off, isPlaying becomes false at the end of the clip, which is how
                // OnGUI knows to restore the camera and audio.
                playingVideo.loop = false;
                if (audioPlayer && playingVideo.audioClip)
                {
                    audioPlayer.clip = playingVideo.audioClip;
                }
                // Stopping before playing makes the video restart from the beginning.
                playingVideo.Stop();
                playingVideo.Play();
                audioPlayer.volume = 1f;
                audioPlayer.Play();
                camCullingMask = Camera.main.cullingMask;
                // A culling mask of 0 makes the main camera render nothing while OnGUI draws the
                // video over the screen.
                Camera.main.cullingMask = 0;
            }
        }

        public void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        public void QuitGame()
        {

            Application.Quit();
        }

        public void OnLoadGame()
        {
            if (levelIndex != -1)
            {
                nowLoading = true;
                // The menus are hidden while the scene loads. If LoadNextLevel returns false, the
                // mode switches to MENU_PLAY_LOBBY instead.
                menuMode = MENU_HIDE_ALL;

                if (Application.isEditor)
                {
                    Debug.Log("Loading scene: " + graphicalLevelList[levelIndex].name);
                }
                if (!SceneLoader.LoadNextLevel(graphicalLevelList[levelIndex].name))
                {
                    Debug.LogError("Loading scene: " + graphicalLevelList[levelIndex].name + " failed!");
                    menuMode = MENU_PLAY_LOBBY;
                }   
            }
        }

        public void OnLevelClick(int index)
        {
            levelIndex = index;
            Debug.Log(index);

            LevelInfo levelInfo = graphicalLevelList[index];

            if (ButtonLoad)
            {
                ButtonLoad.interactable = true;
            }

            TextLevelName.text = GetSelectedLevelName(levelIndex);

            if (!string.IsNullOrEmpty(levelInfo.description))
            {
                TextLevelDecs.text = levelInfo.description;
            }
            else
            {
                TextLevelDecs.text = "<No description available>";
            }

            if (levelInfo.image)
            {
                ImageLevel.sprite = levelInfo.image;
            }
            else
            {
                ImageLevel.sprite = null;
            }
        }

        public string GetSelectedLevelName(int index)
        {
            // Keeps the text after the last slash, then removes ".unity" and the scene prefix. For
            // "Levels/Desert.unity" this gives "Desert". With no slash, LastIndexOf returns -1, so
            // the +1 keeps the whole name.
            return graphicalLevelList[index].name.Substring(graphicalLevelList[index].name.LastIndexOf("/") + 1)
                                        .Replace(".unity", string.Empty)
                                        .Replace(GameSettings.PREFIX_SCENE, string.Empty);
        }
        
        void OnGUI()
        {
            if (_GUISkin)
            {
                GUI.skin = _GUISkin;
            }

            // The alignment is set on whichever skin is active, so with no _GUISkin it changes the
            // default skin.
            GUI.skin.label.alignment = TextAnchor.UpperLeft;

            if (nowLoading)
            {
                if (!childCanvas)
                {
                    // A box twice the button height, centered on the camera. At 1920x1080 it is
                    // drawn at x 810, y 510, 300 wide and 60 high.
                    GUI.Box(new Rect(overrideCamera.pixelWidth / 2 - buttonSize.x / 2,
                    overrideCamera.pixelHeight / 2 - buttonSize.y,
                    buttonSize.x,
                    buttonSize.y * 2), "Now Loading... Please Wait");
                }

                eventMessage = "Loading...";

                if (loadingTime != 0)
                {
                    loadingTime -= Time.deltaTime;
                    if (loadingTime == 0)
                    {
                        loadingTime = -1;
                    }
                }

                // After the countdown passes zero, it is pinned to 0 so this branch runs only
                // once.
                if (loadingTime < 0)
                {
                    try
                    {
                        loadingTime = 0f;
                    }
                    catch (UnityException e)
                    {
                        Debug.Log(e.Message);
                        eventMessage = e.Message;
                        nowLoading = false;
                        loadingTime = 2f;
                    }
                }
            }

            if (playingVideo)
            {
                if (!playingVideo.isPlaying)
                {
                    // The video has ended or was stopped, so the saved mask, clip and game audio
                    // are all restored.
                    Camera.main.cullingMask = camCullingMask;
                    playingVideo = null;
                    audioPlayer.clip = null;

                    if(GameSettings.Instance)
                    {
                        GameSettings.Instance.audioSettings.isMute = false;
                    }
                }
                else
                {
                    // Game audio is muted again on every GUI pass while the video plays, so the
                    // mute holds for the whole video.
                    if(GameSettings.Instance)
                    {
                        GameSettings.Instance.audioSettings.isMute = true;
                    }
                    var mainRect = Camera.main.pixelRect;
                    var originalColor = GUI.color;
                    // Fills the camera rect with black first, so the letterboxing from ScaleToFit
                    // shows as black bars.
                    GUI.color = Color.black;
                    GUI.DrawTexture(mainRect, Texture2D.whiteTexture, ScaleMode.StretchToFill);
                    GUI.color = originalColor;
                    GUI.DrawTexture(mainRect, playingVideo, ScaleMode.ScaleToFit);

                    // Any key stops the video, and the next OnGUI pass does the cleanup. Resetting
                    // the input axes keeps that key press from also reaching other input handling.
                    if(Input.anyKeyDown)
                    {
                        playingVideo.Stop();
                        Input.ResetInputAxes();
                    }
                }
            }
            
            if(childCanvas)
            {
                return;
            }
        }

        void Update()
        {

            #region sync option menu
            if (optionCanvas)
            {
                // While the option canvas exists, the mode stays at MENU_OPTION even if a button
                // sets another mode.
                menuMode = MENU_OPTION;
            }
            else if (menuMode == MENU_OPTION)
            {
                menuMode = MENU_MAIN;
            }
            #endregion

            if (Application.isPlaying)
            {
                if (!overrideCamera)
                {
                    overrideCamera = Camera.main;
                }
            }

            if (Application.isPlaying)
            {
                // The mouse position becomes -0.5 to 0.5 on each axis, and clamping keeps a
                // pointer outside the window in that range. Doubled, this moves the camera up to
                // one unit from its anchor; the pointer at the right edge gives 0.5 and moves it
                // one unit right.
                float camX = Mathf.Clamp01(Input.mousePosition.x / Screen.width) - 0.5f;
                float camY = Mathf.Clamp01(Input.mousePosition.y / Screen.height) - 0.5f;

                overrideCamera.transform.position = cameraDefaultPos +
                                            (overrideCamera.transform.right * 2 * camX) +
                                            (overrideCamera.transform.up * 2 * camY);

                if (childCanvasAnim)
                {
                    childCanvasAnim.SetInteger("State", menuMode);
                }
            }
        }
    }

    /// <summary>
    /// Declares no members of its own; all it has comes from BSGUIBase.
    /// </summary>
    public class NetworkGameGUI : BSGUIBase
    {
    }
}
