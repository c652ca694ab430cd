/*
 * Confirmation popup view. Initialize fills in the title, message and both button labels and
 * toggles the close button and the graphic. The positive and negative handlers pass the choice on
 * to the ControllerValidate.
 */
using TMPro;
using UnityEngine.UI;

public class ViewValidate : PopupView
{
    public UIButton closeButton;
    public TMP_Text validationTitle;
    public TMP_Text validationText;
    public TMP_Text positiveText;
    public TMP_Text negativeText;
    public Image graphics;

    public void Initialize(string validate_title_key, string validate_key, string positive_key, string negative_key,
        bool disableCloseButton = false, bool useGraphics = true)
    {
        // The parameters named as keys are set as text directly, with no lookup here.
        validationTitle.SetText(validate_title_key);
        validationText.SetText(validate_key);
        positiveText.SetText(positive_key);
        negativeText.SetText(negative_key);

        closeButton.gameObject.SetActive(!disableCloseButton);
        graphics.gameObject.SetActive(useGraphics);
    }

    public void OnPositive()
    {
        controller.As<ControllerValidate>().OnPositive();
    }

    public void OnNegative()
    {
        controller.As<ControllerValidate>().OnNegative();
    }
}
