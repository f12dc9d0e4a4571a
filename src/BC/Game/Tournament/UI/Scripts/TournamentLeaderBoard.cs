/*
 * Toggles a leaderboard panel and fills it with the top ranks fetched from the tournament
 * controller. The show button opens the panel and requests data, or hides the panel if it is
 * already open; clicking the panel also hides it. Update and ShowBoard share delayCall, which
 * counts seconds since the last request. A new request is sent only once it reaches 3, and when it
 * reaches 3 again Update closes the open panel. The fetch callback builds five slot items once,
 * fills them by rank, and puts the player's own entry in the last slot.
 */
using System.Collections.Generic;
using System.Linq;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC {
    public class TournamentLeaderBoard : MonoBehaviour {
        public Button          ShowLeaderBoardButton;
        public Button          LeaderBoard;
        public Transform       ListPlayerContainer;
        public TournamentLeaderBoardItem PlayerSlotPrefab;

        /// <summary>
        /// Number of slots built and the highest rank GetTopPlayers keeps.
        /// </summary>
        private const int _totalRanks = 5;
        private List<TournamentLeaderBoardItem> _listPlayers;
        /// <summary>
        /// Seconds that must pass between requests; the same value also sets when an open panel
        /// auto-closes.
        /// </summary>
        private float delayCallThreshHold = 3f;
        private float delayCall;


        void Start () {
            BCUtils.AddClickListener (ShowLeaderBoardButton, BCConfig.Api.GameState.ToString (), OnShowLeaderBoardButtonClick);
            BCUtils.AddClickListener (LeaderBoard, BCConfig.Api.GameState.ToString (), OnHideLeaderBoardButtonClick);

        }

        void OnEnable () {

            // Starting at the threshold lets the first click after enabling send a request at
            // once.
            delayCall = delayCallThreshHold;
        }

        void Update () {
            delayCall += Time.deltaTime;
            // An open panel closes itself three seconds after a request: delayCall is reset to 0
            // by the click, reaches 3 about three seconds later, and HideLeaderBoard runs.
            if (delayCall >= delayCallThreshHold) {
                if (LeaderBoard.gameObject.activeSelf) {

                    HideLeaderBoard ();
                }
            }

        }

        //ShowLeaderBoard
        void OnShowLeaderBoardButtonClick () {
            if (LeaderBoard.gameObject.activeSelf) {
                HideLeaderBoard ();
                return;
            } else {
                ShowHeaderBoard ();
                ShowBoard ();

            }
        }

        void OnHideLeaderBoardButtonClick () {
            HideLeaderBoard ();
        }

        void ShowBoard () {

            // Within three seconds of the previous request, no new request is sent and the panel
            // opens showing the slots' current text.
            if (BCTournamentController.Api != null && delayCall >= delayCallThreshHold) {
                delayCall = 0;
                BCTournamentController.Api.GetLeaderBoard ((data) => {

                    DebugX.Log (Utils.DeepTrace (data));
                    var myRank = new TournamentLeaderBoardData().Parse ( data.Get<Dictionary<string, object>> ("myRank", true));
                    var items = data.Get<List<object>> ("items", true);
                    var topPlayers = GetTopPlayers (items);

                    // Slots are built only when the container is empty, so later callbacks reuse
                    // the same five items kept in _listPlayers.
                    if (ListPlayerContainer.childCount <= 0) {
                        _listPlayers = new List<TournamentLeaderBoardItem> ();

                        for (int i = 1; i <= _totalRanks; i++) {
                            var item = Instantiate (PlayerSlotPrefab, ListPlayerContainer);
                            _listPlayers.Add (item);
                        }
                    }
                    foreach (var kv in topPlayers) {
                        // Rank r fills slot r-1; for example, rank 3 fills the third slot.
                        _listPlayers[kv.Key - 1].SetData (kv.Value);
                    }

                    ///If player is outside the leaderboard
                    if (myRank.Rank >= 5) {

                        // The fifth slot is overwritten with the player's own entry, so a player
                        // at rank 12 appears there in place of rank 5.
                        _listPlayers[4].SetData (myRank);
                    }
                }, BCTournamentController.Api.GetTournamentID ());
            }

        }

        /// <summary>
        /// Parses each item, keys it by rank, keeps ranks up to _totalRanks and orders them by
        /// rank. Two items with the same rank make Dictionary.Add throw.
        /// </summary>
        private Dictionary<int, TournamentLeaderBoardData> GetTopPlayers (List<object> items) {

            var leaderBoardData = new Dictionary<int, TournamentLeaderBoardData> ();
            foreach (Dictionary<string, object> item in items) {
                var data = new TournamentLeaderBoardData().Parse (item);
                leaderBoardData.Add (data.Rank, data);
            }
            var topPlayers = leaderBoardData.Where (x => x.Value.Rank <= _totalRanks).ToDictionary (x => x.Key, x => x.Value);
            var sortedPlayers = topPlayers.OrderBy (x => x.Value.Rank).ToDictionary (x => x.Key, x => x.Value);

            return sortedPlayers;
        }

        public void HideLeaderBoard () {
            if (LeaderBoard.gameObject.activeInHierarchy) {
                LeaderBoard.gameObject.SetActive (false);
            }
            ShowLeaderBoardButton.gameObject.SetActive (true);

        }

        /// <summary>
        /// Opening the panel hides the show button, and HideLeaderBoard restores it, so exactly one
        /// of the two is visible.
        /// </summary>
        public void ShowHeaderBoard () {
            if (!LeaderBoard.gameObject.activeInHierarchy) {
                LeaderBoard.gameObject.SetActive (true);
            }
            ShowLeaderBoardButton.gameObject.SetActive (false);
        }

    }

    /// <summary>
    /// One leaderboard row read from server keys rank, nick and battle_point. Parse returns the
    /// same instance, so it can be chained after new.
    /// </summary>
    public class TournamentLeaderBoardData {

        public int Rank;
        public string Name;
        public long Score;

        public TournamentLeaderBoardData Parse (Dictionary<string, object> data) {

            Rank = Utils.Get<int> (data, "rank", true);
            Name = Utils.Get<string> (data, "nick", true);
            Score = Utils.Get<long> (data, "battle_point", true);
            return this;
        }

        public void SetData (TournamentLeaderBoardData newData) {
            Rank = newData.Rank;
            Name = newData.Name;
            Score = newData.Score;
        }
    }
}
