using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarlaTo.AppxOcclusionCulling;

public class AIManager : MonoBehaviour
{
    #region Variable
    public enum YieldType
    {
        END_OF_FRAME,   // Wait for end of frames before calculating for the next scan operation
        END_OF_FIXED_UPDATE,    // Wait for end of fixed update before calculating for the next scan operation
        END_OF_TIME,        // Wait for end of waitInterval before calculating for the next scan operation
        FIT_AI_NUMBER,  // Wait for end of frames before calculating for each AI iteration
        EACH_FIXED_UPDATE,  // Wait for fixed update before calculating for each AI   // Use it with caution!
        EACH_END_OF_FRAME,   // Wait for end of frame before calculating for each AI // Use it with caution!
    }
    static AIManager instance;
    public YieldType waitType;
    public float waitInterval = 0.1f;    // How long to wait, before finish a scan operation
    /// <summary>
    /// Minimum distance between 2 objects that the 2 are considered to be 'seenable' by each other.
    /// </summary>
    [Tooltip ("Minimum distance between 2 objects that the 2 are considered to be 'seenable' by each other.")]
    public float minimumDistance = 20;

    public LayerMask castLayer;
    #endregion

    #region Properties
    public static AIManager Instance
    {
        get
        {
            return instance;
        }
    }
    #endregion

    #region Methods
    static bool processing = false;
    public static bool CanSee (GameObject object1, GameObject object2)
    {
        // pairs holds the pairs the last scans found in sight of each other.
        int index = pairs.FindIndex(item => item.Match(object1, object2));
        return index >= 0;
    }

    public static GameObject[] WhoCanSeeMe (GameObject me)
    {
        // Pairs are unordered, so me may be either member; duplicates and me are left out.
        List<SeenablePair> result = pairs.FindAll(item => (item.go1 == me) || (item.go2 == me));
        List<GameObject> output = new List<GameObject>();

        foreach (SeenablePair sp in result)
        {
            if ((!output.Contains(sp.go1)) && (sp.go1 != me))
                output.Add(sp.go1);
            if ((!output.Contains(sp.go2)) && (sp.go2 != me))
                output.Add(sp.go2);
        }
        return output.ToArray();
    }
    #endregion

    void Awake ()
    {
        if (Instance)
        {
            Debug.LogError ("Only one instance of the class is allowed. Replacing old <" + Instance.name + "> with <" + name + ">...");
            // Only the old component is destroyed, not its GameObject.
            DestroyImmediate (Instance);
        }
        instance = this;
    }
    void Start ()
    {
        processing = false;
        pairs = new List<SeenablePair>();
    }

    class SeenablePair
    {
        public GameObject go1, go2;
        public SeenablePair (GameObject g1, GameObject g2)
        {
            go1 = g1;
            go2 = g2;
        }
        public bool Match (GameObject g1, GameObject g2)
        {
            return (((g1 == go1) && (g2 == go2)) || (((g1 == go2) && (g2 == go1))));
        }
    }
    static List<SeenablePair> pairs = new List<SeenablePair>();

