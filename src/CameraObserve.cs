/*
 * Picks which character the camera follows and, each frame, drives the camera configuration, orbit
 * target, zoom and terrain tree billboard distance from that choice. Awake registers the single
 * instance and Start caches the orbit, the default field of view and the terrain defaults. While
 * the match is not playing, Update lets the spectator step through BasicTrianga.AllCharacters with
 * Fire1 and Fire2 and cycle observing configurations with Jump; while playing, it forces the
 * playing configuration. SwitchObserve clears the orbit target, so the next Update picks a camera
 * anchor on the new character. Drawing draws immediate-mode GUI lines by rotating a stretched 1x1
 * texture.
 */
using System;
using UnityEngine;
using UnityEngine.UI; // Image

public class CameraObserve : BSObjectBehaviour
{

    // ======== Observing Values ========

    public GarlaTo.HUD.BSHUDBase _HUDPrefab;

    /// <summary>
    /// Static, so the index is shared across scenes; starting at -1 makes the first Fire1 press
    /// land on character 0.
    /// </summary>
    protected static int observeIndex = -1;
    protected GameObject _observed = null; //Player reference, do not modified this value
    public static int ObserveIndex {
        get{
            return observeIndex;
        }
        private set{
            observeIndex = value;
        }
    }

    /// <summary>
    /// Only SwitchObserve assigns this property, and the setter keeps observedClass in step with
    /// it. Unity's bool conversion treats a destroyed object like null, so observedClass is cleared
    /// in that case too.
    /// </summary>
    public GameObject observed {
        get { return _observed; }
        private set {
            if (value)
                {
                    observedClass = GetBehaviourFromGameObject<BasicCharacterBase>(value.gameObject);
                }
            else
                {
                    observedClass = null;
                }
            _observed = value;
        }
    }
    public bool affectMainTerrainTree = false;

    // =================================

    public class PlayerDot
    {
        public BasicTrianga player = null;
        public Image dot = null;
        public Image arrow = null;
        public bool alwaysShown = false;

        /// <summary>
        /// Destroys the dot and arrow Image components; the game objects that hold them are left in
        /// place.
        /// </summary>
        public void Dispose()
        {
            if (dot)
            {
                GameObject.Destroy(dot);
            }
            if (arrow)
            {
                GameObject.Destroy(arrow);
            }
        }

        public void HideAll()
        {
            // activeInHierarchy is also false when a parent is inactive, so these checks look at
            // more than the object's own flag.
            if (dot && dot.gameObject.activeInHierarchy)
            {
                dot.gameObject.SetActive(false);
            }
            if (arrow && arrow.gameObject.activeInHierarchy)
            {
                arrow.gameObject.SetActive(false);
            }
        }

        public void ShowAll()
        {
            if (dot && !dot.gameObject.activeInHierarchy)
            {
                dot.gameObject.SetActive(true);
            }
            if (arrow && !arrow.gameObject.activeInHierarchy)
            {
                arrow.gameObject.SetActive(true);
            }
        }
    }

    public BasicCharacterBase ObservedClass 
    { 
        get
            {
                return observedClass;
            }
    }

    /// <summary>
    /// Uses CharacterAnimator for BSStandardCharacter and its subtypes, and AnimatorComponent for
    /// any other character. It returns null while nothing is observed, and Update then skips the
    /// angle follow.
    /// </summary>
    public Animator observedAnimator
    {
        get
        {
            if (ObservedClass)
            {
                if (typeof(BSStandardCharacter).IsAssignableFrom(ObservedClass.GetType()))
                    return ((BSStandardCharacter)ObservedClass).CharacterAnimator;
                else
                    return ObservedClass.AnimatorComponent;
            }

            return null;
        }
    }

    static CameraObserve instance;
    static Camera observingCamera;
    BasicCharacterBase observedClass;
    RotatableGuiItem crosshair;
    Vector2 crosshairSizeOrigin;
    CameraOrbit camOrbit = null;
    Transform backupTarget = null;
    NetStart netstart = null;
    CameraConfiguration camConfig;
    

