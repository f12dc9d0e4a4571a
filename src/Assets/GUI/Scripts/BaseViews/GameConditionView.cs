/*
 * Shows the terms-and-conditions view and records acceptance. Confirm stores an obscured
 * preference flag and closes the view; the info button opens the agreement URL. Call SetData
 * before either button is used.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Studio.BC
{
    public class GameConditionView : BaseView
    {

        public Button AgreementInfoButton;
        public Button ConfirmButton;

        private string _agreementUrl;

        public void SetData(string agreementUrl)
        {
            _agreementUrl = agreementUrl;
            BCUtils.AddClickListener(ConfirmButton, GetType().Name, OnCloseButtonClick);
            BCUtils.AddClickListener(AgreementInfoButton, GetType().Name, OnAgreementInfoButtonClick);
        }

        private void OnCloseButtonClick()
        {
            // The flag is saved before Close, so the acceptance is written even if closing tears
            // the view down.
            ObscuredPrefs.SetBool("condition_and_agreement", true);
            ObscuredPrefs.Save();
            Close();
        }

        private void OnAgreementInfoButtonClick()
        {
            Application.OpenURL(_agreementUrl);
        }
    }
}
