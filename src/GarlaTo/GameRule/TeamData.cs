/*
 * Keeps one team's number and score, derives its members on each read by filtering characters, and
 * copies number and score into a serializable snapshot.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
namespace GarlaTo.GameRule
{
    public class TeamData
    {
        public int teamScore;

        int teamNumber = 1;
        public int TeamNumber => teamNumber;
        public List<BasicCharacterBase> Members
        {
            // Builds a new list on every read, keeping characters whose team equals this team's
            // number and that carry the "Player" tag; editing the returned list leaves the team
            // unchanged.
            get => new List<BasicCharacterBase>(BasicCharacterBase.FindAll(item => item.team == teamNumber && item.CompareTag("Player")));
        }
        public TeamData()
        {
            teamNumber = 1;
        }
        public TeamData(int team)
        {
            teamNumber = team;
        }
        public TeamBasicData ToBasicData()
        {
            return new TeamBasicData(teamNumber, teamScore);
        }
        /// <summary>
        /// Lets a TeamData be tested directly in conditions: true for any non-null instance.
        /// </summary>
        public static implicit operator bool(TeamData x) => !(x == null);
        [Serializable]
        public class TeamBasicData
        {
            public int teamNumber;
            public int teamScore;
            public TeamBasicData()
            {
                teamNumber = 0;
                teamScore = 0;
            }
            public TeamBasicData(int teamNumber, int score)
            {
                this.teamNumber = teamNumber;
                teamScore = score;
            }

        }

    }

}
