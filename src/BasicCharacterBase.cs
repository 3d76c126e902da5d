/*
 * Base character component that holds team, AI settings, wetness fields, weapon state, a player
 * record and a per-object seen map, plus a static list of active characters with query helpers.
 * Characters join that list through RegisterCharacter, which fires onCharAdded, and leave it
 * through UnregisterCharacter, which OnDestroy calls and which fires onCharRemoved. Start fires
 * onCharCreated, and a team change fires onCharSwitchTeam. Many members are empty virtual hooks
 * for subclasses. OnSerializeNetworkView routes to the reading or writing hook, and an RPC parses
 * a space-separated string into the record.
 */
using System;
using System.Collections.Generic;
using CSharpExtension;
using UnityEngine;

public class BasicCharacterBase : BSObjectBehaviour
{
    public CharacterData characterData;

    /// <summary>
    /// Team 0 means no team: IsSameTeam treats it as matching nothing, not even another 0.
    /// </summary>
    [SerializeField]
    private int _team;
    public float AIOverlapRadius = 1000f;

    public bool controlledByAI = false;
    public float wetMax;
    protected float wet;
    protected float environmentWet;
    [SerializeField]
    protected float aiLevel = -1;

    public enum AI_ACTION_MODE { MOVE_POSITION, RANDOM_PATH, FOLLOW, FLEE, ATTACK }
    public AI_ACTION_MODE AIActionMode = AI_ACTION_MODE.RANDOM_PATH;

    protected PlayerRecord record = new PlayerRecord();
    protected string playerName = string.Empty;
    [SerializeField] protected NetPlayerViewer myNetViewer;
    public int lifeCount = 0;
    /// <summary>
    /// Maps another object to whether this character currently sees it. SeenPlayer and UnSeenPlayer
    /// never remove an entry once added; they only flip its value.
    /// </summary>
    protected Dictionary<GameObject, bool> dictionarySeenState = new Dictionary<GameObject, bool>();

    /// <summary>
    /// This list is separate from the per-type registry in BSStandardCharacter and is filled only
    /// through RegisterCharacter.
    /// </summary>
    static CSharpExtension.ListWithEvent<BasicCharacterBase> allActiveCharacter = new CSharpExtension.ListWithEvent<BasicCharacterBase>();

    public int team
    {
        get { return _team; }
        set
        {
            // Assigning the same team is a no-op, so the callback fires only on a real change,
            // after _team already holds the new value.
            if (_team == value)
            {
                return;
            }
            int oldTeam = _team;
            _team = value;
            InvokeOnCharSwitchTeam(this, oldTeam, value);
        }
    }
    protected int weaponMode = 0;
    protected Weapon weapon;
    [Tooltip("The point that the camera will rotate around")]
    public Transform cameraCenter;
    //callback
    public delegate void OnCharacterCreated(BasicCharacterBase character);
    public delegate void OnCharacterAdded(BasicCharacterBase character);
    public delegate void OnCharacterRemoved(BasicCharacterBase character);
    public delegate void OnCharacterSwitchTeam(BasicCharacterBase character, int oldTeam, int newTeam);
    /// <summary>
    /// These callbacks are static, so each subscriber hears about every character, and each one is
    /// checked for null before it is invoked.
    /// </summary>
    public static OnCharacterCreated onCharCreated = null;
    public static OnCharacterAdded onCharAdded = null;
    public static OnCharacterRemoved onCharRemoved = null;
    public static OnCharacterSwitchTeam onCharSwitchTeam = null;

    public virtual float AILevel { get { return aiLevel; } set { aiLevel = value; } }
    public virtual bool IsInvulnerable { get { return false; } }
    public NetPlayerViewer NetViewer
    {
        get { return myNetViewer; }
        set
        {
            // A viewer is accepted only when it is non-null, differs from the current one and
            // already points back at this character through PlayerMainClass; anything else is
            // ignored silently.
            if (value && value != myNetViewer && value.PlayerMainClass == this)
            {
                myNetViewer = value;
            }
        }
    }
    public virtual string PlayerName
    {
        get
        {
            // The viewer's name overwrites the cached playerName on every read.
            if (NetViewer)
            {
                playerName = NetViewer.PlayerName;
            }
            // AI-controlled characters, and characters without a player name, report the object
            // name instead.
            if (string.IsNullOrEmpty(playerName) || controlledByAI)
            {
                return name;
            }
            return playerName;
        }
    }
    public virtual bool IsImmobilized { get { return false; } protected set { } }
    public Weapon[] weaponList
    {
        get
        {
            // Without characterData a new empty array is returned, never null.
            if (characterData)
                return characterData.weaponList;
            return new Weapon[0];
        }
    }

