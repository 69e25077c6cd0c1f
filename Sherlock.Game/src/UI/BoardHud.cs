/*
 * Shared evidence-board overlay toggled with P. Update forces the board closed when there is no
 * match, the phase is not an open one, or there is no board. Otherwise it toggles on P, unless a
 * text field holds keyboard focus, and reports the open state to UiFocus every frame. OnGUI draws
 * cards on the left and the string and notebook panel on the right from CaseManager and
 * EvidenceBoard data. Card clicks fill two link slots through CardButton. Every change (link,
 * unlink, pin, elimination) is sent as a request to EvidenceBoard; this class never edits the
 * board's lists itself. CardNames turns card ids into readable names for the string list.
 */
using System.Collections.Generic;
using System.Linq;
using FishNet;
using Sherlock.Game.Case;
using Sherlock.Game.Core;
using Sherlock.Game.Match;
using Sherlock.Shared;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Sherlock.Game.UI
{
    /// <summary>
    /// Kanıt panosu (P ile aç/kapat): tüm kartlar (şüpheliler, silahlar,
    /// mekânlar ve asılmış kanıtlar) yatay taranır; iki karta dokunup "İple
    /// bağla" ip çeker (sebep etiketiyle). Şüphelinin yanındaki "Ele"
    /// düğmesiyle o kişi herkes için elenmiş işaretlenir. Küçük
    /// çözünürlüklerde panel kayarak gezilir.
    /// </summary>
    public sealed class BoardHud : MonoBehaviour
    {
        /// <summary>
        /// Set only in Update; OnGUI just reads it.
        /// </summary>
        bool _open;
        /// <summary>
        /// _linkA and _linkB hold the BoardRules.CardId strings of the two cards picked for a
        /// string; null means the slot is empty.
        /// </summary>
        string _linkA;
        string _linkB;
        /// <summary>
        /// The label for the next string; the TextField below limits it to 40 characters.
        /// </summary>
        string _label = string.Empty;
        Vector2 _cardsScroll;
        Vector2 _sideScroll;
        GUIStyle _title;
        GUIStyle _wrap;

        void Update()
        {
            var match = MatchManager.Instance;
            if (match == null || !EvidenceBoard.IsOpenPhase(match.Phase) || EvidenceBoard.Instance == null)
            {
                // The label field is no longer drawn, so its keyboard focus is let go as well.
                if (_open) GUIUtility.keyboardControl = 0;
                _open = false;
            }
            else if (Keyboard.current != null && Keyboard.current.pKey.wasPressedThisFrame && !TypingLabel())
            {
                _open = !_open;
            }

            // Runs every frame so UiFocus always matches _open.
            UiFocus.Set(this, _open);
        }

        /// <summary>
        /// Clears the focus entry so a disabled panel does not stay reported as open.
        /// </summary>
        void OnDisable() => UiFocus.Set(this, false);
        /// <summary>
        /// A non-zero keyboardControl means an IMGUI control such as the label field has focus, so
        /// typing "p" there does not close the board.
        /// </summary>
        static bool TypingLabel() => GUIUtility.keyboardControl != 0;

        void OnGUI()
        {
            if (!_open || !InstanceFinder.IsClientStarted)
            {
                return;
            }

            var board = EvidenceBoard.Instance;
            var cases = CaseManager.Instance;
            if (board == null || cases == null || !board.IsClientInitialized)
            {
                return;
            }

            // A click drops the label field's focus; a click into the field takes it back below.
            if (Event.current.type == EventType.MouseDown) GUIUtility.keyboardControl = 0;

            _title ??= new GUIStyle(GUI.skin.label) { fontSize = 16, fontStyle = FontStyle.Bold };
            _wrap ??= new GUIStyle(GUI.skin.label) { wordWrap = true };

            var names = CardNames(cases, board);
            // Maps suspect id to who eliminated them; ToDictionary throws if a SuspectId appears
            // twice in Eliminated.
            var eliminated = board.Eliminated.ToDictionary(e => e.SuspectId, e => e.By);

            float width = Screen.width - 40f;
            float height = Screen.height - 40f;
            GUILayout.BeginArea(new Rect(20f, 20f, width, height), GUI.skin.box);

            GUILayout.Label("KANIT PANOSU  (P ile kapat)", _title);
            GUILayout.BeginHorizontal();

            // Sol: kartlar — kayarak gezilir, küçük ekrana sığar.
            GUILayout.BeginVertical(GUILayout.Width(width * 0.55f));
            _cardsScroll = GUILayout.BeginScrollView(_cardsScroll);
            GUILayout.Label("Şüpheliler", _title);
            foreach (var suspect in cases.SuspectOptions)
            {
                string cardId = BoardRules.CardId(BoardCardKind.Suspect, suspect.Id);
                GUILayout.BeginHorizontal();
                bool isOut = eliminated.TryGetValue(suspect.Id, out var by);
                CardButton(cardId, isOut ? "✗ " + suspect.Name + "  (" + by + " eledi)" : suspect.Name);
                // The same request both eliminates and restores; the label shows which one applies
                // now.
                if (GUILayout.Button(isOut ? "Geri al" : "Ele", GUILayout.Width(70f)))
                {
                    board.RequestToggleElimination(suspect.Id);
                }

                GUILayout.EndHorizontal();
            }

            GUILayout.Label("Silahlar", _title);
            foreach (var weapon in cases.WeaponOptions)
            {
                CardButton(BoardRules.CardId(BoardCardKind.Weapon, weapon.Id), weapon.Name);
            }

            GUILayout.Label("Mekânlar", _title);
            foreach (var location in cases.LocationOptions)
            {
                CardButton(BoardRules.CardId(BoardCardKind.Location, location.Id), location.Name);
            }

            GUILayout.Label("Asılmış kanıtlar", _title);
            if (board.Pinned.Count == 0)
            {
                GUILayout.Label("Henüz kanıt asılmadı. Sağdaki defterinden as.");
            }

            foreach (var pinned in board.Pinned)
            {
                // Shows the evidence id, an expert or surface tag, the text and who pinned it.
                CardButton(BoardRules.CardId(BoardCardKind.Evidence, pinned.EvidenceId),
                    pinned.EvidenceId + " " + (pinned.IsExpert ? "[Uzman]" : "[Yüzeysel]") + " " + pinned.Text + "  — " + pinned.PinnedBy);
            }

            // Bot birimlerinde analizde olan kanıtlar.
            if (board.BotQueue.Count > 0)
            {
                GUILayout.Label("Bot birimlerde analizde", _title);
                foreach (var pending in board.BotQueue)
                {
                    // The remaining time is rounded up to whole seconds, so 0.2 shows as ~1.
                    GUILayout.Label($"{pending.EvidenceId} → {EvidenceBoard.BotName(pending.Unit)}: ~{Mathf.CeilToInt(board.SecondsUntil(pending))} sn", _wrap);
                }
            }

            GUILayout.EndScrollView();
            GUILayout.EndVertical();

            // Sağ: ip işlemleri + defter (kayarak gezilir).
            GUILayout.BeginVertical();
            _sideScroll = GUILayout.BeginScrollView(_sideScroll);
            GUILayout.Label("Kırmızı ip", _title);
            GUILayout.Label("1: " + Name(names, _linkA) + "\n2: " + Name(names, _linkB), _wrap);
            GUILayout.Label("Etiket (örn. \"mazereti çürütür\")");
            _label = GUILayout.TextField(_label, BoardRules.MaxLabelLength);
            GUILayout.BeginHorizontal();
            // Linking is enabled only when both slots are filled.
            GUI.enabled = _linkA != null && _linkB != null;
            if (GUILayout.Button("İple bağla"))
            {
                board.RequestLink(_linkA, _linkB, _label);
                // Slots and label are cleared as soon as the request is sent, without waiting for
                // the board to update.
                _linkA = _linkB = null;
                _label = string.Empty;
            }

            GUI.enabled = true;
            if (GUILayout.Button("Seçimi temizle"))
            {
                _linkA = _linkB = null;
            }

            GUILayout.EndHorizontal();

            GUILayout.Label($"İpler ({board.Links.Count})", _title);
            foreach (var link in board.Links)
            {
                GUILayout.BeginHorizontal();
                // An empty label adds no tag.
                var tag = string.IsNullOrEmpty(link.Label) ? string.Empty : ": \"" + link.Label + "\"";
                GUILayout.Label(Name(names, link.From) + " ↔ " + Name(names, link.To) + tag + "  — " + link.By, _wrap);
                if (GUILayout.Button("Sil", GUILayout.Width(40f)))
                {
                    // Unlink is requested by the link's From and To ids.
                    board.RequestUnlink(link.From, link.To);
                }

                GUILayout.EndHorizontal();
            }

            // Defter: sadece panoya ASILMAMIŞ kanıtlar listelenir — panoya
            // asılır asılmaz buradan çıkar.
            GUILayout.Label("Defterim (asılmamış)", _title);
            // Notebook entries whose id is already in Pinned are hidden, so a card leaves this
            // list once the board reports it as pinned.
            var pinnedIds = new HashSet<string>(board.Pinned.Select(p => p.EvidenceId));
            var loose = cases.Notebook.Where(r => !pinnedIds.Contains(r.EvidenceId)).ToList();
            if (loose.Count == 0)
            {
                GUILayout.Label("İncelediğin her kanıt asıldı (ya da henüz incelemedin).");
            }

            foreach (InspectResult result in loose)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(result.EvidenceId + ": " + result.Text, _wrap);
                if (GUILayout.Button("Panoya as", GUILayout.Width(90f)))
                {
                    board.RequestPin(result.EvidenceId);
                }

                GUILayout.EndHorizontal();
            }

            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        /// <summary>
        /// An unselected card fills slot A if it is empty, otherwise slot B. A third card therefore
        /// replaces B, and clicking a selected card clears its own slot. Example: pick X then Y (A
        /// = X, B = Y); click Z and B becomes Z; click X and A is freed, so the next pick goes to
        /// A.
        /// </summary>
        void CardButton(string cardId, string text)
        {
            bool chosen = cardId == _linkA || cardId == _linkB;
            if (GUILayout.Button((chosen ? "● " : "") + text))
            {
                if (chosen)
                {
                    if (_linkA == cardId) _linkA = null;
                    else _linkB = null;
                }
                else if (_linkA == null)
                {
                    _linkA = cardId;
                }
                else
                {
                    _linkB = cardId;
                }
            }
        }

        /// <summary>
        /// Rebuilt on every OnGUI. Evidence cards are named by id with a fixed prefix rather than
        /// by their text, which keeps string lines short.
        /// </summary>
        static Dictionary<string, string> CardNames(CaseManager cases, EvidenceBoard board)
        {
            var map = new Dictionary<string, string>();
            foreach (var o in cases.SuspectOptions) map[BoardRules.CardId(BoardCardKind.Suspect, o.Id)] = o.Name;
            foreach (var o in cases.WeaponOptions) map[BoardRules.CardId(BoardCardKind.Weapon, o.Id)] = o.Name;
            foreach (var o in cases.LocationOptions) map[BoardRules.CardId(BoardCardKind.Location, o.Id)] = o.Name;
            foreach (var p in board.Pinned) map[BoardRules.CardId(BoardCardKind.Evidence, p.EvidenceId)] = "Kanıt " + p.EvidenceId;
            return map;
        }

        static string Name(Dictionary<string, string> names, string cardId)
        {
            // A null slot shows a "pick a card" prompt. An id missing from the map, such as a
            // linked card no longer listed, falls back to the raw id.
            return cardId == null ? "(bir kart seç)" : (names.TryGetValue(cardId, out var n) ? n : cardId);
        }
    }
}
