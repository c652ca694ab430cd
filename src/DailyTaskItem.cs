/*
 * Displays one daily quest and handles claiming it. Init fills the reward slot, the localized
 * title and description, the progress bar and the claim button state from a DailyQuest, and
 * registers the notification target once. Claim locks the button, hides the notification and posts
 * the quest id to the claim endpoint. OnClaimedQuest then either records the returned items with
 * the quests manager, plays floating reward icons and re-runs Init with the updated quest, or
 * restores the button and notification and shows the error. All methods read _questData, so Init
 * must run before Claim or RunFloatingResources.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using static ZeeverseContracts;

public class DailyTaskItem : MonoBehaviour
{
    private bool didRegisterNotif;
    private DailyQuest _questData;

    public UIReward reward;
    public TMP_Text Title;
    public TMP_Text Description;
    public Slider progressBar;
    public TMP_Text progressBarTitle;
    public UIButton claimButton;
    public NotificationTarget notif;
    public GameObject checkbox;

    public void Init(DailyQuest questData)
    {
        _questData = questData;

        // Only the first reward is displayed; a quest with no rewards hides the reward slot
        // entirely.
        if (questData.rewards.Count > 0)
        {
            reward.gameObject.SetActive(true);
            if (GameManager.Data.profile.haveMask)
            {
                Item item = new Item(questData.rewards[0]);
                // With a mask the shown amount is scaled by the bonus and truncated by the int
                // cast, e.g. 15 at a bonus of 1.5 gives 22.5, shown as 22.
                item.amount = (int)(questData.rewards[0].amount * SessionData.gameSettings.DAILY_QUEST_MASK_BONUS);
                reward.Initialize(item, false);
            }
            else
            {
                reward.Initialize(questData.rewards[0], false);
            }
        }
        else
        {
            reward.gameObject.SetActive(false);
        }

        Title.SetText(GameManager.Localization.GetLocalizedValue(_questData.key + "_title"));
        Description.SetText(GameManager.Localization.GetLocalizedValue(_questData.key + "_descr"));

        // Progress is shown as a fraction of the goal, e.g. 3 of 5 gives 0.2 * 3 = 0.6.
        progressBar.value = (1f / questData.goal) * questData.progress;
        progressBarTitle.SetText($"{questData.progress}/{questData.goal}");

        // The button is usable only when the goal is reached and the reward is unclaimed; once
        // claimed, the button is hidden and the checkbox shown instead.
        claimButton.SetInteractionState(questData.progress >= questData.goal && !questData.Claimed);
        claimButton.gameObject.SetActive(!questData.Claimed);
        checkbox.SetActive(questData.Claimed);

        // Init runs again after a successful claim, so this flag keeps the notification target
        // from being registered twice by the same item.
        if (!didRegisterNotif)
		{
            notif.RegisterWithId("DailyQuest/" + questData.id);
            didRegisterNotif = true;
		}
    }

    public void Claim()
	{
        // The button is locked before the request is sent, so further taps do nothing while the
        // claim is pending.
        claimButton.SetInteractionState(false, 0.5f, GameManager.Localization.GetLocalizedValue("reward_already_claimed"));
        notif.gameObject.SetActive(false);

        QuestClaimContract claimContract = new QuestClaimContract()
        {
            questId = _questData.id
        };
        ZeeverseApi.Post("account/quests/claim", null, JsonUtility.ToJson(claimContract), OnClaimedQuest, false);
    }

    private void OnClaimedQuest(ZeeverseAPIResponse obj)
    {
        if (obj.Success)
        {
            var resp = JsonUtility.FromJson<QuestClaimContractResponse>(obj.text);
            // The manager is updated first so that the GetQuest call below returns the claimed
            // state when Init redraws the item.
            GameManager.DailyQuestsManager.ClaimQuest(_questData.id, resp.items);

            RunFloatingResources();
            //update information
            Init(GameManager.DailyQuestsManager.GetQuest(_questData.id));
            // The claimed visuals are set explicitly after Init, whatever the refreshed quest data
            // says.
            claimButton.gameObject.SetActive(false);
            checkbox.SetActive(true);
        }
        else
        {
            // On failure the button and notification are restored so the player can retry, and the
            // server error is shown as a system message.
            claimButton.SetInteractionState(true);
            notif.gameObject.SetActive(true);
            GameManager.AddSystemMessage(obj.error, SystemMessages.MessageType.error);
        }
    }

    public void TestFloaters() => RunFloatingResources();

    private void RunFloatingResources()
    {
        // The floating icons use the first reward's item type; a quest without rewards shows none.
        if (_questData.rewards.Count == 0)
        {
            return;
        }
        ItemData itemData = Database.Items.GetItemById(_questData.rewards[0].itemId);

        // Ten icons of the reward's item type spread out from the reward image, with both ends
        // using the UI camera.
        UIFloatingResources.FloatingAnimationConstructor animationConstructor = new UIFloatingResources.FloatingAnimationConstructor() {
            _amount = 10,
            _type = itemData.itemType,
            _startPoint = reward.rewardImg.transform,
            _startCamera = JobTargetCamera.UI,
            _endCamera = JobTargetCamera.UI,
            _isSpread = true,
            _startSound = false,
            _customSize = false,
            _customEndPoint = false,
            customItemSize = 35f,
            offset = new Vector3(0,0,0)
        };

        GameManager.CommonUI.FloatingResources.RunFloatingResourceBunch(animationConstructor);
    }
}
