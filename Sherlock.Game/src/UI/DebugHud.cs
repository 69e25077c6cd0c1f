/*
 * Draws the in-play overlay on each IMGUI pass for a started client. It has three parts: a
 * top-left box, a bottom-centre prompt and a top-right scrolling notebook. The top-left box shows
 * the local player's name and unit, the bot units, the size of the bot analysis queue, the case
 * briefing and the controls. The bottom-centre prompt describes whatever the local interactor is
 * aiming at. Everything is read fresh each frame from MatchManager, CaseManager, EvidenceBoard and
 * the local connection's first network object. Only the notebook scroll offset and a lazily built
 * label style persist between frames.
 */
using System.Linq;
using FishNet;
using FishNet.Object;
using Sherlock.Game.Case;
using Sherlock.Game.Match;
using Sherlock.Game.Player;
using Sherlock.Shared;
using UnityEngine;

namespace Sherlock.Game.UI;

/// <summary>
/// Oyun HUD'ı: birim, botlar, brifing, etkileşim istemi ve dedektif defteri.
/// </summary>
public sealed class DebugHud : MonoBehaviour
{
    /// <summary>
    /// Scroll offset kept across frames so the notebook list does not jump back to the top on every
    /// repaint.
    /// </summary>
    private Vector2 _notebookScroll;
    /// <summary>
    /// Built on first use inside OnGUI, because GUI.skin can only be read during a GUI call.
    /// </summary>
    private GUIStyle? _wrap;

    private void OnGUI()
    {
        // A dedicated server without a client has no local player to describe, so it gets only a
        // status label.
        if (!InstanceFinder.IsClientStarted)
        {
            if (InstanceFinder.IsServerStarted)
            {
                GUI.Label(new Rect(20, 20, 400, 30), "Ayrılmış sunucu çalışıyor.");
            }

            return;
        }

        var match = MatchManager.Instance;
        // When no MatchManager exists the overlay still draws, as if the case were in progress.
        if (match != null && (match.Phase == MatchPhase.Lobby || match.Phase == MatchPhase.Resolution))
        {
            return; // açılış ekranı / sonuç ekranı kendi paneliyle gösteriliyor
        }

        _wrap ??= new GUIStyle(GUI.skin.label) { wordWrap = true };
        var caseMgr = CaseManager.Instance;

        // The connection's first object is taken as the local player; if it or either component is
        // missing, only the sections that need it are skipped.
        NetworkObject? local = InstanceFinder.ClientManager.Connection.FirstObject;
        var ownIdentity = local != null ? local.GetComponent<PlayerIdentity>() : null;
        var interactor = local != null ? local.GetComponent<PlayerInteractor>() : null;

        GUILayout.BeginArea(new Rect(10, 10, 420, 260), GUI.skin.box);
        if (ownIdentity != null)
        {
            GUILayout.Label(ownIdentity.DisplayName + "  |  Birim: " +
                            PlayerIdentity.UnitName(ownIdentity.Unit));
        }

        if (match != null && match.BotUnits.Count > 0)
        {
            GUILayout.Label("Botlar: " + string.Join(", ", match.BotUnits.Select(PlayerIdentity.UnitName)) +
                            "  (uzmanlık alanlarındaki kanıtları bulun, botlar analiz edip panoya asar)",
                _wrap);
        }

        var board = EvidenceBoard.Instance;
        if (board != null && board.BotQueue.Count > 0)
        {
            GUILayout.Label($"Bot analizinde {board.BotQueue.Count} kanıt (P: pano)", _wrap);
        }

        if (caseMgr != null)
        {
            GUILayout.Label(caseMgr.Briefing, _wrap);
        }

        GUILayout.Label("WASD yürü, Shift koş, sol tık fareyi kilitle, Esc bırak, E incele, P kanıt panosu",
            _wrap);
        GUILayout.EndArea();

        // Etkileşim istemi
        if (interactor != null && interactor.CurrentSuspectId != null && caseMgr != null)
        {
            string suspectName = caseMgr.SuspectOptions.FirstOrDefault(s => s.Id == interactor.CurrentSuspectId).Name;
            GUI.Box(new Rect(Screen.width / 2f - 130, Screen.height - 90, 260, 30), "[E] " + suspectName + " ile konuş");
        }
        else if (interactor != null && interactor.CurrentTarget != null)
        {
            string seen = interactor.CurrentTarget.IsInspected ? " (incelendi)" : string.Empty;
            GUI.Box(new Rect(Screen.width / 2f - 130, Screen.height - 90, 260, 30),
                "[E] Kanıt " + interactor.CurrentTarget.Id + " incele" + seen);
        }

        // Dedektif defteri
        if (caseMgr == null)
        {
            return;
        }

        GUILayout.BeginArea(new Rect(Screen.width - 430, 10, 420, Screen.height * 0.6f), GUI.skin.box);
        // The header compares findings against placements, e.g. 3 findings out of 12 placements
        // reads "(3/12)".
        GUILayout.Label($"Dedektif defteri ({caseMgr.Notebook.Count}/{caseMgr.PlacementCount})");
        _notebookScroll = GUILayout.BeginScrollView(_notebookScroll);
        // Walks the list backwards so the last entry in Notebook is drawn first.
        for (int i = caseMgr.Notebook.Count - 1; i >= 0; i--)
        {
            InspectResult r = caseMgr.Notebook[i];
            GUILayout.Label(r.EvidenceId + " " + (r.IsExpert ? "[Uzman]" : "[Yüzeysel]") + ": " + r.Text,
                _wrap);
        }

        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }
}
