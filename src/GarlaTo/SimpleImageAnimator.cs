/*
 * Plays a frame-by-frame sprite animation on a UI Image. A float playhead, indexProgress, advances
 * by fps times the frame time in each Update and is rounded to pick the sprite. Enabling and
 * disabling the component run the configured PlayControl actions, and Play, Pause and Stop can be
 * called directly. In reverse the playhead counts down. At either end it restarts at a point set
 * by loopOffset, or stops when loop is off.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI; // Image

namespace GarlaTo
{
    public class SimpleImageAnimator : MonoBehaviour
    {
        public enum PlayControl:int
        {
            DoNothing,
            Play,
            Pause,
            Stop
        }

        [Tooltip("The Image component to be animated. Leave blank to use this gameobject's Image Component.")]
        public Image imageComponent;
        [Tooltip("List sprite to be animated")]
        public Sprite[] sprite = new Sprite[0];
        [Tooltip("Animation speed")]
        public int fps = 30;
        [Tooltip("Should we reverse the animation?")]
        public bool reverse = false;
        public bool loop = true;
        [Tooltip("Looping offset.\n0 will take back from the start.\n1 will stay at the final sprite."), Range(0, 1)]
        public float loopOffset = 0;
        public AnimatorUpdateMode updateMode;

        public PlayControl onEnable = PlayControl.Play;
        public PlayControl onDisabled = PlayControl.Stop;

        /// <summary>
        /// At fps 30 and a 60 fps frame rate the playhead gains 0.5 per frame, so each sprite shows
        /// for about two frames.
        /// </summary>
        float indexProgress = 0;
        bool isPlaying = false;
        public bool IsPlaying
        {
            get
            {
                return isPlaying;
            }
            set
            {
                isPlaying = value;
            }
        }

        /// <summary>
        /// As a side effect, a null sprite array is replaced with an empty one.
        /// </summary>
        public bool IsPlayable
        {
            get
            {
                if(sprite == null)
                {
                    sprite = new Sprite[0];
                }
                return sprite.Length > 0;
            }
        }

        void Awake()
        {
            if (!imageComponent)
            {
                imageComponent = GetComponent<Image>();
            }
        }

        void OnValidate()
        {
            if (!imageComponent)
            {
                imageComponent = GetComponent<Image>();
            }
            // fps is kept at 0 or above; 0 freezes the animation on the current sprite while it
            // still counts as playing.
            fps = (int)Mathf.Clamp(fps, 0, Mathf.Infinity);
        }

        [ContextMenu("Sort sprite by Name")]
        public void SortSpritesByName()
        {
            List<Sprite> list = new List<Sprite>(sprite);
            // Names are compared as strings, so "frame10" sorts before "frame2".
            sprite = list.OrderBy(i => i.name).ToArray();
        }

        void OnEnable()
        {
            PlaybackControl(onEnable);
        }

        void PlaybackControl(PlayControl control)
        {
            switch (control)
            {
                case PlayControl.Play:
                    IsPlaying = true;
                    break;
                case PlayControl.Pause:
                    IsPlaying = false;
                    break;
                case PlayControl.Stop:
                    IsPlaying = false;
                    // Stop rewinds to the first frame (the last sprite in reverse), Pause keeps the
                    // position.
                    indexProgress = reverse ? sprite.Length - 1 : 0;
                    break;
                case PlayControl.DoNothing:
                default:
                    break;
            }
        }

        public void Play()
        {
            PlaybackControl(PlayControl.Play);
        }

        public void Stop()
        {
            PlaybackControl(PlayControl.Stop);
        }

        public void Pause()
        {
            PlaybackControl(PlayControl.Pause);
        }

        void OnDisable()
        {
            PlaybackControl(onDisabled);
        }

        // Use this for initialization
        void Start() {
            // In reverse, playback starts on the last sprite.
            indexProgress = reverse ? sprite.Length - 1 : 0;
        }

        void Update() {
            // With no sprites or no Image, the playhead is reset and nothing is drawn.
            if (sprite.Length == 0 || !imageComponent)
            {
                indexProgress = 0;
                return;
            }
            if (!IsPlaying)
            {
                return;
            }
            // The clamp catches playheads just past either end. Forward with loopOffset 1 restarts
            // at Length, which is clamped to the last sprite. Reverse with loopOffset 1 gives -1,
            // which is clamped to the first.
            int index = Mathf.RoundToInt(indexProgress);
            index = Mathf.Clamp(index, 0, sprite.Length - 1);
            imageComponent.sprite = sprite[index];
            float timeTaken = Time.deltaTime;
            // UnscaledTime ignores Time.timeScale, so the animation keeps running while the game
            // is paused at timeScale 0. Every other mode uses scaled time.
            if(updateMode == AnimatorUpdateMode.UnscaledTime)
            {
                timeTaken = Time.unscaledDeltaTime;
            }
            if (!reverse)
            {
                indexProgress += timeTaken * fps;
            }
            else
            {
                indexProgress -= timeTaken * fps;
            }
            if (!reverse)
            {
                if (indexProgress >= sprite.Length)
                {
                    // At the end, play goes back to loopOffset times the length, e.g. 0.5 with 10
                    // sprites resumes at 5. Without loop, playback stops on the last sprite.
                    indexProgress = loopOffset * sprite.Length;
                    IsPlaying = loop;
                }
            }
            else
            {
                if (indexProgress < 0)
                {
                    // The reverse wrap mirrors the offset from the end: 0 goes back to the last
                    // sprite, 1 stays on the first. Without loop, playback stops on the first.
                    indexProgress = sprite.Length - 1 - loopOffset * sprite.Length;
                    IsPlaying = loop;
                }
            }
        }
    }
}
