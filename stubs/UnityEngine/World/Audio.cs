// Stand-in for Unity's audio (AudioSource, AudioClip with real sample data, AudioListener, Microphone, AudioSettings): playback is timed, no sound is output.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    /// <summary>An audio clip: interleaved float samples in memory.</summary>
    public class AudioClip : Object
    {
        internal float[] m_Data = new float[0];
        internal int m_Samples;
        internal int m_Channels = 1;
        internal int m_Frequency = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException("Length of created clip must not be negative; channels and frequency must be larger than 0.");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            clip.m_Data = new float[lengthSamples * channels];
            return clip;
        }

        /// <summary>Samples per channel.</summary>
        public int samples
        {
            get { return m_Samples; }
        }

        public int channels
        {
            get { return m_Channels; }
        }

        public int frequency
        {
            get { return m_Frequency; }
        }

        /// <summary>Length in seconds.</summary>
        public float length
        {
            get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; }
        }

        /// <summary>Copies data.Length interleaved values out, starting at the sample offset and wrapping around the clip's end.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (m_Data.Length == 0)
            {
                return false;
            }
            int start = (offsetSamples * m_Channels) % m_Data.Length;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = m_Data[(start + i) % m_Data.Length];
            }
            return true;
        }

        /// <summary>Copies data.Length interleaved values in, starting at the sample offset and wrapping around the clip's end.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (m_Data.Length == 0)
            {
                return false;
            }
            int start = (offsetSamples * m_Channels) % m_Data.Length;
            for (int i = 0; i < data.Length; i++)
            {
                m_Data[(start + i) % m_Data.Length] = data[i];
            }
            return true;
        }
    }

    public class AudioListener : Behaviour
    {
    }

    /// <summary>
    /// An audio source's settings and timed playback: isPlaying is true from Play until the clip's length
    /// has passed (at the pitch, in unscaled time) or forever when looping, and while a one-shot lasts.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float spatialBlend;
        public float dopplerLevel = 1f;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public int priority = 128;
        public bool bypassEffects;
        public bool bypassListenerEffects;
        public bool bypassReverbZones;

        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_Start;
        [NonSerialized] float m_PausedAt = -1f;
        [NonSerialized] float m_OneShotEnd = float.NegativeInfinity;

        static float Now
        {
            get { return Time.unscaledTime; }
        }

        float ClipSeconds(AudioClip c)
        {
            float p = Mathf.Abs(pitch);
            return c != null && p > 0f ? c.length / p : float.PositiveInfinity;
        }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled)
                {
                    return false;
                }
                if (Now < m_OneShotEnd)
                {
                    return true;
                }
                if (!m_Playing || m_PausedAt >= 0f || clip == null)
                {
                    return false;
                }
                if (!loop && Now - m_Start >= ClipSeconds(clip))
                {
                    m_Playing = false;
                }
                return m_Playing;
            }
        }

        public void Play()
        {
            m_Playing = true;
            m_PausedAt = -1f;
            m_Start = Now;
        }

        public void Pause()
        {
            if (m_Playing && m_PausedAt < 0f)
            {
                m_PausedAt = Now - m_Start;
            }
        }

        // Resumes a paused source where it was; a source that is not paused is left as it is.
        public void UnPause()
        {
            if (m_PausedAt >= 0f)
            {
                m_Start = Now - m_PausedAt;
                m_PausedAt = -1f;
            }
        }

        public void Stop()
        {
            m_Playing = false;
            m_PausedAt = -1f;
            m_OneShotEnd = float.NegativeInfinity;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null || !isActiveAndEnabled)
            {
                return;
            }
            m_OneShotEnd = Mathf.Max(m_OneShotEnd, Now + ClipSeconds(clip));
        }
    }

    public static class AudioSettings
    {
        /// <summary>Seconds of audio time since start (unscaled, advances with the frames).</summary>
        public static double dspTime
        {
            get { return Time.unscaledTime; }
        }
    }

    /// <summary>
    /// Microphones. None exist unless the host names one (AddDevice); recording gives a silent looping
    /// clip of the requested length, as nothing is captured.
    /// </summary>
    public static class Microphone
    {
        static readonly List<string> s_Devices = new List<string>();
        static readonly Dictionary<string, AudioClip> s_Recording = new Dictionary<string, AudioClip>();

        static Microphone()
        {
            // A fresh start of the player knows the devices the host names again.
            Engine.Resetting += () => { s_Devices.Clear(); s_Recording.Clear(); };
        }

        public static string[] devices
        {
            get { return s_Devices.ToArray(); }
        }

        /// <summary>For the host: makes a capture device of that name available.</summary>
        public static void AddDevice(string deviceName)
        {
            if (!string.IsNullOrEmpty(deviceName) && !s_Devices.Contains(deviceName))
            {
                s_Devices.Add(deviceName);
            }
        }

        /// <summary>A null or empty name means the default (first) device.</summary>
        static string Resolve(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return s_Devices.Count > 0 ? s_Devices[0] : null;
            }
            return s_Devices.Contains(deviceName) ? deviceName : null;
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            string device = Resolve(deviceName);
            if (device == null)
            {
                Debug.LogError("Starting microphone failed: no device named '" + deviceName + "'.");
                return null;
            }
            AudioClip clip = AudioClip.Create("Microphone", Math.Max(1, lengthSec) * frequency, 1, frequency, false);
            s_Recording[device] = clip;
            return clip;
        }

        public static void End(string deviceName)
        {
            string device = Resolve(deviceName);
            if (device != null)
            {
                s_Recording.Remove(device);
            }
        }

        public static bool IsRecording(string deviceName)
        {
            string device = Resolve(deviceName);
            return device != null && s_Recording.ContainsKey(device);
        }
    }
}
