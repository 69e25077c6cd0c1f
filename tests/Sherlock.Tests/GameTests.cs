/*
 * Game scenario tests that drive a host session through text commands and then check the screen,
 * the log and the live match and case state. They cover the lobby's unit choice and who may start,
 * the reset for a new round, late joiners, a server with no client, and walking, the camera and
 * clue inspection during investigation.
 */
using System.Linq;
using FishNet;
using Sherlock.Game.Case;
using Sherlock.Game.Match;
using Sherlock.Game.Player;
using Sherlock.Shared;
using UnityEngine;
using Xunit;

namespace Sherlock.Tests;

public class LobbyAndStartTests : GameTestBase
{
    [Fact]
    public void Lobby_ChoosingAUnit_IsRefusedWhenTheUnitIsFull()
    {
        Run("join");
        Click("Dijital Adli Bilişim");
        Assert.Equal(InvestigationUnit.Digital, Me.Unit);
        Assert.Contains("2 oyuncu · birim başına en fazla 1 kişi", Screen);

        // Switches to client 1. Its lobby line for the unit held by client 0 is marked closed, and
        // its request for that unit is refused and logged.
        Run("as 1");
        Assert.Contains("(kapalı)", Screen.Split('\n').First(l => l.Contains("Dijital Adli Bilişim")));
        Me.RequestUnit(InvestigationUnit.Digital);
        Assert.False(Me.HasUnit);
        Assert.Contains(FrameRunner.Log, l => l.Contains("için Digital dolu"));
        Assert.Contains("Oda sahibinin vakayı başlatması bekleniyor", Screen);
    }

    [Fact]
    public void Start_ByTheRoomOwner_BuildsTheCaseInTheRooms()
    {
        Run("join");
        Run("as 1");
        // Only client 0 may start; the request from client 1 leaves the match in the lobby.
        Match.RequestStart();
        Assert.Equal(MatchPhase.Lobby, Match.Phase);
        Assert.Contains(FrameRunner.Log, l => l.Contains("Başlatma reddedildi: istek 1"));

        Run("as 0");
        StartCase(InvestigationUnit.Laboratory);
        Assert.Equal(InvestigationUnit.Laboratory, Player(0).Unit);
        // Client 1 picked nothing, so the start fills its unit; the remaining six of the eight
        // units go to bots.
        Assert.Equal(InvestigationUnit.CrimeScene, Player(1).Unit);
        Assert.Equal(6, Match.BotUnits.Count);
        Assert.Equal(12, Cases.PlacementCount);

        var world = Run("look");
        foreach (var location in Case.Locations) Assert.Contains($"\"{location.Name}\"", world);
        foreach (var suspect in Case.Suspects) Assert.Contains($"\"{suspect.Person.FullName}\"", world);
        Assert.Equal(12, world.Split('\n').Count(l => l.StartsWith("Kanıt E")));
        Assert.Contains("Kurban: " + Case.Victim.FullName, Screen);
        Assert.Contains("Botlar: Adli Tıp, Dijital Adli Bilişim", Screen);
        Assert.Contains("WASD yürü", Screen);
    }

    [Fact]
    public void NewCase_SendsEveryoneBackToTheLobbyForTheNextRound()
    {
        Run("join");
        StartCase();
        // Killer, weapon and victim are joined into one string so the second round's case can be
        // compared with the first.
        var firstKiller = Case.Truth.KillerId + Case.Truth.WeaponId + Case.Victim.FullName;
        Click("Suçlamaya geç");
        Click("Beklemeden çözümü aç");
        Run("as 1");
        // Client 1 is refused a new case, so the match stays in resolution.
        Match.RequestNewCase();
        Assert.Equal(MatchPhase.Resolution, Match.Phase);
        Run("as 0");
        Teleport(new Vector3(20f, 0f, 20f));

        Click("Yeni vaka");
        Assert.Equal(MatchPhase.Lobby, Match.Phase);
        Assert.Equal(2, Match.Round);
        Assert.Null(Case);
        Assert.All(PlayerIdentity.All, p => Assert.False(p.HasUnit));
        Assert.Equal(new Vector3(-3f, 0f, 0f), Player(0).transform.position);
        Assert.Equal(new Vector3(-1f, 0f, 0f), Player(1).transform.position);
        Assert.DoesNotContain("Kanıt E", Run("look"));
        Assert.Contains("Birimini seç", Run("wait 0.05"));

        StartCase();
        // The second round's seed is one above the override 7 set in the constructor.
        Assert.Equal(8ul, Case.Seed);
        Assert.NotEqual(firstKiller, Case.Truth.KillerId + Case.Truth.WeaponId + Case.Victim.FullName);
    }

