/*
 * Keeps one persistent cache of loaded prefabs for eleven asset kinds, plus a shared
 * DataConfigManager. Each kind pairs a public list with a private dictionary keyed by prefab name,
 * and the Save, Get and Get…Async methods for that kind touch only that pair. An async request
 * returns the cached prefab at once if present; otherwise it starts a BCResource loader coroutine
 * on this component, saves what comes back, then passes it to the callback. Init must run before
 * any Save or Get call, because the collections stay null until then.
 */
using System.Collections.Generic;
using UnityEngine;
using Studio.BC;
using System;

namespace Studio.BC
{
	public class BCCache : MonoBehaviour
	{
		/// <summary>
		/// Backing field for Api; Unity's overloaded == also treats a destroyed instance as null,
		/// so the getter rebuilds it in that case.
		/// </summary>
		private static BCCache _api;
		/// <summary>
		/// Lazily creates a hidden "_BCCache" GameObject with this component on first access.
		/// DontDestroyOnLoad keeps that object, and any loader coroutines it runs, alive across
		/// scene loads. The getter does not call Init.
		/// </summary>
		public static BCCache Api
		{
			get{
				if(_api == null)
				{	
					GameObject go = new GameObject("_BCCache");
					_api = go.AddComponent<BCCache>();
					DontDestroyOnLoad(go);
				}
				return _api;
			}
		}
		
		/// <summary>
		/// Public lists hold each kind's saved prefabs in the order they were first saved, with no
		/// duplicate names, because they are only appended alongside a new dictionary key.
		/// </summary>
		public List<GameObject> Fishs ; 
		public List<GameObject> Paths ; 
		public List<GameObject> Effects ;
		public List<GameObject> Buttons ;
		public List<GameObject> Skills;
		public List<GameObject> Guns;
		public List<GameObject> Bullets;
		public List<GameObject> Nets;
		public List<GameObject> Wings;
		public List<GameObject> Frames;
		public List<GameObject> Emotions;

		/// <summary>
		/// Name-to-prefab maps used for lookup; the key is always prefab.name at save time, so two
		/// prefabs sharing a name share one slot.
		/// </summary>
		private Dictionary<string, GameObject> _fishManager;
		private Dictionary<string, GameObject> _pathFishManager;
		private Dictionary<string, GameObject> _effectManager;
		private Dictionary<string, GameObject> _buttonManager;
		private Dictionary<string, GameObject> _skillManager;
		private Dictionary<string, GameObject> _gunManager;
		private Dictionary<string, GameObject> _bulletManager;
		private Dictionary<string, GameObject> _netManager;
		private Dictionary<string, GameObject> _wingManager;
		private Dictionary<string, GameObject> _frameManager;
		private Dictionary<string, GameObject> _emotionManager;
		/// <summary>
		/// Replaces every list and dictionary with an empty one, so calling it again drops
		/// everything cached so far.
		/// </summary>
		public void Init()
		{
			Fishs = new List<GameObject> ();
			Paths = new List<GameObject> ();
			Effects = new List<GameObject> ();
			Buttons = new List<GameObject> ();
			Skills = new List<GameObject>();
			Guns = new List<GameObject>();
			Bullets = new List<GameObject>();
			Nets = new List<GameObject>();
			Wings = new List<GameObject>();
			Frames = new List<GameObject>();
			Emotions = new List<GameObject> ();

			_fishManager = new Dictionary<string, GameObject> ();
			_pathFishManager = new Dictionary<string, GameObject>();
			_effectManager = new Dictionary<string, GameObject>();
			_buttonManager = new Dictionary<string, GameObject>();
			_skillManager = new Dictionary<string, GameObject>();
			_gunManager = new Dictionary<string, GameObject>();
			_bulletManager = new Dictionary<string, GameObject>();
			_netManager = new Dictionary<string, GameObject>();
			_wingManager = new Dictionary<string, GameObject>();
			_frameManager = new Dictionary<string, GameObject>();
			_emotionManager = new Dictionary<string, GameObject>();
		}

		/// <summary>
		/// A null prefab is ignored, so a loader callback that yields null leaves the cache
		/// unchanged.
		/// </summary>
		public void SaveFish(GameObject prefab)
		{
			if (prefab == null)
				return;
			string fishName = prefab.name;

			// Dictionary.Add throws on a repeated key, so the check keeps the first prefab saved
			// under a name and skips later ones, keeping list and dictionary in step.
			if (!_fishManager.ContainsKey (fishName))
			{
				_fishManager.Add(fishName, prefab);
				Fishs.Add (prefab);
			}
		}

