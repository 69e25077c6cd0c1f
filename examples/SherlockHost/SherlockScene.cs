/*
 * Does the host's part that Unity's scene would: builds the scene in code (network manager, player
 * spawner with its spawn points and player factory, the managers, one room per case location with
 * clue points and a label, the camera and the HUDs), then starts host mode or the server alone.
 */
using System.Reflection;
using FishNet.Component.Spawning;
using FishNet.Managing;
using FishNet.Object;
using Sherlock.CaseGen;
using Sherlock.Game.Case;
using Sherlock.Game.Core;
using Sherlock.Game.Match;
using Sherlock.Game.Player;
using Sherlock.Game.UI;
using UnityEngine;

namespace Sherlock.Host;

public static class SherlockScene
{
    /// <summary>Builds the scene on an empty world and starts it; with serverOnly no client starts.</summary>
    public static NetworkManager Start(bool serverOnly)
    {
        FrameRunner.Clear();
        var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();

        var spawner = new GameObject("PlayerSpawner").AddComponent<PlayerSpawner>();
        spawner.Spawns = new Transform[4];
        for (var i = 0; i < spawner.Spawns.Length; i++)
            spawner.Spawns[i] = Point("Spawn " + (i + 1), new Vector3(-3f + 2f * i, 0f, 0f), null);
        var players = 0;
        spawner.PlayerFactory = () =>
        {
            var player = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            player.name = "Oyuncu " + ++players;
            player.AddComponent<NetworkObject>();
            player.AddComponent<PlayerIdentity>();
            player.AddComponent<PlayerMotor>();
            player.AddComponent<PlayerInteractor>();
            return player;
        };

        var caseManager = Networked<CaseManager>("CaseManager");
        // Sahnenin yüklediği serileştirilmiş alan: vakanın her mekânı için bir oda.
        typeof(CaseManager).GetField("_rooms", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(caseManager, Rooms(CaseSize.Prototype.LocationCount));
        Networked<MatchManager>("MatchManager");
        Networked<EvidenceBoard>("EvidenceBoard");
        Networked<InterrogationManager>("InterrogationManager");

        new GameObject("Kamera").AddComponent<ThirdPersonCamera>();
        var hud = new GameObject("HUD");
        hud.AddComponent<DebugHud>();
        hud.AddComponent<LobbyHud>();
        hud.AddComponent<AccusationHud>();
        hud.AddComponent<InterrogationHud>();
        hud.AddComponent<BoardHud>();

        network.ServerManager.StartConnection();
        if (!serverOnly) network.ClientManager.StartConnection();
        FrameRunner.Frame(0f);
        return network;
    }

    private static T Networked<T>(string name) where T : NetworkBehaviour, new()
    {
        var go = new GameObject(name);
        go.AddComponent<NetworkObject>();
        return go.AddComponent<T>();
    }

    /// <summary>Rooms 10 apart along x, south of the lobby; six clue points each and a label above.</summary>
    private static RoomAnchor[] Rooms(int count)
    {
        var rooms = new RoomAnchor[count];
        for (var i = 0; i < count; i++)
        {
            var room = new GameObject("Oda " + (i + 1));
            room.transform.position = new Vector3(-10f + 10f * i, 0f, -8f);
            var points = new Transform[6];
            for (var p = 0; p < points.Length; p++)
                points[p] = Point("Kanıt noktası", new Vector3(-2f + 2f * (p % 3), 0.5f, p < 3 ? -1.5f : 1.5f), room.transform);
            var label = new GameObject("Oda etiketi").AddComponent<TextMesh>();
            label.transform.SetParent(room.transform, false);
            label.transform.localPosition = new Vector3(0f, 3f, 0f);
            rooms[i] = room.AddComponent<RoomAnchor>();
            rooms[i].Configure(i, points, label);
        }
        return rooms;
    }

    private static Transform Point(string name, Vector3 localPosition, Transform parent)
    {
        var point = new GameObject(name).transform;
        point.SetParent(parent, false);
        point.localPosition = localPosition;
        return point;
    }
}
