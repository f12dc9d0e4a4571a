/*
 * Shows a captured screenshot in a popup and shares it. SetImage stores the fish kind, gold and
 * texture and shows the texture as a sprite. The share button uploads the texture as a PNG with
 * those values and the player id, then shares the link from the response on Facebook. SetImage
 * must run before sharing, since the upload reads the stored texture.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCScreenCapture : MonoBehaviour
    {
        public Image ScreenImage;
        public Button CloseButton;
        public Button ShareButton;
        private Texture2D _texture;
        private int _fishKind;
        private long _gold;

        private void Awake()
        {
            ScreenImage.gameObject.SetActive(false);
            BCUtils.AddClickListener(CloseButton, GetType().Name, OnCloseButtonClick);
            BCUtils.AddClickListener(ShareButton, GetType().Name, OnShareButtonClick);
        }
        public void SetImage(int fishKind, long gold, Texture2D texture)
        {
            ScreenImage.gameObject.SetActive(true);
            _fishKind = fishKind;
            _gold = gold;
            _texture = texture;
            // The sprite covers the whole texture and uses a centred pivot.
            var newTexture = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            ScreenImage.sprite = newTexture;
        }

        private IEnumerator UploadToWeb(System.Action<string> onFail, System.Action<string> onDone, int userid, int fishid, int gold)
        {
            var bytes = _texture.EncodeToPNG();
            var form = new WWWForm();
            form.AddField("uid", userid);
            form.AddField("fishid", fishid);
            form.AddField("gold", gold);
            form.AddBinaryData("UploadedImage", bytes, "xxxxxxxxxx.png", "image/png");

            var w = new WWW(BCConfig.Api.FBUploadURL, form);
            // Yielding the WWW suspends the coroutine until the request finishes. An error goes to
            // onFail; otherwise the response body goes to onDone.
            yield return w;

            if (w.error != null)
            {
                onFail(w.error);
            }
            else
            {
                onDone(w.text);
            }
        }

        public void OnShareButtonClick()
        {
            // Failures show the error text in a message box. The gold is cast to int, which keeps
            // only its low 32 bits when the value is outside int range.
            StartCoroutine(UploadToWeb((str) => {
                BCViewHelper.Api.ShowMessageBox(str);
            }, (str) => {
                // The success body is decrypted and parsed as JSON, and its fp value is the link
                // passed to the share call. The popup closes once sharing completes.
                var dataJson = Utils.SimpleEncryptDecrypt.Decrypt(str);
                var dataResponse = Utils.JsonToDictionary(dataJson);
                var url = Utils.Get<string>(dataResponse, "fp");
                BCFacebook.Api.ShareOnFacebook(string.Empty, string.Empty, url, () => {
                    OnCloseButtonClick();
                });
            }, BCModel.Api.Player.InfoBase.PlayerId, _fishKind, (int)_gold));
        }

        public void OnCloseButtonClick()
        {
            BCViewHelper.Api.PopupNotify.Hide("ScreenCaptureView");
        }
    }
}
