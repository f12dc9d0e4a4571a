/*
 * Builds the in-game skill button bar from the skill config data and keeps every button's icon,
 * quantity, cooldown and selection state up to date. SetUpSkillGroupView loads each button prefab
 * asynchronously from the object pool and registers its controller in ItemSkillGroups, keyed by
 * skill type and then by ID, together with any extra skills the controller reports. Updates to an
 * icon or a quantity can arrive before the matching controller is registered; those are stored in
 * ChangeIconDelayDict or QuantityDelayDict, and CheckDelayFunctions applies them right after
 * registration. The other public methods look the controller up through CheckItemSkillGroup and do
 * nothing when it is absent.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCItemSkillView : MonoBehaviour
    {
        /// <summary>
        /// Registry of loaded button controllers, keyed by skill type and then by ID; the getter
        /// creates it on first use, so callers never see null.
        /// </summary>
        private Dictionary<EnumIngameSkillType, Dictionary<int, BCItemSkillController>> _itemSkillGroup;
        public Dictionary<EnumIngameSkillType, Dictionary<int, BCItemSkillController>> ItemSkillGroups
        {
            get
            {
                if (_itemSkillGroup == null)
                {
                    _itemSkillGroup = new Dictionary<EnumIngameSkillType, Dictionary<int, BCItemSkillController>>();
                }

                return _itemSkillGroup;
            }
        }

        /// <summary>
        /// True only when both the type and the ID are registered. Every lookup below checks this
        /// first, so indexing never throws on a button that has not finished loading.
        /// </summary>
        private bool CheckItemSkillGroup(EnumIngameSkillType skillType, int id)
        {
            if (!ItemSkillGroups.ContainsKey(skillType) || !ItemSkillGroups[skillType].ContainsKey(id))
            {
                return false;
            }

            return true;
        }

        public void SetUpSkillGroupView()
        {
            // Only the child objects are removed here; ItemSkillGroups and the delay dictionaries
            // keep their entries.
            Utils.ClearAllChild(this.transform);
            
            foreach (var skillData in BCCache.Api.DataConfig.IngameSkillData.Values)
            {
                // In demo state only gun skills get a button.
                if (BCConfig.Api.DemoGameState() && skillData.SkillType != EnumIngameSkillType.GUN_SKILL)
                    continue;

                // The load callback runs later, and it captures this local.
                var localSkillData = skillData;
                BCObjectPool.Api.GetSkillAsync(skillData.PrefabName, (go) =>
                {
                    go.transform.SetParent(this.transform);
                    go.SetActive(true);
                    // Places the button among the children that exist at that moment, using the
                    // configured Pos.
                    go.transform.SetSiblingIndex(localSkillData.Pos);
                    
                    // The prefab must contain a child named SkillButton that carries the
                    // controller.
                    var skill = go.transform.Find("SkillButton").GetComponent<BCItemSkillController>();
                    // Creates the inner dictionary for this type the first time a button of that
                    // type loads.
                    if (!ItemSkillGroups.ContainsKey(localSkillData.SkillType))
                    {
                        ItemSkillGroups.Add(localSkillData.SkillType, new Dictionary<int, BCItemSkillController>());
                    }

                    if (localSkillData.ListSkillItems != null)
                    {
                        // A skill with ListSkillItems passes a callback through which the
                        // controller reports its extra skill buttons. Each extra is registered
                        // under its own data's SkillType with the dictionary key, and pending icon
                        // or quantity updates for it are then applied.
                        skill.SetData(localSkillData, (ExtraSkillsDict) =>
                            {
                                foreach (var VARIABLE in ExtraSkillsDict)
                                {
                                    if (!ItemSkillGroups.ContainsKey(VARIABLE.Value.Data().SkillType))
                                    {
                                        ItemSkillGroups.Add(VARIABLE.Value.Data().SkillType,
                                            new Dictionary<int, BCItemSkillController>());
                                    }

                                    // Dictionary.Add throws if this type and key are already
                                    // registered.
                                    ItemSkillGroups[VARIABLE.Value.Data().SkillType].Add(VARIABLE.Key, VARIABLE.Value);
                                    CheckDelayFunctions(VARIABLE.Value.Data().SkillType, VARIABLE.Value.Data().ID);
                                }
                            }
                        );
                    }
                    else
                    {
                        skill.SetData(localSkillData, null);
                    }
                    
                    // The main button is registered after SetData, and its pending delayed updates
                    // are applied straight away.
                    ItemSkillGroups[localSkillData.SkillType].Add(localSkillData.ID, skill);
                    CheckDelayFunctions(localSkillData.SkillType, localSkillData.ID);
                });
            }
        }

        /// <summary>
        /// cooldownTimes is indexed by the integer value of each skill type, so it must have an
        /// entry for every registered type. Null controllers are skipped.
        /// </summary>
        public void SetCoolDownAllSkill(List<float> cooldownTimes)
        {
            foreach (var skillGroup in ItemSkillGroups)
            {
                foreach (var skillController in skillGroup.Value.Values)
                {
                    if (skillController != null)
                    {
                        skillController.Cooldown(cooldownTimes[(int) skillGroup.Key], null);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the gun skill and four effect skills. For the effect skills, each number is
        /// used as the controller ID, the inventory item ID and the SkillInfos key.
        /// </summary>
        public void SetAllItemCardQuantities()
        {
            SetGunSkillQuantity();
            SetEffectSkillQuantity(EnumIngameSkillType.EFFECT_SKILL, 101);
            SetEffectSkillQuantity(EnumIngameSkillType.EFFECT_SKILL, 102);
            SetEffectSkillQuantity(EnumIngameSkillType.EFFECT_SKILL, 103);
            SetEffectSkillQuantity(EnumIngameSkillType.EFFECT_SKILL, 104);
        }

        /// <summary>
        /// Resolves the active gun to its skin entry, then to its SkillID, then to a SkillInfos
        /// entry. When there is no entry, nothing is shown or buffered. The gun skill button always
        /// sits at ID 1.
        /// </summary>
        private void SetGunSkillQuantity()
        {
            SkillItemData skillItemData = null;
            if (BCCache.Api.DataConfig.SkillInfos.ContainsKey(BCCache.Api.DataConfig.Skins
                .GetGunBaseOnGunID(BCBattleController.Api.MySelfInfo.ActiveGun).SkillID))
            {
                skillItemData = BCCache.Api.DataConfig.SkillInfos[
                    BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(BCBattleController.Api.MySelfInfo.ActiveGun)
                        .SkillID];
            }

            if (skillItemData != null)
            {
                var findItem = BCModel.Api.Player.Inventory.GetItem(EnumItemType.SkillItem, skillItemData.Id);
                // An item the player does not own gives 0, shown as "x0".
                var quantity = 0;
                if (findItem != null)
                {
                    // Integer division gives whole uses. For example, 7 items with
                    // NumberItemRequire 3 give 2, shown as "x2".
                    quantity = findItem.Quantity / skillItemData.NumberItemRequire;
                }

                if (CheckItemSkillGroup(EnumIngameSkillType.GUN_SKILL, 1))
                {
                    if (quantity >= 0)
                    {
                        ItemSkillGroups[EnumIngameSkillType.GUN_SKILL][1].SetSkillQuantityText("x" + quantity);
                    }
                    else
                    {
                        ItemSkillGroups[EnumIngameSkillType.GUN_SKILL][1].SetSkillQuantityText(string.Empty);
                    }
                }
                else
                {
                    // The button is not loaded yet, so the value is buffered until
                    // CheckDelayFunctions runs for GUN_SKILL/1.
                    AddQuantityDelayDict(EnumIngameSkillType.GUN_SKILL, 1, quantity);
                }
            }
        }

        /// <summary>
        /// skillID is used as the inventory item ID, the SkillInfos key and the controller ID. The
        /// SkillInfos indexer requires the key to be present.
        /// </summary>
        private void SetEffectSkillQuantity(EnumIngameSkillType skillType, int skillID)
        {
            var findItem = BCModel.Api.Player.Inventory.GetItem(EnumItemType.SkillItem, skillID);
            var checkItem = BCCache.Api.DataConfig.SkillInfos[skillID];
            var quantity = 0;
            if (findItem != null && checkItem != null)
            {
                quantity = findItem.Quantity / checkItem.NumberItemRequire;
            }

            if (CheckItemSkillGroup(skillType, skillID))
            {
                if (quantity >= 0)
                {
                    ItemSkillGroups[skillType][skillID].SetSkillQuantityText("x" + quantity);
                }
                else
                {
                    ItemSkillGroups[skillType][skillID].SetSkillQuantityText(string.Empty);
                }
            }
            else
            {
                // Buffered until the button registers.
                AddQuantityDelayDict(skillType, skillID, quantity);
            }
        }

        /// <summary>
        /// Covers main and extra buttons in every group. Unlike SetCoolDownAllSkill, it does not
        /// skip null entries.
        /// </summary>
        public void HideAllExtraSkills()
        {
            foreach (var SkillItemGroup in ItemSkillGroups)
            {
                foreach (var skillController in SkillItemGroup.Value)
                {
                    skillController.Value.HideExtraButton();
                }
            }
        }

        /// <summary>
        /// The Button must sit on the same GameObject as the controller. Unknown skills are
        /// ignored.
        /// </summary>
        public void DeactiveSkillButton(EnumIngameSkillType skillType, int id)
        {
            if (CheckItemSkillGroup(skillType, id))
                ItemSkillGroups[skillType][id].GetComponent<Button>().interactable = false;
        }

        public void ActiveSkillButton(EnumIngameSkillType skillType, int id)
        {
            if (CheckItemSkillGroup(skillType, id))
                ItemSkillGroups[skillType][id].GetComponent<Button>().interactable = true;
        }

        /// <summary>
        /// The controller component is enabled again before the selection call, in case it had been
        /// disabled.
        /// </summary>
        public void SkillSelected(EnumIngameSkillType skillType, int id)
        {
            if (CheckItemSkillGroup(skillType, id))
            {
                ItemSkillGroups[skillType][id].enabled = true;
                ItemSkillGroups[skillType][id].Selected();
            }
        }

        public void SkillUnSelected(EnumIngameSkillType skillType, int id)
        {
            if (CheckItemSkillGroup(skillType, id))
            {
                ItemSkillGroups[skillType][id].enabled = true;
                ItemSkillGroups[skillType][id].UnSelected();
            }
        }

        /// <summary>
        /// Returns 0 for a skill whose button is not registered.
        /// </summary>
        public float CheckSkillCoolDown(EnumIngameSkillType skillType, int id)
        {
            if (CheckItemSkillGroup(skillType, id))
            {
                return ItemSkillGroups[skillType][id].CheckSkillCoolDown();
            }

            return 0;
        }

        /// <summary>
        /// onComplete is handed to the controller only when the button exists; otherwise it is
        /// never invoked.
        /// </summary>
        public void SetCoolDownSkill(EnumIngameSkillType skillType, int id, float cooldownTime, System.Action onComplete)
        {
            if (CheckItemSkillGroup(skillType, id))
            {
                ItemSkillGroups[skillType][id].enabled = true;
                ItemSkillGroups[skillType][id].Cooldown(cooldownTime, onComplete);
            }
        }

        /// <summary>
        /// When the button is missing, the raw quantity is buffered and later shown as "x" +
        /// quantity, or as empty text if it is negative.
        /// </summary>
        public void SetQuantitySkill(EnumIngameSkillType skillType, int id, int quantity, int shopId = 0)
        {
            if (CheckItemSkillGroup(skillType, id))
            {
                ItemSkillGroups[skillType][id].SetSkillQuantity(skillType, id, quantity);
            }
            else
            {
                AddQuantityDelayDict(skillType, id, quantity);
            }
        }

        /// <summary>
        /// Changes the icon now, or buffers skillID when the button has not loaded.
        /// </summary>
        public void SetSkillIcon(EnumIngameSkillType skillType, int id, int skillID)
        {
            if (CheckItemSkillGroup(skillType, id))
            {
                ItemSkillGroups[skillType][id].ChangeGunSkillIcon(skillID);
            }
            else
            {
                AddChangeIconDelayDict(skillType, id, skillID);
            }

            // Outside demo state, reports the current item-card count to SkillController: -1 when
            // skillID has no SkillInfos entry, 0 when the item is not owned, otherwise owned
            // quantity / NumberItemRequire.
            if (BCConfig.Api.GameState != GAME_STATE.DEMO)
            {
                SkillItemData skillItemData = null;
                if (BCCache.Api.DataConfig.SkillInfos.ContainsKey(skillID))
                {
                    skillItemData = BCCache.Api.DataConfig.SkillInfos[skillID];
                }

                if (skillItemData != null)
                {
                    var findItem = BCModel.Api.Player.Inventory.GetItem(EnumItemType.SkillItem, skillItemData.Id);
                    if (findItem != null)
                    {
                        // The divisor comes from the SkillInfos entry found by the item's ShopId.
                        // For example, Quantity 10 with NumberItemRequire 4 reports 2.
                        var checkItem = BCCache.Api.DataConfig.SkillInfos[findItem.ShopId];
                        SkillController.Api.SetCurrentItemCardQuantity(findItem.Quantity / checkItem.NumberItemRequire);
                    }
                    else
                    {
                        SkillController.Api.SetCurrentItemCardQuantity(0);
                    }
                }
                else
                {
                    SkillController.Api.SetCurrentItemCardQuantity(-1);
                }
            }
        }

        /// <summary>
        /// Called right after each controller is registered. It applies any buffered icon and
        /// quantity for that type and ID and removes them, so each one is used once. Emptied inner
        /// dictionaries are kept.
        /// </summary>
        private void CheckDelayFunctions(EnumIngameSkillType skillType, int id)
        {
            if (ChangeIconDelayDict.ContainsKey(skillType) && ChangeIconDelayDict[skillType].ContainsKey(id))
            {
                ItemSkillGroups[skillType][id].ChangeGunSkillIcon(ChangeIconDelayDict[skillType][id]);
                ChangeIconDelayDict[skillType].Remove(id);
            }

            if (QuantityDelayDict.ContainsKey(skillType) && QuantityDelayDict[skillType].ContainsKey(id))
            {
                // A negative buffered quantity clears the text instead of showing "x-1".
                if (QuantityDelayDict[skillType][id] >= 0)
                {
                    ItemSkillGroups[skillType][id].SetSkillQuantityText("x" + QuantityDelayDict[skillType][id]);
                }
                else
                {
                    ItemSkillGroups[skillType][id].SetSkillQuantityText(string.Empty);
                }

                QuantityDelayDict[skillType].Remove(id);
            }
        }

        /// <summary>
        /// Pending icon changes, keyed by skill type and then by button ID, holding the skillID to
        /// apply. Created on first access.
        /// </summary>
        private Dictionary<EnumIngameSkillType, Dictionary<int, int>> _changeIconDelayDict;

        public Dictionary<EnumIngameSkillType, Dictionary<int, int>> ChangeIconDelayDict
        {
            get
            {
                if (_changeIconDelayDict == null)
                {
                    _changeIconDelayDict = new Dictionary<EnumIngameSkillType, Dictionary<int, int>>();
                }

                return _changeIconDelayDict;
            }
        }

        /// <summary>
        /// Pending quantities, keyed by skill type and then by button ID. Created on first access.
        /// </summary>
        private Dictionary<EnumIngameSkillType, Dictionary<int, int>> _quantityDelayDict;

        public Dictionary<EnumIngameSkillType, Dictionary<int, int>> QuantityDelayDict
        {
            get
            {
                if (_quantityDelayDict == null)
                {
                    _quantityDelayDict = new Dictionary<EnumIngameSkillType, Dictionary<int, int>>();
                }

                return _quantityDelayDict;
            }
        }

        /// <summary>
        /// True only when an icon change is pending for this type and ID.
        /// </summary>
        private bool CheckChangeIconDelayDict(EnumIngameSkillType skillType, int id)
        {
            if (!ChangeIconDelayDict.ContainsKey(skillType) || !ChangeIconDelayDict[skillType].ContainsKey(id))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A repeated call for the same type and ID overwrites the earlier value, so only the
        /// latest icon is applied. valuePairs is used only when the type has no inner dictionary
        /// yet.
        /// </summary>
        private void AddChangeIconDelayDict(EnumIngameSkillType skillType, int id, int skillID)
        {
            if (ChangeIconDelayDict.ContainsKey(skillType) && ChangeIconDelayDict[skillType].ContainsKey(id))
            {
                ChangeIconDelayDict[skillType][id] = skillID;
            }
            else
            {
                Dictionary<int, int> valuePairs = new Dictionary<int, int>();
                valuePairs.Add(id, skillID);

                if (ChangeIconDelayDict.ContainsKey(skillType))
                {
                    ChangeIconDelayDict[skillType].Add(id, skillID);
                }
                else
                {
                    ChangeIconDelayDict.Add(skillType, valuePairs);
                }
            }
        }

        /// <summary>
        /// True only when a quantity is pending for this type and ID.
        /// </summary>
        private bool CheckQuantityDelayDict(EnumIngameSkillType skillType, int id)
        {
            if (!QuantityDelayDict.ContainsKey(skillType) || !QuantityDelayDict[skillType].ContainsKey(id))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The latest quantity wins, just as for icons. A new inner dictionary is created only when
        /// the type is absent.
        /// </summary>
        private void AddQuantityDelayDict(EnumIngameSkillType skillType, int id, int quantity)
        {
            if (QuantityDelayDict.ContainsKey(skillType) && QuantityDelayDict[skillType].ContainsKey(id))
            {
                QuantityDelayDict[skillType][id] = quantity;
            }
            else
            {
                Dictionary<int, int> valuePairs = new Dictionary<int, int>();
                valuePairs.Add(id, quantity);
                if (QuantityDelayDict.ContainsKey(skillType))
                {
                    QuantityDelayDict[skillType].Add(id, quantity);
                }
                else
                {
                    QuantityDelayDict.Add(skillType, valuePairs);
                }
            }
        }
    }
}
