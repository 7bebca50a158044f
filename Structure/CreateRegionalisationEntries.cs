/*
 * Ensures a product database has region and regionalization entries. FixIssue opens the product
 * database and counts Region nodes. When there are none, it copies the template's countries and
 * then its regions, remapping each region's countries to the product's countries by code.
 * Independently, it copies regionalizations from the template when none exist. UpdateRequired
 * reads Helper.LastOpenendWithDmsVersion, which DatabaseStructureUpdater sets in
 * SetRequiredDmsVersion before it runs the fixers.
 */
using System.Linq;
using StructureEnums;
using Structure.FixTools;

namespace Structure
{
    internal class CreateRegionalisationEntries : IIssueFixer
    {
        private readonly string _pathToTemplateDatabase;

        public CreateRegionalisationEntries(string pathToTemplateDatabase)
        {
            _pathToTemplateDatabase = pathToTemplateDatabase;
        }

        public void FixIssue(string pathToDatabaseToUpdate)
        {
            var productDatabaseAccess = new DBA(pathToDatabaseToUpdate);
            productDatabaseAccess.OpenDBConnection();

            var anyRegion = productDatabaseAccess.GetNoNodesByType(NodeTypes.Region, false) > 0;
            if (!anyRegion)
                CreateRegions(productDatabaseAccess, _pathToTemplateDatabase);    //legacy fix

            if (productDatabaseAccess.GetNoNodesByType(NodeTypes.Regionalization, false) <= 0)
                productDatabaseAccess.CopyRegionsFromTemplate(false);
            
            productDatabaseAccess.CloseDBConnection();
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.8.7.0");   //Update all pre-3.9 projects
        }

        private void CreateRegions(DBA productDatabaseAccess, string pathToTemplateDatabase)
        {
            var templateDbAccess = new DBA(pathToTemplateDatabase);
            // The scope holds the template connection open only while countries and regions are
            // copied.
            using (var connection = new DbaConnectionScope(templateDbAccess))
            {
                var templateDba = connection.Dba;
                // Countries must be saved first, because CreateRegions looks up product countries
                // by code to attach them to each region.
                CreateCountries(productDatabaseAccess, templateDba);
                CreateRegions(productDatabaseAccess, templateDba);

                productDatabaseAccess.CopyRegionsFromTemplate(false);
            }
        }

        private void CreateCountries(DBA productDatabaseAccess, DBA templateDatabaseAccess)
        {
            var copiedCountries = templateDatabaseAccess.GetAllCountries(false);
            foreach (var cn in copiedCountries)
            {
                var country = cn;
                // The template ID is replaced with -1 before the country is saved into the product
                // database.
                country.ID = -1;
                productDatabaseAccess.SaveCountry(country, false);
            }
        }

        private void CreateRegions(DBA productDatabaseAccess, DBA templateDatabaseAccess)
        {
            var productCountries = productDatabaseAccess.GetAllCountries(false);
            // ToDictionary throws if two product countries share a CountryCode.
            var productCountriesDict = productCountries.ToDictionary(country => country.CountryCode);
            var templateRegions = templateDatabaseAccess.GetTemplateRegions(false);
            
            foreach (var region in templateRegions)
            {
                // The country list is copied before Countries is cleared below, because the inner
                // loop refills it from this copy.
                var templateCountries = region.Countries.ToList();
                var clone = region;
                clone.ID = -1;
                clone.NodeType = (int)NodeTypes.Region;
                clone.Countries.Clear();
                foreach (var country in templateCountries)
                {
                    // If no product country has this code, FirstOrDefault yields a default pair
                    // whose Value is null, so null is added. For example, a template country "DE"
                    // missing from the product adds null.
                    clone.Countries.Add(productCountriesDict.FirstOrDefault(x => x.Key.Equals(country.CountryCode)).Value);
                }
                productDatabaseAccess.SaveRegion(clone, false);
            }
        }
    }
}
