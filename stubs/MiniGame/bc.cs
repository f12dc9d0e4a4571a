// Stand-in for the hot-loaded mini-game (not the real one): the lobby's LoadMG builds this class through the CLRSharp stand-in
// and calls Init(popup, mgName). A plain coin toss: each press of PlayButton tosses and counts; CloseButton closes the popup.
using UnityEngine;
using UnityEngine.UI;

public class bc
{
	int plays, heads;
	readonly System.Random random = new System.Random();

	public void Init(GameObject root, string name)
	{
		var result = root.transform.Find("Result").GetComponent<Text>();
		root.transform.Find("Title").GetComponent<Text>().text = "Mini game " + name;
		result.text = "0/0";
		root.transform.Find("PlayButton").GetComponent<Button>().onClick.AddListener(() =>
		{
			plays++;
			if (random.Next(2) == 0) heads++;
			result.text = heads + "/" + plays;
		});
		root.transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(() => Object.Destroy(root));
	}
}
