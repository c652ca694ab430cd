/*
 * Builds the daily quest popup when it opens: a reset countdown, one DailyTaskItem per quest, and
 * a label showing completed quests out of the total.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ViewDailyTasks : PopupView
{
    // ------------------------------
    // public variables
    // ------------------------------
    public SimpleUITimer resetsInTimer;
    public TMP_Text completedTasks;
    public DailyTaskItem task;
    public Transform taskParent;

    // ------------------------------
    // private variables
    // ------------------------------
    private List<DailyTaskItem> _tasks = new List<DailyTaskItem>();

    // ------------------------------
    // Unity lifecycle methods
    // ------------------------------
    public override void OnOpen()
    {
        base.OnOpen();
        // Without quest data nothing is built, and the timer and label keep whatever they held
        // before.
        if (GameManager.Data.dailyQuests == null)
        {
            return;
        }
        
        // 5000 is added to the manager's reset time before it is handed to the timer.
        resetsInTimer.Initialize(GameManager.DailyQuestsManager.GetResetTime() + 5000);

        foreach (var quest in GameManager.Data.dailyQuests.quests)
        {
            DailyTaskItem item = Instantiate(task, taskParent);
            
            item.Init(quest);
            
            _tasks.Add(item);
        }

        if (GameManager.Data.dailyQuests != null)
        {
            int totalTasks = _tasks.Count;
            // The completed count comes from DailyQuestsManager.Data and counts quests whose
            // progress has reached their goal. The total is the number of entries in _tasks.
            int completedTask = GameManager.DailyQuestsManager.Data.quests.FindAll((ZeeverseContracts.DailyQuest i) => i.progress >= i.goal).Count;
            completedTasks.SetText($"{completedTask}/{totalTasks}");
        }
    }
}
