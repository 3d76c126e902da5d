using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GarlaTo.GameRule;

/// <summary>
/// Disk item for healing team mate.
/// </summary>
[RequireComponent(typeof(NetworkView))]
public class DiskItem : Item
{
    protected BasicTrianga attachedTarget;
    /// <summary>
    /// Starts at infinity, which the countdown check treats as "no countdown running"; ResetMe
    /// replaces it with lifeTimeNormal.
    /// </summary>
    private float lifeTimeCount = float.PositiveInfinity;
    private bool isDrying = true;
    public float lifeTimeNormal = 3.0f;//How long before the disk destroyed when healed
    public float lifeTimeRevive = 2.0f;//How long before the disk destroyed when revived

    public float scanRange = 80;//search range to healed character
    public float scanAngle = 360f;//search range in angle to healed character
    public float minDistance = 20;//distance at which it will "attach" itself to the healed character
    public float rotateAngleLimit = 10f;//how much the disk can rotate per frame
    public float lerpSpeed = 5f;//the lerping smoothness/speed of transition from searching target to focused on the target

    Datapack datapack = new Datapack();
    //for network sync
    private class Datapack
    {
        public Vector3 position;
        public Quaternion rotation;
    }//end of packet datastructure

    /// <summary>
    /// Static registry of every disk. Flight code reads it to skip characters another disk is
    /// already attached to.
    /// </summary>
    static List<DiskItem> allDisks = new List<DiskItem>();
    protected override void Awake()
    {
        base.Awake();
    }
    public override void ResetMe()
    {
        base.ResetMe();
        lifeTimeCount = lifeTimeNormal;
        attachedTarget = null;
        // ResetMe runs on every OnEnable, so a reused disk may be added more than once; OnDestroy
        // removes only one entry before the null sweep.
        allDisks.Add(this);
    }
    protected override void Start()
    {
        base.Start();
        Item.InvokeOnDeployment(this, transform.position);
    }

    void SerializeDatapack(BitStream stream)
    {
        stream.Serialize(ref datapack.position);
        stream.Serialize(ref datapack.rotation);
        // lifeTimeCount is written and read straight from the field, so clients take the server's
        // countdown rather than running their own.
        stream.Serialize(ref lifeTimeCount);
    }

