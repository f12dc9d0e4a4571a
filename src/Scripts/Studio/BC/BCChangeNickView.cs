/*
 * Popup for renaming the player. The update button stays disabled while the input is empty. On a
 * service reply, the typed nick is stored in the local player model and resource listeners are
 * notified. The popup then closes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
public class BCChangeNickView : MonoBehaviour
{
    public InputField inputNick;
    public Button btnUpdate;

    void OnEnable()
    {
        btnUpdate.interactable = false;
        // OnEnable runs on every open, so the old value listener is removed before the new one is
        // added, keeping one handler.
        inputNick.onValueChanged.RemoveAllListeners();
        inputNick.onValueChanged.AddListener(this.OnValuechange);
        btnUpdate.AddClickListener (this.GetType ().Name, OnClickChange);
        inputNick.text = string.Empty;
    }

    void OnValuechange(string value)
    {
        btnUpdate.interactable = !string.IsNullOrEmpty(value);
    }

    void OnClickChange(){
        BCViewHelper.Api.ShowLoading ();
        BCGameService.Api.ChangeUserNick (this.inputNick.text,(Dictionary<string, System.Object> response) => {
                BCModel.Api.Player.InfoBase.Nick = this.inputNick.text;
                if(BCGameController.Api.OnUpdateUserResources!=null){
                    BCGameController.Api.OnUpdateUserResources();
                }
                BCViewHelper.Api.HideLoading ();
                OnClickClose();
        });
    }


    public void OnClickClose()
    {
        BCViewHelper.Api.PopupNotify.Hide ("ChangeNickView");
    }
}
}
