/*
 * Builds a character's visual rig from a prefab, caches animator parameter hashes and per-layer
 * state, and keeps a static registry of live characters keyed by their exact runtime type. Awake
 * loads the skin first, then resolves parameters against whichever animator CharacterAnimator
 * picks, then adds the character to its type's list; OnDestroy removes it. The static
 * AllCharactersOfType overloads read that registry and drop destroyed entries before copying,
 * while ActiveCharacterCount reads the raw count. It also turns a world-space move vector into
 * signed horizontal/vertical input values, and predicts a next position from the displacement
 * since oldTransformPos.
 */
using System;
using System.Collections.Generic;
using GarlaTo.Common;
using UnityEngine;

public class BSStandardCharacter : BasicCharacterBase
{
    [Tooltip("Character's short name identifier.")]
    public string shortName;
    [SerializeField]
    [Tooltip("Character's appearance prefab. Upon load, this character will load this prefab.")]
    private CharacterRig _skinPrefab;
    public GarlaToTag characterTag;

    protected CharacterRig _skinObject;
    /// <summary>
    /// Holds a snapshot of each animator layer's current state. UpdateAnimatorState resizes it
    /// whenever the layer count changes, and it starts empty so the first update allocates it.
    /// </summary>
    protected AnimatorStateInfo[] stateInfos = new AnimatorStateInfo[0];
    protected KeyBoard keyBoard = new KeyBoard();
    protected float bored = 0;
    protected int headLayerIndex;
    #region Animator Index Parameter
    /// <summary>
    /// These parameter hashes are filled by UpdateAnimatorParam and stay 0 until then.
    /// </summary>
    protected int anim_speed = 0;
    protected int anim_turn = 0;
    protected int anim_boredTime = 0;
    protected int anim_vertical = 0;
    protected int anim_touch = 0;
    protected int anim_vAngle = 0;
    protected int anim_hAngle = 0;
    protected int anim_reload = 0;
    protected int anim_switch = 0;
    protected int anim_weapon = 0;
    protected int anim_bolt = 0;
    protected int anim_wet = 0;
    protected int anim_faceState = 0;
    protected int anim_headAngleVertical = 0;
    protected int anim_headAngleHorizontal = 0;
    #endregion
    protected Vector3 oldTransformPos;
    protected Quaternion oldTransformRot;

