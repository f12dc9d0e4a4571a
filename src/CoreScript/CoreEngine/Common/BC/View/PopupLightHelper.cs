/*
 * Places a "__popupLight" decoration behind a popup, either reusing a child of that name or
 * instantiating the Resources prefab as the first child. Its "bigLight" child is shown only when
 * Type is BigLight. OnEnable picks Type from the Image's sprite name, and the light is destroyed
 * together with this component.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupLightHelper : MonoBehaviour
{
    private GameObject bigLight;


    public EnumPopupLightType Type;

    GameObject _popupLight;

    void Awake()
    {
        Transform t = this.transform.Find("__popupLight");
        if (t != null)
        {
            // Destroy is deferred to the end of the frame, so renaming keeps the Find in Init,
            // which runs from OnEnable right after Awake, from picking up this doomed object.
            t.name = "__popupLightDestroy";
            Destroy(t.gameObject);
        }
    }

    void OnEnable()
    {
        Image img = this.GetComponent<Image>();
        if (img != null)
        {
            if (img.sprite.name.Equals("box_192x173x161x166"))
            {
                Type = EnumPopupLightType.BigLight;
            }
            else
            {
                Type = EnumPopupLightType.SmallLight;
            }
        }

        this.Init(false);
    }

    #region Public

    /// <summary>
    /// Init this instance.
    /// </summary>
    public void Init(bool isCheckExist = true)
    {
        // OnEnable passes false, so every enable re-parents the light and reapplies Type even when
        // it already exists.
        if (isCheckExist && _popupLight != null)
        {
            return;
        }

        if (_popupLight == null)
        {
            Transform light = this.transform.Find("__popupLight");
            if (light == null)
            {
                GameObject res = Resources.Load<GameObject>("__popupLight");
                if (res != null)
                {
                    _popupLight = GameObject.Instantiate(res);
                    // Instantiate appends "(Clone)" to the name; restoring the prefab's name lets
                    // a later Find("__popupLight") match it.
                    _popupLight.name = res.name;
                }
            }
            else
            {
                _popupLight = light.gameObject;
            }
        }

        if(_popupLight == null)
        {
            return;
        }
        _popupLight.transform.SetParent(transform, false);
        // As first sibling, the light draws behind the popup's other children.
        _popupLight.transform.SetAsFirstSibling();
        bigLight = _popupLight.transform.Find("bigLight").gameObject;
        this.ReloadLight();
    }

    void OnDestroy()
    {
        if (_popupLight != null)
        {
            Destroy(_popupLight.gameObject);
        }
    }


    /// <summary>
    /// Reloads the light.
    /// </summary>
    public void ReloadLight()
    {
        if (bigLight == null)
        {

            return;
        }

        bigLight.SetActive(Type == EnumPopupLightType.BigLight);
    }

    #endregion
}
