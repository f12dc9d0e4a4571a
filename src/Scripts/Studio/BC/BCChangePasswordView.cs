/*
 * Popup for changing the password from three fields. OnClickUpdate compares the new and confirm
 * texts locally and shows the warning on a mismatch. Otherwise it sends the old and new passwords
 * to the service. On success it stores the new password in account info, closes, shows a success
 * message and saves the login. Closing by button or back key resets all three fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCChangePasswordView : BaseView
    {
        public BCFieldView OldPassword;
        public BCFieldView NewPassword;
        public BCFieldView ConfirmBCFieldView;
        public Text txtWarning;

        private void OnEnable()
        {
            txtWarning.gameObject.SetActive(false);
            // Fields are reset with false on open and with true on close, and any warning left
            // from the last visit is hidden first.
            OldPassword.Reset(false);
            NewPassword.Reset(false);
            ConfirmBCFieldView.Reset(false);
        }

        public void OnClickUpdate()
        {
            if (!NewPassword.GetText().Equals(ConfirmBCFieldView.GetText()))
            {
                txtWarning.gameObject.SetActive(true);
            }
            else
            {
                txtWarning.gameObject.SetActive(false);
                BCViewHelper.Api.ShowLoading();
                BCGameService.Api.ChangePassword(OldPassword.GetText(), NewPassword.GetText(),
                    (Dictionary<string, object> response) =>
                    {
                        BCModel.Api.AccountInfo.BasePassword = NewPassword.GetText();
                        OnClickClose();
                        BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_MESSAGE_CHANGE_PASSWORD_SUCCESS"));
                        BCViewHelper.Api.HideLoading();
                        
                        BCGameController.Api.SaveLogin();
                    });
            }
        }
        
        public void OnClickClose()
        {
            BCViewHelper.Api.PopupNotify.Hide("ChangePasswordView");
            OldPassword.Reset(true);
            NewPassword.Reset(true);
            ConfirmBCFieldView.Reset(true);
        }
        public override void OnBackFunction()
        {
            base.OnBackFunction();
            OnClickClose();
        }
    }
}
