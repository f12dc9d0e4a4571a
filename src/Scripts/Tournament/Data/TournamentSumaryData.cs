/*
 * Holds one player's row in a tournament result: rank, cup image, player info and score, read from
 * a server dictionary.
 */
using Studio.BC;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Studio.BC
{
    public class TournamentSumaryData
    {
        public int UserID;
        public int Rank;
        public string RankCupAsset;
        public PlayerBaseInfo PlayerInfo;
        public string ScoreAsset;
        public long Score;

        public TournamentSumaryData Parse(Dictionary<string, object> data, List<TournamentPrizeData> tournamentPrizeDataList)
        {
            UserID = Utils.Get<int>(data, "UserID");
            Rank = Utils.Get<int>(data, "rank");
            // Rank is used directly as an index into the prize list, so rank 2 with five prizes
            // takes the third prize's image. A rank at or past the end of the list leaves
            // RankCupAsset unchanged.
            if(Rank < tournamentPrizeDataList.Count)
            {
                RankCupAsset = tournamentPrizeDataList[Rank].Asset2d;
            }
            Dictionary<string, object> playerDic = Utils.Get<Dictionary<string, object>>(data, "playerinfo");
            PlayerInfo = new PlayerBaseInfo().Parse(playerDic);
            ScoreAsset = "h_diem";
            Score = Utils.Get<long>(data, "battle_point");

            return this;
        }
    }
}
