/*
 * Drives one avatar slot's UI by switching four children on and off: a picture, a spinner, an
 * error marker and an optional default avatar. A caller either hands over a ready Sprite or passes
 * an avatar key to Load. A key load shows the spinner, starts an asynchronous fetch and ignores
 * further key loads until TextureCallback clears the busy flag. The callback then shows the
 * texture, or on a null texture falls back to the default avatar or the error marker, depending on
 * the force flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarAsyncLoader : MonoBehaviour
{
    public GameObject DefaultAvatar;
    public GameObject spinner;
    public GameObject error;
    public RawImage picture;
    public enum AvatarSize
    {
        Small,
        Big,
    }

    /// <summary>
    /// Not serialized, so it starts false; only the two force methods and SetDefaultAvatar change
    /// it.
    /// </summary>
    private bool useDefaultAvatarWhenNotAvailable;
    private bool isLoadingSomething;

    private void Awake()
    {
        // Shows the default avatar here only if ForceToUseDefaultAvatar ran before this object
        // first became active.
        if (!isLoadingSomething && DefaultAvatar != null && useDefaultAvatarWhenNotAvailable)
        {
            DefaultAvatar.gameObject.SetActive(true);
        }
    }

    public void DontForceToUseDefaultAvatar()
    {
        useDefaultAvatarWhenNotAvailable = false;
    }

    public void ForceToUseDefaultAvatar()
    {
        useDefaultAvatarWhenNotAvailable = true;
    }

    public void Load(Sprite sprite)
    {
        picture.texture = sprite.texture;
        picture.gameObject.SetActive(true);
        spinner.SetActive(false);
        error.gameObject.SetActive(false);
        if (DefaultAvatar != null)
        {
            DefaultAvatar.SetActive(false);
        }
    }

    public void SetDefaultAvatar()
    {
        useDefaultAvatarWhenNotAvailable = true;

        spinner.SetActive(false);
        picture.gameObject.SetActive(false);
        DefaultAvatar.SetActive(true);
        error.gameObject.SetActive(false);
    }

    public void Load(string avatar, AvatarSize size = AvatarSize.Big)
    {
        // A second key load while one is pending is dropped, not queued, so the picture ends up
        // with the first request's result.
        if (isLoadingSomething)
        {
            return;
        }

        LoadAsync(avatar, size);
    }

    private void LoadAsync(string avatar, AvatarSize size = AvatarSize.Big)
    {

        // A null or empty key skips the fetch and shows the default avatar without setting the
        // busy flag.
        if (string.IsNullOrEmpty(avatar))
        {
            spinner.SetActive(false);
            picture.gameObject.SetActive(false);
            DefaultAvatar.SetActive(true);
            error.gameObject.SetActive(false);
            return;
        }

        error.gameObject.SetActive(false);
        picture.gameObject.SetActive(false);
        spinner.SetActive(true);
        if (DefaultAvatar != null)
        {
            DefaultAvatar.SetActive(false);
        }
        // Set before the fetch call, so a callback that runs during that call can still clear it
        // afterwards.
        isLoadingSomething = true;

        ZeeverseAvatarLoader.LoadAvatar(avatar, TextureCallback, size);
        
    }

    private void TextureCallback(Texture2D obj)
    {
        // Unity's overloaded equality treats a destroyed component as null, so a result that
        // arrives after this object was destroyed is discarded.
        if(this == null || gameObject == null)
        {
            return;
        }
        isLoadingSomething = false;
        spinner.gameObject.SetActive(false);

        if (obj != null)
        {
            picture.gameObject.SetActive(true);
            picture.texture = obj;
            return;
        }
        picture.gameObject.SetActive(false);
        // A failed load shows the default avatar only when forced; otherwise the error marker
        // appears and the default avatar is hidden.
        if (DefaultAvatar != null && useDefaultAvatarWhenNotAvailable)
        {
            DefaultAvatar.SetActive(true);
            error.gameObject.SetActive(false);
        }
        else
        {
            if (DefaultAvatar != null)
            {
                DefaultAvatar.SetActive(false);
            }
            error.gameObject.SetActive(true);
        }
    }
}
