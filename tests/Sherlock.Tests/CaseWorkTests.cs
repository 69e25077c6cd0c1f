/*
 * Plays the game through GameTestBase's key, click, teleport and player-switch helpers to check
 * questioning, the evidence board, bot analysis and the accusation flow. Each test starts a case,
 * often choosing the player's unit, then drives input and asserts on the screen text together with
 * the state of InterrogationManager, EvidenceBoard and Match. Requests sent straight to the
 * managers check that a refused request leaves that state unchanged. Static overrides shorten the
 * bot and phase timers so that short waits reach them.
 */
using System.Linq;
using Sherlock.CaseGen;
using Sherlock.Game.Case;
using Sherlock.Game.Match;
using Sherlock.Shared;
using UnityEngine;
using Xunit;

namespace Sherlock.Tests;

public class QuestioningTests : GameTestBase
{
    /// <summary>
    /// The killer's index in the suspect list; NpcLayout.Position turns it into the spot where the
    /// talk prompt for that suspect appears.
    /// </summary>
    private int KillerIndex => Case.Suspects.ToList().FindIndex(s => s.Id == Case.Truth.KillerId);

    [Fact]
    public void Questioning_TheInterrogationUnitSeesLiesAndConfrontsWithAnInspectedClue()
    {
        // StandBy returns the id of a clue that matches the filter, and E then inspects it. Only a
        // clue the player has inspected is offered for confrontation later.
        StartCase(InvestigationUnit.Interrogation);
        var clue = StandBy(e => true);
        Run("e");
        Teleport(NpcLayout.Position(KillerIndex));
        Assert.Contains($"[E] {Case.Killer.Person.FullName} ile konuş", Screen);
        Run("e");
        Assert.Contains("Sorgu: " + Case.Killer.Person.FullName, Screen);
        Assert.Contains("Kalan soru hakkı: 5  ·  Sorgu birimi", Screen);

        // Each question costs one, so 5 drops to 4. As the Interrogation unit, the player sees the
        // lie marker on the killer's alibi.
        Click("Mazeret");
        Assert.Contains("[TİK:", Screen);
        Assert.Contains("Kalan soru hakkı: 4", Screen);
        // Confronting with the inspected clue makes the second transcript entry.
        Click(clue);
        Assert.Contains($"<b>{clue} kanıtı:</b>", Screen);
        Assert.Equal(2, InterrogationManager.Instance.Transcript.Count);

        // A clue this player never inspected is refused, so the transcript stays at 2.
        var other = Case.Evidence.First(e => e.Id != clue).Id;
        InterrogationManager.Instance.Ask(Case.Truth.KillerId, InterrogationTopic.ExplainEvidence, other);
        Assert.Equal(2, InterrogationManager.Instance.Transcript.Count);
        Run("esc");
        Assert.DoesNotContain("Sorgu:", Screen);

        // Başka birinin panoya astığı kanıtla da yüzleşilebilir.
        Run("join");
        // As player 1, the test inspects and pins the very clue that player 0 was refused above,
        // then switches back to player 0.
        Run("as 1");
        StandBy(e => e.Id == other);
        Run("e");
        EvidenceBoard.Instance.RequestPin(other);
        Run("as 0");
        InterrogationManager.Instance.Ask(Case.Truth.KillerId, InterrogationTopic.ExplainEvidence, other);
        Assert.Equal(other, InterrogationManager.Instance.Transcript.Last().EvidenceId);
    }

    [Fact]
    public void Questioning_OtherUnitsGetThreeQuestionsAndNoLieSignal_AndOnlyNearby()
    {
        // As the CrimeScene unit the player gets three questions, and no lie marker appears even
        // on the killer's alibi.
        StartCase(InvestigationUnit.CrimeScene);
        Teleport(NpcLayout.Position(KillerIndex));
        Run("e");
        for (var i = 0; i < 3; i++) Click("Mazeret");
        Assert.Contains("Kalan soru hakkı: 0", Screen);
        Assert.Contains("Mazeret (kapalı)", Screen);
        Assert.DoesNotContain("[TİK:", Screen);
        // A fourth question sent through the manager is refused once the count reaches zero.
        InterrogationManager.Instance.Ask(Case.Truth.KillerId, InterrogationTopic.Relation);
        Assert.Equal(3, InterrogationManager.Instance.Transcript.Count);

        var other = Case.Suspects.First(s => s.Id != Case.Truth.KillerId).Id;
        // Away from the NPCs, at (30, 0, 30), a question to another suspect adds nothing.
        Teleport(new Vector3(30f, 0f, 30f));
        InterrogationManager.Instance.Ask(other, InterrogationTopic.Alibi);
        Assert.Equal(3, InterrogationManager.Instance.Transcript.Count);

        Teleport(NpcLayout.Position(Case.Suspects.ToList().FindIndex(s => s.Id == other)));
        // Even next to that suspect, the question is refused after the accusation has been
        // requested.
        Match.RequestBeginAccusation();
        InterrogationManager.Instance.Ask(other, InterrogationTopic.Alibi);
        Assert.Equal(3, InterrogationManager.Instance.Transcript.Count);
    }
}