    /// <summary>
    /// Checks every unordered pair of live characters once per scan and reports seen or unseen to
    /// both sides; only one scan runs at a time.
    /// </summary>
    public IEnumerator ScanCoroutine ()
    {
        processing = true;
        int index = 0;
        // A zero or negative waitInterval falls back to 1 second.
        float interval = Instance.waitInterval > 0 ? Instance.waitInterval : 1;
        double timeTaken = AudioSettings.dspTime;
        float waitTime = 0;
        Camera mainCamera = Camera.main;

        while (index < BasicCharacterBase.ActiveCharacterCount)
        {
            int subIndex = index + 1;
            BasicCharacterBase playerAtIndex = BasicCharacterBase.GetCharacterAt(index);
            if (playerAtIndex && playerAtIndex.getWet01() < 1)  // Check if current character is alive
            {
                while (subIndex < BasicCharacterBase.ActiveCharacterCount)
                {
                    BasicCharacterBase playerAtSubIndex = BasicCharacterBase.GetCharacterAt(subIndex);

                    // A missing character at that slot has no distance; the null check below skips it.
                    float distance = playerAtSubIndex ? Vector3.Distance(playerAtIndex.transform.position, playerAtSubIndex.transform.position) : 0;
                    if (playerAtSubIndex && (playerAtIndex != playerAtSubIndex))
                    {
                        // Within the far culling distance
                        if (distance < mainCamera.farClipPlane)
                        {
                            // Within minimumDistance counts as seen with no ray test; farther
                            // away, the tests below decide.
                            bool seen = distance <= minimumDistance;

                            if (!seen)
                            {
                                Vector3 playerAtIndexPos = Utils.GetBoundPoint(playerAtIndex.ColliderComponent, Utils.BoundPosition.UPPER_CENTER);
                                Vector3 playerAtSubIndexPos = Utils.GetBoundPoint(playerAtSubIndex.ColliderComponent, Utils.BoundPosition.UPPER_CENTER);

                                if (AppoximateOcclusion.Instance)
                                {

                                    // The coarse occlusion test runs first; the raycast only runs
                                    // when it passes.
                                    bool isSeenable = AppoximateOcclusion.Instance.WorldPosVisibilityCheck(playerAtIndexPos, playerAtSubIndexPos);
                                    if (isSeenable)
                                    {
                                        seen = Utils.CanSeeRaycast(playerAtIndexPos, playerAtSubIndexPos, castLayer, playerAtIndex.gameObject, playerAtSubIndex.gameObject);
                                    }
                                    else
                                    {
                                        seen = false;
                                    }
                                }
                                else
                                {
                                    seen = Utils.CanSeeRaycast(playerAtIndexPos, playerAtSubIndexPos, castLayer, playerAtIndex.gameObject, playerAtSubIndex.gameObject);
                                }
                            }

                            if (seen)
                            {
                                playerAtIndex.SeenPlayer(playerAtSubIndex);
                                playerAtSubIndex.SeenPlayer(playerAtIndex);
                                if (!CanSee(playerAtIndex.gameObject, playerAtSubIndex.gameObject))
                                {
                                    pairs.Add(new SeenablePair(playerAtIndex.gameObject, playerAtSubIndex.gameObject));
                                }
                            }
                            else
                            {
                                playerAtIndex.UnSeenPlayer(playerAtSubIndex);
                                playerAtSubIndex.UnSeenPlayer(playerAtIndex);
                                pairs.RemoveAll(item => item.Match(playerAtIndex.gameObject, playerAtSubIndex.gameObject));
                            }
                        }
                        // Failed since the distance is too long
                        else
                        {
                            playerAtIndex.UnSeenPlayer(playerAtSubIndex);
                            playerAtSubIndex.UnSeenPlayer(playerAtIndex);
                            pairs.RemoveAll(item => item.Match(playerAtIndex.gameObject, playerAtSubIndex.gameObject));
                        }
                    }

                    subIndex++;
                }

                switch (Instance.waitType)
                {
                    case YieldType.EACH_END_OF_FRAME:
                        yield return new WaitForEndOfFrame();
                        break;
                    case YieldType.EACH_FIXED_UPDATE:
                        yield return new WaitForFixedUpdate();
                        break;
                }
            }

            index++;

            // timeTaken is turned into this row's elapsed span here, and set to the clock again
            // after the wait for the next row.
            timeTaken = AudioSettings.dspTime - timeTaken;
            // Targets one full pass per interval: with interval 0.1 s and 5 characters each row
            // gets 0.02 s, less the time already spent.
            waitTime = (interval / BasicTrianga.ActiveCharacterCount) - (float)(timeTaken);
            if (Instance.waitType == YieldType.FIT_AI_NUMBER && (BasicTrianga.ActiveCharacterCount > 0) && (waitTime > 0))
            {
                yield return new WaitForSeconds(waitTime);
            }
            timeTaken = AudioSettings.dspTime;
        }
        switch (Instance.waitType)
        {
            case YieldType.END_OF_FRAME:
                yield return new WaitForEndOfFrame();
                break;
            case YieldType.END_OF_FIXED_UPDATE:
                yield return new WaitForFixedUpdate();
                break;
            case YieldType.END_OF_TIME:
                yield return new WaitForSeconds(interval);
                break;
            case YieldType.FIT_AI_NUMBER:
                // If the last row used up its time share, the scan still yields once before the
                // next pass.
                if (waitTime <= 0)      // Throw it in the end of frame if the last call's time spent time was run out the time limit
                {
                    yield return new WaitForEndOfFrame();
                }
                break;
        }
        processing = false;
    }

    void Update()
    {
        if (!processing)
        {
            // Starts a new scan as soon as the previous one finishes.
            StartCoroutine (ScanCoroutine());
        }
    }
}
