// Server: sorgu hakkı birime göre, bağlantı + şüpheli başına sayılır. Cevap
// yalnız sorana gönderilir. Yalan jetonu yalnız Sorgu birimine işaret
// olarak geçer — o da yalnız onu sorana.

using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Object;
using Sherlock.CaseGen;
using Sherlock.Game.Match;
using Sherlock.Game.Player;
using Sherlock.Shared;
using UnityEngine;

namespace Sherlock.Game.Case
{
    /// <summary>Soru merkezi: konuşma, hak sayacı, NPC'ler, hatırlatma paneli.</summary>
    public sealed class InterrogationManager : NetworkBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so the most recently awakened manager is the one
        /// other code reaches through this property.
        /// </summary>
        public static InterrogationManager Instance { get; private set; }

        /// <summary>Yeni bir cevap satırı geldi.</summary>
        public event System.Action<InterrogationLine> Answered;

        /// <summary>Bu istemcinin aldığı cevaplar, geliş sırasıyla.</summary>
        public IReadOnlyList<InterrogationLine> Transcript => _transcript;

        /// <summary>HUD için: bu şüpheliye kalan hak (bilinmiyorsa -1).</summary>
        public int RemainingFor(string suspectId) =>
            _remaining.TryGetValue(suspectId, out int n) ? n : -1;

        void Awake() => Instance = this;

        void OnDestroy()
        {
            // The identity check stops an older copy being destroyed from clearing a newer
            // instance's reference.
            if (Instance == this) Instance = null;
            // Every NPC figure is a child of this root, so destroying it removes them all at once.
            if (_npcRoot != null) Destroy(_npcRoot.gameObject);
        }

        /// <summary>
        /// Clears only the server's per-connection question counts. Client transcripts and
        /// remaining counts are cleared separately, by Update, once the suspect list is empty.
        /// </summary>
        [Server]
        public void ServerReset() => _asked.Clear();

        // ---- Client: NPC'ler vakaya göre sahnede ------------------------------

        // NPC'ler vaka geldikten sonra — sahneye basit figür + üstünde isim.
        void Update()
        {
            if (!IsClientInitialized || CaseManager.Instance == null) return;
            var suspects = CaseManager.Instance.SuspectOptions;
            if (suspects.Count == 0)
            {
                // Vaka bitince eski sorgu kaydı ve NPC'ler sonraki maça taşmasın.
                if (_transcript.Count > 0 || _npcViews.Count > 0)
                {
                    // Remaining counts are dropped together with the transcript, so RemainingFor
                    // returns -1 again until the next answer arrives.
                    _transcript.Clear(); _remaining.Clear();
                    foreach (var n in _npcViews.Values)
                        if (n != null) Destroy(n.gameObject);
                    _npcViews.Clear();
                }
                return;
            }
            // Rebuilds whenever the number of figures differs from the number of suspects. For
            // example, with 0 figures and 4 suspects on the first frame after the case arrives, it
            // builds 4 figures; after that the counts match and no rebuild happens each frame.
            if (suspects.Count > 0 && _npcViews.Count != suspects.Count)
                BuildNpcs(suspects);
        }


        // ---- Client: sorma + cevap --------------------------------------------
        public void Ask(string suspectId, InterrogationTopic topic,
            string evidenceId = null) =>
            CmdAsk(suspectId, topic, evidenceId ?? string.Empty);

        /// <summary>Konuşma mesafesindeki en yakın şüpheli; yoksa null.</summary>
        public string FindNearestSuspect(Vector3 position, out float distance)
        {
            // Starts at MaxValue, so the first suspect in range always replaces it. It stays
            // MaxValue when no suspect is within TalkRange.
            distance = float.MaxValue;
            string nearest = null;
            var suspects = CaseManager.Instance != null ? CaseManager.Instance.SuspectOptions : null;
            if (suspects == null) return null;
            for (int i = 0; i < suspects.Count; i++)
            {
                // Flat drops height, so distance is measured on the ground plane. Index i gives
                // the same slot that BuildNpcs used for that suspect's figure.
                float d = Vector3.Distance(Flat(position), Flat(NpcLayout.Position(i)));
                // Strict less-than keeps the earlier suspect on a tie. Example: figures at x=-14
                // and x=-10; a player at x=-12 is 2 from each and gets the first one.
                if (d <= NpcLayout.TalkRange && d < distance)
                {
                    distance = d;
                    nearest = suspects[i].Id;
                }
            }
            return nearest;
        }

