/*
 * Adds to a product database every lamp type from the template database whose text is not yet
 * present, compared without regard to case. For each missing type it copies the template's
 * language-dependent record under the product's next free ID. It then creates a
 * DesignCategory/LampType node linked to that record and links the node under the VeilingScriteria
 * super node.
 */
using System.Linq;

namespace Structure.FixTools
{
    internal class DcLampTypesFixer : IIssueFixer
    {
        private readonly string _pathToTemplateDatabase;

        #region Constructors and Destructors

        public DcLampTypesFixer(string pathToTemplateDatabase)
        {
            _pathToTemplateDatabase = pathToTemplateDatabase;            
        }
        #endregion

        #region Public Methods

        public void FixIssue(string pathToDatabaseToUpdate)
        {
            using (var proDbContext = new DbaConnectionScope(new DBA(pathToDatabaseToUpdate)))
            using (var tempDbContext = new DbaConnectionScope(new DBA(_pathToTemplateDatabase)))
            {
                // proLampTypes is read from the template and lampTypes from the product; the
                // product list is read once, before the loop.
                var proLampTypes = tempDbContext.Dba.GetLampTypeList(0, false);
                var lampTypes = proDbContext.Dba.GetLampTypeList(0, false);

                foreach (var lampTypeInfo in proLampTypes)
                {
                    if (!lampTypes.Any(x => x.Content.ToLower().Equals(lampTypeInfo.Content.ToLower())))
                    {
                        var ldiId = proDbContext.Dba.GetNextFreeID("LanguageDependentInfo", false);
                        var lampTypeId = lampTypeInfo.ID;
                        var objLdi = tempDbContext.Dba.GetLanguageDependentInformation(lampTypeId, 0, false);
                        // The record loaded from the template is itself the object saved to the
                        // product; only its ID is replaced by the product's free ID.
                        objLdi.ID = ldiId;
                        objLdi.SaveTranslations = true;

                        proDbContext.Dba.SaveLanguageDependentInformation(objLdi);

                        var parentId = proDbContext.Dba.CreateNewNode((int)StructureEnums.NodeTypes.DesignCategory, (int)StructureEnums.NodeSubTypes.LampType, "DCLampType", false);
                        proDbContext.Dba.CreateLink(parentId, StructureEnums.TableNames.NODE, ldiId,
                                                    StructureEnums.TableNames.LANGUAGEDEPENDENTINFO);
                        proDbContext.Dba.CreateLink((int)StructureEnums.SuperNodes.VeilingScriteria, StructureEnums.TableNames.NODE, parentId,
                                                    StructureEnums.TableNames.NODE);
                    }
                }
            }
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.8.3.1");
        }

        #endregion
    }
}
