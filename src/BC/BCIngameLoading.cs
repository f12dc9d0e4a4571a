/*
 * Preloads in-game resources as a chain of Unity coroutines. LoadResources resets the counter,
 * shows a localized status and runs LoadResourceCache. That method steps through six loaders in a
 * fixed order and updates DownloadStatus progress between steps. Each loader reads a config
 * through BCResource, walks its "data" list into BCCache, then fires a callback that sets its flag
 * in ResourceComplete. At the end the bundle cache is cleared, unused assets are unloaded,
 * AfterLoadResourceAction gets the parameters saved by SetAfterLoadResourceParams, and the overlay
 * is hidden and destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCIngameLoading : MonoBehaviour
    {
        public Mask IconMask;
        public Image BackgroundImage;

        public DownloadStatusView DownloadStatus;

        /// <summary>
        /// Maps each step name to whether that step's completion callback ran. It is rebuilt empty
        /// at the start of every LoadResourceCache, and entries are added only when
        /// IsPreloadPrefabs is set.
        /// </summary>
        public Dictionary<string, bool> ResourceComplete;
        /// <summary>
        /// Progress is curProcess / maxProcess, so the bar reads 0/5 = 0.0 at the start and 5/5 =
        /// 1.0 when the sixth step, Net, begins.
        /// </summary>
        private int curProcess = 0;
        private int maxProcess = 5;

        public delegate void AfterLoadResourceDelegate(bool isShow, Action<GameObject> onShowCompleted = null, string stateName = "Central");
        public AfterLoadResourceDelegate AfterLoadResourceAction;

        /// <summary>
        /// Arguments held for AfterLoadResourceAction. Until SetAfterLoadResourceParams runs they
        /// keep the field defaults (false, null, null), not the delegate's optional defaults such
        /// as "Central".
        /// </summary>
        private bool _isShow;
        private Action<GameObject> _onShowCompleted;
        private string _stateName;

        /// <summary>
        /// Meant to run as a coroutine. It yields until the whole cache chain has finished,
        /// including hiding the overlay and scheduling the destroy.
        /// </summary>
        public IEnumerator LoadResources()
        {
            curProcess = 0;
            DownloadStatus.SetDownloadStatus(BCConfig.Api.GetFirstLocalize("ID_GUI_EXCUTING_DATA"));
            DownloadStatus.SetDownloadProgress(0);

            yield return StartCoroutine(LoadResourceCache());
        }

        /// <summary>
        /// Hides the main view, turns on the full background and turns off the icon mask.
        /// HideLoading reverses the two image settings, and LoadResourceCache calls it at the end.
        /// </summary>
        public void ShowLoading()
        {
            BCViewHelper.Api.Main.Hide(false, false);
            IconMask.enabled = false;
            BackgroundImage.enabled = true;
        }
        public void HideLoading()
        {
            IconMask.enabled = true;
            BackgroundImage.enabled = false;
        }

        /// <summary>
        /// Only forwards a fraction between 0 and 1 to the progress view.
        /// </summary>
        private void Processing(float process)
        {
            DownloadStatus.SetDownloadProgress(process);
        }

        /// <summary>
        /// Each step reports progress before it runs, so the bar shows how many steps have started
        /// rather than finished.
        /// </summary>
        private IEnumerator LoadResourceCache()
        {
            // A fresh dictionary on each run, so the Add calls on the fixed keys below cannot
            // collide with entries from an earlier run.
            ResourceComplete = new Dictionary<string, bool>();
            Processing((float)curProcess / maxProcess);
            if (BCConfig.Api.IsPreloadPrefabs)
            {
                // The flag starts false and becomes true only through the loader's callback. That
                // callback never runs when the config is empty or its list has no items.
                ResourceComplete.Add("ChatEmotion", false);
                yield return StartCoroutine(LoadChatEmotionCache(() =>
                {
                    ResourceComplete["ChatEmotion"] = true;
                }));
            }

            curProcess++;
            Processing((float)curProcess / maxProcess);
            if (BCConfig.Api.IsPreloadPrefabs)
            {
                ResourceComplete.Add("Bullet", false);
                yield return StartCoroutine(LoadBulletCache(() =>
                {
                    ResourceComplete["Bullet"] = true;
                }));
            }

            curProcess++;
            Processing((float)curProcess/ maxProcess);
            // Set to true before the skill-related steps. Nothing in this method resets it, so it
            // stays set for the steps that follow.
            BCResource.Api.IsCacheAsset = true;
            if (BCConfig.Api.IsPreloadPrefabs)
            {
                ResourceComplete.Add("SkillHint", false);

            yield return StartCoroutine(LoadSkillHint(() =>
            {
                ResourceComplete["SkillHint"] = true;
            }));
            }

            curProcess++;
            Processing((float)curProcess/ maxProcess);
            BCResource.Api.IsCacheAsset = true;
            if (BCConfig.Api.IsPreloadPrefabs)
            {
                ResourceComplete.Add("InGameSkillData", false);

            yield return StartCoroutine(LoadIngameSkillData(() =>
            {
                ResourceComplete["InGameSkillData"] = true;
            }));
            }

            curProcess++;
            Processing((float)curProcess/ maxProcess);
            BCResource.Api.IsCacheAsset = true;
            if (BCConfig.Api.IsPreloadPrefabs)
            {
                ResourceComplete.Add("Skill", false);

            yield return StartCoroutine(LoadSkill(() =>
            {
                ResourceComplete["Skill"] = true;
            }));
            }

            curProcess++;
            // Reports 5/5 = 1.0 just before the Net step starts. The increment after Net brings
            // the counter to 6, but that value is never reported.
            Processing((float)curProcess/ maxProcess);
            if (BCConfig.Api.IsPreloadPrefabs)
            {
                ResourceComplete.Add("Net", false);
                yield return StartCoroutine(LoadNetCache(() =>
                {
                    ResourceComplete["Net"] = true;
                }));
            }

            // Clear cache loaded asset
            curProcess++;
            
            // Runs only once every load step has yielded to completion. The unused-asset unload is
            // then awaited, so the flag and callback below wait for it.
            BCResource.Api.ClearAssetBundleCache(true);

            // Unload memory not use
            var unloadResource = Resources.UnloadUnusedAssets();
            yield return unloadResource;

            // Set before the callback, so the delegate already sees the in-game resources marked
            // as loaded.
            BCViewHelper.Api.isLoadedIngameResource = true;
            if (AfterLoadResourceAction != null)
            {
                // Passes the values saved by SetAfterLoadResourceParams. With no subscriber the
                // call is skipped and the loader still hides and destroys itself.
                AfterLoadResourceAction(_isShow, _onShowCompleted, _stateName);
            }

            HideLoading();

            // The object is removed three seconds after the overlay is hidden, not immediately.
            Destroy(gameObject, 3);
        }


        /// <summary>
        /// Stores the arguments for AfterLoadResourceAction. They are read only when
        /// LoadResourceCache reaches its end, so this must be called before then.
        /// </summary>
        public void SetAfterLoadResourceParams(bool isShow, Action<GameObject> onShowCompleted = null, string stateName = "Central")
        {
            _isShow = isShow;
            _onShowCompleted = onShowCompleted;
            _stateName = stateName;
        }

        private IEnumerator LoadGunCache(Action OnCompleteAction = null)
        {
            var dataConfig = string.Empty;
            yield return StartCoroutine(BCResource.Api.LoadConfig("GunResource", result =>
            {
                dataConfig = result;
            }));

            if (!string.IsNullOrEmpty(dataConfig))
            {
                var jsonListData = Utils.JsonToDictionary(dataConfig);
                var itemGun = Utils.Get<List<object>>(jsonListData, "data");
                int count = itemGun.Count;
                int completeCounter = 0;
                foreach (object txt in itemGun)
                {
                    yield return StartCoroutine(BCResource.Api.LoadGuns(txt.ToString(),
                        gunPrefab =>
                        {
                            BCCache.Api.SaveGun(gunPrefab);
                        }));
                    completeCounter++;
                    if (completeCounter == count && OnCompleteAction != null)
                    {
                        OnCompleteAction();
                    }
                }
            }
        }
        private IEnumerator LoadWingCache(Action OnCompleteAction = null)
        {
            var dataConfig = string.Empty;
            yield return StartCoroutine(BCResource.Api.LoadConfig("WingResource", result =>
            {
                dataConfig = result;
            }));

            if (!string.IsNullOrEmpty(dataConfig))
            {
                var jsonListData = Utils.JsonToDictionary(dataConfig);
                var itemWing = Utils.Get<List<object>>(jsonListData, "data");
                int count = itemWing.Count;
                int completeCounter = 0;
                foreach (object txt in itemWing)
                {
                    yield return StartCoroutine(BCResource.Api.LoadWings(txt.ToString(),
                        wingPrefab =>
                        {
                            BCCache.Api.SaveWing(wingPrefab);
                        }));

                    completeCounter++;
                    if (completeCounter == count && OnCompleteAction != null)
                    {
                        OnCompleteAction();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the SkillResource config, whose "data" list holds names, and loads each name
        /// through BCResource in turn, storing the prefab in BCCache. completeCounter equals count
        /// only after the last item, so OnCompleteAction fires once; with three names it fires
        /// after the third load, and never for an empty list.
        /// </summary>
        private IEnumerator LoadSkill(Action OnCompleteAction = null)
        {
            var dataConfig = string.Empty;
            // The callback fills dataConfig, and the yield guarantees it is set before the
            // emptiness check below.
            yield return StartCoroutine(BCResource.Api.LoadConfig("SkillResource", result =>
            {
                dataConfig = result;
            }));

            if (!string.IsNullOrEmpty(dataConfig))
            {
                var jsonListData = Utils.JsonToDictionary(dataConfig);
                var skillName = Utils.Get<List<object>>(jsonListData, "data");
                int count = skillName.Count;
                int completeCounter = 0;
                foreach (object txt in skillName)
                {
                    yield return StartCoroutine(BCResource.Api.LoadSkill(txt.ToString(),
                        skillPrefab =>
                        {
                            BCCache.Api.SaveSkill(skillPrefab);
                        }));

                    completeCounter++;
                    if (completeCounter == count && OnCompleteAction != null)
                    {
                        OnCompleteAction();
                    }
                }
            }
        }
        
        /// <summary>
        /// Follows the same pattern as LoadSkill for the ChatEmotionResource list, storing each
        /// loaded prefab through SaveEmotion.
        /// </summary>
        private IEnumerator LoadChatEmotionCache(Action OnCompleteAction = null)
        {
            var dataConfig = string.Empty;
            yield return StartCoroutine(BCResource.Api.LoadConfig("ChatEmotionResource", result =>
            {
                dataConfig = result;
            }));

            if (!string.IsNullOrEmpty(dataConfig))
            {
                var jsonListData = Utils.JsonToDictionary(dataConfig);
                var emotionAsset = Utils.Get<List<object>>(jsonListData, "data");
                int count = emotionAsset.Count;
                int completeCounter = 0;
                foreach (object txt in emotionAsset)
                {
                    yield return StartCoroutine(BCResource.Api.LoadEmotions(txt.ToString(),
                        emotionPrefab =>
                        {
                            BCCache.Api.SaveEmotion(emotionPrefab);
                        }));

                    completeCounter++;
                    if (completeCounter == count && OnCompleteAction != null)
                    {
                        OnCompleteAction();
                    }
                }
            }
        }


        /// <summary>
        /// Follows the same pattern with BulletResource: names are loaded one after another, each
        /// waiting for the previous one, and stored through SaveBullet.
        /// </summary>
        private IEnumerator LoadBulletCache(Action OnCompleteAction = null)
        {
            var dataConfig = string.Empty;
            yield return StartCoroutine(BCResource.Api.LoadConfig("BulletResource", result =>
            {
                dataConfig = result;
            }));

            if (!string.IsNullOrEmpty(dataConfig))
            {
                var jsonListData = Utils.JsonToDictionary(dataConfig);
                var itemBullets = Utils.Get<List<object>>(jsonListData, "data");
                int count = itemBullets.Count;
                int completeCounter = 0;
                foreach (object txt in itemBullets)
                {
                    yield return StartCoroutine(BCResource.Api.LoadBullets(txt.ToString(),
                        bulletPrefab =>
                        {
                            BCCache.Api.SaveBullet(bulletPrefab);
                        }));

                    completeCounter++;
                    if (completeCounter == count && OnCompleteAction != null)
                    {
                        OnCompleteAction();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern with NetResource; each name is loaded through LoadBulletNet and
        /// stored with SaveNet.
        /// </summary>
        private IEnumerator LoadNetCache(Action OnCompleteAction = null)
        {
            var dataConfig = string.Empty;
            yield return StartCoroutine(BCResource.Api.LoadConfig("NetResource", result =>
            {
                dataConfig = result;
            }));

            if (!string.IsNullOrEmpty(dataConfig))
            {
                var jsonListData = Utils.JsonToDictionary(dataConfig);
                var itemNets = Utils.Get<List<object>>(jsonListData, "data");
                int count = itemNets.Count;
                int completeCounter = 0;
                foreach (object txt in itemNets)
                {
                    yield return StartCoroutine(BCResource.Api.LoadBulletNet(txt.ToString(),
                        netPrefab =>
                        {
                            BCCache.Api.SaveNet(netPrefab);
                        }));
                    completeCounter++;
                    if (completeCounter == count && OnCompleteAction != null)
                    {
                        OnCompleteAction();
                    }
                }
            }
        }
        /// <summary>
        /// Here the entries are objects, not names. Each is parsed into SkillHintData and stored by
        /// id in DataConfig.SkillHint. Nothing is yielded per item, so the whole list is processed
        /// in one frame once the config arrives.
        /// </summary>
        private IEnumerator LoadSkillHint(Action OnCompleteAction = null)
        {
            var dataConfig = string.Empty;
            yield return StartCoroutine(BCResource.Api.LoadConfig("SkillHintData", result =>
            {
                dataConfig = result;
            }));

            if (!string.IsNullOrEmpty(dataConfig))
            {
                var jsonListData = Utils.JsonToDictionary(dataConfig);
                var itemSkillHints = Utils.Get<List<object>>(jsonListData, "data");
                int count = itemSkillHints.Count;
                int completeCounter = 0;
                // Each element of "data" is cast to a string-keyed dictionary so Parse can read
                // its fields.
                foreach (Dictionary<string,object> txt in itemSkillHints)
                {
                    var skillHint = new SkillHintData().Parse(txt);
                    // When ids repeat, the first entry is kept and later ones are ignored. An id
                    // already present from an earlier load is also kept unchanged.
                    if(!BCCache.Api.DataConfig.SkillHint.ContainsKey(skillHint.id))
                        BCCache.Api.DataConfig.SkillHint.Add(skillHint.id, skillHint);
                    completeCounter++;
                    if (completeCounter == count && OnCompleteAction != null)
                    {
                        OnCompleteAction();
                    }
                }
            }
        }

        /// <summary>
        /// Works like LoadSkillHint but builds IngameSkillData entries keyed by ID in
        /// DataConfig.IngameSkillData; the callback fires after the last entry.
        /// </summary>
        private IEnumerator LoadIngameSkillData(Action OnCompleteAction = null)
        {
            var dataConfig = string.Empty;
            yield return StartCoroutine(BCResource.Api.LoadConfig("InGameSkillData", result =>
            {
                dataConfig = result;
            }));

            if (!string.IsNullOrEmpty(dataConfig))
            {
                var jsonListData = Utils.JsonToDictionary(dataConfig);
                var itemSkillHints = Utils.Get<List<object>>(jsonListData, "data");
                int count = itemSkillHints.Count;
                int completeCounter = 0;
                foreach (Dictionary<string, object> txt in itemSkillHints)
                {
                    var skillData = new IngameSkillData().Parse(txt);
                    if (!BCCache.Api.DataConfig.IngameSkillData.ContainsKey(skillData.ID))
                        BCCache.Api.DataConfig.IngameSkillData.Add(skillData.ID, skillData);
                    completeCounter++;
                    if (completeCounter == count && OnCompleteAction != null)
                    {
                        OnCompleteAction();
                    }
                }
            }
        }
    }
}
