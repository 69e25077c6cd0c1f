/*
 * Shared base for the game tests. Each test object resets the static case and match overrides,
 * then opens a new host session and drives it with text commands through Run. The helpers read the
 * rendered screen text to find numbered buttons, reach the live singletons and the local player,
 * and move that player next to a chosen clue's scene object.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using FishNet;
using Sherlock.Game.Case;
using Sherlock.Game.Match;
using Sherlock.Game.Player;
using Sherlock.Host;
using Sherlock.Shared;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sherlock.Tests;

/// <summary>Her test boş bir dünyada, örneğin sahne kurucusuyla ve sabit tohumla başlar.</summary>
public abstract class GameTestBase
{
    protected readonly HostSession Session;

    protected GameTestBase() : this(false) { }

    protected GameTestBase(bool serverOnly)
    {
        // Statics outlive a test, so they are set here before the session starts; the fixed seed 7
        // makes the first case the same in every test.
        CaseManager.SeedOverride = 7;
        EvidenceBoard.BotSecondsOverride = null;
        MatchManager.InvestigationSecondsOverride = null;
        MatchManager.AccusationSecondsOverride = null;
        Session = new HostSession(serverOnly);
    }

    protected static string Screen => FrameRunner.Screen;
    protected static MatchManager Match => MatchManager.Instance;
    protected static CaseManager Cases => CaseManager.Instance;
    protected static CaseDefinition Case => CaseManager.Instance.ServerCase;
    protected static PlayerIdentity Me => InstanceFinder.ClientManager.Connection.FirstObject.GetComponent<PlayerIdentity>();
    protected static PlayerIdentity Player(int clientId) => PlayerIdentity.All.First(p => p.ClientId == clientId);

    protected string Run(string command) => Session.Run(command);

    /// <summary>The nth button on the first screen line that holds the text and a button.</summary>
    protected static int Button(string text, int nth = 0)
    {
        // Finds bracketed numbers such as [3] on each line holding the text and takes the first
        // line with more than nth of them; First throws if no line qualifies.
        var numbers = Screen.Split('\n').Where(l => l.Contains(text))
            .Select(l => Regex.Matches(l, @"\[(\d+)\]")).First(m => m.Count > nth);
        return int.Parse(numbers[nth].Groups[1].Value);
    }

    protected string Click(string text, int nth = 0) => Run("click " + Button(text, nth));

    protected void StartCase(InvestigationUnit? unit = null)
    {
        if (unit is { } u) Click(PlayerIdentity.UnitName(u));
        Click("Vakayı başlat");
        Assert.Equal(MatchPhase.Investigation, Match.Phase);
    }

    protected void Teleport(Vector3 position)
    {
        Me.GetComponent<PlayerMotor>().Teleport(position);
        // Advances the session by 0.05 seconds after the move, before the caller reads positions
        // or the screen.
        Run("wait 0.05");
    }

    /// <summary>Stands by a clue that the given test picks, and returns its id.</summary>
    protected string StandBy(Func<Evidence, bool> pick)
    {
        var evidence = Case.Evidence.First(pick);
        Teleport(FindView(evidence.Id).transform.position);
        return evidence.Id;
    }

    protected static EvidenceView FindView(string id) =>
        UnityEngine.Object.FindObjectsByType<EvidenceView>(FindObjectsSortMode.None).First(v => v.Id == id);
}