    #region Static query
    public static void InvokeOnCharSwitchTeam(BasicCharacterBase character, int oldTeam, int newTeam)
    {
        if (onCharSwitchTeam != null)
        {
            onCharSwitchTeam(character, oldTeam, newTeam);
        }
    }
    public static void RegisterCharacter(BasicCharacterBase character)
    {
        if (!character)
        {
            return;
        }
        // A null character and duplicates are both ignored, so onCharAdded fires at most once per
        // character however often it is registered.
        if (!allActiveCharacter.Contains(character))
        {
            allActiveCharacter.Add(character);
            if (onCharAdded != null)
            {
                onCharAdded(character);
            }
        }
    }
    public static void UnregisterCharacter(BasicCharacterBase character)
    {
        // Removal runs before the null check, so even a null argument purges entries that compare
        // equal to null. onCharRemoved fires only for a live character.
        allActiveCharacter.RemoveAll(item => item == character);
        if (!character)
        {
            return;
        }
        if (onCharRemoved != null)
        {
            onCharRemoved(character);
        }
    }
    public static BasicCharacterBase[] AllCharacters { get
        {
            // Destroyed entries are purged from the shared list before it is copied.
            allActiveCharacter.RemoveAll((item) => item == null);
            return allActiveCharacter.ToArray(); }
    }
    public static T[] AllCharactersOfType<T>()
    {
        // Matches the exact runtime type only, so subclasses of T are excluded. Unlike
        // AllCharacters, this does not purge destroyed entries first.
        return Array.ConvertAll<BasicCharacterBase, T>(allActiveCharacter.FindAll(item => item.GetType() == typeof(T)).ToArray(), item => ConverToType<T>(item));
    }
    public static T[] AllCharactersOfType<T>(int teamChosen)
    {
        return Array.ConvertAll<BasicCharacterBase, T>(allActiveCharacter.FindAll(item => item.GetType() == typeof(T) && item.IsSameTeam(teamChosen)).ToArray(), item => ConverToType<T>(item));
    }
    public static GameObject[] AllCharacterObjects
    {
        get
        {
            List<GameObject> objectList = new List<GameObject>();
            foreach (var item in AllCharacters)
            {
                objectList.Add(item.gameObject);
            }
            return objectList.ToArray();
        }
    }
    public static GameObject[] AllCharacterObjectsOfType<T>()
    {
        List<GameObject> objectList = new List<GameObject>();
        foreach (var item in AllCharacters)
        {
            if (item.GetType() == typeof(T))
            {
                objectList.Add(item.gameObject);
            }
        }
        return objectList.ToArray();
    }
    /// <summary>
    /// Builds the full array of matches and returns its first element in list order, or null when
    /// nothing matches.
    /// </summary>
    public static BasicCharacterBase FindFirst(Predicate<BasicCharacterBase> match)
    {
        var found = FindAll(match);
        if (found.Length > 0)
        {
            return found[0];
        }
        return null;
    }
    public static BasicCharacterBase[] FindAll(Predicate<BasicCharacterBase> match)
    {
        return FindAllList(match).ToArray();
    }
    public static List<BasicCharacterBase> FindAllList(Predicate<BasicCharacterBase> match)
    {
        return allActiveCharacter.FindAll(match);
    }
    public static int ActiveCharacterCount { get { return allActiveCharacter.Count; } }
    public static BasicCharacterBase GetCharacterAt(int index)
    {
        // Out-of-range indices, including any index on an empty list, give null rather than
        // throwing.
        if (index < 0 || index >= allActiveCharacter.Count)
        {
            return null;
        }
        return allActiveCharacter[index];
    }
    #endregion
    #region Non static methods

    public int getWeaponMode()
    {
        return weaponMode;
    }
    public Weapon getWeapon()
    {
        return weapon;
    }

