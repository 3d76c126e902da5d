/*
 * Runs a round-based team elimination mode. The server drives a timed state machine through
 * PREPARATION, PRE_ROUND, IN_ROUND and END_ROUND; after roundCount rounds it goes to INTERMISSION
 * and then back to PRE_ROUND, sending each change to the other peers by RPC. A character counts as
 * out once its wet level reaches 1, and characters created mid-round start out. Take-down events
 * end a round early when at most one team still has players in. Round timer, round number and the
 * play flag are synced through OnSerializeNetworkView, while Update on every peer counts the timer
 * down and sets countdown messages.
 */
namespace GarlaTo.GameRule.OfficialRule {
    using System.Collections.Generic;
    using GarlaTo.Common;
    using CustomAttributes;
    using UnityEngine;

    public class RuleTeamTactics : PvpGameRuleOfficial {
        /// <summary>
        /// Stays false until the server sees a character created, so no timer runs before then;
        /// clients receive it through serialization.
        /// </summary>
        private bool startPlaying = false;

        /// <summary>
        /// Names both the field and its display label for respawnTime, which this mode keeps at
        /// zero.
        /// </summary>
        [HideFieldsName("respawnTime", "Redeploy time (sec)")]
        public class TTacticsParam : PvpOfficialRuleParams {
            private float respawnTime = 0;

            [FieldMetaData("Round Count")]
            public int roundCount = 30;

            [FieldMetaData("Preparation Time (sec)")]
            public float timePreRound = 10;

            [FieldMetaData("Round Time (min, 0 = infinite)")]
            public float timePerRound = 2;

            [FieldMetaData("Warm up Time (sec)", CustomAttributes.Visibility.DebugOnly)]
            public float timePreparation = 10;

            [FieldMetaData("Intermission Time (sec)", CustomAttributes.Visibility.DebugOnly)]
            public int intermissionTime = 15;

            [FieldMetaData("Post time (sec)", CustomAttributes.Visibility.DebugOnly)]
            public float timePostRound = 10;

            [FieldMetaData("Life Count", CustomAttributes.Visibility.DebugOnly)]
            public int lifeCount = 1;

            public TTacticsParam() : base()
            {
                this.respawnTime = 0;
            }

			public override void Validate()
			{
				base.Validate();
                // Each pre-round lasts at least 5 seconds; a round time of zero or less becomes 3
                // minutes, and a round count of zero or less becomes 30.
                this.timePreRound = Mathf.Clamp(this.timePreRound, 5, Mathf.Infinity);
                if (this.timePerRound <= 0)
                    this.timePerRound = 3;
                this.timePreparation = Mathf.Clamp(this.timePreparation, 0, Mathf.Infinity);
                this.timePostRound = Mathf.Clamp(this.timePostRound, 0, Mathf.Infinity);
                if (this.roundCount <= 0)
                    this.roundCount = 30;
                this.respawnTime = 0;
                if (MapSettings.Instance)
                {
                    // Example: with 4 spawn positions, a requested teamCount of 6 becomes 4 and a
                    // teamCount of 1 becomes 2.
                    this.teamCount = Mathf.Clamp(this.teamCount, 2, MapSettings.Instance.spawnPos.Length);
                }
			}
		}

        private TTacticsParam ruleParam = new TTacticsParam();

        /// <summary>
        /// Number of the round about to be played or in play; END_ROUND raises it, so after round N
        /// ends it reads N+1.
        /// </summary>
        private int playedRound = 1;

