/*
 * Item bubble attached to a fish that carries a consumable. SetData looks the item up by id and
 * shows its image, and Update clears rotation every frame so the icon stays upright while the fish
 * turns.
 */
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;

public class BCSpecialFishItemView : MonoBehaviour {
    public BCDynamicImage img;
    private GameObject owner;
    public ItemData itemData;

    void OnDisable() {
        Destroy(this.gameObject);
    }

    public void SetData(GameObject owner, int itemId, EnumItemType itemType) {
        this.owner = owner;
        // The reciprocals of the current world scale cancel the inherited scale, so the bubble
        // ends up at 0.7 of unit size whatever the fish's scale.
        Vector3 scaleClone = new Vector3(1 / this.transform.lossyScale.x, 1 / this.transform.lossyScale.y,
            1 / this.transform.lossyScale.z);
        this.transform.localScale = 0.7f * scaleClone;
        switch (itemType) {
            case EnumItemType.Consumable:
                // Other item types and unknown ids leave itemData and the image unchanged.
                if (BCCache.Api.DataConfig.ListConsumable.ContainsKey(itemId)) {
                    itemData = BCCache.Api.DataConfig.ListConsumable[itemId];
                    img.SetImage(itemData.Asset);
                }

                break;
            default:
                break;
        }
    }

    void Update() {
        this.transform.rotation = Quaternion.identity;
    }
}
