/*
 * Loads game assets by category through one component that lives across scenes. Each asset comes
 * from the Resources folder when IsLocalResource is true, and otherwise from an asset bundle
 * through the inherited LoadAssetBundle coroutine. Api creates the component on first use.
 * InitLocal, which Init also runs, must come before LoadAsset2D, CacheAsset2D or LoadAsset2d,
 * because it creates the dictionaries they read. Each loader builds a path from a category prefix
 * and the name, then hands the result to a callback. CacheAsset2D fills the sprite cache that
 * LoadAsset2D and LoadMGA read, while LoadAsset2d keeps its own cache keyed by full path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Studio.BC
{
    /// <summary>
    /// Every bundle branch starts LoadAssetBundle as a coroutine on this component, so its
    /// GameObject must be active for those loads to run.
    /// </summary>
    public class BCResource : BaseLoader2
    {
        /// <summary>
        /// Set only by Api. Unity's overloaded == counts a destroyed instance as null, so after
        /// destruction Api builds a fresh one.
        /// </summary>
        private static BCResource _api;

        public GameObject RefManageUI; //UI Ref

        /// <summary>
        /// Name-keyed sprite cache, filled only by CacheAsset2D and read by LoadAsset2D and
        /// LoadMGA; it stays null until InitLocal or LoadMGA creates it.
        /// </summary>
        private Dictionary<string, Sprite> _spriteCacheManager;
        /// <summary>
        /// Cache for the bundle branch of LoadAsset2dRoutine, keyed by the full path such as
        /// "Asset2d/Gun/x" rather than the bare name, so equal names of different image types stay
        /// apart.
        /// </summary>
        public Dictionary<string, Sprite> _asset2dCacheManager;
        /// <summary>
        /// Chooses the source for every loader in this class: true reads from Resources, false from
        /// asset bundles. A component created by Api starts with true; being public, the field is
        /// serialized and can also be set in the inspector.
        /// </summary>
        public bool IsLocalResource = true;

        public GameObject AtlasUI;

        public static BCResource Api
        {
            get
            {
                // Creates a new GameObject carrying this component and keeps it across scene
                // loads; a BCResource placed in a scene by other means is not picked up here.
                if (_api == null)
                {
                    GameObject result = new GameObject("_BCResource", typeof(BCResource));
                    _api = result.GetComponent<BCResource>();
                    DontDestroyOnLoad(result);
                }

                return _api;
            }
        }

        /// <summary>
        /// Replaces both caches with empty dictionaries, so calling it again drops every sprite
        /// cached so far.
        /// </summary>
        public void InitLocal()
        {
            _spriteCacheManager = new Dictionary<string, Sprite>();
            _asset2dCacheManager = new Dictionary<string, Sprite>();
        }

        //-------------------------------------------------------
        //
        // NETWORK VERSION
        //
        //-------------------------------------------------------

        /// <summary>
        /// 加载
        /// </summary>
        public IEnumerator Init(string url, System.Action<bool> onCompleteAction, System.Action<string, string> onErrorAction)
        {
            // Caches are created first, then Init waits on the inherited Initialize with the url
            // and an empty second argument; Init ends only when that coroutine does.
            InitLocal();
            yield return StartCoroutine(Initialize(url, string.Empty, onCompleteAction, onErrorAction));
        }

        /// <summary>
        /// 载入Fish
        /// </summary>
        public IEnumerator LoadFish(string fishName, System.Action<GameObject> onCompleteAction)
        {
            // go stays null unless the Resources request finds a prefab or the bundle callback
            // runs. The while loop checks the request once per frame.
            GameObject go = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>("Fish/Prefabs/" + fishName);

                while (asynRequest.isDone == false)
                {
                    yield return null;
                }

                go = asynRequest.asset as GameObject;
            }
            else
            {
                // Only the prefix is lowercase; the name keeps its case and also names the asset
                // inside the bundle, e.g. "Shark" gives "fish/prefabs/Shark.unity3d" with asset
                // "Shark".
                yield return StartCoroutine(LoadAssetBundle<GameObject>("fish/prefabs/" + fishName + ".unity3d", fishName, delegate (GameObject prefab)
                    {
                        go = prefab;
                    }));
            }

            // The callback runs only for a found prefab, so a caller waiting on it gets no signal
            // for a missing fish.
            if (go != null)
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction(go);
                }
            }
        }

        /// <summary>
        /// 载入 FishPath
        /// </summary>
        public IEnumerator LoadFishPath(string pathName, System.Action<GameObject> onCompleteAction)
        {
            // Unlike LoadFish, the callback below always runs, passing null when nothing loaded,
            // so callers must check the result.
            GameObject go = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>("FishPath/Prefabs/" + pathName);

                while (asynRequest.isDone == false)
                {
                    yield return null;
                }

                go = asynRequest.asset as GameObject;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<GameObject>("fishpath/prefabs/" + pathName + ".unity3d", pathName, delegate (GameObject prefab)
                    {
                        go = prefab;
                    }));
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(go);
            }
        }

        /// <summary>
        /// 载入GUN
        /// </summary>
        public IEnumerator LoadGuns(string pathName, System.Action<GameObject> onCompleteAction)
        {
            // Same two-source pattern with the Gun/Prefabs/ folder, or gun/prefabs/<name>.unity3d
            // for bundles; null is passed on when nothing is found.
            GameObject go = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>("Gun/Prefabs/" + pathName);

                while (asynRequest.isDone == false)
                {
                    yield return null;
                }

                go = asynRequest.asset as GameObject;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<GameObject>("gun/prefabs/" + pathName + ".unity3d", pathName, delegate (GameObject prefab)
                    {
                        go = prefab;
                    }));
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(go);
            }
        }

        /// <summary>
        /// 载入翅膀
        /// </summary>
        public IEnumerator LoadWings(string pathName, System.Action<GameObject> onCompleteAction)
        {
            // Wing/Prefabs/ in Resources, wing/prefabs/<name>.unity3d for bundles; the callback
            // also receives null when nothing loads.
            GameObject go = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>("Wing/Prefabs/" + pathName);

                while (asynRequest.isDone == false)
                {
                    yield return null;
                }

                go = asynRequest.asset as GameObject;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<GameObject>("wing/prefabs/" + pathName + ".unity3d", pathName, delegate (GameObject prefab)
                    {
                        go = prefab;
                    }));
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(go);
            }
        }

        /// <summary>
        /// 加载图框
        /// </summary>
        public IEnumerator LoadFrame(string frameName, System.Action<GameObject> onCompleteAction)
        {
            // Frame/Prefabs/ or frame/prefabs/<name>.unity3d; as with guns and wings, the callback
            // runs even with null.
            GameObject go = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>("Frame/Prefabs/" + frameName);

                while (asynRequest.isDone == false)
                {
                    yield return null;
                }

                go = asynRequest.asset as GameObject;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<GameObject>("frame/prefabs/" + frameName + ".unity3d", frameName, delegate (GameObject prefab)
                    {
                        go = prefab;
                    }));
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(go);
            }
        }

        /// <summary>
        /// 载入Emotion
        /// </summary>
        public IEnumerator LoadEmotions(string pathName, System.Action<GameObject> onCompleteAction)
        {
            // Emotion/Prefabs/ or emotion/prefabs/<name>.unity3d; the callback runs even with
            // null.
            GameObject go = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>("Emotion/Prefabs/" + pathName);

                while (asynRequest.isDone == false)
                {
                    yield return null;
                }

                go = asynRequest.asset as GameObject;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<GameObject>("emotion/prefabs/" + pathName + ".unity3d", pathName, delegate (GameObject prefab)
                    {
                        go = prefab;
                    }));
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(go);
            }
        }

        /// <summary>
        /// 载入子弹
        /// </summary>
        /// <param name="pathName"></param>
        /// <param name="onCompleteAction"></param>
        /// <returns></returns>
        public IEnumerator LoadBullets(string pathName, System.Action<GameObject> onCompleteAction)
        {
            // Bullets sit directly under Bullet/ with no Prefabs subfolder, in both sources; the
            // callback also gets null.
            GameObject go = null;

            if (IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>("Bullet/" + pathName);

                while (asynRequest.isDone == false)
                {
                    yield return null;
                }

                go = asynRequest.asset as GameObject;
            }
            else
            {
                yield return StartCoroutine(this.LoadAssetBundle<GameObject>("bullet/" + pathName + ".unity3d", pathName, delegate (GameObject prefab)
                    {
                        go = prefab;
                    }));
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(go);
            }
        }

        /// <summary>
        /// 载入BulletNet
        /// </summary>
        public IEnumerator LoadBulletNet(string pathName, System.Action<GameObject> onCompleteAction)
        {
            // Nets load from the Web/ folder, or web/<name>.unity3d in bundle mode; the callback
            // runs even when go is null.
            GameObject go = null;

            if (IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>("Web/" + pathName);

                while (asynRequest.isDone == false)
                {
                    yield return null;
                }

                go = asynRequest.asset as GameObject;
            }
            else
            {
                yield return StartCoroutine(this.LoadAssetBundle<GameObject>("web/" + pathName + ".unity3d", pathName, delegate (GameObject prefab)
                   {
                       go = prefab;
                   }));
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(go);
            }
        }

        /// <summary>
        /// 载入Config
        /// </summary>
        public IEnumerator LoadConfig(string configName, System.Action<string> onCompleteAction)
        {
            // Hands back the TextAsset's text rather than the asset, and only when one is found,
            // so a missing config produces no callback at all.
            TextAsset go = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<TextAsset>("Config/" + configName);

                while (asynRequest.isDone == false)
                {
                    yield return null;
                }

                go = asynRequest.asset as TextAsset;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<TextAsset>("config/" + configName + ".unity3d", configName, delegate (TextAsset prefab)
                    {
                        go = prefab;
                    }));
            }

            if (go != null)
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction(go != null ? go.text : string.Empty);
                }
            }
        }

        /// <summary>
        /// 加载Config
        /// </summary>
        public IEnumerator LoadGlobalConfig(string configName, System.Action<string> onCompleteAction)
        {
            string configPath = "Config/Global/";
            // The flag is read from BCConfig.Api on every call, and QC builds read from
            // Config/QCGlobal/ instead of Config/Global/.
            if (BCConfig.Api.IsBuildServerQC)
                configPath = "Config/QCGlobal/";

            TextAsset go = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<TextAsset>(configPath + configName);

                while (asynRequest.isDone == false)
                {
                    yield return null;
                }

                go = asynRequest.asset as TextAsset;
            }
            else
            {
                // Only the folder prefix is lowercased, e.g. a QC build with "Rates" asks for
                // "config/qcglobal/Rates.unity3d" and asset "Rates".
                yield return StartCoroutine(LoadAssetBundle<TextAsset>(configPath.ToLower() + configName + ".unity3d", configName, delegate (TextAsset prefab)
                {
                    go = prefab;
                }));
            }

            if (go != null)
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction(go != null ? go.text : string.Empty);
                }
            }
        }

        /// <summary>
        /// 加载Atlas
        /// </summary>
        public IEnumerator LoadAtlas(string atlasName, System.Action<GameObject> onCompleteAction)
        {
            GameObject go = null;
            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>("UI/Atlas/" + atlasName);
                // Yielding the request itself resumes the coroutine once Unity finishes it, the
                // same effect as the polling loops elsewhere.
                yield return asynRequest;
                go = asynRequest.asset as GameObject;
            }
            else
            {
                // Lowercasing happens in the bundle branch only and also changes the asset name
                // looked up inside the bundle; the Resources branch keeps the caller's case.
                atlasName = atlasName.ToLower();
                yield return StartCoroutine(LoadAssetBundle<GameObject>("atlas/" + atlasName + ".unity3d", atlasName, delegate (GameObject prefab)
                   {
                       go = prefab;
                   }));
            }

            if (go != null)
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction(go);
                }
            }
        }

        /// <summary>
        /// 加载特效
        /// </summary>
        public IEnumerator LoadEffect(string effectName, System.Action<GameObject> onCompleteAction)
        {
            GameObject go = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>("Effect/Prefabs/" + effectName);

                while (asynRequest.isDone == false)
                {
                    // Waits in steps of the last frame's duration in scaled time rather than
                    // exactly one frame; LoadButton, LoadSkill, LoadEffectAsync and LoadMGPrefab
                    // wait the same way.
                    yield return new WaitForSeconds(Time.deltaTime);
                }

                go = asynRequest.asset as GameObject;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<GameObject>("effect/prefabs/" + effectName + ".unity3d", effectName, delegate (GameObject prefab)
                    {
                        go = prefab;
                    }));
            }

            if (go != null)
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction(go);
                }
            }
        }

        /// <summary>
        /// 加载按钮
        /// </summary>
        public IEnumerator LoadButton(string buttonName, System.Action<GameObject> onCompleteAction)
        {
            // Buttons come from Buttons/Prefabs/ or buttons/prefabs/<name>.unity3d, and only a
            // found prefab triggers the callback.
            GameObject go = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>("Buttons/Prefabs/" + buttonName);

                while (asynRequest.isDone == false)
                {
                    yield return new WaitForSeconds(Time.deltaTime);
                }

                go = asynRequest.asset as GameObject;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<GameObject>("buttons/prefabs/" + buttonName + ".unity3d", buttonName, delegate (GameObject prefab)
                  {
                      go = prefab;
                  }));
            }

            if (go != null)
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction(go);
                }
            }
        }

        /// <summary>
        /// 加载skill
        /// </summary>
        public IEnumerator LoadSkill(string skillName, System.Action<GameObject> onCompleteAction)
        {
            // Skills come from Skill/ or skill/<name>.unity3d, and a missing skill produces no
            // callback.
            GameObject go = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>("Skill/" + skillName);

                while (asynRequest.isDone == false)
                {
                    yield return new WaitForSeconds(Time.deltaTime);
                }

                go = asynRequest.asset as GameObject;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<GameObject>("skill/" + skillName + ".unity3d", skillName, delegate (GameObject prefab)
                  {
                      go = prefab;
                  }));
            }

            if (go != null)
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction(go);
                }
            }
        }

        /// <summary>
        /// 载入特效
        /// </summary>
        /// <param name="effectName"></param>
        /// <param name="onCompleteAction"></param>
        /// <returns></returns>
        public IEnumerator LoadEffectAsync(string effectName, System.Action<GameObject> onCompleteAction)
        {
            GameObject go = null;

            if (this.IsLocalResource)
            {
                // Resources uses Effect/PrefabAsync/ here, while the bundle below is
                // effect/<name>.unity3d, not the effect/prefabs/ path that LoadEffect uses.
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>("Effect/PrefabAsync/" + effectName);

                while (asynRequest.isDone == false)
                {
                    yield return new WaitForSeconds(Time.deltaTime);
                }

                go = asynRequest.asset as GameObject;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<GameObject>("effect/" + effectName + ".unity3d", effectName, delegate (GameObject prefab)
                    {
                        go = prefab;
                    }));
            }

            if (go != null)
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction(go);
                }
            }
        }

        /// <summary>
        /// 加载音效文件
        /// </summary>
        public IEnumerator LoadAudioClip(string clipName, System.Action<AudioClip> onCompleteAction)
        {
            // Clips come from Sound/ or sound/<name>.unity3d; a missing clip produces no callback.
            AudioClip audioClip = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<AudioClip>("Sound/" + clipName);

                yield return asynRequest;
                audioClip = asynRequest.asset as AudioClip;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<AudioClip>("sound/" + clipName + ".unity3d", clipName, delegate (AudioClip prefab)
                    {
                        audioClip = prefab;
                    }));
            }

            if (audioClip != null)
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction(audioClip);
                }
            }
        }

        /// <summary>
        /// 加载2D图片
        /// </summary>
        public IEnumerator LoadAsset2D(string spriteName, System.Action<Sprite> onCompleteAction)
        {
            // InitLocal must have run, since the dictionary is used here without a null check. A
            // cached name calls back and stops before any yield, so the callback runs on the
            // coroutine's first step.
            if (_spriteCacheManager.ContainsKey(spriteName))
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction(_spriteCacheManager[spriteName]);
                }
                yield break;
            }

            // A sprite loaded below is not stored in the cache; only CacheAsset2D adds entries.
            // The callback runs even when the sprite is null.
            Sprite sprite = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<Sprite>("Asset2d/" + spriteName);

                yield return asynRequest;
                sprite = asynRequest.asset as Sprite;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<Sprite>("asset2d/" + spriteName + ".unity3d", spriteName, delegate (Sprite prefab)
                    {
                        sprite = prefab;
                    }));
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(sprite);
            }
        }

        /// <summary>
        /// Asset2d批量缓存
        /// </summary>
        public IEnumerator CacheAsset2D(List<string> spriteNameList)
        {
            // Loads names one after another, each finishing before the next starts. Cached names
            // return at once and null results are skipped. The ContainsKey check means a name
            // repeated in the list is stored only once, e.g. ["a","b","a"] with both found leaves
            // two entries.
            foreach (string spriteName in spriteNameList)
            {
                Sprite spriteTemp = null;
                yield return StartCoroutine(LoadAsset2D(spriteName, delegate (Sprite sprite)
                {
                    spriteTemp = sprite;
                }));

                if (spriteTemp != null)
                {
                    if (!_spriteCacheManager.ContainsKey(spriteName))
                        _spriteCacheManager.Add(spriteName, spriteTemp);
                }
            }
        }

        /// <summary>
        /// 加载2d Avatar
        /// </summary>
        public IEnumerator LoadAvatar(string avatarName, System.Action<Sprite> onCompleteAction)
        {
            // Loads from Asset2d/Avatar/ with no caching, unlike LoadAsset2D, and always calls
            // back, possibly with null.
            Sprite sprite = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<Sprite>("Asset2d/Avatar/" + avatarName);

                yield return asynRequest;
                sprite = asynRequest.asset as Sprite;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<Sprite>("asset2d/avatar/" + avatarName + ".unity3d", avatarName, delegate (Sprite prefab)
                    {
                        sprite = prefab;
                    }));
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(sprite);
            }
        }

        /// <summary>
        /// 加载2d背景图
        /// </summary>
        public IEnumerator LoadBGImage(string resName, System.Action<Sprite> onCompleteAction)
        {
            // Loads from Asset2d/Background/ with no caching; the callback runs even with null.
            Sprite sprite = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<Sprite>("Asset2d/Background/" + resName);

                yield return asynRequest;
                sprite = asynRequest.asset as Sprite;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<Sprite>("asset2d/background/" + resName + ".unity3d", resName, delegate (Sprite prefab)
                    {
                        sprite = prefab;
                    }));
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(sprite);
            }
        }

        /// <summary>
        /// 加载2DImage
        /// </summary>
        private IEnumerator LoadAsset2dRoutine(EnumDynamicImageType type, string resName, System.Action<Sprite> onCompleteAction)
        {
            // The image type picks a subfolder, and a type not listed leaves the path at
            // "Asset2d/". ItemInventory maps to "Inventory/", so ItemInventory with "coin" gives
            // "Asset2d/Inventory/coin".
            string path = "Asset2d/";
            switch (type)
            {
                case EnumDynamicImageType.Avatar:
                    path += "Avatar/";
                    break;
                case EnumDynamicImageType.Background:
                    path += "Background/";
                    break;
                case EnumDynamicImageType.Border:
                    path += "Border/";
                    break;
                case EnumDynamicImageType.Event:
                    path += "Event/";
                    break;
                case EnumDynamicImageType.Fish:
                    path += "Fish/";
                    break;
                case EnumDynamicImageType.Gun:
                    path += "Gun/";
                    break;
                case EnumDynamicImageType.ItemInventory:
                    path += "Inventory/";
                    break;
                case EnumDynamicImageType.Quest:
                    path += "Quest/";
                    break;
                case EnumDynamicImageType.Trophy:
                    path += "Trophy/";
                    break;
                case EnumDynamicImageType.Wing:
                    path += "Wing/";
                    break;
                case EnumDynamicImageType.Skill:
                    path += "Skill/";
                    break;
                case EnumDynamicImageType.Currency:
                    path += "Currency/";
                    break;
                case EnumDynamicImageType.Frame:
                    path += "Frame/";
                    break;
            }

            Sprite sprite = null;

            // resPath serves as the Resources path and, in bundle mode, as the key into
            // _asset2dCacheManager.
            string resPath = path + resName;

            if (this.IsLocalResource)
            {
                // Local mode loads synchronously and never yields or touches the cache, so when
                // started through LoadAsset2d the callback fires before LoadAsset2d returns.
                sprite = Resources.Load<Sprite>(resPath);
            }
            else
            {
                // A cache hit also skips every yield and calls back during the first step.
                if (_asset2dCacheManager.ContainsKey(resPath))
                    sprite = _asset2dCacheManager[resPath];
                else
                {
                    // The bundle path is the lowercased folder plus the name as given, e.g.
                    // "asset2d/inventory/coin.unity3d", and the asset inside is looked up by
                    // resName alone.
                    yield return StartCoroutine(LoadAssetBundle<Sprite>(path.ToLower() + resName + ".unity3d", resName, delegate (Sprite prefab)
                    {
                        sprite = prefab;
                        // Checked again inside the callback because another routine for the same
                        // path may have finished while this one waited, and Add throws on a
                        // duplicate key.
                        if (!_asset2dCacheManager.ContainsKey(resPath))
                        {
                            _asset2dCacheManager.Add(resPath, prefab);
                        }
                    }));
                }
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(sprite);
            }
        }

        /// <summary>
        /// 加载2DImage
        /// </summary>
        public IEnumerator LoadEventImage(string resName, System.Action<Sprite> onCompleteAction)
        {
            // Loads from the Asset2d/Event/ folder, like the Event type of LoadAsset2d, but
            // asynchronously and without caching.
            Sprite sprite = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<Sprite>("Asset2d/Event/" + resName);

                yield return asynRequest;
                sprite = asynRequest.asset as Sprite;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<Sprite>("asset2d/event/" + resName + ".unity3d", resName, delegate (Sprite prefab)
                    {
                        sprite = prefab;
                    }));
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(sprite);
            }
        }

        /// <summary>
        /// 加载相应的本地化语言
        /// </summary>
        public IEnumerator LoadLocalize(string resName, System.Action<string> onCompleteAction)
        {
            // Always calls back; a missing file gives an empty string rather than null.
            TextAsset textAsset = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<TextAsset>("Localize/" + resName);

                yield return asynRequest;
                textAsset = asynRequest.asset as TextAsset;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<TextAsset>("localize/" + resName + ".unity3d", resName, delegate (TextAsset prefab)
                    {
                        textAsset = prefab;
                    }));
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(textAsset != null ? textAsset.text : string.Empty);
            }
        }

        /// <summary>
        /// Starts the routine on this component and returns at once, so completion is seen only
        /// through the callback, which may already have run by the time this returns.
        /// </summary>
        public void LoadAsset2d(EnumDynamicImageType type, string resName, System.Action<Sprite> onCompleteAction)
        {
            StartCoroutine(LoadAsset2dRoutine(type, resName, onCompleteAction));
        }

        public IEnumerator LoadMGPrefab(string resFullName, string resName, System.Action<GameObject> onCompleteAction)
        {
            // Both names are lowercased before either source uses them, e.g. "MG/Prefabs/Boss" and
            // "Boss" give Resources path "mg/prefabs/boss" or bundle "mg/prefabs/boss.unity3d"
            // with asset "boss".
            resName = resName.ToLower();
            resFullName = resFullName.ToLower();

            GameObject go = null;
            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<GameObject>(resFullName);

                while (asynRequest.isDone == false)
                {
                    yield return new WaitForSeconds(Time.deltaTime);
                }

                go = asynRequest.asset as GameObject;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<GameObject>(resFullName + ".unity3d", resName, delegate (GameObject prefab)
                    {
                        go = prefab;
                    }));
            }

            if (go != null)
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction(go);
                }
            }
        }

        /// <summary>
        /// Same lowercasing and paths as LoadMGPrefab, but it hands over the TextAsset itself
        /// rather than its text. It polls once per frame and skips the callback when nothing is
        /// found.
        /// </summary>
        public IEnumerator LoadMGS(string resFullName, string resName, System.Action<TextAsset> onCompleteAction)
        {
            resName = resName.ToLower();
            resFullName = resFullName.ToLower();

            TextAsset go = null;
            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<TextAsset>(resFullName);

                while (asynRequest.isDone == false)
                {
                    yield return null;
                }

                go = asynRequest.asset as TextAsset;
            }
            else
            {
                yield return StartCoroutine(LoadAssetBundle<TextAsset>(resFullName + ".unity3d", resName, delegate (TextAsset prefab)
                  {
                      go = prefab;
                  }));
            }

            if (go != null)
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction(go);
                }
            }
        }

        public IEnumerator LoadMGA(string resFullName, string spriteName, System.Action<Sprite> onCompleteAction)
        {
            // Creates the cache on demand, so this method works without InitLocal.
            if (_spriteCacheManager == null)
                _spriteCacheManager = new Dictionary<string, Sprite>();

            // The cache is keyed by spriteName alone, so a sprite cached under that name is
            // returned whatever resFullName says; sprites loaded here are never added to it.
            if (_spriteCacheManager.ContainsKey(spriteName))
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction(_spriteCacheManager[spriteName]);
                }
                yield break;
            }

            Sprite sprite = null;

            if (this.IsLocalResource)
            {
                ResourceRequest asynRequest = Resources.LoadAsync<Sprite>(resFullName);

                yield return asynRequest;
                sprite = asynRequest.asset as Sprite;
            }
            else
            {
                // resFullName is used as given here, with no lowercasing, unlike LoadMGPrefab and
                // LoadMGS.
                yield return StartCoroutine(LoadAssetBundle<Sprite>(resFullName + ".unity3d", spriteName, delegate (Sprite prefab)
                    {
                        sprite = prefab;
                    }));
            }

            if (onCompleteAction != null)
            {
                onCompleteAction(sprite);
            }
        }
    }
}