public class BoardTests : GameTestBase
{
    [Fact]
    public void Board_PinsLinksUnlinksAndCrossesOff()
    {
        StartCase(InvestigationUnit.CrimeScene);
        var clue = StandBy(e => true);
        Run("e");
        Run("p");
        Assert.Contains("KANIT PANOSU", Screen);
        // Pinning puts the clue id on the board line credited to Dedektif 1.
        Click("Panoya as");
        Assert.Contains($"{clue} [", Screen.Split('\n').First(l => l.Contains("— Dedektif 1")));

        var suspect = Case.Suspects[0];
        // Clicking a suspect and then a weapon picks the two ends of a link. The ✎ button's field
        // takes the label, and the tab typed into it is stored as a space.
        Click(suspect.Person.FullName);
        Click(Case.Weapons[0].Name);
        Run($"type {Button("✎")} mazereti\tçürütür");
        Click("İple bağla");
        var link = EvidenceBoard.Instance.Links.Single();
        Assert.Equal(("mazereti çürütür", "Dedektif 1"), (link.Label, link.By));
        Assert.Contains($"{suspect.Person.FullName} ↔ {Case.Weapons[0].Name}: \"mazereti çürütür\"", Screen);
        Click("Sil");
        Assert.Empty(EvidenceBoard.Instance.Links);

        // The click with index 1 on the suspect's name crosses them off and credits Dedektif 1; a
        // second such click undoes it.
        Click(suspect.Person.FullName, 1);
        Assert.Contains($"✗ {suspect.Person.FullName}  (Dedektif 1 eledi)", Screen);
        Assert.Contains("Geri al", Screen);
        Click(suspect.Person.FullName, 1);
        Assert.Empty(EvidenceBoard.Instance.Eliminated);

        var unseen = Case.Evidence.First(e => e.Id != clue).Id;
        // Pinning an uninspected clue, linking from it, and crossing off the unknown s99 are all
        // refused, so one pin, no link and no elimination remain.
        EvidenceBoard.Instance.RequestPin(unseen);
        EvidenceBoard.Instance.RequestLink("E:" + unseen, "S:" + suspect.Id, "x");
        EvidenceBoard.Instance.RequestToggleElimination("s99");
        Assert.Single(EvidenceBoard.Instance.Pinned);
        Assert.Empty(EvidenceBoard.Instance.Links);
        Assert.Empty(EvidenceBoard.Instance.Eliminated);
        Run("p");
        Assert.DoesNotContain("KANIT PANOSU", Screen);

        // Etikete yazarken P panoyu kapatmaz; faz panoyu kapatınca odak da bırakılır.
        Run("p");
        Run($"type {Button("✎")} ip");
        Run("p");
        Assert.Contains("KANIT PANOSU", Screen);
        Match.ServerBeginAccusation();
        Match.ServerResolve();
        Match.ServerResetToLobby();
        Run("wait 0.05");
        // Had the label kept its focus, this P would be typed into it and the board would stay
        // shut.
        StartCase();
        Run("p");
        Assert.Contains("KANIT PANOSU", Screen);
    }

    [Fact]
    public void Bots_AnalyseCluesOfUnitsNoPlayerHolds()
    {
        // Bot analysis takes 2 seconds, which the board shows as ~2 sn.
        EvidenceBoard.BotSecondsOverride = 2;
        StartCase(InvestigationUnit.CrimeScene);
        var own = StandBy(e => e.ReadableBy == InvestigationUnit.CrimeScene);
        Run("e");
        // A clue of the player's own unit is queued for no bot.
        Assert.Empty(EvidenceBoard.Instance.BotQueue);

        // A clue readable by another unit, which no player holds here, is queued for that unit's
        // bot.
        var botClue = Case.Evidence.First(e => e.ReadableBy is { } u && u != InvestigationUnit.CrimeScene);
        StandBy(e => e == botClue);
        Run("e");
        Assert.Contains("Bot analizinde 1 kanıt", Screen);
        Run("p");
        Assert.Contains($"{botClue.Id} → {EvidenceBoard.BotName(botClue.ReadableBy.Value)}: ~2 sn", Screen);

        // After 2.1 seconds the bot pins the clue, showing its expert text, under the bot's name.
        // The player's own clue, never pinned by hand, stays off the board.
        Run("wait 2.1");
        var card = EvidenceBoard.Instance.Pinned.Single();
        Assert.Equal((botClue.Id, botClue.ExpertText, true), (card.EvidenceId, card.Text, card.IsExpert));
        Assert.Equal(EvidenceBoard.BotName(botClue.ReadableBy.Value), card.PinnedBy);
        Assert.Empty(EvidenceBoard.Instance.BotQueue);
        Assert.DoesNotContain(own, EvidenceBoard.Instance.Pinned.Select(p => p.EvidenceId));
    }
}

