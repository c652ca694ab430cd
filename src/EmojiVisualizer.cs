/*
 * Pops an emoji up over its owner and hides it again. ShowEmoji cancels earlier tweens and any
 * pending hide, sets the sprite by id, then moves the parent from y -15 to 35 while scaling it up
 * from zero. When that finishes it allows hiding and gives the sprite a punch. DelayedHide calls
 * HideEmoji after 7 seconds, and OnEmojiClick calls it early once hiding is allowed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
// Purpose:  Handles showing emoji visuals for emojis received through chat or in-game
/// </summary>

public class EmojiVisualizer : MonoBehaviour
{
    public RectTransform emojiParent;
    public Image emojiSprite;

    private Coroutine _hideRoutine;
    private bool hideable;

    private IEnumerator DelayedHide() {
        yield return new WaitForSeconds(7f);

        HideEmoji();
    }

    public void OnEmojiClick() {
        if (hideable) {
            HideEmoji();
        }
    }

    private void HideEmoji() {
        // Clearing the flag first means further clicks during the hide animation do not start it
        // again.
        hideable = false; 

        // Any running punch on the sprite is stopped and its scale reset, so the grow step starts
        // from normal size.
        LeanTween.cancel(emojiSprite.gameObject);
        emojiSprite.transform.localScale = Vector3.one;

        if (LeanTween.isTweening(emojiParent)) {
            LeanTween.cancel(emojiParent);
        }

        // The sprite swells to 1.25 over 0.4 seconds, and the parent then drops back to y -15 and
        // shrinks to zero over 0.25 seconds.
        LeanTween.scale(emojiSprite.gameObject, new Vector3(1.25f, 1.25f, 1.25f), 0.4f).setEaseOutSine().setOnComplete(() => {
            LeanTween.move(emojiParent, new Vector2(0f, -15f), 0.25f).setEaseInBack();
            LeanTween.scale(emojiParent, Vector3.zero, 0.25f).setEaseInBack();
        });
    }

    public void ShowEmoji(string id) {
        if (LeanTween.isTweening(emojiParent)) {
            LeanTween.cancel(emojiParent);
        }

        // Stopping the previous timer keeps an older emoji's 7-second hide from cutting a new
        // emoji short.
        if (_hideRoutine != null) {
            StopCoroutine(_hideRoutine);
            _hideRoutine = null;
        }

        emojiSprite.sprite = Database.Sprites.Emojis.GetSpriteById(id);

        emojiParent.gameObject.SetActive(true);
        emojiParent.transform.localScale = Vector3.zero;
        emojiSprite.transform.localScale = Vector3.one;

        emojiParent.anchoredPosition = new Vector2(0f, -15f);

            LeanTween.move(emojiParent, new Vector2(0f, 35f), 0.45f).setEaseOutBack();
            LeanTween.scale(emojiParent, Vector3.one, 0.45f).setEaseOutBack().setOnComplete(() => {
                // Hiding is allowed only after the pop-in completes, so clicks during the entrance
                // are ignored.
                hideable = true;
                LeanTween.scale(emojiSprite.gameObject, new Vector3(1.2f, 1.2f, 1.2f), 0.75f).setEasePunch();
            });

        _hideRoutine = StartCoroutine(DelayedHide());
    }
}
