/*
 * Builds search-table rows for one article and writes them to the links database. Each requested
 * pair of product part and search category is turned into SearchTableEntry objects, usually one
 * per language id, from the article, its data items and light emitting objects, lamps, equipments,
 * groups or regions. All entries are collected first and then inserted one by one through the open
 * OLE connection, skipping empty ones. A failing pair or insert is logged through AddErrorToList
 * and the loop goes on. Pairs no branch handles go into _unimplementedCombinations, and lamp
 * geometries are kept in _lampCache, which outlives this call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Dial.Data.OleDatabases;
using Dial.Infrastructure.Logging;
using PhotometrySuite.Core;
using SearchTableWorksEnums;
using Structure;
using StructureEnums;
using Equipment = Structure.Equipment;
using DataItem = Structure.DataItem;
using Article = Structure.Article;
using DBA = Structure.DBA;
using Node = Structure.Node;
using Transformer = Structure.Transformer;
using SearchTableWorks.StructureReaders;

namespace SearchTableWorks
{
    /// <summary>
    /// Provides methods for interaction with the search object list and tables.
    /// </summary>
    public partial class SearchTableManager : IDisposable
    {
        #region Methods

        /// <summary>
        /// Writes an article in different informations and associations in the search table of the links
        /// database.
        /// </summary>
        /// <param name="art">The article.</param>
        /// <param name="langIds">The ids of all languages that should be searched.</param>
        /// <param name="infosToUse">The information combinations which should be searched.</param>
        /// <param name="nagMode">if set to <c>true</c> no Log Instance will be written. </param>
        private NonQueryResult WriteArticleInSearchTable(Article art, IEnumerable<int> langIds,
                                                         IEnumerable<KeyValuePair<ProductParts, SearchCategories>> infosToUse, bool nagMode, DBA structDba)
        {
            // The argument checks run before the outer try block. A null langIds or infosToUse
            // therefore reaches the caller as ArgumentNullException instead of becoming an Error
            // result. The article and structDba are not checked. A null article fails when its id
            // is read inside the outer try, so the method returns Error. A null structDba only
            // fails inside the branches that use it, and those failures are logged per
            // combination.
            if (langIds == null)
            {
                throw new ArgumentNullException("langIds");
            }

            // An empty infosToUse is valid. The combination loop then runs zero times, entryList
            // stays empty, no insert is executed, and with an open connection the method still
            // returns Ok.
            if (infosToUse == null)
            {
                throw new ArgumentNullException("infosToUse");
            }

            // NotExecuted is returned only when the connection is not open. Every path through the
            // open-connection block ends by setting Ok, or reaches the outer catch and sets Error.
            var returnValue = NonQueryResult.NotExecuted;

            // This outer try catches whatever the per-combination and per-insert handlers let
            // through, such as a failure reading the connection state or the article id. It maps
            // that to Error without logging, so such failures leave no entry in the error list.
            try
            {
                // Only the Open state counts. A closed, connecting or broken connection skips all
                // work, and the article is not read at all, so even a null article returns
                // NotExecuted here.
                if (_oleDatabaseAccess.State == ConnectionState.Open)
                {
                    // objId is the first argument of every SearchTableEntry built below. It is
                    // also the last argument whenever the value belongs to the article itself
                    // rather than to a sub-object such as a mounting, surface, geometry, design
                    // category or region.
                    var objId = art.ID;
                    // One list gathers the entries of every combination for this article. Nothing
                    // is written until all combinations are processed, so entries a branch added
                    // before it threw are still inserted afterwards.
                    var entryList = new List<SearchTableEntry>();
                    // value is shared by all branches and reused across iterations. Each branch
                    // assigns it before building entries from it, so a value from one category is
                    // not carried into another. It is typed object, so strings and boxed numbers
                    // both pass through it.
                    object value;

                    // Each pair combines a product part, which selects the outer switch branch,
                    // with a search category, which most parts use in an inner switch. langIds is
                    // enumerated again in almost every branch. A lazily computed sequence is
                    // therefore re-evaluated many times per article.
                    foreach (var info in infosToUse)
                    {
                        // The flag starts true. It is cleared only by a default branch, or
                        // overwritten by an equipment reader's return value. An exception leaves
                        // it unchanged, so a combination that fails is logged as an error but is
                        // not recorded as unimplemented.
                        var combinationDone = true;

                        // This try isolates one combination. An exception from any branch is
                        // logged with language id -1 and the loop moves on to the next pair.
                        // Entries the branch added before the exception stay in entryList and are
                        // inserted later.
                        try
                        {
                            // Comparisons are done via nested switch statements.
                            // - Top level is Product Part
                            // - Second level is Category
                            // Method is passed the Entry lists to add to, combination, languages and article to add
                            // to ensure users can get to the objectId results
                            switch (info.Key)
                            {
                                // Article part. Values come from the article object, from its
                                // language-dependent records, infos and mountings, or from helper
                                // lookups keyed by objId. Most categories add one entry per
                                // language id, with objId as both the owning and the linked
                                // object.
                                case ProductParts.Article:
                                    switch (info.Value)
                                    {
                                        // Each language id gets its own entry carrying the name
                                        // GetName returns for that language. No deduplication is
                                        // done, so a duplicate language id in langIds gives
                                        // duplicate entries.
                                        case SearchCategories.ArtName:

                                            // The loop runs once per language id in the order
                                            // langIds yields them. This order carries through to
                                            // entryList and to the insert order.
                                            foreach (var langId in langIds)
                                            {
                                                value = art.GetName(langId);
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // Same shape as the name case, but the value is the
                                        // article number for each language. Two languages with the
                                        // same number still produce two separate entries that
                                        // differ only in language id.
                                        case SearchCategories.ArtNo:
                                            foreach (var langId in langIds)
                                            {
                                                value = art.GetNumber(langId);
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // The picture id does not depend on language, so it is
                                        // computed once before the loop. An article without a
                                        // picture gets -1, and that same value is written for
                                        // every language.
                                        case SearchCategories.ArtPicID:
                                            value = art.Picture != null ? art.Picture.ID : -1;
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value,
                                                                                 value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // The extended name category stores the article
                                        // description, read once per language id, one entry each.
                                        case SearchCategories.ArtNameExt:
                                            foreach (var langId in langIds)
                                            {
                                                value = art.GetDescription(langId);
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // Only the first language-dependent record with
                                        // information type id 2 is used, because the inner break
                                        // leaves the record loop after writing it. The stored
                                        // value is that record's ID, not its text, repeated for
                                        // each language. When no record matches, nothing is
                                        // written and the pair still counts as handled.
                                        case SearchCategories.DLDDefinedInformation:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                // Records are checked in the order art.LangDepInfos
                                                // returns them. That order decides which record wins
                                                // when several have type id 2.
                                                if (languageDependentInformation.InformationTypeID == 2)
                                                {
                                                    value = languageDependentInformation.ID;
                                                    foreach (var langId in langIds)
                                                    {
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // The advertisement text is read per language id, one
                                        // entry each, linked to the article itself.
                                        case SearchCategories.AdvText:
                                            foreach (var langId in langIds)
                                            {
                                                value = art.GetAdvertisementText(langId);
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // For each language, the main mounting adds one entry if
                                        // it exists, and each optional mounting adds one more.
                                        // Every entry is linked to that mounting's ID instead of
                                        // the article. Example: a main mounting, two optional
                                        // mountings and two languages give 2 × (1 + 2) = 6
                                        // entries.
                                        case SearchCategories.MounId:
                                            foreach (var langId in langIds)
                                            {
                                                if (art.MountingNode != null)
                                                {
                                                    // GetValueFromMountingNode receives the language id
                                                    // and structDba, so the value is resolved separately
                                                    // for each language. It is called again for every
                                                    // language even when the mounting is the same.
                                                    value = GetValueFromMountingNode(art.MountingNode, langId, structDba);
                                                    var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, art.MountingNode.ID);
                                                    entryList.Add(entry);
                                                }

                                                // The optional mountings are checked independently
                                                // of the main one. An article with no main mounting
                                                // but some optional mountings still gets entries,
                                                // and an article with neither gets none.
                                                if (art.MountingOptionalsNode != null)
                                                {
                                                    foreach (var mountingOption in art.MountingOptionalsNode.Mountings)
                                                    {
                                                        value = GetValueFromMountingNode(mountingOption, langId, structDba);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, mountingOption.ID);
                                                        entryList.Add(entry);
                                                    }
                                                }
                                            }
                                            break;
                                        // This uses the same traversal as MounId. The value is the
                                        // mounting's MountingType property taken directly, with no
                                        // structDba lookup, so it is the same for every language
                                        // and only the language id differs.
                                        case SearchCategories.MountingType:
                                            foreach (var langId in langIds)
                                            {
                                                if (art.MountingNode != null)
                                                {
                                                    value = art.MountingNode.MountingType;
                                                    var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, art.MountingNode.ID);
                                                    entryList.Add(entry);
                                                }

                                                if (art.MountingOptionalsNode != null)
                                                {
                                                    foreach (var mountingOption in art.MountingOptionalsNode.Mountings)
                                                    {
                                                        value = mountingOption.MountingType;
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, mountingOption.ID);
                                                        entryList.Add(entry);
                                                    }
                                                }
                                            }
                                            break;
                                        // Design categories are filtered by NodeSubType, and this
                                        // category takes subtype 19. Each matching design category
                                        // adds an entry per language id. The entry holds its name
                                        // converted to a string, its DxID passed by name, and its
                                        // own ID as the linked object.
                                        case SearchCategories.CategoryAddApplTextL1:
                                            foreach (var dc in art.DesignCategories)
                                            {
                                                if (dc.NodeSubType == 19)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        // The name is looked up per language. The ToString
                                                        // call below needs a non-null name; a null one
                                                        // throws and ends this combination through the catch
                                                        // further down.
                                                        value = dc.GetName(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value.ToString(), dxID: dc.DxID, artObjId: dc.ID);
                                                        // Contains uses SearchTableEntry's equality. Any
                                                        // entry equal to one already collected, from this or
                                                        // an earlier combination, is skipped, so overlapping
                                                        // design categories are not written twice.
                                                        if (!entryList.Contains(entry))
                                                        {
                                                            entryList.Add(entry);
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        // Subtype 20 is handled exactly like subtype 19 above:
                                        // name per language, DxID and the design category's own
                                        // ID, deduplicated against entryList.
                                        case SearchCategories.CategoryAddApplTextL2:
                                            foreach (var dc in art.DesignCategories)
                                            {
                                                if (dc.NodeSubType == 20)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = dc.GetName(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value.ToString(), dxID: dc.DxID, artObjId: dc.ID);
                                                        if (!entryList.Contains(entry))
                                                        {
                                                            entryList.Add(entry);
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        // Subtype 21 uses the same name, DxID and ID pattern with
                                        // deduplication.
                                        case SearchCategories.CategoryAddApplTextL3:
                                            foreach (var dc in art.DesignCategories)
                                            {
                                                if (dc.NodeSubType == 21)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = dc.GetName(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value.ToString(), dxID: dc.DxID, artObjId: dc.ID);
                                                        if (!entryList.Contains(entry))
                                                        {
                                                            entryList.Add(entry);
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        // Subtype 23 uses the same pattern. The subtype numbers do
                                        // not follow the category order, since 22 is not used in
                                        // this switch, so always check the literal when editing.
                                        case SearchCategories.CategoryImplementationL1:
                                            foreach (var dc in art.DesignCategories)
                                            {
                                                if (dc.NodeSubType == 23)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = dc.GetName(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value.ToString(), dxID: dc.DxID, artObjId: dc.ID);
                                                        if (!entryList.Contains(entry))
                                                        {
                                                            entryList.Add(entry);
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        // Subtype 25 uses the same pattern, deduplicated against
                                        // all entries collected so far.
                                        case SearchCategories.CategoryImplementationL2:
                                            foreach (var dc in art.DesignCategories)
                                            {
                                                if (dc.NodeSubType == 25)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = dc.GetName(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value.ToString(), dxID: dc.DxID, artObjId: dc.ID);
                                                        if (!entryList.Contains(entry))
                                                        {
                                                            entryList.Add(entry);
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        // Subtype 26 uses the same pattern as the other
                                        // design-category cases.
                                        case SearchCategories.CategoryStyleL1:
                                            foreach (var dc in art.DesignCategories)
                                            {
                                                if (dc.NodeSubType == 26)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = dc.GetName(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value.ToString(), dxID: dc.DxID, artObjId: dc.ID);
                                                        if (!entryList.Contains(entry))
                                                        {
                                                            entryList.Add(entry);
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        // Subtype 24 belongs to this category even though it
                                        // appears after 25 and 26 in the switch. The number, not
                                        // the position, decides which design categories match.
                                        case SearchCategories.CategoryFormCollumn:
                                            foreach (var dc in art.DesignCategories)
                                            {
                                                if (dc.NodeSubType == 24)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = dc.GetName(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value.ToString(), dxID: dc.DxID, artObjId: dc.ID);
                                                        if (!entryList.Contains(entry))
                                                        {
                                                            entryList.Add(entry);
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        // From here on, many categories read one
                                        // language-dependent record chosen by information type id,
                                        // and the record must also have DialDefined equal to 1.
                                        // Only the first match is used, because the inner break
                                        // leaves the record loop, and its content is read per
                                        // language. This category uses type id 12.
                                        case SearchCategories.CategoryLifetime:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 12 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        // GetContent is called with only the language id, so
                                                        // each language gets that record's content for
                                                        // itself. Languages are not filtered, and an empty
                                                        // content is left for the insert loop's
                                                        // IsNullOrEmpty check.
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 13 with DialDefined 1, first match only. When
                                        // nothing matches, no entries are written and the flag
                                        // stays true, so the pair is not reported as
                                        // unimplemented.
                                        case SearchCategories.CategoryLightdistribution:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 13 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }

                                            break;
                                        // Type id 14 with DialDefined 1, first match only, content
                                        // per language.
                                        case SearchCategories.CategoryBeamangle:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 14 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 15 with DialDefined 1. Same first-match rule and
                                        // per-language content.
                                        case SearchCategories.CategoryMainHorAngleText:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 15 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 16 with DialDefined 1. A record with this type
                                        // but another DialDefined value is ignored.
                                        case SearchCategories.CategoryColorTemperature:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 16 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 17 with DialDefined 1, first match only.
                                        case SearchCategories.CategoryColorRenderingIndex:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 17 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 18 with DialDefined 1, first match only, one
                                        // entry per language linked to the article.
                                        case SearchCategories.CategoryFlickerBehaviorUpto3:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 18 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 19 with DialDefined 1, using the same pattern.
                                        case SearchCategories.CategoryStroboscopicEffectUpto3:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 19 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 20 with DialDefined 1, using the same pattern.
                                        case SearchCategories.CategoryBeamangleUpto3:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 20 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 21 with DialDefined 1, using the same pattern.
                                        case SearchCategories.CategoryButtonsUpto6:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 21 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 26 with DialDefined 1. The type ids jump from 21
                                        // to 26 here; the ids in between are used by other
                                        // branches or not at all.
                                        case SearchCategories.CategoryBeamangleNumberUpto3:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 26 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 27 with DialDefined 1, first match only.
                                        case SearchCategories.CategoryLightcolour:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 27 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 28 with DialDefined 1. Type ids 28 to 33 feed
                                        // the six numbered categories in sequence.
                                        case SearchCategories.CategoryFlickerBehavior1:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 28 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 29 with DialDefined 1, first match only.
                                        case SearchCategories.CategoryFlickerBehavior2:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 29 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 30 with DialDefined 1, first match only.
                                        case SearchCategories.CategoryFlickerBehavior3:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 30 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 31 with DialDefined 1, first match only.
                                        case SearchCategories.CategoryFlickerBehavior4:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 31 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 32 with DialDefined 1, first match only.
                                        case SearchCategories.CategoryFlickerBehavior5:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 32 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 33 with DialDefined 1, first match only.
                                        case SearchCategories.CategoryFlickerBehavior6:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 33 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;

                                        // Type id 34 with DialDefined 1. Type ids 34 and 35 cover
                                        // the first two numbered categories of this family; the
                                        // later ones switch to type 36 with a TypeName filter.
                                        case SearchCategories.CategoryStroboscopicEffect1:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 34 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 35 with DialDefined 1, first match only.
                                        case SearchCategories.CategoryStroboscopicEffect2:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 35 &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type id 36 is shared by several categories, which are
                                        // told apart by TypeName. This one needs type 36, the
                                        // TypeName "text21" and DialDefined 1. String == is an
                                        // ordinal, case-sensitive comparison, so "Text21" does not
                                        // match.
                                        case SearchCategories.CategoryStroboscopicEffect3:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 36 &&
                                                    languageDependentInformation.TypeName == "text21" &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type 36 with TypeName "text22" and DialDefined 1, first
                                        // match only.
                                        case SearchCategories.CategoryStroboscopicEffect4:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 36 &&
                                                    languageDependentInformation.TypeName == "text22" &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type 36 with TypeName "text23" and DialDefined 1, first
                                        // match only.
                                        case SearchCategories.CategoryStroboscopicEffect5:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 36 &&
                                                    languageDependentInformation.TypeName == "text23" &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type 36 with TypeName "text24" and DialDefined 1, first
                                        // match only.
                                        case SearchCategories.CategoryStroboscopicEffect6:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 36 &&
                                                    languageDependentInformation.TypeName == "text24" &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;

                                        // Type 36 with TypeName "text25" and DialDefined 1. The
                                        // same TypeName family continues here under another
                                        // category name.
                                        case SearchCategories.CategoryBeamangle1:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 36 &&
                                                    languageDependentInformation.TypeName == "text25" &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type 36 with TypeName "text26" and DialDefined 1, first
                                        // match only.
                                        case SearchCategories.CategoryBeamangle2:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 36 &&
                                                    languageDependentInformation.TypeName == "text26" &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type 36 with TypeName "text27" and DialDefined 1, first
                                        // match only.
                                        case SearchCategories.CategoryBeamangle3:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 36 &&
                                                    languageDependentInformation.TypeName == "text27" &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type 36 with TypeName "text28" and DialDefined 1, first
                                        // match only.
                                        case SearchCategories.CategoryBeamangle4:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 36 &&
                                                    languageDependentInformation.TypeName == "text28" &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type 36 with TypeName "text29" and DialDefined 1, first
                                        // match only.
                                        case SearchCategories.CategoryBeamangle5:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 36 &&
                                                    languageDependentInformation.TypeName == "text29" &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // Type 36 with TypeName "text30" and DialDefined 1, first
                                        // match only.
                                        case SearchCategories.CategoryBeamangle6:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 36 &&
                                                    languageDependentInformation.TypeName == "text30" &&
                                                    languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;

                                        // Unlike the cases above, this one takes every DialDefined
                                        // record whose TypeName contains "text", with no
                                        // information type check and no break. One pair can
                                        // therefore produce entries under several category names,
                                        // for example the same records the "text21" to "text30"
                                        // cases read one at a time.
                                        case SearchCategories.CategoryFlickerBehaviorUpto8:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.DialDefined == 1 &&
                                                    languageDependentInformation.TypeName.Contains("text"))
                                                {
                                                    // The number is what remains after every occurrence
                                                    // of "text" is removed from TypeName. For example,
                                                    // "text25" gives 25. A remainder that is not an
                                                    // integer makes Convert.ToInt32 throw, which ends
                                                    // this whole combination through the catch below,
                                                    // keeping the entries already added.
                                                    int no = Convert.ToInt32(languageDependentInformation.TypeName.Replace("text", string.Empty));
                                                    // Only numbers above 20 are written. "text21"
                                                    // qualifies, while "text20" and "text5" are skipped
                                                    // silently.
                                                    if (no > 20)
                                                    {
                                                        foreach (var langId in langIds)
                                                        {
                                                            // GetContent is called here with a second argument
                                                            // of true, unlike the single-argument calls in the
                                                            // other language-dependent cases.
                                                            value = languageDependentInformation.GetContent(langId, true);
                                                            // The category column is a computed string instead
                                                            // of info.Value. "text25" yields "AdditionalText25",
                                                            // so the stored category name comes from the record,
                                                            // not from the requested SearchCategories value.
                                                            string fieldname = string.Format("AdditionalText{0}", no);
                                                            // This constructor overload takes the field name
                                                            // string in place of a SearchCategories value; the
                                                            // part and the other arguments are the same as
                                                            // elsewhere.
                                                            var entry = new SearchTableEntry(objId, langId, info.Key, fieldname, value, objId);
                                                            entryList.Add(entry);
                                                        }
                                                    }
                                                }
                                            }
                                            break;

                                        // Link categories start each entry with value -1.
                                        // AddBasicAdditionalFileIdToEntry then looks at the
                                        // article under the key "Pic1", and the entry is kept only
                                        // when that call returns true. The entry is passed by ref,
                                        // so the helper may change or replace it before it is
                                        // added.
                                        case SearchCategories.ArtPic1Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                // The helper is called once per language, each time
                                                // with a freshly built entry. Whether a language
                                                // gets an entry is up to the helper's result for
                                                // that call.
                                                if (AddBasicAdditionalFileIdToEntry(art, "Pic1", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Same as the Pic1 case, using the key "Pic2".
                                        case SearchCategories.ArtPic2Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "Pic2", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Same as the Pic1 case, using the key "Pic3".
                                        case SearchCategories.ArtPic3Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "Pic3", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Same as the Pic1 case, using the key "Pic4".
                                        case SearchCategories.ArtPic4Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "Pic4", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Same as the Pic1 case, using the key "Pic5".
                                        case SearchCategories.ArtPic5Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "Pic5", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Same as the Pic1 case, using the key "Pic6".
                                        case SearchCategories.ArtPic6Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "Pic6", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Same as the Pic1 case, using the key "Pic7".
                                        case SearchCategories.ArtPic7Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "Pic7", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Same as the Pic1 case, using the key "Pic8".
                                        case SearchCategories.ArtPic8Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "Pic8", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Same as the Pic1 case, using the key "Pic9".
                                        case SearchCategories.ArtPic9Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "Pic9", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Same as the Pic1 case, using the key "Pic10".
                                        case SearchCategories.ArtPic10Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "Pic10", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // PDF links follow the picture-link pattern, with keys
                                        // "PDF1" to "PDF10" passed to the same helper.
                                        case SearchCategories.ArtPDF1Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "PDF1", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "PDF2", kept only when the helper returns true.
                                        case SearchCategories.ArtPDF2Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "PDF2", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "PDF3", kept only when the helper returns true.
                                        case SearchCategories.ArtPDF3Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "PDF3", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "PDF4", kept only when the helper returns true.
                                        case SearchCategories.ArtPDF4Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "PDF4", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "PDF5", kept only when the helper returns true.
                                        case SearchCategories.ArtPDF5Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "PDF5", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "PDF6", kept only when the helper returns true.
                                        case SearchCategories.ArtPDF6Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "PDF6", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "PDF7", kept only when the helper returns true.
                                        case SearchCategories.ArtPDF7Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "PDF7", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "PDF8", kept only when the helper returns true.
                                        case SearchCategories.ArtPDF8Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "PDF8", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "PDF9", kept only when the helper returns true.
                                        case SearchCategories.ArtPDF9Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "PDF9", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "PDF10", kept only when the helper returns true.
                                        case SearchCategories.ArtPDF10Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "PDF10", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // File links use keys spelled "File1" to "File10", in
                                        // mixed case, although the category names use FILE. Keep
                                        // the key spelling as it is when adding new ones.
                                        case SearchCategories.ArtFILE1Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "File1", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "File2", kept only when the helper returns true.
                                        case SearchCategories.ArtFILE2Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "File2", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "File3", kept only when the helper returns true.
                                        case SearchCategories.ArtFILE3Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "File3", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "File4", kept only when the helper returns true.
                                        case SearchCategories.ArtFILE4Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "File4", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "File5", kept only when the helper returns true.
                                        case SearchCategories.ArtFILE5Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "File5", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "File6", kept only when the helper returns true.
                                        case SearchCategories.ArtFILE6Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "File6", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "File7", kept only when the helper returns true.
                                        case SearchCategories.ArtFILE7Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "File7", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "File8", kept only when the helper returns true.
                                        case SearchCategories.ArtFILE8Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "File8", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "File9", kept only when the helper returns true.
                                        case SearchCategories.ArtFILE9Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "File9", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Key "File10", kept only when the helper returns true.
                                        case SearchCategories.ArtFILE10Link:
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, -1, objId);
                                                if (AddBasicAdditionalFileIdToEntry(art, "File10", ref entry))
                                                {
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // The value is read with GetInfoNumericContent for the
                                        // given info type. The call sits inside the language loop,
                                        // so it runs once per language even though its arguments
                                        // do not depend on the language.
                                        case SearchCategories.CategoryFlickerBehaviorUpto1:
                                            foreach (var langId in langIds)
                                            {
                                                value = GetInfoNumericContent(art, InfoTypes.TempLightFlickeringers);
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }

                                            break;
                                        // GetNumericLumSearchInfo returns a number for this
                                        // article under a fixed key string. It is called once
                                        // before the loop, and the same number goes into every
                                        // language's entry.
                                        case SearchCategories.CategoryStroboscopicEffectUpto1:
                                            value = GetNumericLumSearchInfo(objId, "4ff360bf30b2442ea7046b50ac672eb3");
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;

                                        // Same pattern with a different fixed key: one lookup,
                                        // then one entry per language.
                                        case SearchCategories.CategoryFlickerBehavior7:
                                            value = GetNumericLumSearchInfo(objId, "f541a542d25944b695e494d970e1c7d9");
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // Same pattern with a different fixed key: one lookup,
                                        // then one entry per language.
                                        case SearchCategories.CategoryStroboscopicEffect7:
                                            value = GetNumericLumSearchInfo(objId, "3e76e2c678d54090ad506d147a37df5e");
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // Same pattern with a different fixed key: one lookup,
                                        // then one entry per language.
                                        case SearchCategories.CategoryFlickerBehavior8:
                                            value = GetNumericLumSearchInfo(objId, "9225018f1d1c4fe5a352ab044ac238b4");
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // Same pattern with a different fixed key: one lookup,
                                        // then one entry per language.
                                        case SearchCategories.CategoryStroboscopicEffect8:
                                            value = GetNumericLumSearchInfo(objId, "dd7908ca5f714df3b04c6162d0763493");
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // Same pattern with a different fixed key: one lookup,
                                        // then one entry per language.
                                        case SearchCategories.CategoryFlickerBehavior9:
                                            value = GetNumericLumSearchInfo(objId, "bfcd2378611740b2a7de12a959a7ca12");
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // The list is declared here, but C# scopes it to the whole
                                        // switch block, so the LampId and photometry cases below
                                        // reuse the same variable. Each case reassigns it before
                                        // reading it.
                                        case SearchCategories.LeoID:
                                            List<DataItem> dataItems;
                                            try
                                            {
                                                // A failing GetDataItems is swallowed and treated as
                                                // an empty list. The category then produces no
                                                // entries and no error is logged.
                                                dataItems = ULDEngine.GetDataItems(art);
                                            }
                                            catch (Exception)
                                            {
                                                //Just return data items list
                                                dataItems = new List<DataItem>();
                                            }
                                            foreach (var dataItem in dataItems)
                                            {
                                                // Exactly one data item with no light emitting
                                                // objects is treated as an error. The exception is
                                                // caught by the combination handler and logged. With
                                                // two or more data items, empty ones are skipped
                                                // without any error.
                                                if (dataItems.Count == 1 && dataItem.LEOList.Count == 0)
                                                {
                                                    throw new Exception("No light emitting surface found.");
                                                }

                                                // Light emitting objects are visited in order of
                                                // their surface's Emergency value. OrderBy is
                                                // stable, so objects with equal values keep their
                                                // list order. This order decides the order of
                                                // entries in entryList and therefore the insert
                                                // order.
                                                foreach (
                                                    var leo in
                                                        dataItem.LEOList.OrderBy(leo => leo.LightEmittingSurface.Emergency))
                                                {
                                                    // WriteLdcEntry receives langIds and entryList and
                                                    // appends the entries for this object itself. The
                                                    // language expansion for this category happens
                                                    // inside that call.
                                                    WriteLdcEntry(leo, objId, langIds, info.Key, info.Value, entryList);
                                                }
                                            }
                                            break;
                                        // LampId uses the same data-item loading and the same
                                        // single-empty-item check as LeoID, and the same Emergency
                                        // ordering.
                                        case SearchCategories.LampId:
                                            try
                                            {
                                                dataItems = ULDEngine.GetDataItems(art);
                                            }
                                            catch (Exception)
                                            {
                                                //Just return data items list
                                                dataItems = new List<DataItem>();
                                            }
                                            foreach (var dataItem in dataItems)
                                            {
                                                if (dataItems.Count == 1 && dataItem.LEOList.Count == 0)
                                                {
                                                    throw new Exception("No light emitting surface found.");
                                                }

                                                foreach (
                                                    var leo in
                                                        dataItem.LEOList.OrderBy(leo => leo.LightEmittingSurface.Emergency))
                                                {
                                                    // An object contributes only when its surface has a
                                                    // socket and the socket content is not the literal
                                                    // "---". Equals is an ordinal comparison here. A
                                                    // null Content would throw and end the combination.
                                                    if (leo.LightEmittingSurface.Socket != null && (!leo.LightEmittingSurface.Socket.Content.Equals("---")))
                                                    {
                                                        value = leo.LightEmittingSurface.Socket.Content;
                                                        foreach (var langId in langIds)
                                                        {
                                                            // The linked object is the light emitting surface's
                                                            // ID. Entries from different surfaces therefore stay
                                                            // distinguishable even when their socket text is the
                                                            // same.
                                                            var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, leo.LightEmittingSurface.ID);

                                                            // Entries equal under SearchTableEntry's equality
                                                            // are added once, so repeated sockets with identical
                                                            // entries do not produce repeated rows.
                                                            if (
                                                                !entryList.Contains(
                                                                    entry))
                                                            {
                                                                entryList.Add(entry);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            break;
                                        // Data items are loaded and checked as in LeoID. The value
                                        // is the luminous distribution text resolved for each
                                        // language from the surface's LumDistType through
                                        // structDba, and it is linked to the surface ID and
                                        // deduplicated.
                                        case SearchCategories.CategoryPhotometryLumDist:
                                            try
                                            {
                                                dataItems = ULDEngine.GetDataItems(art);
                                            }
                                            catch (Exception)
                                            {
                                                //Just return data items list
                                                dataItems = new List<DataItem>();
                                            }
                                            foreach (var dataItem in dataItems)
                                            {
                                                if (dataItems.Count == 1 && dataItem.LEOList.Count == 0)
                                                {
                                                    throw new Exception("No light emitting surface found.");
                                                }

                                                foreach (
                                                    var leo in
                                                        dataItem.LEOList.OrderBy(leo => leo.LightEmittingSurface.Emergency))
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        // The lookup runs once per object and language, so n
                                                        // objects and m languages mean n × m calls to
                                                        // GetLumDistFromId.
                                                        value = GetLumDistFromId(
                                                            leo.LightEmittingSurface.LumDistType,
                                                            langId, structDba);

                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value,
                                                                                         value,
                                                                                         leo.LightEmittingSurface.ID);
                                                        if (!entryList.Contains(entry))
                                                        {
                                                            entryList.Add(entry);
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        case SearchCategories.CategoryTranslatedLightsourceDescription:
                                            // GetArticleLightSourceNames builds complete entries
                                            // from the article and the language ids. This branch
                                            // only appends them, so their ids and categories are
                                            // whatever that method sets.
                                            List<SearchTableEntry> calculatedEntryList = GetArticleLightSourceNames(art, langIds);
                                            // A null result adds nothing and is not treated as a
                                            // failure. The pair still counts as handled.
                                            if (calculatedEntryList != null) { entryList.AddRange(calculatedEntryList); }
                                            break;
                                        // The product type id is cast to double before storing and
                                        // is the same for every language.
                                        case SearchCategories.CategoryProductTypeID:
                                            value = (double)art.ProductTypeID;
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;

                                        // Product type names are looked up per language id.
                                        // Languages whose name is null-free but empty are skipped,
                                        // so this category can have fewer entries than there are
                                        // languages.
                                        case SearchCategories.ProductTypeName:
                                            foreach (var langId in langIds)
                                            {
                                                value = GetLazyProductTypeNames(art.ProductTypeID, langId);
                                                // value.ToString() needs a non-null lookup result. A
                                                // null one throws here and ends the combination
                                                // through the catch.
                                                if (!string.IsNullOrEmpty(value.ToString()))
                                                {
                                                    var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Lamps are counted over all light emitting objects.
                                        // GetDataItems is not wrapped here, so its failure ends
                                        // the combination and is logged, unlike the LeoID family,
                                        // which swallows it.
                                        case SearchCategories.AmountOfLamps:
                                            var dataItemList = ULDEngine.GetDataItems(art);
                                            double noOfLamps = 0;
                                            foreach (var dataItem in dataItemList)
                                            {
                                                foreach (var leo in dataItem.LEOList)
                                                {
                                                    // A fixed lamp assignment wins. Otherwise the first
                                                    // optional lamp data after sorting is used, and
                                                    // objects with neither add nothing. Example: one
                                                    // object with fixed equipment of 2 lamps and one
                                                    // whose first sorted optional has 3 lamps give 5.
                                                    if (leo.LampData != null)
                                                    {
                                                        noOfLamps += leo.LampData.Equip.NoLamps;
                                                    }
                                                    else if ((leo.LampDataOptionals != null) && (leo.LampDataOptionals.Count > 0))
                                                    {
                                                        // Sort reorders the LampDataOptionals list in place
                                                        // using LampData's default ordering before its first
                                                        // element is taken. Any later code that reads that
                                                        // list sees the new order.
                                                        leo.LampDataOptionals.Sort();
                                                        noOfLamps += leo.LampDataOptionals[0].Equip.NoLamps;
                                                    }
                                                }
                                            }

                                            // The count is written once per language, even when it
                                            // is 0 because no lamp data was found.
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, noOfLamps, objId);
                                                entryList.Add(entry);
                                            }
                                            break;

                                        // Light emitting objects are counted over every data item.
                                        // For example, data items with 2 and 1 objects give 3.
                                        // GetDataItems is called directly, so its failure ends the
                                        // combination.
                                        case SearchCategories.CategoryNumberOfLightEmittingSurface:
                                            double LEOQty = 0;
                                            foreach (DataItem item in ULDEngine.GetDataItems(art))
                                            {
                                                LEOQty += item.LEOList.Count;
                                            }

                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, LEOQty, objId);
                                                entryList.Add(entry);
                                            }
                                            break;

                                        // The EAN is taken from the article property as it is and
                                        // repeated for each language.
                                        case SearchCategories.CategoryArticleEan:
                                            value = art.Ean;

                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // Type id 3 with DialDefined 1 from the language-dependent
                                        // records. Only the first match is used, and its content
                                        // is read per language.
                                        case SearchCategories.CategoryInfo3:
                                            foreach (var languageDependentInformation in art.LangDepInfos)
                                            {
                                                if (languageDependentInformation.InformationTypeID == 3 && languageDependentInformation.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = languageDependentInformation.GetContent(langId);
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                    break;
                                                }
                                            }
                                            break;
                                        // PST categories read art.Infos, not the
                                        // language-dependent list. There is no break, so every
                                        // matching info adds entries. Its Content does not depend
                                        // on language, so every language gets the same text. This
                                        // category uses type id 45.
                                        case SearchCategories.CategoryPSTNavigationCode:
                                            foreach (var infotype in art.Infos)
                                            {
                                                if (infotype.InformationTypeID == 45 && infotype.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        // Content is read once per language from the same
                                                        // info, so every entry of one info carries the same
                                                        // value.
                                                        value = infotype.Content;
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                }
                                            }
                                            break;
                                        // Type id 43 with DialDefined 1. Every matching info is
                                        // used, not just the first.
                                        case SearchCategories.CategoryPSTAssortmentManagement:
                                            foreach (var infotype in art.Infos)
                                            {
                                                if (infotype.InformationTypeID == 43 && infotype.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = infotype.Content;
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                }
                                            }
                                            break;
                                        // Type id 44 with DialDefined 1. Every matching info is
                                        // used.
                                        case SearchCategories.CategoryPSTSalesEntity:
                                            foreach (var infotype in art.Infos)
                                            {
                                                if (infotype.InformationTypeID == 44 && infotype.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = infotype.Content;
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                }
                                            }
                                            break;
                                        // Type id 42 with DialDefined 1. Every matching info is
                                        // used.
                                        case SearchCategories.CategoryPSTDistributionCenter:
                                            foreach (var infotype in art.Infos)
                                            {
                                                if (infotype.InformationTypeID == 42 && infotype.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = infotype.Content;
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                }
                                            }
                                            break;
                                        // Type id 25 with DialDefined 1. Every matching info is
                                        // used, with the same content for all languages.
                                        case SearchCategories.CategoryPSTSalesEntityTrading:
                                            foreach (var infotype in art.Infos)
                                            {
                                                if (infotype.InformationTypeID == 25 && infotype.DialDefined == 1)
                                                {
                                                    foreach (var langId in langIds)
                                                    {
                                                        value = infotype.Content;
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                        entryList.Add(entry);
                                                    }
                                                }
                                            }
                                            break;
                                        // Two fixed keys are checked independently. Each key whose
                                        // numeric value is exactly 1 adds, per language, the
                                        // translated attribute text for that key. When both are 1,
                                        // every language gets two entries in this category; when
                                        // neither is, it gets none.
                                        case SearchCategories.CategoryVampireAvailable:
                                            if (GetNumericLumSearchInfo(objId, "3f40cfa7af9f4936b27a40564274b147") == 1)
                                            {
                                                foreach (var langId in langIds)
                                                {
                                                    // The translation is fetched with the same key that
                                                    // passed the numeric check, so the text stored names
                                                    // the attribute that was found set.
                                                    value = GetLumSearchAttributeTranslation("3f40cfa7af9f4936b27a40564274b147", langId);
                                                    var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                    entryList.Add(entry);
                                                }
                                            }
                                            if (GetNumericLumSearchInfo(objId, "5bf21f198ec345fca1f33d50aa4ca686") == 1)
                                            {
                                                foreach (var langId in langIds)
                                                {
                                                    value = GetLumSearchAttributeTranslation("5bf21f198ec345fca1f33d50aa4ca686", langId);
                                                    var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // The number under a fixed key is stored for every
                                        // language, whatever its value. Unlike the case above, 0
                                        // is written too.
                                        case SearchCategories.CategoryColdWarmPhaser:
                                            value = GetNumericLumSearchInfo(objId, "a60bf1254d68400a82312aa2e1ede98e");
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // Same pattern with another fixed key: the number is
                                        // stored unconditionally, once per language.
                                        case SearchCategories.CategoryUGRCoefficient:
                                            value = GetNumericLumSearchInfo(objId, "397a6ef79465444682917d1d46e9e461");
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // Same pattern with another fixed key: the number is
                                        // stored unconditionally, once per language.
                                        case SearchCategories.CategoryLuminaireIsPassiveEmergencyLamp:
                                            value = GetNumericLumSearchInfo(objId, "3f19dad2bda3472ca9aeb6698e1b85ec");
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // Same pattern with another fixed key: the number is
                                        // stored unconditionally, once per language.
                                        case SearchCategories.CategoryProductIsPassiveEmergencyLamp:
                                            value = GetNumericLumSearchInfo(objId, "76bca149646049c7915e700e4ac843d6");
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // This is written only when the main mounting exists and
                                        // its DialuxMountingType is 16. The value is that
                                        // mounting's DefaultDistance. Optional mountings are not
                                        // considered.
                                        case SearchCategories.CategorySurfaceMounting:
                                            if (art.MountingNode != null && art.MountingNode.DialuxMountingType == 16)
                                            {
                                                value = art.MountingNode.DefaultDistance;
                                                foreach (var langId in langIds)
                                                {
                                                    var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                    entryList.Add(entry);
                                                }
                                            }

                                            break;
                                        // GetInfoFromArticle returns the matching info or null.
                                        // With null, no entries are written, and the pair still
                                        // counts as handled rather than unimplemented.
                                        case SearchCategories.CategoryECat:
                                            var ecvalue = GetInfoFromArticle(art, InfoTypes.ECat);
                                            if (ecvalue != null)
                                            {
                                                value = ecvalue.Content;
                                                foreach (var langId in langIds)
                                                {
                                                    var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Same lookup-or-skip pattern with another info type; the
                                        // content is the same for every language.
                                        case SearchCategories.CategoryEFAM:
                                            var efamvalue = GetInfoFromArticle(art, InfoTypes.EFAM);
                                            if (efamvalue != null)
                                            {
                                                value = efamvalue.Content;
                                                foreach (var langId in langIds)
                                                {
                                                    var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Same lookup-or-skip pattern with another info type.
                                        case SearchCategories.CategoryEAN13:
                                            var ean13Value = GetInfoFromArticle(art, InfoTypes.EAN13);
                                            if (ean13Value != null)
                                            {
                                                value = ean13Value.Content;
                                                foreach (var langId in langIds)
                                                {
                                                    var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Same lookup-or-skip pattern with another info type.
                                        case SearchCategories.CategoryNationalRRL:
                                            var nrrlValue = GetInfoFromArticle(art, InfoTypes.NationalRRL);
                                            if (nrrlValue != null)
                                            {
                                                value = nrrlValue.Content;
                                                foreach (var langId in langIds)
                                                {
                                                    var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // The status is cast to double, so it is stored as a
                                        // number, not as its name.
                                        case SearchCategories.Status:
                                            value = (double)art.Status;
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // The last-modified value is stored as its ToString text,
                                        // so the stored format is whatever that type's ToString
                                        // produces at run time.
                                        case SearchCategories.LastModifiedDate:
                                            value = art.LastModified.ToString();
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // This mirrors LeoID with its own list variable, the same
                                        // swallow-on-failure loading, the same single-empty-item
                                        // check and the same Emergency ordering. It calls
                                        // WriteLorEntry, which also receives structDba.
                                        case SearchCategories.LorId:
                                            List<DataItem> dataItemsLOR;
                                            try
                                            {
                                                dataItemsLOR = ULDEngine.GetDataItems(art);
                                            }
                                            catch (Exception)
                                            {
                                                //Just return data items list
                                                dataItemsLOR = new List<DataItem>();
                                            }
                                            foreach (var dataItem in dataItemsLOR)
                                            {
                                                if (dataItemsLOR.Count == 1 && dataItem.LEOList.Count == 0)
                                                {
                                                    throw new Exception("No light emitting surface found.");
                                                }

                                                foreach (
                                                    var leo in
                                                        dataItem.LEOList.OrderBy(leo => leo.LightEmittingSurface.Emergency))
                                                {
                                                    WriteLorEntry(leo, objId, langIds, info.Key, info.Value, entryList, structDba);
                                                }
                                            }
                                            break;
                                        // Both categories store the same figure: the summed flux
                                        // over all light emitting objects, rounded. The list
                                        // variable declared in the LorId case is reused and
                                        // reassigned here.
                                        case SearchCategories.TotalLuminousFlux:
                                        case SearchCategories.CategoryLuminaireFluxCalcBase:
                                            try
                                            {
                                                dataItemsLOR = ULDEngine.GetDataItems(art);
                                            }
                                            catch (Exception)
                                            {
                                                //Just return data items list
                                                dataItemsLOR = new List<DataItem>();
                                            }
                                            double total = 0;
                                            foreach (var dataItem in dataItemsLOR)
                                            {
                                                if (dataItemsLOR.Count == 1 && dataItem.LEOList.Count == 0)
                                                {
                                                    throw new Exception("No light emitting surface found.");
                                                }

                                                foreach (
                                                    var leo in
                                                        dataItem.LEOList.OrderBy(leo => leo.LightEmittingSurface.Emergency))
                                                {
                                                    // Each object's contribution starts at 0 and stays
                                                    // there if it has neither fixed nor optional lamp
                                                    // data.
                                                    double lamptotal = 0;
                                                    if (leo.LampData != null)
                                                    {
                                                        // For a fixed lamp, the contribution is the lamp
                                                        // count times that lamp's flux. For example, 2 ×
                                                        // 1200.25 gives 2400.5.
                                                        lamptotal = leo.LampData.Equip.NoLamps * leo.LampData.Lamp.LampData.Flux;
                                                    }
                                                    else if (leo.LampDataOptionals.Any())
                                                    {
                                                        // Without a fixed lamp, the first optional is the
                                                        // default unless an optional's equipment has
                                                        // IsDefault set; then the first flagged one is used
                                                        // instead.
                                                        LampData defaultLampData = leo.LampDataOptionals.First();
                                                        if (leo.LampDataOptionals.Any(ld => ld.Equip.IsDefault))
                                                        {
                                                            defaultLampData = leo.LampDataOptionals.First(ld => ld.Equip.IsDefault);
                                                        }

                                                        if (defaultLampData != null)
                                                        {
                                                            double flux = defaultLampData.Lamp.LampData.Flux;
                                                            // A StandardLampID above -1 takes the flux from the
                                                            // optional whose lamp ID matches it, while the lamp
                                                            // count still comes from the default. If no optional
                                                            // matches, First throws and the combination is
                                                            // logged as failed.
                                                            if (defaultLampData.Equip.StandardLampID > -1)
                                                            {
                                                                flux =
                                                                    leo.LampDataOptionals.First(
                                                                        la => (la.Lamp.ID == defaultLampData.Equip.StandardLampID)).Lamp.LampData.Flux;
                                                            }
                                                            // The lamp count times the chosen flux gives this
                                                            // object's share. For example, a default with 3
                                                            // lamps and a standard lamp of 500 gives 1500.
                                                            lamptotal = defaultLampData.Equip.NoLamps * flux;
                                                        }
                                                    }
                                                    total += lamptotal;
                                                }
                                            }
                                            // Math.Round without extra arguments rounds halves to
                                            // even. Example: objects giving 2400.5 and 600 total
                                            // 3000.5, which is stored as 3000.
                                            value = Math.Round(total);
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        case SearchCategories.TotalLuminousPowerConsumption:
                                            try
                                            {
                                                dataItemsLOR = ULDEngine.GetDataItems(art);
                                            }
                                            catch (Exception)
                                            {
                                                //Just return data items list
                                                dataItemsLOR = new List<DataItem>();
                                            }
                                            // This uses the same default-lamp selection as the
                                            // flux case but sums each equipment's TotalLoad, and
                                            // the result is not rounded. Example: loads of 36 and
                                            // 12.5 give 48.5.
                                            double totalLoad = 0;
                                            foreach (var dataItem in dataItemsLOR)
                                            {
                                                if (dataItemsLOR.Count == 1 && dataItem.LEOList.Count == 0)
                                                {
                                                    throw new Exception("No light emitting surface found.");
                                                }

                                                foreach (
                                                    var leo in
                                                        dataItem.LEOList.OrderBy(leo => leo.LightEmittingSurface.Emergency))
                                                {
                                                    double load = 0;
                                                    if (leo.LampData != null)
                                                    {
                                                        // With a fixed lamp, its equipment's TotalLoad is
                                                        // used as it is, without multiplying by the lamp
                                                        // count.
                                                        load = leo.LampData.Equip.TotalLoad;
                                                    }
                                                    else if (leo.LampDataOptionals.Any())
                                                    {
                                                        LampData defaultLampData = leo.LampDataOptionals.First();
                                                        if (leo.LampDataOptionals.Any(ld => ld.Equip.IsDefault))
                                                        {
                                                            defaultLampData = leo.LampDataOptionals.First(ld => ld.Equip.IsDefault);
                                                        }
                                                        if (defaultLampData != null)
                                                        {
                                                            load = defaultLampData.Equip.TotalLoad;
                                                            // Here the standard lamp replaces the whole load
                                                            // with the TotalLoad of the matching optional's
                                                            // equipment. If none matches, First throws and the
                                                            // combination is logged.
                                                            if (defaultLampData.Equip.StandardLampID > -1)
                                                            {
                                                                load =
                                                                    leo.LampDataOptionals.First(
                                                                        la => (la.Lamp.ID == defaultLampData.Equip.StandardLampID)).Equip.TotalLoad;
                                                            }
                                                        }
                                                    }
                                                    totalLoad += load;
                                                }
                                            }
                                            value = totalLoad;
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value, objId);
                                                entryList.Add(entry);
                                            }
                                            break;
                                        // An article category with no branch adds no entries and
                                        // leads to the pair being recorded as unimplemented below.
                                        default:
                                            combinationDone = false;
                                            break;
                                    }
                                    break;

                                // Light emitting surface part: each data item gives one value from
                                // its geometry, linked to the geometry ID. GetDataItems is called
                                // directly, so its failure ends the combination and is logged.
                                case ProductParts.LightEmittingSurface:
                                    var dataItemListLEO = ULDEngine.GetDataItems(art);
                                    foreach (var dataItem in dataItemListLEO)
                                    {
                                        switch (info.Value)
                                        {
                                            case SearchCategories.CategoryInfo1:
                                                // The geometry's Color and sizes are cast to double,
                                                // so they are stored as numbers like the other
                                                // numeric categories.
                                                value = (double)dataItem.Geo.Color;
                                                break;
                                            case SearchCategories.CategoryObjectSizeWidth:
                                                value = (double)dataItem.Geo.SizeX;
                                                break;
                                            case SearchCategories.CategoryObjectSizeDepth:
                                                value = (double)dataItem.Geo.SizeY;
                                                break;
                                            case SearchCategories.CategoryObjectSizeHeight:
                                                value = (double)dataItem.Geo.SizeZ;
                                                break;
                                            // An unsupported category clears the flag, and
                                            // continue moves to the next data item, so nothing is
                                            // written. With no data items the loop never runs, and
                                            // the flag stays true even for an unsupported
                                            // category.
                                            default:
                                                combinationDone = false;
                                                continue;
                                        }

                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(objId, langId, info.Key, info.Value, value,
                                                                             dataItem.Geo.ID);
                                            // Entries equal under SearchTableEntry's equality are
                                            // written once, so data items that share a geometry
                                            // with equal values do not repeat rows.
                                            if (!entryList.Contains(entry))
                                            {
                                                entryList.Add(entry);
                                            }
                                        }
                                    }
                                    break;
                                // The data item part supports only LeoID and LampID. Any other
                                // category is marked unimplemented.
                                case ProductParts.DataItem:
                                    switch (info.Value)
                                    {
                                        // These are the same entries as the article-level LeoID,
                                        // but without the Emergency ordering, without the
                                        // single-empty-item check, and without swallowing
                                        // GetDataItems failures.
                                        case SearchCategories.LeoID:
                                            foreach (var dataItem in ULDEngine.GetDataItems(art))
                                            {
                                                foreach (var leo in dataItem.LEOList)
                                                {
                                                    WriteLdcEntry(leo, objId, langIds, info.Key, info.Value, entryList);
                                                }
                                            }
                                            break;

                                        case SearchCategories.LampID:
                                            foreach (var dataItem in ULDEngine.GetDataItems(art))
                                            {
                                                foreach (var leo in dataItem.LEOList)
                                                {
                                                    // The value is 1 when the surface's lamp can
                                                    // override its photometry, and 0 otherwise.
                                                    value = Convert.ToDouble(leo.LightEmittingSurface.LampCanOverridePhotometry
                                                                    ? 1
                                                                    : 0);
                                                    // The linked object is the first parent node
                                                    // structDba returns for the surface. If it returns
                                                    // none, First throws and the combination is logged.
                                                    // The lookup runs once per object, before the
                                                    // language loop, and its entries are not
                                                    // deduplicated.
                                                    var communicationObjectId =
                                                        structDba.GetParentNodes(leo.LightEmittingSurface.ID, false).First().Id;
                                                    foreach (var langId in langIds)
                                                    {
                                                        var entry = new SearchTableEntry(objId, langId, info.Key, info.Value,
                                                                                         value,
                                                                                         communicationObjectId);
                                                        entryList.Add(entry);
                                                    }
                                                }
                                            }
                                            break;

                                        default:
                                            combinationDone = false;
                                            break;
                                    }
                                    break;
                                // Lamp parts are read from every lamp node structDba finds for the
                                // article. Each lamp geometry is looked up in _lampCache first, so
                                // one load serves every lamp part of this article and of any later
                                // article that shares the node.
                                case ProductParts.LampGeometry:
                                case ProductParts.LampSystemInformation:
                                case ProductParts.LampOptions1:
                                case ProductParts.LampOptions2:
                                case ProductParts.LampOptions3:
                                case ProductParts.LampOptions4:
                                case ProductParts.LampOptions5:
                                case ProductParts.LampConnectionSockets:
                                case ProductParts.LampTransformer:
                                case ProductParts.LampMisc:
                                    var lampNodeIds = structDba.SearchLampNodes(objId);
                                    foreach (var lampNodeId in lampNodeIds)
                                    {
                                        LampGeometry lamp;
                                        //Test for node in lamp-cache
                                        if (_lampCache.ContainsKey(lampNodeId))
                                        {
                                            // Cached values are cast to LampGeometry. Anything
                                            // else stored under the same key would make this cast
                                            // throw and end the combination.
                                            lamp = (LampGeometry)_lampCache[lampNodeId];
                                        }
                                        else
                                        {
                                            //Retrieve lamp from database and add to cache
                                            lamp = structDba.GetLampUsingFileCache(lampNodeId);
                                            // Add runs only after ContainsKey returned false, so
                                            // within this single-threaded path it does not meet a
                                            // duplicate key. The cache is never cleared here, so
                                            // it grows with every new lamp node.
                                            _lampCache.Add(lampNodeId, lamp);
                                        }

                                        // GetGroupIndex returns positions in lamp.Groups that
                                        // belong to this part. Each one is used directly as an
                                        // index, so it has to lie within the group list.
                                        var lampGroupIndexes = GetGroupIndex(lamp, info.Key);
                                        foreach (var groupIndex in lampGroupIndexes)
                                        {
                                            var group = lamp.Groups[groupIndex];
                                            // For each group, the entry tied to the lamp ID is
                                            // added first and then the generic group entries. Both
                                            // helpers extend entryList through ref.
                                            AddGroupEntryLampId(group, info.Key, info.Value, langIds, objId, lamp.ID,
                                                           ref entryList);
                                            AddGroupEntry(group, info.Key, info.Value, langIds, objId, ref entryList);
                                        }
                                    }
                                    break;
                                // The LampData part loads lamps through the same cache as the lamp
                                // parts. It then hands each lamp to WriteLampInSearchTable with
                                // the full infosToUse and the current category.
                                case ProductParts.LampData:
                                    var lampDataNodeIds = structDba.SearchLampNodes(objId);
                                    foreach (var lampDataNodeId in lampDataNodeIds)
                                    {
                                        LampGeometry lamp;
                                        //Test for node in lamp-cache
                                        if (_lampCache.ContainsKey(lampDataNodeId))
                                        {
                                            lamp = (LampGeometry)_lampCache[lampDataNodeId];
                                        }
                                        else
                                        {
                                            //Retrieve lamp from database and add to cache
                                            lamp = structDba.GetLampUsingFileCache(lampDataNodeId);
                                            _lampCache.Add(lampDataNodeId, lamp);
                                        }
                                        // The return value of WriteLampInSearchTable is discarded,
                                        // and combinationDone stays true whatever that call does.
                                        WriteLampInSearchTable(objId, lamp, langIds, infosToUse, info.Value, nagMode, structDba);
                                    }
                                    break;
                                // Equipments are deduplicated with Distinct, using the equipment
                                // type's equality. A reader is chosen for each equipment by
                                // IsAbsolutePhotometryEquipment. combinationDone is overwritten
                                // each time, so the last reader's answer decides; with no
                                // equipments it stays true.
                                case ProductParts.Equipment:
                                    var equipments = art.GetEquipments().Distinct().ToList();
                                    foreach (var equipment in equipments)
                                    {
                                        var equipmentReader = IsAbsolutePhotometryEquipment(equipment, structDba)
                                                                  ? (IEquipmentReader)new AbsolutePhotometryEquipmentReader()
                                                                  : new ConventionalEquipmentReader();
                                        // AddEntries appends to entryList through ref and reports
                                        // whether it handled this part and category. That result
                                        // replaces the flag instead of being combined with earlier
                                        // results.
                                        combinationDone = equipmentReader.AddEntries(info.Key, info.Value, langIds,
                                                                                     ref entryList, art, equipment, structDba);
                                    }
                                    break;
                                // Only the first equipment whose SortNo is 0 is read, because the
                                // break leaves the equipment loop. No Distinct is applied here. If
                                // no equipment has SortNo 0, nothing is written and the flag stays
                                // true.
                                case ProductParts.EquipmentMain:
                                    equipments = art.GetEquipments();
                                    foreach (var equipment in equipments)
                                    {
                                        if (equipment.SortNo == 0)
                                        {
                                            var equipmentReader = IsAbsolutePhotometryEquipment(equipment, structDba)
                                                                      ? (IEquipmentReader)new AbsolutePhotometryEquipmentReader()
                                                                      : new ConventionalEquipmentReader();
                                            combinationDone = equipmentReader.AddEntries(info.Key, info.Value, langIds, ref entryList, art, equipment, structDba);
                                            break;
                                        }
                                    }
                                    break;
                                // These parts map to groups of the article itself. GetGroupIndex
                                // picks the group positions for the part, and AddGroupEntry writes
                                // that group's entries for the current category and languages.
                                case ProductParts.SystemInformation:
                                case ProductParts.Options1:
                                case ProductParts.Options2:
                                case ProductParts.Options3:
                                case ProductParts.Options4:
                                case ProductParts.Options5:
                                case ProductParts.OptionalMounting:
                                case ProductParts.ConnectionSockets:
                                case ProductParts.MainMounting:
                                case ProductParts.Transformer:
                                case ProductParts.Driver:
                                case ProductParts.Misc:
                                case ProductParts.Options6:
                                case ProductParts.Options7:
                                case ProductParts.Options8:
                                case ProductParts.Options9:
                                case ProductParts.Options10:
                                case ProductParts.Sensor:
                                case ProductParts.Battery:
                                case ProductParts.Accessories:
                                    var groupIndexes = GetGroupIndex(art, info.Key);
                                    foreach (var groupIndex in groupIndexes)
                                    {
                                        // Each returned index is used directly on art.Groups, so
                                        // it must be within the article's group list.
                                        var group = art.Groups[groupIndex];
                                        AddGroupEntry(group, info.Key, info.Value, langIds, objId, ref entryList);
                                    }
                                    break;
                                // The region part supports only ArtName. For each region and
                                // language, it stores the region's name linked to the region's ID.
                                case ProductParts.Region:
                                    switch (info.Value)
                                    {
                                        case SearchCategories.ArtName:

                                            foreach (var region in art.Regions)
                                            {
                                                foreach (var langId in langIds)
                                                {
                                                    value = region.GetName(langId);
                                                    var entry = new SearchTableEntry(objId, langId, info.Key, info.Value,
                                                                                 value, region.ID);
                                                    entryList.Add(entry);
                                                }
                                            }
                                            break;
                                        // Any other region category clears the flag and writes
                                        // nothing.
                                        default:
                                            combinationDone = false;
                                            break;
                                    }
                                    break;
                                // A part with no branch marks the pair unimplemented.
                                default:
                                    combinationDone = false;
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error records the article id, -1 for the language because the
                            // failure is not tied to one, the category, the part, the exception
                            // with its message, and the article's InternalIdentifier.
                            AddErrorToList(new EntryError(objId, -1, info.Value, info.Key, ex, ex.Message,
                                                          art.InternalIdentifier));
                        }

                        // Each unhandled pair is added once to the shared
                        // _unimplementedCombinations list. KeyValuePair's default equality
                        // compares both part and category, so the same category under another part
                        // is listed separately.
                        if (!combinationDone && !_unimplementedCombinations.Contains(info))
                        {
                            _unimplementedCombinations.Add(info);
                        }
                    }

                    // Inserts run in collection order, one command per entry, after all
                    // combinations have been processed.
                    foreach (var entry in entryList)
                    {
                        try
                        {
                            // Entries whose IsNullOrEmpty is true are skipped without an error, so
                            // empty names, texts and lookups leave no rows.
                            if (!entry.IsNullOrEmpty)
                            {
                                // Each entry builds its own parameter collection for the fixed
                                // InsertSearchTableEntry command.
                                _oleDatabaseAccess.ExecuteDBNonQuery(SqlCommands.InsertSearchTableEntry, entry.ToParamCollection(), false);
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failed insert is logged with the entry's own language id, category
                            // and part, and the remaining entries are still inserted.
                            AddErrorToList(new EntryError(objId, entry.LangId, entry.Category, entry.Part, exception,
                                                          exception.Message, art.InternalIdentifier));
                        }
                    }

                    // The result does not reflect logged failures of combinations or inserts;
                    // callers have to read the error list for those. Any exception that escapes
                    // the blocks above skips this line and leads to Error instead.
                    if ((!nagMode) || (returnValue != NonQueryResult.NonCriticalError))
                        returnValue = NonQueryResult.Ok;
                }
            }
            catch
            {
                // This catch-all does no logging, so only the Error result shows that something
                // failed outside the inner handlers.
                returnValue = NonQueryResult.Error;
            }
            return returnValue;
        }

        #endregion
    }
}
