/*
 * Fish on a normal path. Init records the id and whether an item is attached (ItemId above zero),
 * then runs base setup.
 */
using UnityEngine;

namespace Studio.BC {
    public class BCNFish : BCFish {
        private FishInfo _fishInfo;

        public void Init(FishInfo fishInfo, float speed, bool isScaleDistance) {
            this.FishId = fishInfo.FishId;
            this.HasItem = fishInfo.ItemId > 0;
            base.Init(fishInfo.FishKind, speed, isScaleDistance);
            this._fishInfo = fishInfo;
        }
    }
}
