/*
 * Shows a creature card: level, type icon, a level background colored by type, and a portrait
 * requested from PhotoStudio with a spinner shown until it arrives. Init frees the previous
 * portrait texture, stores the data and calls Refresh. Refresh resets the overlays, cancels a
 * still-queued photo request and starts a new one. The photo callback drops results for any other
 * creature id, so a reused card only shows its current creature. The active-in-lobby marker
 * appears only if Init enabled it and the caller reports the creature as active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UICharacter : MonoBehaviour
{
    public enum OpenType
    {
        ViewOnly, 
        ViewWithOptions
    }
    
    public TMP_Text level;
    public Image background;
    public Image type;
    public RawImage character;
    
    public Image Selection; //Mark if selected
    public GameObject rotator;
    public GameObject ActiveInLobby;
    public GameObject MustSelectSomething;

    private CreatureMetadata _data;
    /// <summary>
    /// Set from Init's showActiveZee; while it is false, ToggleActiveInLobby always hides the
    /// marker whatever state is passed.
    /// </summary>
    private bool activeZeeEnabled = false;

    private PhotoStudio.PhotoShootOperation _operation;
    
    private void OnNewSelfieCreated(Texture2D texture, string creatureId)
    {
        if (_data.id != creatureId)
        {
            return;
        }
      
        if(this == null || character == null)
        {
            return;
        }
        
        character.gameObject.SetActive(true);
        character.texture = texture;
        rotator.SetActive(false);       
    }

    private void OnDisable()
    {
        DestroyPrevious();
        
        if (_operation != null)
        {
            // A request still queued is cancelled by zeroing its request count and dropping the
            // reference; one already in progress keeps running, and its result is filtered by
            // creature id.
            if (_operation.waitingToBeProcessed)
            {
                _operation.requests = 0;
                _operation = null;
            }
        }
    }

    public void ToggleActiveInLobby(bool state)
    {
        if (!activeZeeEnabled)
        {
            ActiveInLobby.SetActive(false);
        }
        else
        {
            ActiveInLobby.SetActive(state);
        }
    }

    private void DestroyPrevious()
    {
        if (character == null)
        {
            return;
        }
      
        if (character.texture == null)
        {
            return;
        }
      
        // Unloading unused assets to prevent memory to ran out
        Destroy(character.texture);
        Resources.UnloadUnusedAssets();
    }

    public void Init(CreatureMetadata data, bool showActiveZee = true)
    {
        // Unity's overloaded == treats a destroyed component as null, so Init on a destroyed card
        // returns early.
        if (this == null)
        {
            return;
        }

        if (gameObject == null)
        {
            return;
        }
      
        activeZeeEnabled = showActiveZee;
        DestroyPrevious();
        _data = data;
        Refresh();
    }

    private void Refresh()
    {
        if (_data != null)
        {
            level.text = _data.level.ToString();
            
            ActiveInLobby.SetActive(false);
            Selection.gameObject.SetActive(false);
            
            MustSelectSomething.gameObject.SetActive(false);
            // The portrait stays hidden and the spinner on until OnNewSelfieCreated delivers the
            // texture.
            character.gameObject.SetActive(false);
            rotator.SetActive(true);
            
            // If operation is waiting to be executed cancel the request
            if (_operation != null)
            {
                if (_operation.waitingToBeProcessed)
                {
                    _operation.requests = 0;
                    _operation = null;
                }
            }

            // Load new photo
            _operation = PhotoStudio.Instance.GetPhotoAsync(_data, OnNewSelfieCreated);
            
            // Set creature type icon
            type.sprite = _data.CharacterTypeData.icon;

            // Set level background color
            background.color = Database.Colors.creatureTypeColors.GetColor(_data.CharacterTypeData.id);

            // May have no data during non-match events.
            if (GameManager.Data.UserMeta != null && GameManager.Data.UserMeta.creature != null)
            {
                ToggleActiveInLobby(_data.id == GameManager.Data.UserMeta.creature.id);
            }
        }
        else
        {
            Debug.LogError("Error! data is null");
        }
    }
}
