/*
 * Checks case generation, the solver, interrogation answers and resolution against one hand-built
 * three-suspect case and against generated cases. SmallCase and StandardClues give a fixture in
 * which each fact rests on a single clue, and Clue builds one-off digital clues for the solver
 * cases. Copy clones the residence template so each refusal row can alter one field. Apart from
 * the generator tests, the rule classes are called directly, with no game running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sherlock.CaseGen;
using Sherlock.CaseGen.Templates;
using Sherlock.Shared;
using Xunit;

namespace Sherlock.Tests;

/// <summary>
/// SmallCase uses the clues passed to it in place of the whole standard set. s1's motive is Borç,
/// and s2 and s3 share Miras; the motive and interrogation asserts below rely on this.
/// </summary>
public class CaseGenTests
{
    // Elle kurulmuş küçük vaka: s3 katil, s2'nin sırrı var, bicak silah, l1 mekân.
    internal static CaseDefinition SmallCase(params Evidence[] evidence) => new(7, "t", "Test", new Person("victim", "Ali Kurban", "Avukat"),
        new[]
        {
            new Suspect(new Person("s1", "Ece Kaya", "Şef"), "Komşusu", "Borç", "Akşam boyunca Opera'daydım.", ""),
            new Suspect(new Person("s2", "Can Tuna", "Mimar"), "Kardeşi", "Miras", "Akşam boyunca limandaydım.", "Kumar borcu var"),
            new Suspect(new Person("s3", "Nil Oral", "Cerrah"), "Eski eşi", "Miras", "Akşam boyunca evdeydim.", ""),
        },
        new[] { new Weapon("bicak", "Mutfak bıçağı", "Kesici alet yarası"), new Weapon("heykel", "Bronz heykel", "Künt travma") },
        new[] { new Location("l1", "Lobi"), new Location("l2", "Otopark") },
        evidence.Length > 0 ? evidence : StandardClues(), new CaseTruth("s3", "bicak", "l1", 1230));

    /// <summary>
    /// Every clue is digital and sits at l1, and its expert text is the plain text prefixed with
    /// "uzman ", so the two texts can be told apart. DeductionKind.None maps to the shared
    /// Deduction.None rather than to a deduction with a null target.
    /// </summary>
    internal static Evidence Clue(string id, DeductionKind kind, string target, bool redHerring = false, string text = "metin") =>
        new(id, EvidenceKind.Digital, InvestigationUnit.Digital, "l1", text, "uzman " + text,
            kind == DeductionKind.None ? Deduction.None : new Deduction(kind, target), redHerring);

    /// <summary>
    /// E01 and E02 leave s3 as the only suspect, E03 names the weapon and E04 the location. E05
    /// deduces nothing and is flagged as a red herring; its text names s1, Ece Kaya.
    /// </summary>
    internal static Evidence[] StandardClues() => new[]
    {
        Clue("E01", DeductionKind.EliminateSuspect, "s1"),
        Clue("E02", DeductionKind.EliminateSuspect, "s2"),
        Clue("E03", DeductionKind.ConfirmWeapon, "bicak"),
        Clue("E04", DeductionKind.ConfirmLocation, "l1"),
        Clue("E05", DeductionKind.None, null, true, "Ece Kaya kapıda görüldü"),
    };

    /// <summary>
    /// Builds a new template from the listed fields of ResidenceTemplate.Instance. The arrays are
    /// shared, not cloned, so a change must assign a new array rather than edit elements, or the
    /// shared instance would change as well.
    /// </summary>
    static CaseTemplate Copy(Action<CaseTemplate> change)
    {
        var t = ResidenceTemplate.Instance;
        var copy = new CaseTemplate
        {
            Id = t.Id, Title = t.Title, LocationNames = t.LocationNames, Weapons = t.Weapons, FirstNames = t.FirstNames,
            LastNames = t.LastNames, Occupations = t.Occupations, Relations = t.Relations, Motives = t.Motives,
            Secrets = t.Secrets, AlibiPlaces = t.AlibiPlaces, AlibiClues = t.AlibiClues, LocationClues = t.LocationClues,
            RedHerringClues = t.RedHerringClues,
        };
        change(copy);
        return copy;
    }

    [Fact]
    public void Generate_SameSeedGivesSameCase_AndBothSizesAreSolvable()
    {
        var gen = new CaseGenerator();
        var a = gen.Generate(42, ResidenceTemplate.Instance, CaseSize.Prototype);
        var b = gen.Generate(42, ResidenceTemplate.Instance, CaseSize.Prototype);
        // Comparing Explain output, and each clue's expert text and location in order, checks more
        // than the clue count: the truth and the clue layout must repeat for the same seed.
        Assert.Equal(CaseResolution.Explain(a), CaseResolution.Explain(b));
        Assert.Equal(a.Evidence.Select(e => e.ExpertText + e.LocationId), b.Evidence.Select(e => e.ExpertText + e.LocationId));
        Assert.NotEqual(CaseResolution.Explain(a), CaseResolution.Explain(gen.Generate(43, ResidenceTemplate.Instance, CaseSize.Prototype)));
        Assert.Equal(12, a.Evidence.Count);
        Assert.True(CaseSolver.IsRobust(a, 1));

        var mole = gen.Generate(5, ResidenceTemplate.Instance, CaseSize.WithMole(6, 2));
        Assert.Equal(6, mole.Suspects.Count);
        Assert.Equal(4, mole.Locations.Count);
        Assert.True(CaseSolver.IsRobust(mole, 2));
        // No deduction targets the killer's id, so in this case the killer has to be reached by
        // ruling other suspects out.
        Assert.DoesNotContain(mole.Evidence, e => e.Deduction.TargetId == mole.Truth.KillerId);
    }

    /// <summary>
    /// Factories rather than ready templates, so every theory run builds its own copy before the
    /// test nulls Occupations on it. The rows cover one suspect, redundancy 0 and 5, WeaponCount 6,
    /// LocationCount 7, a single motive, a lone weapon, empty last names, death minute 1440, a
    /// negative red-herring ratio, and a null or empty clue pool.
    /// </summary>
    public static IEnumerable<object[]> Refusals() => new (Func<CaseTemplate>, CaseSize)[]
    {
        (() => Copy(_ => { }), new CaseSize { SuspectCount = 1 }),
        (() => Copy(_ => { }), new CaseSize { Redundancy = 0 }),
        (() => Copy(_ => { }), new CaseSize { WeaponCount = 6 }),
        (() => Copy(_ => { }), new CaseSize { LocationCount = 7 }),
        (() => Copy(t => t.Motives = new[] { "Borç" }), CaseSize.Prototype),
        (() => Copy(_ => { }), new CaseSize { Redundancy = 5 }),
        (() => Copy(t => t.Weapons = new[] { new WeaponTemplate("x", "X", "Y") }), new CaseSize { WeaponCount = 1 }),
        (() => Copy(t => t.LastNames = new string[0]), CaseSize.Prototype),
        (() => Copy(t => t.LatestDeathMinute = 1440), CaseSize.Prototype),
        (() => Copy(_ => { }), new CaseSize { RedHerringRatio = -0.1 }),
        (() => Copy(t => t.RedHerringClues = null), CaseSize.Prototype),
        (() => Copy(t => t.LocationClues = new ClueTemplate[0]), CaseSize.Prototype),
    }.Select(r => new object[] { r.Item1, r.Item2 });

    [Theory]
    [MemberData(nameof(Refusals))]
    public void Generate_RefusesBadTemplateOrSizeBeforeAnyDraw(Func<CaseTemplate> template, CaseSize size)
    {
        var t = template();
        // Çekiliş yapılsaydı boş meslek havuzu Pick'in "items" hatasını verirdi.
        t.Occupations = null;
        var ex = Assert.Throws<ArgumentException>(() => new CaseGenerator().Generate(1, t, size));
        // A null ParamName marks the refusal as coming from validation rather than from a draw.
        Assert.Null(ex.ParamName);
    }

    [Fact]
    public void Solver_NarrowsEachSpace_IgnoresRedHerrings_AndRobustnessNeedsSpareClues()
    {
        var c = SmallCase();
        // With every standard clue, each space is left with one candidate; E05 adds nothing.
        var all = CaseSolver.Solve(c, c.Evidence);
        Assert.Equal(new[] { "s3" }, all.RemainingSuspects);
        Assert.Equal(new[] { "bicak" }, all.RemainingWeapons);
        Assert.Equal(new[] { "l1" }, all.RemainingLocations);
        Assert.True(all.IsUnique);

        // Eliminating heykel and l2 leaves one weapon and one location, but all three suspects
        // remain, because each deduction narrows only its own space.
        var eliminated = CaseSolver.Solve(c, new[] { Clue("X1", DeductionKind.EliminateWeapon, "heykel"), Clue("X2", DeductionKind.EliminateLocation, "l2") });
        Assert.Equal(new[] { "bicak" }, eliminated.RemainingWeapons);
        Assert.Equal(new[] { "l1" }, eliminated.RemainingLocations);
        Assert.Equal(3, eliminated.RemainingSuspects.Count);

        var herring = Clue("R1", DeductionKind.None, null, true);
        Assert.Equal(3, CaseSolver.Solve(c, new[] { herring }).RemainingSuspects.Count);

        Assert.True(CaseSolver.IsSolvable(c));
        // Here E04 confirms l2 while the truth is l1. The solver still narrows to one answer, but
        // it is the wrong place, so the case does not count as solvable.
        var wrongPlace = StandardClues().Take(3).Append(Clue("E04", DeductionKind.ConfirmLocation, "l2")).ToArray();
        Assert.False(CaseSolver.IsSolvable(SmallCase(wrongPlace)));
        // The standard set, with one clue behind each fact, is not robust at level 1, nor at 5,
        // and the case holds only five clues.
        Assert.False(CaseSolver.IsRobust(c, 1));
        Assert.False(CaseSolver.IsRobust(c, 5));
        // Only E01 to E03 get a second copy while E04 stays single, and this set passes at level
        // 1.
        var doubled = SmallCase(StandardClues().Concat(new[]
        {
            Clue("E06", DeductionKind.EliminateSuspect, "s1"), Clue("E07", DeductionKind.EliminateSuspect, "s2"),
            Clue("E08", DeductionKind.ConfirmWeapon, "bicak"),
        }).ToArray());
        Assert.True(CaseSolver.IsRobust(doubled, 1));
    }

    [Fact]
    public void Interrogation_AnswersByRole()
    {
        var c = SmallCase();
        // Who lies depends on role. The killer s3 lies about the alibi. s2, whose secret is not
        // empty, lies about the relation but not about the crime night. s1, with an empty secret,
        // tells the truth on both.
        Assert.True(Interrogation.Answer(c, "s3", InterrogationTopic.Alibi).IsLie);
        Assert.False(Interrogation.Answer(c, "s1", InterrogationTopic.Alibi).IsLie);
        Assert.True(Interrogation.Answer(c, "s2", InterrogationTopic.Relation).IsLie);
        Assert.False(Interrogation.Answer(c, "s2", InterrogationTopic.CrimeNight).IsLie);
        Assert.False(Interrogation.Answer(c, "s1", InterrogationTopic.Relation).IsLie);
        // Asking the same question twice must give the same text.
        Assert.Equal(Interrogation.Answer(c, "s1", InterrogationTopic.OtherSuspects).Text,
            Interrogation.Answer(c, "s1", InterrogationTopic.OtherSuspects).Text);

        // E01 eliminates s1, so s1's explanation uses the clearing wording. E05's text names s1,
        // which draws the "benimle ilgili" reply.
        Assert.Contains("aklıyor", Interrogation.Answer(c, "s1", InterrogationTopic.ExplainEvidence, "E01").Text);
        Assert.Contains("benimle ilgili", Interrogation.Answer(c, "s1", InterrogationTopic.ExplainEvidence, "E05").Text);
        // Only the killer lies about the weapon clue E03. An unknown clue (E99) or an unknown
        // suspect (s9) gives a null answer rather than an error.
        Assert.True(Interrogation.Answer(c, "s3", InterrogationTopic.ExplainEvidence, "E03").IsLie);
        Assert.False(Interrogation.Answer(c, "s2", InterrogationTopic.ExplainEvidence, "E03").IsLie);
        Assert.Null(Interrogation.Answer(c, "s2", InterrogationTopic.ExplainEvidence, "E99"));
        Assert.Null(Interrogation.Answer(c, "s9", InterrogationTopic.Alibi));

        // The Interrogation unit gets 5 questions and CrimeScene gets 3; the game tests show the
        // same counts on screen.
        Assert.Equal(5, Interrogation.QuestionsAllowed(InvestigationUnit.Interrogation));
        Assert.Equal(3, Interrogation.QuestionsAllowed(InvestigationUnit.CrimeScene));
    }

    [Fact]
    public void Resolution_ValidatesScoresDecidesAndExplains()
    {
        var c = SmallCase();
        // Motive options are the suspects' motives with duplicates merged: Borç from s1, and Miras
        // from s2 and s3.
        Assert.Equal(new[] { "Borç", "Miras" }, CaseResolution.MotiveOptions(c));
        // Validity only checks that the suspect, the weapon and the motive exist in the case. A
        // wrong but well-formed accusation is valid, while an unknown id or motive is not.
        Assert.True(CaseResolution.IsValid(c, new Accusation("s1", "heykel", "Borç")));
        Assert.False(CaseResolution.IsValid(c, new Accusation("s9", "heykel", "Borç")));
        Assert.False(CaseResolution.IsValid(c, new Accusation("s1", "tabanca", "Borç")));
        Assert.False(CaseResolution.IsValid(c, new Accusation("s1", "heykel", "Şantaj")));

        // The id list repeats E01 and adds the red herring E05 and the unknown E99, yet only one
        // critical clue counts, so duplicates, herrings and unknown ids add nothing.
        var perfect = CaseResolution.Score(c, new Accusation("s3", "bicak", "Miras"), new[] { "E01", "E01", "E05", "E99" });
        Assert.True(perfect.IsPerfect);
        Assert.Equal(1, perfect.CriticalEvidenceFound);
        // The totals fit this scheme: 300 for the killer, 150 each for weapon and motive, 200 when
        // all three are right, and 50 per critical clue. That gives 850 here, 600 below with the
        // motive wrong and three clues, and 100 with no accusation and two clues.
        Assert.Equal(300 + 150 + 150 + 200 + 50, perfect.Points);
        var partial = CaseResolution.Score(c, new Accusation("s3", "bicak", "Borç"), new[] { "E01", "E02", "E03" });
        Assert.Equal(300 + 150 + 150, partial.Points);
        Assert.Equal(100, CaseResolution.Score(c, null, new[] { "E01", "E02" }).Points);

        var right = new Accusation("s3", "bicak", "Borç");
        var wrong = new Accusation("s1", "bicak", "Miras");
        // right carries the wrong motive yet counts toward a solve. Two right out of four is a tie
        // and fails. Three right out of five entries, one of them null, passes. No entries at all
        // fails.
        Assert.False(CaseResolution.IsSolved(c, new[] { right, right, wrong, wrong }));
        Assert.True(CaseResolution.IsSolved(c, new[] { right, right, right, wrong, null }));
        Assert.False(CaseResolution.IsSolved(c, new Accusation[0]));

        // The truth's time, 1230, appears as 20:30, which fits minutes after midnight: 20 × 60 +
        // 30.
        var text = CaseResolution.Explain(c);
        Assert.Contains("Katil: Nil Oral", text);
        Assert.Contains("[E01]", text);
        Assert.Contains("Silah [E03]", text);
        Assert.Contains("Mekân [E04]", text);
        Assert.Contains("20:30", text);
    }
}
