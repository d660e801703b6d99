/*
 * Builds a case-insensitive map from country names to numeric codes the first time Get is called,
 * by parsing the embedded List. Later calls reuse the map. An unknown, empty or null name gives 0.
 */
using System;
using System.Collections.Generic;

namespace Data
{
    /// <summary>
    /// Country names to ISO 3166-1 numeric codes (the directory's countryCode). Each line of the
    /// list is a code and its names, separated by "|".
    /// </summary>
    public static class tCountries
    {
        /// <summary>
        /// Null until the first Get. The map is filled in a local and assigned only when complete,
        /// so a caller that finds it non-null never sees a half-built map.
        /// </summary>
        static Dictionary<string, int> Countries;

        /// <summary>
        /// The code of a country name (without regard to case), or 0 when the name is unknown.
        /// </summary>
        public static int Get(string name)
        {
            if (Countries == null)
            {
                var countries = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                // List begins with a line break after the opening quote; RemoveEmptyEntries drops
                // the empty entry this leaves, and any blank line.
                foreach (var line in List.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // The first three characters are the code, leading zeros allowed: "004" parses
                    // to 4. A line not starting with three digits makes int.Parse throw, and the
                    // map is not stored.
                    var code = int.Parse(line.Substring(0, 3));
                    // Substring(4) skips the code and its space. Trim also removes a trailing
                    // carriage return when lines end in CR LF. "840 United States|United States of
                    // America|USA" gives three keys, each mapped to 840. The indexer is used
                    // instead of Add, so a name repeated on a later line takes that line's code
                    // rather than throwing.
                    foreach (var n in line.Substring(4).Trim().Split('|')) countries[n] = code;
                }
                Countries = countries;
            }
            int result;
            // The name is trimmed and compared without regard to case: " usa " gives 840 and
            // "Atlantis" gives 0. Null is treated as "", which no line defines.
            return Countries.TryGetValue((name ?? "").Trim(), out result) ? result : 0;
        }

