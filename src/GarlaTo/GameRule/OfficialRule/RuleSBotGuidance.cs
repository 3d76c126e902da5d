/*
 * Runs a round-based escort mode. A single bot character spawns at a special spawn point, a team
 * scores by bringing it to its own base, and the team that knocks it out loses points. The server
 * drives a timed state machine from Update through ChangeGameState: PREPARATION, PRE_ROUND,
 * IN_ROUND, END_ROUND, then back to PRE_ROUND until the round count is passed, when it goes to
 * INTERMISSION. Each state change is sent to the other peers as an RPC, while the timer, round
 * number and start flag travel through OnSerializeNetworkView. Character creation and balloon
 * takedowns arrive through static events that Start hooks and OnDestroy unhooks, and Start adds a
 * SpawnPosBehaviour to each spawn position, which OnSBotReachedBase uses to find the scoring team.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Networking;
using GarlaTo.Common;

namespace GarlaTo.GameRule.OfficialRule
{
    public class RuleSBotGuidance : PvpGameRuleOfficial
    {
        /// <summary>
        /// Timings and round count for this mode; Validate forces them into usable ranges.
        /// </summary>
        public class SBotParam : PvpOfficialRuleParams
        {
            [CustomAttributes.FieldMetaData("Round Count")]
            public int roundCount = 30;

            [CustomAttributes.FieldMetaData("Preparation Time (sec)")]
            public float timePreRound = 10.0f;

            [CustomAttributes.FieldMetaData("Round Time (min, 0 = infinite)")]
            public float timePerRound = 2.0f;

            [CustomAttributes.FieldMetaData("Warm up Time (sec)", CustomAttributes.Visibility.DebugOnly)]
            public float timePreparation = 10.0f;

            [CustomAttributes.FieldMetaData("Intermission Time (sec)", CustomAttributes.Visibility.DebugOnly)]
            public int intermissionTime = 15;

            [CustomAttributes.FieldMetaData("Post time (sec)", CustomAttributes.Visibility.DebugOnly)]
            public float timePostRound = 10.0f;
            

            public override void Validate()
            {
                base.Validate();

                // Pre-round time is at least 5 seconds, the same length as the start countdown
                // that Update shows.
                this.timePreRound = Mathf.Clamp(timePreRound, 5, float.PositiveInfinity);
                // A round time of zero or less becomes 3 minutes, so IN_ROUND gets a positive
                // timer after validation.
                if(timePerRound <= 0.0f)
                    timePerRound = 3.0f;
                this.timePreparation = Mathf.Clamp(timePreparation, 0, float.PositiveInfinity);
                this.timePostRound = Mathf.Clamp(timePostRound, 0, float.PositiveInfinity);
                // A round count of zero or less falls back to 30.
                if(roundCount <= 0)
                    roundCount = 30;
                this.respawnTime = Mathf.Clamp(respawnTime, 5, float.PositiveInfinity);

                if(MapSettings.Instance)
                {
                    // Team count is held between 2 and the number of spawn positions, because each
                    // team scores at its own base. This step is skipped while no map settings
                    // exist.
                    this.teamCount = Mathf.Clamp(teamCount, 2, MapSettings.Instance.spawnPos.Length);
                }
            }
        }

        /// <summary>
        /// Only waits. This mode scores at once in OnTakeDownEvent and OnSBotReachedBase, so there
        /// is nothing to evaluate afterwards.
        /// </summary>
        protected override System.Collections.IEnumerator ScoreEvaluationCoroutine(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
        }

        private SBotParam ruleParam = new SBotParam();
        /// <summary>
        /// Gates the countdown in Update; nothing in this class sets it back to false.
        /// </summary>
        private bool startPlaying = false;
        /// <summary>
        /// The setter hands the raw value to the base first and then keeps the converted SBotParam.
        /// If conversion yields null, the previous parameters stay in place.
        /// </summary>
        public override RuleParametersBase RuleParameter
        {
            get
            {
                return ruleParam;
            }
            set
            {
                base.RuleParameter = value;
                SBotParam temp = value.ConvertValue<SBotParam>();
                if(temp != null)
                    this.ruleParam = temp;
            }
        }

        /// <summary>
        /// A character with a wet level of 1 or more is down. It sees a two-digit respawn countdown
        /// while more than 1 second remains (7.6 s shows "08"). It sees the redeploy prompt
        /// otherwise, or when it has no network viewer. Characters that are not down get an empty
        /// string.
        /// </summary>
        public override string GetCharacterNotification(BasicCharacterBase character)
        {
            if (character && character.getWet01() >= 1.0f)
            {
                if (character.NetViewer)
                {
                    if (character.NetViewer.RespawnTime > 1.0f)
                        return "Re-deploy in " + character.NetViewer.RespawnTime.ToString("00");
                    else
                        return "Prepare for redeployment!";
                }
                else
                    return "Prepare for redeployment!";
            }

            return string.Empty;
        }

        public override void SyncCurrentState(params NetworkPlayer[] players)
        {
            base.SyncCurrentState(players);
        }

        public override void SyncCurrentState(RPCMode mode)
        {
            base.SyncCurrentState(mode);
        }

        /// <summary>
        /// Timers only start counting once any character exists; startPlaying reaches clients
        /// through OnSerializeNetworkView. A client adopts the bot when it arrives after the rule
        /// started.
        /// </summary>
        protected void OnCharacterCreated(BasicCharacterBase character)
        {
            if (Network.isClient && !spawnedSbot)
                spawnedSbot = character as BasicMaskMan;
            if (!Network.isServer)
                return;
            startPlaying = true;
        }

        /// <summary>
        /// Server only. Knocking out the bot costs the knocker's team 100 points and ends the
        /// round; a knockout with no source, or by the bot itself, ends the round with no penalty.
        /// Takedowns of anyone else go to TakeDownEval unless the bot made them.
        /// </summary>
        protected void OnTakeDownEvent(BasicCharacterBase source, BasicCharacterBase dest, GarlaToTag weapon)
        {
            if (Network.isServer)
            {
                if(dest == spawnedSbot)
                {
                    if (source && source != spawnedSbot)
                    {
                        TeamData team = teamManager.GetTeam(source.team);
                        if(team != null)
                        {
                            team.teamScore -= 100;
                            // Clients do not run this branch, so the new score is pushed to them
                            // explicitly.
                            GameRuleRPC.Instance.RPCCall("UpdateScore", RPCMode.Others, team.TeamNumber, team.teamScore);
                        }
                    }
                    ChangeGameState(GameState.END_ROUND);
                }
                else if(source != spawnedSbot)
                {
                    TakeDownEval(source, dest);
                }
            }
        }

        /// <summary>
        /// Dispatches on runtime type. BasicTrianga characters get the PVP reset with this mode's
        /// player limit, balancing and team count, and the bot is sent back to a special spawn.
        /// Null and other types are ignored.
        /// </summary>
        public override void ResetCharacter(BasicCharacterBase character, ResetFlag flag)
        {
            if (!character)
                return;
            if (typeof(BasicTrianga).IsAssignableFrom(character.GetType()))
                ResetCharacterPVP(character, flag, ruleParam.maxPlayers, ruleParam.autoBalance, ruleParam.teamCount);
            if (typeof(BasicMaskMan).IsAssignableFrom(character.GetType()))
                ResetMaskMan((BasicMaskMan) character);
        }

        /// <summary>
        /// Moves the bot to a random special spawn point first, then runs the base reset with all
        /// flags. A map without special spawns throws.
        /// </summary>
        private void ResetMaskMan(BasicMaskMan maskMan)
        {
            List<GameObject> specialSpawn = new List<GameObject>(MapSettings.Instance.specialSpawnPos);
            // Null entries are dropped so the random pick cannot land on a missing object.
            specialSpawn.RemoveAll((item) => item == null);

            if (specialSpawn.Count <= 0)
                throw new System.ArgumentOutOfRangeException("Fatal Error: No special spawn pos defined");

            ResetCharacterPosition(maskMan, specialSpawn[Random.Range(0, specialSpawn.Count)]);

            base.ResetCharacter(maskMan, ResetFlag.All);
        }

        /// <summary>
        /// The server broadcasts the new state as an XML string before the per-state setup, which
        /// then runs locally on whichever peer made the call.
        /// </summary>
        protected override void ChangeGameState(GameState value)
        {
            currentGameState = value;
            if(Network.isServer)
                GameRuleRPC.Instance.RPCCall("ChangeGameStateRPC", RPCMode.Others, currentGameState.ObjectToXMLString());
            switch (CurrentGameState)
            {
                case GameState.INTERMISSION:
                    RoundTimer = ruleParam.intermissionTime;
                    // Intermission rewinds the round number so the next PRE_ROUND announces round
                    // 1.
                    playedRound = 1;
                    StartCoroutine(DisplayRuleMessage("Game Finished!", 5.0f));
                    break;
                case GameState.PREPARATION:
                    RoundTimer = ruleParam.timePreparation;
                    // Team scores are cleared before the first round.
                    teamManager.Reset();
                    break;
                case GameState.PRE_ROUND:
                    RuleEventMessage = string.Format("Round {0} of {1}", playedRound, ruleParam.roundCount);
                    RoundTimer = ruleParam.timePreRound;
                    // Round 1 starts a match, also after intermission, so the team scores restart.
                    if (playedRound == 1)
                        teamManager.Reset();
                    if (Network.isServer)
                    {
                        // Only the server moves the bot and every BasicTrianga back to their
                        // spawns.
                        ResetMaskMan(spawnedSbot);
                        BasicCharacterBase[] allCharacter = BasicCharacterBase.AllCharactersOfType<BasicTrianga>();
                        for (int i = 0; i < allCharacter.Length; i++)
                        {
                            ResetCharacter(allCharacter[i]);
                        }
                    }
                    // Marking the bot as attacking at round start lets Update announce the
                    // weakened message the first time the bot's IsAttacking turns false.
                    sbotIsAttacking = true;
                    break;
                case GameState.IN_ROUND:
                    StartCoroutine(DisplayRuleMessage("Find SBot and lead it back to you base!", 5.0f));
                    // Minutes to seconds: the default of 2.0 gives 120.
                    RoundTimer = ruleParam.timePerRound * 60;
                    break;
                case GameState.END_ROUND:
                    RoundTimer = ruleParam.timePostRound;

                    // A fully wet bot means it was taken out; its defeater's team was penalized in
                    // OnTakeDownEvent, and the penalty is announced here when that team exists. If
                    // the bot is not knocked out, the round ends as a draw, which also covers a
                    // timeout.
                    if(spawnedSbot.getWet01() >= 1.0f)
                    {
                        PlayerRecord record = spawnedSbot.getRecord();
                        if(record.getDefeatedBy() && typeof(BasicCharacterBase).IsAssignableFrom(record.getDefeatedBy().behaviourClass.GetType()))
                        {
                            BasicCharacterBase defeatedBy = (BasicCharacterBase)record.getDefeatedBy().behaviourClass;
                            TeamData team = teamManager.GetTeam(defeatedBy.team);
                            if (team)
                                StartCoroutine(DisplayRuleMessage(string.Format("SBot was taken out! Penalty to team {0}", team.TeamNumber), 5.0f));
                        }
                    }
                    else
                    {
                        StartCoroutine(DisplayRuleMessage("It's a Draw!", 5.0f));
                    }
                    // Counted after each round. With roundCount 30, the 30th END_ROUND sets it to
                    // 31, which Update treats as past the last round, so it moves to INTERMISSION.
                    playedRound++;
                    break;
            }
        }

        /// <summary>
        /// Prefab the server spawns as the bot. Without it, the server's Start logs an error and
        /// destroys this rule.
        /// </summary>
        public BasicMaskMan SBotPrefab = null;
        /// <summary>
        /// The live bot on this peer: the server creates it, and a client finds it in CreateSBot or
        /// adopts it in OnCharacterCreated.
        /// </summary>
        private BasicMaskMan spawnedSbot = null;

        /// <summary>
        /// The server spawns the bot at a random non-null special spawn point and throws if the
        /// prefab, the map settings or the special spawns are missing; Start catches the throw. A
        /// client takes the first existing BasicMaskMan and leaves the field null if none has
        /// arrived yet.
        /// </summary>
        protected void CreateSBot()
        {
            if (Network.isServer)
            {
                if (SBotPrefab)
                {
                    if(!MapSettings.Instance)
                        throw new System.NullReferenceException("Fatal error: No Map settings defined!");
                    List<GameObject> specialSpawn = new List<GameObject>(MapSettings.Instance.specialSpawnPos);
                    specialSpawn.RemoveAll((item) => item == null);
                    if(specialSpawn.Count <= 0)
                        throw new System.NullReferenceException("Fatal error: No special spawn pos defined! Map does not support this game mode");

                    GameObject pickedSpawnPos = specialSpawn[Random.Range(0, specialSpawn.Count)];
                    spawnedSbot = (BasicMaskMan)CreatePlayer(SBotPrefab, 0, true, 8, GetSpawnPosAtSpawnPoint(pickedSpawnPos));
                }
                else
                {
                    throw new System.NullReferenceException("No SBot prefab assigned!");
                }
            }
            if (Network.isClient)
            {
                BasicMaskMan[] characters = BasicCharacterBase.AllCharactersOfType<BasicMaskMan>();
                if(characters.Length > 0)
                    spawnedSbot = characters[0];
            }
        }

        /// <summary>
        /// Ignored outside IN_ROUND, so a bot reaching a base between rounds scores nothing.
        /// </summary>
        public void OnSBotReachedBase(SpawnPosBehaviour spawnPos)
        {
            if (CurrentGameState != GameState.IN_ROUND)
                return;

            if (spawnPos)
            {
                List<GameObject> spawnPositions = new List<GameObject>(MapSettings.Instance.spawnPos);
                spawnPositions.RemoveAll(item => item == null);
                // The base's team is its index among non-null spawn positions plus one. With spawn
                // positions [A, null, B], B has index 1 and scores for team 2. A position not in
                // the list gives -1, which becomes team 0.
                int baseIndex = spawnPositions.IndexOf(spawnPos.gameObject);

                TeamData team = teamManager.GetTeam(baseIndex + 1);

                // Scoring is server-only; clients receive the score, the state change and the
                // winner message through RPCs.
                if(Network.isServer && team != null)
                {
                    team.teamScore += 100;
                    GameRuleRPC.Instance.RPCCall("UpdateScore", RPCMode.Others, team.TeamNumber, team.teamScore);
                    ChangeGameState(GameState.END_ROUND);
                    StartCoroutine(DisplayRuleMessage(string.Format("Winner: Team {0}", team.TeamNumber), 5.0f));
                    GameRuleRPC.Instance.RPCCall("RemoteDisplayRuleMessage", RPCMode.Others, 0.0f, string.Format("Winner: Team {0}", team.TeamNumber), 5.0f);
                }
            }
        }

        /// <summary>
        /// The bot's attack state as last seen; Update compares it each frame to notice when the
        /// bot stops attacking.
        /// </summary>
        private bool sbotIsAttacking = false;
        private int playedRound = 1;

        /// <summary>
        /// Every peer must serialize these three fields in this same order. Between updates, each
        /// peer decrements the timer locally.
        /// </summary>
        public override void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
        {
            stream.Serialize(ref roundTimer);
            stream.Serialize(ref playedRound);
            stream.Serialize(ref startPlaying);
        }

        protected override void Start()
        {
            // Any failure during setup, including a missing map or bot prefab, is logged and
            // destroys this rule's GameObject.
            try{
                base.Start();
                // Team count may not exceed the number of spawn positions.
                this.ruleParam.teamCount = Mathf.Clamp(ruleParam.teamCount, 0, MapSettings.Instance.spawnPos.Length);
                if (Network.isServer && ruleParam.playWithAI)
                {
                    StartCoroutine(SpawnPlayerAI(ruleParam.maxPlayers));
                }

                // The handlers sit on static events, so OnDestroy must remove them again.
                BasicCharacterBase.onCharCreated += OnCharacterCreated;
                WaterBalloon.onTakeDownEvent += OnTakeDownEvent;

                // Entering PREPARATION sets the warm-up timer and clears team scores; the timer
                // counts only after startPlaying turns on.
                ChangeGameState(GameState.PREPARATION);

                if (MapSettings.Instance)
                {
                    foreach (var item in MapSettings.Instance.spawnPos)
                    {
                        // Each base gets a SpawnPosBehaviour if it lacks one; OnDestroy removes
                        // these again.
                        if (item && !item.GetComponent<SpawnPosBehaviour>())
                            item.AddComponent<SpawnPosBehaviour>();
                    }
                }
                else
                    throw new System.NullReferenceException("Fatal Error: Map contants no spawn position.");

                // The bot is created only after the handlers are hooked and the state is set.
                CreateSBot();
            }catch(System.Exception e){
                Debug.LogError(e.ToString());
                Destroy(this.gameObject);
            }

        }

        /// <summary>
        /// Every peer counts the timer down and updates messages, but only the server changes state
        /// when the timer runs out.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            bool isOutOfTime = false;
            if (startPlaying)
            {
                RoundTimer -= Time.deltaTime;
                isOutOfTime = RoundTimer <= 0.0f;
            }
            switch (CurrentGameState)
            {
                case GameState.INTERMISSION:
                    // Countdown text appears only in the last 5 seconds, formatted as two digits.
                    if (RoundTimer <= 5.0f)
                        RuleEventMessage = string.Format("Restart in: {0}", RoundTimer.ToString("00"));
                    if (isOutOfTime && Network.isServer)
                        ChangeGameState(GameState.PRE_ROUND);
                    break;
                case GameState.PREPARATION:
                    this.RuleEventMessage = "The game will start shortly.";
                    if (isOutOfTime && Network.isServer)
                        ChangeGameState(GameState.PRE_ROUND);
                    break;
                case GameState.PRE_ROUND:
                    if (RoundTimer <= 5.0f)
                        RuleEventMessage = string.Format("Start in: {0}", RoundTimer.ToString("00"));
                    if (isOutOfTime && Network.isServer)
                        ChangeGameState(GameState.IN_ROUND);
                    break;
                case GameState.IN_ROUND:
                    if (RoundTimer <= 10.0f)
                        RuleEventMessage = string.Format("Hurry up: {0}", RoundTimer.ToString("00"));
                    if (isOutOfTime && Network.isServer)
                        ChangeGameState(GameState.END_ROUND);
                    break;
                case GameState.END_ROUND:
                    if (isOutOfTime && Network.isServer)
                    {
                        // playedRound was already incremented on entering END_ROUND, so this
                        // compares the next round's number against the limit.
                        if(playedRound > ruleParam.roundCount)
                            ChangeGameState(GameState.INTERMISSION);
                        else
                            ChangeGameState(GameState.PRE_ROUND);
                    }
                    break;
            }

            // This runs in every state and on every peer, once the bot exists there.
            if(spawnedSbot && sbotIsAttacking != spawnedSbot.IsAttacking)
            {
                sbotIsAttacking = spawnedSbot.IsAttacking;
                if(!sbotIsAttacking)
                    StartCoroutine(DisplayRuleMessage("SBot is weakened. Go Touch It Now!", 5.0f));
            }

            // The timer stops at zero and stays there until the next state sets a new value. While
            // it stays there, isOutOfTime keeps holding.
            if (RoundTimer < 0.0f)
                RoundTimer = 0.0f;
        }

        /// <summary>
        /// Unhooks the static handlers and removes the SpawnPosBehaviour components from the bases.
        /// Without map settings, every SpawnPosBehaviour in the scene is destroyed instead.
        /// </summary>
        protected override void OnDestroy()
        {
            BasicCharacterBase.onCharCreated -= OnCharacterCreated;
            WaterBalloon.onTakeDownEvent -= OnTakeDownEvent;
            base.OnDestroy();
            if (MapSettings.Instance)
            {
                foreach (var item in MapSettings.Instance.spawnPos)
                {
                    SpawnPosBehaviour spawnBehaviour = item ? item.GetComponent<SpawnPosBehaviour>() : null;
                    if (spawnBehaviour)
                        Destroy(spawnBehaviour);
                }
            }
            else
            {
                SpawnPosBehaviour[] handlers = GameObject.FindObjectsOfType<SpawnPosBehaviour>();
                foreach (var item in handlers)
                {
                    Destroy(item);
                }
            }
        }
    }
}
