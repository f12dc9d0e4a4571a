/*
 * Popup for redeeming a gift code. The input is cleared on each open. Confirm hides the popup and
 * sends the code. The reply shows either the server's message or a congratulation text.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace Studio.BC
{
public class BCUserGiftCodeView : MonoBehaviour
{
    public InputField GiftCodeInput;
    public Button ConfirmButton;
    public Button CloseButton;
	void Awake(){
        CloseButton.AddClickListener(this.GetType().Name, OnCloseButtonClick);
        ConfirmButton.AddClickListener(this.GetType().Name, OnConfirmButtonClick);
	}

	void OnEnable()
	{
		GiftCodeInput.text = string.Empty;
	}

    public void OnConfirmButtonClick()
    {
        OnCloseButtonClick();

        BCGameController.Api.SendGiftCode(GiftCodeInput.text, dataResponse =>
        {
            // A nonzero code means the server refused. Its message is then used as a language key
            // for the text shown.
            int code = Utils.Get<int>(dataResponse,"code", true);
            if (code != 0)
            {
                string message = Utils.Get<string>(dataResponse, "message", true);
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(message));
            }
            else
            {
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_CONGRATULATION_RECEIVE_GIFT_CODE_AWARD"));
            }
        });
    }
    public void OnCloseButtonClick()
    {
        BCViewHelper.Api.PopupNotify.Hide("GiftCodeView");
    }
}
}
