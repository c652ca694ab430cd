
/// <summary>
/// Purpose: This class wraps an incoming chat message and is necessary because otherwise
/// the json parser will throw an error as 'message' is a reserved key.
/// </summary>
public class IncomingChatMessageWrapper {
    public bool isSystemMessage;

    public long timestamp;

    public UserMetadata sender;

    public string message;

    public bool ignoreLobby;

    public string originalSenderName;
    public string originalSenderId;

    public bool showAvatar;

    /// <summary>
    /// Defaults the timestamp to the current UTC time in milliseconds since the Unix epoch, so one
    /// second past the epoch gives 1000.
    /// </summary>
    public IncomingChatMessageWrapper() {
        System.TimeSpan t = (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0));
        timestamp = (long) t.TotalMilliseconds;
    }

    public bool HasPendingVisualSizeChange { get; set; }
}
