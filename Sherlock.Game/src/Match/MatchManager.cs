/*
 * Drives one round through Lobby, Investigation, Accusation and Resolution on the server, and
 * exposes the phase, timer, bot units and results to every client through synced fields. Client
 * requests arrive as ServerRpcs, and each is honoured only when the sender is the lowest connected
 * ClientId. Each phase change goes through a Server method that first checks the current phase, so
 * a duplicate or late request does nothing. Phase deadlines are stored as a server tick, and
 * Update polls that tick to advance automatically. Case content, accusation checks and scoring are
 * delegated to CaseManager and CaseResolution, keyed by ClientId and the round number.
 */
using System.Collections.Generic;
using System.Linq;
using FishNet.Component.Spawning;
using FishNet.Connection;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Sherlock.Game.Case;
using Sherlock.Game.Player;
using Sherlock.Shared;
using Sherlock.CaseGen;
using UnityEngine;

namespace Sherlock.Game.Match
{
    /// <summary>Maçın fazını taşır: Investigation → Accusation → Resolution.</summary>
    public sealed class MatchManager : NetworkBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only if it still points at this object, so a newer
        /// instance is not cleared by an older one being destroyed.
        /// </summary>
        public static MatchManager Instance { get; private set; }

        /// <summary>Test kancası: doluysa o faz süresi bunu kullanır (ör. gerçek oturum yerine 8 sn).</summary>
        public static float? InvestigationSecondsOverride;
        /// <summary>
        /// A non-null override replaces the serialized duration when a phase timer starts, for
        /// example in tests.
        /// </summary>
        public static float? AccusationSecondsOverride;

        [Tooltip("Soruşturma süresi (saniye). Süre dolunca suçlamaya geçilir.")]
        [SerializeField] private float _investigationSeconds = 900f;
        [Tooltip("Suçlama süresi (saniye). Süre dolunca çözüm açılır.")]
        [SerializeField] private float _accusationSeconds = 120f;

        public readonly SyncVar<MatchPhase> _phase = new(MatchPhase.Lobby);
        public readonly SyncList<InvestigationUnit> _botUnits = new();
        public readonly SyncVar<int> _accusationCount = new();

        /// <summary>Lobi turu: vakadan dönüldükçe artar.</summary>
        public readonly SyncVar<int> _round = new(1);
        /// <summary>Faz bitişi (sunucu zamanı, tick). 0 = süre yok.</summary>
        public readonly SyncVar<uint> _phaseEndTick = new();
        /// <summary>Vaka doğru çözüldü mü?</summary>
        public readonly SyncVar<bool> _solved = new();
        /// <summary>Çözüm açıklaması.</summary>
        public readonly SyncVar<string> _resolutionText = new(string.Empty);
        /// <summary>Herkesin final skoru — tüm istemcilere gider.</summary>
        public readonly SyncList<PlayerResult> _results = new();

        /// <summary>Hangi oyuncu hangi suçlamayı yaptı (sadece sunucu).</summary>
        private readonly Dictionary<int, Accusation> _accusations = new();

        /// <summary>Faz bitişini şimdiden verilen saniye sonrasına kurar; 0 veya altı = süre yok.</summary>
        [Server]
        private void StartPhaseTimer(float seconds)
        {
            // TimeToTicks converts seconds to ticks at the current tick rate. For example, at 20
            // ticks per second a 120 s phase is 2400 ticks, so starting at tick 1000 gives an end
            // tick of 3400. Zero stays reserved for having no timer.
            _phaseEndTick.Value = seconds > 0 ? TimeManager.Tick + TimeManager.TimeToTicks(seconds) : 0;
        }

        public MatchPhase Phase => _phase.Value;
        /// <summary>
        /// ToList builds a new list on every read, so callers get a snapshot rather than the live
        /// SyncList.
        /// </summary>
        public IReadOnlyList<InvestigationUnit> BotUnits => _botUnits.ToList();
        public int AccusationCount => _accusationCount.Value;
        public int Round => _round.Value;

        /// <summary>Fazın bitmesine ne kadar kaldı, saniye.</summary>
        public float SecondsRemaining
        {
            get
            {
                // -1 signals that no timer is running, which lets the UI tell that apart from a
                // timer that reached zero.
                if (_phaseEndTick.Value == 0 || TimeManager == null) return -1;
                // The cast to long lets an overdue deadline go negative instead of wrapping around
                // as an unsigned value. The result is then clamped to 0 below.
                var left = (long)_phaseEndTick.Value - TimeManager.Tick;
                return Mathf.Max(0f, (float)(left * TimeManager.TickDelta));
            }
        }
        public bool Solved => _solved.Value;
        public string ResolutionText => _resolutionText.Value;
        public IReadOnlyList<PlayerResult> Results => _results.ToList();

        /// <summary>Odayı kuran kişi = en düşük bağlı ClientId. Başlatma, faz ilerletme ve sıfırlama
        /// istekleri sadece bu oyuncudan kabul edilir.</summary>
        public static int RoomOwnerId
            => PlayerIdentity.All.Where(p => p != null && p.ClientId >= 0).Select(p => p.ClientId).DefaultIfEmpty(-1).Min();

