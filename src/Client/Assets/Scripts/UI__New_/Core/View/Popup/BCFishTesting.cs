/*
 * Debug panel that lists every fish and fish path from the loaded config and spawns the chosen
 * pair in battle. Start fills both dropdowns with prefixed key labels, and InstanceFish later
 * strips those prefixes back off the selected labels to recover the ids. So the label format in
 * Start and the prefix lengths in InstanceFish must change together. Back leaves the panel by
 * hiding the battle test view and showing the central main view.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Studio.BC;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Studio;

namespace Studio.BC
{
    public class BCFishTesting : MonoBehaviour
    {
        public Dropdown FishDropDown;
        public Dropdown FishPathDropDown;

        private List<string> _listFish;
        private List<string> _listPath;

        private void Start()
        {
            // The lists are reused and cleared rather than replaced, so rerunning Start rebuilds
            // the options without duplicates.
            if (_listFish == null)
            {
                _listFish = new List<string>();
            }
            _listFish.Clear();

            FishDropDown.ClearOptions();
            foreach (var kv in BCCache.Api.DataConfig.FishWiki)
            {
                // The "Fish " prefix is exactly five characters, which InstanceFish relies on when
                // it strips it.
                _listFish.Add("Fish " + kv.Key);
            }
            FishDropDown.AddOptions(_listFish);

            if (_listPath == null)
            {
                _listPath = new List<string>();
            }
            _listPath.Clear();

            FishPathDropDown.ClearOptions();
            foreach (var kv in BCConfig.Api.M_FishPathData.Data)
            {
                // The "FishPath " prefix is nine characters, which is the count InstanceFish
                // removes.
                _listPath.Add("FishPath " + kv.Key);
            }
            FishPathDropDown.AddOptions(_listPath);
        }

        public void InstanceFish()
        {
            // Selected labels are trimmed back to the bare keys: "Fish 12" becomes "12" and
            // "FishPath 503" becomes "503".
            var fishID = FishDropDown.options[FishDropDown.value].text.Remove(0, 5);
            var fishPathID = FishPathDropDown.options[FishPathDropDown.value].text.Remove(0, 9);
            DebugX.Log(fishID + "; " + fishPathID);
            // Path ids above 500 go to the parade spawner, so 503 takes the first branch and 500
            // takes the second.
            if (Utils.ToInt(fishPathID, 0) > 500)
            {
                BCBattleController.Api.SpawnParadeFishTesting(Utils.ToInt(fishID, 0), Utils.ToInt(fishPathID, 0));
            }
            else
            {
                BCBattleController.Api.SpawnFishTesting(Utils.ToInt(fishID, 0), Utils.ToInt(fishPathID, 0));
            }
        }

        public void Back()
        {
            BCViewHelper.Api.Battle.Hide("BattleTest", false, false);
            BCViewHelper.Api.Main.Show("Central", null, true, null, true, true, false);
        }
    }
}