        /// <summary>
        /// Each line must be exactly three digits, one space, then one or more names separated by
        /// "|". A name cannot itself contain "|".
        /// </summary>
        const string List = @"
004 Afghanistan
248 Åland Islands|Aland Islands
008 Albania
012 Algeria
016 American Samoa
020 Andorra
024 Angola
660 Anguilla
010 Antarctica
028 Antigua and Barbuda
032 Argentina
051 Armenia
533 Aruba
036 Australia
040 Austria
031 Azerbaijan
044 Bahamas
048 Bahrain
050 Bangladesh
052 Barbados
112 Belarus
056 Belgium
084 Belize
204 Benin
060 Bermuda
064 Bhutan
068 Bolivia
535 Bonaire, Sint Eustatius and Saba
070 Bosnia and Herzegovina
072 Botswana
074 Bouvet Island
076 Brazil
086 British Indian Ocean Territory
096 Brunei Darussalam|Brunei
100 Bulgaria
854 Burkina Faso
108 Burundi
132 Cabo Verde|Cape Verde
116 Cambodia
120 Cameroon
124 Canada
136 Cayman Islands
140 Central African Republic
148 Chad
152 Chile
156 China
162 Christmas Island
166 Cocos (Keeling) Islands
170 Colombia
174 Comoros
178 Congo
180 Democratic Republic of the Congo|Congo, Democratic Republic of the
184 Cook Islands
188 Costa Rica
384 Côte d'Ivoire|Cote d'Ivoire|Ivory Coast
191 Croatia
192 Cuba
531 Curaçao|Curacao
196 Cyprus
203 Czechia|Czech Republic
208 Denmark
262 Djibouti
212 Dominica
214 Dominican Republic
218 Ecuador
818 Egypt
222 El Salvador
226 Equatorial Guinea
232 Eritrea
233 Estonia
748 Eswatini|Swaziland
231 Ethiopia
238 Falkland Islands
234 Faroe Islands
242 Fiji
246 Finland
250 France
254 French Guiana
258 French Polynesia
260 French Southern Territories
266 Gabon
270 Gambia
268 Georgia
276 Germany
288 Ghana
292 Gibraltar
300 Greece
304 Greenland
308 Grenada
312 Guadeloupe
316 Guam
320 Guatemala
831 Guernsey
324 Guinea
624 Guinea-Bissau
328 Guyana
332 Haiti
334 Heard Island and McDonald Islands
336 Holy See|Vatican
340 Honduras
344 Hong Kong
348 Hungary
352 Iceland
356 India
360 Indonesia
364 Iran
368 Iraq
372 Ireland
833 Isle of Man
376 Israel
380 Italy
388 Jamaica
392 Japan
832 Jersey
400 Jordan
398 Kazakhstan
404 Kenya
296 Kiribati
408 North Korea
410 South Korea|Korea
414 Kuwait
417 Kyrgyzstan
418 Laos
428 Latvia
422 Lebanon
426 Lesotho
430 Liberia
434 Libya
438 Liechtenstein
440 Lithuania
442 Luxembourg
446 Macao|Macau
450 Madagascar
454 Malawi
458 Malaysia
462 Maldives
466 Mali
470 Malta
584 Marshall Islands
474 Martinique
478 Mauritania
480 Mauritius
175 Mayotte
484 Mexico
583 Micronesia
498 Moldova
492 Monaco
496 Mongolia
499 Montenegro
500 Montserrat
504 Morocco
508 Mozambique
104 Myanmar
516 Namibia
520 Nauru
524 Nepal
528 Netherlands
540 New Caledonia
554 New Zealand
558 Nicaragua
562 Niger
566 Nigeria
570 Niue
574 Norfolk Island
807 North Macedonia|Macedonia
580 Northern Mariana Islands
578 Norway
512 Oman
586 Pakistan
585 Palau
275 Palestine
591 Panama
598 Papua New Guinea
600 Paraguay
604 Peru
608 Philippines
612 Pitcairn
616 Poland
620 Portugal
630 Puerto Rico
634 Qatar
638 Réunion|Reunion
642 Romania
643 Russia|Russian Federation
646 Rwanda
652 Saint Barthélemy|Saint Barthelemy
654 Saint Helena
659 Saint Kitts and Nevis
662 Saint Lucia
663 Saint Martin
666 Saint Pierre and Miquelon
670 Saint Vincent and the Grenadines
882 Samoa
674 San Marino
678 Sao Tome and Principe
682 Saudi Arabia
686 Senegal
688 Serbia
690 Seychelles
694 Sierra Leone
702 Singapore
534 Sint Maarten
703 Slovakia
705 Slovenia
090 Solomon Islands
706 Somalia
710 South Africa
239 South Georgia and the South Sandwich Islands
728 South Sudan
724 Spain
144 Sri Lanka
729 Sudan
740 Suriname
744 Svalbard and Jan Mayen
752 Sweden
756 Switzerland
760 Syria
158 Taiwan
762 Tajikistan
834 Tanzania
764 Thailand
626 Timor-Leste|East Timor
768 Togo
772 Tokelau
776 Tonga
780 Trinidad and Tobago
788 Tunisia
792 Turkey|Türkiye
795 Turkmenistan
796 Turks and Caicos Islands
798 Tuvalu
800 Uganda
804 Ukraine
784 United Arab Emirates
826 United Kingdom|Great Britain
840 United States|United States of America|USA
581 United States Minor Outlying Islands
858 Uruguay
860 Uzbekistan
548 Vanuatu
862 Venezuela
704 Viet Nam|Vietnam
092 Virgin Islands, British|British Virgin Islands
850 Virgin Islands, U.S.|U.S. Virgin Islands
876 Wallis and Futuna
732 Western Sahara
887 Yemen
894 Zambia
716 Zimbabwe";
    }
}
