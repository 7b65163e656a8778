/*
 * Sends and shows chat lines for everyone in the current Photon room. Typed input and system
 * messages are packed into a ChatRecord and sent to all clients by RPC. On each client, ChatRPC
 * drops records meant for someone else, adds a text row and scrolls to it. The input field is
 * drawn with immediate-mode GUI while the client is in a room and chat is not switched off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MatchChatRoom : MonoBehaviour
{
    public GameObject textTemplatePrefab;
    public GameObject charContent;

    private string inputLine = string.Empty;
    void Start()
    {
    }
    void Update()
    {
    }

    [PunRPC]
    public void ChatRPC(Dictionary<string, object> dic)
    {
        ChatRecord cr = new ChatRecord().Deserialize(dic);
        // A receiver tid of "0" and an empty receiver alias mean everyone. If either field is set
        // it must match this client, and if both are set both must match.
        if ((cr.receiverTID != "0" && cr.receiverTID != SESSION.sm.GetTempId()) || (cr.receiverAlias != string.Empty && cr.receiverAlias != SESSION.alias)) return;
        GameObject TextObject = Instantiate(textTemplatePrefab) as GameObject;

        // Scales the row to the screen width with 800 pixels as 1, so a 1600-pixel screen gives 2.
        float sc = Screen.width / 800.0f;
        TextObject.transform.localScale = new Vector3(sc, sc, 1);
        TextObject.transform.SetParent(charContent.transform);
        string chatLine = string.IsNullOrEmpty(cr.senderAlias) ? string.Empty : "<color=green>" + cr.senderAlias + "</color>: ";
        chatLine = chatLine + cr.text;
        if (cr.isSystemMessage)
        {
            chatLine = "<color=#25547f>" + chatLine + "</color>";
        }
        TextObject.GetComponent<Text>().text = chatLine;
        // A vertical position of 0 moves the scroll view to the bottom, where the newest line is.
        gameObject.GetComponentInChildren<ScrollRect>().GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
        // Every client gets the RPC, so only the master client logs the line, which gives one log
        // entry per room.
        if (PhotonNetwork.isMasterClient)
        {
            SESSION.communicationManager.Logger("Chat: " + chatLine, (int)DebugLevels.FOR_DEVELOPMENT, "log", string.Empty, null);
        }
    }

    /// <summary>
    /// With the default receivers the record stays addressed to everyone; a delay of 0 sends at
    /// once, and any other delay sends through a coroutine.
    /// </summary>
    public void SendSystemMessage(string text, string receiverTid = "0", string receiverAlias = "", float delay = 0)
    {
        ChatRecord cr = new ChatRecord() { text = text, isSystemMessage = true };
        if (receiverTid != "0") cr.receiverTID = receiverTid;
        if (receiverAlias != string.Empty) cr.receiverAlias = receiverAlias;
        if (delay == 0)
        {
            sendViaRPC(cr);
        }
        else
        {
            StartCoroutine(sendRPCwithDelay(cr, delay));
        }
    }

    IEnumerator sendRPCwithDelay(ChatRecord cr, float delay)
    {
        yield return new WaitForSeconds(delay);
        sendViaRPC(cr);
    }


    public void sendChatMessage(string text)
    {
        ChatRecord cr = new ChatRecord() { text = text, senderAlias = SESSION.alias, senderTID = SESSION.sm.GetTempId() };
        sendViaRPC(cr);
    }

    private void sendViaRPC(ChatRecord cr)
    {

        // Messages are dropped silently when the client is not in a room.
        if (SESSION.photonManager.Status == connectionStatus.JoinedRoom)
        {
            GetComponent<PhotonView>().RPC("ChatRPC", PhotonTargets.All, cr.Serialize());
        }
    }

    public void cleanUpChatRoom()
    {
        foreach (Transform child in charContent.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    public void OnGUI()
    {
        if (!this.isActiveAndEnabled) return;
        if (SESSION.photonManager.Status != connectionStatus.JoinedRoom) return;
        if (SESSION.nochat) return;
        if (Event.current.type == EventType.KeyDown)
        {

            // Enter sends a non-empty line and clears it; on an empty line it only focuses the
            // input field.
            if (Event.current.keyCode == KeyCode.KeypadEnter || Event.current.keyCode == KeyCode.Return)
            {
                if (!string.IsNullOrEmpty(this.inputLine))
                {

                    sendChatMessage(this.inputLine);
                    this.inputLine = string.Empty;
                    GUI.FocusControl("ChatInput");
                    return;
                }
                GUI.FocusControl("ChatInput");
            }
        }
        GUI.SetNextControlName(string.Empty);
        // Centres a box 25 pixels high and a third of the screen wide, 40 pixels above the bottom.
        // On a screen 1320 wide it is 400 wide and starts at x = 460.
        GUILayout.BeginArea(new Rect((float)(Screen.width / 2) - (float)Screen.width / 6.6f, (float)Screen.height - 40, (float)Screen.width / 3.3f, 25));
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUI.SetNextControlName("ChatInput");
        this.inputLine = GUILayout.TextField(this.inputLine, new GUILayoutOption[]
        {
                GUILayout.MaxWidth((float)Screen.width/3.3f-50)
        });
        if (GUILayout.Button("Send", new GUILayoutOption[]
        {
                 GUILayout.ExpandWidth(false)
        }))
        {
            if (!string.IsNullOrEmpty(this.inputLine))
            {
                this.sendChatMessage(this.inputLine);
            }
            this.inputLine = string.Empty;
            GUI.FocusControl("ChatInput");
        }
        GUILayout.EndHorizontal();
        GUILayout.EndArea();


    }
}
