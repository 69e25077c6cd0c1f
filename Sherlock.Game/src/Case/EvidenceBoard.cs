/*
 * Keeps the shared evidence board on the server and replicates it to clients as synced lists of
 * pinned clue cards, labelled links between cards and crossed-off suspects, which only server code
 * writes. Clients call the Request methods, which send server RPCs. Each command first passes
 * OpenCase, which checks for a sender, a loaded case and an open phase, then validates its input
 * before changing a list. Inspections reported through ServerOnInspected feed a bot analysis queue
 * for specialist roles no player holds. Update drains due jobs each frame, pins expert cards under
 * a bot name and mirrors the queue into _botPending so clients can show countdowns through
 * SecondsUntil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Sherlock.Game.Match;
using Sherlock.Game.Player;
using Sherlock.Shared;

namespace Sherlock.Game.Case;

/// <summary>2D delil panosu + kendi board'larını basan eleme notu.</summary>
public sealed class EvidenceBoard : NetworkBehaviour
{
    public static EvidenceBoard Instance { get; private set; }

    /// <summary>
    /// Holds at most one card per evidence id, because both pin paths look the id up with
    /// IndexOfPinned and replace the card in place rather than adding a second one.
    /// </summary>
    public readonly SyncList<PinnedCard> _pinned = new();
    /// <summary>
    /// Endpoints are stored in the order BoardLinkKey gives as A and B, and CmdUnlink compares
    /// through the same key type, so the order a client passes does not matter.
    /// </summary>
    public readonly SyncList<BoardLink> _links = new();
    public readonly SyncList<Elimination> _eliminated = new();

    /// <summary>
    /// When set, this is used for every unit in place of BotAnalysisQueue.DefaultSeconds. The
    /// lambda built in OnStartServer reads it on each call rather than copying it once.
    /// </summary>
    public static double? BotSecondsOverride;
    /// <summary>
    /// Created only in OnStartServer, so it stays null on pure clients, which is why Update and
    /// ServerOnInspected return early without it.
    /// </summary>
    private BotAnalysisQueue _botQueue;

    /// <summary>
    /// Replicated mirror of the server queue that SyncBotPending rebuilds whole; clients read it
    /// through BotQueue.
    /// </summary>
    public readonly SyncList<BotPending> _botPending = new();

    /// <summary>
    /// Each accessor returns a ToList snapshot, so callers iterating it are not affected by later
    /// network updates.
    /// </summary>
    public IReadOnlyList<PinnedCard> Pinned => _pinned.ToList();
    public IReadOnlyList<BoardLink> Links => _links.ToList();
    public IReadOnlyList<Elimination> Eliminated => _eliminated.ToList();
    public IReadOnlyList<BotPending> BotQueue => _botPending.ToList();

    public static bool IsOpenPhase(MatchPhase phase) =>
        phase is MatchPhase.Investigation or MatchPhase.Accusation;

    public static string BotName(InvestigationUnit unit) =>
        PlayerIdentity.UnitName(unit) + " (bot)";

    public float SecondsUntil(BotPending job)
    {
        if (TimeManager == null) return 0f;
        // ReadyTick is widened to long before subtracting, so a job already past due gives a
        // negative count instead of wrapping. For example, ReadyTick 120, Tick 100 and TickDelta
        // 0.02 give 0.4 seconds, while a past tick clamps to 0.
        var remaining = (long)job.ReadyTick - TimeManager.Tick;
        return UnityEngine.Mathf.Max(0f, (float)(remaining * TimeManager.TickDelta));
    }

    public override void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        // Clears the instance only while it still points here, so destroying an older board does
        // not unset a newer one.
        if (Instance == this) Instance = null;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        _botQueue = new BotAnalysisQueue(u =>
            BotSecondsOverride ?? BotAnalysisQueue.DefaultSeconds(u));
    }

    private void Update()
    {
        if (!IsServerInitialized || _botQueue == null) return;
        // Bots are paused outside Investigation and Accusation; with no MatchManager, the phase
        // check is skipped.
        if (MatchManager.Instance != null && !IsOpenPhase(MatchManager.Instance.Phase))
            return;

        // The count is taken before SetBotUnits, so a change in pending jobs caused by refreshing
        // the bot units also triggers a resync even when nothing came due.
        var before = _botQueue.Pending.Count;
        _botQueue.SetBotUnits(CurrentBotUnits());
        var ready = _botQueue.CollectDue(ServerNow());
        foreach (var job in ready)
            ServerPinAsBot(job);
        // Resyncs only on change, which avoids clearing and rebuilding the replicated list every
        // frame.
        if (ready.Count > 0 || before != _botQueue.Pending.Count) SyncBotPending();
    }

    /// <summary>Yalnız sunucu: oyuncu bir delile baktı → otomatik analiz kuyruğa girer.</summary>
    [Server]
    public void ServerOnInspected(Evidence evidence)
    {
        if (_botQueue == null || evidence == null)
            return;

        // Uzman zaten uzmanlık kartı astıysa analize gerek kalmadı.
        var i = IndexOfPinned(evidence.Id);
        if (i >= 0 && _pinned[i].IsExpert) return;

        // Bot units are refreshed first, so the submission is judged against the roles no player
        // currently holds.
        _botQueue.SetBotUnits(CurrentBotUnits());
        if (_botQueue.Submit(evidence.Id, evidence.ReadableBy, ServerNow()))
            SyncBotPending();
    }

    private void ServerPinAsBot(BotAnalysisJob job)
    {
        // The job carries only an id, so the evidence is looked up again. If the case is gone or
        // no longer has that id, the job is dropped silently.
        var c = CaseManager.Instance != null ? CaseManager.Instance.ServerCase : null;
        var evidence = c?.Evidence.FirstOrDefault(e => e.Id == job.EvidenceId);
        if (evidence == null)
            return;

        var card = new PinnedCard
        {
            EvidenceId = evidence.Id,
            Text = evidence.ExpertText,
            IsExpert = true,
            PinnedBy = BotName(job.Unit)
        };
        // Adds a new card or upgrades a surface card to the expert one. An expert card already on
        // the board, whether from a player or another bot, is left as it is.
        var idx = IndexOfPinned(evidence.Id);
        if (idx < 0)
            _pinned.Add(card);
        else if (!_pinned[idx].IsExpert)
            _pinned[idx] = card;

        UnityEngine.Debug.Log($"[Sunucu] {card.PinnedBy} {evidence.Id} analizini panoya astı.");
    }

    /// <summary>
    /// Returns the match's bot roles minus every unit held by a connected player, or an empty
    /// sequence without a MatchManager. ToList fixes the result at call time.
    /// </summary>
    private static IEnumerable<InvestigationUnit> CurrentBotUnits()
    {
        var mm = MatchManager.Instance;
        if (mm == null) return Enumerable.Empty<InvestigationUnit>();
        var taken = new HashSet<InvestigationUnit>(
            PlayerIdentity.All.Where(p => p != null && p.HasUnit).Select(p => p.Unit));
        return mm.BotUnits.Where(u => !taken.Contains(u)).ToList();
    }

    /// <summary>
    /// Server time in seconds from the tick count; for example, tick 500 at TickDelta 0.02 is 10
    /// seconds. The queue's ReadyAt uses this scale, and SyncBotPending converts it back to ticks.
    /// </summary>
    private double ServerNow() => TimeManager.Tick * TimeManager.TickDelta;

    private void SyncBotPending()
    {
        _botPending.Clear();
        foreach (var job in _botQueue.Pending)
            _botPending.Add(new BotPending
            {
                EvidenceId = job.EvidenceId,
                Unit = job.Unit,
                ReadyTick = (uint)Math.Ceiling(job.ReadyAt / TimeManager.TickDelta)
            });
    }

    // ---------- herkese açık ----------

    public void RequestPin(string evidenceId) => CmdPin(evidenceId);
    /// <summary>
    /// These wrappers may be called by any client because the RPCs do not require ownership;
    /// FishNet fills in the sender connection on the server.
    /// </summary>
    public void RequestLink(string fromCard, string toCard, string label) => CmdLink(fromCard, toCard, label);
    public void RequestUnlink(string fromCard, string toCard) => CmdUnlink(fromCard, toCard);
    public void RequestToggleElimination(string suspectId) => CmdToggleElimination(suspectId);

    // ---------- komutlar ----------

    [ServerRpc(RequireOwnership = false)]
    private void CmdPin(string evidenceId, NetworkConnection sender = null)
    {
        var c = OpenCase(sender);
        if (c == null || string.IsNullOrEmpty(evidenceId)) return;
        // A player may pin only evidence the server recorded as inspected by that client. OpenCase
        // has already ensured sender is not null.
        if (!CaseManager.Instance.ServerInspectedBy(sender.ClientId).Contains(evidenceId)) return;

        var evidence = c.Evidence.FirstOrDefault(e => e.Id == evidenceId);
        if (evidence == null) return;

        var identity = Identity(sender);
        // The card is an expert card only when the sender holds a unit that can read this clue;
        // otherwise it shows the surface text.
        var expert = identity != null && identity.HasUnit && evidence.CanRead(identity.Unit);

        // For an existing card, only a reader can overwrite it, and only when it is still a
        // surface card.
        var i = IndexOfPinned(evidenceId);
        if (i >= 0)
        {
            // Uzmanlık kartı üzerine biri gönderi astıysa sessizce yok say;
            // kart hiçbir koşulda gönderiye geçmez ve yerini başkası tutmaz.
            if (!expert || _pinned[i].IsExpert) return;
            _pinned[i] = Card(evidence, true, identity);
        }
        else
        {
            _pinned.Add(Card(evidence, expert, identity));
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void CmdLink(string fromCard, string toCard, string label, NetworkConnection sender = null)
    {
        var c = OpenCase(sender);
        if (c == null) return;
        // CanLink receives the current links as keys and a callback that checks each endpoint
        // against the case. An evidence card counts as existing only once it is pinned.
        if (!BoardRules.CanLink(_links.Select(l => new BoardLinkKey(l.From, l.To)), fromCard, toCard,
            id => CardExists(c, id))) return;
        var key = new BoardLinkKey(fromCard, toCard);
        // The label goes through CleanLabel, and the sender's display name is recorded, or "?"
        // without an identity.
        _links.Add(new BoardLink { From = key.A, To = key.B, Label = BoardRules.CleanLabel(label), By = NameOf(sender) });
    }

    [ServerRpc(RequireOwnership = false)]
    private void CmdUnlink(string fromCard, string toCard, NetworkConnection sender = null)
    {
        if (OpenCase(sender) == null) return;
        var key = new BoardLinkKey(fromCard, toCard);
        // Iterates backwards so RemoveAt does not skip the element after a removal, and every
        // matching link is removed, duplicates included.
        for (var i = _links.Count - 1; i >= 0; i--)
            if (new BoardLinkKey(_links[i].From, _links[i].To).Equals(key)) _links.RemoveAt(i);
    }

    [ServerRpc(RequireOwnership = false)]
    private void CmdToggleElimination(string suspectId, NetworkConnection sender = null)
    {
        var c = OpenCase(sender);
        // Ignores suspect ids that are not in the case.
        if (c == null || c.Suspects.All(s => s.Id != suspectId)) return;

        // Works as a toggle: an existing entry is removed and the method returns, otherwise one is
        // added. This keeps each suspect in the list at most once.
        for (var i = 0; i < _eliminated.Count; i++)
            if (_eliminated[i].SuspectId == suspectId) { _eliminated.RemoveAt(i); return; }
        _eliminated.Add(new Elimination { SuspectId = suspectId, By = NameOf(sender) });
    }

    // ---------- sunucu ----------

    [Server]
    public void ServerReset()
    {
        _pinned.Clear();
        _links.Clear();
        _eliminated.Clear();
        // The null-conditional is needed because the queue exists only after OnStartServer.
        _botQueue?.Reset();
        _botPending.Clear();
    }

    /// <summary>Komut talebi: vaka bu bağlantıya açık mı (oyuncu, duyurulmuş, soruşturma aşaması)?</summary>
    private CaseDefinition OpenCase(NetworkConnection sender)
    {
        // Returning null rejects the command.
        if (sender == null || CaseManager.Instance == null || CaseManager.Instance.ServerCase == null)
            return null;
        if (MatchManager.Instance != null && !IsOpenPhase(MatchManager.Instance.Phase)) return null;
        return CaseManager.Instance.ServerCase;
    }

    private bool CardExists(CaseDefinition c, string cardId)
    {
        // BoardRules.TryParse splits a card id into a kind and an id; an id it cannot parse is
        // treated as no card.
        if (!BoardRules.TryParse(cardId, out var kind, out var id)) return false;
        return kind switch
        {
            BoardCardKind.Suspect => c.Suspects.Any(s => s.Id == id),
            BoardCardKind.Weapon => c.Weapons.Any(w => w.Id == id),
            BoardCardKind.Location => c.Locations.Any(l => l.Id == id),
            BoardCardKind.Evidence => IndexOfPinned(id) >= 0,
            _ => false
        };
    }

    private int IndexOfPinned(string evidenceId)
    {
        for (var i = 0; i < _pinned.Count; i++)
            if (_pinned[i].EvidenceId == evidenceId) return i;
        return -1;
    }

    /// <summary>
    /// A non-expert card carries SurfaceText, and PinnedBy is "?" when the connection has no
    /// identity.
    /// </summary>
    private static PinnedCard Card(Evidence e, bool expert, PlayerIdentity by) => new()
    {
        EvidenceId = e.Id,
        Text = expert ? e.ExpertText : e.SurfaceText,
        IsExpert = expert,
        PinnedBy = by != null ? by.DisplayName : "?"
    };

    /// <summary>
    /// Takes the identity from the connection's first object, and gives null when there is none.
    /// </summary>
    private static PlayerIdentity Identity(NetworkConnection conn) =>
        conn != null && conn.FirstObject != null ? conn.FirstObject.GetComponent<PlayerIdentity>() : null;

    private static string NameOf(NetworkConnection conn)
    {
        var id = Identity(conn);
        return id != null ? id.DisplayName : "?";
    }
}
