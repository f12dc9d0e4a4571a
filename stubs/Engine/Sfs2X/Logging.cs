// Stand-in for the SmartFoxServer 2X C# client API (Sfs2X.dll): Sfs2X.Logging (the client's own log, to the Unity console).
namespace Sfs2X.Logging
{
	public enum LogLevel { DEBUG = 100, INFO = 200, WARN = 300, ERROR = 400 }

	public class Logger
	{
		public LogLevel LoggingLevel { get; set; } = LogLevel.INFO;
		public bool EnableConsoleTrace { get; set; } = true;
		public void Debug(params string[] messages) { Write(LogLevel.DEBUG, messages); }
		public void Info(params string[] messages) { Write(LogLevel.INFO, messages); }
		public void Warn(params string[] messages) { Write(LogLevel.WARN, messages); }
		public void Error(params string[] messages) { Write(LogLevel.ERROR, messages); }

		private void Write(LogLevel level, string[] messages)
		{
			if (!EnableConsoleTrace || level < LoggingLevel) return;
			var text = "[SFS2X " + level + "] " + string.Join(" ", messages);
			if (level >= LogLevel.ERROR) UnityEngine.Debug.LogError(text);
			else if (level >= LogLevel.WARN) UnityEngine.Debug.LogWarning(text);
			else UnityEngine.Debug.Log(text);
		}
	}
}
