/*
 * Popup controller that hands character-info setup straight to its view, passing the metadata,
 * open mode, user, switchability and selection callback unchanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class ControllerCharacterInfo : PopupController
{
    public ViewCharacterInfo CharacterInfoView => view.As<ViewCharacterInfo>();
    /// <summary>
    /// The defaults open the view with options, no user, no switching and no selection callback.
    /// </summary>
    public void Initialize(CreatureMetadata meta, UICharacter.OpenType openType = UICharacter.OpenType.ViewWithOptions, UserMetadata user = null, bool switchable = false, System.Action<int> selectionChanged = null)
    {
        CharacterInfoView.Initialize(meta, openType,user, switchable, selectionChanged);
    }
}