        /// <summary>
        /// RequireOwnership = false lets any client call this, and FishNet fills sender with the
        /// caller's connection on the server.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        void CmdAsk(string suspectId, InterrogationTopic topic, string evidenceId,
            NetworkConnection sender = null)
        {
            var def = CaseManager.Instance != null ? CaseManager.Instance.ServerCase : null;
            if (sender == null || def == null) return;
            // Oyun dışı fazda talep yok (sızan HUD buttonuna karşı server kapısı).
            if (MatchManager.Instance != null
                && MatchManager.Instance.Phase != MatchPhase.Investigation)
                return;

            // Figure positions come from this index, so it has to match the order of
            // SuspectOptions that clients use to place and find figures.
            int si = def.Suspects.ToList().FindIndex(s => s.Id == suspectId);
            var identity = sender.FirstObject != null
                ? sender.FirstObject.GetComponent<PlayerIdentity>() : null;
            // Needs a player object with a PlayerIdentity that has a unit, because the unit
            // decides the allowance and the lie signal. The distance check that follows allows
            // TalkRange + 1 (4 units), one unit more than the client-side search.
            if (si < 0 || identity == null || !identity.HasUnit) return;
            // Yakınlık: istemci de bakar ama otoriteye güvenmeyiz.
            if (Vector3.Distance(Flat(sender.FirstObject.transform.position),
                    Flat(NpcLayout.Position(si))) > NpcLayout.TalkRange + 1f) return;

            // Bütünlük denetimi: çelişki sorusu pinlenmemiş/incelenmemiş
            // kartla yapılamaz.
            if (topic == InterrogationTopic.ExplainEvidence)
            {
                // A contradiction passes if this sender inspected the card, or if anyone has
                // pinned it on the board.
                bool inspected = CaseManager.Instance.ServerInspectedBy(sender.ClientId)
                    .Contains(evidenceId);
                bool pinned = EvidenceBoard.Instance != null
                    && EvidenceBoard.Instance.Pinned.Any(p => p.EvidenceId == evidenceId);
                if (!inspected && !pinned) return;
            }

            // Hak: bağlantı + şüpheli başına, birimin izin verdiği kadar.
            int allowed = Interrogation.QuestionsAllowed(identity.Unit);
            // Counts are kept per connection and per suspect, so every suspect has its own
            // allowance, which lasts until ServerReset.
            var key = (sender.ClientId, suspectId);
            // On a first question TryGetValue leaves used at 0.
            _asked.TryGetValue(key, out int used);
            if (used >= allowed) return;

            var answer = Interrogation.Answer(def, suspectId, topic,
                topic == InterrogationTopic.ExplainEvidence ? evidenceId : null);
            // Returning before the counter is incremented means a question with no answer does not
            // use up the allowance.
            if (answer == null) return;

            _asked[key] = used + 1;
            // Yalan jetonu yalnız Sorgu birimine işaret olarak gider.
            bool lieSignal = answer.IsLie && identity.Unit == InvestigationUnit.Interrogation;
            // Remaining is computed after this question. For example, with allowed 3 and used 0 it
            // sends 2; the third question sends 0, and a fourth is rejected by the check above.
            TargetAnswer(sender, suspectId, topic, evidenceId, answer.Text,
                lieSignal, allowed - used - 1);
        }

        [TargetRpc]
        void TargetAnswer(NetworkConnection target, string suspectId,
            InterrogationTopic topic, string evidenceId, string text, bool lieSignal,
            int remaining)
        {
            var line = new InterrogationLine
            {
                SuspectId = suspectId, Topic = topic, EvidenceId = evidenceId,
                Text = text, LieSignal = lieSignal,
            };
            // Runs only on the asking client. The line is appended and the count updated before
            // Answered fires, so listeners already see the new state.
            _transcript.Add(line);
            _remaining[suspectId] = remaining;
            Answered?.Invoke(line);
        }

        // ---- Yardımcılar -------------------------------------------------------
        readonly Dictionary<(int client, string suspect), int> _asked = new();

        readonly List<InterrogationLine> _transcript = new();
        readonly Dictionary<string, int> _remaining = new();
        readonly Dictionary<string, Transform> _npcViews = new();
        Transform _npcRoot;

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        void BuildNpcs(IReadOnlyList<CaseOption> suspects)
        {
            // Created once and reused by later rebuilds; only OnDestroy destroys it.
            if (_npcRoot == null) _npcRoot = new GameObject("Şüpheliler").transform;
            foreach (var n in _npcViews.Values) if (n != null) Destroy(n.gameObject);
            _npcViews.Clear();
            for (int i = 0; i < suspects.Count; i++)
            {
                var go = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                go.name = "Şüpheli " + suspects[i].Id;
                // Without a collider the figure is only visual, and talking depends only on the
                // distance math.
                Destroy(go.GetComponent<Collider>());
                go.transform.SetParent(_npcRoot, false);
                // The capsule's centre is raised by one unit so that its base stands on the floor
                // at the layout position.
                go.transform.position = NpcLayout.Position(i) + Vector3.up;
                go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                go.GetComponent<Renderer>().material.color = new Color(0.85f, 0.5f, 0.2f);
                var label = new GameObject("Ad").AddComponent<TextMesh>();
                label.transform.SetParent(go.transform, false);
                label.transform.localPosition = new Vector3(0f, 1.4f, 0f);
                label.transform.localRotation = Quaternion.identity;
                label.text = suspects[i].Name;
                label.anchor = TextAnchor.MiddleCenter;
                label.characterSize = 0.12f;
                label.fontSize = 48;
                // Keyed by suspect Id; Update compares only the number of these entries with the
                // suspect count.
                _npcViews[suspects[i].Id] = go.transform;
            }
        }
    }

    /// <summary>NPC'lerin sahnedeki konumu — oda odağında yürünür mesafede.</summary>
    public static class NpcLayout
    {
        /// <summary>
        /// Client search range. The server check in CmdAsk accepts up to one unit more.
        /// </summary>
        public const float TalkRange = 3f;
        /// <summary>
        /// Suspects stand in a row 4 units apart along x at z=5. For example, index 0 is at
        /// (-14,0,5) and index 2 is at (-6,0,5).
        /// </summary>
        public static Vector3 Position(int suspectIndex) =>
            new Vector3(-14f + suspectIndex * 4f, 0f, 5f);
    }
}
