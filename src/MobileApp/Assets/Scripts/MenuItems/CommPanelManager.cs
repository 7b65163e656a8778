/*
 * Connection progress panel. Three circle indicators track connecting to the server, joining the
 * lobby and joining a room, and ChangeStatus moves them with connectionStatus values. cStatus
 * holds the last applied status: a repeat of it is ignored, and Disconnected fails whichever step
 * that previous status had in progress. The panel can switch to an invite block; the player's
 * answer releases the team manager's "invite" block either at once or after the friend-invite
 * dialog returns. isBlocked is always true, so MenuManager slips other menus beneath this panel
 * instead of replacing it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CommPanelManager : MenuBase {

    public Text panTitle;
    public Text errorText;
    public Text infoText;

    public CircleStatusManager connectingToServer;
    public CircleStatusManager joinedLobby;
    public CircleStatusManager joinedRoom;

    public GameObject communicationBlock;
    public GameObject inviteBlock;

    private bool commPanelShown;

    private connectionStatus status;
    private connectionStatus cStatus;

    public override bool isBlocked {
        get {
            return true;
        }
    }

    // Use this for initialization
    void Start () {

        connectingToServer.Label.text = App.text("compan_connecting");
        joinedLobby.Label.text = App.text("compan_joinning_lobby");
        joinedRoom.Label.text = App.text("compan_joining_room");

        status = connectionStatus.Init;
        // Starting as true means Show only pushes the panel through the menu manager after Hide
        // has been called.
        commPanelShown = true;
    }

    public void ChangeStatus(connectionStatus status) {
        App.log("&&&& " + status);
        // cStatus begins at the enum's zero value, so a first call with that member is dropped.
        if (status == cStatus) {
            return;
        }
        switch(status) {
            case connectionStatus.Init:
                ResetCicrleIndicaters();
                showCommunicationBlock();
                break;
            case connectionStatus.Connecting:                
                connectingToServer.SetStatus(circleStatus.inProgress);                
                break;
            case connectionStatus.Connected:
                connectingToServer.SetStatus(circleStatus.Success);
                joinedLobby.SetStatus(circleStatus.inProgress);
                break;
            case connectionStatus.InvitingFriends:
                showInviteBlock();
                break;
            case connectionStatus.SelectedRoom:
                showCommunicationBlock();
                joinedLobby.SetStatus(circleStatus.Success);
                joinedRoom.SetStatus(circleStatus.inProgress);
                break;
            case connectionStatus.JoinedRoom:
                joinedRoom.SetStatus(circleStatus.Success);
                break;
            case connectionStatus.Disconnected:
                // The failed circle depends on the previous status. After Connected, the lobby
                // circle fails. After JoinedRoom or InvitingFriends, no circle changes.
                if (cStatus == connectionStatus.Connecting) {
                    connectingToServer.SetStatus(circleStatus.Failed);
                } else if (cStatus == connectionStatus.Connected) {
                    joinedLobby.SetStatus(circleStatus.Failed);
                } else if (cStatus == connectionStatus.SelectedRoom) {
                    joinedRoom.SetStatus(circleStatus.Failed);
                }
                break;
        }
        // Stored only after the switch, because the Disconnected case must read the previous
        // status.
        cStatus = status;
        // Every status change clears the info text. Only Disconnected sets an error message.
        if (status == connectionStatus.Disconnected) {
            errorText.text = App.text("compan_disconnected");
            infoText.text = string.Empty;
        } else {
            errorText.text = string.Empty;
            infoText.text = string.Empty;
        }
    }

    private void showInviteBlock() {
        resetAllBlocks();
        inviteBlock.SetActive(true);
        // Records when the invite block was last shown, through SESSION.sm.
        SESSION.sm.SetLastInviteDate(DateTime.Now);
    }   

    private void showCommunicationBlock() {
        resetAllBlocks();
        communicationBlock.SetActive(true);
    }

    private void resetAllBlocks() {
        communicationBlock.SetActive(false);
        inviteBlock.SetActive(false);
    }

    /// <summary>
    /// Either path ends with the "invite" team block released. With the box ticked, the release
    /// waits for the invite dialog's callback.
    /// </summary>
    public void ContinueOnInviteBlockPressed(Toggle yes) {
        if (yes.isOn) {
            SESSION.NetworkService.InviteFriends(returnFromInviteDialog);
        } else {
            SESSION.teamManager.ReleaseTeamBlock("invite");
        }
    }

    private void returnFromInviteDialog() {
        SESSION.teamManager.ReleaseTeamBlock("invite");
    }


    public void Show() {
        if (!commPanelShown) {
            SESSION.menuManager.GoToMenu(this.gameObject);
            commPanelShown = true;
            // A reopened panel starts with all three circles cleared.
            ResetCicrleIndicaters();
        }
        panTitle.text = App.text("compan_title");
    }

    public void Hide() {
        commPanelShown = false;
    }

    private void ResetCicrleIndicaters() {
        connectingToServer.SetStatus(circleStatus.None);
        joinedLobby.SetStatus(circleStatus.None);
        joinedRoom.SetStatus(circleStatus.None);
    }

}
