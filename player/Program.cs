// The start: does Unity's part for the game (scenes, frame loop, console).
using System;

public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("BC player: engine stand-in ready; the scenes come with the boot job.");
		return 0;
	}
}
