// The start: the prefab parts of the quest, leaderboard and profile popups that the scene filler can't make: list rows
// (with their editor On Click entries), item templates kept out of the view, the five stat lines and the settings name field's wire.
using TMPro;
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
            Kit.Text("Badge", tasks.task.notif.Badge.transform, "!");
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
            // the two pages the view switches between
            foreach (var c in new Component[] { profile.transactionList, profile.infoContainer, profile.loader.transform, profile.tmpInputField })
                c.transform.SetParent(profile.TransationsParent.transform, false);
            foreach (var c in new Component[] { profile.AvatarParent, profile.worldAvatarToggle, profile.worldAvatarParent })
                c.transform.SetParent(profile.AvatarsParent.transform, false);
        }
        if (view is ViewUserProfile user)
        {
            Object.DestroyImmediate(user.stats.gameObject);
            user.stats = Stats(view.transform);
            SceneFiller.Fill(view.gameObject);
        }
        if (view is ViewSettings settings) settings.textNameEnter.gameObject.AddComponent<NameFieldWire>().view = settings;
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

/// <summary>The settings name field's editor-set On Value Changed entry.</summary>
public class NameFieldWire : MonoBehaviour
{
    public ViewSettings view;

    void Awake() { GetComponent<TMP_InputField>().onValueChanged.AddListener(_ => view.OnUsernameValueChanged()); }
}
