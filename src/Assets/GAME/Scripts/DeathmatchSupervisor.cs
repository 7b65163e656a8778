/*
 * Controls which match mode is live and starts a match profile each time the client joins a room.
 * On Start it builds a pool of child MatchManager components keyed by game kind, activates only
 * the one for the stored kind and publishes it as the session's match manager. A one-second loop
 * then forwards ticks to whichever manager is current. Switching kind rebuilds the pool,
 * initialises the new manager and leaves any joined room, so the watcher coroutine starts a fresh
 * profile on the next join. Eating of a SupremeAmeba is reported to the profile first and then to
 * the manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection.Emit;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

public class DeathmatchSupervisor : MonoBehaviour
{
    [SerializeField]
    private GameObject matchProfileGO;

    private MatchProfile matchProfile;

    /// <summary>
    /// This is rebuilt on every initGamePool call; two child managers with the same game kind make
    /// Dictionary.Add throw.
    /// </summary>
    private Dictionary<GameKind, MatchManager> gamePool;
    
    private void OnEnable()
    {
        SESSION.deathmatchSupervisor = this;
    }

    private void initGamePool()
    {
        GameKind curGameKind = SESSION.sm.GetGameKind();
        // Passing true includes inactive children, which is needed because all but one manager are
        // deactivated below and must still be found on the next rebuild.
        MatchManager[] mms = GetComponentsInChildren<MatchManager>(true);

        gamePool = new Dictionary<GameKind, MatchManager>();
        foreach (MatchManager mm in mms)
        {
            gamePool.Add(mm.gameKind, mm);

            mm.gameObject.SetActive(mm.gameKind == curGameKind ? true : false);
            if (mm.gameKind == curGameKind)
            {
                // If no child matches the stored kind, SESSION.matchManager keeps its previous
                // value.
                SESSION.matchManager = mm;
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        initGamePool();
        StartCoroutine(MatchWatcher());

        StartCoroutine("oneSecUpdate");
    }

    IEnumerator oneSecUpdate()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);

            if (SESSION.matchManager != null)
            {
                SESSION.matchManager.oneSecUpdate();
            }
        }
    }

    public bool changeGameKind(GameKind gk)
    {
        // When the requested kind is already current, the method returns false and changes
        // nothing.
        if (SESSION.matchManager != null
                && SESSION.matchManager.gameKind == gk)
        {
            return false;
        }

        SESSION.sm.SetGameKind(gk);

        initGamePool();

        // initGamePool has just pointed SESSION.matchManager at the manager for gk, provided such
        // a child exists.
        SESSION.matchManager.initMatch();

        // Leaving the room makes MatchWatcher's inner loop exit, and it waits for the next join
        // before starting a new profile.
        if (SESSION.photonManager.Status == connectionStatus.JoinedRoom)
        {
            SESSION.photonManager.disconnect(true);
        }

        return true;
    }

    public void ConfirmedEating(Item big, Item small)
    {
        // Only eating a SupremeAmeba is handled here; other eaten items and a null eater are
        // ignored.
        if (!(small is SupremeAmeba))
        {
            return;
        }

        if (big == null)
        {
            return;
        }

        // CLIENT
        Dictionary<string, object> matchData = new Dictionary<string, object> {{"teamId", big.GetTeamId()},
                                                                               { "mass", Mathf.RoundToInt(small.GetMass()) }};
        // matchProfile stays null until MatchWatcher has seen a joined room, so earlier events
        // reach only the match manager; the mass sent in matchData is rounded to an int.
        if (matchProfile != null)
        {
            matchProfile.processEventData((int)MatchEventType.eatEvent, matchData);
        }

        SESSION.matchManager.confirmEatingLocal(big, small);
    }

    /// <summary>
    /// Waits until the photon manager exists, then loops forever. Each pass waits for a joined
    /// room, fetches and starts the profile, waits until the room is left, and yields one more
    /// frame before repeating.
    /// </summary>
    private IEnumerator MatchWatcher()
    {
        while (SESSION.photonManager == null)
        {
            yield return null;
        }

        while (true)
        {
            if (SESSION.photonManager.Status != connectionStatus.JoinedRoom)
            {
                while (SESSION.photonManager.Status != connectionStatus.JoinedRoom)
                {
                    yield return null;
                }
            }

            matchProfile = matchProfileGO.GetComponent<MatchProfile>();

            matchProfile.StartMatch();


            while (SESSION.photonManager.Status == connectionStatus.JoinedRoom)
            {
                yield return null;
            }
            yield return null;
        }
    }

    private MatchProfile[] resolveDup(MatchProfile[] mps)
    {
        Debug.LogError("More them one MatchWatcher. Implement cleaner.");
        return mps;
    }
}
