using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ModelData;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One class, so the tests run one at a time: the engine stand-in is static.
public class JobTests {
	static readonly Color Red = new Color(1, 0, 0), Blue = new Color(0, 0, 1);

	/// <summary>
	/// A fresh temporary folder for each game keeps each player's saved slimes apart from other
	/// tests and runs.
	/// </summary>
	static string NewFolder() => Directory.CreateTempSubdirectory().FullName;
	static Color ColorOf(string panel, string image) => Program.Find(panel, image).GetComponent<Image>().color;

	[Fact]
	public void GiftLinkCarriesPickedColoursAndLabelAndIsShortenedUnguessably() {
		var creator = Program.MakeGift(NewFolder(), "Gooey", Red, Blue);
		var link = creator.CreateLongGiftLink();
		Assert.Contains("&l=Gooey&", link);
		// The link carries the label as l and the picked colours as uppercase RRGGBB hex in cb and
		// cr.
		Assert.Contains("&cb=FF0000&cr=0000FF&", link);
		Assert.Equal((Red, Blue), (ColorOf("GiftCreatePanel", "BoxImageBottom"), ColorOf("GiftCreatePanel", "RibbonImageTop")));
		var shortLink = new Uri(creator.GetComponent<Slimer>().shareText);
		// 18 is the leading slash plus the 17 characters that the Dynamic Links stub uses for an
		// Unguessable path.
		Assert.Equal(("ixtetec.page.link", 18), (shortLink.Host, shortLink.AbsolutePath.Length));
	}

	[Fact]
	public void CancelShowsMainUIAgainAndInitThrowsWhereTheSlimeIsNotGiftCompatible() {
		var creator = Program.MakeGift(NewFolder(), "Gooey", Red, Blue);
		creator.OnCancel();
		Assert.False(Program.Find("GiftCreatePanel").activeSelf);
		Assert.True(Program.Find("MainUI").activeSelf);
		// With Left Ctrl released, Init throws ArgumentException for this slime.
		Input.held.Clear();
		Assert.Throws<ArgumentException>(() => creator.Init());
	}

	[Fact]
	public void GiftOpensInAnotherPlayersFolderOnceThenShowsTheOwnedSlime() {
		// The label ends in three Hebrew letters, which the receiver shows reversed, in their
		// visual order.
		var creator = Program.MakeGift(NewFolder(), "abc \u05d0\u05d1\u05d2", Red, Blue);
		var uuid = creator.GetComponent<Slimer>().slimeUUID;
		var friend = NewFolder();
		var reciever = Program.OpenGift(friend, creator.CreateLongGiftLink());
		Assert.True(Program.Find("GiftRecievePanel", "OpenBoxPanel").activeSelf);
		Assert.Equal("abc \u05d2\u05d1\u05d0", Program.Find("SlimeLabel").GetComponent<Text>().text);
		Assert.Equal((Red, Blue), (ColorOf("GiftRecievePanel", "BoxImageTop"), ColorOf("GiftRecievePanel", "RibbonImageBottom")));
		reciever.OnClose();
		Assert.False(Program.Find("GiftRecievePanel").activeSelf);
		Assert.Equal(uuid, reciever.GetComponent<Slimer>().slimeUUID);

		var slimer = Program.OpenGift(friend, creator.CreateLongGiftLink()).GetComponent<Slimer>();
		// Opening the same gift a second time in that folder only shows a notification, and the
		// folder still holds a single slime with the gift's uuid.
		Assert.StartsWith("Opening Gift", Program.Notification());
		Assert.Equal(uuid, Assert.Single(slimer.slimes).uuid);
	}