    [Fact]
    public void LateJoiner_GetsAUnitAndLeavesTheBots()
    {
        StartCase(InvestigationUnit.CrimeScene);
        // With only the host, seven units go to bots. The joiner then takes one of them, Medical
        // Examiner here, and a later request to change it is ignored.
        Assert.Equal(7, Match.BotUnits.Count);
        Run("join");
        Assert.True(Player(1).HasUnit);
        Assert.Equal(InvestigationUnit.MedicalExaminer, Player(1).Unit);
        Assert.DoesNotContain(InvestigationUnit.MedicalExaminer, Match.BotUnits);
        Run("as 1");
        Me.RequestUnit(InvestigationUnit.Lead);
        Assert.Equal(InvestigationUnit.MedicalExaminer, Me.Unit);
    }
}

public class ServerOnlyTests : GameTestBase
{
    public ServerOnlyTests() : base(serverOnly: true) { }

    [Fact]
    public void DedicatedServer_ShowsOnlyItsStatusLine()
    {
        Assert.Equal("Ayrılmış sunucu çalışıyor.", Run("wait 0.1").Trim());
        Assert.False(InstanceFinder.IsClientStarted);
        Assert.Empty(PlayerIdentity.All);
    }
}

public class ExplorationTests : GameTestBase
{
    [Fact]
    public void Walking_FollowsTheCameraYaw_RunsWithShift_AndStopsForWindows()
    {
        StartCase();
        var start = Me.transform.position;
        Run("w 1");
        // One second forward moves 3.5 units. One second of running backwards then ends 3 units
        // behind the start, so the run covered 6.5.
        Assert.Equal(3.5f, Me.transform.position.z - start.z, 2);
        Run("shift+s 1");
        Assert.Equal(-3f, Me.transform.position.z - start.z, 2);

        // Mouse input comes before and after the click that locks the cursor. Walking afterwards
        // is expected to go purely along +x, with the camera more than 3 units behind.
        Run("mouse 750 0");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Run("lmb");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Run("mouse 750 0");
        var before = Me.transform.position;
        Run("w 1");
        Assert.Equal(3.5f, Me.transform.position.x - before.x, 2);
        Assert.Equal(0f, Me.transform.position.z - before.z, 2);
        var camera = Object.FindAnyObjectByType<Sherlock.Game.Core.ThirdPersonCamera>().transform.position;
        Assert.True(camera.x < Me.transform.position.x - 3f, "kamera oyuncunun arkasında");

        Run("esc");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // After esc frees the cursor, the window opened by p keeps the player still and the cursor
        // unlocked.
        Run("p");
        before = Me.transform.position;
        Run("w 1");
        Assert.Equal(before, Me.transform.position);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void Inspecting_GivesExpertOrSurfaceTextByUnit_AndOnlyInReach()
    {
        StartCase(InvestigationUnit.Digital);
        // A Digital player standing by a clue readable by Digital gets its expert text in one
        // notebook entry, and the view is marked inspected.
        var expert = StandBy(e => e.ReadableBy == InvestigationUnit.Digital);
        Assert.Contains($"[E] Kanıt {expert} incele", Screen);
        Run("e");
        var entry = Cases.Notebook.Single();
        Assert.Equal((expert, true), (entry.EvidenceId, entry.IsExpert));
        Assert.Equal(Case.Evidence.First(e => e.Id == expert).ExpertText, entry.Text);
        Assert.True(FindView(expert).IsInspected);
        Assert.Contains($"{expert} [Uzman]", Screen);

        var surface = StandBy(e => e.ReadableBy is { } u && u != InvestigationUnit.Digital);
        Run("e");
        Assert.Equal(Case.Evidence.First(e => e.Id == surface).SurfaceText, Cases.Notebook.Last().Text);
        Assert.False(FindView(Case.Evidence.First(e => e.Id != expert && e.Id != surface).Id).IsInspected);

        // At (30, 0, 30) neither the key nor a direct request adds an entry: the notebook and the
        // server record both stay at two.
        Teleport(new Vector3(30f, 0f, 30f));
        Run("e");
        var far = Case.Evidence.First(e => e.Id != expert && e.Id != surface).Id;
        Cases.RequestInspect(far);
        Assert.Equal(2, Cases.Notebook.Count);
        Assert.Equal(2, Cases.ServerInspectedBy(0).Count);
    }

    [Fact]
    public void Inspecting_IsRefusedOutsideInvestigation()
    {
        StartCase();
        var id = StandBy(e => true);
        Click("Suçlamaya geç");
        Cases.RequestInspect(id);
        Assert.Empty(Cases.Notebook);
    }
}