    /// <summary>
    /// This is shared across all subclasses and keyed by GetType(), so an instance is listed only
    /// under its own runtime type, never under a base type. Destroyed Unity objects compare equal
    /// to null, which is why readers purge before copying.
    /// </summary>
    protected static Dictionary<Type, List<BasicCharacterBase>> dictActiveCharacter = new Dictionary<Type, List<BasicCharacterBase>>();
    public static BasicCharacterBase[] AllCharactersOfType(Type inputType)
    {
        List<BasicCharacterBase> allCharacter;
        // For a type that never registered, TryGetValue leaves allCharacter null, which falls
        // through to an empty array.
        dictActiveCharacter.TryGetValue(inputType, out allCharacter);
        if (allCharacter != null)
        {
            // Purging mutates the shared list, so destroyed characters are dropped for every later
            // caller too.
            allCharacter.RemoveAll((item) => item == null);
            return  allCharacter.ToArray();
        }
        return new BasicCharacterBase[0];
    }
    public static T[] AllCharactersOfType<T>()
    {
        List<BasicCharacterBase> allCharacter;
        dictActiveCharacter.TryGetValue(typeof(T), out allCharacter);
        if (allCharacter != null)
        {
            allCharacter.RemoveAll((item) => item == null);
            return Array.ConvertAll<BasicCharacterBase, T>(allCharacter.ToArray(), item => ConverToType<T>(item));
        }
        return new T[0];
    }
    public static T[] AllCharactersOfType<T>(int teamChosen)
    {
        List<BasicCharacterBase> allCharacter;
        dictActiveCharacter.TryGetValue(typeof(T), out allCharacter);
        if (allCharacter != null)
        {
            allCharacter.RemoveAll((item) => item == null);
            // The filter uses IsSameTeam, so a teamChosen of 0 matches nobody, and characters on
            // team 0 are never returned.
            return Array.ConvertAll<BasicCharacterBase, T>(allCharacter.FindAll(item => item.IsSameTeam(teamChosen)).ToArray(), item => ConverToType<T>(item));
        }
        return new T[0];
    }
    public static T[] AllCharactersOfType<T>(Predicate<BasicCharacterBase> match)
    {
        List<BasicCharacterBase> allCharacter;
        dictActiveCharacter.TryGetValue(typeof(T), out allCharacter);
        if (allCharacter != null)
        {
            allCharacter.RemoveAll((item) => item == null);
            return Array.ConvertAll<BasicCharacterBase, T>(allCharacter.FindAll(match).ToArray(), item => ConverToType<T>(item));
        }
        return new T[0];
    }
    public static int ActiveCharacterCount<T>()
    {
        return ActiveCharacterCount(typeof (T));
    }
    /// <summary>
    /// Returns the raw list count. Unlike the AllCharactersOfType methods it does not purge
    /// destroyed entries first, so it can exceed their array lengths.
    /// </summary>
    public static int ActiveCharacterCount(Type inputType)
    {
        List<BasicCharacterBase> allCharacter;
        dictActiveCharacter.TryGetValue(inputType, out allCharacter);
        if (allCharacter != null)
        {
            return allCharacter.Count;
        }
        return 0;
    }
    #region Main
    public CharacterRig skinPrefab
    {
        get { return _skinPrefab; }
        set
        {
            _skinPrefab = value;
        }
    }
    public CharacterRig skinObject
    {
        get { return _skinObject; }
        protected set
        {
            _skinObject = value;
        }
    }
    /// <summary>
    /// Prefers the skin rig's animator once a skin exists and has one, and otherwise falls back to
    /// the character's own AnimatorComponent. The cached hashes and layer states belong to
    /// whichever animator this returns.
    /// </summary>
    public Animator CharacterAnimator
    {
        get
        {
            if (skinObject && skinObject.AnimatorComponent)
            {
                return skinObject.AnimatorComponent;
            }
            return AnimatorComponent;
        }
    }
    #endregion
    protected virtual void LoadSkinObject()
    {
        // Instantiates only once: an existing skin or a missing prefab leaves things unchanged.
        if (!skinObject && skinPrefab)
        {
            // The rig is parented to this transform and zeroed locally so it sits exactly on the
            // character.
            skinObject = Instantiate(skinPrefab.gameObject, transform).GetComponent<CharacterRig>();
            skinObject.transform.localPosition = Vector3.zero;
            skinObject.transform.localRotation = Quaternion.identity;
            // When the rig yields an AnimatorEventReceiver, the receiver is pointed at this
            // character so animation events reach it.
            if (skinObject.AcquireComponent<AnimatorEventReceiver>())
            {
                skinObject.AcquireComponent<AnimatorEventReceiver>().receiver = this;
            }
        }
    }
    protected virtual void UpdateAnimatorParam()
    {
        // Each name below must exist on the controller, because Find returns null for a missing
        // parameter and reading nameHash then throws.
        List<AnimatorControllerParameter> gatherParam = new List<AnimatorControllerParameter>(CharacterAnimator.parameters);
        anim_speed = gatherParam.Find(item => item.name.Equals("Speed")).nameHash;
        anim_turn = gatherParam.Find(item => item.name.Equals("Turn")).nameHash;
        anim_boredTime = gatherParam.Find(item => item.name.Equals("BoredTime")).nameHash;
        anim_vertical = gatherParam.Find(item => item.name.Equals("Vertical")).nameHash;
        anim_touch = gatherParam.Find(item => item.name.Equals("Touch")).nameHash;
        anim_vAngle = gatherParam.Find(item => item.name.Equals("VAngle")).nameHash;
        anim_hAngle = gatherParam.Find(item => item.name.Equals("HAngle")).nameHash;
        anim_reload = gatherParam.Find(item => item.name.Equals("Reload")).nameHash;
        anim_switch = gatherParam.Find(item => item.name.Equals("Switch")).nameHash;
        anim_weapon = gatherParam.Find(item => item.name.Equals("Weapon")).nameHash;
        anim_bolt = gatherParam.Find(item => item.name.Equals("Bolt")).nameHash;
        anim_wet = gatherParam.Find(item => item.name.Equals("Wet")).nameHash;
        anim_faceState = gatherParam.Find(item => item.name.Equals("FaceState")).nameHash;
        anim_headAngleVertical = gatherParam.Find(item => item.name.Equals("HeadAngleVertical")).nameHash;
        anim_headAngleHorizontal = gatherParam.Find(item => item.name.Equals("HeadAngleHorizontal")).nameHash;
        // Layer snapshots are refreshed against the same animator right after the hashes are
        // resolved.
        UpdateAnimatorState();
    }
    protected virtual void UpdateAnimatorState()
    {
        // Reallocates only when the layer count no longer matches; otherwise the same array is
        // reused on every call.
        if (stateInfos.Length != CharacterAnimator.layerCount)
        {
            stateInfos = new AnimatorStateInfo[CharacterAnimator.layerCount];
        }

        for (int i = 0; i < CharacterAnimator.layerCount; i++)
        {
            stateInfos[i] = CharacterAnimator.GetCurrentAnimatorStateInfo(i);
        }
    }
    /// <summary>
    /// Splits a world move vector into right (x) and forward (y) fractions of its length, each
    /// signed by which side of the character it points to. For example, with forward +Z and right
    /// +X, (3,0,4) projects to right 3 and forward 4 over a length of 5, giving (0.6, 0.8), while
    /// (-3,0,-4) gives (-0.6, -0.8). A zero vector yields (0,0).
    /// </summary>
    public Vector2 MoveDirection2HVValue(Vector3 moveDirection)
    {
        Vector2 result;
        result = new Vector2();
        Vector3 forward = Vector3.Project(moveDirection, this.transform.forward);
        Vector3 right = Vector3.Project(moveDirection, this.transform.right);
        float value = moveDirection.magnitude;
        if (value > 0)
        {
            result.x = Mathf.Clamp(right.magnitude / value, 0, 1);
            result.y = Mathf.Clamp(forward.magnitude / value, 0, 1);
        }
        if (Vector3.Angle(moveDirection, this.transform.forward) > 90)
        {
            result.y *= -1;
        }
        if (Vector3.Angle(moveDirection, this.transform.right) > 90)
        {
            result.x *= -1;
        }
        // Short moves, no longer than 1.5 times the collider's X size, are scaled to a fifth. With
        // a size of 4 the limit is 6, so (3,0,4) of length 5 becomes (0.12, 0.16).
        // ColliderComponent must be set.
        if(moveDirection.magnitude <= this.ColliderComponent.bounds.size.x*1.5f)
        {
            result *= 0.2f;
        }
        return result;
    }
    /// <summary>
    /// Takes the current position from the rigidbody if there is one, otherwise from the transform,
    /// and adds its displacement from oldTransformPos scaled by Time.deltaTime. With a collider,
    /// the height is replaced by a point a quarter of the collider's height above its center. For
    /// example, a displacement of (2,0,0) at a deltaTime of 0.02 adds (0.04,0,0).
    /// </summary>
    public virtual Vector3 nextPossiblePos()
    {
        Vector3 nextPos = (this.RigidbodyComponent == null ? transform.position : this.RigidbodyComponent.position);
        Vector3 displacement = (this.RigidbodyComponent == null ? transform.position : this.RigidbodyComponent.position) - oldTransformPos;
        if (this.ColliderComponent)
        {
            nextPos = new Vector3(nextPos.x, this.ColliderComponent.bounds.center.y + this.ColliderComponent.bounds.extents.y / 2, nextPos.z);
        }

        nextPos += (displacement * Time.deltaTime);
        return nextPos;
    }
    /// <summary>
    /// Adds the displacement times bulletTime on top of the base prediction. RigidbodyComponent is
    /// read directly here, so this overload needs a rigidbody.
    /// </summary>
    public Vector3 nextPossiblePos(float bulletTime)
    {
        return nextPossiblePos() + ((RigidbodyComponent.position - oldTransformPos) * bulletTime);
    }
    protected override void Awake()
    {
        base.Awake();
        // The skin must load before UpdateAnimatorParam so that CharacterAnimator resolves hashes
        // on the rig's animator rather than on the fallback.
        LoadSkinObject();
        UpdateAnimatorParam();
        List<BasicCharacterBase> allCharacter;
        dictActiveCharacter.TryGetValue(this.GetType(), out allCharacter);
        // The first character of this runtime type creates the list, and later ones share it.
        if (allCharacter == null)
        {
            allCharacter = new List<BasicCharacterBase>();
            dictActiveCharacter.Add(this.GetType(), allCharacter);
        }
        // The Contains check keeps each instance listed once.
        if (!allCharacter.Contains(this))
        {
            allCharacter.Add(this);
        }
        allCharacter.RemoveAll(item => item == null);

    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        List<BasicCharacterBase> allChar;
        dictActiveCharacter.TryGetValue(this.GetType(), out allChar);
        if (allChar != null)
        {
            // Removes this character only from its own runtime type's list.
            allChar.RemoveAll(item => item == this);
        }
    }
}
