/*
 * Chooses and revises an AI-controlled Trianga's enemy, ally, follow and mask-man targets, and
 * sets its action mode from them. AIScanCoroutine walks all characters once, keeps the nearest
 * same-team character as ally and the nearest enemy flagged seenable in dictionarySeenState, then
 * writes the picks back through the properties after a one-second wait. AIGlobal is meant to be
 * called repeatedly: it starts that scan whenever none is running, counts down AIRandomTime and
 * sets baseCharacter.AIActionMode, with ATTACK outranking FOLLOW and FOLLOW outranking
 * RANDOM_PATH. Targets are held as InteractionCharacter wrappers, which convert to and from
 * GameObject and test false once their object is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIDriverPlayer : AIDriver
{
    protected InteractionCharacter AIEnemyObject
    {
        get { return aiEnemyObject; }
        set
        {
            aiEnemyObject = value;
            // The seen flag is refreshed only when a live target is assigned; setting null leaves
            // seenState.enemy at its last value, and a target missing from the dictionary reads
            // false.
            if (aiEnemyObject)
            {
                dictionarySeenState.TryGetValue(aiEnemyObject, out seenState.enemy);
            }
        }
    }
    protected InteractionCharacter AIAllyObject
    {
        get { return aiAllyObject; }
        set
        {
            aiAllyObject = value;
        }
    }
    protected InteractionCharacter AIFollowingObject
    {
        get { return aiFollowingObject; }
        set
        {
            aiFollowingObject = value;
        }
    }
    protected GameObject AIBulletObject
    {
        get { return aiBulletObject; }
        set
        {
            aiBulletObject = value;
        }
    }
    protected InteractionCharacter AIMaskManObject
    {
        get { return aiMaskManObject; }
        set
        {
            aiMaskManObject = value;
        }
    }
    protected MoveDirective AIMoveDirective;
    protected bool AIStuck;
    protected float h1AI, v1AI;
    protected Quaternion AIMouseAngle, AICurrentMouseAngle;
    protected float AIRandomTime;

    protected Waypoints currentPath;
    protected Transform targetWaypoint;
    protected Transform lastWaypoint;
    protected Dictionary<GameObject, bool> dictionarySeenState = new Dictionary<GameObject, bool>();
    protected List<BasicTrianga> seenableEnemies = new List<BasicTrianga>();
    protected GameObject fakeBasedOn;

    private Seen seenState;

    InteractionCharacter aiEnemyObject;
    InteractionCharacter aiAllyObject;
    InteractionCharacter aiFollowingObject;
    GameObject aiBulletObject;
    InteractionCharacter aiMaskManObject;
    bool aiScanning;
    /// <summary>
    /// aiScanning stays true for the whole run, including the one-second wait, so AIGlobal runs at
    /// most one scan at a time and an AI-controlled character rescans about once per second; for
    /// other characters the run only waits one frame.
    /// </summary>
    IEnumerator AIScanCoroutine ()
    {
        aiScanning = true;
        if (baseCharacter.controlledByAI)
        {
            // Candidates start from the current targets, so the current enemy stays unless a
            // closer seenable one turns up; converting an empty or dead wrapper gives null.
            GameObject enemy = AIEnemyObject, ally = AIAllyObject, follow = AIFollowingObject, maskMan = AIMaskManObject;
            if (GetType() == typeof (BasicTrianga) && (!maskMan))
            {
                BasicTrianga mm = (BasicTrianga)BasicCharacterBase.FindFirst(item => item.GetType () == typeof (BasicMaskMan));
                if (mm)
                {
                    maskMan = mm.gameObject;
                }
            }
            // Determine observed players
            foreach (BasicTrianga character in BasicTrianga.AllCharacters)
            {
                if (character && (character != baseCharacter))
                {
                    // Every other character gets an entry, false until set elsewhere, so the
                    // lookup below always finds a key.
                    if (!dictionarySeenState.ContainsKey(character.gameObject))
                    {
                        dictionarySeenState.Add(character.gameObject, false);
                    }
                    bool seenable = false;
                    dictionarySeenState.TryGetValue(character.gameObject, out seenable);

                    // Only the exact BasicTrianga type passes, so subclasses such as BasicMaskMan
                    // are skipped here and reach targeting only through AIMaskManObject.
                    if (character.GetType () == typeof (BasicTrianga))
                    {
                        // A character with AILevel of zero counts only when a player controls it.
                        if (character.AILevel > 0 || (!character.controlledByAI))
                        {
                            if (character.IsSameTeam(gameObject))
                            {
                                if (ally)
                                {
                                    // Find & get the ally between me and another
                                    if (Vector3.Distance(transform.position, ally.transform.position) > Vector3.Distance(transform.position, character.transform.position))
                                    {
                                        ally = character.gameObject;
                                    }
                                }
                                else
                                {
                                    ally = character.gameObject;
                                }

                            }
                            else
                            {
                                seenableEnemies.Add(character);
                                if (enemy)
                                {
                                    // Find & get the enemy between me and another
                                    if (seenable && Vector3.Distance(transform.position, enemy.transform.position) > Vector3.Distance(transform.position, character.transform.position))
                                    {
                                        enemy = character.gameObject;
                                    }
                                }
                                else if (seenable)
                                {
                                    enemy = character.gameObject;
                                }
                            }
                        }
                    }
                }
            }
            // The picks are written only after the wait, so they reflect positions read a second
            // earlier.
            yield return new WaitForSeconds(1);
            AIEnemyObject = enemy;
            AIFollowingObject = follow;
            AIAllyObject = ally;
            AIMaskManObject = maskMan;
        }
        else
        {
            yield return new WaitForEndOfFrame();
        }
        aiScanning = false;
    }

    /// <summary>
    /// AIActionMode is reset to RANDOM_PATH on every call and raised by the blocks below; the
    /// attack block runs last, so having an enemy overrides following.
    /// </summary>
    public virtual void AIGlobal()
    {
        if (!aiScanning)
        {
            StartCoroutine(AIScanCoroutine());
        }
        AIRandomTime -= Time.deltaTime;
        baseCharacter.AIActionMode = BasicCharacterBase.AI_ACTION_MODE.RANDOM_PATH;

        // Revise the observed target accoridng his firing
        if (AIMaskManObject) // Current maskman chosen
        {
            BasicMaskMan aiMaskman = (BasicMaskMan)AIMaskManObject.objectClass;
            if (aiMaskman) // Current maskman chosen classified as maskman class
            {
                if (aiMaskman.IsAttacking)
                {
                    // Against an attacking mask man, about half the calls drop the current enemy,
                    // and the empty slot is then filled with the mask man.
                    if (Random.Range(0f, 1f) > 0.5f)
                    {
                        AIEnemyObject = null;
                    }
                    if (!AIEnemyObject)
                    {
                        AIEnemyObject = AIMaskManObject;
                    }
                }
                else
                {
                    // A mask man that is not attacking is no longer an enemy; one on another team
                    // becomes the follow target, while one on this team stops being followed.
                    if (AIEnemyObject == AIMaskManObject)
                    {
                        AIEnemyObject = null;
                    }

                    if (aiMaskman.team == baseCharacter.team)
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
        if (AIFollowingObject)
        {
            // objectClass reads the followed object's BasicTrianga component lazily.
            BasicTrianga follower = AIFollowingObject.objectClass;
            if (AIFollowingObject != AIMaskManObject)
            {
                if (follower.IsSameTeam(baseCharacter.team))
                {
                    // Adopts the followed teammate's enemy only if this character's dictionary
                    // marks that enemy as seenable.
                    GameObject followerEnemy = follower.GetAIEnemy();
                    if (followerEnemy)
                    {
                        bool followerSeenableEnemy = false;
                        dictionarySeenState.TryGetValue(followerEnemy, out followerSeenableEnemy);
                        if (followerSeenableEnemy)
                        {
                            AIEnemyObject = followerEnemy;
                        }
                    }
                }
                else
                {
                    AIFollowingObject = null;
                }
            }


            if (follower) // Checks if still alive
            {
                baseCharacter.AIActionMode = BasicCharacterBase.AI_ACTION_MODE.FOLLOW;

                // Revise the following target accoridng his distance
                if ((follower.AIActionMode == BasicCharacterBase.AI_ACTION_MODE.FOLLOW) || (follower.GetAIFollow() == gameObject) || follower.getWet01() >= 1)
                {
                    AIFollowingObject = null;
                }
            }
        }

        if (AIEnemyObject)
        {
            baseCharacter.AIActionMode = BasicCharacterBase.AI_ACTION_MODE.ATTACK;
            BasicTrianga enemy = AIEnemyObject.objectClass;
            // A mask-man enemy is kept only while it is attacking.
            if (enemy.GetType() == typeof(BasicMaskMan)) // Enemy is? MaskMan
            {
                BasicMaskMan asMaskMan = (BasicMaskMan)AIEnemyObject.objectClass;
                if (!asMaskMan.IsAttacking)
                {
                    AIEnemyObject = null;
                }
            }
            else
            {
                // A fully wet or same-team enemy is dropped and the mode falls back to
                // RANDOM_PATH.
                if ((enemy.getWet01() >= 1) || enemy.IsSameTeam(baseCharacter.team))
                {
                    AIEnemyObject = null;
                    baseCharacter.AIActionMode = BasicCharacterBase.AI_ACTION_MODE.RANDOM_PATH;
                }
                // Once the timer has run out and the enemy is not seen, the drop chance is about
                // (10 - AILevel) / 10: with AILevel 7, a Random.value of 0.7 or more drops it,
                // roughly 30% of calls.
                if ((AIRandomTime <= 0) && (!seenState.enemy) && (Random.value * 10 >= baseCharacter.AILevel))
                {
                    AIEnemyObject = null;
                    baseCharacter.AIActionMode = BasicCharacterBase.AI_ACTION_MODE.RANDOM_PATH;
                }
            }
        }

        // Each time AIRandomTime runs out, the enemy is dropped if unseen, or when Random.value
        // reaches AILevel / 11, and the timer restarts at baseCharacter.randomInterval.
        if (AIRandomTime <= 0)
        {
            if ((!seenState.enemy) || (Random.value >= baseCharacter.AILevel / 11))
            {
                AIEnemyObject = null;
            }
            AIRandomTime = baseCharacter.randomInterval;
        }
    }

    public override void Start()
    {
        base.Start();
    }

    public override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Pairs a Waypoints.Directive with an optional transform; the one-argument constructor leaves
    /// associatedTransform null.
    /// </summary>
    public class MoveDirective
    {
        public Transform associatedTransform;
        public Waypoints.Directive directive;

        public MoveDirective() { }

        public MoveDirective(Transform transform, ref Waypoints.Directive directive) : this()
        {
            this.associatedTransform = transform;
            this.directive = directive;
        }

        public MoveDirective(ref Waypoints.Directive directive) : this(null, ref directive)
        {

        }

        /// <summary>
        /// Lets an instance be used as a condition; it is true for any non-null instance.
        /// </summary>
        public static implicit operator bool (MoveDirective md)
        {
            return md != null;
        }
    }

    /// <summary>
    /// Wraps a GameObject and caches its BasicTrianga component. The implicit conversions let
    /// targets be assigned from GameObjects and passed where GameObjects are expected, and the bool
    /// conversion is true only while the wrapper exists and Unity still reports its object alive.
    /// </summary>
    protected class InteractionCharacter {
        GameObject _gameObject;
        BasicTrianga _objectClass;

        public InteractionCharacter (GameObject go)
        {
            _gameObject = go;
            if (go)
            {
                _objectClass = go.GetComponent<BasicTrianga>();
            }
        }
        public GameObject gameObject
        {
            get
            {
                return _gameObject;
            }
        }
        public BasicTrianga objectClass
        {
            get
            {
                // While the cache is empty and the object still exists, each read retries
                // GetComponent.
                if ((!_objectClass) && gameObject)
                {
                    _objectClass = gameObject.GetComponent<BasicTrianga>();
                }
                return _objectClass;
            }
        }

        public static implicit operator GameObject (InteractionCharacter go)
        {
            if (go)
            {
                return go.gameObject;
            }
            return null;
        }
        /// <summary>
        /// Each conversion builds a new wrapper, even for null, and a wrapper around null tests
        /// false.
        /// </summary>
        public static implicit operator InteractionCharacter (GameObject go)
        {
            return new InteractionCharacter(go);
        }
        public static implicit operator bool(InteractionCharacter io)
        {
            if (io != null)
            {
                return io.gameObject;
            }
            else
            {
                return false;
            }
        }
    }
    private struct Seen
    {
        public bool ally;
        public bool enemy;
        public bool follow;
        public bool finished;
    }
}
