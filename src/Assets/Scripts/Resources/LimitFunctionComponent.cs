/*
 * Gates a button on the player's level, using the LimitFunction config entry whose Type matches.
 * Reload runs on each enable and first clears any locked overlay. It then either shows the button
 * disabled with a badge or hides the whole object while the function is locked.
 */
using Studio;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;

public class LimitFunctionComponent : MonoBehaviour
{
    public EnumLimitFunctionType Type;
    public EnumLimitFunctionAlignment Align = EnumLimitFunctionAlignment.BottomCenter;

    public GameObject goInvisibleObj;


    void OnEnable()
    {
        Reload();
    }

    public void Reload()
    {
        // Gating is skipped entirely when running from local resources in review mode.
        if (BCResource.Api.IsLocalResource && BCConfig.Api.IsReview) return;
        if (goInvisibleObj == null)
        {
            goInvisibleObj = gameObject;
        }

        var locked = GetComponentInChildren<LimitFunctionLockedView>();

        if (locked != null)
        {
            locked.gameObject.SetActive(false);
        }
        var data = BCCache.Api.DataConfig.LimitFunction.Find(x => x.Type == Type);
        if (data != null)
        {
            var btn = goInvisibleObj.GetComponent<Button>();
            if (btn == null) return;
            var clr = btn.colors;
            clr.disabledColor = Utils.ColorFromHex("#767676FF");
            btn.colors = clr;

            // Only the player level decides isOpen; the VIP requirement affects just the badge
            // text.
            var isOpen = BCModel.Api.Player.InfoBase.Level >= data.LevelUnlock;

            if (data.hiddenType == HiddenType.disable)
            {
                btn.gameObject.SetActive(true);
                btn.interactable = isOpen;
                if (!isOpen)
                {
                    if (locked == null)
                    {
                        // The overlay is loaded from the "__limitFunctionLocked" resource only
                        // when no child overlay already exists.
                        locked = Instantiate(Resources.Load<LimitFunctionLockedView>("__limitFunctionLocked"));
                    }
                    locked.SetData(data, Align);
                    locked.gameObject.SetActive(true);
                    locked.transform.SetParent(transform, false);
                }
            }
            else
            {
                // While this object is inactive it gets no OnEnable, so something else must call
                // Reload to show it again.
                gameObject.SetActive(isOpen);
            }

        }
    }
}
