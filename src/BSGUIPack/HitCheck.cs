/*
 * Shows a hit marker for water balloon hits made by the observed character, through the animator's
 * integer "State" parameter. Start subscribes OnHitEvent to the static WaterBalloon.onHitEvent and
 * registers the singleton. OnHitEvent sets state, Update writes it to the animator every frame,
 * and ResetEvent puts it back to OFF.
 */
using UnityEngine;

namespace BSGUIPack
{
    public class HitCheck : BSGUIPackBase
    {

        protected static HitCheck instance;

        /// <summary>
        /// These values are cast to int for the animator: OFF is 0, TRUE 1 and FALSE 2.
        /// </summary>
        enum STATE
        {
            OFF,
            TRUE,
            FALSE,
            
        }

        STATE state;

        public static HitCheck Instance
        {
            get
            {
                return instance;

            }
            protected set
            {
                // Assigning a different instance destroys the old one's GameObject, so only the
                // most recently registered HitCheck survives.
                if (instance && instance != value)
                {
                    Destroy(instance.gameObject);
                }

                instance = value;
            }
        }

        public void ResetEvent()
        {
            state = STATE.OFF;
        }

        private void OnHitEvent(BasicCharacterBase source,BasicCharacterBase dest,float wetValue,Vector3 hitPosition)
        {
            // Self-hits and hits with no target are ignored.
            if (source == dest)
                return;

            if (!dest)
                return;

            // Only hits by the camera's observed character count; with no CameraObserve instance,
            // every hit passes this test.
            if (CameraObserve.Instance &&  CameraObserve.Instance.ObservedClass != source)
                return;

            // Rebind resets the animator before the new state reaches it in the next Update.
            AnimatorComponent.Rebind();

            // A teammate hit gives FALSE (2), and an enemy hit gives TRUE (1).
            if (source.IsSameTeam(dest.team))
                state = STATE.FALSE;
            else
                state = STATE.TRUE;
        }

        // Use this for initialization
        void Start()
        {
            WaterBalloon.onHitEvent += OnHitEvent;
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
            // Unsubscribing keeps the static event from holding a handler on a destroyed
            // component.
            WaterBalloon.onHitEvent -= OnHitEvent;
        }

    }
}
