/*
 * Runs at most one game rule at a time from a single scene-level instance. Playable rules come
 * from MapSettings.Instance.supportedGameRules, keeping the first entry of each type. PlayGame
 * checks the request, has the server network-instantiate the GameRuleRPC helper, then clones the
 * rule prefab, gives the clone the active parameters, publishes it as CurrentPlayingGameRule,
 * initializes it and announces the start. StopPlaying announces the end and destroys both the
 * clone and the helper. Each frame, Update keeps the clone active only while NetStart.LevelChanged
 * is true, and cleans up if the clone has vanished.
 */
using UnityEngine;
using System.Collections.Generic;

using System;

using GarlaTo.Common;

using XInputDotNetPure;

using Object = UnityEngine.Object;

namespace GarlaTo.GameRule
{
    public sealed class GameRuleManager : BSObjectBehaviour
    {
        #region Private Variables

        private static GameRuleManager instance;

        #endregion

        #region Public Fields

        public GameRuleRPC _gameRuleRPCPrefab;

        public NetworkStateSynchronization preferredStateSync = NetworkStateSynchronization.Unreliable;

        private GameRuleBase selectedGameRule, instantiatedRule;

        private RuleParametersBase activeParameters = new RuleParametersBase();

        private bool isPlaying;

        #endregion

        /// <summary>
        /// Assigning a second live instance logs a warning and destroys the old component, not its
        /// GameObject. Assigning null replaces the instance without a warning.
        /// </summary>
        public static GameRuleManager Instance
        {
            get { return instance; }
            private set
            {
                if (instance && value)
                {
                    Debug.LogWarning("Already has an instance of " + typeof(GameRuleManager).ToString() + ". Replacing...", value);
                    Destroy(instance);
                }
                instance = value;
            }
        }

        /// <summary>
        /// Static registry in which each rule type appears once, the first registration winning.
        /// Both a repeat of the same object and another object of an already-listed type are
        /// skipped.
        /// </summary>
        private static List<GameRuleBase> registeredGameRule = new List<GameRuleBase>();

        public static void RegisterGameRule(params GameRuleBase[] gameRules)
        {
            foreach (var gameRule in gameRules)
            {
                if (!registeredGameRule.Contains(gameRule) && registeredGameRule.Find((item => item.GetType() == gameRule.GetType())) == null)
                    registeredGameRule.Add(gameRule);
            }
            if (Application.isEditor)
                Debug.Log("Added " + registeredGameRule.Count + " game rule(s)");
        }

        public GameRuleBase[] AllSupportedGameRules
        {
            get
            {
                if (MapSettings.Instance)
                    return ListSupportedGameRules.ToArray();

                return new GameRuleBase[0];
            }
        }

        /// <summary>
        /// Builds a fresh list on each call, skipping nulls and later entries of a type already
        /// seen. For example, [A1, null, A2, B] gives [A1, B].
        /// </summary>
        private List<GameRuleBase> ListSupportedGameRules
        {
            get
            {
                if (MapSettings.Instance)
                {
                    var temp = new List<GameRuleBase>();

                    foreach (var gameRule in MapSettings.Instance.supportedGameRules)
                        if (gameRule && !temp.Contains(gameRule))
                        {
                            var found = temp.Find((item) => item.GetType() == gameRule.GetType());
                            if (!found)
                                temp.Add(gameRule);
                        }

                    temp.RemoveAll((item) => item == null);

                    return temp;
                }

                return new List<GameRuleBase>();
            }
        }

