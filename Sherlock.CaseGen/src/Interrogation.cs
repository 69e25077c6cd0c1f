/*
 * Produces a suspect's answer on a chosen topic from the case alone, with no random state, so
 * repeating a question gives the same text. Answer looks up the suspect, works out whether they
 * are the killer and whether they hold a secret, and picks one of a few fixed replies per topic,
 * each flagged as a lie or not. ExplainEvidence handles questions about a card. Pick chooses
 * another suspect by hashing the case seed with the asking suspect's id. QuestionsAllowed and
 * TopicName are simple lookups for the caller.
 */
using System;
using System.Linq;
using Sherlock.Shared;

namespace Sherlock.CaseGen
{
    /// <summary>
    /// Şüpheliyle konu bazlı sorgu. Yanıtlar vakadan ve şüphelinin rolünden türetilir.
    /// Aynı vaka her seferinde aynı yanıtları verir.
    /// </summary>
    public static class Interrogation
    {
        public const int BaseQuestions = 3;
        public const int InterrogatorQuestions = 5;

        /// <summary>
        /// Only the Interrogation unit gets 5 questions; every other unit gets 3.
        /// </summary>
        public static int QuestionsAllowed(InvestigationUnit unit)
            => unit == InvestigationUnit.Interrogation ? InterrogatorQuestions : BaseQuestions;

        /// <summary>
        /// A topic without a listed label falls back to the enum member's name.
        /// </summary>
        public static string TopicName(InterrogationTopic topic) => topic switch
        {
            InterrogationTopic.Alibi        => "Mazeret",
            InterrogationTopic.Relation     => "Kurbanla ilişki",
            InterrogationTopic.OtherSuspects=> "Diğer şüpheliler",
            InterrogationTopic.CrimeNight   => "Suç gecesi",
            InterrogationTopic.ExplainEvidence => "Bunu açıkla",
            _ => topic.ToString()
        };

        public static InterrogationAnswer Answer(CaseDefinition c, string suspectId,
                                                 InterrogationTopic topic, string evidenceId = null)
        {
            // A null case throws, while an unknown suspect id or an unlisted topic yields null
            // instead of an answer.
            if (c == null) throw new ArgumentNullException(nameof(c));
            Suspect s = c.Suspects.FirstOrDefault(x => x.Id == suspectId);
            if (s == null) return null;

            // The killer lies on every topic except evidence questions, where ExplainEvidence
            // decides.
            bool isKiller = s.Id == c.Truth.KillerId;
            bool hasSecret = !string.IsNullOrEmpty(s.Secret);
            string victimName = c.Victim.FullName;
            string victimRel = s.RelationToVictim.ToLowerInvariant();

            switch (topic)
            {
                case InterrogationTopic.Alibi:
                    return isKiller
                        ? new InterrogationAnswer(s.AlibiClaim + " Kimse görmemiş olabilir ama oradaydım, yemin ederim.", isLie: true)
                        : new InterrogationAnswer(s.AlibiClaim + " İsterseniz kontrol edin, orada beni görenler var.", isLie: false);

                case InterrogationTopic.Relation:
                    // A non-killer with a secret also lies here, behind a bland reply; only
                    // innocents without a secret mention that the victim was tense.
                    return isKiller
                        ? new InterrogationAnswer($"{victimName} ile ilişkim mi? Kurbanın {victimRel} olarak çok iyi anlaşırdık. Hiçbir sorunumuz yoktu.", isLie: true)
                        : hasSecret
                        ? new InterrogationAnswer($"Kurbanın {victimRel} olarak aramız iyiydi. Anlatacak özel bir şey yok.", isLie: true)
                        : new InterrogationAnswer($"Kurbanın {victimRel} olarak onu iyi tanırdım. Son haftalarda {victimName} gergindi, birinden çekiniyordu.", isLie: false);

                case InterrogationTopic.OtherSuspects:
                    Suspect killer = c.Killer;
                    // Salting with the asker's id means each suspect always names the same other
                    // person for a given seed. The asker is excluded, so the case needs at least
                    // one other suspect; with none, Count is 0 and the modulo in Pick divides by
                    // zero.
                    Suspect other = Pick(c, s.Id, c.Suspects.Where(x => x.Id != s.Id).ToList());
                    // The killer points at whoever was picked, innocent or not; an innocent whose
                    // pick is the killer gives the one truthful hint about them.
                    if (isKiller)
                        return new InterrogationAnswer($"Bence {other.Person.FullName}'e dikkat edin. Kurbanla arası hiç iyi değildi.", isLie: true);
                    if (other.Id == killer.Id)
                        return new InterrogationAnswer($"O akşam {other.Person.FullName} çok tedirgindi, sürekli telefonuna bakıp duruyordu.", isLie: false);
                    return new InterrogationAnswer($"{other.Person.FullName} mi? O akşam her zamanki gibiydi, dikkatimi çeken bir şey olmadı.", isLie: false);

                case InterrogationTopic.CrimeNight:
                    // The secret holder's evasive reply here is flagged as truthful, unlike their
                    // Relation reply.
                    return isKiller
                        ? new InterrogationAnswer("O saatlerde çoktan evdeydim, hiçbir şey duymadım, hiçbir şey görmedim.", isLie: true)
                        : hasSecret
                        ? new InterrogationAnswer($"{s.AlibiClaim} Gerisi beni ilgilendirmez... Özel bir işim vardı, o kadar.", isLie: false)
                        : new InterrogationAnswer($"{s.AlibiClaim} Haberi döndüğümde aldım; çok sarsıldım.", isLie: false);

                case InterrogationTopic.ExplainEvidence:
                    return ExplainEvidence(c, s, isKiller, evidenceId);
            }

            return null;
        }

