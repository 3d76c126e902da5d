/*
 * Runs one character on a Unity Rigidbody for a local player, for the AI or as a network copy.
 * Each Update reads animator tags, drains wetness, updates the weapon, audio and input
 * (GetKeyBoard for humans, AI() for bots) and the ground check. FixedUpdate's Movement then turns
 * h1, v1 and j1 into rigidbody velocity and facing. Wetness is wet plus environmentWet measured
 * against wetMax, and it gates most steps: once it reaches wetMax, input stops, the weapon drops
 * and the reset timer runs. For networking, the owner packs pose, input and aim into dataPack on
 * each serialization. Remote copies keep the newest 20 packets in networkHistory, which
 * netSmoothCoroutine interpolates and netUpdateKeyBoard replays. The AI picks enemy, ally,
 * followed character and mask man from seenableCharacters and the seen-state dictionary, plans
 * routes as MoveDirective paths, and writes h1AI and v1AI, which AI() blends into h1 and v1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarlaTo;
using GarlaTo.Common;
/// <summary>
/// Unity adds the Rigidbody and CapsuleCollider automatically when this component is attached.
/// Movement, the network smoothing and the ground fallback all read or write the rigidbody and the
/// collider bounds directly.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(CapsuleCollider))]
public class BasicTrianga : BSStandardCharacter, ITargetable
{
    #region Custom Class (for in-engine inspector)
    /// <summary>
    /// Serializable so the clip arrays can be filled in the inspector for each character asset.
    /// </summary>
    [System.Serializable]
    public struct CharacterVoices
    {
        public AudioClip[] voiceHurts;
    }
    #endregion
    #region Variables
    #region Global Variable
    /// <summary>
    /// Multiplies h1 into actualH in Movement. Without basedOn, actualH is applied as a yaw
    /// rotation each physics step. With basedOn, h also sets the Slerp rate of the body turning
    /// toward the input direction and the rate at which the turn parameter decays in the air.
    /// </summary>
    public float h;
    /// <summary>
    /// Multiplies v1 into actualV, the forward speed Movement writes to the rigidbody. It also
    /// sizes several distances: the TravellingRatio denominator, waypoint arrival radius,
    /// path-extension threshold, forward sensor offset and the PreNetLerp thresholds.
    /// </summary>
    public float v;
    /// <summary>
    /// Multiplies j1 into actualJ, the upward velocity of a jump. The AI also uses it as the
    /// largest height a path node may sit above the body and still count as reached, and it
    /// stretches the upper forward sensor.
    /// </summary>
    public float jumpForce;
    public Transform basedOn;
    /// <summary>
    /// Upper bound for the bored timer. Misc sends bored divided by boredTime to the animator, and
    /// a value of 0 or less sends 0 there.
    /// </summary>
    public float boredTime;
    /// <summary>
    /// Transform the head turns toward. HeadControl falls back to basedOn when it is null, and the
    /// AI points it at other characters' heads.
    /// </summary>
    public Transform lookAt;
    public Transform herHead;
    public AIDriver aiDriver;
    public Transform leftHand;
    public Transform rightHand;
    /// <summary>
    /// Radius scale for the aim-assist sphere cast in Aiming and a factor in how fast AI_Fire pulls
    /// basedOn onto the target. Aiming raises negative values to 0.
    /// </summary>
    public float accuracyAid;
    /// <summary>
    /// Seconds of invulnerability granted at Start and at each Reset. The value is copied into
    /// invulnerabilityTime, which Update counts down.
    /// </summary>
    public float InvulnerabilityTime = 5f;
    /// <summary>
    /// Subtracted from the held weapon's weight. Only the remainder, read as a percentage, slows
    /// forward speed in Movement.
    /// </summary>
    public byte weightResistant;
    public HeadControlMode headControlMode = HeadControlMode.AnimatorLayer;
    /// <summary>
    /// Length in seconds of one AI decision window. AIRandomTime is refilled to this value, and
    /// AIScanCoroutine waits this long between scans (0.5 s if it is 0 or less).
    /// </summary>
    public float randomInterval = 5f;
    [TextArea]
    public string characterSummary;
    /// <summary>
    /// Synchronised over the network in SerializeDatapack along with the AI flags.
    /// </summary>
    public bool isTalking;
    /// <summary>
    /// Prefab that Start instantiates once as a child to supply ground, forward and upper-forward
    /// trigger sensors.
    /// </summary>
    public ColliderSensorsGroup _SensorsGroupPrefab;
    [Tooltip("The material used when moving.")]
    public PhysicMaterial movingMaterial;
    [Tooltip("The material used when static.")]
    public PhysicMaterial staticMaterial;
    /// <summary>
    /// Start instantiates this under the head when assigned. Update turns its emission on while wet
    /// is above 0 and the character is not immobilized.
    /// </summary>
    public ParticleSystem _WaterLeakingPrefab;
    /// <summary>
    /// Start instantiates this as a child. Update turns its emission on exactly while
    /// IsInvulnerable is true.
    /// </summary>
    public ParticleSystem _ShieldCirclePrefab;
    [SerializeField]
    protected bool isRightFoot;
    /// <summary>
    /// Wetness removed per second while not soaked, scaled by the larger of TravellingRatio
    /// (clamped to 0..1) and 0.3. At 100, a standing character dries 30 per second and a full-speed
    /// one dries 100.
    /// </summary>
    public float recoveryRate = 100f;
    public AudioClip walkAudio;
    public CharacterVoices voices;
    /// <summary>
    /// Footstep sounds used when no ground Environment is known. They are also the fallback passed
    /// to EnvironmentSounds.ReplaceSounds.
    /// </summary>
    public EnvironmentSounds defaultMovementSounds = new EnvironmentSounds();
    /// <summary>
    /// Environment under the feet. Update takes it from the ground sensor, keeping higher or equal
    /// priority, and OnCollisionExit or DestroyEnvironmentSound clear it.
    /// </summary>
    protected Environment groundEnvironment;
    protected AudioClip environmentAudio;
    protected AudioSource audioSource;
    public MorphController morphController;
    /// <summary>
    /// Returned to negative infinity whenever the ground environment is dropped in
    /// DestroyEnvironmentSound.
    /// </summary>
    protected float highestEnvironmentSurface = float.NegativeInfinity;
    #endregion Global Variable
    /// <summary>
    /// curAng holds the head rotation remembered between frames in SelfImplement head mode. tempAng
    /// is that mode's per-frame lerp result.
    /// </summary>
    protected Quaternion curAng, tempAng;
    /// <summary>
    /// Multiplier on the input clamps in Movement. ApplyEnvironmentSound lowers it for restrictive
    /// ground, and Update eases it back toward 1, snapping to 1 once it reaches 0.95.
    /// </summary>
    protected float movementRestrict = 1f;
    protected Vector3 environmentVelocity;
    protected Vector3 currentRigidVelocity;
    /// <summary>
    /// Smoothed animator values kept across frames. Each is lerped toward a new target every frame
    /// instead of being set outright, so they must persist.
    /// </summary>
    protected struct AnimatorParamValue
    {
        public float headVertical;
        public float headHorizontal;
        public float speed;
        public float turn;
        public Vector3 lookAtDirection;
        public float lookAtWeight, bodyLookAtWeight,
            headLookAtWeight, clampLookAtWeight;
    }
    /// <summary>
    /// The integer values are written straight into the face-state animator parameter, so
    /// renumbering changes what the animator receives.
    /// </summary>
    protected enum FacialState
    {
        Normal = 0,
        Smile = 1,
        Sad = 2,
        Hurt = 3,
        Confident = 4,
        Tiring = 5
    }
    protected AnimatorParamValue animParamsValue;
    protected ClothesCollections clothesCollections;
    /// <summary>
    /// In SelfImplement head mode, true means the head follows the animation. False lets the
    /// remembered angle keep easing in.
    /// </summary>
    protected bool lockedHead = true;
    protected float invulnerabilityTime = 5f;
    /// <summary>
    /// Current input axes in roughly -1..1. GetKeyBoard, AI blending or netUpdateKeyBoard set them,
    /// and Movement clamps and consumes them.
    /// </summary>
    protected float h1;
    protected float v1;
    protected float j1;
    /// <summary>
    /// Debounce for the numeric weapon keys. Once set, a held key or axis cannot toggle weaponMode
    /// again until a frame passes with none of them active.
    /// </summary>
    protected bool axisChanged;
    /// <summary>
    /// Raised for 0.2 s by each addWet call. While it is set, Movement reuses slipperyVelocity
    /// horizontally and no jump force is applied.
    /// </summary>
    protected bool slippery;
    protected Vector3 slipperyVelocity = Vector3.zero;
    /// <summary>
    /// Refreshed every Update from layer 0 animator tags. Movement zeroes control during landing,
    /// and the stuck check is skipped while either is set.
    /// </summary>
    protected bool isTagJumping, isTagLanding;
    /// <summary>
    /// Respawn countdown shown through ResetTimeOut. Reset zeroes it, and Update ticks it down
    /// while soaked offline or copies NetViewer.RespawnTime online.
    /// </summary>
    protected float resetCountdown = 5f;
    /// <summary>
    /// Seconds left in the current AI decision window. Many AI choices are only rerolled when it
    /// reaches 0 or less, after which AI() refills it through AI_EndOfRandomTime.
    /// </summary>
    protected float AIRandomTime;
    /// <summary>
    /// Set every Update from the ground sensor or, without sensors, from a downward sphere cast.
    /// </summary>
    protected bool isOnGround;
    protected ColliderSensorsGroup sensorsGroup;
    /// <summary>
    /// Speeds Movement derives from the input axes. The AI stuck check compares actualV with the
    /// distance really travelled.
    /// </summary>
    protected float actualH;
    protected float actualV;
    protected float actualJ;
    protected bool wetSendNow;
    protected ParticleSystem waterLeaking;
    protected ParticleSystem shieldCircle;
    protected Transform neck;
    /// <summary>
    /// Number of non-empty weaponList slots counted in Awake. AI_Fire only drops to unarmed over
    /// range when more than one exists.
    /// </summary>
    protected int avalableWeaponCount;
    /// <summary>
    /// Weapon last placed on the body by DockWeapon. It is hidden when a different weapon is
    /// docked.
    /// </summary>
    protected Weapon lastWeapon;
    /// <summary>
    /// World point the weapon fires at. Aiming sets it for humans and AI_Fire for bots, and it is
    /// sent to peers in dataPack.
    /// </summary>
    protected Vector3 weaponTargetPos;
    protected Vector3 weaponLocalPos;
    protected Quaternion weaponOffsetRot;
    /// <summary>
    /// Characters currently reported as seen. SeenPlayer adds them without duplicates, UnSeenPlayer
    /// removes them, and AIScanCoroutine walks the list.
    /// </summary>
    protected List<BasicCharacterBase> seenableCharacters = new List<BasicCharacterBase>();
    /// <summary>
    /// One network snapshot of pose, input and aim. Kept both as the latest packet and as history
    /// entries for interpolation.
    /// </summary>
    protected class DataPackChar : DataPack
    {
        /// <summary>
        /// Sender time of the packet, taken from NetworkMessageInfo on arrival. History lookups and
        /// extrapolation compare these values.
        /// </summary>
        public double timeStamp;
        public float vAngle;
        public float hAngle;
        public bool isShoot;
        public float headLayerWeight;
        /// <summary>
        /// Cleared on each new packet arrival.
        /// </summary>
        public bool isUsed;
        /// <summary>
        /// Measured receive delay in seconds. OnStreamReading also adds it to bored.
        /// </summary>
        public float transitTime;
        public Vector3 position = Vector3.zero;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 velocity = Vector3.zero;
        public Vector3 weapTargetPos = Vector3.zero;
        public KeyBoard keyboard = new KeyBoard();
        public Vector3 lookAtDirection = Vector3.zero;
        public DataPackChar()
        {
        }
        public DataPackChar(DataPackChar other)
        {
            Clone(other);
        }
        /// <summary>
        /// Builds a new pack and copies each field, or returns null for null input. Vector3 and
        /// Quaternion are structs, so the copied pose values do not change when dataPack is
        /// overwritten by the next packet.
        /// </summary>
        public static DataPackChar Clone(DataPackChar other)
        {
            if(other == null)
            {
                return null;
            }
            return new DataPackChar()
            {
                timeStamp = other.timeStamp,
                position = other.position,
                rotation = other.rotation,
                velocity = other.velocity,
                keyboard = other.keyboard,
                weapTargetPos = other.weapTargetPos,
                lookAtDirection = other.lookAtDirection,
                vAngle = other.vAngle,
                hAngle = other.hAngle,
                isShoot = other.isShoot,
                headLayerWeight = other.headLayerWeight,
                isUsed = other.isUsed,
                transitTime = other.transitTime
            };
        }
    }
    /// <summary>
    /// Latest packet. The owner fills it in OnStreamWriting before sending, and remote copies have
    /// it filled by SerializeDatapack before OnStreamReading runs.
    /// </summary>
    protected DataPackChar dataPack = new DataPackChar();
    /// <summary>
    /// The packet before dataPack, taken from networkHistory[1]. When only one packet exists it is
    /// dataPack itself, which makes nextPossiblePos add no motion.
    /// </summary>
    protected DataPackChar lastDataPack = new DataPackChar();
    /// <summary>
    /// Received packets, newest at index 0, capped at 20 entries.
    /// </summary>
    protected List<DataPackChar> networkHistory = new List<DataPackChar>();
    #endregion Variables
    #region Property Set
    /// <summary>
    /// AI-controlled characters show their shortName instead of the name the base class supplies.
    /// </summary>
    public override string PlayerName
    {
        get
        {
            return controlledByAI ? shortName : base.PlayerName;
        }
    }
    public static BasicTrianga[] AllCharacters
    {
        get { return AllCharactersOfType<BasicTrianga>(); }
    }
    public static BasicTrianga[] AllCharactersOfThisType(int team) { return AllCharactersOfType<BasicTrianga>(team); }
    public static BasicTrianga[] AllCharactersOfType<T>(int teamChosen) { return BSStandardCharacter.AllCharactersOfType<BasicTrianga>(teamChosen); }
    /// <summary>
    /// Collects the game objects behind AllCharacters into a new array on every read.
    /// </summary>
    public static GameObject[] AllCharacterObjects
    {
        get
        {
            List<GameObject> gameObjects = new List<GameObject>();
            foreach (BasicTrianga bt in AllCharacters)
            {
                gameObjects.Add(bt.gameObject);
            }
            return gameObjects.ToArray();
        }
    }
    /// <summary>
    /// Uses an exact runtime type match, so subclasses are left out. With T = BasicTrianga,
    /// BasicMaskMan objects are not returned.
    /// </summary>
    public static GameObject[] AllCharacterObjectsOfType<T>()
    {
        List<GameObject> gameObjects = new List<GameObject>();
        foreach (BasicTrianga bt in AllCharacters)
        {
            if (bt.GetType() == typeof(T))
            {
                gameObjects.Add(bt.gameObject);
            }
        }
        return gameObjects.ToArray();
    }
    /// <summary>
    /// Same exact type match as the overload above, plus the IsSameTeam(teamChosen) filter.
    /// </summary>
    public static GameObject[] AllCharacterObjectsOfType<T>(int teamChosen)
    {
        List<GameObject> gameObjects = new List<GameObject>();
        foreach (BasicTrianga bt in AllCharacters)
        {
            if (bt.GetType() == typeof(T) && bt.IsSameTeam(teamChosen))
            {
                gameObjects.Add(bt.gameObject);
            }
        }
        return gameObjects.ToArray();
    }
    // Compares scores between two player
    public static int CompareScore(BasicTrianga a, BasicTrianga b)
    {
        if(a == null || b == null)
        {
            return 0;
        }
        PlayerRecord ra = a.getRecord();
        PlayerRecord rb = b.getRecord();
        if(ra.getTakeDown() != rb.getTakeDown())
        {
            return rb.getTakeDown() - ra.getTakeDown();
        }
        else if(ra.getDefeated() != rb.getDefeated())
        {
            return ra.getDefeated() - rb.getDefeated();
        }
        else
        {
            return b.GetInstanceID() - a.GetInstanceID();
        }
    }
    public static int ActiveCharacterCount
    {
        get { return ActiveCharacterCount<BasicTrianga>(); }
    }
    public float TravellingRatio
    {
        get
        {
            // Fraction of full speed actually covered since FixedUpdate last stored
            // oldTransformPos. With v 10 and deltaTime 0.02 the full step is 0.2, so moving 0.1
            // gives 0.5.
            return ((RigidbodyComponent ? RigidbodyComponent.position : transform.position) - oldTransformPos).magnitude / (v * Time.deltaTime);
        }
    }
    public override bool IsInvulnerable
    {
        // True while the countdown Update decrements is above 0. Update also drives the shield
        // effect from this.
        get { return invulnerabilityTime > 0f; }
    }
    public float ResetTimeOut
    {
        get { return resetCountdown; }
    }
    protected bool isImmobilized;
    public override bool IsImmobilized
    {
        get { return isImmobilized; }
        protected set
        {
            isImmobilized = value;
        }
    }
    public bool IsTargetable
    {
        get
        {
            // A character stops being a target once its total wetness reaches wetMax, that is,
            // once getWet01 reaches 1.
            return (getWet01() < 1f);
        }
    }

    public bool IsTargetableBy(int team)
    {
        // Requires a different team as well as not being fully soaked.
        return (!IsSameTeam(team)) && IsTargetable;
    }

    /// <summary>
    /// Lets ITargetable holders get back to this component so they can check for and cast to
    /// BasicCharacterBase, as Aiming and fireNowWLocation do.
    /// </summary>
    public Component ImplementedComponent
    {
        get
        {
            return this;
        }
    }
    #endregion end of Property Set
    #region Methods
    #region Character Methods
    /// <summary>
    /// After the base loads the skin, takes over any camera center, head and hand transforms the
    /// skin provides.
    /// </summary>
    protected override void LoadSkinObject()
    {
        base.LoadSkinObject();
        if (skinObject)
        {
            if (skinObject.cameraCenter)
            {
                cameraCenter = skinObject.cameraCenter;
            }
            if (skinObject.overridedHead)
            {
                herHead = skinObject.overridedHead;
            }
            if (skinObject.overridedHandL)
            {
                leftHand = skinObject.overridedHandL;
            }
            if (skinObject.overridedHandR)
            {
                rightHand = skinObject.overridedHandR;
            }
            headControlMode = skinObject.headControlMode;
            // The layer lookup ignores case and gives -1 when no such layer exists. The head code
            // checks for -1 before using it.
            headLayerIndex = GetLayerByNameI("Head Control");
            // In the other head modes this layer's weight is forced to 0 so the animation layer
            // does not add its own head pose.
            if (headControlMode != HeadControlMode.AnimatorLayer && headLayerIndex != -1)
            {
                skinObject.AnimatorComponent.SetLayerWeight(headLayerIndex, 0f);
            }
        }
    }
    public void ResetFaceState()
    {
        CharacterAnimator.SetInteger(anim_faceState, 0);
    }
    /// <summary>
    /// Picks an expression from the score record while dry and from the wet level otherwise. With 4
    /// takedowns, 2 defeats and a streak of 2, Smile is set and then replaced by Confident in the
    /// same call.
    /// </summary>
    protected virtual void FacialControl()
    {
        float speed = CharacterAnimator.GetFloat(anim_speed);
        PlayerRecord myRecord = getRecord();
        // Only wet is tested here, not environmentWet, so standing in a wetting environment alone
        // still gives the score-based faces.
        if (getWetOnly() <= 0)
        {
            if (myRecord.getDefeated() == myRecord.getTakeDown())
            {
                CharacterAnimator.SetInteger(anim_faceState, (int)FacialState.Normal);
            }
            else if (myRecord.getDefeated() < myRecord.getTakeDown())
            {
                CharacterAnimator.SetInteger(anim_faceState, (int)FacialState.Smile);
                if (myRecord.getStreak() > 1)
                {
                    CharacterAnimator.SetInteger(anim_faceState, (int)FacialState.Confident);
                }
            }
            else
            {
                CharacterAnimator.SetInteger(anim_faceState, (int)FacialState.Sad);
            }
        }
        else
        {
            if (getWet01() < 1f)
            {
                CharacterAnimator.SetInteger(anim_faceState, (int)FacialState.Hurt);
            }
            else
            {
                // A fully soaked character shows Sad once immobilized and Hurt until then.
                if (isImmobilized)
                {
                    CharacterAnimator.SetInteger(anim_faceState, (int)FacialState.Sad);
                }
                else
                    CharacterAnimator.SetInteger(anim_faceState, (int)FacialState.Hurt);
            }
        }
    }
    /// <summary>
    /// Reads the cached stateInfos entry for the layer. Returns false when there is no animator or
    /// the layer is outside the cached array.
    /// </summary>
    private bool IsAnimationTag(int animLayer, string tag)
    {
        if (CharacterAnimator && animLayer >= 0 && animLayer < stateInfos.Length)
        {
            return stateInfos[animLayer].IsTag(tag);
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// True if any animator layer's current state has the tag.
    /// </summary>
    private bool IsAnimationTag(string tag)
    {
        int layerCount = CharacterAnimator.layerCount;
        for (int i = 0; i < layerCount; i++)
        {
            if (IsAnimationTag(i, tag))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// True if any layer matches any of the tags. A call with a leading int binds to the overload
    /// below instead.
    /// </summary>
    private bool IsAnimationTag(params string[] tags)
    {
        int layerCount = CharacterAnimator.layerCount;
        for (int i = 0; i < layerCount; i++)
        {
            if (IsAnimationTag(i, tags))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Checks one layer against each tag in turn and stops at the first match.
    /// </summary>
    private bool IsAnimationTag(int layer, params string[] tags)
    {
        for (int i = 0; i < tags.Length; i++)
        {
            if (IsAnimationTag(layer, tags[i]))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Exact, case-sensitive name match. Returns -1 when there is no animator or no match.
    /// </summary>
    private int GetLayerByName(string layerName)
    {
        if (!CharacterAnimator)
            return -1;
        for (int i = 0; i < CharacterAnimator.layerCount; i++)
        {
            if (CharacterAnimator.GetLayerName(i).Equals(layerName))
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Same search as GetLayerByName, but both names are lower-cased first, so "head control" also
    /// matches "Head Control".
    /// </summary>
    private int GetLayerByNameI(string layerName)
    {
        if (!CharacterAnimator)
            return -1;
        for (int i = 0; i < CharacterAnimator.layerCount; i++)
        {
            if (CharacterAnimator.GetLayerName(i).ToLower().Equals(layerName.ToLower()))
            {
                return i;
            }
        }
        return -1;
    }
    #endregion Character Methods
    #region Network Methods
    /// <summary>
    /// BitStream.Serialize with ref writes the field when sending and overwrites it when receiving,
    /// so one method serves both directions. Sender and receiver must therefore run the same fields
    /// in the same order, and a new field must be added at the same position on both sides.
    /// </summary>
    protected virtual void SerializeDatapack(BitStream stream)
    {
        stream.Serialize(ref dataPack.position);
        stream.Serialize(ref dataPack.rotation);
        stream.Serialize(ref dataPack.velocity);
        stream.Serialize(ref dataPack.keyboard.keyHorizontal);
        stream.Serialize(ref dataPack.keyboard.keyVertical);
        stream.Serialize(ref dataPack.keyboard.keyJump);
        stream.Serialize(ref dataPack.keyboard.keyUse);
        stream.Serialize(ref dataPack.keyboard.keyCrouch);
        stream.Serialize(ref dataPack.keyboard.mouseLeft);
        stream.Serialize(ref dataPack.keyboard.mouseRight);
        stream.Serialize(ref dataPack.keyboard.mouseMiddle);
        stream.Serialize(ref dataPack.keyboard.keyReload);
        stream.Serialize(ref dataPack.keyboard.weaponMode);
        stream.Serialize(ref dataPack.isShoot);
        stream.Serialize(ref dataPack.headLayerWeight);
        stream.Serialize(ref dataPack.vAngle);
        stream.Serialize(ref dataPack.hAngle);
        stream.Serialize(ref dataPack.weapTargetPos);
        stream.Serialize(ref dataPack.lookAtDirection);
        // These four travel as plain fields rather than inside dataPack, so receiving overwrites
        // this copy's talking, AI and bored state directly.
        stream.Serialize(ref isTalking);
        stream.Serialize(ref controlledByAI);
        stream.Serialize(ref aiLevel);
        stream.Serialize(ref bored);
    }
    /// <summary>
    /// Runs just before SerializeDatapack on the sending side and copies the live rigidbody pose,
    /// input and aim into dataPack.
    /// </summary>
    public override void OnStreamWriting(BitStream stream, NetworkMessageInfo info)
    {
        base.OnStreamWriting(stream, info);
        dataPack.position = RigidbodyComponent.position;
        dataPack.rotation = RigidbodyComponent.rotation;
        dataPack.velocity = RigidbodyComponent.velocity;
        // The reload state rides in the keyboard snapshot so remote copies can start the same
        // reload in netUpdateKeyBoard.
        keyBoard.keyReload = weapon ? weapon.isReloading() : false;
        dataPack.keyboard = keyBoard;
        dataPack.weapTargetPos = weaponTargetPos;
        dataPack.lookAtDirection = animParamsValue.lookAtDirection;
        dataPack.vAngle = CharacterAnimator.GetFloat(anim_vAngle);
        dataPack.hAngle = CharacterAnimator.GetFloat(anim_hAngle);
        // Sends 0 when the animator has no head control layer.
        dataPack.headLayerWeight = 0f;
        if (headLayerIndex != -1)
        {
            dataPack.headLayerWeight = CharacterAnimator.GetLayerWeight(headLayerIndex);
        }
    }
    /// <summary>
    /// Runs after SerializeDatapack has overwritten dataPack on the receiving side. It stamps the
    /// packet, files it in history and replays the input.
    /// </summary>
    public override void OnStreamReading(BitStream stream, NetworkMessageInfo info)
    {
        base.OnStreamReading(stream, info);
        dataPack.timeStamp = info.timestamp;
        dataPack.isUsed = false;
        keyBoard = dataPack.keyboard;
        if (headLayerIndex != -1)
        {
            CharacterAnimator.SetLayerWeight(headLayerIndex, dataPack.headLayerWeight);
        }
        // Absolute gap between local network time and the sender's stamp. At 100.25 local and
        // 100.10 stamp this is 0.15 s, and that amount is also added to bored.
        dataPack.transitTime = (float)System.Math.Abs(Network.time - info.timestamp);
        bored += dataPack.transitTime;
        // A copy goes into history because dataPack itself is overwritten by the next packet.
        networkHistory.Insert(0, DataPackChar.Clone(dataPack));
        // Keeps at most 20 entries by dropping the oldest, which sits at the end.
        if (networkHistory.Count > 20)
        {
            networkHistory.RemoveAt(networkHistory.Count - 1);
        }
        if (networkHistory.Count > 1)
        {
            lastDataPack = networkHistory[1];
        }
        else
        {
            lastDataPack = dataPack;
        }
        netUpdateKeyBoard(dataPack.keyboard, dataPack.vAngle, dataPack.hAngle);
    }
    /// <summary>
    /// Blends toward the latest packet pose when the gap is between v/10 and 2v, otherwise snaps to
    /// it. With v 10 and a 5-unit gap the factor is 10 / 5 / 100 = 0.02 per call.
    /// </summary>
    private void PreNetLerp()
    {
        var dist = Vector3.Distance(RigidbodyComponent.position, dataPack.position);
        if (dist < (v * 2f) && dist > (v / 10f))
        {
            var factor = v / dist / 100;
            RigidbodyComponent.position = Vector3.Lerp(RigidbodyComponent.position, dataPack.position, factor);
            RigidbodyComponent.rotation = Quaternion.Lerp(RigidbodyComponent.rotation, dataPack.rotation, factor);
        }
        else
        {
            RigidbodyComponent.position = dataPack.position;
            RigidbodyComponent.rotation = dataPack.rotation;
        }
    }
    /// <summary>
    /// Simpler remote smoothing: it teleports to the packet position whenever a new timestamp
    /// appears and sets the packet velocity every physics step.
    /// </summary>
    private IEnumerator netSmoothCoroutine2()
    {
        double timeStamp = 0;
        bool isChanged = false;
        Vector3 velXZ = Vector3.zero;
        while (!NetworkViewComponent.isMine)
        {
            if (timeStamp != dataPack.timeStamp)
            {
                isChanged = true;
            }
            if (isChanged)
            {
                velXZ = dataPack.velocity;
                velXZ.y = 0f;
                RigidbodyComponent.position = dataPack.position;
                isChanged = false;
            }
            timeStamp = dataPack.timeStamp;
            if (RigidbodyComponent)
            {
                RigidbodyComponent.velocity = dataPack.velocity;
                yield return new WaitForFixedUpdate();
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }
    /// <summary>
    /// Started in Start for copies this machine does not own. It runs until the view becomes owned,
    /// rendering the character at a moment slightly in the past so there are usually two packets to
    /// interpolate between.
    /// </summary>
    private IEnumerator netSmoothCoroutine()
    {
        double timeStamp = 0;
        double lastTimeStamp = 0;
        bool isLagged = false;
        bool lockMovement = false;
        // Waits until NetViewer exists, since the ping read below comes from the viewer.
        while (!NetViewer)
        {
            yield return new WaitForEndOfFrame();
        }
        double lastNetTime = 0;
        float netDeltaTime = 0;
        DataPackChar currentState = new DataPackChar();
        DataPackChar finalState = new DataPackChar();
        double interpolationTime = 0;
        DataPackChar bestStart = null, bestTarget = null;
        while (!NetworkViewComponent.isMine)
        {
            netDeltaTime = (float)(Network.time - lastNetTime);
            // Delay equals average ping converted from milliseconds to seconds plus one send
            // interval. With 80 ms ping and a send rate of 15 that is 0.08 + 0.067 = about 0.147 s
            // behind network time.
            double clientPing = myNetViewer.AveragePing / 1000d +
                (1d / Network.sendRate);
            interpolationTime = Network.time - clientPing;
            currentState.position = RigidbodyComponent ? RigidbodyComponent.position : transform.position;
            currentState.rotation = RigidbodyComponent ? RigidbodyComponent.rotation : transform.rotation;
            currentState.velocity = RigidbodyComponent ? RigidbodyComponent.velocity : Vector3.zero;
            if(timeStamp != dataPack.timeStamp)
            {
                lockMovement = true;
            }
            // The newest packet is later than the render time, so interpolate between two stored
            // packets. Otherwise fall through and chase the newest packet.
            isLagged = dataPack.timeStamp > interpolationTime;
            if (isLagged)
            {
                bestStart = null;
                int lastStateIndex = -1;
                if (networkHistory.Count > 0)
                {
                    // History is newest first, so this finds the newest packet at or before the
                    // render time. If every packet is newer, the oldest one is used as the start.
                    lastStateIndex = networkHistory.FindIndex(item => item.timeStamp <= interpolationTime);
                    if (lastStateIndex >= 0)
                    {
                        bestStart = networkHistory[lastStateIndex];
                    }
                    else
                    {
                        bestStart = networkHistory[networkHistory.Count - 1];
                    }
                }
                // With an empty history the start is built from the current body position.
                if (bestStart == null)
                {
                    bestStart = new DataPackChar();
                    bestStart.position = currentState.position;
                    bestStart.rotation = dataPack.rotation;
                    bestStart.velocity = RigidbodyComponent ? RigidbodyComponent.velocity : Vector3.zero;
                }
                // The target is the next newer packet (one index lower), held at index 0 when the
                // start is already the newest or no start index was found.
                bestTarget = networkHistory[Mathf.Max(lastStateIndex - 1, 0)];
                double timeDiff = (bestTarget.timeStamp - bestStart.timeStamp);
                float lerpTime = 0;
                // Fraction of the way from start to target at the render time. With stamps 10.0
                // and 10.1 and a render time of 10.04 this gives 0.4. Near-equal stamps leave it
                // at 0, which holds the start pose.
                if (timeDiff > 0.0001)
                {
                    lerpTime = (float)((interpolationTime - bestStart.timeStamp) / timeDiff);
                }
                finalState.position = Vector3.Lerp(bestStart.position, bestTarget.position, lerpTime);
                // If the body is already farther from the start sample than the interpolated
                // point, it blends from where it is toward the target so it is not pulled back
                // toward the older sample.
                if (Vector3.Distance(currentState.position, bestStart.position) > Vector3.Distance(finalState.position, bestStart.position))
                {
                    finalState.position = Vector3.Lerp(currentState.position, bestTarget.position, lerpTime);
                }
                finalState.rotation = Quaternion.Slerp(bestStart.rotation, bestTarget.rotation, lerpTime);
                if (RigidbodyComponent)
                {
                    finalState.velocity = Vector3.Lerp(bestStart.velocity, bestTarget.velocity, lerpTime);
                }
            }
            else
            {
                // Extrapolation branch. The factor is exTime over timeDiff clamped to 0..1 when
                // timeDiff exceeds 0.001, otherwise 0.5. Position, rotation and velocity then move
                // that fraction from the current state toward the newest packet.
                float factor = 0.5f;
                var timeDiff = (lastDataPack.timeStamp - dataPack.timeStamp);
                var exTime = (interpolationTime - dataPack.timeStamp);
                if (timeDiff > 0.001)
                {
                    factor = Mathf.Clamp01((float)(exTime / timeDiff));
                }
                finalState.position = Vector3.Lerp(currentState.position, dataPack.position, factor);
                finalState.rotation = Quaternion.Slerp(currentState.rotation, dataPack.rotation, factor);
                if (RigidbodyComponent)
                {
                    finalState.velocity = Vector3.Lerp(currentState.velocity, dataPack.velocity, factor);
                }
            }
            // Without a rigidbody only the transform pose is written and velocity is dropped.
            if (RigidbodyComponent)
            {
                RigidbodyComponent.position = finalState.position;
                RigidbodyComponent.rotation = finalState.rotation;
                RigidbodyComponent.velocity = finalState.velocity;
            }
            else
            {
                transform.position = finalState.position;
                transform.rotation = finalState.rotation;
            }
            lastTimeStamp = timeStamp;
            timeStamp = dataPack.timeStamp;
            lastNetTime = Network.time;
            // Steps once per physics update when a rigidbody exists, so the written velocity and
            // the physics stay in step.
            if (RigidbodyComponent)
            {
                yield return new WaitForFixedUpdate();
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }
    /// <summary>
    /// When writing, the local state is captured, then sent, then isShoot is cleared so each shot
    /// is reported in only one packet. When reading, the order is reversed: deserialize first, then
    /// process.
    /// </summary>
    protected override void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        if (stream.isWriting)
        {
            OnStreamWriting(stream, info);
            SerializeDatapack(stream);
            if (dataPack.isShoot)
            {
                dataPack.isShoot = false;
            }
        }
        if (stream.isReading)
        {
            SerializeDatapack(stream);
            OnStreamReading(stream, info);
        }
    }
    /// <summary>
    /// Only for copies owned by another player. It asks the owner to send its clothes to this
    /// player and sends this copy's name and player name to the others.
    /// </summary>
    protected void RequestUpdate()
    {
        if (NetworkViewComponent ? (NetworkViewComponent.isMine == false) : false)
        {
            NetworkViewComponent.RPC("UpdateClothes", NetworkViewComponent.owner, Network.player);
            NetworkViewComponent.RPC("netUpdateName", RPCMode.Others, name, playerName);
        }
    }
    /// <summary>
    /// Runs on the owner. It serialises the current clothes setting to bytes and sends it only to
    /// the player who asked. Any exception is logged instead of thrown.
    /// </summary>
    [RPC]
    protected void UpdateClothes(NetworkPlayer targetPlayer)
    {
        try
        {
            if (NetworkViewComponent)
            {
                NetworkViewComponent.RPC("netUpdateClothes", targetPlayer, Utils.ObjectToByteArray(clothesCollections.ToClothesSetting()));
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Handled: " + ex.ToString(), this);
        }
    }
    /// <summary>
    /// Deserialises the byte array, passing the setting type and the dictionary-related types it
    /// contains, then applies the setting. Does nothing when there is no ClothesCollections
    /// component. Errors are logged.
    /// </summary>
    [RPC]
    public void netUpdateClothes(byte[] data)
    {
        try
        {
            if (clothesCollections)
            {
                ClothesCollections.ClothesSetting clothesSetting =
                    (ClothesCollections.ClothesSetting)Utils.ByteArrayToObject(data, typeof(ClothesCollections.ClothesSetting),
                        typeof(Dictionary<string, int>), typeof(KeyValuePair<string, int>), typeof(IEqualityComparer<string>));
                clothesCollections.ApplyClothesSetting(clothesSetting);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex.ToString(), this);
        }
    }
    #endregion Network Methods
    #region Magic Methods
    /// <summary>
    /// Also callable as an RPC. It returns the character to its spawn state: fresh invulnerability,
    /// an empty AI target set, zeroed input and wetness, a reset score record and weapons reset
    /// through ResetAll.
    /// </summary>
    [RPC]
    public override void Reset()
    {
        // Marking the seen state finished lets the seen flags be refreshed from scratch.
        seenState.finished = true;
        invulnerabilityTime = InvulnerabilityTime;
        AIRandomTime = randomInterval;
        AIActionMode = AI_ACTION_MODE.RANDOM_PATH;
        AIMoveDirective = null;
        AIEnemyObject = null;
        AIAllyObject = null;
        AIBulletObject = null;
        lastWaypoint = null;
        ResetFaceState();
        if (CharacterAnimator)
        {
            // Turning the Animator off and on restarts its state machine from the default state.
            CharacterAnimator.enabled = false;
            CharacterAnimator.enabled = true;
        }
        wetSendNow = false;
        IsImmobilized = false;
        slippery = false;
        if (weapon)
        {
            weapon.gameObject.SetActive(false);
        }
        v1 = 0f;
        h1 = 0f;
        j1 = 0f;
        v1AI = 0f;
        h1AI = 0f;
        resetCountdown = 0f;
        lookAt = basedOn;
        // Keeps the existing record object when there is one and resets its counts, otherwise
        // creates a new record.
        if (record != null)
        {
            record.Reset();
        }
        else
        {
            record = new PlayerRecord(gameObject);
        }
        keyBoard = new KeyBoard();
        wet = 0f;
        weaponMode = 0;
        environmentWet = 0;
        if (CharacterAnimator)
        {
            // Sets the wet parameter by its string name, unlike the cached anim_wet ID that Update
            // uses.
            CharacterAnimator.SetFloat("Wet", 0f);
        }
        foreach (Weapon w in listWeapons)
        {
            if (w)
            {
                w.ResetAll();
            }
        }
        if (RigidbodyComponent)
        {
            RigidbodyComponent.velocity = Vector3.zero;
        }
        actualV = 0f;
        actualH = 0f;
    }
    #endregion Magic Methods
    #region Initializer
    /// <summary>
    /// Parallel to weaponList: slot i holds the instance created from weaponList[i], or null until
    /// ValidateWeapon creates it.
    /// </summary>
    protected List<Weapon> listWeapons = new List<Weapon>();
    /// <summary>
    /// Passed unchanged to every path query as the navigation area mask.
    /// </summary>
    protected int navigationAreas = -1;
    /// <summary>
    /// Sets the display name, keeps the character across scene loads, counts usable weapon slots
    /// and reserves one listWeapons entry per slot so indices match weaponList.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (!string.IsNullOrEmpty(shortName))
            name = shortName;
        else
            name = name.Replace("(Clone)", string.Empty);
        DontDestroyOnLoad(gameObject);
        avalableWeaponCount = 0;
        for (int i = 0; i < weaponList.Length; i++)
        {
            if (weaponList[i])
            {
                avalableWeaponCount++;
            }
            listWeapons.Add(null);
        }
        record = new PlayerRecord(gameObject);
        if (!morphController)
        {
            morphController = this.AcquireComponent<MorphController>();
        }
        // Only a newly added AudioSource gets these settings, with a linear rolloff, a 200-unit
        // range and the volume saved under the "SVol" preference.
        audioSource = this.AcquireComponent<AudioSource>();
        if (!audioSource)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.maxDistance = 200f;
            audioSource.loop = false;
            audioSource.volume = PlayerPrefs.GetFloat("SVol");
            audioSource.dopplerLevel = 1f;
            audioSource.priority = 210;
            audioSource.rolloffMode = AudioRolloffMode.Linear;
        }
        clothesCollections = (ClothesCollections)this.AcquireComponent(typeof(ClothesCollections));
    }
    /// <summary>
    /// Registers the character and looks up the head control layer every time the component is
    /// enabled.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        RegisterCharacter(this);
        headLayerIndex = GetLayerByNameI("Head Control");
    }
    // Use this for initialization
    protected override void Start()
    {
        // Sets the starting timers and pose memory, then creates the sensors and effects once,
        // gives AI characters random clothes, ties a local human to its network viewer, and starts
        // request-and-smooth handling on remote copies.
        base.Start();
        seenState.finished = true;
        invulnerabilityTime = InvulnerabilityTime;
        if (herHead != null)
        {
            curAng = herHead.rotation;
        }
        AIRandomTime = randomInterval;
        oldTransformPos = transform.position;
        oldTransformRot = transform.rotation;
        resetCountdown = 0;
        if (!sensorsGroup && _SensorsGroupPrefab)
        {
            // The forward sensor is pushed ahead by v/8 plus the collider's half depth and
            // stretched to v/4 in the group's local scale. With v 40 and a half depth of 0.5 it
            // sits 5.5 units ahead.
            sensorsGroup = Instantiate(_SensorsGroupPrefab.gameObject, transform.position, transform.rotation).GetComponent<ColliderSensorsGroup>();
            sensorsGroup.transform.SetParent(transform);
            sensorsGroup.forwardSensor.transform.Translate(0, 0, v / 8 + ColliderComponent.bounds.extents.z);
            sensorsGroup.forwardSensor.transform.localScale = new Vector3(sensorsGroup.forwardSensor.transform.localScale.x,
                sensorsGroup.forwardSensor.transform.localScale.y, v / 4 / sensorsGroup.transform.localScale.z);
            sensorsGroup.upperFwdSensor.transform.localScale = Vector3.Scale(sensorsGroup.forwardSensor.transform.localScale, new Vector3(1, 1, 1));
            // The upper forward sensor copies the forward sensor's scale and is raised by half its
            // height times jumpForce/10, then by another half height. It probes whether an
            // obstacle is low enough to jump.
            sensorsGroup.upperFwdSensor.transform.position = sensorsGroup.forwardSensor.transform.position + sensorsGroup.transform.up * sensorsGroup.upperFwdSensor.transform.localScale.y / 2 * jumpForce / 10f;
            sensorsGroup.upperFwdSensor.transform.Translate(0f, sensorsGroup.upperFwdSensor.transform.localScale.y / 2, 0f);
        }
        if (!waterLeaking && _WaterLeakingPrefab)
        {
            // The leak effect follows the head bone when there is one, otherwise the character
            // root.
            waterLeaking = Instantiate(_WaterLeakingPrefab.gameObject, GetHeadPosition(), transform.rotation).GetComponent<ParticleSystem>();
            if (herHead)
            {
                waterLeaking.transform.SetParent(herHead);
                waterLeaking.transform.localPosition = Vector3.zero;
            }
            else
            {
                waterLeaking.transform.SetParent(transform);
                waterLeaking.transform.localPosition = transform.position + ColliderComponent.bounds.max.y * transform.up;
            }
        }
        if (!shieldCircle && _ShieldCirclePrefab)
        {
            shieldCircle = Instantiate(_ShieldCirclePrefab.gameObject, transform.position, _ShieldCirclePrefab.transform.rotation).GetComponent<ParticleSystem>();
            shieldCircle.transform.SetParent(transform);
        }
        // Only AI characters get random clothes. A human's clothes arrive through
        // netUpdateClothes.
        if (clothesCollections && controlledByAI)
        {
            clothesCollections.RandomClothes(true);
        }
        // For the local human whose NetViewer is not yet linked, points the owner's
        // NetPlayerViewer at this game object.
        if (NetworkViewComponent && NetworkViewComponent.isMine && !controlledByAI && !NetViewer)
        {
            NetPlayerViewer netViewer = NetPlayerViewer.GetViewer(NetworkViewComponent.owner);
            if (netViewer)
            {
                netViewer.PlayerMainGameObject = gameObject;
            }
        }
        // A copy owned elsewhere requests clothes and names, then lets netSmoothCoroutine move it
        // from packets.
        if (!NetworkViewComponent.isMine)
        {
            RequestUpdate();
            StartCoroutine(netSmoothCoroutine());
        }
    }
    #endregion Initializer
    #region State Reader
    /// <summary>
    /// Reads a human player's input into h1, v1, j1, weaponMode and keyBoard and fires the weapon.
    /// Nothing happens while the cursor is visible.
    /// </summary>
    protected virtual void GetKeyBoard()
    {
        if (!Cursor.visible)
        {
            Weapon currentWeapon = null;
            if (weapon)
            {
                currentWeapon = weapon;
            }
            if (basedOn && currentWeapon)
            {
                // Holding fire with an available weapon runs Aiming first, so weaponTargetPos is
                // fresh before the firing code below uses it.
                if (Input.GetButton("Fire1") || Input.GetAxis("Fire1") > 0.5f)
                {
                    if (currentWeapon.isAvailable())
                    {
                        Aiming();
                    }
                }
            }
            // Movement axes are not read in PRE_ROUND, so h1 and v1 keep whatever values they last
            // had.
            if(GarlaTo.GameRule.GameRuleBase.CurrentPlayingGameRule.CurrentGameState != GarlaTo.GameRule.GameState.PRE_ROUND)
            {
                h1 = Input.GetAxis("Horizontal");
                v1 = Input.GetAxis("Vertical");
                if (Input.GetButton("Walk"))
                {
                    // The Walk button caps both axes to ±0.2.
                    v1 = Mathf.Clamp(v1, -0.2f, 0.2f);
                    h1 = Mathf.Clamp(h1, -0.2f, 0.2f);
                }
                float j1old = j1;
                j1 = Input.GetAxis("Jump");
                // In the air the jump axis can only fall, never rise above last frame's value.
                // With 0.6 last frame and 1 now it stays at 0.6.
                if (!isOnGround)
                {
                    j1 = Mathf.Clamp(j1, 0f, j1old);
                }
                keyBoard.keyJump = j1;
            }
            #region Weapon Selecting
            int i = 1;
            if (!Input.GetButton("Score"))
            {
                // Scrolling holsters the current weapon and cycles weaponMode over
                // 1..weaponList.Length. With three slots, scrolling up from 1 gives 0, which wraps
                // to 3. WeaponHandle equips the new slot later.
                if (Input.GetAxis("Mouse ScrollWheel") > 0f)
                {
                    SwitchWeapon(-1);
                    weaponMode--;
                    if (weaponMode <= 0)
                    {
                        weaponMode = weaponList.Length;
                    }
                }
                if (Input.GetAxis("Mouse ScrollWheel") < 0f)
                {
                    SwitchWeapon(-1);
                    weaponMode++;
                    if (weaponMode > weaponList.Length)
                    {
                        weaponMode = 1;
                    }
                }
            }
            // Keys "Weapon 1" to "Weapon 4" select that mode, and pressing the current one again
            // goes unarmed (0). The loop breaks on the first active key, so i ends below 5 while
            // any key is held.
            for (i = 1; i < 5; i++)
            {
                if (Input.GetButtonDown("Weapon " + i) || Input.GetAxisRaw("Weapon " + i) > 0f)
                {
                    if (!axisChanged)
                    {
                        if (weaponMode != i)
                        {
                            SwitchWeapon(-1);
                            weaponMode = i;
                        }
                        else
                        {
                            weaponMode = 0;
                        }
                    }
                    axisChanged = true;
                    break;
                }
            }
            // The Item button toggles mode 5 in the same way.
            if (Input.GetButtonDown("Item"))
            {
                if (weaponMode != 5)
                {
                    SwitchWeapon(-1);
                    weaponMode = 5;
                }
                else
                {
                    weaponMode = 0;
                }
            }
            // i reaches 5 only when no weapon key was active, and only then is the debounce
            // released.
            if (i == 5 && axisChanged)
            {
                axisChanged = false;
            }
            #endregion Weapon Selecting
            if (Input.GetButtonDown("Reload"))
            {
                // Reload is refused while a reload or switch animation is playing.
                if (weapon && currentWeapon.canReload() && !IsAnimationTag("Reload") && !IsAnimationTag("Switch") && weapon != null)
                {
                    currentWeapon.reload(leftHand);
                }
            }
            // Firing input is only taken during IN_ROUND, or at any time when no NetStart instance
            // exists.
            if (GarlaTo.GameRule.GameRuleBase.CurrentPlayingGameRule.CurrentGameState == GarlaTo.GameRule.GameState.IN_ROUND || (!NetStart.Instance))
            {
                keyBoard.mouseLeft = (Input.GetButton("Fire1") || Input.GetAxis("Fire1") > 0f);
                keyBoard.mouseRight = (Input.GetButton("Fire2") || Input.GetAxis("Fire2") > 0.5);
                if ((Input.GetButton("Fire1") || Input.GetAxis("Fire1") > 0f))
                {
                    if (weapon)
                    {
                        // A shot is only attempted once some animator layer is in a state tagged
                        // Shoot.
                        if (IsAnimationTag("Shoot"))
                        {
                            currentWeapon.fireAngle = basedOn.rotation;
                            Vector3 aimForward = basedOn.forward;
                            aimForward.y = 0f;
                            // If the horizontal aim is within 120 degrees of the body's facing,
                            // the shot goes to weaponTargetPos and peers get the barrel position
                            // and target. Otherwise the weapon fires along its own rotation and
                            // peers get a plain fireNow.
                            if (Vector3.Angle(aimForward, transform.forward) <= 120f)
                            {
                                dataPack.isShoot = currentWeapon.fire(weaponTargetPos);
                                if (NetworkViewComponent && dataPack.isShoot)
                                {
                                    NetworkViewComponent.RPC("fireNowWLocation", RPCMode.Others,
                                        weapon.fireLocation.position, weaponTargetPos);
                                }
                            }
                            else
                            {
                                currentWeapon.fireAngle = weapon.transform.rotation;
                                dataPack.isShoot = currentWeapon.fire();
                                if (NetworkViewComponent && dataPack.isShoot)
                                {
                                    NetworkViewComponent.RPC("fireNow", RPCMode.Others);
                                }
                            }
                        }
                        // Holding fire with a weapon resets the idle timer whether or not a shot
                        // went off.
                        bored = 0f;
                    }
                }
                if (Input.GetButton("Fire2") || Input.GetAxis("Fire2") > 0.5)
                {
                    bored = 0f;
                }
            }
        }
    }
    /// <summary>
    /// Adds wetness and starts a 0.2 s slippery period. The server then sends the new wet and
    /// environmentWet to everyone else. Characters with wetMax of 0 or less ignore wetting
    /// entirely.
    /// </summary>
    public void addWet(float wetValue, bool send)
    {
        if (wetMax <= 0)
        {
            return;
        }
        StartCoroutine(SlipperyCoroutine(0.2f));
        wet += wetValue;
        if (send == true && Network.isServer)
        {
            NetworkViewComponent.RPC("netUpdateWet", RPCMode.Others, wet, environmentWet);
        }
    }
    public override void addWet(float wetValue)
    {
        addWet(wetValue, true);
    }
    /// <summary>
    /// Reacts to who caused the wetting, then applies it. If the hit will not soak this character,
    /// an AI retargets to a shooter from another team (or when team is 0) that is closer than its
    /// current enemy. If it will soak, the head turns to the shooter. With wetMax 100 and 60
    /// already applied, a 30 hit retargets and a 50 hit turns the head.
    /// </summary>
    public override void addWet(float wetValue, GameObject source)
    {
        float currentWet = wet + environmentWet;
        if (currentWet < wetMax && source)
        {
            var sourceBehav = BSObjectBehaviour.GetBehaviourFromGameObject<BasicTrianga>(source);
            if (currentWet + wetValue < wetMax)
            {
                if (controlledByAI && source != gameObject)
                {
                    if (sourceBehav && (sourceBehav.team != team || team == 0))
                    {
                        if (AIEnemyObject)
                        {
                            if (Vector3.Distance(transform.position, AIEnemyObject.gameObject.transform.position) >= Vector3.Distance(transform.position, source.transform.position))
                            {
                                AIEnemyObject = source;
                            }
                        }
                        else
                        {
                            AIEnemyObject = source;
                        }
                    }
                }
            }
            else
            {
                if (source != gameObject)
                {
                    lookAt = source.transform;
                    if (sourceBehav && sourceBehav.herHead)
                    {
                        lookAt = sourceBehav.herHead;
                    }
                }
            }
        }
        addWet(wetValue, true);
    }
    #endregion State Reader
    #region Actual Actions
    /// <summary>
    /// Each hit starts its own coroutine, and whichever finishes first clears the flag. Hits at 0 s
    /// and 0.1 s end slipperiness at 0.2 s.
    /// </summary>
    private IEnumerator SlipperyCoroutine(float slipperyDuration)
    {
        slippery = true;
        slipperyVelocity = RigidbodyComponent.velocity;
        if (slipperyDuration > 0)
        {
            yield return new WaitForSeconds(slipperyDuration);
        }
        slippery = false;
    }
    /// <summary>
    /// The server sends the record to other machines as text, which netUpdateRecord parses.
    /// </summary>
    public override void setRecord(PlayerRecord record)
    {
        base.setRecord(record);
        if (Network.isServer)
        {
            NetworkViewComponent.RPC("netUpdateRecord", RPCMode.Others, record.ToStringNet());
        }
    }
    /// <summary>
    /// Sets the absolute wet value, then adds 0 so the slippery period and the server broadcast
    /// still happen.
    /// </summary>
    public void setWet(float wetValue)
    {
        wet = wetValue;
        addWet(0f);
    }
    /// <summary>
    /// Ensures slot index has an instance: negative means no weapon and passes, out of range fails,
    /// and an empty slot with a prefab is instantiated hidden, kinematic, owned by this character
    /// and kept across scene loads. Returns whether the slot now holds a weapon.
    /// </summary>
    protected virtual bool ValidateWeapon(int index)
    {
        if (index < 0) { return true; }
        if (index >= weaponList.Length) { return false; }
        if (!listWeapons[index] && weaponList[index])
        {
            Weapon wpn = Instantiate(weaponList[index]).GetComponent<Weapon>();
            wpn.gameObject.SetActive(false);
            wpn.RigidbodyComponent.isKinematic = true;
            wpn.name = weaponList[index].name;
            if (basedOn != null)
            {
                wpn.fireAngle = basedOn.transform.rotation;
            }
            if (NetworkViewComponent)
            {
                wpn.setOwner(NetworkViewComponent.owner, gameObject);
            }
            else
            {
                wpn.setOwner(gameObject);
            }
            DontDestroyOnLoad(wpn.gameObject);
            listWeapons[index] = wpn;
        }
        return listWeapons[index];
    }
    /// <summary>
    /// Puts a weapon away on the body. The previous docked weapon is hidden if it differs. The new
    /// one is parented to the skin's equipment rig slot for its weaponPosition at zero offset. If
    /// the skin, rig or slot is missing, the weapon is hidden and forgotten instead.
    /// </summary>
    protected virtual void DockWeapon(Weapon weap)
    {
        if (lastWeapon && weap && lastWeapon != weap)
        {
            lastWeapon.gameObject.SetActive(false);
        }
        if (weap)
        {
            lastWeapon = weap;
            lastWeapon.RigidbodyComponent.isKinematic = true;
            bool result = false;
            if (skinObject)
            {
                if (skinObject.equipmentRig)
                {
                    result = true;
                    switch (lastWeapon.weaponPosition)
                    {
                        case EquipmentPosition.LongWeapon:
                        case EquipmentPosition.Sword:
                        case EquipmentPosition.ArmShield:
                        case EquipmentPosition.LeftGun:
                        case EquipmentPosition.RightGun:
                        case EquipmentPosition.Grenade:
                            Transform equip_transform =
                                skinObject.equipmentRig.GetEquipmentTransform(lastWeapon.weaponPosition);
                            if (equip_transform)
                            {
                                lastWeapon.transform.SetParent(equip_transform, false);
                                lastWeapon.transform.localPosition = Vector3.zero;
                                lastWeapon.transform.localRotation = Quaternion.identity;
                            }
                            else
                            {
                                result = false;
                            }
                            break;
                        default:
                            result = false;
                            break;
                    }
                }
            }
            // A weapon that found a slot stays visible but its component is disabled. One without
            // a slot is hidden with its component re-enabled.
            if (!result)
            {
                lastWeapon.gameObject.SetActive(false);
                lastWeapon.enabled = true;
                lastWeapon = null;
            }
            else
            {
                lastWeapon.enabled = false;
            }
        }
    }
    /// <summary>
    /// Holsters the held weapon first, then equips slot mode. A negative mode only holsters and
    /// returns true. Otherwise the weapon is created if needed, put in the right hand with physics
    /// off and the collider disabled, and the return says whether a weapon is now held.
    /// WeaponHandle passes weaponMode - 1, so mode 2 equips weaponList[1].
    /// </summary>
    protected virtual bool SwitchWeapon(int mode)
    {
        DockWeapon(weapon);
        weapon = null;
        if (mode < 0)
        {
            return true;
        }
        if (mode >= weaponList.Length)
        {
            return false;
        }
        ValidateWeapon(mode);
        if (listWeapons[mode])
        {
            weapon = listWeapons[mode];
            weapon.gameObject.SetActive(true);
            weapon.enabled = true;
            weapon.RigidbodyComponent.isKinematic = true;
            weapon.RigidbodyComponent.interpolation = RigidbodyInterpolation.None;
            weapon.ColliderComponent.enabled = false;
            weapon.transform.SetParent(rightHand, true);
            weapon.transform.localPosition = Vector3.zero;
            weapon.transform.rotation = rightHand.rotation;
        }
        return (weapon);
    }

    /// <summary>
    /// Replays a remote player's input on this copy. The copy must not be owned here and must not
    /// be soaked. Axes apply only while grounded.
    /// </summary>
    protected virtual void netUpdateKeyBoard(KeyBoard keyState, float vAngle, float hAngle)
    {
        if (getWet01() >= 1 || NetworkViewComponent.isMine)
        {
            return;
        }
        if (CharacterAnimator)
        {
            CharacterAnimator.SetFloat(anim_vAngle, vAngle);
            CharacterAnimator.SetFloat(anim_hAngle, hAngle);
        }
        if (isOnGround)
        {
            v1 = keyState.keyVertical;
            h1 = keyState.keyHorizontal;
            j1 = keyState.keyJump;
        }
        // A changed weapon mode only holsters here. WeaponHandle equips the new slot once the
        // switch animation runs.
        if (weaponMode != keyState.weaponMode)
        {
            SwitchWeapon(-1);
            weaponMode = keyState.weaponMode;
        }
        if (keyState.keyReload)
        {
            if (weapon && weapon.canReload() && !IsAnimationTag("Reload") && !CharacterAnimator.GetBool(anim_reload))
            {
                weapon.reload(leftHand);
            }
        }
    }
    /// <summary>
    /// Receives the names sent by RequestUpdate.
    /// </summary>
    [RPC]
    protected virtual void netUpdateName(string name, string playerName)
    {
        this.name = name;
        this.playerName = playerName;
    }
    /// <summary>
    /// Receives the server's wetness, stores environmentWet, then goes through setWet, which starts
    /// the slippery period locally.
    /// </summary>
    [RPC]
    protected virtual void netUpdateWet(float netWet, float netEnviWet)
    {
        environmentWet = netEnviWet;
        setWet(netWet);
    }
    /// <summary>
    /// Parses the text the server sends, as "takeDown streak defeated" separated by spaces. "3 1 2"
    /// gives 3 takedowns, streak 1 and 2 defeats, passed to SetRecordNumber in takeDown, defeated,
    /// streak order. Unparsable numbers become 0.
    /// </summary>
    [RPC]
    protected override void netUpdateRecord(string recordStr)
    {
        string[] recordArr = recordStr.Split(' ');
        int takeDown = 0, streak = 0, defeated = 0;
        int.TryParse(recordArr[0], out takeDown);
        int.TryParse(recordArr[1], out streak);
        int.TryParse(recordArr[2], out defeated);
        if (record == null)
        {
            record = new PlayerRecord();
        }
        record.SetRecordNumber(takeDown, defeated, streak);
    }
    /// <summary>
    /// Remote side of a shot without a target. It sets AlwaysAvailable before firing along the
    /// body's facing and reloads on an empty magazine.
    /// </summary>
    [RPC]
    protected void fireNow()
    {
        if (weapon)
        {
            weapon.AlwaysAvailable = true;
            weapon.fireAngle = transform.rotation;
            weapon.fire();
            if (weapon.getAmmoCount() <= 0)
            {
                weapon.reload(leftHand);
            }
        }
    }
    /// <summary>
    /// Remote side of an aimed shot. With an accuracy boost, it searches a sphere around the target
    /// on this object's layer, sized by the gap between the received and local position. Each dry
    /// character other than this one moves the target's x and z to that character's predicted spot,
    /// and the last match wins.
    /// </summary>
    [RPC]
    protected void fireNowWLocation(Vector3 overridedFirePos, Vector3 weapTargetPos)
    {
        if (weapon)
        { //Firing Assistt Start
            if (weapon.accuracyBoost != 0)
            {
                float searchRadius = Vector3.Distance(dataPack.position, transform.position);
                Collider[] nearColliders = Physics.OverlapSphere(weapTargetPos, searchRadius, 1 << gameObject.layer);
                foreach (Collider nearCollider in nearColliders)
                {
                    var iTargetable = nearCollider.gameObject.GetComponent<ITargetable>();
                    BasicCharacterBase iTargetableChar = null;
                    if (iTargetable != null && iTargetable.ImplementedComponent && typeof(BasicCharacterBase).IsAssignableFrom(iTargetable.ImplementedComponent.GetType()))
                    {
                        iTargetableChar = (BasicCharacterBase)iTargetable.ImplementedComponent;
                    }
                    if (iTargetable != null && iTargetableChar && nearCollider.gameObject != gameObject && iTargetableChar.getWet01() < 1f)
                    {
                        Vector3 targetPos = iTargetable.nextPossiblePos();
                        if (weapon && weapon.bullet)
                        {
                            WaterBalloon ballClass = weapon.BulletClass;
                            // Predicted flight time is distance over launch speed, so 30 units at
                            // 60 per second looks 0.5 s ahead.
                            float estimatedLocationTime = Vector3.Distance(weapon.fireLocation.position, nearCollider.bounds.center) / ballClass.initialVelocity;
                            targetPos = iTargetable.nextPossiblePos(estimatedLocationTime);
                        }
                        weapTargetPos = new Vector3(targetPos.x, weapTargetPos.y, targetPos.z);
                    }
                }
            }
            //Firing Assistt End
            weapon.AlwaysAvailable = true;
            // Fires at the adjusted target from the sender's barrel position when it lies within
            // 120 degrees of the body's facing, otherwise fires straight.
            if (Mathf.Abs(Vector3.Angle(weapTargetPos - transform.position, transform.forward)) <= 120f)
            {
                weapon.fire(weapTargetPos, overridedFirePos);
            }
            else
            {
                weapon.fire();
            }
            if (weapon.getAmmoCount() <= 0)
            {
                weapon.reload(leftHand);
            }
        }
    }
    /// <summary>
    /// Owned copies use the base prediction. Remote copies start from the latest packet position at
    /// the collider center plus a quarter of its height, then add the displacement between the last
    /// two packets times the time between them. A move of (2,0,0) over 0.1 s adds (0.2,0,0).
    /// </summary>
    public override Vector3 nextPossiblePos()
    {
        if (NetworkViewComponent.isMine)
        {
            return base.nextPossiblePos();
        }
        else
        {
            Vector3 pos = dataPack.position;
            if (ColliderComponent)
            {
                pos = new Vector3(dataPack.position.x, ColliderComponent.bounds.center.y + ColliderComponent.bounds.extents.y / 2, dataPack.position.z);
            }
            float calcTime = (float)(dataPack.timeStamp - lastDataPack.timeStamp);
            return pos + (dataPack.position - lastDataPack.position) * calcTime;
        }
    }
    #region AI_Part
    /// <summary>
    /// Group layout around a host transform. Subclasses give each member a position and track
    /// membership. The bool conversion only tests for null.
    /// </summary>
    public abstract class Formation
    {
        protected Transform host = null;
        public Transform HostTransform
        {
            get { return host; }
        }
        protected float minSpacing = 20;
        public float MinimumSpacing
        {
            get { return minSpacing; }
        }
        public static implicit operator bool(Formation x)
        {
            return x != null;
        }
        public Formation()
        {
            this.host = null;
            minSpacing = 20f;
        }
        public Formation(Transform host, float spacing)
        {
            this.host = host;
            this.minSpacing = spacing;
        }
        public Formation(Transform host)
        {
            this.host = host;
        }
        public abstract Transform[] GetAllMembers();
        public abstract Vector3 GetMyPosition(Transform me);
        public abstract void LeaveFormation(Transform me);
        public abstract bool HasMember();
        public abstract float GetAverageDistanceToMember();
        public abstract float GetDistanceToFurthestMember();
        protected abstract void CheckMember();
    }
    /// <summary>
    /// Up to four diagonal slots around the host, scaled by minSpacing. With spacing 20, slot 2 at
    /// (-1,0,1) sits at host + (-20,0,20).
    /// </summary>
    public class QuadFormation : Formation
    {
        private List<Transform> listMember = new List<Transform>();
        private Vector3[] positionList = new Vector3[4];
        private int maxMember = 4;
        public QuadFormation(Transform host, float spacing)
        {
            Initialize();
            this.host = host;
            minSpacing = spacing;
        }
        public QuadFormation(Transform host)
        {
            Initialize();
            this.host = host;
        }
        /// <summary>
        /// Starts the member list with four null entries and fills the diagonal offset table.
        /// </summary>
        private void Initialize()
        {
            listMember = new List<Transform>();
            for (int i = 0; i < maxMember; i++) { listMember.Add(null); }
            positionList = new Vector3[4];
            positionList[0] = new Vector3(1, 0, 1);
            positionList[1] = new Vector3(-1, 0, -1);
            positionList[2] = new Vector3(-1, 0, 1);
            positionList[3] = new Vector3(1, 0, -1);
        }
        public override Transform[] GetAllMembers()
        {
            CheckMember();
            return listMember.ToArray();
        }
        private int GetNullIndex()
        {
            for (int i = 0; i < listMember.Count; i++)
            {
                if (listMember[i] == null)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// The host or null get the host position. A listed member gets its slot offset when its
        /// index is below 4, otherwise the host position. An unlisted transform is appended and
        /// receives the host position on this call.
        /// </summary>
        public override Vector3 GetMyPosition(Transform me)
        {
            Vector3 result = host.position;
            if (me == host || me == null)
            {
                return host.position;
            }
            if (listMember.Contains(me))
            {
                int index = listMember.IndexOf(me);
                if (index < positionList.Length)
                {
                    Vector3 pos = positionList[index];
                    result = host.position + pos * minSpacing;
                }
            }
            else
            {
                listMember.Add(me);
                GetMyPosition(me);
            }
            return result;
        }
        public override void LeaveFormation(Transform me)
        {
            if (listMember.Remove(me))
            {
            }
        }
        /// <summary>
        /// Removes null entries and any member whose AIFollowingObject is no longer this host's
        /// game object.
        /// </summary>
        protected override void CheckMember()
        {
            listMember.RemoveAll(item => item == null);
            listMember.RemoveAll(item => (GameObject)item.GetComponent<BasicTrianga>().AIFollowingObject != host.gameObject);
        }
        public override bool HasMember()
        {
            CheckMember();
            return listMember.Count > 0;
        }
        /// <summary>
        /// Mean distance from the host to the live members. Returns 0 when there are no members or
        /// no host.
        /// </summary>
        public override float GetAverageDistanceToMember()
        {
            float result = 0;
            float resultCount = 0;
            if (HasMember())
            {
                if (host)
                {
                    for (int i = 0; i < listMember.Count; i++)
                    {
                        Transform tf = listMember[i];
                        if (tf)
                        {
                            result += Vector3.Distance(host.position, tf.position);
                            resultCount += 1;
                        }
                    }
                    result /= resultCount;
                }
            }
            return result;
        }
        /// <summary>
        /// Largest distance from the host to a member, or -1 when there are no members or no host.
        /// </summary>
        public override float GetDistanceToFurthestMember()
        {
            float result = -1;
            if (HasMember())
            {
                if (host)
                {
                    for (int i = 0; i < listMember.Count; i++)
                    {
                        Transform tf = listMember[i];
                        if (tf)
                        {
                            float dis = Vector3.Distance(host.position, tf.position);
                            if (result < dis)
                            {
                                result = dis;
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
    /// <summary>
    /// Path request for the AI. associatedTransform records what the path was built for, and
    /// callers drop the directive when that no longer matches their current goal.
    /// </summary>
    public class MoveDirective : Waypoints.Directive
    {
        public Transform associatedTransform;
        public Vector3 fromPos;
        public Vector3 toPos;
        public static implicit operator bool(MoveDirective md)
        {
            return md != null;
        }
    }
    protected Vector3 AIDestinationPosition = Vector3.zero;
    protected MoveDirective _aiMoveDirective = null;
    /// <summary>
    /// Replacing the directive stops the old one's path calculation and disposes it. Setting the
    /// same instance does nothing. Assign through this property, not the field, so old paths are
    /// released.
    /// </summary>
    protected MoveDirective AIMoveDirective
    {
        get { return _aiMoveDirective; }
        set
        {
            if (value != _aiMoveDirective && _aiMoveDirective != null && _aiMoveDirective.usingDriver)
            {
                _aiMoveDirective.usingDriver.StopCalculatingPath(_aiMoveDirective);
            }
            if (value != _aiMoveDirective && _aiMoveDirective)
            {
                _aiMoveDirective.Dispose();
            }
            _aiMoveDirective = value;
        }
    }
    /// <summary>
    /// Recomputed at the end of every AI_Movement by comparing actual movement with intended
    /// movement.
    /// </summary>
    protected bool AIStuck = false;
    protected float h1AI;
    protected float v1AI;
    /// <summary>
    /// AIMouseAngle is the aim rotation the AI wants. AICurrentMouseAngle eases toward it and is
    /// written to basedOn.rotation each AI_Movement.
    /// </summary>
    protected Quaternion AIMouseAngle;
    protected Quaternion AICurrentMouseAngle;
    protected Waypoints currentPath;
    protected Transform targetWaypoint;
    protected Transform lastWaypoint;
    protected GameObject fakeBasedOn;
    /// <summary>
    /// Pairs a character's GameObject with its BasicTrianga component and converts implicitly to
    /// and from both. Its truth value is whether the game object still exists.
    /// </summary>
    protected class InteractionCharacter
    {
        private GameObject _gameObject = null;
        private BasicTrianga _objectClass = null;
        public InteractionCharacter(GameObject go)
        {
            _gameObject = go;
            if (go)
            {
                _objectClass = go.GetComponent<BasicTrianga>();
            }
            else
            {
                _objectClass = null;
            }
        }
        public InteractionCharacter(BSObjectBehaviour go)
        {
            if (go)
            {
                _gameObject = go.gameObject;
                // The test is true only when BasicTrianga can be assigned to the object's runtime
                // type. For a subclass such as BasicMaskMan it fails, and the component is fetched
                // with GetComponent instead.
                if (go.GetType().IsAssignableFrom(typeof(BasicTrianga)))
                {
                    _objectClass = (BasicTrianga)go;
                }
                else
                {
                    _objectClass = go.GetComponent<BasicTrianga>();
                }
            }
        }
        public GameObject gameObject
        {
            get { return _gameObject; }
        }
        public BasicTrianga objectClass
        {
            get
            {
                // Looks up the component lazily by searching registered characters for this game
                // object when none was stored.
                if (_objectClass == null && gameObject)
                {
                    _objectClass = (BasicTrianga)BasicCharacterBase.FindFirst(item => item.gameObject == gameObject);
                }
                return _objectClass;
            }
        }
        public static implicit operator GameObject(InteractionCharacter go)
        {
            if (go != null)
            {
                return go._gameObject;
            }
            return null;
        }
        public static implicit operator BSObjectBehaviour(InteractionCharacter go)
        {
            if (go)
            {
                return go.objectClass;
            }
            return null;
        }
        public static implicit operator InteractionCharacter(BSObjectBehaviour go)
        {
            if (go)
            {
                return new InteractionCharacter(go);
            }
            return null;
        }
        public static implicit operator BasicTrianga(InteractionCharacter go)
        {
            if (go)
            {
                return go.objectClass;
            }
            return null;
        }
        public static implicit operator InteractionCharacter(BasicTrianga go)
        {
            if (go)
            {
                return new InteractionCharacter(go);
            }
            return null;
        }

        public static implicit operator BasicCharacterBase(InteractionCharacter go)
        {
            if(go)
            {
                return go.objectClass;
            }
            return null;
        }
        public static implicit operator InteractionCharacter(BasicCharacterBase go)
        {
            if(go)
            {
                return new InteractionCharacter(go);
            }
            return null;
        }
        public static implicit operator InteractionCharacter(GameObject go)
        {
            return new InteractionCharacter(go);
        }
        /// <summary>
        /// The result comes from the game object's Unity truth test, so a destroyed character
        /// counts as false.
        /// </summary>
        public static implicit operator bool(InteractionCharacter io)
        {
            if (io != null)
            {
                return io.gameObject;
            }
            return false;
        }
    }
    /// <summary>
    /// Setting the enemy also reloads seenState.enemy from the seen dictionary. An unknown object
    /// gives false.
    /// </summary>
    protected InteractionCharacter AIEnemyObject
    {
        get { return aiEnemyObject; }
        set
        {
            aiEnemyObject = value;
            if (aiEnemyObject)
            {
                dictionarySeenState.TryGetValue(aiEnemyObject, out seenState.enemy);
            }
        }
    }
    private InteractionCharacter aiEnemyObject;
    protected InteractionCharacter AIAllyObject
    {
        get { return aiAllyObject; }
        set { aiAllyObject = value; }
    }
    private InteractionCharacter aiAllyObject;
    protected InteractionCharacter AIFollowingObject
    {
        get { return aiFollowingObject; }
        set { aiFollowingObject = value; }
    }
    private InteractionCharacter aiFollowingObject;
    protected GameObject AIBulletObject
    {
        get { return aiBulletObject; }
        set { aiBulletObject = value; }
    }
    private GameObject aiBulletObject;
    protected InteractionCharacter AIMaskManObject
    {
        get { return aiMaskManObject; }
        set { aiMaskManObject = value; }
    }
    private InteractionCharacter aiMaskManObject;
    /// <summary>
    /// Cached seen flags for the current enemy, ally and followed character. SeenCoroutine
    /// refreshes them from dictionarySeenState.
    /// </summary>
    private struct Seen
    {
        public bool ally;
        public bool enemy;
        public bool follow;
        public bool finished;
    }
    private Seen seenState;
    protected bool aiScanning;
    /// <summary>
    /// One AI frame: decide targets and weapons, then move and fire if the bot is not soaked and
    /// the game state allows it, then ease the input axes toward the AI's wishes.
    /// </summary>
    protected virtual void AI()
    {
        // A paused game (timeScale 0) skips all AI work, so AIRandomTime does not run down either.
        if (Time.timeScale <= 0f)
        {
            return;
        }
        AI_Behaviour();
        if (getWet01() < 1f)
        {
            if (GarlaTo.GameRule.GameRuleBase.CurrentPlayingGameRule.CurrentGameState != GarlaTo.GameRule.GameState.PRE_ROUND
                && GarlaTo.GameRule.GameRuleBase.CurrentPlayingGameRule.CurrentGameState != GarlaTo.GameRule.GameState.INTERMISSION)
            {
                AI_Movement();
            }
            else
            {
                h1AI = 0f;
                v1AI = 0f;
            }
            if (GarlaTo.GameRule.GameRuleBase.CurrentPlayingGameRule.CurrentGameState == GarlaTo.GameRule.GameState.IN_ROUND)
            {
                AI_Fire();
            }
        }
        else
        {
            h1AI = 0f;
            v1AI = 0f;
        }
        v1 = Mathf.Clamp(v1, -1f, 1f);
        h1 = Mathf.Clamp(h1, -1f, 1f);
        // h1 and v1 move 3×deltaTime of the way to their targets each frame and snap once within
        // 0.1. From 0 toward 1 at deltaTime 0.02, the first step reaches 0.06.
        h1 = Mathf.Lerp(h1, h1AI, Time.deltaTime * 3f);
        v1 = Mathf.Lerp(v1, v1AI, Time.deltaTime * 3f);
        if (Mathf.Abs(h1AI - h1) < 0.1f)
        {
            h1 = h1AI;
        }
        if (Mathf.Abs(v1AI - v1) < 0.1f)
        {
            v1 = v1AI;
        }
        // Closing the decision window here, after AI_Behaviour and AI_Movement have used the
        // expired timer, means window-end choices happen in exactly one frame.
        if (AIRandomTime <= 0f)
        {
            AI_EndOfRandomTime();
        }
    }
    /// <summary>
    /// Chooses the action mode and targets for this frame. It starts from RANDOM_PATH and upgrades
    /// to FOLLOW or ATTACK, also handles mask-man rules, weapon choice and idle reloads.
    /// </summary>
    protected virtual void AI_Behaviour()
    {
        // The owner's keyboard snapshot is cleared every frame so only what the AI sets this frame
        // is sent to peers.
        if (NetworkViewComponent && NetworkViewComponent.isMine)
        {
            keyBoard = new KeyBoard();
        }
        AIRandomTime -= Time.deltaTime;
        if (!basedOn)
        {
            fakeBasedOn = new GameObject();
            fakeBasedOn.name = name + ": Fake based-on";
            basedOn = fakeBasedOn.transform;
            fakeBasedOn.SetActive(false);
        }
        AIActionMode = AI_ACTION_MODE.RANDOM_PATH;
        // An attacking mask man becomes the enemy if there is none or if it is closer. A passive
        // one stops being the enemy, and the bot follows it if it is on another team or stops
        // following it if it is on the same team.
        if (AIMaskManObject)
        {
            BasicMaskMan maskMan = (BasicMaskMan)AIMaskManObject.objectClass;
            if (maskMan)
            {
                if (maskMan.getWet01() < 1f)
                {
                    if (maskMan.IsAttacking)
                    {
                        if (!AIEnemyObject)
                        {
                            AIEnemyObject = AIMaskManObject;
                        }
                        else if (Vector3.Distance(AIEnemyObject.gameObject.transform.position, transform.position) > Vector3.Distance(AIMaskManObject.gameObject.transform.position, transform.position))
                        {
                            AIEnemyObject = AIMaskManObject;
                        }
                    }
                    else
                    {
                        if (AIEnemyObject == AIMaskManObject)
                        {
                            AIEnemyObject = null;
                        }
                        if (maskMan.IsSameTeam(team))
                        {
                            if (AIFollowingObject == AIMaskManObject)
                            {
                                AIFollowingObject = null;
                            }
                        }
                        else
                        {
                            AIFollowingObject = AIMaskManObject;
                        }
                    }
                }
            }
            else
            {
                Debug.LogError(shortName + ": Code supposed to be unreachable!", this);
            }
        }
        // A teammate being followed shares its enemy once this bot has seen that enemy too. A
        // leader on another team is dropped.
        if (AIFollowingObject)
        {
            BasicTrianga followClass = AIFollowingObject.objectClass;
            if (AIFollowingObject != AIMaskManObject)
            {
                if (followClass.IsSameTeam(team))
                {
                    GameObject followEnemy = followClass.GetAIEnemy();
                    if (followEnemy)
                    {
                        bool seen = false;
                        dictionarySeenState.TryGetValue(followEnemy, out seen);
                        if (seen)
                        {
                            AIEnemyObject = followEnemy;
                        }
                    }
                }
                else
                {
                    AIFollowingObject = null;
                }
            }
            if (followClass)
            {
                AIActionMode = AI_ACTION_MODE.FOLLOW;
                // Following stops when the leader is itself following, is following this bot, or
                // is soaked, so bots do not follow in chains or circles.
                if (followClass.AIActionMode == AI_ACTION_MODE.FOLLOW || followClass.GetAIFollow() == gameObject || followClass.getWet01() >= 1f)
                {
                    AIFollowingObject = null;
                }
            }
        }
        if (AIEnemyObject)
        {
            bool attack = !AIMaskManObject;
            if (AIMaskManObject)
            {
                attack = true;
                // With a mask man being followed, an enemy more than twice as far as the mask man
                // is dropped. At 50 units to the enemy and 20 to the mask man, 25 > 20 drops it.
                if (Vector3.Distance(transform.position, AIEnemyObject.gameObject.transform.position) / 2f > Vector3.Distance(transform.position, AIMaskManObject.gameObject.transform.position)
                    && AIEnemyObject != AIMaskManObject && AIFollowingObject == AIMaskManObject)
                {
                    attack = false;
                    AIEnemyObject = null;
                }
            }
            if (attack)
            {
                AIActionMode = AI_ACTION_MODE.ATTACK;
                BasicTrianga enemyClass = AIEnemyObject.objectClass;
                if (AIMaskManObject ? AIMaskManObject == AIEnemyObject : false)
                {
                    BasicMaskMan maskManEnemy = (BasicMaskMan)enemyClass;
                    if (!maskManEnemy.IsAttacking)
                    {
                        AIEnemyObject = null;
                    }
                }
                else
                {
                    // An enemy that is soaked or on the same team is dropped.
                    if (enemyClass.getWet01() >= 1f || enemyClass.IsSameTeam(team))
                    {
                        AIEnemyObject = null;
                    }
                    if (AIRandomTime <= 0f)
                    {
                        // At window end an unseen enemy is dropped when a roll of 0..10 is at
                        // least AILevel, which is a 30% chance at AILevel 7.
                        if ((AIMaskManObject ? AIMaskManObject != AIEnemyObject : false) && !seenState.enemy && Random.value * 10f >= AILevel)
                        {
                            AIEnemyObject = null;
                        }
                    }
                }
            }
        }
        // Weapons are chosen once per decision window. Only prefabs whose exact type is Weapon are
        // candidates, and weaponMode is the slot index plus 1.
        if (getWet01() < 1f && weaponList.Length > 0 && AIRandomTime <= 0f)
        {
            List<Weapon> availableWeapons = new List<Weapon>(weaponList).FindAll(item => item);
            availableWeapons.RemoveAll(item => item.GetType() != typeof(Weapon));
            int nextWeaponMode = weaponMode;
            // With an enemy that is unseen, or while unarmed, the bot prefers a random weapon
            // whose range contains the enemy distance. At 40 units, a weapon with max range 60 and
            // danger range 5 qualifies.
            if (AIEnemyObject ? !seenState.enemy || weaponMode == 0 : false)
            {
                if (availableWeapons.Count > 1)
                {
                    float distanceToEnemy = Vector3.Distance(transform.position, AIEnemyObject.gameObject.transform.position);
                    List<Weapon> inRangeWeapons = availableWeapons.FindAll(item => item.getMaxRange() > distanceToEnemy && item.getDangerousRange() < distanceToEnemy);
                    if (inRangeWeapons.Count > 0)
                    {
                        nextWeaponMode = System.Array.IndexOf(weaponList, inRangeWeapons[Random.Range(0, inRangeWeapons.Count)]) + 1;
                    }
                    else if (System.Array.FindAll(weaponList, item => item != null).Length > 0)
                    {
                        // The integer Random.Range excludes its upper bound, so with three slots
                        // this picks mode 1 or 2.
                        nextWeaponMode = Random.Range(1, weaponList.Length);
                    }
                    else
                    {
                        nextWeaponMode = System.Array.FindIndex(weaponList, item => item != null) + 1;
                    }
                }
                else if (availableWeapons.Count == 1)
                {
                    nextWeaponMode = System.Array.IndexOf(weaponList, availableWeapons[0]) + 1;
                }
            }
            else if (Random.Range(0f, 1f) * 10f < AILevel)
            {
                if (availableWeapons.Count > 0 && Random.Range(0f, 1f) < 0.5f)
                {
                    nextWeaponMode = System.Array.IndexOf(weaponList, availableWeapons[Random.Range(0, availableWeapons.Count)]) + 1;
                }
                else
                {
                    nextWeaponMode = 0;
                }
            }
            if (weaponMode != nextWeaponMode)
            {
                // The switch waits while the held weapon is not available.
                if (weapon ? weapon.isAvailable() : true)
                {
                    SwitchWeapon(-1);
                    weaponMode = nextWeaponMode;
                }
            }
        }
        if (AIActionMode == AI_ACTION_MODE.RANDOM_PATH || AIActionMode == AI_ACTION_MODE.FOLLOW)
        {
            // While roaming or following, an idle bot reloads at window end with chance one half
            // times AILevel/20. At AILevel 6 that is 0.5 × 0.3 = 15% per window.
            if (Random.Range(0, 2) == 0 && weapon && AIRandomTime <= 0f && getWet01() < 1f && weapon.canReload())
            {
                if (Random.Range(0f, 10f) < AILevel / 2f)
                {
                    weapon.reload(leftHand);
                }
            }
        }
    }
    /// <summary>
    /// Keeps a seen enemy only with probability AILevel/11, so AILevel 10 keeps it about 91% of the
    /// time. An unseen enemy is always dropped. Then a new window starts.
    /// </summary>
    protected virtual void AI_EndOfRandomTime()
    {
        if (!seenState.enemy || Random.value >= AILevel / 11f)
        {
            AIEnemyObject = null;
        }
        AIRandomTime = randomInterval;
    }
    /// <summary>
    /// Rebuilds the AI targets from seenableCharacters for an owned, dry bot, then waits one
    /// decision window. Only exact BasicTrianga characters that are human or have an AILevel above
    /// 0 count. The nearest teammate becomes the ally and the nearest seen, dry opponent becomes
    /// the enemy.
    /// </summary>
    protected virtual IEnumerator AIScanCoroutine()
    {
        // aiScanning stays true through the whole run, including the wait at the end.
        aiScanning = true;
        if (controlledByAI && getWet01() < 1f && NetworkViewComponent.isMine)
        {
            BSObjectBehaviour enemy = null;
            BSObjectBehaviour ally = AIAllyObject;
            BSObjectBehaviour follow = AIFollowingObject;
            // A followed character that is soaked is not carried over.
            if (AIFollowingObject ? AIFollowingObject.objectClass && AIFollowingObject.objectClass.getWet01() >= 1 : false)
            {
                follow = null;
            }
            BSObjectBehaviour maskMan = AIMaskManObject;
            List<BasicCharacterBase> chars = seenableCharacters;
            for (int i = 0; i < chars.Count; i++)
            {
                if (chars[i] && chars[i] != this)
                {
                    bool seenable = false;
                    // Characters never recorded before are added to the dictionary as not seen.
                    if (!dictionarySeenState.TryGetValue(chars[i].gameObject, out seenable))
                    {
                        dictionarySeenState.Add(chars[i].gameObject, false);
                    }
                    if (chars[i].GetType() == typeof(BasicTrianga))
                    {
                        if (chars[i].AILevel > 0 || !chars[i].controlledByAI)
                        {
                            if (chars[i].IsSameTeam(this))
                            {
                                if (ally)
                                {
                                    if (Vector3.Distance(transform.position, ally.transform.position) > Vector3.Distance(transform.position, chars[i].transform.position))
                                    {
                                        ally = chars[i];
                                    }
                                }
                                else
                                {
                                    ally = chars[i];
                                }
                            }
                            else if (chars[i].getWet01() < 1f && seenable)
                            {
                                if (enemy)
                                {
                                    if (Vector3.Distance(transform.position, enemy.transform.position) > Vector3.Distance(transform.position, chars[i].transform.position))
                                    {
                                        enemy = chars[i];
                                    }
                                }
                                else
                                {
                                    enemy = chars[i];
                                }
                            }
                        }
                    }
                    // The last mask man in the list becomes the mask-man target.
                    if (chars[i].GetType() == typeof(BasicMaskMan))
                    {
                        maskMan = chars[i];
                    }
                }
            }
            // The enemy is replaced outright, so no seen candidate clears the current enemy.
            AIEnemyObject = enemy;
            AIFollowingObject = follow;
            AIAllyObject = ally;
            AIMaskManObject = maskMan;
            if (randomInterval > 0)
            {
                yield return new WaitForSeconds(randomInterval);
            }
            else
            {
                yield return new WaitForSeconds(.5f);
            }
        }
        else
        {
            yield return new WaitForEndOfFrame();
        }
        aiScanning = false;
    }
    public virtual Waypoints.Directive GetAIDirective()
    {
        if (AIMoveDirective)
        {
            return AIMoveDirective;
        }
        return null;
    }
    /// <summary>
    /// Reacts to one character coming into view. A non-attacking bot may glance at it, the
    /// character is added to the seenable list, and the nearest ally and enemy candidates are
    /// updated before the seen flags are refreshed.
    /// </summary>
    public override void SeenPlayer(BSObjectBehaviour other)
    {
        base.SeenPlayer(other);
        if (!other)
        {
            return;
        }
        BasicCharacterBase bcb = null;
        if (typeof(BasicCharacterBase).IsAssignableFrom(other.GetType()))
        {
            bcb = (BasicCharacterBase)other;
        }
        if (bcb && typeof(BasicTrianga).IsAssignableFrom(bcb.GetType()))
        {
            BasicTrianga bt = (BasicTrianga)bcb;
            if (controlledByAI && getWet01() < 1f)
            {
                if (AIActionMode != AI_ACTION_MODE.ATTACK)
                {
                    // The glance goes back to basedOn when the character is more than 120 degrees
                    // from forward. Otherwise the head turns to it with 50% chance per call.
                    if (Vector3.Angle(bt.transform.position - transform.position, transform.forward) > 120f)
                    {
                        if (lookAt == bt.herHead)
                        {
                            lookAt = basedOn;
                        }
                    }
                    else if (lookAt != bt.herHead && Random.value > 0.5f)
                    {
                        lookAt = bt.herHead;
                    }
                }
                else
                {
                    lookAt = basedOn;
                }
            }
        }
        if (!seenableCharacters.Contains(bcb) && bcb)
        {
            seenableCharacters.Add(bcb);
        }
        BasicCharacterBase enemy = AIEnemyObject;
        if (enemy && enemy.getWet01() >= 1)
        {
            enemy = null;
        }
        BasicCharacterBase ally = AIAllyObject;
        BasicCharacterBase follow = AIFollowingObject;
        if (follow && follow.getWet01() >= 1)
        {
            follow = null;
        }
        BasicCharacterBase maskMan = AIMaskManObject;
        if (bcb && bcb != this)
        {
            if (bcb.GetType() == typeof(BasicTrianga))
            {
                if (bcb.AILevel > 0 || !bcb.controlledByAI)
                {
                    if (bcb.IsSameTeam(this))
                    {
                        if (ally)
                        {
                            if (Vector3.Distance(transform.position, ally.transform.position) > Vector3.Distance(transform.position, bcb.transform.position))
                            {
                                ally = bcb;
                            }
                        }
                        else
                        {
                            ally = bcb;
                        }
                    }
                    else if (bcb.getWet01() < 1f)
                    {
                        if (enemy)
                        {
                            // A closer opponent only replaces the current enemy during the first
                            // half of the decision window, when AIRandomTime is above
                            // randomInterval/2.
                            if (AIRandomTime > randomInterval / 2 && Vector3.Distance(transform.position, enemy.gameObject.transform.position) > Vector3.Distance(transform.position, bcb.transform.position))
                            {
                                enemy = bcb;
                            }
                        }
                        else
                        {
                            enemy = bcb;
                        }
                    }
                }
            }
            // A mask man never records another mask man as its mask-man target.
            if (GetType() != typeof(BasicMaskMan))
            {
                if (bcb.GetType() == typeof(BasicMaskMan))
                {
                    maskMan = bcb;
                }
            }
            AIEnemyObject = enemy;
            AIFollowingObject = follow;
            AIAllyObject = ally;
            AIMaskManObject = maskMan;
            SeenCoroutine();
        }
    }
    /// <summary>
    /// Forgets a character that left view, returns the head to basedOn if it was looking at that
    /// character, and refreshes the seen flags.
    /// </summary>
    public override void UnSeenPlayer(BSObjectBehaviour other)
    {
        base.UnSeenPlayer(other);
        if (!other)
        {
            return;
        }
        BasicCharacterBase bcb = null;
        if (typeof(BasicCharacterBase).IsAssignableFrom(other.GetType()))
        {
            bcb = (BasicCharacterBase)other;
        }
        if (bcb)
        {
            seenableCharacters.RemoveAll(item => item == other);
            if (typeof(BasicTrianga).IsAssignableFrom(bcb.GetType()))
            {
                BasicTrianga bt = (BasicTrianga)bcb;
                if (lookAt == bt.herHead)
                {
                    lookAt = basedOn;
                }
            }
        }
        SeenCoroutine();
    }
    /// <summary>
    /// Unknown objects count as not seen.
    /// </summary>
    public virtual bool GetSeenPlayer(GameObject other)
    {
        bool result = false;
        dictionarySeenState.TryGetValue(other, out result);
        return result;
    }
    /// <summary>
    /// Without a current enemy, reports whoever last defeated this character according to the
    /// record.
    /// </summary>
    public virtual GameObject GetAIEnemy()
    {
        if (AIEnemyObject)
        {
            return AIEnemyObject;
        }
        else
        {
            return record.getDefeatedBy();
        }
    }
    public virtual GameObject GetAIAlly()
    {
        return AIAllyObject;
    }
    public virtual GameObject GetAIFollow()
    {
        return AIFollowingObject;
    }
    public virtual Waypoints GetAIWaypoints()
    {
        return currentPath;
    }
    public bool GetStuck()
    {
        return AIStuck;
    }
    /// <summary>
    /// Aims and fires for an attacking bot. It predicts the enemy position from flight time, adds a
    /// ballistic lift, slides basedOn onto that point, and fires when the aim is close enough. The
    /// animator culling mode is relaxed only while the enemy is in front or near.
    /// </summary>
    protected virtual void AI_Fire()
    {
        AnimatorCullingMode cullingMode = AnimatorCullingMode.CullCompletely;
        if (weapon && getWet01() < 1f)
        {
            if (AIEnemyObject && AIActionMode == AI_ACTION_MODE.ATTACK)
            {
                var ballClass = weapon.BulletClass;
                // Firing Assistt Start
                float estimatedLocationTime = Vector3.Distance(weapon.fireLocation.position, AIEnemyObject.objectClass.ColliderComponent.bounds.center) / ballClass.initialVelocity;
                Vector3 targetPos = AIEnemyObject.objectClass.nextPossiblePos(estimatedLocationTime);
                // Firing Assistant End
                weaponTargetPos = AITargetPosition(weapon.fireLocation.position, targetPos, ballClass);
                Vector3 targetDirection = weaponTargetPos - transform.position;
                // Active engagement needs the target within 100 degrees of the body's facing or
                // the enemy within 50 units.
                if (Mathf.Abs(Vector3.Angle(targetDirection, transform.forward)) <= 100f ||
                    Vector3.Distance(AIEnemyObject.gameObject.transform.position, transform.position) <= 50f)
                {
                    cullingMode = AnimatorCullingMode.CullUpdateTransforms;
                    if (seenState.enemy)
                    {
                        bored = 0f;
                        // basedOn moves |AILevel|/5 × accuracyAid × deltaTime of the way to the
                        // target each frame, so higher levels aim faster.
                        basedOn.position = Vector3.Lerp(basedOn.position, weaponTargetPos, Mathf.Abs(AILevel) / 5f * accuracyAid * Time.deltaTime);
                        // The allowed aim error is AILevel × 30 degrees, with AILevel raised to at
                        // least 1, so AILevel 2 allows 60 degrees. Weapon layer 1 must be in a
                        // Shoot state.
                        if (IsAnimationTag(1, "Shoot") && weapon.isAvailable() && Vector3.Angle(basedOn.position - transform.position, targetDirection) <= Mathf.Clamp(AILevel, 1, float.PositiveInfinity) * 30)
                        {
                            bool result = weapon.fire(basedOn.position);
                            dataPack.isShoot = result;
                            keyBoard.mouseLeft = result;
                            if (NetworkViewComponent && result)
                            {
                                NetworkViewComponent.RPC("fireNowWLocation", RPCMode.Others, weapon.fireLocation.position, basedOn.position);
                            }
                        }
                        else if (Random.Range(0f, 10f) >= AILevel
                            && AIRandomTime <= 0f
                            && weapon.isAvailable())
                        {
                            float distanceToEnemy = Vector3.Distance(transform.position, AIEnemyObject.gameObject.transform.position);
                            // When not firing, a bot with more than one weapon sometimes goes
                            // unarmed because the held weapon is out of range. The roll passes
                            // when 0..10 is at least AILevel.
                            if (avalableWeaponCount > 1)
                            {
                                if (weapon.getMaxRange() < distanceToEnemy || weapon.getDangerousRange() > distanceToEnemy)
                                {
                                    weaponMode = 0;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no target, the bot stops firing and reloads with 80% chance per frame when
                // the magazine is under 30%.
                keyBoard.mouseLeft = false;
                if (weapon.canReload() && weapon.isAvailable() && Random.Range(0f, 1f) > 0.2f && weapon.percentAmmo() < 0.3f)
                {
                    weapon.reload(leftHand);
                }
            }
        }
        if (CharacterAnimator.cullingMode != cullingMode)
        {
            CharacterAnimator.cullingMode = cullingMode;
        }
    }
    /// <summary>
    /// Low-arc launch angle in radians for a balloon that uses gravity, from tan θ = (v² − √(v⁴ −
    /// g(g x² + 2 y v²)))/(g x). With v 20, g 9.81, x 20 and y 0 this gives about 0.256 rad (14.7
    /// degrees). Unreachable targets get 45 degrees and gravity-free balloons get 0.
    /// </summary>
    protected static float AIFireAngle(Vector3 barrelPos, Vector3 destPos, WaterBalloon bullet)
    {
        if (!bullet.RigidbodyComponent.useGravity)
        {
            return 0;
        }
        float projectileVel = bullet.initialVelocity;
        Vector3 target = destPos;
        target.y = barrelPos.y;
        float dist_x = Vector3.Distance(barrelPos, target);
        float dist_y = destPos.y - target.y;
        float Vel = projectileVel;
        float grav = Physics.gravity.magnitude;
        float squr_Vel = Vel * Vel;
        float sqr = squr_Vel * squr_Vel - grav * (grav * dist_x * dist_x + 2f * dist_y * squr_Vel);
        if (sqr > 0)
        {
            return Mathf.Atan((squr_Vel - Mathf.Sqrt(sqr)) / (grav * dist_x));
        }
        else
        {
            return 45f * Mathf.Deg2Rad;
        }
    }
    /// <summary>
    /// Returns the point above the flattened destination whose height over the pivot is the
    /// horizontal distance × |tan angle|, below it for negative angles. At 20 units and 0.256 rad
    /// this is about 5.2 units up.
    /// </summary>
    protected static Vector3 AngleToPosition(Vector3 pivot, Vector3 destination, float angle)
    {
        Vector3 destFlat = new Vector3(destination.x, pivot.y, destination.z);
        float yOffset = Vector3.Distance(pivot, destFlat) * Mathf.Abs(Mathf.Tan(angle));
        if (angle < 0f)
        {
            yOffset = -yOffset;
        }
        return destFlat + Vector3.up * yOffset;
    }
    /// <summary>
    /// An angle of exactly 0, from gravity-free balloons, leaves the destination unchanged.
    /// </summary>
    public static Vector3 AITargetPosition(Vector3 barrelPos, Vector3 destPos, WaterBalloon bullet)
    {
        float angle = AIFireAngle(barrelPos, destPos, bullet);
        if (angle != 0f)
        {
            return AngleToPosition(barrelPos, destPos, angle);
        }
        return destPos;
    }
    /// <summary>
    /// Same as the overload above, but also hands back the computed launch angle.
    /// </summary>
    public static Vector3 AITargetPosition(Vector3 barrelPos, Vector3 destPos, WaterBalloon bullet, out float angle)
    {
        angle = AIFireAngle(barrelPos, destPos, bullet);
        if (angle != 0f)
        {
            return AngleToPosition(barrelPos, destPos, angle);
        }
        return destPos;
    }
    /// <summary>
    /// Lists other dry characters that are not mask men. A character counts as in view when it is
    /// within 90 + AILevel/10 × 90 degrees of the aim direction (135 at AILevel 5) or within 3v
    /// units. In-view characters are split by team, and characters carrying a live WaterBalloon
    /// from another team go into the bullet list.
    /// </summary>
    [System.Obsolete]
    protected virtual void AI_FindObjects(out GameObject[] enemy, out GameObject[] ally, out GameObject[] bullet)
    {
        List<GameObject> enemyList = new List<GameObject>();
        List<GameObject> allyList = new List<GameObject>();
        List<GameObject> bulletList = new List<GameObject>();
        List<BasicTrianga> bcList = new List<BasicTrianga>(AllCharacters);
        bcList.RemoveAll(item => item.gameObject == gameObject || item.getWet01() >= 1f || (item.AILevel <= 0f && item.controlledByAI) || item.GetType() == typeof(BasicMaskMan));
        foreach (BasicTrianga bc in bcList)
        {
            if (bc.gameObject != gameObject && bc != null)
            {
                if (bc && bc.gameObject.tag == "Player" && bc.getWet01() < 1)
                {
                    var direction = bc.transform.position - transform.position;
                    if (Vector3.Angle(basedOn == null ? transform.forward : basedOn.forward, direction) < 90f + AILevel / 10 * 90f || Vector3.Distance(transform.position, bc.transform.position) <= v * 3f)
                    {
                        if (bc.IsSameTeam(this))
                        {
                            allyList.Add(bc.gameObject);
                        }
                        else
                        {
                            enemyList.Add(bc.gameObject);
                        }
                    }
                }
                if (bc.gameObject.GetComponent<WaterBalloon>() != null && !bc.gameObject.GetComponent<WaterBalloon>().IsDestroyed)
                {
                    if (bc.gameObject.GetComponent<WaterBalloon>().getRoot() != gameObject)
                    {
                        if (bc.gameObject.GetComponent<WaterBalloon>().getRoot().GetComponent<BasicTrianga>().team != team || team == 0)
                        {
                            bulletList.Add(bc.gameObject);
                        }
                    }
                }
            }
        }
        enemy = enemyList.ToArray();
        ally = allyList.ToArray();
        bullet = bulletList.ToArray();
    }
    /// <summary>
    /// Picks the nearest visible enemy and ally from AI_FindObjects and the nearest BasicMaskMan.
    /// Each closer AI-controlled ally has a 50% chance of becoming the follow candidate. When the
    /// follow target changes, the bot leaves the old leader's formation.
    /// </summary>
    [System.Obsolete]
    protected virtual void AI_FindClosestObject()
    {
        GameObject[] enemy, ally, bullet;
        GameObject AIEnemyTemp = AIEnemyObject;
        GameObject AIAllyTemp = AIAllyObject;
        GameObject AIFollowTemp = AIFollowingObject;
        GameObject AIBulletTemp = AIBulletObject;
        GameObject AIMaskManTemp = AIMaskManObject;
        AI_FindObjects(out enemy, out ally, out bullet);
        if (GetType() == typeof(BasicTrianga))
        {
            if (AllCharacterObjectsOfType<BasicMaskMan>().Length > 0)
            {
                float closest = Mathf.Infinity;
                GameObject[] maskManObjects = (AllCharacterObjectsOfType<BasicMaskMan>());
                foreach (GameObject g in maskManObjects)
                {
                    if (g.GetComponent<BasicMaskMan>())
                    {
                        if (Vector3.Distance(transform.position, g.transform.position) < closest)
                        {
                            AIMaskManTemp = g;
                            closest = Vector3.Distance(transform.position, g.transform.position);
                        }
                    }
                }
            }
        }
        if (enemy.Length > 0)
        {
            float closest = Mathf.Infinity;
            foreach (GameObject g in enemy)
            {
                if (Vector3.Distance(transform.position, g.transform.position) < closest && AIManager.CanSee(gameObject, g))
                {
                    AIEnemyTemp = g;
                    closest = Vector3.Distance(transform.position, g.transform.position);
                }
            }
        }
        if (ally.Length > 0)
        {
            float closest = Mathf.Infinity;
            var foundAlly = AIFollowTemp;
            foreach (GameObject g in ally)
            {
                if (Vector3.Distance(transform.position, g.transform.position) < closest && AIManager.CanSee(gameObject, g))
                {
                    AIAllyTemp = g;
                    if (Random.Range(0f, 10f) <= 5f && g.GetComponent<BasicTrianga>().controlledByAI)
                    {
                        foundAlly = g;
                    }
                    closest = Vector3.Distance(transform.position, g.transform.position);
                }
            }
            if (AIFollowTemp)
            {
                if (AIFollowTemp != foundAlly)
                {
                    Formation checkFormation = AIFollowTemp.GetComponent<BasicTrianga>().GetFormation();
                    if (checkFormation != null)
                    {
                        checkFormation.LeaveFormation(transform);
                    }
                    AIFollowTemp = foundAlly;
                }
            }
        }
        AIEnemyObject = AIEnemyTemp;
        AIAllyObject = AIAllyTemp;
        AIFollowingObject = AIFollowTemp;
        AIBulletObject = AIBulletTemp;
        AIMaskManObject = AIMaskManTemp;

        if (bullet.Length > 0)
        {
            AIBulletTemp = bullet[0];
        }
    }
    /// <summary>
    /// Line-of-sight test from the collider center, ignoring the given objects.
    /// </summary>
    protected virtual bool CanSee(Vector3 targetPosition, params GameObject[] exclude)
    {
        return Utils.CanSee(ColliderComponent.bounds.center, targetPosition, exclude);
    }
    /// <summary>
    /// Targets the waypoint nearest to the body and adopts its path. Null entries after the first
    /// are skipped.
    /// </summary>
    protected virtual void AI_FindClosestPath()
    {
        GameObject[] allWaypoints = Waypoints.AllWaypoints;
        lastWaypoint = null;
        targetWaypoint = null;
        if (allWaypoints.Length > 0)
        {
            GameObject closestObject = allWaypoints[0];
            for (int i = 1; i < allWaypoints.Length; i++)
            {
                GameObject go = allWaypoints[i];
                if (go)
                {
                    if (Vector3.Distance(go.transform.position, transform.position) < Vector3.Distance(closestObject.transform.position, transform.position))
                    {
                        closestObject = go;
                    }
                }
            }
            if (closestObject)
            {
                targetWaypoint = closestObject.transform;
                currentPath = Waypoints.GetAssociatedPath(closestObject);
            }
        }
    }
    /// <summary>
    /// Leaves the current path and target unchanged when there is no random waypoint.
    /// </summary>
    protected virtual void AI_FindRandomPath()
    {
        GameObject randomWaypoint = Waypoints.RandomWaypoint;
        if (randomWaypoint)
        {
            targetWaypoint = randomWaypoint.transform;
            currentPath = Waypoints.GetAssociatedPath(randomWaypoint);
        }
    }
    /// <summary>
    /// Picks the nearest waypoint that has a parent. Without restrict it must lie within jumpForce
    /// vertically. With restrict it must be in line of sight and no height check applies.
    /// </summary>
    [System.Obsolete]
    protected virtual void AI_FindPath(bool restrict, params Transform[] ignoreList)
    {
        List<GameObject> allWaypoints = new List<GameObject>(Waypoints.AllWaypoints);
        lastWaypoint = null;
        targetWaypoint = null;
        List<Transform> ignoreTransform = new List<Transform>();
        if (ignoreList != null)
        {
            ignoreTransform.AddRange(ignoreList);
        }
        allWaypoints.RemoveAll(item => ignoreTransform.Contains(item.transform));
        float closest = Mathf.Infinity;
        Vector3 curPos = transform.position;
        foreach (GameObject wp in allWaypoints)
        {
            Vector3 diff = wp.transform.position - curPos;
            float curDistance = diff.sqrMagnitude;
            bool visible = true;
            if (restrict)
            {
                visible = CanSee(wp.transform.position, gameObject);
            }
            if (curDistance < closest && wp.transform.parent != null)
            {
                if (Mathf.Abs(wp.transform.position.y - GetComponent<Collider>().bounds.center.y) <= jumpForce || restrict)
                {
                    if (visible)
                    {
                        currentPath = Waypoints.GetAssociatedPath(wp);
                        targetWaypoint = wp.transform;
                        closest = curDistance;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Feeds the directive path to basedOn one node at a time. When a finished directive is first
    /// seen, its starting node is dropped if more remain. A node is reached within 1.5 collider
    /// widths horizontally and at most jumpForce above, and the directive is cleared after its last
    /// node.
    /// </summary>
    protected virtual void AI_DirectiveHandler()
    {
        if (AIMoveDirective)
        {
            if (!AIMoveDirective.isUsed)
            {
                if (AIMoveDirective.path.Count > 1)
                {
                    AIMoveDirective.RemoveNode(0);
                }
                // The directive stays unused while its path is still being calculated, so the
                // start-node trim waits for a finished path.
                AIMoveDirective.isUsed = !(AIMoveDirective.directiveStatus == Waypoints.Directive.DIRECTIVE_STATUS.CALCULATING);
            }
            if (AIMoveDirective.path.Count > 0)
            {
                basedOn.position = AIMoveDirective.path[0];
                Vector3 basedOnVector = basedOn.position - transform.position;
                float verticalDistance = basedOnVector.y;
                basedOnVector.y = 0f;
                bool nextNodeCondition = basedOnVector.magnitude <= ColliderComponent.bounds.size.x * 1.5f
                    && verticalDistance <= jumpForce;
                if (nextNodeCondition)
                {
                    AIMoveDirective.RemoveNode(0);
                    if (AIMoveDirective.path.Count <= 0)
                    {
                        AIMoveDirective = null;
                    }
                }
                // basedOn is lifted by the vertical gap to head height so aim stays at eye level
                // rather than on the floor.
                basedOn.position += Vector3.up * Mathf.Abs(GetHeadPosition().y - basedOn.position.y);
            }
        }
    }
    /// <summary>
    /// Turns the action mode into path requests and h1AI/v1AI targets, then handles jumping, aim
    /// smoothing and the stuck test.
    /// </summary>
    protected virtual void AI_Movement()
    {
        bool fSensor = false;
        if (sensorsGroup && sensorsGroup.forwardSensor)
        {
            fSensor = sensorsGroup.forwardSensor;
        }
        // When a forward sensor exists, path queries start half of v behind the body.
        Vector3 basedOnSetback = transform.forward * v * (fSensor ? 0.5f : 0f);
        // At window end, a directive that is in use or has failed is discarded if the bot is off
        // course or stuck.
        if (AIRandomTime <= 0f && AIMoveDirective)
        {
            if (AIMoveDirective.isUsed || AIMoveDirective.directiveStatus == Waypoints.Directive.DIRECTIVE_STATUS.FAILED)
            {
                if (AIMoveDirective.IsOffCourse(transform.position, v) || AIStuck)
                {
                    AIMoveDirective = null;
                }
            }
        }
        if (AIActionMode == AI_ACTION_MODE.MOVE_POSITION)
        {
            float stopDistance = ColliderComponent.bounds.size.x;
            Vector3 calcPos = AIDestinationPosition;
            // A destination within the body's height above its feet is treated as level ground.
            // With feet at 0, height 2 and a destination at 1.5, the distance is measured at
            // height 0.
            if (calcPos.y == Mathf.Clamp(AIDestinationPosition.y, transform.position.y, transform.position.y + ColliderComponent.bounds.size.y))
            {
                calcPos.y = transform.position.y;
            }
            if (Vector3.Distance(calcPos, transform.position) > stopDistance)
            {
                if (AIMoveDirective == null && isOnGround)
                {
                    AIMoveDirective = new MoveDirective();
                    if (Waypoints.GlobalDriver)
                    {
                        // A global driver plans across all waypoint paths. Otherwise the current
                        // path, or a random one, plans within itself.
                        Waypoints.GetDirectiveGlobalNonAlloc(AIMoveDirective, transform.position - basedOnSetback,
                            AIDestinationPosition, navigationAreas);
                    }
                    else
                    {
                        if (!currentPath)
                        {
                            AI_FindRandomPath();
                        }
                        if (currentPath)
                        {
                            currentPath.GetDirectiveNonAlloc(AIMoveDirective, transform.position - basedOnSetback,
                                AIDestinationPosition, navigationAreas);
                        }
                    }
                    if (AIMoveDirective)
                    {
                        AIMoveDirective.associatedTransform = basedOn;
                    }
                }
                if (AIMoveDirective && AIMoveDirective.isUsed)
                {
                    // The directive is dropped once it was built for a different transform or its
                    // end lies more than v from the destination.
                    if (AIMoveDirective.associatedTransform != basedOn ||
                        Vector3.Distance(AIMoveDirective.path[AIMoveDirective.path.Count - 1],
                        AIDestinationPosition) > v)
                    {
                        AIMoveDirective = null;
                    }
                    // Forward input shrinks with the angle to basedOn: 0 degrees gives 1, 90 gives
                    // 0.5 and 180 gives 0.
                    v1AI = Mathf.Clamp((180f - Vector3.Angle(transform.forward, basedOn.position - transform.position)) / 180f, -1f, 1f);
                    Vector3 distvector = basedOn.position - ColliderComponent.bounds.center;
                    if (distvector.magnitude > 0f)
                    {
                        AIMouseAngle = Quaternion.LookRotation(distvector);
                    }
                    else
                    {
                        AIMouseAngle = Quaternion.LookRotation(transform.forward);
                    }
                    h1 = 0;
                }
                AI_DirectiveHandler();
            }
            else
            {
                v1AI = 0f;
                h1AI = 0;
                j1 = 0f;
            }
        }
        if (AIActionMode == AI_ACTION_MODE.FOLLOW && AIFollowingObject)
        {
            // Bots stop within 20 units of a leader. For a mask man the limit is -1, so they
            // always close in.
            float followDistance = 20f;
            Vector3 pos;
            pos = AIFollowingObject.gameObject.transform.position;
            if (AIFollowingObject == AIMaskManObject)
            {
                followDistance = -1f;
            }
            if (Vector3.Distance(pos, transform.position) > followDistance)
            {
                if (AIMoveDirective == null && isOnGround)
                {
                    if (Waypoints.GlobalDriver)
                    {
                        AIMoveDirective = new MoveDirective();
                        Waypoints.GetDirectiveGlobalNonAlloc(AIMoveDirective, transform.position - basedOnSetback, pos, navigationAreas);
                    }
                    else
                    {
                        if (!currentPath)
                        {
                            // Without its own path, the bot borrows the leader's waypoint path
                            // before falling back to a random one.
                            currentPath = AIFollowingObject.objectClass.GetAIWaypoints();
                            if (!currentPath)
                            {
                                AI_FindRandomPath();
                            }
                        }
                        if (currentPath)
                        {
                            AIMoveDirective = new MoveDirective();
                            currentPath.GetDirectiveNonAlloc(AIMoveDirective, transform.position - basedOnSetback, pos, navigationAreas);
                        }
                    }
                    if (AIMoveDirective)
                    {
                        AIMoveDirective.associatedTransform = AIFollowingObject.gameObject.transform;
                    }
                }
                if (AIMoveDirective && AIMoveDirective.isUsed)
                {
                    if (AIMoveDirective.associatedTransform != AIFollowingObject.gameObject.transform)
                    {
                        AIMoveDirective = null;
                    }
                    // A mask man leader is approached head-on by turning. Other leaders are
                    // followed with strafing input from MoveDirection2HVValue.
                    if (AIFollowingObject.objectClass.GetType() == typeof(BasicMaskMan))
                    {
                        v1AI = Mathf.Clamp((180f - Vector3.Angle(transform.forward, basedOn.position - transform.position)) / 180f, -1f, 1f);
                        Vector3 distvector = basedOn.position - ColliderComponent.bounds.center;
                        if (distvector.magnitude > 0f)
                        {
                            AIMouseAngle = Quaternion.LookRotation(distvector);
                        }
                        else
                        {
                            AIMouseAngle = Quaternion.LookRotation(transform.forward);
                        }
                        h1 = 0;
                    }
                    else
                    {
                        Vector2 movement = MoveDirection2HVValue(basedOn.position - ColliderComponent.bounds.center);
                        h1AI = movement.x;
                        v1AI = movement.y;
                        AIMouseAngle = Quaternion.LookRotation(basedOn.position - GetHeadPosition());
                    }
                }
                // At window end the path is extended to the leader's position when the leader is
                // grounded and has moved more than v from the path's end.
                if (AIMoveDirective && isOnGround && AIMoveDirective.path.Count > 0 && AIRandomTime <= 0)
                {
                    if (AIFollowingObject.objectClass ? AIFollowingObject.objectClass.isOnGround : false)
                    {
                        if (Vector3.Distance(AIMoveDirective.path[AIMoveDirective.path.Count - 1], pos) > v)
                        {
                            AIMoveDirective.path.Add(pos);
                        }
                    }
                }
                AI_DirectiveHandler();
            }
            else
            {
                // Within range the bot looks toward the leader's head at its own eye height and
                // stops. An opposing mask man is walked into.
                basedOn.position = AIFollowingObject.gameObject.transform.position;
                if (AIFollowingObject.objectClass)
                {
                    basedOn.position = AIFollowingObject.objectClass.GetHeadPosition();
                }
                basedOn.position = new Vector3(basedOn.position.x, GetHeadPosition().y, basedOn.position.z);
                v1AI = 0f;
                h1AI = 0f;
                if (AIFollowingObject.objectClass.GetType() == typeof(BasicMaskMan) && !AIFollowingObject.objectClass.IsSameTeam(team))
                {
                    v1AI = 1f;
                    AIMouseAngle = Quaternion.LookRotation(basedOn.position - GetHeadPosition());
                }
                // When a non-mask-man leader has nearly stopped (|v1AI| ≤ 0.2), the bot faces the
                // same way as the leader.
                if (AIFollowingObject.objectClass && AIFollowingObject != AIMaskManObject && Mathf.Abs(AIFollowingObject.objectClass.v1AI) <= 0.2f)
                {
                    AIMouseAngle = Quaternion.LookRotation(AIFollowingObject.gameObject.transform.forward, transform.up);
                }
            }
        }
        if (AIActionMode == AI_ACTION_MODE.RANDOM_PATH)
        {
            if (!currentPath)
            {
                AI_FindRandomPath();
            }
            else
            {
                bool wpCheckDest = false;
                if (targetWaypoint)
                {
                    // A waypoint counts as reached within v units. A new random waypoint then
                    // becomes the target and the directive is dropped.
                    wpCheckDest = (Vector3.Distance(transform.position, targetWaypoint.position) < v);
                }
                if (wpCheckDest)
                {
                    lastWaypoint = targetWaypoint;
                    GameObject nextWP = Waypoints.RandomWaypoint;
                    if (nextWP)
                    {
                        targetWaypoint = Waypoints.RandomWaypoint.transform;
                    }
                    else
                    {
                        currentPath = null;
                    }
                    AIMoveDirective = null;
                }
                else
                {
                    if (AIMoveDirective && currentPath)
                    {
                        // A directive built for a different path is discarded before a new one is
                        // planned.
                        if (AIMoveDirective.associatedTransform != currentPath.transform)
                        {
                            AIMoveDirective = null;
                        }
                    }
                    if (!AIMoveDirective && isOnGround && targetWaypoint)
                    {
                        AIMoveDirective = new MoveDirective();
                        currentPath.GetDirectiveNonAlloc(AIMoveDirective, transform.position - basedOnSetback, targetWaypoint.position, navigationAreas);
                        AIMoveDirective.associatedTransform = currentPath.transform;
                    }
                    AI_DirectiveHandler();
                    Vector3 forwardPosWithBasedOn = basedOn.position - GetHeadPosition();
                    forwardPosWithBasedOn.y = 0f;
                    if (forwardPosWithBasedOn.magnitude < 0f)
                    {
                        forwardPosWithBasedOn = transform.forward;
                    }
                    AIMouseAngle = Quaternion.LookRotation(forwardPosWithBasedOn);
                    var movement = MoveDirection2HVValue(forwardPosWithBasedOn);
                    h1AI = movement.x;
                    v1AI = movement.y;
                    if (AIMoveDirective)
                    {
                        // Movement stops while the path is calculating. A failed path clears both
                        // directive and path so a new one is chosen.
                        if (AIMoveDirective.directiveStatus == Waypoints.Directive.DIRECTIVE_STATUS.FAILED ||
                            AIMoveDirective.directiveStatus == Waypoints.Directive.DIRECTIVE_STATUS.CALCULATING)
                        {
                            v1AI = 0f;
                            h1AI = 0f;
                            if (AIMoveDirective.directiveStatus == Waypoints.Directive.DIRECTIVE_STATUS.FAILED)
                            {
                                AIMoveDirective = null;
                                currentPath = null;
                            }
                        }
                    }
                }
            }
        }
        // ATTACK leaves any formation. A seen enemy is strafed in a direction chosen each window,
        // with a slow 0.1 forward creep and no path. An unseen enemy is chased along a path, and a
        // failed path drops the enemy.
        if (AIActionMode == AI_ACTION_MODE.ATTACK)
        {
            if (AIFollowingObject)
            {
                Formation checkFormation = AIFollowingObject.objectClass.GetFormation();
                if (checkFormation != null)
                {
                    checkFormation.LeaveFormation(transform);
                }
            }
            lastWaypoint = null;
            if (AIEnemyObject)
            {
                AIMouseAngle = Quaternion.LookRotation(basedOn.position - GetHeadPosition());
                if (seenState.enemy)
                {
                    if (AIRandomTime <= 0)
                    {
                        // When both forward sensors are blocked while strafing hard (|h1| ≥ 0.7),
                        // the strafe direction is reversed instead of re-rolled.
                        if (sensorsGroup ? (sensorsGroup.forwardSensor.IsTrigger && sensorsGroup.upperFwdSensor.IsTrigger) && Mathf.Abs(h1) >= 0.7f : false)
                        {
                            h1AI = -h1AI;
                        }
                        else
                        {
                            h1AI = Random.value >= 0.5f ? 1f : -1f;
                        }
                    }
                    v1AI = 0.1f;
                    AIMoveDirective = null;
                }
                else
                {
                    if (AIMoveDirective)
                    {
                        if (AIMoveDirective.isUsed)
                        {
                            Vector2 movement = MoveDirection2HVValue(basedOn.position - ColliderComponent.bounds.center);
                            h1AI = movement.x;
                            v1AI = movement.y;
                        }
                        // The chase path is extended to the enemy's position when the enemy is
                        // grounded and has moved more than v from the path's end.
                        if (AIMoveDirective && isOnGround && AIMoveDirective.path.Count > 0 && AIRandomTime <= 0)
                        {
                            if ((AIEnemyObject.objectClass ? AIEnemyObject.objectClass.isOnGround : false) &&
                                Vector3.Distance(AIMoveDirective.path[AIMoveDirective.path.Count - 1], AIEnemyObject.gameObject.transform.position) > v)
                            {
                                AIMoveDirective.path.Add(AIEnemyObject.gameObject.transform.position);
                            }
                        }
                    }
                    if (AIMoveDirective == null && isOnGround)
                    {
                        AIMoveDirective = new MoveDirective();
                        if (Waypoints.GlobalDriver)
                        {
                            Waypoints.GetDirectiveGlobalNonAlloc(AIMoveDirective, transform.position - basedOnSetback,
                                AIEnemyObject.gameObject.transform.position, navigationAreas);
                        }
                        else
                        {
                            if (!currentPath)
                            {
                                AI_FindRandomPath();
                            }
                            if (currentPath)
                            {
                                currentPath.GetDirectiveNonAlloc(AIMoveDirective, transform.position - basedOnSetback,
                                    AIEnemyObject.gameObject.transform.position, navigationAreas);
                            }
                        }
                        AIMoveDirective.associatedTransform = AIEnemyObject.gameObject.transform;
                    }
                    AI_DirectiveHandler();
                }
                if (AIMoveDirective != null)
                {
                    if (AIMoveDirective.directiveStatus == Waypoints.Directive.DIRECTIVE_STATUS.FAILED || AIMoveDirective.directiveStatus == Waypoints.Directive.DIRECTIVE_STATUS.CALCULATING)
                    {
                        v1AI = 0f;
                        h1AI = 0f;
                        if (AIMoveDirective.directiveStatus == Waypoints.Directive.DIRECTIVE_STATUS.FAILED)
                        {
                            AIEnemyObject = null;
                        }
                    }
                }
            }
        }
        // FLEE runs forward while the enemy is closer than AIOverlapRadius/5 and sidesteps
        // randomly in the later half of the window. The bot aims away from the enemy unless it is
        // more than 100 units off.
        if (AIActionMode == AI_ACTION_MODE.FLEE)
        {
            AIMoveDirective = null;
            if (AIEnemyObject)
            {
                if (Vector3.Distance(transform.position, AIEnemyObject.gameObject.transform.position) < AIOverlapRadius / 5)
                {
                    v1AI = 1f;
                }
                else
                {
                    v1AI = 0f;
                }
                if (Random.Range(0f, 1f) < AILevel / 10f && AIRandomTime <= randomInterval / 2)
                {
                    if (Random.Range(0f, 1f) > 0.5f)
                    {
                        h1AI = 1f;
                    }
                    else
                    {
                        h1AI = -1f;
                    }
                }
                basedOn.position = AIEnemyObject.objectClass.RigidbodyComponent.worldCenterOfMass;
                AIMouseAngle = Quaternion.LookRotation(GetHeadPosition() - basedOn.position);
                if (Vector3.Distance(transform.position, AIEnemyObject.gameObject.transform.position) > 100f)
                {
                    AIMouseAngle = Quaternion.LookRotation(basedOn.position - GetHeadPosition());
                }
            }
            lastWaypoint = null;
        }
        // A jump needs ground contact and either a low obstacle (forward sensor blocked, upper
        // clear) or being stuck at window end. The bot must also be moving at 0.5 or more and
        // aiming within 10 degrees of its target.
        if (isOnGround)
        {
            if ((sensorsGroup && sensorsGroup.forwardSensor ? sensorsGroup.forwardSensor.IsTrigger && !sensorsGroup.upperFwdSensor.IsTrigger : false) || (AIStuck && AIRandomTime <= 0f))
            {
                if (Mathf.Abs(v1) >= 0.5f || Mathf.Abs(h1) >= 0.5f)
                {
                    if (Quaternion.Angle(AIMouseAngle, AICurrentMouseAngle) <= 10f)
                    {
                        j1 = 1f;
                    }
                }
            }
        }
        if (!isOnGround)
        {
            j1 = 0f;
        }
        keyBoard.keyJump = j1;
        float rotationSpeed = 1f;
        if (AILevel > 0)
        {
            rotationSpeed = AILevel;
        }
        // Aim turns 3 × AILevel × deltaTime of the way each frame, using 1 instead when AILevel is
        // 0 or less.
        AICurrentMouseAngle = Quaternion.Slerp(AICurrentMouseAngle, AIMouseAngle, Time.deltaTime * rotationSpeed * 3f);
        basedOn.rotation = AICurrentMouseAngle;
        // The bot is stuck when its horizontal movement since the last physics step is under half
        // of deltaTime × actualV. With actualV 10 and deltaTime 0.02, moving less than 0.1 counts.
        // Jump and landing states never count.
        var actualMove = RigidbodyComponent.position - oldTransformPos;
        var intendedMove = Time.deltaTime * actualV * transform.forward;
        actualMove.y = 0;
        intendedMove.y = 0;
        AIStuck = actualMove.magnitude < intendedMove.magnitude / 2;
        AIStuck &= !(isTagLanding || isTagJumping);
    }
    /// <summary>
    /// Null counts as a different team.
    /// </summary>
    public virtual bool IsSameTeam(BasicTrianga other)
    {
        if (other)
        {
            return IsSameTeam(other.team);
        }
        return false;
    }
    /// <summary>
    /// Objects without a BasicTrianga component count as a different team.
    /// </summary>
    public virtual bool IsSameTeam(GameObject other)
    {
        if (!other)
        {
            return false;
        }
        var otherTrianga = other.GetComponent<BasicTrianga>();
        return IsSameTeam(otherTrianga);
    }
    #endregion AI_Part
    /// <summary>
    /// Leaving contact with the current ground environment's object forgets that environment.
    /// </summary>
    protected virtual void OnCollisionExit(Collision colliInfo)
    {
        Environment checkEnvi = Environment.GetEnvironment(colliInfo.gameObject);
        if (checkEnvi == groundEnvironment)
        {
            groundEnvironment = null;
        }
    }
    /// <summary>
    /// Sends this character's clothes to the player who just connected.
    /// </summary>
    private void OnPlayerConnected(NetworkPlayer player)
    {
        UpdateClothes(player);
    }
    public void DestroyFakeBasedOn()
    {
        if (fakeBasedOn)
        {
            Destroy(fakeBasedOn);
        }
    }
    /// <summary>
    /// Copies the axes and weapon mode into the keyboard snapshot that OnStreamWriting sends.
    /// </summary>
    protected virtual void PlayerKeyboardUpdater()
    {
        keyBoard.keyVertical = v1;
        keyBoard.keyHorizontal = h1;
        keyBoard.weaponMode = weaponMode;
    }
    /// <summary>
    /// Computes weaponTargetPos for a human. The default is the far point at screen center. A ray
    /// hit from basedOn replaces it when the hit is within 20 degrees of the aim from the barrel. A
    /// sphere cast then pulls the point toward the best-aligned opposing target.
    /// </summary>
    protected virtual void Aiming()
    {
        if (accuracyAid < 0)
        {
            accuracyAid = 0f;
        }
        RaycastHit[] hits;
        // Assist radius is accuracyAid/3, or the full accuracyAid while aiming, then scaled by the
        // weapon's accuracyBoost. With accuracyAid 3 and a boost of 1 this is 1 or 3.
        float magnitude = accuracyAid / 3;
        if (Input.GetButton("Fire2") || Input.GetAxis("Fire1") > 0.5f)
        {
            magnitude = accuracyAid * 1;
        }
        if (weapon)
        {
            magnitude *= weapon.accuracyBoost;
        }
        if (!controlledByAI)
        {
            AIEnemyObject = null;
        }
        weaponTargetPos = CameraObserve.ObservingCamera.ScreenToWorldPoint(new Vector3(CameraObserve.ObservingCamera.pixelWidth / 2, CameraObserve.ObservingCamera.pixelHeight / 2, CameraObserve.ObservingCamera.farClipPlane));
        Ray ray;
        if (!basedOn)
        {
            ray = CameraObserve.ObservingCamera.ViewportPointToRay(new Vector3(0.5F, 0.5F, 0));
        }
        else
        {
            ray = new Ray(basedOn.position, basedOn.forward);
        }
        float radius = CameraObserve.ObservingCamera.farClipPlane;
        RaycastHit rayHit;
        if (Physics.Raycast(ray, out rayHit))
        {
            if (rayHit.collider.gameObject != gameObject && rayHit.collider.gameObject != basedOn.gameObject)
            {
                if (Vector3.Angle(rayHit.point - weapon.fireLocation.position, basedOn.forward) < 20)
                {
                    weaponTargetPos = rayHit.point;
                    radius = rayHit.distance;
                }
            }
        }
        // A radius of 0 or less skips assistance and keeps the ray result.
        if (magnitude <= 0f)
        {
            return;
        }
        hits = Physics.SphereCastAll(ray, magnitude, radius);
        float closest = 0f;
        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit hit = hits[i];
            ITargetable iTargetable = (ITargetable)hit.collider.GetComponent(typeof(ITargetable));
            BasicCharacterBase iTargetableChar = null;
            if (iTargetable != null && iTargetable.ImplementedComponent && typeof(BasicCharacterBase).IsAssignableFrom(iTargetable.ImplementedComponent.GetType()))
            {
                if (iTargetable.IsTargetableBy(team))
                    iTargetableChar = (BasicCharacterBase)iTargetable.ImplementedComponent;
            }
            float hitAngle = Vector3.Angle(hit.point - (basedOn ? basedOn.position : transform.position), basedOn ? basedOn.forward : transform.forward);
            // The first hit's angle seeds the comparison, so later hits must be at least as well
            // aligned to win.
            if (closest == 0)
            {
                closest = hitAngle;
            }
            if (hit.collider.gameObject != gameObject)
            {
                if (iTargetableChar && hitAngle <= closest)
                {
                    if (iTargetableChar.getWet01() < 1 && !iTargetableChar.IsSameTeam(team))
                    {
                        if (!basedOn)
                        {
                            weaponTargetPos = CameraObserve.ObservingCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, hit.distance));
                        }
                        else
                        {
                            weaponTargetPos = basedOn.forward * hit.distance + basedOn.position;
                        }
                        // The target must be visible from the barrel, ignoring this character and
                        // the target itself.
                        if (iTargetableChar.getWet01() < 1f
                            && Utils.CanSee(weapon.fireLocation.position, hit.point, gameObject, iTargetableChar.gameObject))
                        {
                            Vector3 predictedPos = iTargetable.nextPossiblePos();
                            // Firing Assistt Start
                            if (weapon && weapon.bullet)
                            {
                                WaterBalloon ballClass = weapon.BulletClass;
                                float estimatedLocationTime = Vector3.Distance(weapon.fireLocation.position, hit.collider.bounds.center) / ballClass.initialVelocity;
                                predictedPos = iTargetable.nextPossiblePos(estimatedLocationTime);
                            }
                            // Firing Assistant End
                            Vector3 aimLinePos;
                            if (basedOn)
                            {
                                aimLinePos = Vector3.Project(predictedPos - basedOn.position, basedOn.forward) + basedOn.position;
                            }
                            else
                            {
                                Transform cameraTransform = CameraObserve.ObservingCamera.transform;
                                aimLinePos = Vector3.Project(predictedPos - cameraTransform.position, cameraTransform.forward) + cameraTransform.position;
                            }
                            // The aim point is the spot on the aim line nearest the prediction,
                            // moved sideways toward it by at most the assist radius. A target 3
                            // units off the line with radius 1 pulls the aim 1 unit.
                            weaponTargetPos = Vector3.MoveTowards(aimLinePos, new Vector3(predictedPos.x, aimLinePos.y, predictedPos.z), magnitude);
                            // A human's assisted target that has an AILevel above 0 is recorded as
                            // AIEnemyObject. Aiming clears it at the start of each call.
                            if (!controlledByAI && iTargetableChar.AILevel > 0)
                            {
                                AIEnemyObject = iTargetableChar.gameObject;
                            }
                            closest = hitAngle;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Keeps the weapon state and the weapon animator layer (index 1) in step with weaponMode. A
    /// weapon is taken in hand halfway through the Switch state, the layer fades in or out, aim
    /// angles are sent, and an empty weapon reloads automatically.
    /// </summary>
    protected virtual void WeaponHandle()
    {
        bool isSwitch = IsAnimationTag(1, "Switch");
        float weaponLayerWeight = CharacterAnimator.GetLayerWeight(1);
        AnimatorStateInfo weaponLayerStateInfo = CharacterAnimator.GetCurrentAnimatorStateInfo(1);
        if (CharacterAnimator.layerCount > 1)
        {
            CharacterAnimator.SetInteger(anim_weapon, weaponMode);
        }
        if (weaponMode > 0 && getWet01() < 1)
        {
            if (weapon == null)
            {
                CharacterAnimator.SetBool(anim_switch, true);
                CharacterAnimator.SetBool(anim_reload, false);
                // Only the fractional part of normalizedTime counts, so a looping state at 2.6
                // reads 0.6 and the weapon is equipped.
                float switchProgress = weaponLayerStateInfo.normalizedTime - (int)weaponLayerStateInfo.normalizedTime;
                if (isSwitch && switchProgress >= 0.5f)
                {
                    bored = 0;
                    // If the slot cannot be equipped, the character goes unarmed.
                    if (!SwitchWeapon(weaponMode - 1))
                    {
                        weaponMode = 0;
                    }
                }
            }
            CharacterAnimator.SetLayerWeight(1, Mathf.Lerp(weaponLayerWeight, 1f, 10f * Time.deltaTime));
            if (basedOn && Time.timeScale > 0)
            {
                // Aim pitch and yaw for the animator: level aim gives 0, straight up gives -90 for
                // the vertical angle.
                CharacterAnimator.SetFloat(anim_vAngle, Vector3.Angle(Vector3.up, basedOn.forward) - 90);
                CharacterAnimator.SetFloat(anim_hAngle, Vector3.Angle(basedOn.right, transform.forward) - 90);
            }
            if (CharacterAnimator.layerCount > 1)
            {
                if (isSwitch && !CharacterAnimator.IsInTransition(1))
                {
                    CharacterAnimator.SetBool(anim_switch, false);
                }
            }
            if (weapon)
            {
                // The bolt animation runs while the weapon is heated and not reloading, if it is
                // bolt action or its magazine is full.
                CharacterAnimator.SetBool(anim_bolt, weapon.isHeated() & !weapon.isReloading() & (weapon.weaponType == Weapon.WeaponType.BOLT_ACTION || weapon.percentAmmo() == 1f));
                CharacterAnimator.SetBool(anim_reload, weapon.isReloading());
                if (weapon.getAmmoCount() <= 0 && !IsAnimationTag(1, "Reload") && !isSwitch)
                {
                    weapon.reload(leftHand);
                }
            }
        }
        else if (getWet01() < 1f)
        {
            if (weapon)
            {
                SwitchWeapon(-1);
                CharacterAnimator.SetBool(anim_switch, true);
            }
            if (CharacterAnimator.layerCount > 1)
            {
                CharacterAnimator.SetLayerWeight(1, Mathf.Lerp(weaponLayerWeight, 0f, 10f * Time.deltaTime));
            }
            if (basedOn != null)
            {
                CharacterAnimator.SetFloat(anim_vAngle, 0f);
                CharacterAnimator.SetFloat(anim_hAngle, 0f);
            }
        }
    }
    /// <summary>
    /// Humans read input only when this machine owns them or no network session is running. Bots
    /// run AI only when owned or without a network view. The owner then packs the axes for sending.
    /// </summary>
    protected virtual void InputHandle()
    {
        if (getWet01() < 1f)
        {
            if (!controlledByAI)
            {
                if ((NetworkViewComponent && (Network.isClient || Network.isServer)) ? NetworkViewComponent.isMine : true)
                {
                    GetKeyBoard();
                }
            }
            else
            {
                if (NetworkViewComponent ? NetworkViewComponent.isMine : true)
                {
                    AI();
                }
            }
        }
        if (NetworkViewComponent && NetworkViewComponent.isMine)
        {
            PlayerKeyboardUpdater();
        }
    }
    /// <summary>
    /// Mean of the two values, or 1 when both are 0. With 0.6 and 0.2 it returns 0.4.
    /// </summary>
    protected float VerticalPerHorizontal(float vertical, float horizontal)
    {
        if (vertical == 0f && horizontal == 0f)
        {
            return 1f;
        }
        return ((vertical + horizontal) / 2f);
    }
    /// <summary>
    /// Turns the input axes into rigidbody velocity and facing for the owning machine. Remote
    /// copies only take the packet velocity.
    /// </summary>
    protected virtual void Movement()
    {
        if (!NetworkViewComponent.isMine)
        {
            RigidbodyComponent.velocity = dataPack.velocity;
            return;
        }
        if (v1 != 0f || h1 != 0)
        {
            bored = Mathf.Clamp(bored, 0f, boredTime / 2f);
        }
        // Backward input is capped at half of forward, and strafing while backing at half as well,
        // all scaled by movementRestrict. With a restriction of 0.4, v1 stays within -0.2..0.4.
        v1 = Mathf.Clamp(v1, -.5f * Mathf.Abs(movementRestrict), 1 * Mathf.Abs(movementRestrict));
        if (v1 < 0)
        {
            h1 = Mathf.Clamp(h1, -.5f * Mathf.Abs(movementRestrict), .5f * Mathf.Abs(movementRestrict));
        }
        else
        {
            h1 = Mathf.Clamp(h1, -1f * Mathf.Abs(movementRestrict), 1f * Mathf.Abs(movementRestrict));
        }
        actualJ = 0f;
        actualH = h * h1;
        actualV = v * v1;
        // Control applies only outside jump and landing states and while not soaked. Otherwise
        // actualJ stays 0 and the facing is not updated.
        if (!isTagJumping && !isTagLanding && getWet01() < 1f)
        {
            bored = Mathf.Clamp(bored + Time.deltaTime, 0f, boredTime);
            if (!slippery)
            {
                actualJ = jumpForce * j1;
            }
            if (!basedOn)
            {
                if (NetworkViewComponent)
                {
                    if (NetworkViewComponent.isMine)
                    {
                        transform.Rotate(new Vector3(0f, actualH, 0));
                    }
                }
                else
                {
                    if (controlledByAI)
                    {
                        transform.Rotate(new Vector3(0f, actualH, 0));
                    }
                }
            }
            else
            {
                if (h1 != 0 && v1 >= 0)
                {
                    // When strafing while moving forward, speed comes from the larger axis. v1 0.3
                    // with h1 0.8 gives v × 0.8.
                    actualV = v * Mathf.Max(Mathf.Abs(v1), Mathf.Abs(h1));
                }
                if (isOnGround)
                {
                    // Adds or removes basedOn.up to tip the aim direction back toward horizontal,
                    // so a steeply pitched camera still gives a forward walking direction.
                    Vector3 calcForward = (basedOn.forward + (Vector3.Angle(basedOn.forward, Vector3.up) >= 90 ? basedOn.up : -basedOn.up));
                    if (v1 == 0f && h1 == 0f)
                    {
                        // When idle, the facing target collapses to zero unless armed, because
                        // Clamp01(weaponMode) is 1 for any slot. An armed idle character therefore
                        // keeps turning to the aim.
                        calcForward *= Mathf.Clamp01(weaponMode);
                    }
                    else
                    {
                        if (v1 >= 0)
                        {
                            calcForward = calcForward.normalized * Mathf.Abs(v1);
                            calcForward += basedOn.right * h1;
                        }
                        else
                        {
                            // When moving backwards, the strafe term is subtracted instead of
                            // added.
                            calcForward = calcForward.normalized * Mathf.Max(Mathf.Abs(v1), -Mathf.Abs(h1));
                            calcForward -= basedOn.right * h1;
                        }
                    }
                    if (calcForward.magnitude == 0f)
                    {
                        calcForward = transform.forward;
                    }
                    calcForward = Vector3.ProjectOnPlane(calcForward.normalized, Vector3.up).normalized;
                    if (v1 == 0f && h1 == 0f)
                    {
                        // An armed, idle character turning more than 2 degrees plays a slight
                        // backward step (speed -0.2).
                        if (Vector3.Angle(calcForward, transform.forward) > 2f && weaponMode != 0)
                        {
                            bored = Mathf.Clamp(bored, 0f, boredTime / 2f);
                            animParamsValue.speed = Mathf.Lerp(animParamsValue.speed, -0.2f, 5f * Time.deltaTime);
                        }
                        else
                        {
                            animParamsValue.speed = Mathf.Lerp(animParamsValue.speed, 0f, 5f * Time.deltaTime);
                        }
                    }
                    if (calcForward.magnitude > 0f)
                    {
                        Quaternion toRotation = Quaternion.LookRotation(calcForward);
                        // The body slerps toward the target at h × deltaTime, but snaps straight
                        // to it while the jump axis is at 0.1 or more.
                        if (j1 < 0.1f)
                        {
                            RigidbodyComponent.rotation = Quaternion.Slerp(RigidbodyComponent.rotation, toRotation, h * Time.deltaTime);
                        }
                        else
                        {
                            RigidbodyComponent.rotation = toRotation;
                        }
                        // Turns sharper than 30 degrees brake forward speed.
                        if (Quaternion.Angle(RigidbodyComponent.rotation, toRotation) > 30f)
                        {
                            actualV = Mathf.Lerp(actualV, 0f, 5f * Time.deltaTime);
                        }
                    }
                    // Turn parameter is the signed angle divided by 30, negative toward the left.
                    // A 45 degree turn left gives -1.5.
                    float angleVAnim = Vector3.Angle(transform.forward, calcForward) *
                        (Vector3.Angle(transform.right, calcForward) >= 90 ? -1 : 1) / 30f;
                    animParamsValue.turn = Mathf.Lerp(animParamsValue.turn, angleVAnim, 3f * Time.deltaTime);
                }
                else
                {
                    bored = 0;
                    animParamsValue.turn = Mathf.Lerp(animParamsValue.turn, 0f, h * Time.deltaTime);
                }
            }
        }
        if (isTagLanding)
        {
            actualH = 0;
            actualV = 0;
            actualJ = 0;
        }
        #region Weapon Weight
        if (weapon)
        {
            // Weight above the resistance slows forward speed by that many percent. Weight 30
            // against resistance 10 turns 10 into 8.
            float weight = weapon.weight - weightResistant;
            if (weight > 0f)
            {
                float speedMagnitude = Mathf.Abs(actualV);
                speedMagnitude -= speedMagnitude * weight / 100;
                actualV = (actualV < 0f ? -1 : 1) * speedMagnitude;
            }
        }
        #endregion end of Weapon Weight
        if (isOnGround)
        {
            environmentVelocity = new Vector3() { };
            // Standing on a rigidbody picks up that body's velocity, so the character rides moving
            // platforms.
            if (sensorsGroup)
            {
                if (sensorsGroup.groundSensor.OtherCollider ? sensorsGroup.groundSensor.OtherCollider.attachedRigidbody : false)
                {
                    environmentVelocity = sensorsGroup.groundSensor.OtherCollider.attachedRigidbody.velocity;
                }
            }
            if (actualV != 0f && !isTagLanding && !isTagJumping)
            {
                Vector3 combinedVelocity;
                combinedVelocity = new Vector3() { };
                combinedVelocity = transform.forward * actualV + transform.up * actualJ;
                if (IsImmobilized || actualJ == 0)
                {
                    // Without a jump, vertical velocity is kept but capped at 10 upward. Downward
                    // speed passes through.
                    combinedVelocity.y = Mathf.Clamp(RigidbodyComponent.velocity.y, -Mathf.Abs(RigidbodyComponent.velocity.y), 10f);
                }
                if (!slippery)
                {
                    if (combinedVelocity.magnitude > 0f)
                    {
                        RigidbodyComponent.velocity = combinedVelocity;
                    }
                }
                else
                {
                    // While slippery, the horizontal velocity captured at the hit is reused and
                    // only the vertical part follows the new value.
                    slipperyVelocity.y = combinedVelocity.y;
                    RigidbodyComponent.velocity = slipperyVelocity;
                }
                RigidbodyComponent.velocity += environmentVelocity;
            }
            else
            {
                // Idle on the ground, the platform velocity plus the current fall or rise plus any
                // jump becomes the new velocity.
                if (actualJ == 0)
                {
                    environmentVelocity.y += RigidbodyComponent.velocity.y;
                }
                RigidbodyComponent.velocity = environmentVelocity + transform.up * actualJ;

            }
        }
        else
        {
            if (getWet01() < 1f)
            {

                // In the air only a small push is added: actualV/5 × deltaTime per step, 0.04 at
                // actualV 10 and deltaTime 0.02.
                RigidbodyComponent.AddForce(transform.forward * actualV / 5f * Time.deltaTime, ForceMode.VelocityChange);
                // A partial jump press (0 to 0.5) caps upward speed at 10.
                if (j1 <= .5f && j1 > 0 && !slippery)
                {
                    Vector3 vel = RigidbodyComponent.velocity;
                    vel.y = Mathf.Clamp(RigidbodyComponent.velocity.y, float.NegativeInfinity, 10);
                    RigidbodyComponent.velocity = vel;
                }

            }
        }
        if (movingMaterial && staticMaterial)
        {
            // The moving material is used while there is input, a jump state or slipperiness,
            // except during landing. Otherwise the static material applies.
            if (((Mathf.Abs(v1) != 0) || (Mathf.Abs(h1) != 0) || (Mathf.Abs(j1) != 0) || isTagJumping) && !isTagLanding || slippery)
            {
                ColliderComponent.material = movingMaterial;
            }
            else
            {
                ColliderComponent.material = staticMaterial;
            }
        }
    }
    /// <summary>
    /// Plays a footstep only for input of at least 0.5 and when actually moving at half speed or
    /// more. With more than two clips the feet alternate halves: six clips give indices 0–2 for one
    /// foot and 2–4 for the other.
    /// </summary>
    protected override void PlayRunSound(float volumeScale)
    {
        if (v1 == 0f && h1 == 0f)
        {
            return;
        }
        if (Mathf.Max(Mathf.Abs(v1), Mathf.Abs(h1)) < 0.5f || TravellingRatio < 0.5f)
        {
            return;
        }
        isRightFoot = !isRightFoot;
        if (volumeScale <= 0f)
        {
            volumeScale = 1f;
        }
        AudioClip stepSound = null;
        List<AudioClip> arrayOfSounds = new List<AudioClip>();
        if (AudioPlaybackManager.IsPlayable(audioSource))
        {
            if (groundEnvironment)
            {
                // The environment's sounds at this spot, with gaps filled from the default set.
                // Their volume scales the step.
                EnvironmentSounds mEnvSounds = EnvironmentSounds.ReplaceSounds(groundEnvironment.GetSoundAt(transform.position), defaultMovementSounds);
                volumeScale *= mEnvSounds.overridedVolume;
                if (mEnvSounds.runSounds.Count > 2)
                {
                    arrayOfSounds = mEnvSounds.runSounds.GetRange(isRightFoot ? 0 : mEnvSounds.runSounds.Count / 2 - 1, mEnvSounds.runSounds.Count / 2);
                }
                else
                {
                    arrayOfSounds.AddRange(mEnvSounds.runSounds);
                }
            }
            else
            {
                volumeScale *= defaultMovementSounds.overridedVolume;
                if (defaultMovementSounds.runSounds.Count > 2)
                {
                    arrayOfSounds = defaultMovementSounds.runSounds.GetRange(isRightFoot ? 0 : defaultMovementSounds.runSounds.Count / 2 - 1, defaultMovementSounds.runSounds.Count / 2);
                }
                else
                {
                    arrayOfSounds.AddRange(defaultMovementSounds.runSounds);
                }
            }
            stepSound = EnvironmentSounds.GetRandomClipFromList(arrayOfSounds);
        }
        if (stepSound)
        {
            audioSource.PlayOneShot(stepSound, volumeScale);
        }
    }
    /// <summary>
    /// Same alternating-foot choice as PlayRunSound, but with no speed threshold and from the walk
    /// lists. A list of two or fewer walk clips takes the run clips.
    /// </summary>
    protected override void PlayWalkSound(float volumeScale)
    {
        if (v1 == 0f && h1 == 0f)
        {
            return;
        }
        isRightFoot = !isRightFoot;
        if (volumeScale <= 0f)
        {
            volumeScale = 1f;
        }
        AudioClip stepSound = null;
        List<AudioClip> arrayOfSounds = new List<AudioClip>();
        if (AudioPlaybackManager.IsPlayable(audioSource))
        {
            if (groundEnvironment)
            {
                EnvironmentSounds mEnvSounds = EnvironmentSounds.ReplaceSounds(groundEnvironment.GetSoundAt(transform.position), defaultMovementSounds);
                volumeScale *= Mathf.Clamp(mEnvSounds.overridedVolume, 0, float.PositiveInfinity);
                if (mEnvSounds.walkSounds.Count > 2)
                {
                    arrayOfSounds = mEnvSounds.walkSounds.GetRange(isRightFoot ? 0 : mEnvSounds.walkSounds.Count / 2 - 1, mEnvSounds.walkSounds.Count / 2);
                }
                else
                {
                    arrayOfSounds.AddRange(mEnvSounds.runSounds);
                }
            }
            else
            {
                volumeScale *= Mathf.Clamp(defaultMovementSounds.overridedVolume, 0, float.PositiveInfinity);
                if (defaultMovementSounds.walkSounds.Count > 2)
                {
                    arrayOfSounds = defaultMovementSounds.walkSounds.GetRange(isRightFoot ? 0 : defaultMovementSounds.walkSounds.Count / 2 - 1, defaultMovementSounds.walkSounds.Count / 2);
                }
                else
                {
                    arrayOfSounds.AddRange(defaultMovementSounds.runSounds);
                }
            }
            stepSound = EnvironmentSounds.GetRandomClipFromList(arrayOfSounds);
        }
        if (stepSound)
        {
            audioSource.PlayOneShot(stepSound, volumeScale);
        }
    }
    /// <summary>
    /// Weapon handling sounds only play while the weapon layer is mostly blended in (weight 0.5 or
    /// more).
    /// </summary>
    protected override void PlayWeaponSoundBolt()
    {
        if (weapon && CharacterAnimator.GetLayerWeight(1) >= 0.5f)
        {
            weapon.PlaySoundBolt();
        }
    }
    protected override void PlayWeaponSoundBoltBack()
    {
        if (weapon && CharacterAnimator.GetLayerWeight(1) >= 0.5f)
        {
            weapon.PlaySoundBoltBack();
        }
    }
    protected override void PlayWeaponSoundReload()
    {
        if (weapon && CharacterAnimator.GetLayerWeight(1) >= 0.5f)
        {
            weapon.PlaySoundReload();
        }
    }
    /// <summary>
    /// Pitch follows timeScale so slowed or paused time changes the sound. Audio is fully 3D and
    /// volume comes from the game settings.
    /// </summary>
    protected virtual void AudioHandler()
    {
        if (audioSource)
        {
            audioSource.pitch = Time.timeScale;
            audioSource.spatialBlend = 1f;
            audioSource.volume = GameSettings.Instance.audioSettings.soundVolume;
        }
    }
    /// <summary>
    /// Unity calls this during the IK pass, where SetLookAtPosition and SetLookAtWeight must be
    /// issued, so head control runs here.
    /// </summary>
    protected virtual void OnAnimatorIK(int layerIndex)
    {
        HeadControl();
    }
    /// <summary>
    /// Turns the head toward lookAt in one of three ways: rotating the bone directly, driving head
    /// angle parameters for an animator layer, or setting IK look-at. Remote copies use the
    /// direction received in dataPack.
    /// </summary>
    protected virtual void HeadControl()
    {
        if (!lookAt)
        {
            lookAt = basedOn;
        }
        // An attacking, dry AI always looks along its aim.
        if (AIActionMode == AI_ACTION_MODE.ATTACK && getWet01() < 1)
        {
            lookAt = basedOn;
        }
        var mainLookAtDirection = dataPack.lookAtDirection;
        bool isLocal = NetworkViewComponent ? NetworkViewComponent.isMine : true;
        switch (headControlMode)
        {
            case HeadControlMode.SelfImplement:
                // Manual mode turns the head bone toward the target only when it is within 90
                // degrees, and not during wet, landing, reload or left-hand states unless soaked.
                // The quaternion's local x and y components are clamped to ±0.4.
                if (herHead != null && lookAt != null && !IsAnimationTag("Wet", "Landing"))
                {
                    var targetAngle = Quaternion.LookRotation((lookAt.position - (herHead.position)), transform.right);
                    bool headTurned = false;
                    if (Quaternion.Angle(herHead.rotation, targetAngle) <= 90f)
                    {
                        if ((!IsAnimationTag("Reload") && !IsAnimationTag("LeftHand")) || getWet01() >= 1)
                        {
                            herHead.rotation = curAng;
                            tempAng = Quaternion.Lerp(herHead.rotation, targetAngle, 2f * Time.deltaTime);
                            herHead.eulerAngles = new Vector3(tempAng.eulerAngles.x, tempAng.eulerAngles.y, CharacterAnimator.GetBoneTransform(HumanBodyBones.Neck).rotation.eulerAngles.z);
                            herHead.localRotation = new Quaternion(Mathf.Clamp(herHead.localRotation.x, -0.4f, 0.4f),
                                Mathf.Clamp(herHead.localRotation.y, -0.4f, 0.4f),
                                herHead.localRotation.z,
                                herHead.localRotation.w);
                            curAng = herHead.rotation;
                            lockedHead = false;
                            headTurned = true;
                        }
                    }
                    // When the head was not turned this frame and the bone is near (under 10
                    // degrees) or far (over 60 degrees) from the remembered angle, the head locks
                    // to the animation.
                    if (!headTurned && (Quaternion.Angle(herHead.rotation, curAng) < 10f || Quaternion.Angle(herHead.rotation, curAng) > 60f))
                    {
                        lockedHead = true;
                        curAng = herHead.rotation;
                    }
                    if (!lockedHead)
                    {
                        herHead.rotation = Quaternion.Lerp(curAng, herHead.rotation, 2f * Time.deltaTime);
                        curAng = herHead.rotation;
                    }
                }
                break;
            case HeadControlMode.AnimatorLayer:
                // Layer mode converts the look direction into vertical and horizontal angles
                // against the neck axes. The layer fades out during wet, landing, bolt or reload
                // states, or while a bolt-action weapon is heated.
                bool waterHitCondition = IsAnimationTag(new string[] { "Wet", "Landing", "Bolt", "Reload" });
                float currentLayerWeight = CharacterAnimator.GetLayerWeight(headLayerIndex);
                float headVert = animParamsValue.headVertical;
                float headHori = animParamsValue.headHorizontal;
                if (herHead)
                {
                    if (!neck)
                    {
                        neck = CharacterAnimator.GetBoneTransform(HumanBodyBones.Neck);
                    }
                    if (neck)
                    {
                        if (isLocal)
                        {
                            Quaternion angle = lookAt ? Quaternion.LookRotation(lookAt.position - herHead.position, transform.right) : herHead.rotation;
                            if (lookAt)
                            {
                                mainLookAtDirection = (lookAt.position - herHead.position);
                            }
                            if (getWet01() < 1 && basedOn && lookAt == basedOn)
                            {
                                // The head falls back to the aim direction when the target is more
                                // than 80 degrees off, or for an armed AI.
                                if ((Quaternion.Angle(herHead.rotation, angle) > 80f && basedOn == lookAt) || (controlledByAI && weaponMode != 0))
                                {
                                    mainLookAtDirection = basedOn.forward;
                                }
                            }
                        }
                        // A direction at right angles to neck.up gives 0 horizontally. Vertical is
                        // measured from 110 degrees off neck.right, and both ease at 3 ×
                        // deltaTime.
                        headVert = Mathf.Lerp(headVert, -((Vector3.Angle(neck.right, mainLookAtDirection)) - 110), 3f * Time.deltaTime);
                        headHori = Mathf.Lerp(headHori, ((Vector3.Angle(neck.up, mainLookAtDirection)) - 90), 3f * Time.deltaTime);
                    }
                }
                bool weaponHitCondition = weapon != null;
                if (weaponHitCondition)
                {
                    weaponHitCondition = weapon.isHeated() && weapon.weaponType == Weapon.WeaponType.BOLT_ACTION;
                }
                if (!waterHitCondition && !weaponHitCondition)
                {
                    CharacterAnimator.SetLayerWeight(headLayerIndex, Mathf.Lerp(currentLayerWeight, 1f, 2f * Time.deltaTime));
                }
                else
                {
                    CharacterAnimator.SetLayerWeight(headLayerIndex, Mathf.Lerp(currentLayerWeight, 0f, 2f * Time.deltaTime));
                    headVert = Mathf.Lerp(headVert, 0f, 3f * Time.deltaTime);
                    headHori = Mathf.Lerp(headHori, 0f, 3f * Time.deltaTime);
                }
                CharacterAnimator.SetFloat(anim_headAngleVertical, headVert);
                CharacterAnimator.SetFloat(anim_headAngleHorizontal, headHori);
                animParamsValue.headVertical = headVert;
                animParamsValue.headHorizontal = headHori;
                break;
            // IK mode forces the head layer weight to 0 and looks at a point 50 units along a
            // smoothed direction.
            case HeadControlMode.AnimatorLookAt:
                if (headLayerIndex != -1)
                {
                    CharacterAnimator.SetLayerWeight(headLayerIndex, 0f);
                }
                bool waterHitCondition2 = IsAnimationTag(new string[] { "Wet", "Landing", "Bolt", "Reload" });
                if (herHead)
                {
                    if (isLocal)
                    {
                        if (lookAt)
                        {
                            mainLookAtDirection = (lookAt.position - herHead.position);
                        }
                        if (getWet01() < 1 && basedOn && lookAt == basedOn)
                        {
                            if ((Vector3.Angle(transform.forward, mainLookAtDirection) >= 80f && basedOn == lookAt)
                                || ((controlledByAI && weaponMode != 0) || (weaponMode != 0)))
                            {
                                mainLookAtDirection = basedOn.forward;
                            }
                        }
                    }
                    // How far the look direction must still change, as a 0..1 fraction of 60
                    // degrees. A 30 degree jump gives 0.5.
                    var mainLookAtDiffAngle = Mathf.Clamp01(Vector3.Angle(animParamsValue.lookAtDirection, mainLookAtDirection) / 60f);
                    animParamsValue.lookAtDirection = Vector3.Slerp(animParamsValue.lookAtDirection, mainLookAtDirection, 5f * Time.deltaTime);
                    var lookAtPos = (animParamsValue.lookAtDirection * 50) + herHead.transform.position;
                    CharacterAnimator.SetLookAtPosition(lookAtPos);
                    bool weaponHitCondition2 = weapon != null;
                    if (weaponHitCondition2)
                    {
                        weaponHitCondition2 = weapon.isHeated() && weapon.weaponType == Weapon.WeaponType.BOLT_ACTION;
                    }
                    weaponHitCondition2 &= getWet01() < 1;
                    // Reads as (no block and no hot bolt-action weapon) or immobilized, which
                    // makes the weight ease toward 1.
                    if (!waterHitCondition2 && !weaponHitCondition2 || IsImmobilized)
                    {
                        animParamsValue.lookAtWeight = Mathf.Lerp(animParamsValue.lookAtWeight, 1f, 2f * Time.deltaTime);
                    }
                    else
                    {
                        animParamsValue.lookAtWeight = Mathf.Lerp(animParamsValue.lookAtWeight, 0f, 2f * Time.deltaTime);
                    }
                    // Stored value is 0.2 × (1 − TravellingRatio), 0.1 at half speed, or 0 when
                    // blocked or soaked. It is passed as the body weight argument below, while
                    // head weight is fixed at 0.8 and eyes at 0.
                    animParamsValue.headLookAtWeight = Mathf.Lerp(animParamsValue.headLookAtWeight, 0.2f * (1f - TravellingRatio) * (waterHitCondition2 || getWet01() >= 1 ? 0f : 1f), 2f * Time.deltaTime);
                    // Clamp weight is the largest of travel ratio, the pending angle fraction, and
                    // 0.5 (or 1 when blocked or soaked).
                    animParamsValue.clampLookAtWeight = Mathf.Lerp(animParamsValue.clampLookAtWeight, Mathf.Max(new float[] { TravellingRatio, (waterHitCondition2 || getWet01() >= 1 ? 1f : 0.5f), mainLookAtDiffAngle }), 2f * Time.deltaTime);
                    CharacterAnimator.SetLookAtWeight(animParamsValue.lookAtWeight, animParamsValue.headLookAtWeight, 0.8f, 0f, animParamsValue.clampLookAtWeight);
                }
                break;
        }
    }
    protected virtual void Misc()
    {
        // Sends the idle fraction to the animator, guarding against a boredTime of 0 or less.
        CharacterAnimator.SetFloat(anim_boredTime, boredTime > 0 ? bored / boredTime : 0);
        FacialControl();
    }
    /// <summary>
    /// Runs synchronously: it reloads the enemy, ally and follow seen flags from the dictionary and
    /// sets each to false when its target is missing.
    /// </summary>
    private void SeenCoroutine()
    {
        if (AIEnemyObject)
        {
            dictionarySeenState.TryGetValue(AIEnemyObject, out seenState.enemy);
        }
        else
        {
            seenState.enemy = false;
        }
        if (AIAllyObject)
        {
            dictionarySeenState.TryGetValue(AIAllyObject, out seenState.ally);
        }
        else
        {
            seenState.ally = false;
        }
        if (AIFollowingObject)
        {
            dictionarySeenState.TryGetValue(AIFollowingObject, out seenState.follow);
        }
        else
        {
            seenState.follow = false;
        }
        seenState.finished = true;
    }
    /// <summary>
    /// Moves the body, then sets the speed parameter from TravellingRatio (negative when backing).
    /// The position is stored last so the next step measures only its own movement.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        Movement();
        animParamsValue.speed = Mathf.Lerp(animParamsValue.speed, TravellingRatio * (v1 >= 0f ? 1f : -1f), 10f * Time.deltaTime);
        if (oldTransformPos != RigidbodyComponent.position)
        {
            oldTransformPos = RigidbodyComponent.position;
        }
    }
    /// <summary>
    /// Per-frame update: animator state, restrictions and timers, wetness, then weapons, audio and
    /// input, then ground detection and the animator parameters that depend on it.
    /// </summary>
    protected virtual void Update()
    {
        UpdateAnimatorState();
        movementRestrict = Mathf.Lerp(movementRestrict, 1f, Time.deltaTime);
        if (movementRestrict >= 0.95f)
        {
            movementRestrict = 1f;
        }
        invulnerabilityTime = Mathf.Max(invulnerabilityTime - Time.deltaTime, 0f);
        if (waterLeaking)
        {
            var mEmission = waterLeaking.emission;
            mEmission.enabled = !IsImmobilized && wet > 0f;
            waterLeaking.loop = true;
        }
        if (shieldCircle)
        {
            shieldCircle.enableEmission = IsInvulnerable;
        }
        if (!controlledByAI || !NetworkViewComponent.isMine)
        {
            if (fakeBasedOn)
            {
                Destroy(fakeBasedOn);
            }
            h1AI = 0f;
            v1AI = 0f;
        }
        if (wetMax != 0f)
        {
            CharacterAnimator.SetFloat(anim_wet, getWet01());
        }
        // While not soaked, both wetness parts dry at the rate from recoveryRate and movement, and
        // are set to 0 once they go negative. A wet of 45 drying at 30 per second clears in 1.5 s.
        if (wet + environmentWet < wetMax)
        {
            float dryingRate = Mathf.Max(Mathf.Clamp01(TravellingRatio), .3f) * recoveryRate;
            if (wet > 0f)
            {
                wet -= dryingRate * Time.deltaTime;
            }
            else
            {
                wet = 0f;
            }
            if (environmentWet > 0)
            {
                environmentWet -= dryingRate * Time.deltaTime;
            }
            else
            {
                environmentWet = 0f;
            }
            IsImmobilized = false;
        }
        else
        {
            if (wetMax != 0)
            {
                // When soaked, input is blocked each frame and the weapon layer fades out.
                v1 = 0f;
                h1 = 0f;
                this.keyBoard = new KeyBoard();
                CharacterAnimator.SetLayerWeight(1, Mathf.Lerp(CharacterAnimator.GetLayerWeight(1), 0f, 5f * Time.deltaTime));
                // The held weapon drops once: it is unparented, physics is turned on and it is
                // tossed with the body's velocity plus up to ±25 units per second sideways and
                // forward.
                if (weapon && getWet01() >= 1 && weapon.transform.parent)
                {
                    weapon.transform.SetParent(null);
                    weapon.RigidbodyComponent.isKinematic = false;
                    if (weapon.RigidbodyComponent.interpolation != RigidbodyInterpolation.Interpolate)
                    {
                        weapon.RigidbodyComponent.interpolation = RigidbodyInterpolation.Interpolate;
                    }
                    weapon.RigidbodyComponent.velocity = RigidbodyComponent.velocity
                        + transform.right * 50f * (UnityEngine.Random.Range(0f, 1f) - 0.5f)
                        + transform.forward * 50f * (UnityEngine.Random.Range(0f, 1f) - 0.5f);
                    weapon.RigidbodyComponent.AddRelativeTorque(Vector3.one * UnityEngine.Random.Range(0f, 1f));
                    weapon.ColliderComponent.enabled = true;
                }
                // In the Wet state, wetness is pinned at wetMax with no environment part, and the
                // parameter is held at 1.
                if (IsAnimationTag(0, "Wet"))
                {
                    wet = wetMax;
                    environmentWet = 0;
                    if (CharacterAnimator.GetFloat(anim_wet) > 1f)
                    {
                        CharacterAnimator.SetFloat(anim_wet, 1f);
                    }
                }
                if (IsAnimationTag(0, "Reset"))
                {
                    IsImmobilized = true;
                }
                // Outside the Wet and Reset states a soaked character's wet parameter is set to 2,
                // above the 0..1 range.
                if (!IsAnimationTag(0, "Wet", "Reset"))
                {
                    CharacterAnimator.SetFloat(anim_wet, 2f);
                }
                // Offline the reset countdown runs down here. Online it mirrors the viewer's
                // respawn time.
                if (!NetViewer)
                {
                    if (resetCountdown > 0)
                        resetCountdown -= Time.deltaTime;
                }
                else if (NetViewer)
                {
                    resetCountdown = NetViewer.RespawnTime;
                }
            }
            // A soaked character on the ground has its movement speeds zeroed.
            if (isOnGround)
            {
                actualV = 0;
                actualH = 0;
            }
        }
        WeaponHandle();
        AudioHandler();
        InputHandle();
        CharacterAnimator.SetFloat(anim_speed, animParamsValue.speed);
        CharacterAnimator.SetFloat(anim_turn, animParamsValue.turn);
        isTagJumping = IsAnimationTag(0, "Jumping");
        isTagLanding = IsAnimationTag(0, "Landing");
        if (sensorsGroup == null)
        {
            // Without sensors, ground is found by a sphere cast down from the collider center
            // reaching half the height plus 1.
            isOnGround = Physics.SphereCast(new Ray(ColliderComponent.bounds.center, -transform.up), ColliderComponent.bounds.extents.x, ColliderComponent.bounds.extents.y + 1f);
        }
        else
        {
            isOnGround = sensorsGroup.groundSensor.IsTrigger;
            if (sensorsGroup.groundSensor.OtherCollider)
            {
                var newEnvironment = Environment.GetEnvironment(sensorsGroup.groundSensor.OtherCollider.gameObject);
                if (newEnvironment)
                {
                    // A new ground environment replaces the old one only at equal or higher
                    // priority. Ground without an Environment clears it.
                    if (!groundEnvironment || (groundEnvironment.priority <= newEnvironment.priority))
                    {
                        groundEnvironment = newEnvironment;
                    }
                }
                else
                {
                    if (groundEnvironment)
                    {
                        groundEnvironment = null;
                    }
                }
            }
        }
        Misc();
        if (isOnGround)
        {
            CharacterAnimator.SetFloat(anim_vertical, 0f);
        }
        else
        {
            CharacterAnimator.SetFloat(anim_vertical, RigidbodyComponent.velocity.y);
        }
        CharacterAnimator.SetBool(anim_touch, isOnGround);
    }
    public float getWetOnly()
    {
        return wet;
    }
    public float getTotalWetRaw()
    {
        return wet + environmentWet;
    }
    /// <summary>
    /// Total wetness over wetMax. Wet 30 plus environment 20 against 100 gives 0.5, and values
    /// above 1 are possible. Returns 0 when total or wetMax is 0 or less.
    /// </summary>
    public override float getWet01()
    {
        float total = getTotalWetRaw();
        if (total <= 0f)
        {
            return 0f;
        }
        else
        {
            if (wetMax > 0f)
            {
                return (total / wetMax);
            }
            else
            {
                return 0;
            }
        }
    }
    public float getTotalWetPercentage()
    {
        return getWet01() * 100f;
    }
    /// <summary>
    /// This class has no formation, so every LeaveFormation check on it finds null and does
    /// nothing.
    /// </summary>
    public Formation GetFormation()
    {
        return null;
    }
    /// <summary>
    /// Falls back to the top of the collider, then to the root position.
    /// </summary>
    public Vector3 GetHeadPosition()
    {
        if (herHead != null)
        {
            return herHead.position;
        }
        if (ColliderComponent)
        {
            return ColliderComponent.bounds.center + ColliderComponent.bounds.extents.y * transform.up;
        }
        return transform.position;
    }
    /// <summary>
    /// Remote copies without basedOn report the direction received in the latest packet.
    /// </summary>
    public Vector3 GetLookAtDirection()
    {
        return basedOn ? basedOn.forward : dataPack.lookAtDirection;
    }
    /// <summary>
    /// Adopts an environment of equal or higher priority. While not soaked, environment wetness
    /// becomes its share of wetMax (0.3 of 100 gives 30). movementRestrict steps toward 1 minus its
    /// restriction, so a restriction of 0.6 aims for 0.4.
    /// </summary>
    private void ApplyEnvironmentSound(Environment envi)
    {
        if (!groundEnvironment || groundEnvironment.priority <= envi.priority)
        {
            groundEnvironment = envi;
            if (getWet01() < 1f)
            {
                environmentWet = wetMax * groundEnvironment.wetPercent;
            }
            movementRestrict = Mathf.Lerp(movementRestrict, Mathf.Clamp01(1f - groundEnvironment.movementRestrict), 5f * Time.deltaTime);
        }
    }
    /// <summary>
    /// Dropping the current ground environment also resets highestEnvironmentSurface.
    /// </summary>
    private void DestroyEnvironmentSound(Environment envi)
    {
        if (groundEnvironment == envi)
        {
            groundEnvironment = null;
            highestEnvironmentSurface = float.NegativeInfinity;
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (fakeBasedOn)
        {
            Destroy(fakeBasedOn);
        }
        #region RPCManager
        if (NetworkViewComponent)
        {
            Network.RemoveRPCs(NetworkViewComponent.viewID);
        }
        #endregion
        foreach (Weapon w in listWeapons)
        {
            if (w)
            {
                Destroy(w.gameObject);
            }
        }
    }
    #endregion Actual Actions
    #endregion Methods
    /// <summary>
    /// The ITargetable member forwards to the class's own nextPossiblePos(float) overload.
    /// </summary>
    Vector3 ITargetable.nextPossiblePos(float bulletTime)
    {
        return nextPossiblePos(bulletTime);
    }
}
