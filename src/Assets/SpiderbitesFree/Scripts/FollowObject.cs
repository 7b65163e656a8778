/*
 * Makes the camera trail a target on the x/y plane. When the target carries an Ameba, it eases the
 * orthographic size toward a mass-driven value scaled by SESSION.zoom and announces each change
 * through a "zoomChanged" broadcast. With no target it eases back to the default size.
 */
using UnityEngine;

public class FollowObject : MonoBehaviour {

    public Transform target;

    private Vector3 pos;
    private Transform transformObject;

    float currentSize = 4;
    float defaultSize = 4;

    /// <summary>
    /// Fixed size step per frame, not per second, so going from 4 to 5 takes about 33 frames.
    /// </summary>
    float grade = 0.03f;

    float smoothTime = 0.1f;

    float currentZoom = -1;
    Vector3 velocity = Vector3.zero;

	// Use this for initialization
	void Awake () {
        transformObject = transform;
	}
	
	// Update is called once per frame
	void Update () {
        if(target != null)
        {
            pos = transformObject.position;
            Vector3 intermediaryPoint = new Vector3(target.position.x, target.position.y, pos.z);
            // Keeps the camera's own z so only x and y follow, smoothed over about 0.1 s.
            transformObject.position = Vector3.SmoothDamp(transformObject.position, intermediaryPoint, ref velocity, smoothTime);
            

            Ameba ameba = target.gameObject.GetComponent<Ameba>();

            if (ameba != null)
            {
                
                float mass = ameba.GetMidMassOfClaster(false);
                float viewSize = App.param.zoomCurve.Evaluate(mass);

                if (SESSION.gameManager.isScenicView)
                {
                    viewSize *= 2; // 2 times bigger view... 
                }

                // A zero size jumps straight to the target instead of stepping toward it.
                currentSize = (currentSize == 0) ? viewSize : currentSize;

                // currentZoom starts at -1, so the first frame applies a size. A SESSION.zoom
                // change forces a step even inside the tolerance, and Mathf.Sign returns 1 for a
                // zero difference.
                if (Mathf.Abs(viewSize - currentSize) > grade || currentZoom != SESSION.zoom)
                {
                    currentZoom = SESSION.zoom;
                    currentSize += grade * Mathf.Sign((viewSize - currentSize));

                    this.gameObject.GetComponent<Camera>().orthographicSize = currentSize * SESSION.zoom;
                    Messenger<float>.Broadcast("zoomChanged", currentSize * SESSION.zoom);
                }
            }
        }
        else
        {
            if (Mathf.Abs(defaultSize - currentSize) > 0.1f)
            {
                currentSize += grade * Mathf.Sign((defaultSize - currentSize));

                this.gameObject.GetComponent<Camera>().orthographicSize = currentSize * SESSION.zoom;
                Messenger<float>.Broadcast("zoomChanged", currentSize * SESSION.zoom);
            }
        }
	}

}
