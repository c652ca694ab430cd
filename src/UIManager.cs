/*
 * Base for scene UI managers: it exposes the root RectTransform, sets the default cursor when it
 * starts, and loads the Main scene on request.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public RectTransform _rootRect;
    public RectTransform RootRect { get => _rootRect; }

    protected virtual void Start()
    {
        SpritesDatabase.IdToTexture cursorTexture = Database.Sprites.cursorTextures.GetTextureById("Default");
        // The hotspot is the texture size scaled by the offset fraction, so a 32x32 cursor with
        // offset (0.5, 0.5) has its hotspot at (16, 16).
        Cursor.SetCursor(cursorTexture.texture, new Vector2(cursorTexture.texture.width * cursorTexture.offset.x, cursorTexture.texture.height * cursorTexture.offset.y), CursorMode.Auto);
    }

    public void LoadMain()
    {
        GameManager.LoadScene("Main");
    }
}
