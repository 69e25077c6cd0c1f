/*
 * Pool of settable lists that a case family draws from: locations, weapons, name parts,
 * backgrounds, alibi places and three sets of clue templates. No property is validated, so any
 * list stays null until a caller sets it.
 */
using System.Collections.Generic;
using Sherlock.Shared;

namespace Sherlock.CaseGen
{
    /// <summary>
    /// Bir vaka ailesinin havuzu. Havuzda mekânlar, silahlar, kişi bilgileri ve ipucu metinleri bulunur.
    /// </summary>
    public sealed class CaseTemplate
    {
        public string Id { get; set; }
        public string Title { get; set; }

        public IReadOnlyList<string> LocationNames { get; set; }
        public IReadOnlyList<WeaponTemplate> Weapons { get; set; }

        public IReadOnlyList<string> FirstNames { get; set; }
        public IReadOnlyList<string> LastNames { get; set; }
        public IReadOnlyList<string> Occupations { get; set; }
        public IReadOnlyList<string> Relations { get; set; }
        public IReadOnlyList<string> Motives { get; set; }
        public IReadOnlyList<string> Secrets { get; set; }

        public IReadOnlyList<string> AlibiPlaces { get; set; }

        /// <summary>{name}, {time} ve {place} yer tutucularını kullanır.</summary>
        public IReadOnlyList<ClueTemplate> AlibiClues { get; set; }

        /// <summary>{loc} yer tutucusunu kullanır.</summary>
        public IReadOnlyList<ClueTemplate> LocationClues { get; set; }

        /// <summary>{name} yer tutucusunu kullanır.</summary>
        public IReadOnlyList<ClueTemplate> RedHerringClues { get; set; }

        /// <summary>Ölüm penceresi. Değerler gece yarısından itibaren dakika cinsindendir.</summary>
        public int EarliestDeathMinute { get; set; } = 19 * 60;
        /// <summary>
        /// With the defaults, 19 * 60 = 1140 is 19:00 and 23 * 60 + 30 = 1410 is 23:30, a window of
        /// 270 minutes.
        /// </summary>
        public int LatestDeathMinute   { get; set; } = 23 * 60 + 30;
    }
}
