/*
 * Tracks screen orientation in a persistent singleton. Each frame it compares Screen.orientation
 * with a static stored value and raises the static OnOrientationChanged event on a mismatch.
 * QuickChangeForEditor sets the value and raises the event directly. Static helpers also report
 * notch and reversed-notch states from the safe area and the orientation.
 */
using UnityEngine;

/// <summary>
// Purpose:  Allows scripts to subscribe to the device orientation for easy UI rotation based on orientation
/// </summary>

public class DeviceOrientation : MonoBehaviour
{
    public static bool FakeNotchPhone = false;

    public static DeviceOrientation instance;

    public delegate void OrientationChanged();
    public static event OrientationChanged OnOrientationChanged;

    static ScreenOrientation _currentOrientation = ScreenOrientation.LandscapeLeft;

    public static bool IsNotchPhone
	{
        get
		{
            // A screen counts as notched when its safe area differs from the full screen in width
            // or height.
            return !(Screen.safeArea.width == Screen.width && Screen.safeArea.height == Screen.height);
		}
	}

    public static bool IsReversedNotch
	{
        get
		{
            // LandscapeRight is treated as the reversed notch side.
            return Screen.orientation == ScreenOrientation.LandscapeRight;
		}
	}

    private void Awake() {
        // Any later copy destroys itself, so only the first instance survives scene loads.
        if (instance) {
            Destroy(gameObject);
        } else {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        
        // Starting from LandscapeLeft means the first Update raises the event if the device is in
        // any other orientation.
        CurrentOrientation = ScreenOrientation.LandscapeLeft;
    }

    void Update() {
        if (Screen.orientation != CurrentOrientation) {
            CurrentOrientation = Screen.orientation;

            // The null check covers the case where nothing has subscribed yet.
            if (OnOrientationChanged != null) {
                OnOrientationChanged();
            }
        }
    }

    public static void QuickChangeForEditor(ScreenOrientation orientation) {
        CurrentOrientation = orientation;

        if (OnOrientationChanged != null) {
            OnOrientationChanged();
        }
    }

    public static ScreenOrientation CurrentOrientation {
        get {
            return _currentOrientation;
        }
        set {
            _currentOrientation = value;
        }
    }
}
