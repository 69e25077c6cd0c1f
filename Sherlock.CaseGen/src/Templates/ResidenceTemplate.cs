/*
 * Defines the residence case family as one ready-made CaseTemplate: six locations, five weapons,
 * pools for names, jobs, relations, motives and secrets, six alibi places, and three sets of
 * placeholder clue texts. The unit constants below only give short names to InvestigationUnit
 * values used when building the clues. Each clue pairs a surface text with an expert reading,
 * filled later through ClueTemplate.Fill with the keys CaseTemplate lists for that set. The death
 * window is not set here, so the CaseTemplate defaults of 19:00 to 23:30 apply.
 */
using Sherlock.Shared;

namespace Sherlock.CaseGen.Templates
{
    /// <summary>
    /// Rezidans temalı vaka şablonu.
    /// </summary>
    public static class ResidenceTemplate
    {
        /// <summary>
        /// Scene names the CrimeScene unit; clues built with it include the empty knife slot, the
        /// missing statue and the luminol location clue.
        /// </summary>
        private const InvestigationUnit Scene    = InvestigationUnit.CrimeScene;
        /// <summary>
        /// Medical names the MedicalExaminer unit; every weapon has exactly one Medical clue, always an
        /// autopsy reading of kind Bodily.
        /// </summary>
        private const InvestigationUnit Medical  = InvestigationUnit.MedicalExaminer;
        /// <summary>
        /// Every weapon has one Lab clue, from toxicology, DNA or trace analysis, and the shoe-dust
        /// location clue uses Lab too.
        /// </summary>
        private const InvestigationUnit Lab      = InvestigationUnit.Laboratory;
        /// <summary>
        /// Digital is the reader of three of the four alibi clues, the smart-watch location clue
        /// and the late-message red herring.
        /// </summary>
        private const InvestigationUnit Digital  = InvestigationUnit.Digital;
        /// <summary>
        /// Field names the Field unit, used for the witness alibi and the overheard-argument
        /// red herring.
        /// </summary>
        private const InvestigationUnit Field    = InvestigationUnit.Field;

