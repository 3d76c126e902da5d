// Stand-in for Unity's ParticleSystem (particle counts kept over time, nothing drawn), legacy particles, Cloth and WindZone.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A particle system kept as counts over time: while playing with emission on it emits emissionRate
    /// particles a second, Emit adds at once, and each particle lives startLifetime seconds. A system that
    /// does not loop stops playing after duration. playOnAwake systems count as playing from creation.
    /// </summary>
    public class ParticleSystem : Component
    {
        public bool loop = true;
        public bool playOnAwake = true;
        public float duration = 5f;
        public float startLifetime = 5f;
        /// <summary>
        /// startSpeed is kept but moves nothing: a particle here is only its death time in
        /// m_Deaths, with no position or velocity, unlike Unity, whose particles travel away from
        /// the emitter.
        /// </summary>
        public float startSpeed = 5f;
        public float playbackSpeed = 1f;
        internal int maxParticles = 1000;
        bool m_EnableEmission = true;
        float m_EmissionRate = 10f;

        [NonSerialized] bool m_Started;
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_PlayTime;
        [NonSerialized] float m_LastTime;
        [NonSerialized] float m_EmitCarry;
        [NonSerialized] List<float> m_Deaths = new List<float>();

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled
            {
                get { return m_System.enableEmission; }
                set { m_System.enableEmission = value; }
            }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public bool enableEmission
        {
            get { return m_EnableEmission; }
            set
            {
                Advance();
                m_EnableEmission = value;
            }
        }

        public float emissionRate
        {
            get { return m_EmissionRate; }
            set
            {
                Advance();
                m_EmissionRate = Mathf.Max(0f, value);
            }
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return m_Playing;
            }
        }

        internal int particleCount
        {
            get
            {
                Advance();
                return m_Deaths.Count;
            }
        }

        /// <summary>Brings the counts up to now: emission while playing, the end of a non-looping run, deaths.</summary>
        void Advance()
        {
            float now = Time.time;
            if (!m_Started)
            {
                m_Started = true;
                m_LastTime = now;
                if (playOnAwake)
                {
                    m_Playing = true;
                    m_PlayTime = now;
                }
            }
            if (m_Deaths == null)
            {
                m_Deaths = new List<float>();
            }
            float speed = Mathf.Max(0f, playbackSpeed);
            float from = m_LastTime;
            float to = now;
            bool wasPlaying = m_Playing;
            if (m_Playing && !loop && duration >= 0f)
            {
                float end = m_PlayTime + duration / (speed > 0f ? speed : 1f);
                if (to >= end)
                {
                    to = Mathf.Max(from, end);
                    m_Playing = false;
                }
            }
            if (wasPlaying && m_EnableEmission && to > from)
            {
                m_EmitCarry += m_EmissionRate * (to - from) * speed;
                int n = (int)m_EmitCarry;
                m_EmitCarry -= n;
                for (int i = 0; i < n; i++)
                {
                    float birth = from + (to - from) * (i + 1) / n;
                    AddParticle(birth);
                }
            }
            m_LastTime = now;
            m_Deaths.RemoveAll(d => d <= now);
        }

        void AddParticle(float birth)
        {
            if (m_Deaths.Count < maxParticles)
            {
                float speed = playbackSpeed > 0f ? playbackSpeed : 1f;
                m_Deaths.Add(birth + startLifetime / speed);
            }
        }

        public void Play()
        {
            Advance();
            if (!m_Playing)
            {
                m_Playing = true;
                m_PlayTime = Time.time;
            }
            foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
            {
                if (child != this && !child.isPlaying)
                {
                    child.m_Playing = true;
                    child.m_PlayTime = Time.time;
                }
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
            {
                ps.Advance();
                ps.m_Playing = false;
            }
        }

        public void Emit(int count)
        {
            Advance();
            for (int i = 0; i < count; i++)
            {
                AddParticle(Time.time);
            }
        }

        /// <summary>True while it or a child system plays or still has live particles.</summary>
        public bool IsAlive(bool withChildren = true)
        {
            if (withChildren)
            {
                foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
                {
                    if (ps.isPlaying || ps.particleCount > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            return isPlaying || particleCount > 0;
        }
    }

    /// <summary>
    /// Declares none of Unity's ParticleSystemRenderer settings, such as renderMode; it has only
    /// what Renderer gives.
    /// </summary>
    public class ParticleSystemRenderer : Renderer
    {
    }

    /// <summary>A legacy particle.</summary>
    public struct Particle
    {
        /// <summary>
        /// Only two of the legacy particle's fields; Unity's Particle also carries velocity,
        /// energy, size, rotation, angular velocity and colour.
        /// </summary>
        public Vector3 position;
        public float startEnergy;
    }

    /// <summary>Legacy particle emitter: holds the particles it was given.</summary>
    public class ParticleEmitter : Component
    {
        internal Particle[] m_Particles = new Particle[0];

        public Particle[] particles
        {
            get { return (Particle[])m_Particles.Clone(); }
            set { m_Particles = value != null ? (Particle[])value.Clone() : new Particle[0]; }
        }
    }

    public class EllipsoidParticleEmitter : ParticleEmitter
    {
    }

    public class ParticleRenderer : Renderer
    {
    }

    /// <summary>Cloth settings; no cloth is simulated.</summary>
    public class Cloth : Component
    {
        bool m_Enabled = true;
        public Vector3 randomAcceleration;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>Forgets the transform's movement so the next simulation step does not react to it; there is no step kept here.</summary>
        public void ClearTransformMotion()
        {
        }
    }

    public enum WindZoneMode
    {
        Directional = 0,
        Spherical = 1
    }

    public class WindZone : Component
    {
        public WindZoneMode mode = WindZoneMode.Directional;
        public float windMain = 1f;
    }
}
