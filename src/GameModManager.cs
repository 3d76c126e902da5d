using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using System.IO;
using UnityEngine;
using System;
using GarlaTo.Common;
using GarlaTo.GameRule;
using GarlaTo.Modding;

/// <summary>
/// Keeps one scene-persistent instance and drives mod scanning, ordered bundle loading, level
/// registration from directive scenes, and skin injection. Most state is static so it survives the
/// manager being destroyed and recreated.
/// </summary>
public class GameModManager: MonoBehaviour
{
    //In seconds, dictates how long a single loading will stall until being terminated
    const float maxRequestStallTime = 5.0f;
    /// <summary>
    /// Backing field for Instance; the first assigned manager wins and later ones are destroyed by
    /// the setter.
    /// </summary>
    static GameModManager instance;
    public LogMode logMode;
    public enum LogMode
    {
        Editor,
        All,
        None
    }

    public enum STATUS
    {
        Scanning,
        LoadingMod,
        Done
    }

    public static readonly string moddingRootFolderName = "Modding";
    public static readonly string moddingOrderFileName = "Modding Order.mod";
    /// <summary>
    /// Starts as Done so the first public call passes CheckValid and triggers the initial scan.
    /// </summary>
    static STATUS _status = STATUS.Done;
    static string _loadingMod = string.Empty;
    static float _progressMod = 0;
    static float _progressOverall = 0;

    /// <summary>
    /// All the loaded bundles
    /// </summary>
    static List<AssetBundle> listLoadedBundles = new List<AssetBundle>();
    /// <summary>
    /// Maps the paths in modding folder and the corresponding loaded bundles
    /// </summary>
    static Dictionary<string, AssetBundle> path2ABundleMapper = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// All the mods that managed to load all resources into modBundle (does not mean it's loaded
    /// </summary>
    static List<ModBundle> allModBundles = new List<ModBundle>();
    /// <summary>
    /// All the mods in directory
    /// </summary>
    static List<string> allModFiles = new List<string>();

    /// <summary>
    /// All the loading mods
    /// </summary>
    static List<string> loadingModFiles = new List<string>();

    /// <summary>
    /// Replaced wholesale by ArrangeModOrder from the order file; kept non-null so SaveModOrder on
    /// quit always has a list to write.
    /// </summary>
    static List<ModOrder> modOrder = new List<ModOrder>();

    /// <summary>
    /// Cached copy of the instance's log mode so DumpToLog still respects the last setting when no
    /// instance exists.
    /// </summary>
    static LogMode logModeGlobal = LogMode.None;

    public static GameModManager Instance
    {
        get
        {
            return instance;
        }
        private set
        {
            // A null assignment is ignored, so Instance is never cleared through this setter.
            if (value)
            {
                if (!instance)
                {
                    instance = value;
                }
                else
                {
                    if (GameConsole.DebugMode) Debug.LogError("Only one instance of Mod Manager is allowed. Deleting the newly created instance....");
                    // Destroys only the duplicate component, not its GameObject.
                    Destroy(value);
                }
            }
        }
    }

    /// <summary>
    /// Indicates the current situation of the manager
    /// </summary>
    public static STATUS status
    {
        get
        {
            return _status;
        }
        private set
        {
            _status = value;
        }
    }

    /// <summary>
    /// The mod currently being loaded (actually the last mod loaded)
    /// </summary>
    public static string loadingMod
    {
        get
        {
            return _loadingMod;
        }
        private set
        {
            _loadingMod = value;
        }
    }

    /// <summary>
    /// Progress of the Mod period
    /// </summary>
    public static float progressMod
    {
        get
        {
            return _progressMod;
        }
        private set
        {
            _progressMod = value;
        }
    }

    /// <summary>
    /// Progress of the entire loading session
    /// </summary>
    public static float progressOverall
    {
        get
        {
            return _progressOverall;
        }
        private set
        {
            _progressOverall = value;
        }
    }

    /// <summary>
    /// Logs only when the mode is All, or Editor while running in the editor; None suppresses
    /// everything.
    /// </summary>
    static void DumpToLog(string message)
    {
        if (Instance)
        {
            logModeGlobal = Instance.logMode;
        }
        if (logModeGlobal == LogMode.All || (Application.isEditor && logModeGlobal == LogMode.Editor))
            Debug.Log(message);
    }

