/*
 * Runs a team free-for-all in which takedowns are scored through TakeDownEval and the game cycles
 * between IN_ROUND and INTERMISSION. It starts in PREPARATION and moves to IN_ROUND when the
 * server sees a character created while still in PREPARATION. A round ends when its time runs out
 * or a team's score passes the maximum. Each state change is broadcast by RPC, while the timer and
 * start flag are synced through OnSerializeNetworkView. Intermission announces the highest-scoring
 * team after a delay, and when its timer ends, a new round resets every Player-tagged character,
 * its record and the team scores.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine.Networking;
using GarlaTo.Common;

namespace GarlaTo.GameRule.OfficialRule
{
    public class RuleTeamFreeForAll : PvpGameRuleOfficial
    {
        [System.Serializable]
        public class TFFAParam : PvpOfficialRuleParams
        {
            [CustomAttributes.FieldMetaData("Max Score (0 = Infinite)")]
            public int maximumScore = 3000;
            [CustomAttributes.FieldMetaData("Game time (in minute, 0 = Infinite)")]
            public int gameTime = 10;
            [CustomAttributes.FieldMetaData("Intermission delay (in second)", CustomAttributes.Visibility.DebugOnly)]
            public int  intermissionTime = 15;

            /// <summary>
            /// When map settings already exist at construction, the default team count is clamped
            /// to between 2 and the map's spawn count.
            /// </summary>
            public TFFAParam()
            {
                if (MapSettings.Instance)
                {
                    this.teamCount = Mathf.Clamp(teamCount, 2, MapSettings.Instance.spawnPos.Length);
                }
            }

            public override void Validate()
            {
                // A negative score falls back to 3000; zero is kept, and Update reads it as no
                // score limit.
                if (maximumScore < 0)
                    maximumScore = 3000;

                // Negative game time becomes 0, which Update treats as no time limit.
                this.gameTime = (int)Mathf.Clamp(gameTime, 0, float.PositiveInfinity);

                if (MapSettings.Instance)
                {
                    this.teamCount = Mathf.Clamp(teamCount, 2, MapSettings.Instance.spawnPos.Length);
                }
            }
        }

        /// <summary>
        /// Waits delayTime, or 1 second if it is zero or negative. It then announces
        /// HighestScoreTeam, or a draw when that is null.
        /// </summary>
        protected override System.Collections.IEnumerator ScoreEvaluationCoroutine(float delayTime)
        {
            if (delayTime > 0)
            {
                yield return new WaitForSeconds(delayTime);
            }
            else
                yield return new WaitForSeconds(1.0f);
            TeamData team = teamManager.HighestScoreTeam;
            if (team != null)
            {
                StartCoroutine(DisplayRuleMessage(string.Format("Team {0} won!", team.TeamNumber), 5.0f));
            }
            else
            {
                StartCoroutine(DisplayRuleMessage("It's a draw!", 5.0f));
            }
        }

        private TFFAParam ruleParam = new TFFAParam();
        /// <summary>
        /// The setter hands the raw value to the base first and then keeps the converted TFFAParam.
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
                TFFAParam temp = value.ConvertValue<TFFAParam>();
                if(temp != null)
                    this.ruleParam = temp;
            }
        }

        

        /// <summary>
        /// Characters with a wet level of 1 or more see a two-digit respawn countdown above 1
        /// second, and the redeploy prompt otherwise. All others get an empty string.
        /// </summary>
        public override string GetCharacterNotification(BasicCharacterBase character)
        {
            if(character && character.getWet01() >= 1.0f)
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
        /// Every character gets the PVP reset with this mode's player limit, balancing and team
        /// count.
        /// </summary>
        public override void ResetCharacter(BasicCharacterBase character, ResetFlag flag)
        {
            ResetCharacterPVP(character, flag, ruleParam.maxPlayers, ruleParam.autoBalance, ruleParam.teamCount);
        }

        /// <summary>
        /// Server only. A character created during PREPARATION starts the game, and any creation
        /// turns the timer on.
        /// </summary>
        protected virtual void OnCharacterCreated(BasicCharacterBase character)
        {
            if (!Network.isServer)
                return;
            if(CurrentGameState == GameState.PREPARATION)
            {
                ChangeGameState(GameState.IN_ROUND);
            }
            startPlaying = true;
        }

        /// <summary>
        /// Unlike the state changes, this has no server check; every takedown goes to TakeDownEval.
        /// </summary>
        protected void OnTakeDownEvent(BasicCharacterBase source, BasicCharacterBase dest, GarlaToTag weapon)
        {
            TakeDownEval(source, dest);
        }

        protected override void ChangeGameState(GameState value)
        {
            currentGameState = value;
            if(Network.isServer)
                GameRuleRPC.Instance.RPCCall("ChangeGameStateRPC", RPCMode.Others, currentGameState.ObjectToXMLString());
            switch (CurrentGameState)
            {
                case GameState.INTERMISSION:
                    RoundTimer = ruleParam.intermissionTime;
                    StartCoroutine(DisplayRuleMessage("Halt!", 4.0f));
                    // The winner message appears 5 seconds in, after the 4-second halt message has
                    // ended.
                    StartCoroutine(ScoreEvaluationCoroutine(5.0f));
                    break;
                case GameState.PREPARATION:
                    break;
                case GameState.IN_ROUND:
                    StartCoroutine(DisplayRuleMessage("!!Take down the other teams!!", 5.0f));
                    // Minutes to seconds: 10 gives 600. A value of 0 leaves the timer at zero,
                    // which Update does not treat as time out.
                    RoundTimer = ruleParam.gameTime * 60;
                    if (Network.isServer)
                    {
                        // The server resets each Player-tagged character, clears its record and
                        // zeroes team scores, so every round starts from nothing.
                        BasicCharacterBase[] allCharacter = BasicCharacterBase.FindAll((item) => item.CompareTag("Player"));
                        for (int i = 0; i < allCharacter.Length; i++)
                        {
                            ResetCharacter(allCharacter[i]);
                            if(allCharacter[i])
                                allCharacter[i].getRecord().ResetALL();
                        }
                        teamManager.Reset();
                    }
                    break;
            }
        }

        protected override void Start()
        {
            base.Start();
            ChangeGameState(GameState.PREPARATION);
            // Team count may not exceed the number of spawn positions.
            this.ruleParam.teamCount = Mathf.Clamp(ruleParam.teamCount, 0, MapSettings.Instance.spawnPos.Length);
            if (Network.isServer && ruleParam.playWithAI)
            {
                StartCoroutine(SpawnPlayerAI(ruleParam.maxPlayers));
            }

            // The handlers sit on static events, so OnDestroy must remove them again.
            BasicCharacterBase.onCharCreated += OnCharacterCreated;
            WaterBalloon.onTakeDownEvent += OnTakeDownEvent;
        }

        private bool startPlaying = false;

        /// <summary>
        /// Every peer must serialize these two fields in this same order.
        /// </summary>
        public override void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
        {
            stream.Serialize(ref roundTimer);
            stream.Serialize(ref startPlaying);
        }

        protected override void Update()
        {
            bool isOutOfTime = false;
            if (startPlaying)
            {
                RoundTimer -= Time.deltaTime;
                // A game time of 0 means no time limit, so the timer can reach zero without ending
                // the round; the intermission still ends on its own timer.
                isOutOfTime = RoundTimer <= 0.0f && (ruleParam.gameTime > 0 || CurrentGameState == GameState.INTERMISSION);
            }
            switch (CurrentGameState)
            {
                case GameState.INTERMISSION:
                    if (isOutOfTime && Network.isServer)
                        ChangeGameState(GameState.IN_ROUND);
                    if (RoundTimer <= 5.0f)
                    {
                        // TimeSpan.Seconds truncates, so 4.7 s remaining shows "04".
                        System.TimeSpan span = System.TimeSpan.FromSeconds(RoundTimer);
                        RuleEventMessage = "Restart in " + span.Seconds.ToString("00");
                    }
                    break;
                case GameState.PREPARATION:
                    RuleEventMessage = "The game will start when one more player joins in.";
                    break;
                case GameState.IN_ROUND:
                    if (isOutOfTime && Network.isServer)
                        ChangeGameState(GameState.INTERMISSION);
                    if(Network.isServer && ruleParam.maximumScore > 0)
                    {
                        // Teams are numbered from 1 up to TeamCount.
                        for (int i = 0; i < teamManager.TeamCount; i++)
                        {
                            TeamData data = teamManager.GetTeam(i + 1);
                            if(data != null)
                            {
                                // The check is strictly greater: with the default 3000, a team at
                                // exactly 3000 keeps playing.
                                if(data.teamScore > ruleParam.maximumScore)
                                {
                                    ChangeGameState(GameState.INTERMISSION);
                                }
                            }
                        }
                    }
                    // The countdown appears in the last 10 seconds, and only when there is a time
                    // limit.
                    if(RoundTimer <= 10.0f && ruleParam.gameTime > 0)
                    {
                        System.TimeSpan span = System.TimeSpan.FromSeconds(RoundTimer);
                        RuleEventMessage = "Ending game in " + span.Seconds.ToString("00");
                    }
                    break;
            }

            

            // The timer stops at zero until the next state sets a new value.
            if (RoundTimer < 0.0f)
                RoundTimer = 0.0f;
        }

        /// <summary>
        /// Removes the static handlers hooked in Start.
        /// </summary>
        protected override void OnDestroy()
        {
            BasicCharacterBase.onCharCreated -= OnCharacterCreated;
            WaterBalloon.onTakeDownEvent -= OnTakeDownEvent;
            base.OnDestroy();
        }
    }
}
