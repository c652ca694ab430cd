/*
 * Calls Back on the nearest PopupView on this object or its parents.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupBackground : MonoBehaviour
{
    public void PopupBackHack()
    {
        GetComponentInParent<PopupView>().Back();
    }
}
