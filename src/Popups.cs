/*
 * Holds the popup controllers found under this object and routes opening, closing and going back.
 * Open finds the controller of the requested type, checks that its section is enabled and stacks
 * it one layer above the last open popup. It can also close the previous popup and pushes it onto
 * a history stack. GoBack closes a popup, pops the history, reopens the previous popup if needed
 * and refocuses it. totalOpenWindows is adjusted by hand on each open and close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Popups : MonoBehaviour
{
    public int totalOpenWindows;

    public bool
        AnyPopupIsOpen
    { get { return totalOpenWindows > 0; } }

    /// <summary>
    /// All popups from the children of this transform
    /// </summary>
    List<PopupController> AllPopups { get; set; }

    private void Awake()
    {
        if (AllPopups == null)
        {
            AllPopups = new List<PopupController>();
            // The true argument includes inactive children, so popups whose objects are disabled
            // are still registered.
            AllPopups.AddRange(GetComponentsInChildren<PopupController>(true));
        }
    }

    public void CheckStack()
    {
        Debug.LogError(popupHistory.Peek().name);
    }

    public PopupController LastPopup { get { return transform.GetChild(transform.childCount - 1).GetComponent<PopupController>(); } }

    Stack<PopupController> popupHistory = new Stack<PopupController>();

    public T Open<T>(PopupController previous = null, bool keepPreviousOpen = false)
    {
        PopupController returnValue = null;

        for (int i = 0; i < AllPopups.Count; i++)
        {
            // There is no break, so when several controllers match, the last one in the list is
            // used.
            if (AllPopups[i] is T)
            {                
                returnValue = AllPopups[i];
            }
        }

        if (returnValue == null) return default(T);

        if (!SessionData.CanEnterSection(returnValue.id))
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("this_section_is_disabled"), SystemMessages.MessageType.info);
            return default(T);
        }

        var layer = 0;

        // Layer is one above the last sibling's when that popup is open, e.g. an open popup at
        // layer 1 gives 2; otherwise it is 0.
        if (LastPopup != null && LastPopup.isOpen)
        {
            layer = LastPopup.Customlayer + 1;
        }
        else
        {
            layer = 0;
        }


        if (previous != null && !keepPreviousOpen)
        {
            totalOpenWindows--;
            previous.OnClose();
        }
                       
        if (previous != null)
        {
            // The previous popup is pushed even when kept open, so GoBack refocuses it without
            // reopening it.
            popupHistory.Push(previous);
        }
        
        totalOpenWindows++;

        returnValue.OnOpen(previous, layer);
        return (T)System.Convert.ChangeType(returnValue, typeof(T));
    }

    public void CloseAll(bool isStartup = false)
    {
        for (int i = 0; i < AllPopups.Count; i++)
        {
            if (AllPopups[i].isOpen)
            {
                AllPopups[i].OnClose();
            }
        }

        totalOpenWindows = 0;
        // Clearing the history means a later GoBack reopens nothing.
        popupHistory.Clear();
    }

    public void GoBack(PopupController from)
    {
        bool didGoBack = false;
        for (int i = 0; i < AllPopups.Count; i++)
        {
            if (AllPopups[i] == from && AllPopups[i].isOpen)
            {
                totalOpenWindows--;
                AllPopups[i].OnClose();
                didGoBack = true;
            }
        }

        if (!didGoBack)
        {
            Debug.LogError("did not close anything");
        }

        if(popupHistory.Count > 0)
        {
            // Only one history entry is popped per call, so each back step returns one level.
            var popup = popupHistory.Pop();
            if (!popup.isOpen)
            {
                totalOpenWindows++;
                popup.OnOpen();
            }
            popup.OnFocus();
        }
    }


    public T Get<T>()
    {
        for (int i = 0; i < AllPopups.Count; i++)
        {
            if (AllPopups[i] is T)
            {
                return (T)System.Convert.ChangeType(AllPopups[i], typeof(T));
            }
        }

        return default(T);
    }
}
