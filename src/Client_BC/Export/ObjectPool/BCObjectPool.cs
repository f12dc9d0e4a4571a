/*
 * Keeps one persistent pool object that recycles game objects for bullets, nets, fish, paths,
 * effects and skills, each kind held in a dictionary of queues keyed by a name. Every Get method
 * dequeues a pooled instance for its key when one exists, and otherwise instantiates a prefab.
 * Bullet and net prefabs are held here, one slot per station index; the other kinds are fetched
 * from BCCache. Every Push method deactivates the object, parks it under a parent for its kind and
 * enqueues it, or destroys it once that key's queue already holds the kind's maximum. Access goes
 * through Api, which creates the instance and its dictionaries on first use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Studio.BC
{
    public class BCObjectPool : MonoBehaviour
    {
        /// <summary>
        /// Single instance, set only by Api; the six pool dictionaries are allocated only on the
        /// instance created there.
        /// </summary>
        private static BCObjectPool _api;

        /// <summary>
        /// Per-name cap checked by PushBullet: a returned bullet is destroyed once its queue
        /// already holds this many. MaxNet, MaxFish, MaxPath, MaxEffect and MaxSkill play the same
        /// role for their kinds.
        /// </summary>
        public int MaxBullet = 50;
        /// <summary>
        /// Four slots indexed by station ID. GetBullet uses the slot prefab's name as the pool key,
        /// so a station whose prefab was changed draws from a different queue.
        /// </summary>
        public GameObject[] BulletPrefabs;
        public Dictionary<string, Queue<GameObject>> BulletPool;

        public int MaxNet = 50;
        public GameObject[] NetPrefabs;
        public Dictionary<string, Queue<GameObject>> NetPool;

        public int MaxFish = 5;
        public Dictionary<string, Queue<GameObject>> FishPool;

        public int MaxPath = 5;
        public Dictionary<string, Queue<GameObject>> PathPool;

        public int MaxEffect = 5;
        public Dictionary<string, Queue<GameObject>> EffectPool;

        public int MaxSkill = 5;
        public Dictionary<string, Queue<GameObject>> SkillPool;

        public bool IsLoadFishCache;
        /// <summary>
        /// Set by InitBullet so that later calls return at once, keeping the first prefab and the
        /// first preloaded queue.
        /// </summary>
        public bool IsLoadBulletCache;

        /// <summary>
        /// Parent of path pool
        /// </summary>
        private Transform _pathParent;
        /// <summary>
        /// Parrent of fish pool
        /// </summary>
        private Transform _fishParent;
        /// <summary>
        /// Parrent of net pool
        /// </summary>
        private Transform _netParent;
        /// <summary>
        /// Parrent of bullet pool
        /// </summary>
        private Transform _bulletParent;
        /// <summary>
        /// Parrent of effect pool
        /// </summary>
        private Transform _effectParent;
        /// <summary>
        /// Parrent of skill pool
        /// </summary>
        private Transform _skillParent;

        /// <summary>
        /// Lazily builds the singleton on a new GameObject named _BCPool and allocates all pool
        /// dictionaries there.
        /// </summary>
        public static BCObjectPool Api
        {
            get
            {
                if (BCObjectPool._api == null)
                {
                    GameObject go = new GameObject("_BCPool");
                    _api = go.AddComponent<BCObjectPool>();
                    _api.BulletPool = new Dictionary<string, Queue<GameObject>>();
                    _api.NetPool = new Dictionary<string, Queue<GameObject>>();
                    _api.FishPool = new Dictionary<string, Queue<GameObject>>();
                    _api.PathPool = new Dictionary<string, Queue<GameObject>>();
                    _api.EffectPool = new Dictionary<string, Queue<GameObject>>();
                    _api.SkillPool = new Dictionary<string, Queue<GameObject>>();

                    // Keeps the pool object, and every pooled object parented under it, alive
                    // across scene loads.
                    DontDestroyOnLoad(go);

                }
                return BCObjectPool._api;
            }
        }

        #region BULLET-NET

        /// <summary>
        /// Fills all four station slots with the same prefab and preloads number copies into one
        /// queue keyed by the prefab name. The prefab is deactivated first, so every copy starts
        /// inactive.
        /// </summary>
        public void InitBullet(GameObject prefab, int number = 50)
        {
            if (IsLoadBulletCache)
            {
                return;
            }
            BulletPrefabs = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                BulletPrefabs[i] = prefab;
                this.BulletPrefabs[i].SetActive(false);
            }
            this.IsLoadBulletCache = true;
            if (_bulletParent == null)
            {
                _bulletParent = new GameObject("Bullet").transform;
                _bulletParent.SetParent(transform, false);
                // The parent sits at local position 5000 on each axis, so pooled bullets parked at
                // its origin stay far from the pool object's own position.
                _bulletParent.localPosition = Vector3.one * 5000f;
            }
            for (int i = 0; i < number; i++)
            {
                GameObject go = Instantiate(BulletPrefabs[0]);
                // Instantiate gives the copy the prefab name plus a (Clone) suffix. Renaming it to
                // the bare prefab name keeps this key equal to the one GetBullet and PushBullet
                // derive.
                go.name = BulletPrefabs[0].name;
                go.transform.SetParent(_bulletParent, false);
                if (!BulletPool.ContainsKey(go.name))
                {
                    BulletPool.Add(go.name, new Queue<GameObject>());
                }
                BulletPool[go.name].Enqueue(go);
            }
        }

        /// <summary>
        /// Uses the object's own name as the key, so the object must still carry the prefab name
        /// set by InitBullet or GetBullet. The cap is tested only when a queue exists. With
        /// MaxBullet 50 and 50 already queued, the object is destroyed rather than becoming the
        /// 51st.
        /// </summary>
        public void PushBullet(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            string name = go.name;

            if (BulletPool.ContainsKey(name) && BulletPool[name].Count >= MaxBullet)
            {
                Destroy(go);
                return;
            }

            go.SetActive(false);
            go.transform.SetParent(_bulletParent, false);
            // SetParent with false keeps the old local values, so the position is zeroed
            // afterwards to land exactly on the parent's origin.
            go.transform.localPosition = Vector3.zero;
            if (!BulletPool.ContainsKey(name))
            {
                BulletPool.Add(name, new Queue<GameObject>());
            }
            BulletPool[name].Enqueue(go);
        }

        /// <summary>
        /// Needs stationId in 0 to 3 and a filled slot. Pooled bullets come back inactive, while a
        /// fresh copy takes the active state the slot prefab has at that moment. The caller
        /// activates and places the result.
        /// </summary>
        public GameObject GetBullet(int stationId)
        {
            GameObject go = null;
            string name = BulletPrefabs[stationId].name;
            if (BulletPool.ContainsKey(name) && BulletPool[name].Count > 0)
            {
                go = BulletPool[name].Dequeue();
            }

            if (go == null)
            {
                go = Instantiate(BulletPrefabs[stationId]);
                go.name = name;
            }
            return go;
        }

        /// <summary>
        /// Only swaps the slot. Bullets pooled under the old prefab name stay in their queue and
        /// are not handed to this station while the new prefab is set.
        /// </summary>
        public void ChangeBulletPrefab(int stationId,GameObject bulletPrefab)
        {
            this.BulletPrefabs[stationId] = bulletPrefab;
        }

        /// <summary>
        /// Does the same preload as InitBullet but has no once-only flag. Each call replaces all
        /// four slots and adds another number copies to the queue for that prefab name.
        /// </summary>
        public void InitNet(GameObject prefab, int number = 50)
        {
            NetPrefabs = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                NetPrefabs[i] = prefab;
                this.NetPrefabs[i].SetActive(false);
            }
            if (_netParent == null)
            {
                _netParent = new GameObject("Net").transform;
                _netParent.SetParent(transform, false);
                _netParent.localPosition = Vector3.one * 5000f;
            }
            for (int i = 0; i < number; i++)
            {
                GameObject go = Instantiate(prefab);
                go.name = prefab.name;
                go.transform.SetParent(_netParent, false);
                if (!NetPool.ContainsKey(go.name))
                {
                    NetPool.Add(go.name, new Queue<GameObject>());
                }
                NetPool[go.name].Enqueue(go);
            }
        }

        public void PushNet(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            string name = go.name;

            if (NetPool.ContainsKey(name) && NetPool[name].Count >= MaxNet)
            {
                Destroy(go);
                return;
            }

            go.SetActive(false);
            go.transform.SetParent(_netParent, false);
            go.transform.localPosition = Vector3.zero;
            if (!NetPool.ContainsKey(name))
            {
                NetPool.Add(name, new Queue<GameObject>());
            }
            NetPool[name].Enqueue(go);
        }

        public GameObject GetNet(int stationId)
        {
            GameObject go = null;
            string name = NetPrefabs[stationId].name;
            if (NetPool.ContainsKey(name) && NetPool[name].Count > 0)
            {
                go = NetPool[name].Dequeue();
            }

            if (go == null)
            {
                // Deactivating the slot prefab before copying makes a freshly made net start
                // inactive like a pooled one, even if ChangeNetPrefab installed an active prefab.
                NetPrefabs[stationId].SetActive(false);
                go = Instantiate(NetPrefabs[stationId]);
                go.name = name;
            }
            return go;
        }

        public void ChangeNetPrefab(int stationId, GameObject netprefab)
        {
            NetPrefabs[stationId] = netprefab;
        }
        #endregion

        #region FISH

        /// <summary>
        /// A new instance is not renamed, so its name keeps the (Clone) suffix until PushFish
        /// resets it to the key.
        /// </summary>
        public GameObject GetFish(string fishName)
        {
            GameObject go = null;
            if (FishPool.ContainsKey(fishName) && FishPool[fishName].Count > 0)
            {
                go = FishPool[fishName].Dequeue();
            }

            if (go == null)
            {
                GameObject fishPrefab = BCCache.Api.GetFish(fishName);
                go = Instantiate(fishPrefab);
                // The prefab is deactivated only after copying. The first copy therefore keeps the
                // prefab's earlier active state, while later copies from the same prefab start
                // inactive.
                fishPrefab.SetActive(false);
            }
            return go;
        }

        /// <summary>
        /// A pooled fish is handed to the callback at once. Otherwise the callback runs whenever
        /// BCCache delivers the prefab, receiving an inactive copy named after the prefab.
        /// </summary>
        public void GetFishAsync(string fishName, Action<GameObject> onCompleteAction)
        {
            GameObject go = null;
            if (FishPool.ContainsKey(fishName) && FishPool[fishName].Count > 0)
            {
                go = FishPool[fishName].Dequeue();
            }
            if (go != null)
            {
                onCompleteAction(go);
            }
            else
            {
                BCCache.Api.GetFishPrefabAsync(fishName, (GameObject prefab) =>
                {
                    GameObject goInstance = Instantiate<GameObject>(prefab);
                    goInstance.name = prefab.name;
                    goInstance.SetActive(false);
                    onCompleteAction(goInstance);
                });
            }
        }

        /// <summary>
        /// Returns an active fish attached to parentGo at its local origin, with rotation reset and
        /// scale derived from the cached prefab.
        /// </summary>
        public GameObject GetChildFish(string fishName, GameObject parentGo, float scaleValue)
        {
            GameObject go = null;
            if (FishPool.ContainsKey(fishName) && FishPool[fishName].Count > 0)
            {
                go = FishPool[fishName].Dequeue();
            }

            if (go == null)
            {
                GameObject fishPrefab = BCCache.Api.GetFish(fishName);
                go = Instantiate(fishPrefab);
            }
            go.transform.localEulerAngles = Vector3.zero;
            // The scale is set to the cached prefab's scale before parenting. SetParent without
            // the false flag then adjusts local scale to keep world scale, and scaleValue
            // multiplies the result. Example: prefab scale 1, parent world scale 2 and scaleValue
            // 3 give 0.5, then 1.5.
            go.transform.localScale = BCCache.Api.GetFish(fishName).transform.localScale;
            go.transform.SetParent(parentGo.transform);
            go.transform.localScale *= scaleValue;
            go.transform.localPosition = Vector3.zero;
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// The fish parent is created before the null check, so even a null push sets it up. Fish
        /// are renamed to the key and kept up to MaxFish per key; with the default of 5, a sixth
        /// return is destroyed.
        /// </summary>
        public void PushFish(string fishName, GameObject fishGo)
        {
            if (_fishParent == null)
            {
                _fishParent = new GameObject("Fish").transform;
                _fishParent.SetParent(transform, false);
                _fishParent.localPosition = Vector3.one * 5000f;
            }
            if (fishGo == null)
            {
                return;
            }

            if (!FishPool.ContainsKey(fishName))
            {
                FishPool.Add(fishName, new Queue<GameObject>());
            }

            if (FishPool[fishName].Count < MaxFish)
            {
                fishGo.name = fishName;
                fishGo.SetActive(false);
                fishGo.transform.SetParent(_fishParent, false);
                fishGo.transform.localPosition = Vector3.zero;
                FishPool[fishName].Enqueue(fishGo);
            }
            else
            {
                Destroy(fishGo);
            }
        }
        #endregion

        #region PATH
        /// <summary>
        /// A new path is deactivated after copying, so fresh and pooled paths both arrive inactive.
        /// It is not renamed.
        /// </summary>
        public GameObject GetPath(string pathName)
        {
            GameObject go = null;
            if (PathPool.ContainsKey(pathName) && PathPool[pathName].Count > 0)
            {
                go = PathPool[pathName].Dequeue();
            }

            if (go == null)
            {
                GameObject pathPrefab = BCCache.Api.GetPathFish(pathName);
                go = Instantiate(pathPrefab);
                go.SetActive(false);
            }
            return go;
        }

        public void GetPathAsync(string pathName, Action<GameObject> onCompleteAction)
        {
            GameObject go = null;
            if (PathPool.ContainsKey(pathName) && PathPool[pathName].Count > 0)
            {
                go = PathPool[pathName].Dequeue();
            }
            if (go != null)
            {
                onCompleteAction(go);
            }
            else
            {
                BCCache.Api.GetPrefabFishPathAsync(pathName, (GameObject prefab) =>
                {
                    // When BCCache yields no prefab, only the path name is logged, and the caller
                    // gets no callback for that request.
                    if (prefab != null)
                    {
                        GameObject goPath = Instantiate(prefab);
                        goPath.name = prefab.name;
                        goPath.SetActive(false);
                        onCompleteAction(goPath);
                    }
                    else DebugX.Log(pathName);
                });
            }
        }

        /// <summary>
        /// Requires pathGo to have at least one child. That first child's local position is zeroed
        /// as well, so a reused path comes back with it at the path's origin.
        /// </summary>
        public void PushPath(string pathName, GameObject pathGo)
        {
            if (_pathParent == null)
            {
                _pathParent = new GameObject("Path").transform;
                _pathParent.SetParent(transform, false);
                _pathParent.localPosition = Vector3.one * 5000f;
            }
            if (pathGo == null)
            {
                return;
            }

            if (!PathPool.ContainsKey(pathName))
            {
                PathPool.Add(pathName, new Queue<GameObject>());
            }

            if (PathPool[pathName].Count < MaxPath)
            {
                pathGo.SetActive(false);
                pathGo.transform.SetParent(_pathParent, false);
                pathGo.transform.localPosition = Vector3.zero;
                pathGo.transform.GetChild(0).localPosition = Vector3.zero;
                PathPool[pathName].Enqueue(pathGo);
            }
            else
            {
                Destroy(pathGo);
            }
        }
        #endregion

        #region EFFECT

        /// <summary>
        /// Returns null when the pool is empty and BCCache has no prefab for the name. The prefab
        /// is deactivated before copying, so the new instance starts inactive; it is named after
        /// effectName.
        /// </summary>
        public GameObject GetEffect(string effectName)
        {
            GameObject go = null;
            if (EffectPool.ContainsKey(effectName) && EffectPool[effectName].Count > 0)
            {
                go = EffectPool[effectName].Dequeue();
            }

            if (go == null)
            {
                GameObject effectPrefab = BCCache.Api.GetEffect(effectName);
                if (effectPrefab != null)
                {
                    effectPrefab.SetActive(false);
                    go = Instantiate(effectPrefab);
                    go.name = effectName;
                }
            }
            return go;
        }

        /// <summary>
        /// The async copy is named after the prefab rather than effectName. PushEffect takes the
        /// key as a parameter, so the queue used does not depend on the object's name.
        /// </summary>
        public void GetEffectAsync(string effectName, Action<GameObject> onCompleteAction)
        {
            GameObject go = null;
            if (EffectPool.ContainsKey(effectName) && EffectPool[effectName].Count > 0)
            {
                go = EffectPool[effectName].Dequeue();
            }
            if (go != null)
            {
                onCompleteAction(go);
            }
            else
            {
                BCCache.Api.GetEffectPrefabAsync(effectName, (GameObject prefab) =>
                {
                    prefab.SetActive(false);
                    GameObject goInstance = Instantiate<GameObject>(prefab);
                    goInstance.name = prefab.name;
                    onCompleteAction(goInstance);
                });
            }
        }

        /// <summary>
        /// Passes input unchanged to the callback, so a caller can tell several pending requests
        /// apart when their results arrive.
        /// </summary>
        public void GetEffectAsync(string effectName, int input, Action<int, GameObject> onCompleteAction)
        {
            GameObject go = null;
            if (EffectPool.ContainsKey(effectName) && EffectPool[effectName].Count > 0)
            {
                go = EffectPool[effectName].Dequeue();
            }
            if (go != null)
            {
                onCompleteAction(input, go);
            }
            else
            {
                BCCache.Api.GetEffectPrefabAsync(effectName, (GameObject prefab) =>
                {
                    prefab.SetActive(false);
                    GameObject goInstance = Instantiate<GameObject>(prefab);
                    goInstance.name = prefab.name;
                    onCompleteAction(input, goInstance);
                });
            }
        }

        /// <summary>
        /// Runs only when started as a coroutine. It waits delaytime seconds of scaled game time,
        /// then returns the effect to its pool.
        /// </summary>
        public System.Collections.IEnumerator DelayPushEffect(float delaytime, string effectName, GameObject effectGo)
        {
            yield return new WaitForSeconds(delaytime);
            PushEffect(effectName, effectGo);
        }

        /// <summary>
        /// Besides position, rotation is zeroed on return, so a reused effect starts unrotated
        /// relative to the effect parent.
        /// </summary>
        public void PushEffect(string effectName, GameObject effectGo)
        {
            if (_effectParent == null)
            {
                _effectParent = new GameObject("Effect").transform;
                _effectParent.SetParent(transform, false);
                _effectParent.localPosition = Vector3.one * 5000f;
            }
            if (effectGo == null)
            {
                return;
            }

            if (!EffectPool.ContainsKey(effectName))
            {
                EffectPool.Add(effectName, new Queue<GameObject>());
            }

            if (EffectPool[effectName].Count < MaxEffect)
            {
                effectGo.SetActive(false);
                effectGo.transform.SetParent(_effectParent, false);
                effectGo.transform.localPosition = Vector3.zero;
                effectGo.transform.localEulerAngles = Vector3.zero;
                EffectPool[effectName].Enqueue(effectGo);
            }
            else
            {
                Destroy(effectGo);
            }
        }
        #endregion

        #region SKILL

        /// <summary>
        /// Mirrors GetEffect using the skill pool and BCCache's skill prefabs, including a null
        /// result when neither supplies an object.
        /// </summary>
        public GameObject GetSkill(string skillName)
        {
            GameObject go = null;
            if (SkillPool.ContainsKey(skillName) && SkillPool[skillName].Count > 0)
            {
                go = SkillPool[skillName].Dequeue();
            }

            if (go == null)
            {
                GameObject skillPrefab = BCCache.Api.GetSkill(skillName);
                if (skillPrefab != null)
                {
                    skillPrefab.SetActive(false);
                    go = Instantiate(skillPrefab);
                    go.name = skillName;
                }
            }
            return go;
        }

        public void GetSkillAsync(string skillName, Action<GameObject> onCompleteAction)
        {
            GameObject go = null;
            if (SkillPool.ContainsKey(skillName) && SkillPool[skillName].Count > 0)
            {
                go = SkillPool[skillName].Dequeue();
            }
            if (go != null)
            {
                onCompleteAction(go);
            }
            else
            {
                BCCache.Api.GetSkillPrefabAsync(skillName, (GameObject prefab) =>
                {
                    prefab.SetActive(false);
                    GameObject goInstance = Instantiate<GameObject>(prefab);
                    goInstance.name = prefab.name;
                    onCompleteAction(goInstance);
                });
            }
        }

        /// <summary>
        /// Uses the same cap and reset as PushEffect, with MaxSkill as the cap. The skill parent is
        /// created on the first call even when skillGo is null.
        /// </summary>
        public void PushSkill(string skillName, GameObject skillGo)
        {
            if (_skillParent == null)
            {
                _skillParent = new GameObject("Skill").transform;
                _skillParent.SetParent(transform, false);
                _skillParent.localPosition = Vector3.one * 5000f;
            }
            if (skillGo == null)
            {
                return;
            }

            if (!SkillPool.ContainsKey(skillName))
            {
                SkillPool.Add(skillName, new Queue<GameObject>());
            }

            if (SkillPool[skillName].Count < MaxSkill)
            {
                skillGo.SetActive(false);
                skillGo.transform.SetParent(_skillParent, false);
                skillGo.transform.localPosition = Vector3.zero;
                skillGo.transform.localEulerAngles = Vector3.zero;
                SkillPool[skillName].Enqueue(skillGo);
            }
            else
            {
                Destroy(skillGo);
            }
        }

        /// <summary>
        /// Coroutine counterpart of DelayPushEffect for skills.
        /// </summary>
        public System.Collections.IEnumerator DelayPushSkill(float delaytime, string skillName, GameObject skillGo)
        {
            yield return new WaitForSeconds(delaytime);
            PushSkill(skillName, skillGo);
        }

        #endregion
    }
}
