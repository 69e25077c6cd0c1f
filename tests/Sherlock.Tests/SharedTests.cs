/*
 * Unit tests for the rules in the Shared namespace: board card ids, labels and links, the bot
 * analysis queue's timing, and unit capacity and assignment, called directly with no session or
 * scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sherlock.Shared;
using Xunit;

namespace Sherlock.Tests;

public class SharedTests
{
    [Fact]
    public void Board_CardIdsLabelsAndLinks()
    {
        var id = BoardRules.CardId(BoardCardKind.Evidence, "E01");
        Assert.True(BoardRules.TryParse(id, out var kind, out var raw));
        Assert.Equal((BoardCardKind.Evidence, "E01"), (kind, raw));
        // Each bad id fails differently: null or empty, a kind with no raw part, no separator, an
        // unknown kind letter, or a dash in place of the colon.
        foreach (var bad in new[] { null, "", "S:", "X", "Q:1", "S-1" })
            Assert.False(BoardRules.TryParse(bad, out _, out _));

        Assert.Equal("Knife used", BoardRules.CleanLabel("  Knife\t\tused "));
        Assert.Equal(string.Empty, BoardRules.CleanLabel(" \n"));
        // A 39-letter word plus " bbbb" comes back as the 39 letters alone, so cutting a long
        // label leaves no trailing space.
        Assert.Equal(new string('a', 39), BoardRules.CleanLabel(new string('a', 39) + " bbbb"));

        Func<string, bool> exists = c => c != "S:yok";
        var links = new List<BoardLinkKey> { new("S:b", "W:a") };
        Assert.True(BoardRules.CanLink(links, "S:a", "W:a", exists));
        Assert.False(BoardRules.CanLink(links, "S:a", "S:yok", exists));
        Assert.False(BoardRules.CanLink(links, "S:a", "S:a", exists));
        // Links have no direction. W:a to S:b repeats the existing S:b to W:a link and is refused,
        // and both orders of a key share one hash.
        Assert.False(BoardRules.CanLink(links, "W:a", "S:b", exists));
        Assert.Equal(new BoardLinkKey("S:b", "S:a").GetHashCode(), new BoardLinkKey("S:a", "S:b").GetHashCode());
        var full = Enumerable.Range(0, BoardRules.MaxLinks).Select(i => new BoardLinkKey("E:" + i, "S:x"));
        Assert.False(BoardRules.CanLink(full, "S:a", "W:a", exists));
    }

    [Fact]
    public void BotQueue_RunsOneUnitsJobsBackToBack()
    {
        var q = new BotAnalysisQueue();
        q.SetBotUnits(new[] { InvestigationUnit.Laboratory, InvestigationUnit.Field });
        Assert.False(q.Submit("E01", InvestigationUnit.Digital, 0));
        Assert.False(q.Submit("E01", null, 0));
        Assert.True(q.Submit("E01", InvestigationUnit.Laboratory, 0));
        // Only a bot unit that can read the clue accepts it, and a clue already queued is refused
        // even for the same unit.
        Assert.False(q.Submit("E01", InvestigationUnit.Laboratory, 1));
        Assert.True(q.Submit("E02", InvestigationUnit.Laboratory, 10));
        Assert.True(q.Submit("E03", InvestigationUnit.Field, 10));
        // Laboratory's second job is ready at 120, well after its first at 40, since a unit runs
        // its jobs one after another.
        Assert.Equal(new[] { 40.0, 60.0, 120.0 }, q.Pending.Select(j => j.ReadyAt));

        Assert.Empty(q.CollectDue(39));
        Assert.Equal(new[] { "E03", "E01" }, q.CollectDue(60).Select(j => j.EvidenceId));

        // Replacing the bot units drops the pending Laboratory job. After Laboratory returns, E02
        // can be submitted again, while E01, already collected, is refused.
        q.SetBotUnits(new[] { InvestigationUnit.Field });
        Assert.Empty(q.Pending);
        q.SetBotUnits(new[] { InvestigationUnit.Laboratory });
        Assert.True(q.Submit("E02", InvestigationUnit.Laboratory, 70));
        Assert.False(q.Submit("E01", InvestigationUnit.Laboratory, 70));
    }

    [Fact]
    public void UnitAssignment_CapacityChoicesAndFilling()
    {
        Assert.Equal(1, UnitAssignment.Capacity(0));
        Assert.Equal(2, UnitAssignment.Capacity(10));
        Assert.Throws<ArgumentOutOfRangeException>(() => UnitAssignment.Capacity(-1));

        var sel = new Dictionary<int, InvestigationUnit?> { [0] = InvestigationUnit.Digital, [1] = null };
        Assert.False(UnitAssignment.CanTake(sel, 1, InvestigationUnit.Digital));
        Assert.True(UnitAssignment.CanTake(sel, 0, InvestigationUnit.Digital));
        Assert.True(UnitAssignment.CanTake(sel, 1, InvestigationUnit.Lead));
        Assert.False(UnitAssignment.CanTake(sel, 1, (InvestigationUnit)99));

        // Players who chose nothing are filled in ascending id order from the units not yet held:
        // 3 gets Medical Examiner, 4 Laboratory and 5 Digital, skipping 2's Crime Scene.
        var filled = UnitAssignment.CompleteAssignments(new Dictionary<int, InvestigationUnit?>
            { [5] = null, [2] = InvestigationUnit.CrimeScene, [3] = null, [4] = null });
        Assert.Equal(InvestigationUnit.CrimeScene, filled[2]);
        Assert.Equal(InvestigationUnit.MedicalExaminer, filled[3]);
        Assert.Equal(InvestigationUnit.Laboratory, filled[4]);
        Assert.Equal(InvestigationUnit.Digital, filled[5]);

        var bots = UnitAssignment.BotUnits(filled.Values);
        Assert.Equal(4, bots.Count);
        Assert.Equal(InvestigationUnit.Field, bots[0]);
    }
}
