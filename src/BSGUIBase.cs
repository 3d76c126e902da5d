/*
 * Managed GUI behaviours register themselves with GUIGlobal whenever enabled.
 */
using UnityEngine;

public class BSGUIBase : BSObjectBehaviour
{

    
}

public class BSManagedGUI : BSGUIBase
{
    public virtual void OnGUIEvent()
	{
		
	}

	public virtual void OnEnable()
	{
		GUIGlobal.RegisterGUI(this);
	}
}
