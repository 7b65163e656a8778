/// <summary>
/// Step states; CircleStatusManager.SetStatus shows None, via its default case, as translucent
/// grey.
/// </summary>
public enum circleStatus {
    None,
    inProgress,
    Success,
    Failed
}
