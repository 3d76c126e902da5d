/*
 * Draws one instruction string in an immediate-mode GUI box and, while the cursor is visible, a
 * Play/Exit menu. PutInstruction and RemoveInstruction set the shown text, and each put restarts a
 * slide of the box from newPos toward oldPos. Update ties the cursor lock to its visibility, and
 * Escape or F1 toggles between the two.
 */
using UnityEngine;

public class Instruction : MonoBehaviour
{
    public bool centerScreenVertical = false;
    public bool centerScreenHorizontal = false;

    public GUISkin guiSkin;

    string instructs;
    public Vector2 oldPos = new Vector2();
    public Vector2 newPos = new Vector2();
    Vector2 currentPos = new Vector2();

    void Start()
    {
        instructs = string.Empty;
        currentPos = newPos;
    }

    public void PutInstruction(string newInstruct)
    {
        instructs = newInstruct;
        // The box starts at newPos again, so each new instruction replays the slide into place.
        currentPos = newPos;
    }

    public void RemoveInstruction(string instructions)
    {
        // The text is cleared only when it matches, so leaving an older trigger does not erase a
        // newer trigger's text.
        if (instructs == instructions)
            instructs = string.Empty;
    }

    void OnGUI()
    {
        GUISkin oldSkin = GUI.skin;
        if (guiSkin)
        {
            GUI.skin = guiSkin;
        }

        // Centering pins all three positions to mid-screen on that axis, so there is no slide
        // along it.
        if (centerScreenVertical)
        {
            oldPos.y = Camera.main.pixelHeight / 2;
            newPos.y = oldPos.y;
            currentPos.y = oldPos.y;
        }
        if (centerScreenHorizontal)
        {
            oldPos.x = Camera.main.pixelWidth / 2;
            newPos.x = oldPos.x;
            currentPos.x = oldPos.x;
        }
        // At 60 fps the factor is 0.05, so each frame closes 5% of the remaining gap.
        currentPos = Vector2.Lerp(currentPos, oldPos, 3.0f * Time.deltaTime);

        Rect rect = new Rect();
        rect.position = currentPos;
        rect.size = new Vector2(Camera.main.pixelWidth / 2, Camera.main.pixelHeight / 4);

        // Shifting by half the size puts the box's center, not its corner, on the centered point.
        if (centerScreenHorizontal)
        {
            rect.x -= rect.width / 2;
        }

        if (centerScreenVertical)
        {
            rect.y -= rect.height / 2;
        }

        if (instructs != string.Empty)
            GUI.Box(rect, instructs);

        if (Cursor.visible)
        {
            if (GUI.Button(new Rect(Camera.main.pixelWidth / 2 - 100, Camera.main.pixelHeight / 2 - 50, 200, 50), "Play"))
            {
                Cursor.visible = false;
            }

            if (GUI.Button(new Rect(Camera.main.pixelWidth / 2 - 100, Camera.main.pixelHeight / 2, 200, 50), "Exit"))
            {
                Application.LoadLevel(0);
            }
        }


        GUI.skin = oldSkin;
    }

    void Update()
    {
        if (Cursor.visible)
        {
            Cursor.lockState = CursorLockMode.None;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
        }


        if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.F1))
        {
            Cursor.visible = !Cursor.visible;
            Debug.Log(Cursor.lockState);
        }
    }
}