        /// <summary>
        /// The game rule object gets instantiated when the game start to play, and gets destroyed when the game stop playing.
        /// To access the playing <see cref="GameRuleBase"/> object, use <see cref="GameRuleBase.CurrentPlayingGameRule"/> property.
        /// Assigning this property while the game is playing has no effect; stop the currently playing game first.
        /// See: <seealso cref="StopPlaying"/>
        /// </summary>
        public GameRuleBase ActiveGameRule
        {
            // Returns the running clone while there is one, otherwise the selected prefab.
            get
            {
                if (instantiatedRule)
                    return instantiatedRule;

                return selectedGameRule;
            }
            set
            {
                if(!IsPlaying)
                {
                    if(value != null)
                    {
                        selectedGameRule = value;
                        
                        // The selected rule's own parameters replace the current ones only on a
                        // type change; a rule of the same parameter type keeps the parameters
                        // already set.
                        if (ActiveParameters == null || ActiveParameters.GetType() != value.RuleParameter.GetType())
                        {
                            ActiveParameters = selectedGameRule.RuleParameter;
                        }
                    }
                    else
                    {
                        Debug.LogError("Cannot assign game rule with Null!", this);
                    }
                }
            }
        }

        public RuleParametersBase ActiveParameters
        {
            get { return activeParameters; }
            set { if (value != null) activeParameters = value; }
        }

        public bool IsPlaying { get { return isPlaying; } }


        public bool PlayGame()
        {
            return PlayGame(ActiveGameRule);
        }

        /// <summary>
        /// Uses the first supported rule of exactly that type. If none matches, null is passed on
        /// and PlayGame returns false.
        /// </summary>
        public bool PlayGame(Type gameRuleType)
        {
            var theRule = ListSupportedGameRules.Find((item => gameRuleType == item.GetType()));
            return PlayGame(theRule);
        }

        /// <summary>
        /// The checks run in order: null rule, already playing, rule not supported by the map,
        /// missing RPC prefab. Any failed check returns false before anything is created, and a
        /// missing prefab blocks play even without a network.
        /// </summary>
        public bool PlayGame(GameRuleBase gameRule)
        {
            if(gameRule == null)
            {
                Debug.LogError("No game rule to play.");
                return false;
            }

            if (instantiatedRule || IsPlaying)
            {
                Debug.LogWarning("Game is already playing!", this);
                return false;
            }

            if(!ListSupportedGameRules.Contains(gameRule))
            {
                Debug.LogError("Cannot play game. Rule does not registered. Please register the game rule at Map settings gameobject.", this);
                return false;
            }

            if (!_gameRuleRPCPrefab)
            {
                Debug.Log("Cannot play game. Missing RPC manager for game rule. No network synchronization will take place.", this);
                return false;
            }

            // Only the server creates the RPC helper, in the GameRule network group, and keeps it
            // across level loads.
            if(Network.isServer)
            {
                var rpcManager =
                    (Network.Instantiate(_gameRuleRPCPrefab.gameObject, Vector3.zero, Quaternion.identity, (int) BSDataGroup.GameRule) as GameObject)
                    .GetComponent<GameRuleRPC>();

                DontDestroyOnLoad(rpcManager.gameObject);

            }

            // If any step throws, the error is logged and the clone destroyed. isPlaying is set
            // only after Initialize, so a failure before that point returns false.
            try
            {

                ActiveGameRule = gameRule;

                // Validation runs before the rule is cloned.
                ActiveParameters.Validate();

                instantiatedRule = Instantiate(gameRule.gameObject).GetComponent<GameRuleBase>();

                if (GameRuleRPC.Instance)
                {
                    GameRuleRPC.Instance.Observing = instantiatedRule;
                    GameRuleRPC.Instance.NetworkViewComponent.stateSynchronization = preferredStateSync;
                }

                // The parameters are assigned before Initialize because Initialize reads
                // teamCount.
                instantiatedRule.RuleParameter = ActiveParameters;

                // The clone stays inactive until the level has changed; Update switches it on
                // afterwards.
                if (!NetStart.LevelChanged)
                    instantiatedRule.gameObject.SetActive(false);

                if (!Application.isEditor)
                    instantiatedRule.gameObject.hideFlags = HideFlags.HideInHierarchy;

                DontDestroyOnLoad(instantiatedRule.gameObject);

                if (Application.isEditor)
                {
                    Debug.Log("Playing " + instantiatedRule.GetType().AssemblyQualifiedName.RichTextColorWrapper(Color.green) + "\n"
                         + " with parameters \n" + ActiveParameters.GetType().AssemblyQualifiedName.RichTextColorWrapper(Color.red));
                    TestSyncGameRuleType(instantiatedRule.GetType().AssemblyQualifiedName, ActiveParameters.GetType().AssemblyQualifiedName,
                                         Utils.ObjectToXMLString(ActiveParameters));
                }

                // The setter accepts the clone only while no live rule holds the slot.
                GameRuleBase.CurrentPlayingGameRule = instantiatedRule;

                if(GameSettings.Instance)
                {
                    GameRuleBase.globalAILevel = GameSettings.Instance.gameplaySettings.aiLevelGlobal;
                }

                instantiatedRule.Initialize();

                // The Unity bool conversion makes this true only while the clone is alive.
                isPlaying = instantiatedRule;

                // Listeners are notified after Initialize, so they receive a rule whose teams are
                // already built.
                BSEventDistributor.BroadcastEvent(GameRuleManagerEvent.OnStartGameRule, instantiatedRule, SendMessageOptions.DontRequireReceiver);
                GameRuleBase.InvokeOnStartGameRule(instantiatedRule);
            }
            catch (Exception e)
            {

                Debug.LogError(e.ToString(), this);

                if (instantiatedRule)
                    Destroy(instantiatedRule.gameObject);
            }

            return IsPlaying;
        }

