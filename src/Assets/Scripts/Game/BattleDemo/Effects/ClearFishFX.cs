using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.BC
{
    public class ClearFishFX : MonoBehaviour
    {
        public float ClearTime = 1f;

        public void AddClearFishList(Dictionary<int, BCFish> clearFishList)
        {
            // a copy: the list may be the live FishManager, which Destroy() shrinks
            var fishList = new List<KeyValuePair<int, BCFish>>(clearFishList);
            foreach (var pair in fishList)
            {
                if (pair.Value != null)
                {
                    pair.Value.Disappear();
                }
            }
            StartCoroutine(ClearFish(fishList));
        }

        private IEnumerator ClearFish(List<KeyValuePair<int, BCFish>> fishList)
        {
            yield return new WaitForSeconds(ClearTime);
            foreach (var pair in fishList)
            {
                // skip a fish already pooled and reused under another id
                if (pair.Value != null && pair.Value.FishId == pair.Key)
                {
                    pair.Value.Destroy();
                }
            }
        }
    }
}
