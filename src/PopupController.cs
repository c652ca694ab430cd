/*
 * Base for all popups. While enabled it listens for game restarts. Opening spawns a fresh view
 * from the prefab, sets its sorting layer and moves the controller to the end of its siblings.
 * Closing hides and destroys the view and moves the controller to the front. Subclasses override
 * OnOpen, OnClose, OnFocus and GameRestarted to manage their own state.
 */
using UnityEngine;


public class PopupController : MonoBehaviour
{
    public string id;
    public bool disableManualClosing;

    public PopupView ViewPrefab;
    [HideInInspector]
    public PopupView view;

    public const int baseLayer = 4;
    /// <summary>
    /// Sorting order is baseLayer plus the stack offset, e.g. layer 2 gives order 6.
    /// </summary>
    public int CurrentLayer { get { return baseLayer + _customPopupLayer; } }
    [SerializeField]
    private int _customPopupLayer; //This is used for stacking modals on top of eachother
    public int Customlayer { get { return _customPopupLayer; } }

    [SerializeField]
    public bool isOpen;

    protected virtual void OnEnable()
    {
        GameManager.GameRestarted += GameRestarted;
    }

    private void OnDisable()
    {
        GameManager.GameRestarted -= GameRestarted;
    }

    protected virtual void GameRestarted()
    {

    }

    public virtual void OnOpen(PopupController previous = null, int layer = 0)
    {
        this._customPopupLayer = layer;
        isOpen = true;
        // Being the last sibling matters, because Popups.LastPopup reads the last child to pick
        // the next popup's layer.
        transform.SetAsLastSibling();
        // A new view is made on every open, so no view state carries over between openings.
        view = Instantiate(ViewPrefab, transform);
        this.view.OnLoaded(this);
        view?.OnOpen();
    }

    public T ViewInstance<T>()
    {
        if (view == null) return default(T);
        return view.As<T>();
    }

    public T As<T>()
    {
        return (T)System.Convert.ChangeType(this, typeof(T));
    }

    //should clean the whole thing and start fresh
    public virtual void OnClose()
    {
        isOpen = false;
        transform.GetChild(0).gameObject.SetActive(false);
        view.OnClose();
        if (view != null)
        {
            Destroy(view.gameObject);
        }
        view = null;
        transform.SetAsFirstSibling();
    }

    //called when this popup goes in the foreground again, after being pushed to background
    public virtual void OnFocus()
    {
    }

    public void OnBack()
    {
        GameManager.PopupBack(this);
    }

    private string GetTitle()
    {
        return "Edit View";
    }

    public void OpenView()
    {
    }
}
