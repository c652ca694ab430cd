/*
 * Each time the popup is enabled, it waits until the frame ends, then toggles the layout group to
 * rebuild it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ViewPvpInfo : PopupView {
    public VerticalLayoutGroup group;

    private void OnEnable() {
        StartCoroutine(Refresh());
    }

    private IEnumerator Refresh() {
        yield return new WaitForEndOfFrame();

        // Turning the group off and on marks its layout for recalculation.
        group.enabled = false;
        group.enabled = true;
    }
}
