/*
 * Keeps one instance alive across scene loads and destroys any later copies. Each frame it raises
 * the static OrientationChanged event when Screen.orientation differs from the last value seen.
 * The nullable field starts empty, so the event also fires on the first frame.
 */
using UnityEngine;

public class UIOD : MonoBehaviour
{
    public static UIOD Instance;

    private void Awake()
    {
        if (Instance == null)
        {
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public delegate void OrientationChangeEvent(ScreenOrientation orientation);

    private ScreenOrientation? lastOrientation;

    public static OrientationChangeEvent OrientationChanged;

    void Update()
    {
        if (lastOrientation != Screen.orientation)
        {
            OrientationChanged?.Invoke(Screen.orientation);
            lastOrientation = Screen.orientation;
        }
    }
}
