/*
 * Drives one skill button in a scrolling skill bar. SetData picks the button name and click
 * handler from the skill type. Gun skills go to SkillController's gun or demo activation, and
 * effect skills go to effect activation. A container type toggles a nested ExtraSkillController
 * filled from the skill's sub-items. Cooldown starts a timer on real time, and Update shrinks the
 * Fader from full to empty, then fires the completion callback once. Other methods swap the icon,
 * show quantities with floating change text, and mark selection with a pooled effect.
 */
using System;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS1591
namespace Studio.BC
{
    public class BCItemSkillController : DynamicScrollerCellView
    {
        public Action OnCompleteAction;
        public Image Fader;
        public Button ButtonController;
        public Text SkillQuantityText;
        public BCExtraSkillController ExtraSkillController;
        public bool IsCounting;
        private GameObject _selectedObject;

        private float _cooldownTime;
        private float _cooldownDeltaTime;
        private float _startTime;
        private IngameSkillData _data;
        private bool _isActiveExtraSkill;

        private void Update()
        {
            if (IsCounting)
            {
                // Real time is used, so cooldowns ignore the time scale. For example, with a 10 s
                // cooldown and 2.5 s elapsed, the fill is 0.75.
                _cooldownDeltaTime = Time.realtimeSinceStartup - _startTime;
                if (_cooldownDeltaTime < _cooldownTime)
                {
                    Fader.fillAmount = 1 - _cooldownDeltaTime / _cooldownTime;
                }
                else if (_cooldownDeltaTime >= _cooldownTime)
                {
                    // Counting stops before the callback runs, so the callback can start a new
                    // cooldown.
                    IsCounting = false;
                    if (OnCompleteAction != null)
                    {
                        OnCompleteAction();
                    }
                }
            }
            else
            {
                Fader.fillAmount = 0;
            }
        }

        public void SetData(IngameSkillData data, Action<Dictionary<int, BCItemSkillController>> ExtraSkills = null)
        {
            _data = data;
            switch (data.SkillType)
            {
                case EnumIngameSkillType.GUN_SKILL:
                    ButtonController.name = "Skill_Gun";
                    BCUtils.AddClickListener(ButtonController, GetType().Name, () =>
                    {
                        // When BCBattleController.Api is null, the demo activation is used
                        // instead.
                        if (BCBattleController.Api == null)
                        {
                            SkillController.Api.ActiveDemoSkill();
                        }
                        else
                        {
                            SkillController.Api.ActiveGunSkill(_data.ID);
                        }
                    });
                    break;

                case EnumIngameSkillType.EFFECT_SKILL_CONTROLLER:
                    ChangeItemSkillIcon(data.Asset);
                    ButtonController.name = "Skill_Container";
                    BCUtils.AddClickListener(ButtonController, GetType().Name, ExtraButtonOnClick);
                    // Sub-items create nested cells, whose dictionary is handed to the ExtraSkills
                    // callback. The nested panel then starts hidden.
                    if (data.ListSkillItems != null)
                    {
                        var skills = ExtraSkillController.SetData(data.ListSkillItems);
                        ExtraSkills?.Invoke(skills);
                        HideExtraButton();
                    }
                    break;

                case EnumIngameSkillType.EFFECT_SKILL:
                    ChangeItemSkillIcon(data.Asset);
                    ButtonController.name = "Skill_" + _data.ID;
                    // The handler reads _data when clicked, so a later SetData changes which ID it
                    // activates.
                    BCUtils.AddClickListener(ButtonController, GetType().Name, () =>
                    {
                        SkillController.Api.ActiveEffectSkill(_data.ID);
                    });
                    break;
            }
        }

        public IngameSkillData Data()
        {
            return _data;
        }

        public void Cooldown(float time, Action onComplete)
        {
            // A time of zero or less is ignored and leaves any running timer and callback
            // untouched.
            if (time > 0)
            {
                IsCounting = true;
                _cooldownDeltaTime = 0;
                _cooldownTime = time;
                _startTime = Time.realtimeSinceStartup;
                Fader.fillAmount = 1f;
                OnCompleteAction = onComplete;
            }
        }
        /// <summary>
        /// Checks the skill cool down.
        /// </summary>
        /// <returns>The skill cool down time.</returns>
        public float CheckSkillCoolDown()
        {
            // This returns the remaining seconds. It is 0 before any cooldown and zero or negative
            // once one has finished, since the elapsed value stops updating then.
            return _cooldownTime - _cooldownDeltaTime;
        }


