/// <summary>
/// One queued message: template id, text, a noDuplicates flag and secToWait.
/// </summary>
public class MessageData
{
    public string id;
    public bool noDuplicates = false;
    public string text;
    public int secToWait;
}
