/*
 * Shows take-down and defeat notices for the character the camera observes. OnTakeDown, subscribed
 * in Start to WaterBalloon.onTakeDownEvent, sets the headline text, colour and state. It also
 * queues each character the observed one takes down. ShowDefeated then takes names off that queue
 * one call at a time. When the queue is empty, it clears the name text and resets the state.
 * ShowDefeatedBy names whoever defeated the observed character. Update passes the state to the
 * animator's "State" integer every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace BSGUIPack
{
    public class TakeDownCheck : BSGUIPackBase
    {

        protected static TakeDownCheck instance;

        [System.Serializable]
        public struct GUIElement
        {
            public Text displayText;
            public Text defeatedCharacterText;
        };

        public GUIElement guiElements;

        public Color colorNormal = Color.white;
        public Color colorWarning = Color.yellow;
        public Color colorError = Color.red;

        public string strTakeDown = "Take Down";
        public string strFriendlyFire = "Friendly Fire";
        public string strDefeated = "Defeated";

        public string femalePronoun = "herself";

        /// <summary>
        /// The animator receives these as 0, 1 and 3; the value 2 is skipped.
        /// </summary>
        enum STATE
        {
            OFF,
            TAKE_DOWN,
            DEFEATED = 3,
        };

        STATE state;

        /// <summary>
        /// Counts the queued entries that pass the same-team check in ShowDefeated since the last
        /// ResetState. It drives the "Take Down + N" headline.
        /// </summary>
        int takeDownCount = 0;

        /// <summary>
        /// First-in, first-out queue of characters taken down by the observed character. OnTakeDown
        /// adds to it, and ShowDefeated removes from it.
        /// </summary>
        List<BasicCharacterBase> takeDownPlayer = new List<BasicCharacterBase>();

        public static TakeDownCheck Instance
        {
            get
            {
                return instance;
            }
            protected set
            {
                // Registering a different instance destroys the previous one's GameObject, which
                // leaves a single live TakeDownCheck.
                if (instance && instance != value)
                {
                    Destroy(instance.gameObject);
                }

                instance = value;
            }
        }

        /// <summary>
        /// Returns null when no CameraObserve instance exists, so callers must check it.
        /// </summary>
        public BasicCharacterBase ObserveClass
        {
            get
            {
                if (CameraObserve.Instance)
                    return CameraObserve.Instance.ObservedClass;
                else
                    return null;
            }
        }

        /// <summary>
        /// Each call shows one queued name. For example, if two queued characters both pass
        /// IsSameTeam, the first call leaves the headline as set and the second writes "Take Down +
        /// 2". Once the queue is empty, the next call clears the text and the state.
        /// </summary>
        void ShowDefeated()
        {
            // Comparing against null with Unity's overloaded equality also drops characters whose
            // objects were destroyed after being queued.
            takeDownPlayer.RemoveAll(item => item == null);

            if (CameraObserve.Instance && CameraObserve.Instance.ObservedClass)
            {
                if (takeDownPlayer.Count > 0)
                {
                    if (takeDownPlayer[0])
                    {
                        if (ObserveClass && ObserveClass.IsSameTeam(takeDownPlayer[0]))
                        {
                            takeDownCount += 1;

                            if (takeDownCount > 1)
                                guiElements.displayText.text = string.Format("{0} + {1}", strTakeDown, takeDownCount);
                        }

                        guiElements.defeatedCharacterText.text = ">" + takeDownPlayer[0].PlayerName;

                        // The name is drawn in colorNormal when the queued character is on the
                        // observed character's team, and in colorError otherwise.
                        guiElements.defeatedCharacterText.color = CameraObserve.Instance.ObservedClass.IsSameTeam(takeDownPlayer[0]) ? colorNormal : colorError;

                        // Removing the shown entry lets the next call show the next name.
                        takeDownPlayer.RemoveAt(0);
                    }
                }
                else
                {
                    // An empty queue ends the sequence: the name text is cleared, and OFF with a
                    // zero count goes back to the animator.
                    ClearCharText();
                    ResetState();
                }

            }
        }

        /// <summary>
        /// Acts only once the observed character's getWet01() has reached 1. It then writes "&gt;
        /// by Name", or "&gt; by herself..." when the character defeated itself. The text is
        /// coloured by team like the queued names.
        /// </summary>
        void ShowDefeatedBy()
        {


            if (CameraObserve.Instance && CameraObserve.Instance.ObservedClass && CameraObserve.Instance.ObservedClass.getWet01() >= 1)
            {
                PlayerRecord record = CameraObserve.Instance.ObservedClass.getRecord();

                if (record.getDefeatedBy() != null)
                {
                    BSObjectBehaviour retClass = record.getDefeatedBy().behaviourClass;

                    if (record.getDefeatedBy().gameObject)
                    {
                        string name = record.getDefeatedBy().gameObject.name;

                        // The type test comes before the cast, so a defeater that is not a
                        // BasicCharacterBase leaves the text unchanged.
                        if (retClass && typeof(BasicCharacterBase).IsAssignableFrom(retClass.GetType()))
                        {
                            BasicCharacterBase retChar = (BasicCharacterBase)retClass;

                            guiElements.defeatedCharacterText.text = string.Format("> by {0}", retChar != CameraObserve.Instance.ObservedClass ? retChar.PlayerName : femalePronoun + "...");
                            guiElements.defeatedCharacterText.color = CameraObserve.Instance.ObservedClass.IsSameTeam((BasicCharacterBase)record.getDefeatedBy().behaviourClass) ? colorNormal : colorError;
                        }
                    }
                }
            }
        }

        void ResetState()
        {
            state = STATE.OFF;
            takeDownCount = 0;
        }

        void ClearCharText()
        {
            guiElements.defeatedCharacterText.text = string.Empty;
        }

        void OnTakeDown(BasicCharacterBase source, BasicCharacterBase dest, GarlaTo.Common.GarlaToTag weapon)
        {
            if (!dest)
                return;

            if (CameraObserve.Instance && CameraObserve.Instance.ObservedClass)
            {

                // The victim check comes first, so a self take-down where source equals dest goes
                // to DEFEATED, not TAKE_DOWN.
                if (CameraObserve.Instance.ObservedClass == dest)
                {
                    state = STATE.DEFEATED;

                    guiElements.displayText.text = strDefeated;
                    guiElements.displayText.color = colorWarning;
                    // Pending take-down names are dropped once the observed character is itself
                    // defeated.
                    takeDownPlayer.Clear();
                }
                else if (CameraObserve.Instance.ObservedClass == source && dest)
                {
                    state = STATE.TAKE_DOWN;

                    guiElements.displayText.text = strTakeDown;
                    guiElements.displayText.color = colorNormal;

                    // Friendly fire replaces the headline and colour just set. The target is still
                    // queued.
                    if (CameraObserve.Instance.ObservedClass.IsSameTeam(dest.team))
                    {
                        guiElements.displayText.text = strFriendlyFire;
                        guiElements.displayText.color = colorError;
                    }

                    takeDownPlayer.Add(dest);
                }

            }

        }

        // Use this for initialization
        void Start()
        {
            WaterBalloon.onTakeDownEvent += OnTakeDown;

            // Both labels start empty until the first event.
            guiElements.defeatedCharacterText.text = string.Empty;
            guiElements.displayText.text = string.Empty;

            Instance = this;

        }

        // Update is called once per frame
        void Update()
        {
            if (AnimatorComponent)
            {
                AnimatorComponent.SetInteger("State", (int)state);
            }
        }

        void OnDestroy()
        {
            // Unsubscribing keeps the static event from calling into a destroyed component.
            WaterBalloon.onTakeDownEvent -= OnTakeDown;
        }
    }
}
