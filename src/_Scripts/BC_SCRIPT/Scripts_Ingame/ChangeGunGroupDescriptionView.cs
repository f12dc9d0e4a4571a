/*
 * Fills a shared info popup for either a gun or a wing, showing one of two sections and hiding the
 * other. Gun details come from the gun and its group in the skin config. Wing details load the
 * wing model asynchronously in place of a flat image. Both paths wire the close button to hide the
 * popup by name and set the description text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class ChangeGunGroupDescriptionView : MonoBehaviour
    {
        //gun description
        public GameObject GunGo;
        public ImageUIHelper GradeImage;
        public Text GroupName;
        public Text GunName;
        public GameObject GunGroupImage;
        public BCDynamicImage GunImage;
        public BCDynamicImage GunUpgradeImage;
        public Text DescriptionText;
        public Button CloseButton;

        //wing item description
        public GameObject WingGo;
        public Text WingName;
        public GameObject WingGroupImage;
        public BCDynamicImage WingImage;

        public void InitGunDescription(int gunID)
        {
            GunKindInfo gunkindInfo = BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(gunID);
            GunGroupInfo gunGroupInfo = BCCache.Api.DataConfig.Skins.GetGunGroupBaseOnGunGroupID(gunkindInfo.GroupID);

            GunGo.SetActive(true);
            WingGo.SetActive(false);

            if (gunkindInfo != null && gunGroupInfo != null)
            {
                //update gun grade 
                GradeImage.SetSprite("skin_" + gunkindInfo.Grade.ToLower(), true);
                GroupName.text = LanguageManager.api.GetKey(gunGroupInfo.Name);
                GunName.text = LanguageManager.api.GetKey(gunkindInfo.Name);
                GunImage.Type = EnumDynamicImageType.Gun;
                GunImage.SetImage(gunkindInfo.Asset);
                // The upgrade image uses the second skin's avatar, so the gun's Skins list needs
                // at least two entries.
                GunUpgradeImage.SetImage(gunkindInfo.Skins[1].AvatarID);
            }
            //close button
            BCUtils.AddClickListener(CloseButton, this.GetType().Name, OnCloseButtonClick);
            DescriptionText.text = LanguageManager.api.GetKey(gunkindInfo.Description, gunkindInfo.ParamList);
        }

        public void InitWingDescription(int wingID)
        {
            // Wings have no group or grade, so only the name, model and description are set.
            WingKindInfo wingInfo = BCCache.Api.DataConfig.Skins.GetWingBaseOnWingID(wingID);

            GunGo.SetActive(false);
            WingGo.SetActive(true);

            if (wingInfo != null)
            {
                WingName.text = LanguageManager.api.GetKey(wingInfo.Name);

                // The image is made fully transparent and its children are cleared, so only the
                // newly loaded wing model shows and repeated calls don't stack models.
                WingImage.GetComponent<Image>().color = new Color(0, 0, 0, 0);
                Utils.ClearAllChild(WingImage.gameObject.transform);

                BCCache.Api.GetPrefabWingAsync("wing_"+wingInfo.ID, (prefab) =>
                {
                    GameObject go = GameObject.Instantiate(prefab);


                    go.SetActive(true);
                    go.transform.SetParent(WingImage.transform);
                    go.transform.eulerAngles = Vector3.zero;
                    // The model is offset -200 on local z and shown at half scale inside the
                    // image.
                    go.transform.localPosition = new Vector3(0, 0, -200);
                    go.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

                    Utils.SetLayer(go, "UI");
                });
            }


            //close button
            BCUtils.AddClickListener(CloseButton, this.GetType().Name, OnCloseButtonClick);
            DescriptionText.text = LanguageManager.api.GetKey(wingInfo.Description, wingInfo.ParamList);
        }

        public void OnCloseButtonClick()
        {
      // Uses the same popup name that ChangeSkinIngameItem shows this view under.
      BCViewHelper.Api.PopupNotify.Hide("ChangeSkinItemInfoView");
        }
    }
}
