/*
 * Turns a UI Slider into a hue picker. Awake builds a one-row texture from the colour stops, shows
 * it as the Background sprite and hides the fill. Each value change stores the hue and tints the
 * handle with that fully saturated, full-brightness colour. AddListener and SetValue use the
 * slider that Awake finds, so they must be called after Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorSlider : MonoBehaviour
{
    private float Hue { get; set; }
    private float Saturation { get; set; }
    private float Value { get; set; }
    private Slider _slider;
    private Image _handle;

    /// <summary>
    /// Seven stops run from red through yellow, green, cyan, blue and magenta and back to red, so
    /// both ends of the slider show red, as hue 0 and 1 do.
    /// </summary>
    private Color[] colors = new Color[]
    {
        new Color(1f, 0f, 0f),
        new Color(1f, 1f, 0f),
        new Color(0f, 1f, 0f),
        new Color(0f, 1f, 1f),
        new Color(0f, 0f, 1f),
        new Color(1f, 0f, 1f),
        new Color(1f, 0f, 0f),
    };

    private void Awake()
    {
        _slider = transform.GetComponent<Slider>();
        _slider.onValueChanged.AddListener(OnColorSliderValueChanged);

        _handle = _slider.handleRect.GetComponent<Image>();
        _handle.color = Color.red;

        Texture2D colorTexture = new Texture2D(colors.Length, 1);

        colorTexture.SetPixels(colors);
        colorTexture.Apply();

        _slider.transform.Find("Background").GetComponent<Image>().sprite =
            Sprite.Create(
                colorTexture,
                new Rect(Vector2.zero, new Vector2(colors.Length, 1f)),
                Vector2.one * 0.5f
            );

        _slider.fillRect.GetComponent<Image>().enabled = false;
    }

    private void OnColorSliderValueChanged(float value)
    {
        Hue = value;
        // HSVToRGB takes hue in 0..1, so the slider's range has to stay 0..1 for the handle colour
        // to match the strip.
        _handle.color = Color.HSVToRGB(value, 1f, 1f);
    }
    
    public void AddListener(UnityEngine.Events.UnityAction<float> action)
    {
        _slider.onValueChanged.AddListener(action);
    }

    public void SetValue(float v)
    {
        _slider.value = v;
    }
}
