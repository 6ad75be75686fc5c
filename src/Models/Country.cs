/*
 * Code-and-description pairs for countries and regions; the collection holds the full country list
 * and the regions of the country named by CountryCode.
 */
namespace Mobile.Core.Models
{
    public class Country
    {
        public string CountryCode { get; set; }
        public string CountryDescription { get; set; }
    }

    public class CountryRegion
    {
        public string RegionCode { get; set; }
        public string RegionDescription { get; set; }
    }

    /// <summary>
    /// The countries, with the regions of one of them.
    /// </summary>
    public class CountryRegionCollection
    {
        public CountryRegionCollection()
        {
            // Both arrays start empty, not null, so a new collection can be enumerated before it
            // is filled.
            Countries = new Country[0];
            Regions = new CountryRegion[0];
        }

        public string CountryCode { get; set; }
        public Country[] Countries { get; set; }
        public CountryRegion[] Regions { get; set; }
    }
}
