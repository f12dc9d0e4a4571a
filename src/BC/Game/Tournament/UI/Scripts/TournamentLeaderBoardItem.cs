/*
 * Shows one leaderboard row by writing a TournamentLeaderBoardData's rank, name and score into
 * three text fields.
 */
using UnityEngine.UI;
using UnityEngine;

namespace Studio.BC {
    public class TournamentLeaderBoardItem : MonoBehaviour {

        public Text Rank;
        public Text Name;
        public Text Score;

        public void SetData (TournamentLeaderBoardData data) {
            Rank.text = data.Rank.ToString ();
            Name.text = data.Name;
            Score.text = data.Score.ToString ();
        }
    }
}
