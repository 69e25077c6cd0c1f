/*
 * On the server, ServerBeginCase generates a case from a seed, places its evidence in the scene's
 * rooms and fills the synced lists with room names, placements, the briefing and the answer
 * options. It also keeps private lookups of evidence and positions by id. Clients follow those
 * lists through dirty flags set in Awake, and Update rebuilds the evidence views and room labels
 * from them. An inspection goes from RequestInspect to the server's CmdInspect, which checks the
 * request, records it per client, updates the board and sends the text back to the requester's
 * notebook. ServerResetCase must run before another case can begin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Sherlock.CaseGen;
using Sherlock.CaseGen.Templates;
using Sherlock.Game.Match;
using Sherlock.Game.Player;
using Sherlock.Shared;
using UnityEngine;

namespace Sherlock.Game.Case
{
    /// <summary>Not defterindeki bir inceleme sonucu.</summary>
    public sealed class InspectResult
    {
        public string EvidenceId;
        public string Text;
        public bool IsExpert;
    }

    /// <summary>
    /// Vakayı üretir, kanıtları sahneye yerleştirir, baktırır.
    /// Üretim Sherlock.CaseGen ile ResidenceTemplate ve CaseSize.Prototype kullanılarak yapılır.
    /// Sunucu tek üretici; istemci üretmez.
    /// </summary>
    public sealed class CaseManager : NetworkBehaviour
    {
        /// <summary>
        /// Set in Awake to the most recently created instance and cleared on destroy only by that
        /// same instance.
        /// </summary>
        public static CaseManager Instance { get; private set; }

        // Birleştirme/test için tohum; null ise zaman damgası olur. Aynı tohum = aynı vaka.
        public static ulong? SeedOverride;

        [SerializeField] private RoomAnchor[] _rooms = new RoomAnchor[0];
        [SerializeField] private float _inspectRange = 2.5f;
        /// <summary>
        /// The server accepts reach plus this tolerance: with the defaults, 2.5 + 1.0 = 3.5.
        /// </summary>
        [SerializeField] private float _serverRangeTolerance = 1.0f;

        // Sunucunun yerleştirdiği kanıtlar ve oda adları istemcilere eşitlenir.
        public readonly SyncList<EvidencePlacement> _placements = new SyncList<EvidencePlacement>();
        public readonly SyncList<string> _locationNames = new SyncList<string>();

        // Brifing ve çözüm seçenekleri istemcilere eşitlenir.
        public readonly SyncVar<string> _briefing = new SyncVar<string>(string.Empty);
        public readonly SyncList<CaseOption> _suspectOptions = new SyncList<CaseOption>();
        public readonly SyncList<CaseOption> _weaponOptions = new SyncList<CaseOption>();
        public readonly SyncList<string> _motiveOptions = new SyncList<string>();
        public readonly SyncList<CaseOption> _locationOptions = new SyncList<CaseOption>();

        private readonly Dictionary<string, Evidence> _evidenceById = new Dictionary<string, Evidence>();
        private readonly Dictionary<string, Vector3> _positionById = new Dictionary<string, Vector3>();
        /// <summary>
        /// Keyed by connection ClientId; each set holds the evidence ids that client has inspected,
        /// and repeated inspections collapse into one entry.
        /// </summary>
        private readonly Dictionary<int, HashSet<string>> _inspectedBy = new Dictionary<int, HashSet<string>>();

        private readonly Dictionary<string, EvidenceView> _views = new Dictionary<string, EvidenceView>();
        private Transform _viewRoot;
        /// <summary>
        /// Client-side only; it holds at most one result per evidence id, the latest.
        /// </summary>
        private readonly List<InspectResult> _notebook = new List<InspectResult>();

        private CaseDefinition _case;
        /// <summary>
        /// Starting at -1 makes the first Update apply labels even when no names have arrived yet.
        /// </summary>
        private int _labelsApplied = -1;
        private bool _viewsDirty;
        private bool _labelsDirty;
        private bool _loggedReceipt;

        public event Action<InspectResult> Inspected;

        public float InspectRange => _inspectRange;

        public string Briefing => _briefing.Value;
        public int PlacementCount => _placements.Count;
        public IReadOnlyList<InspectResult> Notebook => _notebook;

        /// <summary>Sunucu tarafındaki vaka; istemcide null.</summary>
        public CaseDefinition ServerCase => _case;

        /// <summary>
        /// Each read copies the synced list into a new list, so callers get a snapshot.
        /// </summary>
        public IReadOnlyList<CaseOption> SuspectOptions => _suspectOptions.ToList();
        public IReadOnlyList<CaseOption> WeaponOptions => _weaponOptions.ToList();
        public IReadOnlyList<string> MotiveOptions => _motiveOptions.ToList();
        public IReadOnlyList<CaseOption> LocationOptions => _locationOptions.ToList();

        /// <summary>Sunucu tarafı, kişi başına inceleme izi.</summary>
        public IReadOnlyCollection<string> ServerInspectedBy(int clientId)
            => _inspectedBy.TryGetValue(clientId, out var s) ? s : Array.Empty<string>();

        public override void Awake()
        {
            base.Awake();
            Instance = this;

            // The handlers only raise flags; Update does the rebuild on the client.
            _placements.OnChange += (op, index, old, item, asServer) => _viewsDirty = true;
            _locationNames.OnChange += (op, index, old, item, asServer) => _labelsDirty = true;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
            if (_viewRoot != null) Destroy(_viewRoot.gameObject);
        }

        private void Update()
        {
            if (!IsClientInitialized) return;

            // Yerleşim boşaldıysa (bağlantı koptu) eski vakanın defteri temizlenir.
            if (_placements.Count == 0 && _notebook.Count > 0) _notebook.Clear();

            // A count mismatch also triggers a rebuild even when no change event raised the flag.
            if (_viewsDirty || _views.Count != _placements.Count)
            {
                _viewsDirty = false;
                RebuildViews();
                if (_views.Count > 0 && !_loggedReceipt)
                {
                    _loggedReceipt = true;
                    Debug.Log($"[İstemci] {_views.Count} kanıt yerleşimi alındı.");
                }
            }

            // Odalar vakanın üretimiyle birlikte adlanır; geç gelirse bu adım tamamlar.
            if (_labelsDirty || _labelsApplied != _locationNames.Count)
            {
                _labelsDirty = false;
                ApplyLabels();
            }
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // Maç yöneticisi yoksa vaka hemen başlatılır.
            if (MatchManager.Instance == null) ServerBeginCase(1);
        }

        [Server]
        public void ServerBeginCase(int round)
        {
            // Does nothing while a case exists; ServerResetCase clears _case first.
            if (_case != null) return;

            // Kök tohum SeedOverride ya da zaman damgası; tur sırası eklenir.
            var root = SeedOverride ?? (ulong)DateTime.UtcNow.Ticks;
            // Round 1 uses the root seed and round 3 uses root + 2; round 0 or below is clamped to
            // the root.
            var seed = root + (ulong)Math.Max(0, round - 1);
            _case = new CaseGenerator().Generate(seed, ResidenceTemplate.Instance, CaseSize.Prototype);
            Debug.Log($"[Sunucu] Vaka üretildi: tohum {seed}, {_case.Evidence.Count} kanıt.");

            // Names are added in the case's location order, which is the same order PlaceEvidence
            // uses to pick rooms and ApplyLabels uses through RoomAnchor.Index.
            _locationNames.Clear();
            foreach (var l in _case.Locations) _locationNames.Add(l.Name);

            // Needs _case to be set already and reuses the same seed, so the same seed gives the
            // same layout.
            PlaceEvidence(seed);

            _briefing.Value = BuildBriefing(_case);

            _suspectOptions.Clear();
            foreach (var s in _case.Suspects) _suspectOptions.Add(new CaseOption { Id = s.Id, Name = s.Person.FullName });
            _weaponOptions.Clear();
            foreach (var w in _case.Weapons) _weaponOptions.Add(new CaseOption { Id = w.Id, Name = w.Name });
            _motiveOptions.Clear();
            foreach (var m in CaseResolution.MotiveOptions(_case)) _motiveOptions.Add(m);
            _locationOptions.Clear();
            foreach (var l in _case.Locations) _locationOptions.Add(new CaseOption { Id = l.Id, Name = l.Name });
        }

        /// <summary>
        /// Yeni maçtan önce vaka/kanıt/inceleme durumunu boşaltır.
        /// </summary>
        [Server]
        public void ServerResetCase()
        {
            // Clearing _placements empties the clients' lists, and their Update then clears the
            // old notebook and destroys the views.
            _case = null;
            _evidenceById.Clear();
            _positionById.Clear();
            _inspectedBy.Clear();
            _placements.Clear();
            _locationNames.Clear();
            _suspectOptions.Clear(); _weaponOptions.Clear(); _motiveOptions.Clear(); _locationOptions.Clear();
            _briefing.Value = string.Empty;
            if (EvidenceBoard.Instance != null) EvidenceBoard.Instance.ServerReset();
            if (InterrogationManager.Instance != null) InterrogationManager.Instance.ServerReset();
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            // İstemci başlarken mevcut durumla görünümler ve oda adları kurulur.
            RebuildViews();
            ApplyLabels();
        }

        private void PlaceEvidence(ulong seed)
        {
            // Konum rastgeleliği vakanın rastgeleliğinden ayrı bir akıştır.
            var rng = new SeededRandom(seed ^ 0xA5A5A5A5A5A5A5A5ul);
            // Counts evidence per room index, with -1 standing for no room; the count before the
            // increment becomes the item's slot.
            var usedInRoom = new Dictionary<int, int>();

            _placements.Clear();
            _evidenceById.Clear();
            _positionById.Clear();

            // Null inspector entries are skipped.
            var rooms = (_rooms ?? Array.Empty<RoomAnchor>()).Where(r => r != null).ToList();
            if (rooms.Count == 0) Debug.LogError("[Sunucu] CaseManager'a hiç oda atanmamış; kanıtlar CaseManager çevresine yerleştiriliyor.");
            var locationIds = _case.Locations.Select(l => l.Id).ToList();

            foreach (var e in _case.Evidence)
            {
                var locationIndex = locationIds.IndexOf(e.LocationId);
                if (locationIndex < 0) { Debug.LogWarning($"[Sunucu] {e.Id} kanıtının mekânı ({e.LocationId}) vakada yok; ilk mekâna konuyor."); locationIndex = 0; }
                // Prefers the room whose Index equals the location's position in the case;
                // otherwise it wraps: location 5 with three rooms and no Index 5 goes to rooms[2].
                var room = rooms.FirstOrDefault(r => r.Index == locationIndex) ?? (rooms.Count > 0 ? rooms[locationIndex % rooms.Count] : null);
                var roomIndex = room != null ? room.Index : -1;
                usedInRoom.TryGetValue(roomIndex, out var slot);
                usedInRoom[roomIndex] = slot + 1;

                Transform[] points = room != null ? room.EvidencePoints.Where(p => p != null).ToArray() : Array.Empty<Transform>();
                Vector3 pos = room != null ? room.transform.position : transform.position;
                // Slots cycle through the room's points: with two points, the third item reuses
                // point 0.
                var position = points.Length > 0 ? points[slot % points.Length].position : pos;
                // Once slots outrun the points, the item is jittered by up to ±0.8 on X and Z;
                // with no points at all, every item is jittered around the room or manager
                // position.
                if (slot >= points.Length) position += new Vector3(rng.Next(-80, 81) / 100f, 0f, rng.Next(-80, 81) / 100f);

                _evidenceById[e.Id] = e;
                _positionById[e.Id] = position;
                // The kind travels with the id and position so clients can build the view without
                // the case.
                _placements.Add(new EvidencePlacement { Id = e.Id, Position = position, Kind = e.Kind });
            }
        }

        private static string BuildBriefing(CaseDefinition c)
        {
            // Brifinge yalnız kurban ve şüpheliler girer.
            var b = new StringBuilder();
            b.AppendLine(c.Title);
            b.AppendLine($"Kurban: {c.Victim.FullName} ({c.Victim.Occupation})");
            b.AppendLine("Şüpheliler:");
            foreach (var s in c.Suspects)
                b.AppendLine($"  - {s.Person.FullName}, {s.Person.Occupation} ({s.RelationToVictim}): \"{s.AlibiClaim}\"");
            return b.ToString();
        }

        public void RequestInspect(string evidenceId) => CmdInspect(evidenceId);

        [ServerRpc(RequireOwnership = false)]
        private void CmdInspect(string evidenceId, NetworkConnection sender = null)
        {
            // FishNet fills in sender with the calling connection; a call without one is dropped.
            if (sender == null || string.IsNullOrEmpty(evidenceId)) return;
            // Üç kapı: soruşturma fazı, gerçek kanıt, mesafe — istemcinin söylediğine inanılmaz.
            if (MatchManager.Instance != null && MatchManager.Instance.Phase != MatchPhase.Investigation) return;
            if (!_evidenceById.TryGetValue(evidenceId, out var evidence)) return;
            // Distance is measured from the connection's first spawned object, which the code
            // treats as the player.
            var obj = sender.FirstObject;
            if (obj == null) return;
            float range = _inspectRange + _serverRangeTolerance;
            if (Vector3.Distance(obj.transform.position, _positionById[evidenceId]) > range) return;

            var identity = obj.GetComponent<PlayerIdentity>();
            // The reading is expert only when the player's PlayerIdentity unit can read this
            // evidence; without a PlayerIdentity, the surface text is sent.
            var expert = identity != null && evidence.CanRead(identity.Unit);

            // The per-client record is created on the first inspection.
            if (!_inspectedBy.TryGetValue(sender.ClientId, out var seen))
                _inspectedBy[sender.ClientId] = seen = new HashSet<string>();
            seen.Add(evidenceId);

            // Pano sunucuda güncellenir; metin yalnızca isteyen istemciye gider.
            if (EvidenceBoard.Instance != null) EvidenceBoard.Instance.ServerOnInspected(evidence);
            // The server keeps no notebook of its own; only the requesting connection receives the
            // text.
            TargetInspectResult(sender, evidenceId, expert ? evidence.ExpertText : evidence.SurfaceText, expert);
        }

        /// <summary>
        /// Suçlamayı sunucuda denetler: vaka var, faz suçlama, şüpheli/silah/neden vakanın
        /// seçeneklerinden. Kabul edileni MatchManager oyuncu başına saklar.
        /// </summary>
        [Server]
        public bool ServerAccuse(int clientId, string suspectId, string weaponId, string motive)
        {
            if (_case == null) return false;
            if (MatchManager.Instance != null && MatchManager.Instance.Phase != MatchPhase.Accusation) return false;
            if (CaseResolution.IsValid(_case, new Accusation(suspectId, weaponId, motive))) return true;
            Debug.Log($"[Sunucu] {clientId} numaralı oyuncunun suçlaması geçersiz.");
            return false;
        }

        [TargetRpc]
        private void TargetInspectResult(NetworkConnection target, string evidenceId, string text, bool isExpert)
        {
            AddToNotebook(target, evidenceId, text, isExpert);
        }

        private void AddToNotebook(NetworkConnection c, string evidenceId, string text, bool isExpert)
        {
            var result = new InspectResult { EvidenceId = evidenceId, Text = text, IsExpert = isExpert };
            // Inspecting again replaces the earlier entry, for example a surface reading with an
            // expert one.
            _notebook.RemoveAll(r => r.EvidenceId == evidenceId);
            _notebook.Add(result);
            if (_views.TryGetValue(evidenceId, out var view)) view.MarkInspected();
            // Views are marked and the event raised after the notebook is updated, so listeners
            // see the new entry.
            Inspected?.Invoke(result);
        }

        // --- yardımcılar -----

        public EvidenceView FindNearest(Vector3 position, float range)
        {
            EvidenceView best = null;
            // Starting at range limits the search to views within reach; because of <=, a later
            // view at equal distance wins.
            float bestDistance = range;
            foreach (var v in _views.Values)
            {
                float d = Vector3.Distance(position, v.transform.position);
                if (d <= bestDistance) { best = v; bestDistance = d; }
            }
            return best;
        }

        private void RebuildViews()
        {
            // Created on first use and destroyed in OnDestroy along with all views.
            if (_viewRoot == null) _viewRoot = new GameObject("Kanıtlar").transform;
            var wanted = new HashSet<string>(_placements.Select(p => p.Id));
            // Keys are copied first because the dictionary is changed inside the loop.
            foreach (var id in _views.Keys.Where(id => !wanted.Contains(id)).ToList())
            {
                Destroy(_views[id].gameObject);
                _views.Remove(id);
            }
            foreach (var p in _placements)
            {
                if (_views.ContainsKey(p.Id)) continue;
                var v = EvidenceView.Create(p.Id, p.Kind, p.Position, _viewRoot);
                // Geç bağlanan/yeniden başlayan istemci: daha önce incelenmiş işaretler görünür.
                if (_notebook.Any(r => r.EvidenceId == p.Id)) v.MarkInspected();
                _views[p.Id] = v;
            }
        }

        private void ApplyLabels()
        {
            // Rooms whose Index has no name yet get an empty label; recording the count stops
            // Update from applying labels again until it changes.
            foreach (var r in _rooms) if (r != null) r.SetLabel(r.Index < _locationNames.Count ? _locationNames[r.Index] : string.Empty);
            _labelsApplied = _locationNames.Count;
        }
    }
}