public class AccusationTests : GameTestBase
{
    /// <summary>
    /// Picks the suspect, the weapon and the motive by their button labels, then clicks the send
    /// button. The short label serves both for the first send and for the later update.
    /// </summary>
    private void Accuse(string suspectId, string weaponId, string motive)
    {
        Click(Case.Suspects.First(s => s.Id == suspectId).Person.FullName);
        Click(Case.Weapons.First(w => w.Id == weaponId).Name);
        Click(motive);
        Click("Suçlamayı");
    }

    [Fact]
    public void Accusation_CountsEachPlayerOnce_AndResolvesWhenEveryoneHasSent()
    {
        // With two players, the case resolves only after both have sent an accusation.
        Run("join");
        StartCase();
        // A submission during the investigation is not counted.
        Match.SubmitAccusation(Case.Truth.KillerId, Case.Truth.WeaponId, Case.Killer.Motive);
        Assert.Equal(0, Match.AccusationCount);
        Click("Suçlamaya geç");
        Assert.Equal(MatchPhase.Accusation, Match.Phase);

        var wrong = Case.Suspects.First(s => s.Id != Case.Truth.KillerId).Id;
        Accuse(wrong, Case.Truth.WeaponId, Case.Killer.Motive);
        Assert.Contains("1/2 oyuncu suçlamasını gönderdi", Screen);
        Assert.Contains("Suçlamayı güncelle", Screen);
        // Re-accusing replaces player 0's entry, and the invalid s99 submission is refused, so the
        // count stays at 1.
        Accuse(Case.Truth.KillerId, Case.Truth.WeaponId, Case.Killer.Motive);
        Assert.Equal(1, Match.AccusationCount);
        Match.SubmitAccusation("s99", Case.Truth.WeaponId, Case.Killer.Motive);
        Assert.Equal(1, Match.AccusationCount);

        Run("as 1");
        // Player 1's request to resolve is ignored while its own accusation is missing; its
        // submission then completes the set and resolves the case.
        Match.RequestResolve();
        Assert.Equal(MatchPhase.Accusation, Match.Phase);
        Accuse(Case.Truth.KillerId, Case.Truth.WeaponId, Case.Killer.Motive);
        Assert.Equal(MatchPhase.Resolution, Match.Phase);
        Assert.True(Match.Solved);
        // Both final accusations are fully right and no clues were found: 300 + 150 + 150 + 200 =
        // 800 each.
        Assert.All(Match.Results, r => Assert.Equal(800, r.Points));
        Assert.Contains("VAKA ÇÖZÜLDÜ", Screen);
        Assert.Contains("Oda sahibi yeni bir vaka başlatabilir.", Screen);
    }

    [Fact]
    public void Timers_OpenTheAccusationAndThenTheResolution()
    {
        // The investigation lasts one second and the accusation two; each wait runs a little past
        // its timer.
        MatchManager.InvestigationSecondsOverride = 1;
        MatchManager.AccusationSecondsOverride = 2;
        StartCase();
        Assert.Contains("Soruşturma: 00:01", Screen);
        Run("wait 1.1");
        Assert.Equal(MatchPhase.Accusation, Match.Phase);
        Assert.Contains("Suçlama: 00:02", Screen);
        Run("wait 2.1");
        Assert.Equal(MatchPhase.Resolution, Match.Phase);
        // With no accusation sent, the case ends unsolved with 0 points.
        Assert.False(Match.Solved);
        Assert.Contains("Dedektif 1: 0 puan  ·  suçlama yapmadı", Screen);
    }

    [Fact]
    public void Resolution_ScoresTheAccusationAndTheCluesFound()
    {
        StartCase(InvestigationUnit.CrimeScene);
        // The one inspected clue is not a red herring, so it counts as critical.
        var real = StandBy(e => !e.IsRedHerring);
        Run("e");
        Click("Suçlamaya geç");
        var weapon = Case.Weapons.First(w => w.Id != Case.Truth.WeaponId).Id;
        // The killer and motive are right and the weapon is wrong. With a single player, sending
        // resolves at once: 300 + 150 + 50 = 500.
        Accuse(Case.Truth.KillerId, weapon, Case.Killer.Motive);
        Assert.Equal(MatchPhase.Resolution, Match.Phase);
        Assert.Contains("VAKA ÇÖZÜLEMEDİ", Screen);
        Assert.Contains("Katil: " + Case.Killer.Person.FullName, Screen);
        Assert.Contains("Dedektif 1: 500 puan  ·  Kim ✓  Neyle ✗  Neden ✓  ·  1 kritik kanıt", Screen);
        // The server records the inspection under player index 0.
        Assert.Contains(real, Cases.ServerInspectedBy(0));
    }
}
