/*
 * Drives the _Glossiness float of this object's renderer materials each frame from the value
 * mainCharacter.getWet01() returns. Start fills in a missing mainCharacter with the first
 * BasicTrianga under the hierarchy root, and Update does nothing while none is found. The mode
 * chooses between every material and only the renderer's first material.
 */
using UnityEngine;

[AddComponentMenu("GarlaTo/Misc/Character Wet material")]
[RequireComponent(typeof(Renderer))]
public class CharacterWetMaterial : MonoBehaviour
{
    public BasicTrianga mainCharacter;
    public MODIFY_MODE materialModficationMode;

    public enum MODIFY_MODE
    {
        MODIFY_SINGLE,
        MODIFY_ALL
    }

    private Renderer mainRenderer;

    #region Properties
    public Renderer MainRenderer
    {
        get
        {
            if (!mainRenderer)
                mainRenderer = GetComponent<Renderer>();
            return mainRenderer;
        }
    }
    #endregion

    void Start()
    {
        if (!mainCharacter)
        {
            mainCharacter = transform.root.GetComponentInChildren<BasicTrianga>();
        }
    }

    void Update()
    {
        if (mainCharacter)
        {
            switch (materialModficationMode)
            {
                case MODIFY_MODE.MODIFY_ALL:
                    foreach (Material m in MainRenderer.materials)
                    {
                        // Wetness is tripled before clamping: 0.2 gives 0.6, while 0.5 gives 1.5,
                        // which is capped at 0.8 here but at 1 in the single-material branch.
                        m.SetFloat("_Glossiness", Mathf.Clamp((mainCharacter.getWet01() * 3f), 0f, 0.8f));
                    }
                    break;
                case MODIFY_MODE.MODIFY_SINGLE:
                    MainRenderer.material.SetFloat("_Glossiness", Mathf.Clamp((mainCharacter.getWet01() * 3f), 0f, 1f));
                    break;
            }
        }
    }
}
