/*
 * Splits a room's players over the investigation units. Capacity caps the number of players per
 * unit, and CanTake checks one choice against that cap. CompleteAssignments places players who
 * chose nothing, and BotUnits lists the units left to bots.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sherlock.Shared;

public static class UnitAssignment
{
    public static readonly IReadOnlyList<InvestigationUnit> AllUnits = (InvestigationUnit[])Enum.GetValues(typeof(InvestigationUnit));

    /// <summary>Bir ekibe en fazla düşebilecek oyuncu sayısı.</summary>
    public static int Capacity(int playerCount)
    {
        if (playerCount < 0) throw new ArgumentOutOfRangeException(nameof(playerCount));
        // This is the ceiling of players divided by the eight units, with a minimum of 1: 10
        // players give (10 + 7) / 8 = 2, and 0 players give 1.
        return Math.Max(1, (playerCount + AllUnits.Count - 1) / AllUnits.Count);
    }

    public static bool CanTake(IReadOnlyDictionary<int, InvestigationUnit?> selections, int playerId, InvestigationUnit unit)
    {
        if (selections is null) throw new ArgumentNullException(nameof(selections));
        if (!Enum.IsDefined(typeof(InvestigationUnit), unit)) return false;
        // Keeping one's current unit is always allowed, even if that unit is already over
        // capacity.
        if (selections.TryGetValue(playerId, out var current) && current == unit) return true;
        var taken = selections.Count(p => p.Key != playerId && p.Value == unit);
        // Capacity uses the dictionary's size, so players who have not chosen must still appear
        // with a null value.
        return taken < Capacity(selections.Count);
    }

    /// <summary>
    /// Açık seçimleri korur; seçim yapmamış oyuncuları sırayla en az
    /// oyuncusu olan ekiplere dağıtır.
    /// </summary>
    public static Dictionary<int, InvestigationUnit> CompleteAssignments(
        IReadOnlyDictionary<int, InvestigationUnit?> selections)
    {
        if (selections is null) throw new ArgumentNullException(nameof(selections));
        var assigned = new Dictionary<int, InvestigationUnit>();
        var counts = AllUnits.ToDictionary(u => u, _ => 0);
        foreach (var pair in selections.Where(p => p.Value.HasValue))
        {
            assigned[pair.Key] = pair.Value!.Value;
            counts[pair.Value!.Value]++;
        }
        foreach (var id in selections.Where(p => !p.Value.HasValue).Select(p => p.Key).OrderBy(id => id))
        {
            // Picks the unit with the fewest players, with ties going to the lowest enum value:
            // with no choices, players 1, 2 and 3 get CrimeScene, MedicalExaminer and Laboratory.
            var unit = AllUnits.OrderBy(u => counts[u]).ThenBy(u => (int)u).First();
            assigned[id] = unit;
            counts[unit]++;
        }
        return assigned;
    }

    /// <summary>Bu odaya katılmayan ekipler botlarla dolar.</summary>
    public static IReadOnlyList<InvestigationUnit> BotUnits(IEnumerable<InvestigationUnit> playerUnits)
    {
        var used = new HashSet<InvestigationUnit>(playerUnits ?? Enumerable.Empty<InvestigationUnit>());
        return AllUnits.Where(u => !used.Contains(u)).ToList();
    }
}
