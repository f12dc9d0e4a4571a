/*
 * Fills one leaderboard row with the entry's rank number, the player's avatar and nickname, and
 * the point value, each written as text.
 */
using UnityEngine;
using UnityEngine.UI;
using WELRALIX.DynamicScroller;

namespace Studio.BC
{
    public class BCFishPointLeatherBoardItem : DynamicScrollerCellView
    {
        public Text Rank;
        public BCAvatarView Avatar;
        public Text2 Name;
        public Text2 Point;

        public void SetData(LeaderboardItemData data)
        {
            Rank.text = data.Rank.ToString();
            Avatar.SetData(data.Player);
            Name.text = data.Player.Nick;
            Point.text = data.Value.ToString();
        }
    }
}