		/// <summary>
		/// Returns null for an unknown name instead of throwing.
		/// </summary>
		public GameObject GetFish(string fishName)
		{
			if (!_fishManager.ContainsKey (fishName))
				return null;
			return _fishManager [fishName];
		}

		/// <summary>
		/// Before the first load finishes, two requests for the same name each start a loader. The
		/// later SaveFish is then skipped as a duplicate, but each callback still receives the
		/// prefab its own load returned.
		/// </summary>
		public void GetFishPrefabAsync(string fishName, Action<GameObject> onCompleteAction){
			GameObject result = null;
			if (_fishManager.ContainsKey (fishName)) {
				result = _fishManager [fishName];
			}
			// On a cache hit the callback runs synchronously, before this method returns.
			if (result != null) {
				if (onCompleteAction != null)
					onCompleteAction (result);
				return;
			}

			// The coroutine runs on this persistent component, so the load is not stopped by a
			// scene change. The callback gets whatever the loader passes, null included.
			StartCoroutine(BCResource.Api.LoadFish (fishName, delegate(GameObject fishPrefab) {
				SaveFish(fishPrefab);
				if(onCompleteAction != null)
					onCompleteAction(fishPrefab);
			}));
		}

		/// <summary>
		/// fish path
		/// </summary>
		/// <param name="prefab">Prefab.</param>
		public void SaveCache(GameObject prefab)
		{
			// Same rules as SaveFish, applied to the path dictionary and the Paths list.
			if (prefab == null)
				return;
			string prefabName = prefab.name;
			
			if (!_pathFishManager.ContainsKey (prefabName))
			{
				_pathFishManager.Add(prefabName, prefab);
				Paths.Add (prefab);
			}
		}
		
		public GameObject GetPathFish(string fishName)
		{
			if (!_pathFishManager.ContainsKey (fishName))
				return null;
			return _pathFishManager [fishName];
		}
		
		/// <summary>
		/// Same hit-or-load flow as GetFishPrefabAsync, using LoadFishPath and SaveCache.
		/// </summary>
		public void GetPrefabFishPathAsync(string fishPathName, Action<GameObject> onCompleteAction){
			GameObject result = null;
			if (_pathFishManager.ContainsKey (fishPathName)) {
				result = _pathFishManager [fishPathName];
			}

			if (result != null) {
				if (onCompleteAction != null)
					onCompleteAction (result);
				return;
			}
			
			StartCoroutine(BCResource.Api.LoadFishPath (fishPathName, delegate(GameObject fishPathPrefab) {
				SaveCache(fishPathPrefab);
				if(onCompleteAction != null)
					onCompleteAction(fishPathPrefab);
			}));
		}


		/// <summary>
		/// skills cache
		/// </summary>
		public void SaveSkill(GameObject prefab)
		{
			if (prefab == null)
				return;
			string prefabName = prefab.name;
			
			if (!_skillManager.ContainsKey (prefabName))
			{
				_skillManager.Add(prefabName, prefab);
				Skills.Add (prefab);
			}
		}
		
		public GameObject GetSkill(string skillName)
		{
			if (!_skillManager.ContainsKey (skillName))
				return null;
			return _skillManager [skillName];
		}
		
		/// <summary>
		/// Skill variant of the same flow: check _skillManager, then load through LoadSkill and
		/// store with SaveSkill.
		/// </summary>
		public void GetSkillPrefabAsync(string skillName, Action<GameObject> onCompleteAction){
			
			GameObject result = null;
			if (_skillManager.ContainsKey (skillName)) {
				result = _skillManager [skillName];
			}
			
			if (result != null) {
				if (onCompleteAction != null)
					onCompleteAction (result);
				return;
			}
			
			StartCoroutine(BCResource.Api.LoadSkill (skillName, delegate(GameObject skillPrefab) {
				SaveSkill(skillPrefab);
				if(onCompleteAction != null)
					onCompleteAction(skillPrefab);
			}));
		}

		/// <summary>
		/// wing cache
		/// </summary>
		/// <param name="prefab">Prefab.</param>
		public void SaveWing(GameObject prefab)
		{
			if (prefab == null)
				return;
			string prefabName = prefab.name;
			
			if (!_wingManager.ContainsKey (prefabName))
			{
				_wingManager.Add(prefabName, prefab);
				Wings.Add (prefab);
			}
		}
		
		public GameObject GetWing(string wingName)
		{
			// The indexer throws KeyNotFoundException for a name never saved. To get null instead,
			// check first or use GetPrefabWingAsync.
			return _wingManager [wingName];
		}

