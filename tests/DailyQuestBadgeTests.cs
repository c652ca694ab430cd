/*
 * Checks that a badge registered under a daily quest's id shows while that quest is claimable. It
 * hides once the quest is claimed and comes back when a later quest list brings the same quest
 * back completed.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static ZeeverseContracts;

public class DailyQuestBadgeTests : EngineTest
{
    [Fact]
    public void BadgeFollowsClaimableQuest()
    {
        // GameManager and UICommon are created inside the Boot scene load, so the static managers
        // used below exist.
        LoadScene("Boot", () =>
        {
            new GameObject("GameManager").AddComponent<GameManager>().connectionProfile = ScriptableObject.CreateInstance<ConnectionProfile>();
            new GameObject("UICommon").AddComponent<UICommon>();
        });
        GameManager.Instance.loadedData = new SaveData();
        var badge = new GameObject("badge").AddComponent<NotificationTarget>();
        badge.RegisterWithId("DailyQuest/q1");
        // Progress equal to goal makes the quest complete and so claimable.
        var quest = new DailyQuest { id = "q1", progress = 3, goal = 3 };

        GameManager.DailyQuestsManager.OnReceivedInitQuests(new DailyQuestContent { quests = new List<DailyQuest> { quest } });
        Assert.True(badge.gameObject.activeSelf);

        GameManager.DailyQuestsManager.ClaimQuest("q1", new List<Item>());
        Assert.False(badge.gameObject.activeSelf);

        // The next day the same quest is open and done again: its badge comes back.
        GameManager.DailyQuestsManager.OnReceivedInitQuests(new DailyQuestContent { quests = new List<DailyQuest> { new DailyQuest { id = "q1", progress = 3, goal = 3 } } });
        Assert.True(badge.gameObject.activeSelf);
    }
}
