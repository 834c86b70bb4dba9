/*
 * Asks the ad service config endpoint whether a request counts as in the EEA or unknown, and
 * passes the answer to a callback. GSPRStatusCheck runs the request as a coroutine on the given
 * MonoBehaviour, so that object must stay active. The callback gets (flag, null) on success and
 * (false, message) on network, HTTP or parse failure.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public static class GDPRValidation
{
    public static string baseUrl = "https://adservice.google.com/getconfig/pubvendors";
    private static string platform = "android";
    
    private static IEnumerator AdMobGDPRRequest(string publisherId, Action<bool, string> _callback)
    {
        // platform and publisherId are appended as given, without URL encoding.
        string adMobFullUrl = baseUrl + "?es=2&plat=" + platform + "&v=1.0.5&pubs=" + publisherId;

        using UnityWebRequest uwr = UnityWebRequest.Get(adMobFullUrl);
        uwr.timeout = 30; //This is needed because adservice takes a long time to load first time

        // Suspends the coroutine until a response arrives or the request times out.
        yield return uwr.SendWebRequest();

        try
        {

            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.Log("GDPR Error While Sending: " + uwr.error);
                _callback(false, uwr.error);
            }
            else
            {
                Debug.Log("GDPR Received: " + uwr.downloadHandler.text);
                var data = JsonUtility.FromJson<GDPRResponse>(uwr.downloadHandler.text);
                _callback(data.is_request_in_eea_or_unknown, null);
            }
        }
        catch (Exception e)
        {
            // Also catches exceptions thrown by the callback itself, so the callback then runs a
            // second time with false.
            _callback(false, e.Message);
        }
    }
    public static void GSPRStatusCheck(MonoBehaviour monoBehavior, string publisherId, Action<bool, string> _callback)
    {
        monoBehavior.StartCoroutine(AdMobGDPRRequest(publisherId, _callback));
    }
}
[Serializable]
public class GDPRResponse
{
    /// <summary>
    /// JsonUtility fills this only from a JSON key with exactly this name; if the key is missing,
    /// it stays false.
    /// </summary>
    public bool is_request_in_eea_or_unknown;
}