		public void GetPrefabWingAsync(string wingName, Action<GameObject> onCompleteAction){
			
			GameObject result = null;
			if (_wingManager.ContainsKey (wingName)) {
				result = _wingManager [wingName];
			}
			
			if (result != null) {
				if (onCompleteAction != null)
					onCompleteAction (result);
				return;
			}
			
			StartCoroutine(BCResource.Api.LoadWings (wingName, delegate(GameObject wingPrefab) {
				SaveWing(wingPrefab);
				if(onCompleteAction != null)
					onCompleteAction(wingPrefab);
			}));
		}

		/// <summary>
		/// fram cache
		/// </summary>
		/// <param name="prefab">Prefab.</param>
		public void SaveFrame(GameObject prefab)
		{
			if (prefab == null)
				return;
			string prefabName = prefab.name;
			
			if (!_frameManager.ContainsKey (prefabName))
			{
				_frameManager.Add(prefabName, prefab);
				Frames.Add (prefab);
			}
		}
		
		public GameObject GetFrame(string frameName)
		{
			// Like GetWing, an unknown frame name throws rather than returning null.
			return _frameManager [frameName];
		}
		
		public void GetPrefabFrameAsync(string frameName, Action<GameObject> onCompleteAction){
			
			GameObject result = null;
			if (_frameManager.ContainsKey (frameName)) {
				result = _frameManager [frameName];
			}
			
			if (result != null) {
				if (onCompleteAction != null)
					onCompleteAction (result);
				return;
			}
			
			StartCoroutine(BCResource.Api.LoadFrame (frameName, delegate(GameObject framePrefab) {
				SaveFrame(framePrefab);
				if(onCompleteAction != null)
					onCompleteAction(framePrefab);
			}));
		}

		/// <summary>
		/// net cache
		/// </summary>
		/// <param name="prefab">Prefab.</param>
		public void SaveNet(GameObject prefab)
		{
			if (prefab == null)
				return;
			string prefabName = prefab.name;
			
			if (!_netManager.ContainsKey (prefabName))
			{
				_netManager.Add(prefabName, prefab);
				Nets.Add (prefab);
			}
		}
		
		public GameObject GetNet(string netName)
		{
			// Throws KeyNotFoundException for an unknown net name.
			return _netManager [netName];
		}
		
		public void GetNetPrefabAsync(string netName, Action<GameObject> onCompleteAction){
			
			GameObject result = null;
			if (_netManager.ContainsKey (netName)) {
				result = _netManager [netName];
			}
			
			if (result != null) {
				if (onCompleteAction != null)
					onCompleteAction (result);
				return;
			}
			
			// Nets are loaded through LoadBulletNet and stored with SaveNet.
			StartCoroutine(BCResource.Api.LoadBulletNet (netName, delegate(GameObject netPrefab) {
				SaveNet(netPrefab);
				if(onCompleteAction != null)
					onCompleteAction(netPrefab);
			}));
		}

		/// <summary>
		/// bullet cache
		/// </summary>
		public void SaveBullet(GameObject prefab)
		{
			if (prefab == null)
				return;
			string prefabName = prefab.name;
			
			if (!_bulletManager.ContainsKey (prefabName))
			{
				_bulletManager.Add(prefabName, prefab);
				Bullets.Add (prefab);
			}
		}
		
		public GameObject GetBullet(string bulletName)
		{
			// Throws KeyNotFoundException for an unknown bullet name.
			return _bulletManager [bulletName];
		}
		
		public void GetBulletPrefabAsync(string bulletName, Action<GameObject> onCompleteAction){
			
			GameObject result = null;
			if (_bulletManager.ContainsKey (bulletName)) {
				result = _bulletManager [bulletName];
			}
			
			if (result != null) {
				if (onCompleteAction != null)
					onCompleteAction (result);
				return;
			}
			
			StartCoroutine(BCResource.Api.LoadBullets (bulletName, delegate(GameObject bulletPrefab) {
				SaveBullet(bulletPrefab);
				if(onCompleteAction != null)
					onCompleteAction(bulletPrefab);
			}));
		}
		
		/// <summary>
		/// gun cache
		/// </summary>
		public void SaveGun(GameObject prefab)
		{			
			// No null guard here, so prefab must be non-null; reading prefab.name on null throws
			// NullReferenceException.
			string prefabName = prefab.name;
			
			if (!_gunManager.ContainsKey (prefabName))
			{
				_gunManager.Add(prefabName, prefab);
				Guns.Add (prefab);
			}
		}
		
		public GameObject GetGun(string gunName)
		{
			// Throws KeyNotFoundException for an unknown gun name.
			return _gunManager [gunName];
		}
		
