/*
 * Pre-game menu where the player sets an alias, chooses how much stored acid and extra mass to
 * spend at the start of the next game, logs in to a social network and starts the match. The
 * chosen amounts live in armedAcid and armedMass. The add and decrease handlers change them in
 * steps, and two polling coroutines keep them within the stored totals while redrawing the labels.
 * StartPressed passes the amounts to GameManager's static start values, picks the mission,
 * tutorial or direct start path, and then zeroes both so the next showMenu seeds them again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;

public class StartNewGameMenu : MenuBase
{
    public Text dialogTitle;
	public GameObject NewMessageMenu;
    public GameObject FbLoginButton;
    public GameObject KLoginButton;
    public GameObject InviteFriends;
    public GameObject MessageButton;
    public GameObject buyButton;
    public GameObject goButton;
    public GameObject changeGameButton;
	public InputField aliasField;
    public Text massTotal;
    public Text massToAdd;
    public Text acidTotal;
    public Text acidToAdd;
    public RectTransform amebaMass;
    public GameObject AcidAddBtn;
    public GameObject AcidDecBtn;
    public GameObject MassAddBtn;
    public GameObject MassDecBtn;
    public GameObject[] acidLevel;
    public GameObject acidPart;
    public GameObject massPart;

	public GameObject MissionDialog;

    /// <summary>
    /// While true, watchForButtons hides both login buttons and KPressing or FbPressing cannot
    /// start a second login coroutine.
    /// </summary>
    bool loginInProgress = false;
    /// <summary>
    /// Zero means showMenu will seed a default amount on the next open.
    /// </summary>
    float armedAcid = 0;
    float armedMass = 0;
	
	/// <summary>
	/// StartPressed clears this when it diverts to a Facebook login, so the next press starts the
	/// game even if the player is still logged out; it is set back to true after a start.
	/// </summary>
	bool forceToLogin = true;
	
	/// <summary>
	/// The listener added here is removed in OnDisable, keeping registrations paired across enable
	/// cycles.
	/// </summary>
	void OnEnable() {
		Messenger<string>.AddListener ("nameChanged", onNameChanged);
		StartCoroutine ("watchArmedText");
		StartCoroutine ("watchForButtons");
    }
	
	void OnDisable() {
		Messenger<string>.RemoveListener ("nameChanged", onNameChanged);
	}
	
	void Start(){
		App.log ("isFBCanvas=" + SESSION.isFBCanvas);
		App.log ("isKongregate=" + SESSION.isKongregate);
		App.log ("IsUserLoggedIn=" + SESSION.NetworkService.IsUserLoggedIn());
    }
	
	public override void showMenu(object data = null) {
		dialogTitle.text = SESSION.matchManager.StartGameTitle();
        
        onNameChanged(SESSION.sm.GetStoredAlias());

        // Seeds the smaller of the stored acid and the default. For example, stored 30 and default
        // 50 gives AddAcid(30). With stored 0, AddAcid(0) falls back to the step size, but the
        // step is then capped to 0 - 0 = 0.
        if (armedAcid == 0) {
            float acid = SESSION.sm.GetAcid( ) > App.param.defaultAcidForArmedPlayer ? App.param.defaultAcidForArmedPlayer : SESSION.sm.GetAcid( );
            AddAcid( acid );
        }
		if (armedMass == 0) {
			float mass = SESSION.sm.GetExtraMass( ) > App.param.defaultMassForArmedPlayer ? App.param.defaultMassForArmedPlayer : SESSION.sm.GetExtraMass( );
			AddExtraMass( mass );
		}

        // Each part is hidden only when its stored amount is exactly zero.
        acidPart.SetActive(SESSION.sm.GetAcid() == 0f ? false : true);
        massPart.SetActive(SESSION.sm.GetExtraMass() == 0f ? false : true);

        // watchForButtons overwrites this every half second with its own buy rule.
        buyButton.SetActive(false);

        changeGameButton.SetActive(SESSION.matchManager.needToShowChangeGameOnStart());

        // In no-alias mode the field is locked to the stored name, and that name also replaces the
        // stored alias.
        if (SESSION.noalias)
        {
            aliasField.text = SESSION.sm.GetStoredName();
            aliasField.enabled = false;

            SESSION.alias = SESSION.sm.GetStoredName();
            SESSION.sm.SetStoredAlias(SESSION.sm.GetStoredName());
        }
    }
	
	/// <summary>
	/// Runs on "nameChanged" messages and from showMenu. A null or empty name falls back to the
	/// stored name, and both the session alias and the field are updated.
	/// </summary>
	void onNameChanged(string newName) {
		string resName = newName;
		if (string.IsNullOrEmpty(resName)) {
			resName = SESSION.sm.GetStoredName();
		}
        SESSION.alias = resName;
        aliasField.text = resName;
    }
	
	/// <summary>
	/// Polls every 0.5 s. MessageFlag is always false, so the message button stays hidden and the
	/// invite button depends only on being logged in.
	/// </summary>
	IEnumerator watchForButtons() {
		yield return null;
		while (true) {
			// A login button shows only for its own network, while logged out and with no login
			// running.
			bool FbLoginFlag = SESSION.NetworkService.GetNetworkType() == NetworkServiceType.Facebook
                                && !(SESSION.NetworkService.IsUserLoggedIn() || loginInProgress);
			bool KLoginFlag = SESSION.NetworkService.GetNetworkType() == NetworkServiceType.Kongregate
                                && !(SESSION.NetworkService.IsUserLoggedIn() || loginInProgress);

			bool MessageFlag = false;
			bool inviteFlag = SESSION.NetworkService.IsUserLoggedIn() && !MessageFlag;
			// The buy button shows on the Facebook canvas, Kongregate or mobile, unless
			// amazonUnderground is set.
			bool buyFlag = (SESSION.isFBCanvas || SESSION.isKongregate || SESSION.isMobile) && !App.param.amazonUnderground;
			bool goFlag = true;
			
			FbLoginButton.SetActive(FbLoginFlag);
			KLoginButton.SetActive(KLoginFlag);
			InviteFriends.SetActive(inviteFlag);
			MessageButton.SetActive(MessageFlag);
			buyButton.SetActive(buyFlag);
			goButton.SetActive(goFlag);
			
			yield return new WaitForSeconds(0.5f);
        }
    }
	
	/// <summary>
	/// At most one correction is made per call: text longer than 15 characters is only truncated,
	/// and "&lt;" is stripped only from text of 15 characters or fewer.
	/// </summary>
	public void OnAliasChanged() {
		if (aliasField.text.Length > 15) {
			aliasField.text = aliasField.text.Substring(0, 15);
		} else if (aliasField.text.IndexOf("<") != -1) {
			aliasField.text = aliasField.text.Replace("<", string.Empty);
		}

    }

	/// <summary>
	/// The alias is saved only when editing ends, not on every keystroke.
	/// </summary>
	public void OnAliasChangeEnded() {
		SESSION.sm.SetStoredAlias(aliasField.text);
		SESSION.alias = aliasField.text;
    }
	
	private bool isMessageToShow() {
		return SESSION.isBonusReady;
	}

    /// <summary>
    /// A zero step means addMassDoze. The step is capped to the stored mass not yet armed, then the
    /// total is rounded and capped at maxMassForArmedPlayer. For example, with stored 25, armed 20
    /// and step 10, the step becomes 5 and armed becomes 25; with a maximum of 20 it ends at 20.
    /// </summary>
    public void AddExtraMass(float doze = 0)
    {
		doze = doze == 0 ? App.param.addMassDoze : doze;
		
		if (SESSION.sm.GetExtraMass () - armedMass < doze) {
			doze = SESSION.sm.GetExtraMass () - armedMass;
		}
		
        armedMass += doze;
        armedMass = Mathf.Round(armedMass);
		
		armedMass = armedMass > App.param.maxMassForArmedPlayer ? App.param.maxMassForArmedPlayer : armedMass;
		
        massToAdd.text = armedMass.ToString();

        // The sprite scale runs from 0.6 at zero armed mass to 1.0 at the maximum.
        float scale = 0.6f + ((armedMass) / App.param.maxMassForArmedPlayer) * 0.4f;
        amebaMass.localScale = new Vector3(scale, scale, 1);

		updateMassButtonVisibility();
    }
    
    public void DecExtraMass()
    {
		float doze = App.param.addMassDoze;
		
		// The step shrinks to what is armed, so armed 3 with step 10 drops to 0 rather than below
		// it.
		if (armedMass < doze) {
			doze = armedMass;
		}
		
		armedMass -= doze;
		
        armedMass = armedMass < 0 ? 0 : armedMass;
		
        massToAdd.text = armedMass.ToString();

        float scale = 0.6f + ((armedMass) / App.param.maxMassForArmedPlayer) * 0.4f;
        amebaMass.localScale = new Vector3(scale, scale, 1);

		updateMassButtonVisibility();
    }
	
	private void updateMassButtonVisibility() {
		
		// Add is offered only below the cap while stored mass remains; decrease is offered only
		// while some mass is armed.
		bool hasOvertakeMasses = armedMass < App.param.maxMassForArmedPlayer && (SESSION.sm.GetExtraMass () - armedMass > 0);
		bool IsArmedMassFilled = armedMass > 0;
		
		MassAddBtn.SetActive (hasOvertakeMasses);
		MassDecBtn.SetActive (IsArmedMassFilled);
	}
	
	private void updateAcidButtonVisibility() {
		
		// The acid cap depends on the current insect type, looked up in InsectLimits.
		float maxAcid = InsectLimits.limits [SESSION.sm.GetInsectType ()].maxAcid;
		
		bool hasOvertakeAcid = Mathf.Round(armedAcid) < maxAcid && Mathf.Round(SESSION.sm.GetAcid () - armedAcid) > 0;
		bool IsArmedAcidFilled = Mathf.Round(armedAcid) > 0;
		
		AcidAddBtn.SetActive (hasOvertakeAcid);
		AcidDecBtn.SetActive (IsArmedAcidFilled);

        // Exactly one indicator shows for a level in (0, 1], and none at zero. For example, armed
        // 30 of max 40 gives 0.75 and shows index 2; a full 40 gives 1 and shows index 4.
        float level = armedAcid / maxAcid;
        acidLevel[0].SetActive(level > 0 && level <= 0.25f ? true : false);
        acidLevel[1].SetActive(level > 0.25 && level <= 0.5f ? true : false);
        acidLevel[2].SetActive(level > 0.5 && level <= 0.75f ? true : false);
        acidLevel[3].SetActive(level > 0.75f && level < 1 ? true : false);
        acidLevel[4].SetActive(level == 1 ? true : false);
    }

    public void AddAcid(float doze = 0)
    {
		float maxAcid = InsectLimits.limits [SESSION.sm.GetInsectType ()].maxAcid;
		
		doze = doze == 0 ? App.param.addAcidDoze : doze;
		
		// The step is capped to unarmed stored acid, and the total is then clamped to [0, maxAcid]
		// and rounded. For example, stored 12, armed 10 and step 5 gives a step of 2 and an armed
		// total of 12.
		if (SESSION.sm.GetAcid() - armedAcid < doze) {
			doze = SESSION.sm.GetAcid() - armedAcid;
		}
		
        armedAcid += doze;
       	
		armedAcid = Mathf.Clamp (armedAcid, 0, maxAcid);
		armedAcid = Mathf.Round (armedAcid);
        acidToAdd.text = armedAcid.ToString();
		
		updateAcidButtonVisibility();
	}
    
    public void DecAcid()
    {
		float doze = App.param.addAcidDoze;
		
		// Capping the step at the armed amount keeps armedAcid from going below zero; unlike
		// AddAcid, the result is not rounded.
		if (armedAcid < doze) {
			doze = armedAcid;
		}
		
		armedAcid -= doze;
        
        acidToAdd.text = armedAcid.ToString();
		
		updateAcidButtonVisibility();
	}

	public void StartPressed()
    {
		// Diverts to a Facebook login only on the Facebook canvas, when logged out, after more
		// than maxGuestGameNum games, with loginOnFBImplicitly set and forceToLogin still true.
		bool needLoginFirstToStart = SESSION.NetworkService.GetNetworkType() == NetworkServiceType.Facebook
			&& forceToLogin
			&& SESSION.isFBCanvas
				&& !SESSION.NetworkService.IsUserLoggedIn()
                    && SESSION.sm.GetGameNum( ) > App.param.maxGuestGameNum
						&& App.param.loginOnFBImplicitly;
		
		if (needLoginFirstToStart) {
			forceToLogin = false;
			FbPressing();
			return;
		}
		
		MissionType current = SESSION.sm.GetCurrentMission();
		MissionStone start = MissionList.getStartMission(current);
		
        // These statics carry the armed amounts into the game, so they are set before
        // SetNewMission and StartGame.
        GameManager.startGameAcid = armedAcid;
        GameManager.startGameMass = armedMass;

        SESSION.gameManager.SetNewMission(start, false);

        // Bootcamp opens the mission dialog. Otherwise the very first game (game number 0) opens
        // the intro help, and later games start immediately.
        if (SESSION.isBootcamp) {
			SESSION.menuManager.HideMenu();
			SESSION.menuManager.GoToMenu(MissionDialog);
		}
        else {
			HelpKind current_help = SESSION.sm.GetCurrentHelpId();
			HelpKind next_help = HelpList.GetNextKindForId(current_help);
			
			if (SESSION.sm.GetGameNum() == 0) {		
				SESSION.menuManager.GoToMenuByName("HelpDialog", new Dictionary<string, object> {{"introHelp",true}});

			} else {
				SESSION.gameManager.StartGame(true);
			}	
		}

        // Zeroing lets showMenu seed fresh defaults next time.
        armedAcid = 0;
        armedMass = 0;
		
		forceToLogin = true;
    }
	
	public void HelpPressed()
    {
		SESSION.menuManager.GoToMenuByName("HelpDialog", new Dictionary<string, object> {{"isBrowse",true}});
    }
	
	public void KPressing()
    {
        if (!loginInProgress)
        {
            StartCoroutine(loginProcess(KLoginButton));
        }
	}
	
	public void FbPressing()
    {
        if (!loginInProgress)
        {
            StartCoroutine(loginProcess(FbLoginButton));
        }
	}
	
	/// <summary>
	/// Yields one frame, calls Login, then polls up to 20 times at 0.5 s intervals, about 10 s. If
	/// still logged out, it re-shows the pressed button before clearing the in-progress flag.
	/// </summary>
	IEnumerator loginProcess(GameObject buttonGO) {
		loginInProgress = true;

        yield return null;
        SESSION.NetworkService.Login();
		int count = 20;
        while(count-- > 0) {
			if(SESSION.NetworkService.IsUserLoggedIn()) {
				break;
			}
			yield return new WaitForSeconds(0.5f);
        }

        if (!SESSION.NetworkService.IsUserLoggedIn())
        {
            buttonGO.SetActive(true);
        }
		
        loginInProgress = false;
    }

	public void NewMessagePressing() {
		SESSION.menuManager.GoToMenu(NewMessageMenu);
    }

	public void InvitePressing() {
        SESSION.NetworkService.InviteFriends(null);
    }


	/// <summary>
	/// Every 0.3 s it shrinks an armed amount that exceeds the stored total. For example, stored
	/// acid 8 and armed 10 give a total of -2, so armed becomes 8 and the total shows 0.
	/// </summary>
	IEnumerator watchArmedText() {
		yield return null;
		while (true) {
			if (acidTotal != null && acidToAdd != null) {
				float total = Mathf.Round(SESSION.sm.GetAcid() - armedAcid);
				if (total < 0) {
					armedAcid += total;
					total = 0;
				}
				acidTotal.text = total.ToString();
				acidToAdd.text = armedAcid.ToString();
			}
			
			if (massTotal != null && massToAdd != null) {
				float total = Mathf.Round(SESSION.sm.GetExtraMass() - armedMass);
				if (total < 0) {
					armedMass += total;
					total = 0;
				}
				massTotal.text = GameUtils.getFloatStringShort(total);
				massToAdd.text = armedMass.ToString();
			}
			
			yield return new WaitForSeconds (0.3f);
		}
	}
}
