/*
 * Keeps one static active music player and gives subclasses empty pre-round, in-round and
 * post-round hooks to override.
 */
using UnityEngine;

public class BGMPlayerBase : BSObjectBehaviour {

    protected static BGMPlayerBase activePlayer;

    public static BGMPlayerBase ActivePlayer
    {
        get
        {
            return BGMPlayerBase.activePlayer;
        }
        set
        {
            // The first assignment that sets a player wins; later sets, including null, are
            // ignored while that player still tests true.
            if(!BGMPlayerBase.activePlayer )
            {
                BGMPlayerBase.activePlayer = value;
                if( value )
                    Debug.Log("Active music player " + value.name);
            }
        }
    }

    public virtual void PlayPreRound()
    {

    }

    public virtual void PlayInRound()
    {
        
    }
    public virtual void PlayPostRound()
    {

    }
}
