/*
 * Drives one cell of the in-game gun list. InitChangeGunInfo fills labels, images and button state
 * from an InGameGunGroupInfo, and Update then follows that gun's countdown every frame. On expiry
 * the cell locks itself, marks the shared data inactive and reports the gun ID through
 * OnGunExpValueAction. The owner toggles the in-use state through HideUseButton and ShowUseButton.
 */
using System;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCChangeGunItemController : DynamicScrollerCellView
    {
        public Text GunName;
        public GameObject GunAvatar;
        public HorizontalLayoutGroup SkillGroup;
        public Button UseButton;
        public Text UseText;
        public GameObject ExpGo;
        public Text ExpValueText;

        public InGameGunGroupInfo GunInfo;
        public GameObject GunLock;


        public Action<BCChangeGunItemController> OnClickAction;
        public Action<int> OnGunExpValueAction;

        bool IsInUse;
        bool IsActive;
        /// <summary>
        /// True while the gun has a running time limit; once Update sets it false, Update does
        /// nothing more, so the expiry handling runs once per init.
        /// </summary>
        bool _hasExp;

        void Start()
        {

        }

        void Update()
        {
            
            if (GunInfo != null && _hasExp)
            {
                
                _hasExp = GunInfo.ExpValue > 0;
                ExpValueText.text = Utils.GetTimeFormatString(GunInfo.ExpValue);
                if (!_hasExp)
                {
                    ExpGo.SetActive(false);
                    GunLock.SetActive(false);
                    // Writes back into the shared data object, so other readers of it also see the
                    // gun as inactive.
                    GunInfo.IsActive = false;
                    UseButton.interactable = false;
                    UseButton.transform.GetChild(0).GetComponent<Text>().text = LanguageManager.api.GetKey("ID_GUI_LOCK");
                    
                    if (OnGunExpValueAction != null)
                    {
                        OnGunExpValueAction(GunInfo.GunID);   
                    }
                    
                    
                }
            }
        }

        public void InitChangeGunInfo(InGameGunGroupInfo guninfo)
        {
            this.GunInfo = guninfo;

            GunName.text = LanguageManager.api.GetKey(GunInfo.Name);
            // Checks the stored amount rather than the countdown, so a gun given any positive
            // limit shows the timer even if the limit has already run out; Update then handles the
            // expiry on the next frame.
            _hasExp = guninfo.GetRealExpValue() > 0;
            ExpGo.SetActive(_hasExp);
            ExpValueText.text = Utils.GetTimeFormatString(guninfo.ExpValue);
            GunAvatar.GetComponent<BCDynamicImage>().Type = EnumDynamicImageType.Gun;
            GunAvatar.GetComponent<BCDynamicImage>().SetImage(guninfo.GunAvatarID);
            UseButton.name = "Gun_" + GunInfo.GunID;
            BCUtils.AddClickListener(UseButton, "ChangeGunInGame", UseButtonClick);
            string assetSkill = string.Empty;
            // Skill IDs missing from the config fall back to a fixed default skill image.
            if (BCCache.Api.DataConfig.SkillInfos.ContainsKey(GunInfo.SkillID))
            {
                var skillItemData = BCCache.Api.DataConfig.SkillInfos[GunInfo.SkillID];
                assetSkill = skillItemData.Asset_Skill;
            }
            else
            {
                assetSkill = "Skill_group_1";
            }

            SkillGroup.gameObject.SetActive(true);
            SkillGroup.gameObject.transform.GetChild(0).gameObject
                .GetComponent<BCDynamicImage>().Type = EnumDynamicImageType.Skill;
            SkillGroup.gameObject.transform.GetChild(0).gameObject
                .GetComponent<BCDynamicImage>().SetImage(assetSkill);

            IsInUse = GunInfo.IsInUse;
            IsActive = GunInfo.IsActive;
            GunLock.SetActive(!IsActive);
            // The button is usable only when the gun is unlocked and not already equipped, but its
            // label shows use or lock by activity alone.
            UseButton.interactable = (!IsInUse && IsActive);
            if (IsActive)
                UseButton.transform.GetChild(0).GetComponent<Text>().text = (LanguageManager.api.GetKey("ID_GUI_USE"));
            else
                UseButton.transform.GetChild(0).GetComponent<Text>().text = (LanguageManager.api.GetKey("ID_GUI_LOCK"));
        }

        public void ChangeUseText(string str)
        {
            UseText.text = str;
        }

        public void UseButtonClick()
        {
            OnClickAction(this);
        }

        public void HideUseButton()
        {
            IsInUse = true;
            UseButton.interactable = false;
        }

        public void ShowUseButton()
        {
            // A locked gun stays disabled even when the owner asks to show its button.
            if (IsActive)
            {
                IsInUse = false;
                UseButton.interactable = true;
            }
        }
    }
}
