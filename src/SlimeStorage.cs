/*
 * Keeps each saved slime as a JSON file, its name plus .slime, in Application.persistentDataPath.
 * A saved file can be packed into gzip-compressed Base64 text, and such text can be unpacked into
 * a Slimer's uuid and label without writing a file. The version helpers turn a dotted version into
 * one comparable number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;

/// <summary>
/// A saved slime, kept as JSON in its own file.
/// </summary>
[Serializable]
public class SlimeData {
	public string uuid;
	public string label;
}

/// <summary>
/// The saved slimes: one file each under Application.persistentDataPath, named after the slime.
/// </summary>
public static class SlimeStorage {

	public static readonly int[] currentVersion = { 2, 1, 0 };

	public static string VerToStr(int[] ver) {
		return string.Join(".", ver);
	}

	public static int[] StrToVer(string str) {
		return Array.ConvertAll(str.Split('.'), int.Parse);
	}

	public static int VerToNum(int[] ver) {
		return VerToNum(ver[0], ver[1], ver[2]);
	}

	public static int VerToNum(int major, int minor, int patch) {
		// {2, 1, 0} gives (2 * 1000 + 1) * 1000 + 0 = 2001000; the numbers order like versions
		// only while minor and patch stay below 1000.
		return (major * 1000 + minor) * 1000 + patch;
	}

	static string SlimePath(string slimeName) {
		// Creating the folder here means that every read, write or existence check works even on a
		// fresh data folder.
		return Path.Combine(Directory.CreateDirectory(Application.persistentDataPath).FullName, slimeName + ".slime");
	}

	public static List<string> GetSavedSlimeNames() {
		return Directory.CreateDirectory(Application.persistentDataPath).GetFiles("*.slime")
			.Select(file => Path.GetFileNameWithoutExtension(file.Name)).OrderBy(name => name, StringComparer.Ordinal).ToList();
	}

	public static string NewSlimeName() {
		int number = 1;
		// Takes the lowest free number, so with Slime1 and Slime3 saved it gives Slime2.
		while (File.Exists(SlimePath("Slime" + number)))
			number++;
		return "Slime" + number;
	}

	public static void Save(string slimeName, SlimeData data) {
		File.WriteAllText(SlimePath(slimeName), JsonUtility.ToJson(data));
	}

	public static SlimeData Load(string slimeName) {
		return JsonUtility.FromJson<SlimeData>(File.ReadAllText(SlimePath(slimeName)));
	}

	public static string GetBase64CompressedSlimeData(string slimeName) {
		var compressed = new MemoryStream();
		using (var gzip = new GZipStream(compressed, CompressionMode.Compress))
			gzip.Write(File.ReadAllBytes(SlimePath(slimeName)));
		// The using block closes the gzip stream first, which flushes its last block into the
		// buffer before the buffer is read.
		return Convert.ToBase64String(compressed.ToArray());
	}

	/// <summary>
	/// Makes the data the slimer's current slime, not yet saved; slimeName still names the saved one.
	/// </summary>
	public static void CreateSlimeFromBase64Compressed(string data, Slimer slimer) {
		using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(data)), CompressionMode.Decompress);
		var slime = JsonUtility.FromJson<SlimeData>(new StreamReader(gzip).ReadToEnd());
		slimer.slimeUUID = slime.uuid;
		slimer.displayLabel = slime.label;
	}
}
