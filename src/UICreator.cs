/*
 * Runs the creature naming and evolution screen. One of the two Init methods stores the creature
 * data and mode and plays a sound and background music. The name input is mirrored into the label,
 * and ReturnHome stores a new creature's name before loading the Main scene.
 */
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UICreator : UIManager
{
    public static UICreator Instance { get; private set; }

    public Image background;
    public UICharacter character;
    public TMP_Text typeTitle;
    public TMP_Text name;
    public TMP_InputField input;

    CreatureMetadata _data;
    bool _isNewCharacter;

    public AudioData Create;
    public AudioData Evolve;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Create mode keeps the name input visible and makes ReturnHome require a name.
    /// </summary>
    public void InitForCreate(CreatureMetadata data)
    {
        _data = data;
        _isNewCharacter = true;
        Create.Play();
        GameManager.Audio.PlayBackgroundMusic(BackgroundMusicType.CharacterBackground);
    }

    /// <summary>
    /// Evolve mode hides the input, so the creature keeps its existing name, and takes the
    /// background from the creature's type data.
    /// </summary>
    public void InitForEvolve(CreatureMetadata data)
    {
        _data = data;
        background.sprite = data.CharacterTypeData.iconBackground;
        typeTitle.text = "Zee evolved!";
        _isNewCharacter = false;
        input.gameObject.SetActive(false);
        Evolve.Play();
        GameManager.Audio.PlayBackgroundMusic(BackgroundMusicType.CharacterBackground);
    }

    /// <summary>
    /// Copies the input text into the name label on each change.
    /// </summary>
    public void NameInputChange()
    {
        name.text = input.text;
    }

    /// <summary>
    /// Evolve mode skips the name check and the storing step and loads the Main scene at once.
    /// </summary>
    public void ReturnHome()
    {
        if (_isNewCharacter)
        {
            // A new creature cannot leave without a name; it is added once.
            if (string.IsNullOrEmpty(input.text))
            {
                GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("need_to_input_name"),
                    SystemMessages.MessageType.error);
                return;
            }
            _data.name = input.text;
            if (!GameManager.Data.Creatures.Contains(_data)) GameManager.Data.Creatures.Add(_data);
        }

        GameManager.LoadScene("Main");
    }
}
