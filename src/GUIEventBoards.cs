/*
 * Shows a short list of takedown messages in the top-left quarter of the screen. While enabled,
 * WaterBalloon's onTakeDownEvent feeds OnTakeDownEvent. That method wraps each pair of
 * BasicTrianga characters in a TakeDownEvent and keeps at most maxEvent of them. GUIGlobal calls
 * OnGUIEvent on each GUI pass. It draws every live entry, drops the oldest one each time lifeTime
 * passes without a new event, and purges entries whose characters are gone. Each TakeDownEvent
 * builds its coloured rich-text line relative to the team of the camera's observed character, and
 * rebuilds it only when that team changes.
 */
using GarlaTo;
using GarlaTo.Common;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GUIEventBoards : BSManagedGUI
{
    /// <summary>
    /// One takedown entry: go1 takes go2 down. go1A is read once, at construction, through go2's
    /// record via getAssistDefeatedBy, and stays null when there is none or it is not a
    /// BasicTrianga.
    /// </summary>
    private class TakeDownEvent
    {
        private BasicTrianga go1;
        private BasicTrianga go1A;
        private BasicTrianga go2;
        /// <summary>
        /// Set only by GetMessage when a character reference is null; OnGUIEvent then skips and
        /// purges the entry.
        /// </summary>
        private bool canDie;
        /// <summary>
        /// team starts at no team's number, so the first call builds the line whatever the observer's team.
        /// </summary>
        private int team = -1;
        /// <summary>
        /// Last built line, returned unchanged while the observer's team equals team.
        /// </summary>
        private string cached = string.Empty;

        public TakeDownEvent(BasicTrianga g1, BasicTrianga g2)
        {
            go1 = g1;
            go2 = g2;
            go1A = null;
            canDie = false;

            if (go2 && go2.getRecord().getAssistDefeatedBy())
            {
                go1A = go2.getRecord().getAssistDefeatedBy().behaviourClass as BasicTrianga;
                
            }
            
        }


        public bool IsDead()
        {
            return canDie;
        }

        /// <summary>
        /// True when the observed character is the taker, the taken or the assister; OnGUIEvent
        /// draws such entries in a box instead of a plain label.
        /// </summary>
        public bool IsPlayerEvent()
        {
            BasicCharacterBase pC = CameraObserve.Instance.ObservedClass;
            if (pC)
            {
                return pC == go1 || pC == go2 || pC == go1A;
            }
            return false;
        }

        public string GetMessage()
        {
            // With no observed character pTeam stays 0, so that case shares the cached line with a
            // team-0 observer.
            int pTeam = 0;
            BasicCharacterBase pC = CameraObserve.Instance.ObservedClass;
            if (pC)
            {
                pTeam = pC.team;
            }
            if (pTeam != team)
            {
                team = pTeam;
                StringBuilder rv = new StringBuilder();

                // A null reference marks the entry dead and returns an empty string without
                // touching cached.
                if (go1 == null || go2 == null)
                {
                    canDie = true;
                    return string.Empty;
                }

                string name1 = go1.PlayerName;
                string name2 = go2.PlayerName;

                if (go2)
                {
                    if (go1)
                    {
                        // For a self-takedown (go1 equals go2) the taker's name is left out unless
                        // go1A is that same character; otherwise it is shown.
                        if (go1 != go2 || go1A == go2)
                        {
                            // Colour rule used for every name: orange for an opponent or when
                            // nobody is observed, a bracketed italic name for the observer itself,
                            // and lime (green for the taken character) for a teammate.
                            if ((pC && !pC.IsSameTeam(go1)) || !pC)
                            {
                                rv.Append(Utils.RichTextColorWrapper(name1, "orange"));
                            }
                            else if (pC && pC == go1)
                            {
                                rv.Append(Utils.RichTextColorWrapper("=[<i>" + name1 + "</i>]=", "lime"));
                            }
                            else
                            {
                                rv.Append(Utils.RichTextColorWrapper(name1, "lime"));
                            }
                        }
                    }

                    // The assister follows " + " only when it exists, differs from the taker and
                    // the takedown is not a self-takedown.
                    if (go1 && go1 != go2 && go1A && go1A != go1)
                    {
                        string name1A = go1A.PlayerName;
                        rv.Append(" + ");
                        if ((pC && !pC.IsSameTeam(go1A)) || !pC)
                        {
                            rv.Append(Utils.RichTextColorWrapper(name1A, "orange"));
                        }
                        else if (pC && pC == go1A)
                        {
                            rv.Append(Utils.RichTextColorWrapper("=[<i>" + name1A + "</i>]=", "lime"));
                        }
                        else
                        {
                            rv.Append(Utils.RichTextColorWrapper(name1A, "lime"));
                        }
                    }

                    // Example: P1 with help from P3 taking down P2, watched with no observed
                    // character, gives "P1 + P3 --WET--> P2" with every name in orange.
                    rv.Append(Utils.RichTextColorWrapper(" --WET--> ", Color.cyan));

                    if ((pC && !pC.IsSameTeam(go2)) || !pC)
                    {
                        rv.Append(Utils.RichTextColorWrapper(name2, "orange"));
                    }
                    else if (pC && pC == go2)
                    {
                        rv.Append(Utils.RichTextColorWrapper("=[<i>" + name2 + "</i>]=", Color.green));
                    }
                    else
                    {
                        rv.Append(Utils.RichTextColorWrapper(name2, Color.green));
                    }
                }
                else
                {
                    Debug.Log("No go2!!!");
                }
                // Kept so later calls for the same team skip the rebuild.
                cached = rv.ToString();
            }
            return cached;
        }
    }

    /// <summary>
    /// Start copies _guiSkin into guiSkin, so the font sizes set in OnGUIEvent change the copy, not
    /// the assigned asset.
    /// </summary>
    public GUISkin _guiSkin;
    private GUISkin guiSkin;

	public float lifeTime = 5f;
    public int maxEvent = 6;

    /// <summary>
    /// Seconds until the oldest entry is dropped; lowered by Time.deltaTime on every OnGUIEvent
    /// call and reset to lifeTime by each new event.
    /// </summary>
    float lifeCount = 0f;

    private static GUIEventBoards instance = null;

    public static GUIEventBoards Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// The list is the working store; the array is a snapshot rebuilt after every change, and it is
    /// what OnGUIEvent iterates.
    /// </summary>
    List<TakeDownEvent> listTakeDownEvent = new List<TakeDownEvent>();
    TakeDownEvent[] takeDownEvents = new TakeDownEvent[0];

    /// <summary>
    /// A newer board destroys the existing component and takes its place, so Instance points to the
    /// most recently awakened board.
    /// </summary>
    void Awake()
    {
        if (instance)
        {
            Debug.LogWarning("Only one GUIEventBoards can exist. Replacing");
            DestroyImmediate(instance);
        }
        instance = this;
    }

    /// <summary>
    /// Without an assigned skin a blank GUISkin is created, so guiSkin has a value in either case.
    /// </summary>
    void Start()
    {
        if (!_guiSkin)
        {
            guiSkin = ScriptableObject.CreateInstance<GUISkin>();
        }
        else
        {
            guiSkin = Instantiate(_guiSkin) as GUISkin;
        }
    }

	public override void OnGUIEvent()
	{
        // The countdown runs before the NoOnGUI check, so entries keep expiring while drawing is
        // suppressed.
        lifeCount -= Time.deltaTime;

        if (GameConsole.NoOnGUI) return;

        GUILayout.BeginArea(new Rect(0, 0, Camera.main.pixelWidth * 1 / 4, Camera.main.pixelHeight /4));
        if (GameConsole.DebugMode)
        {
            GUILayout.Label("Event board: " + takeDownEvents.Length);
        }
        bool ShouldFixArray = false;
        // Dead entries are skipped here and removed only after the layout area is closed.
        for (int i = 0; i < takeDownEvents.Length; i++)
        {
            if (takeDownEvents[i].IsDead())
            {
                ShouldFixArray = true;
                continue;
            }
            // Font size follows screen height: at 1080 pixels it is 1080 / 60 = 18.
            guiSkin.label.fontSize = Camera.main.pixelHeight / 60;
            guiSkin.box.fontSize = guiSkin.label.fontSize;
            if (!listTakeDownEvent[i].IsPlayerEvent())
            {
                GUILayout.Label("<b>" + takeDownEvents[i].GetMessage() + "</b>", guiSkin.label, GUILayout.ExpandHeight(false));
            }
            else
            {
                GUILayout.Box("<b>" + takeDownEvents[i].GetMessage() + "</b>", guiSkin.box, GUILayout.ExpandHeight(false));
            }
        }
        GUILayout.EndArea();

        // One oldest entry expires per lifeTime without a new event. With the defaults, a full
        // board of 6 empties in 6 × 5 = 30 seconds.
        if (lifeCount <= 0f)
        {
            if (listTakeDownEvent.Count > 0)
            {
                listTakeDownEvent.RemoveAt(0);
                takeDownEvents = listTakeDownEvent.ToArray();
            }
            lifeCount = lifeTime;
        }

        if (ShouldFixArray)
        {
            listTakeDownEvent.RemoveAll(item => item.IsDead());
            takeDownEvents = listTakeDownEvent.ToArray();
        }
    }

    /// <summary>
    /// Only pairs where both characters are BasicTrianga or a derived type are recorded; other
    /// takedowns are ignored.
    /// </summary>
    public void OnTakeDownEvent(BasicCharacterBase source, BasicCharacterBase dest, GarlaToTag weapon)
    {
        if (typeof(BasicTrianga).IsAssignableFrom(source.GetType()) && typeof(BasicTrianga).IsAssignableFrom(dest.GetType()))
        {
            TakeDownEvent te = new TakeDownEvent(source as BasicTrianga, dest as BasicTrianga);
            listTakeDownEvent.Add(te);
            lifeCount = lifeTime;
            // Going past maxEvent evicts the oldest entry, e.g. the seventh event with maxEvent 6
            // drops the first.
            if (listTakeDownEvent.Count > maxEvent)
            {
                listTakeDownEvent.RemoveAt(0);
            }
            takeDownEvents = listTakeDownEvent.ToArray();
        }
    }

    /// <summary>
    /// The base call registers with GUIGlobal; the subscription here is undone in OnDisable.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        WaterBalloon.onTakeDownEvent += OnTakeDownEvent;
    }

    void OnDisable()
    {
        WaterBalloon.onTakeDownEvent -= OnTakeDownEvent;
    }
}
