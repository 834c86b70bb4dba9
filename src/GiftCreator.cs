/*
 * Walks the local user through wrapping the current slime as a gift. Init opens the panel at the
 * box colour step, and each colour pick animates the preview and unlocks that step's Next button.
 * The ribbon Next builds a link carrying the slime data and both colours and asks Firebase Dynamic
 * Links to shorten it. The short link is passed to the slimer's share flow. isActive records
 * whether the flow is open, so OnFinalize, which the slimer also calls, tears the panel down only
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Firebase.DynamicLinks;

public class GiftCreator : MonoBehaviour {

	public Color defaultBoxColor;
	public Color defaultRibbonColor;

	Slimer slimer;

	GameObject MainPanel;

	[NonSerialized]
	public Color boxColor;
	[NonSerialized]
	public Color ribbonColor;

	bool isActive = false;

	void Awake() {
		Transform canvas = GameObject.Find("Canvas").transform;
		MainPanel = GameUtils.FindDeepChild(canvas, "GiftCreatePanel").gameObject;
		MainPanel.SetActive(false);
		slimer = GetComponent<Slimer>();
	}
	
	void Start () {
		slimer.RegisterActivityFinalization(OnFinalize);
	}

	/// <summary>
	/// True only in the editor while Left Control is held, and then only for a slime whose UI
	/// element is both local and the user's; Init throws otherwise.
	/// </summary>
	public bool IsGiftAvailable() {
		if (!Application.isEditor || !Input.GetKey(KeyCode.LeftControl))
			return false;
		return slimer.uiElement.isLocal && slimer.uiElement.isUser;
	}

	public void Init() {
		if (!IsGiftAvailable())
			throw new ArgumentException("Slime is not gift compatible. isLocal=" + slimer.uiElement.isLocal + ", isUser=" + slimer.uiElement.isUser);
		isActive = true;
		slimer.DisableMainUI();

		MainPanel.SetActive(true);
		GameUtils.FindDeepChild(MainPanel, "SlimeImage").GetComponent<RawImage>().texture = slimer.GetSlimeIconTexture();
		GameUtils.FindDeepChild(MainPanel, "BoxColorPanel").SetActive(true);
		GameUtils.FindDeepChild(MainPanel, "RibbonColorPanel").SetActive(false);
		GameUtils.FindDeepChild(MainPanel, "GiftSharePanel").SetActive(false);
		// Both Next buttons start disabled and are enabled only once a colour is picked, so
		// boxColor and ribbonColor are set before the link is built.
		GameUtils.FindDeepChild(MainPanel, "BoxColorNextButton").GetComponent<Button>().interactable = false;
		GameUtils.FindDeepChild(MainPanel, "RibbonColorNextButton").GetComponent<Button>().interactable = false;
		GameUtils.FindDeepChild(MainPanel, "BoxImageTop").GetComponent<Image>().color = defaultBoxColor;
		GameUtils.FindDeepChild(MainPanel, "BoxImageBottom").GetComponent<Image>().color = defaultBoxColor;
		GameUtils.FindDeepChild(MainPanel, "RibbonImageTop").GetComponent<Image>().color = defaultRibbonColor;
		GameUtils.FindDeepChild(MainPanel, "RibbonImageBottom").GetComponent<Image>().color = defaultRibbonColor;
	}

	public void OnChangeBoxColor(Image image) {
		boxColor = image.color;
		// Alpha is forced to 1 so the preview is opaque; the link keeps only the RGB part anyway.
		boxColor.a = 1;
		StartCoroutine(ChangeColorCR(boxColor, "BoxImage"));
		GameUtils.FindDeepChild(MainPanel, "BoxColorNextButton").GetComponent<Button>().interactable = true;
	}

	public void OnChangeBoxColorNext() {
		GameUtils.FindDeepChild(MainPanel, "BoxColorPanel").SetActive(false);
		GameUtils.FindDeepChild(MainPanel, "RibbonColorPanel").SetActive(true);
	}

	public void OnChangeRibbonColor(Image image) {
		ribbonColor = image.color;
		ribbonColor.a = 1;
		StartCoroutine(ChangeColorCR(ribbonColor, "RibbonImage"));
		GameUtils.FindDeepChild(MainPanel, "RibbonColorNextButton").GetComponent<Button>().interactable = true;
	}

	IEnumerator ChangeColorCR(Color color, string ImageNamePrefix) {
		Image topImg = GameUtils.FindDeepChild(MainPanel, ImageNamePrefix + "Top").GetComponent<Image>();
		Image bottomImg = GameUtils.FindDeepChild(MainPanel, ImageNamePrefix + "Bottom").GetComponent<Image>();

		// The tween starts from whatever the top image shows now, and returns at once if it
		// already shows the target.
		Color startColor = topImg.color;
		if (startColor == color) {
			yield break;
		}

		float startTime = Time.time;
		float duration = 0.35f;
		do {
			// Color.Lerp clamps t to 0..1; with duration 0.35, a frame at 0.175 s gives t = 0.5,
			// halfway between the two colours.
			Color c = Color.Lerp(startColor, color, (Time.time - startTime) / duration);
			topImg.color = c;
			bottomImg.color = c;
			yield return null;
		} while (Time.time < startTime + duration);
		// The last frame of the loop can end with t below 1, so the exact target is set after the
		// loop.
		topImg.color = color;
		bottomImg.color = color;
	}

	public void OnChangeRibbonColorNext() {
		GameUtils.FindDeepChild(MainPanel, "RibbonColorPanel").SetActive(false);
		CreateGiftDynamicLink();
	}

	public void OnCancel() {
		OnFinalize();
	}

	/// <summary>
	/// Returns false and does nothing when the flow is not open, so repeated calls from cancel,
	/// link failure and the slimer's finalization have no further effect.
	/// </summary>
	bool OnFinalize() {
		if (!isActive) {
			return false;
		}
		isActive = false;
		MainPanel.SetActive(false);
		slimer.RevertToPreviousState();
		return true;
	}

	/// <summary>
	/// Colours go in as six hex digits without '#', e.g. pure red becomes FF0000, and the receiver
	/// adds the '#' back. Every value is URI-escaped, and m is always empty.
	/// </summary>
	public string CreateLongGiftLink() {
		var giftData = SlimeStorage.GetBase64CompressedSlimeData(slimer.slimeName);
		return string.Concat(
			"http://ixtetec.com/slime",
			"?v=", SlimeStorage.VerToStr(SlimeStorage.currentVersion),
			"&t=gift",
			"&l=", Uri.EscapeDataString(slimer.displayLabel),
			"&m=", Uri.EscapeDataString(string.Empty),
			"&cb=", Uri.EscapeDataString(ColorUtility.ToHtmlStringRGB(boxColor)),
			"&cr=", Uri.EscapeDataString(ColorUtility.ToHtmlStringRGB(ribbonColor)),
			"&d=", Uri.EscapeDataString(giftData)
		);
	}

	void CreateGiftDynamicLink() {
		var longLinkUrl = CreateLongGiftLink();

		DynamicLinkComponents components =
		   new DynamicLinkComponents(new Uri(longLinkUrl), "ixtetec.page.link") {
			   IOSParameters = new IOSParameters("com.ixtetec.slime"),
			   AndroidParameters = new AndroidParameters("com.ixtetec.slime"),
			   SocialMetaTagParameters =
			   new SocialMetaTagParameters {
				   Title = "Super Slime Simulator",
				   Description = "Click here to see my slime gift!",
				   ImageUrl = new Uri("http://ixtetec.com/slime/logo2.png")
			   },
		   };
		Debug.Log(">>>>>>>>>>>>> final: " + components.LongDynamicLink.AbsoluteUri.Length + " > " + components.LongDynamicLink);

		// Unguessable asks for a long random path in the short link rather than the shortest one
		// available.
		DynamicLinkOptions options = new DynamicLinkOptions {
			PathLength = DynamicLinkPathLength.Unguessable,
	   };

		slimer.BusyPanelShow();
		// The busy panel is shown before the request and hidden first thing in the callback,
		// whatever the outcome.
		DynamicLinks.GetShortLinkAsync(components, options)
			.ContinueWith(task => {
				slimer.BusyPanelHide();

				if (task.IsCanceled) {
					Debug.LogError("GetShortLinkAsync was canceled.");
					OnFinalize();
					return;
				}

				// A fault tells the user before closing the flow, while cancellation above closes
				// it silently.
				if (task.IsFaulted) {
					Debug.LogError("GetShortLinkAsync encountered an error: " + task.Exception);
					slimer.ShowNotification("Unable to send gift. Please try again later.");
					OnFinalize();
					return;
				}

				// Short Link has been created.
				ShortDynamicLink shortDynamicLink = task.Result;
				Debug.LogFormat("Generated short link {0}", shortDynamicLink.Url);

				// On success isActive stays true, so the share panel remains until OnCancel or the
				// slimer's finalization closes it.
				slimer.InitShare("", "ShareGift", shortDynamicLink.Url.OriginalString);

				GameUtils.FindDeepChild(MainPanel, "GiftSharePanel").SetActive(true);

				var warnings = new List<string>(shortDynamicLink.Warnings);
				if (warnings.Count > 0) {
					Debug.LogWarning("Received warnings from GetShortLinkAsync: " + GameUtils.StringifyList(warnings));
				}
			});
	}
}
