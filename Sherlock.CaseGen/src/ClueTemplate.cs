/*
 * Holds one clue's kind, its optional reading unit and its surface and expert texts, and fills
 * named placeholders in a text. The constructor rejects null texts but accepts a null ReadableBy.
 */
using System;
using System.Collections.Generic;
using Sherlock.Shared;

namespace Sherlock.CaseGen
{
    /// <summary>
    /// Bir ipucu şablonu. Şablon ipucunun türünü ve onu hangi birimin okuyabildiğini taşır.
    /// Yüzey metni ve uzman metni de şablonda durur.
    /// </summary>
    public sealed class ClueTemplate
    {
        public EvidenceKind Kind { get; }
        public InvestigationUnit? ReadableBy { get; }
        public string Surface { get; }
        public string Expert { get; }

        /// <param name="surface">Öğrenenin okuyacağı metin.</param>
        /// <param name="expert">Aynı ipucunun uzman yorumu.</param>
        public ClueTemplate(EvidenceKind kind, InvestigationUnit? readableBy, string surface, string expert)
        {
            Kind = kind;
            ReadableBy = readableBy;
            Surface = surface ?? throw new ArgumentNullException(nameof(surface));
            Expert = expert ?? throw new ArgumentNullException(nameof(expert));
        }

        /// <summary>
        /// "&#123;key&#125;" yer tutucularını değiştirir. Değerlerde karşılığı olmayan yer tutucular
        /// olduğu gibi kalır.
        /// </summary>
        public string Fill(string text, IReadOnlyDictionary<string, string> values)
        {
            // Keys are replaced in dictionary order, so a value that itself contains another key's
            // placeholder may be replaced again by a later key. Example: name mapped to Ece Kaya
            // turns "{name} lied" into "Ece Kaya lied".
            foreach (var kv in values) text = text.Replace("{" + kv.Key + "}", kv.Value);
            return text;
        }
    }
}
