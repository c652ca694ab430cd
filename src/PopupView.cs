/*
 * Visual half of a popup. OnLoaded links it to its controller and sets the first canvas's sorting
 * order from the controller's layer. OnOpen fades and scales the content in, and OnClose fades it
 * out and destroys the object once the tween ends. When the background is set to close, a click
 * catcher is placed behind the content, and background clicks go back through the controller.
 */
using UnityEngine;

public class PopupView : MonoBehaviour
{
    public PopupController controller;

    public CanvasGroup CanvasGroup { get { return _canvasGroup; } }

    public T As<T>()
    {
        return (T)System.Convert.ChangeType(this, typeof(T));
    }

    [SerializeField]
    private GameObject _content;

    [SerializeField]
    private CanvasGroup _canvasGroup;

    [SerializeField]
    private Canvas[] _canvas;
    [SerializeField]
    private bool backgroundIsClose;

    public virtual void OnLoaded(PopupController controller)
    {
        this.controller = controller;
        _canvas[0].sortingOrder = controller.CurrentLayer;
    }

    public void OnBackgroundClick()
    {
        if (backgroundIsClose)
        {
            Back();
        }
    }

    public virtual void OnOpen()
    {
        Animate(true);

        if(_canvasGroup != null && backgroundIsClose)
        {
            var catcher = Instantiate(Database.Prefabs.ClickCatcher);
            // Sibling index 0 puts the catcher behind the other children of the canvas group, so
            // only clicks that miss the content reach it.
            catcher.transform.SetParent(_canvasGroup.transform, false);
            catcher.transform.SetSiblingIndex(0);
        }
    }

    public virtual void OnClose()
    {
        Animate(false,()=> 
        {
            Destroy(gameObject);
        });
    }

    public void Animate(bool active, System.Action postAnimationAction = null)
    {
        if (active)
        {            
            _canvasGroup.gameObject.SetActive(true);
            // Opening always starts from 90% scale and zero alpha.
            _content.transform.localScale = Vector3.one * 0.9f;
            _canvasGroup.alpha = 0;
        }

        // Running tweens are cancelled first, so a close during the open animation reverses from
        // the current scale and alpha. Both tweens last 0.125 s and ignore time scale, so they run
        // while the game is paused.
        LeanTween.cancel(_content.gameObject);
        LeanTween.scale(_content, active ? Vector3.one : Vector3.one * 0.9f, 0.125f).setIgnoreTimeScale(true).setEaseOutSine();        

        LeanTween.cancel(_canvasGroup.gameObject);
        LeanTween.alphaCanvas(_canvasGroup, active ? 1 : 0, 0.125f).setIgnoreTimeScale(true).setEaseOutSine().setOnComplete(()=> 
        {
            // Runs only when the fade completes, which is when OnClose destroys the view.
            postAnimationAction?.Invoke();
        });
    }

    public virtual void Back()
    {
        controller.OnBack();
    }
}
