using System.Collections.Generic;
using System.Linq;
using Structure;
using Structure.Repositories;
using StructureEnums;
using Xunit;

namespace GalroVex.Tests
{
    /// <summary>Catalogue objects saved, read back and deleted through DBA and the repositories it hands them to.</summary>
    public class StructureObjectsCatalogueObjectsTests : StructureObjectsCatalogue
    {
        private int NewLamp(string name)
        {
            var lamp = new LampGeometry { LampData = new LampDataObj { Flux = 1200, Power = 14, ColorIndex = 80 } };
            lamp.SetName(0, name);
            return Dba.SaveLamp(lamp, true);
        }

        [Fact]
        public void ALampAndALuminaireAreSavedReadBackAndTheLampDeleted()
        {
            int lampId = NewLamp("T5 14W");
            var article = new Article("DL-1");
            article.SetName(0, "Downlight");
            int articleId = Dba.SaveSimpleLuminaire(article, true);

            LampGeometry lamp = Dba.GetLampUsingFileCache(lampId);
            Assert.Equal("T5 14W", lamp.GetName(0));
            Assert.Equal(1200, lamp.LampData.Flux);
            Article read = Dba.GetLuminaireUsingFileCache(articleId, 0);
            Assert.Equal(new[] { "DL-1", "Downlight" }, new[] { read.InternalIdentifier, read.GetName(0) });

            // a deleted lamp stays in the catalogue, marked deleted
            Assert.False(Repo<StructureRepository>().IsNodeMarkedDeleted(lampId, false));
            Assert.True(Dba.DeleteLamp(lampId, true, false));
            Assert.True(Repo<StructureRepository>().IsNodeMarkedDeleted(lampId, false));
        }

        [Fact]
        public void GroupsTemplatesSpectraFiltersAndModulesAreSavedReadAndDeleted()
        {
            var group = new Group();
            group.ContentList.Add(new NumberedObject { Content = new LanguageDependentInformation { InformationTypeID = (int)InfoTypes.NAME, DialDefined = 1, Content = "Downlights" } });
            int groupId = Repo<GroupRepository>().SaveGroup(group, true);
            Assert.Equal("Downlights", Repo<GroupRepository>().GetGroup(groupId, 0, false).GetName(0));

            int templateId = Repo<TemplateRepository>().SaveTemplate(new Template { ID = -1, InternalName = "Office" }, false);
            Assert.Equal("Office", Repo<TemplateRepository>().GetTemplate(templateId, false).InternalName);

            var spectrum = new Spectrum(-1, "Warm", "380\t1\n780\t1", 1);
            Assert.True(Repo<SpectrumRepository>().SaveSpectrum(spectrum, false));
            Assert.Contains("Warm", Repo<SpectrumRepository>().GetSpectrumList(1, false).Select(s => s.Label));

            var filter = new Filter();
            filter.SetName(0, "Red");
            int filterId = Repo<FilterRepository>().SaveFilter(filter, false);
            Assert.Equal("Red", Repo<FilterRepository>().GetFilter(filterId, false).GetName(0));

            var module = new Module();
            module.SetName(0, "LED board");
            int moduleId = Repo<ModuleRepository>().SaveModule(module);
            Assert.Equal("LED board", Repo<ModuleRepository>().GetModule(moduleId, 0, false).GetName(0));

            Assert.True(Repo<GroupRepository>().DeleteGroup(groupId, true));
            Repo<TemplateRepository>().DeleteTemplate(templateId, false);
            Repo<FilterRepository>().DeleteFilter(filterId, false);
            Repo<ModuleRepository>().DeleteModule(moduleId, false);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM Node WHERE ID IN (" + string.Join(",", groupId, templateId, filterId, moduleId) + ")"));
        }

        [Fact]
        public void AnAccessoryCombinationIsFoundByItsHashAndItsAccessories()
        {
            var accessories = Repo<AccessoryRepository>();
            int first = accessories.SaveAccessory(new Accessory(), false);
            int second = accessories.SaveAccessory(new Accessory(), false);

            int combi = accessories.SaveAccessoryCombination(new List<int> { second, first }, false, false);

            Assert.Equal(combi, accessories.GetAccessoryCombination(accessories.ComputeAccessoryCombinationHash(new[] { first, second }, false), false));
            Assert.Equal(new[] { first, second }, accessories.GetAccessoriesFromCombination(combi, false).OrderBy(i => i));
            int articleId = Dba.SaveSimpleLuminaire(new Article("DL-1"), true);
            Assert.True(accessories.SaveLuminaireAccessoryCombiModification(articleId, combi, false));
            Assert.Equal(new[] { combi }, accessories.GetAccessoryCombinationsFromSelectedLuminaire(articleId, false));
        }

        [Fact]
        public void AHierarchyIsSavedWithItsItemsAndReadBack()
        {
            int group = Dba.CreateNewNode((int)NodeTypes.InformationGroup, 0, "Downlights", false);
            var hierarchy = new Hierarchy { ID = -1, LanguageID = 0 };
            var top = new HierarchyItem { ItemID = -1, Level = 0, SortNo = 1, GroupID = group, ItemNode = new HierarchyItemNode { ID = -1 } };
            top.HierarchyChildItems.Add(new HierarchyItem { ItemID = -1, Level = 1, SortNo = 1, GroupID = group, ParentItem = top, ItemNode = new HierarchyItemNode { ID = -1 } });
            hierarchy.HierarchyTopLevelItems.Add(top);

            int id = Repo<HierarchyRepository>().SaveHierarchy(hierarchy, NodeSubTypes.NoSubType, false);

            Hierarchy read = Repo<HierarchyRepository>().GetHierarchy(id, false);
            Assert.Single(read.HierarchyTopLevelItems);
            Assert.Single(read.HierarchyTopLevelItems[0].HierarchyChildItems);
        }

        [Fact]
        public void DeletingALinkLeavesAnOrphanThatTheCleanUpRemovesWithItsChildren()
        {
            int parent = Dba.CreateNewNode((int)NodeTypes.Geometry, 0, "parent", false);
            int child = Dba.CreateNewNode((int)NodeTypes.Geometry, 0, "child", false);
            Dba.CreateLink(TopNode.Pool, TableNames.Node, parent, TableNames.Node);
            Dba.CreateLink(parent, TableNames.Node, child, TableNames.Node);
            var photometry = new PhotometryData { LumDistType = 1, DimValue = 1 };
            int photometryId = Repo<PhotometryRepository>().SavePhotometryData(photometry, false);
            Dba.CreateLink(child, TableNames.Node, photometryId, TableNames.PhotometryData);

            Dba.DeleteLink(TopNode.Pool, TableNames.Node, parent, TableNames.Node, false);
            int deleted = Repo<StructureRepository>().CleanUpDatabase(false);

            Assert.Equal(2, deleted);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM Node WHERE ID IN (" + parent + "," + child + ")"));
        }
    }
}
