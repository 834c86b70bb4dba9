using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A slime's element in the slime list; its name is the saved slime's name.
/// </summary>
public class SlimeUIElement {
	public string name;
	public string uuid;
	// Saved on this device, and the player's own rather than one that comes with the game.
	public bool isLocal;
	public bool isUser;
}

/// <summary>
/// The game's main controller: the current slime, the saved slimes, the main UI and the activities on top of it.
/// </summary>
public class Slimer : MonoBehaviour {

	public string slimeName;
	public string slimeUUID;
	public string displayLabel;
	public SlimeUIElement uiElement;
	public List<SlimeUIElement> slimes;
	/// <summary>
	/// What the device's share sheet would be handed.
	/// </summary>
	public string shareText;

	GameObject mainUI;
	GameObject busyPanel;
	GameObject notificationPanel;
	GameObject slimeGraphics;
	string previousSlimeName;
	Coroutine changeSlime;
	List<Func<bool>> activityFinalizations = new List<Func<bool>>();

	void Awake() {
		Transform canvas = GameObject.Find("Canvas").transform;
		mainUI = GameUtils.FindDeepChild(canvas, "MainUI").gameObject;
		busyPanel = GameUtils.FindDeepChild(canvas, "BusyPanel").gameObject;
		notificationPanel = GameUtils.FindDeepChild(canvas, "NotificationPanel").gameObject;
		slimeGraphics = GameUtils.FindDeepChild(transform, "SlimeGraphics").gameObject;
		busyPanel.SetActive(false);
		notificationPanel.SetActive(false);
		slimeGraphics.SetActive(false);
		LoadSlimeList();
	}

	void Start() {
		if (slimes.Count > 0)
			OnChangeSlime(slimes[0].name);
	}

	void LoadSlimeList() {
		slimes = SlimeStorage.GetSavedSlimeNames()
			.Select(name => new SlimeUIElement { name = name, uuid = SlimeStorage.Load(name).uuid, isLocal = true, isUser = true }).ToList();
	}

	public SlimeUIElement GetSlimeUIFromUuid(string uuid) {
		return slimes.Find(slime => slime.uuid == uuid);
	}

	public bool SlimeUuidExists(string uuid) {
		return GetSlimeUIFromUuid(uuid) != null;
	}

	/// <summary>
	/// Makes the saved slime of that name the current one (none for a null name) and shows it in play mode.
	/// </summary>
	public void OnChangeSlime(string name) {
		// A slime chosen in play mode is the state that an activity's cancel returns to.
		if (mainUI.activeSelf)
			previousSlimeName = name;
		var data = name == null ? new SlimeData() : SlimeStorage.Load(name);
		slimeName = name;
		slimeUUID = data.uuid;
		displayLabel = data.label;
		uiElement = slimes.Find(slime => slime.name == name);
		InitPlayMode();
		slimeGraphics.SetActive(false);
		changeSlime = StartCoroutine(ShowSlimeCR());
	}

	IEnumerator ShowSlimeCR() {
		// The graphics are rebuilt for the new slime in the next frame.
		yield return null;
		EnableSlimeGraphics();
	}

	public IEnumerator WaitForChangeSlime() {
		yield return changeSlime;
	}

	/// <summary>
	/// Goes back to the saved slime named slimeName, dropping what was not saved.
	/// </summary>
	public void ChangeToSavedSlime() {
		OnChangeSlime(slimeName);
	}

	/// <summary>
	/// Saves the current slime, under its own name when overwrite is set and under a new one otherwise.
	/// </summary>
	public void InitSlimeAndSave(bool overwrite, bool notify) {
		if (!overwrite)
			slimeName = SlimeStorage.NewSlimeName();
		SlimeStorage.Save(slimeName, new SlimeData { uuid = slimeUUID, label = displayLabel });
		LoadSlimeList();
		if (notify)
			ShowNotification("Slime saved");
	}

	public void EnableSlimeGraphics() {
		slimeGraphics.SetActive(true);
	}

	/// <summary>
	/// The slime is not rendered here: its icon is a blank image.
	/// </summary>
	public Texture2D GetSlimeIconTexture() {
		return new Texture2D(256, 256);
	}

	public void DisableMainUI() {
		previousSlimeName = slimeName;
		mainUI.SetActive(false);
	}

	public void RevertToPreviousState() {
		OnChangeSlime(previousSlimeName);
	}

	/// <summary>
	/// Ends the open activity through the registered finalizations and shows the main UI.
	/// </summary>
	public void InitPlayMode() {
		foreach (var finalize in activityFinalizations)
			finalize();
		mainUI.SetActive(true);
	}

	public void RegisterActivityFinalization(Func<bool> finalize) {
		activityFinalizations.Add(finalize);
	}

	public void BusyPanelShow() {
		busyPanel.SetActive(true);
	}

	public void BusyPanelHide() {
		busyPanel.SetActive(false);
	}

	public void ShowNotification(string text) {
		Debug.Log("Notification: " + text);
		GameUtils.FindDeepChild(notificationPanel, "NotificationText").GetComponent<Text>().text = text;
		notificationPanel.SetActive(true);
	}

	/// <summary>
	/// The device's share sheet is not rebuilt: the text is kept in shareText and logged.
	/// </summary>
	public void InitShare(string subject, string name, string text) {
		shareText = text;
		Debug.Log("Share \"" + subject + "\": " + text);
		AnalyticsEvent(name, new Dictionary<string, object> { { "subject", subject } });
	}

	/// <summary>
	/// The analytics service is not rebuilt: the event and its values go to the log.
	/// </summary>
	public static void AnalyticsEvent(string name, Dictionary<string, object> data) {
		Debug.Log("Analytics " + name + ": " + string.Join(", ", data.Select(pair => pair.Key + "=" + pair.Value)));
	}
}
