/*
 * Fills the creature picker grid with every owned creature whose id is not in ignoreZees, packing
 * them into rows that alternate three and two wide, then restores a scroll position. If no
 * creature is left, it posts an error message and leaves the grid empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ViewCreaturePicker : PopupView
{
    [SerializeField] private CharacterGridListAdapter charGridAdapter;

    // ------------------------------
    // Properties
    // ------------------------------
    public ControllerCreaturePicker Controller => controller as ControllerCreaturePicker;
    
    // ------------------------------
    // Methods (Public)
    // ------------------------------
    public void Initialize(double scrollPosition, List<string> ignoreZees)
    {
        charGridAdapter.Init();

        bool isWide = true;
        int currentRowIndex = 0;
        List<CreatureMetadata> zeeDatasToInit = new List<CreatureMetadata>();
        
        List<CreatureMetadata> creaturesToInit = GameManager.Data.Creatures.Where(creature => !ignoreZees.Contains(creature.id)).ToList();

        if (creaturesToInit.Count <= 0)
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("you_dont_have_enough_creatures"), SystemMessages.MessageType.error);
            return;
        }
        
        for (int i = 0; i < creaturesToInit.Count; i++)
        {
            zeeDatasToInit.Add(creaturesToInit[i]);
            
            // A row is flushed when it reaches its width or at the last creature. Seven creatures
            // give rows of 3, 2 and 2; six give 3, 2 and 1.
            if (zeeDatasToInit.Count >= (isWide ? 3 : 2) || i >= creaturesToInit.Count - 1)
            {
                List<CharacterGridListItemData> updatedItemsList = new List<CharacterGridListItemData>();
                CharacterGridListItemData data = new CharacterGridListItemData(zeeDatasToInit);
                updatedItemsList.Add(data);

                // Both branches equal the current row count, so each new row is appended after the
                // previous ones.
                int insertionIndex = (charGridAdapter.Data == null || charGridAdapter.Data.Count == 0) ? 0 : charGridAdapter.Data.Count;
                charGridAdapter.AddItemsAt(insertionIndex, updatedItemsList);
                
                currentRowIndex++;
                
                zeeDatasToInit = new List<CreatureMetadata>();
                isWide = !isWide;
            }
        }

        // Values below -0.5, such as -1, mean no saved position and leave the scroll untouched.
        if (scrollPosition >= -0.5)
        {
            charGridAdapter.SetNormalizedPosition(scrollPosition);
        }
    }
}
