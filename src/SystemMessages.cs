/*
 * Queues short status messages and shows them as instances of a prefab under a parent transform,
 * taking at most one from the queue per frame. Callers enqueue through AddMessage or the typed Add
 * methods. Update drains the queue only while the parent holds three or fewer children, so at most
 * four messages are visible at once. A text equal to the last shown one is ignored until one
 * second passes without another message being shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemMessages : MonoBehaviour
{
    public enum MessageType
    {
        success,
        error,
        warning,
        info
    }

    public GameObject SystemMessagePrefab;
    public Transform messagesParent;

    public Queue<TempMessage> tempMessages = new Queue<TempMessage>();
    private string lastProcessedString;
    private float cooldown;

    void Update()
    {
        ProcessMessages();
    }

    private void ProcessMessages()
    {
        //Limit the number of visible messages
        if (messagesParent.transform.childCount <= 3)
        {
            //Handle temp messages
            if (tempMessages.Count > 0)
            {
                // The message is peeked, shown and then dequeued, so a burst of messages is spread
                // over several frames.
                var tempMsg = tempMessages.Peek();
                DoMessage(tempMsg);
                lastProcessedString = tempMsg.message;
                // Each shown message restarts the one-second window during which the Add methods
                // reject an identical text.
                cooldown = 1;
                tempMessages.Dequeue();
            }
        }

        if (cooldown > 0)
        {
            cooldown -= Time.deltaTime;

            if (cooldown <= 0)
            {
                // Once the window runs out, the remembered text is forgotten and the same message
                // can be queued again.
                lastProcessedString = string.Empty;
            }
        }
    }

    public struct TempMessage
    {
        public string message;
        public MessageType messageType;
    }

    public void AddMessage(string message, MessageType type = MessageType.info)
    {
        switch (type)
        {
            case MessageType.error:
                AddErrorMessage(message);
                break;

            case MessageType.success:
                AddWarningMessage(message);
                break;

            case MessageType.warning:
                AddWarningMessage(message);
                break;

            case MessageType.info:
                AddInfoMessage(message);
                break;
        }
    }

    public void AddInfoMessage(string text)
    {
        // Only the last shown text is compared, so an identical text already waiting in the queue
        // is still added.
        if (lastProcessedString == text)
        {
            return;
        }

        TempMessage tempMessage = new TempMessage();
        tempMessage.message = text;
        tempMessage.messageType = MessageType.info;
        tempMessages.Enqueue(tempMessage);
    }

    public void AddWarningMessage(string text)
    {
        if (lastProcessedString == text)
        {
            return;
        }

        var tempMessage = new TempMessage();
        tempMessage.message = text;
        tempMessage.messageType = MessageType.warning;
        tempMessages.Enqueue(tempMessage);
    }

    public void AddErrorMessage(string text)
    {
        if (lastProcessedString == text)
        {
            return;
        }

        TempMessage tempMessage = new TempMessage();
        tempMessage.message = text;
        tempMessage.messageType = MessageType.error;
        tempMessages.Enqueue(tempMessage);
    }

    public void AddSuccessMessage(string text)
    {
        if (lastProcessedString == text)
        {
            return;
        }

        TempMessage tempMessage = new TempMessage();
        tempMessage.message = text;
        tempMessage.messageType = MessageType.success;
        tempMessages.Enqueue(tempMessage);
    }

    private void DoMessage(TempMessage msg)
    {
        // The enum member's name (success, error, warning or info) is the key used to look up the
        // colour.
        Color c = Database.Colors.systemMessages.GetColor(msg.messageType.ToString());
        var go = Instantiate(SystemMessagePrefab);
        go.transform.SetParent(messagesParent);
        go.transform.localScale = Vector3.one;
        // Puts the new message in the last sibling slot, so it is laid out after the ones already
        // on screen.
        go.transform.SetSiblingIndex(messagesParent.childCount - 1);
        go.GetComponent<SystemMessage>().Initialize(c, msg.message);
    }

    public void MsgTest1()
    {
        AddWarningMessage("Not enought gold");
    }

    public void MsgTest2()
    {
        // A fresh GUID string each call will not match the last shown text, so it always gets past
        // the duplicate check.
        AddWarningMessage(Guid.NewGuid().ToString());
    }
}
