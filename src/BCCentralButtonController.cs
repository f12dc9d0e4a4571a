/*
 * Sets up one menu button from a BCCentralViewData record, in either a central or a bottom layout.
 * Both paths set the ID, the localized label and the active state. The central path loads the icon
 * prefab asynchronously and places it under Feature. The bottom path resizes the icon that
 * IconTrans already points to.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCCentralButtonController : MonoBehaviour
    {
        public int ID;
        public Text Text;
        public RectTransform IconTrans;
        public BCButtonFeature Feature;

        /// <summary>
        /// The icon, its scale and the SetActive call are all applied inside the prefab callback,
        /// so the button keeps its earlier active state until loading finishes.
        /// </summary>
        public void SetUpCenterButtonData(BCCentralViewData data)
        {
            ID = data.ID;
            if (Text != null && data.Localize.Length > 0)
            {
                Text.text = LanguageManager.api.GetKey(data.Localize);
            }
        
            BCCache.Api.GetButtonPrefabAsync(data.IconName, (prefab) =>
            {
                GameObject icon = GameObject.Instantiate(prefab);
                icon.transform.SetParent(Feature.gameObject.transform);
                // Making it the first sibling draws the icon behind Feature's other children,
                // because UI draws later siblings on top.
                icon.transform.SetAsFirstSibling();
                IconTrans = icon.GetComponent<RectTransform>();
                IconTrans.anchoredPosition = Vector2.zero;

                var mgLimit = BCCache.Api.DataConfig.LimitFunction.Find(x => x.Type == EnumLimitFunctionType.MiniGame);
                var battleState = (BCModel.Api.Player.InfoBase.Level >= mgLimit.LevelUnlock && mgLimit.hiddenType != HiddenType.hidden);
                
                var nonLimit = BCCache.Api.DataConfig.LimitFunction.Find(x => x.Type == EnumLimitFunctionType.NonBattle);
                var nonbattleState = (BCModel.Api.Player.InfoBase.Level >= nonLimit.LevelUnlock && nonLimit.hiddenType != HiddenType.hidden);
                
                // Size becomes the icon's local scale only when the player level reaches both the
                // MiniGame and NonBattle unlock levels and neither is hidden. For example, with
                // unlock levels 5 and 10 and a player at level 7, the prefab keeps its own scale.
                if (battleState && nonbattleState)
                {
                    IconTrans.localScale = data.Size;
                }

                gameObject.SetActive(data.IsEnable);
            });
        }

        /// <summary>
        /// Needs IconTrans to be assigned already. Unlike the central path, Size is used here as
        /// the pixel sizeDelta, and the sprite changes only when Asset2d is non-empty.
        /// </summary>
        public void SetUpBottomButtonData(BCCentralViewData data)
        {
            ID = data.ID;
            if (Text != null && data.Localize.Length > 0)
            {
                Text.text = LanguageManager.api.GetKey(data.Localize);
            }
            IconTrans.sizeDelta = data.Size;
            if (data.Asset2d.Length > 0)
            {
                IconTrans.gameObject.GetComponent<ImageUIHelper>().SetSprite(data.Asset2d, false);
            }
            gameObject.SetActive(data.IsEnable);
        }
    }

}