        public override RuleParametersBase RuleParameter
        {
            get
            {
                return this.ruleParam;
            }
            set
            {
                base.RuleParameter = value;
                // The base setter runs first; the current parameters are replaced only when the
                // conversion yields a TTacticsParam, and otherwise they stay.
                TTacticsParam param = Utils.ConvertValue<TTacticsParam>(value);
                if (param != null)
                {
                    this.ruleParam = param;
                }
            }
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
        /// Builds a status line for one character from whether it is out (wet level of 1 or more)
        /// and from the current state; any other combination gives an empty string.
        /// </summary>
        public override string GetCharacterNotification(BasicCharacterBase character)
        {
            if (character)
            {
                if (character.getWet01() >= 1)
                {
                    if (this.CurrentGameState == GameState.IN_ROUND)
                        return "Redeployment next round.";
                    if (this.CurrentGameState == GameState.END_ROUND)
                        return "Try harder next time";
                }
                else
                {
                    if (this.CurrentGameState == GameState.IN_ROUND)
                    {
                        TeamData team = this.teamManager.GetTeam(character.team);
                        if (team)
                        {
                            BasicCharacterBase[] members = team.Members.ToArray();
                            // The character is the last of its team when every other member is
                            // already out; a team whose only member is this character also counts
                            // as last.
                            bool isLast = true;
                            for (int i = 0; i < members.Length; i++)
                            {
                                if (members[i] != character &&  members[i].getWet01() < 1)
                                {
                                    isLast = false;
                                    break;
                                }
                            }

                            if (isLast)
                                return "Warning! Last girl standing!";
                        }
                    }
                    if (this.CurrentGameState == GameState.END_ROUND)
                        return "Winner";
                }
            }
            return string.Empty;
        }

        protected void OnCharacterCreated(BasicCharacterBase character)
        {
            // Only the server acts here; the first created character starts the timer for everyone
            // through the synced flag.
            if (!Network.isServer)
                return;
            startPlaying = true;
            if (this.CurrentGameState == GameState.IN_ROUND)
                character.addWet(character.wetMax + 1);
        }

        protected void OnTakeDownEvent(BasicCharacterBase source, BasicCharacterBase dest, GarlaToTag weapon)
        {
            this.TakeDownEval(source, dest);
            // The round ends early once no more than one team has players left, which includes the
            // case where no team has any.
            if (this.CurrentGameState == GameState.IN_ROUND && this.GetTeamsLeft().Length <= 1)
            {
                this.ChangeGameState(GameState.END_ROUND);
            }
        }

        public override void ResetCharacter(BasicCharacterBase character, GameRuleBase.ResetFlag flag)
        {
            // Lives are refilled only during PRE_ROUND, and any other reset costs one life.
            // Example: with lifeCount 1, a reset during IN_ROUND drops it to 0 and the character
            // is not respawned.
            if (this.CurrentGameState == GameState.PRE_ROUND)
            {
                character.lifeCount = this.ruleParam.lifeCount;
            }
            else
            {
                character.lifeCount -= 1;
            }
            if (character.lifeCount > 0)
            {
                this.ResetCharacterPVP(character, flag, this.ruleParam.maxPlayers, this.ruleParam.autoBalance, this.ruleParam.teamCount);
            }
        }

        protected override void ChangeGameState(GameState value)
        {
            // The state is set locally first and then forwarded by the server to the other peers
            // as XML text; the switch below sets the timer and messages for the new state.
            this.currentGameState = value;

            if (Network.isServer)
            {
                GameRuleRPC.Instance.RPCCall("ChangeGameStateRPC", RPCMode.Others, Utils.ObjectToXMLString(value));
            }

            switch (this.CurrentGameState)
            {
                case GameState.INTERMISSION:
                    {
                        this.RoundTimer = this.ruleParam.intermissionTime;
                        // Resets the counter for the next match, so the following PRE_ROUND is
                        // round 1, which clears team scores and player records.
                        this.playedRound = 1;
                        this.StartCoroutine(this.DisplayRuleMessage("Game Finished!", 5));
                    }
                    break;
                case GameState.PREPARATION:
                    {
                        this.RoundTimer = this.ruleParam.timePreparation;
                        this.teamManager.Reset();
                    }
                    break;
                case GameState.PRE_ROUND:
                    {
                        this.RuleEventMessage = string.Format("Round {0} of {1}", this.playedRound, this.ruleParam.roundCount);
                        this.RoundTimer = this.ruleParam.timePreRound;
                        // Round 1 starts a match, also after intermission, so the team scores restart.
                        if (this.playedRound <= 1)
                            this.teamManager.Reset();

                        if(Network.isServer)
                        {
                            // Only the server resets every Player-tagged character here, which
                            // refills lives; records are wiped only at the start of a match.
                            BasicCharacterBase[] chars = BasicCharacterBase.FindAll(item => item.CompareTag("Player"));
                            for (int i = 0; i < chars.Length; i++)
                            {
                                this.ResetCharacter(chars[i]);
                                if(chars[i] && this.playedRound <= 1)
                                {
                                    chars[i].getRecord().ResetALL();
                                }
                            }
                        }
                    }
                    break;
                case GameState.IN_ROUND:
                    this.StartCoroutine(this.DisplayRuleMessage("Search and Take Down. Don't get wet!", 5));
                    // The parameter is in minutes; for example, 2 gives a 120-second timer.
                    this.RoundTimer = this.ruleParam.timePerRound * 60;
                    break;
                case GameState.END_ROUND:
                    this.RoundTimer = this.ruleParam.timePostRound;
                    BasicCharacterBase[] charsLeft = BasicCharacterBase.FindAll(item => item.getWet01() < 1 && item.CompareTag("Player"));
                    int[] teamLeft = this.GetTeamsLeft();

                    // No team left, or more than one left, counts as a draw; exactly one team left
                    // names that team's number.
                    if (teamLeft.Length != 1)
                        this.StartCoroutine(this.DisplayRuleMessage("It's a Draw!", 5));
                    else
                        this.StartCoroutine(this.DisplayRuleMessage(string.Format("Winners: Team {0}",teamLeft[0]), 5));

                    // Raised after the round ends, so Update compares it with roundCount to choose
                    // between INTERMISSION and the next PRE_ROUND.
                    this.playedRound += 1;
                    break;
            }
        }

        protected BasicCharacterBase[] GetPlayersLeft()
        {
            return BasicCharacterBase.FindAll(item => item.getWet01() < 1 && item.CompareTag("Player"));
        }

        /// <summary>
        /// Collects the distinct team numbers of Player-tagged characters still in the round,
        /// ignoring team 0.
        /// </summary>
        protected int[] GetTeamsLeft()
        {
            BasicCharacterBase[] playersLeft = this.GetPlayersLeft();
            List<int> result = new List<int>();
            foreach (var item in playersLeft)
            {
                if (!result.Contains(item.team) && item.team != 0)
                    result.Add(item.team);
            }
            return result.ToArray();
        }

        public override void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
        {
            // BitStream writes these on the sender and reads them on receivers in this same order,
            // so the order must match on both sides.
            stream.Serialize(ref this.roundTimer);
            stream.Serialize(ref this.playedRound);
            stream.Serialize(ref this.startPlaying);
        }

        protected override void Start()
        {
            base.Start();
            // Requires MapSettings.Instance to exist; teamCount is capped at the number of spawn
            // positions.
            this.ruleParam.teamCount = Mathf.Clamp(this.ruleParam.teamCount, 0, MapSettings.Instance.spawnPos.Length);
            if (Network.isServer && this.ruleParam.playWithAI)
            {
                this.StartCoroutine(this.SpawnPlayerAI(this.ruleParam.maxPlayers));
            }

            // These static handlers are removed again in OnDestroy; without that, a destroyed rule
            // would keep receiving events.
            BasicCharacterBase.onCharCreated += this.OnCharacterCreated;
            WaterBalloon.onTakeDownEvent += this.OnTakeDownEvent;

            this.ChangeGameState(GameState.PREPARATION);
        }

        protected override void Update()
        {
            bool finish = false;

            // Every peer counts down locally between network updates, but only the server acts
            // when the timer runs out.
            if(startPlaying)
            {
                this.RoundTimer -= Time.deltaTime;
                finish = this.RoundTimer <= 0;
            }

            switch(CurrentGameState)
            {
                case GameState.INTERMISSION:
                    {
                        if (this.RoundTimer <= 5)
                        {
                            // ToString("00") rounds to whole seconds, so 4.6 shows as 05.
                            this.RuleEventMessage = string.Format("Restart in: {0}", this.RoundTimer.ToString("00"));
                        }

                        if (finish && Network.isServer)
                        {
                            this.ChangeGameState(GameState.PRE_ROUND);
                        }
                    }
                    break;

                case GameState.PREPARATION:
                    {
                        this.RuleEventMessage = "The game will start shortly.";
                        if (finish && Network.isServer)
                        {
                            this.ChangeGameState(GameState.PRE_ROUND);
                        }
                    }
                    break;

                case GameState.PRE_ROUND:
                    {
                        if (this.RoundTimer <= 5)
                        {
                            this.RuleEventMessage = string.Format("Start in: {0}", this.RoundTimer.ToString("00"));
                        }

                        if (finish && Network.isServer)
                        {
                            this.ChangeGameState(GameState.IN_ROUND);
                        }
                    }
                    break;

                case GameState.IN_ROUND:
                    {
                        if (this.RoundTimer <= 10)
                        {
                            this.RuleEventMessage = string.Format("Hurry up: {0}", this.RoundTimer.ToString("00"));
                        }

                        if (finish && Network.isServer)
                        {
                            this.ChangeGameState(GameState.END_ROUND);
                        }
                    }
                    break;

                case GameState.END_ROUND:
                    {
                        if (finish && Network.isServer)
                        {
                            // Example: with roundCount 30, playedRound is 31 after the 30th round
                            // ends, so the match moves to INTERMISSION.
                            if (this.playedRound > this.ruleParam.roundCount)
                            {
                                this.ChangeGameState(GameState.INTERMISSION);
                            }
                            else
                            {
                                this.ChangeGameState(GameState.PRE_ROUND);

                            }
                        }
                    }
                    break;
            }

            // The timer is held at zero, so finish stays true on each frame until the server
            // changes state.
            if (this.RoundTimer < 0)
            {
                this.RoundTimer = 0;
            }
        }

		protected override void OnDestroy()
		{
            BasicCharacterBase.onCharCreated -= this.OnCharacterCreated;
            WaterBalloon.onTakeDownEvent -= this.OnTakeDownEvent;
            base.OnDestroy();
        }
	}
}
