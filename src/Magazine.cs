using UnityEngine;

/// <summary>
/// The removable magazine part for weapon model
/// </summary>
public class Magazine : BSObjectBehaviour
{
    [HideInInspector]
    public Weapon associatedWeapon;//hide in inspector to prevent mis-input
    float dieTime;
    public float deadTime = 5;
    private void OnEnable()
    {
        // The countdown restarts on every enable, so a magazine that is reused gets the full
        // deadTime again.
        dieTime = deadTime;
    }
    // Update is called once per frame
    void Update()
    {
        dieTime -= Time.deltaTime;

        if (dieTime <= 0)
        {
            //if no weapon linked
            if (!associatedWeapon)
            {
                Destroy(this.gameObject);
            }
            else
            { //return to weapon
                // Once the timer runs out the magazine is handed back to its weapon. The timer
                // keeps running below zero until the weapon deals with it.
                associatedWeapon.AddMagToStack(this);
            }
        }//end of "if time up"
    }//end of Update()
}
