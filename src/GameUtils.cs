using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameUtils {

	/// <summary>
	/// The descendant of that name at any depth, inactive ones too, or null.
	/// </summary>
	public static Transform FindDeepChild(Transform parent, string name) {
		foreach (Transform child in parent) {
			if (child.name == name)
				return child;
			var found = FindDeepChild(child, name);
			if (found != null)
				return found;
		}
		return null;
	}

	public static GameObject FindDeepChild(GameObject parent, string name) {
		return FindDeepChild(parent.transform, name)?.gameObject;
	}

	public static string StringifyList(List<string> list) {
		return string.Join(", ", list);
	}

	/// <summary>
	/// The query's keys and values, unescaped.
	/// </summary>
	public static Dictionary<string, string> GetUriQueryParams(Uri uri) {
		var query = new Dictionary<string, string>();
		foreach (var pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)) {
			var keyValue = pair.Split('=', 2);
			query[Uri.UnescapeDataString(keyValue[0])] = keyValue.Length > 1 ? Uri.UnescapeDataString(keyValue[1]) : string.Empty;
		}
		return query;
	}
}
