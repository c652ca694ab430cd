// The start: the prefab parts of the quest, leaderboard and profile popups that the scene filler can't make: list rows
// (with their editor On Click entries), item templates kept out of the view, and the five stat lines.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>After the filler has run over a popup view prefab.</summary>
    static void ProfileParts(PopupView view)
    {
        if (view is ViewDailyTasks tasks)
        {
            SceneFiller.MakeTemplate(tasks.task.gameObject);
            Kit.Wire(tasks.task.claimButton.gameObject, tasks.task, "Claim");
            Kit.Text("Claimed", tasks.task.checkbox.transform, "claimed");
            Kit.Text("Badge", tasks.task.notif.transform, "!");
        }
        if (view is ViewLeaderboard board)
        {
            // rows "LeaderboardRow N"; the first child is the info button
            var row = Kit.Template("LeaderboardRow", typeof(RectTransform)).AddComponent<LeaderboardItemLocator>();
            Kit.Button("PlayerInfo", row.transform, row, "OnInfo");
            SceneFiller.Fill(row.gameObject);
            board.listAdapter.Parameters.ItemPrefab = (RectTransform)row.transform;
            // the pinned own row is made when the list arrives
            Object.DestroyImmediate(board.listAdapter.localItem.gameObject);
            board.listAdapter.localItem = null;
        }
        if (view is ViewProfile profile)
        {
            SceneFiller.MakeTemplate(profile.worldAvatarItem.gameObject);
            // an avatar choice is one button: "Avatar/<id>", "WorldAvatar/<id>"; its mark reads "selected"
            profile.AvatarTemplate.button = Choice(profile.AvatarTemplate.button, profile.AvatarTemplate.selection);
            profile.worldAvatarItem.button = Choice(profile.worldAvatarItem.button, profile.worldAvatarItem.selection);
            var row = Kit.Template("Withdrawal", typeof(RectTransform)).AddComponent<TransactionReferenceScript>();
            row.gameObject.AddComponent<Button>();
            Kit.Wire(row.gameObject, row, "OnInfoClick");
            SceneFiller.Fill(row.gameObject);
            profile.transactionList.Parameters.ItemPrefab = (RectTransform)row.transform;
        }
        if (view is ViewUserProfile user)
        {
            Object.DestroyImmediate(user.stats.gameObject);
            user.stats = Stats(view.transform);
            SceneFiller.Fill(view.gameObject);
        }
    }

    static UIButton Choice(UIButton button, GameObject selection)
    {
        var root = button.transform.parent.gameObject;
        Object.DestroyImmediate(button.gameObject);
        Kit.Text("Mark", selection.transform, "selected");
        var b = root.AddComponent<UIButton>();
        SceneFiller.Fill(root);
        return b;
    }
}
