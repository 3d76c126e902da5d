/// <summary>
/// A general AI driver for Triangas.
/// </summary>
using UnityEngine;

public class AIDriver : BSObjectBehaviour
{
    public BasicTrianga baseCharacter;
    /// <summary>
    /// Falls back to a BasicTrianga on the same object when none was assigned.
    /// </summary>
    public virtual void OnEnable ()
    {
        if (baseCharacter == false)
        {
            baseCharacter = GetComponent<BasicTrianga>();
        }
    }
    public virtual void Start() {}
    public virtual void Update() {}
}
