/*
 * A single-team demo rule that stays in IN_ROUND by overwriting the state every frame after the
 * base Update. Validating its parameters forces one team and a 10-second respawn. Position resets
 * use the first spawn point before the base reset runs, and state syncing does nothing.
 */
namespace GarlaTo.GameRule.OfficialRule
{
    using GarlaTo.Common;
    using CustomAttributes;
    using UnityEngine;

    public class RuleTechDemo : GameRuleBase
    {
        /// <summary>
        /// Hides the team count and respawn time, by field name and by label, because Validate sets
        /// both to fixed values.
        /// </summary>
        [HideFieldsName("teamCount", "respawnTime", "Team count", "Redeploy time (sec)")]
        public class TechDemoParam : RuleParametersBase
        {
            public TechDemoParam() :base()
            {
                
            }

            public override void Validate()
            {
                base.Validate();
                this.teamCount = 1;
                this.respawnTime = 10;
               
            }
        }

        private TechDemoParam ruleParam = new TechDemoParam();

        public override string GetCharacterNotification(BasicCharacterBase character)
        {
            if (character && character.getWet01() >= 1)
            {
                if (character.NetViewer)
                {
                    // Shows whole seconds while more than one remains, so 7.4 reads 07; at one
                    // second or less, or with no network viewer, a generic message appears.
                    if(character.NetViewer.RespawnTime > 1)
                        return "Re-deploy in " + character.NetViewer.RespawnTime.ToString("00");
                    else
                        return "Prepare for redeployment!";
                }
                else
                    return "Prepare for redeployment!";
            }

            return string.Empty;
        }

		public override void ResetCharacter(BasicCharacterBase character, GameRuleBase.ResetFlag flag)
		{
            // A reset with All or Position moves the character to the first spawn position before
            // the base reset.
            if (EnumExtensions.HasFlag(flag, GameRuleBase.ResetFlag.All) || EnumExtensions.HasFlag(flag, GameRuleBase.ResetFlag.Position))
            {
                this.ResetCharacterPosition(character, MapSettings.Instance.spawnPos[0]);
            }
            base.ResetCharacter(character, flag);
        }

        public override void SyncCurrentState(params NetworkPlayer[] players)
        {
        }

        public override void SyncCurrentState(RPCMode mode)
        {
        }

        protected override void Update()
        {
            base.Update();
            currentGameState = GameState.IN_ROUND;
        }

		public override RuleParametersBase RuleParameter
        {
            get
            {
                return ruleParam;
            }
            set
            {

                // The cast throws for any value that is not a TechDemoParam.
                ruleParam = (TechDemoParam)value;
            }
        }
    }
}
