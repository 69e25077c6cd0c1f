/*
 * Models one case as immutable objects: people, suspects, weapons, places, evidence and the hidden
 * truth, each checking its own inputs in its constructor. Required text goes through
 * Person.Require, and optional text becomes empty rather than null. CaseDefinition copies its
 * lists and checks that the truth names a suspect, weapon and place it contains.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sherlock.Shared;

/// <summary>
/// Carries what an evidence item proves; default(Deduction) has kind None and no target, so it
/// equals None.
/// </summary>
public readonly struct Deduction : IEquatable<Deduction>
{
    public static readonly Deduction None = new(DeductionKind.None, null);

    public DeductionKind Kind { get; }
    /// <summary>Hedef kimliği; yalnızca <see cref="DeductionKind.None"/> için <c>null</c>.</summary>
    public string? TargetId { get; }

    public Deduction(DeductionKind kind, string? targetId)
    {
        // Every kind except None needs a non-empty target, and any target given with None is
        // dropped, so Equals and hashing treat all None values alike.
        if (kind != DeductionKind.None && string.IsNullOrEmpty(targetId))
            throw new ArgumentException("Bir çıkarımın hedefi olmalı.", nameof(targetId));
        Kind = kind;
        TargetId = kind == DeductionKind.None ? null : targetId;
    }

    /// <summary>
    /// Targets are compared ordinally, so ids that differ only in letter case are different
    /// deductions.
    /// </summary>
    public bool Equals(Deduction other) => Kind == other.Kind && TargetId == other.TargetId;

    public override bool Equals(object? obj) => obj is Deduction other && Equals(other);

    public override int GetHashCode() => ((int)Kind * 397) ^ (TargetId?.GetHashCode() ?? 0);

    public override string ToString() => Kind == DeductionKind.None ? "None" : $"{Kind}:{TargetId}";
}

public sealed class Person
{
    public string Id { get; }
    public string FullName { get; }
    public string Occupation { get; }

    public Person(string id, string fullName, string occupation)
    {
        Id = Require(id, nameof(id));
        FullName = Require(fullName, nameof(fullName));
        // Occupation is optional and becomes empty when null, unlike the id and full name.
        Occupation = occupation ?? string.Empty;
    }

    /// <summary>
    /// Rejects null, empty and whitespace-only text with an ArgumentException naming the parameter,
    /// and returns the value untrimmed.
    /// </summary>
    internal static string Require(string value, string name)
    {
        if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("Boş olamaz.", name);
        return value;
    }
}

public sealed class Suspect
{
    public Person Person { get; }
    public string Id => Person.Id;
    public string RelationToVictim { get; }
    public string Motive { get; }
    public string AlibiClaim { get; }
    public string Secret { get; }

    public Suspect(Person person, string relationToVictim, string motive, string alibiClaim, string secret)
    {
        Person = person ?? throw new ArgumentNullException(nameof(person));
        RelationToVictim = relationToVictim ?? string.Empty;
        Motive = motive ?? string.Empty;
        AlibiClaim = alibiClaim ?? string.Empty;
        Secret = secret ?? string.Empty;
    }
}

public sealed class Weapon
{
    public string Id { get; }
    public string Name { get; }
    public string CauseOfDeath { get; }

    public Weapon(string id, string name, string causeOfDeath)
    {
        Id = Person.Require(id, nameof(id));
        Name = Person.Require(name, nameof(name));
        CauseOfDeath = causeOfDeath ?? string.Empty;
    }
}

public sealed class Location
{
    public string Id { get; }
    public string Name { get; }

    public Location(string id, string name)
    {
        Id = Person.Require(id, nameof(id));
        Name = Person.Require(name, nameof(name));
    }
}

public sealed class Evidence
{
    public string Id { get; }
    public EvidenceKind Kind { get; }
    /// <summary>
    /// Null means any unit can read the item; BotAnalysisQueue.Submit refuses such items because it
    /// needs a single unit.
    /// </summary>
    public InvestigationUnit? ReadableBy { get; }
    public string LocationId { get; }
    public string SurfaceText { get; }
    public string ExpertText { get; }
    public Deduction Deduction { get; }
    public bool IsRedHerring { get; }

    public Evidence(
        string id, EvidenceKind kind, InvestigationUnit? readableBy, string locationId,
        string surfaceText, string expertText, Deduction deduction, bool isRedHerring)
    {
        Id = Person.Require(id, nameof(id));
        Kind = kind;
        ReadableBy = readableBy;
        // The location id is required here but is not matched against any case's locations.
        LocationId = Person.Require(locationId, nameof(locationId));
        SurfaceText = Person.Require(surfaceText, nameof(surfaceText));
        ExpertText = Person.Require(expertText, nameof(expertText));
        // A red herring may only carry Deduction.None, so misleading evidence never yields a
        // decisive deduction.
        if (isRedHerring && deduction.Kind != DeductionKind.None)
            throw new ArgumentException("Kırmızı ringa kesin bir çıkarım taşıyamaz.", nameof(deduction));
        Deduction = deduction;
        IsRedHerring = isRedHerring;
    }

    /// <summary>
    /// Evidence readable by Laboratory returns false for Digital and true for Laboratory, while
    /// unrestricted evidence returns true for every unit.
    /// </summary>
    public bool CanRead(InvestigationUnit unit) => ReadableBy is null || ReadableBy == unit;
}

public sealed class CaseTruth
{
    public string KillerId { get; }
    public string WeaponId { get; }
    public string LocationId { get; }
    /// <summary>Dakika cinsinden gün içi (0-1439).</summary>
    public int TimeOfDeathMinute { get; }

    public CaseTruth(string killerId, string weaponId, string locationId, int timeOfDeathMinute)
    {
        KillerId = Person.Require(killerId, nameof(killerId));
        WeaponId = Person.Require(weaponId, nameof(weaponId));
        LocationId = Person.Require(locationId, nameof(locationId));
        // These bounds match FormatClock: 0 is 00:00 and 1439 is 23:59, while 1440 throws.
        if (timeOfDeathMinute is < 0 or >= 1440)
            throw new ArgumentOutOfRangeException(nameof(timeOfDeathMinute));
        TimeOfDeathMinute = timeOfDeathMinute;
    }
}

public sealed class CaseDefinition
{
    public ulong Seed { get; }
    public string TemplateId { get; }
    public string Title { get; }
    public Person Victim { get; }
    public IReadOnlyList<Suspect> Suspects { get; }
    public IReadOnlyList<Weapon> Weapons { get; }
    public IReadOnlyList<Location> Locations { get; }
    public IReadOnlyList<Evidence> Evidence { get; }
    public CaseTruth Truth { get; }

    public CaseDefinition(
        ulong seed, string templateId, string title, Person victim,
        IEnumerable<Suspect> suspects, IEnumerable<Weapon> weapons,
        IEnumerable<Location> locations, IEnumerable<Evidence> evidence,
        CaseTruth truth)
    {
        Seed = seed;
        TemplateId = Person.Require(templateId, nameof(templateId));
        Title = Person.Require(title, nameof(title));
        Victim = victim ?? throw new ArgumentNullException(nameof(victim));
        // ToArray copies each sequence, so later changes to the caller's collections don't reach
        // the case; a null sequence throws.
        Suspects = suspects?.ToArray() ?? throw new ArgumentNullException(nameof(suspects));
        Weapons = weapons?.ToArray() ?? throw new ArgumentNullException(nameof(weapons));
        Locations = locations?.ToArray() ?? throw new ArgumentNullException(nameof(locations));
        Evidence = evidence?.ToArray() ?? throw new ArgumentNullException(nameof(evidence));
        Truth = truth ?? throw new ArgumentNullException(nameof(truth));

        // These checks run after all fields are set, so Killer below has a matching suspect to
        // return.
        if (Suspects.All(s => s.Id != truth.KillerId))
            throw new ArgumentException("Katil şüpheliler arasında değil.");
        if (Weapons.All(w => w.Id != truth.WeaponId))
            throw new ArgumentException("Silah listede değil.");
        if (Locations.All(l => l.Id != truth.LocationId))
            throw new ArgumentException("Mekân listede değil.");
    }

    /// <summary>
    /// If several suspects share the killer's id, the first one in list order is returned.
    /// </summary>
    public Suspect Killer => Suspects.First(s => s.Id == Truth.KillerId);

    /// <summary>
    /// Splits the value into hours and minutes, each padded to two digits: 605 gives "10:05".
    /// </summary>
    public static string FormatClock(int minuteOfDay) => $"{minuteOfDay / 60:00}:{minuteOfDay % 60:00}";
}
