/*
 * Keeps one chat balloon per lobby user above that user's character; a balloon is created on
 * demand when the user joins, chats or sends an emoji, and destroyed when they leave. Each
 * LateUpdate first projects every balloon's world anchor to canvas space and stores it, then shows
 * only balloons within 15 units of the locally controlled character and moves those to the stored
 * position. All balloons hide while there is no local controller. Player updates are passed to the
 * matching balloon by id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WorldChatController : MonoBehaviour
{
    public Transform Parent;
    public WorldChatRoomItem roomItemPrefab;
    public CreatureMetadata Creature { get; private set; }
    /// <summary>
    /// Holds one entry per user id: CreateController reuses an existing item, and a leaving user's
    /// items are destroyed and removed.
    /// </summary>
    private List<WorldChatRoomItem> controllers;
    /// <summary>
    /// Holds the id of the last sender passed to CreateController.
    /// </summary>
    public string owner;

    private void Awake()
    {
        controllers = new List<WorldChatRoomItem>();
    }

    void OnEnable()
    {
        LobbyRoomManager.JoinedWorldChatRoom += OnJoinedWorldChatRoom;
        LobbyRoomManager.LeftWorldChatRoom += OnLeftWorldChatRoom;
        LobbyRoomManager.NewChatMessage += OnChatMessageAdded;
        LobbyRoomManager.NewEmojiMessage += OnEmojiMessageAdded;
        ConnectionManager.OnPlayerUpdated += OnPlayerUpdated;
    }

    private void OnDisable()
    {
        LobbyRoomManager.JoinedWorldChatRoom -= OnJoinedWorldChatRoom;
        LobbyRoomManager.LeftWorldChatRoom -= OnLeftWorldChatRoom;
        LobbyRoomManager.NewChatMessage -= OnChatMessageAdded;
        LobbyRoomManager.NewEmojiMessage -= OnEmojiMessageAdded;
        ConnectionManager.OnPlayerUpdated -= OnPlayerUpdated;
    }

    private void LateUpdate()
    {
        // Positions are computed first, so the loop below applies this frame's values.
        CalculatePositions();

        for (int i = 0; i < controllers.Count; i++)
        {
            WorldChatRoomItem controller = controllers[i];

            if (MainManager.Instance.navigationManager.Controller == null)
            {//if we don't have a locally controlled character, hide all chats.
                var content = controller.Content.gameObject;
                if (content.activeSelf)
                    content.SetActive(false);
                continue;
            }

            if (controller == null || controller.Content == null || controller.WorldTransform == null)
                continue;

            // Example: a user 14.9 units from the local character is shown, while one 15 units
            // away is hidden.
            var near = Vector3.Distance(controller.WorldTransform.position, MainManager.Instance.navigationManager.Controller.transform.position) < 15f;

            var content1 = controller.Content.gameObject;
            if (content1 == null)
                continue;

            if (near)
            {
                if (!content1.activeSelf)
                    content1.SetActive(true);
            }
            else
            {
                if (content1.activeSelf)
                    content1.SetActive(false);
            }

            var rec = controller.Rect;
            // Hidden balloons are not moved; they take the stored position once they come near.
            if (controller != null && near)
            {//some balloons just get nullreferenced during prepare, rather fix the whole issue then throw more fixes on fixes.
                if (!controller.FinalPosition.Equals(rec.anchoredPosition))
                {
                    rec.anchoredPosition = controller.FinalPosition;
                }
            }

            //this needed to be done in LateUpdate due to the transform of the creature it's following moving the balloon around.
        }
    }

    void CalculatePositions()
    {
        BodyBehaviour creatureComponent = null;
        WorldChatRoomItem controller = null;

        for (int i = 0; i < controllers.Count; i++)
        {
            controller = controllers[i];
            if (controller == null || controller.WorldTransform == null || controller.CreatureCtrl == null)
                continue;

            creatureComponent = controller.CreatureCtrl.Body;
            Vector2 position;

            if (creatureComponent?.bodyReferences != null)
            {
                // Height above the anchor is the model bounds height plus 0.5, plus another 0.5
                // when flying; for example, bounds y 2 on a flying creature gives 3 units.
                var verticalOffset = creatureComponent.bodyReferences.modelBounds.y + 0.5f + (creatureComponent.isFlying ? 0.5f : 0);
                var headPosition = controller.WorldTransform.position + new Vector3(0, verticalOffset, 0);
                // Screen pixels are divided by the root canvas x scale to get anchoredPosition
                // units; for example, 800 px at scale 2 becomes 400. Only the x scale is used.
                position = MainManager.Instance.MainCamera.WorldToScreenPoint(headPosition) / UIMain.Instance.RootRect.localScale.x;

            }
            else
                position = MainManager.Instance.MainCamera.WorldToScreenPoint(controllers[i].WorldTransform.position + new Vector3(0, 1.5f, 0)) / UIMain.Instance.RootRect.localScale.x;
                //this addition added for cases where we don't have a bodyreference. Will just use a normalized height just above player head.


            controllers[i].SetFinalPosition(position);
        }
    }

    void OnJoinedWorldChatRoom(UserMetadata owner)
    {
        CreateController(owner);
    }

    void OnLeftWorldChatRoom(UserMetadata owner)
    {
        // Unity's Destroy takes effect at the end of the frame, so the list entries can still be
        // read through the loop before RemoveAll drops every entry with that id.
        for (var i = 0; i < controllers.Count; i++)
        {
            if (controllers[i].userId == owner.id)
                Destroy(controllers[i].gameObject);
        }

        controllers.RemoveAll(find => find.userId == owner.id);
    }

    public WorldChatRoomItem CreateController(UserMetadata sender)
    {
        this.owner = sender.id;

        // Null entries are skipped, so a destroyed balloon is never matched and reused.
        var item = controllers.FirstOrDefault(find => find != null && find.userId == sender.id);

        if (item == null)
        {
            item = Instantiate(roomItemPrefab, Parent);
            // The balloon follows that sender's controller transform, so the sender must already
            // have a lobby user reference.
            item.Init(this.owner, GameManager.LobbyRoomManager.UserReferences[sender.id].controller.transform);
            controllers.Add(item);
        }

        return item;
    }

    void OnChatMessageAdded(IncomingChatMessageWrapper msg, bool fromHistory)
    {
        // History, system, lobby-ignored and senderless messages get no balloon, and neither does
        // text starting with '/'.
        if (msg.isSystemMessage || msg.sender == null || msg.ignoreLobby || fromHistory)
            return;

        if (msg.message.StartsWith("/"))
            return;

        // Only senders present in the lobby references get a balloon, since CreateController reads
        // their controller there.
        if (GameManager.LobbyRoomManager.UserReferences.ContainsKey(msg.sender.id))
        {
            var metadata = SessionData.GetUserMetadataInformationById(msg.sender.id);
            var controller = CreateController(metadata);

            controller.AddMessage(msg.message);
        }
    }

    void OnEmojiMessageAdded(string user, string action)
    {
        var userRef = GameManager.LobbyRoomManager.UserReferences[user];
        // Uses the user metadata held by that user's controller, not the session cache.
        var controller = CreateController(userRef.controller.User);

        controller.ShowEmoji(action);
    }

    void OnPlayerUpdated(UserMetadata newMeta)
    {
        var item = controllers.FirstOrDefault(find => find != null && find.userId == newMeta.id);
        if (item != null)
        {
            item.ReplaceMeta(newMeta.id);
        }
    }
}
