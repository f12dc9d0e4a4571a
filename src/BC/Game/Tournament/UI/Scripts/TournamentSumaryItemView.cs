/*
 * Fills one result row with the rank text, a cup for ranks up to 5, the avatar, nick, score sprite
 * and score. The background is highlighted when the row's rank equals myRank.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using WELRALIX;
using WELRALIX.DynamicScroller;
using UnityObject = UnityEngine.Object;

namespace Studio.BC
{
	public class TournamentSumaryItemView: DynamicScrollerCellView
	{		
		public ImageUIHelper BackGroundImage;
		public Text	Rank;
        public BCDynamicImage  CupImage;
		public BCAvatarView AvatarView;
		public Text	Name;


		public ImageUIHelper  ScoreImage;
		public Text	Score;

		public void SetData(TournamentSumaryData data, int myRank = 0)
		{
			Rank.text = data.Rank.ToString();
			if (data.Rank <= 5)
            {
                CupImage.gameObject.SetActive(true);
                // Cup numbers run opposite to rank: rank 1 uses cup_5 and rank 5 uses cup_1.
                CupImage.SetImage("cup_"+ (6 - data.Rank));
            }
			else
            {
                CupImage.gameObject.SetActive(false);
            }

			string sprite_name = "h_box_2";
			if(data.Rank == myRank)
			{
				sprite_name = "tourmament_3";
			}
			BackGroundImage.SetSprite(sprite_name);

			AvatarView.SetData(data.PlayerInfo);
			Name.text = data.PlayerInfo.Nick;
			ScoreImage.SetSprite(data.ScoreAsset);
			Score.text = data.Score.ToString();
		}
	}
}
