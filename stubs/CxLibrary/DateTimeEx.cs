// Stand-in for the vendor's CxLibrary.DateTimeEx: Czech public holidays, Czech name days and the week number of a date.
// Only the members this product calls (CxControls date picker, CalendarCntl headers, the server's holiday appointments).
using System;
using System.Globalization;

namespace CxLibrary
{
    public static class DateTimeEx
    {
        // Name days of the Czech civil calendar, one string per month, days separated by '|'.
        private static readonly string[] _nameDays =
        {
            "|Karina|Radmila|Diana|Dalimil|Tři králové|Vilma|Čestmír|Vladan|Břetislav|Bohdana|Pravoslav|Edita|Radovan|Alice|Ctirad|Drahoslav|Vladislav|Doubravka|Ilona|Běla|Slavomír|Zdeněk|Milena|Miloš|Zora|Ingrid|Otýlie|Zdislava|Robin|Marika",
            "Hynek|Nela|Blažej|Jarmila|Dobromila|Vanda|Veronika|Milada|Apolena|Mojmír|Božena|Slavěna|Věnceslav|Valentýn|Jiřina|Ljuba|Miloslava|Gizela|Patrik|Oldřich|Lenka|Petr|Svatopluk|Matěj|Liliana|Dorota|Alexandr|Lumír|Horymír",
            "Bedřich|Anežka|Kamil|Stela|Kazimír|Miroslav|Tomáš|Gabriela|Františka|Viktorie|Anděla|Řehoř|Růžena|Rút a Matylda|Ida|Elena a Herbert|Vlastimil|Eduard|Josef|Světlana|Radek|Leona|Ivona|Gabriel|Marián|Emanuel|Dita|Soňa|Taťána|Arnošt|Kvido",
            "Hugo|Erika|Richard|Ivana|Miroslava|Vendula|Heřman a Hermína|Ema|Dušan|Darja|Izabela|Julius|Aleš|Vincenc|Anastázie|Irena|Rudolf|Valérie|Rostislav|Marcela|Alexandra|Evženie|Vojtěch|Jiří|Marek|Oto|Jaroslav|Vlastislav|Robert|Blahoslav",
            "|Zikmund|Alexej|Květoslav|Klaudie|Radoslav|Stanislav||Ctibor|Blažena|Svatava|Pankrác|Servác|Bonifác|Žofie|Přemysl|Aneta|Nataša|Ivo|Zbyšek|Monika|Emil|Vladimír|Jana|Viola|Filip|Valdemar|Vilém|Maxmilián|Ferdinand|Kamila",
            "Laura|Jarmil|Tamara|Dalibor|Dobroslav|Norbert|Iveta a Slavoj|Medard|Stanislava|Gita|Bruno|Antonie|Antonín|Roland|Vít|Zbyněk|Adolf|Milan|Leoš|Květa|Alois|Pavla|Zdeňka|Jan|Ivan|Adriana|Ladislav|Lubomír|Petr a Pavel|Šárka",
            "Jaroslava|Patricie|Radomír|Prokop|Cyril a Metoděj||Bohuslava|Nora|Drahoslava|Libuše a Amálie|Olga|Bořek|Markéta|Karolína|Jindřich|Luboš|Martina|Drahomíra|Čeněk|Ilja|Vítězslav|Magdaléna|Libor|Kristýna|Jakub|Anna|Věroslav|Viktor|Marta|Bořivoj|Ignác",
            "Oskar|Gustav|Miluše|Dominik|Kristián|Oldřiška|Lada|Soběslav|Roman|Vavřinec|Zuzana|Klára|Alena|Alan|Hana|Jáchym|Petra|Helena|Ludvík|Bernard|Johana|Bohuslav|Sandra|Bartoloměj|Radim|Luděk|Otakar|Augustýn|Evelína|Vladěna|Pavlína",
            "Linda a Samuel|Adéla|Bronislav|Jindřiška|Boris|Boleslav|Regína|Mariana|Daniela|Irma|Denisa|Marie|Lubor|Radka|Jolana|Ludmila|Naděžda|Kryštof|Zita|Oleg|Matouš|Darina|Berta|Jaromír|Zlata|Andrea|Jonáš|Václav|Michal|Jeroným",
            "Igor|Olivie a Oliver|Bohumil|František|Eliška|Hanuš|Justýna|Věra|Štefan a Sára|Marina|Andrej|Marcel|Renáta|Agáta|Tereza|Havel|Hedvika|Lukáš|Michaela|Vendelín|Brigita|Sabina|Teodor|Nina|Beáta|Erik|Šarlota a Zoe||Silvie|Tadeáš|Štěpánka",
            "Felix|Památka zesnulých|Hubert|Karel|Miriam|Liběna|Saskie|Bohumír|Bohdan|Evžen|Martin|Benedikt|Tibor|Sáva|Leopold|Otmar|Mahulena|Romana|Alžběta|Nikola|Albert|Cecílie|Klement|Emílie|Kateřina|Artur|Xenie|René|Zina|Ondřej",
            "Iva|Blanka|Svatoslav|Barbora|Jitka|Mikuláš|Ambrož a Benjamín|Květoslava|Vratislav|Julie|Dana|Simona|Lucie|Lýdie|Radana a Radan|Albína|Daniel|Miloslav|Ester|Dagmar|Natálie|Šimon|Vlasta|Adam a Eva||Štěpán|Žaneta|Bohumila|Judita|David|Silvestr",
        };

