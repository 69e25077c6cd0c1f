/*
 * Network identity for each player: a synced unit, a has-unit flag and a display name, plus a
 * static registry of live identities. Clients ask for a unit through a server RPC. The server
 * refuses the request outside Lobby or when UnitAssignment.CanTake rejects it; otherwise SetUnit
 * writes both synced values. Selections builds the client-to-unit map used by both the lobby
 * screen and the server check. A player spawned on the server after Lobby is handed to
 * MatchManager.ServerAssignLateJoiner.
 */
using System.Collections.Generic;
using System.Linq;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Sherlock.Game.Match;
using Sherlock.Shared;
using UnityEngine;

namespace Sherlock.Game.Player;

/// <summary>
/// Oyuncunun ağ kimliği. Birim seçimi sunucuda doğrulanır: birim başına kapasiteyi
/// UnitAssignment belirler, boş kalan birimleri botlar yürütür.
/// </summary>
public sealed class PlayerIdentity : NetworkBehaviour
{
    /// <summary>
    /// Filled on network start and emptied on network stop on each side; the Contains check
    /// prevents a second entry for the same identity.
    /// </summary>
    public static readonly List<PlayerIdentity> All = new();

    public readonly SyncVar<InvestigationUnit> _unit = new(new SyncTypeSettings());
    /// <summary>
    /// Kept apart from _unit because an enum always holds some value; ClearUnit drops only this
    /// flag and leaves the last unit stored.
    /// </summary>
    public readonly SyncVar<bool> _hasUnit = new(new SyncTypeSettings());
    public readonly SyncVar<string> _displayName = new(string.Empty);

    public InvestigationUnit Unit => _unit.Value;
    public bool HasUnit => _hasUnit.Value;
    public string DisplayName => _displayName.Value;
    /// <summary>Sahibin istemci kimliği; sahip geçersizse -1.</summary>
    public int ClientId => Owner.IsValid ? Owner.ClientId : -1;

    public override void OnStartNetwork()
    {
        base.OnStartNetwork();
        if (!All.Contains(this))
        {
            All.Add(this);
        }
    }

    public override void OnStopNetwork()
    {
        base.OnStopNetwork();
        All.Remove(this);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // Names are one-based from the client id, e.g. client 0 becomes "Dedektif 1".
        _displayName.Value = $"Dedektif {ClientId + 1}";

        if (MatchManager.Instance != null && MatchManager.Instance.Phase != MatchPhase.Lobby)
        {
            MatchManager.Instance.ServerAssignLateJoiner(this); // geç katılan
        }
    }

    /// <summary>Kurulum ekranı birim isteği; kapasite sınırı sunucuda doğrulanır.</summary>
    public void RequestUnit(InvestigationUnit unit)
    {
        CmdRequestUnit(unit);
    }

    [ServerRpc]
    private void CmdRequestUnit(InvestigationUnit unit)
    {
        if (MatchManager.Instance != null && MatchManager.Instance.Phase != MatchPhase.Lobby)
        {
            Debug.Log($"[Sunucu] {DisplayName} birim değiştiremez: vaka başladı.");
            return;
        }

        // Re-checked against the server's own selections, so a request from a client with a stale
        // view is still refused.
        if (!UnitAssignment.CanTake(Selections(), ClientId, unit))
        {
            Debug.Log($"[Sunucu] {DisplayName} için {unit} dolu.");
            return;
        }

        SetUnit(unit);
        Debug.Log($"[Sunucu] {DisplayName} birimi: {unit}");
    }

    /// <summary>Bağlı gerçek oyuncuların birim seçimleri ({clientId → unit?}).</summary>
    public static Dictionary<int, InvestigationUnit?> Selections()
    {
        // Identities without a valid owner are skipped, and when several share a client id only
        // the first counts. A null value means no choice yet, e.g. {0: MedicalExaminer, 1: null}.
        return All
            .Where(p => p != null && p.ClientId >= 0)
            .GroupBy(p => p.ClientId)
            .ToDictionary(g => g.Key, g => g.First().HasUnit ? (InvestigationUnit?)g.First().Unit : null);
    }

    [Server]
    public void SetUnit(InvestigationUnit unit)
    {
        _unit.Value = unit;
        _hasUnit.Value = true;
    }

    [Server]
    public void ClearUnit()
    {
        _hasUnit.Value = false;
    }

    /// <summary>
    /// Values not listed fall back to the enum member's name.
    /// </summary>
    public static string UnitName(InvestigationUnit unit) => unit switch
    {
        InvestigationUnit.CrimeScene => "Olay Yeri İnceleme",
        InvestigationUnit.MedicalExaminer => "Adli Tıp",
        InvestigationUnit.Laboratory => "Laboratuvar",
        InvestigationUnit.Digital => "Dijital Adli Bilişim",
        InvestigationUnit.Field => "Saha Ekibi",
        InvestigationUnit.Interrogation => "Sorgu",
        InvestigationUnit.Analyst => "Analist",
        InvestigationUnit.Lead => "Başkomiser",
        _ => unit.ToString(),
    };
}
