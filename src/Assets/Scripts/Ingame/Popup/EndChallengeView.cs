/*
 * Shows the end-of-challenge result text, built from a localized format with the battle gold in
 * money format and the rank. It runs one stored callback before closing, and the close and accept
 * buttons behave the same way.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class EndChallengeView : BaseView
    {
        public Text EndChallengeText;
        public Button CloseButton;
        public Button AcceptButton;

        private Action OnAcceptComplete;

		protected override void OnEnable()
		{
			base.OnEnable();
			// Listeners are added on every enable, keyed by the type name passed to
			// BCUtils.AddClickListener.
			BCUtils.AddClickListener(CloseButton, GetType().Name, OnCloseButtonClick);
			BCUtils.AddClickListener(AcceptButton, GetType().Name, OnAcceptButtonClick);
		}

		public void InitEndChallengeView(long battleGold, int rank, Action onAcceptComplete)
		{
			string challengeGoldText = string.Format(LanguageManager.api.GetKey("ID_GUI_CHALLENGE_END"), Utils.ToMoneyFormat(battleGold), rank);
			EndChallengeText.text   = challengeGoldText;
			OnAcceptComplete        = onAcceptComplete;
			// The view activates itself here, so the caller does not need to show it separately.
			gameObject              .SetActive(true);
		}

		public void OnCloseButtonClick()
		{
			if (OnAcceptComplete != null)
			{
				OnAcceptComplete();

			}
			Close(false, false);
		}

		public void OnAcceptButtonClick()
		{
			if (OnAcceptComplete != null)
			{
				OnAcceptComplete();
			
			}
			Close(false, false);
		}
	}
}