		public void GetGunPrefabAsync(string gunName, Action<GameObject> onCompleteAction){
			
			GameObject result = null;
			if (_gunManager.ContainsKey (gunName)) {
				result = _gunManager [gunName];
			}
			
			if (result != null) {
				if (onCompleteAction != null)
					onCompleteAction (result);
				return;
			}
			
			StartCoroutine(BCResource.Api.LoadGuns (gunName, delegate(GameObject gunPrefab) {
				SaveGun(gunPrefab);
				if(onCompleteAction != null)
					onCompleteAction(gunPrefab);
			}));
		}
		
		/// <summary>
		/// emotion chat cache
		/// </summary>
		public void SaveEmotion(GameObject prefab)
		{
			// As with SaveGun, prefab must be non-null because its name is read without a check.
			string prefabName = prefab.name;
			
			if (!_emotionManager.ContainsKey (prefabName))
			{
				_emotionManager.Add(prefabName, prefab);
				Emotions.Add (prefab);
			}
		}
		
		/// <summary>
		/// Null-returning lookup, like GetFish.
		/// </summary>
		public GameObject GetEmotion(string emotionName)
		{
			if (!_emotionManager.ContainsKey (emotionName))
				return null;
			return _emotionManager [emotionName];
		}
		
		public void GetEmotionPrefabAsync(string emoticonName, Action<GameObject> onCompleteAction){
			
			GameObject result = null;
			if (_emotionManager.ContainsKey (emoticonName)) {
				result = _emotionManager [emoticonName];
			}
			
			if (result != null) {
				if (onCompleteAction != null)
					onCompleteAction (result);
				return;
			}
			
			// Loaded emoticons go through SaveEmotion, so this callback relies on the loader
			// passing a non-null prefab.
			StartCoroutine(BCResource.Api.LoadEmotions (emoticonName, delegate(GameObject emotionPrefab) {
				SaveEmotion(emotionPrefab);
				if(onCompleteAction != null)
					onCompleteAction(emotionPrefab);
			}));
		}
		
		public void SaveEffect(GameObject prefab)
		{
			// Requires a non-null prefab; there is no null check before prefab.name.
			string prefabName = prefab.name;
			
			if (!_effectManager.ContainsKey (prefabName))
			{
				_effectManager.Add(prefabName, prefab);
				Effects.Add (prefab);
			}
		}
		
		public GameObject GetEffect(string effectName)
		{
			if (!_effectManager.ContainsKey (effectName))
				return null;
			return _effectManager [effectName];
		}
		
		public void GetEffectPrefabAsync(string effectName, Action<GameObject> onCompleteAction){
			
			// Reuses GetEffect, which returns null on a miss, so the result is the same as an
			// inline ContainsKey check.
			GameObject result = GetEffect (effectName);
			
			if (result != null) {
				if (onCompleteAction != null)
					onCompleteAction (result);
				return;
			}
			
			
			StartCoroutine(BCResource.Api.LoadEffect (effectName, delegate(GameObject prefab) {
				
				SaveEffect(prefab);
				if(onCompleteAction != null)
					onCompleteAction(prefab);
			}));
		}

		public void SaveButton(GameObject prefab)
		{
			// Requires a non-null prefab, as with SaveEffect.
			string prefabName = prefab.name;
			
			if (!_buttonManager.ContainsKey (prefabName))
			{
				_buttonManager.Add(prefabName, prefab);
				Buttons.Add (prefab);
			}
		}
		
		public GameObject GetButton(string buttonName)
		{
			if (!_buttonManager.ContainsKey (buttonName))
				return null;
			return _buttonManager [buttonName];
		}
		
		public void GetButtonPrefabAsync(string buttonName, Action<GameObject> onCompleteAction){
			
			// The lookup goes through GetButton, so an unknown name falls through to the load path
			// instead of throwing.
			GameObject result = GetButton(buttonName);
			
			if (result != null){
				if(onCompleteAction != null)
					onCompleteAction(result);
				
				return;
			}
			
			StartCoroutine(BCResource.Api.LoadButton (buttonName, delegate(GameObject prefab) {
				
				SaveButton(prefab);
				if(onCompleteAction != null)
					onCompleteAction(prefab);
			}));
		}

		/// <summary>
		/// common
		/// </summary>
		private DataConfigManager _dataConfigManager;
		/// <summary>
		/// Creates one DataConfigManager on first access and returns that same instance afterwards.
		/// It does not depend on Init.
		/// </summary>
		public DataConfigManager DataConfig{
			get{
				if (_dataConfigManager == null) {
					_dataConfigManager = new DataConfigManager ();
				}
				return _dataConfigManager;
			}
		}
	}
}
