/*
 * Runs the startup preload as a coroutine chain. LoadResources stores an optional progress
 * callback and starts LoadResourceCache. That method loads four data configs into BCConfig, then
 * the global config set into BCCache's DataConfig, then the localization file. When
 * IsPreloadPrefabs is set it also loads fish prefabs, fish paths, sounds and effects. Progress is
 * curProcess / maxProcess, and each report is guarded against a null callback. The chain ends by
 * clearing the asset bundle cache, awaiting the unload of unused assets and calling StartInit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Studio.Sound;
using UnityEngine;

namespace Studio.BC
{
    public class BCLoading : MonoBehaviour
    {
        /// <summary>
        /// Optional. Every report checks it for null, so LoadResources may be given null.
        /// </summary>
        private Action<float> processing;
        
        private int curProcess = 0;
        /// <summary>
        /// Progress reads 1/9, 2/9 and 3/9 after the first three configs, and 4/9 after the global
        /// config. It then reads 5/9 through 9/9, each reported just before localize, fish, fish
        /// paths, sound and effects start.
        /// </summary>
        private int maxProcess = 9;

        public IEnumerator LoadResources(Action<float> processing)
        {
            curProcess = 0;
            this.processing = processing;
            yield return StartCoroutine(LoadResourceCache());
        }
        private IEnumerator LoadResourceCache()
        {
            // Load config
            yield return StartCoroutine(BCResource.Api.LoadConfig("FishAnimationData", dataConfig =>
            {
                // An empty or missing config leaves the previous M_FishData in BCConfig unchanged;
                // the same holds for the next three configs.
                if (!string.IsNullOrEmpty(dataConfig))
                {
                    var jsonData = Utils.JsonToDictionary(dataConfig);
                    BCConfig.Api.M_FishData = new FishData().Parse(jsonData);
                }
            }));
            curProcess++;
            if(processing != null)
                processing((float)curProcess / maxProcess);

            yield return StartCoroutine(BCResource.Api.LoadConfig("FishPathAnimationData", dataConfig =>
            {
                if (!string.IsNullOrEmpty(dataConfig))
                {
                    var jsonData = Utils.JsonToDictionary(dataConfig);
                    BCConfig.Api.M_FishPathData = new FishPathData().Parse(jsonData);
                }
            }));
            curProcess++;
            if (processing != null)
                processing((float)curProcess / maxProcess);

            yield return StartCoroutine(BCResource.Api.LoadConfig("SkinDemoData", dataConfig =>
            {
                if (!string.IsNullOrEmpty(dataConfig))
                {
                    var jsonData = Utils.JsonToDictionary(dataConfig);
                    BCConfig.Api.M_SkinDemoData = new SkinDemoData().Parse(jsonData);
                }
            }));
            curProcess++;
            if (processing != null)
                processing((float)curProcess / maxProcess);

            yield return StartCoroutine(BCResource.Api.LoadConfig("UserGiftPosition", dataConfig =>
            {
                if (!string.IsNullOrEmpty(dataConfig))
                {
                    var jsonData = Utils.JsonToDictionary(dataConfig);
                    BCConfig.Api.M_UserGiftPosition = new UserGiftPosition().Parse(jsonData);
                }
            }));
            // The counter moves past UserGiftPosition here, but its 4/9 is reported only after
            // LoadGlobalConfig finishes.
            curProcess++;

            yield return StartCoroutine(LoadGlobalConfig());
            if (processing != null)
                processing((float)curProcess / maxProcess);

            // Load local
            curProcess++;
            if (processing != null)
                processing((float)curProcess / maxProcess);
            yield return StartCoroutine(LoadLocalize());

            // Load prefab
            curProcess++;
            if (processing != null)
                processing((float)curProcess / maxProcess);
            // Even when preloading is off, the counter still advances, so progress reaches 9/9
            // either way.
            if (BCConfig.Api.IsPreloadPrefabs)
            {
                yield return StartCoroutine(LoadFishCache());
            }
            curProcess++;
            if (processing != null)
                processing((float)curProcess / maxProcess);
            if (BCConfig.Api.IsPreloadPrefabs)
            {
                yield return StartCoroutine(LoadFishPathCache());
            }

            // Load asset

            curProcess++;
            if (processing != null)
                processing((float)curProcess / maxProcess);

            BCResource.Api.IsCacheAsset = true;
            if (BCConfig.Api.IsPreloadPrefabs)
            {
                yield return StartCoroutine(LoadSound());
            }
            
            curProcess++;
            if (processing != null)
                processing((float)curProcess / maxProcess);

            BCResource.Api.IsCacheAsset = true;
            if (BCConfig.Api.IsPreloadPrefabs)
            {
                yield return StartCoroutine(LoadEffect());
            }
            
            // Clear cache loaded asset
            curProcess++;

            // Happens only after every load step has finished. The unused-asset unload that
            // follows is awaited before StartInit runs.
            BCResource.Api.ClearAssetBundleCache(true);

            // Unload memory not use
            var unloadResource = Resources.UnloadUnusedAssets();
            yield return unloadResource;

            StartInit();
        }

        /// <summary>
        /// A two-level load. "_global" lists config names under "data", and each name is fetched in
        /// turn, with its text passed together with the name to DataConfig.LoadData. Since C# 5,
        /// foreach gives each iteration its own txt, so every callback sees the name it was started
        /// with.
        /// </summary>
        private IEnumerator LoadGlobalConfig()
        {
            var listConfig = string.Empty;
            yield return StartCoroutine(BCResource.Api.LoadGlobalConfig("_global", result =>
            {
                listConfig = result;
            }));
           

            if (!string.IsNullOrEmpty(listConfig))
            {
                var jsonListData = Utils.JsonToDictionary(listConfig);
                var itemData = Utils.Get<List<object>>(jsonListData, "data");
                int count = itemData.Count;
                foreach (object txt in itemData)
                {
                    yield return StartCoroutine(BCResource.Api.LoadGlobalConfig(txt.ToString(), result =>
                    {
                        BCCache.Api.DataConfig.LoadData(txt.ToString(), result);
                    }));
                    
                }
            }
        }

        /// <summary>
        /// Loads the names from the EffectResource "data" list one at a time, each waiting for the
        /// previous one, and stores each prefab through SaveEffect.
        /// </summary>
        private IEnumerator LoadEffect()
        {
            var dataConfig = string.Empty;
            yield return StartCoroutine(BCResource.Api.LoadConfig("EffectResource", result =>
            {
                dataConfig = result;
            }));

            if (!string.IsNullOrEmpty(dataConfig))
            {
                var jsonListData = Utils.JsonToDictionary(dataConfig);
                var itemEffect = Utils.Get<List<object>>(jsonListData, "data");
                int count = itemEffect.Count;
                foreach (object txt in itemEffect)
                {
                    yield return StartCoroutine(BCResource.Api.LoadEffect(txt.ToString(), effectPrefab =>{
                        BCCache.Api.SaveEffect(effectPrefab);
                    }));
                }
            }
        }

        /// <summary>
        /// Names are collected inside the config callback. The sound manager is then initialised
        /// and each clip is loaded in order into it. With an empty config the list stays empty and
        /// only Init runs.
        /// </summary>
        private IEnumerator LoadSound()
        {
            var soundData = new List<string>();
            yield return StartCoroutine(BCResource.Api.LoadConfig("SoundResource", dataConfig =>
            {
                if (!string.IsNullOrEmpty(dataConfig))
                {
                    var jsonListData = Utils.JsonToDictionary(dataConfig);
                    var itemSoundResource = Utils.Get<List<object>>(jsonListData, "data");
                    foreach (object txt in itemSoundResource)
                    {
                        soundData.Add(txt.ToString());
                    }
                }
            }));

            var soundManager = BCSound.Api.Init();
            int count = soundData.Count;
            foreach (string clipName in soundData)
            {
                yield return StartCoroutine(BCResource.Api.LoadAudioClip(clipName, audioClip => {
                    soundManager.AddAudioClip(audioClip);
                }));
            }
        }

        /// <summary>
        /// Builds its list from the Asset3D value of every FishWiki entry in DataConfig. In the
        /// chain it runs after LoadGlobalConfig, which feeds that same DataConfig. Prefabs that
        /// come back null are not saved.
        /// </summary>
        private IEnumerator LoadFishCache()
        {
            var fishAsset = new List<object>();
            foreach (var item in BCCache.Api.DataConfig.FishWiki)
            {
                fishAsset.Add(item.Value.Asset3D);
            }

            if (fishAsset != null)
            {
                int count = fishAsset.Count;
                foreach (object txt in fishAsset)
                {
                    yield return StartCoroutine(BCResource.Api.LoadFish(txt.ToString(),
                        fishPrefab => {
                            if (fishPrefab != null)
                            {
                                BCCache.Api.SaveFish(fishPrefab);
                            }
                        }));
                }
            }
        }

        /// <summary>
        /// Each path prefab listed in FishPathResource is stored through the general SaveCache, not
        /// a fish-specific store.
        /// </summary>
        private IEnumerator LoadFishPathCache()
        {
            var dataConfig = string.Empty;
            yield return StartCoroutine(BCResource.Api.LoadConfig("FishPathResource", result =>
            {
                dataConfig = result;
            }));

            if (!string.IsNullOrEmpty(dataConfig))
            {
                var jsonListData = Utils.JsonToDictionary(dataConfig);
                var fishPathsData = Utils.Get<List<object>>(jsonListData, "data");
                int count = fishPathsData.Count;
                foreach (object txt in fishPathsData)
                {
                    yield return StartCoroutine(BCResource.Api.LoadFishPath(txt.ToString(),
                        fishPathPrefab => {
                            BCCache.Api.SaveCache(fishPathPrefab);
                        }
                    ));
                }
            }
        }

        private IEnumerator LoadLocalize()
        {
            // The file name follows the current language; M_Language "en" gives "localize.en".
            // Empty text is not added to the language manager.
            var localizeName = "localize." + BCConfig.Api.M_Language;
            yield return StartCoroutine(BCResource.Api.LoadLocalize(localizeName, localizeStr =>
            {
                if (!string.IsNullOrEmpty(localizeStr))
                {
                    LanguageManager.api.AddLocale(localizeName, localizeStr, true);
                }
            }));
        }

        private void StartInit()
        {

        }
    }
}
