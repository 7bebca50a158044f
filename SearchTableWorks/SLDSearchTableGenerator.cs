/*
 * Turns one luminaire head (a LampGeometry) into search table rows and writes them through the
 * manager's shared OLE database connection. WriteLampInSearchTable walks the requested (product
 * part, search category) pairs and builds SearchTableEntry objects in memory, usually one per
 * language id. Only after every pair is processed does it insert them one by one with the
 * InsertSearchTableEntry command. Product information values come from the lamp, its data block,
 * its language-dependent and plain infos, and helpers such as GetEquipmentTotalLoad and
 * AddLampAdditionalFileIdToEntry; group parts go through GetGroupIndex and AddGroupEntry. Failures
 * while building or inserting are collected with AddErrorToList and do not stop the run, and
 * ProductInformation categories without a case are remembered once in the shared
 * _unimplementedCombinations collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;

using Dial.IO;
using Dial.Infrastructure.Logging;

using Structure;

using StructureEnums;
using SearchTableWorksEnums;

namespace SearchTableWorks
{
    /// <summary>
    /// Verwalter der SearchTable.
    /// </summary>
    public partial class SearchTableManager
    {

        #region Write lamp

        /// <summary>
        /// Träg den Leuchtenkopf in die SearchTable ein.
        /// </summary>
        /// <param name="articleNodeId">Die NodeID des Artikels nach der die Einträge gruppiert werden sollen. Wird 0 übergeben werden alle zurzeit in Work befindlichen Leuchten herangezogen.</param>
        /// <param name="lamp">Der Leuchtenkopf von dem geschrieben werden soll.</param>
        /// <param name="langIds">Die ID's der zu beschreibenden Sprachen.</param>
        /// <param name="infosToUse">Die zu schreibenden Einträge.</param>
        /// <param name="category">Die Art des Eintrages.</param>
        /// <param name="nagMode">Bestimmt ob bei mit einem Warnhinweis nicht zu schreibenden Objekten abgebrochen werden soll.</param>
        /// <param name="structDba">Der Datenbankzugriff der Struktur.</param>
        /// <returns>Geliefert wird ein Wert der aufzählung <see cref="NonQueryResult"/>.</returns>
        private NonQueryResult WriteLampInSearchTable(int articleNodeId, LampGeometry lamp, IEnumerable<int> langIds, IEnumerable<KeyValuePair<ProductParts, SearchCategories>> infosToUse, SearchCategories category, bool nagMode, DBA structDba)
        {
            // A null langIds would otherwise throw at the first per-language loop, be logged as an
            // entry error for that pair, and do so again for every pair, so it is rejected up
            // front with an argument exception.
            if (langIds == null)
                throw new ArgumentNullException("langIds");

            // A null infosToUse would otherwise fail at the foreach and come back only as
            // ErrQueryFailed from the outer catch, with no hint about which argument was wrong.
            if (infosToUse == null)
                throw new ArgumentNullException("infosToUse");

            // The result starts as ErrGeneral and keeps that value on both early exits below; only
            // the end of the try block or its catch assign it again.
            var noRet = NonQueryResult.ErrGeneral;

            // Because && short-circuits, the lamp is only touched here when articleNodeId is
            // negative; in that case a lamp with absolute photometry is rejected before any
            // database work and ErrGeneral is returned. Non-negative ids, including 0, always go
            // on.
            if (articleNodeId < 0 && lamp.LampData.IsAbsolutePhotometry)
                return noRet;

            // From here on, exceptions not caught by the per-pair and per-insert handlers become
            // ErrQueryFailed instead of leaving the method.
            try
            {

                // A connection that is not open gives ErrGeneral rather than ErrQueryFailed, and
                // nothing is built or logged, so the caller cannot tell this case from the
                // photometry rejection by the return value alone.
                if (_oleDatabaseAccess.State != ConnectionState.Open)
                    return noRet;

                // In a SearchTableWork table rows are keyed by the lamp's own ID, in every other
                // table type by the article node id. Example: lamp 17 under article 400 yields
                // product id 17 for SearchTableWork and 400 otherwise; lamp.ID is still handed to
                // each entry as its last argument either way.
                var productId = _searchTableType == SearchTableType.SearchTableWork ? lamp.ID : articleNodeId;
                // handled and handledError are reset for every pair and decide, after the part
                // switch, whether the pair counts as an unimplemented combination.
                bool handled;
                var handledError = false;
                // All entries are gathered in memory first and database inserts start only after
                // every pair has been processed, so a pair that throws while building loses only
                // its own remaining entries, not those of other pairs.
                var searchTableEntries = new List<SearchTableEntry>();

                // Pairs are not deduplicated: the same part and category passed twice produce
                // their rows twice.
                foreach (var curSearchInfo in infosToUse)
                {
                    // The hidden check sits inside the loop, so a hidden lamp skips every pair: no
                    // entries are built, nothing is recorded as unimplemented, and the insert
                    // phase has nothing to write.
                    if (lamp.LampData.IsHidden) continue;
                    
                    // Every pair starts as handled; only the default branches clear it, so a pair
                    // whose case throws is logged as an error but never recorded as unimplemented.
                    handledError = false;
                    handled = true;
                    
                    try
                    {
                        // Dispatch on the product part first: ProductInformation values are read
                        // from the lamp itself, the group parts are delegated to the group
                        // helpers, and any other part falls to the outer default.
                        switch (curSearchInfo.Key)
                        {
                            case ProductParts.ProductInformation:
                                // The category filter applies only to ProductInformation pairs.
                                // With a specific category, non-matching pairs hit continue, which
                                // jumps straight to the next pair and also bypasses the
                                // unimplemented bookkeeping; SearchCategories.All lets every
                                // category through. Group parts below ignore the filter entirely.
                                if (curSearchInfo.Value != category && category != SearchCategories.All) continue;

                                // Nearly every category follows one shape: obtain a value, then
                                // add one entry per language id, so three languages give three
                                // rows with the same part and category. The value is either
                                // fetched per language or read once and repeated.
                                switch (curSearchInfo.Value)
                                {
                                    // Name, number and description are fetched per language, so
                                    // each row can carry a different text; an empty langIds
                                    // sequence yields no rows for any category.
                                    case SearchCategories.Name:
                                        foreach (var langId in langIds)
                                        {
                                            object content = lamp.GetName(langId);
                                            // Each entry carries productId, the language, the
                                            // pair's part and category, the content and the lamp
                                            // ID; this six-argument form is used by most cases
                                            // below.
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.Number:
                                        foreach (var langId in langIds)
                                        {
                                            object content = lamp.GetNumber(langId);
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.Description:
                                        foreach (var langId in langIds)
                                        {
                                            object content = lamp.GetDescription(langId);
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.Remark:
                                        // Only the first language-dependent info of type 2 is
                                        // used, because the inner break ends the scan after it; a
                                        // lamp without such an info contributes nothing for this
                                        // category.
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 2) continue;

                                            // The info's ID, not its text, becomes the content, so
                                            // every language row refers to the same remark record.
                                            object content = typeInfo.ID;

                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.Flux:
                                        // Flux is rounded to a whole number with Math.Round's
                                        // default to-even midpoint rule, e.g. 1250.5 becomes 1250
                                        // and 1251.5 becomes 1252, and the single boxed value is
                                        // shared by all language rows.
                                        object flux = Math.Round(lamp.LampData.Flux);
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, flux, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.InputPower:
                                        // For absolute photometry the power comes from
                                        // GetEquipmentTotalLoad with the structure database,
                                        // otherwise from LampData.Power; either way it is rounded
                                        // to two decimals, e.g. 35.456 to 35.46, before being
                                        // repeated for each language.
                                        double power;
                                        if (lamp.LampData.IsAbsolutePhotometry)
                                            power = GetEquipmentTotalLoad(lamp, structDba);
                                        else
                                            power = lamp.LampData.Power;
                                        object powerInput = Math.Round(power, 2);
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, powerInput, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.DxfFormat:
                                        // The design category is looked up once per pair in the
                                        // structure database by lamp type id; its localized name
                                        // becomes the text content and its DxID travels in a
                                        // separate constructor slot, with null in the slot between
                                        // them.
                                        DesignCategory designCategory = structDba.GetDesignCategory(lamp.LampTypeID, 0, false);
                                        foreach (var langId in langIds)
                                        {
                                            var designCatName = designCategory.GetName(langId);
                                            // This is the only case using the longer constructor,
                                            // and its content is always a string produced by
                                            // ToString rather than a boxed object.
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, designCatName.ToString(), null, designCategory.DxID, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.ILCOSCode:
                                        // ILCOS code, ZVEI number, manufacturer, efficacy, energy
                                        // label and the other plain data fields that follow are
                                        // read once and stored without rounding or conversion in
                                        // every language row.
                                        object ilcosCode = lamp.LampData.ILCOS;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, ilcosCode, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.ZVEIArtikelnummer:
                                        object zvei = lamp.LampData.Zvei;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, zvei, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.CompanyName:
                                        // CompanyName is filled from LampData.Manufacturer.
                                        object company = lamp.LampData.Manufacturer;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, company, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.Efficacy:
                                        object efficacy = lamp.LampData.Efficacy;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, efficacy, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.ErPClass:
                                        // ErPClass takes its value from the lamp's EnergyLabel.
                                        object erpClass = lamp.LampData.EnergyLabel;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, erpClass, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.MainsConnectorType:
                                        // The mains connector category stores the lamp data's
                                        // SocketType value.
                                        object connectionId = lamp.LampData.SocketType;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, connectionId, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.Color:
                                        foreach (var langId in langIds)
                                        {
                                            // Unlike the neighbouring colour fields, the lamp
                                            // colour is fetched per language through GetLampColor,
                                            // so rows may differ by language.
                                            object content = lamp.GetLampColor(langId);
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.ColorTemperature:
                                        // Colour temperature, unlike Color, is one value shared by
                                        // all languages.
                                        object colorTemp = lamp.LampData.ColorTemperature;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, colorTemp, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.CRI:
                                        object color = lamp.LampData.ColorIndex;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, color, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.AngleAperture:
                                        // The aperture-angle category is filled from the lamp
                                        // data's BeamAngle.
                                        object apperture = lamp.LampData.BeamAngle;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, apperture, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.UtilityFrequency:
                                        // The frequency is copied unrounded; Flux and InputPower
                                        // are the only values this method rounds.
                                        object frequence = lamp.LampData.UtilityFrequency;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, frequence, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.IntegratedBallast:
                                        object integratedBallast = lamp.LampData.IntegratedBallast;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, integratedBallast, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.ExternalBallast:
                                        // ExternalBallast reads RequiredBallast, while
                                        // IntegratedBallast above reads the field of the same
                                        // name.
                                        object externalBallast = lamp.LampData.RequiredBallast;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, externalBallast, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.LampPicture:
                                        // Without a picture this category adds nothing and logs
                                        // nothing; with one, every language row stores the
                                        // picture's ID rather than any image data.
                                        if (lamp.Picture != null)
                                        {
                                            object pictureId = lamp.Picture.ID;
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, pictureId, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                        }
                                        break;
                                    case SearchCategories.Image:
                                        if (lamp.Picture != null)
                                        {
                                            // Same Picture.ID as LampPicture above, so a lamp with
                                            // a picture requested under both categories gets two
                                            // sets of rows pointing to one picture.
                                            object pictureId = lamp.Picture.ID;
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, pictureId, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                        }
                                        break;
                                    case SearchCategories.LuminaireIesFile:
                                        // The photometry file's ID is indexed only when the lamp
                                        // has such a file; otherwise the category adds nothing.
                                        if (lamp.PhotometryFile != null)
                                        {
                                            object fileId = lamp.PhotometryFile.ID;
                                            foreach (var langId in langIds)
                                            {
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, fileId, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                        }

                                        break;
                                    case SearchCategories.Length:
                                        // Length, width, height, lifetime and voltage are copied
                                        // as LampData holds them, in whatever units it uses, with
                                        // no conversion here.
                                        object length = lamp.LampData.Length;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, length, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.Width:
                                        object width = lamp.LampData.Width;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, width, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.Height:
                                        object height = lamp.LampData.Height;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, height, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.LampLifetimeH:
                                        object lifetime = lamp.LampData.LifeTime;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, lifetime, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.LampVoltage:
                                        object voltage = lamp.LampData.Voltage;
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, voltage, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    // AdditionalText1 to AdditionalText10 map to
                                    // language-dependent info types 12 to 21. Only infos with
                                    // DialDefined equal to 1 qualify, only the first match is
                                    // taken, and its content is fetched separately for each
                                    // language.
                                    case SearchCategories.AdditionalText1:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            // Both conditions must hold; an info of the right type
                                            // with any other DialDefined value is passed over and
                                            // the scan continues.
                                            if (typeInfo.InformationTypeID != 12 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            // Breaking here stops after the first matching info,
                                            // so a second info of the same type and DialDefined
                                            // value is never indexed.
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText2:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 13 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText3:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            // Text 3 uses type 14; the ids keep advancing by one
                                            // per text up to text 10 at type 21.
                                            if (typeInfo.InformationTypeID != 14 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText4:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 15 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText5:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 16 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText6:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 17 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText7:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 18 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText8:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 19 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText9:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 20 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    // AdditionalText10 is type 21, the end of the first run; types
                                    // 22 to 25 are not selected by any fixed case.
                                    case SearchCategories.AdditionalText10:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 21 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    // From AdditionalText11 on the type ids jump: texts 11 to 20
                                    // map to types 26 to 35, not 22 to 31.
                                    case SearchCategories.AdditionalText11:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 26 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText12:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 27 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText13:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 28 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText14:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 29 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText15:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 30 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText16:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 31 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText17:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 32 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText18:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 33 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    case SearchCategories.AdditionalText19:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 34 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    // AdditionalText20 is the last fixed mapping at type 35; text
                                    // numbers above 20 are reached only through AdditionalTextAll.
                                    case SearchCategories.AdditionalText20:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.InformationTypeID != 35 || typeInfo.DialDefined != 1) continue;

                                            foreach (var langId in langIds)
                                            {
                                                object content = typeInfo.GetContent(langId);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                            break;
                                        }
                                        break;
                                    // AdditionalTextAll selects by type name instead of type id:
                                    // every info with DialDefined 1 whose TypeName contains "text"
                                    // and whose number is above 20. Unlike the fixed cases it does
                                    // not stop at the first match, and it builds the category name
                                    // at run time.
                                    case SearchCategories.AdditionalTextAll:
                                        foreach (LanguageDependentInformation typeInfo in lamp.LangDepInfos)
                                        {
                                            if (typeInfo.DialDefined != 1) continue;
                                            // String.Contains compares ordinally, so the match is
                                            // case-sensitive and a type name written with capitals
                                            // is skipped.
                                            if (!typeInfo.TypeName.Contains("text")) continue;

                                            // Every occurrence of "text" is removed and the rest
                                            // parsed as an integer, so "text23" gives 23. A
                                            // remainder that is not a number makes Convert.ToInt32
                                            // throw; the catch logs the pair, rows already added
                                            // from earlier infos stay, and later infos are not
                                            // processed for this pair.
                                            int num = Convert.ToInt32(typeInfo.TypeName.Replace("text", String.Empty));
                                            // Numbers up to 20 are skipped here, since
                                            // AdditionalText1 to 20 are written by the fixed cases
                                            // that select by type id.
                                            if (num <= 20) continue;

                                            foreach (var langId in langIds)
                                            {
                                                // Only this case passes the second argument true to
                                                // GetContent; the fixed cases use the one-argument
                                                // call.
                                                object content = typeInfo.GetContent(langId, true);
                                                // The category is a string such as
                                                // "AdditionalText23", so the entry uses the
                                                // string-category constructor and no
                                                // SearchCategories member is needed for these
                                                // numbers.
                                                var tmpCategory = String.Format("AdditionalText{0}", num);
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, tmpCategory, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                        }
                                        break;
                                    // Picture and PDF slots create each entry with content -1,
                                    // hand the lamp and the entry by reference to
                                    // AddLampAdditionalFileIdToEntry together with a slot key, and
                                    // keep the entry only when the helper returns true; a false
                                    // result drops that language's row.
                                    case SearchCategories.PictureOne:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            // The helper is called once per language with the same
                                            // key. Because lamp is passed by reference, the helper
                                            // can replace the lamp instance that later pairs and
                                            // the final error messages use.
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "Pic1", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PictureTwo:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "Pic2", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PictureThree:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "Pic3", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PictureFour:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "Pic4", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PictureFive:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "Pic5", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PictureSix:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "Pic6", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PictureSeven:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "Pic7", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PictureEight:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "Pic8", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PictureNine:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "Pic9", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    // Keys are not zero-padded: the tenth picture slot is "Pic10",
                                    // the fifth "Pic5".
                                    case SearchCategories.PictureTen:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "Pic10", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    // PDF slots use the same helper and rules with keys "PDF1" to
                                    // "PDF10".
                                    case SearchCategories.PdfOne:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "PDF1", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PdfTwo:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "PDF2", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PdfThree:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "PDF3", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PdfFour:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "PDF4", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PdfFive:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "PDF5", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PdfSix:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "PDF6", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PdfSeven:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "PDF7", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PdfEight:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "PDF8", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PdfNine:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "PDF9", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.PdfTen:
                                        foreach (var langId in langIds)
                                        {
                                            var additionalEntry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, -1, lamp.ID);
                                            var result = AddLampAdditionalFileIdToEntry(ref lamp, "PDF10", ref additionalEntry);
                                            if (result) searchTableEntries.Add(additionalEntry);
                                        }
                                        break;
                                    case SearchCategories.MainNumber:
                                        // The main number is the lamp's EAN/GTIN, read once and
                                        // repeated for every language.
                                        object mainNum = lamp.GetEanGtin();
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, mainNum, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.LuminaireAbsolutePhotometry:
                                        // The absolute-photometry flag is stored as a double, 1.0
                                        // for true and 0.0 for false, rather than as a bool.
                                        object isAbsolute = Convert.ToDouble(lamp.LampData.IsAbsolutePhotometry ? 1 : 0);
                                        foreach (var langId in langIds)
                                        {
                                            var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, isAbsolute, lamp.ID);
                                            searchTableEntries.Add(entry);
                                        }
                                        break;
                                    case SearchCategories.CultureIndependentInformation:
                                        // Culture-independent values come from lamp.Infos, not
                                        // LangDepInfos. Every info of type 45 with DialDefined 1
                                        // is used, since there is no break, so two such infos give
                                        // two rows per language.
                                        foreach (Information info in lamp.Infos)
                                        {
                                            if (info.InformationTypeID != 45 || info.DialDefined != 1) continue;

                                            foreach (int langId in langIds)
                                            {
                                                // Content does not depend on langId, so every
                                                // language row for one info carries the identical
                                                // value.
                                                object content = info.Content;
                                                var entry = new SearchTableEntry(productId, langId, curSearchInfo.Key, curSearchInfo.Value, content, lamp.ID);
                                                searchTableEntries.Add(entry);
                                            }
                                        }
                                        break;
                                    default:
                                        // A ProductInformation category without a case clears
                                        // handled, so after the switch the pair is added to
                                        // _unimplementedCombinations.
                                        handled = false;
                                        break;
                                }

                                // Ends the ProductInformation part; the inner breaks only ended
                                // the category case.
                                break;
                            // All group parts share one path: GetGroupIndex yields indexes into
                            // lamp.Groups for the requested part, and each indexed group's entries
                            // are appended to the shared list; if no index is yielded the part
                            // adds no rows.
                            case ProductParts.GroupOriginal:
                            case ProductParts.Group1:
                            case ProductParts.Group2:
                            case ProductParts.Group3:
                            case ProductParts.Group4:
                            case ProductParts.Group5:
                            case ProductParts.MountingGroup:
                            case ProductParts.HousingGroup:
                            case ProductParts.ReflectorGroup:
                            case ProductParts.GirthGroup:
                                foreach (var groupIndex in GetGroupIndex(lamp, curSearchInfo.Key))
                                {
                                    var curGr = lamp.Groups[groupIndex];
                                    // The list is passed by reference so AddGroupEntry appends to
                                    // the same collection that the insert phase later writes;
                                    // productId and all language ids are forwarded unchanged.
                                    AddGroupEntry(curGr, curSearchInfo.Key, curSearchInfo.Value, langIds, productId, ref searchTableEntries);
                                }

                                break;
                            default:
                                // An unknown product part sets handledError as well as clearing
                                // handled, which keeps it out of _unimplementedCombinations, so
                                // such pairs add no rows and leave no trace.
                                handledError = true;
                                handled = false;
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Build errors are logged with language -1 because they are not tied to
                        // one language, and with the lamp's name for language 0. Entries added
                        // before the exception remain in the list and are still inserted.
                        AddErrorToList(new EntryError(productId, -1, curSearchInfo.Value, curSearchInfo.Key, e, e.Message, lamp.GetName(0)));
                    }

                    // A pair is recorded only when its category fell through the inner default;
                    // the Contains check keeps each pair once in the shared field, even across
                    // calls for different lamps.
                    if (!handledError && !handled && _unimplementedCombinations.Contains(curSearchInfo) == false)
                        _unimplementedCombinations.Add(curSearchInfo);
                }

                // Each entry is written with its own InsertSearchTableEntry command and parameters
                // from ToParamCollection, so a failing insert does not stop the remaining ones.
                foreach (var entry in searchTableEntries)
                {
                    try
                    {
                        // Entries reporting IsNullOrEmpty are skipped, so categories whose value
                        // came back empty leave no row.
                        if (!entry.IsNullOrEmpty)
                            _oleDatabaseAccess.ExecuteDBNonQuery(SqlCommands.InsertSearchTableEntry, entry.ToParamCollection(), false);
                    }
                    catch (Exception e)
                    {
                        // Insert failures are logged with the entry's own language, category and
                        // part, which keeps them distinguishable from build errors logged with
                        // language -1.
                        AddErrorToList(new EntryError(productId, entry.LangId, entry.Category, entry.Part, e, e.Message, lamp.GetName(0)));
                    }
                }

                // Build and insert errors logged above never change the result; success is
                // reported unless nag mode is on and noRet holds ErrorHasToCancelAllEntries.
                if (!nagMode || noRet != NonQueryResult.ErrorHasToCancelAllEntries)
                    noRet = NonQueryResult.QueryExecutedSuccessfull;
            }
            catch
            {
                // Any exception outside the inner catches, for example from enumerating
                // infosToUse, turns the result into ErrQueryFailed; errors already passed to
                // AddErrorToList stay recorded.
                noRet = NonQueryResult.ErrQueryFailed;
            }

            // The caller gets ErrGeneral from the early exits, ErrQueryFailed after an uncaught
            // exception, and otherwise the outcome of the final nag-mode check.
            return noRet;
        }

        #endregion

    }
}