    /// <summary>
    /// The setter throws when an instance already exists, so a second CameraObserve fails in its
    /// own Awake and the first instance stays registered.
    /// </summary>
    public static CameraObserve Instance
    {
        get
        {
            return instance;
        }
        private set
        {
            if (instance)
            {
                throw new ArgumentException("Only one Instace of CameraObserve can exist at a time");
            }
            instance = value;
        }
    }

    /// <summary>
    /// Resolved lazily and cached in a static field: first the Camera on the instance, then
    /// Camera.main as a fallback. It is resolved again once the cached camera is destroyed.
    /// </summary>
    public static Camera ObservingCamera
    {
        get
        {
            if (!observingCamera && Instance)
            {
                observingCamera = Instance.AcquireComponent<Camera>();
            }
            if (!observingCamera)
            {
                observingCamera = Camera.main;
            }
            return observingCamera;
        }
    }

    /// <summary>
    /// The cached component is acquired again if it belongs to a different game object than this
    /// one.
    /// </summary>
    protected CameraConfiguration CamConfig
    {
        get
        {
            if (!camConfig)
            {
                camConfig = this.AcquireComponent<CameraConfiguration>();
            }
            if (camConfig && camConfig.gameObject != gameObject)
            {
                camConfig = this.AcquireComponent<CameraConfiguration>();
            }
            return camConfig;
        }
    }

    void Awake()
    {
        Instance = this;
    }
    
    /// <summary>
    /// Projects the world point to the screen, centres the rect on it, and flips y because GUI
    /// rects start at the top-left while screen points start at the bottom-left. Then it clamps the
    /// rect inside the camera's pixel area. Example at 1920x1080 with pos (100, 1000) and a 300x50
    /// rect: x = clamp(-50, 0, 1620) = 0 and y = clamp(1080-1000-25, 0, 1030) = 55.
    /// </summary>
    private Rect GetDrawLabelRect(Vector3 labelWorldPosition, int width, int height)
    {
        Vector3 pos = ObservingCamera.WorldToScreenPoint(labelWorldPosition);
        Rect rect;
        rect = new Rect();
        rect.size = new Vector2(width, height);
        rect.position = new Vector2(Mathf.Clamp(pos.x - (rect.width/2), 0, ObservingCamera.pixelWidth - rect.width), 
                                    Mathf.Clamp(ObservingCamera.pixelHeight - pos.y - (rect.height/2), 0, ObservingCamera.pixelHeight - rect.height));

        // When the point lies more than fieldOfView degrees off the forward axis, the label is
        // pinned to the right edge if the point is within 90 degrees of the camera's right, and to
        // the left edge otherwise.
        if ((Vector3.Angle(ObservingCamera.transform.forward, labelWorldPosition - ObservingCamera.transform.position) > ObservingCamera.fieldOfView))
        {
            if (Vector3.Angle(ObservingCamera.transform.right, labelWorldPosition - ObservingCamera.transform.position) < 90)
            {
                rect.x = ObservingCamera.pixelWidth - rect.width;
            }
            else
            {
                rect.x = 0;
            }
        }
        return rect;
    }

    public Vector2 iconSizeMax = new Vector2(300, 50);
    public Vector2 iconSizeMin = new Vector2(100, 50);
    public float HideStatsTime = 3;

    /// <summary>
    /// A GameSettings field of view overrides the camera's own value. Without a camera, only this
    /// component is destroyed, not its game object.
    /// </summary>
    void Start()
    {
        camOrbit = CameraOrbit.Instance;
        defaultTreeBillboardDistance = Terrain.activeTerrain ? Terrain.activeTerrain.treeBillboardDistance : defaultTreeBillboardDistance;
        defaultFOV = ObservingCamera ? ObservingCamera.fieldOfView : defaultFOV;
        if (GameSettings.Instance)
        {
            defaultFOV = GameSettings.Instance.videoSettings.defaultFOV;
        }
        if (!ObservingCamera)
        {
            Debug.LogError(name + " only support attached camera!");
            Destroy(this);
        }
    }

