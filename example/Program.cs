// The start: does the Unity engine's part for the game's scripts. It builds the scene in code, runs the frames
// and makes the calls that the player's taps and the operating system would make.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ModelData;
using UnityEngine;
using UnityEngine.UI;

public static class Program {

	static GameObject Child(GameObject parent, string name) {
		var child = new GameObject(name);
		child.transform.SetParent(parent.transform);
		return child;
	}

	/// <summary>
	/// The object at the end of that path of names under the Canvas, each found at any depth under the last.
	/// </summary>
	public static GameObject Find(params string[] path) {
		var found = GameObject.Find("Canvas");
		foreach (var name in path)
			found = GameUtils.FindDeepChild(found, name);
		return found;
	}

	/// <summary>
	/// The scene, with the player's data in that folder; its first frame has run.
	/// </summary>
	public static GameObject BuildScene(string dataPath) {
		Engine.Clear();
		Application.persistentDataPath = dataPath;
		var canvas = new GameObject("Canvas");
		var create = Child(canvas, "GiftCreatePanel");
		var recieve = Child(canvas, "GiftRecievePanel");
		foreach (var panel in new[] { create, recieve }) {
			foreach (var name in new[] { "BoxImageTop", "BoxImageBottom", "RibbonImageTop", "RibbonImageBottom" })
				Child(panel, name).AddComponent<Image>();
			Child(panel, "SlimeImage").AddComponent<RawImage>();
		}
		Child(Child(create, "BoxColorPanel"), "BoxColorNextButton").AddComponent<Button>();
		Child(Child(create, "RibbonColorPanel"), "RibbonColorNextButton").AddComponent<Button>();
		Child(create, "GiftSharePanel");
		foreach (var name in new[] { "LoadingPanel", "OpenBoxPanel", "DialogPanel" })
			Child(recieve, name);
		Child(Child(recieve, "LabelBackground"), "SlimeLabel").AddComponent<Text>();
		Child(canvas, "MainUI");
		Child(canvas, "BusyPanel");
		Child(Child(canvas, "NotificationPanel"), "NotificationText").AddComponent<Text>();

		var game = new GameObject("Game");
		Child(game, "SlimeGraphics");
		game.AddComponent<Slimer>();
		var creator = game.AddComponent<GiftCreator>();
		creator.defaultBoxColor = new Color(1, 1, 1);
		creator.defaultRibbonColor = new Color(1, 0.84f, 0);
		game.AddComponent<GiftReciever>();
		Engine.RunFrame();
		return game;
	}

	/// <summary>
	/// Runs frames until done() holds, for at most that many frames and 40 seconds.
	/// </summary>
	public static bool RunFrames(Func<bool> done, int frames = 4000) {
		var clock = Stopwatch.StartNew();
		for (int frame = 0; frame < frames && clock.Elapsed.TotalSeconds < 40; frame++) {
			Engine.RunFrame();
			if (done())
				return true;
			Thread.Sleep(10);
		}
		return false;
	}

	/// <summary>
	/// The player makes a slime of their own with that label and, in the editor with Left Ctrl held, wraps it in
	/// those colours; returns once the share panel shows.
	/// </summary>
	public static GiftCreator MakeGift(string dataPath, string label, Color box, Color ribbon) {
		var game = BuildScene(dataPath);
		var slimer = game.GetComponent<Slimer>();
		slimer.slimeUUID = Guid.NewGuid().ToString();
		slimer.displayLabel = label;
		slimer.InitSlimeAndSave(false, false);
		slimer.OnChangeSlime(slimer.slimeName);

		Application.isEditor = true;
		Input.held.Add(KeyCode.LeftControl);
		var creator = game.GetComponent<GiftCreator>();
		creator.Init();
		creator.OnChangeBoxColor(Swatch("BoxColorPanel", box));
		RunFrames(() => false, 30);
		creator.OnChangeBoxColorNext();
		creator.OnChangeRibbonColor(Swatch("RibbonColorPanel", ribbon));
		RunFrames(() => false, 30);
		creator.OnChangeRibbonColorNext();
		RunFrames(() => Find("GiftCreatePanel", "GiftSharePanel").activeSelf);
		return creator;
	}

