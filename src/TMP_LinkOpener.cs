/*
 * Opens the target of a TextMeshPro link when a world click lands on it. Link IDs follow the
 * formats written by GameTextUtility. A user_info link opens a user profile popup, and an
 * application_open link opens its URL through Application.OpenURL. The click handler is attached
 * only while the component is enabled.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;

/// <summary>
/// Attach this class to handle opening URLs using TextMeshPro's link feature.
/// </summary>
[RequireComponent(typeof(TMP_Text))]
public class TMP_LinkOpener: MonoBehaviour
{
    private TMP_Text text;

    // Awake is called when the script is being loaded.
    void Awake()
    {
        text = GetComponent<TMP_Text>();
    }
    
    private void OnEnable()
    {
        // Paired with the removal in OnDisable, so disabled or destroyed texts stop reacting to
        // clicks.
        GlobalInputManager.WorldClick += OnClick;
    }
    
    private void OnDisable()
    {
        GlobalInputManager.WorldClick -= OnClick;
    }

    private void OnClick(InputAction.CallbackContext context)
    {
        var screenPos = GlobalInputManager.GetScreenPosition();
        // Returns -1 when no link is under the pointer; no camera is passed.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, screenPos, null);
            
        if (linkIndex == -1)
        {
            return;
        }

        TMP_LinkInfo linkInfo = text.textInfo.linkInfo[linkIndex];
        string linkId = linkInfo.GetLinkID();

        // While a popup is open, only application_open links get through. An empty id also passes
        // and then matches neither branch below.
        if (GameManager.CommonUI.Popups.AnyPopupIsOpen && !String.IsNullOrEmpty(linkId) && !linkId.Contains("application_open"))
        {
            return;
        }
        
        if (linkId.Contains("user_info"))
        {
            var userId = GameTextUtility.GetCreatureId(linkId);
            if (!string.IsNullOrEmpty(userId))
            {
                // In the Combat scene, the profile opens straight from the id, without checking
                // that the user is still in the session.
                if (GameManager.Instance.sceneLoading.ActiveScene() == "Combat")
                {
                    GameManager.PopupOpen<ControllerUserProfile>().Initialize(userId, UICharacter.OpenType.ViewWithOptions);
            
                    return;
                }
                
                var player = SessionData.GetUserMetadataInformationById(userId);
            
                if (player != null)
                {
                    if (UIMain.Instance.ChatInputContainer.IsFocusedToChat)
                    {   
                        GameManager.PopupOpen<ControllerUserProfile>().Initialize(player.id, UICharacter.OpenType.ViewWithOptions);
                    }
                    else
                    {
                        GameManager.PopupOpen<ControllerUserProfile>().Initialize(player.id, UICharacter.OpenType.ViewWithOptions);
                    }
                }
                else
                {   
                    // Outside combat, a user missing from session data gets an info message
                    // instead of a profile.
                    GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("selected_user_left_the_lobby"), SystemMessages.MessageType.info);
                }
            }
        }
        else if (linkId.Contains("application_open"))
        {
            Application.OpenURL(GameTextUtility.GetApplicationUrl(linkId));
        }
    }
}