    public virtual void SeenPlayer(BSObjectBehaviour other)
    {
        // Null and self are ignored. The first sighting adds the entry, and later sightings set it
        // back to true.
        if (other && other != this)
        {
            if(!dictionarySeenState.ContainsKey(other))
            {
                dictionarySeenState.Add(other, true);
            }
            dictionarySeenState[other] = true;
        }
    }
    public virtual void UnSeenPlayer(BSObjectBehaviour other)
    {
        // Unlike SeenPlayer, this checks neither null nor self; an unknown object is added as
        // unseen.
        if (dictionarySeenState.ContainsKey(other))
        {
            dictionarySeenState[other] = false;
        }
        else
        {
            dictionarySeenState.Add(other, false);
        }
    }
    public virtual bool IsSameTeam(int team)
    {
        // For example, 2 against 2 is true, 2 against 3 is false, and 0 against 0 is false because
        // team 0 never matches.
        if (team == 0 || this.team == 0)
        {
            return false;
        }
        return this.team == team;
    }
    public virtual bool IsSameTeam(BasicCharacterBase other)
    {
        // Compares by the other character's team number, so other must not be null.
        return IsSameTeam(other.team);
    }
    /// <summary>
    /// A base character is never wet, and addWet does nothing; subclasses override these.
    /// </summary>
    public virtual float getWet01()
    {
        return 0;
    }
    public virtual void addWet(float wetValue)
    {

    }
    public virtual void addWet(float wetValue, GameObject source)
    {
    }
    public virtual PlayerRecord getRecord()
    {
        // A net viewer's record takes precedence. When it differs, it is adopted through
        // setRecord, which also resets its counts.
        if (NetViewer && NetViewer.playerRecord != record)
        {
            setRecord(NetViewer.playerRecord);
        }

        // setRecord ignores null, so a viewer without a record leaves the current one in place. A
        // fresh record bound to this object is made only when none exists.
        if (record == null)
        {
            setRecord(new PlayerRecord(this.gameObject));
        }
        return record;
    }
    public virtual void setRecord(PlayerRecord record)
    {
        // Null is ignored; otherwise the record is bound to this object and reset, which clears
        // any counts it held.
        if (record != null)
        {
            this.record = record;
            this.record.SetRootObject(this.gameObject);
            this.record.Reset();
        }
    }
    [RPC]
    public virtual void Reset()
    {
    }

    public virtual void OnStreamWriting(BitStream stream, UnityEngine.NetworkMessageInfo info)
    {
    }
    public virtual void OnStreamReading(BitStream stream, UnityEngine.NetworkMessageInfo info)
    {
    }
    #endregion


    protected class DataPack
    {
    }
    [RPC]
    protected virtual void netUpdateRecord(string recordStr)
    {
        // Expects "takeDown streak defeated" separated by spaces, as PlayerRecord.ToStringNet
        // writes it. Fewer than three fields makes the index throw; a field that fails to parse
        // becomes 0.
        string[] fields = recordStr.Split(' ');
        int takeDown = 0, streak = 0, defeated = 0;
        int.TryParse(fields[0], out takeDown);
        int.TryParse(fields[1], out streak);
        int.TryParse(fields[2], out defeated);
        // A record is created on demand so the numbers are still stored when none exists.
        if (record == null)
        {
            record = new PlayerRecord();
        }
        // SetRecordNumber takes its arguments in the order takeDown, defeated, streak, which
        // differs from the order in the string.
        record.SetRecordNumber(takeDown, defeated, streak);
    }
    /// <summary>
    /// onCharCreated fires at Start, after this object's Awake has run.
    /// </summary>
    protected virtual void Start()
    {
        if (onCharCreated != null)
        {
            onCharCreated(this);
        }
    }
    protected virtual void Awake()
    {
    }
    protected virtual void OnEnable()
    {
    }

    #region handling network messages

    /// <summary>
    /// The character leaves the static list here, so a subclass overriding this must call base to
    /// keep the list and onCharRemoved in step.
    /// </summary>
    protected virtual void OnDestroy()
    {
        UnregisterCharacter(this);
    }

    /// <summary>
    /// Subclasses that serialize extra fields after calling base must do so in the same order on
    /// both the reading and writing sides.
    /// </summary>
    protected virtual void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        if (stream.isReading)
        {
            OnStreamReading(stream, info);
        }
        if (stream.isWriting)
        {
            OnStreamWriting(stream, info);
        }
    }

    #endregion

    protected virtual void PlayWalkSound(float volumeScale)
    {
    }
    protected virtual void PlayRunSound(float volumeScale)
    {

    }
    protected virtual void PlayWeaponSoundBolt()
    {
    }
    protected virtual void PlayWeaponSoundBoltBack()
    {
    }
    protected virtual void PlayWeaponSoundReload()
    {
    }
}