        public override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        private void Update()
        {
            // The server alone advances phases by timeout. Clients see the same tick but never act
            // on it.
            if (!IsServerInitialized || _phaseEndTick.Value == 0 || TimeManager.Tick < _phaseEndTick.Value) return;
            // ServerResolve sets the end tick to 0, which stops this polling once Resolution is
            // reached.
            if (_phase.Value == MatchPhase.Investigation) ServerBeginAccusation();
            else if (_phase.Value == MatchPhase.Accusation) ServerResolve();
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>Oda sahibi vakayı başlatır.</summary>
        public void RequestStart() => CmdStart();

        [ServerRpc(RequireOwnership = false)]
        private void CmdStart(NetworkConnection sender = null)
        {
            // RoomOwnerId is the minimum ClientId among connected identities, or -1 when there are
            // none. A null sender or any other client is refused and logged.
            if (sender == null || sender.ClientId != RoomOwnerId)
            {
                Debug.Log($"[Sunucu] Başlatma reddedildi: istek {sender?.ClientId}, oda sahibi {RoomOwnerId}.");
                return;
            }
            ServerStartMatch();
        }

        [Server]
        public void ServerStartMatch()
        {
            // Guards against a second start, because assignments and the case would otherwise be
            // rebuilt mid-round.
            if (_phase.Value != MatchPhase.Lobby) return;

            // Her oyuncu seçtiğini aldı; boş kalan birimler bota.
            var assigned = UnitAssignment.CompleteAssignments(PlayerIdentity.Selections());
            // Only players present in the completed assignment get a unit. Identities without an
            // entry are left unchanged.
            foreach (var p in PlayerIdentity.All.Where(p => p != null && assigned.ContainsKey(p.ClientId)))
                p.SetUnit(assigned[p.ClientId]);

            // Bots must be recomputed after SetUnit, because RefreshBots reads the units players
            // now hold.
            RefreshBots();
            _phase.Value = MatchPhase.Investigation;
            StartPhaseTimer(InvestigationSecondsOverride ?? _investigationSeconds);

            Debug.Log($"[Sunucu] Vaka başladı: {assigned.Count} oyuncu, {_botUnits.Count} bot birim.");

            // The case is seeded with the current round number, so each lobby round can produce a
            // different case.
            if (CaseManager.Instance != null)
                CaseManager.Instance.ServerBeginCase(_round.Value);
        }

        [Server]
        public void ServerAssignLateJoiner(PlayerIdentity player)
        {
            // The full assignment is recomputed from all current selections, but it is applied
            // only to the joining player. Everyone else keeps their unit, and the newcomer's unit
            // is then removed from the bot list.
            var assigned = UnitAssignment.CompleteAssignments(PlayerIdentity.Selections());
            if (assigned.TryGetValue(player.ClientId, out var unit))
                player.SetUnit(unit);
            RefreshBots();
        }

        /// <summary>Oda sahibi süre beklemeden soruşturmayı bitirir, suçlama aşamasına geçer.</summary>
        public void RequestBeginAccusation() => CmdBeginAccusation();

        [ServerRpc(RequireOwnership = false)]
        private void CmdBeginAccusation(NetworkConnection sender = null)
        {
            if (sender == null || sender.ClientId != RoomOwnerId) return;
            ServerBeginAccusation();
        }

        [Server]
        public void ServerBeginAccusation()
        {
            // Both the timeout in Update and the owner's early request go through this check, so
            // only the first call takes effect.
            if (_phase.Value != MatchPhase.Investigation) return;
            _phase.Value = MatchPhase.Accusation;
            StartPhaseTimer(AccusationSecondsOverride ?? _accusationSeconds);
            Debug.Log("[Sunucu] Suçlama aşaması başladı.");
        }

        /// <summary>Oyuncu suçlamasını yollar (aday kimliği + silah kimliği + motif).</summary>
        public void SubmitAccusation(string suspectId, string weaponId, string motive)
            => CmdAccuse(suspectId, weaponId, motive);

        [ServerRpc(RequireOwnership = false)]
        private void CmdAccuse(string suspectId, string weaponId, string motive, NetworkConnection sender = null)
        {
            // A missing sender maps to -1 and is dropped. ServerAccuse checks the case, the phase
            // and the options; a resend replaces the player's accusation but counts once, and the
            // resolution opens by itself once every connected player has accused.
            var pid = sender?.ClientId ?? -1;
            if (CaseManager.Instance == null || pid < 0) return;
            if (!CaseManager.Instance.ServerAccuse(pid, suspectId, weaponId, motive)) return;
            if (!_accusations.ContainsKey(pid)) _accusationCount.Value += 1;
            _accusations[pid] = new Accusation(suspectId, weaponId, motive);
            if (PlayerIdentity.All.Where(p => p != null && p.ClientId >= 0).All(p => _accusations.ContainsKey(p.ClientId)))
                ServerResolve();
        }

        /// <summary>Oda sahibi sonuçlandırmayı başlatır.</summary>
        public void RequestResolve() => CmdResolve();

        [ServerRpc(RequireOwnership = false)]
        private void CmdResolve(NetworkConnection sender = null)
        {
            if (sender == null || sender.ClientId != RoomOwnerId) return;
            ServerResolve();
        }

        /// <summary>Suçlamaları puanla ve çözümü ilan et — herkes aynı anda görür.</summary>
        [Server]
        public void ServerResolve()
        {
            var c = CaseManager.Instance != null ? CaseManager.Instance.ServerCase : null;
            // Resolution needs a built case and the Accusation phase. Otherwise nothing changes,
            // and the end tick is left as it is.
            if (c == null || _phase.Value != MatchPhase.Accusation) return;

            _results.Clear();
            // Sorting by ClientId gives every client the same results order.
            foreach (var p in PlayerIdentity.All.Where(p => p != null && p.ClientId >= 0).OrderBy(p => p.ClientId))
            {
                // A player with no entry gets a null accusation, which shows as Accused false and
                // is still passed to scoring.
                _accusations.TryGetValue(p.ClientId, out var a);
                // Scoring also takes the list of evidence the player inspected, which feeds
                // EvidenceFound.
                var score = CaseResolution.Score(c, a, CaseManager.Instance.ServerInspectedBy(p.ClientId));
                _results.Add(new PlayerResult
                {
                    Name = p.DisplayName,
                    Points = score.Points,
                    Accused = a != null,
                    KillerCorrect = score.KillerCorrect,
                    WeaponCorrect = score.WeaponCorrect,
                    MotiveCorrect = score.MotiveCorrect,
                    EvidenceFound = score.CriticalEvidenceFound,
                });
            }

            _solved.Value = CaseResolution.IsSolved(c, _accusations.Values);
            _resolutionText.Value = CaseResolution.Explain(c);
            _phase.Value = MatchPhase.Resolution;
            // Clearing the deadline means Resolution has no timer and lasts until the owner starts
            // a new case.
            _phaseEndTick.Value = 0;
            Debug.Log($"[Sunucu] Çözüm açıldı: vaka {(_solved.Value ? "çözüldü" : "çözülemedi")}, {_accusations.Count} suçlama.");
        }

        /// <summary>Oda sahibi yeni vaka oyununa döndürür: herkes lobide (spawn noktalarına), vaka sıfır.</summary>
        public void RequestNewCase() => CmdNewCase();

        [ServerRpc(RequireOwnership = false)]
        private void CmdNewCase(NetworkConnection sender = null)
        {
            if (sender == null || sender.ClientId != RoomOwnerId) return;
            // A new case is accepted only from Resolution, so the owner cannot wipe a round in
            // progress.
            if (_phase.Value == MatchPhase.Resolution) ServerResetToLobby();
        }

        [Server]
        public void ServerResetToLobby()
        {
            _accusations.Clear();
            _accusationCount.Value = 0;
            _results.Clear();
            _solved.Value = false;
            _resolutionText.Value = string.Empty;
            _botUnits.Clear();

            // The list is ordered by ClientId, so the room owner always lands on the first spawn
            // point.
            var players = PlayerIdentity.All.Where(p => p != null && p.ClientId >= 0).OrderBy(p => p.ClientId).ToList();
            foreach (var p in players) p.ClearUnit();

            // Vakayı temizle.
            if (CaseManager.Instance != null) CaseManager.Instance.ServerResetCase();

            // Herkesi lobi spawn noktalarına toplar.
            var spawner = Object.FindAnyObjectByType<PlayerSpawner>();
            var spawns = spawner != null ? spawner.Spawns.Where(t => t != null).ToArray() : new Transform[0];
            // Spawn points are reused with a modulo. For example, with 5 players and 3 spawns,
            // players 3 and 4 go to spawns 0 and 1. With no spawns, nobody is moved.
            for (var i = 0; i < players.Count && spawns.Length > 0; i++)
            {
                var motor = players[i].GetComponent<PlayerMotor>();
                if (motor != null) motor.Teleport(spawns[i % spawns.Length].position);
            }

            _phaseEndTick.Value = 0;
            // The round is raised before returning to Lobby, so the next ServerBeginCase receives
            // a new round number.
            _round.Value += 1;
            _phase.Value = MatchPhase.Lobby;
            Debug.Log($"[Sunucu] Yeni vaka: tur {_round.Value}, herkes lobide.");
        }

        private void RefreshBots()
        {
            // Units already held by players are excluded. BotUnits returns the units left over for
            // bots, and these replace the whole synced list.
            var taken = PlayerIdentity.All.Where(p => p != null && p.HasUnit).Select(p => p.Unit);
            _botUnits.Clear();
            foreach (var u in UnitAssignment.BotUnits(taken)) _botUnits.Add(u);
        }
    }
}