        /// <summary>
        /// Name day of the date in the Czech calendar; "" when the day carries no name (e.g. 1 January, 1 May).
        /// </summary>
        public static string NameDay(DateTime date, CultureInfo culture = null)
        {
            string[] days = _nameDays[date.Month - 1].Split('|');
            return date.Day <= days.Length ? days[date.Day - 1] : "";
        }

        /// <summary>
        /// Name of the Czech public holiday (a non-working day by law) falling on the date; "" on any other day.
        /// </summary>
        public static string NationalDay(DateTime date, CultureInfo culture = null)
        {
            int y = date.Year;
            switch (date.Month * 100 + date.Day)
            {
                case 101: return "Den obnovy samostatného českého státu";
                case 501: return "Svátek práce";
                case 508: return "Den vítězství";
                case 705: return "Den slovanských věrozvěstů Cyrila a Metoděje";
                case 706: return "Den upálení mistra Jana Husa";
                case 928: return y >= 2000 ? "Den české státnosti" : "";
                case 1028: return "Den vzniku samostatného československého státu";
                case 1117: return y >= 2000 ? "Den boje za svobodu a demokracii" : "";
                case 1224: return "Štědrý den";
                case 1225: return "1. svátek vánoční";
                case 1226: return "2. svátek vánoční";
            }
            DateTime easter = EasterSunday(y);
            if (date.Date == easter.AddDays(1)) return "Velikonoční pondělí";
            if (date.Date == easter.AddDays(-2) && y >= 2016) return "Velký pátek";
            return "";
        }

        /// <summary>
        /// ISO 8601 week number (weeks start on Monday, week 1 holds the first Thursday of the year), as used in Czech calendars.
        /// </summary>
        public static int WeekNumber(this DateTime date)
        {
            // the Thursday of the same week decides the year the week belongs to
            DateTime thursday = date.Date.AddDays(3 - ((int)date.DayOfWeek + 6) % 7);
            return (thursday.DayOfYear - 1) / 7 + 1;
        }

        // Gregorian Easter Sunday (anonymous Gregorian algorithm).
        private static DateTime EasterSunday(int year)
        {
            int a = year % 19, b = year / 100, c = year % 100, d = b / 4, e = b % 4;
            int f = (b + 8) / 25, g = (b - f + 1) / 3, h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
            int month = (h + l - 7 * m + 114) / 31, day = (h + l - 7 * m + 114) % 31 + 1;
            return new DateTime(year, month, day);
        }
    }
}
