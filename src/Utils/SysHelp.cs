/*
 * Builds sorted lists from the cultures .NET knows: one RegionInfo per distinct region, and every
 * neutral culture, each ordered by English name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AddinImpl.Utils
{
    public class Iso639_1
    {
    }

    public static class SysHelpers
    {
        // http://msdn.microsoft.com/en-us/library/ms533052.aspx
        // http://en.wikipedia.org/wiki/ISO_3166-1_alpha-2

        public static List<RegionInfo> GetCountriesByIso3166()
        {
            List<RegionInfo> result = new List<RegionInfo>();

            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                // By name: many specific cultures share the custom placeholder LCID.
                RegionInfo country = new RegionInfo(culture.Name);
                // Several cultures share a region, such as en-CA and fr-CA, so a region is kept
                // only the first time its name appears.
                if (result.Where(p => p.Name == country.Name).Count() == 0)
                {
                    result.Add(country);
                }
            }
            return result.OrderBy(p => p.EnglishName).ToList();
        }

        // http://msdn.microsoft.com/en-us/library/ms533052.aspx
        // http://en.wikipedia.org/wiki/List_of_ISO_639-1_codes
        public static List<CultureInfo> GetLanguageByIso6391()
        {
            List<CultureInfo> result = new List<CultureInfo>();

            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
            {
                result.Add(culture);
            }
            // Neutral cultures are languages without a region, such as en or fr.
            return result.OrderBy(p => p.EnglishName).ToList();
        }

    }
}
