/*
 * Defines the abstract base for game rules: subclasses supply RuleParameter and state sync, and
 * this class supplies spawning, resetting, AI handling, team balancing and timed rule messages.
 * Characters are created with Network.Instantiate at random points inside MapSettings spawn
 * volumes. Resets run locally and, on the server, are forwarded to the other peers through
 * GameRuleRPC. Static delegates and a single CurrentPlayingGameRule slot let other code follow the
 * rule that is running. RuleParameter must be assigned before Initialize, because Initialize
 * builds the teams from its teamCount. OnDestroy clears the teams and stops every coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using GarlaTo.Common;
using Object = UnityEngine.Object;
using XInputDotNetPure;
using CustomAttributes;

namespace GarlaTo.GameRule
{
    /// <summary>
    /// Base class for any game rule to extends.
    /// </summary>
    public abstract class GameRuleBase : BSObjectBehaviour
    {
        #region Private Variables

        /// <summary>
        /// Backing field for CurrentPlayingGameRule. It is filled only while empty, so a new rule
        /// can take the slot only after the previous one has been destroyed.
        /// </summary>
        private static GameRuleBase currentPlayingGameRule;

        #endregion

        #region Public Fields

        [FieldMetaData("Rule Name", Visibility.Off)]
        public string ruleName = "Base class for every game rule.";

        [FieldMetaData("Rule Description", Visibility.Off)]
        public string ruleDescription = "This class is empty, extends this class for custom game rule.";

        [FieldMetaData("Player Prefabs", Visibility.Off)]
        public GameObject[] playerPrefabs;

        public Sprite preview;

        /// <summary>
        /// Method to use when <see cref="GameRuleBase"/> instance start playing and when instantiated.
        /// </summary>
        public static OnStartGameRule onStartGameRule;

        /// <summary>
        /// Method to use when <see cref="GameRuleBase"/> instance stopped playing and when destroyed.
        /// </summary>
        public static OnEndGameRule onEndGameRule;

        /// <summary>
        /// Current AI level of the game.
        /// </summary>
        public static AI_Level globalAILevel = AI_Level.Regular;

        #endregion

        #region Protected Fields

        /// <summary>
        /// Every rule starts in INTERMISSION and changes state only through ChangeGameState.
        /// </summary>
        protected GameState currentGameState = GameState.INTERMISSION;

        protected string ruleEventMessage;

        protected float roundTimer;

        #endregion

        public delegate void OnStartGameRule(GameRuleBase gameRule);

        public delegate void OnEndGameRule();

        /// <summary>
        /// Current playing <see cref="GameRuleBase"/>.
        /// </summary>
        public static GameRuleBase CurrentPlayingGameRule
        {
            get { return currentPlayingGameRule; }
            // The Unity bool conversion treats a destroyed rule as empty. Assigning null, or
            // assigning while a live rule holds the slot, is ignored.
            set { if (!currentPlayingGameRule && value) currentPlayingGameRule = value; }
        }

        /// <summary>
        /// Current state of game. Can be use for voting or like a normal game.
        /// </summary>
        public GameState CurrentGameState
        {
            get { return currentGameState; }
        }

        public string RuleEventMessage
        {
            get { return ruleEventMessage; }
            protected set { ruleEventMessage = value; }
        }

        public float RoundTimer
        {
            get { return roundTimer; }
            protected set { roundTimer = value; }
        }

        public abstract RuleParametersBase RuleParameter { get; set; }

        public TeamManager teamManager = new TeamManager();

        protected List<BasicCharacterBase> listSpawnedAIs = new List<BasicCharacterBase>();

        /// <summary>
        /// The null check is needed because the delegate is null while nothing has subscribed.
        /// </summary>
        public static void InvokeOnStartGameRule(GameRuleBase gameRule)
        {
            if(onStartGameRule != null)
            {
                onStartGameRule(gameRule);
            }
        }

        public static void InvokeOnEndGameRule()
        {
            if(onEndGameRule != null)
            {
                onEndGameRule();
            }
        }

        public virtual string GetCharacterNotification(BasicCharacterBase character)
        {
            return string.Empty;
        }

        protected virtual IEnumerator ScoreEvaluationCoroutine(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            Debug.Log("Evaluating score...");
        }

        #region Tweening method

        /// <summary>
        /// Moves a character off an overflowing team. When its team is one of the overflow teams
        /// and GetShortageTeam returns a team other than -1, the team on the character's
        /// NetPlayerViewer entry is reassigned; character.team itself is not changed here.
        /// </summary>
        protected virtual void BalanceCharacterTeam(BasicCharacterBase character)
        {
            if(character)
            {
                var overflowTeams = new List<int>(teamManager.GetOverflowTeams());

                if(overflowTeams.Contains(character.team))
                {
                    var shortedTeam = teamManager.GetShortageTeam();

                    if(shortedTeam != -1)
                    {
                        var netPlayer = NetPlayerViewer.GetViewer((item => item.PlayerMainClass == character));
                        var originalTeam = netPlayer.Team;
                        netPlayer.Team = shortedTeam;
                    }
                    else
                        Debug.LogWarning("No need to transfer " + character.name);
                }
            }
        }

        #region Spawning Methods

        protected virtual Vector3 GetSpawnPosAtSpawnPoint(GameObject position)
        {
            if(!position)
                throw new Exception("No spawn location object supplied!");
            return GetSpawnPosAtSpawnPoint(position.transform);
        }

        /// <summary>
        /// Returns the pivot plus a random offset along each axis of between 0 and half the lossy
        /// scale, always in the positive direction. For example, a scale of (4, 2, 6) gives offsets
        /// up to (2, 1, 3).
        /// </summary>
        protected virtual Vector3 GetSpawnPosAtSpawnPoint(Transform position)
        {
            if (!position)
                throw new Exception("No spawn transform supplied!");

            var spawnedPos = position.position
                + new Vector3(
                    position.lossyScale.x / 2 * UnityEngine.Random.value,
                    position.lossyScale.y / 2 * UnityEngine.Random.value,
                    position.lossyScale.z / 2 * UnityEngine.Random.value
                );

            return spawnedPos;
        }

        protected virtual void ResetCharacterPosition(BasicCharacterBase character, Vector3 position)
        {
            if (!character)
                throw new NullReferenceException("No character to reset.");

            // A body with a rigidbody is moved through the rigidbody; otherwise the transform is
            // moved directly.
            if(character.RigidbodyComponent)
            {
                character.RigidbodyComponent.position = position;
            }
            else
            {
                character.transform.position = position;
            }
        }
        
        protected virtual void ResetCharacterPosition(BasicCharacterBase character, GameObject position)
        {
            if (!position)
                throw new NullReferenceException("No position specified.");

            ResetCharacterPosition(character, position.transform);
        }

        /// <summary>
        /// Picks a random point inside the spawn volume, then delegates to the Vector3 overload.
        /// </summary>
        protected virtual void ResetCharacterPosition(BasicCharacterBase character, Transform position)
        {
            var spawnPos = GetSpawnPosAtSpawnPoint(position);
            ResetCharacterPosition(character, spawnPos);
        }

        #endregion

        /// <summary>
        /// Resets the character with <see cref="ResetFlag.All"/>.
        /// </summary>
        /// <param name="character">Character to reset.</param>
        public virtual void ResetCharacter(BasicCharacterBase character)
        {
            ResetCharacter(character, ResetFlag.All);
        }

        /// <summary>
        /// All is a separate bit, not the union of the other two. ResetCharacter treats All as
        /// implying State, and Position has no local effect in this class; it is only passed along
        /// in the RPC.
        /// </summary>
        [Flags]
        public enum ResetFlag { All = 1, State = 2, Position = 4 }

        public virtual void ResetCharacter(BasicCharacterBase character, ResetFlag flag)
        {
            if(character)
            {
                if (flag.HasFlag(ResetFlag.State) || flag.HasFlag(ResetFlag.All))
                    character.Reset();

                // Called for every flag. On a client that receives ResetCharacterRPC this runs
                // again but sends nothing, because Network.isServer is false, so resets do not
                // bounce back.
                InvokeResetRPC(character, flag);
            }
        }

        protected virtual void InvokeResetRPC(BasicCharacterBase character, ResetFlag flag)
        {
            // Sends only from the server, only when the shared GameRuleRPC exists and only when
            // the character has a NetworkView. The flag travels as an int so that it can be an RPC
            // argument.
            if (Network.isServer && GameRuleRPC.Instance && character.NetworkViewComponent)
                GameRuleRPC.Instance.RPCCall("ResetCharacterRPC", RPCMode.Others, new object[]
                {
                    character.NetworkViewComponent.viewID, (int) flag
                });
        }

        [RPC]
        protected virtual void ResetCharacterRPC(NetworkViewID characterID, int flag)
        {
            // An unknown view id, or a view without a BasicCharacterBase, ends up ignored through
            // the null check in ResetCharacter.
            var netView = NetworkView.Find(characterID);

            if (netView)
                ResetCharacter(netView.GetComponent<BasicCharacterBase>(), (ResetFlag) flag);
        }

        #region GameState

        protected virtual void ChangeGameState(GameState value)
        {
            currentGameState = value;
        }

        [RPC]
        protected virtual void ChangeGameStateRPC(string value)
        {
            // The state arrives as an XML string and is deserialized with Utils.XMLStringToObject
            // before it is applied.
            var state = (GameState) Utils.XMLStringToObject(value, typeof (GameState));
            ChangeGameState(state);
        }

        #endregion

        public BasicCharacterBase CreatePlayer(int index)
        {
            return CreatePlayer(index, 0);
        }

        public BasicCharacterBase CreatePlayer(GameObject character) { return CreatePlayer(character, 0); }

        public BasicCharacterBase CreatePlayer(int index, int team)
        {
            return CreatePlayer(index, team, false, -1);
        }

        public BasicCharacterBase CreatePlayer(GameObject character, int team)
        {
            return CreatePlayer(character, team, false, -1);
        }

        /// <summary>
        /// The index selects from playerPrefabs and must be within its bounds.
        /// </summary>
        public BasicCharacterBase CreatePlayer(int index, int team, bool isAI, float AILevel)
        {
            return CreatePlayer(playerPrefabs[index], team, isAI, AILevel);
        }

        /// <summary>
        /// Team N spawns at spawnPos[N-1]. Team 0 picks a random point: for example, Random.value
        /// 0.57 with 3 spawn points gives 57 % 3 = 0. Without spawn points the character appears at
        /// the origin.
        /// </summary>
        public BasicCharacterBase CreatePlayer(GameObject character, int team, bool isAI, float AILevel)
        {
            var spawnedPos = new Vector3();

            if (MapSettings.Instance.spawnPos.Length > 0)
            {
                int spawnIndex = team - 1;

                if (team == 0)
                    spawnIndex = (int)(UnityEngine.Random.value * 100) % MapSettings.Instance.spawnPos.Length;

                spawnedPos = GetSpawnPosAtSpawnPoint(MapSettings.Instance.spawnPos[spawnIndex]);
            }

            return CreatePlayer(character, team, isAI, AILevel, spawnedPos);
        }

        public BasicCharacterBase CreatePlayer(int index, int team, bool isAI, float AILevel, Vector3 spawnPosition)
        {
            return CreatePlayer(playerPrefabs[index], team, isAI, AILevel, spawnPosition);
        }

        public BasicCharacterBase CreatePlayer(GameObject character, int team, bool isAI, float AILevel, Vector3 spawnPosition)
        {

            // Spawns the prefab for all peers in group 0. The "(Clone)" suffix Unity adds is then
            // stripped from the name.
            var player = Network.Instantiate(character.gameObject, spawnPosition, Quaternion.identity, 0) as GameObject;
            player.name = player.name.Replace("(Clone)", string.Empty);
            var spawnedCharacter = player.GetComponent<BasicCharacterBase>();

            spawnedCharacter.controlledByAI = isAI;
            spawnedCharacter.team = team;
            spawnedCharacter.AILevel = AILevel;

            // The AI prefix is added after the suffix is stripped, so AI characters are named
            // "[AI]<prefab name>".
            if (isAI)
                spawnedCharacter.name = "[AI]" + spawnedCharacter.name;

            return spawnedCharacter;
        }


        /// <summary>
        /// Coroutine that spawns number AIs, one every 0.1 seconds, each from a random prefab. With
        /// teamCount &gt; 0 the teams are assigned round-robin from 1: for example, teamCount 2 and
        /// number 5 give teams 1, 2, 1, 2, 1. Otherwise every AI goes to team 0 and uses a random
        /// spawn point.
        /// </summary>
        public virtual IEnumerator SpawnPlayerAI(int number)
        {
            int spawned = 0;
            int startTeam = 0;

            if (RuleParameter.teamCount > 0)
                startTeam = 1;

            while (spawned < number)
            {
                int aiLevel = 5;
                
                // Without GameSettings the level stays 5. Range's int maximum is exclusive, so
                // Weak gives 0–2, Regular 3–4, Hard 5–6 and Expert 7–9.
                if(GameSettings.Instance)
                switch (globalAILevel)
                {
                    case AI_Level.Weak:
                        aiLevel = UnityEngine.Random.Range(0, 3);
                        break;
                    case AI_Level.Regular:
                        aiLevel = UnityEngine.Random.Range(3, 5);
                        break;
                    case AI_Level.Hard:
                        aiLevel = UnityEngine.Random.Range(5, 7);
                        break;
                    case AI_Level.Expert:
                        aiLevel = UnityEngine.Random.Range(7, 10);
                        break;
                }
                
                BasicCharacterBase createdAI
                    = CreatePlayer(UnityEngine.Random.Range(0, playerPrefabs.Length), startTeam, true, aiLevel);

                // Each AI also gets a NetPlayerViewer entry linked to its character, which
                // DestroyAI later removes as well.
                var netViewer = NetPlayerViewer.CreatePlayerID("[AI]", startTeam, true);
                if(netViewer && createdAI)
                    netViewer.PlayerMainGameObject = createdAI.gameObject;


                spawned++;

                if(RuleParameter.teamCount > 0)
                {
                    startTeam++;
                    if (startTeam > RuleParameter.teamCount)
                        startTeam = 1;
                }

                // The list is what ClearAllAIPlayers and DestroyAI work from.
                listSpawnedAIs.Add(createdAI);

                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Does nothing for a null character, for a character not controlled by AI, or on a client.
        /// Otherwise it removes the AI from the list and network-destroys both the character and
        /// its NetViewer object.
        /// </summary>
        public virtual void DestroyAI(BasicCharacterBase AICharacter)
        {
            if (!AICharacter)
                return;

            if (!AICharacter.controlledByAI)
                return;

            if (Network.isClient)
                return;

            if (listSpawnedAIs.Contains(AICharacter))
                listSpawnedAIs.Remove(AICharacter);

            var originalPlayer = AICharacter.NetViewer;

            Debug.Log("Deleting " + AICharacter.name);
            Network.Destroy(AICharacter.gameObject);

            if (originalPlayer)
            {
                Debug.Log("Deleting " + originalPlayer.name);
                Network.Destroy(originalPlayer.gameObject);
            }
        }

        /// <summary>
        /// Iterates over a copy because DestroyAI removes entries from the list. The RemoveAll
        /// afterwards drops entries that are null or already destroyed.
        /// </summary>
        public virtual void ClearAllAIPlayers()
        {
            var arrayOfAIs = listSpawnedAIs.ToArray();

            foreach (var item in arrayOfAIs)
                if (item) DestroyAI(item);

            listSpawnedAIs.RemoveAll((item => !item));
        }

        #endregion

        /// <summary>
        /// Sets the score of the given team; a team number that GetTeam does not resolve is
        /// ignored.
        /// </summary>
        [RPC]
        protected void UpdateScore(int team, int score)
        {
            var teamData = teamManager.GetTeam(team);
            if(teamData)
                teamData.teamScore = score;
        }

        #region Event notification display

        [RPC]
        protected void RemoteDisplayRuleMessage(float delay, string message, float duration)
        {
            StopCoroutine("DisplayRuleMessage");
            StartCoroutine(DisplayRuleMessage(delay, message, duration));
        }

        protected virtual IEnumerator DisplayRuleMessage(string message, float duration)
        {
            return DisplayRuleMessage(0, message, duration);
        }

        /// <summary>
        /// Shows the message after the delay, then clears it after the duration. With a delay and
        /// duration of 0 or less, the message is set and cleared at once.
        /// </summary>
        protected virtual IEnumerator DisplayRuleMessage(float delay, string message, float duration)
        {
            if(delay > 0)
                yield return new WaitForSeconds(delay);

            RuleEventMessage = message;

            if (duration > 0)
                yield return new WaitForSeconds(duration);

            RuleEventMessage = string.Empty;
        }

        #endregion

        #region Network

        public abstract void SyncCurrentState(params NetworkPlayer[] players);

        public abstract void SyncCurrentState(RPCMode mode);

        #endregion

        #region Unity Methods

        /// <summary>
        /// Builds the teams from RuleParameter.teamCount, so the parameters must already be
        /// assigned; GameRuleManager.PlayGame assigns them just before calling this.
        /// </summary>
        public virtual void Initialize()
        {
            teamManager.CreateMultipleTeam(RuleParameter.teamCount);
        }

        public virtual void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
        {
        }

        #region Unity messages

        protected virtual void Start()
        {
        }

        protected virtual void Update()
        {
        }

        /// <summary>
        /// Stopping coroutines here also ends a SpawnPlayerAI run that is still in progress.
        /// </summary>
        protected virtual void OnDestroy()
        {
            teamManager.Clear();

            StopAllCoroutines();
        }

        #endregion

        #endregion
    }
}
