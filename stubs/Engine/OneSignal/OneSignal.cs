// Stand-in for the OneSignal Unity SDK 2.x (global namespace): the init builder and IdsAvailable. EndInit hands IdsAvailable the
// device's ids as the SDK's registration does (a new player id and no push token, unless the stand-in-only TestSetIds set them);
// the notification handlers the game set are only called by the stand-in-only TestReceive / TestOpen.
using System.Collections.Generic;

public class OSNotificationPayload
{
	public string notificationID;
	public string title;
	public string body;
	public Dictionary<string, object> additionalData = new Dictionary<string, object>();
}

public class OSNotification
{
	public bool isAppInFocus;
	public bool shown;
	public OSNotificationPayload payload = new OSNotificationPayload();
}

public class OSNotificationAction
{
	public enum ActionType { Opened, ActionTaken }
	public string actionID;
	public ActionType type;
}

public class OSNotificationOpenedResult
{
	public OSNotificationAction action = new OSNotificationAction();
	public OSNotification notification = new OSNotification();
}

public class OneSignal
{
	public enum OSInFocusDisplayOption { None, InAppAlert, Notification }
	public delegate void NotificationReceived(OSNotification notification);
	public delegate void NotificationOpened(OSNotificationOpenedResult result);
	public delegate void IdsAvailableCallback(string playerID, string pushToken);

	public class UnityBuilder
	{
		public string appID;
		public string googleProjectNumber;
		public NotificationReceived notificationReceivedDelegate;
		public NotificationOpened notificationOpenedDelegate;
		public OSInFocusDisplayOption displayOption = OSInFocusDisplayOption.InAppAlert;

		public UnityBuilder HandleNotificationReceived(NotificationReceived inNotificationReceivedDelegate) { notificationReceivedDelegate = inNotificationReceivedDelegate; return this; }
		public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate) { notificationOpenedDelegate = inNotificationOpenedDelegate; return this; }
		public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption display) { displayOption = display; return this; }
		public void EndInit() { Current = this; TestSetIds(playerId ?? System.Guid.NewGuid().ToString(), pushToken); }
	}

	private static readonly List<IdsAvailableCallback> pendingIds = new List<IdsAvailableCallback>();
	private static string playerId, pushToken;

	public static UnityBuilder Current { get; private set; }
	public static bool Initialized { get { return Current != null; } }

	public static UnityBuilder StartInit(string appID, string googleProjectNumber = null) { return new UnityBuilder { appID = appID, googleProjectNumber = googleProjectNumber }; }

	// Calls back once the device ids are known (after EndInit).
	public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate)
	{
		if (inIdsAvailableDelegate == null) return;
		if (Initialized && playerId != null) inIdsAvailableDelegate(playerId, pushToken);
		else pendingIds.Add(inIdsAvailableDelegate);
	}

	// Stand-in only: the ids the service hands out; answers IdsAvailable calls made after EndInit.
	public static void TestSetIds(string newPlayerId, string newPushToken)
	{
		playerId = newPlayerId; pushToken = newPushToken;
		if (!Initialized) return;
		var waiting = pendingIds.ToArray();
		pendingIds.Clear();
		foreach (var cb in waiting) cb(playerId, pushToken);
	}

	// Stand-in only: deliver a notification to the handlers given at init (false when not initialised or no handler).
	public static bool TestReceive(OSNotification notification)
	{
		if (Current == null || Current.notificationReceivedDelegate == null) return false;
		Current.notificationReceivedDelegate(notification);
		return true;
	}

	public static bool TestOpen(OSNotificationOpenedResult result)
	{
		if (Current == null || Current.notificationOpenedDelegate == null) return false;
		Current.notificationOpenedDelegate(result);
		return true;
	}
}