        public void Selected()
        {
            // The selection effect arrives asynchronously, while the component is disabled at
            // once, which halts Update and the cooldown fill.
            BCObjectPool.Api.GetEffectAsync("fxSkill_selected", (go) =>
            {
                _selectedObject = go;
                _selectedObject.transform.SetParent(this.gameObject.transform, false);
                _selectedObject.SetActive(true);
            });
            this.enabled = false;
        }

        public void UnSelected()
        {
            if (_selectedObject != null)
            {
                // The effect is returned to the pool under its object name.
                BCObjectPool.Api.PushEffect(_selectedObject.name, _selectedObject);
            }
            this.enabled = false;
        }
        /// <summary>
        /// Changes the skill icon.
        /// </summary>
        /// <param name="skillID">Skill identifier.</param>
        public void ChangeGunSkillIcon(int skillID)
        {
            SkillItemData skillInfo = null;
            gameObject.GetComponent<BCDynamicImage>().Type = EnumDynamicImageType.Skill;
            // An unknown ID leaves skillInfo null, which selects the disabled fallback below.
            if (BCCache.Api.DataConfig.SkillInfos.ContainsKey(skillID))
            {
                skillInfo = BCCache.Api.DataConfig.SkillInfos[skillID];
            }
            if (skillInfo != null)
            {
                // A found skill with an ID of zero or less keeps its current interactable state.
                if (skillID > 0)
                {
                    gameObject.GetComponent<Button>().interactable = true;
                }
                gameObject.GetComponent<BCDynamicImage>().SetImage(skillInfo.Asset_Skill);
            }
            else
            {
                gameObject.GetComponent<Button>().interactable = false;
                gameObject.GetComponent<BCDynamicImage>().SetImage("Skill_group_1");
            }
        }

        /// <summary>
        /// Changes the item skill icon.
        /// </summary>
        /// <param name="skillStr">Skill string.</param>
        public void ChangeItemSkillIcon(string skillStr)
        {
            gameObject.GetComponent<BCDynamicImage>().Type = EnumDynamicImageType.Skill;
            gameObject.GetComponent<BCDynamicImage>().SetImage(skillStr);
        }

        /// <summary>
        /// Sets the skill quantity.
        /// </summary>
        /// <param name="skillType">Skill type.</param>
        /// <param name="id">Identifier.</param>
        /// <param name="quantity">Quantity.</param>
        public void SetSkillQuantity(EnumIngameSkillType skillType, int id, int quantity)
        {
            if (SkillQuantityText == null)
            {
                return;
            }
            var oldQuantity = "0";
            if (!string.IsNullOrEmpty(SkillQuantityText.text))
            {
                // The previous count is read by dropping the first character, the "x" written
                // below, so "x5" becomes "5".
                oldQuantity = SkillQuantityText.text.Remove(0, 1);
            }
            if (quantity >= 0)
            {
                SkillQuantityText.text = "x" + quantity;
                // The float text shows the change: going from x5 to 3 shows -2. The target is
                // looked up through BCBattleController's BattleView by type and ID.
                SkillController.Api.CreateSkillFloatText(quantity - Utils.ToInt(oldQuantity), BCBattleController.Api.BattleView.SkillGroupsView.ItemSkillGroups[skillType][id].transform);

            }
            else
            {
                // A negative quantity clears the label.
                SkillQuantityText.text = string.Empty;
            }
        }

        public void SetSkillQuantityText(string text)
        {
            if (SkillQuantityText == null)
            {
                return;
            }
            SkillQuantityText.text = text;
        }

        public void ExtraButtonOnClick()
        {
            // Each click flips the nested panel between shown and hidden.
            _isActiveExtraSkill = !_isActiveExtraSkill;
            if(ExtraSkillController != null)
            {
                ExtraSkillController.gameObject.SetActive(_isActiveExtraSkill);
            }
        }


        public void HideExtraButton()
        {
            // Forces the panel closed and resets the toggle, so the next click opens it.
            _isActiveExtraSkill = false;
            if (ExtraSkillController != null)
            {
                ExtraSkillController.gameObject.SetActive(_isActiveExtraSkill);
            }
        }
    }
}
#pragma warning restore CS1591
