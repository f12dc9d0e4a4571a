/*
 * Loads a sprite by name into the Image on this object, keeping the image transparent while a
 * pooled "LoadingImage" spinner is shown, and restoring colour once the load callback arrives.
 * Awake requests the spinner asynchronously, and _isloaded records whether a load is pending so
 * that a spinner arriving late is shown or hidden to match. SetImage and SetFacebookAvatar both
 * record AssetName and assign the sprite in a callback; SetImage also drops a sprite whose name no
 * longer matches AssetName. CheckAspectRatio can then size the image to its sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using Beebyte.Obfuscator;
using Studio.BC;
using Studio;

public class BCDynamicImage : MonoBehaviour
{            
    public bool IsForceAspecRatio;
    public EnumDynamicImageType Type = EnumDynamicImageType.Background;
    public string AssetName;
    private bool _isloaded;
    private GameObject _loadingObject = null;

    private void Awake()
    {
        AddLoadingObject();
    }

    public void SetImage(string assetName, bool isHideOnloading=false, Color? customColor = null)
    {
        // An inactive object ignores the request entirely, so AssetName keeps its previous value.
        if (!gameObject.activeSelf)
        {
            return;
        }

        AssetName = assetName;
        EnableLoadingObject();

        Image img = gameObject.GetComponent<Image>();

        if (img != null)
        {
            img.color = new Color(1f, 1f, 1f, 0);
            // The assignment inside the condition enables the image only for a non-empty name; an
            // empty name leaves it disabled and stops before any load is requested.
            if (!(img.enabled = !string.IsNullOrEmpty(AssetName)))
            {
                DebugX.LogError(this + ":SetImage: asset2d is null or empty !");
                return;
            }

            BCResource.Api.LoadAsset2d(Type, AssetName, delegate (Sprite sprite)
            {
                // The spinner is hidden for every callback, including one carrying a missing or
                // stale sprite.
                DisableLoadingObject();

                if (img != null)
                {
                    // The colour is applied before the sprite is checked, so a missing sprite
                    // still ends with the image disabled rather than transparent.
                    img.color = customColor.HasValue ? customColor.Value : new Color(1f, 1f, 1f, 1f);

                    if (sprite == null)
                    {
                        img.enabled = false;
                        DebugX.LogError(this + ":SetImage: not found asset2d <" + AssetName + ">");
                    }
                    else
                    {
                        // a newer request replaced the asset, keep the current sprite
                        if (AssetName != sprite.name)
                        {
                            return;
                        }

                        // This is reached only when sprite.name equals the latest AssetName; for
                        // example, after SetImage("a") and then SetImage("b"), a late "a" sprite
                        // is dropped above and only "b" is assigned.
                        img.sprite = sprite;
                    }
                }
            });
        }
    }  

    public void SetFacebookAvatar(string assetName)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        AssetName = assetName;
        // Unlike SetImage, this path leaves the spinner alone and does not compare the returned
        // sprite's name with AssetName.
        Image img = gameObject.GetComponent<Image>();
        if (img != null)
        {
            if (!(img.enabled = !string.IsNullOrEmpty(AssetName)))
            {
                DebugX.LogError(this + ":SetFacebookAvatar: asset2d is null or empty !");
                return;
            }
            img.color = new Color(1f, 1f, 1f, 0);
            Image imgtemp = img;
            BCFacebook.Api.GetAvatar(assetName, delegate (Sprite sprite)
            {
                // Unity's overloaded null check is true for destroyed objects, so the callback
                // stops if the component or its image was destroyed during the fetch.
                if (this == null || imgtemp == null)
                {
                    return;
                }

                imgtemp.color = new Color(1f, 1f, 1f, 1);

                if (sprite == null)
                {
                    imgtemp.enabled = false;
                    DebugX.LogError(this + ":SetImage: not found asset2d <" + AssetName + ">");
                }
                else
                {
                    imgtemp.sprite = sprite;
                }
            }); 
        }
    }

    public void CheckAspectRatio()
    {
        // Nothing happens unless IsForceAspecRatio is set and a sprite is present; for example, a
        // 200x100 sprite gets its native size and an aspectRatio of 2, so its width follows its
        // height.
        if (!IsForceAspecRatio)
        {
            return;
        }

        Image img = gameObject.GetComponent<Image>();
        if (img != null && img.sprite != null)
        {
            img.SetNativeSize();
            AspectRatioFitter rr = gameObject.GetComponent<AspectRatioFitter>();
            if (rr == null)
            {
                rr = gameObject.AddComponent<AspectRatioFitter>();
            }

            rr.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
            rr.aspectRatio = img.sprite.rect.width / img.sprite.rect.height;
        }
    }

    //loading indicator
    private void AddLoadingObject()
    {
        // No load is pending yet, so if the spinner arrives before any SetImage call, it is hidden
        // and the image is revealed.
        _isloaded = true;
        Image img = gameObject.GetComponent<Image>();
        if (img != null)
        {
            img.color = new Color(1f, 1f, 1f, 0);
        }
        if (_loadingObject == null)
        {
            // The spinner arrives asynchronously, possibly after SetImage has started or finished
            // a load, so the callback reads _isloaded at arrival time to decide whether to show
            // it.
            BCObjectPool.Api.GetEffectAsync("LoadingImage", delegate (GameObject go) {

                _loadingObject = go;
                _loadingObject.name = "LoadingImage";
                _loadingObject.transform.SetParent(transform, false);

                RectTransform rs = _loadingObject.transform.GetComponent<RectTransform>();
                rs.sizeDelta = Vector3.zero;
                rs.anchoredPosition = Vector3.zero;
                rs.localPosition = Vector3.zero;

                if (_isloaded)
                {
                    _loadingObject.SetActive(false);
                    img.color = new Color(1f, 1f, 1f, 1f);
                }
                else
                {
                    _loadingObject.SetActive(true);
                }
            });
        }
    }

    private void EnableLoadingObject()
    {
        // When the spinner has not arrived yet, only the flag is set, and the pool callback
        // applies it later.
        _isloaded = false;
        if (_loadingObject != null)
        {
            _loadingObject.SetActive(!_isloaded);
        }
    }

    private void DisableLoadingObject()
    {
        // When the spinner has not arrived yet, only the flag is set, and the pool callback
        // applies it later.
        _isloaded = true;
        if (_loadingObject != null)
        {
            _loadingObject.SetActive(!_isloaded);
        }
    }
}
