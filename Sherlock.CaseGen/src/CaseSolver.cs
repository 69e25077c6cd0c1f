/*
 * Decides which suspects, weapons and locations survive a set of evidence cards, and uses that to
 * test a case. Solve drops red herrings, collects each card's deduction and runs Narrow once for
 * each space. IsSolvable and IsRobust both end in SolvesToTruth, which calls Solve and compares
 * the survivors with the case's truth. IsRobust walks every way of removing a given number of
 * non-red-herring cards through the recursive AllRemovalsSolve, and stops at the first removal set
 * that breaks the solution. Nothing is cached, so every check runs Solve again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sherlock.Shared;

namespace Sherlock.CaseGen
{
    /// <summary>
    /// Mantık çözücüsü. Verilen kanıt kartlarını uygular. Kırmızı ringa olmayan kartların çıkarımları
    /// şüpheli, silah ve mekân uzaylarını daraltır. Geriye tek seçenek kalırsa vaka çözülmüş olur.
    /// </summary>
    public static class CaseSolver
    {
        public static SolveResult Solve(CaseDefinition c, IEnumerable<Evidence> known)
        {
            // Red-herring deductions are dropped here, so such cards never narrow any space,
            // whatever they target.
            List<Deduction> deductions = known.Where(e => !e.IsRedHerring).Select(e => e.Deduction)
                                              .ToList();

            // Suspects have no confirming kind, so only EliminateSuspect cards shrink this list; one
            // suspect remains only when every other suspect has been eliminated.
            List<string> suspects = Narrow(
                c.Suspects.Select(s => s.Id), deductions,
                eliminate: DeductionKind.EliminateSuspect, confirm: null);

            List<string> weapons = Narrow(
                c.Weapons.Select(w => w.Id), deductions,
                eliminate: DeductionKind.EliminateWeapon, confirm: DeductionKind.ConfirmWeapon);

            List<string> locations = Narrow(
                c.Locations.Select(l => l.Id), deductions,
                eliminate: DeductionKind.EliminateLocation, confirm: DeductionKind.ConfirmLocation);

            return new SolveResult(suspects, weapons, locations);
        }

        /// <summary>
        /// Bir uzayın elenmemiş üyeleri. Doğrulayıcılar varsa kalanlar onlarla kesiştirilir.
        /// </summary>
        static List<string> Narrow(IEnumerable<string> all, List<Deduction> deductions,
                                   DeductionKind eliminate, DeductionKind? confirm)
        {
            // Duplicate ids collapse in the set, and removing an id that is not present does
            // nothing.
            HashSet<string> remaining = new HashSet<string>(all);

            foreach (Deduction d in deductions.Where(d => d.Kind == eliminate))
                remaining.Remove(d.TargetId);

            if (confirm != null)
            {
                List<string> confirmed = deductions.Where(d => d.Kind == confirm)
                                                    .Select(d => d.TargetId).Distinct().ToList();
                // Example: weapons {bicak, heykel, siyanur} with EliminateWeapon on heykel and
                // ConfirmWeapon on siyanur leave {siyanur}. Without any confirming card the
                // elimination result stands; an id that is both confirmed and eliminated leaves
                // the space empty.
                if (confirmed.Count > 0) remaining.IntersectWith(confirmed);
            }

            // Sorting makes the order independent of set order, so the [0] lookups in
            // SolvesToTruth always see the same element.
            return remaining.OrderBy(id => id).ToList();
        }

        /// <summary>Vaka bütün kanıtlarla tek ve doğru çözüme ulaşıyor mu?</summary>
        public static bool IsSolvable(CaseDefinition c)
            => SolvesToTruth(c, c.Evidence);

        /// <summary>
        /// Kırmızı ringa olmayan kartlardan herhangi <c>removed</c> tanesi çıkarılınca da vaka çözülüyor mu?
        /// Bütün kombinasyonlar denenir.
        /// </summary>
        public static bool IsRobust(CaseDefinition c, int removed)
        {
            if (removed <= 0) return IsSolvable(c);

            List<Evidence> critical = c.Evidence.Where(e => !e.IsRedHerring).ToList();
            // Asking to remove more critical cards than exist counts as not robust rather than
            // raising an error.
            if (removed > critical.Count) return false;

            // Red herrings are never removed; they stay among the known cards, but Solve ignores
            // them anyway.
            return AllRemovalsSolve(c, critical, removed, 0, new List<Evidence>());
        }

        static bool AllRemovalsSolve(CaseDefinition c, List<Evidence> critical, int toRemove,
                                     int start, List<Evidence> removedSoFar)
        {
            // At this depth one full combination has been chosen; Except is a set operation, so
            // repeated cards in c.Evidence are passed on only once.
            if (toRemove == 0)
                return SolvesToTruth(c, c.Evidence.Except(removedSoFar));

            // The bound leaves enough later cards for the removals still to come, so each
            // combination is visited once, in index order. Example: 4 critical cards and 2
            // removals give i from 0 to 2 at the top level and the pairs (0,1), (0,2), (0,3),
            // (1,2), (1,3), (2,3): six solves.
            for (int i = start; i <= critical.Count - toRemove; i++)
            {
                removedSoFar.Add(critical[i]);
                bool ok = AllRemovalsSolve(c, critical, toRemove - 1, i + 1, removedSoFar);
                // removedSoFar is one shared list; undoing the add before the next i keeps only
                // the current path in it.
                removedSoFar.RemoveAt(removedSoFar.Count - 1);
                if (!ok) return false;
            }
            return true;
        }

        static bool SolvesToTruth(CaseDefinition c, IEnumerable<Evidence> known)
        {
            SolveResult r = Solve(c, known);
            // The short-circuiting && checks IsUnique before the [0] lookups run. Locations need
            // not narrow to one, but the true location must survive.
            return r.IsUnique && r.RemainingSuspects[0] == c.Truth.KillerId
                              && r.RemainingWeapons[0] == c.Truth.WeaponId
                              && r.RemainingLocations.Contains(c.Truth.LocationId);
        }
    }
}