        /// <summary>
        /// Editor-only check that the assembly-qualified names resolve back to types through
        /// Type.GetType; a warning is logged when both resolve.
        /// </summary>
        private void TestSyncGameRuleType(string ruleAssemblyName, string ruleParamAssemblyName, string ruleParamData)
        {
            if (Instance)
            {
                var testRuleType = Type.GetType(ruleAssemblyName);
                var testRuleParamType = Type.GetType(ruleParamAssemblyName);

                if (testRuleType != null && testRuleParamType != null)
                {
                    Debug.LogWarning("Found game type!!!");
                }
            }
        }

        /// <summary>
        /// The end notifications fire before the Destroy call on the clone. The helper is destroyed
        /// with Network.Destroy when a connection is active and with Destroy otherwise. isPlaying
        /// is cleared last, even when the clone is already gone.
        /// </summary>
        public void StopPlaying()
        {
            if (!IsPlaying)
            {
                Debug.LogWarning("Game has already stopped playing.", this);
                return;
            }
            if (instantiatedRule)
            {
                BSEventDistributor.BroadcastEvent(GameRuleManagerEvent.OnEndGameRule, null, SendMessageOptions.DontRequireReceiver);
                GameRuleBase.InvokeOnEndGameRule();
                Destroy(instantiatedRule.gameObject);
            }
            if(GameRuleRPC.Instance)
            {
                if (Network.isServer || Network.isClient)
                    Network.Destroy(GameRuleRPC.Instance.gameObject);
                else
                    Destroy(GameRuleRPC.Instance.gameObject);
            }

            isPlaying = false;
        }

        private void OnEnable()
        {
            // Registers this component as the singleton; the setter handles any earlier instance.
            Instance = this;
        }

        private void OnDisable()
        {
            // Clears the singleton only if it still points to this component, so disabling a
            // replaced instance leaves the new one in place.
            if (Instance == this)
                Instance = null;
        }

        private void OnDestroy()
        {
            OnDisable();
        }

        public void OnPlayerConnected(NetworkPlayer player)
        {
        }

        // Use this for initialization
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
            if(instantiatedRule)
            {
                // Keeps the clone's active state matching NetStart.LevelChanged every frame.
                if(instantiatedRule.gameObject.activeInHierarchy != NetStart.LevelChanged)
                    instantiatedRule.gameObject.SetActive(NetStart.LevelChanged);
            }

            // If the clone was destroyed elsewhere, this runs the usual cleanup.
            if (IsPlaying && !instantiatedRule) StopPlaying();
        }

    }
}
