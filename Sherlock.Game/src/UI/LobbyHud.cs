/*
 * Shows the unit-selection panel to the local owning player while the match is in Lobby. Each row
 * lists a unit, the players already holding it or "(bot)", and a select button. The button is
 * enabled only when UnitAssignment.CanTake allows the move and the player does not already hold
 * that unit. Pressing it calls RequestUnit, which the server checks again. Only the room owner
 * sees the start button, which calls RequestStart; everyone else sees a waiting message.
 */
using System.Linq;
using FishNet;
using FishNet.Object;
using Sherlock.Game.Match;
using Sherlock.Game.Player;
using Sherlock.Shared;
using UnityEngine;

namespace Sherlock.Game.UI;

/// <summary>
/// Kurulum ekranı: oyuncu birimini seçer. Vaka başlayınca botlar boş kalan
/// birimleri yürütür; birden fazla oyuncu istenirse aynı birimde yer alır.
/// </summary>
public sealed class LobbyHud : MonoBehaviour
{
    private GUIStyle? _title;

    private void OnGUI()
    {
        var match = MatchManager.Instance;
        if (!InstanceFinder.IsClientStarted || match == null || match.Phase != MatchPhase.Lobby)
        {
            return;
        }

        NetworkObject? local = InstanceFinder.ClientManager.Connection.FirstObject;
        var own = local != null ? local.GetComponent<PlayerIdentity>() : null;
        // Waits until both network objects have finished client initialization before reading
        // their state.
        if (own == null || !own.IsClientInitialized || !own.IsOwner || !match.IsClientInitialized)
        {
            return;
        }

        _title ??= new GUIStyle(GUI.skin.label) { fontSize = 18, fontStyle = FontStyle.Bold };

        var selections = PlayerIdentity.Selections();
        // The per-unit limit is derived from how many connected players appear in Selections.
        int capacity = UnitAssignment.Capacity(selections.Count);

        float width = 560;
        // Height grows 32 pixels per unit above a 120-pixel base, e.g. eight units give 376.
        float height = 120 + UnitAssignment.AllUnits.Count * 32;
        GUILayout.BeginArea(new Rect((Screen.width - width) / 2f, (Screen.height - height) / 2f, width, height),
            GUI.skin.box);
        GUILayout.Label("Birimini seç", _title);
        GUILayout.Label($"{selections.Count} oyuncu · birim başına en fazla {capacity} kişi · " +
                        "boş birimleri botlar yürütür");

        foreach (InvestigationUnit unit in UnitAssignment.AllUnits)
        {
            // Holder names are read from every registered identity with a unit, so the count shown
            // beside the button reflects the synced assignments.
            var holders = PlayerIdentity.All.Where(p => p != null && p.HasUnit && p.Unit == unit)
                .Select(p => p.DisplayName).ToList();
            bool selected = own.HasUnit && own.Unit == unit;
            bool canTake = UnitAssignment.CanTake(selections, own.ClientId, unit);

            GUILayout.BeginHorizontal();
            GUILayout.Label((selected ? "▶ " : "") + PlayerIdentity.UnitName(unit), GUILayout.Width(190));
            GUILayout.Label(holders.Count > 0 ? string.Join(", ", holders) : "(bot)", GUILayout.Width(230));
            // Enabling the button here is only a client-side hint; CmdRequestUnit repeats the
            // capacity check on the server.
            GUI.enabled = canTake && !selected;
            if (GUILayout.Button(selected ? "Seçildi" : $"Seç {holders.Count}/{capacity}", GUILayout.Width(100)))
            {
                own.RequestUnit(unit);
            }

            GUI.enabled = true;
            GUILayout.EndHorizontal();
        }

        GUILayout.Space(8);

        // The start control is shown only to the client whose id matches RoomOwnerId.
        if (own.ClientId == MatchManager.RoomOwnerId)
        {
            if (GUILayout.Button("Vakayı başlat (seçmeyenler otomatik atanır)", GUILayout.Height(32)))
            {
                match.RequestStart();
            }
        }
        else
        {
            GUILayout.Label("Oda sahibinin vakayı başlatması bekleniyor...");
        }

        GUILayout.EndArea();
    }
}
