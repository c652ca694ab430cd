/*
 * Shows a countdown to a Unix-millisecond timestamp in a TextMeshPro label and redraws only when
 * the whole-second value changes. Initialize stores the target and draws once. That first draw
 * sets lastSeconds, and Update refreshes only after that. The text is zero-padded
 * hours:minutes:seconds, TimeUtility's compact form, or its unit form capped at maxCount parts.
 * When the count reaches zero and EventToCall is assigned, the target is cleared to -1, which
 * stops further refreshes, and the event fires once.
 */
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SimpleUITimer : MonoBehaviour
{
    
    int lastSeconds = -1;
    string lastTest = "";

    public TextMeshProUGUI refreshTime;

    /// <summary>
    /// Target time in milliseconds since the Unix epoch, matching what TimeUtility.SecondsUntil
    /// compares against; -1 means no countdown.
    /// </summary>
    private long timestamp_saved;
    
    public bool InvokeEventOnZero;
    public bool noW;

    public int maxCount = 2;
    
    public bool compactTimeFormat;
    
    int seconds_saved;

    public bool useFuturisticTimer;
    const string template = "{0:00}:{1:00}:{2:00}";
    
    public UnityEngine.Events.UnityEvent EventToCall;

    private void Awake()
    {
        if (refreshTime == null)
            refreshTime = GetComponent<TextMeshProUGUI>();
    }

    public void Reset()
    {
        // Setting both markers to -1 makes Update return early until Initialize is called again.
        lastSeconds = -1;
        timestamp_saved = -1;
    }

    public void Initialize(long timestamp)
    {
        lastSeconds = -1;
        timestamp_saved = timestamp;
        Refresh();
    }

    void Update()
    {
        if(timestamp_saved == -1 || lastSeconds == -1)
            return;

        Refresh();
    }

    private void Refresh()
    {
        if (timestamp_saved == -1)
            return;

        int seconds = (int) TimeUtility.SecondsUntil(timestamp_saved);
        
        if(seconds >= 0 && this.lastSeconds != seconds)
        {
            if (useFuturisticTimer)
            {
                // Hours are not wrapped at 24, so 90000 s shows as 25:00:00, and 3725 s shows as
                // 01:02:05.
                var hours = Mathf.FloorToInt(seconds / 3600f);
                var minutes = Mathf.FloorToInt((seconds % 3600) / 60f);
                var secs = Mathf.FloorToInt(seconds % 60);
                refreshTime.text = string.Format(template, hours, minutes, secs);
            }
            else if(compactTimeFormat)
                refreshTime.SetText(TimeUtility.SecondsToReadableTimeCompact(seconds));
            else
                refreshTime.SetText(TimeUtility.SecondsToReadableTime(seconds, maxCount));
            
            lastSeconds = seconds;

            if (lastSeconds == 0 && EventToCall != null)
            {
                // The target is cleared before invoking so a listener that calls Initialize again
                // keeps its new timestamp.
                timestamp_saved = -1;
                EventToCall.Invoke();
            }

        }
    }
    
    private long _lastUpdateTimestamp = -1;
}