	static Image Swatch(string panel, Color color) {
		var swatch = Child(Find("GiftCreatePanel", panel), "Swatch").AddComponent<Image>();
		swatch.color = color;
		return swatch;
	}

	/// <summary>
	/// The operating system hands the link to the game and the player taps open; returns once the gift or a
	/// notification shows.
	/// </summary>
	public static GiftReciever OpenGift(string dataPath, string link) {
		var reciever = BuildScene(dataPath).GetComponent<GiftReciever>();
		reciever.Init(new Uri(link));
		reciever.OnOpenGiftClick();
		RunFrames(() => Find("GiftRecievePanel", "OpenBoxPanel").activeSelf || Find("NotificationPanel").activeSelf);
		return reciever;
	}

	public static (bool, string) CheckGdpr(string url, string publisherId) {
		GDPRValidation.baseUrl = url;
		(bool, string)? result = null;
		GDPRValidation.GSPRStatusCheck(new GameObject("Ads").AddComponent<MonoBehaviour>(), publisherId, (value, error) => result = (value, error));
		RunFrames(() => result != null);
		return result ?? throw new TimeoutException("GDPR check did not call back");
	}

	static Color ParseColor(string rrggbb) {
		return ColorUtility.TryParseHtmlString("#" + rrggbb, out var color) ? color : throw new ArgumentException("Not an RRGGBB colour: " + rrggbb);
	}

	/// <summary>
	/// The notification's text while it shows, else null.
	/// </summary>
	public static string Notification() {
		return Find("NotificationPanel").activeSelf ? Find("NotificationText").GetComponent<Text>().text : null;
	}

	static string Hex(string panel, string image) {
		return ColorUtility.ToHtmlStringRGB(Find(panel, image).GetComponent<Image>().color);
	}

	static int Main(string[] args) {
		switch (args.FirstOrDefault()) {
		case "gift" when args.Length == 5:
			var creator = MakeGift(args[1], args[2], ParseColor(args[3]), ParseColor(args[4]));
			Console.WriteLine("Long gift link: " + creator.CreateLongGiftLink());
			Console.WriteLine("Short link: " + creator.GetComponent<Slimer>().shareText);
			return 0;
		case "open" when args.Length == 3:
			var slimer = OpenGift(args[1], args[2]).GetComponent<Slimer>();
			Console.WriteLine("Notification: " + (Notification() ?? "none"));
			Console.WriteLine("Gift panel: " + (Find("GiftRecievePanel").activeSelf ? "shown" : "hidden") + ", open box: " + (Find("OpenBoxPanel").activeSelf ? "shown" : "hidden"));
			Console.WriteLine("Label: " + Find("SlimeLabel").GetComponent<Text>().text);
			Console.WriteLine("Box colour: " + Hex("GiftRecievePanel", "BoxImageTop") + ", ribbon colour: " + Hex("GiftRecievePanel", "RibbonImageTop"));
			Console.WriteLine("Current slime: " + slimer.slimeName + " \"" + slimer.displayLabel + "\" " + slimer.slimeUUID);
			Console.WriteLine("Saved slimes: " + string.Join(", ", slimer.slimes.Select(slime => slime.name + " " + slime.uuid)));
			return 0;
		case "gdpr" when args.Length == 3:
			var (inEea, error) = CheckGdpr(args[1], args[2]);
			Console.WriteLine("GDPR callback: " + inEea + ", " + (error ?? "no error"));
			return 0;
		case "timers" when args.Length == 1:
			AppTimer.Instance.Start(TimerSection.Play);
			RunFrames(() => false, 30);
			AppTimer.Instance.Start(TimerSection.GiftCreation);
			RunFrames(() => false, 15);
			AppTimer.Instance.StopAll();
			foreach (var section in AppTimer.Instance.GetAnalyticsData())
				Console.WriteLine(section.Key + ": " + section.Value + " s");
			return 0;
		}
		Console.Error.WriteLine("usage: gift <data folder> <label> <box RRGGBB> <ribbon RRGGBB> | open <data folder> <gift link> | gdpr <pubvendors URL> <publisher id> | timers");
		return 2;
	}
}
