/*
 * Keeps the list of teams in a match and answers questions about balance, scores and rank. Teams
 * get the lowest free number counting from 1, through NewTeam or CreateMultipleTeam, and Clear
 * removes them all. The balance checks compare each team's member count against the average of
 * player-tagged characters per team. HighestScoreTeam and GetTeamRank read the teamScore values,
 * which Reset sets to zero. ToSerializableData and DeserializeData copy scores out and back in by
 * team number; the teams must already exist when scores are read back in.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

using GarlaTo;
using GarlaTo.GameRule;

namespace GarlaTo.GameRule
{
    public class TeamManager
	{
        private List<TeamData> listTeam = new List<TeamData>();

        #region Constructor
        public TeamManager()
        {
            listTeam = new List<TeamData>();
        }

        /// <summary>
        /// Starts with an empty team list, the same as the public constructor; nothing is read from
        /// info.
        /// </summary>
        protected TeamManager(SerializationInfo info, StreamingContext context)
        {
            listTeam = new List<TeamData>();
        }
        #endregion

        #region Util Methods
        /// <summary>
        /// Example: 7 players over 3 teams gives 2.333; shortage checks truncate this to 2 and
        /// overflow checks round it up to 3.
        /// </summary>
        public float standardPlayerPerTeam
        {
            get
            {
                return (float)MemberCount / listTeam.Count;
            }
        }

        public int TeamCount 
        {
            get
            {
                return this.listTeam.Count;
            }
        }

        public int MemberCount
        {
            get
            {
                // Counts only the characters from BasicCharacterBase.FindAll whose tag is
                // "Player", so it is worked out again on every read and is not based on team
                // membership.
                return BasicCharacterBase.FindAll(item => item.CompareTag("Player")).Length;
            }
        }

        /// <summary>
        /// Returns the first team from GetShortageTeams in list order, or -1 when no team is short.
        /// </summary>
        public int GetShortageTeam()
        {
            int[] shortageTeams = GetShortageTeams();
            if(shortageTeams.Length > 0)
            {
                return shortageTeams[0];
            }
            return -1;
        }

        public int[] GetShortageTeams()
        {
            List<int> list = new List<int>();
            foreach(var item in this.listTeam)
            {
                // A team is short when it has fewer members than the truncated average. With 7
                // players on 3 teams, a team with 1 member is short and one with 2 is not; teams
                // numbered 0 or below are never reported.
                if(item.Members.Count < (int)standardPlayerPerTeam && item.TeamNumber > 0)
                {
                    list.Add(item.TeamNumber);
                }
            }
            return list.ToArray();
        }

        public int GetOverflowTeam()
        {
            int[] overflowTeams = GetOverflowTeams();
            if (overflowTeams.Length > 0)
            {
                return overflowTeams[0];
            }
            return -1;
        }

        public int[] GetOverflowTeams()
        {
            List<int> list = new List<int>();
            foreach (var item in this.listTeam)
            {
                // A team overflows only when it has more members than the rounded-up average. With
                // an average of 2.333 that means 4 or more members.
                if (item.Members.Count > Mathf.CeilToInt(standardPlayerPerTeam))
                {
                    list.Add(item.TeamNumber);
                }
            }
            return list.ToArray();
        }
        #endregion

        #region Internal Methods
        public void Clear()
        {
            listTeam.Clear();
        }

        public void Reset()
		{
            foreach(var item in listTeam)
			{
                item.teamScore = 0;
            }
        }

        /// <summary>
        /// Scans upward from 1 and returns the first unused number, so gaps are filled: with teams
        /// 1 and 3 present it returns 2.
        /// </summary>
        private int GetAvailableTeam()
        {
            int availableTeam = 1;
            while(GetTeam(availableTeam)!=null)
            {
                availableTeam++;
            }
            return availableTeam;
        }
        public int NewTeam()
        {
            int newTeam = GetAvailableTeam();
            this.listTeam.Add(new TeamData(newTeam));
            return newTeam;
        }

        public void CreateMultipleTeam(int numberOfTeam)
        {
            for (int i = 0; i < numberOfTeam; i++)
            {
                NewTeam();
            }
        }

        public int NewTeam(GameObject[] members)
        {
            return NewTeam();
        }

        public TeamData GetTeam(int teamNumber)
        {
            return listTeam.Find(item => item.TeamNumber == teamNumber);
        }

        /// <summary>
        /// Returns null when the list is empty or when the top score is shared. The tie flag is set
        /// when a score equals the current best and is cleared when a higher score appears, so
        /// scores 5, 5, 7 give the team with 7 and scores 3, 5, 5 give null.
        /// </summary>
        public TeamData HighestScoreTeam
        {
            get
            {
                TeamData leadingTeam = null;
                float highestScore = -1;
                bool isTied = false;
                foreach (var team in this.listTeam)
                {
                    if(team.teamScore == highestScore)
                    {
                        isTied = true;
                    }

                    if(team.teamScore > highestScore)
                    {
                        leadingTeam = team;
                        highestScore = team.teamScore;
                        isTied = false;
                    }
                }

                if(!isTied)
				{
                    return leadingTeam;
				}
                return null;
            }
        }

        /// <summary>
        /// Rank starts at the team count and drops by one for each other team with a strictly lower
        /// score, so tied teams share the worse rank. With scores 10, 7 and 7, the 10 team is rank
        /// 1 and both 7 teams are rank 3. An unknown team number gives -1.
        /// </summary>
        public int GetTeamRank(int teamNumber)
        {
            int rank = this.listTeam.Count;
            TeamData team = GetTeam(teamNumber);
            if(team != null)
            {
                foreach (var item in this.listTeam)
                {
                    if(item != team && item.teamScore < team.teamScore)
                    {
                        rank--;
                    }
                }
                return rank;
            }
            return -1;
        }

        public TeamData.TeamBasicData[] ToSerializableData()
        {
            List<TeamData.TeamBasicData> list = new List<TeamData.TeamBasicData>();
            for (int i = 0; i < listTeam.Count; i++)
            {
                list.Add(listTeam[i].ToBasicData());
            }
            return list.ToArray();
        }

        /// <summary>
        /// Null entries are skipped. Each entry updates only the first team with the same number,
        /// and entries for team numbers not in the list are ignored, so no team is created here.
        /// </summary>
        public void DeserializeData(TeamData.TeamBasicData[] input)
        {
            for (int i = 0; i < input.Length; i++)
            {
                TeamData.TeamBasicData entry = input[i];
                if(entry != null)
                {
                    for (int j = 0; j < listTeam.Count; j++)
                    {
                        if (listTeam[j].TeamNumber == entry.teamNumber)
                        {
                            listTeam[j].teamScore = entry.teamScore;
                            break;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
