/*
 * Draws the local player's accusation, timer and results panels with IMGUI every frame. OnGUI
 * draws nothing until the client is started and MatchManager, CaseManager and the locally owned
 * PlayerIdentity are all ready. It then clears the picks when the phase returns to Lobby and shows
 * a countdown during Investigation and Accusation. After that it hands off to DrawAccusation or
 * DrawResolution by phase. Picks are kept across frames as indexes into CaseManager's option
 * lists. Submitting, and the owner-only phase changes, go through MatchManager request calls
 * rather than changing state here.
 */
using System.Linq;
using FishNet;
using Sherlock.Game.Case;
using Sherlock.Game.Match;
using Sherlock.Game.Player;
using UnityEngine;

namespace Sherlock.Game.UI
{
    /// <summary>
    /// Suçlama fazı: şüpheli/silah/sebep listeleri gider.
    /// Herkes gönderince çözüm fazı otomatik açılır; oda sahibi isterse
    /// beklemeden açar.
    /// </summary>
    public sealed class AccusationHud : MonoBehaviour
    {
        /// <summary>
        /// Only changes the submit button's label; resending is always allowed.
        /// </summary>
        bool _sent;
        Vector2 _scroll;
        GUIStyle _title;
        GUIStyle _wrap;
        MatchPhase _lastPhase;
        /// <summary>
        /// Indexes into SuspectOptions, WeaponOptions and MotiveOptions; -1 means nothing picked.
        /// </summary>
        int _suspect = -1;
        int _weapon = -1;
        int _motive = -1;

        void OnGUI()
        {
            var match = MatchManager.Instance;
            var cases = CaseManager.Instance;
            if (!InstanceFinder.IsClientStarted || match == null || cases == null || !match.IsClientInitialized)
            {
                return;
            }

            // The first object of the local connection is taken as this player's object; until it
            // exists, nothing is drawn.
            var networkObject = InstanceFinder.ClientManager.Connection.FirstObject;
            var me = networkObject != null ? networkObject.GetComponent<PlayerIdentity>() : null;
            // IsOwner ensures the panel is driven only by the local player's own identity.
            if (me == null || !me.IsClientInitialized || !me.IsOwner)
            {
                return;
            }

            // The styles are built lazily here because GUI.skin is only usable inside GUI calls;
            // ??= creates them once and reuses them.
            _title ??= new GUIStyle(GUI.skin.label) { fontSize = 18, fontStyle = FontStyle.Bold, wordWrap = true };
            _wrap ??= new GUIStyle(GUI.skin.label) { wordWrap = true };

            // This flag gates every owner-only button below.
            bool owner = me.ClientId == MatchManager.RoomOwnerId;

            // Faz değişince (yeni vaka) sayaçlar/kilit temizlensin.
            if (match.Phase != _lastPhase)
            {
                // Only a switch into Lobby clears the picks and the sent flag, so moving from
                // Accusation to Resolution keeps them.
                if (match.Phase == MatchPhase.Lobby)
                {
                    _suspect = _weapon = _motive = -1;
                    _sent = false;
                }
                _lastPhase = match.Phase;
            }

            // Faz sayacı.
            float left = match.SecondsRemaining;
            // A negative SecondsRemaining hides the timer. Example: left = 125.3 rounds up to 126,
            // which shows as "02:06".
            if (left >= 0f && (match.Phase == MatchPhase.Investigation || match.Phase == MatchPhase.Accusation))
            {
                string phaseName = match.Phase == MatchPhase.Investigation ? "Soruşturma" : "Suçlama";
                int remaining = Mathf.CeilToInt(left);
                GUI.Box(new Rect(Screen.width / 2f - 110f, 10f, 220f, 30f),
                    phaseName + ": " + (remaining / 60).ToString("00") + ":" + (remaining % 60).ToString("00"));
            }

            if (match.Phase == MatchPhase.Investigation)
            {
                if (owner)
                {
                    if (GUI.Button(new Rect(10f, Screen.height - 50f, 220f, 36f), "Suçlamaya geç"))
                    {
                        match.RequestBeginAccusation();
                    }
                }
                // During Investigation only the timer and the owner's button are shown.
                return;
            }

            if (match.Phase == MatchPhase.Accusation)
            {
                DrawAccusation(match, cases, owner);
            }
            else if (match.Phase == MatchPhase.Resolution)
            {
                DrawResolution(match, owner);
            }
        }