    public float maxBillboardStart = 1000f;

    /// <summary>
    /// This is the field of view zoom returns to, and also the base of the billboard-distance
    /// ratio. Update refreshes it from GameSettings every frame.
    /// </summary>
    private float defaultFOV = 60;
    private float defaultTreeBillboardDistance = 300;

    [Tooltip("Camera Configuration used for Playing")]
    public int playingCamConfig;
    [Tooltip("Camera Configuration used for Observing")]
    public int[] observingCamConfig = new int[0];

    private int currentObserveCamConfigIndex = 0;

    public RadioCommBase radioCommand;
    

    /// <summary>
    /// NetStart and the orbit are resolved first because the zoom and target steps further down
    /// read them.
    /// </summary>
    void Update()
    {
        if (CameraComponent)
        {
            CameraComponent.layerCullSpherical = true;
        }

        if (netstart == null)
        {
            netstart = NetStart.Instance;
        }

        if (!camOrbit)
        {
            camOrbit = CameraOrbit.Instance;
        }

        if (!NetStart.IsPlaying)
        {
            if (!Cursor.visible)
            {
                // Switching targets works only while the cursor is hidden, so clicks on visible UI
                // do not change the observed character.
                if (Input.GetButtonDown("Fire1") && !Cursor.visible)
                {
                    BasicTrianga[] characters = BasicTrianga.AllCharacters;
                    if (Instance && characters.Length > 0)
                    {
                        // Wraps around, so with 3 players the index goes 0, 1, 2, 0.
                        observeIndex += 1;
                        if (observeIndex >= characters.Length)
                        {
                            observeIndex = 0;
                        }
                        SwitchObserve(characters[observeIndex]);
                    }
                }
                if (Input.GetButtonDown("Fire2") && !Cursor.visible)
                {
                    BasicTrianga[] characters = BasicTrianga.AllCharacters;
                    if (Instance && characters.Length > 0)
                    {
                        // Stepping back from the starting -1 wraps to the last character; with 3
                        // characters the index goes to 2, then 1. The upper-bound check also
                        // covers a character list that has shrunk since the last press.
                        observeIndex -= 1;
                        if (observeIndex < 0 || observeIndex >= characters.Length)
                        {
                            observeIndex = characters.Length - 1;
                        }
                        SwitchObserve(characters[observeIndex]);
                    }
                }
            }
            if (Input.GetButtonDown("Jump") && !Cursor.visible)
            {
                // With an empty observingCamConfig this keeps resetting to 0, and the guard below
                // then skips the assignment.
                currentObserveCamConfigIndex += 1;
                if (currentObserveCamConfigIndex >= observingCamConfig.Length)
                {
                    currentObserveCamConfigIndex = 0;
                }
            }
            
            if (CamConfig)
            {
                if(currentObserveCamConfigIndex < observingCamConfig.Length)
                {
                    CamConfig.currentState = observingCamConfig[currentObserveCamConfigIndex];
                }
            }
        }
        else
        {
            if (CamConfig)
            {
                // While playing, the configuration is fixed, and ObserveIndex is reset so
                // spectating restarts from the second character on the next Fire1 press.
                CamConfig.currentState = playingCamConfig;
            }
            ObserveIndex = 0;
        }

        if (GameSettings.Instance)
        {
            defaultFOV = GameSettings.Instance.videoSettings.defaultFOV;
        }
        
        if (observed)
        {
            if (!observedClass)
            {
                observedClass = observed.GetComponent<BasicCharacterBase>();
            }
            if (ObservedClass && camOrbit)
            {
                // With no orbit target, cameraCenter is used if set; otherwise the first direct
                // child whose tag contains "Camera Center" is used. Whatever is found, even
                // nothing, is kept in backupTarget so the wet-head switch below can restore it.
                if (!camOrbit.target)
                {
                    if (ObservedClass.cameraCenter != null)
                    {
                        camOrbit.target = ObservedClass.cameraCenter;
                    }
                    else
                    {
                        for (int i = 0; i < observed.transform.childCount; i++)
                        {
                            if (observed.transform.GetChild(i).tag.Contains("Camera Center"))
                            {
                                camOrbit.target = observed.transform.GetChild(i);
                                break;
                            }
                        }
                    }
                    backupTarget = camOrbit.target;
                }
                else
                {
                    // A target whose root is not the observed transform belongs to another
                    // character. SwitchObserve then clears it, and the next frame picks the anchor
                    // again.
                    if (camOrbit.target.root != observed.transform)
                    {
                        SwitchObserve(observed);
                    }
                }
                
                // Once the character is fully wet (getWet01 of 1 or more), the orbit looks at
                // herHead. Otherwise backupTarget is written back every frame.
                if (observedClass.getWet01() >= 1)
                {
                    if (typeof(BasicTrianga).IsAssignableFrom(ObservedClass.GetType()))
                    {
                        if (((BasicTrianga)ObservedClass).herHead != null)
                        {
                            camOrbit.target = ((BasicTrianga)ObservedClass).herHead;
                        }
                    }
                }
                else
                {
                    camOrbit.target = backupTarget;
                }
            }
            // With a locked orbit, the angles ease toward the character's rotation plus the
            // animator's VAngle and HAngle. LerpAngle takes the short way round 360. At 60 fps the
            // step is about 0.033, so each frame closes about 3% of the remaining gap.
            if (observedAnimator && camOrbit.locked)
            {
                Vector2 angle = camOrbit.GetXY();
                angle = new Vector2(Mathf.LerpAngle(angle.x, observed.transform.eulerAngles.x + observedAnimator.GetFloat("VAngle"), 2f * Time.deltaTime),
                                    Mathf.LerpAngle(angle.y, observed.transform.eulerAngles.y + observedAnimator.GetFloat("HAngle"), 2f * Time.deltaTime));
                camOrbit.ManualXY(angle.x, angle.y);
            }
        }
        else
        {
            observedClass = null;
        }

        if (Terrain.activeTerrain)
        {
            Terrain.activeTerrain.treeBillboardDistance = defaultTreeBillboardDistance;
            if (affectMainTerrainTree)
            {
                // The distance grows as the view narrows: a default of 300 with FOV 60 zoomed to
                // 20 gives 900. It is not clamped here.
                Terrain.activeTerrain.treeBillboardDistance = defaultTreeBillboardDistance * (defaultFOV / ObservingCamera.fieldOfView);
            }
        }

        if (Input.GetButton("Fire2") ||
            Input.GetAxis("Fire2") > 0.5f)
        {
            // Zoom applies only to BasicTrianga characters. If Fire2 is held while any other
            // character, or none, is observed, the field of view is left as it is.
            if (ObservedClass ? typeof(BasicTrianga).IsAssignableFrom(ObservedClass.GetType()) : false)
            {
                Weapon weapon = ((BasicTrianga)ObservedClass).getWeapon();
                if (weapon)
                {
                    float targetFOV = defaultFOV;
                    // The scope zoom is used only for the local player's own character while not
                    // fully wet; spectators and soaked players ease back to the default.
                    if (ObservedClass == netstart.myCharacter && weapon && ObservedClass.getWet01() < 1)
                    {
                        targetFOV = weapon.maxScope;
                    }
                    // A weapon with a maxScope of zero or less falls back to the default field of
                    // view.
                    if (targetFOV <= 0)
                    {
                        targetFOV = defaultFOV;
                    }
                    ObservingCamera.fieldOfView = Mathf.Lerp(ObservingCamera.fieldOfView, targetFOV, Time.deltaTime * 15f);
                    if (Terrain.activeTerrain && affectMainTerrainTree)
                    {
                        // Clamped between the default distance and maxBillboardStart: with a
                        // default of 300 and FOV 60, a target of 20 gives 900, and a target of 10
                        // gives 1800, which is clamped to 1000.
                        Terrain.activeTerrain.treeBillboardDistance = Mathf.Clamp(defaultTreeBillboardDistance * (defaultFOV / targetFOV), defaultTreeBillboardDistance, maxBillboardStart);
                    }
                }
                else
                {
                    ObservingCamera.fieldOfView = Mathf.Lerp(ObservingCamera.fieldOfView, defaultFOV, Time.deltaTime * 15f);
                }
            }
        }
        else
        {
            ObservingCamera.fieldOfView = Mathf.Lerp(ObservingCamera.fieldOfView, defaultFOV, Time.deltaTime * 15f);
        }
    }

