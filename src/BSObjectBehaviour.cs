/*
 * Base behaviour that caches lookups of components on its own GameObject and, through static
 * helpers, finds BSObjectBehaviour components on any GameObject. Instance getters and
 * AcquireComponent store what GetComponent returned and query again only when the stored reference
 * is null or destroyed. The static side keeps one pool, shared by all instances, that maps each
 * GameObject to the array of its BSObjectBehaviour components. GetAllBehavioursFromGameObject
 * fills it on first request through ReCaching, and the GetBehaviourFromGameObject overloads pick
 * from that array by position or by type. A pooled object that gains components later is refreshed
 * only by calling ReCaching again, or by queryAnyway when its cached array is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class BSObjectBehaviour : MonoBehaviour
{
    /// <summary>
    /// Each cached field is filled on the first access of its property. Unity's overloaded bool
    /// test treats a destroyed component as missing, so a removed component is looked up again
    /// rather than returned stale. A component that does not exist is looked up again on every
    /// access.
    /// </summary>
    private Collider _collider;
    private Rigidbody _rigidbody;
    private Renderer _renderer;
    private MeshRenderer _meshRenderer;
    private MeshFilter _meshFilter;
	private SkinnedMeshRenderer _skinnedMeshRenderer;
    private Animator _animator;
	private NetworkView _networkView;
    private ParticleSystem _particleSystem;
    private Camera _camera;
    private LODGroup _LODGroup;
    

    public Collider ColliderComponent
    {
        get
        {
            if (!_collider)
            {
                _collider = GetComponent<Collider>();
            }
            return _collider;
        }
    }
    public Rigidbody RigidbodyComponent
    {
        get
        {
            if (!_rigidbody)
            {
                _rigidbody = GetComponent<Rigidbody>();
            }
            return _rigidbody;
        }
    }
    public Renderer RendererComponent
    {
        get
        {
            if (!_renderer)
            {
                _renderer = GetComponent<Renderer>();
            }
            return _renderer;
        }
    }
    public MeshRenderer MeshRendererComponent
    {
        get
        {
            if(!_meshRenderer)
            {
                _meshRenderer = GetComponent<MeshRenderer>();
            }
            return _meshRenderer;
        }
    }
    public MeshFilter MeshFilterComponent
    {
        get
        {
            if (!_meshFilter)
            {
                _meshFilter = GetComponent<MeshFilter>();
            }
            return _meshFilter;
        }
    }
	public SkinnedMeshRenderer SkinnedMeshRendererComponent
    {
        get
        {
		    if(!_skinnedMeshRenderer)
            {
			    _skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
		    }
            return _skinnedMeshRenderer;
        }
	} 

	public Animator AnimatorComponent
                                         {
		get {
			if(!_animator) {
				_animator = GetComponent<Animator>();
			}
			return _animator;
		}
	} 

    public NetworkView NetworkViewComponent
    {
        get
        {
            if (!_networkView)
            {
                _networkView = GetComponent<NetworkView>();
            }
            return _networkView;
        }
    } 

    public ParticleSystem ParticleSystemComponent
    {
        get
        {
            if (!_particleSystem)
            {
                _particleSystem = GetComponent<ParticleSystem>();
            }
            return _particleSystem;
        }
    }

    public Camera CameraComponent
    {
        get
        {
            if (!_camera)
            {
                _camera = GetComponent<Camera>();
            }
            return _camera;
        }
    }

    public LODGroup LODGroupComponent
    {
        get
        {
            if (!_LODGroup)
            {
                _LODGroup = GetComponent<LODGroup>();
            }
            return _LODGroup;
        }
    }

    /// <summary>
    /// Per-instance cache for AcquireComponent, keyed by the requested type; entries may hold null.
    /// </summary>
    private Dictionary<System.Type, Component> dictComponents = new Dictionary<System.Type, Component>();
    public Component AcquireComponent(System.Type inputType)
    {
        Component returnValue;
        // A first request for a type stores a null placeholder, which sends it to GetComponent
        // below. A cached null or destroyed entry is also queried again, so the dictionary only
        // saves work once a component has been found.
        if (dictComponents.ContainsKey(inputType))
        {
            returnValue = dictComponents[inputType];
        }
        else
        {
            dictComponents.Add(inputType, null);
            returnValue = dictComponents[inputType];
        }
        if (returnValue == null)
        {
            returnValue = GetComponent(inputType);
        }
        dictComponents[inputType] = returnValue;
        return returnValue;
    }

    public T AcquireComponent<T>() where T : Component
    {
        // The as cast yields null when no component of type T is found.
        return AcquireComponent(typeof(T)) as T;
    }

    /// <summary>
    /// Static and shared by every instance, keyed by GameObject; entries are only added or replaced
    /// in this class, never removed.
    /// </summary>
    static private Dictionary<GameObject, BSObjectBehaviour[]> objectPool = new Dictionary<GameObject, BSObjectBehaviour[]>();
    static public void ReCaching(GameObject go)
    {
        // A null or destroyed object raises NullReferenceException instead of returning, so
        // callers must check the object first, as GetAllBehavioursFromGameObject does.
        if (!go)
        {
            throw new System.NullReferenceException("No specified object for caching");
        }
        if (!objectPool.ContainsKey(go))
        {
            // An empty array is stored first so that the key exists even when GetComponents gives
            // nothing to store.
            objectPool.Add(go, new BSObjectBehaviour[0]);
        }
        BSObjectBehaviour[] behaviours = go.GetComponents<BSObjectBehaviour>();
        if (behaviours != null)
        {
            objectPool[go] = behaviours;
        }
    }

    static public BSObjectBehaviour[] GetAllBehavioursFromGameObject(GameObject go, bool queryAnyway)
    {
        BSObjectBehaviour[] bsObjectBehaviours = null;
        if (go)
        {
            // An uncached object is pooled now, and a cached non-empty array is returned as it is.
            // queryAnyway forces a refresh only when the cached array is empty, for example when
            // the object was queried before its behaviours were added.
            if (!objectPool.TryGetValue(go, out bsObjectBehaviours))
            {
                ReCaching(go);
                bsObjectBehaviours = objectPool[go];
            }
            else if (queryAnyway && bsObjectBehaviours.Length <= 0)
            {
                ReCaching(go);
                if (objectPool.ContainsKey(go))
                {
                    bsObjectBehaviours = objectPool[go];
                }
            }
        }
        return bsObjectBehaviours;
    }

    static public T ConverToType<T>(object input)
    {
        // Uses Convert.ChangeType, so ConverToType<int>("42") gives 42, while an input that cannot
        // be converted throws instead of returning a default.
        return (T)System.Convert.ChangeType(input, typeof(T));
    }

    static public T Cast<T>(object input)
    {
        // Unlike a direct cast, a null input or an object of an unrelated type gives default(T),
        // which is null for reference types, rather than an exception.
        if (input != null && typeof(T).IsAssignableFrom(input.GetType()))
        {
            return (T)input;
        }
        else
        {
            return default(T);
        }
    }

	// Conver GameObject to BSObjectBehaviour
	static public BSObjectBehaviour GetBehaviourFromGameObject(GameObject go)
    {
		return GetBehaviourFromGameObject(go, false);
	}

    static public BSObjectBehaviour GetBehaviourFromGameObject(GameObject go, bool queryAnyway)
    {
        BSObjectBehaviour[] bsObjectBehaviours =  GetAllBehavioursFromGameObject(go, queryAnyway);
        // Takes the first pooled behaviour, in the order GetComponents listed them.
        if (bsObjectBehaviours.Length > 0)
        {
            return bsObjectBehaviours[0];
        }
        return null;
    }

    static public T GetBehaviourFromGameObject<T>(GameObject go)
    {
        // The type overloads end with includeInheritant set to true and queryAnyway set to false,
        // so a subclass of T also matches.
        return Cast<T>(GetBehaviourFromGameObject(go, typeof(T)));
    }

    static public BSObjectBehaviour GetBehaviourFromGameObject(GameObject go, System.Type type)
    {
        return GetBehaviourFromGameObject(go, type, false);
    }

    static public T GetBehaviourFromGameObject<T>(GameObject go, bool queryAnyway)
    {
        return Cast<T>(GetBehaviourFromGameObject(go, typeof(T), queryAnyway));
    }

    static public BSObjectBehaviour GetBehaviourFromGameObject(GameObject go, System.Type type, bool queryAnyway)
    {
        // Overloads without an includeInheritant parameter accept subclasses of the requested
        // type.
        return GetBehaviourFromGameObject(go, type, true, queryAnyway);
    }

    static public T GetBehaviourFromGameObject<T>(GameObject go, bool includeInheritant, bool queryAnyway)
    {
        return Cast<T>(GetBehaviourFromGameObject(go, typeof(T), includeInheritant, queryAnyway));
    }

    static public BSObjectBehaviour GetBehaviourFromGameObject(GameObject go, System.Type type, bool includeInheritant, bool queryAnyway)
    {
        BSObjectBehaviour[] bsObjectBehaviours = GetAllBehavioursFromGameObject(go, queryAnyway);
        for (int i = 0; i < bsObjectBehaviours.Length; ++i)
        {
            // Pooled entries may have been destroyed since caching, and the bool test skips them.
            if (bsObjectBehaviours[i])
            {
                // Exact mode compares runtime types, so asking for BSObjectBehaviour with
                // includeInheritant false skips every derived component; inheritant mode returns
                // the first entry assignable to type, in pool order.
                if(!includeInheritant)
                {
                    if (bsObjectBehaviours[i].GetType() == type)
                    {
                        return bsObjectBehaviours[i];
                    }
                }
                else if(type.IsAssignableFrom(bsObjectBehaviours[i].GetType()))
                {
                    return bsObjectBehaviours[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Lets a behaviour be passed where a GameObject is expected; a null or destroyed behaviour
    /// converts to null.
    /// </summary>
    static public implicit operator GameObject(BSObjectBehaviour b)
    {
        if (b)
        {
            return b.gameObject;
        }
        return null;
    }

}