        /// <summary>
        /// Suçlama paneli: serbest metin değil 3 seçilebilir liste; aktif
        /// vakanın seçenekleri doldurulmuş durumda.
        /// </summary>
        void DrawAccusation(MatchManager match, CaseManager cases, bool owner)
        {
            var suspects = cases.SuspectOptions;
            var weapons = cases.WeaponOptions;
            var motives = cases.MotiveOptions;

            // The panel is at most 900 wide, shrinks to the screen width minus 40, and is centred
            // with a fixed height of 420.
            float width = Mathf.Min(900f, Screen.width - 40f);
            float height = 420f;
            GUILayout.BeginArea(new Rect((Screen.width - width) / 2f, (Screen.height - height) / 2f, width, height), GUI.skin.box);

            GUILayout.Label("Suçlama: Kim? Neyle? Neden?", _title);
            GUILayout.BeginHorizontal();
            // Each column gets a third of the width minus 10 for spacing, and the returned index
            // is stored straight back into its field.
            _suspect = Column("Kim", _suspect, suspects.Select(s => s.Name).ToArray(), width / 3f - 10f);
            _weapon = Column("Neyle", _weapon, weapons.Select(x => x.Name).ToArray(), width / 3f - 10f);
            _motive = Column("Neden", _motive, motives.ToArray(), width / 3f - 10f);
            GUILayout.EndHorizontal();

            GUILayout.FlexibleSpace();
            // All three picks must be set and still inside the current list sizes. If a list
            // shrinks after a pick, the button stays disabled, so the indexing on submit cannot go
            // out of range.
            GUI.enabled = _suspect >= 0 && _weapon >= 0 && _motive >= 0
                && _suspect < suspects.Count && _weapon < weapons.Count && _motive < motives.Count;
            if (GUILayout.Button(_sent ? "Suçlamayı güncelle" : "Suçlamayı gönder", GUILayout.Height(32f)))
            {
                // Suspect and weapon are sent by Id, but the motive is sent as its string.
                match.SubmitAccusation(suspects[_suspect].Id, weapons[_weapon].Id, motives[_motive]);
                _sent = true;
            }

            // Re-enables the GUI so the owner's button below is not greyed out.
            GUI.enabled = true;

            // Oyuncu sayısı.
            int playerCount = PlayerIdentity.All.Count(p => p != null && p.ClientId >= 0);
            GUILayout.Label($"{match.AccusationCount}/{playerCount} oyuncu suçlamasını gönderdi. Herkes gönderince çözüm açılır.");
            if (owner && GUILayout.Button("Beklemeden çözümü aç"))
            {
                match.RequestResolve();
            }

            GUILayout.EndArea();
        }

        /// <summary>
        /// Shows a one-column SelectionGrid and returns the clicked index, or the unchanged
        /// selection. An empty list returns -1, which clears the stored pick.
        /// </summary>
        static int Column(string title, int selected, string[] options, float width)
        {
            GUILayout.BeginVertical(GUILayout.Width(width));
            GUILayout.Label(title);
            int next = options.Length > 0 ? GUILayout.SelectionGrid(selected, options, 1) : -1;
            GUILayout.EndVertical();
            return next;
        }

        void DrawResolution(MatchManager match, bool owner)
        {
            float width = Mathf.Min(900f, Screen.width - 40f);
            float height = Mathf.Min(620f, Screen.height - 40f);
            GUILayout.BeginArea(new Rect((Screen.width - width) / 2f, (Screen.height - height) / 2f, width, height), GUI.skin.box);

            // The headline depends only on match.Solved.
            GUILayout.Label(match.Solved ? "VAKA ÇÖZÜLDÜ" : "VAKA ÇÖZÜLEMEDİ: katil serbest", _title);
            _scroll = GUILayout.BeginScrollView(_scroll);
            GUILayout.Label(match.ResolutionText, _wrap);

            GUILayout.Space(10f);
            GUILayout.Label("Puanlar", _title);
            // Results are sorted by points, highest first; OrderByDescending is stable, so ties
            // keep their Results order.
            foreach (var result in match.Results
                .OrderByDescending(r => r.Points))
            {
                // A player who did not accuse gets a note instead of the three marks.
                string bits = result.Accused
                    ? $"Kim {Mark(result.KillerCorrect)}  Neyle {Mark(result.WeaponCorrect)}  Neden {Mark(result.MotiveCorrect)}"
                    : "suçlama yapmadı";
                GUILayout.Label($"{result.Name}: {result.Points} puan  ·  {bits}  ·  {result.EvidenceFound} kritik kanıt", _wrap);
            }

            GUILayout.EndScrollView();
            // Only the room owner can start a new case; everyone else sees a hint.
            if (owner)
            {
                if (GUILayout.Button("Yeni vaka (herkes lobiye döner)", GUILayout.Height(32f)))
                {
                    match.RequestNewCase();
                }
            }
            else
            {
                GUILayout.Label("Oda sahibi yeni bir vaka başlatabilir.");
            }

            GUILayout.EndArea();
        }

        static string Mark(bool ok) => ok ? "✓" : "✗";
    }
}