    void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        //Datapack content defined here
        if (stream.isWriting)
        {   //Read from component, then write to bitstream(stream)
            // The writer copies live state into the packet before the shared serialize call, and
            // the reader applies it only after that call, so one method serves both directions.
            datapack.position = RigidbodyComponent.position;
            datapack.rotation = transform.rotation;
        }
        //Serialize datapack into a bitstream to transmit
        SerializeDatapack(stream);
        if (stream.isReading)
        {   //Set to component's variable so all instance has the same value
            RigidbodyComponent.position = datapack.position;
            transform.rotation = datapack.rotation;
        }
    }//end of OnSerializeNetworkView()
    protected override void Update()
    {
        // A disk that has landed or attached is kinematic, and any leftover velocity is cleared
        // before the switch so it cannot drift.
        if (IsDestroyed)//fix for weird non-kinematic movement
        {
            if (!RigidbodyComponent.isKinematic)
                RigidbodyComponent.velocity = Vector3.zero;
        }
        // isKinematic follows IsDestroyed every frame, so the disk flies while it is free and
        // becomes kinematic once it attaches.
        RigidbodyComponent.isKinematic = IsDestroyed;

        // The clip is only swapped and restarted when it changed, so playback is not restarted
        // every frame.
        if (audioSource.clip != flySound)
        {
            audioSource.Stop();
            audioSource.clip = flySound;
            if (AudioPlaybackManager.IsPlayable(audioSource))
                audioSource.Play();//trigger an update for surrounding the new sound properly
        }

        if (IsDestroyed)
        {
            // Only the server or a non-networked game counts the lifetime down; clients receive it
            // through serialization.
            if (!Network.isClient)
            {
                if (lifeTimeCount != float.PositiveInfinity)
                    lifeTimeCount -= Time.deltaTime;
            }
            if (attachedTarget)
            {
                //Stick to attached target(when attached)
                //1. limited distance between target and disk. attached under it head
                Vector3 attachPosition = attachedTarget.ColliderComponent.GetBoundPoint(Utils.BoundPosition.UPPER_CENTER);
                // The disk hovers 1 unit above the top centre of the target's collider bounds.
                attachPosition.y += 1.0f;
                transform.position = Vector3.Lerp(transform.position, attachPosition, lerpSpeed * Time.deltaTime);
                //2. always rotate/follow it's targeted transform.rotation 
                transform.rotation = attachedTarget.transform.rotation;
                // Tilts the disk -90 degrees about x from the target's rotation so it lies flat
                // over the head.
                transform.Rotate(-90, 0, 0);
                if (!Network.isClient)
                {
                    //executing on drying related changes
                    if (isDrying)
                    {
                        // In drying mode wetness drops at three times the target's recovery rate.
                        // Reaching full wetness (getWet01() >= 1) ends the disk at once by zeroing
                        // its lifetime.
                        if (attachedTarget.getWet01() < 1)
                            attachedTarget.addWet(-attachedTarget.recoveryRate * 3f * Time.deltaTime);
                        else
                            lifeTimeCount = 0;
                    }
                    else
                    {//when the disk is not in neutralzing mode ( means it is in revive mode)
                        // In revive mode the target is reset only after lifeTimeRevive runs out,
                        // and only if it is still fully wet at that moment.
                        if (lifeTimeCount <= 0f)//when the attachedTarget has been healed(if the count not in zero)
                        {
                            //revive targeted character
                            if (attachedTarget.getWet01() >= 1)
                            {
                                ResetCharacter();//start reviving
                                //show dialog message
                                if (rootClass is BasicCharacterBase)
                                {
                                    BasicCharacterBase scorer = (BasicCharacterBase)rootClass;
                                    //warning, only work for non-net mode, only reward score to helper
                                    if (scorer)
                                    {
                                        // Score goes only to the disk's root when that root is a
                                        // BasicCharacterBase: one takedown record plus 10 points
                                        // for its team.
                                        scorer.getRecord().TakeDown(null);//give score to scorer
                                        GameRuleBase.CurrentPlayingGameRule.teamManager.GetTeam(scorer.team).teamScore +=10;
                                        if (NetStart.Instance)
                                        {
                                            NetStart.Instance.PutDialogMessage(
                                                "<color=white><b>\t*<color=lime>" +
                                                (scorer.controlledByAI ? scorer.name : scorer.PlayerName) +
                                                "</color> helped <color=green>" +
                                                (attachedTarget.controlledByAI ? attachedTarget.shortName : attachedTarget.PlayerName) +
                                                "</color></b></color>",
                                                NetStart.DIALOG_MESSAGE.ALLY);
                                        }
                                    }//end of inner if()
                                }//end of outer if()
                            }//end of if (getWet01() >= 1)
                        }//end of if( countdown <= 0 )
                        else if (attachedTarget.getWet01() < 0)
                            SelfDestruct();//triggers oyster mode
                    }//end of reviving sequence
                }//end of if (!Network.isClient)
            }//end of if( attachedTarget )
            else
            {
                //If there is nothing can be attached to, when the disk is in active mode(after collided with somethin)
                if (!Network.isClient)
                    lifeTimeCount = 0;
            }
        }//end of if (IsDestroyed)
        else
        {//disk in flight

            //local disk
            if (!Network.isClient)
            {
                //Add all character in game into consideration

                List<BasicTrianga> charaList = new List<BasicTrianga>(BasicTrianga.AllCharacters);
                // Removes the thrower. A destroyed character is only removed if it compares as
                // null before its gameObject is read.
                charaList.RemoveAll(item => item.gameObject == root || item == null);

                //remove which are invaild for merging i.e. teammate
                charaList.RemoveAll(item => Vector3.Distance(item.ColliderComponent.bounds.center, transform.position) > scanRange ||
                    !item.IsSameTeam(rootClass) ||
                    Vector3.Angle(item.transform.position - this.transform.position, this.transform.forward) > scanAngle);

                //Ignore the character that are already attached by other helper disks
                //*this is added to optimise the script so that other disk would look for other
                List<DiskItem> cachedAliveDisk = allDisks.FindAll(item => item.attachedTarget);

                // A character already held by another disk is dropped, so two disks do not lock
                // onto the same teammate.
                if (cachedAliveDisk.Count > 0)
                {
                    foreach (DiskItem disk in cachedAliveDisk)
                        // ReSharper disable once AccessToForEachVariableInClosure
                        charaList.RemoveAll(item => item == disk.attachedTarget);
                }

                //count left character;
                if (charaList.Count > 0)
                {
                    //pick first character to be the subject of focus
                    BasicTrianga focusedTarget = charaList[0];

                    //local-focused subject check to see if the disk is closer to the target
                    float focusedAngle = Vector3.Angle(focusedTarget.GetHeadPosition() - transform.position, transform.forward);

                    // "Closest" here means the smallest angle off the disk's forward direction,
                    // not the shortest distance.
                    for (int i = 1; i < charaList.Count; i++)
                    {
                        if (focusedAngle > Vector3.Angle(charaList[i].GetHeadPosition() - this.transform.position, this.transform.forward))
                        {//the disk(this) is closer
                            focusedTarget = charaList[i];//then replace the previous target

                            focusedAngle = Vector3.Angle(charaList[i].GetHeadPosition() - this.transform.position, this.transform.forward);
                        }//end of if
                    }//end of for()

                    //Similar to checking Distance, but the check to Angle
                    if (focusedAngle < minDistance) //when the closest target comes close enough
                    {
                        TriggerCollisionEvent(focusedTarget);
                    }
                    else
                    {
                        //Simple implementation of "rotateTowards" for letting the disk trace the focused/attached target
                        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(
                            (focusedTarget ? focusedTarget.GetHeadPosition() : focusedTarget.transform.position) -
                            transform.position), rotateAngleLimit);
                    }
                }//end of "character exists so find closest instance"

                //Autodestroy on going too far distance
                if (Vector3.Distance(startPos, transform.position) > maxDistance)
                {
                    // Going beyond maxDistance from startPos ends the disk on the next check
                    // below.
                    lifeTimeCount = 0;
                }
            }//end of if (!Network.isClient)

            //Always fly forward
            // Velocity is set every frame, so gravity and collisions never bend the flight path.
            // Only the rotation steers it.
            RigidbodyComponent.velocity = transform.forward * initialVelocity;
        }//end of if ~IsDestroyed
        // Self-destruction is decided only by the server or in a non-networked game.
        if (lifeTimeCount <= 0f && !Network.isClient)
            SelfDestruct();
    }
    protected override void OnEnable()
    {
        // Every enable resets the disk, so the countdown and the attached target never carry over
        // from a previous use.
        ResetMe();
    }
    protected override void OnDestroy()
    {
        allDisks.Remove(this);
        // Also clears entries for disks destroyed without running this method, so the FindAll
        // lambda in flight code never touches a destroyed disk.
        allDisks.RemoveAll(item => item == null);
        base.OnDestroy();
    }
    [RPC]
    void updateAttachedTarget(NetworkViewID viewID, bool dryingMode)
    {
        NetworkView newTarget = NetworkView.Find(viewID);
        if (newTarget)
        {
            // Client-side mirror of TriggerCollisionEvent. It marks the disk landed and starts the
            // same timer the server picked for this mode.
            IsDestroyed = true;
            this.attachedTarget = BSObjectBehaviour.GetBehaviourFromGameObject<BasicTrianga>(newTarget.gameObject);
            isDrying = dryingMode;

            //sets remaining timer
            if (isDrying)
                this.lifeTimeCount = lifeTimeNormal;
            else
                this.lifeTimeCount = lifeTimeRevive;
        }
    }
    void ResetCharacter()
    {
        GameRuleBase.CurrentPlayingGameRule.ResetCharacter(attachedTarget, GameRuleBase.ResetFlag.State);
    }
    protected override void TriggerCollisionEvent(GameObject objHit)
    {
        // Only the server attaches disks. Clients learn the result through the
        // updateAttachedTarget RPC.
        if (IsDestroyed || objHit == root || Network.isClient)
            return;
        IsDestroyed = true;
        BasicTrianga newTarget = BSObjectBehaviour.GetBehaviourFromGameObject<BasicTrianga>(objHit, true, false);
        if (newTarget)
        {//when objHit is a character
            // Exact type match: subclasses of BasicTrianga are not attached to, though the timer
            // below still starts.
            if ((newTarget.GetType() == typeof(BasicTrianga)))
            {
                attachedTarget = newTarget;
                // The disk dries a target that is not yet full and revives one that is at full
                // wetness.
                isDrying = newTarget.getWet01() < 1;
                netView.RPC("updateAttachedTarget", RPCMode.Others, new object[] { newTarget.NetworkViewComponent.viewID, isDrying });

            }

            //sets remaining timer
            if (isDrying)
                this.lifeTimeCount = lifeTimeNormal;
            else
                this.lifeTimeCount = lifeTimeRevive;
        }//end of newTarget!=null
        //if not do nothing
    }
}
