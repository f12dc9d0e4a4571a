// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a plain sign-in stand-in with no network.
// Login answers "cancelled" unless the stand-in-only FB.SetTestToken(userId, token) was called (by a test, or by the start
// for BC_FACEBOOK_TOKEN): then it succeeds with that token. ShareLink and API answer an error while logged out and a made-up post id / {"id":...} while logged in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}
	public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
	public interface IShareResult : IResult { string PostId { get; } }
	public interface IGraphResult : IResult { IList<object> ResultList { get; } }

	internal class Result : ILoginResult, IShareResult, IGraphResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
		public string PostId { get; set; }
		public IList<object> ResultList { get; set; } = new List<object>();

		public static Result Of(string error, bool cancelled, params object[] kv)
		{
			var r = new Result { Error = error, Cancelled = cancelled };
			if (error != null) r.ResultDictionary["error"] = error;
			if (cancelled) r.ResultDictionary["cancelled"] = true;
			for (int i = 0; i + 1 < kv.Length; i += 2) r.ResultDictionary[(string)kv[i]] = kv[i + 1];
			r.RawResult = Newtonsoft.Json.JsonConvert.SerializeObject(r.ResultDictionary);
			return r;
		}
	}

	public class AccessToken
	{
		public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions, DateTime? lastRefresh)
		{
			TokenString = tokenString; UserId = userId; ExpirationTime = expirationTime;
			Permissions = new List<string>(permissions ?? new string[0]); LastRefresh = lastRefresh;
		}
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
		public DateTime? LastRefresh { get; private set; }
	}

	public static class FB
	{
		private static string testUserId, testToken;
		private static int nextPostId = 1;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		// Stand-in only: the account the next login signs in as (null token: logins are cancelled again).
		public static void SetTestToken(string userId, string token) { testUserId = userId; testToken = token; }

		/// <summary>
		/// This stub marks the SDK ready at once and calls onInitComplete before returning,
		/// ignoring the other arguments; the SDK itself initializes asynchronously using the app id
		/// from its settings.
		/// </summary>
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		/// <summary>
		/// Here it only checks Init, whereas the SDK also logs an app activation event.
		/// </summary>
		public static void ActivateApp() { CheckInit(); }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			CheckInit();
			Result r;
			if (string.IsNullOrEmpty(testToken)) r = Result.Of(null, true);
			else
			{
				var token = new AccessToken(testToken, testUserId, DateTime.Now.AddDays(60), permissions, DateTime.Now);
				AccessToken.CurrentAccessToken = token;
				r = Result.Of(null, false, "access_token", token.TokenString, "user_id", token.UserId,
					"expiration_timestamp", new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds(), "permissions", string.Join(",", token.Permissions));
				r.AccessToken = token;
			}
			// The callback runs before the call returns, with no login dialog; in the SDK it comes
			// later.
			if (callback != null) callback(r);
		}

		public static void LogOut() { AccessToken.CurrentAccessToken = null; }

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			CheckInit();
			Result r;
			if (!IsLoggedIn) r = Result.Of("Not logged in", false);
			else { r = Result.Of(null, false, "postId", AccessToken.CurrentAccessToken.UserId + "_" + nextPostId); r.PostId = (string)r.ResultDictionary["postId"]; nextPostId++; }
			if (callback != null) callback(r);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, WWWForm formData = null)
		{
			CheckInit();
			var r = IsLoggedIn ? Result.Of(null, false, "id", AccessToken.CurrentAccessToken.UserId + "_" + nextPostId++) : Result.Of("Not logged in: " + method + " " + query, false);
			if (callback != null) callback(r);
		}

		private static void CheckInit()
		{
			if (!IsInitialized) throw new InvalidOperationException("Facebook object is not yet loaded.  Did you call FB.Init()?");
		}
	}
}
