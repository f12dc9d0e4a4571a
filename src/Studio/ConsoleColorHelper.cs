/*
 * Wraps text in a green rich-text tag; for example, "ok" becomes "<color=green>ok</color>".
 */
namespace Studio
{
	public static class ConsoleColorHelper
	{
		public static string Green(string message)
		{
			return "<color=green>" + message + "</color>";
		}
	}
}
