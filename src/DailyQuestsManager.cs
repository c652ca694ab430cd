/*
 * Keeps the daily quest data and the "daily_quest_completed" notifications in step.
 * OnReceivedInitQuests replaces the quest content. It then adds a notification when a quest
 * becomes claimable and removes it when the quest is claimed or unfinished. A per-quest flag keeps
 * each notification from being added or removed twice. ClaimQuest stamps the claim time locally,
 * removes the notification and collects the rewards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DailyQuestsManager : MonoBehaviour
{
    public ZeeverseContracts.DailyQuestContent Data => GameManager.Data.dailyQuests;

    public ZeeverseContracts.DailyQuest GetQuest(string id)
    {
        // Returns the first quest with a matching id, or null if none matches.
        return Data.quests.FirstOrDefault(find => find.id == id);
    }

    /// <summary>
    /// A true flag means the notification for that quest id is currently in the sequence.
    /// </summary>
    private Dictionary<string, bool> launchedNotifications = new();

    public void OnReceivedInitQuests(ZeeverseContracts.DailyQuestContent quests)
    {
        GameManager.Data.dailyQuests = quests;
        
        for (int i = 0; i < Data.quests.Count; i++)
        {
            // This is the same quest as Data.quests[i] unless ids repeat, in which case the first
            // match is used each time.
            var quest = GetQuest(Data.quests[i].id);
            
            if (quest.IsClaimable)
            {
                // A notification is added only the first time a quest is seen as claimable, or
                // after its flag was cleared. The continue skips the removal branch.
                if (!launchedNotifications.ContainsKey(quest.id))
                {
                    launchedNotifications.Add(quest.id, true);
                    NotificationRegistry.Instance.AddToSequence("daily_quest_completed", 1,1, quest.id);
                }
                else if(!launchedNotifications[quest.id])
                {
                    launchedNotifications[quest.id] = true;
                    NotificationRegistry.Instance.AddToSequence("daily_quest_completed", 1,1, quest.id);
                }
                continue;
            }
                
            if (quest.Claimed || quest.Unfinished)
            {
                // Removal happens only when this manager has added the notification itself.
                if (launchedNotifications.ContainsKey(quest.id))
                {
                    if (launchedNotifications[quest.id])
                    {
                        launchedNotifications[quest.id] = false;
                        NotificationRegistry.Instance.RemoveFromSequence("daily_quest_completed", 1,1, quest.id);
                    }
                }
            }
        }
    }

    public long GetResetTime()
    {
        return Data.refreshAt;
    }

    public void ClaimQuest(string id, List<Item> rewards)
    {
        var quest = GetQuest(id);
        quest.claimedAt = TimeUtility.GetCurrentTimestamp();
        NotificationRegistry.Instance.RemoveFromSequence("daily_quest_completed", 1, 1, id);
        // Clearing the flag lets the quest notify again if a later refresh makes it claimable.
        launchedNotifications[id] = false;

        for (int i = 0; i < rewards.Count; i++)
        {
            rewards[i].Collect("daily_quests",quest.id);
        }
    }
}
