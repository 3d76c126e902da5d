/*
 * AI character that starts out attacking, scales its wetness capacity and recovery with the number
 * of BasicTrianga characters, and stops attacking once its wet fraction passes 0.75. While
 * attacking with no team, it heads for the average of the map's special spawn points. Once it has
 * stopped, bumping into a BasicTrianga that is not fully wet during a round makes it join that
 * character's team, after which it walks to that team's spawn point. Reset returns it to team 0
 * and to attacking, and isAttacking is sent over the network after the base data.
 */
using GarlaTo.GameRule;
using UnityEngine;

public class BasicMaskMan : BasicTrianga
{
    float baseWetMax, baseRecovery;

    bool isAttacking = true;
    public bool IsAttacking { get { return isAttacking; } }

    public override PlayerRecord getRecord()
    {
        if (record == null)
        {
            record = new PlayerRecord();
        }
        return record;
    }

    [RPC]
    public override void Reset()
    {
        base.Reset();
        // This goes through the team setter, so onCharSwitchTeam fires when the team was non-zero.
        team = 0;
        isAttacking = true;
        AIDestinationPosition = new Vector3();
    }

    protected override void Awake()
    {
        base.Awake();
        // The unscaled values are captured once so that Update rescales from the originals every
        // frame instead of compounding.
        baseWetMax = wetMax;
        baseRecovery = recoveryRate;
    }
    protected override void Start()
    {
        base.Start();
        AILevel = 10;
        navigationAreas = 1;
    }
    protected override void AI_Movement()
    {
        base.AI_Movement();
    }

    protected override void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        base.OnSerializeNetworkView(stream, info);
        stream.Serialize(ref isAttacking);
    }

    protected void OnCollisionEnter(Collision colliInfo)
    {
        // Only a non-attacking character converts, and only during a round. It takes the team of a
        // BasicTrianga it collides with, unless that one is fully wet, and drops its current move
        // directive.
        if (NetStart.serverSettings._GameState == GameState.IN_ROUND &&
            !IsAttacking)
        {
            BasicTrianga other = colliInfo.collider.GetComponent<BasicTrianga>();
            if (other && other != this && other.getWet01() < 1)
            {
                team = other.team;
                AIMoveDirective = null;
            }
        }
    }

    protected override void WeaponHandle()
    {
        // A character that has stopped attacking has its weapon mode forced to 0 before the base
        // handling runs.
        if (!IsAttacking)
        {
            weaponMode = 0;
        }
        base.WeaponHandle();
    }

    [System.Obsolete]
    protected override void AI_FindPath(bool restrict, params Transform[] ignoreList)
    {
        // While attacking, an existing path is kept and no new search runs.
        if (!isAttacking || currentPath == null)
        {
            base.AI_FindPath(restrict, ignoreList);
        }
        else
        {
            return;
        }
    }
    protected override void AI_FindClosestPath()
    {
        if (!isAttacking || currentPath == null)
        {
            base.AI_FindClosestPath();
        }
        else
        {
            return;
        }
    }
    protected override void AI_Behaviour()
    {
        if (IsAttacking)
        {
            base.AI_Behaviour();
        }
        if (!IsAttacking)
        {
            // A teamless character that is not attacking has its inputs zeroed, bored set to
            // boredTime and its key state replaced, so it stands still.
            if (team == 0)
            {
                h1AI = v1AI = h1 = v1 = 0;
                bored = boredTime;
                keyBoard = new KeyBoard();
            }
            else if ((team != 0))
            {
                // Team numbers start at 1, so team 1 uses spawnPos[0].
                AIDestinationPosition = MapSettings.Instance.spawnPos[team - 1].transform.position;
                AIActionMode = AI_ACTION_MODE.MOVE_POSITION;
            }
        }
        if (AIActionMode == AI_ACTION_MODE.RANDOM_PATH && IsAttacking)
        {
            AIActionMode = AI_ACTION_MODE.MOVE_POSITION;
        }
        if (!IsAttacking && team == 0)
        {
            AIActionMode = AI_ACTION_MODE.MOVE_POSITION;
        }
        if (AIActionMode == AI_ACTION_MODE.MOVE_POSITION && MapSettings.Instance && team == 0)
        {
            Vector3 nextDestPos = Vector3.zero;
            if (IsAttacking)
            {
                // Sums the special spawn positions, assigning the first directly, then divides by
                // their count. For example, points (0,0,0) and (4,0,6) give (2,0,3), after which
                // the height is set to the head's.
                foreach (var item in MapSettings.Instance.specialSpawnPos)
                {
                    if (nextDestPos.magnitude == 0)
                    {
                        nextDestPos = item.transform.position;
                    }
                    else
                    {
                        nextDestPos += item.transform.position;
                    }
                }
                nextDestPos /= MapSettings.Instance.specialSpawnPos.Length;
                nextDestPos.y = GetHeadPosition().y;
            }
            else
            {
                nextDestPos = transform.position;
            }

            AIDestinationPosition = nextDestPos;
        }
        // ATTACK mode forces weapon mode 4.
        if (weaponMode != 4 && AIActionMode == AI_ACTION_MODE.ATTACK)
        {
            weaponMode = 4;
        }
    }
    protected override void AI_EndOfRandomTime()
    {
        base.AI_EndOfRandomTime();
        AIMoveDirective = null;
    }

    protected override void Update()
    {
        var count = BSStandardCharacter.AllCharactersOfType<BasicTrianga>().Length;
        var multiplier = 12;
        // The multiplier is at least 12 and otherwise one less than the BasicTrianga count, so 5
        // such characters give 12 and 20 give 19. The count comes from BSStandardCharacter's
        // exact-type registry.
        if(count - 1 > multiplier)
        {
            multiplier = count - 1;
        }
        wetMax = baseWetMax * multiplier;
        recoveryRate = baseRecovery * multiplier;
        // isAttacking is only ever set to false here, and Reset is what restores it.
        if (getWet01() > 0.75f)
        {
            isAttacking = false;
        }
        base.Update();
    }
}
