/*
 * Shows the result panel for an unlocked gun or wing. Init fills the name and remaining time,
 * loads the item's model asynchronously under GunParent and, for guns, shows the skill icon. The
 * equip button asks the server to equip the item and updates the player's active gun or wing in
 * the callback. When CanUse is false it just closes. Closing destroys the panel's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCEquipmentUnlockSuccess : MonoBehaviour
    {
        public Text GunNameText;
        public Text ExpValueText;
        public BCDynamicImage SkillDynamicImage;
        public GameObject GunParent;
        public GameObject SkillGroupParent;
        public Button EquipButton;

        public int Id;
        public EQUIPMENT_TYPE Type;
        public bool CanUse;

        public void Init(int id, EQUIPMENT_TYPE type, int expValue, bool canUse = false)
        {
            Id = id;
            Type = type;

            CanUse = canUse;

            // The time label is hidden when expValue is zero or less, though its text is still
            // set.
            ExpValueText.gameObject.SetActive(expValue > 0);
            ExpValueText.text = Utils.GetTimeFormatString(expValue);
            switch (Type)
            {
                case EQUIPMENT_TYPE.GUN:

                    GunKindInfo gunKind = BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(id);
                    // The first skin's prefab is the one shown, and the loaded model is named
                    // after that prefab ID.
                    var prefabId = gunKind.Skins[0].PrefabID;
                    BCCache.Api.GetGunPrefabAsync(prefabId, (prefab) =>
                    {
                        // The model is created under this object and then reparented to GunParent
                        // with worldPositionStays false, so the zeroed local position and unit
                        // scale apply in GunParent's space.
                        GameObject go = GameObject.Instantiate(prefab, this.transform);
                        go.name = prefabId;
                        go.SetActive(true);
                        go.transform.SetParent(GunParent.transform, false);
                        go.transform.eulerAngles = Vector3.zero;
                        go.transform.localPosition = Vector3.zero;
                        go.transform.localScale = Vector3.one;
                        // Hides the Number part of the model's body for this display.
                        go.transform.Find("root/body/Number").gameObject.SetActive(false);
                    });
                    var itemSkillMascot = BCCache.Api.DataConfig.GetSkillBaseOnSkillID(gunKind.SkillID);
                    if (itemSkillMascot != null && SkillDynamicImage != null)
                    {
                        SkillDynamicImage.gameObject.SetActive(true);
                        SkillDynamicImage.Type = EnumDynamicImageType.Skill;
                        SkillDynamicImage.SetImage(itemSkillMascot.Asset_Skill);
                    }

                    GunNameText.text = LanguageManager.api.GetKey(gunKind.Name);
                    break;
                case EQUIPMENT_TYPE.WING:
                    WingKindInfo wingKind = BCCache.Api.DataConfig.Skins.GetWingBaseOnWingID(id);
                    // Wings have no skill icon, so it is hidden.
                    if (SkillDynamicImage != null)
                    {
                        SkillDynamicImage.gameObject.SetActive(false);
                    }
                    GunNameText.text = LanguageManager.api.GetKey(wingKind.Name);
                    // Wing prefabs are looked up by the key "wing_" plus the ID, so ID 3 gives
                    // "wing_3".
                    BCCache.Api.GetPrefabWingAsync("wing_"+id, (prefab) =>
                    {
                        GameObject go = GameObject.Instantiate(prefab);
                        Utils.SetLayer(go, "UI");
                        go.SetActive(true);
                        go.transform.SetParent(GunParent.transform, false);
                        go.transform.eulerAngles = Vector3.zero;
                        go.transform.localPosition = Vector3.zero;
                        go.transform.localScale = Vector3.one;
                    });
                    break;
            }

            // The button name joins the enum name and the ID, for example GUN_12.
            EquipButton.name = Type + "_" + id;
            BCUtils.AddClickListener(EquipButton, "EquipmentUnlockSuccess", OnUseButtonClick);
        }

        public void OnUseButtonClick()
        {
            if (CanUse)
            {
                switch (Type)
                {
                    case EQUIPMENT_TYPE.GUN:
                        BCGameService.Api.ChangeGun(Id, (dataResponse) =>
                        {
                            // The active gun is updated only in the callback, so the panel stays
                            // open until the server answers.
                            BCModel.Api.Player.InfoBase.Active_Gun = Id;
                            OnCloseButtonClick();
                        });
                        break;
                    case EQUIPMENT_TYPE.WING:
                        // During a battle the wing change is also sent to the battle data, before
                        // and apart from the server request.
                        if (BCConfig.Api.AllBattleGameState() )
                        {
                            BCConfig.Api.GameBattleData.SendChangeWing(Id);
                        }

                        BCGameService.Api.ChangeWing(Id, (dataResponse) =>
                        {
                            BCModel.Api.Player.InfoBase.Active_Wing = Id;
                            OnCloseButtonClick();
                        });
                        break;
                }
            }
            else
            {
                OnCloseButtonClick();
            }
        }

        public void OnCloseButtonClick()
        {
            Destroy(gameObject);
        }
    }
}
