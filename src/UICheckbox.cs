/*
 * Checkbox holding a bool that starts unchecked; Toggle and SetState both change it and then show
 * or hide the checked graphic to match.
 */
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
    public GameObject CheckedParent;
    
    private bool _isChecked;

    public bool State => _isChecked;

    public void Toggle()
    {
        _isChecked = !_isChecked;
        
        Refresh();
    }
    
    public void SetState(bool isChecked)
    {
        _isChecked = isChecked;
        
        Refresh();
    }

    private void Refresh()
    {
        CheckedParent.SetActive(_isChecked);
    }
}
