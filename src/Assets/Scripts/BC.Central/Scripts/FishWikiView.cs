/*
 * Builds the fish list once, in Start, by cloning a hidden Text prefab for each wiki entry marked
 * ShowInWiki, sorted by Order; the close button hides the popup through the notify popup layer.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    // The "FishWikiView" popup (settings' fish button): the fish of DataConfig.FishWiki shown in the wiki, in their order,
    // with their payout multiple and description.
    public class FishWikiView : MonoBehaviour
    {
        public Transform Content;
        public Text PrefabItem;
        public Button btnClose;

        void Awake()
        {
            PrefabItem.gameObject.SetActive(false);
            BCUtils.AddClickListener(btnClose, GetType().Name, OnClickClose);
        }

        void Start()
        {
            // Start runs only once per instance, so changes to the config made after the first
            // build are not shown.
            foreach (FishWikiData fish in BCCache.Api.DataConfig.FishWiki.Values.Where(x => x.ShowInWiki).OrderBy(x => x.Order))
            {
                Text row = Instantiate(PrefabItem);
                row.name = "Fish_" + fish.FishKind;
                row.transform.SetParent(Content, false);
                row.gameObject.SetActive(true);
                // A fixed payout prints one value and a range prints both ends: min 20 and max 20
                // give "x20", min 20 and max 50 give "x20-50".
                string multiple = fish.MultipleMin == fish.MultipleMax ? "x" + fish.MultipleMin : "x" + fish.MultipleMin + "-" + fish.MultipleMax;
                row.text = multiple + " " + LanguageManager.api.GetKey(fish.DescLocId);
            }
        }

        public void OnClickClose()
        {
            BCViewHelper.Api.PopupNotify.Hide("FishWikiView");
        }
    }
}