        /// <summary>
        /// One shared instance with public setters, so a change by any caller is seen by every
        /// later use. Two clues carry no reading unit: the missing-belt weapon clue and the
        /// torn-photo red herring use null with kind Observation, and their expert text repeats the
        /// surface text. Not every text uses every key: the phone-record alibi clue has no {time},
        /// and the smart-watch location clue names {loc} only in its expert text. Every red-herring
        /// surface text contains {name}, and ExplainEvidence in Interrogation ties a red herring to
        /// a suspect only by finding the full name in its texts.
        /// </summary>
        public static readonly CaseTemplate Instance = new CaseTemplate
        {
            Id = "rezidans",
            Title = "Rezidans Cinayeti",

            LocationNames = new[] { "Daire 12A", "Otopark", "Lobi",
                                    "Asansör", "Çatı terası",
                                    "Güvenlik odası" },

            Weapons = new[]
            {
                new WeaponTemplate("siyanur",
                    "Siyanür", "Zehirlenme",
                    new ClueTemplate(EvidenceKind.Chemical, Lab, "Şarap kadehinde acı badem kokusu var.",
                        "Toksikoloji: kadehte siyanür bulundu."),
                    new ClueTemplate(EvidenceKind.Bodily, Medical, "Kurbanın cildi tuhaf biçimde pembe.",
                        "Otopsi: bulgular siyanür zehirlenmesiyle uyumlu."),
                    new ClueTemplate(EvidenceKind.Observation, Scene, "Mutfak lavabosunda kurumuş beyaz toz.",
                        "Saha testi: toz siyanür tuzu; zehir burada hazırlanmış.")),

                new WeaponTemplate("bicak",
                    "Mutfak bıçağı", "Kesici alet yarası",
                    new ClueTemplate(EvidenceKind.Bodily, Medical, "Göğüste dar ve derin bir yara.",
                        "Otopsi: tek taraflı keskin, 20 cm'lik bir bıçakla uyumlu."),
                    new ClueTemplate(EvidenceKind.Observation, Scene, "Bıçak setinde bir yuva boş.",
                        "Boş yuvanın ölçüsü yaradaki bıçakla birebir aynı."),
                    new ClueTemplate(EvidenceKind.Trace, Lab, "Lavabo giderinde silinmiş kan izi.",
                        "Luminol ve DNA: giderdeki kan kurbana ait; bıçak burada yıkanmış.")),

                new WeaponTemplate("heykel",
                    "Bronz heykel", "Künt kafa travması",
                    new ClueTemplate(EvidenceKind.Bodily, Medical, "Başın arkasında ezik yara.",
                        "Otopsi: köşeli, ağır bir cisimle tek darbe."),
                    new ClueTemplate(EvidenceKind.Observation, Scene, "Raftaki tozda bir heykelin izi var, heykel yok.",
                        "İz ölçüsü bronz heykelle aynı; heykel yerinden alınmış."),
                    new ClueTemplate(EvidenceKind.Trace, Lab, "Çöp şutunda bulunan heykelde kahverengi leke.",
                        "DNA: heykeldeki kan ve saç kurbana ait.")),

                new WeaponTemplate("kemer",
                    "Deri kemer", "Boğulma (asfiksi)",
                    new ClueTemplate(EvidenceKind.Bodily, Medical, "Boyunda yatay bir iz.",
                        "Otopsi: 4 cm genişliğinde bir bantla boğulma."),
                    new ClueTemplate(EvidenceKind.Observation, Lab, "Boyundaki izde deri parçacıkları.",
                        "İz analizi: parçacıklar deri kemerle uyumlu."),
                    new ClueTemplate(EvidenceKind.Observation, null, "Gardıroptaki kemerlerden biri eksik.",
                        "Gardıroptaki kemerlerden biri eksik.")),

                new WeaponTemplate("tabanca",
                    "9 mm tabanca", "Ateşli silah yarası",
                    new ClueTemplate(EvidenceKind.Bodily, Medical, "Gövdede küçük, yuvarlak bir giriş deliği.",
                        "Otopsi: 9 mm mermi, yakın mesafeden atış."),
                    new ClueTemplate(EvidenceKind.Chemical, Lab, "Kurbanın gömleğinde is lekesi.",
                        "Barut kalıntısı: atış 1 metreden yakın."),
                    new ClueTemplate(EvidenceKind.Observation, Scene, "Koltuğun altında bir boş kovan.",
                        "Balistik: kovan 9 mm, tetik iğnesi izi tek silahtan.")),
            },

            FirstNames = new[] { "Deniz", "Selin", "Kerem", "Lara", "Arda", "Ece", "Can", "Nil", "Emre", "Derin",
                                 "Mert", "Ada", "Kaan", "İpek", "Bora", "Defne" },
            LastNames  = new[] { "Arman", "Kaya", "Yalın", "Soyer", "Tuna", "Ergin", "Akar", "Demirel", "Sezer",
                                 "Oral", "Çelen", "Varol" },
            Occupations = new[] { "Avukat", "Cerrah", "Mimar", "Yatırım danışmanı", "Şef", "Gazeteci",
                                  "Kapıcı", "Kişisel antrenör", "Galeri sahibi", "Yazılım mühendisi" },
            Relations  = new[] { "İş ortağı", "Eski eşi", "Kardeşi", "Komşusu", "Asistanı", "Yakın arkadaşı",
                                 "Kiracısı", "Avukatı" },
            Motives    = new[] { "Miras", "Borç", "Kıskançlık", "Şantaj", "İntikam", "Ortaklıktan çıkarılma",
                                 "Gizli ilişki", "Sigorta parası" },
            Secrets    = new[] { "Kumar borcu var", "Kurbandan gizli para alıyordu", "O akşam başka biriyle buluştu",
                                 "İşinden kovuldu ama kimseye söylemedi", "Sahte diploma kullanıyor", "" },

            AlibiPlaces = new[] { "Liman Restoran", "Merkez Hastanesi", "şehir spor salonu", "Opera binası",
                                  "havalimanı", "sanayideki atölyesi" },

            AlibiClues = new[]
            {
                new ClueTemplate(EvidenceKind.Digital, Digital, "{name} için bir kamera kaydı talebi sonuçlandı.",
                    "Kamera kaydı: {name}, {time} civarında {place}'ta görünüyor; ölüm saatinde olay yerinde olamaz."),
                new ClueTemplate(EvidenceKind.Digital, Digital, "{name}'in telefon kayıtları geldi.",
                    "Baz istasyonu: {name}'in telefonu ölüm aralığı boyunca {place} çevresinde ve hep hareket hâlinde."),
                new ClueTemplate(EvidenceKind.Digital, Digital, "{name}'in kart hareketleri geldi.",
                    "Kart kaydı: {name}, {time}'da {place}'ta temassız değil, PIN'li ödeme yapmış."),
                new ClueTemplate(EvidenceKind.Testimony, Field, "Bir tanık {name}'i o akşam gördüğünü söylüyor.",
                    "Tanık ifadesi tutarlı ve tanığın {name} ile bağı yok: {name} {time}'da {place}'taydı."),
            },

            LocationClues = new[]
            {
                new ClueTemplate(EvidenceKind.Observation, Scene, "{loc} zemininde silinmiş gibi duran bir bölge.",
                    "Luminol: {loc}'de yoğun kan izi. Cinayet burada işlenmiş."),
                new ClueTemplate(EvidenceKind.Digital, Digital, "Kurbanın akıllı saati incelemeye gönderildi.",
                    "Akıllı saat: son nabız {loc}'deki kablosuz ağa bağlıyken kaydedilmiş."),
                new ClueTemplate(EvidenceKind.Observation, Lab, "Kurbanın ayakkabısında toz ve lif.",
                    "İz analizi: toz ve lif yalnızca {loc}'de var; kurban orada ölmüş, sonra taşınmış olabilir."),
            },

            RedHerringClues = new[]
            {
                new ClueTemplate(EvidenceKind.Testimony, Field, "Komşu, {name}'in kurbanla yüksek sesle tartıştığını duymuş.",
                    "Tartışma doğrulandı ama ölümden saatler önce olmuş; tek başına bir şey kanıtlamaz."),
                new ClueTemplate(EvidenceKind.Observation, Scene, "Kapı kolunda {name}'in parmak izi.",
                    "Parmak izi {name}'e ait; ancak bu kişi daireye sık gelen biri, izin ne zaman bırakıldığı bilinmiyor."),
                new ClueTemplate(EvidenceKind.Digital, Digital, "{name}, kurbana gece yarısı mesaj atmış.",
                    "Mesaj bir borç hatırlatması; tehdit içermiyor ve gönderildiğinde kurban zaten ölmüştü."),
                new ClueTemplate(EvidenceKind.Observation, null, "Çöp kutusunda {name}'e ait yırtık bir fotoğraf.",
                    "Çöp kutusunda {name}'e ait yırtık bir fotoğraf."),
            },
        };
    }
}
