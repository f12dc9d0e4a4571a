/*
 * One cell of the in-game skin list, filled from either a gun or a wing config entry. Each Init
 * sets the in-use tick, selection highlight, name and image. It then shows the price, the VIP
 * level required, or nothing when the item is already active. Gun cells also show skill text and
 * an icon, while wing cells show the description instead. Clicking the cell passes it to
 * OnClickAction, and the info button opens the ChangeSkinItemInfoView popup filled by
 * ChangeGunGroupDescriptionView.
 */
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Studio.BC
{
    public class ChangeSkinIngameItem : DynamicScrollerCellView
    {
        //selected button
        public Button ItemSelectButton;
        public ImageUIHelper Grade;//skinGroup
        public Text GroupID;
        public GameObject TickIcon;

        //name
        public Text SkinName;

        //asset 
        public BCDynamicImage SkinAsset;

        //purchase
        public ImageUIHelper CostIcon;
        public Text Cost;
        public GameObject CostGo;
        public Text VipText;
        public GameObject VipGo;

        //info button
        public Button SkinInfoButton;

        //description
        public Text2 SkinDescription;
        /// <summary>
        /// Only the field matching the Init that was called is set, and the info button handler
        /// wired there reads it.
        /// </summary>
        public GunKindInfo GunInfo;
        public WingKindInfo WingInfo;


        //skill desciption
        public GameObject SkillDescriptionContainer;
        public BCDynamicImage SkillImage;
        public Text SkillDescription;

        //selected
        public Action<ChangeSkinIngameItem> OnClickAction;
        public GameObject SelectedGo;

        //init methods
        public void InitGunButton(GunKindInfo gunInfo)
        {
            GunInfo = gunInfo;
            //grade
            Grade.gameObject.SetActive(true);

            GroupID.gameObject.SetActive(true);

            Grade.SetSprite("skin_" + GunInfo.Grade.ToLower());
            // The label appends the gun's ID to the localized group text.
            GroupID.text = LanguageManager.api.GetKey("ID_GUI_GUNGROUP_KIND") + " " + GunInfo.ID;

            //tick icon
            TickIcon.SetActive(GunInfo.IsInUse);
            SelectedGo.SetActive(GunInfo.IsSelected);
            //name
            SkinName.text = LanguageManager.api.GetKey(GunInfo.Name);

            //asset
            Utils.ClearAllChild(SkinAsset.gameObject.transform);
            // Gun cells clear the image's children before setting it; wing cells don't.
            SkinAsset.Type = EnumDynamicImageType.Gun;
            SkinAsset.SetImage(GunInfo.Asset);
            // Price or VIP requirement shows only while the item is locked. For example,
            // RequireVip 3 shows the cost to a player at VIP 3 or above and the VIP 3 badge to
            // anyone below.
            if (!GunInfo.IsActive)
            {
                if (BCModel.Api.Player.InfoBase.VIPLevel >= GunInfo.RequireVip)
                {
                    VipGo.SetActive(false);
                    CostGo.SetActive(true);
                    CostIcon.SetSprite("h_icon_" + GunInfo.Currency);
                    // Uses the quantity format here, unlike the money format used in the purchase
                    // popup.
                    Cost.text = Utils.ToQuantityFormat(GunInfo.Cost);
                }
                else
                {
                    CostGo.SetActive(false);
                    VipGo.SetActive(true);
                    VipText.text = GunInfo.RequireVip.ToString();
                }
            }
            else
            {
                CostGo.SetActive(false);
                VipGo.SetActive(false);
            }

            //skinDescription
            SkinDescription.gameObject.SetActive(true);
            // A SkillID of 0 or less selects the no-skill text; otherwise the skill's name key is
            // built from the ID and inserted into the description.
            if (GunInfo.SkillID > 0)
            {
                SkinDescription.text = LanguageManager.api.GetKey("ID_ITEM_GUN_SKILL_DESC", new string[] { LanguageManager.api.GetKey("ID_ITEM_GUN_SKILL_NAME_" + GunInfo.SkillID) }, null);
            }
            else
            {
                SkinDescription.text = LanguageManager.api.GetKey("ID_ITEM_GUN_SKILL_DESC_NONE");
            }

            //skill description
            SkillItemData itemSkill = null;
            // The skill row appears only when the ID is in SkillInfos, apart from the text check
            // above, so a positive ID missing from the config still gets skill text but no icon
            // row.
            if (BCCache.Api.DataConfig.SkillInfos.ContainsKey(GunInfo.SkillID))
            {
                itemSkill = BCCache.Api.DataConfig.SkillInfos[GunInfo.SkillID];
            }

            if (itemSkill != null)
            {
                if (itemSkill != null)
                {
                    SkillDescriptionContainer.SetActive(true);
                    SkillImage.SetImage(itemSkill.Asset_Skill);
                    SkillDescription.text = LanguageManager.api.GetKey("ID_ITEM_GUN_SKILL_NAME_" + GunInfo.SkillID);
                }
            }
            else
            {
                SkillDescriptionContainer.SetActive(false);
            }

            //onclick
            BCUtils.AddClickListener(ItemSelectButton, this.GetType().Name, Selectgroup);
            BCUtils.AddClickListener(SkinInfoButton, this.GetType().Name, ShowGunInfo);
        }

        public void InitWingButton(WingKindInfo wingInfo)
        {
            WingInfo = wingInfo;

            // Wing cells hide the group label, and the grade image is left as it was.
            GroupID.gameObject.SetActive(false);

            //tick icon
            TickIcon.SetActive(WingInfo.IsInUse);
            SelectedGo.SetActive(WingInfo.IsSelected);
            //name
            SkinName.text = LanguageManager.api.GetKey(WingInfo.Name);

            //asset
            SkinAsset.Type = EnumDynamicImageType.Wing;
            SkinAsset.SetImage(WingInfo.Asset2d);

            if (!WingInfo.IsActive)
            {
                if (BCModel.Api.Player.InfoBase.VIPLevel >= WingInfo.RequireVip)
                {
                    VipGo.SetActive(false);
                    CostGo.SetActive(true);
                    CostIcon.SetSprite("h_icon_" + WingInfo.Currency);
                    Cost.text = Utils.ToQuantityFormat(WingInfo.Cost);
                }
                else
                {
                    CostGo.SetActive(false);
                    VipGo.SetActive(true);
                    VipText.text = WingInfo.RequireVip.ToString();
                }
            }
            else
            {
                CostGo.SetActive(false);
                VipGo.SetActive(false);
            }


            // The wing description uses the config key with its ParamList, and the skill row is
            // always hidden.
            SkinDescription.text = LanguageManager.api.GetKey(WingInfo.Description, wingInfo.ParamList);
            SkillDescriptionContainer.SetActive(false);

            //onclick
            BCUtils.AddClickListener(ItemSelectButton, this.GetType().Name, Selectgroup);
            BCUtils.AddClickListener(SkinInfoButton, this.GetType().Name, ShowWingInfo);
        }

        //button methods
        public void ShowGunInfo()
        {
      // Gun and wing info share one popup; the callback receives its GameObject and picks the gun
      // or wing section.
      BCViewHelper.Api.PopupNotify.Show("ChangeSkinItemInfoView", (go) => {
                var view = go.GetComponent<ChangeGunGroupDescriptionView>();
                view.InitGunDescription(GunInfo.ID);
            });
        }

        public void ShowWingInfo()
        {
      BCViewHelper.Api.PopupNotify.Show("ChangeSkinItemInfoView", (go) => {
                var view = go.GetComponent<ChangeGunGroupDescriptionView>();
                view.InitWingDescription(WingInfo.ID);
            });
        }

        public void Selectgroup()
        {
            // Passes the cell itself, so the owner can read GunInfo or WingInfo.
            OnClickAction(this);
        }
    }
}
