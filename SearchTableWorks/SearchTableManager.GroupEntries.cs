/*
 * Resolves the total load of the equipment that shares a geometric combination with a lamp, and
 * adds search table entries for a group to a list the caller owns. GetEquipmentTotalLoad goes from
 * the lamp up to its parent combination through the DBA, then down to that combination's two
 * geometries, and loads the one that is not the lamp. Both AddGroupEntry methods add one candidate
 * entry per language id, and the search category decides whether an entry is made and what value
 * it gets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Dial.IO;
using SearchTableWorksEnums;
using Structure;
using StructureEnums;


namespace SearchTableWorks
    {
    public partial class SearchTableManager : IDisposable
        {
        private double GetEquipmentTotalLoad(LampGeometry lamp, DBA dba)
            {
            if (lamp == null)
                throw new ArgumentNullException("lamp");

            if (dba == null)
                throw new ArgumentNullException("dba");
            
            // The lamp must have exactly two top nodes, so a lamp used under more than one
            // structure is rejected before any lookup.
            List<Node> parents = dba.GetTopNodes(lamp.ID, false);
            if (parents.Count != 2)
                throw new InvalidDataException("Lamp object for absolute photometries must not be re-used.");

            // When parents[0] is not a combination, parents[1] is taken without checking, so the
            // next test covers that case.
            Node geometryParent = parents[0].Type == NodeTypes.GeometricCombination ? parents[0] : parents[1];
            if (geometryParent.Type != NodeTypes.GeometricCombination)
                throw new InvalidDataException(
                    "Malformed equipment structure found: No parent geometric combination for equipment found.");

            List<Node> geometries = dba.GetSubNodes(geometryParent.Id, false);
            if (geometries.Count != 2)
                throw new InvalidDataException(
                    "Malformed equipment structure found: Insufficient geometry count in equipment structure.");

            // With exactly two geometries, the equipment is the sibling of the lamp; for example,
            // ids 7 and 12 with lamp ID 12 give equipmentId 7.
            int equipmentId = geometries[0].Id == lamp.ID ? geometries[1].Id : geometries[0].Id;

            Equipment equipment = dba.GetEquipmentGeometry(equipmentId, 0, false);

            return equipment.TotalLoad;
            }


        private void AddGroupEntryLampId(Group group, ProductParts part, SearchCategories searchCategory,
            IEnumerable<int> langIds,
            int articleId, int lampId, ref List<SearchTableEntry> entries)
            {
            // Only SwitchingFeature adds entries; any other category leaves the list unchanged,
            // and no duplicate check is made here.
            switch (searchCategory)
                {
                case SearchCategories.SwitchingFeature:
                     foreach (int langId in langIds)
                        {
                        SearchTableEntry entry = new SearchTableEntry(articleId, langId, part, searchCategory,
                                                                      lampId,
                                                                      group.ID);
                        entries.Add(entry);
                        }
                     break;
                }
            }

        private void AddGroupEntry(Group group, ProductParts part, SearchCategories searchCategory,
            IEnumerable<int> langIds,
            int articleId, ref List<SearchTableEntry> entries)
            {
            foreach (int langId in langIds)
                {
                SearchTableEntry entry = new SearchTableEntry(articleId, langId, part, searchCategory);
                entry.ParentId = group.ID;
                // Categories not listed below, and a null Picture1, Picture2 or Description, leave
                // the entry without a value.
                switch (searchCategory)
                    {
                    case SearchCategories.ShortDescription:
                        entry.Value = group.GetName(langId);
                        break;
                    case SearchCategories.ArticleId:
                        entry.Value = group.ID;
                        break;
                    case SearchCategories.ProductPhotoNr:
                        if (group.Picture1 != null)
                            entry.Value = group.Picture1.ID;
                        break;
                    case SearchCategories.TechnicalDrawingNr:
                        if (group.Picture2 != null)
                            entry.Value = group.Picture2.ID;
                        break;
                    case SearchCategories.LongtextTextblockNr:
                        if (group.Description != null)
                            entry.Value = group.Description.ID;
                        break;
                    case SearchCategories.LineNumberOfFamilyMember:
                        entry.Value = (double)group.SortNo;
                        break;
                    }
                // An entry with no value is dropped, and Contains keeps an equal entry from being
                // added twice when the method is called again.
                if (!entry.IsNullOrEmpty && !entries.Contains(entry))
                    entries.Add(entry);
                }
            }
        }
    }
