/*
 * Builds a murder-mystery case from a seed, a template and a size, then scores players'
 * accusations against it and writes a closing summary. Generate draws everything from one
 * SeededRandom in a fixed order: names, suspects, weapons, places, the truth, then clue drafts,
 * which are shuffled and turned into numbered evidence. The finished case goes to
 * CaseSolver.IsRobust, and Generate throws when that check fails. CaseResolution only reads a
 * finished CaseDefinition: it lists motive options, checks and scores accusations, decides a
 * majority verdict and explains the evidence chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sherlock.Shared;

namespace Sherlock.CaseGen;

/// <summary>
/// Deterministik vaka üretici. Üretim motoru yalnız bir vaka değil,
/// şablon + boyut alan bir fonksiyondur; varsayılan 4 şüpheli bu fonksiyonun bir
/// örneğidir. Üretici kendi ürettiği vakayı <see cref="CaseSolver"/>
/// ile sınar ve çözülemeyen tohumu reddeder.
/// </summary>
public sealed class CaseSize
{
    /// <summary>
    /// Returns a new instance on every access, so a caller that changes its properties does not
    /// alter the defaults seen by later callers.
    /// </summary>
    public static CaseSize Prototype => new CaseSize();

    /// <summary>Mole modu: daha büyük şüpheli havuzu.</summary>
    public static CaseSize WithMole(int suspectCount, int sabotageBudget) =>
        new CaseSize
        {
            SuspectCount = suspectCount,
            WeaponCount = 5,
            LocationCount = 4,
            Redundancy = sabotageBudget + 1,
            RedHerringRatio = 0.2
        };

    /// <summary>
    /// Redundancy is how many clues back each innocent's alibi and the murder weapon; location
    /// clues are capped by the template's count.
    /// </summary>
    public int SuspectCount { get; set; } = 4;
    public int WeaponCount { get; set; } = 4;
    public int LocationCount { get; set; } = 3;
    public int Redundancy { get; set; } = 2;
    public double RedHerringRatio { get; set; } = 0.2;
}

public sealed class CaseGenerator
{
    /// <summary>Tek noktadan rastgelelik: yalnız bu metod seed alır.</summary>
    public CaseDefinition Generate(ulong seed, CaseTemplate template, CaseSize size)
    {
        if (template == null) throw new ArgumentNullException(nameof(template));
        if (size == null) throw new ArgumentNullException(nameof(size));
        Validate(template, size);

        // Every draw below comes from this one sequence, so adding, removing or reordering any rng
        // call changes which case a given seed yields.
        var rng = new SeededRandom(seed);
        // Asks for one extra name because names[0] goes to the victim and names[1..] to suspects
        // s1, s2 and so on.
        var names = UniqueNames(rng, template, size.SuspectCount + 1);
        var victim = new Person("victim", names[0], rng.Pick(template.Occupations));
        // Samples at most as many places as suspects; if the template has fewer, the i % Count
        // below reuses places, for example 3 places for 4 suspects gives s4 the same place as s1.
        var alibiPlaces = rng.Sample(template.AlibiPlaces, Math.Min(template.AlibiPlaces.Count, size.SuspectCount));
        var relations = rng.Sample(template.Relations, size.SuspectCount);
        var motives = rng.Sample(template.Motives, size.SuspectCount);
        var suspects = new List<Suspect>();
        var alibiPlaceBySuspect = new Dictionary<string, string>();

        for (var i = 0; i < size.SuspectCount; i++)
        {
            var person = new Person($"s{i + 1}", names[i + 1], rng.Pick(template.Occupations));
            var place = alibiPlaces[i % alibiPlaces.Count];
            // Records each suspect's place so the alibi clues built later name the same place as
            // the suspect's own alibi claim.
            alibiPlaceBySuspect[person.Id] = place;
            suspects.Add(new Suspect(person, relations[i], motives[i],
                "Akşam boyunca " + place + "'taydım.", rng.Pick(template.Secrets)));
        }

        var weaponTemplates = rng.Sample(template.Weapons, size.WeaponCount);
        // The Weapon objects keep the template ids, so the truth's WeaponId taken from
        // murderWeapon matches an entry in this list.
        var weapons = weaponTemplates.Select(w => new Weapon(w.Id, w.Name, w.CauseOfDeath)).ToList();
        var locationNames = rng.Sample(template.LocationNames, size.LocationCount);
        // Locations get generated ids l1, l2 and so on in sampled order, rather than template ids.
        var locations = locationNames.Select((n, i) => new Location($"l{i + 1}", n)).ToList();

        var killer = rng.Pick(suspects);
        // Picks from the templates, not from the Weapon list, because the confirming clue texts
        // used below live on the template.
        var murderWeapon = rng.Pick(weaponTemplates);
        var murderLocation = rng.Pick(locations);
        // Counts the five-minute marks from earliest to latest; 1200 to 1230 gives 30 / 5 + 1 = 7
        // slots, and a range of 1200 to 1212 gives 3 slots, so the result never passes the latest
        // minute.
        var slots = (template.LatestDeathMinute - template.EarliestDeathMinute) / 5 + 1;
        var deathMinute = template.EarliestDeathMinute + rng.Next(slots) * 5;
        var truth = new CaseTruth(killer.Id, murderWeapon.Id, murderLocation.Id, deathMinute);
        var drafts = new List<Draft>();
        // Formatted once and written into every alibi clue, so all alibis refer to the same time
        // of death.
        var clock = CaseDefinition.FormatClock(deathMinute);

        // Only innocents get exonerating clues; the killer is the one suspect no clue clears,
        // which is what leaves a single culprit.
        foreach (var suspect in suspects.Where(s => s.Id != killer.Id))
        {
            var place = alibiPlaceBySuspect[suspect.Id];
            foreach (var clue in rng.Sample(template.AlibiClues, size.Redundancy))
            {
                var values = Values(suspect.Person.FullName, place, clock);
                drafts.Add(new Draft(clue, values,
                    new Deduction(DeductionKind.EliminateSuspect, suspect.Id), false));
            }
        }

        foreach (var clue in rng.Sample(murderWeapon.ConfirmClues, size.Redundancy))
        {
            drafts.Add(new Draft(clue, Values(weapon: murderWeapon.Name),
                new Deduction(DeductionKind.ConfirmWeapon, murderWeapon.Id), false));
        }

        // Location clues are capped at the template's count, which Validate only requires to be at
        // least one, so the murder place may have fewer clues than Redundancy.
        foreach (var clue in rng.Sample(template.LocationClues, Math.Min(size.Redundancy, template.LocationClues.Count)))
        {
            drafts.Add(new Draft(clue, Values(loc: murderLocation.Name),
                new Deduction(DeductionKind.ConfirmLocation, murderLocation.Id), false));
        }

        // Rounds up, so any drafts with a positive ratio give at least one red herring; 11 drafts
        // at 0.2 is 2.2, which becomes 3, and a ratio of 0 gives none.
        var redHerringCount = (int)Math.Ceiling(drafts.Count * size.RedHerringRatio);
        var innocents = suspects.Where(s => s.Id != killer.Id).ToList();
        for (var i = 0; i < redHerringCount; i++)
        {
            // Red herrings name only innocents and carry Deduction.None, so they cast suspicion
            // but rule nothing in or out.
            var target = rng.Pick(innocents);
            drafts.Add(new Draft(rng.Pick(template.RedHerringClues), Values(target.Person.FullName),
                Deduction.None, true));
        }

        // Shuffled before numbering, so an id such as E01 says nothing about which kind of clue it
        // is.
        rng.Shuffle(drafts);
        var evidence = drafts.Select((d, i) => new Evidence(
            $"E{i + 1:00}",
            d.Clue.Kind,
            d.Clue.ReadableBy,
            rng.Pick(locations).Id,
            d.Clue.Fill(d.Clue.Surface, d.Values),
            d.Clue.Fill(d.Clue.Expert, d.Values),
            d.Deduction,
            d.IsRedHerring)).ToList();

        var result = new CaseDefinition(seed, template.Id, template.Title, victim,
            suspects, weapons, locations, evidence, truth);
        // Each fact has Redundancy supporting clues, and the check is given one fewer; a failure
        // rejects the seed rather than returning the case.
        if (!CaseSolver.IsRobust(result, size.Redundancy - 1))
        {
            throw new InvalidOperationException(
                $"Tohum {seed} çözülebilir bir vaka üretmedi; şablon ya da boyut hatalı.");
        }
        return result;
    }

    /// <summary>
    /// Throws ArgumentException at the first failed rule, before any random draw, so a bad template
    /// or size never consumes the seed.
    /// </summary>
    private static void Validate(CaseTemplate t, CaseSize size)
    {
        if (size.SuspectCount < 2)
            throw new ArgumentException("En az 2 şüpheli gerekir.");
        if (size.Redundancy < 1)
            throw new ArgumentException("Yedeklilik en az 1 olmalı.");
        if (size.WeaponCount > t.Weapons.Count)
            throw new ArgumentException("Şablonda yeterli silah yok.");
        if (size.LocationCount > t.LocationNames.Count)
            throw new ArgumentException("Şablonda yeterli mekân yok.");
        // Relations and motives are indexed once per suspect in Generate, so each list needs at
        // least SuspectCount entries.
        if (size.SuspectCount > t.Relations.Count || size.SuspectCount > t.Motives.Count)
            throw new ArgumentException("Şablonda yeterli ilişki ya da neden yok.");
        if (size.Redundancy > t.AlibiClues.Count)
            throw new ArgumentException("Şablonda yeterli mazeret kanıtı kalıbı yok.");
        if (t.Weapons.Any(w => w.ConfirmClues.Count < size.Redundancy))
            throw new ArgumentException("Bazı silahların yeterli doğrulama kanıtı yok.");
        // First names need SuspectCount + 1 entries to cover the victim; last names may be fewer
        // because UniqueNames reuses them.
        if (t.FirstNames.Count < size.SuspectCount + 1 || t.LastNames.Count == 0)
            throw new ArgumentException("Şablonda yeterli isim yok.");
        // The death window must lie within one day's minutes, 0 to 1439.
        if (t.EarliestDeathMinute < 0 || t.LatestDeathMinute < t.EarliestDeathMinute ||
            t.LatestDeathMinute >= 24 * 60)
            throw new ArgumentException("Ölüm saati aralığı geçersiz (0 <= en erken <= en geç < 1440 olmalı).");
        if (size.RedHerringRatio < 0)
            throw new ArgumentException("Kırmızı ringa oranı negatif olamaz.");
        if (size.RedHerringRatio > 0 && (t.RedHerringClues == null || t.RedHerringClues.Count == 0))
            throw new ArgumentException("Kırmızı ringa isteniyor ama şablonda kırmızı ringa kalıbı yok.");
        if (t.LocationClues == null || t.LocationClues.Count == 0)
            throw new ArgumentException("Şablonda mekân kanıtı kalıbı yok.");
    }

    /// <summary>
    /// Last names repeat by index when there are fewer than needed, so with 5 names and 2 last
    /// names they alternate; full names stay distinct as long as the sampled first names do.
    /// </summary>
    private static List<string> UniqueNames(SeededRandom rng, CaseTemplate t, int count)
    {
        var firsts = rng.Sample(t.FirstNames, count);
        var lasts = rng.Sample(t.LastNames, Math.Min(count, t.LastNames.Count));
        return firsts.Select((f, i) => $"{f} {lasts[i % lasts.Count]}").ToList();
    }

    /// <summary>
    /// Always fills all five keys, using an empty string for unused ones, so every placeholder key
    /// exists in the map whatever the clue kind.
    /// </summary>
    private static Dictionary<string, string> Values(
        string name = "", string place = "", string time = "", string loc = "", string weapon = "") =>
        new Dictionary<string, string>
        {
            ["name"] = name,
            ["place"] = place,
            ["time"] = time,
            ["loc"] = loc,
            ["weapon"] = weapon
        };

    /// <summary>
    /// Holds a clue before shuffling, when it does not yet have an evidence id or a location.
    /// </summary>
    private sealed class Draft
    {
        public Draft(
            ClueTemplate clue,
            IReadOnlyDictionary<string, string> values,
            Deduction deduction,
            bool isRedHerring)
        {
            Clue = clue;
            Values = values;
            Deduction = deduction;
            IsRedHerring = isRedHerring;
        }

        public ClueTemplate Clue { get; }
        public IReadOnlyDictionary<string, string> Values { get; }
        public Deduction Deduction { get; }
        public bool IsRedHerring { get; }
    }
}

public sealed class Accusation
{
    public Accusation(string suspectId, string weaponId, string motive)
    {
        // Null parts become empty strings, so the comparisons in IsValid and Score never meet
        // null.
        SuspectId = suspectId ?? string.Empty;
        WeaponId = weaponId ?? string.Empty;
        Motive = motive ?? string.Empty;
    }

    public string SuspectId { get; }
    public string WeaponId { get; }
    public string Motive { get; }
}

public sealed class AccusationScore
{
    public AccusationScore(
        bool killer,
        bool weapon,
        bool motive,
        int evidenceFound,
        int points)
    {
        KillerCorrect = killer;
        WeaponCorrect = weapon;
        MotiveCorrect = motive;
        CriticalEvidenceFound = evidenceFound;
        Points = points;
    }

    public bool KillerCorrect { get; }
    public bool WeaponCorrect { get; }
    public bool MotiveCorrect { get; }
    public int CriticalEvidenceFound { get; }
    public int Points { get; }
    /// <summary>
    /// Same condition that earns PerfectBonus in CaseResolution.Score.
    /// </summary>
    public bool IsPerfect => KillerCorrect && WeaponCorrect && MotiveCorrect;
}

/// <summary>
/// İddia seçeneklerinin bütünlüğünü doğrular, iddiayı puanlar ve vakanın
/// kapanış özetini üretir.
/// </summary>
public static class CaseResolution
{
    public const int KillerPoints = 300;
    public const int WeaponPoints = 150;
    public const int MotivePoints = 150;
    public const int PerfectBonus = 200;
    public const int EvidencePoints = 50;

    /// <summary>
    /// Distinct motives sorted by ordinal order, so the option list is the same in every culture;
    /// empty motives are left out.
    /// </summary>
    public static IReadOnlyList<string> MotiveOptions(CaseDefinition c) =>
        c.Suspects.Select(s => s.Motive).Where(m => !string.IsNullOrEmpty(m))
            .Distinct().OrderBy(m => m, StringComparer.Ordinal).ToList();

    public static bool IsValid(CaseDefinition c, Accusation a) =>
        a != null &&
        c.Suspects.Any(s => s.Id == a.SuspectId) &&
        c.Weapons.Any(w => w.Id == a.WeaponId) &&
        MotiveOptions(c).Contains(a.Motive);

    /// <summary>
    /// Does not call IsValid; a part that matches no option just earns nothing. A null accusation
    /// still earns evidence points.
    /// </summary>
    public static AccusationScore Score(
        CaseDefinition c,
        Accusation accusation,
        IEnumerable<string> inspectedEvidenceIds)
    {
        if (c is null)
        {
            throw new ArgumentNullException(nameof(c));
        }

        // A set, so an evidence id listed twice counts once, and ids not in the case never match.
        var inspected = new HashSet<string>(inspectedEvidenceIds ?? Enumerable.Empty<string>());
        var critical = c.Evidence.Count(e => !e.IsRedHerring && inspected.Contains(e.Id));

        var killer = accusation is not null && accusation.SuspectId == c.Truth.KillerId;
        var weapon = accusation is not null && accusation.WeaponId == c.Truth.WeaponId;
        var motive = accusation is not null && accusation.Motive == c.Killer.Motive;
        // Correct killer and weapon, wrong motive, and 3 inspected real clues gives 300 + 150 +
        // 150 = 600; a perfect accusation with 4 clues gives 800 + 200 = 1000.
        var points = (killer ? KillerPoints : 0) + (weapon ? WeaponPoints : 0) +
            (motive ? MotivePoints : 0) +
            ((killer && weapon && motive) ? PerfectBonus : 0) +
            critical * EvidencePoints;
        return new AccusationScore(killer, weapon, motive, critical, points);
    }

    /// <summary>
    /// Null accusations are dropped first, and motive plays no part; 2 correct out of 4 fails
    /// because 4 &gt; 4 is false, while 3 out of 4 passes.
    /// </summary>
    public static bool IsSolved(CaseDefinition c, IEnumerable<Accusation> accusations)
    {
        var ordered = (accusations ?? Enumerable.Empty<Accusation>()).Where(a => a != null).ToList();
        if (ordered.Count == 0) return false;
        // Değerlendirme sıradan bağımsız olarak: iddiaların tek çoğunluğu.
        return ordered.Count(a => a.SuspectId == c.Truth.KillerId && a.WeaponId == c.Truth.WeaponId) * 2 >
               ordered.Count;
    }

    /// <summary>
    /// Kapanış metni: katili, nedeni, silahı, ölüm saatini ve mekânı verir,
    /// ardından doğrulanmış kanıt zincirini özetler.
    /// </summary>
    public static string Explain(CaseDefinition c)
    {
        var killer = c.Killer;
        // First throws if the truth's weapon or location id is missing from the case's lists.
        var weapon = c.Weapons.First(w => w.Id == c.Truth.WeaponId);
        var location = c.Locations.First(l => l.Id == c.Truth.LocationId);

        var lines = new System.Text.StringBuilder();
        lines.AppendLine("DOSYA ÖZETİ: " + c.Title);
        lines.AppendLine("Katil: " + killer.Person.FullName + " (" + killer.Person.Occupation +
            ", kurbanın " + killer.RelationToVictim.ToLowerInvariant() + ").");
        lines.AppendLine("Neden: " + killer.Motive + ". Silah: " + weapon.Name + " (" +
            weapon.CauseOfDeath.ToLowerInvariant() + ").");
        lines.AppendLine("Ölüm saati: " + CaseDefinition.FormatClock(c.Truth.TimeOfDeathMinute) +
            ", mekân: " + location.Name + ".");
        lines.AppendLine("Kanıt zinciri:");
        foreach (var suspect in c.Suspects.Where(s => s.Id != killer.Id))
        {
            // Cites only the first clue in evidence order that clears each innocent; a suspect
            // with none is left out.
            var clue = c.Evidence.FirstOrDefault(e =>
                e.Deduction.Kind == DeductionKind.EliminateSuspect && e.Deduction.TargetId == suspect.Id);
            if (clue != null)
            {
                lines.AppendLine("  - " + suspect.Person.FullName + " elendi [" + clue.Id + "]: " + clue.ExpertText);
            }
        }

        var weaponClue = c.Evidence.FirstOrDefault(e => e.Deduction.Kind == DeductionKind.ConfirmWeapon);
        if (weaponClue != null)
        {
            lines.AppendLine("  - Silah [" + weaponClue.Id + "]: " + weaponClue.ExpertText);
        }
        var locationClue = c.Evidence.FirstOrDefault(e => e.Deduction.Kind == DeductionKind.ConfirmLocation);
        if (locationClue != null)
        {
            lines.AppendLine("  - Mekân [" + locationClue.Id + "]: " + locationClue.ExpertText);
        }
        // The closing claim matches Generate, which never builds an exonerating clue for the
        // killer.
        lines.AppendLine("Geriye tek kişi kaldı. " + killer.Person.FullName + "'in mazereti (\"" +
            killer.AlibiClaim + "\") hiçbir kanıtla doğrulanmadı.");
        return lines.ToString();
    }
}

public sealed class SolveResult
{
    public SolveResult(
        IReadOnlyList<string> suspects,
        IReadOnlyList<string> weapons,
        IReadOnlyList<string> locations)
    {
        RemainingSuspects = suspects;
        RemainingWeapons = weapons;
        RemainingLocations = locations;
    }

    public IReadOnlyList<string> RemainingSuspects { get; }
    public IReadOnlyList<string> RemainingWeapons { get; }
    public IReadOnlyList<string> RemainingLocations { get; }
    /// <summary>
    /// Locations do not count toward uniqueness; only one suspect and one weapon must remain.
    /// </summary>
    public bool IsUnique => RemainingSuspects.Count == 1 && RemainingWeapons.Count == 1;
}
