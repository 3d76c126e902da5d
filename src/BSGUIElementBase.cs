/*
 * Finds and caches the first Text among this object's children, inactive ones included, and
 * searches again only while none is cached.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class BSGUIElementBase : BSObjectBehaviour
{
    protected Text mainText;
    

	public Text MainText {
		get {
			if(!mainText)
            {
				var texts = GetComponentsInChildren<Text>(true);
				if(texts.Length > 0)
                {
					mainText = texts[0];
				}
			}
			return mainText;
		}
	}
}