    /// <summary>
    /// A null argument is ignored. Clearing both orbit targets before assigning observed makes the
    /// next Update pick this character's camera anchor, and the HUD is created if needed before it
    /// is told about the new target.
    /// </summary>
    public void SwitchObserve(GameObject newObserve)
    {
        if (newObserve)
        {
            if(!GarlaTo.HUD.BSHUDBase.Instance && _HUDPrefab)
            {
                Instantiate(_HUDPrefab.gameObject);
            }

            camOrbit.target = null;
            backupTarget = null;

            observed = newObserve;

            GarlaTo.HUD.BSHUDBase.UpdateObserve(newObserve);
        }
    }
}

/// <summary>
/// Static helpers for drawing lines inside OnGUI. Overloads without a colour use GUI.contentColor,
/// and overloads without a width use 1. The Rect overloads draw from the rect's top-left corner to
/// its bottom-right corner.
/// </summary>
public class Drawing
{
    /// <summary>
    /// One 1x1 texture is shared by every call; it is created on the first draw.
    /// </summary>
    public static Texture2D lineTex;

    public static void DrawLine(Rect rect) { DrawLine(rect, GUI.contentColor, 1f); }
    public static void DrawLine(Rect rect, Color color) { DrawLine(rect, color, 1f); }
    public static void DrawLine(Rect rect, float width) { DrawLine(rect, GUI.contentColor, width); }
    public static void DrawLine(Rect rect, Color color, float width) { DrawLine(new Vector2(rect.x, rect.y), new Vector2(rect.x + rect.width, rect.y + rect.height), color, width); }
    public static void DrawLine(Vector2 pointA, Vector2 pointB) { DrawLine(pointA, pointB, GUI.contentColor, 1f); }
    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color) { DrawLine(pointA, pointB, color, 1f); }
    public static void DrawLine(Vector2 pointA, Vector2 pointB, float width) { DrawLine(pointA, pointB, GUI.contentColor, width); }
    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width)
    {
        // Save the current GUI matrix, since we're going to make changes to it.
        Matrix4x4 matrix = GUI.matrix;

        // Generate a single pixel texture if it doesn't exist
        if (!lineTex) { lineTex = new Texture2D(1, 1); }

        // Store current GUI color, so we can switch it back later,
        // and set the GUI color to the color parameter
        Color savedColor = GUI.color;
        GUI.color = color;

        // Determine the angle of the line.
        float angle = Vector3.Angle(pointB - pointA, Vector2.right);

        // Vector3.Angle always returns a positive number.
        // If pointB is above pointA, then angle needs to be negative.
        if (pointA.y > pointB.y) { angle = -angle; }

        // Set the rotation for the line.
        //  The angle was calculated with pointA as the pivot point.
        GUIUtility.RotateAroundPivot(angle, pointA);

        // Finally, draw the actual line.
        // The 1x1 texture is stretched to the line's length and width from pointA,
        //  and the rotation done with RotateAroundPivot gives it the proper angle.
        GUI.DrawTexture(new Rect(pointA.x, pointA.y - (width/2f), Vector2.Distance(pointB,pointA), width), lineTex);

        // We're done.  Restore the GUI matrix and GUI color to whatever they were before.
        GUI.matrix = matrix;
        GUI.color = savedColor;
    }
}
