// Stand-in for the Ist BatchRenderer package and its demo's ExampleEntity, ExampleGame and ExampleBulletManager: the renderer holds the instances submitted each frame (nothing is drawn); bullets move, expire and hit entities in plain code.
using System.Collections.Generic;
using UnityEngine;

namespace Ist
{
    /// <summary>Collects the transforms submitted during a frame; at LateUpdate the batch would be drawn, so it is emptied for the next frame.</summary>
    public class BatchRenderer : MonoBehaviour
    {
        private struct Instance
        {
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;
        }

        private readonly List<Instance> instances = new List<Instance>();

        public void AddInstanceTRS(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            instances.Add(new Instance { position = position, rotation = rotation, scale = scale });
        }

        private void LateUpdate()
        {
            instances.Clear();
        }
    }
}

/// <summary>A demo actor with a life that bullets of other owners reduce.</summary>
public class ExampleEntity : MonoBehaviour
{
    /// <summary>What the bullet manager tests bullets against: its id; bullets fired under that id pass through.</summary>
    public class Hitbox
    {
        public int m_id;
    }

    private static int nextId = 1;
    internal static readonly List<ExampleEntity> liveEntities = new List<ExampleEntity>();

    public float m_life = 100f;

    protected Transform m_trans;
    protected Rigidbody m_rigid;
    protected Hitbox m_bcol;
    private bool dead;

    protected virtual void Awake()
    {
        m_trans = GetComponent<Transform>();
        m_rigid = GetComponent<Rigidbody>();
        m_bcol = new Hitbox { m_id = nextId++ };
    }

    protected virtual void OnEnable()
    {
        if (!liveEntities.Contains(this))
        {
            liveEntities.Add(this);
        }
    }

    protected virtual void OnDisable()
    {
        liveEntities.Remove(this);
    }

    public virtual void Update()
    {
        if (m_life <= 0f && !dead)
        {
            dead = true;
            OnLifeZero();
        }
    }

    public void AddDamage(float damage)
    {
        m_life -= damage;
    }

    public virtual void OnLifeZero()
    {
    }

    /// <summary>A random value between -range and range.</summary>
    protected static float R(float range)
    {
        return Random.Range(-range, range);
    }

    internal int HitboxId()
    {
        return m_bcol != null ? m_bcol.m_id : 0;
    }

    internal float HitRadius()
    {
        Vector3 s = m_trans.lossyScale;
        return 0.5f * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
    }
}

/// <summary>Finds the demo's renderers and bullet manager, which the scene assigns to this object.</summary>
public class ExampleGame : MonoBehaviour
{
    private static ExampleGame instance;

    public Ist.BatchRenderer m_cube_renderer;
    public Ist.BatchRenderer m_sphere_renderer;
    public ExampleBulletManager m_bullets;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }

    public static Ist.BatchRenderer GetCubeRenderer()
    {
        return instance != null ? instance.m_cube_renderer : null;
    }

    public static Ist.BatchRenderer GetSphereRenderer()
    {
        return instance != null ? instance.m_sphere_renderer : null;
    }

    public static ExampleBulletManager GetBulletManager()
    {
        return instance != null ? instance.m_bullets : null;
    }
}

/// <summary>Moves bullets in a straight line until their lifetime runs out or they hit an entity that did not fire them.</summary>
public class ExampleBulletManager : MonoBehaviour
{
    private struct Bullet
    {
        public Vector3 position;
        public Vector3 velocity;
        public float lifetime;
        public int ownerId;
    }

    private const int Capacity = 16384;
    private const float Damage = 1f;

    private readonly List<Bullet> bullets = new List<Bullet>();

    public int m_num_active_entities;

    /// <summary>Adds a bullet; when the pool is full the shot is dropped.</summary>
    public void Shoot(Vector3 position, Vector3 velocity, float lifetime, int ownerId)
    {
        if (bullets.Count >= Capacity)
        {
            return;
        }
        bullets.Add(new Bullet { position = position, velocity = velocity, lifetime = lifetime, ownerId = ownerId });
        m_num_active_entities = bullets.Count;
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        List<ExampleEntity> entities = ExampleEntity.liveEntities;
        int kept = 0;
        for (int i = 0; i < bullets.Count; i++)
        {
            Bullet b = bullets[i];
            b.position += b.velocity * dt;
            b.lifetime -= dt;
            bool alive = b.lifetime > 0f;
            for (int e = 0; alive && e < entities.Count; e++)
            {
                ExampleEntity entity = entities[e];
                if (entity == null || entity.m_life <= 0f)
                {
                    continue;
                }
                int id = entity.HitboxId();
                float r = entity.HitRadius();
                if (id != b.ownerId && (b.position - entity.transform.position).sqrMagnitude <= r * r)
                {
                    entity.AddDamage(Damage);
                    alive = false;
                }
            }
            if (alive)
            {
                bullets[kept++] = b;
            }
        }
        bullets.RemoveRange(kept, bullets.Count - kept);
        m_num_active_entities = bullets.Count;
    }
}
