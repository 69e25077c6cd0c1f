/*
 * A single window for questioning one suspect at a time. Open stores the suspect id and claims
 * focus through UiFocus, and Close clears both. Update closes the window on Escape or once the
 * match leaves the Investigation phase. While the window is open, OnGUI draws the topic buttons
 * and one confrontation button per known evidence id. Every choice goes to
 * InterrogationManager.Ask, and the window shows that suspect's transcript with flagged lines
 * marked. All question buttons are disabled once the remaining count reaches zero.
 */
using System.Collections.Generic;
using System.Linq;
using FishNet;
using Sherlock.CaseGen;
using Sherlock.Game.Case;
using Sherlock.Game.Core;
using Sherlock.Game.Match;
using Sherlock.Game.Player;
using Sherlock.Shared;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Sherlock.Game.UI;

/// <summary>
/// Şüpheli sorgu penceresi: konu seçimi, kanıtla yüzleştirme, transcript.
/// IMGUI (DebugHud ile aynı dil).
/// </summary>
public sealed class InterrogationHud : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; the static Open and Close do nothing while it is
    /// null.
    /// </summary>
    private static InterrogationHud? _instance;
    /// <summary>
    /// Non-null exactly while the window is open; IsOpen, Update and OnGUI all key off it.
    /// </summary>
    private string? _suspectId;
    private Vector2 _scroll;
    private GUIStyle? _title;
    private GUIStyle? _wrap;
    private GUIStyle? _rich;

    private static readonly InterrogationTopic[] Topics =
    {
        InterrogationTopic.Alibi,
        InterrogationTopic.OtherSuspects,
        InterrogationTopic.CrimeNight,
        InterrogationTopic.Relation,
    };

    public static bool IsOpen => _instance != null && _instance._suspectId != null;

    public static void Open(string suspectId)
    {
        if (_instance == null)
        {
            return;
        }

        _instance._suspectId = suspectId;
        UiFocus.Set(_instance, true);
    }

    public static void Close()
    {
        if (_instance == null)
        {
            return;
        }

        _instance._suspectId = null;
        UiFocus.Set(_instance, false);
    }

    private void Awake() => _instance = this;

    private void OnDestroy()
    {
        // Only the registered instance releases focus and clears the slot, so destroying a second
        // copy leaves the active one intact.
        if (_instance == this)
        {
            UiFocus.Set(this, false);
            _instance = null;
        }
    }

    private void Update()
    {
        if (_suspectId == null)
        {
            return;
        }

        // A missing MatchManager also counts as game over, so the window closes rather than
        // staying open without a match.
        bool gameOver = !(MatchManager.Instance != null &&
                          MatchManager.Instance.Phase == MatchPhase.Investigation);
        if (gameOver || (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame))
        {
            Close();
        }
    }

    private void OnGUI()
    {
        var interrogation = InterrogationManager.Instance;
        var caseMgr = CaseManager.Instance;
        if (_suspectId == null || interrogation == null || caseMgr == null || !InstanceFinder.IsClientStarted)
        {
            return;
        }

        var local = InstanceFinder.ClientManager.Connection.FirstObject;
        var own = local != null ? local.GetComponent<PlayerIdentity>() : null;
        // Draws only for the owning player who already has a unit, since the question allowance
        // and the unit note depend on that unit.
        if (own == null || !own.IsOwner || !own.HasUnit)
        {
            return;
        }

        _title ??= new GUIStyle(GUI.skin.label) { fontSize = 16, fontStyle = FontStyle.Bold, wordWrap = true };
        _wrap ??= new GUIStyle(GUI.skin.label) { wordWrap = true };
        _rich ??= new GUIStyle(_wrap) { richText = true };

        string suspectName = caseMgr.SuspectOptions.FirstOrDefault(s => s.Id == _suspectId).Name;
        int remaining = interrogation.RemainingFor(_suspectId);
        // A negative count from the manager is treated as no figure yet, and the unit's allowance
        // is shown in its place.
        if (remaining < 0)
        {
            remaining = Interrogation.QuestionsAllowed(own.Unit); // yerel tahmin
        }

        // The window is capped at 820 by 560 and shrinks to keep a 20-pixel margin on smaller
        // screens, e.g. an 800-wide screen gives a 760-wide window starting at x 20.
        float width = Mathf.Min(820, Screen.width - 40);
        float height = Mathf.Min(560, Screen.height - 40);
        GUILayout.BeginArea(new Rect((Screen.width - width) / 2f, (Screen.height - height) / 2f, width, height),
            GUI.skin.box);
        GUILayout.Label("Sorgu: " + suspectName, _title);
        GUILayout.Label($"Kalan soru hakkı: {remaining}" +
                        (own.Unit == InvestigationUnit.Interrogation ? "  ·  Sorgu birimi: yalan sinyallerini görürsün" : ""));

        // Disables both the topic and the confrontation buttons; re-enabled before the transcript
        // so scrolling and the close button still work.
        GUI.enabled = remaining > 0;
        GUILayout.BeginHorizontal();
        foreach (InterrogationTopic topic in Topics)
        {
            if (GUILayout.Button(Interrogation.TopicName(topic)))
            {
                // Topic questions carry no evidence id; only ExplainEvidence passes one.
                interrogation.Ask(_suspectId, topic, null);
            }
        }
        GUILayout.EndHorizontal();

        // Yüzleştirme: elindeki kanıtlar
        var availableIds = new List<string>(caseMgr.Notebook.Select(r => r.EvidenceId));
        if (EvidenceBoard.Instance != null)
        {
            availableIds.AddRange(EvidenceBoard.Instance.Pinned.Select(p => p.EvidenceId));
        }

        // Merges notebook and pinned ids, drops duplicates and sorts them, e.g. notebook E2, E1
        // plus pinned E1 give buttons E1, E2.
        availableIds = availableIds.Distinct().OrderBy(id => id).ToList();
        if (availableIds.Count > 0)
        {
            GUILayout.Label("Kanıtla yüzleştir:");
            GUILayout.BeginHorizontal();
            foreach (string evidenceId in availableIds)
            {
                if (GUILayout.Button(evidenceId, GUILayout.Width(56)))
                {
                    interrogation.Ask(_suspectId, InterrogationTopic.ExplainEvidence, evidenceId);
                }
            }

            GUILayout.EndHorizontal();
        }

        GUI.enabled = true;

        GUILayout.Space(6);
        _scroll = GUILayout.BeginScrollView(_scroll);
        // Filters the shared transcript to this suspect and reverses it so its last line is shown
        // at the top.
        foreach (InterrogationLine line in interrogation.Transcript.Where(l => l.SuspectId == _suspectId).Reverse())
        {
            string label = line.Topic == InterrogationTopic.ExplainEvidence
                ? line.EvidenceId + " kanıtı"
                : Interrogation.TopicName(line.Topic);
            // The marker is added whenever a line has LieSignal set; this window makes no unit
            // check of its own.
            string tic = line.LieSignal ? "  [TİK: gözlerini kaçırdı, elleri titriyor]" : "";
            // Rich text makes the label bold; the suspect's text is inserted unchanged.
            GUILayout.Label("<b>" + label + ":</b> \"" + line.Text + "\"" + tic, _rich);
        }

        GUILayout.EndScrollView();

        if (GUILayout.Button("Kapat (Esc)", GUILayout.Height(28)))
        {
            Close();
        }

        GUILayout.EndArea();
    }
}
