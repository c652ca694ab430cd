/*
 * Turn-queue entry in combat that shows a creature card without the lobby marker, tints the level
 * background by team and enlarges itself on its turn. Init caches the RectTransform, so SetTurn
 * needs Init to have run first.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class UICharacterInQueue : MonoBehaviour
{
    public CreatureMetadata Data { get; private set; }
    public const float classicScale = 1f;
    public const float activeScale = 1.66845f;
    public const float classicWith = 111f;
    public const float activeWidth = 150f;
    public UICharacter character;
    public Image levelBackground;
    private RectTransform _rectTransform;
    
    public Color localColor;
    public Color opponentColor;
    public Color deadColor;
    
    public UICharacterInQueue Init(CreatureMetadata data)
    {
        Data = data;
        character.Init(data, false);

        if (levelBackground != null)
        {
            levelBackground.color = CombatManager.CreatureIsFromLocalTeam(data.id) ? localColor : opponentColor;
        }
        
        _rectTransform = GetComponent<RectTransform>();
        SetTurn(false);
        return this;
    }

    public void SetTurn(bool state)
    {
        // Active: 150 by 150, scaled by 1.66845; otherwise 111 by 111 at scale 1.
        _rectTransform.sizeDelta = Vector2.one * (state ? activeWidth : classicWith);
        _rectTransform.transform.localScale = state ? new Vector3(activeScale, activeScale, activeScale) : new Vector3(classicScale, classicScale, classicScale);
        // The selection frame shows only while the client is not ready, a turn is under way (Turn
        // is not -1) and this creature holds the current turn.
        character.Selection.gameObject.SetActive(!CombatManager.Instance.ClientIsReady && CombatManager.Instance.Turn != -1 && Data.id == CombatManager.Instance.CurrentTurn);
    }

    public void ShowInfo()
    {
        // The info popup is blocked while the combat UI is locked.
        if (UICombat.Instance.UIIsLocked)
        {
            return;
        }
        
        GameManager.PopupOpen<ControllerCharacterInfo>().Initialize(Data, UICharacter.OpenType.ViewOnly, null);
    }

    public void SetDead(bool state)
    {
        if (state)
        {
            if (levelBackground != null)
            {
                levelBackground.color = deadColor;
            }
            
            character.character.color = deadColor;
        }
    }
}
