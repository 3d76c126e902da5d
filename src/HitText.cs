/*
 * Shows a floating hit counter on a GUIText. Each hit call adds to the count, snaps the text back
 * to its origin and rewrites it. Update slides the text toward offset, and once it is within 0.1
 * pixels it hides the text and resets the count and colour.
 */
using UnityEngine;

public class HitText : MonoBehaviour {
    public string prefix = "";
    public string postfix = " Hits";
    public Vector2 offset = new Vector2(0, 40);
    public Color displayColor = Color.yellow;
    private GUIText guiTextComponent;
    private int hitCount = 0;

	// Use this for initialization
	void Start ()
    {
        guiTextComponent = GetComponent<GUIText>();
	}
	
    public void hit()
    {
        hitCount += 1;
        guiTextComponent.pixelOffset = new Vector2(0, 0);
        guiTextComponent.text = prefix + hitCount + postfix;
        guiTextComponent.color = displayColor;
    }

    public void hit(string arg)
    {
        hit();
        // The count still increases, but the text shows arg in place of the number.
        guiTextComponent.text = prefix + arg + postfix;
    }

    public void hit(Color newColor)
    {
        hit();
        if (guiTextComponent)
        {
            guiTextComponent.color = newColor;
        }
    }

    public void hit(string arg, Color newColor)
    {
        hit(arg);
        if (guiTextComponent)
        {
            guiTextComponent.color = newColor;
        }
    }
	// Update is called once per frame
	void Update ()
    {
		if(guiTextComponent)
        {
            // A count of zero, or an offset already reached, takes the reset branch.
            if (Vector2.Distance(offset, guiTextComponent.pixelOffset) > 0.1f && hitCount != 0)
            {
                guiTextComponent.enabled = true;
                guiTextComponent.pixelOffset = Vector2.Lerp(guiTextComponent.pixelOffset, offset, Time.deltaTime * 2f);
            }
            else
            {
                guiTextComponent.pixelOffset = new Vector2();
                guiTextComponent.enabled = false;
                hitCount = 0;
                guiTextComponent.color = displayColor;
            }
            // Hidden while GUIGlobal.noGUI is set, whatever the branch above decided.
            guiTextComponent.enabled &= !GUIGlobal.noGUI;
        }
	}
}
