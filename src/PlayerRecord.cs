/*
 * Keeps one player's score, made up of take-downs, times defeated and current streak, along with
 * the last killer, the previous killer and the last victim. Those players are held as
 * AdvancedGameObject wrappers, which read a network view ID when created. Implicit conversions let
 * code assign GameObjects to these fields directly and compare them. Reset clears the streak and
 * attackers, and ResetALL also zeroes the counters.
 */
using UnityEngine;

public class PlayerRecord
{
    public class AdvancedGameObject
    {
        public GameObject gameObject;

        //networking
        public NetworkViewID viewID;
        public BSObjectBehaviour behaviourClass;


        public AdvancedGameObject(GameObject go)
        {
            if(go)
            {
                gameObject = go;

                // The view ID comes from the behaviour's network view, or else from a NetworkView
                // on the object; without either it keeps its default.
                behaviourClass = BSObjectBehaviour.GetBehaviourFromGameObject(go);
                if (behaviourClass)
                {
                    viewID = behaviourClass.NetworkViewComponent.viewID;
                }
                else
                {
                    if (go.GetComponent<NetworkView>())
                        viewID = go.GetComponent<NetworkView>().viewID;
                }
            }
        }

        public static implicit operator bool(AdvancedGameObject ago)
        {
            // True for any non-null wrapper, even one whose gameObject is null or destroyed.
            return ago == null ? false : true;
        }

        public static implicit operator AdvancedGameObject(GameObject go)
        {
            // Every conversion builds a new wrapper and reads the view ID again.
            return new AdvancedGameObject(go);
        }

        public static implicit operator GameObject(AdvancedGameObject ago)
        {
            return ago ? ago.gameObject : null;
        }
    }



    private int takeDown;//Take Down
    private int defeated;//defeated
    private int streak;//Streak

    private AdvancedGameObject defeatedBy;

    private AdvancedGameObject assistDefeatedBy;

    private AdvancedGameObject takenDown;


    private AdvancedGameObject root;

    #region Constructors

    public PlayerRecord()
    {
        ResetALL();
    }

    public PlayerRecord(GameObject root)
    {
        ResetALL();
        SetRootObject(root);

    }
    #endregion

    #region GameObject
    public void SetRootObject(GameObject root)
    {
        // A null root is ignored and the previous root is kept.
        if (root)
            this.root = root;
    }
    #endregion



    #region Values Manipulation
    public void SetRecordNumber(int takeDown, int defeated, int streak)
    {
        this.takeDown = takeDown;
        this.defeated = defeated;
        this.streak = streak;
    }

	public void TakeDown(GameObject takenDown)
	{
		// Taking down the record's own root counts nothing.
		if (takenDown != root)
		{
			takeDown++;
			streak++;
			if (takenDown)
				this.takenDown = takenDown;
		}
	}

	public void SetTakenDown(GameObject takenDown)
	{
		if (takenDown != root)
		{
			this.takenDown = takenDown;
		}
	}

    public void DefeatedBy(GameObject source)
    {
        defeated++;
        // If the killer is this record's root, one take-down is removed: takeDown 3 becomes 2
        // while defeated grows by one.
        if (source == root)
            takeDown--;
        HitedBy(source);
    }

    public void HitedBy(GameObject source)
    {
        // Hit by A and then B gives B as killer and A as assist; repeated hits by B leave this
        // unchanged.
        if (source != defeatedBy)
        {
            assistDefeatedBy = defeatedBy;
            defeatedBy = source;
        }
    }
    #endregion


    #region Getters
    public int getTakeDown()
    {
        return takeDown;
    }

    public int getDefeated()
    {
        return defeated;
    }

    public int getStreak()
    {
        return streak;
    }

    public AdvancedGameObject getDefeatedBy()
    {
        return defeatedBy;
    }

    public AdvancedGameObject getAssistDefeatedBy()
    {
        return assistDefeatedBy;
    }

    public AdvancedGameObject getTakenDownPlayer()
    {
        return takenDown;
    }

    public AdvancedGameObject getRoot()
    {
        return root;
    }




    public string ToStringNet()
    {
        // The order is take-downs, streak, defeated, which is not the parameter order of
        // SetRecordNumber.
        return takeDown + " " + streak + " " + defeated;
    }

    #endregion

    public void WrongTakeDown()
    {
        streak = 0;
        takeDown--;
    }


    #region Resetters 
    public void Reset()
    {
        // Counters and the last victim are kept; ResetALL also zeroes the counters.
        streak = 0;
        defeatedBy = null;
        assistDefeatedBy = null;
    }

    public void ResetALL()
    {
        Reset();
        takeDown = 0;
        streak = 0;
        defeated = 0;

    }
    #endregion

}
