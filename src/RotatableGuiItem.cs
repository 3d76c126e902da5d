using UnityEngine;

[ExecuteInEditMode]
public class RotatableGuiItem : BSManagedGUI
{
    public Texture2D texture;
    public float angle;
    public bool useCenterCamera;
    public Vector2 size = new Vector2(128, 128);
    public Vector2 pos = new Vector2(0, 0);
    public float alpha = 1;
    Rect rect;
    Vector2 pivot;

    // Use this for initialization
    public virtual void Start()
    {
        UpdateSettings();
    }

    /// <summary>
    /// With useCenterCamera, pos follows the centre of the main camera, and the rect is centred on
    /// pos.
    /// </summary>
    public virtual void UpdateSettings()
    {
        if (useCenterCamera && Camera.main)
        {
            pos = Camera.main.pixelRect.center;
        }

        rect = new Rect(pos.x - (size.x * 0.5f), pos.y - (size.y * 0.5f), size.x, size.y);
        pivot = new Vector2(rect.xMin + (rect.width * 0.5f), rect.yMin + (rect.height * 0.5f));
    }

    public override void OnGUIEvent()
    {
        if (Camera.main)
        {
            UpdateSettings();
        }
        Matrix4x4 saved = GUI.matrix;
        GUIUtility.RotateAroundPivot(angle, pivot);
        // The alpha is written back clamped, so fade code that keeps subtracting stops at 0.
        // GUI.color gets its former value back after the texture is drawn.
        alpha = Mathf.Clamp(alpha, 0, 1);
        Color savedColor = GUI.color;
        GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha);
        GUI.DrawTexture(rect, texture);
        GUI.color = savedColor;
        GUI.matrix = saved;
    }
}
