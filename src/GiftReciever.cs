/*
 * Opens a received gift link. Init shows the dialog, and the open button runs LoadGiftCR, which
 * parses the link's query and rebuilds the slime into the slimer. It then either switches to an
 * existing copy of that slime or saves the new one and shows the box in the sender's colours. Any
 * parsing failure is reported and cleaned up in a single finally block. OnFinalize, which the
 * slimer also calls, always hides the panel and reports whether the flow was open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GiftReciever : MonoBehaviour {

	Slimer slimer;

	GameObject MainPanel;

	Color boxColor;
	Color ribbonColor;

	bool isActive = false;

	Uri giftUrl;

	void Awake() {
		Transform canvas = GameObject.Find("Canvas").transform;
		MainPanel = GameUtils.FindDeepChild(canvas, "GiftRecievePanel").gameObject;
		MainPanel.SetActive(false);
	}

	void Start() {
		slimer = GetComponent<Slimer>();
		slimer.RegisterActivityFinalization(OnFinalize);
	}

	/// <summary>
	/// Resets the sub-panels so only the dialog shows; the URL is not read until the gift is
	/// opened.
	/// </summary>
	public void Init(Uri url) {
		giftUrl = url;

		GameUtils.FindDeepChild(MainPanel, "LoadingPanel").SetActive(false);
		GameUtils.FindDeepChild(MainPanel, "OpenBoxPanel").SetActive(false);
		GameUtils.FindDeepChild(MainPanel, "DialogPanel").SetActive(true);

		isActive = true;
		MainPanel.SetActive(true);
	}

	public void OnOpenGiftClick() {
		StartCoroutine(LoadGiftCR());
	}

	IEnumerator LoadGiftCR() {
		slimer.DisableMainUI();
		GameUtils.FindDeepChild(MainPanel, "LoadingPanel").SetActive(true);
		// Two frames pass after the loading panel is shown and before the parsing below runs.
		yield return null;
		yield return null;

		var label = string.Empty;
		// error starts non-empty and is cleared only on the success paths, so any exception thrown
		// inside the try leaves it set and the finally block does the cleanup.
		var error = "General Error";

		try {
			var query = GameUtils.GetUriQueryParams(giftUrl);

			//ver
			var ver = SlimeStorage.StrToVer(query["v"]);
			// Links from versions older than 2.1.0 are rejected.
			if (SlimeStorage.VerToNum(ver) < SlimeStorage.VerToNum(2, 1, 0)) {
				error = "Invalid version: " + SlimeStorage.VerToStr(ver);
				throw new ArgumentException(error);
			}

			//label
			label = query["l"];

			//colorBox
			var cb = query["cb"];
			// The sender writes colours without '#', e.g. FF0000, so it is added back here before
			// parsing.
			if (!ColorUtility.TryParseHtmlString("#"+cb, out boxColor)) {
				error = "Unable to parse cb: " + cb;
				throw new ArgumentException(error);
			}

			//colorRibbon
			var cr = query["cr"];
			if (!ColorUtility.TryParseHtmlString("#" + cr, out ribbonColor)) {
				error = "Unable to parse cr: " + cr;
				throw new ArgumentException(error);
			}

			SlimeStorage.CreateSlimeFromBase64Compressed(query["d"], slimer);
			slimer.displayLabel = label;

			if (string.IsNullOrEmpty(slimer.slimeUUID)) {
				error = "Missing slime UUID";
				throw new ArgumentException(error);
			}

			// A gift whose slime already exists on this device is shown instead of being saved a
			// second time.
			if (slimer.SlimeUuidExists(slimer.slimeUUID)) {
				//slime UUID already exists. Just switch to present it
				slimer.InitPlayMode();
				slimer.OnChangeSlime(slimer.GetSlimeUIFromUuid(slimer.slimeUUID).name);
				slimer.ShowNotification("Opening Gift" + (label == string.Empty ? string.Empty : ":\n" + NBidi.NBidi.LogicalToVisual(label)));
				Slimer.AnalyticsEvent("GiftRecieveAgain", new Dictionary<string, object> { });
				OnFinalize();
				error = string.Empty;
				yield break;
			}

			slimer.EnableSlimeGraphics();
			yield return null; //required for imageEnhanced switching to work

			slimer.InitSlimeAndSave(false, false);
			slimer.OnChangeSlime(slimer.slimeName);

			GameUtils.FindDeepChild(MainPanel, "BoxImageTop").GetComponent<Image>().color = boxColor;
			GameUtils.FindDeepChild(MainPanel, "BoxImageBottom").GetComponent<Image>().color = boxColor;
			GameUtils.FindDeepChild(MainPanel, "RibbonImageTop").GetComponent<Image>().color = ribbonColor;
			GameUtils.FindDeepChild(MainPanel, "RibbonImageBottom").GetComponent<Image>().color = ribbonColor;
			GameUtils.FindDeepChild(MainPanel, "SlimeImage").GetComponent<RawImage>().texture = slimer.GetSlimeIconTexture();

			// The label background shows only for a non-empty label.
			GameUtils.FindDeepChild(MainPanel, "LabelBackground").SetActive(label.Length > 0);
			GameUtils.FindDeepChild(MainPanel, "SlimeLabel").GetComponent<Text>().text = NBidi.NBidi.LogicalToVisual(label);

			error = string.Empty;
		} finally {
			// This block also runs on the yield break above and on exceptions, which still leave
			// the coroutine after it finishes.
			if (error != string.Empty) {
				Debug.LogWarning("Error opening gift: " + error);
				slimer.ChangeToSavedSlime();
				slimer.ShowNotification("Unable to open gift" + (label == string.Empty ? string.Empty : ":\n" + NBidi.NBidi.LogicalToVisual(label)));
				Slimer.AnalyticsEvent("GiftRecieveError", new Dictionary<string, object> { { "error", error } });
				OnFinalize();
			}
		}

		if (error != string.Empty) {
			yield break;
		}

		MainPanel.SetActive(true);
		isActive = true;

		yield return StartCoroutine(slimer.WaitForChangeSlime());

		yield return null;//important because whole animation stuff breaks if done immidiatly after creating the slime

		GameUtils.FindDeepChild(MainPanel, "OpenBoxPanel").SetActive(true);
		Slimer.AnalyticsEvent("GiftRecieve", new Dictionary<string, object> { });
	}

	/// <summary>
	/// Cancel reverts the slimer to its previous state, while Close keeps the received slime
	/// selected.
	/// </summary>
	public void OnCancel() {
		OnFinalize();
		slimer.RevertToPreviousState();
	}

	public void OnClose() {
		OnFinalize();
		slimer.OnChangeSlime(slimer.slimeName);
	}

	bool OnFinalize() {
		// The panel is hidden before the check, so it is hidden even when the flow was already
		// closed.
		MainPanel.SetActive(false);
		if (!isActive) {
			return false;
		}
		isActive = false;
		return true;
	}
}
