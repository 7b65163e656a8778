/*
 * A networked mark that fades out after a fixed number of seconds. Show stores its mass and
 * colour, and updateSpot draws one sprite from spots with that colour, alpha and scale. The master
 * sends colour and mass through sendNetworkData and OnSerialize, and other clients apply them in
 * itemUpdatePRC or OnSerialize and redraw. Start begins a countdown that lowers the alpha during
 * the last 20 ticks and, when it ends, has the master destroy the object over the network.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BloodSpot:NetworkObject {

    public SpriteRenderer[] spots;
    public int lifeTime = 120;

    private string spotColor;
    private float  prevMass;

    private float colorVisibility = 0.5f;

    private float mass = 100f;
    /// <summary>
    /// -1 means no sprite has been chosen yet. updateSpot picks a random index once and keeps it,
    /// so every redraw reuses the same sprite. The same holds for angle.
    /// </summary>
    private int colorIndex = -1;
    private float angle = -1f;

    private string prevColor = string.Empty;
    // Use this for initialization

    protected override void Start () {
        base.Start();
        StartCoroutine("removeSpotAfterTimeout");
    }

    protected override void Awake() {
        base.Awake();
    }

    IEnumerator removeSpotAfterTimeout() {
        // Post-decrement: with lifeTime 120 the body runs 120 times, once per second. Fading
        // covers the last 20 ticks, so alpha ends near 0.5 × 0.9^20 ≈ 0.06.
        while (lifeTime-- > 0) {
            yield return new WaitForSeconds(1f);
            if (lifeTime < 20) {
                colorVisibility *= 0.9f;
                updateSpot();
            }
        }

        if (isMaster) PhotonNetwork.Destroy(gameObject.GetComponent<PhotonView>());
    }

    void decColorVisibility() {

    }

    public void Show(float mass = 10, Color color = default(Color)) {
        this.mass = mass;
        spotColor = GameUtils.ColorToHex(color);
        updateSpot();
    }

    void updateSpot() {
        Color newColor = GameUtils.HexToColor(spotColor);
        newColor.a = colorVisibility;

        colorIndex = (colorIndex < 0 ? Random.Range(0, spots.Length) : colorIndex);
        spots[colorIndex].gameObject.SetActive(true);
        angle = (angle < 0 ? Random.Range(0f, 360f) : angle);
        spots[colorIndex].gameObject.transform.localEulerAngles = new Vector3(0f, 0f, angle);

        spots[colorIndex].color = newColor;
        // Scale is mass divided by the curve's value at that mass. For example, mass 100 with a
        // curve value of 50 gives scale 2.
        float scale = mass/ App.param.amebaSizeCurve.Evaluate(mass);
        spots[colorIndex].gameObject.transform.localScale = new Vector3(scale, scale, 1f);

    }


    public override bool sendNetworkData(Dictionary<string, object> dic, bool isFullUpdate = false, PhotonPlayer photonPlayer = null) {

        // prevColor and prevMass hold the last sent values, so only changed fields are added
        // unless this is a full update. Dictionary.Add throws on a duplicate key.
        if (prevColor != spotColor || isFullUpdate) {
            prevColor = spotColor;
            dic.Add("sc", spotColor);
        }
        if (prevMass != mass || isFullUpdate) {
            prevMass = mass;
            dic.Add("m", mass);
        }
        return base.sendNetworkData(dic, isFullUpdate, null);
    }

    [PunRPC]
    public override void itemUpdatePRC(Dictionary<string, object> dic) {
        if (!isMaster) {



            if (dic.ContainsKey("sc")) {
                spotColor = dic["sc"].ToString();
                updateSpot();
            }

            if (dic.ContainsKey("m")) {
                // This is an unboxing cast, so the value must arrive as a float.
                mass = (float)dic["m"];
                updateSpot();
            }

            base.itemUpdatePRC(dic);
        }
    }


    protected override void OnSerialize(PhotonStream stream, PhotonMessageInfo info) {

        // Writer and reader must keep the same order: the colour string, then the float mass.
        if (stream.isWriting) {
            stream.SendNext(spotColor);
            stream.SendNext(mass);

        } else {
            spotColor = (string) stream.ReceiveNext();
            mass      = (float)  stream.ReceiveNext();
            updateSpot();
        }
        base.OnSerialize(stream, info);
    }

}