        static InterrogationAnswer ExplainEvidence(CaseDefinition c, Suspect s, bool isKiller, string evidenceId)
        {
            // A null or unmatched evidenceId returns null.
            Evidence e = c.Evidence.FirstOrDefault(x => x.Id == evidenceId);
            if (e == null) return null;

            // The checks run in this order, so a card that clears this suspect wins over every
            // later rule; only the suspect that the EliminateSuspect deduction targets gets this reply.
            if (e.Deduction.Kind == DeductionKind.EliminateSuspect && e.Deduction.TargetId == s.Id)
                return new InterrogationAnswer("İşte! Bu kayıt beni aklıyor. O saatte orada olduğumu kanıtlıyor.", isLie: false);

            // A red herring is tied to a suspect only by finding the full name anywhere in either
            // text, as a plain substring match.
            if (e.IsRedHerring && (e.SurfaceText.Contains(s.Person.FullName) || e.ExpertText.Contains(s.Person.FullName)))
                return new InterrogationAnswer("Evet, o benimle ilgili. Ama cinayetle hiçbir alakası yok, size açıklayabilirim.", isLie: false);

            // Only the killer denies cards that confirm the weapon or location, and that denial is
            // the one lie this method can give.
            if (isKiller && (e.Deduction.Kind == DeductionKind.ConfirmWeapon || e.Deduction.Kind == DeductionKind.ConfirmLocation))
                return new InterrogationAnswer("Bunu ilk kez görüyorum. Benimle bir ilgisi yok.", isLie: true);

            return new InterrogationAnswer("Bu konuda bir şey bilmiyorum. Başkasına sorun.", isLie: false);
        }

        static T Pick<T>(CaseDefinition c, string salt, System.Collections.Generic.IReadOnlyList<T> items)
        {
            // The case seed starts the hash, and each character of salt is mixed in by xor and
            // then multiply, wrapping around in the default unchecked context. The same seed and
            // salt always give the same index, and the remainder is below Count, so the int cast
            // cannot overflow.
            ulong h = c.Seed ^ 0xCBF29CE484222325ul;
            foreach (char ch in salt)
                h = (h ^ ch) * 0x100000001B3UL;
            return items[(int)(h % (ulong)items.Count)];
        }
    }

    /// <summary>Sorgu konuları.</summary>
    public enum InterrogationTopic : byte
    {
        Alibi,
        Relation,
        OtherSuspects,
        CrimeNight,
        ExplainEvidence
    }

    /// <summary>
    /// Bir soruya verilen yanıt. <see cref="Text"/> öğrenene gösterilir. <see cref="IsLie"/> yanıtın
    /// yalan olup olmadığını bildirir.
    /// </summary>
    public sealed class InterrogationAnswer
    {
        public string Text { get; }
        public bool IsLie { get; }

        public InterrogationAnswer(string text, bool isLie)
        {
            // A null text becomes empty, so Text is never null.
            Text = text ?? string.Empty;
            IsLie = isLie;
        }
    }
}
