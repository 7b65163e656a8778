using UnityEngine;
using UnityEngine.UI;

// One step indicator of the communication panel: a label and a circle coloured by the step's status
public class CircleStatusManager : MonoBehaviour {

    public Text Label;
    public Image circle;

    public void SetStatus(circleStatus status) {
        if (circle == null) {
            return;
        }
        switch (status) {
            case circleStatus.inProgress:
                circle.color = new Color(1f, 0.8f, 0f);
                break;
            case circleStatus.Success:
                circle.color = new Color(0.2f, 0.8f, 0.2f);
                break;
            case circleStatus.Failed:
                circle.color = new Color(0.9f, 0.1f, 0.1f);
                break;
            default:
                circle.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                break;
        }
    }
}
