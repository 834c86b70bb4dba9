/*
 * Lazily created shared instance that accumulates time for every TimerSection value. Start stops
 * all running timers before starting one, so at most one section is timed at once; StopAll folds
 * running time into the totals, GetAnalyticsData reports totals keyed by section name, and
 * ResetAll zeroes them.
 */
using System;
using System.Collections.Generic;
using ModelData;
using UnityEngine;

class AppTimerData {
  public float total;
  public UnityTimer timer;
  public AppTimerData() {
    timer = null;
    total = 0;
  }
}

public class AppTimer {

  private static AppTimer instance;
  Dictionary<TimerSection, AppTimerData> timers;
  
  public AppTimer () {
    timers = new Dictionary<TimerSection, AppTimerData>();
    // Each enum value gets an entry up front, so the indexer in Start and the loops never meet a
    // missing key.
    foreach (TimerSection sec in Enum.GetValues(typeof(TimerSection))) {
      timers[sec] = new AppTimerData();
    }      
  }

  public static AppTimer Instance {
    get {
      if (instance == null) {
        instance = new AppTimer();
      }
      return instance;
    }
  }

  public Dictionary<string, object> GetAnalyticsData () {
    Dictionary<string, object> data = new Dictionary<string, object>();
    foreach (var sec in timers.Keys) {
      var t = timers[sec];
      // A running timer stays attached here; only the value returned by Reset is added to the
      // total.
      t.total += t.timer == null ? 0 : t.timer.Reset();
      data[sec.ToString()] = t.total;
    }        
    return data;
  }

  public void ResetAll () {
    foreach (var t in timers.Values) {
      t.total = 0;
      if (t.timer != null) t.timer.Reset();
    } 
  }

  public void StopAll () {
    foreach (var t in timers.Values) {
      if (t.timer != null) {
        t.total += t.timer.Total;
        t.timer = null;
      }
    } 
  }

  public void Start (TimerSection sec) {
    StopAll ();
    timers[sec].timer = UnityTimer.Start();
  }
}
