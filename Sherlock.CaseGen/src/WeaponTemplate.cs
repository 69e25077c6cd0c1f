/*
 * Groups a weapon's id, display name and cause of death with the clue templates that point to it;
 * the params array is kept as given, with no null checks.
 */
using System.Collections.Generic;

namespace Sherlock.CaseGen
{
    /// <summary>
    /// Bir silah şablonu. Şablon silahın adını, ölüm nedenini ve silahı doğrulayan ipuçlarını taşır.
    /// </summary>
    public sealed class WeaponTemplate
    {
        public string Id { get; }
        public string Name { get; }
        public string CauseOfDeath { get; }
        public IReadOnlyList<ClueTemplate> ConfirmClues { get; }

        public WeaponTemplate(string id, string name, string causeOfDeath, params ClueTemplate[] confirmClues)
        {
            Id = id; Name = name; CauseOfDeath = causeOfDeath; ConfirmClues = confirmClues;
        }
    }
}