	[Fact]
	public void BadLinkOrCancelKeepsTheSavedSlime() {
		var folder = NewFolder();
		var creator = Program.MakeGift(folder, "Mine", Red, Blue);
		var slimer = creator.GetComponent<Slimer>();
		var uuid = slimer.slimeUUID;
		var link = creator.CreateLongGiftLink();
		// A second saved slime with no uuid gives a link without one.
		slimer.slimeUUID = null;
		slimer.InitSlimeAndSave(false, false);
		var noUuid = creator.CreateLongGiftLink();
		// An older version, a colour that is not hex and a missing uuid are each refused alike,
		// leaving the current slime and both saved slimes unchanged.
		foreach (var bad in new[] { link.Replace("v=2.1.0", "v=2.0.9"), link.Replace("cb=FF0000", "cb=FF00GG"), noUuid }) {
			slimer = Program.OpenGift(folder, bad).GetComponent<Slimer>();
			Assert.StartsWith("Unable to open gift", Program.Notification());
			Assert.Equal(uuid, slimer.slimeUUID);
			Assert.Equal(2, slimer.slimes.Count);
		}
		var reciever = Program.BuildScene(folder).GetComponent<GiftReciever>();
		reciever.Init(new Uri(link));
		reciever.OnCancel();
		Assert.False(Program.Find("GiftRecievePanel").activeSelf);
		Assert.Equal(uuid, reciever.GetComponent<Slimer>().slimeUUID);
	}

	static (bool, string) Gdpr(int status, string body) {
		// Port 0 lets the system choose a free port; the listener is stopped so that HttpListener
		// can take that port.
		var free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		var url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
		free.Stop();
		using var server = new HttpListener();
		server.Prefixes.Add(url);
		server.Start();
		// Answers just the first request, with the given status and body.
		server.GetContextAsync().ContinueWith(request => {
			request.Result.Response.StatusCode = status;
			request.Result.Response.Close(Encoding.UTF8.GetBytes(body), false);
		});
		return Program.CheckGdpr(url + "getconfig/pubvendors", "pub-1");
	}

	[Fact]
	public void GdprCheckReadsTheFlagAndReportsErrors() {
		Assert.Equal((true, null), Gdpr(200, "{\"is_request_in_eea_or_unknown\":true}"));
		// A 404 gives false, with the status in the error, even though the body holds true.
		var (value, error) = Gdpr(404, "{\"is_request_in_eea_or_unknown\":true}");
		Assert.False(value);
		Assert.Contains("404", error);
		(value, error) = Gdpr(200, "<html>");
		Assert.False(value);
		Assert.NotNull(error);
	}

	[Fact]
	public void AppTimerBanksTheSectionLeftAndResets() {
		var timers = new AppTimer();
		timers.Start(TimerSection.Play);
		Thread.Sleep(30);
		timers.Start(TimerSection.GiftCreation);
		var play = (float)timers.GetAnalyticsData()["Play"];
		Thread.Sleep(30);
		var data = timers.GetAnalyticsData();
		Assert.True(play >= 0.03f && (float)data["GiftCreation"] >= 0.03f);
		// Play stopped when GiftCreation started, so its time does not grow; a section that was
		// never started stays at 0.
		Assert.Equal(play, data["Play"]);
		Assert.Equal(0f, data["GiftReceiving"]);
		timers.ResetAll();
		Assert.Equal(0f, timers.GetAnalyticsData()["Play"]);
	}

	[Fact]
	public void UnityTimerDurationSplitsTimeWithoutGaps() {
		var timer = UnityTimer.Start();
		Thread.Sleep(20);
		var first = timer.Duration;
		Assert.Equal(first, timer.Last);
		Thread.Sleep(20);
		var second = timer.Duration;
		Thread.Sleep(5);
		Assert.True(first >= 0.02f && second >= 0.02f && first + second <= timer.Total);
		// Reset gives back at least all the time so far and starts the total again from zero.
		Assert.True(timer.Reset() >= first + second && timer.Total < first);
	}

	[Fact]
	public void AddConstraintAddsToThePointsList() {
		var point = new VectorData(false);
		point.AddConstraint(3, 1.5f, 0.5f);
		var constraint = Assert.Single(point.constraints);
		Assert.Equal((3, 1.5f, 0.5f), (constraint.i, constraint.restDistance, constraint.strength));
	}
}
