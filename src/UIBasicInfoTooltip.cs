/*
 * Tooltip with a single text field. Each time it is enabled, it waits for the end of the frame and
 * toggles its vertical layout group off and on so the layout is recomputed for the new text.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBasicInfoTooltip : UITooltip
{
    public TMP_Text mainText;
    public VerticalLayoutGroup group;
    
    public UIBasicInfoTooltip Initialize(string text)
    {
        mainText.SetText(text);
        return this;
    }
    
    private void OnEnable()
    {
        StartCoroutine(Refresh());
    }

    private IEnumerator Refresh()
    {
        yield return new WaitForEndOfFrame();
        group.enabled = false;
        group.enabled = true;

    }
}