    public static string ModdingPath
    {
        get
        {
            // Mods are split per platform, e.g. "Modding/WindowsPlayer", because bundles built for
            // one platform do not load on another.
            return Path.Combine(moddingRootFolderName, Application.platform.ToString());
        }
    }
    public static string ModdingOrderFilePath
    {
        get
        {
            return Path.Combine(moddingRootFolderName, moddingOrderFileName);
        }
    }

    #region File Methods
    /// <summary>
    /// Checks if this class is in valid condition for modding purposes
    /// </summary>
    static bool CheckValid()
    {
        // Any scan or load in progress makes every public entry point bail out, so two loads never
        // interleave over the shared lists.
        if (status != STATUS.Done)
        {
            return false;
        }
        if (allModFiles.Count <= 0)
        {
            // An empty file list triggers a rescan, so an empty folder is rescanned on every call;
            // validity is still reported as true.
            Refresh();
        }
        return true;
    }

    /// <summary>
    /// Finds all the mods within the directory
    /// </summary>
    static void GetAllModFiles()
    {
        // Marked busy during the scan so a reentrant call through CheckValid returns early.
        status = STATUS.LoadingMod;
        try
        {
            allModFiles.Clear();

            // Recursive and unfiltered: every file under the platform folder, including
            // subfolders, counts as a mod.
            allModFiles.AddRange(Directory.GetFiles(ModdingPath, "*.*", SearchOption.AllDirectories));

            //Remove the mods not exist in the file system anymore
            allModBundles.RemoveAll(item => !allModFiles.Contains(item.filePath));

            //Add new mods added to the file system
            foreach (string path in allModFiles)
            {
                // Keeps existing ModBundle entries, with their names and loaded flags, for files
                // that are still present; only new paths get a fresh unnamed entry.
                if (allModBundles.Find(item => item.filePath == path) == null)
                {
                    allModBundles.Add(new ModBundle(string.Empty, path));
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }

        DumpToLog(string.Format("Detected {0} mod(s)", allModFiles.Count));
        // Reset even after an exception, since the catch does not rethrow; otherwise the manager
        // would stay stuck in LoadingMod.
        status = STATUS.Done;
    }

    /// <summary>
    /// Get a valid mod bundle by its name
    /// </summary>
    static ModBundle GetModBundleByName(string name)
    {
        //Remove nulls
        allModBundles.RemoveAll(item => item == null);

        // Returns the first match; mods not loaded yet have an empty name, so looking up an empty
        // string can hit any of them.
        return allModBundles.Find(item => item.modName == name);
    }

    /// <summary>
    /// Scan for any new mods in directory and update mod lists
    /// </summary>
    public static void Refresh()
    {
        try
        {
            //Reset level mod list
            if (GameSettings.Instance)
            {
                // Mod levels are added again on each load, so the list is cleared here to avoid
                // duplicates after a rescan.
                GameSettings.Instance.graphicalModLevelList.Clear();
            }

            // A freshly created folder is not scanned on this call; the file list stays empty
            // until the next Refresh.
            if (!Directory.Exists(ModdingPath))
            {
                Directory.CreateDirectory(ModdingPath);
                DumpToLog("Created directory");
            }
            //Refresh global variables;
            else
            {
                GetAllModFiles();
            }

            if (!File.Exists(ModdingOrderFilePath))
            {
                // Creates an empty order file; loading it later may fail or return null, which
                // ArrangeModOrder handles by falling back to an empty list.
                using (FileStream fs = File.Create(ModdingOrderFilePath))
                {

                }
                DumpToLog("Created order file");
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    //AssetBundles are one per-file so unload bundle would also unload the entire mod file
    #region Unload Mod Methods
    public static bool UnloadMod(ModBundle modBundle, bool unloadEverything)
    {
        // Only mods tracked in the path map can be unloaded through this overload; the call always
        // reports false regardless of the outcome.
        if (modBundle != null && path2ABundleMapper.ContainsKey(modBundle.filePath))
        {
            UnloadMod(path2ABundleMapper[modBundle.filePath], unloadEverything);
        }
        return false;
    }
    /// <summary>
    /// Remove references to the loaded bundle and unload it
    /// </summary>
    /// <param name="bundle">The loaded bundle of the mod file</param>
    /// <param name="unloadEverything">If set to false, it does not unload the resources that come with the mod file</param>
    public static bool UnloadMod(AssetBundle bundle, bool unloadEverything)
    {
        // Refuses while a scan or load runs; LoadMods lets its own calls through.
        if (status != STATUS.Done)
        {
            return false;
        }

        if (bundle != null)
        {
            //Remove the loaded bundle from the list
            listLoadedBundles.Remove(bundle);

            //Set the loaded status of scanned mods
            ModBundle modBundle = GetModBundleByName(bundle.name);
            if (modBundle)
            {
                modBundle.loaded = false;

                path2ABundleMapper.Remove(modBundle.filePath);
            }


            //Finally unload the bundle
            bundle.Unload(unloadEverything);
        }
        return true;
    }

    /// <summary>
    /// Drops the mod from the scanned lists as well as unloading it, so it stays gone until the
    /// next directory scan.
    /// </summary>
    public static void RemoveMod(ModBundle bundle)
    {
        if (bundle != null)
        {
            string filePath = bundle.filePath;
            UnloadMod(bundle, true);
            allModFiles.Remove(filePath);
            allModBundles.Remove(bundle);
        }
    }

    public static void RemoveMod(string name)
    {
        RemoveMod(GetModBundleByName(name));
    }

    /// <summary>
    /// Calls UnloadMod on every loaded bundles
    /// </summary>
    /// <param name="unloadEverything">If set to true, mod resources will be unloaded even after UnloadMod</param>
    public static bool UnloadAllMod(bool unloadEverything)
    {
        if (status != STATUS.Done)
        {
            return false;
        }

        //Unload mods that already loaded
        //Save to an array so the original list can be modified during this process
        AssetBundle[] loadedBundles = listLoadedBundles.ToArray();
        foreach (AssetBundle bundle in loadedBundles)
        {
            UnloadMod(bundle, unloadEverything);
        }
        return true;
    }

    /// <summary>
    /// Calls UnloadMod on every loaded bundles that contain a StreamedSceneAssetBundle
    /// </summary>
    /// <param name="unloadEverything">If set to true, mod resources will be unloaded even after UnloadMod</param>
    public static bool UnloadAllSceneMod(bool unloadEverything)
    {
        if (status != STATUS.Done)
        {
            return false;
        }

        //Unload mods that already loaded
        foreach (AssetBundle bundle in listLoadedBundles)
        {
            if (bundle != null && bundle.isStreamedSceneAssetBundle)
            {
                //Set the loaded status of scanned mods
                ModBundle modBundle = GetModBundleByName(bundle.name);
                if (modBundle)
                {
                    modBundle.loaded = false;
                }


                //Finally unload the bundle
                bundle.Unload(unloadEverything);
            }
        }


        //Remove nulls
        listLoadedBundles.RemoveAll(item => item == null);

        return true;
    }

    #endregion

    #endregion

    #region Mod Loading
    /// <summary>
    /// One entry of the persisted load order; path is compared with the scanned file paths as-is.
    /// </summary>
    [Serializable]
    public class ModOrder
    {
        public bool isIncluded = false;
        public string path = string.Empty;
    }

    /// <summary>
    /// Update modding order. Every loading of mods would put the mods in the order inside this file first.
    /// </summary>
    static void SaveModOrder()
    {
        try
        {
            SaveAndLoad<List<ModOrder>>.Save(ModdingOrderFilePath, modOrder);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    /// Moding order is the order that will be appiled when loading mods. Here is the process:
    /// Check the ordering directory, put the mod names in order in an array loadingModFiles.
    /// Scan the entire modding order, remove mods not exist and put existing mod directory into loading list.
    /// Attach the rest of mods unscanned in ordering file to the array loadingModFiles.
    /// </summary>
    static void ArrangeModOrder()
    {
        // ArrangeModOrder and LoadAllMod both go through CheckValid, so a scan may run twice here
        // on an empty folder.
        if (!CheckValid())
        {
            return;
        }

        try
        {
            modOrder.Clear();
            // A failed load leaves modOrder cleared or null; the null check below restores a
            // usable list.
            modOrder = SaveAndLoad<List<ModOrder>>.Load(ModdingOrderFilePath);
        }
        catch (IOException e)
        {
            Debug.LogError("Cannot open order file: " + e.ToString());
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }

        //Always ready to be used for saving
        if (modOrder == null)
        {
            modOrder = new List<ModOrder>();
        }

        List<string> filesToLoad = new List<string>(allModFiles);

        // Listed mods come first, in file order, and only if they still exist on disk; duplicates
        // in the file are dropped because the path is removed from filesToLoad the first time.
        foreach (ModOrder mod in modOrder)
        {
            if (mod != null && filesToLoad.Contains(mod.path))
            {
                filesToLoad.RemoveAll(item => item.Equals(mod.path));
                loadingModFiles.Add(mod.path);
            }
        }

        // Mods absent from the order file are appended after the ordered ones in scan order, e.g.
        // order [B] with files [A, B, C] gives [B, A, C].
        if (filesToLoad.Count > 0)
        {
            loadingModFiles.AddRange(filesToLoad);
        }
    }

    /// <summary>
    /// Load all mods in directory
    /// </summary>
    public static bool LoadAllMod()
    {
        // Returns false when busy or when no instance is available to run the coroutine; the
        // queued files stay in loadingModFiles and Awake picks them up later.
        if (!CheckValid())
        {
            return false;
        }

        ArrangeModOrder();
        if (Instance)
        {
            Instance.StartCoroutine(Instance.LoadMods());
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Load mods by names
    /// </summary>
    /// <param name="mods">Paths of bundles, or names of mods</param>
    public static bool LoadMods(params string[] mods)
    {
        if (!CheckValid())
        {
            return false;
        }

        foreach (string mod in mods)
        {
            if (allModFiles.Contains(mod))
            {
                loadingModFiles.Add(mod);
            }
            else
            {
                ModBundle modBundle = allModBundles.Find(item => item != null && item.modName == mod);
                if (modBundle)
                {
                    loadingModFiles.Add(modBundle.filePath);
                }
            }
        }

        if (Instance)
        {
            Instance.StartCoroutine(Instance.LoadMods());
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Load multiple mods as a routine
    /// </summary>
    IEnumerator LoadMods()
    {
        // Blocks every other public operation until the routine finishes; its own UnloadMod calls
        // below pass with the status set to Done for the call.
        status = STATUS.LoadingMod;

        // Snapshot so the loop is unaffected by the per-file removal from loadingModFiles below.
        string[] allMods = loadingModFiles.ToArray();

        for (int i = 0; i < allMods.Length; i++)
        {
            // The path as scanned, so it matches the entries of allModBundles and loadingModFiles.
            string modPath = allMods[i];

            // Fraction of files started so far, e.g. the third of four files shows 2/4 = 0.5; it
            // never reaches 1 inside the loop.
            progressOverall = i;
            progressOverall /= allMods.Length;

            DumpToLog("Loading: " + modPath);
            AssetBundle loadedBundle = null;
            bool isFailed = false;

            progressMod = 0;
            // The editor loads synchronously, so the stall timeout applies only in builds.
            if (Application.isEditor)
            {
                loadedBundle = AssetBundle.LoadFromFile(modPath);
            }
            else
            {
                AssetBundleCreateRequest creatRequest = AssetBundle.LoadFromFileAsync(modPath);

                float lastProgress = 0;
                float stallTime = 0;
                //Wait for the creating to finish
                while (!creatRequest.isDone)
                {
                    progressMod = creatRequest.progress;

                    // Stall time grows only while progress is unchanged, summed over frame times;
                    // any change resets it, so the load is abandoned only after 5 seconds with no
                    // progress at all.
                    if (lastProgress == progressMod)
                    {
                        stallTime += Time.deltaTime;
                    }
                    else
                    {
                        stallTime = 0;
                    }

                    if (stallTime >= maxRequestStallTime)
                    {
                        if (creatRequest.assetBundle != null) creatRequest.assetBundle.Unload(true);
                        Debug.LogError("File " + modPath + " cannot be loaded. Loading stalls for too long....");
                        isFailed = true;
                        break;
                    }

                    lastProgress = progressMod;
                    yield return new WaitForEndOfFrame();
                }

                // False after a stall break, leaving loadedBundle null so the file is skipped.
                if (creatRequest.isDone)
                    loadedBundle = creatRequest.assetBundle;
            }

            //Check System
            if (loadedBundle)
            {
                DumpToLog("Loaded mod. Decompressing....");
                listLoadedBundles.Add(loadedBundle);
                path2ABundleMapper[modPath] = loadedBundle;

                // Matched by the scanned path; the name taken from the bundle is what later lookups by
                // name and UnloadMod rely on.
                ModBundle modBundle = allModBundles.Find(item => item.filePath.Equals(modPath));
                if (modBundle != null)
                {
                    modBundle.modName = loadedBundle.name;
                    modBundle.loaded = true;
                }

                if (loadedBundle.isStreamedSceneAssetBundle)
                {
                    List<string> allScenePaths = new List<string>(loadedBundle.GetAllScenePaths());
                    if (allScenePaths.Count > 0)
                    {
                        // Scene bundles register levels only through a scene whose path contains
                        // this marker; other scenes in the bundle are ignored here.
                        string directiveScenePath = allScenePaths.Find(item => item.Contains(ModdingDirective.sceneModDirectiveName));
                        if (!string.IsNullOrEmpty(directiveScenePath))
                        {
                            if (Application.isEditor)
                            {
                                Debug.Log("Found directive scene....");
                            }
                            string directiveSceneName = Path.GetFileNameWithoutExtension(ModdingDirective.sceneModDirectiveName);
                            // Loaded additively so the current scene stays, and only for the
                            // length of one frame, while the directive registers itself.
                            SceneManager.LoadScene(directiveSceneName, LoadSceneMode.Additive);
                            //Wait for directive to be registered
                            yield return new WaitForEndOfFrame();

                            if (ModdingDirective.allDirective.Length > 0)
                            {
                                // The directive registered most recently is assumed to come from
                                // the scene just loaded.
                                ModdingDirective moddingDirective = ModdingDirective.allDirective.Last();

                                if (moddingDirective)
                                {
                                    moddingDirective.name += " of " + loadedBundle.name;

                                    foreach (LevelInfo level in moddingDirective.scenes)
                                    {
                                        // Each level records its bundle path so it can be found
                                        // again later, after the bundle itself is unloaded below.
                                        level.bundlePath = modPath;
                                        level.name = Path.GetFileNameWithoutExtension(level.name);
                                        // Assumes GameSettings.Instance exists whenever a mod
                                        // provides scenes.
                                        GameSettings.Instance.graphicalModLevelList.Add(level);
                                    }

                                    // Kept alive past the temporary scene's unload, since skin
                                    // injection and the mod's levels still refer to it.
                                    DontDestroyOnLoad(moddingDirective);

                                    //Save reference
                                    if (modBundle)
                                    {
                                        modBundle.directive = moddingDirective;
                                    }

                                    Debug.Log("Added " + moddingDirective.scenes.Length + " scenes");
                                }
                                else
                                {
                                    Debug.LogError("No mod directive found");
                                }
                            }
                            //After done unload temp scene
                            SceneManager.UnloadScene(directiveSceneName);
                        }
                    }

                    status = STATUS.Done;
                    UnloadMod(loadedBundle, false);
                    status = STATUS.LoadingMod;

                }
                else
                {
                    List<string> allAssetPaths = new List<string>(loadedBundle.GetAllAssetNames());
                    bool corrupted = true;

                    // Asset names are lowercase, so the marker is compared in lowercase.
                    string directivePath = allAssetPaths.Find(item => item.Contains(ModdingDirective.modDirectiveObjectName.ToLower()));
                    if (!string.IsNullOrEmpty(directivePath))
                    {
                        UnityEngine.Object directiveBase = loadedBundle.LoadAsset(directivePath);
                        if (directiveBase != null)
                        {
                            // Instantiated so the directive object lives independently of the
                            // bundle asset and can be kept across scenes.
                            UnityEngine.Object directiveActual = Instantiate(directiveBase);
                            if (directiveActual != null && directiveActual.GetType() == typeof(GameObject))
                            {
                                ModdingDirective moddingDirective = ((GameObject)directiveActual).GetComponent<ModdingDirective>();

                                if (moddingDirective)
                                {
                                    DontDestroyOnLoad(moddingDirective.gameObject);
                                    corrupted = false;
                                }
                            }
                        }
                    }

                    if (corrupted)
                    {
                        // Bundles with no usable directive are dropped from the mod lists and
                        // unloaded.
                        status = STATUS.Done;
                        RemoveMod(modBundle);
                        status = STATUS.LoadingMod;
                    }
                    else
                    {
                        status = STATUS.Done;
                        UnloadMod(loadedBundle, false);
                        status = STATUS.LoadingMod;
                    }
                }

            }

            //Remove this file
            loadingModFiles.Remove(modPath);
        }

        loadingMod = string.Empty;
        loadingModFiles.Clear();
        progressOverall = 0;

        try
        {
            // Runs once after every file has been tried, so the last replacement found across mods
            // decides each skin.
            ModInjection();
        }
        catch (Exception e)
        {
            Debug.LogError("Mod injection failed: " + e.ToString());
        }

        status = STATUS.Done;
    }

    /// <summary>
    /// Swaps the skin rig of each distinct character prefab across all game rules for the first
    /// matching directive replacement, keeping the old animator and equipment where the new rig
    /// lacks them.
    /// </summary>
    static void ModInjection()
    {
        List<UnityEngine.Object> injectedObjects = new List<UnityEngine.Object>();

        //Replace character 
        if (GameSettings.Instance)
        {
            foreach (GameRuleBase rule in GameSettings.Instance.allGameRules)
            {
                if (rule)
                {
                    foreach (GameObject playerPrefab in rule.playerPrefabs)
                    {
                        if (playerPrefab)
                        {
                            BSStandardCharacter playerPrefabCharacter = playerPrefab.GetComponent<BSStandardCharacter>();
                            // Prefabs shared by several rules are processed only once.
                            if (playerPrefabCharacter && !injectedObjects.Contains(playerPrefabCharacter))
                            {
                                // Captured before the swap so they can fill gaps in the
                                // replacement rig.
                                RuntimeAnimatorController animatorToPut = null;
                                EquipmentRig equipmentToPut = null;
                                if (playerPrefabCharacter.skinPrefab)
                                {
                                    if (playerPrefabCharacter.skinPrefab.AnimatorComponent)
                                        animatorToPut = playerPrefabCharacter.skinPrefab.AnimatorComponent.runtimeAnimatorController;
                                    equipmentToPut = playerPrefabCharacter.skinPrefab._equipmentRigPrefab;
                                }

                                CharacterRig newSkinRig = null;

                                ModdingDirective modDirective = null;

                                switch (playerPrefabCharacter.characterTag)
                                {
                                    case GarlaToTag.Temiko:
                                        {
                                            modDirective = ModdingDirective.Find(item => item.Temiko_Replacement);
                                            if (modDirective)
                                            {
                                                newSkinRig = modDirective.Temiko_Replacement.GetComponent<CharacterRig>();
                                            }
                                            break;
                                        }
                                    case GarlaToTag.Trianga:
                                        {
                                            modDirective = ModdingDirective.Find(item => item.Trianga_Replacement);
                                            if (modDirective)
                                            {
                                                newSkinRig = modDirective.Trianga_Replacement.GetComponent<CharacterRig>();
                                            }
                                            break;
                                        }
                                    case GarlaToTag.Quadra:
                                        {
                                            modDirective = ModdingDirective.Find(item => item.Quadra_Replacement);
                                            if (modDirective)
                                            {
                                                newSkinRig = modDirective.Quadra_Replacement.GetComponent<CharacterRig>();
                                            }
                                            break;
                                        }
                                    case GarlaToTag.Pentaga:
                                        {
                                            modDirective = ModdingDirective.Find(item => item.Pentaga_Replacement);
                                            if (modDirective)
                                            {
                                                newSkinRig = modDirective.Pentaga_Replacement.GetComponent<CharacterRig>();
                                            }
                                            break;
                                        }
                                }

                                if (newSkinRig)
                                {
                                    // Replaces the prefab asset's field, so every later spawn of
                                    // this prefab uses the modded skin.
                                    playerPrefabCharacter.skinPrefab = newSkinRig;

                                    if (newSkinRig.AnimatorComponent)
                                    {
                                        if (!newSkinRig.AnimatorComponent.runtimeAnimatorController)
                                        {
                                            if (animatorToPut)
                                            {
                                                newSkinRig.AnimatorComponent.runtimeAnimatorController = animatorToPut;
                                            }
                                        }
                                    }
                                    if (!newSkinRig._equipmentRigPrefab)
                                    {
                                        if (equipmentToPut)
                                        {
                                            newSkinRig._equipmentRigPrefab = equipmentToPut;
                                        }
                                    }

                                    //!!!!must call this after replacing the skin rig!!!!
                                    newSkinRig.Validate();
                                }
                                injectedObjects.Add(playerPrefabCharacter);
                            }
                        }
                    }
                }
            }
        }


    }
    #endregion

    void Awake()
    {
        Instance = this;

        // A duplicate, destroyed by the setter, starts no second load over the shared lists.
        if (Instance != this)
        {
            return;
        }
        logModeGlobal = Instance.logMode;

        //You awake when you have un-initialized mods
        if (allModFiles.Count <= 0) ArrangeModOrder();
        if (loadingModFiles.Count > 0)
        {
            StartCoroutine(LoadMods());
        }
    }

    private void OnApplicationQuit()
    {
        // Stops any load in progress first; otherwise its status would stay LoadingMod and
        // UnloadAllMod would refuse to run.
        StopAllCoroutines();
        SaveModOrder();
        UnloadAllMod(true);
    }
}
