// The start: plays Unity's part. Registers the scenes, loads "Title" and steps frames until
// Application.Quit or the frame count given on the command line.
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 900;

		RegisterScenes();
		StandIn.LoadScene("Title");
		while (!StandIn.QuitRequested && Time.frameCount < frames)
		{
			StandIn.Step();
		}
		Debug.Log((StandIn.QuitRequested ? "Quit" : "Stopped") + " after frame " + Time.frameCount);
		return 0;
	}

	// The scenes of the game: each a name and the types of its root objects.
	public static void RegisterScenes()
	{
		StandIn.RegisterScene("Title", "UISplash", "UITitle");
		StandIn.RegisterScene("Map", "GSMap");
		StandIn.RegisterScene("BubbleShoot", "GSBubbleShoot");
		StandIn.RegisterScene("SevenStars", "GSDungeon", "UISevenStars");
	}
}
