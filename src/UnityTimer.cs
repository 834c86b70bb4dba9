using UnityEngine;

public class UnityTimer
{
    private float start;
    private float now;
    private float lastDuration;

    public UnityTimer()
    {
        Reset();
    }

    public static UnityTimer Start()
    {
        return new UnityTimer();
    }

    /// <summary>
    /// Resets this timer.
    /// </summary>
    public float Reset()
    {
        // Total is read before start is overwritten, so this returns the length of the run that is
        // ending.
        float total = Total;
        start = now = Time.realtimeSinceStartup;
        lastDuration = 0.0f;
        return total;
    }

    /// <summary>
    /// Reset and return the duration from last time Duration called.
    /// </summary>
    public float Duration
    {
        get
        {
            lastDuration = Time.realtimeSinceStartup - now;
            // Each call advances now by exactly what it measured, so successive calls split time
            // without gaps. With now at 1.0, calls at 2.0 and 3.5 return 1.0 and 1.5.
            now += lastDuration;
            return lastDuration;
        }
    }

    /// <summary>
    /// Inits the duration.
    /// </summary>
    public void InitDuration()
    {
        now = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Return the duration from last duration to now.
    /// </summary>
    public float Last
    {
        get { return lastDuration; }
    }

    /// <summary>
    /// Return duration from timer start to now.
    /// </summary>
    public float Total
    {
        // realtimeSinceStartup ignores Time.timeScale, so pausing the game does not stop this
        // timer.
        get { return Time.realtimeSinceStartup - start; }
    }
}
